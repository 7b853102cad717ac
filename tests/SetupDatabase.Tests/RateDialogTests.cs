/*
 * Drives the negotiated and corporate rate import dialogs against new databases and checks what
 * lands in the rate tables. Each case seeds rows, opens a dialog and hands it a rate file. It then
 * calls the private load handler through Ui.Drive, so that each nested dialog or message box that
 * opens is answered in turn, and finally counts rows with direct SQL. One case alternates a
 * newline-terminated and an unterminated copy of the same file to show that both endings load
 * alike.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class RateDialogTests
    {
        [Fact]
        public void CalRateSheetIsConvertedAndLoadedAsStandardFormatRates()
        {
            string cs = DialogTests.NewWeltaZoDatabase("Cal");
            // Seeds one site, one site-carrier link and one account before the sheet is loaded.
            RunTests.Scalar(cs, @"insert into rstSites (SiteName, SiteZip) values ('Main', '90001');
                insert into rstSiteCarriers (Site_ID, Carrier_ID) values (1, 12);
                insert into rstSiteAccounts (Site_ID, SiteCarrier_ID, AccountNumber, AccountName) values (1, 1, 'C100', 'OnTrac account')");
            // The header has a weight column and nine rate columns, followed by two weight rows,
            // Letter and 1.
            string sheet = LoaderTests.Unterminated("lbs,s1,s2,g1,g2,c2,c3,c4,c5,c6", "Letter,7.00,7.50,8.00,8.50,9.00,9.25,9.50,9.75,10.00", "1,11.00,11.50,12.00,12.50,13.00,13.25,13.50,13.75,14.00");
            using (var dialog = new CalNegotiatedRateImport(cs))
            {
                dialog.Show();
                dialog.RateFileSelected(sheet);
                // Loading first opens the standard-format dialog; the first handler checks its
                // carrier, dates it and loads it, and the second answers the completion box.
                var seen = Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty),
                    standard =>
                    {
                        Assert.Equal("CAL", Ui.Field<ComboBox>(standard, "CarrierList").Text);
                        // The count at the end filters on this effective date.
                        Ui.Field<DateTimePicker>(standard, "EffectiveDate").Value = new DateTime(2026, 3, 1);
                        Ui.Call(standard, "LoadRates_Click", null, EventArgs.Empty);
                    },
                    box => Ui.Click(box, "OK"));

                // seen[0] is the standard-format window itself, and seen[1] is the message box
                // that its load opens.
                Assert.EndsWith("Import completed successfully", seen[1]);
            }
            // Nine rate columns times two weight rows gives 18 rows.
            Assert.Equal(18, RunTests.Scalar(cs, "select count(1) from rstNegRates where EffectiveDate = '3/1/2026'"));
            // 13.25 sits under c3 in the weight-1 row, so that column is expected to load as
            // service CALG at zone 3.
            Assert.Equal(13.25m, RunTests.Scalar(cs, "select NegRate from rstNegRates r inner join rstCarrierServices on CarrierServiceID = CarrierService_ID where ServiceCode = 'CALG' and Zone_ID = 3 and ShipWeight = 1"));
        }

        [Fact]
        public void StandardFormatResidentialRatesLoadIntoResidentialNegotiatedRates()
        {
            string cs = NegotiatedRateTests.Seed("Res");
            using (var dialog = new StandardFormatResRateImport(cs))
            {
                dialog.Show();
                Ui.Field<ComboBox>(dialog, "CarrierList").SelectedItem = "GEN";
                Ui.Field<DateTimePicker>(dialog, "EffectiveDate").Value = new DateTime(2026, 3, 1);
                dialog.RateFileSelected(LoaderTests.File(NegotiatedRateTests.RateFile.Split('\n')));
                // Single() also asserts that exactly one dialog opened during the load.
                Assert.EndsWith("Import completed successfully", Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single());
            }
            // Five open residential rows and an empty ordinary negotiated table show that this
            // dialog writes only to the residential table.
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstNegResRates where SiteAccount_ID = 1 and ExpirationDate is null"));
            Assert.Equal(0, RunTests.Scalar(cs, "select count(1) from rstNegRates"));
        }

        /// <summary>
        /// Shared driver for the corporate dialogs. It dates the import, selects a usage only when
        /// one is given (the fee case passes null and leaves the list alone), hands over the file
        /// and returns the one message shown. Show runs first so the form's Load handling happens
        /// before any field is set.
        /// </summary>
        static string Corp(StandardFormatCorpRateImport dialog, CorpRateUsage? usage, string file)
        {
            dialog.Show();
            Ui.Field<DateTimePicker>(dialog, "EffectiveDate").Value = new DateTime(2026, 4, 1);
            if (usage.HasValue) Ui.Field<ComboBox>(dialog, "UsageList").SelectedItem = usage.Value;
            dialog.RateFileSelected(file);
            return Ui.Drive(() => Ui.Call(dialog, "LoadRates_Click", null, EventArgs.Empty), box => Ui.Click(box, "OK")).Single();
        }

        [Fact]
        public void CorpRatesAndCorpResidentialRatesLoadAndExpireNegotiatedRatesByUsage()
        {
            string cs = NegotiatedRateTests.Seed("Corp");
            // Seeds an open negotiated rate, an open residential negotiated rate, and an already
            // expired corp rate and corp residential rate, all for service 7, group 1, zone 2,
            // weight 1.
            RunTests.Scalar(cs, @"insert into rstNegRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate) values (1, 7, 1, 2, 1, 4.00, '1/1/2026');
                insert into rstNegResRates (SiteAccount_ID, CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, NegRate, EffectiveDate) values (1, 7, 1, 2, 1, 4.50, '1/1/2026');
                insert into rstCorpRates (CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, CorpRate, EffectiveDate, ExpirationDate) values (7, 1, 2, 1, 3.00, '1/1/2025', '12/31/2025 23:59:59');
                insert into rstCorpResRates (CarrierService_ID, RateGroup_ID, Zone_ID, ShipWeight, CorpRate, EffectiveDate, ExpirationDate) values (7, 1, 2, 1, 3.50, '1/1/2025', '12/31/2025 23:59:59')");
            string file = LoaderTests.File(NegotiatedRateTests.RateFile.Split('\n'));
            // The same rows without the final newline.
            string unterminated = LoaderTests.Unterminated(NegotiatedRateTests.RateFile.TrimEnd('\n').Split('\n'));

            string corpImport, corpShipment, resShipment, resImport;
            using (var dialog = new StandardFormatCorpRateImport(cs)) corpImport = Corp(dialog, CorpRateUsage.Import, file);
            // The counts taken between loads show which load closes which rows. The negotiated row
            // is still open after the corp Import load, and the residential row is still open
            // after both corp loads and the residential Shipment load, so only the final
            // residential Import load can have closed it.
            int negAfterImportUsage = (int)RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate is null");
            using (var dialog = new StandardFormatCorpRateImport(cs)) corpShipment = Corp(dialog, CorpRateUsage.Shipment, unterminated);
            using (var dialog = new StandardFormatCorpResRateImport(cs)) resShipment = Corp(dialog, CorpRateUsage.Shipment, file);
            int resAfterShipmentUsage = (int)RunTests.Scalar(cs, "select count(1) from rstNegResRates where ExpirationDate is null");
            using (var dialog = new StandardFormatCorpResRateImport(cs)) resImport = Corp(dialog, CorpRateUsage.Import, unterminated);

            Assert.All(new[] { corpImport, corpShipment, resShipment, resImport }, m => Assert.EndsWith("Import completed successfully", m));
            Assert.Equal(1, negAfterImportUsage);
            Assert.Equal(0, RunTests.Scalar(cs, "select count(1) from rstNegRates where ExpirationDate is null"));
            Assert.Equal(1, resAfterShipmentUsage);
            Assert.Equal(0, RunTests.Scalar(cs, "select count(1) from rstNegResRates where ExpirationDate is null"));
            // Two loads of the same five-rate file still leave only five open rows per table.
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstCorpRates where ExpirationDate is null"));
            Assert.Equal(5, RunTests.Scalar(cs, "select count(1) from rstCorpResRates where ExpirationDate is null"));
            Assert.Equal(12.10m, RunTests.Scalar(cs, "select CorpRate from rstCorpRates where CarrierService_ID = 8 and ShipWeight = 1 and ExpirationDate is null"));
            // The seeded expired rows keep their own expiration and are not touched by the new
            // loads.
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstCorpRates where ExpirationDate = '12/31/2025 23:59:59'"));
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstCorpResRates where ExpirationDate = '12/31/2025 23:59:59'"));
            // Zone 3 rows are expected under rate group 5, unlike the group 1 used by the seeded
            // rows.
            Assert.Equal(5, RunTests.Scalar(cs, "select RateGroup_ID from rstCorpRates where Zone_ID = 3 and ExpirationDate is null"));
            Assert.Equal(5, RunTests.Scalar(cs, "select RateGroup_ID from rstCorpResRates where Zone_ID = 3 and ExpirationDate is null"));
        }

        [Fact]
        public void CorpFeesLoadAndExpireTheOpenFeesOfTheirServices()
        {
            string cs = NegotiatedRateTests.Seed("CorpFee");
            // Links service 7 to a new special service and gives that link an open flat fee, which
            // the import is expected to close.
            RunTests.Scalar(cs, @"insert into rstSpecialServices (SpecialServiceName, Carrier_ID) values ('Residential', 9001);
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 1);
                insert into rstSpecialServicesCorpRates (CarrierServiceSpecialService_ID, ChargeType, ChargeFee, EffectiveDate) values (1, 'F', 3, '1/1/2026')");
            // The single fee row leaves its effective and expiration fields empty, so the dialog's
            // date applies to it.
            string file = LoaderTests.Unterminated("SpecialServiceName,SpecialServiceId,ServiceCode,ServiceName,CarrierServiceId,SPFlag,CSSSID,MinimumAmount,MaximumAmount,ChargeType,ChargeFee,ChargeUnit,MinimumCharge,MaximumCharge,CalculationField,EffectiveDate,ExpirationDate",
                "Residential,1,GND,Ground,7,P,1,-1,-1,F,4.25,1,-1,-1,Null,,");
            using (var dialog = new StandardFormatCorpFeeImport(cs))
            {
                Assert.EndsWith("Import completed successfully", Corp(dialog, null, file));
            }
            Assert.Equal(4.25m, RunTests.Scalar(cs, "select ChargeFee from rstSpecialServicesCorpRates where ExpirationDate is null and EffectiveDate = '4/1/2026'"));
            // The old fee closes at the last second of the day before the new effective date.
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstSpecialServicesCorpRates where ExpirationDate = '3/31/2026 23:59:59'"));
        }
    }
}
