using System.Data;
using System.Data.SqlClient;


namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Writes an activation row to rstAdminHistory and then runs dse_OffLineIndexMaintenance on the
    /// same connection. The row is written even if the procedure later fails.
    /// </summary>
    public class IndexMaintenanceDbCommand : DbCommand
    {
        /// <summary>
        /// Initializes a new instance of the IndexMaintenanceDbCommand class.
        /// </summary>
        /// <param name="connectionString">Connection string for database server.</param>
        public IndexMaintenanceDbCommand(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// Initializes a new instance of the IndexMaintenanceDbCommand class.
        /// </summary>
        public IndexMaintenanceDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
            : base(serverName, dbName, authMethod, userName, password)
        {

        }

        /// <summary>
        /// Gets a textual description of the command which may be used to give some feedback to the user.
        /// </summary>
        public override string CommandDescription
        {
            get { return "Index Maintenance"; }
        }

        /// <summary>
        /// Implements command pattern semantics and is called to execute the command.
        /// </summary>
        public override void Execute()
        {
            using (SqlConnection con = new SqlConnection(this.ToString()))
            {
                con.Open();

				using (SqlCommand com = new SqlCommand("insert into rstAdminHistory(DateTime, ObjectType, ObjectName, EventType, UserName) values(GetDate(), 'Custom Script', 'dse_OffLineIndexMaintenance', 'Activated', RIGHT(@userName, 50))", con))
				{
					com.CommandType = CommandType.Text;
					com.Parameters.AddWithValue("@userName", GetCurrentUser());

					com.ExecuteNonQuery();
				}

				using (SqlCommand com = new SqlCommand("dse_OffLineIndexMaintenance", con))
				{
					// 0 removes the time limit. The configured command timeout is not used here.
					com.CommandTimeout = 0;
					com.CommandType = CommandType.StoredProcedure;

					com.ExecuteNonQuery();
				}
            }
        }
    }
}
