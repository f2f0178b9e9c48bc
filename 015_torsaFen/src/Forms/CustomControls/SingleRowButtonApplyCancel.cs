/*
 * Row holding two buttons, Apply on the left and Cancel on the right, each relayed to its own
 * event with this control as sender. The constructor stores the texts and enabled flags, which
 * default to "Apply", "Cancel" and enabled. BuildInterface then builds the buttons once from them;
 * no property exposes the flags afterwards. A resize handler on the inner panel keeps each button
 * at about half the panel's width.
 */
using DarkUI.Controls;
using System;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowButtonApplyCancel : UserControl
    {
        // Atributes
        private string _buttonApplyText;
        private string _buttonCancelText;
        private bool _isApplyEnabled;
        private bool _isCancelEnabled;

        // Controls
        private DarkButton BTN_Apply;
        private DarkButton BTN_Cancel;

        // Events
        public event EventHandler OnApplyPressed;
        public event EventHandler OnCancelPressed;

        /// <summary>
        /// Raises OnApplyPressed; skipped when nothing is subscribed.
        /// </summary>
        protected virtual void onApplyPressed(EventArgs e)
        {
            EventHandler handler = this.OnApplyPressed;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Same pattern for OnCancelPressed.
        /// </summary>
        protected virtual void onCancelPressed(EventArgs e)
        {
            EventHandler handler = this.OnCancelPressed;
            if (handler != null) handler(this, e);
        }

        public SingleRowButtonApplyCancel(string buttonApplyText = "Apply", string buttonCancelText = "Cancel",
            bool isApplyEnabled = true, bool isCancelEnabled = true)
        {
            InitializeComponent();

            _buttonApplyText = buttonApplyText;
            _buttonCancelText = buttonCancelText;
            _isApplyEnabled = isApplyEnabled;
            _isCancelEnabled = isCancelEnabled;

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

            Panel parentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 30,
                Padding = new Padding(3)
            };

            BTN_Apply = new DarkButton
            {
                Text = _buttonApplyText,
                Dock = DockStyle.Left,
                Enabled = _isApplyEnabled,
                Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold)
            };

            BTN_Cancel = new DarkButton
            {
                Text = _buttonCancelText,
                Dock = DockStyle.Right,
                Enabled = _isCancelEnabled,
                Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold)
            };

            BTN_Apply.Click += (sender, e) => onApplyPressed(EventArgs.Empty);
            BTN_Cancel.Click += (sender, e) => onCancelPressed(EventArgs.Empty);

            // Runs whenever the panel's size changes, such as when top docking stretches it to the
            // row width.
            parentPanel.Resize += (sender, e) =>
            {
                // Hacemos que el 50% del espacio de parentPanel sea ocupado por cada uno de los botones en el panel (aproximadamente)
                var minButtonSize = (int)Math.Floor(parentPanel.Width * 0.5f) - 5;
                // Each button gets half the panel width, rounded down, minus 5. A 200-pixel panel
                // gives 95 per button. Panels narrower than 10 pixels would give a negative width,
                // so the width stops at 0.
                if (minButtonSize < 0)
                {
                    minButtonSize = 0;
                }
                BTN_Apply.Width = minButtonSize;
                BTN_Cancel.Width = minButtonSize;
            };

            // Apply is docked left and Cancel right, so the gap between them absorbs the leftover
            // width.
            parentPanel.Controls.AddRange(new Control[] { BTN_Apply, BTN_Cancel });
            Controls.Add(parentPanel);

            Height = parentPanel.Height; // Adjust the height to fit the parentPanel
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowButtonApplyCancel";
            this.Size = new System.Drawing.Size(168, 32);
            this.ResumeLayout(false);
        }
    }
}
