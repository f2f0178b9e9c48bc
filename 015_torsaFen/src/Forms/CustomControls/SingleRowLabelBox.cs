/*
 * Multi-line text row: a DarkLabel fills a panel whose height is estimated from the text width,
 * optionally in a given fore colour. The LabelText property updates the label's text after
 * construction.
 */
using DarkUI.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowLabelBox : UserControl
    {
        // Atributes
        private string _labelText;
        /// <summary>
        /// Null keeps the label's default colour.
        /// </summary>
        private Color? _foreColor;

        // Properties
        public string LabelText
        {
            get { return this._labelText; }
            set
            {
                if (this._labelText != value)
                {
                    this._labelText = value;
                    // The height computed at build time is kept, so longer text can be cut off
                    // with an ellipsis.
                    this.inputLabel.Text = _labelText;
                }
            }
        }
        // Controls
        private DarkLabel inputLabel;

        public SingleRowLabelBox(string labelText, Color? color = null)
        {
            InitializeComponent();

            _labelText = labelText;
            _foreColor = color;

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
                Height = 80,
                Padding = new Padding(3)
            };

            inputLabel = new DarkLabel()
            {
                Text = _labelText,
                AutoSize = false,
                AutoEllipsis = true,
                Location = new System.Drawing.Point(6, 7),
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.TopCenter,
                Padding = new Padding(3)
            };

            if (_foreColor != null)
            {
                inputLabel.ForeColor = (Color)_foreColor;
            }

            // The panel is not docked yet, so its width is still the Panel default of 200 pixels.
            // Integer division counts the full widths the text spans, and one line is added. Text
            // 450 pixels wide gives 450 / 200 + 1 = 3 lines, so 60 pixels at 20 per line.
            Size textSize = TextRenderer.MeasureText(_labelText, inputLabel.Font);
            int linesNeeded = textSize.Width / parentPanel.Width + 1;

            parentPanel.Height = linesNeeded * 20;

            parentPanel.Controls.Add(inputLabel);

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
