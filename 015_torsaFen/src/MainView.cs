/*
 * Runs the main ground-station window: it sets up the license object, connection handling, window
 * title, SRTM downloads, saved window and map state, dock layout and restarting. When a link
 * connects, parameters are read on a background task, and when they are done selected parameters
 * are checked and the parameter-change handler is attached. When it disconnects, the firmware
 * details are cleared and the add-on modules are disposed. Handlers that run off the UI thread
 * send control changes through Invoke or BeginInvokeIfRequired. The window title is rebuilt from
 * the app version, units, connection target, firmware details and mission filename each time one
 * of them changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using torsaFen.Forms.Docking;
using torsaFen.SeldaTra;
using FenvaRa;
using DarkUI.Config;
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using DLogger;
using torsaFen.Forms.CustomControls;
using torsaFen.MissionStorage;
using GMap.NET.MapProviders;
using torsaFen.IxvaRex;
using Utilities;

namespace torsaFen
{
    public partial class MainView : Form
    {

        /// <summary>
        /// Created only by InitLicense; reading isLicenseValidated before InitLicense has run would
        /// throw a NullReferenceException, because the getter dereferences this field directly.
        /// </summary>
        private SeldaTra.Lic.License _license;

        /// <summary>
        /// Can be called more than once; the license object is built only on the first call and
        /// kept after that.
        /// </summary>
        private void InitLicense()
        {
            if (_license == null)
            {
                _license = new SeldaTra.Lic.License();
            }
        }

        /// <summary>
        /// Passes through the license's own IsValidLicense, so the answer is only as current as
        /// that object.
        /// </summary>
        private bool isLicenseValidated {
            get { return _license.IsValidLicense; }
        }

        /// <summary>
        /// Set to true by RestartApp only when the pilot agrees to exit while the UAV is still
        /// connected; RestartApp then adds that fact to its log line.
        /// </summary>
        bool isReloadRequested = false;

        #region Singleton
        /// <summary>
        /// GetInstance returns whatever this holds, which is null until something assigns it.
        /// </summary>
        private static MainView m_mainViewInstance = null;

        public static MainView GetInstance()
        {
            return m_mainViewInstance;
        }
        #endregion

        private string[] startArgs = null;

        public int FanStatus = 0;

        /// <summary>
        /// Start of every window title built by UpdateWindowTitle; the app version and status text
        /// are added after it.
        /// </summary>
        public const string MainFormTitle = "Drone Intelligence";


        // Connection state
        private string connectedTo;

        #region Child Forms
        bool isFullscreen = false;

        public MavLinkUdpServer udpServer;

        private Modules.SAS sasModule;
        private torsaFen.Modules.AnyPx4 _anyPx4;
        #endregion

        /// <summary>
        /// Raised by onConnected only after the UI-thread update has finished, so handlers see the
        /// new button text and title.
        /// </summary>
        public static event EventHandler Connected;

        public static event EventHandler SwapJoysticks;
        public static DateTime isGuidedModeSetTime = DateTime.MinValue;

        /// <summary>
        /// Swaps the Flight and Camera indexes held in the joysticks field, then raises
        /// SwapJoysticks with that same field as the argument. For example, Flight=0 and Camera=1
        /// become Flight=1 and Camera=0.
        /// </summary>
        public virtual void OnSwapJoysticks(MainView.Joysticks e)
        {
            int j = joysticks.Flight;
            joysticks.Flight = joysticks.Camera;
            joysticks.Camera = j;

            SwapJoysticks?.Invoke(this, joysticks);
        }

        /// <summary>
        /// Order matters: the old vehicle metadata is dropped, the parameter read starts, the UI is
        /// updated, subscribers are told, and only then are the console menu state and MAVLink
        /// transport updated.
        /// </summary>
        protected virtual void onConnected(EventArgs e)
        {
            // Drops metadata from the previous vehicle before the new vehicle's parameters start
            // to arrive.
            VehicleMetadata.Forget();

            if (MavConnection.IsConnected)
            {
                // The full parameter read runs on the thread pool so the caller is not blocked;
                // when it is done, AllParamsRead calls onAllParamsRead.
                var rap = new readAllParams();
                rap.AllParamsRead += onAllParamsRead;
                var ctsAllParams = new CancellationTokenSource();
                Task.Run(() => rap.ReadAllParams(ctsAllParams.Token, false));
            }
            // Invoke blocks until the UI thread has run the delegate. connectedTo is taken from
            // the dropdown text, so the title names the connection the user picked.
            this.Invoke((MethodInvoker)delegate { // This is running in a different thread
                BTN_Connect.Text = "Disconnect"; 
                connectedTo = CMB_ConnectionDropDown.Text;
                UpdateWindowTitle();
            });
            if (Connected != null)
                Connected(this, e);
            UpdatePx4ConsoleMenuState();

            AttachMavlinkTransport();
        }


        /// <summary>
        /// Runs on whichever thread raised AllParamsRead. Each name in reportedParamNames is looked
        /// up by exact, case-sensitive match in the received list; names the vehicle did not report
        /// are skipped.
        /// </summary>
        private void onAllParamsRead(object sender, EventArgs e)
        {
            foreach (string paramName in reportedParamNames)
            {
                MAVLinkParam param = MavConnection.ParamList.Find(p => p.Name.Equals(paramName));
                if (param != null)
                {
                    CheckSomeParams(param);
                }
            }

            // Removing the handler before adding it keeps exactly one subscription, even when
            // parameters are read again after a reconnect.
            MavConnection.OnParameterReceived -= MAV_OnParameterReceived;
            MavConnection.OnParameterReceived += MAV_OnParameterReceived;

            // Metadata files are looked up only while the vehicle is disarmed.
            if (MavConnection.CurrentState.IsVehicleArmed == false)    //Check if the vehicle is disarmed.
            {
                VehicleMetadata.LookForFiles();
            }

            // Runs after the reported parameters have been checked and the handler attached, so
            // the safety check sees the full parameter list.
            torsaFen.TorteVio.SafetyCheck.OnParametersLoaded();
        }

        public static event EventHandler Disconnected;

        /// <summary>
        /// Firmware strings are cleared before UpdateWindowTitle so the title drops its firmware
        /// suffix. Modules are disposed after Disconnected is raised, and the transport is detached
        /// last.
        /// </summary>
        protected virtual void onDisconnected(EventArgs e)
        {
            this.Invoke((MethodInvoker)delegate { // This is running in a different thread
                BTN_Connect.Text = "Connect";
                connectedTo = null;
                uavFirmwareVersion = "";
                uavFirmwareBranch = "";
                uavFirmwareBuilt = "";
                UpdateWindowTitle();
                relayMenu.Enabled = false;
 
            });
            if (Disconnected != null)
                Disconnected(this, e);
            VehicleMetadata.Forget();
            _anyPx4?.Dispose();
            if (_anyPx4 != null)
            {
                // An exception from Dispose is swallowed so that the rest of the disconnect
                // cleanup still runs; the field is set to null so the anyPx4 property returns null
                // afterwards.
                try { _anyPx4.Dispose(); } catch (Exception) { }
                _anyPx4 = null;
            }
            if (sasModule != null)
            {
                try { sasModule.Dispose(); } catch (Exception) { }
                sasModule = null;
            }
            UpdatePx4ConsoleMenuState();

            DetachMavlinkTransport();
        }

        public string[] StartupArgs { get { return startArgs; } }

        #region UI_Helpers

        private string getAppVersion()
		{
			return Application.ProductVersion.Split('.')[0] + "." + Application.ProductVersion.Split('.')[1] + "." +  Application.ProductVersion.Split('.')[2] + "." + Application.ProductVersion.Split('.')[3];
		}

        /// <summary>
        /// Builds the title in this order: base name and version, an imperial-units note, the
        /// connection and firmware details, then the mission filename. For example, when connected
        /// to COM5 with version A, an empty branch and build B, the title ends "connected to COM5 -
        /// PX4 A, built B".
        /// </summary>
        public void UpdateWindowTitle()
        {
            // The firmware fields are copied into locals once, so one title build uses a single
            // set of values even if a setter runs during the build.
            var snr = uavFirmwareVersion;
            var branch = uavFirmwareBranch;
            var built  = uavFirmwareBuilt;

            string title = MainFormTitle + " " + getAppVersion();
            if (UnitsConverter.GetUnitsType != Utilities.UNITS_TYPE.METRIC)
            {
                //Unit type is not metric so let the user know whats selected
                title += " imperial units";
            }

            if (connectedTo != null)
            {
                title += " connected to " + connectedTo;
                var fwSuffix = new List<string>();
                // Only non-empty parts are added, and the " - " separator appears only when at
                // least one part is present.
                if (snr != ""){ fwSuffix.Add("PX4 " + snr); }
                if (branch != "") { fwSuffix.Add(branch); }
                if (built  != "") { fwSuffix.Add("built " + built); }
                if (fwSuffix.Count > 0) { title += " - " + string.Join(", ", fwSuffix); }
            }

            // The null-conditional lets the title be built before any mission exists.
            if (!string.IsNullOrEmpty(Mission?.MissionFilename))
                title += "  [" + Mission.MissionFilename + "]";

            // can get called from serial reader thread
            torsaFen.SeldaTra.ControlHelpers.BeginInvokeIfRequired(this, (System.Action)delegate {this.Text = title;});
        }

        /// <summary>
        /// Stores the reported version and rebuilds the title straight away; the value is kept
        /// until onDisconnected clears it.
        /// </summary>
        public void ShowUavFirmwareVersion(string version)
        {
            uavFirmwareVersion = version;
            UpdateWindowTitle();
        }

        /// <summary>
        /// Both branch and build are replaced together, then the title is rebuilt.
        /// </summary>
        public void ShowUavFirmwareBranch(string branch, string built)
        {
            uavFirmwareBranch = branch;
            uavFirmwareBuilt  = built;
            UpdateWindowTitle();
        }

        public Modules.AnyPx4 anyPx4 { get { return _anyPx4; } }

        public static event EventHandler ColorModeSwitched;

        /// <summary>
        /// The handler is copied into a local so that an unsubscribe between the null check and the
        /// call cannot leave it null. A failed connection-menu rebuild is logged and not passed on
        /// to the caller.
        /// </summary>
        protected virtual void OnColorModeSwitched(EventArgs e)
        {
            EventHandler handler = ColorModeSwitched;
            if (handler != null)
            {
                handler(this, e);
            }
            try
            {
                ApplyThemeToConnectionMenu();
            }
            catch
            {
                log.Error("Rebuild connection menu on theme change is failed");
            }
        }

        // Start SRTM Download
        public async Task DownloadSrtm(string PolygonFile)
        {
            // Any answer other than Yes returns before any download state is touched.
            if (MessageBox.Show($"Do you want to download SRTM data for {PolygonFile}?", "Confirm Download", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                // A fresh completion source is created before the work starts, so completion
                // signals from this run land on a new source.
                srtm.Completion = new TaskCompletionSource<bool>();
                await Task.Run(() =>
                {
                    // The count is reset on the worker thread just before the download call, so
                    // num_files reflects this polygon file only.
                    srtm.num_files = 0;
                    srtm.DownloadSrtmByPolygonFile(PolygonFile);
                });

                // The completion task is awaited only when files were queued; with zero files
                // there is nothing to wait for and the result is shown at once.
                if (srtm.num_files > 0)
                {
                    await srtm.Completion.Task;
                }

                MessageBox.Show("SRTM download done, " + srtm.num_files.ToString() + " file downloaded");
            }
            catch (Exception ex)
            {
                // Any exception from starting the download or from the awaited completion ends up
                // in this message box.
                MessageBox.Show("Error: " + ex.Message);
            }            
        }
        // End SRTM Download

        public void InitUI(bool mode_dark=true)
        {
            
            // Window Title
			this.UpdateWindowTitle();

            log.Info(
                $"GCS Application version {Text} started at {DateTime.Now}"
            );

            // Builds the "Download srtm" submenu with one item per .geojson file in the user-data
            // srtm folder. Each item passes the file name without extension, not its path, to
            // DownloadSrtm. An empty folder gives a submenu with no items.
            ToolStripMenuItem  downloadSatSrtm = new ToolStripMenuItem("Download srtm");
            string  collector_dir = Path.Combine(Settings.GetUserDataDirectory(), "srtm");
            // The folder is created first so that GetFiles does not throw on a first run.
            if(!Directory.Exists(collector_dir)) {
                Directory.CreateDirectory(collector_dir);
            }
            foreach (var file in Directory.GetFiles(collector_dir, "*.geojson")) {
                string fileNameOnly = Path.GetFileNameWithoutExtension(file);
                           
               ToolStripMenuItem files = new ToolStripMenuItem(fileNameOnly);
               files.Click += async (object s, EventArgs e) => {
                    await DownloadSrtm(fileNameOnly);
               };
               downloadSatSrtm.DropDownItems.Add(files); 
            }
            Menu_Settings.DropDownItems.Add(downloadSatSrtm);

            ToolStripMenuItem tlogCsv = new ToolStripMenuItem("Export tlog to CSV...");
            tlogCsv.Click += ExportTlogToCsv_Click;
            Menu_Tools.DropDownItems.Add(tlogCsv);

            ToolStripMenuItem reportLogs = new ToolStripMenuItem("Report logs...");
            reportLogs.Click += ReportLogs_Click;
            Menu_Tools.DropDownItems.Add(reportLogs);

            torsaFen.SeldaTra.TerrainCoverage.Start();

            try
            {          
                // Set the view state
                if (Settings.Instance["MainWidth"] != null)
                    Width = Settings.Instance.GetInt32("MainWidth");
                else
                    Width = 1024;

                if (Settings.Instance["MainHeight"] != null)
                    Height = Settings.Instance.GetInt32("MainHeight");
                else
                    Height = 768;

                if (Settings.Instance["MainLocX"] != null && Settings.Instance["MainLocY"] != null)
                {
                    // Check if location will fit on the current screen setup (dual screen with different resolutions can cause issues if the GCS is maximised on the second screen then disconnected)
                    int num = 0;
                    // With num = 8, a saved position of (-8, -8) is tested as (0, 0). That point
                    // lies on the primary screen, so the saved location is used. Because
                    // Math.Sign(0) is 0, a zero coordinate is not shifted.
                    if (Settings.Instance["WindowState"] != null && Settings.Instance["WindowState"].Contains("Maximized")) { num = 8; } // Due to multiple monitors the GCS may start off screen, shift it by the size of the invisible frame around the border
                    int x = Settings.Instance.GetInt32("MainLocX");
                    int y = Settings.Instance.GetInt32("MainLocY");

                    // The saved location is applied only if some screen contains the test point;
                    // otherwise StartPosition keeps its default and Windows places the form.
                    foreach (var s in System.Windows.Forms.Screen.AllScreens)
                    {
                        if (s.Bounds.Contains(new Point(x - (Math.Sign(x) * num), y - (Math.Sign(y) * num))))
                        {
                            StartPosition = FormStartPosition.Manual;
                            Location = new Point(x, y);
                            break;
                        }
                    }
                }
                // Maximizing is applied after the location, so the window maximizes on the screen
                // chosen above.
                if (Settings.Instance["WindowState"] != null && Settings.Instance["WindowState"].Contains("Maximized"))
                {
                    WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception e)
            {
                // A settings error is logged, and the rest of InitUI still runs with whatever size
                // and place were already set.
                log.Error("GCS crashed at InitUI", e);
            }

            
            // load last view pos + zoom
            if (Settings.Instance["maplast_lat"] != null && Settings.Instance["maplast_lng"] != null)
            {
                try
                {
                    // A saved map position is used if both coordinates exist; errors while setting
                    // it are ignored.
                    _dockMap.MainMap.Position = new GMap.NET.PointLatLng(Settings.Instance.GetDouble("maplast_lat"), Settings.Instance.GetDouble("maplast_lng"));
                }
                catch { }
            }
            else
            {
                try
                {
                    // Fixed fallback map position used when no saved coordinates exist.
                    _dockMap.MainMap.Position = new GMap.NET.PointLatLng(51.0526914623712, 10.3271484375);
                }
                catch { }
            }

            if (Settings.Instance["maplast_zoom"] != null)
            {
                // Saved zoom is used if present; otherwise the zoom falls back to 7.
                _dockMap.MainMap.Zoom = Settings.Instance.GetFloat("maplast_zoom");
            }
            else
            {
                _dockMap.MainMap.Zoom = 7;
            }





            if (!string.IsNullOrEmpty(Settings.Instance["PortName"]))
            {
                // Restores the last port name; when none is saved, the dropdown shows AUTO.
                CMB_ConnectionDropDown.Text = Settings.Instance["PortName"];    // Set the port name dropdown to the previous port 
            }
            else
            {
                CMB_ConnectionDropDown.Text = "AUTO";
            }

            if (Settings.Instance["TelemetryWarningTimeout"] != null)
            {
                // The stored value must be an integer string; int.Parse throws on anything else.
                TelemetryWarningTimeout = int.Parse(Settings.Instance["TelemetryWarningTimeout"]);
            }
            ColorTheme th = new ColorTheme();
            th.Theme = ColorTheme.ColorScheme.Night;
            // The theme is applied to the form's controls and then to each tool window, because
            // each tool window has its own control tree.
            th.ApplyTheme(Controls);

            foreach (var wnd in _toolWindows)
                th.ApplyTheme(wnd.Controls);

            if (Settings.Instance["uLogKeysDir"] == null)
            {
                // Only fills in a default when the key is missing; a value already stored is kept.
                Settings.Instance["uLogKeysDir"] = "ULogs";        // Default name of directory to save flight logs
            }
            // checks if logs directory exists and creates one if it does not exists
            Directory.CreateDirectory(System.IO.Path.Combine(Settings.GetUserDataDirectory(), Settings.Instance["uLogKeysDir"]));
        }


        /// <summary>
        /// Changes only the current thread's UI culture and saves its name. A null culture, or the
        /// one already in use, changes nothing and saves nothing.
        /// </summary>
        public void ChangeLanguage(CultureInfo info)
        {
            if (info != null &&  !System.Threading.Thread.CurrentThread.CurrentUICulture.Equals(info))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = info;
                Settings.Instance["Language"] = info.Name;
            }
        }

        #endregion

        #region Dock layout

        /// <summary>
        /// Reads dockpanel.config from the torsaFen folder under the user's Personal folder and
        /// flattens every region's group contents into one list, in file order, keeping duplicates.
        /// </summary>
        private List<string> GetSerializationKeysFromConfig()
        {
            string configDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;
            var keys = new List<string>();
            // A first run has no saved layout: no tool window was open.
            if (!File.Exists(Path.Combine(configDir, "dockpanel.config")))
                return keys;
            DockPanelState state = JsonFile.Read<DockPanelState>(Path.Combine(configDir, "dockpanel.config"));

            foreach (var region in state.Regions)
            {
                foreach (var group in region.Groups)
                {
                    keys.AddRange(group.Contents.ToArray());
                }
            }
            return keys;
        }

        /// <summary>
        /// Tries the user layout first, then the default layout shipped in xml_definitions next to
        /// the executable, and only then builds a layout in code. Whenever the user file could not
        /// be loaded, the result is saved to it so the next start finds it.
        /// </summary>
        private void RestoreDockLayout()
        {
            string configDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;
            string userLayoutFile = Path.Combine(configDir, "dockpanel.config");
            string defaultLayoutFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "xml_definitions", "defaultLayout.xml");

            if (!DeserializeDockPanel(userLayoutFile))
            {
                if (!DeserializeDockPanel(defaultLayoutFile))
                {
                    // No saved layout: build the default one
                    _dockAHRS.DefaultDockArea = DarkDockArea.Left;
                    _dockTelemetry.DefaultDockArea = DarkDockArea.Left;
                    _dockMessages.DefaultDockArea = DarkDockArea.Left;
                    _dockWpManager.DefaultDockArea = DarkDockArea.Right;
                    _dockElevationPlot.DefaultDockArea = DarkDockArea.Bottom;

                    foreach (var toolWindow in _toolWindows)
                        DockPanel.AddContent(toolWindow, DarkDockArea.None);

                    // Sizes are set by position in DockPanel.Controls, so the index order decides
                    // which dock region gets each height or width.
                    DockPanel.Controls[1].Height = 230;
                    DockPanel.Controls[2].Width = 325;
                    DockPanel.Controls[3].Width = 245;

                    foreach (var toolWindow in _toolWindows)
                    {
                        // Tool windows with no minimum width get a 300x300 container; the others
                        // are sized to their minimum.
                        if (toolWindow.MinimumSize.Width == 0)
                            toolWindow.Parent.Size = new Size(300, 300);
                        else
                            toolWindow.Parent.Size = toolWindow.MinimumSize;
                    }
                }
                SerializeDockPanel(userLayoutFile);
            }
        }

        #endregion

        /// <summary>
        /// Warns only if the link looks live, with telemetry lost for less than 3 seconds.
        /// Answering No returns false and nothing is closed. After a confirmed exit, the form
        /// closes, the log files are closed, and the single-instance lock is released so the new
        /// process can take it. The new process is then started with --module_manager.
        /// </summary>
        public bool RestartApp()
        {
            if (IsConnected && MavConnection.CurrentState.telemetryLostSeconds < 3f)
            {
                if (DarkMessageBox.ShowWarning("UAV is still connected. Exit GCS anyway?", "Exit GCS?", DarkDialogButton.YesNo) == DialogResult.No)
                {
                    return false;
                }
                isReloadRequested = true;
            }
            log.Info("torsaFen restarts with the module manager" + (isReloadRequested ? " (pilot confirmed: UAV still connected)" : ""));

            // The executable path is read before Close, while the process is still fully running.
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            Close();
            log.Info("torsaFen end (restart with the module manager)");
            LogFileWriter.CloseAll();
            Program.ReleaseSingleInstance();

            var restart = new Process();
            restart.StartInfo.FileName = exePath;
            restart.StartInfo.UseShellExecute = true;
            // On Mono the process file is the runtime, so the quoted assembly path is put before
            // the flag.
            restart.StartInfo.Arguments = (Program.OnMono ? "\"" + typeof(Program).Assembly.Location + "\" " : "") + "--module_manager";
            restart.Start();

            try
            {
                // The current process is killed after the new one starts; return true is reached
                // only if the kill does not end the process first.
                Process.GetCurrentProcess().Kill();
            }
            catch { }
            return true;
        }

        #region USB Check

        /// <summary>
        /// Values of the Windows WM_DEVICECHANGE message and its DBT event codes, as their names
        /// give.
        /// </summary>
        private const int WM_DEVICECHANGE = 537;
        private const int DBT_DEVICEARRIVAL = 32768;
        private const int DBT_DEVICEREMOVECOMPLETE = 32772;
        private const int DBT_DEVNODES_CHANGED = 7;

        private System.Windows.Forms.Timer deviceChangeDebounce;

        #endregion

        #region TakeOff & Land

        GMap.NET.PointLatLng homePosition;
        double takeoffLand_bearing_deg = 0.0;
        /// <summary>
        /// Default loiter height in metres, used together with the bearing and turn direction
        /// fields next to it.
        /// </summary>
        double loiter_height_m = 60;
        bool clockwiseTurn = true;

        /// <summary>
        /// Dock windows are static, so other code can reach them through the class;
        /// RestoreDockLayout gives them their default dock areas.
        /// </summary>
        public static DockMap _dockMap;
        public static DockTelemetry _dockTelemetry;
        public static DockAHRS _dockAHRS;
        internal static DockWaypointManager _dockWpManager;
        public static DockMessages _dockMessages;
        internal static DockElevationPlot _dockElevationPlot;

        #endregion TakeOff & Land

        #region Construct & Init


        MissionWizard _missionWizard = null;
        #endregion Construct & Init


        #region === Public ====

        /// <summary>
        /// used a single conversion utility to ensure lat/lng/distance/altitude conversions are the same across the program
        /// as each conversion will lose a little accuracy.
        /// </summary>
        public static UnitsConverter UnitsConverter = new UnitsConverter();

        public static int untisTypeIndex = 0;

        /// <summary>
        /// Status text for links that offer no MAVLink FTP.
        /// </summary>
        const string NoFtpOnThisLinkText = "No MAVLink FTP on this link";
        public static bool LogIsDownloading = false;             // Use the fact that the log is downloading to avoid mixing it with other commands

        #region PluginLoader

        private ICollection<IPlugin> LoadedPlugins;

        #endregion PluginLoader

        #endregion

        private Px4ConsoleForm _px4ConsoleForm;

        private byte _txSequence = 0; 


        #region Update Center

        Size formPrevSize;

        Point formPrevLocation;

        #endregion Update Center

        private bool gps_off_do_check = false;     // This is used with the GPS Off button, after the confirmation messege, it enables the trigger on hearbeat.

        #region Controls

        private System.ComponentModel.IContainer components;
        public DarkDockPanel DockPanel;
        private ToolStripDropDownButton Menu_File;
        private ToolStripMenuItem planNewMissionToolStripMenuItem;
        private ToolStripMenuItem loadMissionFromFileToolStripMenuItem;
        private ToolStripMenuItem importGeofenceFromFileToolStripMenuItem;
        private ToolStripMenuItem saveMissionToFileToolStripMenuItem;
        private ToolStripDropDownButton Menu_Map_Tools;
        private ToolStripDropDownButton Menu_View;
        private ToolStripDropDownButton Menu_Settings;
        private ToolStripButton BTN_Connect;
        private ToolStripDropDownButton CMB_ConnectionDropDown;
        private ToolStripDropDownButton BTN_syncDropDown;
        public ToolStripMenuItem BTN_Upload;
        private ToolStripMenuItem BTN_Download;
        private ToolStripMenuItem BTN_Cancel;
        public DarkToolStrip TopMenuToolStrip;
        private ToolStripMenuItem switchMapToolStripMenuItem;
        private ToolStripMenuItem safetySettingsToolStripMenuItem;
        private ToolStripMenuItem uavEntrailsToolStripMenuItem;
        public ToolStripDropDownButton BTN_FollowUAV;
        public ToolStripMenuItem BTN_NotFollow;
        private ToolStripMenuItem BTN_UavOnBorder;
        private ToolStripMenuItem BTN_UavInCenter;
        public ToolStripButton MissionWarning;
        public ToolStripButton BTN_ShowDistances;
        public ToolStripButton BTN_Fullscreen;
        private ToolStripMenuItem exportMissionToolStripMenuItem;
        private ToolStripButton BTN_NetworkStatus;
        public ToolStripButton BTN_Disarm;
        public ToolStripButton BTN_TurnGPS_On_Off;
        private SignalQuality sQualityIndicator;
        private SensorHealthControl sHealthIndicator;
        private ToolStripDropDownButton Menu_Tools;
        private ToolStripMenuItem downloadLogFilesToolStripMenuItem;
        private ToolStripMenuItem LogKeyFilesToolStripMenuItem;
        private ToolStripMenuItem CompassToolStripMenuItem;
        private ToolStripMenuItem px4ConsoleToolStripMenuItem;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem googleHybridToolStripMenuItem;
        private ToolStripMenuItem hybridTerrainToolStripMenuItem;
        private ToolStripMenuItem openStreetMapToolStripMenuItem;
        private ToolStripMenuItem cleanMapCacheToolStripMenuItem;
        private ToolStripMenuItem testCameraTriggerToolStripMenuItem;
        public ProgressBar MainProgressBar;
        private ToolStripMenuItem manageModulesToolStripMenuItem;
        private ToolStripDropDownButton TS_Help;
        private ToolStripMenuItem userManualToolStripMenuItem;
        private DarkContextMenu activeConnectionsContextMenu;
        private ToolStripMenuItem languageToolStripMenuItem;
        private ToolStripMenuItem englishToolStripMenuItem;
        private ToolStripMenuItem ukrainianToolStripMenuItem;
        private ToolStripMenuItem EncryptionToolStripMenuItem;
        private ToolStripMenuItem NoLogEncryptionToolStripMenuItem;
        private ToolStripMenuItem LogEncryption1ToolStripMenuItem;
        private ToolStripMenuItem LogEncryption2ToolStripMenuItem;
        private ToolStripMenuItem relayMenu;
        private ToolStripMenuItem checkListToolStripMenuItem;
        private ToolStripMenuItem missionWizardToolStripMenuItem;
        private ToolStripMenuItem simpleLoiterToolStripMenuItem;
        public ToolStripButton BT_refinePosition;
        private ToolStripMenuItem fontSizeToolStripMenuItem;
        private ToolStripMenuItem bingHybridMapToolStripMenuItem;
        private ToolStripMenuItem uaSatelliteMapToolStripMenuItem;
        private ToolStripMenuItem uaOsmMapToolStripMenuItem;
        private ToolStripMenuItem uaGenshtabMapToolStripMenuItem;
        private ToolStripMenuItem importUaMapCacheToolStripMenuItem;
        private ToolStripMenuItem navigateToToolStripMenuItem;
        private ToolStripDropDownButton UrgencyToolStripDropDownButton;
        private ToolStripMenuItem BTN_DayNight;
        private ToolStripMenuItem disarmToolStripMenuItem;

        #endregion Controls
    }
}
