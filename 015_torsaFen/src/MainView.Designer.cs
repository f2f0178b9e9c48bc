using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using torsaFen.Forms;
using torsaFen.Modules;
using torsaFen.Properties;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using DarkUI.Controls;

namespace torsaFen {
    public partial class MainView : Form {
        #region windows designer code

        /// <summary>
        /// Builds the whole top menu bar. The step counter is logged if construction throws: 1
        /// means item creation failed, 2 means relay loading or anything after it failed.
        /// RelayConfig.Load failures are logged, then rethrown, so the window is never built
        /// without a relay menu.
        /// </summary>
        private void InitializeComponent() {
            var step = 0;
            try {
                step = 1;
                var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainView));
                this.TopMenuToolStrip = new DarkUI.Controls.DarkToolStrip();
                this.Menu_File = new System.Windows.Forms.ToolStripDropDownButton();
                this.planNewMissionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.loadMissionFromFileToolStripMenuItem = new ToolStripMenuItem();
                this.importGeofenceFromFileToolStripMenuItem = new ToolStripMenuItem();
                this.saveMissionToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.exportMissionToolStripMenuItem = new ToolStripMenuItem();
                this.missionWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.simpleLoiterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.Menu_View = new System.Windows.Forms.ToolStripDropDownButton();
                this.Menu_Map_Tools = new ToolStripDropDownButton();
                this.switchMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.googleHybridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.hybridTerrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.openStreetMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.bingHybridMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.uaSatelliteMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.uaOsmMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.uaGenshtabMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.importUaMapCacheToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.cleanMapCacheToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.navigateToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.Menu_Settings = new System.Windows.Forms.ToolStripDropDownButton();
                this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.ukrainianToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.EncryptionToolStripMenuItem = new ToolStripMenuItem();
                this.NoLogEncryptionToolStripMenuItem = new ToolStripMenuItem();
                this.LogEncryption1ToolStripMenuItem = new ToolStripMenuItem();
                this.LogEncryption2ToolStripMenuItem = new ToolStripMenuItem();
                step = 2;

                // --- ДИНАМІЧНЕ МЕНЮ РЕЛЕЇВ ---
                this.relayMenu = new System.Windows.Forms.ToolStripMenuItem();
                this.relayMenu.ForeColor = torsaFen.MainView.TextLight;
                this.relayMenu.BackColor = DarkPanel;
                this.relayMenu.Text = "Switch Lights";
                this.relayMenu.Enabled = false;
                this.relayMenu.DropDownItems.Clear();

                var title = new ToolStripLabel
                {
                    AutoSize = false,
                    Width = 20,
                    Margin = new Padding(0, 0, 10, 0)
                };
                try {
                    RelayConfig.Load();
                } catch (Exception ex) {
                    log.Error("There was a problem when reading relays dictionary.", ex);
                    throw;
                }

                RelayUi.Clear();
                foreach (var pair in RelayConfig.Relays) {
                    string key = pair.Key;
                    RelayDefinition def = pair.Value;

                    RelayUi[key] = new RelayUiItem
                    {
                        Key = key,
                        Command = def.command,
                        Mask = def.mask
                    };
                    var m = CreateRelayControl(key);
                    relayMenu.DropDownItems.Add(m);
                }

                this.BTN_DayNight = new System.Windows.Forms.ToolStripMenuItem();
                this.safetySettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.uavEntrailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.testCameraTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.Menu_Tools = new System.Windows.Forms.ToolStripDropDownButton();
                this.downloadLogFilesToolStripMenuItem = new ToolStripMenuItem();
                this.LogKeyFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.CompassToolStripMenuItem = new ToolStripMenuItem();
                this.px4ConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.manageModulesToolStripMenuItem = new ToolStripMenuItem();
                this.BTN_Connect = new System.Windows.Forms.ToolStripButton();
                this.CMB_ConnectionDropDown = new System.Windows.Forms.ToolStripDropDownButton();
                this.BTN_syncDropDown = new System.Windows.Forms.ToolStripDropDownButton();
                this.BTN_Upload = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_Download = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_Cancel = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_FollowUAV = new System.Windows.Forms.ToolStripDropDownButton();
                this.BTN_NotFollow = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_UavOnBorder = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_UavInCenter = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_ShowDistances = new System.Windows.Forms.ToolStripButton();
                this.BTN_Fullscreen = new System.Windows.Forms.ToolStripButton();
                this.BTN_NetworkStatus = new System.Windows.Forms.ToolStripButton();
                this.BTN_TurnGPS_On_Off = new System.Windows.Forms.ToolStripButton();
                this.BT_refinePosition = new System.Windows.Forms.ToolStripButton();
                this.sQualityIndicator = new Forms.CustomControls.SignalQuality();
                this.sHealthIndicator = new Forms.CustomControls.SensorHealthControl();
                this.MissionWarning = new ToolStripButton();
                this.UrgencyToolStripDropDownButton = new ToolStripDropDownButton();
                this.disarmToolStripMenuItem = new ToolStripMenuItem();
                this.TS_Help = new System.Windows.Forms.ToolStripDropDownButton();
                this.userManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.checkListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                this.BTN_Disarm = new System.Windows.Forms.ToolStripButton();
                this.fontSizeToolStripMenuItem = new ToolStripMenuItem();
                this.DockPanel = new DarkUI.Docking.DarkDockPanel();
                this.MainProgressBar = new System.Windows.Forms.ProgressBar();
                this.activeConnectionsContextMenu = new DarkContextMenu();
                this.TopMenuToolStrip.SuspendLayout();
                this.SuspendLayout();
                // 
                // TopMenuToolStrip
                //
                this.TopMenuToolStrip.AutoSize = false;
                this.TopMenuToolStrip.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
                this.TopMenuToolStrip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
                this.TopMenuToolStrip.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.TopMenuToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
                this.TopMenuToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.Menu_File,
                    this.Menu_View,
                    this.Menu_Settings,
                    this.Menu_Tools,
                    this.BTN_Connect,
                    this.CMB_ConnectionDropDown,
                    this.BTN_syncDropDown,
                    this.BTN_FollowUAV,
                    this.BTN_ShowDistances,
                    this.BTN_Fullscreen,
                    this.BTN_NetworkStatus,
                    this.BTN_TurnGPS_On_Off,
                    this.BT_refinePosition,
                    this.sQualityIndicator,
                    this.sHealthIndicator,
                    this.MissionWarning,
                    this.TS_Help,
                    title,
                    this.UrgencyToolStripDropDownButton,
                    });
                this.TopMenuToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
                this.TopMenuToolStrip.Location = new System.Drawing.Point(0, 0);
                this.TopMenuToolStrip.Name = "TopMenuToolStrip";
                this.TopMenuToolStrip.Padding = new System.Windows.Forms.Padding(7, 0, 1, 0);
                this.TopMenuToolStrip.Size = new System.Drawing.Size(1720, 39);
                this.TopMenuToolStrip.TabIndex = 19;
                this.TopMenuToolStrip.Text = "darkToolStrip1";
                // 
                // Menu_File
                // 
                this.Menu_File.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.Menu_File.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.planNewMissionToolStripMenuItem,
                    this.loadMissionFromFileToolStripMenuItem,
                    this.importGeofenceFromFileToolStripMenuItem,
                    this.saveMissionToFileToolStripMenuItem,
                    this.exportMissionToolStripMenuItem,
                    this.missionWizardToolStripMenuItem
                    });
                this.Menu_File.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.Menu_File.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Menu_File.Name = "Menu_File";
                this.Menu_File.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
                this.Menu_File.Size = new System.Drawing.Size(61, 36);
                this.Menu_File.Text = "Flight";
                // 
                // planNewMissionToolStripMenuItem
                // 
                this.planNewMissionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.planNewMissionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("planNewMissionToolStripMenuItem.Image")));
                this.planNewMissionToolStripMenuItem.Name = "planNewMissionToolStripMenuItem";
                this.planNewMissionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
                this.planNewMissionToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.planNewMissionToolStripMenuItem.Text = "Plan new mission";
                this.planNewMissionToolStripMenuItem.Click += new System.EventHandler(this.planNewMissionToolStripMenuItem1_Click);
                // 
                // loadMissionFromFileToolStripMenuItem
                // 
                this.loadMissionFromFileToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.loadMissionFromFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("loadMissionFromFileToolStripMenuItem.Image")));
                this.loadMissionFromFileToolStripMenuItem.Name = "loadMissionFromFileToolStripMenuItem";
                this.loadMissionFromFileToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
                this.loadMissionFromFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.loadMissionFromFileToolStripMenuItem.Text = "Open mission from file";
                this.loadMissionFromFileToolStripMenuItem.Click += new System.EventHandler(this.loadMissionFromFileToolStripMenuItem_Click);
                // 
                // importGeofenceFromFileToolStripMenuItem
                // 
                this.importGeofenceFromFileToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.importGeofenceFromFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("importGeofenceFromFileToolStripMenuItem.Image")));
                this.importGeofenceFromFileToolStripMenuItem.Name = "importGeofenceFromFileToolStripMenuItem";
                this.importGeofenceFromFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.importGeofenceFromFileToolStripMenuItem.Text = "Import geofence from file";
                this.importGeofenceFromFileToolStripMenuItem.Click += new System.EventHandler(this.importGeofenceFromPlanFile);
                // 
                // saveMissionToFileToolStripMenuItem
                // 
                this.saveMissionToFileToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.saveMissionToFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveMissionToFileToolStripMenuItem.Image")));
                this.saveMissionToFileToolStripMenuItem.Name = "saveMissionToFileToolStripMenuItem";
                this.saveMissionToFileToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
                this.saveMissionToFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.saveMissionToFileToolStripMenuItem.Text = "Save mission to file";
                this.saveMissionToFileToolStripMenuItem.Click += new System.EventHandler(this.saveMissionToFileToolStripMenuItem_Click);
                // 
                // exportMissionToolStripMenuItem
                // 
                this.exportMissionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.exportMissionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exportMissionToolStripMenuItem.Image")));
                this.exportMissionToolStripMenuItem.Name = "exportMissionToolStripMenuItem";
                this.exportMissionToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.exportMissionToolStripMenuItem.Text = "Export mission csv";
                this.exportMissionToolStripMenuItem.Click += new System.EventHandler(this.exportMissionToolStripMenuItem_Click);
                // 
                // missionWizardToolStripMenuItem
                // 
                this.missionWizardToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.simpleLoiterToolStripMenuItem});
                this.missionWizardToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.missionWizardToolStripMenuItem.Name = "missionWizardToolStripMenuItem";
                this.missionWizardToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
                this.missionWizardToolStripMenuItem.Text = "Mission Wizard";
                // 
                // simpleLoiterToolStripMenuItem
                // 
                this.simpleLoiterToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.simpleLoiterToolStripMenuItem.Name = "simpleLoiterToolStripMenuItem";
                this.simpleLoiterToolStripMenuItem.Size = new System.Drawing.Size(172, 26);
                this.simpleLoiterToolStripMenuItem.Text = "Simple Loiter";
                this.simpleLoiterToolStripMenuItem.Click += new System.EventHandler(this.simpleLoiterToolStripMenuItem_Click);
                // 
                // Menu_View
                //
                this.Menu_View.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.Menu_View.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.Menu_View.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Menu_View.Name = "Menu_View";
                this.Menu_View.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
                this.Menu_View.Size = new System.Drawing.Size(56, 36);
                this.Menu_View.Text = "View";
                //
                // Menu_Map_Tools
                // 
                this.Menu_Map_Tools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.Menu_Map_Tools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.switchMapToolStripMenuItem,
                    this.importUaMapCacheToolStripMenuItem,
                    this.cleanMapCacheToolStripMenuItem,
                    this.navigateToToolStripMenuItem,
                });
                this.Menu_Map_Tools.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.Menu_Map_Tools.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Menu_Map_Tools.Name = "Menu_Map_Tools";
                this.Menu_Map_Tools.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
                this.Menu_Map_Tools.Size = new System.Drawing.Size(88, 36);
                this.Menu_Map_Tools.Text = "Map tools";
                // 
                // switchMapToolStripMenuItem
                // 
                this.switchMapToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.googleHybridToolStripMenuItem,
                    this.hybridTerrainToolStripMenuItem,
                    this.openStreetMapToolStripMenuItem,
                    this.bingHybridMapToolStripMenuItem,
                    this.uaSatelliteMapToolStripMenuItem,
                    this.uaOsmMapToolStripMenuItem,
                    this.uaGenshtabMapToolStripMenuItem});
                this.switchMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.switchMapToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("switchMapToolStripMenuItem.Image")));
                this.switchMapToolStripMenuItem.Name = "switchMapToolStripMenuItem";
                this.switchMapToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
                this.switchMapToolStripMenuItem.Text = "Map provider";
                // 
                // googleHybridToolStripMenuItem
                // 
                this.googleHybridToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.googleHybridToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("googleHybridToolStripMenuItem.Image")));
                this.googleHybridToolStripMenuItem.Name = "googleHybridToolStripMenuItem";
                this.googleHybridToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.ShiftKey) 
                |System.Windows.Forms.Keys.Space) 
                |System.Windows.Forms.Keys.Alt)));
                this.googleHybridToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.googleHybridToolStripMenuItem.Text = "Google Hybrid Map";
                this.googleHybridToolStripMenuItem.Click += new System.EventHandler(this.googleHybridToolStripMenuItem_Click);
                // 
                // hybridTerrainToolStripMenuItem
                // 
                this.hybridTerrainToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.hybridTerrainToolStripMenuItem.Name = "hybridTerrainToolStripMenuItem";
                this.hybridTerrainToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.ShiftKey) 
                |System.Windows.Forms.Keys.Space) 
                |System.Windows.Forms.Keys.Alt)));
                this.hybridTerrainToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.hybridTerrainToolStripMenuItem.Text = "Google Terrain Map";
                this.hybridTerrainToolStripMenuItem.Click += new System.EventHandler(this.hybridTerrainToolStripMenuItem_Click);
                // 
                // openStreetMapToolStripMenuItem
                // 
                this.openStreetMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.openStreetMapToolStripMenuItem.Name = "openStreetMapToolStripMenuItem";
                this.openStreetMapToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton) 
                |System.Windows.Forms.Keys.ShiftKey) 
                |System.Windows.Forms.Keys.Space) 
                |System.Windows.Forms.Keys.Alt)));
                this.openStreetMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.openStreetMapToolStripMenuItem.Text = "Open Street Map";
                this.openStreetMapToolStripMenuItem.Click += new System.EventHandler(this.openStreetMapToolStripMenuItem_Click);
                // 
                // bingHybridMapToolStripMenuItem
                // 
                this.bingHybridMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.bingHybridMapToolStripMenuItem.Name = "bingHybridMapToolStripMenuItem";
                this.bingHybridMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.bingHybridMapToolStripMenuItem.Text = "Bing Hybrid Map";
                this.bingHybridMapToolStripMenuItem.Click += new System.EventHandler(this.bingHybridMapToolStripMenuItem_Click);
                // 
                // uaSatelliteMapToolStripMenuItem
                //
                this.uaSatelliteMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.uaSatelliteMapToolStripMenuItem.Name = "uaSatelliteMapToolStripMenuItem";
                this.uaSatelliteMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.uaSatelliteMapToolStripMenuItem.Text = "UA Satellite + Labels";
                this.uaSatelliteMapToolStripMenuItem.Click += new System.EventHandler(this.uaSatelliteMapToolStripMenuItem_Click);
				// 
                // uaOsmMapToolStripMenuItem
                // 
                this.uaOsmMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.uaOsmMapToolStripMenuItem.Name = "uaOsmMapToolStripMenuItem";
                this.uaOsmMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.uaOsmMapToolStripMenuItem.Text = "UA OSM";
                this.uaOsmMapToolStripMenuItem.Click += new System.EventHandler(this.uaOsmMapToolStripMenuItem_Click);
                // 
                // uaGenshtabMapToolStripMenuItem
                // 
                this.uaGenshtabMapToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.uaGenshtabMapToolStripMenuItem.Name = "uaGenshtabMapToolStripMenuItem";
                this.uaGenshtabMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
                this.uaGenshtabMapToolStripMenuItem.Text = "UA Genshtab";
                this.uaGenshtabMapToolStripMenuItem.Click += new System.EventHandler(this.uaGenshtabMapToolStripMenuItem_Click);
                // 
                // importUaMapCacheToolStripMenuItem
                //
                this.importUaMapCacheToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.importUaMapCacheToolStripMenuItem.Name = "importUaMapCacheToolStripMenuItem";
                this.importUaMapCacheToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
                this.importUaMapCacheToolStripMenuItem.Text = "Import UA map cache";
                this.importUaMapCacheToolStripMenuItem.Click += new System.EventHandler(this.importUaMapCacheToolStripMenuItem_Click);
                // 
                // cleanMapCacheToolStripMenuItem
                //
                this.cleanMapCacheToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.cleanMapCacheToolStripMenuItem.Name = "cleanMapCacheToolStripMenuItem";
                this.cleanMapCacheToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
                this.cleanMapCacheToolStripMenuItem.Text = "Clean map cache";
                this.cleanMapCacheToolStripMenuItem.Click += new System.EventHandler(this.cleanMapCacheToolStripMenuItem_Click);
                // 
                // navigateTo
                //
                this.navigateToToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.navigateToToolStripMenuItem.Name = "navigateToToolStripMenuItem";
                this.navigateToToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
                this.navigateToToolStripMenuItem.Text = "Navigate To";
                this.navigateToToolStripMenuItem.Click += new System.EventHandler(this.navigateToToolStripMenuItem_Click);
                // 
                // Menu_Settings
                // 
                this.Menu_Settings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.Menu_Settings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.languageToolStripMenuItem,
                    this.BTN_DayNight,
                    this.relayMenu,
                    this.EncryptionToolStripMenuItem,
                    this.safetySettingsToolStripMenuItem,
                    this.uavEntrailsToolStripMenuItem,
                    this.testCameraTriggerToolStripMenuItem
                    });
                this.Menu_Settings.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.Menu_Settings.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Menu_Settings.Name = "Menu_Settings";
                this.Menu_Settings.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
                this.Menu_Settings.Size = new System.Drawing.Size( 78, 36);
                this.Menu_Settings.Text = "Settings";
                // 
                // languageToolStripMenuItem
                // 
                this.languageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.englishToolStripMenuItem,
                    this.ukrainianToolStripMenuItem});
                this.languageToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.languageToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("languageToolStripMenuItem.Image")));
                this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
                this.languageToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
                this.languageToolStripMenuItem.Text = "Language";
                // 
                // englishToolStripMenuItem
                // 
                this.englishToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
                this.englishToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
                this.englishToolStripMenuItem.Text = "En-US";
                this.englishToolStripMenuItem.Click += new System.EventHandler(this.englishToolStripMenuItem_Click);
                // 
                // ukrainianToolStripMenuItem
                // 
                this.ukrainianToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.ukrainianToolStripMenuItem.Name = "ukrainianToolStripMenuItem";
                this.ukrainianToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
                this.ukrainianToolStripMenuItem.Text = "Uk-UA";
                this.ukrainianToolStripMenuItem.Click += new System.EventHandler(this.ukrainianToolStripMenuItem_Click);
                // 
                // BTN_DayNight
                //
                this.BTN_DayNight.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_DayNight.Name = "BTN_DayNight";
                this.BTN_DayNight.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
                this.BTN_DayNight.Size = new System.Drawing.Size(265, 24);
                this.BTN_DayNight.Text = "Day/Night";
                this.BTN_DayNight.Click += new System.EventHandler(this.dayNightToolStripMenuItem_Click);
                //
                // EncryptionToolStripMenuItem
                //
                this.EncryptionToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.NoLogEncryptionToolStripMenuItem,
                    this.LogEncryption1ToolStripMenuItem,
                    this.LogEncryption2ToolStripMenuItem
                });
                this.EncryptionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.EncryptionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("EncryptionToolStripMenuItem.Image")));
                this.EncryptionToolStripMenuItem.Name = "EncryptionToolStripMenuItem";
                this.EncryptionToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
                this.EncryptionToolStripMenuItem.Text = "Log Encryption";
                this.EncryptionToolStripMenuItem.Enabled = false;
                //
                // NoLogEncryptionToolStripMenuItem
                //
                this.NoLogEncryptionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.NoLogEncryptionToolStripMenuItem.Name = "NoLogEncryptionToolStripMenuItem";
                this.NoLogEncryptionToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
                this.NoLogEncryptionToolStripMenuItem.Text = "No log at all";
                this.NoLogEncryptionToolStripMenuItem.Click += new System.EventHandler(this.NoLogEncryptionToolStripMenuItem_Click);
                //
                // LogEncryption1ToolStripMenuItem
                //
                this.LogEncryption1ToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.LogEncryption1ToolStripMenuItem.Name = "LogEncryption1ToolStripMenuItem";
                this.LogEncryption1ToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
                this.LogEncryption1ToolStripMenuItem.Text = "Log without encryption";
                this.LogEncryption1ToolStripMenuItem.Click += new System.EventHandler(this.LogEncryption1ToolStripMenuItem_Click);
                //
                // LogEncryption2ToolStripMenuItem
                //
                this.LogEncryption2ToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.LogEncryption2ToolStripMenuItem.Name = "LogEncryption2ToolStripMenuItem";
                this.LogEncryption2ToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
                this.LogEncryption2ToolStripMenuItem.Text = "Encrypted log";
                this.LogEncryption2ToolStripMenuItem.Click += new System.EventHandler(this.LogEncryption2ToolStripMenuItem_Click);
                // 
                // safetySettingsToolStripMenuItem
                // 
                this.safetySettingsToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.safetySettingsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("safetySettingsToolStripMenuItem.Image")));
                this.safetySettingsToolStripMenuItem.Name = "safetySettingsToolStripMenuItem";
                this.safetySettingsToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
                this.safetySettingsToolStripMenuItem.Text = "Emergency actions";
                this.safetySettingsToolStripMenuItem.Click += new System.EventHandler(this.safetySettingsToolStripMenuItem_Click);
                // 
                // uavEntrailsToolStripMenuItem
                // 
                this.uavEntrailsToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.uavEntrailsToolStripMenuItem.Name = "uavEntrailsToolStripMenuItem";
                this.uavEntrailsToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
                this.uavEntrailsToolStripMenuItem.Text = "UAV config";
                this.uavEntrailsToolStripMenuItem.Click += new System.EventHandler(this.uavEntrailsToolStripMenuItem_Click);
                // 
                // testCameraTriggerToolStripMenuItem
                // 
                this.testCameraTriggerToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.testCameraTriggerToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("testCameraTriggerToolStripMenuItem.Image")));
                this.testCameraTriggerToolStripMenuItem.Name = "testCameraTriggerToolStripMenuItem";
                this.testCameraTriggerToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
                this.testCameraTriggerToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
                this.testCameraTriggerToolStripMenuItem.Text = "Test camera trigger";
                this.testCameraTriggerToolStripMenuItem.Click += new System.EventHandler(this.testCameraTriggerToolStripMenuItem_Click);
                // 
                // Menu_Tools
                //
                this.Menu_Tools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.Menu_Tools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.downloadLogFilesToolStripMenuItem,
                    this.LogKeyFilesToolStripMenuItem,
                    this.Menu_Map_Tools,
                    this.checkForUpdatesToolStripMenuItem,
                    this.manageModulesToolStripMenuItem,
                    this.CompassToolStripMenuItem,
                    this.px4ConsoleToolStripMenuItem,
                    });
                this.Menu_Tools.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.Menu_Tools.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Menu_Tools.Name = "Menu_Tools";
                this.Menu_Tools.Size = new System.Drawing.Size(57, 36);
                this.Menu_Tools.Text = "Tools";
                // 
                // downloadLogFilesToolStripMenuItem
                //
                this.downloadLogFilesToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.downloadLogFilesToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("downloadLogFilesToolStripMenuItem.Image")));
                this.downloadLogFilesToolStripMenuItem.Name = "downloadLogFilesToolStripMenuItem";
                this.downloadLogFilesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.downloadLogFilesToolStripMenuItem.Text = "Download log files";
                this.downloadLogFilesToolStripMenuItem.Click += new System.EventHandler(this.downloadLogFilesToolStripMenuItem_Click);
                // 
                // LogKeyFilesToolStripMenuItem
                // 
                this.LogKeyFilesToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.LogKeyFilesToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("LogKeyFilesToolStripMenuItem.Image")));
                this.LogKeyFilesToolStripMenuItem.Name = "LogKeyFilesToolStripMenuItem";
                this.LogKeyFilesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.LogKeyFilesToolStripMenuItem.Text = "Logs/Keys Folder";
                this.LogKeyFilesToolStripMenuItem.Click += new System.EventHandler(this.LogKeyFilesToolStripMenuItem_Click);
                // 
                // CompassToolStripMenuItem
                // 
                this.CompassToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.CompassToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("CompassToolStripMenuItem.Image")));
                this.CompassToolStripMenuItem.Name = "CompassToolStripMenuItem";
                this.CompassToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.CompassToolStripMenuItem.Text = "Test Tool Research Compass";
                this.CompassToolStripMenuItem.Click += new System.EventHandler(this.CompassToolStripMenuItem_Click);
                //
                // px4ConsoleToolStripMenuItem
                //
                this.px4ConsoleToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.px4ConsoleToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("px4ConsoleToolStripMenuItem.Image")));
                this.px4ConsoleToolStripMenuItem.Name = "px4ConsoleToolStripMenuItem";
                this.px4ConsoleToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.px4ConsoleToolStripMenuItem.Text = "PX4 shell";
                this.px4ConsoleToolStripMenuItem.Enabled = false;
                this.px4ConsoleToolStripMenuItem.Click += new System.EventHandler(this.px4ConsoleToolStripMenuItem_Click);
                // 
                // checkForUpdatesToolStripMenuItem
                //
                this.checkForUpdatesToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
                this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.checkForUpdatesToolStripMenuItem.Text = "Check for updates";
                this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
                // 
                // manageModulesToolStripMenuItem
                //
                this.manageModulesToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.manageModulesToolStripMenuItem.Name = "manageModulesToolStripMenuItem";
                this.manageModulesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
                this.manageModulesToolStripMenuItem.Text = "Manage extensions";
                this.manageModulesToolStripMenuItem.Click += new System.EventHandler(this.manageModulesToolStripMenuItem_Click);


                // 
                // BTN_Connect
                //
                this.BTN_Connect.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_Connect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.BTN_Connect.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
                this.BTN_Connect.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Connect.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_Connect.Margin = new System.Windows.Forms.Padding(7, 1, 7, 2);
                this.BTN_Connect.Name = "BTN_Connect";
                this.BTN_Connect.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
                this.BTN_Connect.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
                this.BTN_Connect.RightToLeftAutoMirrorImage = true;
                this.BTN_Connect.Size = new System.Drawing.Size(85, 36);
                this.BTN_Connect.Text = "Connect";
                this.BTN_Connect.Click += new System.EventHandler(this.BTN_Connect_Click);
                // 
                // CMB_ConnectionDropDown
                // 
                this.CMB_ConnectionDropDown.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.CMB_ConnectionDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.CMB_ConnectionDropDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.CMB_ConnectionDropDown.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.CMB_ConnectionDropDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.CMB_ConnectionDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.CMB_ConnectionDropDown.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.CMB_ConnectionDropDown.Name = "CMB_ConnectionDropDown";
                this.CMB_ConnectionDropDown.Size = new System.Drawing.Size(67, 36);
                this.CMB_ConnectionDropDown.Text = "AUTO";
                // 
                // BTN_syncDropDown
                // 
                this.BTN_syncDropDown.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_syncDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_syncDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.BTN_Upload,
                    this.BTN_Download,
                    this.BTN_Cancel});
                this.BTN_syncDropDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
                this.BTN_syncDropDown.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_syncDropDown.Image = global::torsaFen.Properties.Resources.sync_b;
                this.BTN_syncDropDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_syncDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_syncDropDown.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_syncDropDown.Name = "BTN_syncDropDown";
                this.BTN_syncDropDown.Size = new System.Drawing.Size(36, 36);
                this.BTN_syncDropDown.Text = "Sync";
                // 
                // BTN_Upload
                //
                this.BTN_Upload.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Upload.Name = "BTN_Upload";
                this.BTN_Upload.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.U)));
                this.BTN_Upload.Size = new System.Drawing.Size(302, 26);
                this.BTN_Upload.Text = "Upload mission";
                this.BTN_Upload.Click += new System.EventHandler(this.BTN_Upload_Click);
                // 
                // BTN_Download
                // 
                this.BTN_Download.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Download.Name = "BTN_Download";
                this.BTN_Download.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.D)));
                this.BTN_Download.Size = new System.Drawing.Size(302, 26);
                this.BTN_Download.Text = "Download mission";
                this.BTN_Download.Click += new System.EventHandler(this.BTN_Download_Click);
                // 
                // BTN_Cancel
                // 
                this.BTN_Cancel.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Cancel.Name = "BTN_Cancel";
                this.BTN_Cancel.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.C)));
                this.BTN_Cancel.Size = new System.Drawing.Size(302, 26);
                this.BTN_Cancel.Text = "Cancel";
                this.BTN_Cancel.Click += new System.EventHandler(this.BTN_Cancel_Click);
                // 
                // BTN_FollowUAV
                // 
                this.BTN_FollowUAV.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_FollowUAV.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_FollowUAV.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.BTN_NotFollow,
                    this.BTN_UavOnBorder,
                    this.BTN_UavInCenter});
                this.BTN_FollowUAV.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_FollowUAV.Image = global::torsaFen.Properties.Resources.folowDisabled;
                this.BTN_FollowUAV.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_FollowUAV.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_FollowUAV.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_FollowUAV.Name = "BTN_FollowUAV";
                this.BTN_FollowUAV.Size = new System.Drawing.Size(36, 36);
                this.BTN_FollowUAV.Text = "Follow UAV";
                this.BTN_FollowUAV.ToolTipText = "Follow UAV";
                // 
                // BTN_NotFollow
                //
                this.BTN_NotFollow.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_NotFollow.Name = "BTN_NotFollow";
                this.BTN_NotFollow.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.D1)));
                this.BTN_NotFollow.Size = new System.Drawing.Size(271, 26);
                this.BTN_NotFollow.Text = "✅ Not follow";
                this.BTN_NotFollow.Click += new System.EventHandler(this.ToggleFollowUAV);
                // 
                // BTN_UavOnBorder
                // 
                this.BTN_UavOnBorder.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_UavOnBorder.Name = "BTN_UavOnBorder";
                this.BTN_UavOnBorder.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.D2)));
                this.BTN_UavOnBorder.Size = new System.Drawing.Size(271, 26);
                this.BTN_UavOnBorder.Text = "Catch at border";
                this.BTN_UavOnBorder.Click += new System.EventHandler(this.ToggleFollowUAV);
                // 
                // BTN_UavInCenter
                //
                this.BTN_UavInCenter.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_UavInCenter.Name = "BTN_UavInCenter";
                this.BTN_UavInCenter.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
                |System.Windows.Forms.Keys.D3)));
                this.BTN_UavInCenter.Size = new System.Drawing.Size(271, 26);
                this.BTN_UavInCenter.Text = "UAV in center";
                this.BTN_UavInCenter.Click += new System.EventHandler(this.ToggleFollowUAV);
                // 
                // BTN_ShowDistances
                // 
                this.BTN_ShowDistances.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_ShowDistances.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_ShowDistances.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_ShowDistances.Image = global::torsaFen.Properties.Resources.ruler;
                this.BTN_ShowDistances.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_ShowDistances.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_ShowDistances.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_ShowDistances.Name = "BTN_ShowDistances";
                this.BTN_ShowDistances.Size = new System.Drawing.Size(29, 36);
                this.BTN_ShowDistances.Text = "Show Distances";
                this.BTN_ShowDistances.ToolTipText = "Show/Hide distances between waypoints";
                // 
                // BTN_Fullscreen
                // 
                this.BTN_Fullscreen.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_Fullscreen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_Fullscreen.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Fullscreen.Image = global::torsaFen.Properties.Resources.droneSize;
                this.BTN_Fullscreen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_Fullscreen.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_Fullscreen.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_Fullscreen.Name = "BTN_Fullscreen";
                this.BTN_Fullscreen.Size = new System.Drawing.Size(29, 36);
                this.BTN_Fullscreen.Text = "Toggle Fullscreen";
                this.BTN_Fullscreen.ToolTipText = "Toggle fullscreen";
                // 
                // BTN_NetworkStatus
                // 
                this.BTN_NetworkStatus.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_NetworkStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_NetworkStatus.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_NetworkStatus.Image = global::torsaFen.Properties.Resources.offline;
                this.BTN_NetworkStatus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_NetworkStatus.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_NetworkStatus.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_NetworkStatus.Name = "BTN_NetworkStatus";
                this.BTN_NetworkStatus.Size = new System.Drawing.Size(29, 36);
                this.BTN_NetworkStatus.Text = "Internet Status";
                this.BTN_NetworkStatus.ToolTipText = "Internet status";
                // 
                // BTN_TurnGPS_On_Off
                // 
                this.BTN_TurnGPS_On_Off.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_TurnGPS_On_Off.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_TurnGPS_On_Off.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_TurnGPS_On_Off.Image = global::torsaFen.Properties.Resources.gps_off;
                this.BTN_TurnGPS_On_Off.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_TurnGPS_On_Off.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_TurnGPS_On_Off.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_TurnGPS_On_Off.Name = "BTN_TurnGPS_On_Off";
                this.BTN_TurnGPS_On_Off.Size = new System.Drawing.Size(29, 36);
                this.BTN_TurnGPS_On_Off.Text = "GPS on/off";
                this.BTN_TurnGPS_On_Off.ToolTipText = "GPS on/off";
                // 
                // BT_refinePosition
                // 
                this.BT_refinePosition.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BT_refinePosition.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BT_refinePosition.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BT_refinePosition.Image = global::torsaFen.Properties.Resources.plus;
                this.BT_refinePosition.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BT_refinePosition.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BT_refinePosition.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BT_refinePosition.Name = "BT_refinePosition";
                this.BT_refinePosition.Size = new System.Drawing.Size(29, 36);
                this.BT_refinePosition.Text = "Refine Position";
                this.BT_refinePosition.ToolTipText = "Refine Position";
                this.BT_refinePosition.Click += new System.EventHandler(toolStripButton1_Click);
                // 
                // sQualityIndicator
                // 
                this.sQualityIndicator.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.sQualityIndicator.AutoSize = false;
                this.sQualityIndicator.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.sQualityIndicator.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.sQualityIndicator.Name = "sQualityIndicator";
                this.sQualityIndicator.Size = new System.Drawing.Size(95, 29);
                this.sQualityIndicator.ToolTipText = "Signal quality indicator";
                // 
                // sHealthIndicator
                // 
                this.sHealthIndicator.AccelEnabled = false;
                this.sHealthIndicator.AccelHealth = false;
                this.sHealthIndicator.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.sHealthIndicator.AutoSize = false;
                this.sHealthIndicator.BaroEnabled = false;
                this.sHealthIndicator.BaroHealth = false;
                this.sHealthIndicator.CompassEnabled = false;
                this.sHealthIndicator.CompassHealth = false;
                this.sHealthIndicator.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.sHealthIndicator.GyroEnabled = false;
                this.sHealthIndicator.GyroHealth = false;
                this.sHealthIndicator.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.sHealthIndicator.Name = "sHealthIndicator";
                this.sHealthIndicator.Size = new System.Drawing.Size(100, 29);
                this.sHealthIndicator.ToolTipText = "Sensors health indicator";
                // 
                // MissionWarning
                //
                this.MissionWarning.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.MissionWarning.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.MissionWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
                this.MissionWarning.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.MissionWarning.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.MissionWarning.Margin = new System.Windows.Forms.Padding(0, 1, 7, 2);
                this.MissionWarning.Name = "MissionWarning";
                this.MissionWarning.Size = new System.Drawing.Size(153, 36);
                this.MissionWarning.Text = "UPLOAD MISSION";
                this.MissionWarning.Visible = false;
                this.MissionWarning.Click += new System.EventHandler(this.BTN_Upload_Click);
                // 
                // UrgencyToolStripDropDownButton
                //
                this.UrgencyToolStripDropDownButton.BackColor = System.Drawing.Color.Black;
                this.UrgencyToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.UrgencyToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.disarmToolStripMenuItem });
                this.UrgencyToolStripDropDownButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
                this.UrgencyToolStripDropDownButton.ForeColor = System.Drawing.Color.Orange;
                this.UrgencyToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Transparent;
                this.UrgencyToolStripDropDownButton.Name = "UrgencyToolStripDropDownButton";
                this.UrgencyToolStripDropDownButton.Size = new System.Drawing.Size(102, 36);
                this.UrgencyToolStripDropDownButton.Text = "Urgency";
                this.UrgencyToolStripDropDownButton.ToolTipText = "Urgent Actions";
                // 
                // disarmToolStripMenuItem
                // 
                this.disarmToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.disarmToolStripMenuItem.Image = global::torsaFen.Properties.Resources.no_stopping;
                this.disarmToolStripMenuItem.Name = "disarmToolStripMenuItem";
                this.disarmToolStripMenuItem.Size = new System.Drawing.Size(225, 26);
                this.disarmToolStripMenuItem.Text = "Urgent Disarm";
                // 
                // TS_Help
                // 
                this.TS_Help.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.TS_Help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.userManualToolStripMenuItem,
                    this.checkListToolStripMenuItem});
                this.TS_Help.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.TS_Help.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.TS_Help.Name = "TS_Help";
                this.TS_Help.Size = new System.Drawing.Size(51, 36);
                this.TS_Help.Text = "Help";
                // 
                // userManualToolStripMenuItem
                // 
                this.userManualToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.userManualToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("userManualToolStripMenuItem.Image")));
                this.userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
                this.userManualToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F1));
                this.userManualToolStripMenuItem.Size = new System.Drawing.Size(194, 26);
                this.userManualToolStripMenuItem.Text = "User manual";
                this.userManualToolStripMenuItem.ToolTipText = "Opens user manual";
                this.userManualToolStripMenuItem.Click += new System.EventHandler(this.userManualToolStripMenuItem_Click);
                // 
                // checkListToolStripMenuItem
                // 
                this.checkListToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.checkListToolStripMenuItem.Name = "checkListToolStripMenuItem";
                this.checkListToolStripMenuItem.Size = new System.Drawing.Size(194, 26);
                this.checkListToolStripMenuItem.Text = "Check List";
                this.checkListToolStripMenuItem.Click += new System.EventHandler(this.checkListToolStripMenuItem_Click);
                // 
                // BTN_Disarm
                // 
                this.BTN_Disarm.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.BTN_Disarm.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.BTN_Disarm.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.BTN_Disarm.Image = global::torsaFen.Properties.Resources.no_stopping;
                this.BTN_Disarm.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.BTN_Disarm.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.BTN_Disarm.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
                this.BTN_Disarm.Name = "BTN_Disarm";
                this.BTN_Disarm.Size = new System.Drawing.Size(29, 36);
                this.BTN_Disarm.Text = "Emergency DISARM";
                this.BTN_Disarm.ToolTipText = "Emergency DISARM";
                // 
                // fontSizeToolStripMenuItem
                // 
                this.fontSizeToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.fontSizeToolStripMenuItem.Name = "fontSizeToolStripMenuItem";
                this.fontSizeToolStripMenuItem.Size = new System.Drawing.Size(156, 26);
                this.fontSizeToolStripMenuItem.Text = "Font Size";
                this.fontSizeToolStripMenuItem.Click += new System.EventHandler(this.fontSizeToolStripMenuItem_Click);
                // 
                // DockPanel
                // 
                this.DockPanel.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
                this.DockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                this.DockPanel.Location = new System.Drawing.Point(0, 0);
                this.DockPanel.Margin = new System.Windows.Forms.Padding(4);
                this.DockPanel.Name = "DockPanel";
                this.DockPanel.Padding = new System.Windows.Forms.Padding(3, 44, 3, 2);
                this.DockPanel.Size = new System.Drawing.Size(1720, 903);
                this.DockPanel.TabIndex = 16;
                // 
                // MainProgressBar
                // 
                this.MainProgressBar.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
                this.MainProgressBar.Dock = System.Windows.Forms.DockStyle.Top;
                this.MainProgressBar.Location = new System.Drawing.Point(0, 39);
                this.MainProgressBar.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
                this.MainProgressBar.Name = "MainProgressBar";
                this.MainProgressBar.Size = new System.Drawing.Size(1720, 4);
                this.MainProgressBar.TabIndex = 20;
                this.MainProgressBar.Visible = false;
                // 
                // activeConnectionsContextMenu
                //
                this.activeConnectionsContextMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
                this.activeConnectionsContextMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this.activeConnectionsContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
                this.activeConnectionsContextMenu.Name = "activeConnectionsContextMenu";
                this.activeConnectionsContextMenu.Size = new System.Drawing.Size(61, 4);
                // 
                // MainView
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(1720, 903);
                this.Controls.Add(this.MainProgressBar);
                this.Controls.Add(this.TopMenuToolStrip);
                this.Controls.Add(this.DockPanel);
                this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
                this.Margin = new System.Windows.Forms.Padding(4);
                this.MinimumSize = new System.Drawing.Size( 1358, 836);
                this.Name = "MainView";
                this.Text = MainFormTitle;
                this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainView_FormClosing);
                this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainView_FormClosed);
                this.TopMenuToolStrip.ResumeLayout(false);
                this.TopMenuToolStrip.PerformLayout();
                this.ResumeLayout(false);
            }catch (Exception ex) {
                log.Error($"Building the main window failed at step: {step}",ex);
                throw;
            }
        }

        #endregion
    }
}
