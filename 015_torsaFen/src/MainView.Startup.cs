/*
 * Builds the main window at startup and keeps its connection and network state current while it
 * runs. The constructor reads settings to show or hide menu items, creates the built-in dock
 * windows and registers them in _toolWindows, loads plugins into the top menus, restores the dock
 * layout, checks the license and then acts on command-line arguments. The dock windows, including
 * widget plugins, must be in _toolWindows before the layout is restored, because
 * GetContentBySerializationKey resolves saved keys only from that list. Windows device-change
 * messages restart a 500 ms debounce timer, which rebuilds the connection drop-down on a worker
 * thread and hands the menu edits back to the UI thread with BeginInvoke. A ping check decides
 * whether the GMap cache runs online or offline and which network icon is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Controls;
using Mavlink;
using DarkUI.Docking;
using DarkUI.Win32;
using DarkUI.Forms;
using Newtonsoft.Json;
using System.IO.Ports;
using torsaFen.Forms;
using torsaFen.SeldaTra;
using torsaFen.Forms.Docking;
using DLogger;
using torsaFen.IxvaRex;
using System.Drawing.Imaging;
using torsaFen.ModuleManager;
using Timer = System.Windows.Forms.Timer;
using DarkUI.Config;
using Utilities;
using Translate;
using Licensing;


namespace torsaFen
{
    public partial class MainView : Form
    {

        /// <summary>
        /// Loads plugins and gives each one a start hook, a close hook and, if it has a MenuPath, a
        /// menu entry. All the work for one plugin sits inside its own try block, so a plugin that
        /// throws is logged and skipped and the rest still load. Failures go into pluginsLog, and
        /// that log is written out as one warning at the end.
        /// </summary>
        private void ReadPlugins()
        {
            StringBuilder pluginsLog = new StringBuilder();
            // The loader can write its own messages into pluginsLog. Anything left in it at the
            // end is reported by the warning below, whether or not a plugin failed in this loop. A
            // null result means there is nothing to add.
            LoadedPlugins = FenvaRa.PluginLoader.LoadPlugins(ref pluginsLog);
            if (LoadedPlugins == null)
            {
                return;
            }
            // Shared "Plugins" drop-down that holds the plugins whose MenuPath has only one
            // segment.
            ToolStripDropDownButton menu = new ToolStripDropDownButton
            {
                Name = "Plugins",
                Alignment = ToolStripItemAlignment.Left,
                Text = "Plugins"
            };
            // Keys of the tool windows saved in the config. Widget menu items use them to start
            // out checked.
            List<string> savedToolWindows = GetSerializationKeysFromConfig();
            foreach (var plugin in LoadedPlugins)
            {
                try
                {
                    // RunOnStart runs before any menu is built. If it throws, the plugin gets
                    // neither a close hook nor a menu entry.
                    plugin.RunOnStart();
                    this.FormClosing += delegate
                    {
                        plugin.RunOnClose();
                    };
                    // A plugin with an empty MenuPath only gets its start and close hooks.
                    if (plugin.MenuPath.Length > 0)
                    {
                        ToolStripMenuItem pluginMenu = new ToolStripMenuItem(plugin.Name);
                        // A plugin named "Sensor Calibration" gets the item name
                        // "sensor_calibration". That is the name the constructor later looks up to
                        // place the camera trigger item.
                        pluginMenu.Name = plugin.Name.ToLower().Replace(' ', '_');
                        // The icon is read by reflection, so any plugin type with a public Icon
                        // property shows an image. A value that is not an Image fails the cast,
                        // and the catch below then skips the whole plugin.
                        if (plugin.GetType().GetProperty("Icon") != null)
                        {
                            pluginMenu.Image = (Image)plugin.GetType().GetProperty("Icon").GetValue(plugin);
                        }
                        // "Sensor Calibration" becomes "PG_Sensor_Calibration". This key links the
                        // plugin window to the saved dock layout and to savedToolWindows.
                        string serializationKey = "PG_" + plugin.Name.Replace(" ", "_");
                        // Click acts as a toggle. Run is called only while the item is unchecked.
                        // If a docked tool window already carries this plugin's key, it is closed
                        // and the item is unchecked. Otherwise the plugin UI is docked, and the
                        // check mark follows whether the panel really holds it.
                        pluginMenu.Click += delegate (object sender, EventArgs e)
                        {
                            if (!pluginMenu.Checked)
                                plugin.Run();
                            if (plugin.pluginUI != null)
                            {
                                plugin.pluginUI.SerializationKey = serializationKey;
                                plugin.pluginUI.DockText = plugin.Name;
                                // Walks the dock panel's regions, then their child controls, then
                                // the tool windows inside each DarkDockGroup, to find an open copy
                                // of this plugin's window.
                                for (var j = 0; j < this.DockPanel.Controls.Count; j++)
                                {
                                    foreach (var c in this.DockPanel.Controls[j].Controls)
                                    {
                                        if (c is DarkDockGroup)
                                        {
                                            foreach (var p in ((DarkDockGroup)c).Controls)
                                            {
                                                if (p is DarkToolWindow && ((DarkToolWindow)p).SerializationKey == plugin.pluginUI.SerializationKey)
                                                {
                                                    ((DarkToolWindow)p).Close();
                                                    ((ToolStripMenuItem)sender).Checked = false;
                                                    // Returning here stops the handler from docking the
                                                    // window again right after closing it.
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                                this.DockPanel.AddContent(plugin.pluginUI);
                                ((ToolStripMenuItem)sender).Checked = DockPanel.ContainsContent(plugin.pluginUI);
                                // Subscribe to a form closed event if you need to set the symbol like "Show window"/"Hide window"
                                plugin.pluginUI.WindowClosed += delegate (object UI_sender, EventArgs UI_e)
                                {
                                    // When the user closes the window directly, the item is
                                    // unchecked, so the next click opens the window again.
                                    pluginMenu.Checked = false;
                                };
                            }
                        };
                        // Widget plugins create their UI at startup and register it in
                        // _toolWindows, so a saved layout can restore them. The check mark starts
                        // out matching the saved layout.
                        if (plugin.isWidget)
                        {
                            // Open ui and keep closed
                            if (plugin.pluginUI == null)
                            {
                                plugin.Run();
                            }
                            if (plugin.pluginUI != null)
                            {
                                plugin.pluginUI.SerializationKey = serializationKey;
                                plugin.pluginUI.DockText = plugin.Name;
                                // Only content in _toolWindows can be found by
                                // GetContentBySerializationKey during layout restore.
                                _toolWindows.Add(plugin.pluginUI);
                                if (savedToolWindows.Contains(serializationKey))
                                {
                                    pluginMenu.Checked = true;
                                }
                            }
                        }
                        // "Tools/Tracker" splits into ["Tools", "Tracker"]. Only the first segment
                        // picks a top-level drop-down, and any deeper segments are ignored.
                        if (plugin.MenuPath.Split('/').Length > 1) // if nested
                        {
                            string[] subnames = plugin.MenuPath.Split('/');
                            bool towPathFound = false;
                            // Only drop-down buttons are checked. The first button whose Text
                            // equals the first segment receives the item. A button whose Name
                            // equals plugin.InsertAfter instead gets a new drop-down placed right
                            // after it. Whichever of the two comes first in the strip wins.
                            foreach (var item in TopMenuToolStrip.Items)
                            {
                                if (item is ToolStripDropDownButton)
                                {
                                    ToolStripDropDownButton i = item as ToolStripDropDownButton;
                                    if (i.Text.Equals(subnames[0]))
                                    {
                                        towPathFound = true;
                                        i.DropDownItems.Add(pluginMenu);
                                        break;
                                    }
                                    else if (item is ToolStripItem
                                        && !string.IsNullOrWhiteSpace(plugin.InsertAfter)
                                        && plugin.InsertAfter == ((ToolStripItem)item).Name)
                                    {
                                        towPathFound = true;
                                        var newItem = new ToolStripDropDownButton()
                                        {
                                            Text = subnames[0],
                                        };
                                        newItem.DropDownItems.Add(pluginMenu);
                                        var index = TopMenuToolStrip.Items.IndexOf((ToolStripItem)item);
                                        if (index < 0)
                                        {
                                            break;
                                        }
                                        TopMenuToolStrip.Items.Insert(index + 1, newItem);
                                        break;
                                    }
                                }
                            }
                            // If there is neither a match nor an anchor, a new drop-down named
                            // after the first segment is added at the end of the strip.
                            if (!towPathFound)
                            {
                                var item = new ToolStripDropDownButton() { Text = subnames[0] };
                                item.DropDownItems.Add(pluginMenu);
                                TopMenuToolStrip.Items.Add(item);
                            }
                        }
                        else //If just one word menu is in base, add dropdown to plugins menu instead
                        {
                            // For a one-segment path, plugins that share the same MenuPath are
                            // grouped under one submenu of Plugins. The submenu is created on
                            // first use. The loop casts each item to ToolStripMenuItem, which
                            // works because only such items are added to this menu.
                            ToolStripMenuItem fMenu = null;
                            foreach (ToolStripMenuItem i in menu.DropDownItems)
                            {
                                if (i.Text == plugin.MenuPath)
                                {
                                    fMenu = i;
                                }
                            }
                            if (fMenu == null)
                            {
                                fMenu = new ToolStripMenuItem
                                {
                                    Name = plugin.MenuPath,
                                    Alignment = ToolStripItemAlignment.Left,
                                    Text = plugin.MenuPath
                                };
                                menu.DropDownItems.Add(fMenu);
                            }
                            fMenu.DropDownItems.Add(pluginMenu);
                        }
                        if (menu.DropDownItems.Count > 0)
                        {
                            TopMenuToolStrip.Items.Add(menu);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A one-line summary first, then the full chain of inner exceptions from
                    // LogException, then a log entry that carries the exception itself.
                    pluginsLog.AppendLine("Plugin " + plugin.Name + " was not loaded, Error:" + ex.Message);
                    LogException(ex, pluginsLog);

                    log.Error("Plugin " + plugin.Name + " was not loaded, skipped", ex);
                }
            }
            if (pluginsLog.Length > 0)
            {
                log.Warning(string.Format("Plugins not loaded, details:\r\n{0}", pluginsLog));
            }
        }

        /// <summary>
        /// Writes each exception in the InnerException chain, numbered from level 0, with its type,
        /// message and stack trace. A load error wrapping one inner exception gives "level 0" and
        /// "level 1". The PATH variable is added once after the chain. A null ex writes only the
        /// PATH section.
        /// </summary>
        private static void LogException(Exception ex, StringBuilder sb)
        {
            int i = 0;
            while (ex != null)
            {
                sb.AppendLine(string.Format("--- Exception level {0} ---", i));
                sb.AppendLine(ex.GetType().FullName);
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                ex = ex.InnerException;
                i++;
            }
            sb.AppendLine("Environment PATH:");
            sb.AppendLine(Environment.GetEnvironmentVariable("PATH"));
        }
        
        public Joysticks joysticks = new Joysticks();
        


        private string uavFirmwareVersion = "";
        private string uavFirmwareBranch = "";
        private string uavFirmwareBuilt = "";
        /// <summary>
        /// Every dock content the layout restore can resolve by key: the six built-in windows plus
        /// the widget plugin UIs.
        /// </summary>
        private List<DarkDockContent> _toolWindows = new List<DarkDockContent>();
        private CancellationTokenSource connectCancel = new CancellationTokenSource();
        private readonly Px4ShellClient _px4Shell = new Px4ShellClient();
        private byte _gcsSystemId = 0xFF; // GCS is normally 255
        private byte _gcsComponentId = 0xBE; // MissionPlanner is 190
        private List<string> reportedParamNames = new List<string>{ "FW_AIRSPD_MIN", "RTL_RETURN_ALT", "FW_AIRSPD_TRIM",
            "BAT_CAPACITY", "BAT_N_CELLS", "LND_FLIGHT_COUNT", "SDLOG_CRYPTO"};
        #region PlexAoLib

        /// <summary>
        /// Created unsignaled.
        /// </summary>
        private ManualResetEvent eventHandlerCompleted = new ManualResetEvent(false);

        #endregion
        // ---- Relay UI (names only for display) ----
        private Dictionary<string, RelayUiItem> RelayUi = new Dictionary<string, RelayUiItem>();

        // colors/theme helpers (match your theme)
        private readonly Color RelayTextOffColor = Color.FromArgb(180, 180, 180);
        private readonly Color RelayTextNormalColor = Color.FromArgb(220, 220, 220);
        private readonly Color RelayBorderColor = Color.FromArgb(70, 70, 70);
        private readonly Color RelayHoverBackColor = Color.FromArgb(75, 75, 75);
        private readonly Color RelayFlashBackColor = Color.FromArgb(110, 110, 110);

        /// <summary>
        /// Set up with a 500 ms interval and started by the constructor.
        /// </summary>
        private Timer observerTimer = new System.Windows.Forms.Timer();

        private readonly List<IHotkeyHandler> hotkeyHandlers = new List<IHotkeyHandler>();


        /// <summary>
        /// The order of steps matters here. The UI and hooks come first, then plugins, then the
        /// layout restore (which needs every window registered), then the license check, and
        /// finally the command-line actions. startModuleManager opens the Module Manager document.
        /// ignoreLicenseCheck skips validation completely.
        /// </summary>
        public MainView(bool startModuleManager = false, bool ignoreLicenseCheck = false, string[] args = null)
        {
            InitializeComponent();
            // ForC3 builds hide the geofence import entry.
            if (Settings.ForC3)
            {
                importGeofenceFromFileToolStripMenuItem.Visible = false;
            }
            InitLicense();

            UpdatePx4ConsoleMenuState();

            // HookEvents sets KeyPreview, so this handler sees keys before the focused control
            // does.
            this.KeyDown += new KeyEventHandler(ParsekeyAction);

            // The arguments are copied into startArgs. The parser at the end of the constructor
            // only checks that startArgs is set and then walks args itself.
            if (args != null)
            {
                startArgs = new string[args.Length];
                Array.Copy(args, startArgs, args.Length);
            }

            // Every line added to the message window is also written to the log at Info level.
            MessageColorManager.OnMessageAdd += (sender, e) => {
                log.Info("Message window: "+e.Message.Text);
            };
            // If message colors or translations fail to load, the problem is logged and startup
            // continues with whatever the managers hold.
            try
            {
                MessageColorManager.GetMessageColors();
            }
            catch (Exception ex)
            {
                log.Warning("There was a problem when reading message_colors.json.", ex);
            }

            try
            {
                Translate.Translate.ReadTranslation();
            }
            catch (Exception ex)
            {
                log.Error("There was a problem when reading Translation dictionaries.", ex);
            }

            GdStore.UpdateLocalCache();

            //D-Docking
            Application.AddMessageFilter(new ControlScrollFilter());
            // Application message filters see messages for every window in the process, not just
            // this form.
            Application.AddMessageFilter(DockPanel.DockContentDragFilter);
            Application.AddMessageFilter(DockPanel.DockResizeFilter);
            //Other
            UnitsConverter = new UnitsConverter();
            // Only the exact values "METRIC" and "IMPERIAL" initialize the converter. Any other
            // value leaves it as constructed, but untisTypeIndex is still copied from it.
            if (Utilities.Settings.Instance["Units"] != null)
            {
                switch (Utilities.Settings.Instance["Units"].ToString())
                {
                    case "METRIC":
                        UnitsConverter.Initialize(UNITS_TYPE.Metric);
                        break;
                    case "IMPERIAL":
                        UnitsConverter.Initialize(UNITS_TYPE.Imperial);
                        break;
                }
                untisTypeIndex = UnitsConverter.unitsTypeIndex;
            }

            // A missing key is written back as "False". The compare is case-sensitive, so the
            // compass item stays visible for any other value, including "false".
            if (Utilities.Settings.Instance["testCompass"] == null)
            {
                Utilities.Settings.Instance["testCompass"] = "False";
            }
            if (Utilities.Settings.Instance["testCompass"] == "False")
            {
                CompassToolStripMenuItem.Visible = false;
            }

            // relays/servo buttons
            if (Utilities.Settings.Instance["RelayOnOff"] == null)
            {
                Utilities.Settings.Instance["RelayOnOff"] = "False";
            }
            // Same rule as testCompass: the relay menu is hidden only when the value is exactly
            // "False".
            if (Utilities.Settings.Instance["RelayOnOff"] == "False")
            {
                relayMenu.Visible = false;
            }

            // Each built-in dock window is created once here and then registered so a saved layout
            // can find it by key.
            _dockAHRS = new DockAHRS();
            _dockTelemetry = new DockTelemetry();
            _dockMessages = new DockMessages();
            _dockMap = new DockMap();
            _dockElevationPlot = new DockElevationPlot();
            _dockWpManager = new DockWaypointManager();

            _toolWindows.Add(_dockAHRS);
            _toolWindows.Add(_dockTelemetry);
            _toolWindows.Add(_dockMessages);
            _toolWindows.Add(_dockElevationPlot);
            _toolWindows.Add(_dockWpManager);
            _toolWindows.Add(_dockMap);

            // HookEvents blocks while it pings the check hosts, for up to about three seconds when
            // they do not answer. It also starts the device manager.
            InitUI(true);
            HookEvents();
            HookEventsTopActions();
            InitializeObserverTimer(500);
            StartObserverTimer();

            m_mainViewInstance = this;

            //Read Plugins
            try
            {
                // If loading plugins fails, the error is logged and the window still opens without
                // plugins.
                ReadPlugins();
            }
            catch (Exception ex)
            {
                log.Error("ReadPlugins failed", ex);
            }
            // When the Settings menu holds an item named sensor_calibration, the test camera
            // trigger item is moved to sit right after it. It is removed first so that IndexOf is
            // computed without it.
            ToolStripItem calibrationItem = Menu_Settings.DropDownItems["sensor_calibration"];
            if (calibrationItem != null)
            {
                Menu_Settings.DropDownItems.Remove(testCameraTriggerToolStripMenuItem);
                Menu_Settings.DropDownItems.Insert(Menu_Settings.DropDownItems.IndexOf(calibrationItem) + 1, testCameraTriggerToolStripMenuItem);
            }
            // LAYOUT
            Menu_Settings.DropDown.ShowItemToolTips = true;
            // Changed can be raised off the UI thread. BeginInvoke throws if no window handle
            // exists yet, so the update is skipped until a handle exists.
            VehicleMetadata.Changed += () => {
                if (IsHandleCreated)
                    BeginInvoke((System.Windows.Forms.MethodInvoker)updateUavEntrailsMenuItem);
            };

            // --- LAYOUT + MENU ---
            RestoreDockLayout();
            // Runs after RestoreDockLayout, so the window menu reflects the restored layout.
            InitWindowMenu();
            BuildWindowMenu();

            // Applies the network result that HookEvents measured.
            ToggleMapCacheMode();
            upDateReminder();

            // isLicenseValidated and isValidated are separate values. A false isLicenseValidated
            // always shows activation. Otherwise a validator that ran and said no deletes the
            // registry entry and shows activation. A validator that threw (fail) leaves the app
            // usable.
            if (!ignoreLicenseCheck)
            {
                bool isValidated = false;
                bool fail = false;
                try
                {
                    isValidated = LicenseValidator.Instance().Validate(_license.GetGuid());
                }
                catch
                {
                    fail = true;
                }
                if (!isLicenseValidated)
                {
                    ShowActivationForm();
                }
                else if (!fail && !isValidated)
                {
                    LicenseValidator.Instance().RemoveRegistryEntry(_license.GetGuid());
                    ShowActivationForm();
                }
            }

            if(startModuleManager)
            {
                CreateActivateDocument(new ModuleManagerUI(), "ModuleManagerUI");
            }

            // "en" in any letter case marks English. Any other non-empty value marks Ukrainian.
            if (Settings.Instance.ContainsKey("Language") && !string.IsNullOrEmpty(Settings.Instance["Language"]))
            {
                if (Settings.Instance["Language"].ToLower() == "en")
                {
                    this.englishToolStripMenuItem.Text = "✅ En-US";
                }
                else
                {
                    this.ukrainianToolStripMenuItem.Text = "✅ Uk-UA";
                }
            }
            // The theme is toggled once, and only when the setting is exactly "Light".
            if (Utilities.Settings.Instance["ColorTheme"] != null)
            {
                if (Utilities.Settings.Instance["ColorTheme"].Equals("Light"))
                {
                    ToggleColorTheme();
                }
            }
            // A "--connect" token takes the next token as its value, whatever that token is. With
            // ["--connect", "COM5", "a.plan"], "COM5" goes to SilentConnectAction and a.plan opens
            // when the window is shown. A trailing "--connect" with no value does nothing. Paths
            // that do not exist are skipped without a message.
            if (startArgs != null)
            {
                string parametersSelected = "";
                foreach (string param in args)
                {
                    if (!parametersSelected.Equals(""))
                    {
                        if (parametersSelected == "--connect")
                        {
                            SilentConnectAction(param);
                        }
                        parametersSelected = "";
                    }
                    else
                    {
                        if (param.Equals("--connect"))
                        {
                            parametersSelected = "--connect";
                        }
                        else if (param.EndsWith(".uav"))
                        {
                            if (System.IO.File.Exists(param))
                            {
                                // A .uav file is read as a connection config and connected without
                                // any dialog.
                                ConnectionConfig cnf = ConnectionConfigs.GetInstance().ReadFromFile(param);
                                SilentConnectAction(cnf);
                            }
                        }
                        else if (param.EndsWith(".plan"))
                        {
                            // Opened once the window is shown: the map redraws the route on its handle.
                            if (System.IO.File.Exists(param))
                            {
                                this.Shown += (s, e) =>
                                {
                                    Mission.LoadFromFile(param);
                                    UpdateWindowTitle();
                                    _dockMap.MapHelper.MapControl.ZoomAndCenterMarkers("objects");
                                    // The loaded mission is then flagged as modified.
                                    Mission.IsDirty = true;
                                };
                            }
                        }
                    }

                }
            }
            // Test mode posts one sample message for each configured severity. It then optionally
            // posts the entries of a JSON file under Dir.UserData that maps text to severity. The
            // entry {"Pump check": "INFO"} posts "Pump check severity: INFO" with severity INFO.
            if (Utilities.Settings.Instance.ContainsKey("TestColors"))
            {
                if (Utilities.Settings.Instance["TestColors"] == "True")
                {
                    foreach (KeyValuePair<string, Translate.MessageColor> keyValue in MessageColorManager.MessageColors)
                    {
                        string message = keyValue.Key;
                        MessageColorManager.AddMessage("Severity " + message, "Test", message, "DockMessages", false);
                    }
                    if (Utilities.Settings.Instance.ContainsKey("testMessages"))
                    {
                        if (!string.IsNullOrWhiteSpace(Utilities.Settings.Instance["testMessages"]))
                        {
                            String msgsPath = Path.Combine(Dir.UserData, Utilities.Settings.Instance["testMessages"]);
                            if (System.IO.File.Exists(msgsPath))
                            {
                                Dictionary<string, string> fileMessages = JsonFile.Read<Dictionary<string, string>>(msgsPath);
                                foreach (KeyValuePair<string, string> message in fileMessages)
                                {
                                    string messageSeverity = message.Value;
                                    MessageColorManager.AddMessage(message.Key + " severity: " + messageSeverity, "Test", messageSeverity, "DockMessages", false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the main window and shows the license form on top, borderless and not modal.
        /// Nothing here re-enables the main window.
        /// </summary>
        private void ShowActivationForm()
        {
            this.Enabled = false;
            LicenseForm license = new LicenseForm(_license.GetGuid());
            license.TopMost = true;
            license.StartPosition = FormStartPosition.CenterScreen;
            license.FormBorderStyle = FormBorderStyle.None;
            license.Show();
        }

        private void SerializeDockPanel(string filename)
        {
            // Creates the target folder first, so the write succeeds on a profile where the folder
            // does not exist yet. If the folder exists, this does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            JsonFile.Write(this.DockPanel.GetDockPanelState(), filename);
        }

        /// <summary>
        /// Returns false when the file is missing, or when reading or restoring throws (that case
        /// is logged as a warning), and true otherwise. After the restore, any region wider or
        /// taller than the panel is reset to 325 px wide or 230 px tall. A 1800 px region saved on
        /// a larger screen and loaded into a 1280 px panel becomes 325 px.
        /// </summary>
        private bool DeserializeDockPanel(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    DockPanelState state = JsonFile.Read<DockPanelState>(filename);
                    this.DockPanel.RestoreDockPanelState(state, GetContentBySerializationKey);
                    for (var i = 0; i < DockPanel.Controls.Count; i++)
                    {
                        if (DockPanel.Controls[i].Width > DockPanel.Width)
                        {
                            DockPanel.Controls[i].Width = 325;
                        }
                        if (DockPanel.Controls[i].Height > DockPanel.Height)
                        {
                            DockPanel.Controls[i].Height = 230;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    log.Warning("Read dock panel failed.", ex);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolver for RestoreDockPanelState. Keys not registered in _toolWindows, such as a
        /// plugin that did not load, come back as null.
        /// </summary>
        private DarkDockContent GetContentBySerializationKey(string key)
        {
            return _toolWindows.Find(x => x.SerializationKey == key);
        }

        #region Device events

        /// <summary>
        /// 0x8000, 0x8004 and 0x07 are the Windows device arrival, removal-complete and
        /// device-nodes-changed notifications. Restarting the timer on each one turns a burst of
        /// plug events into a single rebuild 500 ms after the last one. Before StartDeviceManager
        /// runs or after StopDeviceManager, the timer is null and events are ignored.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m); // Always call base first

            if (m.Msg == WM_DEVICECHANGE)
            {
                int wParam = m.WParam.ToInt32();
                if (wParam == 0x8000 || wParam == 0x8004 || wParam == 0x07)
                {
                    // Restart debounce timer on every event
                    if (deviceChangeDebounce != null)
                    {
                        deviceChangeDebounce.Stop();
                        deviceChangeDebounce.Start();
                    }

                }
            }
        }

        /// <summary>
        /// The debounce timer stops itself on its first tick, so it acts as a one-shot. It rebuilds
        /// the connection list only while disconnected, because while connected the drop-down is
        /// disabled. The first forced rebuild waits until a handle exists, because
        /// RebuildConnectionMenu only edits the menu through BeginInvoke.
        /// </summary>
        private void StartDeviceManager()
        {
            deviceChangeDebounce = new Timer { Interval = 500 };
            deviceChangeDebounce.Tick += (s, e) =>
            {
                deviceChangeDebounce.Stop();
                if (!IsConnected)
                {
                    Task.Run(() => RebuildConnectionMenu());
                }
            };
            Connected += DeviceManager_OnConnected;
            Disconnected += DeviceManager_OnDisconnected;
            if (IsHandleCreated)
            {
                Task.Run(() => RebuildConnectionMenu(true));
            }
            else
            {
                this.HandleCreated += (s, e) => Task.Run(() => RebuildConnectionMenu(true));
            }
        }

        private void DeviceManager_OnConnected(object sender, EventArgs e)
        {
            // Called when successfully connected
            SetConnectionDropDownEnabled(false);
        }

        /// <summary>
        /// After a disconnect, the drop-down is enabled again and the list is rebuilt without
        /// waiting for a device event.
        /// </summary>
        private void DeviceManager_OnDisconnected(object sender, EventArgs e)
        {
            // Called when disconnected
            SetConnectionDropDownEnabled(true);
            Task.Run(() => RebuildConnectionMenu());
        }

        /// <summary>
        /// Before the form is created, the call is skipped. A failed BeginInvoke is logged rather
        /// than thrown to the caller, which may be on a worker thread.
        /// </summary>
        private void SetConnectionDropDownEnabled(bool enabled)
        {
            try
            {
                if (this.Created)
                {
                    this.BeginInvoke(new MethodInvoker(() => { this.CMB_ConnectionDropDown.Enabled = enabled; }));
                }
            }
            catch (Exception ex)
            {
                log.Warning("Can't invoke CMB_ConnectionDropDown", ex);
            }
        }

        /// <summary>
        /// When isDayMode is false, entries get black text, and when it is true they get white
        /// text.
        /// </summary>
        private void ApplyThemeToConnectionMenu()
        {
            foreach (var item in CMB_ConnectionDropDown.DropDownItems)
            {
                if (item is ToolStripDropDownButton)
                {
                    ToolStripDropDownButton sender = item as ToolStripDropDownButton;
                    if (!isDayMode)
                    {
                        sender.ForeColor = System.Drawing.Color.Black;
                    }
                    else
                    {
                        sender.ForeColor = System.Drawing.Color.White;
                    }
                    sender.Invalidate();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. The configs are reread when the number of .uav files in
        /// UserData differs from the number loaded. A port with no entry of the same name forces a
        /// rebuild. The 5 fixed entries are AUTO, two separators, "Add new..." and "TLog
        /// replay...". With 2 ports and 3 configs, anything other than 10 items triggers a rebuild,
        /// for example after a port disappears.
        /// </summary>
        private void RebuildConnectionMenu(bool forceRebuild = false)
        {
            try
            {
                String dataDir = Dir.UserData;
                if (Directory.GetFiles(dataDir, "*.uav", System.IO.SearchOption.TopDirectoryOnly).Length != ConnectionConfigs.GetInstance().Count)
                {
                    ConnectionConfigs.GetInstance().ReadAllFromDirectory(dataDir);
                }

                string[] ports = Helpers.GetPortNames();
                foreach (var port in ports)
                {
                    bool found = false;
                    foreach (var item in CMB_ConnectionDropDown.DropDownItems)
                    {
                        if (((ToolStripItem)item).Text.Equals(port))
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        forceRebuild = true;
                        break;
                    }
                }
                int count = 5;
                if ((CMB_ConnectionDropDown.DropDownItems.Count != ports.Length + count + ConnectionConfigs.GetInstance().Count) || forceRebuild)
                {
                    if (this.IsHandleCreated)
                    {
                        this.BeginInvoke((MethodInvoker)(() =>
                        {
                            // The order is AUTO, then the serial ports, a separator, the saved
                            // configs, a separator, and the two actions. The lists are cleared and
                            // refilled in one UI-thread call.
                            this.CMB_ConnectionDropDown.DropDownItems.Clear();

                            AddConnectionToDropDown("AUTO", null, true);
                            foreach (string name in ports)
                            {
                                AddConnectionToDropDown(name, Properties.Resources.radioTelemetry, true);
                            }

                            this.CMB_ConnectionDropDown.DropDownItems.Add(new ToolStripSeparator());

                            foreach (var config in ConnectionConfigs.GetInstance().Configs)
                            {
                                AddConnectionToDropDown(config.Name, Properties.Resources.lte_telemetry, true);
                            }

                            this.CMB_ConnectionDropDown.DropDownItems.Add(new ToolStripSeparator());

                            AddConnectionToDropDown("Add new...", null, true);
                            AddConnectionToDropDown("TLog replay...", null, true);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Crashed at usb plug-unplug moment", ex);
            }
        }

        /// <summary>
        /// Each entry is a drop-down button with no arrow. Clicking it copies the entry's text into
        /// the drop-down's Text, so the current choice is held as that text: a port name, a config
        /// name or a fixed label.
        /// </summary>
        private void AddConnectionToDropDown(string text, System.Drawing.Bitmap image = null, bool enabled = true)
        {
            this.CMB_ConnectionDropDown.DropDownItems.Add(new ToolStripDropDownButton(text, image, new EventHandler((object sender, EventArgs e) => { this.CMB_ConnectionDropDown.Text = (sender as ToolStripDropDownButton).Text; })) { ShowDropDownArrow = false, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, Enabled = enabled, Height = 30 });
        }

        /// <summary>
        /// Undoes StartDeviceManager. Setting the timer to null makes WndProc ignore later device
        /// messages.
        /// </summary>
        private void StopDeviceManager()
        {
            // Unsubscribe events
            Connected -= DeviceManager_OnConnected;
            Disconnected -= DeviceManager_OnDisconnected;

            // Dispose timer
            if (deviceChangeDebounce != null)
            {
                deviceChangeDebounce.Stop();
                deviceChangeDebounce.Dispose();
                deviceChangeDebounce = null;
            }
        }

        #endregion
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            Point localPointPreview = Cursor.Position;
            Point nextControlPointForMouse = this.PointToClient(localPointPreview);
            Control nextControlForMouse = this.GetChildAtPoint(nextControlPointForMouse);
        }




        /// <summary>
        /// The window menu is rebuilt whenever content is added to or removed from the dock panel,
        /// so it stays in step with the panel. The network state is measured here, before the
        /// constructor calls ToggleMapCacheMode.
        /// </summary>
        private void HookEvents()
        {
            DockPanel.ContentAdded += (object sender, DockContentEventArgs e) => BuildWindowMenu();
            DockPanel.ContentRemoved += (object sender, DockContentEventArgs e) => BuildWindowMenu();

            isNetworkAvailable = GetIsNetworkAvailable();

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged
            += NetworkChange_NetworkAvailabilityChanged;

            StartDeviceManager();

            KeyPreview = true;
        }
        /// <summary>
        /// Pings the first three hosts from NetworkCheckHosts (separated by semicolons), or the
        /// default list, with a 1000 ms timeout each, and stops at the first success. Fewer than
        /// three hosts work only if an earlier one answers. With a single unreachable host, reading
        /// hosts[1] throws and the result is false. Any exception, such as a name that cannot be
        /// resolved, also gives false without trying the remaining hosts.
        /// </summary>
        private bool GetIsNetworkAvailable()
        {
            try
            {
                bool result = false;
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                byte[] data = new byte[32];
                System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();
                string[] hosts = (Settings.Instance["NetworkCheckHosts"] ?? "google.com;youtube.com;8.8.8.8").Split(';');
                if (System.Net.NetworkInformation.IPStatus.Success == pingSender.Send(hosts[0], 1000, data, options).Status
                    ||System.Net.NetworkInformation.IPStatus.Success == pingSender.Send(hosts[1], 1000, data, options).Status
                    ||System.Net.NetworkInformation.IPStatus.Success == pingSender.Send(hosts[2], 1000, data, options).Status)
                    {
                    result = true;
                }
                else
                {
                    result = false;
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Each address change re-pings the hosts on the thread that raised the event and applies
        /// the result to the map and the icon.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            isNetworkAvailable = GetIsNetworkAvailable();
            ToggleMapCacheMode();
        }
        
        /// <summary>
        /// Online switches GMap to server plus cache and reloads the map if it has a handle.
        /// Offline uses the cache only, except that a FileSystemMapProvider gets ServerOnly. Once
        /// the form is created, the icon is updated through BeginInvoke. Before that, as in the
        /// constructor call, it is set directly. Errors in the icon update are logged.
        /// </summary>
        protected void ToggleMapCacheMode()
        {
            if (isNetworkAvailable)
            {
                GMap.NET.GMaps.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;
                if (_dockMap.IsHandleCreated){
                    _dockMap.MainMap.ReloadMap();
                }
                try
                {
                    if (this.Created)
                    {
                        BeginInvoke((MethodInvoker)(() =>
                        {
                            this.BTN_NetworkStatus.Image = global::torsaFen.Properties.Resources.online;
                            this.BTN_NetworkStatus.ToolTipText = "Online";
                        }));
                    }
                    else
                    {
                        this.BTN_NetworkStatus.Image = global::torsaFen.Properties.Resources.online;
                        this.BTN_NetworkStatus.ToolTipText = "Online";
                    }
                }
                catch
                {
                    log.Warning("Crashed on networkstatus icons switch");
                }
            }
            else
            {
                if (_dockMap.MainMap.MapProvider is GMap.NET.MapProviders.FileSystemMapProvider)
                {
                    GMap.NET.GMaps.Instance.Mode = GMap.NET.AccessMode.ServerOnly;
                }
                else
                {
                    GMap.NET.GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
                }
                try
                {
                    if (this.Created)
                    {
                        BeginInvoke((MethodInvoker)(() =>
                        {
                            this.BTN_NetworkStatus.Image = global::torsaFen.Properties.Resources.offline;
                            this.BTN_NetworkStatus.ToolTipText = "Offline";
                        }));
                    }
                    else
                    {
                        this.BTN_NetworkStatus.Image = global::torsaFen.Properties.Resources.offline;
                        this.BTN_NetworkStatus.ToolTipText = "Offline";
                    }
                }
                catch
                {
                    log.Warning("Crashed on networkstatus icons switch");
                }
            }
        }

        /// <summary>
        /// F11 toggles full screen and Ctrl+Shift+R opens the relay menu. The base call always runs
        /// and its result is returned, so these keys still go through normal shortcut and control
        /// handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            switch (keyData) 
            {
                case Keys.F11:
                    ToggleFullScreen();
                    break;
                case Keys.R | Keys.Shift | Keys.Control:
                    OpenSubmenu(relayMenu);   // your helper that opens the Relay menu
                    break;
                default: break;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

    }
}
