/*
 * Reads a comma-separated freight rate file into memory and writes it into a newly created
 * rstFreightRateImport staging table, which FreightRateLoadingHelper later reads. StageRates
 * rejects the file if current rates with the same or a later effective day already exist for the
 * staged origins, then checks that the file exists. It parses every row before opening a
 * DataLoader transaction, then recreates, empties and fills the staging table and commits. Any
 * failure inside the transaction rolls it back and rethrows.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using System.IO;

namespace WeltaZo.Setup.Database.Import
{
	public class FreightRateStagingHelper {
		readonly string connectionString;
		public FreightRateStagingHelper(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public virtual void StageRates(string path, string freightCompany, string destinationCountry, DateTime effectiveDate)
		{
			// This check runs before the new file is read, so it matches against the origin zips
			// of whatever was staged earlier. It returns false when no staging table exists yet.
			if(RatesAreAlreadyLoaded(freightCompany, destinationCountry, effectiveDate))
				throw new Exception("A rate file has already been loaded with the same or newer effective date.");

			if(!File.Exists(path))
				throw new FileNotFoundException(path);

			// Parsing happens outside the transaction, so a malformed row throws before any
			// database change is made.
			var data = FormatRateFile(path);
			using(var loader = new DataLoader(connectionString))
			{
				loader.BeginTransaction();
				try{
					// The table is dropped and recreated on each run, so its columns always match
					// InitImportTable, and the truncate that follows acts on the new, empty table.
					loader.Execute(InitImportTable);
            loader.Execute(ClearImportTable);
				// The DataTable's column names are the same as the SQL table's columns, and its
				// name is the same as the target table.
				loader.Load("rstFreightRateImport",data);
					loader.CommitTransaction();
		  }catch {
					loader.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Maps each CSV row to a DataRow by position: origin zip, low and high destination zip,
		/// class, nine weight break amounts, then the minimum charge. Rows with no fields or a
		/// blank first field are skipped, which also drops the empty row CsvReader returns when it
		/// first reaches end of stream. Any other row with fewer than 14 fields throws, and fields
		/// after the fourteenth are ignored.
		/// </summary>
		private DataTable FormatRateFile(string path)
		{
			var table = MakeRateTable();
  using (var file = new StreamReader(File.OpenRead(path)))
  {
			  var reader = new CsvReader(file,0);
			  var rowNum = 0;
			  while (!reader.EndOfStream)
			  {
				  var data = reader.GetNextRow();
				  if( data.Length == 0 || string.IsNullOrWhiteSpace(data[0])) continue;
				  if(data.Length < 14) throw new Exception("Invalid data row format");
				  var dataRow = table.NewRow();
  				
				  // RowId counts only the rows that are kept, starting at 0, so skipped lines
				  // leave no gaps.
				  dataRow["RowId"] = rowNum++;
				  dataRow["OriginZipCode"] = data[0];
				  dataRow["DestinationLowZipCode"] = data[1];
				  dataRow["DestinationHighZipCode"] = data[2]; 
				  dataRow["Class"] = data[3]; 
				  dataRow["WeightBreak1"] = data[4]; 
				  dataRow["WeightBreak2"] = data[5]; 
				  dataRow["WeightBreak3"] = data[6]; 
				  dataRow["WeightBreak4"] = data[7]; 
				  dataRow["WeightBreak5"] = data[8]; 
				  dataRow["WeightBreak6"] = data[9]; 
				  dataRow["WeightBreak7"] = data[10]; 
				  dataRow["WeightBreak8"] = data[11]; 
				  dataRow["WeightBreak9"] = data[12]; 
				  dataRow["MinimumCharge"] = data[13];
				  table.Rows.Add(dataRow);

			  }
  }
			
			return table;
		}

		/// <summary>
		/// Every rate value is kept as a string here; the SQL in FreightRateLoadingHelper trims and
		/// casts the values to money.
		/// </summary>
		private DataTable MakeRateTable() {
			var table = new DataTable("rstFreightRateImport");
			table.Columns.Add(new DataColumn("RowId", typeof(int)));
			table.Columns.Add(new DataColumn("OriginZipCode", typeof(string)));
			table.Columns.Add(new DataColumn("DestinationLowZipCode", typeof(string)));
			table.Columns.Add(new DataColumn("DestinationHighZipCode", typeof(string)));
			table.Columns.Add(new DataColumn("Class", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak1", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak2", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak3", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak4", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak5", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak6", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak7", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak8", typeof(string)));
			table.Columns.Add(new DataColumn("WeightBreak9", typeof(string)));
			table.Columns.Add(new DataColumn("MinimumCharge", typeof(string)));
	        
			//Force DateTimes to UTC mode
			foreach(DataColumn c in table.Columns)
				if(c.DataType == typeof(DateTime))
					c.DateTimeMode = DataSetDateTime.Utc;
			return table;
		}
        /// <summary>
        /// Every column is a NOT NULL varchar. This suits CsvReader, which returns each field as a
        /// string, an empty string when blank, rather than null.
        /// </summary>
        private string InitImportTable {
            get
            {
                return @"if exists (select * from dbo.sysobjects where id = object_id(N'[rstFreightRateImport]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) begin 
                               drop table rstFreightRateImport
                        end
                        CREATE TABLE [rstFreightRateImport] (
                            [RowId] [int] NOT NULL ,
                            [OriginZipCode] [varchar] (5) NOT NULL ,
                            [DestinationLowZipCode] [varchar] (15) NOT NULL ,
                            [DestinationHighZipCode] [varchar] (15) NOT NULL ,
                            [Class] [varchar] (5) NOT NULL ,
                            [WeightBreak1] [varchar] (12) NOT NULL ,
                            [WeightBreak2] [varchar] (12) NOT NULL ,
                            [WeightBreak3] [varchar] (12) NOT NULL ,
                            [WeightBreak4] [varchar] (12) NOT NULL ,
                            [WeightBreak5] [varchar] (12) NOT NULL ,
                            [WeightBreak6] [varchar] (12) NOT NULL ,
                            [WeightBreak7] [varchar] (12) NOT NULL ,
                            [WeightBreak8] [varchar] (12) NOT NULL ,
                            [WeightBreak9] [varchar] (12) NOT NULL ,
                            [MinimumCharge] [varchar] (12) NOT NULL ,
                        ) ON [PRIMARY]
                        ";
            }
        }
        /// <summary>
        /// Removes all rows without dropping the table, leaving its columns in place for the Load
        /// that follows.
        /// </summary>
        private string ClearImportTable {
            get {
                return "truncate table rstFreightRateImport";
            }
        }

		/// <summary>
		/// Runs the same check as FreightRateLoadingHelper.RatesAreAlreadyLoaded, wrapped in a test
		/// for the staging table, so it selects 0 when rstFreightRateImport does not exist. Both
		/// outer branches select one int, so the cast of ExecuteScalar to int holds.
		/// </summary>
		public bool RatesAreAlreadyLoaded(string freightCompany, string destinationCountry, DateTime effectiveDate) {
			string sql = "if not exists (select * from dbo.sysobjects where id = object_id(N'[rstFreightRateImport]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) begin \r\n\t                            select 0 x\r\n                            end else begin \r\n\t                            if exists\r\n\t\t                            (\r\n\t\t\t                            SELECT\t1 \r\n\t\t\t                            FROM\trstFreightPubRates\r\n\t\t\t\t\t                            inner join rstCountries on ShipToCountry_ID = CountryID\r\n\t\t\t\t\t                            inner join (select distinct OriginZipCode FROM rstFreightRateImport) v  on OriginZipStart = v.OriginZipCode\t\r\n\t\t\t                            WHERE\tFreightCompany = @freightCompany\r\n\t\t\t                            AND\t\tCountryName = @destinationCountry\r\n\t\t\t                            AND\t\tDATEDIFF(d, EffectiveDate, @effectiveDate) <= 0\r\n\t\t\t                            AND\t\tExpirationDate is null\r\n\t\t                            ) begin \r\n\t\t\t                            select 1 x\r\n\t                            end else begin \r\n\t\t                            select 0 x \r\n\t                            end \r\n                            end \r\n                            ";

			using(var conn = new SqlConnection(connectionString))
			{
				conn.Open();
				var command = conn.CreateCommand();
				command.CommandText = sql;
				command.CommandTimeout = 0;
				command.Parameters.Add(new SqlParameter("@freightCompany", freightCompany));
				command.Parameters.Add(new SqlParameter("@destinationCountry", destinationCountry));
				command.Parameters.Add(new SqlParameter("@effectiveDate", effectiveDate));
				return (int)command.ExecuteScalar() > 0;
			}
		}
	}
}
