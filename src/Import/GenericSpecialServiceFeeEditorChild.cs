using System;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	public partial class GenericSpecialServiceFeeEditorChild : ImportForm
	{
        string incomingChargeTypeCode = "";

        public GenericSpecialServiceFeeEditorChild(SpecialServiceFeeEditData specialServiceFeeData, string connectionString)
            : base(connectionString)
        {
            InitializeComponent();

            // Set up the drop-down with charge types
            ChargeTypeList.DisplayMember = "Text";
            ChargeTypeList.ValueMember = "Value";
            var chargeTypes = new[] {
                new { Text = "Flat Fee", Value = "F" },
                new { Text = "Percentage", Value = "P" },
                new { Text = "Per Hundred", Value = "H" },
                new { Text = "Alternate Minimum", Value = "A" }
            };
            // Binding selects the first item ("F") and raises SelectedIndexChanged while
            // incomingChargeTypeCode is still empty; formIsLoaded being false stops that from
            // enabling Save.
            ChargeTypeList.DataSource = chargeTypes;

            CarrierAbbreviation.Text = specialServiceFeeData.CarrierAbbreviation;
            ServiceCode.Text = specialServiceFeeData.ServiceCode;
            SpecialServiceName.Text = specialServiceFeeData.SpecialServiceName;
            AppliesTo.Text = specialServiceFeeData.ShipmentPackageFlag;
            // Lots of legacies have fee as "Flat" or "Flat Fee" or "Percentage" or "Alternate Minimum", but codes are F, P, or A
            incomingChargeTypeCode = GenericSpecialServiceFeeEditorHelper.GetChargeTypeCode(specialServiceFeeData.ChargeType);
            ChargeTypeList.SelectedValue = incomingChargeTypeCode;
            // Each of these assignments raises TextChanged, so loaded values pass through
            // ValidateText and may be reformatted, e.g. "007" shows as "7".
            ChargeFee.Text = specialServiceFeeData.ChargeFee;
            MinimumCharge.Text = specialServiceFeeData.MinimumCharge;
            MaximumCharge.Text = specialServiceFeeData.MaximumCharge;
            EffectiveDate.Text = specialServiceFeeData.EffectiveDate;
            ExpirationDate.Text = specialServiceFeeData.ExpirationDate;

            if (specialServiceFeeData.ChargeType == "Flat Fee")
            {
                MinimumCharge.Visible = false;
                MaximumCharge.Visible = false;
                label7.Visible = false;
                label8.Visible = false;
            }

            // Must stay last, or the events raised above would enable Save and relabel Close
            // before any user edit.
            formIsLoaded = true;
        }

        private void ChargeFee_TextChanged(object sender, EventArgs e)
        {
            ValidateText(ChargeFee);
            AlterFormIfNeeded();
        }

        private void MinimumCharge_TextChanged(object sender, EventArgs e)
        {
            ValidateText(MinimumCharge);
            AlterFormIfNeeded();
        }

        private void MaximumCharge_TextChanged(object sender, EventArgs e)
        {
            ValidateText(MaximumCharge);
            AlterFormIfNeeded();
        }

        private void Save_Click(object sender, EventArgs e)
        {
            var msg = FormatPromptMessage();
            if (MessageBoxLauncher.Show(this, msg, "Apply Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                var helper = new GenericSpecialServiceFeeEditorHelper(connectionString);
                // EffectiveDate is a hidden label holding the loaded date text, parsed with the
                // current culture against local time. A future date schedules the change without
                // the expiration date; otherwise it is applied now.
                if (Convert.ToDateTime(EffectiveDate.Text) > DateTime.Now)
                {
                    // No selection falls back to the flat fee code.
                    helper.UpdateCharges(CarrierAbbreviation.Text, ServiceCode.Text, SpecialServiceName.Text, ChargeTypeList.SelectedValue as string ?? "F",
                        ChargeFee.Text, MinimumCharge.Text, MaximumCharge.Text, EffectiveDate.Text);
                }
                else
                {
                    helper.ApplyCharges(CarrierAbbreviation.Text, ServiceCode.Text, SpecialServiceName.Text, ChargeTypeList.SelectedValue as string ?? "F",
                        ChargeFee.Text, MinimumCharge.Text, MaximumCharge.Text, EffectiveDate.Text, ExpirationDate.Text);
                }
            }
            // No and Cancel both close without saving, as does Yes after saving.
            Close();
        }

        private string FormatPromptMessage()
        {
            // Theoretically, the selection can have changed in the Charge Type right before saving, which means an ApplyCharges for the
            // original selected Charge Type (a Flat Fee).  In this case, we want to notify what is being saved does not match the original charge type.
            if ((string)ChargeTypeList.SelectedValue != incomingChargeTypeCode)
            {
                string originalChargeTypeString = GenericSpecialServiceFeeEditorHelper.GetChargeTypeDescription(incomingChargeTypeCode);
                string currentChargeTypeString = GenericSpecialServiceFeeEditorHelper.GetChargeTypeDescription((string)ChargeTypeList.SelectedValue);
                return $"Charge Type changed from {originalChargeTypeString} to {currentChargeTypeString}{Environment.NewLine}{Environment.NewLine}Apply changes and update special service values?";
            }
            return "Apply changes and update special service values?";
        }

        private void CloseCancelForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Set while ValidateText writes back to the box, because that write raises TextChanged
        /// again.
        /// </summary>
        bool textBoxChanging = false;

        // Ensure we are always valid!!
        void ValidateText(TextBox box)
        {
            if (textBoxChanging) return;
            textBoxChanging = true; // Prevent re-triggering this method with the change of value

            string incomingText = box.Text;
            // Empty text and "-1" are left as typed, so a box can be cleared; "-1" is the only
            // negative value that survives.
            if (incomingText == "")
            {
                textBoxChanging = false;
                return;
            }

            // Many carriers use -1 to denote "no value"
            if (incomingText == "-1")
            {
                textBoxChanging = false;
                return;
            }

            string formattedText = ""; // As we check each character, strip out everything other than digits and one decimal point
            decimal result;
            bool decimalPointFound = false;
            bool negativeSignFound = false;
            int cursorPosition = box.SelectionStart;
            // Kept: the first '.', a '-' only at the start, after a leading '-' only a '1' at
            // index 1, and digits. Examples: "1.2.3" -> "1.23", "-12" -> "-1", "-5" -> "-".
            for (int pos = 0; pos < incomingText.Length; pos++)
            {
                bool hidingCharacter = false;
                char ch = incomingText[pos];
                if (ch == '.')
                    if (decimalPointFound)
                        hidingCharacter = true;
                    else decimalPointFound = true;
                else if (ch == '-')
                {
                    if (pos > 0)
                        hidingCharacter = true;
                    else
                        negativeSignFound = true;
                }
                else if (negativeSignFound && ch != '1')
                    hidingCharacter = true;
                else if (negativeSignFound && pos > 1)
                    hidingCharacter = true;
                else if ((ch < '0') || (ch > '9'))
                    hidingCharacter = true;
                else if (pos > 2) // Process at three digits or more
                {
                    // Parses the text kept so far with this digit; a failed parse or a value over
                    // 922337203685477.5807 (long.MaxValue / 10000) drops this digit.
                    if (!decimal.TryParse(formattedText + ch, out result))
                        hidingCharacter = true;
                    // Greater than current max?
                    if (result > 922337203685477.5807m)
                        hidingCharacter = true;
                }

                // Each dropped character before the caret moves it back one: "1.2.3" with the
                // caret at 4 becomes "1.23" with the caret at 3.
                if (!hidingCharacter)
                    formattedText += ch.ToString();
                else if (pos < cursorPosition) // If char is being deleted, move the cursor back
                    cursorPosition--;
            }

            // Remove preceding zeroes if any, but skip the first digit in case we still
            // have a leading zero followed by a decimal.
            while ((formattedText.Length >= 2) && (formattedText[0] == '0'))
            {
                // "0.5" keeps its zero; "00.5" -> "0.5".
                if (formattedText[1] == '.') break;
                formattedText = formattedText.Substring(1);
                if (cursorPosition > 0 && cursorPosition < 2)
                    cursorPosition--;
            }
            // Check bounds
            if (cursorPosition > formattedText.Length) cursorPosition = formattedText.Length;
            box.Text = formattedText;
            box.SelectionStart = cursorPosition;
            textBoxChanging = false;
        }

        bool formIsLoaded = false;

        void AlterFormIfNeeded()
        {
            if (formIsLoaded)
            {
                // Any edit after load turns Close into Cancel (Alt+C) and enables Save; nothing
                // here turns them back.
                CloseCancelForm.Text = "&Cancel";
                Save.Enabled = true;
            }
        }

        private void ChargeTypeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "F" hides the Minimum/Maximum boxes and their captions label7/label8; the boxes keep
            // their text and are still passed on save.
            if ((string)ChargeTypeList.SelectedValue == "F")
            {
                MinimumCharge.Visible = false;
                MaximumCharge.Visible = false;
                label7.Visible = false;
                label8.Visible = false;
            }
            else
            {
                MinimumCharge.Visible = true;
                MaximumCharge.Visible = true;
                label7.Visible = true;
                label8.Visible = true;
            }

            // Do not alter the form if its the first time, i.e. we are just changing the fee type to the current type from the database
            if ((string)ChargeTypeList.SelectedValue != incomingChargeTypeCode)
                AlterFormIfNeeded();
        }
    }
}
