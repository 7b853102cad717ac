using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Principal;

namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Holds connection settings only. Each command opens its own connections from ToString().
    /// </summary>
    public abstract class DbCommand
    {
        const int DEFAULT_DB_CONNECT_TIMEOUT = 45; // seconds
        const int DEFAULT_DB_COMMAND_TIMEOUT = 1200; // seconds

        /// <summary>
        /// Abstract class constructor which takes a connection string as a parameter.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        public DbCommand(string connectionString)
        {
            // The string is used as given. The configured encryption, certificate trust and
            // connect timeout settings are applied only by the other constructor.
            this.builder = new SqlConnectionStringBuilder(connectionString);
        }

        /// <summary>
        /// Abstract Class Constructor which takes arguments normally found in a connection string.
        /// </summary>
        public DbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
        {
            this.builder = new SqlConnectionStringBuilder();
            this.builder.DataSource = serverName;
            this.builder.InitialCatalog = dbName;

            // The app settings are read on every construction.
            if (GetUseEncrypt())
            {
                this.builder.Encrypt = true;
            }

            if (GetTrustServerCertificate())
            {
                this.builder.TrustServerCertificate = true;
            }


            if (authMethod == DbAuthMethod.WindowsAuthentication)
            {
                this.builder.IntegratedSecurity = true;
            }
            else
            {
                // Encrypt property must be set to true when using an ActiveDirectory authentication method.
                // SQL Server Authentication is the builder's default, so only the other methods set it.
                if (authMethod != DbAuthMethod.SqlAuthentication)
                    this.builder.Authentication = GetSqlAuthMethod(authMethod);
                // Only SQL and Active Directory password authentication send the user name and
                // password. Active Directory integrated uses the current Windows identity and
                // ignores both.
                if (authMethod == DbAuthMethod.SqlAuthentication || authMethod == DbAuthMethod.ActiveDirectoryPassword)
                {
                    this.builder.UserID = userName;
                    this.builder.Password = password;
                }
            }

            //Set timeout for database connection
            this.builder.ConnectTimeout = GetConnectTimeout();
        }

        /// <summary>
        /// Abstract method to get a textual description of the command which may
        /// be used to give some feedback to the user.
        /// </summary>
        public abstract string CommandDescription { get; }

        /// <summary>
        /// Implements command pattern semantics and is called to execute the command.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Gets the last action executed on the database.
        /// </summary>
        public virtual string LastAction { get; protected set; }

        /// <summary>
        /// Returns the connection string used to connect to the database.
        /// </summary>
        /// <returns>Connection string</returns>
        public override string ToString()
        {
            // The result includes the password whenever one was set.
            return builder.ToString();
        }

        /// <summary>
        /// Reads the configuration on every access.
        /// </summary>
        public virtual int CommandTimeout
        {
            get { return GetCommandTimeout(); }
        }

		public static string GetCurrentUser()
		{
			try
			{
				return WindowsIdentity.GetCurrent().Name;
			}
			catch
			{
				try { return Environment.UserDomainName + @"\" + Environment.UserName; }
				catch { }
			}

			return "Unknown";
		}

        /// <summary>
        /// Convert database authorization method enumerator to acceptable authentication enumerator
        /// </summary>
        /// <param name="authMethod">Application authentication method</param>
        /// <returns>SqlAuthenticationMethod enumerator</returns>
        private SqlAuthenticationMethod GetSqlAuthMethod(DbAuthMethod authMethod)
        {
            switch (authMethod)
            {
                case DbAuthMethod.SqlAuthentication:
                    return SqlAuthenticationMethod.SqlPassword;

                case DbAuthMethod.ActiveDirectoryPassword:
                    return SqlAuthenticationMethod.ActiveDirectoryPassword;

                case DbAuthMethod.ActiveDirectoryIntegrated:
                    return SqlAuthenticationMethod.ActiveDirectoryIntegrated;
            }

            // Any value without a mapping, including WindowsAuthentication, gives NotSpecified.
            return SqlAuthenticationMethod.NotSpecified;
        }

        /// <summary>
        /// Get the configured command timeout.
        /// </summary>
        /// <returns>Timeout to use for database commands</returns>
        private static int GetCommandTimeout()
        {
            // A missing or non-numeric value gives 1200 seconds (20 minutes). 0 is accepted and
            // means no limit in ADO.NET. A negative value parses here but is rejected when
            // assigned to a command.
            string timeoutString = ConfigurationManager.AppSettings["DbCommandTimeoutInSeconds"];
            int timeout;
            if (!string.IsNullOrEmpty(timeoutString) && int.TryParse(timeoutString, out timeout))
            {
                return timeout;
            }

            return DEFAULT_DB_COMMAND_TIMEOUT;
        }

        /// <summary>
        /// Get the configured trust certificate value.
        /// </summary>
        /// <returns>True if the server certificate should be trusted</returns>
        private static bool GetTrustServerCertificate()
        {
            string trustServerCertificateStr = ConfigurationManager.AppSettings["TrustServerCertificate"];
            if (!string.IsNullOrEmpty(trustServerCertificateStr))
            {
                // Only "yes" or "true", in any case, enable the setting. Any other value leaves it
                // off.
                if (trustServerCertificateStr.Equals("yes", StringComparison.OrdinalIgnoreCase)) return true;
                if (trustServerCertificateStr.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Get the configured encryption value for data.
        /// </summary>
        /// <returns>True if data should be encrypted</returns>
        private static bool GetUseEncrypt()
        {
            string useEncryptionStr = ConfigurationManager.AppSettings["UseEncryptionforData"];
            if (!string.IsNullOrEmpty(useEncryptionStr))
            {
                if (useEncryptionStr.Equals("yes", StringComparison.OrdinalIgnoreCase)) return true;
                if (useEncryptionStr.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Get the configured timeout to use on connecting to the database.
        /// </summary>
        /// <returns>Timeout to use on database connections</returns>
        private static int GetConnectTimeout()
        {
            // A missing or non-numeric value gives 45 seconds.
            string timeoutString = ConfigurationManager.AppSettings["DbConnectTimeoutSeconds"];
            int timeout;
            if (!string.IsNullOrEmpty(timeoutString) && int.TryParse(timeoutString, out timeout))
            {
                return timeout;
            }

            return DEFAULT_DB_CONNECT_TIMEOUT;
        }

        private readonly SqlConnectionStringBuilder builder;
    }
}
