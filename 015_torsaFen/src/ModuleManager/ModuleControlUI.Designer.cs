namespace torsaFen.ModuleManager
{
    partial class ModuleControlUI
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
            this.panel2 = new System.Windows.Forms.Panel();
            this.LBL_Description = new DarkUI.Controls.DarkLabel();
            this.LBL_CompanyName = new DarkUI.Controls.DarkLabel();
            this.LBL_FileName = new DarkUI.Controls.DarkLabel();
            this.LBL_Title = new DarkUI.Controls.DarkLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.LBL_State = new DarkUI.Controls.DarkLabel();
            this.BTN_Switch = new DarkUI.Controls.DarkButton();
            this.LBL_Version = new DarkUI.Controls.DarkLabel();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.LBL_Description);
            this.panel2.Controls.Add(this.LBL_CompanyName);
            this.panel2.Controls.Add(this.LBL_FileName);
            this.panel2.Controls.Add(this.LBL_Title);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(5, 5);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(3);
            this.panel2.Size = new System.Drawing.Size(520, 120);
            this.panel2.TabIndex = 1;
            // 
            // LBL_Description
            // 
            this.LBL_Description.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_Description.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_Description.Location = new System.Drawing.Point(3, 43);
            this.LBL_Description.Name = "LBL_Description";
            this.LBL_Description.Size = new System.Drawing.Size(354, 47);
            this.LBL_Description.TabIndex = 3;
            this.LBL_Description.Text = "Empty description";
            // 
            // LBL_CompanyName
            // 
            this.LBL_CompanyName.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_CompanyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.LBL_CompanyName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_CompanyName.Location = new System.Drawing.Point(3, 23);
            this.LBL_CompanyName.Name = "LBL_CompanyName";
            this.LBL_CompanyName.Size = new System.Drawing.Size(354, 20);
            this.LBL_CompanyName.TabIndex = 5;
            this.LBL_CompanyName.Text = "Unnamed Module";
            this.LBL_CompanyName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_FileName
            // 
            this.LBL_FileName.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LBL_FileName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_FileName.Location = new System.Drawing.Point(3, 97);
            this.LBL_FileName.Name = "LBL_FileName";
            this.LBL_FileName.Size = new System.Drawing.Size(354, 20);
            this.LBL_FileName.TabIndex = 4;
            this.LBL_FileName.Text = "Extensions\\Plugins\\";
            this.LBL_FileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_Title
            // 
            this.LBL_Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LBL_Title.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_Title.Location = new System.Drawing.Point(3, 3);
            this.LBL_Title.Name = "LBL_Title";
            this.LBL_Title.Size = new System.Drawing.Size(354, 20);
            this.LBL_Title.TabIndex = 2;
            this.LBL_Title.Text = "Unnamed Module";
            this.LBL_Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.LBL_State);
            this.panel3.Controls.Add(this.BTN_Switch);
            this.panel3.Controls.Add(this.LBL_Version);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(357, 3);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(2);
            this.panel3.Size = new System.Drawing.Size(160, 114);
            this.panel3.TabIndex = 1;
            // 
            // LBL_State
            // 
            this.LBL_State.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_State.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_State.Location = new System.Drawing.Point(2, 22);
            this.LBL_State.Name = "LBL_State";
            this.LBL_State.Size = new System.Drawing.Size(156, 40);
            this.LBL_State.TabIndex = 4;
            this.LBL_State.Text = "On";
            // 
            // BTN_Switch
            // 
            this.BTN_Switch.BackColor = System.Drawing.Color.Maroon;
            this.BTN_Switch.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BTN_Switch.Location = new System.Drawing.Point(2, 87);
            this.BTN_Switch.Name = "BTN_Switch";
            this.BTN_Switch.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Switch.Size = new System.Drawing.Size(156, 25);
            this.BTN_Switch.TabIndex = 1;
            this.BTN_Switch.Text = "Switch off";
            // 
            // LBL_Version
            // 
            this.LBL_Version.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_Version.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_Version.Location = new System.Drawing.Point(2, 2);
            this.LBL_Version.Name = "LBL_Version";
            this.LBL_Version.Size = new System.Drawing.Size(156, 20);
            this.LBL_Version.TabIndex = 0;
            this.LBL_Version.Text = "Version: 0.0.0";
            this.LBL_Version.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ModuleControlUI
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panel2);
            this.Name = "ModuleControlUI";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(530, 130);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel2;
        private DarkUI.Controls.DarkLabel LBL_Description;
        private DarkUI.Controls.DarkLabel LBL_Title;
        private System.Windows.Forms.Panel panel3;
        private DarkUI.Controls.DarkButton BTN_Switch;
        private DarkUI.Controls.DarkLabel LBL_Version;
        private DarkUI.Controls.DarkLabel LBL_FileName;
        private DarkUI.Controls.DarkLabel LBL_CompanyName;
        private DarkUI.Controls.DarkLabel LBL_State;
    }
}
