using System;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Loads a standard format special service fee file as the corporate fees of all sites.
	/// </summary>
	public class StandardFormatCorpFeeImport : StandardFormatCorpRateImport
	{
		public StandardFormatCorpFeeImport(string connectionString) : base(connectionString) {
			this.Text = "Standard Format Corp Fees Import";
			this.Filter = "Standard Format Fee File (*.csv) |*.csv";
			this.UsageList.Visible = false;
			this.UsageLabel.Visible = false;
		}

		protected override void LoadRateFile(DateTime effectiveDate, string path, CorpRateUsage usage) {
			new StandardFormatCorpFeeHelper(effectiveDate, this.connectionString).LoadFees(path);
		}
	}
}
