/*
 * Read-only label/value row: a caption on the left and an 80-pixel value label docked on the
 * right. Both text properties push changes straight to their labels. BuildInterface runs in the
 * constructor, so the labels exist after construction and the null checks in the setters only
 * guard earlier calls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowTable: UserControl
    {
        // Atributes
        private string _labelText;
        private string _value;

        // Properties
        public string LabelText
        {
            get { return this._labelText; }
            set
            {
                // Equal text is ignored, so the label is not touched.
                if (this._labelText != value)
                {
                    this._labelText = value;
                    if (this.captionLabel != null)
                    {
                        this.captionLabel.Text = _labelText;
                    }
                }
            }
        }

        public string Value
        {
            get { return this._value; }
            set
            {
                // Same rule as LabelText: only a different string reaches the value label.
                if (this._value != value)
                {
                    this._value = value;
                    if (this.valueLabel != null)
                    {
                        this.valueLabel.Text = _value;
                    }
                }
            }
        }

        // Controls
        private Label valueLabel;
        private Label captionLabel;

        public SingleRowTable(string labelText, string value)
        {
            InitializeComponent();

            _labelText = labelText;
            _value = value;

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
            Padding = new Padding(6, 0, 6, 0);

            var parentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 27,
                Padding = new Padding(3)
            };

            // The caption is not docked, so Top = 7 places it and it sits at the panel's left
            // edge, sized to its text.
            captionLabel = new Label()
            {
                Text = _labelText,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Top = 7
            };
            parentPanel.Controls.Add(captionLabel);

            // The value label is docked right, so the dock layout overrides its Top setting and it
            // spans the panel's inner height.
            valueLabel = new Label()
            {
                Text = _value,
                AutoSize = false,
                Dock = DockStyle.Right,
                Top = 7,
                TextAlign = ContentAlignment.MiddleLeft,
                Width = 80
            };

            parentPanel.Controls.Add(valueLabel);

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
