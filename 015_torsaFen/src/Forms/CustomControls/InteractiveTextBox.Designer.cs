namespace torsaFen.Forms.CustomControls
{
    partial class InteractiveTextBox
    {
        private DarkUI.Controls.DarkTextBox TB_ValueInput;
        private System.Windows.Forms.Button BTN_Action;
        private System.Windows.Forms.Button BTN_DecreaseValue;
        private System.Windows.Forms.Button BTN_IncreaseValue;
        public System.Windows.Forms.Button BTN_ResetValue;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            TB_ValueInput = new DarkUI.Controls.DarkTextBox();
            BTN_DecreaseValue = new System.Windows.Forms.Button();
            BTN_IncreaseValue = new System.Windows.Forms.Button();
            BTN_ResetValue = new System.Windows.Forms.Button();
            BTN_Action = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // TB_ValueInput
            // 
            TB_ValueInput.BackColor = System.Drawing.Color.FromArgb(69, 73, 74);
            TB_ValueInput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            TB_ValueInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            TB_ValueInput.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            TB_ValueInput.Location = new System.Drawing.Point(52, 2);
            TB_ValueInput.Name = "TB_ValueInput";
            TB_ValueInput.Size = new System.Drawing.Size(50, 21);
            TB_ValueInput.TabIndex = 4;
            TB_ValueInput.Text = "<value>";
            TB_ValueInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // BTN_DecreaseValue
            // 
            try
            {
                BTN_DecreaseValue.BackgroundImage = Properties.Resources.minus;
            }
            catch (System.Exception exception)
            {
                MainView.log.Error("InteractiveTextBox: bad resources", exception);
            }
            BTN_DecreaseValue.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_DecreaseValue.Dock = System.Windows.Forms.DockStyle.Left;
            BTN_DecreaseValue.FlatAppearance.BorderSize = 0;
            BTN_DecreaseValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_DecreaseValue.Location = new System.Drawing.Point(0, 0);
            BTN_DecreaseValue.Name = "BTN_DecreaseValue";
            BTN_DecreaseValue.Padding = new System.Windows.Forms.Padding(5);
            BTN_DecreaseValue.Size = new System.Drawing.Size(28, 28);
            BTN_DecreaseValue.TabIndex = 6;
            // 
            // BTN_IncreaseValue
            // 
            try
            {
                BTN_IncreaseValue.BackgroundImage = Properties.Resources.plus;
            }
            catch (System.Exception exception)
            {
                MainView.log.Error("InteractiveTextBox: bad resources", exception);
            }
            BTN_IncreaseValue.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_IncreaseValue.Dock = System.Windows.Forms.DockStyle.Right;
            BTN_IncreaseValue.FlatAppearance.BorderSize = 0;
            BTN_IncreaseValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_IncreaseValue.Location = new System.Drawing.Point(192, 0);
            BTN_IncreaseValue.Name = "BTN_IncreaseValue";
            BTN_IncreaseValue.Padding = new System.Windows.Forms.Padding(5);
            BTN_IncreaseValue.Size = new System.Drawing.Size(28, 28);
            BTN_IncreaseValue.TabIndex = 7;
            BTN_IncreaseValue.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // BTN_ResetValue
            // 
            try
            {
                BTN_ResetValue.BackgroundImage = Properties.Resources.reset;
            }
            catch (System.Exception exception)
            {
                MainView.log.Error("InteractiveTextBox: bad resources", exception);
            }
            BTN_ResetValue.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            BTN_ResetValue.Dock = System.Windows.Forms.DockStyle.Right;
            BTN_ResetValue.FlatAppearance.BorderSize = 0;
            BTN_ResetValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_ResetValue.Location = new System.Drawing.Point(192, 0);
            BTN_ResetValue.Name = "BTN_ResetValue";
            BTN_ResetValue.Padding = new System.Windows.Forms.Padding(5);
            BTN_ResetValue.Size = new System.Drawing.Size(28, 28);
            BTN_ResetValue.TabIndex = 7;
            BTN_ResetValue.Visible = false;
            BTN_ResetValue.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // BTN_Action
            // 
            BTN_Action.FlatAppearance.BorderSize = 0;
            BTN_Action.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_Action.Location = new System.Drawing.Point(108, 2);
            BTN_Action.Name = "BTN_Action";
            BTN_Action.Size = new System.Drawing.Size(90, 24);
            BTN_Action.TabIndex = 8;
            BTN_Action.Text = "<action>";
            BTN_Action.UseVisualStyleBackColor = true;
            // 
            // InteractiveTextBox
            // 
            Controls.Add(BTN_Action);
            Controls.Add(BTN_ResetValue);
            Controls.Add(BTN_IncreaseValue);
            Controls.Add(BTN_DecreaseValue);
            Controls.Add(TB_ValueInput);
            Name = "InteractiveTextBox";
            Size = new System.Drawing.Size(226, 28);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
