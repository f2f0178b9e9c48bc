/*
 * Numeric entry control made of a text field between a minus and a plus button. The buttons read
 * the current text (commas as dots, unparsable text as 0), step it by the increment, clamp it and
 * write it back in invariant form. Writing Text raises the field's TextChanged, so a typed or
 * stepped change ends in textBox1_TextChanged. That handler checks the characters, colors the
 * field red outside MinValue..MaxValue, forces negatives to 0 when OnlyPositive is set, and raises
 * OnValueChanged. KeyPress filtering limits what can be typed, while the Value property reads and
 * writes the text with no checks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace torsaFen.Forms.CustomControls
{
    internal partial class CustomTextBox : UserControl
    {
        /// <summary>
        /// Step used by both buttons. The bounds below default to the float limits held as doubles,
        /// so with no bounds set the float range is what clamping and coloring use.
        /// </summary>
        private double _increment = 5.0;

        private double _maxValue = float.MaxValue;

        private double _minValue = float.MinValue;

        private bool _onlyPositive = true;

        public CustomTextBox()
        {
            InitializeComponent();
        }

        [Description("Increment")]
        [Category("Data")]
        public double Increment
        {
            set { _increment = value; }
            get => _increment;
        }


        [Description("MinValue")]
        [Category("Data")]
        public double MinValue
        {
            set { _minValue = value; }
            get => _minValue;
        }

        [Description("MaxValue")]
        [Category("Data")]
        public double MaxValue
        {
            set { _maxValue = value; }
            get => _maxValue;
        }

        [Description("OnlyPositive")]
        [Category("Data")]
        public bool OnlyPositive
        {
            set { _onlyPositive = value; }
            get => _onlyPositive;
        }

        [Description("Value")]
        [Category("Data")]
        public string Value
        {
            get => InputField.Text;
            set => InputField.Text = value;
        }

        public event EventHandler OnValueChanged;

        private void BTN_Increase_Click(object sender, EventArgs e)
        {
            try
            {
                // TryParse leaves newValue at 0 when the text can't be parsed, so stepping from
                // empty or "-" text starts at 0. Only the upper bound applies here. Example:
                // "12,5" with increment 5 becomes 12.5 + 5 = 17.5, written as "17.5".
                double.TryParse(InputField.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var newValue);
                newValue += _increment;
                if (newValue > _maxValue)
                {
                    newValue = _maxValue;
                }
                InputField.Text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                MainView.log.Error("CustomTextBox Increase action: ", ex);
            }
        }

        private void BTN_Decrease_Click(object sender, EventArgs e)
        {
            try
            {
                double.TryParse(InputField.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var newValue);
                newValue -= _increment;
                // MinValue is applied first, then OnlyPositive overrides it: with text "3",
                // increment 5 and OnlyPositive true, 3 - 5 = -2 becomes 0 even when MinValue is
                // below 0.
                if (newValue < _minValue)
                {
                    newValue = _minValue;
                }
                if (_onlyPositive && newValue < 0)
                {
                    newValue = 0;
                }
                InputField.Text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                MainView.log.Error("CustomTextBox Decrease action: ", ex);
            }
        }

        private bool ValidateInput(string value)
        {
            var ret = false;
            // Accepts text made only of digits, commas, dots and minus signs, with at most one
            // separator once commas count as dots. "1,5" passes, while "1,5.2" splits into three
            // parts and fails. Empty text passes and later parses as 0. The position of a minus
            // sign is not checked here.
            var nonNumericSignsCount = System.Text.RegularExpressions.Regex.Matches(value, @"[^0-9,.,.-]").Count;
            value = value.Replace(",", ".");
            var dotOccurances = value.Split('.').Length;

            if (nonNumericSignsCount == 0 && dotOccurances <= 2)
            {
                ret = true;
            }
            
            return ret;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Text that fails the check leaves the colors as they were and raises no event.
            if (!ValidateInput(InputField.Text))
            {
                return;
            }

            // Parsed as float while the bounds are doubles, and accepted but unparsable text such
            // as "" or "-" becomes 0. Out-of-range values are only colored red, not corrected, and
            // the event below still fires.
            float.TryParse(InputField.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value);
            if (value > _maxValue || value < _minValue)
            {
                InputField.BackColor = System.Drawing.Color.Red;
                InputField.ForeColor = System.Drawing.Color.White;
            }
            else
            {
                InputField.BackColor = System.Drawing.Color.White;
                InputField.ForeColor = System.Drawing.Color.Black;
            }

            if (_onlyPositive && value < 0)
            {
                value = 0;
                // Setting Text here re-enters this handler with "0" before this call finishes, so
                // subscribers get OnValueChanged from the nested call and again from this one.
                InputField.Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            
            OnValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only typed characters are filtered. Pasted text and the Value setter don't pass through
        /// here, and that is how commas reach the text. Control keys such as Backspace pass the
        /// first test. A minus is refused when one is already present or the caret is not at
        /// position 0.
        /// </summary>
        private void InputField_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Allow only numbers, one dot sign and one minus sign
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != '-')
            {
                e.Handled = true;
            }
            // only allow one decimal point
            if (e.KeyChar == '.'
                && (sender as TextBox).Text.IndexOf('.') > -1)
            {
                e.Handled = true;
            }
            // only allow one minus sign
            if (e.KeyChar == '-'
                && (sender as TextBox).Text.IndexOf('-') > -1)
            {
                e.Handled = true;
            }
            // only allow minus sign at the beggining of the value
            if (e.KeyChar == '-'
                && (sender as TextBox).SelectionStart != 0)
            {
                e.Handled = true;
            }
        }

        private void InputField_MouseClick(object sender, MouseEventArgs e)
        {
            (sender as TextBox).Focus();
        }
    }
}
