/*
 * Imports a carrier rate grid from CSV files into the published rate table rstPubRates under one
 * effective date. The constructor reads the current carrier/service codes into serviceMap.
 * FormatRates then turns each numeric grid cell into one DataTable row, resolving service IDs
 * through that map and recording each carrier it sees in rateGroupCarriers. LoadRates runs
 * FormatRates first and then, in one loader transaction, rebuilds the tmp_PRGCFormatRates staging
 * table, bulk loads it, resets each recorded carrier's rate groups, and expires and replaces the
 * open rates of the staged services.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import.PRGC {
    /// <summary>
    /// Instances keep state between calls: serviceMap is filled once at construction, and
    /// rateGroupCarriers only grows, so a later LoadRates on the same instance also reruns
    /// rate-group setup for carriers from earlier files.
    /// </summary>
    public class PRGCRateImportHelper {
        private readonly string connectionString;
        private readonly DateTime effectiveDate;
        /// <summary>
        /// Current service IDs keyed by carrier abbreviation and service code; MapServices fills it
        /// and GetServiceMap reads it.
        /// </summary>
        private HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();
        /// <summary>
        /// Carrier abbreviations from parsed files, compared case-sensitively; LoadRates runs
        /// AddRateGroupForCarrierIfNeeded once for each.
        /// </summary>
        private HashSet<string> rateGroupCarriers = new HashSet<string>();
        public PRGCRateImportHelper(DateTime effectiveDate, string connectionString) {
            this.connectionString = connectionString;
            this.effectiveDate = effectiveDate;
            // Queries the database during construction, so the connection string must already work
            // before any file is read.
            MapServices();
        }
        public virtual void LoadRates(string path) {
            // FormatRates must finish before the transaction starts. It fills rateGroupCarriers,
            // which the loop below reads, and it throws for an already loaded carrier before
            // anything is written.
            var rates = FormatRates(new[] { path });
            using (DataLoader loader = new DataLoader(connectionString)) {
                loader.BeginTransaction();
                try {
                    // Drops and recreates the staging table so that it holds only this import's
                    // rows.
                    loader.Execute(InitTempPRGCFormatRatesTable);
                    loader.Load("tmp_PRGCFormatRates", rates);
                    // The rate groups, the expiration and the insert run in the loader's
                    // transaction, so a failure leaves the old rate groups and rates current.
                    foreach (var carrier in rateGroupCarriers) loader.Execute(AddRateGroupForCarrierIfNeeded(carrier));
                    loader.Execute(TransformToPubRates(effectiveDate));
                    loader.CommitTransaction();
                } catch {
                    loader.RollbackTransaction();
                    // A bare throw keeps the original exception and its stack trace after the
                    // rollback.
                    throw;
                }
            }
        }
        /// <summary>
        /// Expected layout of each file: line one holds a carrier abbreviation per column, line two
        /// a service code and line three a zone number; each following line holds a weight in
        /// column 0 and a rate in each service column. Example: with carrier "AB", service "G" and
        /// zone "5" in column 3, the line "2.5,...,12.40" yields a row for the AB/G service ID,
        /// zone 5, weight 2.5 and rate 12.40. All paths fill one table.
        /// </summary>
        public virtual DataTable FormatRates(string[] paths) {
            DataTable table = MakeRateTable();
            foreach (var path in paths) {
                using (var sr = new StreamReader(File.OpenRead(path))) {
                    CsvReader reader = new CsvReader(sr, 0);
                    string[] carrierRow = reader.GetNextRow();
                    string[] serviceRow = reader.GetNextRow();
                    string[] zoneRow = reader.GetNextRow();
                    // Lines after the first stopping point are ignored.
                    while (!reader.EndOfStream) {
                        string[] row = reader.GetNextRow();
                        // A last line without a line break is still a row; only a blank one ends here.
                        if (reader.EndOfStream && row.Length == 0) break; // The last row is blank
                        if (row.Length == 0) break; // Stop at the first blank line
                        if (IsNumber(row[0]) == false) break; // Stop at the first row without a weight
                        decimal weight = Convert.ToDecimal(row[0]); // The first column contains the weight
                        for (int i = 1; i < row.Length; i++) {
                            if (IsNumber(row[i]) == false) continue; // skip service with no rates.
                            // This check runs on its own connection, outside the loader's transaction,
                            // once for every rate cell. The file's carriers get their rate group in
                            // the transaction.
                            if (RatesAreAlreadyLoaded(carrierRow[i])) {
                                throw new Exception($"A rate file for carrier {carrierRow[i]} has already been loaded with the same or newer effective date.");
                            }
                            // GetServiceMap throws when the carrier/service pair has no current
                            // service or matches more than one, which aborts the whole parse.
                            ServiceMap entry = GetServiceMap(carrierRow[i], serviceRow[i]);
                            rateGroupCarriers.Add(carrierRow[i]);
                            DataRow newRow = table.NewRow();
                            newRow["CarrierService_ID"] = entry.ServiceID;
                            // Every row gets rate group 1, the only group
                            // AddRateGroupForCarrierIfNeeded leaves for the carrier.
                            newRow["RateGroup_ID"] = 1;
                            // The zone goes through decimal and is cast to int, so "5" and "5.0"
                            // both give 5, and a fraction is truncated ("5.9" gives 5).
                            newRow["Zone_ID"] = (int)Convert.ToDecimal(zoneRow[i]);
                            newRow["ShipWeight"] = weight;
                            // IsNumber has just accepted this cell, so GetNumber's zero fallback
                            // does not apply here.
                            newRow["PubRate"] = GetNumber(row[i]);
                            newRow["EffectiveDate"] = effectiveDate;
                            table.Rows.Add(newRow);
                        }
                    }
                }
            }
            return table;
        }
        /// <summary>
        /// Column names and order match the tmp_PRGCFormatRates staging table that
        /// InitTempPRGCFormatRatesTable creates and LoadRates fills from this table.
        /// </summary>
        protected virtual DataTable MakeRateTable() {
            var table = new DataTable("tmp_PRGCFormatRates");
            table.Columns.Add(new DataColumn("CarrierService_ID", typeof(int)));
            table.Columns.Add(new DataColumn("RateGroup_ID", typeof(int)));
            table.Columns.Add(new DataColumn("Zone_ID", typeof(int)));
            table.Columns.Add(new DataColumn("ShipWeight", typeof(decimal)));
            table.Columns.Add(new DataColumn("PubRate", typeof(decimal)));
            table.Columns.Add(new DataColumn("EffectiveDate", typeof(DateTime)));
            foreach (DataColumn column in table.Columns) {
                if (column.DataType == typeof(DateTime)) {
                    column.DateTimeMode = DataSetDateTime.Utc;
                }
            }
            return table;
        }
        /// <summary>
        /// The primary key covers service, rate group, zone, weight and effective date, so two
        /// cells that resolve to the same service, zone and weight in one import violate it.
        /// ShipWeight is stored as real here, although the DataTable holds it as decimal.
        /// </summary>
        protected virtual string InitTempPRGCFormatRatesTable {
            get {
                return @"
                        if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_PRGCFormatRates') begin
	                       drop table [tmp_PRGCFormatRates]
                        end;
                        CREATE TABLE [tmp_PRGCFormatRates](
                            [CarrierService_ID] [int] NOT NULL,
                            [RateGroup_ID] [int] NOT NULL,
                            [Zone_ID] [int] NOT NULL,
                            [ShipWeight] [real] NOT NULL,
                            [PubRate] [money] NOT NULL,
                            [EffectiveDate] [datetime] NOT NULL,
                         CONSTRAINT [PK_tmp_PRGCFormatRates] PRIMARY KEY CLUSTERED 
                        (
                            [CarrierService_ID] ASC,
                            [RateGroup_ID] ASC,
                            [Zone_ID] ASC,
                            [ShipWeight] ASC,
                            [EffectiveDate] ASC
                        ) ON [PRIMARY]
                        ) ON [PRIMARY]
                        ";
            }
        }
        /// <summary>
        /// Runs as one batch in the loader's transaction. First, every open row of any service
        /// present in the staging table is closed at one second before midnight of the effective
        /// day; then all staged rows are inserted as the new open rates. Services absent from the
        /// file keep their open rates. The order matters: inserting first would let the update
        /// expire the new rows too, since they also have no ExpirationDate. The parameter shadows
        /// the field of the same name, and LoadRates passes the field.
        /// </summary>
        protected virtual SqlCommand TransformToPubRates(DateTime effectiveDate) {
            string sql = @"update rstPubRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
                                from 
	                                rstPubRates r
	                                inner join tmp_PRGCFormatRates t on r.CarrierService_ID = t.CarrierService_ID
                                where   r.ExpirationDate is null
                                ;
                                insert into rstPubRates (CarrierService_ID,RateGroup_ID,Zone_ID,ShipWeight,PubRate,EffectiveDate)
                                select 
	                                t.CarrierService_ID,
	                                t.RateGroup_ID, 
	                                t.Zone_ID,
	                                t.ShipWeight,
	                                t.PubRate,
	                                t.EffectiveDate
                                from 
	                                tmp_PRGCFormatRates t";
            return new SqlCommand {
                CommandType = CommandType.Text,
                CommandText = sql,
                Parameters = { 
                                new SqlParameter("@effectiveDate", SqlDbType.DateTime) {
                                    // .Date drops the time, so expired rows end at 23:59:59 of the
                                    // previous day. Inserted rows take EffectiveDate from the
                                    // staging table, which carries the full value.
                                    Value = effectiveDate.Date
                                }}
            };
        }
        /// <summary>
        /// For an abbreviation found in rstCarriers, deletes every rate group other than ID 1. It
        /// then inserts group 1 if none is left, or rewrites the remaining group-1 rows with the
        /// fixed origin, ship-to and rating type values. An unknown abbreviation changes nothing.
        /// The command has no connection; LoadRates runs it through the loader inside its
        /// transaction.
        /// </summary>
        public SqlCommand AddRateGroupForCarrierIfNeeded(string carrierAbbreviation) {
            string sql = @"declare @carrierID int
select @carrierID  = CarrierID from rstCarriers where CarrierAbbreviation = @carrierAbbreviation
if @carrierID is not null begin 
	delete from rstRateGroups where Carrier_ID = @carrierID and RateGroupID <> 1;
	if not exists (SELECT 1 FROM rstRateGroups where Carrier_ID = @carrierID)
	begin
		insert into rstRateGroups (RateGroupID, Carrier_ID,OriginCountry_ID,ShipToCountry_ID,RatingType) 
		values (1,@carrierID,223,223,'Z')
	end else begin
		update rstRateGroups set 
			RateGroupID = 1, 
			OriginCountry_ID = 223, 
			ShipToCountry_ID = 223, 
			RatingType = 'Z'
		where
			Carrier_ID = @carrierID
		;
	
	end
end
;                           ";
            var command = new SqlCommand(sql);
            command.Parameters.Add(new SqlParameter("@carrierAbbreviation", carrierAbbreviation));
            return command;
        }
        /// <summary>
        /// Counts open rates for the carrier whose effective day is on or after the import's day.
        /// DATEDIFF(d, existing, new) &lt;= 0 holds when the existing day is not earlier: an open
        /// rate effective the same day gives 0 and counts, and one effective three days earlier
        /// gives 3 and does not. Each call opens its own connection, and CommandTimeout 0 removes
        /// the time limit.
        /// </summary>
        public bool RatesAreAlreadyLoaded(string carrierAbbreviation) {
            string sql = @"
                            SELECT	COUNT(1)
                            FROM	rstPubRates r
		                            inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
		                            inner join rstCarriers on Carrier_ID = CarrierID
                            WHERE	CarrierAbbreviation = @carrierAbbreviation
                            AND		DATEDIFF(d, r.EffectiveDate, @effectiveDate) <= 0
                            AND		r.ExpirationDate is null
                            ";
            using (var con = new SqlConnection(connectionString)) {
                con.Open();
                var command = con.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.Parameters.Add(new SqlParameter("@carrierAbbreviation", carrierAbbreviation));
                command.Parameters.Add(new SqlParameter("@effectiveDate", effectiveDate));
                return ((int)command.ExecuteScalar() > 0);
            }
        }
        /// <summary>
        /// Matches carrier and service ignoring case; Single throws when there is no match or more
        /// than one.
        /// </summary>
        protected virtual ServiceMap GetServiceMap(string carrier, string service) {
            return (from x in serviceMap
                    where x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase)
                    select x).Single();
        }
        /// <summary>
        /// Loads only services with no ExpirationDate, so a code that exists only on an expired
        /// service cannot be resolved. The set is cleared before filling, so another call replaces
        /// the map.
        /// </summary>
        protected virtual void MapServices() {
            string sql = @"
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
            using (var con = new SqlConnection(connectionString)) {
                con.Open();
                using (var com = new SqlCommand(sql, con)) {
                    using (SqlDataReader reader = com.ExecuteReader()) {
                        serviceMap.Clear();
                        while (reader.Read()) {
                            serviceMap.Add(new ServiceMap() {
                                Carrier = reader.GetString(0),
                                Service = reader.GetString(1),
                                ServiceID = reader.GetInt32(2)
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// NumberStyles.Any with the current culture also accepts currency symbols, group
        /// separators, parentheses and exponents, e.g. "$1,234.50" under an en-US culture.
        /// </summary>
        protected virtual bool IsNumber(string value) {
            decimal result;
            return Decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result);
        }
        /// <summary>
        /// Returns 0 when the text does not parse; FormatRates calls it only after IsNumber has
        /// accepted the same text.
        /// </summary>
        protected virtual decimal GetNumber(string value) {
            decimal result;
            Decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result);
            return result;
        }
        /// <summary>
        /// One current service: the carrier abbreviation, the service code and its
        /// CarrierServiceId.
        /// </summary>
        public class ServiceMap {
            public string Carrier { get; set; }
            public string Service { get; set; }
            public int ServiceID { get; set; }
        }
    }
}
