/*
 * Re-creates the clustered primary key and the UK_rstFreightPubRates3 index on rstFreightPubRates,
 * as a counterpart to the drop step in FreightRateLoadingHelper. Build runs the batch inside a
 * DataLoader transaction, rolls it back on any error and rethrows. FreightRateLoadingHelper also
 * calls Build after a failed load.
 */
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	public class FreightRateIndexHelper
	{
		readonly string connectionString;
		public FreightRateIndexHelper(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public virtual void Build()
		{
			using(var loader = new DataLoader(connectionString))
			{
			  loader.BeginTransaction();
			  try{
                    // Each statement is guarded by a sysindexes lookup by name, so calling Build
                    // again when the key and index already exist does nothing.
                    loader.Execute(BuildIndexes, true); 
				  loader.CommitTransaction();
			  }
			  catch{
				  loader.RollbackTransaction();
				  throw;
			  }
			}
		}

		private string BuildIndexes {
			get {
				return @" if not exists (select 1 from sysindexes where name = 'PK_rstFreightPubRates') 
alter table [rstFreightPubRates] with nocheck add constraint [PK_rstFreightPubRates] primary key  clustered 
(
	[OriginCountry_ID],
	[OriginZipStart],
	[ShipToCountry_ID],
	[ShipToZipStart],
	[FreightClass],
	[ShipWeightFrom],
	[EffectiveDate],
	[FreightCompany]
)  ON [PRIMARY] 
;
if not exists(select 1 from sysindexes where name= 'UK_rstFreightPubRates3') create  index [UK_rstFreightPubRates3] ON [rstFreightPubRates]([FreightCompany], [FreightClass], [OriginZipStart], [OriginZipEnd], [ShipToZipStart], [ShipToZipEnd], [ShipWeightFrom], [ShipWeightTo], [EffectiveDate], [ExpirationDate], [FreightPubRate], [MinimumCharge]) ON [PRIMARY]";
			}
		}
	}
}
