using System;
using System.Data.SqlClient;
using System.Data;

namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// Connects to the database itself and fails only when no rstUsers row is active.
	/// </summary>
	public class VerifyUsersDbCommand : DbCommand
	{
		protected readonly string databaseName;

		/// <summary>
		/// Initializes a new instance of the VerifyUsersDbCommand class.
		/// </summary>
		/// <param name="serverName">Server on which the database resides</param>
		/// <param name="dbName">Name of the database whose active users are verified.</param>
		public VerifyUsersDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
			: base(serverName, dbName, authMethod, userName, password)
        {
			this.databaseName = dbName;
        }

		/// <summary>
		/// Gets a textual description of the command which may be used to give some feedback to the user.
		/// </summary>
		public override string CommandDescription
		{
			get { return "Verify active user"; }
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
					command.CommandType = CommandType.Text;
					command.CommandText = "select count(1) from rstUsers where Active = 1";

					object value = command.ExecuteScalar();
					// Throws only on a count of exactly 0. A null result passes. A missing
					// rstUsers table surfaces as a SqlException from ExecuteScalar instead.
					if (value != null && value != DBNull.Value && Convert.ToInt32(value) == 0)
					{
						throw new NoActiveUsersException();
					}
				}
			}
		}
	}

	public class NoActiveUsersException : Exception
	{
		public NoActiveUsersException()
			: base("No active users")
		{
		}
	}
}
