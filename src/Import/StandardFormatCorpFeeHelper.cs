/*
 * Turns a fee file into a DataTable with the inherited FormatSpecialServiceRates. Then, in one
 * DataLoader transaction, it recreates the staging table, loads the rows into it, closes off the
 * current corporate fees they replace, inserts the new ones and writes a history row. Any failure
 * rolls back every one of these steps and rethrows the original exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Stages a special service fee file with FormatSpecialServiceRates, then, in one transaction,
	/// expires the open corporate fees of the staged carrier service special services and inserts
	/// the staged rows into rstSpecialServicesCorpRates.
	/// </summary>
	public class StandardFormatCorpFeeHelper : StandardFormatRateHelper
	{
		/// <summary>
		/// LoadFees and TransformToCorpFees read these copies.
		/// </summary>
		private readonly string connectionString;
		private readonly DateTime effectiveDate;

		public StandardFormatCorpFeeHelper(DateTime effectiveDate, string connectionString) : base(effectiveDate, connectionString) {
			this.connectionString = connectionString;
			this.effectiveDate = effectiveDate;
		}

		public virtual void LoadFees(string path) {
			var dt = FormatSpecialServiceRates(new[] { path });
			using (var dl = new DataLoader(this.connectionString)) {
				dl.BeginTransaction();
				try {
					// The staging table must exist, with the columns the load expects, before Load
					// runs. Recreating it each time drops rows left from an earlier run. A staged
					// row with no CSSSID breaks the NOT NULL column, so the whole import rolls
					// back.
					dl.Execute(InitTempStandardFormatSpecialServicesTable);
					dl.Load("tmp_StandardFormatSpecialServices", dt);
					dl.Execute(TransformToCorpFees());
					dl.Execute(LogImport(path));
					dl.CommitTransaction();
				} catch {
					dl.RollbackTransaction();
					throw;
				}
			}
		}

		protected virtual string InitTempStandardFormatSpecialServicesTable => @"
if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_StandardFormatSpecialServices') begin
	drop table [tmp_StandardFormatSpecialServices]
end;
CREATE TABLE [tmp_StandardFormatSpecialServices](
	[SpecialServiceName] [varchar](50) NULL,
	[SpecialServiceId] [int] NULL,
	[ServiceCode] [varchar](24) NULL,
	[ServiceName] [varchar](50) NULL,
	[CarrierServiceId] [int] NULL,
	[SPFlag] [char](1) NULL,
	[CSSSID] [int] NOT NULL,
	[MinimumAmount] [money] NULL,
	[MaximumAmount] [money] NULL,
	[ChargeType] [char](1) NULL,
	[ChargeFee] [money] NULL,
	[ChargeUnit] [money] NULL,
	[MinimumCharge] [money] NULL,
	[MaximumCharge] [money] NULL,
	[CalculationField] [varchar](50) NULL,
	[EffectiveDate] [datetime] NULL,
	[ExpirationDate] [datetime] NULL
)";

		/// <summary>
		/// The update must run before the insert. The new rows can carry a null ExpirationDate, and
		/// they would otherwise pass the open-row test and be expired along with the old ones. A
		/// staged EffectiveDate wins over the one given to the constructor.
		/// </summary>
		protected virtual SqlCommand TransformToCorpFees() {
			var cmd = new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = @"
update rstSpecialServicesCorpRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
from
	rstSpecialServicesCorpRates r
	inner join tmp_StandardFormatSpecialServices t on r.CarrierServiceSpecialService_ID = t.CSSSID and IsNull(r.ExpirationDate, @effectiveDate) >= @effectiveDate
;
insert into rstSpecialServicesCorpRates (CarrierServiceSpecialService_ID, MinimumAmount, MaximumAmount, ChargeType, ChargeFee, ChargeUnit, MinimumCharge, MaximumCharge, CalculationField, EffectiveDate, ExpirationDate)
select t.CSSSID, t.MinimumAmount, t.MaximumAmount, t.ChargeType, t.ChargeFee, t.ChargeUnit, t.MinimumCharge, t.MaximumCharge, t.CalculationField, IsNull(t.EffectiveDate, @effectiveDate), t.ExpirationDate
from tmp_StandardFormatSpecialServices t
"
			};
			// .Date drops the caller's time of day. With that midnight as the effective date,
			// dateadd(s,-1,...) ends the old fees at 23:59:59 the day before; a fee whose
			// expiration already falls before that midnight is left alone.
			cmd.Parameters.Add(new SqlParameter("@effectiveDate", SqlDbType.DateTime) { Value = this.effectiveDate.Date });
			return cmd;
		}

		/// <summary>
		/// Adds the 'Corp Fee' history type when it is absent, then logs the file path under it as
		/// an 'Added' event for site 'ALL'.
		/// </summary>
		protected virtual SqlCommand LogImport(string path) {
			var cmd = new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = @"
if not exists(select 1 from rstAdminHistoryObjectTypes where HistoryObjectType = 'Corp Fee') begin
	insert into rstAdminHistoryObjectTypes (HistoryObjectType) values ('Corp Fee')
end
insert into rstAdminHistory ([DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName) select getdate(),'Corp Fee',@path,'Added',null,null,'ALL'
"
			};
			cmd.Parameters.AddWithValue("@path", path);
			return cmd;
		}
	}
}
