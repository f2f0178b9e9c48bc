/*
 * Labelled numeric entry row for mission parameters: a DarkLabel on the left and a CustomTextBox
 * on the right, with the number kept as a double in _value. The range, step and positive-only
 * settings are stored in fields and forwarded to the text box, at build time and whenever a
 * property changes later. User edits flow back from the text box's text, are parsed into _value
 * and raise OnValueChanged. Setting Value in code writes to the text box the other way, formatted
 * with the invariant culture. Callers attach a menu to the label through LabelContextMenu, as the
 * altitude row does.
 */
using DarkUI.Controls;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowTextBox : UserControl
    {
        // Atributes
        private string _labelText;
        private double _value;
        private double _minValue;
        private double _maxValue;
        private double _increment;
        private bool _onlyPositive;
        private bool _showChevronIcon;

        // Events
        public event EventHandler OnValueChanged;

        /// <summary>
        /// Raises OnValueChanged with this row as sender; nothing runs when no handler is attached.
        /// </summary>
        protected virtual void onValueChanged(EventArgs e)
        {
            EventHandler handler = this.OnValueChanged;
            if (handler != null) handler(this, e);
        }

        // Controls
        private CustomTextBox inputTextBox;
        private DarkLabel inputLabel;

        // LabelContextMenu: Sets Context Menu
        public ContextMenu LabelContextMenu
        {
            set
            {
                // Set-only. Attaching a different menu also replaces the font with an underlined
                // copy of the current one and shows a hand cursor, so the label reads as
                // clickable.
                if (this.inputLabel.ContextMenu != value)
                {
                    this.inputLabel.ContextMenu = value;
                    this.inputLabel.Font = new System.Drawing.Font(this.inputLabel.Font, System.Drawing.FontStyle.Underline);
                    this.inputLabel.Cursor = Cursors.Hand;
                }
            }
        }

        // LabelText: Property for _labelText
        public string LabelText
        {
            get { return this._labelText; }
            set
            {
                if (this._labelText != value)
                {
                    this._labelText = value;
                    this.inputLabel.Text = _labelText;
                }
            }
        }

        // Value: Property for _value
        public double Value
        {
            get { return this._value; }
            set
            {
                // The comparison is exact, so assigning the current value neither rewrites the
                // text nor reaches the text box.
                if (this._value != value)
                {
                    this._value = value;
                    if (this.inputTextBox != null)
                    {
                        // The invariant culture always writes a dot as the decimal mark; 12.5
                        // becomes "12.5" whatever the machine's regional settings.
                        this.inputTextBox.Value = _value.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        // MinValue: Property for _minValue
        public double MinValue
        {
            get { return this._minValue; }
            set
            {
                // Each range and step setter stores the field, then forwards the new number to the
                // text box so the control and the stored setting match.
                if (this._minValue != value)
                {
                    this._minValue = value;
                    if (this.inputTextBox != null)
                    {
                        this.inputTextBox.MinValue = _minValue;
                    }
                }
            }
        }

        // MaxValue: Property for _maxValue
        public double MaxValue
        {
            get { return this._maxValue; }
            set
            {
                if (this._maxValue != value)
                {
                    this._maxValue = value;
                    if (this.inputTextBox != null)
                    {
                        this.inputTextBox.MaxValue = _maxValue;
                    }
                }
            }
        }

        // Increment: Property for _increment
        public double Increment
        {
            get { return this._increment; }
            set
            {
                // Same store-then-forward rule for the step used by the text box.
                if (this._increment != value)
                {
                    this._increment = value;
                    if (this.inputTextBox != null)
                    {
                        this.inputTextBox.Increment = _increment;
                    }
                }
            }
        }

        // OnlyPositive: Property for _onlyPositive
        public bool OnlyPositive
        {
            get { return this._onlyPositive; }
            set
            {
                // Same store-then-forward rule for the positive-only flag.
                if (this._onlyPositive != value)
                {
                    this._onlyPositive = value;
                    if (this.inputTextBox != null)
                    {
                        this.inputTextBox.OnlyPositive = _onlyPositive;
                    }
                }
            }
        }

        /// <summary>
        /// Integer overload. Each int is widened to double, so both constructors end with the same
        /// fields and interface; the default step here is 1.
        /// </summary>
        public SingleRowTextBox(string labelText, int value, int minValue, int maxValue, int increment = 1, bool onlyPositive = false)
        {
            InitializeComponent();

            _labelText = labelText;
            _value = value;
            _minValue = minValue;
            _maxValue = maxValue;
            _increment = increment;
            _onlyPositive = onlyPositive;

            BuildInterface();
        }

        /// <summary>
        /// Double overload. The altitude row uses it with float limits, which widen to double
        /// without loss.
        /// </summary>
        public SingleRowTextBox(string labelText, double value, double minValue, double maxValue, double increment = 1.0, bool onlyPositive = false)
        {
            InitializeComponent();

            _labelText = labelText;
            _value = value;
            _minValue = minValue;
            _maxValue = maxValue;
            _increment = increment;
            _onlyPositive = onlyPositive;

            BuildInterface();
        }

        private void BuildInterface()
        {
            if (Controls.Count != 0)
            {
                Controls.Clear();
            }

            // 270 is only the starting width; top docking then stretches the row to its parent's
            // width.
            Width = 270; // Default width
            Dock = DockStyle.Top;

            var parentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 27,
                Padding = new Padding(3)
            };

            // AutoSize with left docking keeps the label only as wide as its text; the dock
            // overrides the Location.
            inputLabel = new DarkLabel()
            {
                Text = _labelText,
                AutoSize = true,
                Location = new System.Drawing.Point(6, 7),
                Dock = DockStyle.Left,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(3)
            };

            parentPanel.Controls.Add(inputLabel);

            // Object initializer assignments run in the order written, so the limits, step and
            // positive-only flag reach the text box before the starting text does.
            inputTextBox = new CustomTextBox()
            {
                MinValue = _minValue,
                MaxValue = _maxValue,
                Increment = _increment,
                Dock = DockStyle.Right,
                Width = 110,
                OnlyPositive = _onlyPositive,
                Value = _value.ToString(CultureInfo.InvariantCulture)
            };

            inputTextBox.OnValueChanged += (sender, e) =>
            {
                var value = 0.0;
                // Text that won't parse reads as 0. Parsing goes through double, so the stored
                // value keeps double precision.
                // A comma is read as the decimal mark, as the text box reads it.
                double.TryParse(inputTextBox.Value.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                // Raises only when the parsed number, written as text, differs from the stored one
                // written the same way, so the echo of Value and retyping the same number stay silent.
                if (value.ToString(CultureInfo.InvariantCulture) != _value.ToString(CultureInfo.InvariantCulture))
                {
                    // Stores the number before raising, so handlers reading Value get it. For
                    // example, typing "2,5" stores 2.5.
                    _value = value;
                    onValueChanged(EventArgs.Empty);
                }
            };

            parentPanel.Controls.Add(inputTextBox);

            Controls.Add(parentPanel);
            Height = parentPanel.Height; // Adjust the height to fit the parentPanel
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowControl";
            this.Size = new System.Drawing.Size(195, 49);
            this.ResumeLayout(false);
        }
    }
}
