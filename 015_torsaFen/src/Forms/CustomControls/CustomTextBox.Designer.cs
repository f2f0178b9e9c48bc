namespace torsaFen.Forms.CustomControls
{
    partial class CustomTextBox
    {
        public System.Windows.Forms.Button BTN_Decrease;
        public System.Windows.Forms.Button BTN_Increase;
        public DarkUI.Controls.DarkTextBox InputField;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        public void InitializeComponent()
        {
            InputField = new DarkUI.Controls.DarkTextBox();
            BTN_Increase = new System.Windows.Forms.Button();
            BTN_Decrease = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // InputField
            // 
            InputField.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            InputField.Dock = System.Windows.Forms.DockStyle.Fill;
            InputField.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            InputField.Location = new System.Drawing.Point(20, 0);
            InputField.Name = "InputField";
            InputField.Size = new System.Drawing.Size(141, 21);
            InputField.TabIndex = 2;
            InputField.Text = "0";
            InputField.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            InputField.MouseClick += InputField_MouseClick;
            InputField.TextChanged += textBox1_TextChanged;
            InputField.KeyPress += InputField_KeyPress;
            // 
            // BTN_Increase
            // 
            BTN_Increase.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_Increase.BackgroundImage = MainView.isDayMode ? Properties.Resources.plus : Properties.Resources.plus_b;
            BTN_Increase.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            BTN_Increase.Cursor = System.Windows.Forms.Cursors.Hand;
            BTN_Increase.Dock = System.Windows.Forms.DockStyle.Right;
            BTN_Increase.FlatAppearance.BorderSize = 0;
            BTN_Increase.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_Increase.Location = new System.Drawing.Point(161, 0);
            BTN_Increase.Name = "BTN_Increase";
            BTN_Increase.Size = new System.Drawing.Size(20, 21);
            BTN_Increase.TabIndex = 1;
            BTN_Increase.UseVisualStyleBackColor = true;
            BTN_Increase.Click += BTN_Increase_Click;
            // 
            // BTN_Decrease
            // 
            BTN_Decrease.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_Decrease.BackgroundImage = MainView.isDayMode ? Properties.Resources.minus : Properties.Resources.minus_b;
            BTN_Decrease.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            BTN_Decrease.Cursor = System.Windows.Forms.Cursors.Hand;
            BTN_Decrease.Dock = System.Windows.Forms.DockStyle.Left;
            BTN_Decrease.FlatAppearance.BorderSize = 0;
            BTN_Decrease.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_Decrease.Location = new System.Drawing.Point(0, 0);
            BTN_Decrease.Name = "BTN_Decrease";
            BTN_Decrease.Size = new System.Drawing.Size(20, 21);
            BTN_Decrease.TabIndex = 0;
            BTN_Decrease.UseVisualStyleBackColor = true;
            BTN_Decrease.Click += BTN_Decrease_Click;
            // 
            // CustomTextBox
            // 
            Controls.Add(InputField);
            Controls.Add(BTN_Increase);
            Controls.Add(BTN_Decrease);
            Name = "CustomTextBox";
            Size = new System.Drawing.Size(181, 21);
            ResumeLayout(false);
            PerformLayout();
        }


        #endregion

    }
}
