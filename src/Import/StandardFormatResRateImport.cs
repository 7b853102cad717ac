using System;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// The standard format rate import for residential negotiated rates (rstNegResRates).
	/// </summary>
	public class StandardFormatResRateImport : StandardFormatRateImport
	{
		public StandardFormatResRateImport(string connectionString) : base(connectionString) {
			this.Text = "Standard Format Residential Rates Import";
		}

		protected override StandardFormatRateHelper CreateHelper(DateTime effectiveDate) {
			return new StandardFormatResRateHelper(effectiveDate, this.connectionString);
		}
	}
}
