using DarkUI.Docking;
using torsaFen.SeldaTra;

namespace torsaFen.Forms.Docking
{
    partial class DockMessages
    {
        private System.ComponentModel.IContainer components = null;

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
            System.Drawing.Color foreColor = MainView.isDayMode ? ColorTheme.Colors[ColorTheme.ColorScheme.Night].ForeColor : ColorTheme.Colors[ColorTheme.ColorScheme.Day].ForeColor;
            System.Drawing.Color backColor = MainView.isDayMode ? ColorTheme.Colors[ColorTheme.ColorScheme.Night].BackColor : ColorTheme.Colors[ColorTheme.ColorScheme.Day].BackColor;
            this.MessagesBox = new System.Windows.Forms.RichTextBox() { Dock = System.Windows.Forms.DockStyle.Fill, ReadOnly = true, BackColor = backColor, ForeColor = foreColor };
            this.DockMessagesMenu = new DarkUI.Controls.DarkContextMenu();
            this.clearMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DockMessagesMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // MessagesBox
            // 
            this.MessagesBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MessagesBox.ContextMenuStrip = this.DockMessagesMenu;
            this.MessagesBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.MessagesBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MessagesBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.MessagesBox.Location = new System.Drawing.Point(0, 25);
            this.MessagesBox.Multiline = true;
            this.MessagesBox.Name = "MessagesBox";
            this.MessagesBox.ReadOnly = true;
            this.MessagesBox.Size = new System.Drawing.Size(294, 276);
            this.MessagesBox.TabIndex = 4;
            // 
            // DockMessagesMenu
            // 
            this.DockMessagesMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearMessagesToolStripMenuItem});
            this.DockMessagesMenu.Name = "DockMessagesMenu";
            this.DockMessagesMenu.Size = new System.Drawing.Size(181, 48);
            // 
            // clearMessagesToolStripMenuItem
            // 
            this.clearMessagesToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.clearMessagesToolStripMenuItem.Name = "clearMessagesToolStripMenuItem";
            this.clearMessagesToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.clearMessagesToolStripMenuItem.Text = "Clear messages";
            this.clearMessagesToolStripMenuItem.Click += new System.EventHandler(this.clearMessagesToolStripMenuItem_Click);
            // 
            // DockMessages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MessagesBox);
            this.DefaultDockArea = DarkDockArea.Left;
            this.DockText = "Messages";
            this.Name = "DockMessages";
            this.SerializationKey = "DockMessages";
            this.Size = new System.Drawing.Size(294, 301);
            this.DockMessagesMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.RichTextBox MessagesBox;
        private DarkUI.Controls.DarkContextMenu DockMessagesMenu;
        private System.Windows.Forms.ToolStripMenuItem clearMessagesToolStripMenuItem;
    }
}
