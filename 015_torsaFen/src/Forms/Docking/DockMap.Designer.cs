namespace torsaFen.Forms.Docking
{
    partial class DockMap
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MapPlanningToolsMenu = new DarkUI.Controls.DarkContextMenu();
            this.insertSpecialActionWaypoint = new System.Windows.Forms.ToolStripMenuItem();
            this.reverseMissionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSelectedWaypointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAltitudeOverTerrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.insertWaypointBeforeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertWaypointAfterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertPTCAfterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAsCurrentWaypointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MapActionsMenu = new DarkUI.Controls.DarkContextMenu();
            this.flyHereAndLoiterToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.flyToWaypointDialogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setCameraPointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowCameraPOIList = new System.Windows.Forms.ToolStripMenuItem();
            this.refineUavGpsPositionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refineUavGpsPositionToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            ToolsPanel = new System.Windows.Forms.Panel();
            BTN_wp_Takeoff = new System.Windows.Forms.Button();
            BTN_wp_POI = new System.Windows.Forms.Button();
            BTN_wp_Coridor = new System.Windows.Forms.Button();
            BTN_wp_Survey = new System.Windows.Forms.Button();
            BTN_wp_Loiter = new System.Windows.Forms.Button();
            BTN_wp_Land = new System.Windows.Forms.Button();
            BTN_wp_Waypoint = new System.Windows.Forms.Button();

            WeatherPanel = new System.Windows.Forms.Panel();
            WeatherIcon = new System.Windows.Forms.PictureBox();
            WeatherInfoString1 = new DarkUI.Controls.DarkLabel();
            toolTip = new System.Windows.Forms.ToolTip(this.components);
            BTN_ZoomOut = new System.Windows.Forms.Button();
            BTN_ZoomIn = new System.Windows.Forms.Button();
            MapInfoPanel = new System.Windows.Forms.Panel();
            LBL_AMSL = new DarkUI.Controls.DarkLabel();
            LBL_amsl = new DarkUI.Controls.DarkLabel();
            LBL_ZOOM = new DarkUI.Controls.DarkLabel();
            LBL_zoom = new DarkUI.Controls.DarkLabel();
            LBL_MissionDistance = new DarkUI.Controls.DarkLabel();
            LBL_mission_distance = new DarkUI.Controls.DarkLabel();
            LBL_coordinates = new DarkUI.Controls.DarkLabel();
            MainMap = new GMap.NET.WindowsForms.GMapControl();
            BTN_StartAutoMission = new DarkUI.Controls.DarkButton();
            BTN_Hold = new DarkUI.Controls.DarkButton();
            BTN_Resume = new DarkUI.Controls.DarkButton();
            BTN_Land = new DarkUI.Controls.DarkButton();
            BTN_Return = new DarkUI.Controls.DarkButton();
            FenceToolsPanel = new System.Windows.Forms.Panel();
            BTN_wp_RallyPoint = new System.Windows.Forms.Button();
            BTN_wp_NoFlyCircle = new System.Windows.Forms.Button();
            BTN_wp_NoFlyRect = new System.Windows.Forms.Button();
            ITB_ChangeLoiterYaw = new CustomControls.InteractiveTextBox();
            ITB_ChangeLoiterRadius = new CustomControls.InteractiveTextBox();
            ITB_ChangeAltitude = new CustomControls.InteractiveTextBox();
            ITB_ChangeAirspeed = new CustomControls.InteractiveTextBox();
            RallyToolsPanel = new System.Windows.Forms.Panel();

            this.MapPlanningToolsMenu.SuspendLayout();
            this.MapActionsMenu.SuspendLayout();
            ToolsPanel.SuspendLayout();
            WeatherPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(WeatherIcon)).BeginInit();
            MapInfoPanel.SuspendLayout();
            FenceToolsPanel.SuspendLayout();
            RallyToolsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MapPlanningToolsMenu
            // 
            this.MapPlanningToolsMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            this.MapPlanningToolsMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.MapPlanningToolsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertSpecialActionWaypoint,
            this.reverseMissionToolStripMenuItem,
            this.deleteSelectedWaypointToolStripMenuItem,
            this.setAltitudeOverTerrainToolStripMenuItem,
            this.toolStripSeparator1,
            this.insertWaypointBeforeToolStripMenuItem,
            this.insertWaypointAfterToolStripMenuItem,
            this.insertPTCAfterToolStripMenuItem,
            this.toolStripSeparator1,
            this.setAsCurrentWaypointToolStripMenuItem});
            this.MapPlanningToolsMenu.Name = "MapPlanningToolsMenu";
            this.MapPlanningToolsMenu.Size = new System.Drawing.Size(198, 172);
            // 
            // insertSpecialActionWaypoint
            // 
            this.insertSpecialActionWaypoint.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertSpecialActionWaypoint.Name = "insertSpecialActionWaypoint";
            this.insertSpecialActionWaypoint.Size = new System.Drawing.Size(197, 22);
            this.insertSpecialActionWaypoint.Text = "Add action here";
            // 
            // reverseMissionToolStripMenuItem
            // 
            this.reverseMissionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.reverseMissionToolStripMenuItem.Name = "reverseMissionToolStripMenuItem";
            this.reverseMissionToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.reverseMissionToolStripMenuItem.Text = "Reverse mission";
            this.reverseMissionToolStripMenuItem.Click += new System.EventHandler(this.reverseMissionToolStripMenuItem_Click);
            // 
            // deleteSelectedWaypointToolStripMenuItem
            // 
            this.deleteSelectedWaypointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.deleteSelectedWaypointToolStripMenuItem.Name = "deleteSelectedWaypointToolStripMenuItem";
            this.deleteSelectedWaypointToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.deleteSelectedWaypointToolStripMenuItem.Text = "Delete waypoint";
            this.deleteSelectedWaypointToolStripMenuItem.Click += new System.EventHandler(this.deleteSelectedWaypointToolStripMenuItem_Click);
            // 
            // setAltitudeOverTerrainToolStripMenuItem
            // 
            this.setAltitudeOverTerrainToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setAltitudeOverTerrainToolStripMenuItem.Name = "setAltitudeOverTerrainToolStripMenuItem";
            this.setAltitudeOverTerrainToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.setAltitudeOverTerrainToolStripMenuItem.Text = "Set altitude over terrain";
            this.setAltitudeOverTerrainToolStripMenuItem.Click += new System.EventHandler(this.setAltitudeOverTerrainToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(194, 6);
            // 
            // insertWaypointBeforeToolStripMenuItem
            // 
            this.insertWaypointBeforeToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertWaypointBeforeToolStripMenuItem.Name = "insertWaypointBeforeToolStripMenuItem";
            this.insertWaypointBeforeToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertWaypointBeforeToolStripMenuItem.Text = "Insert waypoint before";
            this.insertWaypointBeforeToolStripMenuItem.Click += new System.EventHandler(this.insertWaypointBeforeToolStripMenuItem_Click);
            // 
            // insertWaypointAfterToolStripMenuItem
            // 
            this.insertWaypointAfterToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertWaypointAfterToolStripMenuItem.Name = "insertWaypointAfterToolStripMenuItem";
            this.insertWaypointAfterToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertWaypointAfterToolStripMenuItem.Text = "Insert waypoint after";
            this.insertWaypointAfterToolStripMenuItem.Click += new System.EventHandler(this.insertWaypointAfterToolStripMenuItem_Click);
            // 
            // insertPTCAfterToolStripMenuItem
            // 
            this.insertPTCAfterToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertPTCAfterToolStripMenuItem.Name = "insertPTCAfterToolStripMenuItem";
            this.insertPTCAfterToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertPTCAfterToolStripMenuItem.Text = "Insert PTC after";
            this.insertPTCAfterToolStripMenuItem.Click += new System.EventHandler(this.insertPTCAfterToolStripMenuItem_Click);
            // 
            // setAsCurrentWaypointToolStripMenuItem
            // 
            this.setAsCurrentWaypointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setAsCurrentWaypointToolStripMenuItem.Name = "setAsCurrentWaypointToolStripMenuItem";
            this.setAsCurrentWaypointToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.setAsCurrentWaypointToolStripMenuItem.Text = "Set as current waypoint";
            this.setAsCurrentWaypointToolStripMenuItem.Click += new System.EventHandler(this.setAsCurrentWaypointToolStripMenuItem_Click);
            // 
            // MapActionsMenu
            // 
            this.MapActionsMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            this.MapActionsMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.MapActionsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.flyHereAndLoiterToolStripMenuItem1,
            this.flyToWaypointDialogToolStripMenuItem,
            this.setCameraPointToolStripMenuItem,
            this.ShowCameraPOIList,
            new System.Windows.Forms.ToolStripSeparator()});
            this.MapActionsMenu.Name = "darkContextMenu";
            this.MapActionsMenu.Size = new System.Drawing.Size(131, 26);
            this.MapActionsMenu.Text = "Point Camera Here";
            // 
            // flyHereAndLoiterToolStripMenuItem1
            // 
            this.flyHereAndLoiterToolStripMenuItem1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.flyHereAndLoiterToolStripMenuItem1.Name = "flyHereAndLoiterToolStripMenuItem1";
            this.flyHereAndLoiterToolStripMenuItem1.Size = new System.Drawing.Size(130, 22);
            this.flyHereAndLoiterToolStripMenuItem1.Text = "Loiter here";
            this.flyHereAndLoiterToolStripMenuItem1.Click += new System.EventHandler(this.goToLocation);
            // 
            // flyToWaypointDialogToolStripMenuItem
            // 
            this.flyToWaypointDialogToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.flyToWaypointDialogToolStripMenuItem.Name = "flyToWaypointDialogToolStripMenuItem";
            this.flyToWaypointDialogToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.flyToWaypointDialogToolStripMenuItem.Text = "Set next waypoint.";
            this.flyToWaypointDialogToolStripMenuItem.Click += new System.EventHandler(this.goNextWaypointDialog);
            // 
            // setCameraPointToolStripMenuItem
            // 
            this.setCameraPointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setCameraPointToolStripMenuItem.Name = "setCameraPointToolStripMenuItem";
            this.setCameraPointToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.setCameraPointToolStripMenuItem.Text = "Set Camera Point";
            this.setCameraPointToolStripMenuItem.Click += new System.EventHandler(this.SetCameraPointDialog);
            // 
            // ShowCameraPOIList
            // 
            this.ShowCameraPOIList.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.ShowCameraPOIList.Name = "ShowCameraPOIList";
            this.ShowCameraPOIList.Size = new System.Drawing.Size(130, 22);
            this.ShowCameraPOIList.Text = "Show Camera Points List";
            this.ShowCameraPOIList.Click += new System.EventHandler(this.ShowCameraPOIListDialog);
            // 
            // refineUavGpsPositionToolStripMenuItem
            // 
            this.refineUavGpsPositionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.refineUavGpsPositionToolStripMenuItem.Name = "refineUavGpsPositionToolStripMenuItem";
            this.refineUavGpsPositionToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.refineUavGpsPositionToolStripMenuItem.Text = "Refine UAV GPS Position.";
            this.refineUavGpsPositionToolStripMenuItem.Click += new System.EventHandler(this.refineUavGPSPosition);
            this.MapActionsMenu.Items.Add(this.refineUavGpsPositionToolStripMenuItem);
            // 
            // refineUavGpsPositionToolStripMenuItem2
            // 
            this.refineUavGpsPositionToolStripMenuItem2.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.refineUavGpsPositionToolStripMenuItem2.Name = "refineUavGpsPositionToolStripMenuItem2";
            this.refineUavGpsPositionToolStripMenuItem2.Size = new System.Drawing.Size(130, 22);
            this.refineUavGpsPositionToolStripMenuItem2.Text = "Refine UAV GPS Position.";
            this.refineUavGpsPositionToolStripMenuItem2.Click += new System.EventHandler(this.refineUavGPSPosition);
            this.MapPlanningToolsMenu.Items.Add(this.refineUavGpsPositionToolStripMenuItem2);
            // 
            // ToolsPanel
            // 
            ToolsPanel.Controls.Add(BTN_wp_Takeoff);
            ToolsPanel.Controls.Add(BTN_wp_Waypoint);
            ToolsPanel.Controls.Add(BTN_wp_Loiter);
            ToolsPanel.Controls.Add(BTN_wp_Coridor);
            ToolsPanel.Controls.Add(BTN_wp_Survey);
            ToolsPanel.Controls.Add(BTN_wp_Land);
            ToolsPanel.Controls.Add(BTN_wp_POI);
            ToolsPanel.Location = new System.Drawing.Point(6, 6);
            ToolsPanel.Name = "ToolsPanel";
            ToolsPanel.Padding = new System.Windows.Forms.Padding(3);
            ToolsPanel.Size = new System.Drawing.Size(36, 254);
            ToolsPanel.TabIndex = 19;
            // 
            // BTN_wp_Takeoff
            // 
            BTN_wp_Takeoff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Takeoff.BackColor = System.Drawing.Color.Transparent;
            BTN_wp_Takeoff.BackgroundImage = torsaFen.Properties.Resources.takeoff;
            BTN_wp_Takeoff.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Takeoff.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Takeoff.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Takeoff.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Takeoff.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Takeoff.Location = new System.Drawing.Point(3, 3);
            BTN_wp_Takeoff.Name = "BTN_wp_Takeoff";
            BTN_wp_Takeoff.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Takeoff.TabIndex = 7;
            BTN_wp_Takeoff.Tag = "Takeoff";
            BTN_wp_Takeoff.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Takeoff.UseVisualStyleBackColor = false; 

            BTN_wp_POI.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_POI.BackgroundImage = torsaFen.Properties.Resources.poi;
            BTN_wp_POI.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_POI.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_POI.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_POI.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_POI.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_POI.Location = new System.Drawing.Point(3, 219);
            BTN_wp_POI.Name = "BTN_wp_POI";
            BTN_wp_POI.Size = new System.Drawing.Size(30, 30);
            BTN_wp_POI.TabIndex = 0;
            BTN_wp_POI.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolTip.SetToolTip(BTN_wp_POI, "Point Camera");
            BTN_wp_POI.UseVisualStyleBackColor = true;

            BTN_wp_Coridor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Coridor.BackgroundImage = torsaFen.Properties.Resources.corridor;
            BTN_wp_Coridor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Coridor.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Coridor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Coridor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Coridor.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Coridor.Location = new System.Drawing.Point(3, 147);
            BTN_wp_Coridor.Name = "BTN_wp_Coridor";
            BTN_wp_Coridor.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Coridor.TabIndex = 13;
            BTN_wp_Coridor.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Coridor.UseVisualStyleBackColor = true;

            BTN_wp_Survey.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Survey.BackgroundImage = torsaFen.Properties.Resources.survey;
            BTN_wp_Survey.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Survey.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Survey.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Survey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Survey.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Survey.Location = new System.Drawing.Point(3, 111);
            BTN_wp_Survey.Name = "BTN_wp_Survey";
            BTN_wp_Survey.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Survey.TabIndex = 11;
            BTN_wp_Survey.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Survey.UseVisualStyleBackColor = true;

            BTN_wp_Loiter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Loiter.BackgroundImage = torsaFen.Properties.Resources.loiter;
            BTN_wp_Loiter.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Loiter.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Loiter.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Loiter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Loiter.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Loiter.Location = new System.Drawing.Point(3, 75);
            BTN_wp_Loiter.Name = "BTN_wp_Loiter";
            BTN_wp_Loiter.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Loiter.TabIndex = 10;
            BTN_wp_Loiter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Loiter.UseVisualStyleBackColor = true;

            BTN_wp_Land.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Land.BackgroundImage = torsaFen.Properties.Resources.land;
            BTN_wp_Land.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Land.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Land.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Land.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Land.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Land.Location = new System.Drawing.Point(3, 183);
            BTN_wp_Land.Name = "BTN_wp_Land";
            BTN_wp_Land.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Land.TabIndex = 9;
            BTN_wp_Land.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Land.UseVisualStyleBackColor = true;

            // 
            // BTN_wp_Waypoint
            // 
            BTN_wp_Waypoint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_Waypoint.BackgroundImage = torsaFen.Properties.Resources.waypoint;
            BTN_wp_Waypoint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_Waypoint.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_Waypoint.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_Waypoint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_Waypoint.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_Waypoint.Location = new System.Drawing.Point(3, 39);
            BTN_wp_Waypoint.Name = "BTN_wp_Waypoint";
            BTN_wp_Waypoint.Size = new System.Drawing.Size(30, 30);
            BTN_wp_Waypoint.TabIndex = 8;
            BTN_wp_Waypoint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_Waypoint.UseVisualStyleBackColor = true;

            // 
            // WeatherPanel
            // 
            WeatherPanel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            WeatherPanel.Controls.Add(WeatherIcon);
            WeatherPanel.Controls.Add(WeatherInfoString1);
            WeatherPanel.Location = new System.Drawing.Point(776, 6);
            WeatherPanel.Name = "WeatherPanel";
            WeatherPanel.Size = new System.Drawing.Size(223, 32);
            WeatherPanel.TabIndex = 25;
            WeatherPanel.Visible = false;
            // 
            // WeatherIcon
            // 
            WeatherIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            WeatherIcon.Location = new System.Drawing.Point(3, 3);
            WeatherIcon.Name = "WeatherIcon";
            WeatherIcon.Size = new System.Drawing.Size(25, 25);
            WeatherIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            WeatherIcon.TabIndex = 2;
            WeatherIcon.TabStop = false;
            // 
            // WeatherInfoString1
            // 
            WeatherInfoString1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            WeatherInfoString1.Location = new System.Drawing.Point(34, 9);
            WeatherInfoString1.Name = "WeatherInfoString1";
            WeatherInfoString1.Size = new System.Drawing.Size(222, 17);
            WeatherInfoString1.TabIndex = 0;
            WeatherInfoString1.Text = "No Weather Info";

            // 
            // BTN_ZoomOut
            // 
            BTN_ZoomOut.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            BTN_ZoomOut.BackgroundImage = torsaFen.Properties.Resources.minus;
            BTN_ZoomOut.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            BTN_ZoomOut.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_ZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_ZoomOut.Location = new System.Drawing.Point(6, 578);
            BTN_ZoomOut.Name = "BTN_ZoomOut";
            BTN_ZoomOut.Padding = new System.Windows.Forms.Padding(5);
            BTN_ZoomOut.Size = new System.Drawing.Size(31, 31);
            BTN_ZoomOut.TabIndex = 27;
            this.toolTip.SetToolTip(BTN_ZoomOut, "Zoom out");
            BTN_ZoomOut.UseVisualStyleBackColor = true;
            BTN_ZoomOut.Click += new System.EventHandler(this.BTN_ZoomOut_Click);
            // 
            // BTN_ZoomIn
            // 
            BTN_ZoomIn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            BTN_ZoomIn.BackgroundImage = torsaFen.Properties.Resources.plus;
            BTN_ZoomIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            BTN_ZoomIn.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_ZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_ZoomIn.Location = new System.Drawing.Point(6, 541);
            BTN_ZoomIn.Name = "BTN_ZoomIn";
            BTN_ZoomIn.Padding = new System.Windows.Forms.Padding(5);
            BTN_ZoomIn.Size = new System.Drawing.Size(31, 31);
            BTN_ZoomIn.TabIndex = 26;
            this.toolTip.SetToolTip(BTN_ZoomIn, "Zoom in");
            BTN_ZoomIn.UseVisualStyleBackColor = true;
            BTN_ZoomIn.Click += new System.EventHandler(this.BTN_ZoomIn_Click);
            // 
            // MapInfoPanel
            // 
            MapInfoPanel.AutoSize = false;
            MapInfoPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            MapInfoPanel.Controls.Add(LBL_AMSL);
            MapInfoPanel.Controls.Add(LBL_amsl);
            MapInfoPanel.Controls.Add(LBL_ZOOM);
            MapInfoPanel.Controls.Add(LBL_zoom);
            MapInfoPanel.Controls.Add(LBL_MissionDistance);
            MapInfoPanel.Controls.Add(LBL_mission_distance);
            MapInfoPanel.Controls.Add(LBL_coordinates);
            MapInfoPanel.Location = new System.Drawing.Point(43, 569);
            MapInfoPanel.Name = "MapInfoPanel";
            MapInfoPanel.Padding = new System.Windows.Forms.Padding(3);
            MapInfoPanel.Size = new System.Drawing.Size(250, 40);
            MapInfoPanel.TabIndex = 29;
          
            // 
            // LBL_AMSL
            // 
            LBL_AMSL.AutoSize = true;
            LBL_AMSL.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_AMSL.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_AMSL.Location = new System.Drawing.Point(164, 3);
            LBL_AMSL.Name = "LBL_AMSL";
            LBL_AMSL.Size = new System.Drawing.Size(24, 13);
            LBL_AMSL.TabIndex = 3;
            LBL_AMSL.Text = "0 m";
            // 
            // LBL_amsl
            // 
            LBL_amsl.AutoSize = true;
            LBL_amsl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_amsl.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_amsl.Location = new System.Drawing.Point(117, 3);
            LBL_amsl.Name = "LBL_amsl";
            LBL_amsl.Size = new System.Drawing.Size(80, 13);
            LBL_amsl.TabIndex = 2;
            LBL_amsl.Text = "  AMSL:";
            // 
            // LBL_ZOOM
            // 
            LBL_ZOOM.AutoSize = true;
            LBL_ZOOM.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_ZOOM.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_ZOOM.Location = new System.Drawing.Point(230, 3);
            LBL_ZOOM.Name = "LBL_ZOOM";
            LBL_ZOOM.Size = new System.Drawing.Size(24, 13);
            LBL_ZOOM.TabIndex = 3;
            LBL_ZOOM.Text = "0";
            // 
            // LBL_zoom
            // 
            LBL_zoom.AutoSize = true;
            LBL_zoom.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_zoom.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_zoom.Location = new System.Drawing.Point(195, 3);
            LBL_zoom.Name = "LBL_zoom";
            LBL_zoom.Size = new System.Drawing.Size(80, 13);
            LBL_zoom.TabIndex = 2;
            LBL_zoom.Text = " ZOOM:";
            // 
            // LBL_MissionDistance
            // 
            LBL_MissionDistance.AutoSize = true;
            LBL_MissionDistance.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_MissionDistance.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_MissionDistance.Location = new System.Drawing.Point(93, 3);
            LBL_MissionDistance.Name = "LBL_MissionDistance";
            LBL_MissionDistance.Size = new System.Drawing.Size(24, 13);
            LBL_MissionDistance.TabIndex = 1;
            LBL_MissionDistance.Text = "0 m";
            // 
            // LBL_mission_distance
            // 
            LBL_mission_distance.AutoSize = true;
            LBL_mission_distance.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            LBL_mission_distance.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_mission_distance.Location = new System.Drawing.Point(3, 3);
            LBL_mission_distance.Name = "LBL_mission_distance";
            LBL_mission_distance.Size = new System.Drawing.Size(90, 13);
            LBL_mission_distance.TabIndex = 0;
            LBL_mission_distance.Text = "Mission Distance:";
            // 
            // LBL_coordinates
            // 
            LBL_coordinates.AutoSize = true;
            LBL_coordinates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            LBL_coordinates.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LBL_coordinates.Location = new System.Drawing.Point(3, 23);
            LBL_coordinates.Name = "LBL_coordinates";
            LBL_coordinates.Size = new System.Drawing.Size(90, 13);
            LBL_coordinates.TabIndex = 0;
            LBL_coordinates.Text = "0    0";
            // 
            // MainMap
            // 
            MainMap.Bearing = 0F;
            MainMap.CanDragMap = true;
            MainMap.ContextMenuStrip = this.MapPlanningToolsMenu;
            MainMap.BackColor = System.Drawing.Color.Black;
            MainMap.Dock = System.Windows.Forms.DockStyle.Fill;
            MainMap.EmptyTileColor = System.Drawing.Color.Gray;
            MainMap.GrayScaleMode = false;
            MainMap.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
            MainMap.IsZoomChanged = false;
            MainMap.LevelsKeepInMemory = 5;
            MainMap.Location = new System.Drawing.Point(3, 3);
            MainMap.MarkersEnabled = true;
            MainMap.MaxZoom = 24;
            MainMap.MinZoom = 0;
            MainMap.MouseWheelZoomEnabled = true;
            MainMap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionWithoutCenter;
            MainMap.Name = "MainMap";
            MainMap.NegativeMode = false;
            MainMap.PolygonsEnabled = true;
            MainMap.RetryLoadTile = 0;
            MainMap.RoutesEnabled = true;
            MainMap.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Fractional;
            MainMap.SelectedAreaFillColor = System.Drawing.Color.FromArgb(33, 65, 105, 225);
            MainMap.ShowTileGridLines = false;
            MainMap.Size = new System.Drawing.Size(999, 609);
            MainMap.TabIndex = 18;
            MainMap.Zoom = 3D;
            MainMap.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MainMap_MouseDoubleClick);
            // 
            // BTN_StartAutoMission
            // 
            BTN_StartAutoMission.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            BTN_StartAutoMission.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_StartAutoMission.Location = new System.Drawing.Point(424, 579);
            BTN_StartAutoMission.Name = "BTN_StartAutoMission";
            BTN_StartAutoMission.Padding = new System.Windows.Forms.Padding(5);
            BTN_StartAutoMission.Size = new System.Drawing.Size(156, 30);
            BTN_StartAutoMission.TabIndex = 0;
            BTN_StartAutoMission.Text = "Start Mission";
            BTN_StartAutoMission.Visible = false;
            // 
            // BTN_Hold
            // 
            BTN_Hold.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            BTN_Hold.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_Hold.Location = new System.Drawing.Point(342, 579);
            BTN_Hold.Name = "BTN_Hold";
            BTN_Hold.Padding = new System.Windows.Forms.Padding(5);
            BTN_Hold.Size = new System.Drawing.Size(75, 30);
            BTN_Hold.TabIndex = 1;
            BTN_Hold.Text = "Hold";
            BTN_Hold.Visible = false;

            // 
            // BTN_Resume
            // 
            BTN_Resume.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            BTN_Resume.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_Resume.Location = new System.Drawing.Point(423, 579);
            BTN_Resume.Name = "BTN_Resume";
            BTN_Resume.Padding = new System.Windows.Forms.Padding(5);
            BTN_Resume.Size = new System.Drawing.Size(75, 30);
            BTN_Resume.TabIndex = 2;
            BTN_Resume.Text = "Resume";
            BTN_Resume.Visible = false;

            // 
            // BTN_Land
            // 
            BTN_Land.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            BTN_Land.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_Land.Location = new System.Drawing.Point(504, 579);
            BTN_Land.Name = "BTN_Land";
            BTN_Land.Padding = new System.Windows.Forms.Padding(5);
            BTN_Land.Size = new System.Drawing.Size(75, 30);
            BTN_Land.TabIndex = 36;
            BTN_Land.Text = "Land";
            BTN_Land.Visible = false;
            // 
            // BTN_Return
            // 
            BTN_Return.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            BTN_Return.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_Return.Location = new System.Drawing.Point(585, 579);
            BTN_Return.Name = "BTN_Return";
            BTN_Return.Padding = new System.Windows.Forms.Padding(5);
            BTN_Return.Size = new System.Drawing.Size(75, 30);
            BTN_Return.TabIndex = 37;
            BTN_Return.Text = "Return";
            BTN_Return.Visible = false;
            // 
            // FenceToolsPanel
            // 
            FenceToolsPanel.Controls.Add(BTN_wp_NoFlyCircle);
            FenceToolsPanel.Controls.Add(BTN_wp_NoFlyRect);
            FenceToolsPanel.Location = new System.Drawing.Point(45, 6);
            FenceToolsPanel.Name = "FenceToolsPanel";
            FenceToolsPanel.Padding = new System.Windows.Forms.Padding(3);
            FenceToolsPanel.Size = new System.Drawing.Size(36, 72);
            FenceToolsPanel.TabIndex = 42;
            // 
            // BTN_wp_RallyPoint
            // 
            BTN_wp_RallyPoint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_RallyPoint.BackgroundImage = torsaFen.Properties.Resources.rally;
            BTN_wp_RallyPoint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_RallyPoint.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_RallyPoint.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_RallyPoint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_RallyPoint.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_RallyPoint.Location = new System.Drawing.Point(3, 3);
            BTN_wp_RallyPoint.Name = "BTN_wp_RallyPoint";
            BTN_wp_RallyPoint.Size = new System.Drawing.Size(30, 30);
            BTN_wp_RallyPoint.TabIndex = 17;
            BTN_wp_RallyPoint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_RallyPoint.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_NoFlyCircle
            // 
            BTN_wp_NoFlyCircle.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_NoFlyCircle.BackgroundImage = torsaFen.Properties.Resources.geoCircle;
            BTN_wp_NoFlyCircle.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_NoFlyCircle.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_NoFlyCircle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_NoFlyCircle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_NoFlyCircle.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_NoFlyCircle.Location = new System.Drawing.Point(3, 39);
            BTN_wp_NoFlyCircle.Name = "BTN_wp_NoFlyCircle";
            BTN_wp_NoFlyCircle.Size = new System.Drawing.Size(30, 30);
            BTN_wp_NoFlyCircle.TabIndex = 16;
            BTN_wp_NoFlyCircle.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_NoFlyCircle.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_NoFlyRect
            // 
            BTN_wp_NoFlyRect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BTN_wp_NoFlyRect.BackgroundImage = torsaFen.Properties.Resources.geoPoly;
            BTN_wp_NoFlyRect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            BTN_wp_NoFlyRect.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            BTN_wp_NoFlyRect.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            BTN_wp_NoFlyRect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_wp_NoFlyRect.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            BTN_wp_NoFlyRect.Location = new System.Drawing.Point(3, 3);
            BTN_wp_NoFlyRect.Name = "BTN_wp_NoFlyRect";
            BTN_wp_NoFlyRect.Size = new System.Drawing.Size(30, 30);
            BTN_wp_NoFlyRect.TabIndex = 15;
            BTN_wp_NoFlyRect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            BTN_wp_NoFlyRect.UseVisualStyleBackColor = true;
            // 
            // ITB_ChangeLoiterYaw
            // 
            ITB_ChangeLoiterYaw.ActionText = "Set Loiter Yaw (deg)";
            ITB_ChangeLoiterYaw.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            ITB_ChangeLoiterYaw.Increment = 1F;
            ITB_ChangeLoiterYaw.IsDegreesValue = true;
            ITB_ChangeLoiterYaw.IsInputActive = false;
            ITB_ChangeLoiterYaw.Location = new System.Drawing.Point(800, 471);
            ITB_ChangeLoiterYaw.Name = "ITB_ChangeLoiterYaw";
            ITB_ChangeLoiterYaw.Size = new System.Drawing.Size(190, 25);
            ITB_ChangeLoiterYaw.TabIndex = 38;
            ITB_ChangeLoiterYaw.UseResetFunction = false;
            ITB_ChangeLoiterYaw.Value = "NaN";
            ITB_ChangeLoiterYaw.Visible = false;
            // 
            // ITB_ChangeLoiterRadius
            // 
            ITB_ChangeLoiterRadius.ActionText = "Set Loiter Radius (" + torsaFen.MainView.UnitsConverter.GetDistanceUnits + ")";
            ITB_ChangeLoiterRadius.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            ITB_ChangeLoiterRadius.Increment = 1F;
            ITB_ChangeLoiterRadius.IsDegreesValue = false;
            ITB_ChangeLoiterRadius.IsInputActive = false;
            ITB_ChangeLoiterRadius.Location = new System.Drawing.Point(800, 543);
            ITB_ChangeLoiterRadius.Name = "ITB_ChangeLoiterRadius";
            ITB_ChangeLoiterRadius.Size = new System.Drawing.Size(190, 25);
            ITB_ChangeLoiterRadius.TabIndex = 39;
            ITB_ChangeLoiterRadius.UseResetFunction = false;
            ITB_ChangeLoiterRadius.Value = "80";
            ITB_ChangeLoiterRadius.Visible = false;
            // 
            // ITB_ChangeAltitude
            // 
            ITB_ChangeAltitude.ActionText = "Set Altitude (" + torsaFen.MainView.UnitsConverter.GetAltitudeUnits + ")";
            ITB_ChangeAltitude.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            ITB_ChangeAltitude.Increment = 1F;
            ITB_ChangeAltitude.IsDegreesValue = false;
            ITB_ChangeAltitude.IsInputActive = false;
            ITB_ChangeAltitude.Location = new System.Drawing.Point(800, 507);
            ITB_ChangeAltitude.Name = "ITB_ChangeAltitude";
            ITB_ChangeAltitude.Size = new System.Drawing.Size(190, 25);
            ITB_ChangeAltitude.TabIndex = 40;
            ITB_ChangeAltitude.UseResetFunction = false;
            ITB_ChangeAltitude.Value = "NaN";
            ITB_ChangeAltitude.Visible = false;
            // 
            // ITB_ChangeAirspeed
            // 
            ITB_ChangeAirspeed.ActionText = "Set Airspeed (" + torsaFen.MainView.UnitsConverter.GetSpeedUnits + ")";
            ITB_ChangeAirspeed.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            ITB_ChangeAirspeed.Increment = 0.5F;
            ITB_ChangeAirspeed.IsDegreesValue = false;
            ITB_ChangeAirspeed.IsInputActive = false;
            ITB_ChangeAirspeed.Location = new System.Drawing.Point(800, 579);
            ITB_ChangeAirspeed.Name = "ITB_ChangeAirspeed";
            ITB_ChangeAirspeed.Size = new System.Drawing.Size(190, 25);
            ITB_ChangeAirspeed.TabIndex = 41;
            ITB_ChangeAirspeed.UseResetFunction = false;
            ITB_ChangeAirspeed.Value = "NaN";
            ITB_ChangeAirspeed.Visible = false;
            // 
            // RallyToolsPanel
            // 
            RallyToolsPanel.Controls.Add(BTN_wp_RallyPoint);
            RallyToolsPanel.Location = new System.Drawing.Point(84, 6);
            RallyToolsPanel.Name = "RallyToolsPanel";
            RallyToolsPanel.Size = new System.Drawing.Size(36, 36);
            RallyToolsPanel.TabIndex = 43;
            // 
            // DockMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.Controls.Add(RallyToolsPanel);
            this.Controls.Add(FenceToolsPanel);
            this.Controls.Add(BTN_Return);
            this.Controls.Add(BTN_Land);
            this.Controls.Add(BTN_Resume);
            this.Controls.Add(BTN_Hold);
            this.Controls.Add(BTN_StartAutoMission);
            this.Controls.Add(MapInfoPanel);
            this.Controls.Add(BTN_ZoomOut);
            this.Controls.Add(BTN_ZoomIn);
            this.Controls.Add(WeatherPanel);
            this.Controls.Add(ITB_ChangeLoiterYaw);
            this.Controls.Add(ITB_ChangeLoiterRadius);
            this.Controls.Add(ITB_ChangeAltitude);
            this.Controls.Add(ITB_ChangeAirspeed);
            this.Controls.Add(ToolsPanel);
            this.Controls.Add(MainMap);
            
            this.DockText = "";
            this.Name = "DockMap";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.SerializationKey = "DockMap";
            this.Size = new System.Drawing.Size(1005, 615);

            this.MapPlanningToolsMenu.ResumeLayout(false);
            this.MapActionsMenu.ResumeLayout(false);
            ToolsPanel.ResumeLayout(false);
            WeatherPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(WeatherIcon)).EndInit();
            MapInfoPanel.ResumeLayout(false);
            MapInfoPanel.PerformLayout();
            FenceToolsPanel.ResumeLayout(false);
            RallyToolsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
