/*
 * Reads standard-format rate CSV files into DataTables and loads negotiated rates for one site
 * account into rstNegRates. The constructor fills three in-memory lookups from the database:
 * active carrier services, zone rate groups and the FDX international letter codes. FormatRates
 * resolves each rate cell's carrier, service and zone or code through these lookups to service,
 * rate group and zone ids. LoadRates then runs the whole load in one transaction: it recreates the
 * working table, bulk loads the rows, expires old rates, inserts the new ones and logs the import.
 * The lookups are read only once, so a helper reflects the services that existed when it was
 * built.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.IO;
using System;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Every public and protected member is virtual, so a subclass can replace the parsing, the SQL
	/// or the lookups one piece at a time.
	/// </summary>
	public class StandardFormatRateHelper
	{
		private readonly string connectionString;
		/// <summary>
		/// Stamped on every parsed rate row and passed to TransformToNegRates as the point at which
		/// the account's open rates expire.
		/// </summary>
		private readonly DateTime effectiveDate;
		/// <summary>
		/// None of the map classes override equality, so these sets keep every row read, duplicates
		/// included, and lookups scan them with LINQ.
		/// </summary>
		private HashSet<ServiceMap> serviceMap = new HashSet<ServiceMap>();
		private HashSet<RateGroupMap> rateGroupMap = new HashSet<RateGroupMap>();
		private HashSet<FdxiRateGroupMap> fdxiRateGroupMap = new HashSet<FdxiRateGroupMap>();

		/// <summary>
		/// Each Map call opens its own connection and runs its query at once, so building a helper
		/// needs a reachable database. All three sets must be filled before FormatRates can resolve
		/// any column.
		/// </summary>
		public StandardFormatRateHelper(DateTime effectiveDate, string connectionString) {
			this.connectionString = connectionString;
			this.effectiveDate = effectiveDate;
			this.MapServices();
			this.MapRateGroups();
			this.MapFdxiRateGroups();
		}

		public virtual void LoadRates(string path, SiteAccount account) {
			var id = Helper.GetSiteAccountId(account.SiteName, account.CarrierAbbreviation, account.AccountNumber, this.connectionString);
			// Parsing happens before the transaction opens, so a malformed file or an unknown
			// service throws before any table is touched.
			var dt = FormatRates(new[] { path });
			using (var dl = new DataLoader(this.connectionString)) {
				dl.BeginTransaction();
				try {
					// Order matters: the working table must exist before Load fills it, and the
					// transform reads what Load put there.
					dl.Execute(this.InitTempStandardFormatRatesTable);
					dl.Load("tmp_StandardFormatRates", dt); 
					dl.Execute(this.TransformToNegRates(id, this.effectiveDate)); 
					// The log entry is written inside the same transaction, so a rollback removes
					// it along with the rates.
					using (var cmd = this.LogImport(path, account.SiteName, account.AccountNumber)) { 
						dl.Execute(cmd);
					}
					dl.CommitTransaction();
				} catch {
					dl.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Expected layout: row one holds a carrier abbreviation per column, row two a service code
		/// and row three a zone number or FDX letter code; each later row is a weight followed by
		/// one rate per column. For example, with UPS, GND and 2 in column 1, a row "5,12.50"
		/// yields one row with weight 5, zone 2 and NegRate 12.50.
		/// </summary>
		public virtual DataTable FormatRates(string[] paths) {
			var dt = this.MakeRateTable();
			foreach (var path in paths) {
				using (var sr = new StreamReader(File.OpenRead(path))) {
					var cr = new CsvReader(sr, 0);
					// Column 0 of these three rows belongs to the weight column and is never read,
					// because the inner loop starts at index 1.
					var headers = cr.GetNextRow();
					var services = cr.GetNextRow();
					var codes = cr.GetNextRow();
					while(!cr.EndOfStream) {
						var row = cr.GetNextRow();
						// The row read when the stream reaches its end is used unless it is blank.
						if (cr.EndOfStream && row.Length == 0) break; //we already have the first empty row, skip the last one
						// Rows whose first cell is not a number, such as titles or notes, are
						// skipped.
						if (row.Length != 0 && IsNumber(row[0])) {
							var weight = Convert.ToDecimal(row[0]);
							for (var index = 1; index < row.Length; index++) {
								// A blank or text cell produces no row, which is how a weight that
								// has no rate in a zone is left out.
								if (IsNumber(row[index])) {
									var newRow = dt.NewRow();
									RateGroupMap map;
									// Services starting with "fdx" in any case use letter codes;
									// every other service uses a numeric zone.
									if (!services[index].StartsWith("fdx", StringComparison.InvariantCultureIgnoreCase)) {
										// The code passes through decimal before the cast, so
										// "3.0" becomes zone 3 and "3.7" is truncated to 3; a
										// non-numeric code throws FormatException.
										map = MakeRateGroupMap(headers[index], services[index], (int)Convert.ToDecimal(codes[index]));
									} else {
										// The code stays text and must equal a Code in the FDX map
										// exactly, including case.
										map = MakeFdxiRateGroupMap(headers[index], services[index], codes[index]);
									}
									newRow["CarrierService_Id"] = map.ServiceID;
									newRow["RateGroup_Id"] = map.RateGroup;
									newRow["Zone_Id"] = map.Zone;
									newRow["Weight"] = weight;
									newRow["NegRate"] = GetNumber(row[index]);
									// ExpirationDate is left unset, so every inserted rate is
									// open-ended.
									newRow["EffectiveDate"] = this.effectiveDate;
									dt.Rows.Add(newRow);
								}
							}
						}
					}
				}
			}
			return dt;
		}

		/// <summary>
		/// Copies each row cell by cell into the special-service table by position. Reading stops
		/// at the first empty row, so anything after a blank line is ignored.
		/// </summary>
		public virtual DataTable FormatSpecialServiceRates(string[] paths) {
			var dt = MakeSpecialServiceRateTable();
			foreach (var path in paths) {
				using (var sr = new StreamReader(File.OpenRead(path))) {
					var cr = new CsvReader(sr, 1);
					while (!cr.EndOfStream) {
						var row = cr.GetNextRow();
						if (cr.EndOfStream && row.Length == 0) break; //we already have the first empty row, skip the last one
						if (row.Length == 0) break; //make sure we get to the end of the loop and break there
						var nr = dt.NewRow();
						// The loop runs over the table's columns, so extra cells are ignored, and
						// each row needs at least as many cells as there are columns.
						for (var i = 0; i < dt.Columns.Count; i++) {
							nr[i] = FormatItem(row[i]);
						}
						dt.Rows.Add(nr);
					}
				}
			}
			return dt;
		}

		/// <summary>
		/// Turns empty cells and the text "Null" (any case, surrounding spaces ignored) into
		/// DBNull. Values of 12 or more characters that parse as a date become DateTime, and
		/// everything else is returned as the original string.
		/// </summary>
		protected virtual object FormatItem(string value) {
			if (string.IsNullOrEmpty(value) || value.Trim().Equals("Null", StringComparison.InvariantCultureIgnoreCase)) {
				return DBNull.Value;
			}
			var dt = DateTime.MinValue;
			// The length check keeps short values such as "1.5" as text even when
			// DateTime.TryParse would accept them.
			if (value.Length >= 12 && DateTime.TryParse(value, out dt)) {
				return dt;
			}
			return value;
		}

		/// <summary>
		/// NumberStyles.Any in the current culture accepts currency symbols, group separators,
		/// exponents and parenthesised negatives; under a culture whose symbol is $, "$1,234.50"
		/// counts as a number.
		/// </summary>
		protected virtual bool IsNumber(string value) {
			decimal number;
			return decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
		}

		/// <summary>
		/// Returns 0 when parsing fails; FormatRates only calls it after IsNumber has accepted the
		/// value.
		/// </summary>
		protected virtual decimal GetNumber(string value) {
			decimal number;
			decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
			return number;
		}

		/// <summary>
		/// Named after the working table so Load can target it; column order follows the working
		/// table's CREATE statement.
		/// </summary>
		protected virtual DataTable MakeRateTable() {
			var dt = new DataTable("tmp_StandardFormatRates");
			dt.Columns.Add(new DataColumn("CarrierService_Id", typeof(int)));
			dt.Columns.Add(new DataColumn("RateGroup_Id", typeof(int)));
			dt.Columns.Add(new DataColumn("Zone_Id", typeof(int)));
			dt.Columns.Add(new DataColumn("Weight", typeof(decimal)));
			dt.Columns.Add(new DataColumn("NegRate", typeof(decimal)));
			dt.Columns.Add(new DataColumn("EffectiveDate", typeof(DateTime)));
			dt.Columns.Add(new DataColumn("ExpirationDate", typeof(DateTime)));
			foreach (DataColumn col in dt.Columns) {
				if (col.DataType == typeof(DateTime)) {
					// All DateTime columns are put in Utc mode before any row is added.
					col.DateTimeMode = DataSetDateTime.Utc;
				}
			}
			return dt;
		}

		/// <summary>
		/// The table is dropped and recreated on each import so no rows from an earlier run remain.
		/// Its primary key rejects two rows with the same service, rate group, zone, weight and
		/// effective date, and such a load fails and rolls back.
		/// </summary>
		protected virtual string InitTempStandardFormatRatesTable {
			get {
				return @"
                        if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_StandardFormatRates') begin
	                       drop table [tmp_StandardFormatRates]
                        end;
                        CREATE TABLE [tmp_StandardFormatRates](
                            [CarrierService_ID] [int] NOT NULL,
                            [RateGroup_ID] [int] NOT NULL,
                            [Zone_ID] [int] NOT NULL,
                            [ShipWeight] [real] NOT NULL,
                            [NegRate] [money] NOT NULL,
                            [EffectiveDate] [datetime] NOT NULL,
                            [ExpirationDate] [datetime] NULL,
                         CONSTRAINT [PK_tmp_StandardFormatRates] PRIMARY KEY CLUSTERED 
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
		/// The update must run before the insert: it expires every open rate of this account for
		/// any service named in the file, and run afterwards it would expire the new rows too.
		/// Expiry is one second before the effective date, so the old rate ends at 23:59:59 the day
		/// before.
		/// </summary>
		protected virtual SqlCommand TransformToNegRates(int siteAccountId, DateTime effectiveDate) {
			// The site account id is an int, so only digits replace the placeholder. Inserted rows
			// take EffectiveDate from the working table, filled from the helper's field, while the
			// parameter only sets the old rows' expiry; LoadRates passes that same field, so the
			// two agree.
			var script = @"
                                update rstNegRates set ExpirationDate = dateadd(s,-1,@effectiveDate)
                                from 
	                                rstNegRates
	                                inner join tmp_StandardFormatRates t on rstNegRates.CarrierService_Id = t.CarrierService_Id and rstNegRates.SiteAccount_Id = #SITE_ACCOUNT_ID#
                                where rstNegRates.ExpirationDate is null
                                ;
                                insert into rstNegRates (SiteAccount_Id, CarrierService_Id, RateGroup_ID, Zone_Id,ShipWeight,NegRate,EffectiveDate,ExpirationDate)
                                select 
                                    #SITE_ACCOUNT_ID#,
	                                t.CarrierService_Id,
	                                t.RateGroup_ID, 
	                                t.Zone_Id,
	                                t.ShipWeight,
	                                t.NegRate,
	                                t.EffectiveDate,
	                                t.ExpirationDate
                                from 
	                                tmp_StandardFormatRates t
                            ";
			// The date goes as a parameter, so the machine's date format plays no part.
			var cmd = new SqlCommand { CommandType = CommandType.Text, CommandText = script.Replace("#SITE_ACCOUNT_ID#", siteAccountId.ToString()) };
			cmd.Parameters.Add(new SqlParameter("@effectiveDate", SqlDbType.DateTime) { Value = effectiveDate.Date });
			return cmd;
		}

		/// <summary>
		/// Adds the 'Neg Rate' object type the first time it is needed, then records the file path
		/// as the object name. The account number goes into UserName and the site name is cut to 50
		/// characters. The caller owns and disposes the returned command.
		/// </summary>
		protected virtual SqlCommand LogImport(string path, string siteName, string accountNumber) {
			var script = @"
if not exists(select 1 from rstAdminHistoryObjectTypes where HistoryObjectType = 'Neg Rate') begin
	insert into rstAdminHistoryObjectTypes (HistoryObjectType) values ('Neg Rate')
end 
insert into rstAdminHistory ([DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName) select getdate(),'Neg Rate',@path,'Added',null,@accountNumber,left(@siteName,50)
";
			var cmd = new SqlCommand {
				CommandType = CommandType.Text,
				CommandText = script
			};
			cmd.Parameters.AddWithValue("@path", path);
			cmd.Parameters.AddWithValue("@accountNumber", accountNumber);
			cmd.Parameters.AddWithValue("@siteName", siteName);
			return cmd;
		}

		/// <summary>
		/// Column order is part of the file format, because FormatSpecialServiceRates fills columns
		/// by position.
		/// </summary>
		protected virtual DataTable MakeSpecialServiceRateTable() {
			var dt = new DataTable("tmp_StandardFormatSpecialServices");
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
			foreach (DataColumn col in dt.Columns) {
				if (col.DataType == typeof(DateTime)) {
					col.DateTimeMode = DataSetDateTime.Utc;
				}
			}
			return dt;
		}

		/// <summary>
		/// GetServiceMap runs first, so an unknown carrier and service pair throws even when a rate
		/// group would be found. When no rate group matches, the zone is kept with rate group 1;
		/// for example, zone 99 absent from the map gives RateGroup 1 and Zone 99.
		/// </summary>
		protected virtual RateGroupMap MakeRateGroupMap(string carrier, string service, int zone) {
			var sMap = this.GetServiceMap(carrier, service);
			var gMap = this.GetRateGroupMap(carrier, service, zone);
			return gMap ?? new RateGroupMap { 
				Carrier = sMap.Carrier, 
				Service = sMap.Service, 
				ServiceID = sMap.ServiceID, 
				Zone = zone,
				RateGroup = 1
			};
		}

		/// <summary>
		/// The service lookup is called only for its check: Single throws unless the pair matches
		/// exactly one active service.
		/// </summary>
		protected virtual RateGroupMap MakeFdxiRateGroupMap(string carrier, string service, string code) {
			this.GetServiceMap(carrier, service);
			return this.GetFdxiRateGroupMap(carrier, service, code);
		}

		/// <summary>
		/// Carrier and service match ignoring case; Single throws InvalidOperationException when no
		/// row or more than one row matches.
		/// </summary>
		protected virtual ServiceMap GetServiceMap(string carrier, string service) {
			return this.serviceMap.Single(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase));
		}

		protected virtual RateGroupMap GetRateGroupMap(string carrier, string service, int zone) {
			// Region rows are not reduced to one rate group, so a region zone can match several; the
			// lowest is taken, as for a zone.
			return this.rateGroupMap.Where(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase) && x.Zone == zone).OrderBy(x => x.RateGroup).FirstOrDefault();
		}

		/// <summary>
		/// Carrier and service match ignoring case, but the code must match exactly; it returns
		/// null when nothing matches and throws when more than one row does.
		/// </summary>
		protected virtual RateGroupMap GetFdxiRateGroupMap(string carrier, string service, string code) {
			return this.fdxiRateGroupMap.SingleOrDefault(x => x.Carrier.Equals(carrier, StringComparison.InvariantCultureIgnoreCase) && x.Service.Equals(service, StringComparison.InvariantCultureIgnoreCase) && x.Code == code);
		}

		/// <summary>
		/// The first query keeps the lowest rate group per carrier, service and zone, from rate
		/// groups that share the zone's carrier and origin and destination countries. The union
		/// adds region rows and removes only rows that are exact duplicates.
		/// </summary>
		protected virtual void MapRateGroups() {
			var sql = @"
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
			using (var con = new SqlConnection(connectionString)) {
				con.Open();
				using (var cmd = new SqlCommand(sql, con)) {
					using (var dr = cmd.ExecuteReader()) {
						// Cleared before filling, so a second call replaces the map instead of
						// adding to it.
						rateGroupMap.Clear();
						while (dr.Read()) {
							rateGroupMap.Add(
								new RateGroupMap {
									Carrier = dr.GetString(0),
									Service = dr.GetString(1),
									ServiceID = dr.GetInt32(2),
									Zone = dr.GetInt32(3),
									RateGroup = dr.GetInt32(4)
								});
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs every active FDX service with ServiceIndicator 'I' with each entry of a fixed code
		/// table. For example, code 'A' gives RateGroup 4 and Zone 5 for every such service.
		/// </summary>
		protected virtual void MapFdxiRateGroups() {
			var sql = @"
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
			using (var con = new SqlConnection(connectionString)) {
				con.Open();
				using (var cmd = new SqlCommand(sql, con)) {
					using (var dr = cmd.ExecuteReader()) {
						fdxiRateGroupMap.Clear();
						while (dr.Read()) {
							fdxiRateGroupMap.Add(
								new FdxiRateGroupMap {
									Carrier = dr.GetString(0),
									Service = dr.GetString(1),
									ServiceID = dr.GetInt32(2),
									Code = dr.GetString(3),
									RateGroup = dr.GetInt32(4),
									Zone = dr.GetInt32(5)
								});
						}
					}
				}
			}
		}

		/// <summary>
		/// Distinct active carrier, service and id rows; GetServiceMap relies on each carrier and
		/// service pair mapping to a single id.
		/// </summary>
		protected virtual void MapServices() {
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
			using (var con = new SqlConnection(connectionString)) {
				con.Open();
				using (var cmd = new SqlCommand(sql, con)) {
					using (var dr = cmd.ExecuteReader()) {
						serviceMap.Clear();
						while (dr.Read()) {
							serviceMap.Add(
								new ServiceMap {
									Carrier = dr.GetString(0),
									Service = dr.GetString(1),
									ServiceID = dr.GetInt32(2)
								});
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// One active carrier service as read by MapServices.
	/// </summary>
	public class ServiceMap  {
		public string Carrier { get; set; }
		public string Service { get; set; }
		public int ServiceID { get; set; }
	}

	/// <summary>
	/// A resolved carrier, service, zone and rate group; its ServiceID, RateGroup and Zone fill a
	/// rate row.
	/// </summary>
	public class RateGroupMap {
		public string Carrier { get; set; }
		public string Service { get; set; }
		public int ServiceID { get; set; }
		public int Zone { get; set; }
		public int RateGroup { get; set; }
	}
	/// <summary>
	/// Derives from RateGroupMap so an FDX letter-code match can be returned wherever a
	/// RateGroupMap is expected.
	/// </summary>
	public class FdxiRateGroupMap : RateGroupMap {
		public string Code { get; set; }
	}
}
