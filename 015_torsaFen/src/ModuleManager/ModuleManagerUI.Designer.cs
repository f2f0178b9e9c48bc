namespace torsaFen.ModuleManager
{
    partial class ModuleManagerUI
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.BTN_Restart = new DarkUI.Controls.DarkButton();
            this.BTN_Close = new DarkUI.Controls.DarkButton();
            this.PanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.MainContainer = new System.Windows.Forms.Panel();
            this.TopMenuPanel = new System.Windows.Forms.Panel();
            this.LBL_Explanation = new DarkUI.Controls.DarkLabel();
            this.PanelBottom.SuspendLayout();
            this.MainContainer.SuspendLayout();
            this.TopMenuPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelBottom
            // 
            this.PanelBottom.Controls.Add(this.BTN_Restart);
            this.PanelBottom.Controls.Add(this.BTN_Close);
            this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelBottom.Location = new System.Drawing.Point(10, 471);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new System.Drawing.Size(695, 31);
            this.PanelBottom.TabIndex = 0;
            // 
            // BTN_Restart
            // 
            this.BTN_Restart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BTN_Restart.Location = new System.Drawing.Point(557, 4);
            this.BTN_Restart.Name = "BTN_Restart";
            this.BTN_Restart.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Restart.Size = new System.Drawing.Size(135, 23);
            this.BTN_Restart.TabIndex = 0;
            this.BTN_Restart.Text = "Restart torsaFen now";
            this.BTN_Restart.Visible = false;
            // 
            // BTN_Close
            // 
            this.BTN_Close.Location = new System.Drawing.Point(3, 4);
            this.BTN_Close.Name = "BTN_Close";
            this.BTN_Close.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Close.Size = new System.Drawing.Size(75, 23);
            this.BTN_Close.TabIndex = 0;
            this.BTN_Close.Text = "Close";
            // 
            // PanelMain
            // 
            this.PanelMain.AutoScroll = true;
            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelMain.Location = new System.Drawing.Point(10, 51);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Padding = new System.Windows.Forms.Padding(5);
            this.PanelMain.Size = new System.Drawing.Size(695, 383);
            this.PanelMain.TabIndex = 1;
            // 
            // MainContainer
            // 
            this.MainContainer.Controls.Add(this.PanelBottom);
            this.MainContainer.Controls.Add(this.PanelMain);
            this.MainContainer.Controls.Add(this.TopMenuPanel);
            this.MainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainContainer.Location = new System.Drawing.Point(5, 5);
            this.MainContainer.Name = "MainContainer";
            this.MainContainer.Padding = new System.Windows.Forms.Padding(10);
            this.MainContainer.Size = new System.Drawing.Size(715, 512);
            this.MainContainer.TabIndex = 2;
            // 
            // TopMenuPanel
            // 
            this.TopMenuPanel.Controls.Add(this.LBL_Explanation);
            this.TopMenuPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopMenuPanel.Location = new System.Drawing.Point(10, 10);
            this.TopMenuPanel.Name = "TopMenuPanel";
            this.TopMenuPanel.Size = new System.Drawing.Size(695, 41);
            this.TopMenuPanel.TabIndex = 2;
            // 
            // LBL_Explanation
            // 
            this.LBL_Explanation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_Explanation.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_Explanation.Location = new System.Drawing.Point(0, 0);
            this.LBL_Explanation.Name = "LBL_Explanation";
            this.LBL_Explanation.Size = new System.Drawing.Size(695, 41);
            this.LBL_Explanation.TabIndex = 0;
            this.LBL_Explanation.Text = "A switched-off extension is not loaded from the next start of torsaFen on; it stays " +
    "installed and can be switched on again. The change takes effect when torsaFen starts" +
    " again.";
            // 
            // ModuleManagerUI
            // 
            this.Controls.Add(this.MainContainer);
            this.Name = "ModuleManagerUI";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(725, 522);
            this.PanelBottom.ResumeLayout(false);
            this.MainContainer.ResumeLayout(false);
            this.TopMenuPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel PanelBottom;
        private DarkUI.Controls.DarkButton BTN_Close;
        private System.Windows.Forms.FlowLayoutPanel PanelMain;
        private System.Windows.Forms.Panel MainContainer;
        private System.Windows.Forms.Panel TopMenuPanel;
        private DarkUI.Controls.DarkLabel LBL_Explanation;
        private DarkUI.Controls.DarkButton BTN_Restart;
    }
}
