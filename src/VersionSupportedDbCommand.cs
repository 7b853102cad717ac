using System;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Connects without an initial catalog, since the database may not exist yet, and throws when
    /// the server is older than SQL Server 2008 (10.0), the first version that runs the scripts.
    /// </summary>
    public class VersionSupportedDbCommand : DbCommand
    {
        public const int MINIMUM_MAJOR_VERSION = 10;

        public VersionSupportedDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
            : base(serverName, string.Empty, authMethod, userName, password)
        {
        }

        public override string CommandDescription
        {
            get { return "Database server version supported"; }
        }

        public override void Execute()
        {
            using (SqlConnection connection = new SqlConnection(this.ToString()))
            {
                connection.Open();
                Version version = new Version(connection.ServerVersion);
                if (version.Major < MINIMUM_MAJOR_VERSION)
                {
                    throw new Exception(string.Format("SQL Server version {0} is not supported; SQL Server 2008 or later is required", connection.ServerVersion));
                }
            }
        }
    }
}
