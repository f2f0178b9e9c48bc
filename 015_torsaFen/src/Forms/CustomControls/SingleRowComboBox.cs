/*
 * Row with a caption line above a combo box filled from a fixed list of strings; it reports the
 * user's choice through SelectedIndex, SelectedValue and OnValueChanged. The constructor copies
 * the given array into _valueSet, then BuildInterface fills the combo box from that copy.
 * valueText is only the text shown in the box before a choice is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowComboBox : UserControl
    {

        // Atributes
        private string _labelText;
        private string _valueText;
        private List<string> _valueSet;
        private int _selectedIndex;
        private string _selectedValue;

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

        /// <summary>
        /// SelectedIndex and SelectedValue are read-only and change only when the combo box raises
        /// SelectedValueChanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
        }
        public string SelectedValue
        {
            get { return _selectedValue; }
        }

        public SingleRowComboBox(string labelText, string valueText, string[] values)
        {
            InitializeComponent();

            _labelText = labelText;
            _valueText = valueText;
            _valueSet = new List<string>();
            // ToList copies the array, so later changes to the caller's array do not reach the
            // control. It throws ArgumentNullException when values is null.
            _valueSet = values.ToList<string>();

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
                Height = 50,
                Padding = new Padding(6, 0, 6, 0)
            };

            Label infoRowLabel = new Label
            {
                Text = _labelText,
                AutoSize = false,
                Height = 23,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Dock = DockStyle.Top
            };

            Panel inputPanel = new Panel
            {
                Dock = DockStyle.Top,
                Padding = new Padding(2, 0, 2, 0)
            };

            var userInputComboBox = new ComboBox()
            {
                Dock = DockStyle.Fill,
                Text = _valueText
            };
            userInputComboBox.Items.Clear();
            foreach (var value in _valueSet)
            {
                userInputComboBox.Items.Add(value);
            }

            // Updates the index and value before raising, so handlers can read them. An index of
            // -1, meaning nothing is selected, gives a null SelectedValue.
            userInputComboBox.SelectedValueChanged += (sender, e) =>
            {
                _selectedIndex = userInputComboBox.SelectedIndex;
                _selectedValue = _selectedIndex >= 0 ? userInputComboBox.Items[_selectedIndex].ToString() : null;
                onValueChanged(EventArgs.Empty);
            };

            inputPanel.Controls.Add(userInputComboBox);

            // The label is added after the input panel. With both docked to the top, WinForms lays
            // out the last-added control first, so the caption ends up above the combo box.
            parentPanel.Controls.Add(inputPanel);
            parentPanel.Controls.Add(infoRowLabel);
            Controls.Add(parentPanel);

            Height = parentPanel.Height; // Adjust the height to fit the parentPanel
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowComboBox";
            this.Size = new System.Drawing.Size(180, 29);
            this.ResumeLayout(false);
        }
    }
}
