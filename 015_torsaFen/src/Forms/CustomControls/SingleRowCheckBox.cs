/*
 * Row pairing a caption label with a checkbox on the right; it exposes the checked state as
 * IsChecked and reports changes through OnValueChanged. The _isChecked field holds the stored
 * copy. The checkbox handler updates it from user clicks, and the IsChecked setter writes it and
 * then pushes it to the checkbox. Because that push raises CheckedChanged, setting IsChecked in
 * code also fires OnValueChanged.
 */
using System;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowCheckBox : UserControl
    {
        // Attributes
        private string _labelText;
        private string _checkBoxText;
        private bool _isChecked;
        private CheckBox _inputCheckBox;

        // Events
        public event EventHandler OnValueChanged;

        protected virtual void onValueChanged(EventArgs e)
        {
            EventHandler handler = this.OnValueChanged;
            if (handler != null) handler(this, e);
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
                }
            }
        }

        // IsChecked: Property for _isChecked
        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                if (this._isChecked != value)
                {
                    this._isChecked = value;
                    // The checkbox is null until BuildInterface has run, so this guard only
                    // matters for a set that comes before then.
                    if (this._inputCheckBox != null) this._inputCheckBox.Checked = value;
                }
            }
        }

        public SingleRowCheckBox(string labelText, string checkBoxText, bool isChecked)
        {
            InitializeComponent();

            _labelText = labelText;
            _isChecked = isChecked;
            _checkBoxText = checkBoxText;

            BuildInterface();
        }

        private void BuildInterface()
        {
            if (Controls.Count != 0)
            {
                Controls.Clear();
            }

            Width = 270; // Default width
            Dock = DockStyle.Top;

            var parentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 27,
                Padding = new Padding(3)
            };

            // The label has a fixed position rather than docking, so it sits at the left while the
            // 110-pixel checkbox docks to the right edge.
            var label = new Label()
            {
                Text = _labelText,
                AutoSize = true,
                Location = new System.Drawing.Point(6, 7)
            };

            var inputCheckBox = new CheckBox()
            {
                Checked = _isChecked,
                Dock = DockStyle.Right,
                Width = 110,
                Text = _checkBoxText
            };

            // Updates the stored flag before notifying, so handlers that read IsChecked see the
            // new state.
            inputCheckBox.CheckedChanged += (sender, e) =>
            {
                _isChecked = inputCheckBox.Checked;
                onValueChanged(EventArgs.Empty);
            };

            parentPanel.Controls.Add(label);
            parentPanel.Controls.Add(inputCheckBox);
            // Kept so the IsChecked setter can reach the checkbox later.
            _inputCheckBox = inputCheckBox;

            Controls.Add(parentPanel);
            Height = parentPanel.Height; // Adjust the height to fit the parentPanel
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowCheckBox";
            this.Size = new System.Drawing.Size(217, 75);
            this.ResumeLayout(false);
        }
    }
}
