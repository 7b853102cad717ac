using System;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// Treats the database as the right kind whenever an rstSystem table exists. A version below 3
	/// still reads as 2 and passes.
	/// </summary>
	public class IsWeltaZoDbCommand : DbCommand
	{
		protected readonly string databaseName;

		/// <summary>
		/// Initializes a new instance of the IsWeltaZoDbCommand class.
		/// </summary>
		/// <param name="serverName">Server on which the database resides</param>
		/// <param name="dbName">Name of the database which is checked.</param>
		public IsWeltaZoDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
			: base(serverName, dbName, authMethod, userName, password)
        {
			this.databaseName = dbName;
        }

		/// <summary>
		/// Gets a textual description of the command which may be used to give some feedback to the user.
		/// </summary>
		public override string CommandDescription
		{
			get { return "Is WeltaZo Database"; }
		}

		/// <summary>
		/// Implements command pattern semantics and is called to execute the command.
		/// </summary>
		public override void Execute()
		{
			using (SqlConnection connection = new SqlConnection(this.ToString()))
			{
				// GetCurrentVersionNumber opens the connection, and the using block closes it.
				if(DbHelper.GetCurrentVersionNumber(connection) == 0)
				{
					throw new IsWeltaZoDatabaseException(this.databaseName);
				}
			}
		}
	}

	public class IsWeltaZoDatabaseException : Exception
	{
		public IsWeltaZoDatabaseException(string db)
			: base(string.Format("Database {0} is not a WeltaZo database", db))
		{
		}
	}
}
