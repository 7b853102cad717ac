/*
 * Imports a spreadsheet of corporate residential rates into the rate tables inside one
 * transaction. The constructor first loads three in-memory lookups from the database: active
 * services, zone rate groups, and fixed FDX international code rows. FormatRates reads each CSV:
 * three header rows give carrier, service and zone per column, and each later row gives a weight
 * and its rates. The lookups turn each header column into service, rate group and zone ids.
 * LoadRates stages the rows in a work table, closes the open rates of each listed service, inserts
 * the new rates, can also close negotiated rates, and logs the import.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import
{
    /// <summary>
    /// Holds the lookups for its whole life, so it reflects the database as of construction; a new
    /// instance is needed to pick up later service or rate group changes.
    /// </summary>
    public class StandardFormatCorpResRateHelper
    {
        /// <summary>
        /// Used by the constructor's three lookup queries and by the DataLoader in LoadRates.
        /// </summary>
        readonly string connectionString;
        readonly DateTime effectiveDate;
        /// <summary>
        /// Active carrier abbreviation and service code pairs with their service id, filled by
        /// MapServices and searched with Single in GetServiceMap.
        /// </summary>
        private HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();
        /// <summary>
        /// Carrier, service and zone to rate group rows from MapRateGroups; one zone can appear
        /// with several rate groups.
        /// </summary>
        private HashSet<RateGroupMap> rateGroupMap = new HashSet<RateGroupMap>();
        /// <summary>
        /// FDX international rows keyed by carrier, service and a code letter, filled by
        /// MapFdxiRateGroups.
        /// </summary>
        private HashSet<FdxiRateGroupMap> fdxiRateGroupMap = new HashSet<FdxiRateGroupMap>();

        /// <summary>
        /// Runs three queries at once, each on its own connection, so a bad connection string or
        /// missing table fails here rather than during an import.
        /// </summary>
        public StandardFormatCorpResRateHelper(DateTime effectiveDate, string connectionString)
        {
            this.connectionString = connectionString;
            this.effectiveDate = effectiveDate;
            // The lookups must be filled before FormatRates runs, since every rate column is
            // resolved against them.
            MapServices();
            MapRateGroups();
            MapFdxiRateGroups();
        }

        /// <summary>
        /// Parses the file before opening the transaction, so a malformed sheet or unknown service
        /// throws without touching the database. Within the transaction the order is: recreate the
        /// work table, load it, expire and insert corp rates, optionally expire negotiated rates,
        /// log, commit.
        /// </summary>
        public virtual void LoadRates(string path, CorpRateUsage usage)
        {
            var rateTable = FormatRates(new string[] { path });
            using (var loader = new DataLoader(this.connectionString))
            {
                loader.BeginTransaction();
                try
                {
                    // Drops and recreates the work table, so rows from an earlier run never reach
                    // the insert.
                    loader.Execute(this.InitTempStandardFormatCorpResRatesTable);
                    // Fills the work table from rateTable; the SQL that follows reads only this
                    // table.
                    loader.Load("tmp_StandardFormatCorpResRates", rateTable);

                    // Must run after Load, since both its update and its insert join to or select
                    // from the work table.
                    using (var insertToRates = this.TransformToCorpResRates(this.effectiveDate))
                    {
                        loader.Execute(insertToRates);
                    }
                    // Only an Import closes negotiated rates; other usage values leave
                    // rstNegResRates untouched.
                    if (usage == CorpRateUsage.Import)
                        loader.Execute(this.ExpireExistingNegRates(this.effectiveDate));

                    // Logged inside the same transaction, so a failed import leaves no history
                    // row.
                    using (var logCommand = LogImport(path))
                    {
                        loader.Execute(logCommand);
                    }
                    loader.CommitTransaction();
                }
                catch
                {
                    // Any failure in the steps above undoes all of them, and the exception is
                    // rethrown to the caller.
                    loader.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every path into a single DataTable. Example: headers "UPS", "GND", "5" in column 1
        /// and a row "2,7.50" give one row with the ids for UPS GND zone 5, weight 2 and rate 7.50.
        /// </summary>
        public virtual DataTable FormatRates(string[] paths)
        {
            var rateTable = MakeRateTable();

            foreach (var path in paths)
            {
                using (var reader = new StreamReader(File.OpenRead(path)))
                {
                    // The header rows are read by index with the same column positions as the data
                    // rows, so a data row longer than a header row throws on serviceRow[i] or its
                    // neighbours.
                    var csv = new CsvReader(reader, 0);
                    var carrierRow = csv.GetNextRow();
                    var serviceRow = csv.GetNextRow();
                    var zoneRow = csv.GetNextRow();
                    // Rows after the three headers are data rows; column 0 holds the weight and
                    // columns 1 onward hold one rate per header column.
                    while (!csv.EndOfStream)
                    {
                        string[] row = csv.GetNextRow();
                        // An empty row read at end of stream is skipped, which covers a trailing
                        // newline.
                        if (csv.EndOfStream && row.Length == 0)
                            continue;

                        // Rows with a non-numeric first cell, such as notes or subtotals, are
                        // skipped whole.
                        if (row.Length == 0 || !IsNumber(row[0]))
                            continue;

                        // Convert.ToDecimal parses with the current culture, matching the culture
                        // IsNumber uses.
                        decimal weight = Convert.ToDecimal(row[0]);

                        for (var i = 1; i < row.Length; i++)
                        {
                            // A blank or text cell leaves a gap: no rate is produced for that
                            // weight and column.
                            if (!IsNumber(row[i]))
                                continue;
                            DataRow dataRow = rateTable.NewRow();
                            RateGroupMap rateGroup;

                            // Any service header starting with "fdx", in any case, goes through
                            // the FDX international lookup, where the zone header holds a code
                            // letter instead of a number.
                            if (!serviceRow[i].StartsWith("fdx", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The zone header is parsed as decimal and cast, so "5" or "5.0"
                                // both give zone 5 and the cast drops any fraction.
                                rateGroup = MakeRateGroupMap(carrierRow[i], serviceRow[i], (int)Convert.ToDecimal(zoneRow[i]));
                            }
                            else
                            {
                                // The zone cell is passed as-is and compared to the code exactly,
                                // so "a" does not match "A".
                                rateGroup = MakeFdxiRateGroupMap(carrierRow[i], serviceRow[i], zoneRow[i]);
                            }
                            dataRow["CarrierService_Id"] = rateGroup.ServiceID;
                            dataRow["RateGroup_Id"] = rateGroup.RateGroup;
                            dataRow["Zone_Id"] = rateGroup.Zone;
                            dataRow["Weight"] = weight;
                            dataRow["CorpRate"] = GetNumber(row[i]);
                            // ExpirationDate is never set here, so every staged row leaves it
                            // null.
                            dataRow["EffectiveDate"] = this.effectiveDate;
                            rateTable.Rows.Add(dataRow);
                        }
                    }
                }
            }
            return rateTable;
        }

        /// <summary>
        /// Column names and types match what FormatRates writes; the table name matches the work
        /// table used by LoadRates.
        /// </summary>
        protected virtual DataTable MakeRateTable()
        {
            
            DataTable dt = new DataTable("tmp_StandardFormatCorpResRates");
            dt.Columns.Add(new DataColumn("CarrierService_Id", typeof(int)));
            dt.Columns.Add(new DataColumn("RateGroup_Id", typeof(int)));
            dt.Columns.Add(new DataColumn("Zone_Id", typeof(int)));
            dt.Columns.Add(new DataColumn("Weight", typeof(decimal)));
            dt.Columns.Add(new DataColumn("CorpRate", typeof(decimal)));
            dt.Columns.Add(new DataColumn("EffectiveDate", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("ExpirationDate", typeof(DateTime)));

            // Only EffectiveDate and ExpirationDate match this test; both get DataSetDateTime.Utc
            // as their DateTimeMode.
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.DataType == typeof(DateTime))
                {
                    dc.DateTimeMode = DataSetDateTime.Utc;
                }
            }
            return dt;
        }

        /// <summary>
        /// The work table's primary key is service, rate group, zone, weight and effective date, so
        /// two cells resolving to the same key in one load make the load fail and roll back.
        /// </summary>
        protected virtual string InitTempStandardFormatCorpResRatesTable
        {
            get
            {
                return @"
IF exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_StandardFormatCorpResRates') begin
	drop TABLE [tmp_StandardFormatCorpResRates]
end;
CREATE TABLE [tmp_StandardFormatCorpResRates]
(
	[CarrierService_ID] [int] NOT NULL,
    [RateGroup_ID] [int] NOT NULL,
    [Zone_ID] [int] NOT NULL,
    [ShipWeight] [real] NOT NULL,
    [CorpRate] [money] NOT NULL,
    [EffectiveDate] [datetime] NOT NULL,
    [ExpirationDate] [datetime] NULL, 
	constraint [PK_tmp_StandardFormatCorpResRates] PRIMARY KEY CLUSTERED
	(
		[CarrierService_ID] ASC,
        [RateGroup_ID] ASC,
        [Zone_ID] ASC,
        [ShipWeight] ASC,
        [EffectiveDate] ASC
	) on [PRIMARY]
) on [PRIMARY]
                        ";
            }
        }

        /// <summary>
        /// Closes negotiated rates for every service in the work table whose expiration is null or
        /// not before the effective date, setting it to one second before midnight of the effective
        /// day.
        /// </summary>
        protected virtual SqlCommand ExpireExistingNegRates(DateTime effectiveDate)
        {
            // Unlike the corp rate update, this also closes rows whose expiration lies on or after
            // the effective date, not only open ones.
            var sql = @"
update rstNegResRates set 
    ExpirationDate = dateadd(s,-1,@effectiveDate)
from 
	rstNegResRates t1
	inner join tmp_StandardFormatCorpResRates t2 on t1.CarrierService_ID = t2.CarrierService_ID and IsNull(t1.ExpirationDate, @effectiveDate) >= @effectiveDate
                            ";
            return new SqlCommand()
            {
                CommandType = CommandType.Text,
                CommandText = sql,
                Parameters = {
                    new SqlParameter("@effectiveDate",SqlDbType.DateTime){Value = effectiveDate.Date},
                }
            };
        }

        protected virtual SqlCommand TransformToCorpResRates(DateTime effectiveDate)
        {
            // The expiry runs before the insert. If the order were swapped, the join would also
            // expire the rates just inserted for the same services. Every open rate of a service
            // in the sheet is closed, whatever its rate group or zone.
            var sql = @"
update rstCorpResRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
from 
	rstCorpResRates
	inner join tmp_StandardFormatCorpResRates t on rstCorpResRates.CarrierService_Id = t.CarrierService_Id
where rstCorpResRates.ExpirationDate is null
;
insert into rstCorpResRates (CarrierService_Id, RateGroup_ID, Zone_Id,ShipWeight,CorpRate,EffectiveDate,ExpirationDate)
select 
	t.CarrierService_Id,
	t.RateGroup_ID, 
	t.Zone_Id,
	t.ShipWeight,
	t.CorpRate,
	t.EffectiveDate,
	t.ExpirationDate
from 
	tmp_StandardFormatCorpResRates t
                            ";
            // The time of day is dropped from effectiveDate, so both statements work on midnight
            // of that day.
            return new SqlCommand()
            {
                CommandType = CommandType.Text,
                CommandText = sql,
                Parameters = {
                    new SqlParameter("@effectiveDate",SqlDbType.DateTime){Value = effectiveDate.Date},
                }
            };
        }
        /// <summary>
        /// Records one history row per import with the file path as the object name.
        /// </summary>
        protected virtual SqlCommand LogImport(string path)
        {
            // Adds the 'Corp Res Rate' history type if absent, so the history insert that follows
            // always has a type row to match.
            string sql = @"
if not exists(select 1 from rstAdminHistoryObjectTypes where HistoryObjectType = 'Corp Res Rate') begin
	insert into rstAdminHistoryObjectTypes (HistoryObjectType) values ('Corp Res Rate')
end 
insert into rstAdminHistory ([DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName) select getdate(),'Corp Res Rate',@path,'Added',null,null,'ALL'
";
            var cmd = new SqlCommand()
            {
                CommandType = CommandType.Text,
                CommandText = sql,
            };
            // The path is sent as a parameter rather than pasted into the SQL, so quotes in a file
            // name do not break the statement.
            cmd.Parameters.AddWithValue("@path", path);
            return cmd;
        }

        /// <summary>
        /// Same pattern as MakeRateTable for a special services table, with its DateTime columns
        /// set to UTC mode.
        /// </summary>
        protected virtual DataTable MakeSpecialServiceRateTable()
        {
            DataTable dt = new DataTable("tmp_StandardFormatSpecialServices");
            dt.Columns.Add(new DataColumn("SpecialServiceName", typeof(string)));
            dt.Columns.Add(new DataColumn("SpecialServiceId", typeof(int)));
            dt.Columns.Add(new DataColumn("ServiceCode", typeof(string)));
            dt.Columns.Add(new DataColumn("ServiceName", typeof(string)));
            dt.Columns.Add(new DataColumn("CarrierServiceId", typeof(int)));
            dt.Columns.Add(new DataColumn("SPFlag", typeof(string)));
            dt.Columns.Add(new DataColumn("CSSSID", typeof(int)));
            dt.Columns.Add(new DataColumn("MinimumAmount", typeof(decimal)));
            dt.Columns.Add(new DataColumn("MaximumAmount", typeof(decimal)));
            dt.Columns.Add(new DataColumn("ChargeType", typeof(string)));
            dt.Columns.Add(new DataColumn("ChargeFee", typeof(decimal)));
            dt.Columns.Add(new DataColumn("ChargeUnit", typeof(decimal)));
            dt.Columns.Add(new DataColumn("MinimumCharge", typeof(decimal)));
            dt.Columns.Add(new DataColumn("MaximumCharge", typeof(decimal)));
            dt.Columns.Add(new DataColumn("CalculationField", typeof(string)));
            dt.Columns.Add(new DataColumn("EffectiveDate", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("ExpirationDate", typeof(DateTime)));

            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.DataType == typeof(DateTime))
                {
                    dc.DateTimeMode = DataSetDateTime.Utc;
                }
            }
            return dt;
        }

        /// <summary>
        /// Resolves a numeric-zone column. Example: carrier "UPS", service "GND", zone 5 with no
        /// rate group loaded for that zone gives the service's id, zone 5 and rate group 1.
        /// </summary>
        protected virtual RateGroupMap MakeRateGroupMap(string carrier, string service, int zone)
        {
            // Looked up first so an unknown or ambiguous service throws even when a rate group row
            // would have matched.
            var smap = GetServiceMap(carrier, service);
            var map = GetRateGroupMap(carrier, service, zone);
            if (map != null)
                return map;
            // Fallback when no rate group row exists for the zone: the service id comes from the
            // service lookup and the rate group is fixed at 1.
            return new RateGroupMap()
            {
                Carrier = smap.Carrier,
                Service = smap.Service,
                ServiceID = smap.ServiceID,
                Zone = zone,
                RateGroup = 1
            };
        }

        /// <summary>
        /// Resolves an FDX international column by its code letter and returns the matching row as
        /// a RateGroupMap, or null when no row has that code.
        /// </summary>
        protected virtual RateGroupMap MakeFdxiRateGroupMap(string carrier, string service, string code)
        {
            // Its result is unused; the call only makes an unknown or ambiguous carrier and
            // service throw before the code lookup.
            GetServiceMap(carrier, service);
            return GetFdxiRateGroupMap(carrier, service, code);
        }

        /// <summary>
        /// Matches carrier and service ignoring case; Single throws InvalidOperationException when
        /// no row or more than one row matches.
        /// </summary>
        protected virtual ServiceMap GetServiceMap(string carrier, string service)
        {
            return this.serviceMap.Single(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase));
        }

        protected virtual RateGroupMap GetRateGroupMap(string carrier, string service, int zone)
        {
            // A carrier, service and zone with no rate group loaded gives null, and
            // MakeRateGroupMap then uses its fallback. A region zone that several rate groups serve
            // takes the lowest, as a zone does.
            return this.rateGroupMap.Where(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase) && x.Zone == zone).OrderBy(x => x.RateGroup).FirstOrDefault();
        }

        /// <summary>
        /// SingleOrDefault gives null with no match and throws when two rows share carrier, service
        /// and code.
        /// </summary>
        protected virtual RateGroupMap GetFdxiRateGroupMap(string carrier, string service, string code)
        {
            return this.fdxiRateGroupMap.SingleOrDefault(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase) && x.Code == code);
        }


        /// <summary>
        /// NumberStyles.Any also accepts currency symbols, thousands separators, exponents and
        /// parentheses in the current culture.
        /// </summary>
        protected virtual bool IsNumber(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out d);
        }
        /// <summary>
        /// Gives 0 when parsing fails; FormatRates only calls it after IsNumber passed.
        /// </summary>
        protected virtual decimal GetNumber(string value)
        {
            decimal d;
            decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out d);
            return d;
        }

        /// <summary>
        /// Fills serviceMap with active services only, those with a null ExpirationDate, so rates
        /// for an expired service fail in GetServiceMap.
        /// </summary>
        protected virtual void MapServices()
        {
            string commandText = @"
                            select distinct
	                            CarrierAbbreviation,
	                            ServiceCode,
	                            CarrierServiceId
                            from 
                                rstCarriers
	                            inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id 
                            where 
                                rstCarrierServices.ExpirationDate is null
                            ";
            using (var connection = new SqlConnection(this.connectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(commandText, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // Cleared before reading so a second call replaces the lookup instead of
                        // adding to it.
                        this.serviceMap.Clear();
                        while (reader.Read())
                        {
                            this.serviceMap.Add(new ServiceMap()
                            {
                                Carrier = reader.GetString(0),
                                Service = reader.GetString(1),
                                ServiceID = reader.GetInt32(2)
                            });
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Fills rateGroupMap from two sources. Ordinary zones take the lowest rate group whose
        /// origin and ship-to countries match the zone's. Region zones take every matching rate
        /// group under the region id, with union removing exact duplicates.
        /// </summary>
        protected virtual void MapRateGroups()
        {
            string commandText = @"
                            select 
                                CarrierAbbreviation,
                                ServiceCode,
                                CarrierServiceId,
                                ZoneId ,
                                Min(RateGroupId)as RateGroupId
                            from 
                                rstZones
                                inner join rstCarrierServices on CarrierServiceId = CarrierService_Id 
                                inner join rstCarriers on CarrierId = rstCarrierServices.Carrier_Id 
                                inner join rstRateGroups on CarrierId = rstRateGroups.Carrier_Id and rstZones.OriginCountry_Id = rstRateGroups.OriginCountry_Id and rstZones.ShipToCountry_Id = rstRateGroups.ShipToCountry_Id
                            group by 
                                CarrierAbbreviation,
                                ServiceCode,
                                CarrierServiceId,
                                ZoneId
                            union
                            select 
                                CarrierAbbreviation,
                                ServiceCode,
                                CarrierServiceId,
                                ZoneRegionID ZoneId ,
                                RateGroupId as RateGroupId
                            from 
                                rstZonesRegion
                                inner join rstCarrierServices on CarrierServiceId = CarrierService_Id  
                                inner join rstCarriers on CarrierId = rstCarrierServices.Carrier_Id 
                                inner join rstRateGroups on CarrierId = rstRateGroups.Carrier_Id and rstZonesRegion.OriginCountry_Id = rstRateGroups.OriginCountry_Id and rstZonesRegion.ShipToCountry_Id = rstRateGroups.ShipToCountry_Id
                            ";
            using (var connection = new SqlConnection(this.connectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(commandText, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // Cleared before reading so a second call replaces the lookup instead of
                        // adding to it.
                        this.rateGroupMap.Clear();
                        while (reader.Read())
                        {
                            this.rateGroupMap.Add(new RateGroupMap()
                            {
                                Carrier = reader.GetString(0),
                                Service = reader.GetString(1),
                                ServiceID = reader.GetInt32(2),
                                Zone = reader.GetInt32(3),
                                RateGroup = reader.GetInt32(4)
                            });
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row per active FDX service with service indicator 'I' for each code in the
        /// fixed list. For example, code 'A' gives rate group 4 and zone 5, codes C to O give zone
        /// 0, and codes Q and R give rate group 0.
        /// </summary>
        protected virtual void MapFdxiRateGroups()
        {
            string commandText = @"
                            select 
                                    CarrierAbbreviation,
                                    ServiceCode,
                                    CarrierServiceId,
		                            v.Code,
		                            v.RateGroup,
		                            v.Zone
                            from 
	                            rstCarrierServices 
                                inner join rstCarriers on CarrierId = rstCarrierServices.Carrier_Id 
	                            cross join 
	                            (
		                            select 'P' as Code,2 as RateGroup, 10 as Zone union 
		                            select 'A' as Code,4 as RateGroup, 5 as Zone union 
		                            select 'B' as Code,4 as RateGroup, 6 as Zone union 
		                            select 'C' as Code,7 as RateGroup, 0 as Zone union 
		                            select 'D' as Code,8 as RateGroup, 0 as Zone union 
		                            select 'E' as Code,9 as RateGroup, 0 as Zone union 
		                            select 'F' as Code,10 as RateGroup, 0 as Zone union 
		                            select 'G' as Code,11 as RateGroup, 0 as Zone union 
		                            select 'H' as Code,12 as RateGroup, 0 as Zone union 
		                            select 'I' as Code,13 as RateGroup, 0 as Zone union 
		                            select 'J' as Code,14 as RateGroup, 0 as Zone union 
		                            select 'K' as Code,15 as RateGroup, 0 as Zone union 
		                            select 'L' as Code,16 as RateGroup, 0 as Zone union 
		                            select 'M' as Code,17 as RateGroup, 0 as Zone union 
		                            select 'N' as Code,18 as RateGroup, 0 as Zone union 
		                            select 'O' as Code,19 as RateGroup, 0 as Zone union 
		                            select 'Q' as Code,0 as RateGroup, 51 as Zone union 
		                            select 'R' as Code,0 as RateGroup, 54 as Zone 
	                            ) v
                            where 
	                            CarrierAbbreviation = 'FDX' and ServiceIndicator = 'I'
	                            and rstCarrierServices.ExpirationDate is null
                            ";
            using (var connection = new SqlConnection(this.connectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(commandText, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // Cleared before reading so a second call replaces the lookup instead of
                        // adding to it.
                        this.fdxiRateGroupMap.Clear();
                        while (reader.Read())
                        {
                            this.fdxiRateGroupMap.Add(new FdxiRateGroupMap()
                            {
                                Carrier = reader.GetString(0),
                                Service = reader.GetString(1),
                                ServiceID = reader.GetInt32(2),
                                Code = reader.GetString(3),
                                RateGroup = reader.GetInt32(4),
                                Zone = reader.GetInt32(5)
                            });
                        }
                        return;
                    }
                }
            }
        }

    }
}
