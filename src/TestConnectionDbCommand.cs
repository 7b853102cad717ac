using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Opens and closes a connection to the database, so a wrong server, login or database name
    /// throws before any dialog is built on the connection string.
    /// </summary>
    public class TestConnectionDbCommand : DbCommand
    {
        public TestConnectionDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
            : base(serverName, dbName, authMethod, userName, password)
        {
        }

        public override string CommandDescription
        {
            get { return "Test connection"; }
        }

        public override void Execute()
        {
            using (SqlConnection connection = new SqlConnection(this.ToString()))
            {
                connection.Open();
            }
        }
    }
}
