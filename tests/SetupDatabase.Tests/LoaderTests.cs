/*
 * Drives three import dialogs against fresh databases. Each load is started by invoking the
 * private LoadRates_Click handler through Ui.Call, and the boxes it raises are answered through
 * Ui.Drive. The static File and Unterminated helpers write CSV fixtures to the temp folder, and
 * the other test classes use them too. Each test seeds an old row, loads a good file and then a
 * bad one, and checks both the returned messages and what the table holds afterward.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class LoaderTests
    {
        public static string File(params string[] lines)
        {
            // GetRandomFileName gives a fresh name on every call, so tests that load several files
            // in a row never read one another's fixtures. The files are left in the temp folder.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>A file whose last line ends without a line break.</summary>
        public static string Unterminated(params string[] lines)
        {
            string path = File(lines);
            // File only supplies the path here: WriteAllText overwrites its content with the lines
            // joined by NewLine, so no break follows the last line.
            System.IO.File.WriteAllText(path, string.Join(Environment.NewLine, lines));
            return path;
        }

        [Fact]
        public void DhlSortCodesReplaceTheRoutingTable()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Dhl");
            RunTests.Scalar(cs, "insert into rstRouteDHLeC (Location, ZipCode) values ('OLD', '99999')");
            using (var dialog = new DhlSortDataImporter(cs))
            {
                dialog.Show();
                // Clicking Load before any file has been chosen is expected to raise one box
                // saying the rate file was not found.
                var noFile = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK"));
                // The ATL row fills all seven E columns. The ORD row stops after E6 and is still
                // accepted, and its E7 is checked below to be NULL.
                dialog.RateFileSelected(File("Location,Product,MailType,ZipCode,E1,E2,E3,E4,E5,E6,E7", "ATL,BPM,M,30301,a,b,c,d,e,f,g", "ORD,PKG,P,60601,a,b,c,d,e,f"));
                var loaded = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK"));
                // This row stops after E3 and is refused. The count of 2 asserted afterward shows
                // that the refused file kept the previously loaded rows and that the seeded OLD
                // row is gone.
                dialog.RateFileSelected(File("Location,Product,MailType,ZipCode,E1,E2,E3,E4,E5,E6,E7", "LAX,PKG,P,90001,a,b,c"));
                var refused = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK"));

                Assert.EndsWith("Rate file not found", noFile.Single());
                Assert.EndsWith("Command completed successfully", loaded.Single());
                Assert.EndsWith("Invalid data row: LAX,PKG,P,90001,a,b,c", refused.Single());
                Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstRouteDHLeC"));
                Assert.Equal("g", RunTests.Scalar(cs, "select E7 from rstRouteDHLeC where Location = 'ATL'"));
                Assert.Equal(DBNull.Value, RunTests.Scalar(cs, "select E7 from rstRouteDHLeC where Location = 'ORD'"));
            }
        }

        /// <summary>Opens the dialog, fills it and clicks Load; a successful load closes it.</summary>
        static string TransitDays(string cs, string carrier, string service, TransitFileFormat format, string file)
        {
            using (var dialog = new TransitDaysImport(cs))
            {
                dialog.Show();
                Ui.Field<ComboBox>(dialog, "CarrierList").SelectedItem = carrier;
                Ui.Field<TextBox>(dialog, "ServiceCode").Text = service;
                Ui.Field<ComboBox>(dialog, "FormatList").SelectedItem = format;
                dialog.RateFileSelected(file);
                // Single() fails the test if the load raises more or fewer than one box.
                return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
            }
        }

        [Fact]
        public void TransitDaysReplaceTheServicesRowsFromShortAndDetailedFiles()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Transit");
            RunTests.Scalar(cs, @"insert into rstCarriers (CarrierID, CarrierAbbreviation) values (9001, 'GEN');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'GND', 'Ground');
                insert into rstTransitDays (CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd, TransitDays) values (7, 223, '30301', '30301', 223, '11111', '11111', 9)");
            // The short format gives only origin, destination and days. Destination 601 is checked
            // below to be stored as 00601.
            var shortFile = TransitDays(cs, "GEN", "GND", TransitFileFormat.Short, File("Origin,Destination,Days", "30301,601,3", "30301,90001,5"));
            var detailed = TransitDays(cs, "GEN", "GND", TransitFileFormat.Detailed, File("Carrier,Service,OC,OS,OE,DC,DS,DE,Days", "GEN,GND,US,60601,60699,PR,00600,00799,4"));
            // The empty DS field makes this row incomplete, and the expected error quotes the
            // whole raw line.
            var missing = TransitDays(cs, "GEN", "GND", TransitFileFormat.Detailed, File("Carrier,Service,OC,OS,OE,DC,DS,DE,Days", "GEN,GND,US,60601,60699,PR,,00799,4"));
            // AIR was never seeded for GEN, so this load is expected to report that carrier and
            // service pair as not found.
            var unknown = TransitDays(cs, "GEN", "AIR", TransitFileFormat.Short, File("Origin,Destination,Days", "30301,601,3"));

            Assert.EndsWith("Import completed successfully", shortFile);
            Assert.EndsWith("Import completed successfully", detailed);
            Assert.EndsWith("Missing data element in row data: GEN,GND,US,60601,60699,PR,,00799,4", missing);
            Assert.EndsWith("Carrier service GEN AIR not found", unknown);
            Assert.Equal(3, RunTests.Scalar(cs, "select count(1) from rstTransitDays"));
            Assert.Equal(3, RunTests.Scalar(cs, "select TransitDays from rstTransitDays where OriginZipStart = '30301' and ShipToZipStart = '00601'"));
            // The detailed row's PR destination is expected to resolve to ShipToCountry_ID 172.
            Assert.Equal(172, RunTests.Scalar(cs, "select ShipToCountry_ID from rstTransitDays where OriginZipStart = '60601'"));
        }

        [Fact]
        public void FimAirwayBillsReplaceTheTable()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Fim");
            RunTests.Scalar(cs, "insert into rstFimsAirwayBill (AirwayBillNumber) values ('OLD')");
            using (var dialog = new FimsAirwayBillImport(cs))
            {
                dialog.Show();
                // The empty line between the two numbers is expected to be skipped: three data
                // lines yield two rows.
                dialog.RateFileSelected(File("AirwayBillNumber", "123-4567", "", "123-4568"));
                var loaded = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK"));
                // A second comma-separated value makes this single-column row invalid. The later
                // count of 2 shows that the refusal kept the earlier load.
                dialog.RateFileSelected(File("AirwayBillNumber", "123-9999,extra"));
                var refused = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK"));

                Assert.EndsWith("Command completed successfully", loaded.Single());
                Assert.EndsWith("Invalid data row: 123-9999,extra", refused.Single());
                // If the seeded OLD row had survived, it would sort after the digit-led numbers
                // and come back as the max, so this check also shows the table was replaced.
                Assert.Equal("123-4567|123-4568", RunTests.Scalar(cs, "select min(AirwayBillNumber) + '|' + max(AirwayBillNumber) from rstFimsAirwayBill"));
                Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstFimsAirwayBill"));
            }
        }
    }
}
