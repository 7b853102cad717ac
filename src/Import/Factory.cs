/*
 * Reads a destination table's column layout from the database and picks the table builders and
 * destination table names for each import file type. GetTableDefinition returns an empty DataTable
 * shaped like the real table. Each RSTable builder fills that table by column position. GetTable
 * returns those builders in a DBInfo, paired by index with their table names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class Factory
    {
        public static DataTable GetTableDefinition(string tableName)
        {
            DataSet ds = new DataSet();
            using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
            {
                con.Open();
                // Selecting one row is enough to get the schema. Doubling each ']' keeps the whole
                // name inside one bracketed identifier.
                using (SqlDataAdapter ad = new SqlDataAdapter(string.Format("Select TOP 1 * from [{0}]", tableName.Replace("]", "]]")), con))
                {
                    ad.Fill(ds);
                }

            }
            // Clearing drops the fetched row but keeps the columns and their types, so the caller
            // gets an empty table with the live layout.
            ds.Tables[0].Clear();
            return ds.Tables[0];
        }
      
        public static DBInfo GetTable(string flag)
        {
            // Matches are exact and case-sensitive, and any other type throws. Routing yields two
            // builders that both read the same CSV file.
            if (flag.Equals("Accessorials"))
            {
                return new DBInfo()
                {
                    Tables = { new SpecialServiceRateTable() },
                    TableNames = { "rstSpecialServicesNegRates" }
                };
            }
            else if (flag.Equals("Pricing"))
            {
                return new DBInfo() 
                { 
                    Tables = { new RateTable() },
                    TableNames = { "rstNegRates" }
                };
            }
            else if (flag.Equals("Routing"))
            {
                return new DBInfo()
                {
                    Tables = { new RouteTable(), new ZoneTable()},
                    TableNames = { "tmp_RoutePIT", "tmp_Zones" }
                };

            }
            throw new Exception("Invalid file name");
        }
    }

    /// <summary>
    /// Tables[i] belongs with TableNames[i]. LoadData walks both lists with one index, so they must
    /// keep the same length and order.
    /// </summary>
    public class DBInfo
    {
        public DBInfo()
        {
            Tables = new List<RSTable>();
            TableNames = new List<string>();
        }
        public List<RSTable> Tables { get; set; }
        public List<string> TableNames { get; set; }
    }
}
