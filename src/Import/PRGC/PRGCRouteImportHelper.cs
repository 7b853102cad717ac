/*
 * Imports a carrier route file into rstRoutes for one effective date. The constructor caches the
 * active carrier services, so each CSV row's carrier and service codes are resolved to a
 * CarrierService_ID in memory. LoadRoutes turns the file into an in-memory table through
 * FormatRoutes. Then, in one transaction, it recreates the staging table tmp_PRGCRoutesImport,
 * loads the rows into it and runs SQL that closes the carrier services' open routes and inserts
 * the new ones. A failure in any of these steps rolls them all back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import.PRGC
{
    class PRGCRouteImportHelper
    {
        private readonly string connectionString;
        /// <summary>
        /// Only the date part of this value reaches SQL, both in the already-loaded check and as
        /// the new routes' effective date.
        /// </summary>
        private readonly DateTime effectiveDate;
        /// <summary>
        /// Filled by MapServices and searched by GetServiceMap; it holds one entry per row the
        /// service query returns.
        /// </summary>
        private HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();

        public PRGCRouteImportHelper(DateTime effectiveDate, string connectionString)
        {
            this.connectionString = connectionString;
            this.effectiveDate = effectiveDate;

            // This must run before FormatRoutes, because GetServiceMap only searches this cache;
            // services added to the database after construction are not seen by this instance.
            MapServices();
        }

        public virtual void LoadRoutes(string path)
        {
            // The whole file is read and validated before the transaction starts, so a file
            // rejected while being read leaves every table unchanged.
            var dataTable = FormatRoutes(new[] { path });

            using (var data = new DataLoader(connectionString))
            {
                data.BeginTransaction();

                try
                {
                    // The staging table must exist before Load fills it, and the transform reads
                    // only from it, so these three steps cannot be reordered.
                    data.Execute(InitImportTable);
                    data.Load("tmp_PRGCRoutesImport", dataTable);
                    data.Execute(TransformToRoutes(effectiveDate));
                    data.CommitTransaction();
                }
                catch
                {
                    // The bare throw passes the original exception on after the staging table and
                    // route changes are undone.
                    data.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects columns carrier, service, origin zip, destination zip and route code. Reading
        /// ends at the first empty row or the first row with an empty route code, and any rows
        /// after it are ignored. Each row opens its own connection for the already-loaded check.
        /// </summary>
        public virtual DataTable FormatRoutes(string[] paths)
        {
            var data = MakeRouteTable();

            foreach (var path in paths)
            {
                using (var reader = new StreamReader(File.OpenRead(path)))
                {
                    var csv = new CsvReader(reader, 1);

                    while (!csv.EndOfStream)
                    {
                        var line = csv.GetNextRow();

                        // This break ends the whole file, not just the current row.
                        if (line.Length == 0 || string.IsNullOrEmpty(line[4]))
                            break;

                        // The check uses this helper's effective date, so one carrier with a newer
                        // or equal open route rejects the file before anything is written.
                        if (RoutesAreAlreadyLoaded(line[0]))
                            throw new Exception(string.Format("A route file for carrier {0} has already been loaded with the same or newer effective date.", line[0]));

                        // Throws when no cached service matches, which also ends the import before
                        // any write.
                        var service = GetServiceMap(line[0], line[1]);
                        var row = data.NewRow();
                        row["CarrierService_ID"] = service.ServiceID;
                        // FormatZip forces five characters to fit the varchar(5) staging columns.
                        row["OriginZip"] = FormatZip(line[2]);
                        row["DestinationZip"] = FormatZip(line[3]);
                        row["Route"] = FormatRoute(line[4]);
                        // The file has no Saturday column, so every imported route gets the same
                        // flag value.
                        row["SaturdayDelivery"] = 1;
                        data.Rows.Add(row);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Truncates to the 24 characters allowed by the staging Route column. For example, a
        /// 30-character code keeps its first 24 characters, and a null input becomes an empty
        /// string.
        /// </summary>
        protected string FormatRoute(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            if (input.Length > 24) return input.Substring(0, 24);
            return input;
        }

        /// <summary>
        /// Pads or cuts to five characters. For example, "501" becomes "00501" and "123456789"
        /// becomes "12345"; a null or empty input becomes an empty string.
        /// </summary>
        protected string FormatZip(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            if (input.Length < 5) return input.PadLeft(5, '0');
            if (input.Length > 5) return input.Substring(0, 5);
            return input;
        }

        /// <summary>
        /// The column names and types mirror the staging table that InitImportTable creates.
        /// </summary>
        protected virtual DataTable MakeRouteTable()
        {
            return new DataTable("tmp_PRGCRoutesImport")
            {
                Columns =
                {
                    new DataColumn("CarrierService_ID", typeof (int)),
                    new DataColumn("OriginZip", typeof (string)),
                    new DataColumn("DestinationZip", typeof (string)),
                    new DataColumn("Route", typeof(string)),
                    new DataColumn("SaturdayDelivery", typeof(bool))
                }
            };
        }

        /// <summary>
        /// Drops and recreates the staging table on each run, so rows left from an earlier run are
        /// discarded. The key is origin and destination only, so the same zip pair twice in one
        /// file violates it even under different services.
        /// </summary>
        protected virtual string InitImportTable
        {
            get
            {
                return @"if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_PRGCRoutesImport') begin
	drop table [tmp_PRGCRoutesImport]
end;
CREATE TABLE [tmp_PRGCRoutesImport](
    [CarrierService_ID] [int] NOT NULL,
    [OriginZip] [varchar](5) NOT NULL,
    [DestinationZip] [varchar](5) NOT NULL,
    [Route] [varchar](24) NOT NULL,
    [SaturdayDelivery] [bit] NOT NULL,
    CONSTRAINT [PK_IMPORT_PRGC_ROUTES] PRIMARY KEY CLUSTERED 
(
    [OriginZip] ASC,
    [DestinationZip] ASC
) ON [PRIMARY]
) ON [PRIMARY]";
            }
        }

        /// <summary>
        /// The update runs first so that it closes only the routes that were open before the
        /// import; if the insert ran first, the new rows, whose ExpirationDate is null, would be
        /// closed too. Because effectiveDate.Date carries no time, the old routes expire at
        /// 23:59:59 of the previous day. BeginZip and EndZip both take the destination zip, and the
        /// origin zip is not stored.
        /// </summary>
        protected virtual SqlCommand TransformToRoutes(DateTime effectiveDate)
        {
            var sql = @"update rstRoutes set ExpirationDate = dateadd(s,-1,@effectiveDate)
                                from 
	                                rstRoutes r
	                                inner join tmp_PRGCRoutesImport t on r.CarrierService_ID = t.CarrierService_ID
                                where   r.ExpirationDate is null
                                ;
                                insert into rstRoutes (CarrierService_ID, BeginZip, EndZip, EffectiveDate, RouteCode, SaturdayDelivery) 
                                select
	                                CarrierService_ID,
	                                DestinationZip,
	                                DestinationZip,
                                    @effectiveDate,
	                                Route,
                                        SaturdayDelivery
                                from	tmp_PRGCRoutesImport
                            ";

            return new SqlCommand
            {
                CommandType = CommandType.Text,
                CommandText = sql,
                Parameters =
                {
                    new SqlParameter("@effectiveDate", SqlDbType.DateTime) { Value = effectiveDate.Date }
                }
            };
        }

        /// <summary>
        /// Counts the carrier's open routes whose effective date falls on or after this helper's
        /// date, compared in whole days. For example, an open route effective on the import day
        /// gives DATEDIFF 0 and returns true, while one effective a day earlier gives 1 and returns
        /// false.
        /// </summary>
        public bool RoutesAreAlreadyLoaded(string carrierAbbreviation)
        {
            var sql = @"
                            SELECT	COUNT(1)
                            FROM	rstRoutes r
		                            inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
		                            inner join rstCarriers on Carrier_ID = CarrierID
                            WHERE	CarrierAbbreviation = @carrierAbbreviation
                            AND		DATEDIFF(d, r.EffectiveDate, @effectiveDate) <= 0
                            AND		r.ExpirationDate is null
                            ";

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();

                command.CommandText = sql;
                // A timeout of 0 lets the query run without a time limit.
                command.CommandTimeout = 0;

                command.Parameters.Add(new SqlParameter("@carrierAbbreviation", carrierAbbreviation));
                command.Parameters.Add(new SqlParameter("@effectiveDate", SqlDbType.DateTime) { Value = effectiveDate.Date });

                return (int) command.ExecuteScalar() > 0;
            }
        }

        /// <summary>
        /// Matches carrier abbreviation and service code ignoring case. First takes the earliest
        /// match if several exist, and throws InvalidOperationException if none does.
        /// </summary>
        protected virtual ServiceMap GetServiceMap(string carrier, string service)
        {
            return serviceMap.First(x =>
            {
                return x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase)
                       &&
                       x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase);
            });
        }

        /// <summary>
        /// Loads only the carrier services without an expiration date. Clear makes a repeated call
        /// replace the cache rather than add to it.
        /// </summary>
        protected virtual void MapServices()
        {
            var sql = @"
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

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = new SqlCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    serviceMap.Clear();

                    while (reader.Read())
                    {
                        serviceMap.Add(new ServiceMap()
                        {
                            Carrier = reader.GetString(0),
                            Service = reader.GetString(1),
                            ServiceID = reader.GetInt32(2)
                        });
                    }
                }
            }
        }


        /// <summary>
        /// One active carrier service; ServiceID is written as CarrierService_ID on every imported
        /// row.
        /// </summary>
        public class ServiceMap
        {
            public string Carrier { get; set; }
            public string Service { get; set; }
            public int ServiceID { get; set; }
        }
    }
}
