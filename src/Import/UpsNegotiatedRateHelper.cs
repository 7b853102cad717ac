/*
 * Resolves the site account id, empties the staging table, fills it from the workbook, then moves
 * the staged rates into rstNegRates in one transaction. LastAction is set before each later step,
 * so a caller reading it after a failure sees which step was under way. ToString supplies the
 * connection string throughout.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Reads a UPS negotiated rate workbook into tmp_UpsNegRates (UpsNegotiatedRateExcelReader),
	/// then, in one transaction, expires the account's open rates of the services found there and
	/// inserts the sheet's rates into rstNegRates. A sheet name is matched to the UPS carrier
	/// service of that ServiceName; a "Letter" weight is weight 0.
	/// </summary>
	public class UpsNegotiatedRateHelper : DbCommand
	{
		public UpsNegotiatedRateHelper(string connectionString) : base(connectionString)
		{
		}

		public string FileToLoad { get; set; }
		public DateTime RateEffectiveDate { get; set; }
		public SiteAccount SiteAccount { get; set; }

		public override string CommandDescription
		{
			get { return "Load UPS negotiated rates"; }
		}

		public override void Execute()
		{
			int siteAccountId = Helper.GetSiteAccountId(SiteAccount.SiteName, SiteAccount.CarrierAbbreviation, SiteAccount.AccountNumber, this.ToString());
			using (var connection = new SqlConnection(this.ToString()))
			using (var clear = new SqlCommand("delete from tmp_UpsNegRates", connection))
			{
				connection.Open();
				clear.ExecuteNonQuery();
			}
			this.LastAction = "Read " + FileToLoad;
			new UpsNegotiatedRateExcelReader(FileToLoad, this.ToString()).LoadData();

			this.LastAction = "Move rates into rstNegRates";
			using (var dl = new DataLoader(this.ToString()))
			{
				dl.BeginTransaction();
				// The update runs first, so the rows just inserted with a null ExpirationDate are
				// not expired along with the old ones. A Weight of 'Letter' goes in as ShipWeight
				// 0 and '2.5' goes in as 2.5. Rows with a null Rate are skipped, and every
				// inserted row gets RateGroup_ID 1.
				var cmd = new SqlCommand(@"
update rstNegRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
from
	rstNegRates
	inner join (select distinct cs.CarrierServiceID from tmp_UpsNegRates t
		inner join rstCarrierServices cs on cs.ServiceName = t.Service
		inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'UPS') v on rstNegRates.CarrierService_ID = v.CarrierServiceID
where rstNegRates.SiteAccount_ID = @siteAccountId and IsNull(rstNegRates.ExpirationDate, @effectiveDate) >= @effectiveDate
;
insert into rstNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate, ExpirationDate)
select @siteAccountId, cs.CarrierServiceID, 1, cast(t.Zone as int), case when t.Weight = 'Letter' then 0 else cast(t.Weight as real) end, t.Rate, @effectiveDate, null
from tmp_UpsNegRates t
	inner join rstCarrierServices cs on cs.ServiceName = t.Service
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'UPS'
where t.Rate is not null
");
				cmd.Parameters.Add(new SqlParameter("@effectiveDate", SqlDbType.DateTime) { Value = RateEffectiveDate.Date });
				cmd.Parameters.AddWithValue("@siteAccountId", siteAccountId);
				dl.Execute(cmd);
				dl.CommitTransaction();
			}
		}
	}
}
