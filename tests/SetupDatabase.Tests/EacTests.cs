/*
 * Drives the EacDataLoader dialog through five loads on one seeded database and checks the
 * negotiated rate, accessorial, route, zone and area surcharge rows left behind. Load fills the
 * account and date fields, sets Path, calls the LoadRates_Click handler and returns the one
 * message box text after clicking OK. Folder writes pairs of file name and contents into a new
 * temp folder. The loads run in date order and each builds on the rows of the ones before, so the
 * final counts depend on that sequence.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class EacTests
    {
        static string Load(string cs, string folder, string date)
        {
            using (var dialog = new EacDataLoader(cs))
            {
                dialog.Show();
                // Only account E1 is chosen, so the WgtRate_E2 file in each folder must leave the
                // rows seeded for E2 as they were.
                Ui.Field<ComboBox>(dialog, "AccountList").SelectedItem = "E1";
                Ui.Field<TextBox>(dialog, "EffectiveDate").Text = date;
                dialog.Path = folder;
                return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
            }
        }

        static string Folder(params string[] files)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Arguments alternate between file name and contents, so an even count is expected.
            for (int i = 0; i < files.Length; i += 2) File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
            return folder;
        }

        [Fact]
        public void EacFilesLoadInOneTransactionAndALaterLoadExpiresTheFirst()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Eac");
            // The rate rows seeded for SiteAccount_ID 2, the E2 account, must stay open through
            // every load, which the final assertion on account 2 checks.
            RunTests.Scalar(cs, @"insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (10, 'GND', 'Ground');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (10, 'PRI', 'Priority');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID) values ('Collect On Delivery', 10);
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID) values ('Fuel Surcharge', 10);
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) select 7, SpecialServiceID from rstSpecialServices;
                insert into rstSites (SiteName, SiteZip, RatingOriginZip) values ('Main', '30301', '30302');
                insert into rstSiteCarriers (Site_ID, Carrier_ID) values (1, 10);
                insert into rstSiteAccounts (Site_ID, SiteCarrier_ID, AccountNumber, AccountName) values (1, 1, 'E1', 'EAC account');
                insert into rstSiteAccounts (Site_ID, SiteCarrier_ID, AccountNumber, AccountName) values (1, 1, 'E2', 'Second EAC account');
                insert into rstNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate) values (2, 7, 1, 5, 1, 9.99, '1/1/2026');
                insert into rstCwtNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Tier, Zone_ID, ShipWeightFrom, ShipWeightTo, CWTNegRate, EffectiveDate) values (2, 7, 1, 1, 5, 100, 499, 40, '1/1/2026');
                insert into rstSpecialServicesNegRates (SiteAccount_ID, CarrierServiceSpecialService_ID, ChargeType, ChargeFee, EffectiveDate) values (2, 1, 'H', 1, '1/1/2026')");
            // rate becomes the first value of the weight file, cod becomes the COD fee, and routes
            // adds the two ServGuide files. Each weight line is a ship weight and each column a
            // zone starting at 2, so two lines of three values give six rate rows per load:
            // files("7.15", "13.00", true) puts 7.15 at weight 1, zone 2.
            Func<string, string, bool, string> files = (rate, cod, routes) => Folder((routes ? new[] {
                "ServGuide_E1_Ground.csv", "35801,HUNTSVILLE,AL,A1,x,N,3\n35899,MADISON,AL,A2,x,N,4\n",
                "ServGuide_E1_Priority.csv", "35801,HUNTSVILLE,AL,A1,x,Y,2\n36101,MONTGOMERY,AL,B1,x,Y,5\n" } : new string[0]).Concat(new[] {
                "WgtRate_E1_Ground.csv", rate + ",7.20,7.30\n8.10,8.20,8.30\n",
                "CWTRate_E1_Ground.csv", "From,To,Zone2cwtRate,Zone3cwtRate\n100,499,50.00,55.00\n",
                "Accessorial_E1_Ground.csv", "COD," + cod + "\nUNKNOWN,1\n",
                "Fuel_E1_Ground.csv", "FUEL,15.5\n",
                "Das_E1_Ground.csv", "35801\n",
                "Eas_E1_Ground.csv", "35899\n",
                "WgtRate_E2_Ground.csv", "1,2,3\n" }).ToArray());

            // A null Path yields only the required-path message.
            var noFolder = Load(cs, null, "2/1/2026");
            var ratesOnly = Load(cs, files("7.05", "12.00", false), "2/1/2026");
            var first = Load(cs, files("7.10", "12.50", true), "3/1/2026");
            var second = Load(cs, files("7.15", "13.00", true), "4/1/2026");
            // The word seven in the weight file aborts the whole load: the open rows asserted
            // below still hold the 4/1 values 7.15 and 13, so nothing of the 5/1 load remains.
            var malformed = Load(cs, files("seven", "14.00", true), "5/1/2026");

            Assert.Equal("Negotiated rates import: Import path is required", noFolder);
            Assert.EndsWith("Import Completed Successfully", ratesOnly);
            Assert.EndsWith("Import Completed Successfully", first);
            Assert.EndsWith("Import Completed Successfully", second);
            Assert.StartsWith(": Import aborted: ", malformed);
            Assert.Equal(6, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate is null and EffectiveDate = '4/1/2026'"));
            // A later load expires the earlier rows at the last second of the day before its own
            // effective date: the 3/1 rows end at 3/31 23:59:59 when the 4/1 load arrives.
            Assert.Equal(6, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate = '3/31/2026 23:59:59'"));
            Assert.Equal(7.15m, RunTests.Scalar(cs, "select NegRate from rstNegRates where ExpirationDate is null and Zone_ID = 2 and ShipWeight = 1"));
            Assert.Equal(13m, RunTests.Scalar(cs, "select ChargeFee from rstSpecialServicesNegRates where ExpirationDate is null and ChargeType = 'F'"));
            Assert.Equal(15.5m, RunTests.Scalar(cs, "select ChargeFee from rstSpecialServicesNegRates where ExpirationDate is null and ChargeType = 'P'"));
            // The CWT file has one weight band over zones 2 and 3, which gives two rows.
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstCwtNegRates where EffectiveDate = '4/1/2026'"));
            Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstCwtNegRates where SiteAccount_ID = 1 and ExpirationDate is null"));
            Assert.Equal(new object[] { 1, 1, 1 }, new[] { "rstNegRates", "rstCwtNegRates", "rstSpecialServicesNegRates" }
                .Select(t => RunTests.Scalar(cs, "select count(1) from " + t + " where SiteAccount_ID = 2 and ExpirationDate is null")));
            // Ground lists 35801 with N and Priority lists it with Y, yet the open route row must
            // show Saturday delivery as 1.
            Assert.Equal("HUNTSVILLE|A1|1", RunTests.Scalar(cs, "select City + '|' + SortCode + '|' + cast(SaturdayDelivery as varchar) from rstRouteEAC where BeginZip = '35801' and ExpirationDate is null"));
            // 35801 appears in both guides, so three distinct zips give three open route rows.
            Assert.Equal(3, RunTests.Scalar(cs, "select count(1) from rstRouteEAC where ExpirationDate is null"));
            // The zone comes from the last ServGuide column and is paired with the site's
            // RatingOriginZip 30302, not its SiteZip.
            Assert.Equal(4, RunTests.Scalar(cs, "select ZoneID from rstZones where OriginZipStart = '30302' and ShipToZipStart = '35899'"));
            // The Das and Eas files each add one surcharge row with its own description.
            Assert.Equal("Delivery Area Surcharge|Extended Area Surcharge", RunTests.Scalar(cs, "select min(SurchargeDescription) + '|' + max(SurchargeDescription) from rstAreaSurcharge"));
        }
    }
}
