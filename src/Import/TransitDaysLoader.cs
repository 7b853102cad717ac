/*
 * Loads a transit-days CSV file into rstTransitDays, with one of three layouts picked by format
 * and, for the short layout, by carrier and service. Each loader first parses the whole file into
 * an in-memory DataTable, throwing on a bad row before the database is touched. Within one
 * DataLoader transaction it then recreates a staging table, bulk-loads the rows into it, deletes
 * the rstTransitDays rows that the staged data replaces, and inserts the staged rows with carrier
 * service and country ids resolved by join. Any failure rolls back the transaction and rethrows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import
{
    public class TransitDaysLoader
    {
        /// <summary>
        /// Every field is set once by the constructor. carrier and service choose the UPS Ground
        /// path and are stamped onto every row by LoadSimple.
        /// </summary>
        protected readonly string connectionString;
        protected readonly string carrier;
        protected readonly string service;
        protected readonly string file;
        protected readonly TransitFileFormat format;

        public TransitDaysLoader(string connectionString, string carrier, string service, string file, TransitFileFormat format)
        {
            this.connectionString = connectionString;
            this.carrier = carrier;
            this.service = service;
            this.file = file;
            this.format = format;
        }

        /// <summary>
        /// A format value other than Short or Detailed matches no case, so nothing is loaded and no
        /// error is raised.
        /// </summary>
        public void Load()
        {
            switch (format)
            {
                case TransitFileFormat.Short:
                    // The comparison ignores case, so "ups" with "upsg" also takes the UPS Ground
                    // path.
                    if (carrier.Equals("UPS", StringComparison.InvariantCultureIgnoreCase) && service.Equals("UPSG", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoadUpsGround();
                        return;
                    }

                    LoadSimple();
                    break;
                case TransitFileFormat.Detailed:
                    LoadDetailed();
                    break;
            }
        }

        /// <summary>
        /// Expects three fields per row: origin zip, destination zip and transit days, in that
        /// order.
        /// </summary>
        protected void LoadUpsGround()
        {
            // Dropping and recreating the staging table inside the transaction means each load
            // sees only this file's rows.
            var ddl = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_rstTransitDaysUpsG') begin
	                                drop table [tmp_rstTransitDaysUpsG]
                                end; 
                                CREATE TABLE [tmp_rstTransitDaysUpsG](
	                                [OriginZip] [varchar](5)  NOT NULL,
	                                [DestinationZip] [varchar](5)  NOT NULL,
	                                [TransitDays] [int] NOT NULL
                                )
                            ";
            // The delete removes every UPS UPSG row whose OriginZipStart is an origin present in
            // the file, so origins in the file get a full replacement and others stay as they are.
            // Destinations are left-padded with zeros to five characters, so '501' becomes
            // '00501'. Padded destinations starting 006, 007 or 009 get the country whose
            // IsoAlpha2 is 'PR'. Every other country id, and each origin country, is the fixed
            // 223.
            var sql = $@"
                            delete rstTransitDays
                            from
								tmp_rstTransitDaysUpsG t 
	                            inner join rstTransitDays on t.OriginZip = OriginZipStart
	                            inner join rstCarrierServices on CarrierServiceId = CarrierService_ID and ServiceCode = 'UPSG'
	                            inner join rstCarriers on CarrierId = Carrier_ID and CarrierAbbreviation = 'UPS'
                            ;
                            insert into rstTransitDays(CarrierService_Id,OriginCountry_Id, OriginZipStart,OriginZipEnd,ShipToCountry_Id, ShipToZipStart,ShipToZipEnd, TransitDays)
                            select 
	                            (select CarrierServiceId from rstCarriers inner join rstCarrierServices on CarrierId = Carrier_Id and CarrierAbbreviation = 'UPS' and ServiceCode = 'UPSG'),
	                            223,
	                            OriginZip,
	                            OriginZip,
	                            case substring(replicate('0',5 - len([DestinationZip])) + [DestinationZip],1,3)
		                            when '006' then (select CountryId from rstCountries where IsoAlpha2 = 'PR')
		                            when '007' then (select CountryId from rstCountries where IsoAlpha2 = 'PR')
		                            when '009' then (select CountryId from rstCountries where IsoAlpha2 = 'PR')
	                            else 
		                            223
	                            end, 
	                            replicate('0',5 - len([DestinationZip])) + [DestinationZip],
	                            replicate('0',5 - len([DestinationZip])) + [DestinationZip],
	                            TransitDays
                            from 
	                            tmp_rstTransitDaysUpsG
                            ;
                            ";


            // LoadDataRow places values by position, so the column order here must match the field
            // order in the file.
            var table = new DataTable("tmp_rstTransitDaysUpsG");
            table.Columns.Add(new DataColumn("OriginZip", typeof(string)));
            table.Columns.Add(new DataColumn("DestinationZip", typeof(string)));
            table.Columns.Add(new DataColumn("TransitDays", typeof(int)));

            using (StreamReader sr = new StreamReader(File.OpenRead(file)))
            {
                CsvReader csvFile = new CsvReader(sr, 1);
                while (!csvFile.EndOfStream)
                {
                    var line = csvFile.GetNextRow();

                    // Lines that are empty, or whose fields are all empty, are skipped rather than
                    // rejected.
                    if (line == null || line.Length == 0) continue;
                    if (line.All(x => String.IsNullOrEmpty(x))) continue;

                    // A row with a different field count aborts the whole load. Four fields, for
                    // example, gives "Expected: 3 Found: 4".
                    if (table.Columns.Count != line.Length) throw new Exception(String.Format("Invalid data columns. Expected: {0} Found: {1}", table.Columns.Count, line.Length));
                    // A row with some fields empty and others filled aborts the load, and the
                    // message includes the row so it can be found.
                    if (line.Any(x => string.IsNullOrEmpty(x)))
                    {
                        var row = string.Join(",", line);
                        throw new Exception($"Missing data element in row data: {row}");
                    }

                    // Trimming happens after the empty check, so a field of only spaces passes the
                    // check and becomes an empty string here. The TransitDays text is converted to
                    // int by the DataTable, and a value that cannot convert makes LoadDataRow
                    // throw.
                    var values = line.Select(x => x.Trim()).ToArray();
                    table.LoadDataRow(values, true);
                }
            }


            using (var loader = new DataLoader(connectionString))
            {
                try
                {
                    // The order matters: the DDL must create the staging table before Load writes
                    // to it by name, and the merge SQL must run after the rows are in.
                    loader.BeginTransaction();
                    loader.Execute(ddl);
                    loader.Load(table.TableName, table);
                    loader.Execute(sql);
                    loader.CommitTransaction();
                }
                catch
                {
                    // Rolls back the staging recreation and any delete or insert already run, then
                    // rethrows the original exception to the caller.
                    loader.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects three fields per row: origin zip, destination zip and transit days. The carrier
        /// abbreviation and service code come from the constructor.
        /// </summary>
        protected void LoadSimple()
        {
            var ddl = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_rstTransitDaysSimple') begin
	                                drop table [tmp_rstTransitDaysSimple]
                                end; 
                                CREATE TABLE [tmp_rstTransitDaysSimple](
	                                [CarrierAbbreviation] [varchar](3) NOT NULL,
	                                [CarrierService] [varchar](32) NOT NULL,
                                    [OriginZip] [varchar](5)  NOT NULL,
	                                [DestinationZip] [varchar](5)  NOT NULL,
	                                [TransitDays] [int] NOT NULL
                                )
                            ";
            // Staged rows are matched to a service through their carrier abbreviation and service
            // code. If no service matches, the inner joins drop every row, so nothing is deleted
            // or inserted and no error is raised. Both country ids are the fixed 223, and
            // destinations are zero-padded as in the UPS Ground path.
            var sql = $@"
                            delete rstTransitDays
                            from
                                tmp_rstTransitDaysSimple t
                                inner join rstCarriers on t.CarrierAbbreviation = rstCarriers.CarrierAbbreviation
                                inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id and t.CarrierService = rstCarrierServices.ServiceCode
	                            inner join rstTransitDays td on CarrierServiceId = td.CarrierService_ID and t.OriginZip = td.OriginZipStart
                            ;
                            insert into rstTransitDays(CarrierService_Id,OriginCountry_Id, OriginZipStart,OriginZipEnd,ShipToCountry_Id, ShipToZipStart,ShipToZipEnd, TransitDays)
                            select 
	                            CarrierServiceId,
	                            223,
	                            OriginZip,
	                            OriginZip,
	                            223, 
	                            replicate('0',5 - len([DestinationZip])) + [DestinationZip],
	                            replicate('0',5 - len([DestinationZip])) + [DestinationZip],
	                            TransitDays
                            from 
	                            tmp_rstTransitDaysSimple t
                                inner join rstCarriers on t.CarrierAbbreviation = rstCarriers.CarrierAbbreviation
                                inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id and t.CarrierService = rstCarrierServices.ServiceCode
                            ;
                            ";


            // Five columns, of which only the last three come from the file.
            var table = new DataTable("tmp_rstTransitDaysSimple");
            table.Columns.Add(new DataColumn("CarrierAbbreviation", typeof(string)));
            table.Columns.Add(new DataColumn("ServiceCode", typeof(string)));
            table.Columns.Add(new DataColumn("OriginZip", typeof(string)));
            table.Columns.Add(new DataColumn("DestinationZip", typeof(string)));
            table.Columns.Add(new DataColumn("TransitDays", typeof(int)));

            using (StreamReader sr = new StreamReader(File.OpenRead(file)))
            {
                CsvReader csvFile = new CsvReader(sr, 1);
                while (!csvFile.EndOfStream)
                {
                    var line = csvFile.GetNextRow();

                    if (line == null || line.Length == 0) continue;
                    if (line.All(x => String.IsNullOrEmpty(x))) continue;

                    // The check is a fixed 3 rather than the column count, because two of the five
                    // columns are filled from fields.
                    if (line.Length != 3) throw new Exception(String.Format("Invalid data columns. Expected: 3 Found: {0}", line.Length));
                    if (line.Any(x => string.IsNullOrEmpty(x)))
                    {
                        var row = string.Join(",", line);
                        throw new Exception($"Missing data element in row data: {row}");
                    }

                    var values = line.Select(x => x.Trim()).ToArray();
                    // Prepends carrier and service to the three trimmed file values, in the
                    // table's column order.
                    table.LoadDataRow(new object[] { carrier, service, values[0], values[1], values[2] }, true);
                }
            }


            using (var loader = new DataLoader(connectionString))
            {
                try
                {
                    loader.BeginTransaction();
                    loader.Execute(ddl);
                    loader.Load(table.TableName, table);
                    loader.Execute(sql);
                    loader.CommitTransaction();
                }
                catch
                {
                    loader.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects nine fields per row: carrier abbreviation, service code, origin country, origin
        /// zip start and end, destination country, destination zip start and end, and transit days.
        /// </summary>
        protected void LoadDetailed()
        {
            // Zip columns take up to 16 characters, and country columns hold 2-character codes
            // that are later matched against IsoAlpha2.
            var ddl = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_rstTransitDays') begin
	                                drop table [tmp_rstTransitDays]
                                end; 
                                CREATE TABLE [tmp_rstTransitDays](
                                    [CarrierAbbreviation] [varchar](3) NOT NULL,
	                                [CarrierService] [varchar](32) NOT NULL,
	                                [OriginCountry] [varchar](2) NOT NULL,
	                                [OriginZipStart] [varchar](16) NOT NULL,
	                                [OriginZipEnd] [varchar](16) NOT NULL,
	                                [ShipToCountry] [varchar](2) NOT NULL,
	                                [ShipToZipStart] [varchar](16) NOT NULL,
	                                [ShipToZipEnd] [varchar](16) NOT NULL,
	                                [TransitDays] [int] NOT NULL,
                                )
                            ";
            // The delete is keyed on service and OriginZipStart, so every existing row for a
            // staged origin start is replaced, whatever its destination. Countries are resolved by
            // IsoAlpha2, so a row with an unknown country code or carrier service is dropped by
            // the inner joins. Zips are stored as given, with no padding.
            var sql = $@"
                            delete rstTransitDays
                            from
                                tmp_rstTransitDays t
                                inner join rstCarriers on t.CarrierAbbreviation = rstCarriers.CarrierAbbreviation
                                inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id and t.CarrierService = rstCarrierServices.ServiceCode
	                            inner join rstTransitDays td on CarrierServiceId = td.CarrierService_ID and t.OriginZipStart = td.OriginZipStart
                            ;
                            insert into rstTransitDays(CarrierService_Id,OriginCountry_Id, OriginZipStart,OriginZipEnd,ShipToCountry_Id, ShipToZipStart,ShipToZipEnd, TransitDays)
                            select 
	                            CarrierServiceId,
	                            Origin.CountryId,
	                            t.OriginZipStart,
	                            t.OriginZipEnd,
                                Destination.CountryId,
                                t.ShipToZipStart,
                                t.ShipToZipEnd,
	                            t.TransitDays
                            from 
                                tmp_rstTransitDays t
	                            inner join rstCarriers on t.CarrierAbbreviation = rstCarriers.CarrierAbbreviation
                                inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id and t.CarrierService = rstCarrierServices.ServiceCode
                                inner join rstCountries Origin on Origin.IsoAlpha2 = t.OriginCountry
                                inner join rstCountries Destination on Destination.IsoAlpha2 = t.ShipToCountry
                            ;
                            ";


            // Column order must match the nine file fields, because LoadDataRow assigns by
            // position.
            var table = new DataTable("tmp_rstTransitDays");
            table.Columns.Add(new DataColumn("CarrierAbbreviation", typeof(string)));
            table.Columns.Add(new DataColumn("CarrierService", typeof(string)));
            table.Columns.Add(new DataColumn("OriginCountry", typeof(string)));
            table.Columns.Add(new DataColumn("OriginZipStart", typeof(string)));
            table.Columns.Add(new DataColumn("OriginZipEnd", typeof(string)));
            table.Columns.Add(new DataColumn("ShipToCountry", typeof(string)));
            table.Columns.Add(new DataColumn("ShipToZipStart", typeof(string)));
            table.Columns.Add(new DataColumn("ShipToZipEnd", typeof(string)));
            table.Columns.Add(new DataColumn("TransitDays", typeof(int)));

            using (StreamReader sr = new StreamReader(File.OpenRead(file)))
            {
                CsvReader csvFile = new CsvReader(sr, 1);
                while (!csvFile.EndOfStream)
                {
                    var line = csvFile.GetNextRow();

                    if (line == null || line.Length == 0) continue;
                    if (line.All(x => String.IsNullOrEmpty(x))) continue;

                    // Any row without exactly nine fields aborts the load before the database is
                    // touched.
                    if (table.Columns.Count != line.Length) throw new Exception(String.Format("Invalid data columns. Expected: {0} Found: {1}", table.Columns.Count, line.Length));
                    if (line.Any(x => string.IsNullOrEmpty(x)))
                    {
                        var row = string.Join(",", line);
                        throw new Exception($"Missing data element in row data: {row}");
                    }

                    var values = line.Select(x => x.Trim()).ToArray();
                    table.LoadDataRow(values, true);
                }
            }


            using (var loader = new DataLoader(connectionString))
            {
                try
                {
                    // Runs the same transaction sequence as the other loaders: recreate staging,
                    // bulk load, merge, commit.
                    loader.BeginTransaction();
                    loader.Execute(ddl);
                    loader.Load(table.TableName, table);
                    loader.Execute(sql);
                    loader.CommitTransaction();
                }
                catch
                {
                    loader.RollbackTransaction();
                    throw;
                }
            }
        }

    }

}
