using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data;


namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Each helper opens the given connection if it is not already open, and leaves it open.
    /// </summary>
    public class DbHelper
    {
        public DbHelper() { }

        /// <summary>
        /// Gets a list of all available SQL server names.
        /// </summary>
        /// <returns>A list of available SQL Server names.</returns>
        public static List<string> GetSqlServerNames()
        {
			List<string> serverNames = new List<string>();
			// Lists only the instances that answer the network enumeration, so a reachable server
			// can be missing from the list.
			DataTable serverTbl = SqlDataSourceEnumerator.Instance.GetDataSources();
			foreach (DataRow row in serverTbl.Rows)
			{
				// Column 1 holds the instance name. A default instance has an empty value and is
				// listed as HOST rather than HOST\INSTANCE.
				if (row[1].ToString().Length > 0)
					serverNames.Add(string.Format("{0}\\{1}", row[0], row[1]));
				else
					serverNames.Add(row[0].ToString());
			}

            return serverNames;
        }

        /// <summary>
        /// Determines if the given server name exists.
        /// </summary>
        /// <param name="name">The name of the server, form server\instance.</param>
        /// <returns>True if a server by that name exists.</returns>
        public static bool ServerNameExists(string name)
        {
            // A case-insensitive exact match against the enumerated names. A server that does not
            // answer the enumeration reports false.
            return DbHelper.GetSqlServerNames().Exists(s => string.Compare(s, name, true) == 0);
        }

        /// <summary>
        /// Gets the current version of the database.
        /// </summary>
        /// <param name="connection">SQL Connection</param>
        /// <returns>The current database version number</returns>
        public static int GetCurrentVersionNumber(SqlConnection connection)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }

            // A count of 0 means there is no rstSystem table, which is reported as version 0.
            using (SqlCommand command = new SqlCommand(@"SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'rstSystem';", connection))
            {
                object value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value || Convert.ToInt32(value) == 0)
                {
                    return 0;
                }

                command.CommandText = "select DBVersion from rstSystem";
                value = command.ExecuteScalar();
                // Converting through decimal accepts a decimal column. A null value or one below 3
                // is reported as 2. So callers see 0 for no table, 2 for an unusable value, and
                // the stored value otherwise.
                if (value == null || value == DBNull.Value || Convert.ToInt32(Convert.ToDecimal(value)) < 3)
                {
                    return 2;
                }

                return Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Sets the database current version number.
        /// </summary>
        /// <param name="connection">SQL Connection</param>
        /// <param name="version">The current database version number</param>
        public static void SetCurrentVersionNumber(SqlConnection connection, int version)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }

            // You have to keep the rstAdminHistory up to date for Env Sync for CylaRia to work.
            using (SqlCommand command = new SqlCommand(@"
                            insert into rstAdminHistoryObjectTypes (HistoryObjectType)
                            select 
	                            v.HistoryObjectType
                            from 
	                            (select 'DbVersion' as HistoryObjectType) v
	                            left join rstAdminHistoryObjectTypes t1 on v.HistoryObjectType = t1.HistoryObjectType 
                            where 
	                            t1.HistoryObjectType is null 
                            ;
                            insert into rstAdminHistory 
                            (
	                            [DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName
                            ) 
                            select getdate(),'DbVersion',@Version,'Added',null,null,null
                            ;
                            update rstSystem set DBVersion = @Version
                            ;
                            ",
                      connection))
            {
                // These history rows are what IsScriptApplied looks up. The first statement adds
                // the object type only when it is missing, so repeated calls do not duplicate it.
                command.Parameters.Add(new SqlParameter("@Version", version));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Will check to see if a particular build script has previously been applied to the database.
        /// </summary>
        /// <param name="connection">SQL Connection</param>
        /// <param name="version"></param>
        /// <returns>True if that file name has alreay been applied to the database, false otherwise.</returns>
        public static bool IsScriptApplied(SqlConnection connection, int version)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }

            string sql = @"
                            select 
	                            count(1) 
                            from 
	                            rstAdminHistory
                            where 
	                            ObjectType = 'DBVersion' and ObjectName = @Version
                            ";

            // With no rstAdminHistory table, every script counts as not applied.
            using (SqlCommand command = new SqlCommand(@"SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'rstAdminHistory';", connection))
            {
                object value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value || Convert.ToInt32(value) == 0)
                {
                    return false;
                }

                command.CommandText = sql;
                // ObjectName is compared as text, so version 1500 matches the string "1500".
                command.Parameters.Add(new SqlParameter("@Version", System.Data.SqlDbType.VarChar) { Value = version.ToString() });
                value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                {
                    return false;
                }

                // COUNT returns int, so the unboxing cast holds.
                return ((int)value > 0);
            }
        }
	}
}
