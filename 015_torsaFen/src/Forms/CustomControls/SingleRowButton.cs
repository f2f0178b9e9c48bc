/*
 * Single full-width button row for stacked settings panels. The constructor stores the text and
 * enabled state, then BuildInterface places a bold DarkButton inside a padded 30-pixel panel and
 * relays its clicks as OnPressed. IsEnabled keeps the stored flag and the button in step after
 * construction.
 */
using DarkUI.Controls;
using System;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowButton : UserControl
    {
        // Attributes
        private string _buttonText;
        private bool _isEnabled;

        // Controls
        private DarkButton BTN_Control;

        // Events
        public event EventHandler OnPressed;

        /// <summary>
        /// Raises OnPressed with this control as sender, not the inner button; nothing happens when
        /// no handler is attached.
        /// </summary>
        protected virtual void onPressed(EventArgs e)
        {
            EventHandler handler = this.OnPressed;
            if (handler != null) handler(this, e);
        }

        // IsEnabled: Property for _isEnabled
        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                // Only a real change touches the button and triggers a repaint.
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    this.BTN_Control.Enabled = this._isEnabled;
                    this.Invalidate(); // force repaint
                }
            }
        }

        public SingleRowButton(string buttonText, bool isEnabled = true)
        {
            InitializeComponent();

            _buttonText = buttonText;
            _isEnabled = isEnabled;

            BuildInterface();
        }

        private void BuildInterface()
        {
            // Clearing first means a repeated call rebuilds the row instead of stacking a second
            // copy.
            if (Controls.Count != 0)
            {
                Controls.Clear();
            }

            Width = 270; // Default width
            Dock = DockStyle.Top;

            var parentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 30,
                Padding = new Padding(7, 3, 7, 3)
            };

            BTN_Control = new DarkButton
            {
                Text = _buttonText,
                Dock = DockStyle.Fill,
                Enabled = _isEnabled,
                Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold)
            };
            BTN_Control.Click += (sender, e) => onPressed(EventArgs.Empty);

            parentPanel.Controls.Add(BTN_Control);
            Controls.Add(parentPanel);

            // The row takes the panel's 30-pixel height, while the button fills what the 7 by 3
            // padding leaves.
            Height = parentPanel.Height; // Adjust the height to fit the parentPanel
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowButton";
            this.Size = new System.Drawing.Size(172, 32);
            this.ResumeLayout(false);
        }
    }
}
