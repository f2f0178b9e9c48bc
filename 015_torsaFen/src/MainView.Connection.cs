/*
 * Handles the main window's shutdown, connecting and disconnecting a vehicle, reacting to selected
 * parameters, and the map provider menu. The Connect button turns the dropdown choice into a
 * four-part argument array (type, target, baud, "main"). A ConnectionProgressReporterDialog then
 * runs doConnectWorker, which builds connections, adds them to mavManager, waits for the vehicle,
 * restarts the local UDP server and raises onConnected. Back in the click handler, the mission is
 * downloaded once the dialog closes. Closing the form asks for confirmation while telemetry is
 * live, stops the background services, and saves the dock layout and window/map settings. The map
 * handlers swap GMap providers and access modes, and import a UA tile database into the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Utilities;
using DarkUI.Forms;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using torsaFen.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using MavLinkNet;
using Newtonsoft.Json;
using DLogger;

namespace torsaFen
{
    public partial class MainView : Form
    {
        #region Managed by Forms/ModesForm.cs

        /// <summary>
        /// Opens a nested menu item programmatically. Null or disabled items are ignored. The loop
        /// walks OwnerItem upward and pushes each menu ancestor, so popping shows the outermost
        /// first. For C under B under A, B then A are pushed, A and B are shown, and finally C's
        /// own dropdown opens.
        /// </summary>
        private void OpenSubmenu(ToolStripMenuItem item)
        {
            if (item == null)
                return;
            if (!item.Enabled)
                return;

            var stack = new Stack<ToolStripMenuItem>();
            // The walk stops at the first owner that is not a ToolStripMenuItem, such as the
            // top-level menu strip, so that strip itself is never pushed.
            for (var root = item.OwnerItem as ToolStripMenuItem; root != null; root = root.OwnerItem as ToolStripMenuItem)
                stack.Push(root);

            // ensure focus so hover doesn't need to happen after click
            var ownerStrip = (item.Owner as ToolStripDropDownMenu)?.OwnerItem?.Owner ?? item.Owner;
            // Any exception from Focus is swallowed so that a failed focus attempt cannot stop the
            // submenus from opening.
            try { ownerStrip?.Focus(); } catch { }

            // show roots first
            while (stack.Count > 0)
            {
                var root = stack.Pop();
                // Ancestors whose dropdown is already visible are left alone instead of being
                // shown again.
                if (!root.DropDown.Visible)
                    root.ShowDropDown();
            }

            // now show the clicked item’s submenu
            item.ShowDropDown();
            // Selecting the item highlights it once its own dropdown has opened.
            item.Select();
        }

        /// <summary>
        /// The pilot is prompted only when a named connection is up, no reload was requested, and
        /// telemetry was seen less than 3 s ago. Answering No cancels the close before any service
        /// is stopped or any setting is saved. Otherwise shutdown runs in a fixed order: SRTM
        /// runner, a 500 ms pause, observer timer, device manager, dock layout, map cache flags,
        /// then settings.
        /// </summary>
        private void MainView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This is null when there is no connection or it is not connected, which skips both
            // the prompt and the connection part of the log line.
            var connected_name = MavConnection?.IsConnected == true ? MavConnection?.ConnectionName : null;
            string confirmation = "";

            if (connected_name != null && !isReloadRequested)
            {
                // The threshold is 3 seconds. At 2.4 s the warning dialog appears. At 5 s the
                // close proceeds and the log gets ", not asked: telemetry lost 5 s".
                if (MavConnection.CurrentState.telemetryLostSeconds < 3)
                {
                    // UAV is deemed connected: telemetry is on
                    if (DarkMessageBox.ShowWarning("UAV is still connected. Exit GCS anyway?", "Exit GCS?", DarkDialogButton.YesNo) == DialogResult.No)
                    {
                        log.Info($"torsaFen closing ({e.CloseReason}) cancelled by the pilot: UAV still connected");
                        // Returning right after setting Cancel leaves every service running and
                        // the settings unsaved.
                        e.Cancel = true;
                        return;
                    }
                    confirmation = ", pilot confirmed: UAV still connected";
                }
                else
                {
                    // deemed lost, no telemetry
                    confirmation = $", not asked: telemetry lost {MavConnection.CurrentState.telemetryLostSeconds:0} s";
                }
            }

            // A typical line is "torsaFen closing (UserClosing), connection X ends, pilot
            // confirmed: UAV still connected". Without a connection, only the reason in
            // parentheses is logged.
            log.Info($"torsaFen closing ({e.CloseReason})" + (connected_name != null ? ", connection " + connected_name + " ends" + confirmation : ""));

            srtm.StopRunner();
            Thread.Sleep(500);

            StopObserverTimer();
            StopDeviceManager();

            //Saving windows positions on exit
            var myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;
            string dockPanel = Path.Combine(myDocPath, "dockpanel.config");
            SerializeDockPanel(dockPanel);

            log.Info($"Debug log of this run: {log.GetErrorCount()} errors, {log.GetWarningCount()} warnings, {log.GetInfoCount()} infos");

            GMaps.Instance.CacheOnIdleRead = false;
            GMaps.Instance.BoostCacheEngine = true;

            // Save settings on exit
            Settings.Instance["MainHeight"] = this.Height.ToString();
            Settings.Instance["MainWidth"] = this.Width.ToString();
            Settings.Instance["WindowState"] = this.WindowState.ToString();
            Settings.Instance["MainLocX"] = this.Location.X.ToString();
            Settings.Instance["MainLocY"] = this.Location.Y.ToString();
            Settings.Instance["maplast_zoom"] = _dockMap.MainMap.Zoom.ToString();
            Settings.Instance["maplast_lat"] = _dockMap.MainMap.Position.Lat.ToString();
            Settings.Instance["maplast_lng"] = _dockMap.MainMap.Position.Lng.ToString();
            Settings.Instance["MapProvider"] = _dockMap.MainMap.MapProvider.GetType().ToString();
            // Whatever text the dropdown shows is stored. After an AUTO connect this is the
            // detected serial port, because the click handler writes it back into the dropdown.
            Settings.Instance["PortName"] = this.CMB_ConnectionDropDown.Text;
            Settings.Instance["ColorTheme"] = !isDayMode ? "Light" : "Dark";
            // A timeout of zero or less is saved as "3", so the stored value is always positive.
            Settings.Instance["TelemetryWarningTimeout"] = TelemetryWarningTimeout > 0 ? TelemetryWarningTimeout.ToString() : "3";
            Settings.Instance["Units"] = Enum.GetName(typeof(UNITS_TYPE), UnitsConverter.GetUnitsType);
            // Nothing is written to disk until Save, so the values above are persisted together at
            // the end.
            Settings.Instance.Save();
        }

        #endregion

        #region Connection management

        /// <summary>
        /// Adds the config to the shared ConnectionConfigs list and defers the connect until the
        /// window handle is created. The handler then puts the config name into the dropdown and
        /// clicks Connect, which finds that name in the list and takes the UAV_FILE branch. The
        /// handler runs only when a handle is created after this call.
        /// </summary>
        private void SilentConnectAction(torsaFen.SeldaTra.ConnectionConfig config)
        {
            ConnectionConfigs.GetInstance().Configs.Add(config);
            this.HandleCreated += (s, e) =>
            {
                this.Invoke((MethodInvoker)delegate
                {
                    this.CMB_ConnectionDropDown.Text = config.Name;
                    this.BTN_Connect.PerformClick();
                });
            };
        }

        /// <summary>
        /// Serial-port variant of the deferred connect. A port missing from Helpers.GetPortNames
        /// shows an error and registers nothing. Otherwise the port name reaches
        /// BTN_Connect_Click's default branch, unless a saved config has the same name.
        /// </summary>
        private void SilentConnectAction(string serialPort)
        {
            List<string> availablePorts = new List<string>(Helpers.GetPortNames());

            if (!availablePorts.Contains(serialPort))
            {
                DarkMessageBox.ShowError($"Serial port {serialPort} not found in system.", "Communication error");
                return;
            }

            this.HandleCreated += (s, e) =>
            {
                this.Invoke((MethodInvoker)delegate
                {
                    this.CMB_ConnectionDropDown.Text = serialPort;
                    this.BTN_Connect.PerformClick();
                });
            };
        }

        /// <summary>
        /// Toggles the connection: when already connected it disconnects and returns. Otherwise the
        /// dropdown text selects a branch: "AUTO" scans serial ports, "Add new..." creates a
        /// config, "TLog replay..." opens a log file, and any other text is a saved config name or
        /// a serial port.
        /// </summary>
        private void BTN_Connect_Click(object sender, EventArgs args)
        {
            if (IsConnected)
            {
                this.doDisconnect("Disconnect pressed");
                return;
            }

            string portName = this.CMB_ConnectionDropDown.Text;
            // These four null entries remain when the TLog dialog is cancelled or the file is
            // missing. The worker then fails with "Connection type argument is empty".
            string[] args2 = new string[4];
            ConnectionConfig config;
            var portBaudrate = "";

            //Create or open connection

            if (portName.Equals("AUTO")) //Set automatically the last serial port number with a heartbeat recorded
            {
                SerialScan.Scan(false);

                // No heartbeat found by this scan, or an empty port name, means nothing is
                // attempted.
                if (!SerialScan.foundport)
                    return;
                else if (SerialScan.portName.Length > 0)
                    portName = SerialScan.portName;
                else
                    return;

                // The scanned port and the baud it found override any stored baud for the AUTO
                // case.
                portBaudrate = SerialScan.portBaudrate.ToString();
                args2 = new string[] { "SERIAL_PORT", portName, portBaudrate, "main" };
                // The detected port replaces "AUTO" in the dropdown, so the title, the log and the
                // saved PortName all name the real port.
                this.Invoke((System.Windows.Forms.MethodInvoker)(() => this.CMB_ConnectionDropDown.Text = portName));
            }
            else if (portName.Equals("Add new..."))
            {
                var inputValue = ConfigureNewConnection();
                // The value returned by ConfigureNewConnection becomes the UAV_FILE target. An
                // empty value makes the worker fail with "Connection target argument is empty".
                args2 = new string[] { "UAV_FILE", inputValue, string.Empty, "main" };
            }
            else if (portName.Equals("TLog replay..."))
            {
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "tLog file |*.tlog";
                    openFileDialog.InitialDirectory = LogFolders.Tlogs;
                    openFileDialog.ShowDialog();
                    string fileName = openFileDialog.FileName;
                    if (File.Exists(fileName))
                        args2 = new string[] { "TLOG_FILE", fileName, string.Empty, "main" };
                }
            }
            else
            {
                var isUAVFile = false;
                try
                {
                    // First throws when no config has this name, and the catch leaves isUAVFile
                    // false. A null Name also throws here and ends up the same way.
                    config = ConnectionConfigs.GetInstance().Configs.First(x => x.Name.Equals(portName));
                    isUAVFile = true;
                }
                catch { }

                if (isUAVFile)
                    args2 = new string[] { "UAV_FILE", portName, string.Empty, "main" };
                else
                    // Default behaviour is to connect via serial port
                    args2 = new string[] { "SERIAL_PORT", portName, StoredSerialBaud(portName), "main" };
            }

            // Null or empty entries are dropped from the log, giving for example "Connect pressed:
            // TLOG_FILE path main".
            log.Info("Connect pressed: " + string.Join(" ", args2.Where(a => !string.IsNullOrEmpty(a))));

            _dockMessages.MessagesBox.Clear();

            // Define the CancellationTokenSource so we can abort the task
            this.connectCancel = new CancellationTokenSource();
            // Use the worker dialog to connect
            using (ConnectionProgressReporterDialog dialog = new ConnectionProgressReporterDialog(true)
            {
                StartPosition = FormStartPosition.CenterParent,
                Text = "Connecting..." + portName,
                TimeoutSeconds = 0,
                TopMost = true
            })
            {
                new ColorTheme
                {
                    Theme = isDayMode ? ColorTheme.ColorScheme.BrightDay : ColorTheme.ColorScheme.NightMode
                }.ApplyTheme(dialog.Controls);

                dialog.doWorkArgs = new ProgressWorkerEventArgs
                {
                    Arguments = args2
                };
                dialog.DoWork += doConnectWorker;
                dialog.Aborted += (s, e) => { connectCancel.Cancel(); }; //Set the abortion event for cancel the connectCancel too
                // The dialog runs doConnectWorker with args2. The checks below run after the
                // dialog has closed and been disposed.
                dialog.RunBackgroundOperation();
            }

            // An aborted attempt returns without logging and without touching the mission.
            if (connectCancel.IsCancellationRequested)
                return;

            if (!IsConnected)
            {
                log.Info("Connect: not connected when the progress dialog closed");
                return;
            }

            if (MavConnection == null)
                return;

            var connectionName = MavConnection.ConnectionName.ToUpper();
            // Connections named TLOG_LOCAL, compared in upper case, skip the mission step below.
            if (connectionName.Equals("TLOG_LOCAL"))
                return;

            // An empty local mission is filled by downloading from the vehicle. An existing one is
            // marked dirty instead, so it is not overwritten.
            if (Mission.WaypointCount == 0)
                BTN_Download_Click(this, EventArgs.Empty);
            else
                Mission.IsDirty = true;
        }

        /// <summary>
        /// Logs the reason, then does the teardown on the UI thread, only when the window handle
        /// exists. Invoke blocks the caller until that work finishes. Without a handle, only the
        /// log line is written.
        /// </summary>
        private void doDisconnect(string reason)
        {
            log.Info($"Connection {MavConnection?.ConnectionName} ends: {reason}");

            if (this.IsHandleCreated)
            {
                this.Invoke((System.Windows.Forms.MethodInvoker)delegate {
                    // All connections are stopped before the dropdown is re-enabled and the map
                    // switches to its "Not connected" warning overlay.
                    mavManager.StopAllConnections();
                    this.CMB_ConnectionDropDown.Enabled = true;
                    _dockMap.GenerateFlightRoute();
                    _dockMap.MainMap.ShowWarningOverlay = true;
                    _dockMap.MainMap.CleanWarningMessages();
                    _dockMap.MainMap.PushWarningMessage("aah, Not connected");
                    MavConnection.OnParameterReceived -= this.MAV_OnParameterReceived;
                    // Subscribers to onDisconnected run last, after the parameter handler has been
                    // detached.
                    this.onDisconnected(EventArgs.Empty);
                });
            }
        }


        /// <summary>
        /// Worker function for connection progress dialog
        /// </summary>
        private void doConnectWorker(IProgressReporterDialog progress_sender)
        {
            // Any sender that is not a ConnectionProgressReporterDialog makes the worker return at
            // once, without reporting anything.
            ConnectionProgressReporterDialog progress;

            // Determine which control to use
            if (progress_sender is ConnectionProgressReporterDialog)
                progress = progress_sender as ConnectionProgressReporterDialog;
            else
                return;

            var wifiConnectionType = "main";
            string connectionType = string.Empty;

            if (progress.doWorkArgs.Arguments != null)
            {
                // Only a four-entry array is accepted: type, target, baud, wifi type. Any other
                // length fails here. A null array leaves connectionType empty and fails at the
                // next check.
                if (progress.doWorkArgs.Arguments.Length == 4)
                {
                    connectionType = progress.doWorkArgs.Arguments[0];
                    wifiConnectionType = progress.doWorkArgs.Arguments[3];
                }

                else
                {
                    progress.UpdateStatus("Connection failure.");
                    progress.UpdateStatusList("Arguments in connection setting are wrong.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                    // Each failure path pauses two seconds before returning, leaving the failure
                    // line shown in the dialog.
                    Thread.Sleep(2000);
                    return;
                }
            }


            if (string.IsNullOrEmpty(connectionType))
            {
                progress.UpdateStatus("Connection failure.");
                progress.UpdateStatusList("Connection type argument is empty.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            // Index 1 is safe here because a non-empty type is only possible once the array has
            // four entries.
            if (string.IsNullOrEmpty(progress.doWorkArgs.Arguments[1]))
            {
                progress.UpdateStatus("Connection failure.");
                progress.UpdateStatusList("Connection target argument is empty.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            List<MAVConnection> newConnections = null;

            // An unrecognised type leaves newConnections null and reaches the "Create connection.
            // FAILED" branch.
            switch (connectionType)
            {
                case "SERIAL_PORT":

                    string serialPort = progress.doWorkArgs.Arguments[1];
                    string serialBaudrate = progress.doWorkArgs.Arguments[2];
                    progress.UpdateStatus("Connecting... " + serialPort);

                    newConnections = CreateConnection(progress, serialPort, serialBaudrate, wifiConnectionType);
                    break;

                case "UAV_FILE":

                    string selectedConfig = progress.doWorkArgs.Arguments[1];
                    progress.UpdateStatus("Connecting... " + selectedConfig);
                    newConnections = CreateConnection(progress, selectedConfig, wifiConnectionType);
                    break;

                case "TLOG_FILE":

                    string tlogFile = progress.doWorkArgs.Arguments[1];
                    progress.UpdateStatus("Opening TLog... " + tlogFile);
                    newConnections = CreateConnection(progress, tlogFile);
                    break;
            }

            if (newConnections != null)
            {
                // Existing connections are removed first, so the new set replaces the old one. If
                // any single add throws, all of them are removed again and the reason is reported.
                mavManager.RemoveAll();
                foreach (var connection in newConnections)
                {
                    try
                    {
                        mavManager.AddConnection(connection);
                    }
                    catch (Exception ex)
                    {
                        mavManager.RemoveAll();
                        // whyNotOpened turns the exception into text for the pilot. The full
                        // exception goes only to the log.
                        var reason = whyNotOpened(connection, ex);
                        progress.UpdateStatus("Connection not possible");
                        progress.UpdateStatusList("Connection not possible: " + reason, ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                        log.Warning($"Connect: {connection.ConnectionName} not opened", ex);
                        return;
                    }
                }

                // Check whether the torsaFen UDP server port is also open by some OS service
                 foreach (var udpTransport in newConnections.SelectMany(c => c.Transports).OfType<MavLinkUdpTransport>())
                {
                    var otherClient = UdpPortCheck.SharedWith(udpTransport.UdpListeningPort);
                    if (otherClient != null)
                    {
                        var port = $"UDP port {udpTransport.UdpListeningPort} is also open by {otherClient}: it may get the UAV's data instead of torsaFen";
                        progress.UpdateStatusList("Warning: " + port, ConnectionProgressReporterDialog.ProgressStatus.OK);
                        log.Warning("Connect: " + port);
                    }
                }

                // THE FIRST CONNECTION IS SPECIAL
                if (newConnections.Count > 0)
                    ActiveConnection = newConnections.FirstOrDefault().ConnectionName;

                progress.UpdateStatusList("Create connection. OK", ConnectionProgressReporterDialog.ProgressStatus.OK);
            }
            else
            {
                progress.UpdateStatusList("Create connection. FAILED", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            // First check that the connection is valid
            if (MavConnection == null)
            {
                progress.UpdateStatusList("Unable to create connection", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            if (!MavConnection.IsConnected)
            {
                progress.UpdateStatusList("Unable to create connection", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            // The wait honours the dialog's abort token. Failure or cancel removes all
            // connections, so no half-made link stays in mavManager.
            if (!new ConnectionWaiting(MavConnection).WaitForVehicle(progress, connectCancel.Token))
            {
                mavManager.RemoveAll();
                return;
            }

            // Baudrate is confirmed, store in Settings
            StoreSerialBauds(MavConnection);

            // Enable UDP server
            if (this.udpServer != null)
            {
                // Disable packet flow from this connection UDP server
                this.udpServer.OnPacketReceived -= this.UdpServer_OnPacketReceived;
                this.udpServer.OnRawDatagramReceived -= this.UdpServer_OnRawDatagramReceived;
                this.udpServer.Dispose();
                this.udpServer = null;
            }

            this.udpServer = new IxvaRex.MavLinkUdpServer();
            // The server uses a 5000 ms client timeout and listens on the fixed UDP port 55550.
            this.udpServer.ClientTimeoutMs = 5000;

            // Set listening port
            this.udpServer.UdpListeningPort = 55550;
            // A null log path is used when UDP server logging is switched off.
            this.udpServer.LogFilePath = LogFolders.UdpServerLogOn ? LogFolders.UdpServer : null;

            // Connection to a UAV satisfies acceptance of a heartbeat as connection to a UDP server
            this.udpServer.AcceptAnyHeartbeatAsConnection = true;

            this.udpServer.OnPacketReceived += this.UdpServer_OnPacketReceived;
            this.udpServer.OnRawDatagramReceived += this.UdpServer_OnRawDatagramReceived;
            // Enable packet flow from this connection UDP server
            this.udpServer.Initialize();
            // Removing the handler before adding it keeps a single subscription, even if the same
            // connection object goes through the worker again.
            MavConnection.OnPacketReceived -= UdpServer_OnMavConnection_OnPacketReceived;
            MavConnection.OnPacketReceived += UdpServer_OnMavConnection_OnPacketReceived;

            log.Info($"Connected: {connectionType} {progress.doWorkArgs.Arguments[1]}, connection {MavConnection.ConnectionName}");
            // A fresh AnyPx4 module is bound to the state of the connection that just passed the
            // vehicle wait.
            _anyPx4 = new Modules.AnyPx4(MavConnection.CurrentState);

            // Invoke the connected event handler
            this.onConnected(EventArgs.Empty);

            #region Load Modules modules

            //If SAS is not disable, start using SAS automatically
            if (!Settings.Instance.ContainsKey("SAS"))
                Settings.Instance["SAS"] = "True";

            if (Settings.Instance["SAS"] == "True")
            {
                sasModule = new Modules.SAS(m_mainViewInstance, MavConnection);
                sasModule.Initialize();
            }
            #endregion

            MavConnection.RelayHeartbeatEvent += OnRelayHeartbeatReceivedHandler;
        }

        /// <summary>
        /// Chooses a message in priority order. First, a socket error (direct or inner) on a UDP
        /// transport is handed to UdpPortCheck. Next, UnauthorizedAccessException on a serial
        /// transport means the port is busy. Any other serial error is prefixed with the port name.
        /// Otherwise the plain message is used. Only the first transport of each type is looked at.
        /// </summary>
        private static string whyNotOpened(MAVConnection connection, Exception error)
        {
            var udp = connection.Transports.OfType<MavLinkUdpTransport>().FirstOrDefault();
            if (udp != null && (error is System.Net.Sockets.SocketException || error.InnerException is System.Net.Sockets.SocketException))
                return UdpPortCheck.WhyNotOpened(udp.UdpListeningPort, error);

            var serial = connection.Transports.OfType<MavLinkSerialPortTransport>().FirstOrDefault();
            if (serial != null && error is UnauthorizedAccessException)
                return $"serial port {serial.SerialPortName} is used by another program";

            if (serial != null)
                return $"serial port {serial.SerialPortName}: {error.Message}";

            return error.Message;
        }

        /// <summary>
        /// The relay LED status arrives on the connection's thread and is passed to
        /// OnRelayHeartbeatReceived on the UI thread.
        /// </summary>
        private void OnRelayHeartbeatReceivedHandler(object sender, int ledStatus)
        {
            if (this.InvokeRequired)
                this.Invoke((MethodInvoker)(() => this.OnRelayHeartbeatReceived(ledStatus)));
            else
                this.OnRelayHeartbeatReceived(ledStatus);
        }

        private void MAV_OnParameterReceived(object sender, MAVLinkParam e)
        {
            // Parameters that arrive before stopMessageTime are dropped silently.
            if (MavConnection.stopMessageTime > DateTime.Now) return;
            CheckSomeParams(e);
        }

        /// <summary>
        /// Announces a few known parameters in the messages dock and tracks the log-encryption
        /// state in the menu. Every other name is ignored.
        /// </summary>
        public void CheckSomeParams(MAVLinkParam param)
        {
            // The speed text is computed for every parameter but used only by the two airspeed
            // cases. A comma decimal is replaced, so "12,5" becomes "12.5".
            string airspeed = UnitsConverter.SpeedToDisplayUnits(param.GetValue()).ToString("0.0").Replace(",", ".");
            switch (param.Name)
            {
                case "FW_AIRSPD_MIN":
                    Translate.MessageColorManager.AddMessage($"Aircraft minimum allowed airspeed is {airspeed} {UnitsConverter.GetSpeedUnits}", "GCS", "", "DockMessages", false);
                    break;

                case "RTL_RETURN_ALT":
                    // The RTL altitude is stored in the mission without a message.
                    Mission.ReturnAltitude = (float)param.GetValue();
                    break;

                case "FW_AIRSPD_TRIM":
                    Translate.MessageColorManager.AddMessage($"Aircraft cruise airspeed is {airspeed} {UnitsConverter.GetSpeedUnits}", "GCS", "", "DockMessages", false);
                    break;

                case "BAT_CAPACITY":
                    // The cast truncates the float value, so 2200.7 is shown as 2200mAh.
                    int capacity = (int)param.GetValue();
                    Translate.MessageColorManager.AddMessage($"Aircraft battery capacity: {capacity}mAh", "GCS", "", "DockMessages", false);
                    break;

                case "BAT_N_CELLS":
                    int cells = (int)param.GetValue();
                    Translate.MessageColorManager.AddMessage($"Aircraft battery cells: {cells}", "GCS", "", "DockMessages", false);
                    break;

                case "LND_FLIGHT_COUNT":
                    int flights = (int)param.GetValue();
                    Translate.MessageColorManager.AddMessage($"Aircraft total flights: {flights} times.", "GCS", "", "DockMessages", false);
                    break;

                case "SDLOG_CRYPTO":
                    int log_crypto = (int)param.GetValue();
                    Translate.MessageColorManager.AddMessage($"Log Encryption: {log_crypto}", "GCS", "", "DockMessages", false);

                    // All three texts are reset first, then only the entry for 0, 1 or 2 gets a
                    // check mark. Any other value leaves none marked.
                    InvokeIfRequired(this, () =>
                    {
                        EncryptionToolStripMenuItem.Enabled = true;
                        NoLogEncryptionToolStripMenuItem.Text = "No log at all";
                        LogEncryption1ToolStripMenuItem.Text = "Log without encryption";
                        LogEncryption2ToolStripMenuItem.Text = "Encrypted log";

                        if (log_crypto == 0)
                        {
                            NoLogEncryptionToolStripMenuItem.Text = "✅ No log at all";

                        }
                        else if (log_crypto == 1)
                        {
                            LogEncryption1ToolStripMenuItem.Text = "✅ Log without encryption";

                        }
                        else if (log_crypto == 2)
                        {
                            LogEncryption2ToolStripMenuItem.Text = "✅ Encrypted log";

                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Runs the action on the control's UI thread. Invoke blocks until it has finished. On the
        /// UI thread it runs directly.
        /// </summary>
        public static void InvokeIfRequired(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }


        #endregion

        #region Action Event Handling


        #region MenuMap

        private void googleHybridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Google providers fetch from the server when the network is up and read only the
            // cache otherwise. These handlers do not call ReloadMap.
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GoogleHybridMapProvider.Instance;
        }

        private void uaSatelliteMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The UA providers are always cache-only and need ReloadMap to redraw with tiles from
            // the local cache.
            GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = UASatelliteMapProvider.Instance;
            _dockMap.MainMap.ReloadMap();
        }

        private void uaOsmMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = UAOsmMapProvider.Instance;
            _dockMap.MainMap.ReloadMap();
        }

        private void uaGenshtabMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = UAGenshtabMapProvider.Instance;
            _dockMap.MainMap.ReloadMap();
        }

        private void hybridTerrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GoogleTerrainMapProvider.Instance;

        }

        private void openStreetMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = OpenStreetMapProvider.Instance;
        }

        /// <summary>
        /// Lets the user pick a folder (pre-selecting a fixed folder under Personal when it exists)
        /// and the layers, then imports the tiles into the map cache. During the import the map
        /// shows EmptyProvider and the memory cache is cleared. Mode and provider are restored
        /// afterwards. On success the map becomes cache-only and reloads.
        /// </summary>
        private void importUaMapCacheToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sourceRoot;
            GMap.NET.CacheProviders.UAMapImportLayers selectedLayers;
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Select the root folder of the UA map database";
                fbd.ShowNewFolderButton = false;

                string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Донецьк z18");
                if (Directory.Exists(defaultPath))
                    fbd.SelectedPath = defaultPath;

                if (fbd.ShowDialog(this) != DialogResult.OK)
                    return;

                sourceRoot = fbd.SelectedPath;
            }

            // Cancelling the layer options dialog ends the import before anything on the map is
            // changed.
            if (!ShowUaMapImportOptionsDialog(out selectedLayers))
                return;

            Exception importError = null;
            GMap.NET.CacheProviders.UAMapCacheImportResult importResult = null;

            var previousMode = GMaps.Instance.Mode;
            var previousProvider = _dockMap.MainMap.MapProvider;

            try
            {
                _dockMap.MainMap.MapProvider = EmptyProvider.Instance;
                GMaps.Instance.MemoryCache.Clear();
                // A 100 ms pause follows the provider swap and the cache clear, before the import
                // starts.
                System.Threading.Thread.Sleep(100);

                using (ProgressReporterDialog progress = new ProgressReporterDialog(false))
                {
                    new ColorTheme
                    {
                        Theme = isDayMode
                            ? ColorTheme.ColorScheme.BrightDay
                            : ColorTheme.ColorScheme.NightMode
                    }.ApplyTheme(progress.Controls);

                    progress.UpdateStatus("Preparing UA map cache import...");
                    progress.DoWork += progressSender =>
                    {
                        try
                        {
                            // Progress lines take the form "Layer 2/5: name (120/4000 tiles)", one
                            // for each chunk the importer reports.
                            importResult = GMap.NET.CacheProviders.UAMapCacheImporter.Import(
                                sourceRoot,
                                Settings.GetMapCacheDirectory(),
                                true,
                                selectedLayers,
                                chunk => progressSender.UpdateStatus(
                                    $"Layer {chunk.LayerIndex}/{chunk.LayerCount}: {chunk.LayerName} " +
                                    $"({chunk.ImportedTiles}/{chunk.TotalTiles} tiles)"));
                        }
                        catch (Exception ex)
                        {
                            // The exception is stored rather than thrown in the worker, so the
                            // finally block still restores the map and the report is shown
                            // afterwards.
                            importError = ex;
                        }
                    };

                    progress.RunBackgroundOperation();
                }
            }
            finally
            {
                // This restore runs even if the dialog itself throws, so the map never stays on
                // EmptyProvider.
                GMaps.Instance.Mode = previousMode;
                _dockMap.MainMap.MapProvider = previousProvider;
            }

            if (importError != null)
            {
                ShowCopyableUaMapImportReport("UA map cache import failed", importError.ToString());
                return;
            }

            // After a successful import the map switches to cache-only, points at the cache
            // directory and reloads, ignoring the mode restored above.
            GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.CacheLocation = Settings.GetMapCacheDirectory();
            _dockMap.MainMap.ReloadMap();

            ShowCopyableUaMapImportReport(
                "UA map cache import complete",
                BuildUaMapImportReport(importResult));
        }
        #endregion


        #endregion
    }
}
