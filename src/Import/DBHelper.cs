/*
 * Turns comma-separated text files into in-memory DataTables for import: special-service charges,
 * delivery and extended area surcharges, per-pound rates, hundredweight rates, routes and zones.
 * Each method defines its own columns, reads the file at path with a StreamReader, splits every
 * line on commas and fills rows from the fields, the caller's IDs and dates, and fixed values,
 * then returns the table. None of the methods writes to a database or reads the static connection
 * string. SSTable is the only method that looks values up, through EacDataLoader and Helper with
 * the connection string it is given.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
#pragma warning disable CA1812
	public class DBHelper
	{
#pragma warning restore CA1812

		/// <summary>
		/// Static, so one value is shared by every caller in the process. The setter stores
		/// whatever it is given, including null.
		/// </summary>
		private static string connectionStringField;

		public static string ConnectionString
		{
			get
			{
				return connectionStringField;
			}
			set
			{
				connectionStringField = value;
			}
		}

		/// <summary>
		/// Each line is expected as "name,fee". Only names found in EacDataLoader.SpecialServices
		/// produce a row, and only when Helper.GetCSSSID returns a non-empty ID; every other line
		/// is skipped. A matching line with no second field throws IndexOutOfRangeException.
		/// </summary>
		public static DataTable SSTable(int serviceID, string path, int siteAccountId, string constr, DateTime effectiveDate)
		{
			DataTable specialServiceTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SiteAccount_ID",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierServiceSpecialService_ID",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "MinimumAmount",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "MaximumAmount",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Char"),
				ColumnName = "ChargeType",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "ChargeFee",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "ChargeUnit",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "MinimumCharge",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "MaximumCharge",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "CalculationField",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDate",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "ExpirationDate",
				Unique = false
			};
			specialServiceTable.Columns.Add(idColumn);
			// The reader is closed when the method ends, normally or by an exception.
			using StreamReader sr = new StreamReader(path);
			string line = string.Empty;
			while ((line = sr.ReadLine()) != null)
			{
				string[] arrLine = line.Split(',');
				int specialServiceID;
				string cssName = arrLine[0].Trim();
				// The name is trimmed before the lookup, so " FUEL" and "FUEL" match the same key.
				// Whether case matters here depends on the dictionary's comparer, not on this
				// code.
				if (EacDataLoader.SpecialServices.ContainsKey(cssName))
				{
					// Helper.SSList is called again for every matching line. It maps the loader's
					// value to the special-service ID that GetCSSSID needs.
					specialServiceID = Helper.SSList(constr)[EacDataLoader.SpecialServices[cssName]];
					string csssID = Helper.GetCSSSID(serviceID, specialServiceID, constr);
					if (!string.IsNullOrEmpty(csssID))
					{
						DataRow ssRow = specialServiceTable.NewRow();
						ssRow["SiteAccount_ID"] = siteAccountId;
						// The ID arrives as a string and is converted to the int column type when
						// stored. A value that is not numeric throws at this point.
						ssRow["CarrierServiceSpecialService_ID"] = csssID;
						// The -1 values in the amount and charge columns are stored as they are
						// for every row this method adds.
						ssRow["MinimumAmount"] = -1;
						ssRow["MaximumAmount"] = -1;
						// FUEL and DCLVAL are matched case-insensitively and become percentage
						// charges ('P', unit 100) on a named calculation field. Every other
						// service is a flat fee ('F') with no calculation field. For example,
						// "fuel, 12.5" gives ChargeType 'P', ChargeUnit 100 and ChargeFee 12.5.
						if (cssName.Equals("FUEL", StringComparison.CurrentCultureIgnoreCase))
						{
							ssRow["ChargeType"] = 'P';
							ssRow["ChargeUnit"] = 100;
							ssRow["CalculationField"] = "rstShipments.TotalShipNegCharge";
						}
						else if (cssName.Equals("DCLVAL", StringComparison.CurrentCultureIgnoreCase))
						{
							ssRow["ChargeType"] = 'P';
							ssRow["CalculationField"] = "rstPackageSpecialServices.SSAmount";
							ssRow["ChargeUnit"] = 100;
						}
						else
						{
							ssRow["ChargeType"] = 'F';
							ssRow["CalculationField"] = DBNull.Value;
							ssRow["ChargeUnit"] = -1;
						}
						// The fee is parsed with the current culture. A non-numeric fee throws
						// FormatException, and the rows already built are lost with the table.
						ssRow["ChargeFee"] = Convert.ToDouble(arrLine[1].Trim());
						ssRow["MinimumCharge"] = -1;
						ssRow["MaximumCharge"] = -1;

						ssRow["EffectiveDate"] = effectiveDate;
						ssRow["ExpirationDate"] = DBNull.Value;
						specialServiceTable.Rows.Add(ssRow);
					}
				}
			}
			sr.Close();
			return specialServiceTable;
		}

		/// <summary>
		/// One row is added per line, with no header skipped. Field 0 is the ZIP, and every row
		/// gets the fixed special-service ID 1004 and description. AreaSurchargeId is never set, so
		/// it stays DBNull.
		/// </summary>
		public static DataTable DASTable(int serviceID, string path, DateTime effectiveDate)
		{
			DataTable asTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "AreaSurchargeId",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierService_Id",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "ShipToZip",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SpecialService_Id",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDateBegin",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDateEnd",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "SurchargeDescription",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			while ((line = streamreader.ReadLine()) != null)
			{
				// A blank line splits into a single empty field, so it still adds a row with an
				// empty ShipToZip.
				string[] arrLine = line.Split(',');
				DataRow dr = asTable.NewRow();
				dr["CarrierService_Id"] = serviceID;
				dr["ShipToZip"] = arrLine[0].Trim();
				dr["SpecialService_Id"] = 1004;
				dr["EffectiveDateBegin"] = effectiveDate;
				dr["EffectiveDateEnd"] = DBNull.Value;
				dr["SurchargeDescription"] = "Delivery Area Surcharge";
				asTable.Rows.Add(dr);
			}
			streamreader.Close();
			return asTable;
		}

		/// <summary>
		/// Works the same way as DASTable and builds the same columns. The only differences are the
		/// fixed special-service ID 1015 and the description.
		/// </summary>
		public static DataTable EASTable(int serviceID, string path, DateTime effectiveDate)
		{
			DataTable asTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "AreaSurchargeId",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierService_Id",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "ShipToZip",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SpecialService_Id",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDateBegin",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDateEnd",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "SurchargeDescription",
				Unique = false
			};
			asTable.Columns.Add(idColumn);
			StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			while ((line = streamreader.ReadLine()) != null)
			{
				string[] arrLine = line.Split(',');
				DataRow dr = asTable.NewRow();
				dr["CarrierService_Id"] = serviceID;
				dr["ShipToZip"] = arrLine[0].Trim();
				dr["SpecialService_Id"] = 1015;
				dr["EffectiveDateBegin"] = effectiveDate;
				dr["EffectiveDateEnd"] = DBNull.Value;
				dr["SurchargeDescription"] = "Extended Area Surcharge";
				asTable.Rows.Add(dr);
			}
			streamreader.Close();
			return asTable;
		}

		/// <summary>
		/// Every line is one weight break with no header. Weight counts lines from 1, and fields 0
		/// to 2 become the rates for zones 2, 3 and 4, so each line yields three rows. For example,
		/// a second line "5.10,6.20,7.30" gives weight 2 with rates 5.10, 6.20 and 7.30 for zones
		/// 2, 3 and 4.
		/// </summary>
		public static DataTable RateTable(int serviceID, string path, int siteAccountId, DateTime effectiveDate)
		{
			DataTable rateTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SiteAccount_ID",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierService_ID",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "RateGroup_ID",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "Zone_ID",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "ShipWeight",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "NegRate",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDate",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "ExpirationDate",
				Unique = false
			};
			rateTable.Columns.Add(idColumn);
			StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			int weight = 0;
			while ((line = streamreader.ReadLine()) != null)
			{
				int index = 0;
				// zone and index are reset on every line, so each line always covers zones 2 to 4.
				// Any fields after the third are ignored.
				int zone = 2;
				weight++;
				string[] arrLine = line.Split(',');
				for (; index < 3; index++)
				{
					DataRow dr = rateTable.NewRow();
					dr["SiteAccount_ID"] = siteAccountId;
					dr["CarrierService_ID"] = serviceID;
					dr["RateGroup_ID"] = 1;
					dr["Zone_ID"] = zone;
					dr["ShipWeight"] = weight;

					// The field is stored as a string and converted to the Double column type. A
					// line with fewer than three fields throws IndexOutOfRangeException.
					dr["NegRate"] = arrLine[index];
					dr["EffectiveDate"] = effectiveDate;
					dr["ExpirationDate"] = DBNull.Value;
					rateTable.Rows.Add(dr);
					zone++;
				}
			}
			streamreader.Close();
			return rateTable;
		}

		/// <summary>
		/// The first line is a header. Each header column from index 2 onward that contains
		/// "Zone&lt;digit&gt;cwtRate" produces one row per data line. Fields 0 and 1 of the data
		/// line give the weight range, and the field under the matching header gives the rate.
		/// </summary>
		public static DataTable CwtRateTable(int serviceID, string path, int siteAccountId, DateTime effectiveDate)
		{
			DataTable cwtTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SiteAccount_ID",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierService_ID",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "RateGroup_ID",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "Tier",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "Zone_id",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "ShipWeightFrom",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "ShipWeightTo",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "CWTNegRate",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDate",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "ExpirationDate",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Double"),
				ColumnName = "MinimumCharge",
				Unique = false
			};
			cwtTable.Columns.Add(idColumn);
			using StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			int weight = 0;
			// This line is consumed as the header, so the loop below never treats it as data.
			string header = streamreader.ReadLine();
			string[] colHeaders = (header ?? string.Empty).Split(',');

			// With fewer than three header columns, or an empty file, there is no zone column to
			// read, so the table is returned empty.
			if (colHeaders.Length >= 3)
			{
				while ((line = streamreader.ReadLine()) != null)
				{
					// Index 2 is the first column checked, because columns 0 and 1 hold the weight
					// range. For example, with the header "From,To,Zone2cwtRate,Zone3cwtRate", the
					// line "100,499,40.5,45.25" gives a zone 2 row at 40.5 and a zone 3 row at
					// 45.25, both covering 100 to 499.
					for (int index = 2; index < colHeaders.Length; index++)
					{
						// The pattern is not anchored and takes exactly one digit. "Zone10cwtRate"
						// does not match, so that column is skipped.
						Regex regex = new Regex(@"Zone(?<zone>\d)cwtRate");
						if (regex.IsMatch(colHeaders[index]))
						{
							// Groups[1] is the named "zone" group, the only group in the pattern.
							// For the header "Zone3cwtRate" it gives 3.
							int zone = Convert.ToInt32(regex.Match(colHeaders[index]).Groups[1].Value);
							weight++;
							string[] arrLine = line.Split(',');
							DataRow dr = cwtTable.NewRow();
							dr["SiteAccount_ID"] = siteAccountId;
							dr["CarrierService_ID"] = serviceID;
							dr["RateGroup_ID"] = 1;
							dr["Tier"] = 1;
							// Column lookup by name falls back to a case-insensitive match, so
							// "Zone_ID" fills the column added as "Zone_id".
							dr["Zone_ID"] = zone;
							// The decimal values are converted to the Double columns when stored.
							// A data line shorter than a matching header index throws
							// IndexOutOfRangeException.
							dr["ShipWeightFrom"] = Convert.ToDecimal(arrLine[0]);
							dr["ShipWeightTo"] = Convert.ToDecimal(arrLine[1]);
							dr["CWTNegRate"] = Convert.ToDecimal(arrLine[index]);
							dr["EffectiveDate"] = effectiveDate;
							dr["ExpirationDate"] = DBNull.Value;
							dr["MinimumCharge"] = 0.00;
							cwtTable.Rows.Add(dr);
						}
					}
				}
				streamreader.Close();
			}
			return cwtTable;
		}

		/// <summary>
		/// One row is added per line, with no header skipped. Fields 0 to 3 and field 5 are read,
		/// so a line with fewer than six fields throws. Field 4 is never used.
		/// </summary>
		public static DataTable RouteTable(int serviceID, string path, DateTime effectiveDate, int siteAccountID)
		{
			DataTable routeTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "BeginZip",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "EndZip",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "EffectiveDate",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.DateTime"),
				ColumnName = "ExpirationDate",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = Type.GetType("System.Boolean"),
				ColumnName = "SaturdayDelivery",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "City",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "State",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "SortCode",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "SiteAccountID",
				Unique = false
			};
			routeTable.Columns.Add(idColumn);
			StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			while ((line = streamreader.ReadLine()) != null)
			{
				string[] arrLine = line.Split(',');
				DataRow dr = routeTable.NewRow();
				// BeginZip and EndZip both take field 0, so each row spans a single ZIP.
				dr["BeginZip"] = arrLine[0];
				dr["EndZip"] = arrLine[0];
				dr["EffectiveDate"] = effectiveDate;
				dr["ExpirationDate"] = DBNull.Value;
				// Saturday delivery is true unless field 5 is exactly "N". The comparison is
				// ordinal and the field is not trimmed, so "n" or " N" counts as true.
				dr["SaturdayDelivery"] = !arrLine[5].Equals("N");
				dr["City"] = arrLine[1];
				dr["State"] = arrLine[2];
				dr["SortCode"] = arrLine[3];
				dr["SiteAccountID"] = siteAccountID;

				routeTable.Rows.Add(dr);
			}
			streamreader.Close();
			return routeTable;
		}

		/// <summary>
		/// One row is added per run of consecutive lines that share field 0. The zone is taken from
		/// field 6 of the run's first line. The origin ZIP range and both country IDs are the same
		/// fixed values on every row.
		/// </summary>
		public static DataTable ZoneTable(int serviceID, string path, string originZip)
		{
			DataTable zoneTable = new DataTable();
			DataColumn idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "ZoneId",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "CarrierService_ID",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "OriginCountry_ID",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "OriginZipStart",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "OriginZipEnd",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(int),
				ColumnName = "ShipToCountry_ID",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "ShipToZipStart",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			idColumn = new DataColumn
			{
				DataType = typeof(string),
				ColumnName = "ShipToZipEnd",
				Unique = false
			};
			zoneTable.Columns.Add(idColumn);
			StreamReader streamreader = new StreamReader(path);
			string line = string.Empty;
			// previousZip starts empty, so a first line whose field 0 is empty is skipped. Later
			// lines compare only with the line just before them.
			string previousZip = "";
			while ((line = streamreader.ReadLine()) != null)
			{
				string[] arrLine = line.Split(',');
				// Only a change from the previous line starts a row. For example, the lines
				// "00501,…,2", "00501,…,3" and "00544,…,2" give 00501 with zone 2 and 00544 with
				// zone 2. The same ZIP appearing again after a different one is added a second
				// time.
				if (!previousZip.Equals(arrLine[0]))
				{
					DataRow dr = zoneTable.NewRow();
					previousZip = arrLine[0];
					// "ZoneID" fills the "ZoneId" column through the case-insensitive fallback in
					// name lookup. A non-integer field 6 throws FormatException, and a line with
					// fewer than seven fields throws IndexOutOfRangeException.
					dr["ZoneID"] = Convert.ToInt32(arrLine[6]);
					dr["CarrierService_ID"] = serviceID;
					dr["OriginCountry_ID"] = 223;
					dr["OriginZipStart"] = originZip;
					dr["OriginZipEnd"] = originZip;
					dr["ShipToCountry_ID"] = 223;
					dr["ShipToZipStart"] = arrLine[0];
					dr["ShipToZipEnd"] = arrLine[0];
					zoneTable.Rows.Add(dr);
				}
			}
			streamreader.Close();
			return zoneTable;
		}
	}
}
