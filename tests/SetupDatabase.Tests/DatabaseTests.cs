/*
 * Runs the database commands against StandIn.Server: the existence check, creation, a connection
 * test, name validation, and the connection text built for Windows authentication.
 */
using System;
using WeltaZo.Setup.Database;
using Xunit;

namespace SetupDatabase.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void CreatesADatabaseThatThenExistsAndAcceptsConnections()
        {
            string name = StandIn.NewDatabaseName("Create");
            // ExistsDbCommand returns normally while the name is free; the same command must throw
            // DatabaseExistsException once CreateDbCommand has run.
            new ExistsDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, "sa", "secret").Execute();

            new CreateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, "sa", "secret").Execute();
            new TestConnectionDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, "sa", "secret").Execute();

            Assert.Throws<DatabaseExistsException>(() => new ExistsDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, "sa", "secret").Execute());
        }

        [Fact]
        public void RejectsInvalidDatabaseNamesAndMissingDatabases()
        {
            // A hyphen in the name makes creation fail, and the message repeats the rejected name.
            var ex = Assert.ThrowsAny<Exception>(() => new CreateDbCommand(StandIn.Server, "bad-name", DbAuthMethod.SqlAuthentication, "sa", "secret").Execute());
            Assert.Contains("Invalid Characters in Name, bad-name", ex.Message);
            Assert.ThrowsAny<Exception>(() => new TestConnectionDbCommand(StandIn.Server, "NoSuchDb", DbAuthMethod.SqlAuthentication, "sa", "secret").Execute());
        }

        [Fact]
        public void WindowsAuthenticationKeepsTheConnectTimeout()
        {
            var command = new TestConnectionDbCommand(StandIn.Server, "Shipping", DbAuthMethod.WindowsAuthentication, null, null);

            // Only ToString is read, so nothing connects; with a null user and password the text
            // must still carry a Connect Timeout of 45.
            Assert.Contains("Connect Timeout=45", command.ToString());
        }
    }
}
