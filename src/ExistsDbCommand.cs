using System;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Connects without an initial catalog. It completes silently when the database is absent and
    /// throws DatabaseExistsException when it exists.
    /// </summary>
    public class ExistsDbCommand : DbCommand
    {
		protected readonly string databaseName;

		/// <summary>
		/// Initializes a new instance of the ExistsDbCommand class.
		/// </summary>
		/// <param name="serverName">Name of the server on which the database lives.</param>
		/// <param name="dbName">The name of the database which we wish to determine the existance of.</param>
		/// <param name="userName">User authentication username.</param>
		/// <param name="password">User authentication password.</param>
		public ExistsDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
			: base(serverName, string.Empty, authMethod, userName, password)
        {
			this.databaseName = dbName;
        }

        /// <summary>
        /// Gets a textual description of the command which may be used to give some feedback to the user.
        /// </summary>
        public override string CommandDescription
        {
            get { return "Database exists"; }
        }

        /// <summary>
        /// Implements command pattern semantics and is called to execute the command.
        /// </summary>
        public override void Execute()
        {
			using (SqlConnection connection = new SqlConnection(this.ToString()))
            {
                connection.Open();

				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandTimeout = this.CommandTimeout;
					// Passing the name as a parameter needs no quoting. The match follows the
					// server collation.
					command.CommandText = "select count(1) from sysdatabases where name=@dbname";
					command.Parameters.AddWithValue("@dbname", this.databaseName);
					// COUNT returns int, so the unboxing cast holds.
					if((int)command.ExecuteScalar() > 0)
					{
						throw new DatabaseExistsException(this.databaseName);
					}
				}
            }
        }
    }

    public class DatabaseExistsException : System.Exception
    {
        public DatabaseExistsException(string db) : base(string.Format("Database {0} already exists", db))
        {
        }
    }
}
