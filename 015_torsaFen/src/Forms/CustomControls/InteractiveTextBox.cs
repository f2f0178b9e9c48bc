/*
 * Value control that shows either an action button or a numeric text box between a decrease button
 * on the left and increase and optional reset buttons on the right. Clicking the action button or
 * stepping switches to the text box through IsInputActive, and leaving the control switches back.
 * Stepping parses the text, refuses the step unless the new value lies in one of the allowed
 * ranges, wraps degree values by one turn, writes the result and then fires the matching event.
 * ValidateInput is the shared gate: it accepts the literal "NaN" or numbers inside a range, colors
 * the text box, and each of the four events is raised only while the text passes it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace torsaFen.Forms.CustomControls
{

    public sealed partial class InteractiveTextBox : UserControl
    {
        /// <summary>
        /// Bounds are inclusive. A value is allowed when it lies in any range of the list, so
        /// several ranges can describe a set with gaps.
        /// </summary>
        public struct Range
        {
            public float minValue;
            public float maxValue;
        }

        private float _increment = 5.0f;
        /// <summary>
        /// NaN means no default, and reset then writes the text "NaN", which ValidateInput accepts.
        /// </summary>
        public float DefaultValue = float.NaN;

        /// <summary>
        /// SwitchIcons assigns these to the reset button. Because they are public fields, callers
        /// can replace them before switching.
        /// </summary>
        public System.Drawing.Image resetImageBlack = Properties.Resources.reset_b;
        public System.Drawing.Image resetImageWhite = Properties.Resources.reset;

        private bool _isInputActive;
        /// <summary>
        /// Set at the end of the constructor to one range covering all floats. An empty list makes
        /// every number invalid, so only "NaN" then passes.
        /// </summary>
        private List<Range> _allowedRange;
        private bool _isDegreesValue;
        private bool _useResetFunction;

        public void SetAllowedRange(List<Range> range)
        {
            // When a different list is passed, the old list is emptied in place, so a list
            // obtained earlier from GetAllowedRange becomes empty. Passing the same list keeps its
            // contents. Clear needs the current list to exist, which the constructor provides.
            if (!ReferenceEquals(_allowedRange, range))
            {
                _allowedRange.Clear();
            }
            _allowedRange = range;
        }

        public List<Range> GetAllowedRange()
        {
            return _allowedRange;
        }

        public bool IsInputActive
        {
            get => _isInputActive;
            set
            {
                // ToggleAction runs only on a real change, so setting the same value again doesn't
                // refocus the text box.
                if (_isInputActive != value)
                {
                    _isInputActive = value;
                    ToggleAction();
                }
            }
        }

        public bool IsDegreesValue
        {
            get => _isDegreesValue;
            set => _isDegreesValue = value;
        }

        public string ActionText
        {
            get => BTN_Action.Text;
            set => BTN_Action.Text = value;
        }

        public float Increment
        {
            set => _increment = value;
            get => _increment;
        }

        public string Value
        {
            get => TB_ValueInput.Text;

            set
            {
                // A rejected value leaves the text unchanged, but ValidateInput has already
                // colored the box for it. Setting "500" with range 0..360 turns the box red even
                // though it still holds the old text.
                if (ValidateInput(value))
                {
                    TB_ValueInput.Text = value;
                }
            }
        }

        /// <summary>
        /// When true, the built-in reset handler returns at once. Other Click handlers attached to
        /// the public reset button still run.
        /// </summary>
        public bool SuppressDefaultResetBehavior { get; set; }

        public bool UseResetFunction
        {
            get => _useResetFunction;
            set
            {
                if (_useResetFunction != value)
                {
                    _useResetFunction = value;
                    // UpdateLayout reads this visibility on the next paint and gives the reset
                    // button's width to, or takes it from, the middle area.
                    BTN_ResetValue.Visible = _useResetFunction;
                }
            }
        }

        public event EventHandler OnValueChanged;

        /// <summary>
        /// Called here from the Enter key, reset and TriggerValueChanged. The event is raised only
        /// while the current text validates.
        /// </summary>
        internal void onValueChanged(EventArgs e)
        {
            EventHandler handler;
            if (ValidateInput(TB_ValueInput.Text))
            {
                handler = OnValueChanged;
                handler?.Invoke(this, e);
            }
        }

        public void TriggerValueChanged()
        {
            onValueChanged(EventArgs.Empty);
        }

        public event EventHandler OnMainButtonClicked;

        private void onMainButtonClicked(EventArgs e)
        {
            EventHandler handler;
            if (ValidateInput(TB_ValueInput.Text))
            {
                handler = OnMainButtonClicked;
                handler?.Invoke(this, e);
            }
        }

        public event EventHandler OnIncreaseClicked;

        private void onIncreaseClicked(EventArgs e)
        {
            EventHandler handler;
            if (ValidateInput(TB_ValueInput.Text))
            {
                handler = OnIncreaseClicked;
                handler?.Invoke(this, e);
            }
        }

        public event EventHandler OnDecreaseClicked;

        private void onDecreaseClicked(EventArgs e)
        {
            EventHandler handler;
            if (ValidateInput(TB_ValueInput.Text))
            {
                handler = OnDecreaseClicked;
                handler?.Invoke(this, e);
            }
        }

        public InteractiveTextBox()
        {
            InitializeComponent();
            HookEvents();
            ToggleAction();
            // The list is null until this line. InitializeComponent sets the text before the
            // TextChanged hook exists, so no validation runs earlier.
            _allowedRange = new List<Range>() { new Range() { minValue = float.MinValue, maxValue = float.MaxValue } };
        }

        private void HookEvents()
        {
            // Layout is recomputed on every paint, so a size change takes effect when the control
            // next repaints.
            Paint += (sender, e) => UpdateLayout();
            BTN_Action.Click += (sender, e) =>
            {
                // The text box is shown first. The main event is still raised only if the current
                // text validates.
                IsInputActive = true;
                //invoke main action event
                onMainButtonClicked(EventArgs.Empty);
            };
            Leave += (sender, e) => IsInputActive = false;
            // Typing only recolors the box. OnValueChanged waits for Enter.
            TB_ValueInput.TextChanged += (sender, e) => ValidateInput(TB_ValueInput.Text);

            TB_ValueInput.KeyPress += InputField_KeyPress;

            BTN_DecreaseValue.Click += (sender, e) => DecreaseValue();

            BTN_IncreaseValue.Click += (sender, e) => IncreaseValue();

            BTN_ResetValue.Click += (sender, e) =>
            {
                if (SuppressDefaultResetBehavior)
                {
                    return;
                }

                // The default is written as invariant text, the same as stepping, so no comma
                // appears here.
                TB_ValueInput.Text = float.IsNaN(DefaultValue) ? "NaN" : DefaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                onValueChanged(EventArgs.Empty);
            };
        }

        private void UpdateLayout()
        {
            // Each side button is a square of the control's height. Example: Width 226, Height 28
            // and a hidden reset button leave 226 - 28 - 28 = 170 for the action button and text
            // box. A visible reset button leaves 142. A 21-high text box gets y = (28 - 21) * 0.5
            // = 3.5, truncated to 3.
            BTN_DecreaseValue.Width = Height;
            BTN_IncreaseValue.Width = Height;
            BTN_ResetValue.Width = Height;
            var resetBTNwidth = BTN_ResetValue.Visible ? BTN_ResetValue.Width : 0;
            BTN_Action.Location = new System.Drawing.Point(BTN_DecreaseValue.Width, 0);
            BTN_Action.Size = new System.Drawing.Size(Width - BTN_DecreaseValue.Width - BTN_IncreaseValue.Width - resetBTNwidth, Height);
            TB_ValueInput.Size = new System.Drawing.Size(Width - BTN_DecreaseValue.Width - BTN_IncreaseValue.Width - resetBTNwidth, Height);
            var y_to_center = (int)((Height - TB_ValueInput.Height) * 0.5f);
            TB_ValueInput.Location = new System.Drawing.Point(BTN_DecreaseValue.Width, y_to_center);         
        }

        public void SwitchIcons(bool isDayMode = false)
        {
            // Day mode takes the _b plus and minus images and the black reset image.
            if (isDayMode)
            {
                BTN_IncreaseValue.BackgroundImage = Properties.Resources.plus_b;
                BTN_DecreaseValue.BackgroundImage = Properties.Resources.minus_b;
                BTN_ResetValue.BackgroundImage = resetImageBlack;
            }
            else
            {
                BTN_IncreaseValue.BackgroundImage = Properties.Resources.plus;
                BTN_DecreaseValue.BackgroundImage = Properties.Resources.minus;
                BTN_ResetValue.BackgroundImage = resetImageWhite;
        }
    }

        private void ToggleAction()
        {
            // Exactly one of the action button and the text box is visible. Focusing the text box
            // lets typing start at once.
            BTN_Action.Visible = !_isInputActive;
            TB_ValueInput.Visible = _isInputActive;
            if (TB_ValueInput.Visible)
            {
                TB_ValueInput.Focus();
            }
        }

        private void DecreaseValue()
        {
            try
            {
                // Unlike ValidateInput, commas are not turned into dots here, and unparsable text
                // leaves 0. The text "NaN" parses to NaN, which fails every range comparison, so
                // stepping from a reset NaN state does nothing.
                float.TryParse(TB_ValueInput.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var newValue);
                
                // The range is tested on the stepped value before wrapping. With range 0..360 and
                // increment 5, decreasing from 2 tests -3 and is refused. With the default range,
                // -3 passes and wraps to 357.
                if (!isValueInRange(newValue - _increment))
                {
                    return;
                }

                newValue -= _increment;

                if (_isDegreesValue && newValue < 0)
                {
                    newValue = 360 + newValue;
                }

                // The text is written before the event so handlers read the new value. Setting it
                // also raises TextChanged, which recolors the box.
                TB_ValueInput.Text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                onDecreaseClicked(EventArgs.Empty);
                IsInputActive = true;
            }
            catch (Exception ex)
            {
                MainView.log.Error("InteractiveTextBox: Decrease Action", ex);
            }
        }

        /// <summary>
        /// Bounds are inclusive and the first matching range ends the search. An empty list returns
        /// false.
        /// </summary>
        private bool isValueInRange(float value)
        {
            bool ret = false;
            foreach(var item in _allowedRange)
            {
                if(value >= item.minValue && value <= item.maxValue)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private void IncreaseValue()
        {
            try
            {
                float.TryParse(TB_ValueInput.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var newValue);
                if (!isValueInRange(newValue + _increment))
                {
                    return;
                }
                newValue += _increment;

                // Example: 358 + 5 = 363 becomes 3. One turn is subtracted, once.
                if (_isDegreesValue && newValue >= 360)
                {
                    newValue = -360 + newValue;
                }
                
                TB_ValueInput.Text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                onIncreaseClicked(EventArgs.Empty);
                IsInputActive = true;
            }
            catch (Exception ex)
            {
                MainView.log.Error("InteractiveTextBox: Increase Action", ex);
            }
        }

        private bool RegexCheck(string value)
        {
            var ret = false;
            // Counts characters other than digits, commas, dots and minus signs. After commas
            // become dots, a split into more than two parts means more than one separator.
            var nonNumericSignsCount = Regex.Matches(value, @"[^0-9,.,.-]").Count;
            value = value.Replace(",", ".");
            var dotOccurances = value.Split('.').Length;

            if (nonNumericSignsCount == 0 && dotOccurances <= 2)
            {
                ret = true;
            }

            return ret;
        }

        private bool ValidateInput(string value)
        {
            // Only the exact three-character text "NaN" qualifies, and it passes without
            // recoloring.
            if (value.Contains("NaN") && value.Length == 3)
            {
                return true;
            }

            if(!RegexCheck(value))
            {
                return false;
            }

            // Empty or lone "-" text passes RegexCheck and parses as 0, so it is judged as 0
            // against the ranges.
            float.TryParse(value.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var newValue);

            var allowedRangeTests = 0;
            foreach (var range in _allowedRange)
            {
                if (newValue >= range.minValue && newValue <= range.maxValue) allowedRangeTests++;
            }

            // Coloring happens only past RegexCheck. Text rejected there keeps the previous
            // colors.
            if (allowedRangeTests == 0)
            {
                TB_ValueInput.BackColor = System.Drawing.Color.Red;
                TB_ValueInput.ForeColor = System.Drawing.Color.White;
                return false;
            }
            TB_ValueInput.BackColor = System.Drawing.Color.White;
            TB_ValueInput.ForeColor = System.Drawing.Color.Black;
            
            return true;
        }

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

            // trigger value changed event
            if (e.KeyChar == (char)Keys.Return)
            {
                onValueChanged(EventArgs.Empty);
                e.Handled = true;
            }
        }
    }
}
