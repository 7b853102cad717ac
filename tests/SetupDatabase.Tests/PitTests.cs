/*
 * Tests the PIT import, which reads three CSV files named after the site from one folder and
 * writes negotiated rates, special-service fees, routes and zones for the chosen account. Load
 * sets the dialog's private path field by reflection, invokes LoadRates_Click and returns every
 * message raised. The test runs invalid inputs first, then a full load, then an aborting one. It
 * then checks the state left by all of them, and finally loads a second folder under an unusual
 * site name.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class PitTests
    {
        static string[] Load(string cs, string folder, string date = "3/1/2026")
        {
            using (var dialog = new PITDataImporter(cs))
            {
                dialog.Show();
                Ui.Field<ComboBox>(dialog, "AccountList").SelectedItem = "P100";
                Ui.Field<TextBox>(dialog, "EffectiveDate").Text = date;
                // path is a non-public instance field. If it is renamed, GetField returns null and
                // this line throws.
                dialog.GetType().GetField("path", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dialog, folder);
                return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).ToArray();
            }
        }

        [Fact]
        public void PitFilesLoadForAnAccountAndExpireItsOlderRates()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Pit");
            RunTests.Scalar(cs, @"insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (11, 'PITG', 'PIT Ground');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID) values ('Collect On Delivery', 11);
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID) values ('Declared Value', 11);
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) select 7, SpecialServiceID from rstSpecialServices;
                insert into rstSites (SiteName, SiteZip) values ('Main', '30301');
                insert into rstSiteCarriers (Site_ID, Carrier_ID) values (1, 11);
                insert into rstSiteAccounts (Site_ID, SiteCarrier_ID, AccountNumber, AccountName) values (1, 1, 'P100', 'PIT account');
                insert into rstNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate) values (1, 7, 1, 2, 1, 9.99, '1/1/2026')");
            // Builds a new temp folder holding the Accessorials, Pricing and Routing files, each
            // name prefixed with the site name and " - ".
            Func<string, string> files = site =>
            {
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
                File.WriteAllLines(Path.Combine(folder, site + " - Accessorials.csv"), new[] { "Type,Name,Fee", "S,COD,5.50", "S,\"Declared Value\",0.75" });
                File.WriteAllLines(Path.Combine(folder, site + " - Pricing.csv"), new[] { "Zone,Weight,Rate", "2,1,7.25", "2,2,8.50", "3,1,9.00" });
                // Only Zip, Through, Zone, Route and Days carry values that the assertions check.
                // The x columns fill the positions between them.
                File.WriteAllLines(Path.Combine(folder, site + " - Routing.csv"), new[] { "Zip,Through,Zone,x,Route,x,x,x,x,x,x,x,x,Days",
                    "30303,30304,2,x,A01,x,x,x,x,x,x,x,x,1", "35801,35899,3,x,B02,x,x,x,x,x,x,x,x,2" });
                return folder;
            };
            string main = files("Main");

            // The invalid-date and empty-path runs come first, and each returns a single
            // validation message.
            var notADate = Load(cs, main, "soon");
            var noFolder = Load(cs, "");
            var loaded = Load(cs, main);
            // Hazmat was not seeded as a special service, so rewriting the accessorials file with
            // it makes the next load abort.
            File.WriteAllLines(Path.Combine(main, "Main - Accessorials.csv"), new[] { "Type,Name,Fee", "S,Hazmat,5.50" });
            var aborted = Load(cs, main);

            Assert.Equal(": Effective date is required", notADate.Single());
            Assert.Equal(": Import path is required", noFolder.Single());
            Assert.EndsWith("Import Completed Successfully", loaded.Single());
            Assert.StartsWith(": Import aborted: ", aborted.Single());
            Assert.Equal(3, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate is null and EffectiveDate = '3/1/2026'"));
            // The older 9.99 rate is expected to expire at the last second of the day before the
            // new effective date.
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstNegRates where NegRate = 9.99 and ExpirationDate = '2/28/2026 23:59:59'"));
            // COD in the file is expected to resolve to special service 1, Collect On Delivery,
            // and the quoted Declared Value to service 2.
            Assert.Equal(5.5m, RunTests.Scalar(cs, "select ChargeFee from rstSpecialServicesNegRates r inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialServiceID = CarrierServiceSpecialService_ID where SpecialService_ID = 1"));
            Assert.Equal("P", RunTests.Scalar(cs, "select ChargeType from rstSpecialServicesNegRates r inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialServiceID = CarrierServiceSpecialService_ID where SpecialService_ID = 2"));
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstRoutePIT"));
            Assert.Equal(2, RunTests.Scalar(cs, "select Days from rstRoutePIT where RouteCode = 'B02'"));
            // Zones use the site's zip 30301 as origin. 35801 falls in the second routing row,
            // which is zone 3.
            Assert.Equal(3, RunTests.Scalar(cs, "select ZoneID from rstZones where OriginZipStart = '30301' and ShipToZipStart = '35801'"));

            // A site name with a period and a hyphen; an origin zip with a dash suffix, whose zones a second load replaces.
            RunTests.Scalar(cs, "update rstSites set RatingOriginZip = '30301-0001'");
            string named = files("St. Mary-Main");
            // Loading the same folder twice still leaves two zone rows for the dashed origin zip,
            // so the second load replaced the first load's zones.
            Assert.All(new[] { Load(cs, named), Load(cs, named) }, m => Assert.EndsWith("Import Completed Successfully", m.Single()));
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstZones where OriginZipStart = '30301-0001'"));

            // The loader writes through the connection string it is given, whatever PITHelper holds.
            PITHelper.ConStr = null;
            // BeginTransaction, Execute and CommitTransaction run in that order, and the zero
            // count below shows that the delete was committed.
            using (var loader = new PITDataLoader(cs))
            {
                loader.BeginTransaction();
                loader.Execute("delete from rstRoutePIT");
                loader.CommitTransaction();
            }
            Assert.Equal(0, RunTests.Scalar(cs, "select count(1) from rstRoutePIT"));
        }
    }
}
