/*
 * Small window with two buttons that ask the parent MainView to change every font size by one
 * step: +1 for Encrease and -1 for Decrease.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen
{
    public class FontSize : Form
    {
        private MainView _parent;

        private System.ComponentModel.IContainer components;
        private Button Decrease;
        private Button Encrease;

        public FontSize(MainView parent)
        {
            InitializeComponent();
            _parent = parent;
        }

        private void DecreaseSize_Click(object sender, EventArgs e)
        {
            _parent.ChangeFontSizeForAll(-1);
        }

        private void EncreaseSize_Click(object sender, EventArgs e)
        {
            _parent.ChangeFontSizeForAll(1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places Encrease on the left at x = 12 and Decrease on the right at x = 208, in a 397 by
        /// 90 client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.Decrease = new Button();
            this.Encrease = new Button();
            this.SuspendLayout();
            // 
            // Decrease
            // 
            this.Decrease.Location = new Point(208, 12);
            this.Decrease.Name = "Decrease";
            this.Decrease.Size = new Size(170, 63);
            this.Decrease.TabIndex = 0;
            this.Decrease.Text = "Decrease";
            this.Decrease.UseVisualStyleBackColor = true;
            this.Decrease.Click += new EventHandler(this.DecreaseSize_Click);
            // 
            // Encrease
            // 
            this.Encrease.Location = new Point(12, 12);
            this.Encrease.Name = "Encrease";
            this.Encrease.Size = new Size(170, 63);
            this.Encrease.TabIndex = 1;
            this.Encrease.Text = "Encrease";
            this.Encrease.UseVisualStyleBackColor = true;
            this.Encrease.Click += new EventHandler(this.EncreaseSize_Click);
            // 
            // FontSize
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(397, 90);
            this.Controls.Add(this.Encrease);
            this.Controls.Add(this.Decrease);
            this.Name = "FontSize";
            this.Text = "Font Size";
            this.ResumeLayout(false);
        }
    }
}
