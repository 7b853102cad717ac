/*
 * Imports a corporate rate grid from CSV files into rstCorpRates inside a single database
 * transaction. The constructor first reads carrier services, zone rate groups and FDX
 * international code mappings into three in-memory sets. FormatRates then uses those sets to turn
 * each numeric grid cell into a row keyed by service id, rate group and zone. LoadRates stages
 * those rows in a work table, closes open rates for the imported services and inserts the new
 * ones. For shipment usage it also expires matching negotiated rates, then writes an admin history
 * entry, and it rolls back every step if any of them throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import {
    public class StandardFormatCorpRateHelper {

        /// <summary>
        /// Each Map method opens its own connection with this string, and LoadRates hands it to
        /// DataLoader.
        /// </summary>
        readonly string connectionString;
        /// <summary>
        /// Fixed for the helper's lifetime: stamped on every formatted row, and its date part is
        /// the cutoff when earlier rates are closed.
        /// </summary>
        readonly DateTime effectiveDate;

        /// <summary>
        /// Active carrier services, keyed by carrier abbreviation and service code; GetServiceMap
        /// expects exactly one entry per pair.
        /// </summary>
        HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();
        /// <summary>
        /// Zone-to-rate-group rows for regular services, filled by MapRateGroups; several rows can
        /// share a carrier, service and zone.
        /// </summary>
        HashSet<RateGroupMap> rateGroupMap = new HashSet<RateGroupMap>();
        /// <summary>
        /// Code-letter rows for FDX international services, filled by MapFdxiRateGroups.
        /// </summary>
        HashSet<FdxiRateGroupMap> fdxiRateGroupMap = new HashSet<FdxiRateGroupMap>();

        /// <summary>
        /// The three sets are read only here, so FormatRates sees the database as it stood when the
        /// helper was built; a new helper is needed to pick up later service or zone changes.
        /// </summary>
        public StandardFormatCorpRateHelper( DateTime effectiveDate, string connectionString ) {
            this.connectionString = connectionString;
            this.effectiveDate = effectiveDate;

            MapServices();
            MapRateGroups();
            MapFdxiRateGroups();
        }

        /// <summary>
        /// The file is parsed before any connection opens, so a parse or lookup failure leaves the
        /// database untouched.
        /// </summary>
        public virtual void LoadRates( string path, CorpRateUsage usage ) {
            DataTable rates = FormatRates( new string[] { path } );
            
            using( DataLoader dl = new DataLoader( connectionString ) ) {
                // The work table, the corporate rate update, the negotiated rate expiry and the
                // history row all commit together or not at all.
                dl.BeginTransaction();
                try {
                    dl.Execute( InitTempStandardFormatCorpRatesTable );
                    dl.Load( "tmp_StandardFormatCorpRates", rates );
                    // Runs after the load because its update joins the work table to decide which
                    // services to close.
                    using( SqlCommand transform = TransformToCorpRates( effectiveDate ) ) {
                        dl.Execute( transform );
                    }
                    // Only shipment usage expires negotiated rates; this runs after the transform,
                    // still inside the transaction, and reads the same work table.
                    if( usage == CorpRateUsage.Shipment ) {
                        dl.Execute( ExpireExistingNegRates( effectiveDate ) );
                    }
                    using( SqlCommand logImport = LogImport( path ) ) {
                        dl.Execute( logImport );
                    }
                    dl.CommitTransaction();
                } catch {
                    // Rollback also undoes the work table changes, then the original exception
                    // propagates to the caller.
                    dl.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Each file must start with three column-aligned header rows: carrier abbreviation,
        /// service code, then zone number or code letter, with column 0 left for the weight. Every
        /// later row whose first cell is numeric is a weight row, and each numeric cell to its
        /// right becomes one rate row for that column's service.
        /// </summary>
        public virtual DataTable FormatRates( string[] paths ) {
            DataTable rates = MakeRateTable();

            foreach( string path in paths ) {
                using( StreamReader sr = new StreamReader( File.OpenRead( path ) ) ) {
                    CsvReader csv = new CsvReader( sr, 0 );
                    
                    string[] carrierNames = csv.GetNextRow();
                    string[] serviceNames = csv.GetNextRow();
                    string[] serviceCodes = csv.GetNextRow();
                    
                    while( csv.EndOfStream == false ) {
                        string[] row = csv.GetNextRow();

                        // A final empty row read at end of stream ends the loop.
                        if( csv.EndOfStream == true && row.Length == 0 )
                            break;
                        
                        // Rows whose first cell isn't numeric, such as notes or blank lines, are
                        // skipped.
                        if( row.Length > 0 && IsNumber( row[0] ) == true ) {
                            // add a line for each valid cell on the row
                            decimal weight = Convert.ToDecimal( row[0] );
                            
                            // Column 0 holds the weight, so cells start at 1; the header rows must
                            // be at least as long as any data row, or indexing them throws.
                            for( int i = 1; i < row.Length; i++ ) {
                                // Blank or text cells produce no rate row.
                                if( IsNumber( row[i] ) == true ) {
                                    DataRow rateRow = rates.NewRow();

                                    RateGroupMap map;
                                    // A service header starting with fdx in any case uses the
                                    // code-letter map. Any other service reads the third header as
                                    // a zone number truncated to int, so 5 and 5.0 both give zone
                                    // 5.
                                    if( serviceNames[i].StartsWith( "fdx", StringComparison.InvariantCultureIgnoreCase ) == false ) {
                                        map = MakeRateGroupMap( carrierNames[i], serviceNames[i], (int)Convert.ToDecimal( serviceCodes[i] ) );
                                    } else {
                                        map = MakeFdxiRateGroupMap( carrierNames[i], serviceNames[i], serviceCodes[i] );
                                    }

                                    // Example: a cell under carrier ABC, service GRD, zone 5 on
                                    // the weight-2 row yields ABC/GRD's service id, its lowest
                                    // rate group for zone 5 (or 1 if none), zone 5 and weight 2.
                                    rateRow["CarrierService_Id"] = map.ServiceID;
                                    rateRow["RateGroup_Id"] = map.RateGroup;
                                    rateRow["Zone_Id"] = map.Zone;
                                    rateRow["Weight"] = weight;
                                    // Parsed with NumberStyles.Any in the current culture, so a
                                    // value like $1,234.50 is read as 1234.50 where the culture
                                    // uses those symbols.
                                    rateRow["CorpRate"] = GetNumber( row[i] );
                                    // The full effectiveDate, including any time part, is stored
                                    // here, while the SQL commands compare against its date part
                                    // only.
                                    rateRow["EffectiveDate"] = effectiveDate;

                                    rates.Rows.Add( rateRow );
                                }
                            }
                        }
                    }
                }
            }

            return rates;
        }

        /// <summary>
        /// FormatRates never fills ExpirationDate, so every staged row is left open with a null
        /// expiration.
        /// </summary>
        protected virtual DataTable MakeRateTable() {
            var t = new DataTable("tmp_StandardFormatCorpRates");
            t.Columns.Add(new DataColumn("CarrierService_Id", typeof(Int32)));
            t.Columns.Add(new DataColumn("RateGroup_Id", typeof(Int32)));
            t.Columns.Add(new DataColumn("Zone_Id", typeof(Int32)));
          
            t.Columns.Add(new DataColumn("Weight", typeof(decimal)));
            t.Columns.Add(new DataColumn("CorpRate", typeof(decimal)));
            t.Columns.Add(new DataColumn("EffectiveDate", typeof(DateTime)));
            t.Columns.Add(new DataColumn("ExpirationDate", typeof(DateTime)));

            // ensure column are UTC as acquired
            foreach (DataColumn c in t.Columns) {
                if (c.DataType == typeof(DateTime)) {
                    c.DateTimeMode = System.Data.DataSetDateTime.Utc;
                    }
            }

            return t;
        }

        /// <summary>
        /// Drops and recreates a regular table, not a # temp table, on each run, so earlier
        /// contents are discarded. Its primary key rejects two staged rows with the same service,
        /// rate group, zone, weight and effective date, which fails the load and triggers the
        /// rollback.
        /// </summary>
        protected virtual string InitTempStandardFormatCorpRatesTable => @"
IF exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_StandardFormatCorpRates') begin
	drop TABLE [tmp_StandardFormatCorpRates]
end;
CREATE TABLE [tmp_StandardFormatCorpRates]
(
	[CarrierService_ID] [int] NOT NULL,
    [RateGroup_ID] [int] NOT NULL,
    [Zone_ID] [int] NOT NULL,
    [ShipWeight] [real] NOT NULL,
    [CorpRate] [money] NOT NULL,
    [EffectiveDate] [datetime] NOT NULL,
    [ExpirationDate] [datetime] NULL, 
	constraint [PK_tmp_StandardFormatCorpRates] PRIMARY KEY CLUSTERED
	(
		[CarrierService_ID] ASC,
        [RateGroup_ID] ASC,
        [Zone_ID] ASC,
        [ShipWeight] ASC,
        [EffectiveDate] ASC
	) on [PRIMARY]
) on [PRIMARY]
                        ";

        /// <summary>
        /// Closes negotiated rates for each imported service that are open or expire on or after
        /// the effective date. Several staged rows can match one negotiated row, but they all set
        /// the same value, so the result doesn't depend on which match is used.
        /// </summary>
        protected virtual SqlCommand ExpireExistingNegRates( DateTime effectiveDate ) {
            var sqlExp = @"
update rstNegRates set 
    ExpirationDate = dateadd(s,-1,@effectiveDate)
from 
	rstNegRates t1
	inner join tmp_StandardFormatCorpRates t2 on t1.CarrierService_ID = t2.CarrierService_ID and IsNull(t1.ExpirationDate, @effectiveDate) >= @effectiveDate
                            ";

            // Passing effectiveDate.Date drops any time part, so the cutoff is midnight and
            // dateadd moves it to 23:59:59 of the previous day.
            return new SqlCommand {
                CommandType = CommandType.Text,
                CommandText = sqlExp,
                Parameters = { new SqlParameter( "@effectiveDate", SqlDbType.DateTime ) { Value = effectiveDate.Date } }
            };
        }

        /// <summary>
        /// First closes every open corporate rate for each carrier service being imported, then
        /// inserts the staged rows. Services absent from the file keep their current rates, and
        /// rates that already expired keep their expiration.
        /// </summary>
        protected virtual SqlCommand TransformToCorpRates( DateTime effectiveDate ) {
            // The update must run before the insert, or the newly inserted rows, whose
            // ExpirationDate is null, would be closed as well. With the cutoff at midnight, old
            // rates end at 23:59:59 the day before, so old and new rates never overlap at
            // one-second resolution.
            var sqlExp = @"
update rstCorpRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
from 
	rstCorpRates
	inner join tmp_StandardFormatCorpRates t on rstCorpRates.CarrierService_Id = t.CarrierService_Id
where rstCorpRates.ExpirationDate is null
;
insert into rstCorpRates (CarrierService_Id, RateGroup_ID, Zone_Id,ShipWeight,CorpRate,EffectiveDate,ExpirationDate)
select 
	t.CarrierService_Id,
	t.RateGroup_ID, 
	t.Zone_Id,
	t.ShipWeight,
	t.CorpRate,
	t.EffectiveDate,
	t.ExpirationDate
from 
	tmp_StandardFormatCorpRates t
                            ";

            return new SqlCommand {
                CommandType = CommandType.Text,
                CommandText = sqlExp,
                Parameters = { new SqlParameter( "@effectiveDate", SqlDbType.DateTime ) { Value = effectiveDate.Date } }
            };
        }

        /// <summary>
        /// Adds the 'Corp Rate' history type on first use, then records one 'Added' row naming the
        /// imported path, stamped with server time, no user and site ALL.
        /// </summary>
        protected virtual SqlCommand LogImport( string path ) {
            string sqlExp = @"
if not exists(select 1 from rstAdminHistoryObjectTypes where HistoryObjectType = 'Corp Rate') begin
	insert into rstAdminHistoryObjectTypes (HistoryObjectType) values ('Corp Rate')
end 
insert into rstAdminHistory ([DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName) select getdate(),'Corp Rate',@path,'Added',null,null,'ALL'
";
            var command = new SqlCommand {
                CommandType = CommandType.Text,
                CommandText = sqlExp
            };

            // The path is passed as a parameter, with its type inferred from the string, rather
            // than spliced into the SQL text.
            command.Parameters.AddWithValue( "@path", path );

            return command;
        }

        /// <summary>
        /// Builds an empty staging table shaped for special-service rates, with its DateTime
        /// columns in UTC mode as in MakeRateTable.
        /// </summary>
        protected virtual DataTable MakeSpecialServiceRateTable() {
            var t = new DataTable( "tmp_StandardFormatSpecialServices" );
            t.Columns.Add( new DataColumn( "SpecialServiceName", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "SpecialServiceId", typeof( Int32 ) ) );
            t.Columns.Add( new DataColumn( "ServiceCode", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "ServiceName", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "CarrierServiceId", typeof( Int32 ) ) );
            t.Columns.Add( new DataColumn( "SPFlag", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "CSSSID", typeof( Int32 ) ) );
            t.Columns.Add( new DataColumn( "MinimumAmount", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "MaximumAmount", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "ChargeType", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "ChargeFee", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "ChargeUnit", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "MinimumCharge", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "MaximumCharge", typeof( Decimal ) ) );
            t.Columns.Add( new DataColumn( "CalculationField", typeof( String ) ) );
            t.Columns.Add( new DataColumn( "EffectiveDate", typeof( DateTime ) ) );
            t.Columns.Add( new DataColumn( "ExpirationDate", typeof( DateTime ) ) );

            foreach( DataColumn c in t.Columns ) {
                if( c.DataType == typeof( DateTime ) ) {
                    c.DateTimeMode = System.Data.DataSetDateTime.Utc;
                }
            }

            return t;
        }

        /// <summary>
        /// GetServiceMap runs first and throws through Single unless the carrier and service name
        /// exactly one active service, even when a rate-group row exists. With no rate-group row
        /// the code falls back to rate group 1: an unmapped zone 7 for ABC/GRD gives ABC/GRD's
        /// service id, zone 7 and rate group 1.
        /// </summary>
        protected virtual RateGroupMap MakeRateGroupMap( string carrier, string service, int zone ) {
            ServiceMap serviceEntry = GetServiceMap( carrier, service );
            RateGroupMap map = GetRateGroupMap( carrier, service, zone );
            if( map != null )
                return map;

            return new RateGroupMap() { Carrier = serviceEntry.Carrier, Service = serviceEntry.Service, ServiceID = serviceEntry.ServiceID, Zone = zone, RateGroup = 1 };
        }

        /// <summary>
        /// The GetServiceMap call only acts as a check that throws unless the pair names exactly
        /// one active service. The result comes from the code-letter map and is null when the code
        /// has no row.
        /// </summary>
        protected virtual RateGroupMap MakeFdxiRateGroupMap( string carrier, string service, string code ) {
            GetServiceMap( carrier, service );
            return GetFdxiRateGroupMap( carrier, service, code );
        }

        /// <summary>
        /// Matching ignores case, so fdx and FDX name the same carrier. Single throws
        /// InvalidOperationException when there are zero or several matches.
        /// </summary>
        protected virtual ServiceMap GetServiceMap( string carrier, string service ) {
            return serviceMap.Single( x => x.Carrier.Equals( carrier, StringComparison.InvariantCultureIgnoreCase ) && x.Service.Equals( service, StringComparison.InvariantCultureIgnoreCase ) );
        }

        /// <summary>
        /// Returns null when nothing matches. A region zone that several rate groups serve takes
        /// the lowest, as a zone does.
        /// </summary>
        protected virtual RateGroupMap GetRateGroupMap( string carrier, string service, int zone ) {
            return rateGroupMap.Where( x => x.Carrier.Equals( carrier, StringComparison.InvariantCultureIgnoreCase ) && x.Service.Equals( service, StringComparison.InvariantCultureIgnoreCase ) && x.Zone == zone ).OrderBy( x => x.RateGroup ).FirstOrDefault();
        }

        /// <summary>
        /// Carrier and service ignore case but Code is compared exactly, so a lowercase a won't
        /// match A. SingleOrDefault throws if more than one row matches.
        /// </summary>
        protected virtual RateGroupMap GetFdxiRateGroupMap( string carrier, string service, string code ) {
            return fdxiRateGroupMap.SingleOrDefault( x => x.Carrier.Equals( carrier, StringComparison.InvariantCultureIgnoreCase ) && x.Service.Equals( service, StringComparison.InvariantCultureIgnoreCase ) && x.Code == code );
        }

        /// <summary>
        /// NumberStyles.Any allows signs, parentheses, currency symbols, grouping and exponents,
        /// all read with the current culture. The same file can therefore parse differently on
        /// machines with different regional settings.
        /// </summary>
        protected virtual Boolean IsNumber( String value ) {
            return decimal.TryParse( value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out decimal _ );
        }

        /// <summary>
        /// Returns 0 when parsing fails; the only caller checks IsNumber first.
        /// </summary>
        protected virtual decimal GetNumber( String value ) {
            decimal.TryParse( value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out decimal number );
            return number;
        }

        /// <summary>
        /// Reads every active carrier service, meaning ExpirationDate is null, as carrier
        /// abbreviation, service code and id. The set is cleared first, so a rerun replaces it.
        /// </summary>
        protected virtual void MapServices() {
            string sqlExp = @"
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

            using( SqlConnection cn = new SqlConnection( connectionString ) ) {
                cn.Open();
                using( SqlCommand cmd = new SqlCommand( sqlExp, cn ) ) {
                    using( SqlDataReader r = cmd.ExecuteReader() ) {
                        serviceMap.Clear();

                        while( r.Read() == true ) {
                            // Columns are read by position, so the select must keep the order
                            // carrier, service code, id.
                            serviceMap.Add( new ServiceMap() { Carrier = r.GetString( 0 ), Service = r.GetString( 1 ), ServiceID = r.GetInt32( 2 ) } );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first query gives each zone of a service the lowest rate group whose carrier and
        /// origin and destination countries match that zone. The second adds region zones without
        /// that grouping, one row per matching rate group, which is why GetRateGroupMap sorts its
        /// matches. Union drops rows identical in all five columns, and services aren't filtered by
        /// expiration here, unlike in MapServices.
        /// </summary>
        protected virtual void MapRateGroups() {
            string sqlExp = @"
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

            using( SqlConnection cn = new SqlConnection( connectionString ) ) {
                cn.Open();
                using( SqlCommand cmd = new SqlCommand( sqlExp, cn ) ) {
                    using( SqlDataReader r = cmd.ExecuteReader() ) {
                        rateGroupMap.Clear();

                        while( r.Read() ) {
                            // Read by position: carrier, service code, id, zone, rate group.
                            rateGroupMap.Add( new RateGroupMap() { Carrier = r.GetString( 0 ), Service = r.GetString( 1 ), ServiceID = r.GetInt32( 2 ), Zone = r.GetInt32( 3 ), RateGroup = r.GetInt32( 4 ) } );
                        }
                    }
                }
            }
        }

        protected virtual void MapFdxiRateGroups() {
            string sqlExp = @"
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

            using( SqlConnection cn = new SqlConnection( connectionString ) ) {
                cn.Open();
                using( SqlCommand cmd = new SqlCommand( sqlExp, cn ) ) {
                    using( SqlDataReader r = cmd.ExecuteReader() ) {
                        fdxiRateGroupMap.Clear();

                        while( r.Read() ) {
                            // Read by position, so the select must keep the order carrier,
                            // service, id, code, rate group, zone.
                            fdxiRateGroupMap.Add( new FdxiRateGroupMap() { Carrier = r.GetString( 0 ), Service = r.GetString( 1 ), ServiceID = r.GetInt32( 2 ), Code = r.GetString( 3 ), RateGroup = r.GetInt32( 4 ), Zone = r.GetInt32( 5 ) } );
                        }
                    }
                }
            }
        }
    }
}
