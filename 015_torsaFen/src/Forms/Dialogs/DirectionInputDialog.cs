/*
 * Asks for a loiter turn direction in a modal form that blocks inside its constructor. Clockwise
 * and Counter-clockwise both go through Choose, which sets Value and marks Result OK. Cancel,
 * Escape (through CancelButton) or closing the window leave Result at Cancel and Value false.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using System;
using System.Windows.Forms;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Modal choice of a turn direction that shows itself from the constructor; Result is OK once
    /// a direction is chosen and Value is true for clockwise.
    /// </summary>
    public class DirectionInputDialog : DarkForm
    {
        private DarkLabel DialogTitle;
        private DarkButton BTN_Clockwise;
        private DarkButton BTN_CounterClockwise;
        private DarkButton BTN_Cancel;

        /// <summary>
        /// Stays Cancel if the form closes without a direction.
        /// </summary>
        public DialogResult Result = DialogResult.Cancel;

        /// <summary>
        /// True for a clockwise turn, false for counter-clockwise.
        /// </summary>
        public bool Value;

        public DirectionInputDialog()
        {
            InitializeComponent();

            BTN_Clockwise.Click += (sender, e) => Choose(true);
            BTN_CounterClockwise.Click += (sender, e) => Choose(false);
            BTN_Cancel.Click += (sender, e) =>
            {
                Result = DialogResult.Cancel;
                Close();
            };

            // The caller's `new` does not return until the form closes, so Result and Value are
            // final by then.
            ShowDialog();
        }

        private void Choose(bool clockwise)
        {
            Value = clockwise;
            Result = DialogResult.OK;
            // Value and Result are set before Close, so they are in place when ShowDialog returns
            // in the constructor.
            Close();
        }

        private void InitializeComponent()
        {
            this.DialogTitle = new DarkUI.Controls.DarkLabel();
            this.BTN_Clockwise = new DarkUI.Controls.DarkButton();
            this.BTN_CounterClockwise = new DarkUI.Controls.DarkButton();
            this.BTN_Cancel = new DarkUI.Controls.DarkButton();
            this.SuspendLayout();
            // 
            // DialogTitle
            // 
            this.DialogTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.DialogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DialogTitle.Name = "DialogTitle";
            this.DialogTitle.Size = new System.Drawing.Size(330, 30);
            this.DialogTitle.TabIndex = 0;
            this.DialogTitle.Text = "Loiter turn direction";
            this.DialogTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BTN_Clockwise
            // 
            this.BTN_Clockwise.Location = new System.Drawing.Point(10, 40);
            this.BTN_Clockwise.Name = "BTN_Clockwise";
            this.BTN_Clockwise.Size = new System.Drawing.Size(100, 28);
            this.BTN_Clockwise.TabIndex = 1;
            this.BTN_Clockwise.Text = "Clockwise";
            // 
            // BTN_CounterClockwise
            // 
            this.BTN_CounterClockwise.Location = new System.Drawing.Point(115, 40);
            this.BTN_CounterClockwise.Name = "BTN_CounterClockwise";
            this.BTN_CounterClockwise.Size = new System.Drawing.Size(120, 28);
            this.BTN_CounterClockwise.TabIndex = 2;
            this.BTN_CounterClockwise.Text = "Counter-clockwise";
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Location = new System.Drawing.Point(240, 40);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new System.Drawing.Size(80, 28);
            this.BTN_Cancel.TabIndex = 3;
            this.BTN_Cancel.Text = "Cancel";
            // 
            // DirectionInputDialog
            // 
            this.CancelButton = this.BTN_Cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(330, 80);
            this.Controls.Add(this.BTN_Cancel);
            this.Controls.Add(this.BTN_CounterClockwise);
            this.Controls.Add(this.BTN_Clockwise);
            this.Controls.Add(this.DialogTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DirectionInputDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.ResumeLayout(false);
        }
    }
}
