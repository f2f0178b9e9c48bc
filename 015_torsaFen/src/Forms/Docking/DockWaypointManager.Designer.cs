using DarkUI.Controls;
using torsaFen.Properties;
using System.Drawing;
using System.Windows.Forms;
using static torsaFen.Forms.Docking.DockWaypointManager;

namespace torsaFen.Forms.Docking
{
    partial class DockWaypointManager
    {
        private SplitContainer MainContainer;
        private TableLayoutPanel TopMenuContainer;
        private DarkButton BTN_WaypointTab;
        private DarkButton BTN_RallyTab;
        private Panel WaypointParamsContainer;
        private Panel ContentPanel;
        private DarkButton BTN_FenceTab;
        private DarkTextBox LonInput;
        private DarkTextBox LatInput;
        private DarkLabel label2;
        private Panel LonContainer;
        private Panel LatContainer;
        private DarkLabel label1;
        private DarkLabel LBL_Command;
        private Panel HeadContainer;
        private Panel DynamicControls;
        private DarkLabel WaypointInfoLabel;
        private DarkListView WaypointList;
        private DarkContextMenu ChangeCommandMenu;
        private DarkContextMenu WaypointListContextMenu;
        private Panel WaypointListContainer;


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            MainContainer = new SplitContainer();
            WaypointListContainer = new System.Windows.Forms.Panel();
            WaypointList = new DarkUI.Controls.DarkListView();
            TopMenuContainer = new TableLayoutPanel();
            BTN_RallyTab = new DarkButton();
            BTN_FenceTab = new DarkButton();
            BTN_WaypointTab = new DarkButton();
            WaypointParamsContainer = new Panel();
            ContentPanel = new Panel();
            InfoLabelText = new DarkLabel();
            LonContainer = new Panel();
            LonInput = new DarkTextBox();
            label2 = new DarkLabel();
            LatContainer = new Panel();
            label1 = new DarkLabel();
            LatInput = new DarkTextBox();
            DynamicControls = new Panel();
            WaypointInfoLabel = new DarkLabel();
            HeadContainer = new Panel();
            LBL_Command = new DarkLabel();

            ChangeCommandMenu = new DarkContextMenu();

            WaypointListContextMenu = new DarkContextMenu();
            wpContextMoveUp = new System.Windows.Forms.ToolStripMenuItem();
            wpContextMoveDown = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            wpContextDelete = new System.Windows.Forms.ToolStripMenuItem();
            wpContextshowOnMap = new System.Windows.Forms.ToolStripMenuItem();
            wpContextRename = new System.Windows.Forms.ToolStripMenuItem();

            ((System.ComponentModel.ISupportInitialize)MainContainer).BeginInit();
            MainContainer.Panel1.SuspendLayout();
            MainContainer.Panel2.SuspendLayout();
            MainContainer.SuspendLayout();
            WaypointListContainer.SuspendLayout();
            TopMenuContainer.SuspendLayout();
            WaypointParamsContainer.SuspendLayout();
            ContentPanel.SuspendLayout();
            LonContainer.SuspendLayout();
            LatContainer.SuspendLayout();
            HeadContainer.SuspendLayout();
            WaypointListContextMenu.SuspendLayout();
            SuspendLayout();
            // 
            // MainContainer
            // 
            MainContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            MainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            MainContainer.Location = new System.Drawing.Point(0, 25);
            MainContainer.Name = "MainContainer";
            MainContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // MainContainer.Panel1
            // 
            MainContainer.Panel1.Controls.Add(WaypointListContainer);
            MainContainer.Panel1.Controls.Add(TopMenuContainer);
            MainContainer.Panel1.Padding = new System.Windows.Forms.Padding(3);
            // 
            // MainContainer.Panel2
            // 
            MainContainer.Panel2.Controls.Add(WaypointParamsContainer);
            MainContainer.Panel2.Padding = new System.Windows.Forms.Padding(3);
            MainContainer.Size = new System.Drawing.Size(310, 659);
            MainContainer.SplitterDistance = 363;
            MainContainer.TabIndex = 3;
            // 
            // WaypointListContainer
            // 
            WaypointListContainer.Controls.Add(WaypointList);
            WaypointListContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            WaypointListContainer.Location = new System.Drawing.Point(3, 31);
            WaypointListContainer.Name = "WaypointListContainer";
            WaypointListContainer.Padding = new System.Windows.Forms.Padding(3);
            WaypointListContainer.Size = new System.Drawing.Size(302, 327);
            WaypointListContainer.TabIndex = 2;
            //
            // WaypointList
            // 
            WaypointList.Dock = System.Windows.Forms.DockStyle.Fill;
            WaypointList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            WaypointList.Location = new System.Drawing.Point(3, 3);
            WaypointList.MultiSelect = true;
            WaypointList.Name = "WaypointList";
            WaypointList.Size = new System.Drawing.Size(296, 321);
            WaypointList.TabIndex = 0;
            // 
            // TopMenuContainer
            // 
            TopMenuContainer.ColumnCount = 3;
            TopMenuContainer.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33F));
            TopMenuContainer.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33F));
            TopMenuContainer.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 34F));
            TopMenuContainer.Controls.Add(BTN_RallyTab, 2, 0);
            TopMenuContainer.Controls.Add(BTN_FenceTab, 1, 0);
            TopMenuContainer.Controls.Add(BTN_WaypointTab, 0, 0);
            TopMenuContainer.Dock = System.Windows.Forms.DockStyle.Top;
            TopMenuContainer.Location = new System.Drawing.Point(3, 3);
            TopMenuContainer.Name = "TopMenuContainer";
            TopMenuContainer.RowCount = 1;
            TopMenuContainer.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            TopMenuContainer.Size = new System.Drawing.Size(302, 28);
            TopMenuContainer.TabIndex = 3;
            // 
            // BTN_RallyTab
            // 
            BTN_RallyTab.Dock = System.Windows.Forms.DockStyle.Fill;
            BTN_RallyTab.Location = new System.Drawing.Point(201, 3);
            BTN_RallyTab.Name = "BTN_RallyTab";
            BTN_RallyTab.Padding = new System.Windows.Forms.Padding(5);
            BTN_RallyTab.Size = new System.Drawing.Size(98, 22);
            BTN_RallyTab.TabIndex = 2;
            BTN_RallyTab.Text = "Rally";
            // 
            // BTN_FenceTab
            // 
            BTN_FenceTab.Dock = System.Windows.Forms.DockStyle.Fill;
            BTN_FenceTab.Location = new System.Drawing.Point(102, 3);
            BTN_FenceTab.Name = "BTN_FenceTab";
            BTN_FenceTab.Padding = new System.Windows.Forms.Padding(5);
            BTN_FenceTab.Size = new System.Drawing.Size(93, 22);
            BTN_FenceTab.TabIndex = 1;
            BTN_FenceTab.Text = "Fence";
            // 
            // BTN_WaypointTab
            // 
            BTN_WaypointTab.Dock = System.Windows.Forms.DockStyle.Fill;
            BTN_WaypointTab.Location = new System.Drawing.Point(3, 3);
            BTN_WaypointTab.Name = "BTN_WaypointTab";
            BTN_WaypointTab.Padding = new System.Windows.Forms.Padding(5);
            BTN_WaypointTab.Size = new System.Drawing.Size(93, 22);
            BTN_WaypointTab.TabIndex = 0;
            BTN_WaypointTab.Text = "Waypoint";
            // 
            // WaypointParamsContainer
            // 
            WaypointParamsContainer.Controls.Add(ContentPanel);
            WaypointParamsContainer.Controls.Add(HeadContainer);
            WaypointParamsContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            WaypointParamsContainer.Location = new System.Drawing.Point(3, 3);
            WaypointParamsContainer.Name = "WaypointParamsContainer";
            WaypointParamsContainer.Padding = new System.Windows.Forms.Padding(3);
            WaypointParamsContainer.Size = new System.Drawing.Size(302, 284);
            WaypointParamsContainer.TabIndex = 0;
            // 
            // ContentPanel
            // 
            ContentPanel.Controls.Add(InfoLabelText);
            ContentPanel.Controls.Add(LonContainer);
            ContentPanel.Controls.Add(LatContainer);
            ContentPanel.Controls.Add(DynamicControls);
            ContentPanel.Controls.Add(WaypointInfoLabel);
            ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            ContentPanel.Location = new System.Drawing.Point(3, 30);
            ContentPanel.Name = "ContentPanel";
            ContentPanel.Padding = new System.Windows.Forms.Padding(3);
            ContentPanel.Size = new System.Drawing.Size(296, 251);
            ContentPanel.TabIndex = 4;
            ContentPanel.Visible = false;
            // 
            // InfoLabelText
            // 
            InfoLabelText.Dock = System.Windows.Forms.DockStyle.Top;
            InfoLabelText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            InfoLabelText.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            InfoLabelText.Location = new System.Drawing.Point(3, 116);
            InfoLabelText.Name = "InfoLabelText";
            InfoLabelText.Padding = new System.Windows.Forms.Padding(3);
            InfoLabelText.Size = new System.Drawing.Size(290, 80);
            InfoLabelText.TabIndex = 8;
            InfoLabelText.Text = "Information";
            // 
            // LonContainer
            // 
            LonContainer.Controls.Add(LonInput);
            LonContainer.Controls.Add(label2);
            LonContainer.Dock = System.Windows.Forms.DockStyle.Top;
            LonContainer.Location = new System.Drawing.Point(3, 91);
            LonContainer.Name = "LonContainer";
            LonContainer.Padding = new System.Windows.Forms.Padding(3);
            LonContainer.Size = new System.Drawing.Size(290, 25);
            LonContainer.TabIndex = 7;
            // 
            // LonInput
            // 
            LonInput.BackColor = System.Drawing.Color.FromArgb(69, 73, 74);
            LonInput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            LonInput.Dock = System.Windows.Forms.DockStyle.Right;
            LonInput.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LonInput.Location = new System.Drawing.Point(177, 3);
            LonInput.Name = "LonInput";
            LonInput.Size = new System.Drawing.Size(110, 20);
            LonInput.TabIndex = 5;
            // 
            // label2
            // 
            label2.Dock = System.Windows.Forms.DockStyle.Left;
            label2.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            label2.Location = new System.Drawing.Point(3, 3);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(57, 19);
            label2.TabIndex = 3;
            label2.Text = "Longitude:";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LatContainer
            // 
            LatContainer.Controls.Add(label1);
            LatContainer.Controls.Add(LatInput);
            LatContainer.Dock = System.Windows.Forms.DockStyle.Top;
            LatContainer.Location = new System.Drawing.Point(3, 66);
            LatContainer.Name = "LatContainer";
            LatContainer.Padding = new System.Windows.Forms.Padding(3);
            LatContainer.Size = new System.Drawing.Size(290, 25);
            LatContainer.TabIndex = 6;
            // 
            // label1
            // 
            label1.Dock = System.Windows.Forms.DockStyle.Left;
            label1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            label1.Location = new System.Drawing.Point(3, 3);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(48, 19);
            label1.TabIndex = 2;
            label1.Text = "Latitude:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LatInput
            // 
            LatInput.BackColor = System.Drawing.Color.FromArgb(69, 73, 74);
            LatInput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            LatInput.Dock = System.Windows.Forms.DockStyle.Right;
            LatInput.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LatInput.Location = new System.Drawing.Point(177, 3);
            LatInput.Name = "LatInput";
            LatInput.Size = new System.Drawing.Size(110, 20);
            LatInput.TabIndex = 4;
            // 
            // DynamicControls
            // 
            DynamicControls.Dock = System.Windows.Forms.DockStyle.Top;
            DynamicControls.Location = new System.Drawing.Point(3, 27);
            DynamicControls.Name = "DynamicControls";
            DynamicControls.Size = new System.Drawing.Size(290, 39);
            DynamicControls.TabIndex = 2;
            // 
            // WaypointInfoLabel
            // 
            WaypointInfoLabel.AutoEllipsis = true;
            WaypointInfoLabel.Dock = System.Windows.Forms.DockStyle.Top;
            WaypointInfoLabel.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            WaypointInfoLabel.Location = new System.Drawing.Point(3, 3);
            WaypointInfoLabel.Name = "WaypointInfoLabel";
            WaypointInfoLabel.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            WaypointInfoLabel.Size = new System.Drawing.Size(290, 24);
            WaypointInfoLabel.TabIndex = 0;
            WaypointInfoLabel.Text = "Unknown Command";
            // 
            // HeadContainer
            // 
            HeadContainer.Controls.Add(LBL_Command);
            HeadContainer.Dock = System.Windows.Forms.DockStyle.Top;
            HeadContainer.Location = new System.Drawing.Point(3, 3);
            HeadContainer.Name = "HeadContainer";
            HeadContainer.Padding = new System.Windows.Forms.Padding(3);
            HeadContainer.Size = new System.Drawing.Size(296, 27);
            HeadContainer.TabIndex = 0;
            // 
            // LBL_Command
            // 
            LBL_Command.Cursor = System.Windows.Forms.Cursors.Hand;
            LBL_Command.Dock = System.Windows.Forms.DockStyle.Top;
            LBL_Command.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            LBL_Command.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_Command.Image = Resources.more;
            LBL_Command.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            LBL_Command.Location = new System.Drawing.Point(3, 3);
            LBL_Command.Name = "LBL_Command";
            LBL_Command.Padding = new System.Windows.Forms.Padding(3);
            LBL_Command.Size = new System.Drawing.Size(290, 21);
            LBL_Command.TabIndex = 0;
            LBL_Command.Text = "Waypoint";
            LBL_Command.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            LBL_Command.Visible = false;
            //
            // ChangeCommandMenu
            // 
            ChangeCommandMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            ChangeCommandMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            ChangeCommandMenu.Name = "ChangeCommandMenu";
            ChangeCommandMenu.Size = new System.Drawing.Size(61, 4);
            //
            // WaypointListContextMenu
            // 
            WaypointListContextMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            WaypointListContextMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            WaypointListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]{wpContextMoveUp, wpContextMoveDown, toolStripSeparator1, wpContextDelete, wpContextRename, wpContextshowOnMap});
            WaypointListContextMenu.Name = "WaypointListContextMenu";
            WaypointListContextMenu.Size = new System.Drawing.Size(154, 121);
            //
            // wpContextMoveUp
            // 
            wpContextMoveUp.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            wpContextMoveUp.Image = Resources.moveUp_b;
            wpContextMoveUp.Name = "wpContextMoveUp";
            wpContextMoveUp.Size = new System.Drawing.Size(180, 22);
            wpContextMoveUp.Text = "Move up";
            // 
            // wpContextMoveDown
            // 
            wpContextMoveDown.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            wpContextMoveDown.Image = Resources.moveDown_b;
            wpContextMoveDown.Name = "wpContextMoveDown";
            wpContextMoveDown.Size = new System.Drawing.Size(180, 22);
            wpContextMoveDown.Text = "Move down";            
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            toolStripSeparator1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // wpContextDelete
            // 
            wpContextDelete.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            wpContextDelete.Image = Resources.reset_b;
            wpContextDelete.Name = "wpContextDelete";
            wpContextDelete.Size = new System.Drawing.Size(153, 22);
            wpContextDelete.Text = "Delete selected";
            // 
            // wpContextRename
            // 
            wpContextRename.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            wpContextRename.Name = "wpContextRename";
            wpContextRename.Size = new System.Drawing.Size(153, 22);
            wpContextRename.Text = "Rename";
            // 
            // wpContextshowOnMap
            // 
            wpContextshowOnMap.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            wpContextshowOnMap.Image = Resources.folowDisabled_b;
            wpContextshowOnMap.Name = "wpContextshowOnMap";
            wpContextshowOnMap.Size = new System.Drawing.Size(180, 22);
            wpContextshowOnMap.Text = "Show on map";
            //
            // DockWaypointManager
            // 
            Controls.Add(MainContainer);
            DefaultDockArea = DarkUI.Docking.DarkDockArea.Right;
            DockText = "Waypoint manager";
            Name = "DockWaypointManager";
            SerializationKey = "DockWaypointManager";
            Size = new System.Drawing.Size(310, 684);
            MainContainer.Panel1.ResumeLayout(false);
            MainContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)MainContainer).EndInit();
            MainContainer.ResumeLayout(false);
            WaypointListContainer.ResumeLayout(false);
            TopMenuContainer.ResumeLayout(false);
            WaypointParamsContainer.ResumeLayout(false);
            ContentPanel.ResumeLayout(false);
            LonContainer.ResumeLayout(false);
            LonContainer.PerformLayout();
            LatContainer.ResumeLayout(false);
            LatContainer.PerformLayout();
            HeadContainer.ResumeLayout(false);
            WaypointListContextMenu.ResumeLayout(false);
            ResumeLayout(false);

        }

        #endregion

    }
}
