/*
 * Round-trips the four item import dialogs through their export and import actions, each on a
 * newly populated database. Run points the dialog at a file, checks the action and the append or
 * replace radio button, and calls Run_Click, returning the messages shown. Exports runs the three
 * export actions and finds the CSV each one writes to the temp folder. ExportAndImport builds rows
 * from the described column types and checks append, replace by site, a refused value, and a
 * re-import of exported data that holds commas and quotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class ItemImportTests
    {
        /// <summary>Checks the radio button of an action and clicks Run; returns the messages shown.</summary>
        internal static List<string> Run(ItemImport dialog, string action, string file = null, bool replace = false)
        {
            // Export actions pass no file and skip this step.
            if (file != null) dialog.RateFileSelected(file);
            Ui.Field<RadioButton>(dialog, action).Checked = true;
            // Append is chosen unless replace is asked for, so every call sets one of the two
            // buttons.
            Ui.Field<RadioButton>(dialog, replace ? "ReplaceData" : "AppendData").Checked = true;
            return Ui.Drive(() => Ui.Call(dialog, "Run_Click", null, EventArgs.Empty));
        }

        /// <summary>Runs the three exports and returns the new files' lines, in action order.</summary>
        internal static List<string[]> Exports(ItemImport dialog, string friendlyName, string tableName)
        {
            var files = new List<string[]>();
            foreach (var action in new[] { "Describe", "FileFormatOnly", "FileFormatAndData" })
            {
                // Taking the last write times of the temp CSVs first lets the search below find
                // the export whether it creates a new file or rewrites one of the same name.
                var before = Directory.GetFiles(Path.GetTempPath(), "*.csv").ToDictionary(f => f, File.GetLastWriteTimeUtc);
                Run(dialog, action);
                // Describe files start with the table name and the others with the friendly name;
                // Single fails the test if no file or more than one matches.
                string written = Directory.GetFiles(Path.GetTempPath(), "*.csv")
                    .Where(f => Path.GetFileName(f).StartsWith(action == "Describe" ? tableName : friendlyName))
                    .Single(f => !before.ContainsKey(f) || before[f] != File.GetLastWriteTimeUtc(f));
                files.Add(File.ReadAllLines(written));
            }
            return files;
        }

        static object Scalar(ItemImport dialog, string sql) => RunTests.Scalar(dialog.ConnectionString, sql);

        /// <summary>
        /// Exports the description, the format and the items; imports two rows for site Main and
        /// one for West, then replaces Main with one row, then tries a row with a word in its first
        /// numeric column (the address book has none: its zip takes that place), then imports the
        /// exported items, one text holding a comma and quotes. Values follow each column's described
        /// type, with overrides by name.
        /// </summary>
        static void ExportAndImport(ItemImport dialog, string friendlyName, string tableName, Dictionary<string, string> values)
        {
            var empty = Exports(dialog, friendlyName, tableName);
            // Describe lines after the header give name, type, length and nullability; this maps
            // each column name to its type.
            var types = empty[0].Skip(1).Select(l => l.Split(',')).ToDictionary(c => c[0], c => c[1]);
            string header = empty[1][0];
            // With no int or decimal column, FirstOrDefault returns a default pair whose Key is
            // null, which selects the fallback.
            string firstNumber = types.FirstOrDefault(t => t.Value == "int" || t.Value == "decimal").Key ?? "GABShipToZip";
            // Fills each header column in this order of precedence: SiteName gets site, the second
            // column gets id, the numeric column gets number, then overrides apply, then defaults
            // by type (False for bit, v for varchar or char, empty for datetime, 1 for anything
            // else). For example, row("Main", "A1", "2") puts Main, A1 and 2 in those places.
            Func<string, string, string, string> row = (site, id, number) => string.Join(",", header.Split(',').Select(c =>
                c == "SiteName" ? site : c == header.Split(',')[1] ? id : c == firstNumber ? number : values.ContainsKey(c) ? values[c]
                : types[c] == "bit" ? "False" : types[c] == "varchar" || types[c] == "char" ? "v" : types[c] == "datetime" ? "" : "1"));

            var appended = Run(dialog, "FileImport", LoaderTests.File(header, row("Main", "A1", "2"), row("Main", "A2", "3"), row("West", "W1", "4")));
            // Replace affects only site Main: the later export holds Main A3 and still holds West
            // W1.
            var replaced = Run(dialog, "FileImport", LoaderTests.File(header, row("Main", "A3", "5")), replace: true);
            // A varchar zip would accept the word many, so the refused case is skipped there.
            var refused = types[firstNumber] == "varchar" ? null : Run(dialog, "FileImport", LoaderTests.File(header, row("Main", "A4", "many")));
            // Skip(2) passes the header and the SiteName line; the chosen varchar column holds at
            // least 30 characters and is neither the id column nor an override.
            string text = empty[0].Skip(2).Select(l => l.Split(',')).First(c => c[1] == "varchar" && int.Parse(c[2]) >= 30 && c[0] != header.Split(',')[1] && !values.ContainsKey(c[0]))[0];
            // The value is written by SQL so that the export must quote a comma and double quotes.
            Scalar(dialog, "update " + tableName + " set " + text + " = 'Steel \"8\" widgets, boxed' where SiteName = 'Main'");
            var exports = Exports(dialog, friendlyName, tableName);
            // Replacing with the exported file imports its two data rows again.
            var reimported = Run(dialog, "FileImport", LoaderTests.File(exports[2]), replace: true);

            Assert.Equal(new[] { "ColumnName,DataType,MaxLength,Nullable", "SiteName,varchar,50,Not Null" }, empty[0].Take(2));
            // The data export of the empty table holds only the header line.
            Assert.Single(empty[2]);
            Assert.Equal("Import: Import complete. 3 successfully imported.", appended.Single());
            Assert.Equal("Import: Import complete. 1 successfully imported.", replaced.Single());
            if (refused != null) Assert.Contains("Couldn't store <many> in " + firstNumber, refused.Single());
            Assert.Equal(3, exports[2].Length);
            Assert.StartsWith("Main,A3,", exports[2][1]);
            Assert.StartsWith("West,W1,", exports[2][2]);
            Assert.Equal("Import: Import complete. 2 successfully imported.", reimported.Single());
            Assert.Equal("Steel \"8\" widgets, boxed", Scalar(dialog, "select " + text + " from " + tableName + " where SiteName = 'Main'"));
            // 5 is the number from row A3, the one row that replace left for Main.
            Assert.Equal(5, Convert.ToInt32(Scalar(dialog, "select " + firstNumber + " from " + tableName + " where SiteName = 'Main'")));
        }

        [Fact]
        public void BillOfLadingItems()
        {
            using (var dialog = new BillOfLadingItemImport(DialogTests.NewWeltaZoDatabase("BOL")))
            {
                dialog.Show();
                ExportAndImport(dialog, "BillOfLadingItems", "rstGlobalBOL", new Dictionary<string, string> { { "GBOLWeight", "150.5" } });
                Assert.Equal(150.5m, Scalar(dialog, "select GBOLWeight from rstGlobalBOL where SiteName = 'Main'"));
            }
        }

        [Fact]
        public void HazmatItems()
        {
            using (var dialog = new HazmatItemImport(DialogTests.NewWeltaZoDatabase("Hazmat")))
            {
                dialog.Show();
                ExportAndImport(dialog, "HazmatItems", "rstGlobalHazmat", new Dictionary<string, string> { { "GHOverpackFlag", "True" } });
                Assert.Equal(true, Scalar(dialog, "select GHOverpackFlag from rstGlobalHazmat where SiteName = 'Main'"));
            }
        }

        [Fact]
        public void PackageCommodities()
        {
            using (var dialog = new PackageCommodityItemImport(DialogTests.NewWeltaZoDatabase("Commodity")))
            {
                dialog.Show();
                ExportAndImport(dialog, "PackageCommodityItems", "rstGlobalCommodities", new Dictionary<string, string> { { "GCMfrCountryName", "USA" } });
                // The country name USA is stored as GCMfrCountry_ID 223, and the empty datetime is
                // stored as null, which IsNull turns into an empty string.
                Assert.Equal("223|", Scalar(dialog, "select cast(GCMfrCountry_ID as varchar) + '|' + IsNull(cast(GCLicenseExpirationDate as varchar), '') from rstGlobalCommodities where SiteName = 'Main'"));
            }
        }

        [Fact]
        public void AddressBookItems()
        {
            using (var dialog = new AddressBookItemImport(DialogTests.NewWeltaZoDatabase("Address")))
            {
                dialog.Show();
                ExportAndImport(dialog, "AddressBook", "rstGlobalAddressBook", new Dictionary<string, string> { { "GABShipToCountry", "PR" }, { "GABShipToIsResidential", "Y" } });
                // The code PR is stored as the country name PUERTO RICO.
                Assert.Equal("PUERTO RICO|Y", Scalar(dialog, "select GABShipToCountry + '|' + GABShipToIsResidential from rstGlobalAddressBook where SiteName = 'Main'"));
            }
        }
    }
}
