/*
 * Loads negotiated rates through two dialogs: the standard-format rate import for a carrier
 * account, and the UPS basic DDU import of fixed-width files. Seed builds a database with one
 * carrier, two services, one site account, a region zone and two rate groups. RateFile is a grid
 * whose header rows name the carrier, service and zone of each column, and whose later rows give a
 * weight followed by its rates. Both helpers fill their dialog, invoke the private LoadRates_Click
 * handler and return the single message it raises.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class NegotiatedRateTests
    {
        /// <summary>
        /// Carrier GEN with services GND and AIR; site Main with GEN account G100. Zone 3 of GND is
        /// a region zone that two rate groups, 6 and 5, serve.
        /// </summary>
        public static string Seed(string prefix)
        {
            string cs = DialogTests.NewWeltaZoDatabase(prefix);
            RunTests.Scalar(cs, @"insert into rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) values (9001, 'GEN', 'Generic');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'GND', 'Ground');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'AIR', 'Air');
                insert into rstSites (SiteName, SiteZip) values ('Main', '30301');
                insert into rstSiteCarriers (Site_ID, Carrier_ID) values (1, 9001);
                insert into rstSiteAccounts (Site_ID, SiteCarrier_ID, AccountNumber, AccountName) values (1, 1, 'G100', 'Generic account');
                insert into rstZonesRegion (ZoneRegionID, CarrierService_ID, OriginCountry_ID, ShipToCountry_ID) values (3, 7, 223, 223);
                insert into rstRateGroups (RateGroupID, Carrier_ID, OriginCountry_ID, ShipToCountry_ID) values (6, 9001, 223, 223);
                insert into rstRateGroups (RateGroupID, Carrier_ID, OriginCountry_ID, ShipToCountry_ID) values (5, 9001, 223, 223)");
            return cs;
        }

        /// <summary>
        /// The grid yields five rates: weight 1 has three, and weight 2 has two because its GND
        /// zone 3 cell is empty. The third column is AIR zone 2.
        /// </summary>
        public const string RateFile = "Carrier,GEN,GEN,GEN\nService,GND,GND,AIR\nZone,2,3,2\n1,5.25,5.75,12.10\n2,6.10,,14.35\n";

        static string StandardFormat(Func<StandardFormatRateImport> open, string file, DateTime date)
        {
            using (var dialog = open())
            {
                dialog.Show();
                Ui.Field<ComboBox>(dialog, "CarrierList").SelectedItem = "GEN";
                Ui.Field<DateTimePicker>(dialog, "EffectiveDate").Value = date;
                dialog.RateFileSelected(file);
                string message = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
                // After an error the form stays open and usable.
                Assert.True(message.EndsWith("successfully") || Ui.Field<Button>(dialog, "LoadRates").Enabled && Ui.Field<Button>(dialog, "CloseForm").Enabled);
                return message;
            }
        }

        [Fact]
        public void StandardFormatRatesLoadForAnAccountAndALaterFileExpiresThem()
        {
            string cs = Seed("Sfr");
            // This rate had already expired before either load, and the last assertions expect
            // both loads to leave it untouched.
            RunTests.Scalar(cs, "insert into rstNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate, ExpirationDate) values (1, 7, 1, 2, 1, 4.00, '1/1/2025', '12/31/2025 23:59:59')");
            string file = LoaderTests.File(RateFile.Split('\n'));
            var first = StandardFormat(() => new StandardFormatRateImport(cs), file, new DateTime(2026, 3, 1));
            // A machine whose dates are written day first.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // en-GB reads dates day first, so the assertions on the stored dates show that the
            // chosen day and month survive a day-first culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            string second;
            // This file also has no break after its last line, yet its final weight row must still
            // be read for the counts of 5 to hold.
            try { second = StandardFormat(() => new StandardFormatRateImport(cs), LoaderTests.Unterminated(RateFile.TrimEnd('\n').Split('\n')), new DateTime(2026, 4, 1)); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // SEA is not a seeded service. The helper's own assertion then requires LoadRates and
            // CloseForm to be enabled again after the error.
            var unknown = StandardFormat(() => new StandardFormatRateImport(cs), LoaderTests.File("Carrier,GEN", "Service,SEA", "Zone,2", "1,5", ""), new DateTime(2026, 4, 1));

            Assert.EndsWith("Import completed successfully", first);
            Assert.EndsWith("Import completed successfully", second);
            Assert.StartsWith("Standard Format Rates Import Error: Sequence contains no matching element", unknown);
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstNegRates where SiteAccount_ID = 1 and ExpirationDate is null and EffectiveDate = '4/1/2026'"));
            // The first load's five rates are expected to expire one second before midnight on the
            // day before the second load's effective date.
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate = '3/31/2026 23:59:59'"));
            // 14.35 is the AIR cell at weight 2, so service id 8 is expected to be AIR.
            Assert.Equal(14.35m, RunTests.Scalar(cs, "select NegRate from rstNegRates where CarrierService_ID = 8 and ShipWeight = 2 and ExpirationDate is null"));
            // The two successful loads are expected to leave two Neg Rate history rows naming
            // account G100 and site Main.
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstAdminHistory where ObjectType = 'Neg Rate' and UserName = 'G100' and SiteName = 'Main'"));
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate = '12/31/2025 23:59:59'"));
            // Zone 3 is served by groups 6 and 5, and its rates are expected to store rate group
            // 5.
            Assert.Equal(5, RunTests.Scalar(cs, "select RateGroup_ID from rstNegRates where Zone_ID = 3 and ExpirationDate is null"));
        }

        static string Ddu(string cs, string kind, string file)
        {
            using (var dialog = new UpsBasicDDUImport(cs))
            {
                dialog.Show();
                Ui.Field<ComboBox>(dialog, "comboBox1").Text = kind;
                Ui.Field<TextBox>(dialog, "EffectiveDate").Text = "3/1/2026";
                Ui.Field<TextBox>(dialog, "RateFile").Text = file;
                return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
            }
        }

        /// <summary>
        /// Builds a fixed-width line: a 5-character zip, a 58-character address, a 28-character
        /// city, then the state, a 5-digit DDU zip and a 4-digit extension, 102 characters in all.
        /// </summary>
        static string DduLine(string zip, string city) =>
            zip + "1 MAIN ST".PadRight(58) + city.PadRight(28) + "GA" + "30399" + "1234";

        [Fact]
        public void UpsBasicDduRemoteAndPoBoxFilesLoad()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Ddu");
            var remote = Ddu(cs, "Remote", LoaderTests.File("UPS DDU REMOTE", DduLine("30301", "ATLANTA"), DduLine("30302", "DECATUR")));
            var poBox = Ddu(cs, "PoBox", LoaderTests.File("UPS DDU POBOX", DduLine("31501", "WAYCROSS")));
            // A line far shorter than the layout makes the import fail with the substring range
            // error quoted in its message.
            var shortLine = Ddu(cs, "Remote", LoaderTests.File("UPS DDU REMOTE", "30301 1 MAIN ST"));
            // An empty file type is expected to be refused with a message naming the missing type.
            var noKind = Ddu(cs, "", LoaderTests.File("UPS DDU REMOTE", DduLine("30305", "ATLANTA")));

            Assert.EndsWith("File imported successfully", remote);
            Assert.EndsWith("File imported successfully", poBox);
            Assert.StartsWith(": Import failed Index and length must refer to a location within the string.", shortLine);
            Assert.Equal("DDU data import: DDU file type is required", noKind);
            // rtrim removes the city's padding. Zip 30302 is the DECATUR line, whose DDU zip and
            // extension come from its last nine characters.
            Assert.Equal("DECATUR|30399|1234", RunTests.Scalar(cs, "select rtrim(City) + '|' + DDUZIP + '|' + DDUZIP4 from rstUpsBasicDDU where ShipToZIP = '30302'"));
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstUpsBasicDDU where EffectiveDate = '3/1/2026'"));
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstUpsBasicPoBoxDDU"));
        }
    }
}
