/*
 * Checks that the database setup window fills its server, authentication, login, password and
 * database fields from a connection string it finds through an IIS configuration. Each case writes
 * a temporary applicationHost.config with a ConnectionStrings.config beside it, points an
 * environment variable at the first, opens the window, and reads five private controls by
 * reflection. It then clears the variable so later tests do not pick it up.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SetupDatabase.Tests
{
    public class PrefillTests
    {
        /// <summary>An IIS configuration whose WeltaZo application holds the given dsConnection0101.</summary>
        static void ConfigureIis(string connectionString)
        {
            // Each call gets a fresh random folder, so cases never read one another's
            // configuration files.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // An unrelated entry comes first, so the case passes only if the connection is chosen
            // by its name and not by its position.
            File.WriteAllText(Path.Combine(dir, "ConnectionStrings.config"),
                "<connectionStrings><add name=\"other\" connectionString=\"x=y\"/><add name=\"dsConnection0101\" connectionString=\"" + connectionString + "\"/></connectionStrings>");
            string config = Path.Combine(dir, "applicationHost.config");
            // The site's root application points elsewhere, so only the second application's
            // physical path leads to the folder that holds ConnectionStrings.config.
            File.WriteAllText(config, "<configuration><system.applicationHost><sites><site name=\"Default Web Site\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"/tmp\"/></application>"
                + "<application path=\"/WeltaZo\"><virtualDirectory path=\"/\" physicalPath=\"" + dir + "\"/></application></site></sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("WELTAZO_IIS_CONFIG", config);
        }

        static string[] Prefilled(string connectionString)
        {
            ConfigureIis(connectionString);
            // The variable is process-wide, so it is reset in finally even when opening the window
            // throws.
            try
            {
                using (var window = new WeltaZo.Setup.Database.SetupDatabase())
                {
                    window.Show();
                    // The array order is server, authentication, login, password, database, and
                    // the asserts index into it in that order.
                    return new[] { Ui.Field<ComboBox>(window, "ServerList").Text, Ui.Field<ComboBox>(window, "AuthMethodList").Text,
                        Ui.Field<TextBox>(window, "loginName").Text, Ui.Field<TextBox>(window, "password").Text, Ui.Field<TextBox>(window, "DatabaseName").Text };
                }
            }
            finally { Environment.SetEnvironmentVariable("WELTAZO_IIS_CONFIG", null); }
        }

        [Fact]
        public void PrefillsTheConnectionOfTheWeltaZoApplication()
        {
            // The quoted password must come back as pw;1, without quotes and with its semicolon
            // kept, so the value has to be parsed as a connection string and not cut at each
            // semicolon.
            Assert.Equal(new[] { "127.0.0.1,1433", "SQL Server Authentication", "weltazo", "pw;1", "Shipping" },
                Prefilled("Data Source=127.0.0.1,1433;Initial Catalog=Shipping;User Id=weltazo;Password='pw;1'"));
        }

        [Fact]
        public void PrefillSelectsTheAuthenticationTheConnectionNames()
        {
            // Index 1 is the authentication list, and each keyword value maps to its own display
            // text.
            Assert.Equal("Active Directory Integrated", Prefilled("server=db1;database=Shipping;Authentication=ActiveDirectoryIntegrated")[1]);
            Assert.Equal("Active Directory Password", Prefilled("server=db1;database=Shipping;Authentication=ActiveDirectoryPassword;User Id=a@b")[1]);
            Assert.Equal("Windows Authentication", Prefilled("server=db1;database=Shipping;Integrated Security=SSPI")[1]);
        }
    }
}
