/*
 * Shows a modal confirmation in red with a yellow title and white text, blocking inside the
 * constructor until Confirm or Abort closes it; the caller then reads Result. Unlike
 * ConfirmationDialog it takes no width, timeout or owner and does not resize to fit the message.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.Dialogs
{
    public class RedConfirmationDialog : DarkForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private DarkUI.Controls.DarkLabel DialogTitle;
        private DarkUI.Controls.DarkLabel DialogText;
        private System.Windows.Forms.Button BTN_Confirm;
        private System.Windows.Forms.Button BTN_Abort;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// Empty button texts keep the designer labels Confirm and Abort.
        /// </summary>
        public RedConfirmationDialog(string Title, string Text, string confirmBtnText = "", string abortBtnText = "")
        {
            InitializeComponent();
            this.DialogTitle.Text = Title;
            this.DialogText.Text = Text;
            this.BackColor = Color.Red;
            this.DialogText.ForeColor = Color.White;
            this.DialogTitle.ForeColor = Color.Yellow;
            this.BTN_Abort.BackColor = Color.DarkRed;
            this.BTN_Confirm.BackColor = Color.DarkGreen;
            if (confirmBtnText.Length > 0)
                this.BTN_Confirm.Text = confirmBtnText;
            if (abortBtnText.Length > 0)
                this.BTN_Abort.Text = abortBtnText;
            this.BTN_Abort.Click += (sender, e) =>
            {
                Result = DialogResult.Abort;
                this.Close();
            };
            this.BTN_Confirm.Click += (sender, e) =>
            {
                Result = DialogResult.Yes;
                this.Close();
            };

            // ShowDialog runs last, after the handlers are attached, so the constructor returns
            // only once the form is closed.
            this.ShowDialog();
        }

        /// <summary>
        /// Only the Confirm button sets Yes, so any other way of closing leaves Abort.
        /// </summary>
        public DialogResult Result = DialogResult.Abort;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.DialogTitle = new DarkUI.Controls.DarkLabel();
            this.DialogText = new DarkUI.Controls.DarkLabel();
            this.BTN_Confirm = new System.Windows.Forms.Button();
            this.BTN_Abort = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.DialogTitle);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(264, 27);
            this.panel1.TabIndex = 0;
            // 
            // DialogTitle
            // 
            this.DialogTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DialogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DialogTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.DialogTitle.Location = new System.Drawing.Point(0, 0);
            this.DialogTitle.Name = "DialogTitle";
            this.DialogTitle.Size = new System.Drawing.Size(264, 27);
            this.DialogTitle.TabIndex = 0;
            this.DialogTitle.Text = "Title";
            this.DialogTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DialogText
            // 
            this.DialogText.Dock = System.Windows.Forms.DockStyle.Top;
            this.DialogText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.DialogText.Location = new System.Drawing.Point(0, 27);
            this.DialogText.Name = "DialogText";
            this.DialogText.Size = new System.Drawing.Size(264, 27);
            this.DialogText.TabIndex = 1;
            this.DialogText.Text = "Text";
            this.DialogText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BTN_Confirm
            // 
            this.BTN_Confirm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_Confirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Confirm.ForeColor = System.Drawing.Color.LightGray;
            this.BTN_Confirm.Location = new System.Drawing.Point(27, 12);
            this.BTN_Confirm.Name = "BTN_Confirm";
            this.BTN_Confirm.Size = new System.Drawing.Size(86, 28);
            this.BTN_Confirm.TabIndex = 4;
            this.BTN_Confirm.Text = "Confirm";
            this.BTN_Confirm.UseVisualStyleBackColor = true;
            // 
            // BTN_Abort
            // 
            this.BTN_Abort.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_Abort.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Abort.ForeColor = System.Drawing.Color.LightGray;
            this.BTN_Abort.Location = new System.Drawing.Point(153, 12);
            this.BTN_Abort.Name = "BTN_Abort";
            this.BTN_Abort.Size = new System.Drawing.Size(86, 28);
            this.BTN_Abort.TabIndex = 5;
            this.BTN_Abort.Text = "Abort";
            this.BTN_Abort.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.BTN_Confirm);
            this.panel2.Controls.Add(this.BTN_Abort);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 54);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(264, 52);
            this.panel2.TabIndex = 6;
            // 
            // RedConfirmationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(264, 106);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.DialogText);
            this.Controls.Add(this.panel1);
            this.FlatBorder = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ConfirmationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ConfirmationDialog";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
