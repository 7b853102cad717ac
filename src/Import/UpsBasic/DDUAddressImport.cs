/*
 * Loads fixed-width address files into rstUpsBasicDDU or rstUpsBasicPoBoxDDU. LoadRemote and
 * LoadPoBox first read the destination's columns into the table field. Then, in one loader
 * transaction, they truncate the destination, run the expiration update and bulk load the parsed
 * rows. The Get...AddressData methods add rows to that field, so it must be set before they run.
 * Helpers cuts each data line into fields by reading, through reflection, the FilePosition
 * attribute on each property of Remote or PoBox.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import.UpsBasic
{
    public class DDUAddressImporter
    {       
        /// <summary>
        /// An empty table shaped like the current destination; each Load call reassigns it, and the
        /// matching Get...AddressData method fills it.
        /// </summary>
        private DataTable table;
        public string ConnectionString { get; set; }

        /// <summary>
        /// The truncate, the expiration update and the load run in the loader's transaction and are
        /// rolled back together on failure.
        /// </summary>
        public void LoadRemote(string path, DateTime effectiveDate)
        {
            table = GetTableDefinition("rstUpsBasicDDU");
            using (var loader = new DataLoader(ConnectionString))
            {
                try
                {
                    loader.BeginTransaction();
                    loader.Execute(ClearTable("rstUpsBasicDDU"));
                    loader.Execute(LoadAddress(effectiveDate, "rstUpsBasicDDU"));
                    loader.Load("rstUpsBasicDDU", GetRemoteAddressData(path,effectiveDate));
                    loader.CommitTransaction();
                }
                catch (Exception ex)
                {
                    loader.RollbackTransaction();
                    // Callers get a plain Exception carrying only the message; the original type,
                    // stack trace and inner exception are not kept.
                    throw new Exception(ex.Message);
                }
            }
        }

        public void LoadPoBox(string path, DateTime effectiveDate)
        {
            table = GetTableDefinition("rstUpsBasicPoBoxDDU");
            using (var loader = new DataLoader(ConnectionString))
            {
                try
                {
                    loader.BeginTransaction();
                    loader.Execute(ClearTable("rstUpsBasicPoBoxDDU"));
                    loader.Execute(LoadAddress(effectiveDate, "rstUpsBasicPoBoxDDU"));
                    loader.Load("rstUpsBasicPoBoxDDU", GetPoBoxAddressData(path, effectiveDate));
                    loader.CommitTransaction();
                }
                catch (Exception ex)
                {
                    loader.RollbackTransaction();
                    // Same rollback and wrapping as LoadRemote.
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds an update that sets ExpirationDate on every row of the quoted table that has
        /// none, to one second before effectiveDate. The command is created without a connection,
        /// and the loader runs it.
        /// </summary>
        public SqlCommand LoadAddress(DateTime effectiveDate, string tableName)
        {
            var sql = string.Format("update {0} set ExpirationDate = @ExpirationDate where ExpirationDate is null", QuoteTableName(tableName));
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (var command = new SqlCommand(sql))
                {
                    command.Parameters.AddWithValue("@expirationDate", effectiveDate.AddSeconds(-1));
                    return command;
                }
            }
        }

        /// <summary>
        /// The ReadLine before the loop discards the header line. The first loop pass only clears
        /// isHeaderRow without reading, so each later pass reads and converts one line. Every row
        /// gets the given EffectiveDate and a null ExpirationDate.
        /// </summary>
        private DataTable GetRemoteAddressData(string path,DateTime effectiveDate)
        {
            try
            {
                using (var sr = File.OpenText(path))
                {
                    bool isHeaderRow = true;
                    sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        if (!isHeaderRow)
                        {
                            var item = Helpers.GetRemoteAddress(sr.ReadLine());
                            var row = table.NewRow();
                            row["ShipToZIP"] = item.ShipToZIP;
                            row["Address"] = item.Address;
                            row["City"] = item.City;
                            row["State"] = item.State;
                            row["DDUZIP"] = item.DDUZIP;
                            row["DDUZIP4"] = item.DDUZIP4;
                            row["EffectiveDate"] = effectiveDate;
                            row["ExpirationDate"] = DBNull.Value;                            
                            table.Rows.Add(row);
                        }
                        isHeaderRow = false;
                    }
                }
                // Marks the added rows as Unchanged before the table is returned to the loader.
                table.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return table;
        }

        /// <summary>
        /// Same line handling as GetRemoteAddressData, into the PoBox destination's schema. Lines
        /// are cut with GetRemoteAddress, whose Remote layout has the same positions as PoBox.
        /// </summary>
        private DataTable GetPoBoxAddressData(string path, DateTime effectiveDate)
        {
            try
            {
                using (var sr = File.OpenText(path))
                {
                    bool isHeaderRow = true;
                    sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        if (!isHeaderRow)
                        {
                            var item = Helpers.GetRemoteAddress(sr.ReadLine());
                            var row = table.NewRow();
                            row["ShipToZIP"] = item.ShipToZIP;
                            row["Address"] = item.Address;
                            row["City"] = item.City;
                            row["State"] = item.State;
                            row["DDUZIP"] = item.DDUZIP;
                            row["DDUZIP4"] = item.DDUZIP4;
                            row["EffectiveDate"] = effectiveDate;
                            row["ExpirationDate"] = DBNull.Value;                            
                            table.Rows.Add(row);
                        }
                        isHeaderRow = false;
                    }
                }
                table.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return table;
        }

        /// <summary>
        /// Selects at most one row to get column names and types, then clears the rows. This leaves
        /// an empty table shaped like the destination.
        /// </summary>
        public DataTable GetTableDefinition(string tableName)
        {
            var ds = new DataSet();
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (var da = new SqlDataAdapter(string.Format("Select TOP 1 * from {0}", QuoteTableName(tableName)), conn))
                {
                    da.Fill(ds);
                }
            }
            ds.Tables[0].Clear();
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds a TRUNCATE for the quoted name, which removes all rows; LoadRemote and LoadPoBox
        /// run it in the loader's transaction.
        /// </summary>
        public SqlCommand ClearTable(string tableName)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (var command = new SqlCommand(string.Format("truncate table {0}", QuoteTableName(tableName)), conn))
                {
                    return command;
                }
            }
        }

        /// <summary>
        /// Quotes each dot-separated part, so "dbo.rstUpsBasicDDU" becomes
        /// "[dbo].[rstUpsBasicDDU]". A closing bracket inside a part is doubled, so "a]b" becomes
        /// "[a]]b]". Null or empty names come back unchanged.
        /// </summary>
        private static string QuoteTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return tableName;
            }
            using (var builder = new SqlCommandBuilder())
            {
                return string.Join(".", tableName.Split('.').Select(part => builder.QuoteIdentifier(part)));
            }
        }

    }

    /// <summary>
    /// Marks a property with its character range in a fixed-width line; Helpers reads it to cut
    /// each field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class FilePositionAttribute : Attribute
    {

        /// <summary>
        /// start is a 1-based first column and end is a 1-based last column, inclusive. The
        /// field width is end - start + 1.
        /// </summary>
        public FilePositionAttribute(int start, int end)
        {
            this.Start = start;
            this.End = end;
        }

        public int Start { get; private set; }

        public int End { get; private set; }

    }

    /// <summary>
    /// Layout of one line: field widths 5, 58, 28, 2, 5 and 4, ending at column 102. Substring
    /// throws on any line shorter than 102 characters, and characters past column 102 are ignored.
    /// </summary>
    public class Remote
    {
        [FilePosition(1, 5)]
        public string ShipToZIP { get; set; }

        [FilePosition(6, 63)]
        public string Address { get; set; }

        [FilePosition(64, 91)]
        public string City { get; set; }

        [FilePosition(92, 93)]
        public string State { get; set; }

        [FilePosition(94, 98)]
        public string DDUZIP { get; set; }

        [FilePosition(99, 102)]
        public string DDUZIP4 { get; set; }
    }

    /// <summary>
    /// Same positions as Remote.
    /// </summary>
    public class PoBox
    {
        [FilePosition(1, 5)]
        public string ShipToZIP { get; set; }

        [FilePosition(6, 63)]
        public string Address { get; set; }

        [FilePosition(64, 91)]
        public string City { get; set; }

        [FilePosition(92, 93)]
        public string State { get; set; }

        [FilePosition(94, 98)]
        public string DDUZIP { get; set; }

        [FilePosition(99, 102)]
        public string DDUZIP4 { get; set; }      
    }
    
    public class Helpers
    {
        /// <summary>
        /// Each of Remote's properties carries one FilePosition attribute, so each is set once from
        /// its range of the line.
        /// </summary>
        public static Remote GetRemoteAddress(string row)
        {
            var item = new Remote();
            foreach (var propertyInfo in item.GetType().GetProperties())
            {
                var attributes = propertyInfo.GetCustomAttributes(true);

                foreach (var attribute in attributes)
                {
                    var posAttribute = attribute as FilePositionAttribute;
                    // With start 6 and end 63, this is Substring(5, 58): columns 6 through 63.
                    // Values are not trimmed.
                    propertyInfo.SetValue(item, row.Substring(posAttribute.Start - 1, posAttribute.End - (posAttribute.Start - 1)), null);                    
                }

            }

            return item;
        }

        /// <summary>
        /// Same cutting as GetRemoteAddress, applied to PoBox.
        /// </summary>
        public static PoBox GetPoBoxAddress(string row)
        {
            var item = new PoBox();
            foreach (var propertyInfo in item.GetType().GetProperties())
            {
                var attributes = propertyInfo.GetCustomAttributes(true);

                foreach (var attribute in attributes)
                {
                    var posAttribute = attribute as FilePositionAttribute;
                    propertyInfo.SetValue(item, row.Substring(posAttribute.Start - 1, posAttribute.End - (posAttribute.Start - 1)), null);
                }

            }

            return item;
        }

        /// <summary>
        /// Pads the value with spaces to attribute.End characters, e.g. "AB" with End 5 becomes "AB
        /// ". Any exception, including one from a null value, is replaced by a generic Exception.
        /// </summary>
        private static string GetData(string value, FilePositionAttribute attribute)
        {
            try
            {
                if (value != null && value.Length == 0)
                {
                    return value.PadRight(attribute.End);
                }
                return value.PadRight(attribute.End);
            }
            catch
            {
                throw new Exception("Problem occurred : GetData");
            }
        }
    }
}
