/*
 * Shows a modal Confirm/Abort prompt whose outcome is read from Result after construction, because
 * the constructor calls ShowDialog and blocks until the form closes. Before showing, it applies
 * colors and optional button labels, recenters the buttons for a custom width and grows the form
 * to fit the wrapped message. An optional one-shot timer aborts the prompt on its own, and the
 * shared answered flag stops it from acting after a button click.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.Dialogs
{
    public class ConfirmationDialog : DarkForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private DarkUI.Controls.DarkLabel DialogTitle;
        private DarkUI.Controls.DarkLabel DialogText;
        private System.Windows.Forms.Button BTN_Confirm;
        private System.Windows.Forms.Button BTN_Abort;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// Empty button texts keep the designer labels; a width or autoAbortSeconds of 0 or less
        /// leaves the layout or timer untouched.
        /// </summary>
        public ConfirmationDialog(string Title, string Text, string confirmBtnText = "", string abortBtnText = "", int autoAbortSeconds = 0, int width = 0, Form owner = null)
        {
            InitializeComponent();
            this.DialogTitle.Text = Title;
            this.DialogText.Text = Text;
            this.BackColor = Color.LightGray;
            this.DialogText.ForeColor = Color.Black;
            this.DialogTitle.ForeColor = Color.Black;
            this.BTN_Abort.BackColor = Color.DarkRed;
            this.BTN_Confirm.BackColor = Color.DarkGreen;
            if (confirmBtnText.Length > 0)
                this.BTN_Confirm.Text = confirmBtnText;
            if (abortBtnText.Length > 0)
                this.BTN_Abort.Text = abortBtnText;
            if (width > 0)
            {
                this.ClientSize = new System.Drawing.Size(width, ClientSize.Height);
                // Places the buttons 40 pixels apart around the center: for width 300 and 86-pixel
                // buttons, Confirm starts at 44 and Abort at 170.
                BTN_Confirm.Left = width / 2 - 20 - BTN_Confirm.Width;
                BTN_Abort.Left = width / 2 + 20;
            }


            // Measures the message wrapped to the client width less 20, plus 16 of margin; the
            // label and the form grow by the same amount, so the button panel keeps its height.
            int heightNeeded = TextRenderer.MeasureText(Text, DialogText.Font, new Size(ClientSize.Width - 20, 0), TextFormatFlags.WordBreak).Height + 16;
            if (heightNeeded > DialogText.Height)
            {
                int extraHeight = heightNeeded - DialogText.Height;
                DialogText.Height = heightNeeded;
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + extraHeight);
            }

            bool answered = false;
            this.BTN_Abort.Click += (sender, e) =>
            {
                answered = true;
                Result = DialogResult.Abort;
                this.Close();
            };
            this.BTN_Confirm.Click += (sender, e) =>
            {
                answered = true;
                Result = DialogResult.Yes;
                this.Close();
            };

            if (autoAbortSeconds > 0)
            {
                // Fires once after autoAbortSeconds seconds on a thread-pool thread, so the close
                // is marshalled to the UI thread with BeginInvoke; the catch covers a form that no
                // longer has a window handle.
                var abortTimer = new System.Threading.Timer(state =>
                {
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (answered) return;
                            answered = true;
                            Result = DialogResult.Abort;
                            this.Close();
                        }));
                    }
                    catch (InvalidOperationException) { }
                }, null, autoAbortSeconds * 1000, System.Threading.Timeout.Infinite);

                // The timer is released when the form closes, whether by a button or by the timer.
                this.FormClosed += (sender, e) => abortTimer.Dispose();
            }

            if (owner == null)
            {
                this.ShowDialog();
            }
            else
            {
                this.StartPosition = FormStartPosition.CenterParent;
                this.TopMost = true;
                this.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Stays Abort unless Confirm was clicked, so any other way of closing counts as an abort.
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
            // ConfirmationDialog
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
