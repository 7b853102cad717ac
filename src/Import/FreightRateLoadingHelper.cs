/*
 * Moves the rows staged in rstFreightRateImport into rstFreightPubRates for one freight company
 * and destination country, inside a single DataLoader transaction. LoadRates first refuses the
 * load if a current rate already has the same or a later effective day. It then deletes rates that
 * were already expired, expires the current ones, drops the table's key and indexes, inserts the
 * transformed staging rows and writes a history entry. Every step finds its rows through the
 * origin zip codes in the staging table, so FreightRateStagingHelper must fill that table first.
 * After a successful load the key and indexes stay dropped until FreightRateIndexHelper.Build
 * runs; after a failure LoadRates calls Build itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class FreightRateLoadingHelper {
        readonly string connectionString;
        public FreightRateLoadingHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Throws before any change is made when RatesAreAlreadyLoaded finds a current rate that
        /// blocks this load. Otherwise it runs the five commands in a fixed order and commits them
        /// together.
        /// </summary>
        public virtual void LoadRates(string path, string freightCompany, string destinationCountry, DateTime effectiveDate)
        {
            if (RatesAreAlreadyLoaded(freightCompany, destinationCountry, effectiveDate))
                throw new Exception("A rate file has already been loaded with the same or newer effective date.");

            using (var loader = new DataLoader(connectionString))
            {
                loader.BeginTransaction();
                try
                {
                    // RemoveExpired has to run before SetExpired, or it would delete the rows this
                    // load has just expired. In this order each origin keeps at most two
                    // generations: with loads A, B and C, the third load deletes A (expired by the
                    // second), expires B and inserts C.
                    using (var cmd = RemoveExpired(freightCompany, destinationCountry)) loader.Execute(cmd);
                    using (var cmd = SetExpired(freightCompany, destinationCountry, effectiveDate)) loader.Execute(cmd);
                    // The primary key and both indexes are dropped before the insert, so the
                    // insert runs without the primary key in place. Later,
                    // FreightRateIndexHelper.Build adds back the primary key and
                    // UK_rstFreightPubRates3.
                    loader.Execute(this.DropIndexes);
                    // The insert reads the staging table as it stands now, so the rows staged
                    // earlier by FreightRateStagingHelper are what get loaded.
                    using (var cmd = TransformToFreightRates(freightCompany, destinationCountry, effectiveDate)) loader.Execute(cmd);
                    // The history entry is written in the same transaction, so it is only kept
                    // when the rates are committed.
                    using (var cmd = LogImport(path, freightCompany)) loader.Execute(cmd);
                    loader.CommitTransaction();
                }
                catch (Exception)
                {
                    // The rollback runs first. Then Build tries to put the key and index back, and
                    // any error from Build is swallowed, so the exception that stopped the load is
                    // the one that reaches the caller.
                    loader.RollbackTransaction();
                    try
                    {
                        new FreightRateIndexHelper(this.connectionString).Build();
                    }
                    catch
                    {
                        //Failed to rebuild, so we throw the exception that was thrown in trying to load
                        //the file.  
                    }

                    // Rethrown as it was caught, so callers see where the load failed.
                    throw;
                }
            }
        }

		public bool RatesAreAlreadyLoaded(string freightCompany, string destinationCountry, DateTime effectiveDate) {
			string sql = @"if exists
		                            (
			                            SELECT	1 
			                            FROM	rstFreightPubRates
					                            inner join rstCountries on ShipToCountry_ID = CountryID
					                            inner join (select distinct OriginZipCode FROM rstFreightRateImport) v  on OriginZipStart = v.OriginZipCode	
			                            WHERE	FreightCompany = @freightCompany
			                            AND		CountryName = @destinationCountry
			                            AND		DATEDIFF(d, EffectiveDate, @effectiveDate) <= 0
			                            AND		ExpirationDate is null
		                            ) begin 
			                            select 1 x
	                            end else begin 
		                            select 0 x 
	                            end 
                            ";
			
            using(var conn = new SqlConnection(connectionString))
			{
				conn.Open();
				var command = conn.CreateCommand();
				command.CommandText = sql;
				// A CommandTimeout of zero lets the query run with no time limit.
				command.CommandTimeout = 0;
				command.Parameters.Add(new SqlParameter("@freightCompany", freightCompany));
				command.Parameters.Add(new SqlParameter("@destinationCountry", destinationCountry));
				command.Parameters.Add(new SqlParameter("@effectiveDate", effectiveDate));
				// Both branches of the batch select a single int column x holding 0 or 1, so
				// ExecuteScalar returns that value and the cast to int holds.
				return (int)command.ExecuteScalar() > 0;
			}
		}

		/// <summary>
		/// Builds, but does not run, a command that logs the import in rstAdminHistory as an
		/// 'Added' event of object type 'Freight Rate'. It first inserts that object type into
		/// rstAdminHistoryObjectTypes if the type is missing.
		/// </summary>
		private SqlCommand LogImport(string path, string freightCompany) {
            string sql = @"
if not exists(select 1 from rstAdminHistoryObjectTypes where HistoryObjectType = 'Freight Rate') begin
	insert into rstAdminHistoryObjectTypes (HistoryObjectType) values ('Freight Rate')
end 
insert into rstAdminHistory ([DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName) select getdate(),'Freight Rate',left(@path,255),'Added',null,null,null
";

            var cmd = new SqlCommand {
                CommandType = CommandType.Text,
                CommandText = sql
            };
            // ObjectName is the file name, without its directory, joined directly to the company
            // name. For example, C:\in\rates.csv with company X gives rates.csvX, and the SQL
            // keeps only the first 255 characters.
            cmd.Parameters.AddWithValue("@path", (System.IO.Path.GetFileName(path)+freightCompany));

            return cmd;
		}
        
		/// <summary>
		/// Cross joins each staged row with nine weight bands, so one staged row becomes nine rate
		/// rows, and each row takes its rate from the WeightBreak column of its band. A blank
		/// amount becomes null through NullIf, then 0 through IsNull, before the cast to money.
		/// Class 77 is stored as 77.5 and class 92 as 92.5. For Canada, destination codes are
		/// filled out to six characters: a low of 'A1B' becomes 'A1B0A0' and a high of 'A1B'
		/// becomes 'A1B9Z9', so the pair covers every code that starts with A1B.
		/// </summary>
		private SqlCommand TransformToFreightRates(string freightCompany, string destinationCountry, DateTime effectiveDate) {
			// Origin zips are trimmed and padded on the left with zeros to five characters, so
			// '123' becomes '00123' and a blank becomes '00000'; start and end get the same value.
			// For other countries, a three-character destination is padded on the right instead,
			// so a low and high of '123' give the range 12300 to 12399. Four-character values get
			// a leading zero, a blank low becomes 00000 and a blank high becomes 99999.
			var sql = @"
insert into rstFreightPubRates(FreightCompany,OriginCountry_ID,OriginZipStart,OriginZipEnd,ShipToCountry_ID,ShipToZipStart,ShipToZipEnd,FreightClass,ShipWeightFrom,ShipWeightTo,FreightPubRate,MinimumCharge,EffectiveDate,ExpirationDate)
select  
    @freightCompany as FreightCompany,
    223 as OriginCountry_ID,
    case  
		when len(ltrim(rtrim(t.OriginZipCode))) = 4 then '0' + ltrim(rtrim(t.OriginZipCode))
		when len(ltrim(rtrim(t.OriginZipCode))) = 3 then '00' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 2 then '000' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 1 then '0000' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 0 then '00000'
        else ltrim(rtrim(t.OriginZipCode))
    end as OriginZipStart,
    case  
		when len(ltrim(rtrim(t.OriginZipCode))) = 4 then '0' + ltrim(rtrim(t.OriginZipCode))
		when len(ltrim(rtrim(t.OriginZipCode))) = 3 then '00' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 2 then '000' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 1 then '0000' + ltrim(rtrim(t.OriginZipCode))
        when len(ltrim(rtrim(t.OriginZipCode))) = 0 then '00000'
        else ltrim(rtrim(t.OriginZipCode))
    end as OriginZipEnd,
    (Select CountryId from rstCountries where CountryName=@destinationCountry) as ShipToCountry_ID,
    case 
        when @destinationCountry = 'Canada' then  
            case 
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 3 then  ltrim(rtrim(t.DestinationLowZipCode)) + '0A0' 
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 4 then  ltrim(rtrim(t.DestinationLowZipCode)) + 'A0' 
                when len(ltrim(rtrim(t.DestinationLowZipCode))) = 5 then ltrim(rtrim(t.DestinationLowZipCode)) + '0' 
                else ltrim(rtrim(t.DestinationLowZipCode)) 
            end
        else 
			case  
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 4 then '0' + ltrim(rtrim(t.DestinationLowZipCode))
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 3 then ltrim(rtrim(t.DestinationLowZipCode)) + '00'
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 2 then '000' + ltrim(rtrim(t.DestinationLowZipCode))
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 1 then '0000' + ltrim(rtrim(t.DestinationLowZipCode))
				when len(ltrim(rtrim(t.DestinationLowZipCode))) = 0 then '00000'
				else ltrim(rtrim(t.DestinationLowZipCode))
			end 
    end as ShipToZipStart,
    case 
        when @destinationCountry = 'Canada' then  
            case 
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 5 then ltrim(rtrim(t.DestinationHighZipCode)) + '9'
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 4 then ltrim(rtrim(t.DestinationHighZipCode)) + 'Z9'
                when len(ltrim(rtrim(t.DestinationHighZipCode))) = 3 then ltrim(rtrim(t.DestinationHighZipCode)) + '9Z9'
                when len(ltrim(rtrim(t.DestinationHighZipCode))) = 2 then ltrim(rtrim(t.DestinationHighZipCode)) + '09Z9'
                else ltrim(rtrim(t.DestinationHighZipCode))
            end
        else 
			case  
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 4 then '0' + ltrim(rtrim(t.DestinationHighZipCode))
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 3 then ltrim(rtrim(t.DestinationHighZipCode)) + '99'
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 2 then '000' + ltrim(rtrim(t.DestinationHighZipCode))
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 1 then '0000' + ltrim(rtrim(t.DestinationHighZipCode))
				when len(ltrim(rtrim(t.DestinationHighZipCode))) = 0 then '99999'
				else ltrim(rtrim(t.DestinationHighZipCode))
			end
    end as ShipToZipEnd,
    case ltrim(rtrim(t.Class)) when '77' then '77.5' when '92' then '92.5' else ltrim(rtrim(t.Class)) end as FreightClass,
    ShipWeightFrom,
    ShipWeightTo,
    case WeightBreakID 
        when 1 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak1)),''),0) as money)
        when 2 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak2)),''),0) as money)
        when 3 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak3)),''),0) as money)
        when 4 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak4)),''),0) as money)
        when 5 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak5)),''),0) as money)
        when 6 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak6)),''),0) as money)
        when 7 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak7)),''),0) as money)
        when 8 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak8)),''),0) as money)
        when 9 then cast(IsNull(NullIf(ltrim(rtrim(t.WeightBreak9)),''),0) as money)
        end as FreightPubRate,
    cast(IsNull(NullIf(ltrim(rtrim(t.MinimumCharge)),''),0) as money) as MinimumCharge,
    @effectiveDate as EffectiveDate,
    null as ExpirationDate
from 
    rstFreightRateImport t
    cross join 
    (
        select 1 as WeightBreakID, -1 as ShipWeightFrom, 499 as ShipWeightTo union 
        select 2 as WeightBreakID, 500 as ShipWeightFrom, 999 as ShipWeightTo union
        select 3 as WeightBreakID, 1000 as ShipWeightFrom, 1999 as ShipWeightTo union
        select 4 as WeightBreakID, 2000 as ShipWeightFrom, 4999 as ShipWeightTo union
        select 5 as WeightBreakID, 5000 as ShipWeightFrom, 9999 as ShipWeightTo union
        select 6 as WeightBreakID, 10000 as ShipWeightFrom, 19999 as ShipWeightTo union
        select 7 as WeightBreakID, 20000 as ShipWeightFrom, 29999 as ShipWeightTo union
        select 8 as WeightBreakID, 30000 as ShipWeightFrom, 39999 as ShipWeightTo union
        select 9 as WeightBreakID, 40000 as ShipWeightFrom, -1 as ShipWeightTo
    ) WeightBreaks";

			// @destinationCountry is compared with the literal 'Canada' and also looked up by
			// CountryName in rstCountries. ShipToCountry_ID comes out null when no country name
			// matches.
			return new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = sql,
				Parameters = {
					new SqlParameter("@freightCompany", freightCompany),
					new SqlParameter("@destinationCountry", destinationCountry),
					new SqlParameter("@effectiveDate", effectiveDate)
				}
			};
		}
        
		/// <summary>
		/// Deletes this company's rows that already have an ExpirationDate and whose OriginZipStart
		/// appears in the staging table. The destination is matched only by the form of
		/// ShipToZipStart: for Canada, rows whose ShipToZipStart is not numeric; for any other
		/// country, rows where it is numeric. The country name itself is not compared.
		/// </summary>
		private SqlCommand RemoveExpired(string freightCompany, string destinationCountry) {
			var sql = @" delete from rstFreightPubRates 
                            from 
	                            rstFreightPubRates 
	                            inner join (select distinct OriginZipCode FROM rstFreightRateImport) v  on OriginZipStart = v.OriginZipCode and FreightCompany = @freightCompany and ExpirationDate is not null
                            where 
	                            ISNUMERIC(ShipToZipStart) = case when @destinationCountry = 'Canada' then 0 else 1 end
                            ;";

			return new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = sql,
				Parameters = {
					new SqlParameter("@freightCompany", freightCompany),
					new SqlParameter("@destinationCountry", destinationCountry)
				}
			};
		}

		/// <summary>
		/// Expires the current rows, matched the same way as in RemoveExpired, by setting
		/// ExpirationDate to one second before effectiveDate. With an effective date at midnight,
		/// the old rates end at 23:59:59 on the day before, so old and new date ranges do not
		/// overlap.
		/// </summary>
		private SqlCommand SetExpired(string freightCompany, string destinationCountry, DateTime effectiveDate) {
			var sql = @"update rstFreightPubRates set ExpirationDate = dateadd(s,-1, @effectiveDate)
                            from 
	                            rstFreightPubRates 
	                            inner join (select distinct OriginZipCode FROM rstFreightRateImport) v  on OriginZipStart = v.OriginZipCode and FreightCompany = @freightCompany and ExpirationDate is null	
                            where 
	                            ISNUMERIC(ShipToZipStart) = case when @destinationCountry = 'Canada' then 0 else 1 end
                            ;";	
			return new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = sql,
				Parameters = {
					new SqlParameter("@effectiveDate", effectiveDate),
					new SqlParameter("@freightCompany", freightCompany),
					new SqlParameter("@destinationCountry", destinationCountry)
				}
			};
		}

		/// <summary>
		/// Each drop is guarded by a sysindexes lookup by name, so the batch skips objects that are
		/// already gone and can run more than once.
		/// </summary>
		private string DropIndexes {
			get {
				return @"
if exists(select 1 from sysindexes where name= 'UK_rstFreightPubRates3') drop index rstFreightPubRates.UK_rstFreightPubRates3;
if exists(select 1 from sysindexes where name= 'IX_rstFreightPubRates') drop index rstFreightPubRates.IX_rstFreightPubRates;
if exists (select 1 from sysindexes where name = 'PK_rstFreightPubRates') alter table [rstFreightPubRates] drop constraint [PK_rstFreightPubRates];
";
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
