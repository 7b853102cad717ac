/*
 * Exercises the freight and package-carrier import dialogs end to end. The cases cover staging,
 * loading, refusing a file with an equal or older effective date, expiring replaced rates, loading
 * zones and routes, and writing the format description files. The helpers fill a dialog's private
 * controls by reflection, call its load handler through Ui.Drive and return the single message
 * shown. A freight loader is also cancelled as its window opens, to check that nothing from that
 * run is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class RateFileTests
    {
        /// <summary>Clicks View Format; the text is written beside the exe, whether or not the shell can open it.</summary>
        static string ViewFormat(Form dialog, string fileName)
        {
            string written = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            // Deleting first means the read below sees this click's output and not a leftover
            // file.
            File.Delete(written);
            // Reflection wraps the handler's exceptions in TargetInvocationException. Only the
            // Win32Exception case is swallowed, since the text file already exists by then.
            try { Ui.Call(dialog, "ViewFormat_Click", null, EventArgs.Empty); }
            catch (TargetInvocationException e) when (e.InnerException is System.ComponentModel.Win32Exception) { }
            return File.ReadAllText(written);
        }

        /// <summary>
        /// mode names the radio button to check: StageOnly, LoadStagedRatesOnly or StageAndLoad.
        /// </summary>
        static string FreightRates(string cs, string mode, string date, string file, string country = "United States")
        {
            using (var dialog = new FreightRateImport(cs))
            {
                dialog.Show();
                dialog.RateFileSelected(file);
                Ui.Field<TextBox>(dialog, "FreightCompanyName").Text = "ACME";
                Ui.Field<ComboBox>(dialog, "DestinationCountryList").SelectedItem = country;
                // The effective date is typed as text here, unlike the date pickers in the other
                // dialogs.
                Ui.Field<TextBox>(dialog, "EffectiveDate").Text = date;
                Ui.Field<RadioButton>(dialog, mode).Checked = true;
                return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
            }
        }

        [Fact]
        public void FreightRatesStageLoadAndRefuseAnOlderFile()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Freight");
            // Each row holds an origin, a destination zip range, a class, nine rates and a minimum
            // charge. The second row's short zips and class 77 are expected to be normalised on
            // load.
            string file = LoaderTests.File("30301,35000,35999,50,25.10,21.40,18.75,15.20,12.05,9.80,8.15,7.40,6.95,85.00", "30301,601,799,77,30,26,22,18,14,11,9,8,7,95");

            var staged = FreightRates(cs, "StageOnly", "3/1/2026", file);
            // Staging fills only the import table: two rows there and none yet in the published
            // rates.
            int stagedRows = (int)RunTests.Scalar(cs, "select count(1) from rstFreightRateImport");
            int loadedBeforeLoad = (int)RunTests.Scalar(cs, "select count(1) from rstFreightPubRates");
            var loaded = FreightRates(cs, "LoadStagedRatesOnly", "3/1/2026", file);
            // The same date as the loaded file, so this run is refused.
            var refused = FreightRates(cs, "StageAndLoad", "3/1/2026", file);
            // A later date, expected to expire the 18 open rows at the end of the previous day and
            // add 18 new ones.
            var replaced = FreightRates(cs, "StageAndLoad", "4/1/2026", file);
            // One postal prefix as both ends of the range, which the asserts expect widened to
            // M5V0A0 through M5V9Z9.
            var canada = FreightRates(cs, "StageAndLoad", "5/1/2026", LoaderTests.File("30301,M5V,M5V,50,40,35,30,25,20,15,10,9,8,120"), "Canada");
            string format;
            using (var dialog = new FreightRateImport(cs)) format = ViewFormat(dialog, "StandardFreightRateImportFormat.txt");
            CommandEventArgs cancelled = null;
            // The loader is built directly so that the test can hook its Load and completion
            // events.
            using (var loader = new FreightRateLoader(new FreightRateImportRequest { ConnectionString = cs, FileToLoad = file, FreightCompanyName = "ACME",
                DestinationCountryName = "United States", RateEffectiveDate = new DateTime(2026, 6, 1), Action = LoadAction.StageAndLoad }))
            {
                // Cancel is clicked as the window opens, while the first step runs.
                loader.Load += (s, e) => Ui.Call(loader, "Cancel_Click", null, EventArgs.Empty);
                // Kept so that Success can be checked after the window closes.
                loader.OnCommandCompleted += (s, e) => cancelled = e;
                loader.ShowDialog();
            }

            Assert.All(new[] { staged, loaded, replaced, canada }, m => Assert.EndsWith("Command completed successfully", m));
            Assert.EndsWith("A rate file has already been loaded with the same or newer effective date.", refused);
            Assert.Equal(2, stagedRows);
            Assert.Equal(0, loadedBeforeLoad);
            // Nine rates per row times two rows gives 18.
            Assert.Equal(18, RunTests.Scalar(cs, "select count(1) from rstFreightPubRates where ExpirationDate is null and EffectiveDate = '4/1/2026'"));
            Assert.Equal(18, RunTests.Scalar(cs, "select count(1) from rstFreightPubRates where ExpirationDate = '3/31/2026 23:59:59'"));
            // 12.05 is the fifth of the nine rates in the first row and is expected at a
            // from-weight of 5000.
            Assert.Equal(12.05m, RunTests.Scalar(cs, "select FreightPubRate from rstFreightPubRates where ExpirationDate is null and FreightClass = '50' and ShipWeightFrom = 5000"));
            // The second row's range 601 to 799 is expected padded to 60100 and 79999, and its
            // class 77 is read as 77.5.
            Assert.Equal("60100|79999|77.5", RunTests.Scalar(cs, "select ShipToZipStart + '|' + ShipToZipEnd + '|' + FreightClass from rstFreightPubRates where ExpirationDate is null and ShipWeightFrom = -1 and MinimumCharge = 95"));
            // One row of nine rates gives 9 Canadian rows.
            Assert.Equal(9, RunTests.Scalar(cs, "select count(1) from rstFreightPubRates r inner join rstCountries on CountryID = ShipToCountry_ID where CountryName = 'CANADA' and ShipToZipStart = 'M5V0A0' and ShipToZipEnd = 'M5V9Z9' and ExpirationDate is null"));
            // Both named indexes must still exist after all the loads.
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from sysindexes where name in ('PK_rstFreightPubRates', 'UK_rstFreightPubRates3')"));
            Assert.Contains("Minimum charge", format);
            Assert.False(cancelled.Success);
            // The cancelled run reports failure and leaves no rates under its effective date.
            Assert.Equal(0, RunTests.Scalar(cs, "select count(1) from rstFreightPubRates where EffectiveDate = '6/1/2026'"));
        }

        /// <summary>
        /// kind names the radio button, LoadRates, LoadZones or LoadRoutes, and the file path is
        /// typed into InputFile.
        /// </summary>
        static string PackageCarrier(string cs, string kind, string file, DateTime date)
        {
            using (var dialog = new PackageRatedGenericCarrierImport(cs))
            {
                dialog.Show();
                Ui.Field<TextBox>(dialog, "InputFile").Text = file;
                Ui.Field<DateTimePicker>(dialog, "EffectiveDate").Value = date;
                Ui.Field<RadioButton>(dialog, kind).Checked = true;
                return Ui.Drive(() => Ui.Call(dialog, "LoadData_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
            }
        }

        [Fact]
        public void PackageRatedGenericCarrierRatesZonesAndRoutes()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Prgc");
            RunTests.Scalar(cs, @"insert into rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) values (9001, 'GEN', 'Generic');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'GND', 'Ground');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'AIR', 'Air')");
            // Carrier, service and zone header rows are followed by one row per weight. The empty
            // GND zone-3 cell at weight 2 leaves five rates out of six cells.
            string[] rates = { "Carrier,GEN,GEN,GEN", "Service,GND,GND,AIR", "Zone,2,3,2", "1,5.25,5.75,12.10", "2,6.10,,14.35" };
            // This rate group exists before any load, and the failed first import must leave it in
            // place.
            RunTests.Scalar(cs, "insert into rstRateGroups (RateGroupID, Carrier_ID, OriginCountry_ID, ShipToCountry_ID, RatingType) values (2, 9001, 223, 124, 'Z')");

            // SEA is not a seeded service, so this load fails with the PRGC error.
            var unknown = PackageCarrier(cs, "LoadRates", LoaderTests.File("Carrier,GEN,GEN", "Service,GND,SEA", "Zone,2,2", "1,5.25,6.00"), new DateTime(2026, 3, 1));
            int keptRateGroups = (int)RunTests.Scalar(cs, "select count(1) from rstRateGroups where Carrier_ID = 9001 and RateGroupID = 2");
            var first = PackageCarrier(cs, "LoadRates", LoaderTests.File(rates), new DateTime(2026, 3, 1));
            // Its date is earlier than the loaded file's, so it is refused.
            var older = PackageCarrier(cs, "LoadRates", LoaderTests.File(rates), new DateTime(2026, 2, 1));
            // A later date, expected to expire the five open rates and load five new ones.
            var second = PackageCarrier(cs, "LoadRates", LoaderTests.Unterminated(rates), new DateTime(2026, 4, 1));
            // The second zone row has no route or flag values, and both rows are expected to add
            // transit days.
            var zones = PackageCarrier(cs, "LoadZones", LoaderTests.Unterminated("Carrier,Service,OriginZip,DestinationZip,Zone,Route,TransitDays,EAS,DAS,RAS", "GEN,GND,30301,35801,3,AL1,2,false,true,false", "GEN,GND,30301,60601,5,,3"), DateTime.Today);
            // Destination 799 is expected to be stored zero-padded as 00799.
            var routes = PackageCarrier(cs, "LoadRoutes", LoaderTests.Unterminated("Carrier,Service,OriginZip,DestinationZip,Route", "GEN,AIR,30301,35999,AL9", "GEN,AIR,30301,799,PR1"), DateTime.Today.AddDays(1));
            string[] formats;
            using (var dialog = new PackageRatedGenericCarrierImport(cs))
            {
                formats = new[] { "LoadRates", "LoadZones", "LoadRoutes" }.Select(kind =>
                {
                    Ui.Field<RadioButton>(dialog, kind).Checked = true;
                    // For LoadRates, Substring(4) gives Rates and TrimEnd gives Rate, so the name
                    // read is "Standard Package Carrier Rate Import Format.txt".
                    return ViewFormat(dialog, "Standard Package Carrier " + kind.Substring(4).TrimEnd('s') + " Import Format.txt");
                }).ToArray();
            }

            Assert.StartsWith("PRGC Format Rates Import Error: ", unknown);
            Assert.Equal(1, keptRateGroups);
            Assert.All(new[] { first, second, zones, routes }, m => Assert.EndsWith("Import completed successfully", m));
            Assert.EndsWith("A rate file for carrier GEN has already been loaded with the same or newer effective date.", older);
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstPubRates where ExpirationDate is null and EffectiveDate = '4/1/2026'"));
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstPubRates where ExpirationDate = '3/31/2026 23:59:59'"));
            Assert.Equal(14.35m, RunTests.Scalar(cs, "select PubRate from rstPubRates r inner join rstCarrierServices on CarrierServiceID = CarrierService_ID where ServiceCode = 'AIR' and ShipWeight = 2 and ExpirationDate is null"));
            // The load is expected to create rate group 1 with rating type Z next to the seeded
            // group 2.
            Assert.Equal("Z", RunTests.Scalar(cs, "select RatingType from rstRateGroups where Carrier_ID = 9001 and RateGroupID = 1"));
            Assert.Equal(5, RunTests.Scalar(cs, "select ZoneID from rstZones where ShipToZipStart = '60601'"));
            Assert.Equal("AL1", RunTests.Scalar(cs, "select RouteCode from rstRoutes where BeginZip = '35801'"));
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstTransitDays"));
            Assert.Equal("00799", RunTests.Scalar(cs, "select BeginZip from rstRoutes where RouteCode = 'PR1'"));
            Assert.Contains("Line 3  zone", formats[0]);
            Assert.Contains("Transit days", formats[1]);
            Assert.Contains("Route code", formats[2]);
        }
    }
}
