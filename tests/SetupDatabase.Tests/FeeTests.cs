/*
 * Tests the import dialog and the editor for generic special service fees on a database seeded by
 * Seed. Run_Click is called directly with each file in turn, and the rows left open in
 * rstSpecialServicesPubRates are compared after each step. Shown and Edit each open a new
 * GenericSpecialServiceFeeEditor, so every call reads the database afresh. Edit selects a row,
 * double-clicks it, types a fee into the child form, saves, and answers Yes. The final export and
 * re-import must reproduce the open fees exactly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class FeeTests
    {
        /// <summary>
        /// Generic carrier GEN (9001), service GND and three special services, each with a current
        /// fee, and a fourth, Weekend, with none; service XPR has no special services.
        /// </summary>
        static string Seed(string prefix)
        {
            string cs = DialogTests.NewWeltaZoDatabase(prefix);
            // The pub-rate insert runs before Weekend is linked, so its select gives a fee to the
            // first three links only. The links name Ground as CarrierService_ID 7 and name the
            // special services by their insert order, 1 to 4.
            RunTests.Scalar(cs, @"insert into rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) values (9001, 'GEN', 'Generic');
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'GND', 'Ground');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID, ShipmentPackageFlag) values ('Residential', 9001, 'S');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID, ShipmentPackageFlag) values ('Saturday', 9001, 'P');
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID, ShipmentPackageFlag) values ('Signature', 9001, 'P');
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 1);
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 2);
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 3);
                insert into rstSpecialServicesPubRates (CarrierServiceSpecialService_ID, MinimumAmount, MaximumAmount, ChargeType, ChargeFee, ChargeUnit, MinimumCharge, MaximumCharge, CalculationField, EffectiveDate)
                    select CarrierServiceSpecialServiceID, -1, -1, 'P', 2, 1, 1, 10, 'Freight', '1/1/2020' from rstCarrierServicesSpecialServices;
                insert into rstSpecialServices (SpecialServiceName, Carrier_ID, ShipmentPackageFlag) values ('Weekend', 9001, 'P');
                insert into rstCarrierServicesSpecialServices (CarrierService_ID, SpecialService_ID) values (7, 4);
                insert into rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) values (9001, 'XPR', 'Express')");
            return cs;
        }

        [Fact]
        public void ImportExpiresAndReplacesOnlyTheFeesInTheFile()
        {
            string cs = Seed("Fees");
            using (var dialog = new GenericSpecialServiceFees(cs))
            {
                dialog.Show();
                // Every file uses this column order; the import takes NA for a minimum or maximum
                // and a charge type spelled out as a word.
                const string header = "CarrierAbbreviation,ServiceCode,SpecialServiceName,ShipmentPackageFlag,ChargeFee,MinimumCharge,MaximumCharge,ChargeType";
                string file = System.IO.Path.GetTempFileName();

                // Saturday has flag X, so the whole file is refused. After the next import only
                // two fees are expired, which would not hold had Residential been stored here.
                System.IO.File.WriteAllLines(file, new[] { header, "GEN,GND,Residential,S,4.25,NA,NA,Percentage", "GEN,GND,Saturday,X,3,1,2,Percentage" });
                dialog.RateFileSelected(file);
                Ui.Field<RadioButton>(dialog, "FileImport").Checked = true;
                var refused = Ui.Drive(() => Ui.Call(dialog, "Run_Click", null, EventArgs.Empty));
                // Quoted text fields are accepted, and NA stores -1 for Residential's minimum and
                // maximum in place of its 1 and 10.
                System.IO.File.WriteAllLines(file, new[] { header, "\"GEN\",\"GND\",\"Residential\",\"S\",4.25,NA,NA,Percentage", "GEN,GND,Saturday,P,3.50,1,7,Percentage" });
                var imported = Ui.Drive(() => Ui.Call(dialog, "Run_Click", null, EventArgs.Empty));
                // Weekend has no fee yet, so this import adds its first fee without expiring
                // anything.
                System.IO.File.WriteAllLines(file, new[] { header, "GEN,GND,Weekend,P,1.25,NA,NA,Percentage" });
                var firstFee = Ui.Drive(() => Ui.Call(dialog, "Run_Click", null, EventArgs.Empty));

                Assert.Equal("Generic Special Service Fees: Shipment Package Flag is not a valid value. Must be S or P", refused.Single());
                Assert.Equal("Import: Import complete. 2 successfully imported.", imported.Single());
                Func<int, string, object> current = (id, column) => RunTests.Scalar(cs, "select " + column + " from rstSpecialServicesPubRates where ExpirationDate is null and CarrierServiceSpecialService_ID = " + id);
                // Values run ChargeFee, MinimumCharge, MaximumCharge for links 1, 2 and 3;
                // Signature keeps its seeded 2, 1 and 10.
                Assert.Equal(new object[] { 4.25m, -1m, -1m, 3.5m, 1m, 7m, 2m, 1m, 10m },
                    new[] { 1, 2, 3 }.SelectMany(id => new[] { "ChargeFee", "MinimumCharge", "MaximumCharge" }.Select(c => current(id, c))));
                // Only the old Residential and Saturday rows are expired.
                Assert.Equal(2, RunTests.Scalar(cs, "select count(1) from rstSpecialServicesPubRates where ExpirationDate is not null"));
                Assert.Equal("Import: Import complete. 1 successfully imported.", firstFee.Single());
                Assert.Equal(1.25m, current(4, "ChargeFee"));

                // Weekend becomes a flat fee, so the export must write its charge type as Flat
                // Fee.
                RunTests.Scalar(cs, "update rstSpecialServicesPubRates set ChargeType = 'F' where CarrierServiceSpecialService_ID = 4");
                Func<object[]> openFees = () => new[] { 1, 2, 3, 4 }.SelectMany(id => new[] { "ChargeType", "ChargeFee", "MinimumCharge", "MaximumCharge" }.Select(c => current(id, c))).ToArray();
                object[] beforeRoundTrip = openFees();
                // Index 2 is the FileFormatAndData export, which writes the fee with four decimals
                // and -1 limits as NA.
                var exported = ItemImportTests.Exports(dialog, "GenericSpecialServiceFees", "GenericSpecialServiceFees")[2];
                // Re-importing all four open fees expires each one and adds an equal row, which
                // brings the expired count from 2 to 6.
                var reimported = ItemImportTests.Run(dialog, "FileImport", LoaderTests.File(exported));

                Assert.Equal("Import: Import complete. 4 successfully imported.", reimported.Single());
                Assert.Contains("\"GEN\",\"GND\",\"Weekend\",\"P\",1.2500,\"NA\",\"NA\",\"Flat Fee\"", exported);
                Assert.Equal(beforeRoundTrip, openFees());
                Assert.Equal(6, RunTests.Scalar(cs, "select count(1) from rstSpecialServicesPubRates where ExpirationDate is not null"));
            }
        }
    
        /// <summary>
        /// Reads the editor's list as the texts of the third to fifth columns, which the assertions
        /// treat as fee, minimum and maximum with two decimals.
        /// </summary>
        static string[] Shown(string cs)
        {
            using (var editor = new GenericSpecialServiceFeeEditor(cs))
            {
                editor.Show();
                return Ui.Field<ListView>(editor, "CurrentAndFutureDataListView").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text + "/" + i.SubItems[3].Text + "/" + i.SubItems[4].Text).ToArray();
            }
        }

        static string[] Edit(string cs, int row, string fee)
        {
            using (var editor = new GenericSpecialServiceFeeEditor(cs))
            {
                editor.Show();
                Ui.Field<ListView>(editor, "CurrentAndFutureDataListView").Items[row].Selected = true;
                // Handlers run in order: the child form gets the fee and is saved, then the
                // confirmation box is answered Yes. The returned messages hold the confirmation
                // prompt second.
                return Ui.Drive(() => Ui.Call(editor, "CurrentAndFutureDataListView_DoubleClick", null, EventArgs.Empty),
                    child => { Ui.Field<TextBox>(child, "ChargeFee").Text = fee; Ui.Click(child, "Save"); },
                    box => Ui.Click(box, "Yes")).ToArray();
            }
        }

        [Fact]
        public void EditorExpiresACurrentFeeAndUpdatesAFutureFeeInPlace()
        {
            string cs = Seed("Editor");
            // Adds a future fee for link 1 starting 1/1/2099, so the editor lists a current row
            // and a future row.
            RunTests.Scalar(cs, @"insert into rstSpecialServicesPubRates (CarrierServiceSpecialService_ID, MinimumAmount, MaximumAmount, ChargeType, ChargeFee, ChargeUnit, MinimumCharge, MaximumCharge, CalculationField, EffectiveDate, ExpirationDate)
                values (1, -1, -1, 'P', 3, 1, 1, 10, 'Freight', '1/1/2099', null)");
            string[] before = Shown(cs);

            // Editing the current row expires it and adds a new current row while the future 3.00
            // row stays; the list is compared sorted below because its order is not checked.
            var current = Edit(cs, 0, "7.5");
            string[] afterCurrent = Shown(cs);
            // Only one row of link 1 ends expired out of three, so this edit and the next update
            // an existing row in place instead of adding one.
            Edit(cs, 0, "8.25");
            string[] afterFuture = Shown(cs);
            // The fee text with a dollar sign and a thousands separator is stored as 1234.00.
            Edit(cs, 0, "$1,234");
            string[] emptyFees, noSpecialServices;
            using (var editor = new GenericSpecialServiceFeeEditor(cs))
            {
                editor.Show();
                // Index 3 selects the fourth special service, Weekend, which has no fee here, so
                // the list must be empty.
                Ui.Field<ComboBox>(editor, "SpecialServicesList").SelectedIndex = 3;
                emptyFees = Ui.Field<ListView>(editor, "CurrentAndFutureDataListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                // Index 1 is Express, which has no special services, so the list then holds only
                // the placeholder text.
                Ui.Field<ComboBox>(editor, "ServicesList").SelectedIndex = 1;
                noSpecialServices = Ui.Field<ComboBox>(editor, "SpecialServicesList").Items.Cast<object>().Select(i => i.ToString()).ToArray();
            }

            Assert.Equal(new[] { "2.00/1.00/10.00", "3.00/1.00/10.00" }, before);
            Assert.Equal("Apply Changes: Apply changes and update special service values?", current[1]);
            Assert.Equal(new[] { "3.00/1.00/10.00", "7.50/1.00/10.00" }, afterCurrent.OrderBy(x => x));
            Assert.Contains("8.25/1.00/10.00", afterFuture);
            Assert.Contains("1234.00/1.00/10.00", Shown(cs));
            Assert.Empty(emptyFees);
            Assert.Equal(new[] { "No special services for this service." }, noSpecialServices);
            Assert.Equal(1, RunTests.Scalar(cs, "select count(1) from rstSpecialServicesPubRates where CarrierServiceSpecialService_ID = 1 and ExpirationDate is not null"));
            Assert.Equal(3, RunTests.Scalar(cs, "select count(1) from rstSpecialServicesPubRates where CarrierServiceSpecialService_ID = 1"));
        }
    }
}
