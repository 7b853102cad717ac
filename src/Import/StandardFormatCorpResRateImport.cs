/*
 * Reuses the corporate rate form unchanged and swaps only the title and the helper.
 */
using System;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// The corporate rate import for residential rates (rstCorpResRates).
	/// </summary>
	public class StandardFormatCorpResRateImport : StandardFormatCorpRateImport
	{
		public StandardFormatCorpResRateImport(string connectionString) : base(connectionString) {
			this.Text = "Standard Format Corp Residential Rates Import";
		}

		/// <summary>
		/// The usage passes through to the residential helper just as the base passes it on.
		/// </summary>
		protected override void LoadRateFile(DateTime effectiveDate, string path, CorpRateUsage usage) {
			new StandardFormatCorpResRateHelper(effectiveDate, this.connectionString).LoadRates(path, usage);
		}
	}
}
