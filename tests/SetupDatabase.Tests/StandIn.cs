/*
 * Gives the tests a server name, unique database names, and database creation and connection
 * strings. Each is built through the program's own commands with SQL authentication.
 */
using System;
using WeltaZo.Setup.Database;

namespace SetupDatabase.Tests
{
    /// <summary>
    /// The SQL Server stand-in that test.sh starts; its server name comes in WELTAZO_TEST_SERVER.
    /// </summary>
    public static class StandIn
    {
        public static string Server => Environment.GetEnvironmentVariable("WELTAZO_TEST_SERVER") ?? "127.0.0.1,1433";

        /// <summary>
        /// Eight hex digits of a new GUID follow the prefix, so repeated runs get distinct names.
        /// </summary>
        public static string NewDatabaseName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static DbCommand Create(string database)
        {
            var create = new CreateDbCommand(Server, database, DbAuthMethod.SqlAuthentication, "sa", "secret");
            create.Execute();
            return create;
        }

        public static string ConnectionString(string database)
        {
            var test = new TestConnectionDbCommand(Server, database, DbAuthMethod.SqlAuthentication, "sa", "secret");
            test.Execute();
            // The connection string is read from the command's ToString after it has executed.
            return test.ToString();
        }
    }
}
