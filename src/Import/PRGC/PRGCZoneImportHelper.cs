/*
 * Imports a zone file that can carry, for each service and origin–destination pair, a zone, a
 * route code, transit days and three boolean flags. The constructor caches the active carrier
 * services, so codes in the file are resolved in memory. LoadZones converts the file through
 * FormatZones. Then, in one transaction, it recreates tmp_PRGCZonesImport, loads the rows into it
 * and runs three SQL steps that replace the zones, open routes and transit days of every service
 * present in the file. A failure anywhere rolls all of it back and rethrows. Unlike the route
 * import, nothing checks for earlier loads, and old rows are deleted rather than expired.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import.PRGC
{
    class PRGCZoneImportHelper
    {
        private readonly string connectionString;
        /// <summary>
        /// Only its date part is passed to SQL, as the effective date of the inserted routes.
        /// </summary>
        private readonly DateTime effectiveDate;
        /// <summary>
        /// Filled by MapServices and searched by GetServiceMap.
        /// </summary>
        private HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();
        public PRGCZoneImportHelper(DateTime effectiveDate, string connectionString)
        {
            this.connectionString = connectionString;
            this.effectiveDate = effectiveDate;

            // GetServiceMap relies on this cache, so it has to be filled before FormatZones runs.
            MapServices();
        }

        public virtual void LoadZones(string path)
        {
            // The file is parsed and validated before the transaction opens, so a rejected file
            // changes no tables.
            var dataTable = FormatZones(new[] { path });

            using (var data = new DataLoader(connectionString))
            {
                data.BeginTransaction();

                try
                {
                    // The staging table must exist before Load fills it, and all three transforms
                    // read from it.
                    data.Execute(InitTempPRGCFormatZonesTable);
                    data.Load("tmp_PRGCZonesImport", dataTable);
                    // Each transform deletes only rows of services present in the staging table,
                    // so services missing from the file keep their data. The three steps write to
                    // different tables and do not depend on each other's results.
                    data.Execute(TransformToZones());
                    data.Execute(TransformToRoutes(effectiveDate));
                    data.Execute(TransformToTransitDays());
                    data.CommitTransaction();
                }
                catch
                {
                    data.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects carrier, service, origin zip, destination zip and zone, optionally followed by
        /// route, transit days and three flags. Zips are copied as given, with no padding or
        /// truncation. Reading ends at the first empty row. An optional column is read only when
        /// the row is long enough, and otherwise its value stays null.
        /// </summary>
        public virtual DataTable FormatZones(string[] paths)
        {
            var data = MakeZoneTable();

            foreach (var path in paths)
            {
                using (var reader = new StreamReader(File.OpenRead(path)))
                {
                    var csv = new CsvReader(reader, 1);

                    while (!csv.EndOfStream)
                    {
                        var line = csv.GetNextRow();

                        // Unlike the route import, an empty zone does not end reading here.
                        if (line.Length == 0)
                            break;

                        // An empty zone is allowed, so a row may carry only route or transit data.
                        // A non-numeric or fractional zone rejects the whole file.
                        if (!string.IsNullOrEmpty(line[4]) && (!IsNumber(line[4]) || Convert.ToDecimal(line[4]) % 1 != 0))
                            throw new Exception("Zones are required to be integers.");

                        // Single throws when no cached service matches, or when more than one
                        // does.
                        var service = GetServiceMap(line[0], line[1]);
                        var row = data.NewRow();
                        row["CarrierService_ID"] = service.ServiceID;
                        row["OriginZip"] = line[2];
                        row["DestinationZip"] = line[3];

                        // The check above guarantees a whole number here. For example, "7.0" is
                        // stored as 7.
                        if (!string.IsNullOrEmpty(line[4]))
                            row["Zone"] = (int)Convert.ToDecimal(line[4]);

                        // A sixth column that is present but empty gives an empty string, not
                        // null, so the route step still inserts it.
                        if (line.Length >= 6)
                            row["Route"] = line[5];

                        // A value that is not a whole number, or empty, leaves TransitDays null, and
                        // TransformToTransitDays then skips the row.
                        if (line.Length >= 7 && int.TryParse(line[6], out int transitDays))
                            row["TransitDays"] = transitDays;

                        // Convert.ToBoolean accepts "true" or "false" in any case and throws
                        // FormatException for other text, which aborts the import before any
                        // write.
                        if (line.Length >= 8 && !string.IsNullOrEmpty(line[7]))
                            row["EAS"] = Convert.ToBoolean(line[7]);

                        if (line.Length >= 9 && !string.IsNullOrEmpty(line[8]))
                            row["DAS"] = Convert.ToBoolean(line[8]);

                        // RAS is read from the tenth column, whatever follows it.
                        if (line.Length >= 10 && !string.IsNullOrEmpty(line[9]))
                            row["RAS"] = Convert.ToBoolean(line[9]);

                        data.Rows.Add(row);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Only CarrierService_ID and the two zips are set on every row; the other columns may stay
        /// null, matching the nullable staging columns.
        /// </summary>
        protected virtual DataTable MakeZoneTable()
        {
            return new DataTable("tmp_PRGCZonesImport")
            {
                Columns =
                {
                    new DataColumn("CarrierService_ID", typeof (int)),
                    new DataColumn("OriginZip", typeof (string)),
                    new DataColumn("DestinationZip", typeof (string)),
                    new DataColumn("Zone", typeof (int)),
                    new DataColumn("Route", typeof(string)),
                    new DataColumn("TransitDays", typeof(int)),
                    new DataColumn("EAS", typeof(bool)),
                    new DataColumn("DAS", typeof(bool)),
                    new DataColumn("RAS", typeof(bool))
                }
            };
        }

        /// <summary>
        /// The key covers service, origin and destination, so the same triple twice in one file
        /// fails during Load and rolls everything back.
        /// </summary>
        protected virtual string InitTempPRGCFormatZonesTable
        {
            get
            {
                return @"
                        if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_PRGCZonesImport') begin
	                       drop table [tmp_PRGCZonesImport]
                        end;
                        CREATE TABLE [tmp_PRGCZonesImport](
                            [CarrierService_ID] [int] NOT NULL,
                            [OriginZip] [varchar](5) NOT NULL,
                            [DestinationZip] [varchar](5) NOT NULL,
                            [Zone] [int] NULL,
                            [Route] [varchar](24) NULL,
                            [TransitDays] [int] NULL,
                            [EAS] [bit] NULL,
                            [DAS] [bit] NULL,
                            [RAS] [bit] NULL,
                         CONSTRAINT [PK_tmp_PRGCZonesImport] PRIMARY KEY CLUSTERED 
                        (
                            [CarrierService_ID] ASC,
                            [OriginZip] ASC,
                            [DestinationZip] ASC
                        ) ON [PRIMARY]
                        ) ON [PRIMARY]
                        ";
            }
        }

        /// <summary>
        /// Deletes every zone of each service in the file, including services whose rows all lack a
        /// zone, and then inserts a one-zip range for each row that has a zone. Origin and
        /// destination both use the fixed country id 223.
        /// </summary>
        protected virtual string TransformToZones()
        {
            return @"
                                delete rstZones
                                from 
	                                rstZones z
	                                inner join tmp_PRGCZonesImport t on z.CarrierService_ID = t.CarrierService_ID
                                ;
                                insert into rstZones (ZoneID, CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd) 
                                select
	                                Zone,
	                                CarrierService_ID,
	                                223,
	                                OriginZip,
	                                OriginZip,
	                                223,
	                                DestinationZip,
	                                DestinationZip
                                from	tmp_PRGCZonesImport
                                where	Zone is not null
                            ";
        }

        /// <summary>
        /// Deletes the open routes of each service in the file, keeping expired ones, and then
        /// inserts one route per row that has a route code, keyed on the destination zip only. The
        /// Saturday flag is always 1, and the effective date has its time part removed.
        /// </summary>
        protected virtual SqlCommand TransformToRoutes(DateTime effectiveDate)
        {
            var sql = @" delete rstRoutes
                                from 
	                                rstRoutes r
	                                inner join tmp_PRGCZonesImport t on r.CarrierService_ID = t.CarrierService_ID
                                where   r.ExpirationDate is null
                                ;
                                insert into rstRoutes (CarrierService_ID, BeginZip, EndZip, EffectiveDate, RouteCode, SaturdayDelivery) 
                                select
	                                CarrierService_ID,
	                                DestinationZip,
	                                DestinationZip,
                                    @effectiveDate,
	                                Route,
                                        1
                                from	tmp_PRGCZonesImport
                                where	Route is not null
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
        /// Uses the same delete-then-insert pattern on rstTransitDays, inserting only rows whose
        /// transit days were parsed.
        /// </summary>
        protected virtual string TransformToTransitDays()
        {
            return @"
                                delete rstTransitDays
                                from 
	                                rstTransitDays d
	                                inner join tmp_PRGCZonesImport t on d.CarrierService_ID = t.CarrierService_ID
                                ;
                                insert into rstTransitDays (CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd, TransitDays) 
                                select
	                                CarrierService_ID,
	                                223,
	                                OriginZip,
	                                OriginZip,
	                                223,
	                                DestinationZip,
	                                DestinationZip,
                                        TransitDays
                                from	tmp_PRGCZonesImport
                                where	TransitDays is not null
                           ";
        }


        /// <summary>
        /// Matches carrier and service ignoring case; a duplicate pair in the cache makes Single
        /// throw instead of choosing one entry.
        /// </summary>
        protected virtual ServiceMap GetServiceMap(string carrier, string service)
        {
            return serviceMap.Single(x =>
                x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase)
                && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase)
            );
        }

        /// <summary>
        /// Caches only the carrier services without an expiration date. Clear makes a repeated call
        /// replace the cache.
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
        /// NumberStyles.Any with the current culture also accepts signs, group separators, currency
        /// symbols and exponents. The decimal separator therefore follows the machine's culture.
        /// For example, "12" passes and "abc" fails.
        /// </summary>
        protected virtual bool IsNumber(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out d);
        }

        /// <summary>
        /// One active carrier service; ServiceID becomes CarrierService_ID on the imported rows.
        /// </summary>
        public class ServiceMap
        {
            public string Carrier { get; set; }
            public string Service { get; set; }
            public int ServiceID { get; set; }
        }
    }
}
