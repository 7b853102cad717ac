/*
 * Opens each dialog named in the types list on a newly populated database to show that it can be
 * built and shown. NewWeltaZoDatabase is also used by the other test classes. It creates an empty
 * database, runs PopulateDbCommand through RunTests.RunThroughExecutor, fails with the run's error
 * if population did not succeed, and returns the connection string the run reports.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class DialogTests
    {
        /// <summary>A new database of the current schema, as Run leaves it.</summary>
        public static string NewWeltaZoDatabase(string prefix)
        {
            string name = StandIn.NewDatabaseName(prefix);
            StandIn.Create(name);
            var run = RunTests.RunThroughExecutor(new PopulateDbCommand(StandIn.Server, name, DbAuthMethod.SqlAuthentication, "sa", "secret"));
            // The run's Error text becomes the assertion message, so a failed population shows its
            // cause.
            Assert.True(run.Success, run.Error?.ToString());
            return run.ConnectionString;
        }

        [Fact]
        public void EveryDialogThatTheMainWindowNamesOpensOnADatabase()
        {
            string cs = NewWeltaZoDatabase("Dialogs");
            // The fee editor opens, as the main window opens it, on a new database, which has no generic carrier.
            using (var editor = new GenericSpecialServiceFeeEditor(cs))
            {
                // Assert.Single requires Ui.Drive to report exactly one entry, the editor itself,
                // which is closed through its Close button.
                Assert.Single(Ui.Drive(() => editor.ShowDialog(), dialog => Ui.Click(dialog, "Close")));
            }
            // The fee editor lists generic carriers (9000 and up) and selects the first.
            RunTests.Scalar(cs, @"insert into rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) values (9001, 'GEN', 'Generic');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'GND', 'Ground');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID, ShipmentPackageFlag) values ('Residential', 9001, 'P');
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 1);
                insert into rstSpecialServicesPubRates (CarrierServiceSpecialService_ID, ChargeType, ChargeFee, MinimumCharge, MaximumCharge, EffectiveDate) values (1, 'F', 5, 0, 0, '1/1/2020')");
            // Activator.CreateInstance passes cs as the only argument, so every listed type needs
            // a constructor taking the connection string, and the cast requires each type to be a
            // Form.
            var types = new[]
            {
                typeof(AddressBookItemImport), typeof(GenericSpecialServiceFees), typeof(GenericSpecialServiceFeeEditor), typeof(HazmatItemImport),
                typeof(PackageCommodityItemImport), typeof(BillOfLadingItemImport), typeof(NegotiatedRatesImport), typeof(FreightRateImport),
                typeof(EacDataLoader), typeof(PITDataImporter), typeof(CalNegotiatedRateImport), typeof(FimsAirwayBillImport), typeof(DhlSortDataImporter),
                typeof(StandardFormatRateImport), typeof(StandardFormatResRateImport), typeof(PackageRatedGenericCarrierImport), typeof(TransitDaysImport),
                typeof(UpsBasicDDUImport), typeof(CreateAdminUserForm), typeof(Custom), typeof(StandardFormatCorpRateImport),
                typeof(StandardFormatCorpFeeImport), typeof(StandardFormatCorpResRateImport)
            };
            foreach (var type in types)
            {
                using (var dialog = (Form)Activator.CreateInstance(type, cs))
                {
                    dialog.Show();
                    // DoEvents lets the shown form process its pending messages before Visible is
                    // checked.
                    Application.DoEvents();
                    // The type name is the failure message, which identifies the dialog that did
                    // not show.
                    Assert.True(dialog.Visible, type.Name);
                    dialog.Close();
                }
            }
        }
    }
}
