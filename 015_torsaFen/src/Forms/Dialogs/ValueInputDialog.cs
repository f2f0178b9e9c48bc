/*
 * Prompts for one value. The constructor stores the rules, fills the form, grows it to fit a
 * wrapped title and then blocks in ShowDialog. Confirm (or Enter, through AcceptButton) checks the
 * typed text with IsValid: a failure keeps the dialog open and shows RuleDescription in red, and a
 * pass copies the text to Value with Result OK. Cancel (or Escape) leaves Value as the initial
 * text.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Modal prompt for one value that shows itself from the constructor; read Result and Value
    /// once construction returns.
    /// </summary>
    public class ValueInputDialog : DarkForm
    {
        private DarkLabel DialogTitle;
        private DarkTextBox ValueBox;
        private DarkLabel RuleText;
        private DarkButton BTN_Confirm;
        private DarkButton BTN_Cancel;
        private Panel ButtonPanel;

        /// <summary>
        /// The bounds are inclusive. float.MinValue and float.MaxValue count as no bound when
        /// RuleDescription words the rule.
        /// </summary>
        private readonly float min;
        private readonly float max;
        private readonly bool integer;
        private readonly bool units;

        /// <summary>
        /// Stays Cancel unless Confirm is pressed with a value that passes the check.
        /// </summary>
        public DialogResult Result = DialogResult.Cancel;

        /// <summary>
        /// The text as the user typed it; it starts as the text given to the constructor.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// With integer false any text is taken. With integer true the text must be a number from
        /// min to max, a whole one unless units is set (a quantity in units, such as metres or m/s,
        /// takes fractions). Empty button texts keep Confirm and Cancel.
        /// </summary>
        public ValueInputDialog(string title, string text, float min, float max, bool integer, bool units, string okText, string cancelText)
        {
            this.min = min;
            this.max = max;
            this.integer = integer;
            this.units = units;
            Value = text;

            InitializeComponent();
            DialogTitle.Text = title;
            ValueBox.Text = text;
            // Numbers show their rule from the start; a refused value shows it again in red.
            if (integer)
                RuleText.Text = RuleDescription();
            if (!string.IsNullOrEmpty(okText))
                BTN_Confirm.Text = okText;
            if (!string.IsNullOrEmpty(cancelText))
                BTN_Cancel.Text = cancelText;

            // The title wraps; the form grows by as much as the title needs beyond one line.
            int heightNeeded = TextRenderer.MeasureText(title, DialogTitle.Font, new Size(ClientSize.Width - 20, 0), TextFormatFlags.WordBreak).Height + 10;
            if (heightNeeded > DialogTitle.Height)
            {
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + heightNeeded - DialogTitle.Height);
                DialogTitle.Height = heightNeeded;
            }

            BTN_Confirm.Click += (sender, e) =>
            {
                // A refused value leaves Value and Result unchanged.
                if (!IsValid(ValueBox.Text))
                {
                    // The dialog stays open with the typed text; the rule is shown in red.
                    RuleText.Text = RuleDescription();
                    RuleText.ForeColor = Color.OrangeRed;
                    ValueBox.Focus();
                    ValueBox.SelectAll();
                    return;
                }
                Value = ValueBox.Text;
                Result = DialogResult.OK;
                Close();
            };
            BTN_Cancel.Click += (sender, e) =>
            {
                Result = DialogResult.Cancel;
                Close();
            };
            Shown += (sender, e) =>
            {
                // Focusing and selecting the text once the form is on screen lets the first
                // keystroke replace the initial value.
                ValueBox.Focus();
                ValueBox.SelectAll();
            };

            ShowDialog();
        }

        private bool IsValid(string text)
        {
            // Free text is accepted as it is, including empty text.
            if (!integer)
                return true;

            // Leading and trailing spaces are ignored. Parsing uses the invariant culture, so a
            // decimal point is required whatever the system locale.
            string trimmed = text.Trim();
            double number;
            if (units)
            {
                // Float style also accepts exponents, so "1e2" reads as 100.
                if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return false;
            }
            else
            {
                long whole;
                // Whole numbers are parsed as long, so "7.5" and "7.0" both fail. With min 0 and
                // max 10, "7" passes and "12" fails the range check.
                if (!long.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                    return false;
                number = whole;
            }
            return number >= min && number <= max;
        }

        private string RuleDescription()
        {
            string kind = units ? "a number" : "a whole number";
            // For example, min 0 with max float.MaxValue gives "Enter a whole number of at least
            // 0.".
            bool lower = min > float.MinValue;
            bool upper = max < float.MaxValue;
            if (lower && upper)
                return string.Format(CultureInfo.InvariantCulture, "Enter {0} from {1} to {2}.", kind, min, max);
            if (lower)
                return string.Format(CultureInfo.InvariantCulture, "Enter {0} of at least {1}.", kind, min);
            if (upper)
                return string.Format(CultureInfo.InvariantCulture, "Enter {0} of at most {1}.", kind, max);
            return string.Format("Enter {0}.", kind);
        }

        private void InitializeComponent()
        {
            this.DialogTitle = new DarkUI.Controls.DarkLabel();
            this.ValueBox = new DarkUI.Controls.DarkTextBox();
            this.RuleText = new DarkUI.Controls.DarkLabel();
            this.ButtonPanel = new System.Windows.Forms.Panel();
            this.BTN_Confirm = new DarkUI.Controls.DarkButton();
            this.BTN_Cancel = new DarkUI.Controls.DarkButton();
            this.ButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // DialogTitle
            // 
            this.DialogTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.DialogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DialogTitle.Name = "DialogTitle";
            this.DialogTitle.Size = new System.Drawing.Size(300, 30);
            this.DialogTitle.TabIndex = 0;
            this.DialogTitle.Text = "Title";
            this.DialogTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ValueBox
            // 
            this.ValueBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.ValueBox.Name = "ValueBox";
            this.ValueBox.Size = new System.Drawing.Size(300, 20);
            this.ValueBox.TabIndex = 1;
            // 
            // RuleText
            // 
            this.RuleText.Dock = System.Windows.Forms.DockStyle.Top;
            this.RuleText.Name = "RuleText";
            this.RuleText.Size = new System.Drawing.Size(300, 20);
            this.RuleText.TabIndex = 2;
            this.RuleText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BTN_Confirm
            // 
            this.BTN_Confirm.Location = new System.Drawing.Point(50, 8);
            this.BTN_Confirm.Name = "BTN_Confirm";
            this.BTN_Confirm.Size = new System.Drawing.Size(86, 28);
            this.BTN_Confirm.TabIndex = 3;
            this.BTN_Confirm.Text = "Confirm";
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Location = new System.Drawing.Point(174, 8);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new System.Drawing.Size(86, 28);
            this.BTN_Cancel.TabIndex = 4;
            this.BTN_Cancel.Text = "Cancel";
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.BTN_Confirm);
            this.ButtonPanel.Controls.Add(this.BTN_Cancel);
            this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.TabIndex = 5;
            // 
            // ValueInputDialog
            // 
            this.AcceptButton = this.BTN_Confirm;
            this.CancelButton = this.BTN_Cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(310, 120);
            this.Controls.Add(this.ButtonPanel);
            this.Controls.Add(this.RuleText);
            this.Controls.Add(this.ValueBox);
            this.Controls.Add(this.DialogTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ValueInputDialog";
            this.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.ButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
