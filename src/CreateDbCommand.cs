using System;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Creates the database through a connection with no initial catalog, because the target
    /// database does not exist yet.
    /// </summary>
    public class CreateDbCommand : DbCommand
    {
		protected readonly string databaseName;

		/// <summary>
		/// Initializes a new instance of the CreateDbCommand class.
		/// </summary>
		/// <param name="serverName">Name of the server on which the new database will be created.</param>
		/// <param name="dbName">The name of the database which will be created.</param>
		/// <param name="userName">User authentication username.</param>
		/// <param name="password">User authentication password.</param>
		public CreateDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
			: base(serverName, string.Empty, authMethod, userName, password)
        {
			this.databaseName = dbName;
        }

		/// <summary>
		/// Gets a textual description of the command which may be used to give some feedback to the user.
		/// </summary>
        public override string CommandDescription
        {
            get { return "Create database"; }
        }

		/// <summary>
		/// Implements command pattern semantics and is called to execute the command.
		/// </summary>
        public override void Execute()
        {
            using (SqlConnection connection = new SqlConnection(this.ToString()))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandTimeout = this.CommandTimeout;

                    command.CommandText = CreateDb(this.databaseName);

                    command.ExecuteNonQuery();
                }
            }
        }

		/// <summary>
		/// Returns the sql that creates a database with the given name.
		/// </summary>
		/// <param name="name">The name of the database that we wish to create.</param>
		/// <returns>Sql</returns>
		private static string CreateDb(string name)
		{
			// The server validates the name. Any character other than a digit, a letter or an
			// underscore raises a severity 16 error and nothing is created. Letter matching
			// follows the server collation. QUOTENAME brackets the name before the dynamic CREATE.
			var result = "DECLARE @DataBaseName sysname;\r\nSET @DataBaseName = '{NEW_NAME}';\r\nIF (@DataBaseName  LIKE '%[^0-9A-Z_]%') BEGIN \r\n    RAISERROR('Invalid Characters in Name, %s',16,1,@DataBaseName)\r\nEND ELSE BEGIN\r\n    SET @DataBaseName = QUOTENAME(@DataBaseName)\r\n    EXEC('CREATE DATABASE '+ @DataBaseName)\r\nEND";
			// Single quotes are doubled so the name stays inside the string literal: O'Brien
			// becomes O''Brien, which the LIKE check then rejects. A null name becomes an empty
			// one.
			result = result.Replace("{NEW_NAME}", (name ?? string.Empty).Replace("'", "''"));
			return result;
		}
    }
}
