using System;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Loads a standard format rate file as an account's residential negotiated rates: the same
	/// staging as StandardFormatRateHelper, moved into rstNegResRates instead of rstNegRates.
	/// </summary>
	public class StandardFormatResRateHelper : StandardFormatRateHelper
	{
		public StandardFormatResRateHelper(DateTime effectiveDate, string connectionString) : base(effectiveDate, connectionString) {
		}

		protected override SqlCommand TransformToNegRates(int siteAccountId, DateTime effectiveDate) {
			var cmd = base.TransformToNegRates(siteAccountId, effectiveDate);
			cmd.CommandText = cmd.CommandText.Replace("rstNegRates", "rstNegResRates");
			return cmd;
		}
	}
}
