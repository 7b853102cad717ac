/*
 * Runs the database build, migration, maintenance and custom-script commands against new databases
 * and checks the results with direct SQL. RunThroughExecutor wraps a command in CommandExecutor,
 * pumps messages until its completion event fires or a minute passes, and returns the event
 * arguments. Those arguments carry the success flag, the error and the connection string that
 * later steps reuse. The version-1001 database runs the compressed builddb_1001 script and then
 * stamps the version, so the migration tests start from that schema.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data.SqlClient;
using System.Threading;
using WeltaZo.Setup.Database;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class RunTests
    {
        /// <summary>
        /// The same login that StandIn uses to create databases.
        /// </summary>
        const string Login = "sa", Password = "secret";

        public static CommandEventArgs RunThroughExecutor(DbCommand command)
        {
            CommandEventArgs result = null;
            using (var done = new ManualResetEventSlim())
            {
                var cx = new CommandExecutor(command);
                // The result is stored before the event is set, so it is filled once done reports
                // set.
                cx.OnCommandCompleted += (sender, e) => { result = e; done.Set(); };
                cx.Execute();
                var until = DateTime.Now.AddSeconds(60);
                while (!done.IsSet && DateTime.Now < until)
                {
                    // Keeps this thread's message queue moving while waiting, so work posted to it
                    // can still run.
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }
                // Fails the test on timeout instead of returning a null result.
                Assert.True(done.IsSet);
            }
            return result;
        }

        /// <summary>
        /// Opens a new connection per call and serves both queries and seeding batches; for a batch
        /// with no result set, ExecuteScalar returns null.
        /// </summary>
        public static object Scalar(string connectionString, string sql)
        {
            using (var con = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, con))
            {
                con.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>A new database holding the schema of work item 1001 only, as a version 1001 install left it.</summary>
        static string DatabaseAtVersion1001(string name)
        {
            StandIn.Create(name);
            string cs = StandIn.ConnectionString(name);
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            // Copied alone into a folder named after the database, so the command runs just this
            // one work item.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "builddb_1001.sql.gz"), Path.Combine(folder, "builddb_1001.sql.gz"));
            Assert.True(RunThroughExecutor(new CustomScriptDbCommand(new DirectoryInfo(folder), CustomScriptFormat.Compressed, false, cs)).Success);
            // Stamped by hand so that the populate run starts from version 1001.
            Scalar(cs, "update rstSystem set DBVersion = 1001");
            return cs;
        }

        [Fact]
        public void RunFromVersion1001MigratesTheStoredSettings()
        {
            string name = StandIn.NewDatabaseName("Migrate");
            string cs = DatabaseAtVersion1001(name);
            // Two stored settings lists as JSON, whose values the run is expected to move into the
            // site BOL and doc-tab tables.
            Scalar(cs, @"insert into ApplicationObject (Type, [Key], Json) values ('WeltaZo.Plugins.Settings.BillOfLadingSettingsList', '', '[{""<Site>k__BackingField"":""Main"",""<ShippersReference>k__BackingField"":""PO"",""<ConsigneesReference>k__BackingField"":""SO""}]');
                insert into ApplicationObject (Type, [Key], Json) values ('WeltaZo.Plugins.Settings.DocTabSettingsList', '', '[{""<WorkstationName>k__BackingField"":""WS1"",""<LabelPrinter>k__BackingField"":""Zebra"",""<DocTabState>k__BackingField"":2}]')");

            var run = RunThroughExecutor(new PopulateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, Login, Password));

            Assert.True(run.Success, run.Error?.ToString());
            Assert.Equal("PO|SO", Scalar(cs, "select ShippersReference + '|' + ConsigneesReference from rstSiteBOLSettings where SiteName = 'Main'"));
            Assert.Equal("Zebra", Scalar(cs, "select LabelPrinter from rstDocTabSettings where WorkstationName = 'WS1'"));
            Assert.Equal(2184, Convert.ToInt32(Scalar(cs, "select DBVersion from rstSystem")));
        }

        [Fact]
        public void RunFromVersion1001SkipsStoredSettingsWithoutJson()
        {
            string name = StandIn.NewDatabaseName("NullJson");
            string cs = DatabaseAtVersion1001(name);
            // Rows with null JSON are expected to be skipped: the run succeeds and both target
            // tables stay empty.
            Scalar(cs, @"insert into ApplicationObject (Type, [Key], Json) values ('WeltaZo.Plugins.Settings.BillOfLadingSettingsList', '', null);
                insert into ApplicationObject (Type, [Key], Json) values ('WeltaZo.Plugins.Settings.DocTabSettingsList', '', null)");

            var run = RunThroughExecutor(new PopulateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, Login, Password));

            Assert.True(run.Success, run.Error?.ToString());
            Assert.Equal(0, Scalar(cs, "select count(1) from rstSiteBOLSettings"));
            Assert.Equal(0, Scalar(cs, "select count(1) from rstDocTabSettings"));
            Assert.Equal(2184, Convert.ToInt32(Scalar(cs, "select DBVersion from rstSystem")));
        }

        [Fact]
        public void IndexMaintenanceRunsOnTheFinishedCommandsConnectionAndIsRecorded()
        {
            string name = StandIn.NewDatabaseName("Maint");
            StandIn.Create(name);
            var run = RunThroughExecutor(new PopulateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, Login, Password));

            // Reuses the connection string reported by the finished populate run.
            var maintenance = RunThroughExecutor(new IndexMaintenanceDbCommand(run.ConnectionString));

            Assert.True(maintenance.Success, maintenance.Error?.ToString());
            Assert.Equal(1, Scalar(StandIn.ConnectionString(name), "select count(1) from rstAdminHistory where ObjectName = 'dse_OffLineIndexMaintenance' and EventType = 'Activated'"));
        }

        [Fact]
        public void CustomScriptsRunInNumberOrderWithTheirDataAndAreRecorded()
        {
            string name = StandIn.NewDatabaseName("Custom");
            StandIn.Create(name);
            var run = RunThroughExecutor(new PopulateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, Login, Password));
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            // The files are written out of number order, and the update in custom_2 only works
            // after custom_1 has created the table.
            File.WriteAllText(Path.Combine(folder, "custom_2.sql"), "update tblCustom set Name = Name + '!'\r\nGO\r\n");
            File.WriteAllText(Path.Combine(folder, "custom_1.sql"), "create table tblCustom (ID int not null, Name varchar(20) null)\r\ngo\r\n");
            // The binary DataSet names the same table as the script; row 2's null Name must arrive
            // as DBNull.
            var data = new DataSet { RemotingFormat = SerializationFormat.Binary };
            var table = data.Tables.Add("tblCustom");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "one");
            table.Rows.Add(2, null);
            using (var file = File.Create(Path.Combine(folder, "custom_1.dat")))
            {
                new BinaryFormatter().Serialize(file, data);
            }

            var custom = RunThroughExecutor(new CustomScriptDbCommand(new DirectoryInfo(folder), CustomScriptFormat.UnCompressed, true, run.ConnectionString));

            Assert.True(custom.Success, custom.Error?.ToString());
            Assert.Equal("one!", Scalar(run.ConnectionString, "select Name from tblCustom where ID = 1"));
            Assert.Equal(DBNull.Value, Scalar(run.ConnectionString, "select Name from tblCustom where ID = 2"));
            // One history row per script, and the emptied folder shows that every file was
            // removed.
            Assert.Equal(2, Scalar(run.ConnectionString, "select count(1) from rstAdminHistory where ObjectType = 'Custom Script'"));
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
