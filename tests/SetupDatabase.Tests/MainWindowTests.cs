/*
 * Exercises the setup main window: its title, authentication choices and Import menu, the
 * confirmation shown on close, the login checks of Run, and a full create-then-update run against
 * a server. Run is started by invoking the private run_Click handler. Each box or dialog it raises
 * is answered by the next handler given to Ui.Drive, so the handler order must match the order in
 * which the window shows them. The last test reads the resulting database back through
 * RunTests.Scalar.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SetupDatabase.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void OpensWithTitleAuthenticationChoicesAndTheImportMenu()
        {
            using (var window = new WeltaZo.Setup.Database.SetupDatabase())
            {
                window.Show();
                // The Import split button is taken as the first control in panel1, so adding a
                // control ahead of it there breaks this cast.
                var import = (WeltaZo.Setup.Database.Controls.SplitButton)Ui.Field<Panel>(window, "panel1").Controls[0];

                Assert.Equal("WeltaZo Database - 5.5", window.Text);
                Assert.Equal(4, Ui.Field<ComboBox>(window, "AuthMethodList").Items.Count);
                // Separators are mapped to "-", so the expected list also checks where the menu's
                // groups are split.
                Assert.Equal(new[] { "DHLeC Sort Code Data...", "EAC Data...", "FIM AWB...", "PIT Data...", "-",
                    "Standard Format LTL Freight Rates...", "Package Rated Generic Carrier Import...", "Generic Special Service Fees...", "Generic Special Service Fee Editor...", "-",
                    "Index Maintenance", "-", "Bill Of Lading Items...", "Hazmat Items...", "Package Commodities...", "-", "Transit Days...", "-", "WeltaZo Custom..." },
                    import.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text));
            }
        }

        [Fact]
        public void ClosingBeforeAnythingRanAsksFirst()
        {
            using (var window = new WeltaZo.Setup.Database.SetupDatabase())
            {
                window.Show();
                // Answering No must leave the window open. Answering Yes is then expected to raise
                // exactly one box and to close or dispose the form.
                var kept = Ui.Drive(window.Close, box => Ui.Click(box, "No"));
                bool visibleAfterNo = window.Visible;
                var closed = Ui.Drive(window.Close, box => Ui.Click(box, "Yes"));

                Assert.StartsWith("Close WeltaZo Database Setup: Close without applying changes?", kept.Single());
                Assert.True(visibleAfterNo);
                Assert.Single(closed);
                Assert.True(window.IsDisposed || !window.Visible);
            }
        }

        [Fact]
        public void RunWithoutLoginNameOrPasswordStopsWithItsMessage()
        {
            using (var window = new WeltaZo.Setup.Database.SetupDatabase())
            {
                window.Show();
                Ui.Field<ComboBox>(window, "AuthMethodList").SelectedItem = "SQL Server Authentication";
                Ui.Field<ComboBox>(window, "ServerList").Text = StandIn.Server;

                // With no login name, the first click stops at the name check. After a name is
                // filled in, the second click stops at the password check, so the two messages
                // arrive in this order.
                var seen = Ui.Drive(() => Ui.Call(window, "run_Click", null, System.EventArgs.Empty), box => Ui.Click(box, "OK"));
                Ui.Field<TextBox>(window, "loginName").Text = "sa";
                seen.AddRange(Ui.Drive(() => Ui.Call(window, "run_Click", null, System.EventArgs.Empty), box => Ui.Click(box, "OK")));

                Assert.Equal(new[] { "WeltaZo Database - 5.5  Setup Error: A login name is required", "WeltaZo Database - 5.5  Setup Error: A password is required" }, seen);
            }
        }
    
        /// <summary>
        /// Puts the same text in Password and ConfirmPassword so that the admin-user dialog sees a
        /// matching pair.
        /// </summary>
        static void Fill(Form dialog, string user, string password)
        {
            Ui.Field<TextBox>(dialog, "UserName").Text = user;
            Ui.Field<TextBox>(dialog, "Password").Text = password;
            Ui.Field<TextBox>(dialog, "ConfirmPassword").Text = password;
        }

        [Fact]
        public void RunCreatesAndThenUpdatesADatabaseWithItsAdminUser()
        {
            string name = StandIn.NewDatabaseName("Run");
            using (var window = new WeltaZo.Setup.Database.SetupDatabase())
            {
                window.Show();
                Ui.Field<ComboBox>(window, "AuthMethodList").SelectedItem = "SQL Server Authentication";
                Ui.Field<ComboBox>(window, "ServerList").Text = StandIn.Server;
                Ui.Field<TextBox>(window, "loginName").Text = "sa";
                Ui.Field<TextBox>(window, "password").Text = "secret";
                Ui.Field<TextBox>(window, "DatabaseName").Text = name;
                Action run = () => Ui.Call(window, "run_Click", null, EventArgs.Empty);

                // First run: confirm creating the database, acknowledge completion, create user
                // admin with password x, acknowledge, then answer Yes and OK to two further
                // prompts. Only messages 0, 1, 2 and 5 are checked.
                var first = Ui.Drive(run,
                    box => Ui.Click(box, "Yes"),
                    box => Ui.Click(box, "OK"),
                    user => { Fill(user, "admin", "x"); Ui.Click(user, "Create"); },
                    box => Ui.Click(box, "OK"),
                    box => Ui.Click(box, "Yes"),
                    box => Ui.Click(box, "OK"));
                // The database now exists, so the second run asks to update it instead, and the DB
                // Maintenance prompt is answered No.
                var second = Ui.Drive(run,
                    box => Ui.Click(box, "Yes"),
                    box => Ui.Click(box, "OK"),
                    box => Ui.Click(box, "No"));

                Assert.StartsWith("Create new WeltaZo database: Create new database: " + name, first[0]);
                Assert.Equal("WeltaZo Database - 5.5  Complete: Command completed successfully", first[1]);
                Assert.StartsWith("Create admin user", first[2]);
                Assert.Equal("WeltaZo Database - 5.5  Complete: Command completed successfully", first[5]);
                Assert.StartsWith("Update the WeltaZo database: Connected to: " + StandIn.Server, second[0]);
                Assert.Equal("WeltaZo Database - 5.5  Complete: Command completed successfully", second[1]);
                Assert.StartsWith("Update Complete - DB Maintenance", second[2]);
                string cs = StandIn.ConnectionString(name);
                Assert.Equal(2184, Convert.ToInt32(RunTests.Scalar(cs, "select DBVersion from rstSystem")));
                // After both runs, the database is expected at version 2184 with four DBVersion
                // history rows and a single index-maintenance row, since the second run declined
                // maintenance.
                Assert.Equal(4, RunTests.Scalar(cs, "select count(1) from rstAdminHistory where ObjectType = 'DBVersion'"));
                Assert.Equal("x", RunTests.Scalar(cs, "select Password from rstUsers where UserName = 'admin' and Active = 1"));
                Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstAdminHistory where ObjectName = 'dse_OffLineIndexMaintenance'"));
            }
        }
    }
}
