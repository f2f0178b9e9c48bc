/*
 * Keeps the main window's shared static state and turns the state of the MAVLink connections into
 * what the status bar shows. On each call, lm looks up the connection named by activeConnection in
 * the shared mavManager. It feeds link quality and byte rates to the signal indicator, blinks the
 * unsaved-mission warning, and fills the sensor health indicator with per-sensor flags and
 * estimator bits. The CreateConnection overloads build lists of MAVConnection from a tlog file, a
 * saved .uav config or a serial port, and ConfigureNewConnection walks the user through dialogs
 * that create and store such a config. Key presses go first to the registered hotkey handlers and
 * then to the built-in undo, redo and zoom keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Forms;
using DLogger;
using GMap.NET;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using MavLinkNet;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen
{
    public partial class MainView : Form
    {
        #region MAVLINK_EVENTS

        /// <summary>
        /// A single logger shared by every MainView instance and by the static members.
        /// </summary>
        public static readonly ILogger log = LogManager.GetLogger();

        #endregion

        #region STATICS & CONSTS
        public static bool isDayMode = true;
        public static bool isRadioLinkShow = false;

        public static bool isGuidedModeSet = false;
        public static bool drawAltitudeButtons = false;

        public static bool isNetworkAvailable = false;
        public static float MissionMinAirspeed = 16;

        public static int TelemetryWarningTimeout = 3;
        /// <summary>
        /// One mission object for the whole application; lm reads its IsDirty and SyncInProgress
        /// flags on each call.
        /// </summary>
        public static MissionStorage.Mission Mission = new MissionStorage.Mission();
        static readonly Color DarkBackground = Color.FromArgb(30, 30, 30);
        static readonly Color DarkPanel = Color.FromArgb(45, 45, 48);
        static readonly Color TextLight = Color.FromArgb(220, 220, 220);
        static readonly Color AccentBlue = Color.FromArgb(0, 122, 204);
        static readonly Color AccentRed = Color.FromArgb(153, 51, 51);

        /// <summary>
        /// Holds every connection; each lookup of the active one goes through
        /// GetByName(activeConnection).
        /// </summary>
        static MAVManager mavManager = new MAVManager();

        #endregion

        /// <summary>
        /// The key of the active connection in mavManager. It is static, so every instance shares
        /// it, and it starts as "main".
        /// </summary>
        protected static string activeConnection = "main";

        /// <summary>
        /// Refreshes the status indicators from the active connection. Each call flips the colour
        /// of the mission warning, so the rate at which this handler is raised sets the blink rate.
        /// </summary>
        private void lm(object sender, EventArgs e)
        {
            if (IsConnected)
            {
                // IsConnected has just checked that a connection with this name exists, so active
                // is not null here.
                var active = mavManager.GetByName(activeConnection);
                
                // Called before ActiveStates is read further down in the same call.
                active.Events.Tick();

                // Skipped while Mission.SyncInProgress is set, so it does not run during a mission
                // sync.
                if (!Mission.SyncInProgress)
                {
                    active.KeepMissionStartOnGround();
                }
                
                // Rates are divided by 1024 before display; an RxBps of 3072 shows as 3.0.
                sQualityIndicator.SetValues(
                    active.Link.QualityPercent,
                    active.RxBps / 1024.0f,
                    active.TxBps / 1024.0f);
                
                // The state named "commander_gcs_lost" is the only one looked for; its Since time
                // goes into the tooltip.
                var uplinkLost = active.Events.ActiveStates().FirstOrDefault(s => s.Name == "commander_gcs_lost");
                sQualityIndicator.UplinkLost = uplinkLost != null;
                // The tooltip has up to three lines, and the uplink-lost line appears only while
                // that state is active.
                sQualityIndicator.ToolTipText =
                    (uplinkLost != null ? $"UAV does not hear the GCS since {uplinkLost.Since:HH:mm:ss} (PX4)\n" : "") +
                    active.Link.Describe() + "\n" +
                    $"Invalid packets {active.RxInvalid} %";

                if (anyPx4 != null)
                {
                    // The check runs only when the reported GCS version string is exactly "1.11",
                    // and it is cleared once a connection is present.
                    if (anyPx4.GcsVersionString != null && anyPx4.GcsVersionString == "1.11")
                    {
                        if (gps_off_do_check)
                        {
                            try
                            {
                                if (MavConnection != null)
                                {
                                     gps_off_do_check = false;
                                }
                            } 
                            catch (Exception ex)
                            {
                                
                            }
                            
                        }
                    }
                }
            }
            else
            {
                // When disconnected, the indicator is zeroed and shows its default tooltip.
                sQualityIndicator.SetValues(0, 0, 0);
                sQualityIndicator.ToolTipText = "Signal quality indicator";
                // Re-arms the version-gated check so that it runs again after the next connect.
                this.gps_off_do_check = true;
            }

            // The warning shows only when there are unsaved mission changes and a link is up. Its
            // colour alternates between orange and the theme's light text on each call.
            if (Mission.IsDirty && IsConnected)
            {
                MissionWarning.Visible = true;
                MissionWarning.AutoSize = true;
                
                if (MissionWarning.ForeColor != Color.Orange)
                {
                    MissionWarning.ForeColor = Color.Orange;
                }
                else
                {
                    MissionWarning.ForeColor = DarkUI.Config.Colors.LightText;
                }
            } 
            else if (!Mission.IsDirty || !IsConnected)
            {
                // Reached whenever the first test fails, which hides the warning.
                MissionWarning.Visible = false;
            }
            
            // Health is shown only once a SYS_STATUS message has arrived; the cast to UasMessage
            // gives access to IsEmpty.
            if (IsConnected == true && ((MavLinkNet.UasMessage)MavConnection.CurrentState.SysStatus).IsEmpty == false)
            {
                sHealthIndicator.GyroEnabled = true;
                sHealthIndicator.AccelEnabled = true;
                sHealthIndicator.CompassEnabled = true;
                sHealthIndicator.BaroEnabled = true;

                StringBuilder sensorsHealthReport = new StringBuilder();

                // If any health read throws ArgumentOutOfRangeException, the rest of this block is
                // skipped, and the indicator values and report lines set before it are kept.
                try
                {
                    sHealthIndicator.GyroHealth = MavConnection.CurrentState.sensors_health.gyro;
                    sHealthIndicator.AccelHealth = MavConnection.CurrentState.sensors_health.accelerometer;
                    sHealthIndicator.CompassHealth = MavConnection.CurrentState.sensors_health.compass;
                    // Non-short-circuit AND, so the barometer piece shows unhealthy when either
                    // the barometer or the differential pressure sensor fails.
                    sHealthIndicator.BaroHealth = MavConnection.CurrentState.sensors_health.barometer & MavConnection.CurrentState.sensors_health.differential_pressure;

                    // building sensors message
                    if (!MavConnection.CurrentState.sensors_health.gyro)
                    {
                        sensorsHealthReport.AppendLine("Gyro: Fail");
                    }

                    // Secondary sensors are reported only when they are enabled and unhealthy,
                    // while primary ones are reported whenever unhealthy.
                    if (MavConnection.CurrentState.sensors_health.gyro2 == false && MavConnection.CurrentState.sensors_enabled.gyro2 == true)
                    {
                        sensorsHealthReport.AppendLine("Gyro2: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.accelerometer)
                    {
                        sensorsHealthReport.AppendLine("Accelerometer: Fail");
                    }

                    if (MavConnection.CurrentState.sensors_health.accel2 == false && MavConnection.CurrentState.sensors_enabled.accel2 == true)
                    {
                        sensorsHealthReport.AppendLine("Accelerometer2: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.compass)
                    {
                        sensorsHealthReport.AppendLine("Magnetometer: Fail");
                    }

                    if (MavConnection.CurrentState.sensors_health.mag2 == false && MavConnection.CurrentState.sensors_enabled.mag2 == true)
                    {
                        sensorsHealthReport.AppendLine("Magnetometer2: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.barometer)
                    {
                        sensorsHealthReport.AppendLine("Barometer: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.differential_pressure)
                    {
                        sensorsHealthReport.AppendLine("Airspeed: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.gps)
                    {
                        sensorsHealthReport.AppendLine("GPS: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.ahrs)
                    {
                        sensorsHealthReport.AppendLine("AHRS: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.Battery)
                    {
                        sensorsHealthReport.AppendLine("Battery: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.PrearmCheck)
                    {
                        sensorsHealthReport.AppendLine("PreArm: Fail");
                    }

                    if (!MavConnection.CurrentState.sensors_health.rc_receiver)
                    {
                        sensorsHealthReport.AppendLine("RC receiver: Fail");
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                }

                // Estimator lines are added only when a valid estimator status has been received.
                if (MavConnection.CurrentState.EstimatorStatus.IsValid)
                {
                    // Narrowed through uint to ushort, so only bits 0 to 15 can be tested below.
                    var flags = (ushort) (uint) MavConnection.CurrentState.EstimatorStatus.Flags;
                    // Each if_ call tests one bit; if bits 1 and 2 are set, the line reads
                    // "horizontal valid, vertical valid".
                    sensorsHealthReport.AppendLine($"EKF velocity: horizontal {if_(1)}, vertical {if_(2)}");
                    sensorsHealthReport.AppendLine($"EKF position: relative {if_(3)}, absolute horizontal {if_(4)}, vertical {if_(5)}");
                    // Bit 10 set gives "yes", and any other value gives "no".
                    sensorsHealthReport.AppendLine($"GNSS glitch: {(Helpers.GetBitDigit(flags, 10) == "1" ? "yes" : "no")}");

                    // A local function, usable above its declaration; it turns one bit of flags
                    // into "valid" or "not valid" through Helpers.GetBitDigit.
                    string if_(byte bit) => Helpers.GetBitDigit(flags, bit) == "1" ? "valid" : "not valid";
                }

                // TrimEnd drops the newline left by the last AppendLine. With every sensor healthy
                // and no valid estimator status, the text is empty.
                sHealthIndicator.SetToolTipText(sensorsHealthReport.ToString().TrimEnd());

                // Each showSensorPiece call gets the piece, a display title and one or more key
                // strings for the current report.
                var report = MavConnection?.Events.Report.Current;
                if (report != null)
                {
                    showSensorPiece(SensorHealthControl.Piece.Gyro, report, "Gyro", "gyro");
                    showSensorPiece(SensorHealthControl.Piece.Accel, report, "Accelerometer", "accel");
                    showSensorPiece(SensorHealthControl.Piece.Compass, report, "Compass", "magnetometer");
                    showSensorPiece(SensorHealthControl.Piece.Baro, report, "Barometer and airspeed", "absolute_pressure", "differential_pressure");
                }
                else if (sHealthIndicator.HasPieceTips)
                {
                    // Piece tips are cleared only if some were set before, which avoids needless
                    // updates on every call.
                    sHealthIndicator.ClearPieces();
                }

            }
            else
            {
                // With no link or no SYS_STATUS yet, all four pieces are disabled and the default
                // tooltip is restored.
                sHealthIndicator.GyroEnabled = false;
                sHealthIndicator.AccelEnabled = false;
                sHealthIndicator.CompassEnabled = false;
                sHealthIndicator.BaroEnabled = false;
                sHealthIndicator.SetToolTipText("Sensors health indicator");
            }
        }

        #region Joysticks

        /// <summary>
        /// Two integer fields, with Flight defaulting to 0 and Camera to 1.
        /// </summary>
        public class Joysticks : EventArgs
        {
            public int Flight = 0;
            public int Camera = 1;
        }
        #endregion



        #region Relay Control (SeldaTra)

        /// <summary>
        /// The shape of each value in relays.json, keyed by relay name in RelayConfig.Relays.
        /// </summary>
        public class RelayDefinition
        {
            public string command { get; set; }
            public int mask { get; set; }
        }

        public static class RelayConfig
        {
            public static Dictionary<string, RelayDefinition> Relays { get; private set; }

            /// <summary>
            /// Seeds Documents\torsaFen\relays.json from the copy beside the executable on first
            /// use and afterwards reads only the user copy. Edits there take effect, and each Load
            /// replaces Relays as a whole.
            /// </summary>
            public static void Load()
            {
                string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "relays.json");

                string docsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "torsaFen", "relays.json");
                if (!File.Exists(docsPath))
                {
                    // CreateDirectory does nothing if the folder exists; it must run first because
                    // File.Copy does not create folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(docsPath));
                    File.Copy(filename, docsPath);
                }
                
                string json = File.ReadAllText(docsPath);
                Relays = JsonConvert.DeserializeObject<Dictionary<string, RelayDefinition>>(json);
            }
        }

        /// <summary>
        /// Pairs one relay entry with the label that shows it and the on/off state tracked for it.
        /// </summary>
        public class RelayUiItem
        {
            public string Key;              // "relay1"
            public string Command;          // "do_set_relay"
            public int Mask;            // 0..15

            public Label StateLabel;      // что обновлять когда мы включили/выключили
            /// <summary>
            /// Starts off until a state is set.
            /// </summary>
            public bool CurrentState = false;



        }
        #endregion

        #region Connection / Mavlink Manager

        /// <summary>
        /// The number of connections the manager holds at the moment.
        /// </summary>
        public static int MavManagerCapacity { 
            get
            {
                return mavManager.GetAllConnections().Count;
            }
        }

        public event EventHandler<string> OnActiveConnectionChanged;
        /// <summary>
        /// Shares the static activeConnection, but the change event belongs to this instance.
        /// </summary>
        public string ActiveConnection { 
            get
            { 
                return activeConnection;
            }
            set
            {
                // Assigning the current name again raises no event; Equals is called on the stored
                // name.
                if (!activeConnection.Equals(value))
                {
                    activeConnection = value;
                    OnActiveConnectionChanged?.Invoke(this, activeConnection);
                }
            }
        }

        /// <summary>
        /// Just a wrapper for code brevity
        /// </summary>
        public static MAVConnection MavConnection
        {
            get 
            {
                // Null when no connection has that name, which is why callers such as
                // ParsekeyAction check for null.
                return mavManager.GetByName(activeConnection);
            }
        }

        public static MAVConnection GetConnectionByName(string connectionName) => mavManager.GetByName(connectionName);

        public bool IsConnected
        {
            get
            {
                // False when the name is unknown or the connection is not linked.
                var mavConnection = mavManager.GetByName(activeConnection);
                return mavConnection != null && mavConnection.IsConnected;
            }
        }

        /// <summary>
        /// Mission needs to be locked from editing
        /// if user already started a mission
        /// and just locks from reuploading another one
        /// </summary>
        public static bool MissionLocked
        {
            // True only when the active connection exists and reports the vehicle as armed.
            get
            {
                var mavConnection = mavManager.GetByName(activeConnection);
                return mavConnection != null && mavConnection.CurrentState.IsVehicleArmed;
            } 
        }

        /// <summary>
        /// One tuple of position, yaw and connection name per linked connection that has a
        /// position; the result is empty when none do.
        /// </summary>
        public static List<Tuple<PointLatLng, float, string>> GetPlanesPositions()
        {
            var plist = new List<Tuple<PointLatLng, float, string>>();

            foreach (var connection in mavManager.GetAllConnections())
            {
                if (connection.IsConnected && connection.CurrentState.HasVehiclePosition)
                {
                    plist.Add(new Tuple<PointLatLng, float, string>(
                        connection.CurrentState.VehiclePosition,
                        connection.CurrentState.VehicleYaw,
                        connection.ConnectionName));
                }
            }

            return plist;
        }
        #endregion

        #region Connection Managment

        /// <summary>
        /// Opens a recorded tlog file as a single connection with system ID 1, named "TLOG_LOCAL".
        /// </summary>
        List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, string tLogFileName)
        {
            return new List<MAVConnection> { new MAVConnection(reporter, $"tlog://{tLogFileName}", 1, "TLOG_LOCAL") };
        }

        /// <summary>
        /// Builds connections from a saved .uav config. A config with Uavs gives entries per UAV;
        /// otherwise a single UDP link is built from the flat fields.
        /// </summary>
        List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, string uavFileName,
            string connectionName)
        {
            int systemID = 0;
            List<MAVConnection> ret = new List<MAVConnection>();
            ConnectionConfig config = ConnectionConfigs.GetInstance().GetByName(uavFileName);
            if (config.Uavs.Count > 0)
            {
                // A UAV with one endpoint gives a UDP connection, and several endpoints give one
                // multi-endpoint connection. Channels give one more, so a UAV with both endpoints
                // and channels adds two entries named "<name>-channels".
                config.Uavs.ForEach((UavSystem uav) =>
                {
                    if (uav.Endpoints.Count == 1)
                    {
                        var endpoint = uav.Endpoints.First();
                        // Reset for each UAV; SystemID comes from the config level, so every UAV
                        // shares it, and TryParse writes 0 if it fails.
                        systemID = 0;
                        if ((config.SystemID).Length > 0)
                        {
                            int.TryParse(config.SystemID, out systemID);
                        }
                        ret.Add(new MAVConnection(reporter, "udp://" + endpoint.Address + ":" + endpoint.Port + ":" + endpoint.ListeningPort + ":" + endpoint.Key, systemID, uav.UavSystemName + "-" + endpoint.Address + ":" + endpoint.Port + "/" + endpoint.ListeningPort));
                    }

                    if (uav.Endpoints.Count > 1)
                    {
                        ret.Add(new MAVConnection(reporter, uav.Endpoints.ToArray(), uav.UavSystemName + "-channels"));
                    }

                    if (uav.Channels.Count > 0)
                    {
                        ret.Add(new MAVConnection(reporter, uav.Channels.ToArray(), uav.UavSystemName + "-channels"));
                    }
                });
            }
            else
            {
                // A flat config needs both Address and Port, otherwise the user sees a message and
                // null is returned, so callers must handle null as well as a list.
                if ((config.SystemID).Length > 0)
                {
                    int.TryParse(config.SystemID, out systemID);
                }

                if (config.Address.Length > 0 && config.Port.Length > 0)
                {
                    ret.Add(new MAVConnection(reporter,
                        "udp://" + config.Address + ":" + config.Port + ":" + config.ListeningPort + ":" + config.Key,
                        systemID, connectionName));
                }
                else
                {
                    MessageBox.Show("Please check uav file. Wrong format.");
                    return null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gives the stored baud rate for a port, or "57600" if none was stored.
        /// </summary>
        static string StoredSerialBaud(string portName) =>
            Settings.Instance[serialBaudKey(portName)] ?? "57600";

        /// <summary>
        /// Saves the rate of every serial transport under the same per-port key, so that the next
        /// StoredSerialBaud for that port returns it.
        /// </summary>
        static void StoreSerialBauds(MAVConnection connection)
        {
            foreach (var serial in connection.Transports.OfType<MavLinkSerialPortTransport>())
                Settings.Instance[serialBaudKey(serial.SerialPortName)] = serial.BaudRate.ToString();
        }

        static string serialBaudKey(string portName) => "SerialBaud_" + portName;

        List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, string portname, string baud,
            string connectionName)
        {
            if (portname == null)
                return null;
            if (portname.Length==0)
            { 
                MessageBox.Show("Please select Port");
                return null;
            }
            List<MAVConnection> ret = new List<MAVConnection>();
            int systemID = 0;
            ret.Add(new MAVConnection(reporter, "serial://" + portname + ":" + baud, systemID, portname + ":" + baud));

            return ret;
        }

        /// <summary>
        /// Asks for address, destination port, listen port, key, system ID and name in turn.
        /// Cancelling the address or the port returns String.Empty and stores nothing; cancelling
        /// the listen port leaves it empty.
        /// </summary>
        private string ConfigureNewConnection()
        {
            ConnectionConfig cc = new ConnectionConfig
            {
                Key = "",
                Name = "",
                SystemID = "1", //default value : 1
                ListeningPort = "",
                Uavs = new List<UavSystem>()
            };
            var inputDialog = new ValueInputDialog("Enter Vehicle address: ", "", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel");
            if (inputDialog.Result == DialogResult.OK)
            {
                cc.Address = inputDialog.Value;
            }
            else
            {
                return String.Empty;
            }

            inputDialog = new ValueInputDialog("Enter destination port(14550): ", "14550", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");
            if (inputDialog.Result == DialogResult.OK)
            {
                cc.Port = inputDialog.Value;
            }
            else
            {
                return String.Empty;
            }

            inputDialog = new ValueInputDialog("Enter listen port(0): ", "", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel");
            if (inputDialog.Result == DialogResult.OK)
            {
                cc.ListeningPort = inputDialog.Value;
            }

            // Confirm accepts only a key that decodes from Base64 to 32 bytes, such as 44
            // characters ending in one '=', and asks again otherwise. An empty key decodes to 0
            // bytes, so Skip is the only way to set no key.
            while (true)
            {
                inputDialog = new ValueInputDialog("Enter encryption key AES-256 (optional): ", "", float.MinValue, float.MaxValue, false, false, "Confirm", "Skip");
                if (inputDialog.Result == DialogResult.OK)
                {
                    cc.Key = inputDialog.Value;
                    
                    try
                    {
                        if (Convert.FromBase64String(cc.Key).Length != 32)
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        DarkMessageBox.ShowError("Wrong AES key length.", "AES key error");
                        continue;
                    }
                    break;
                }
                else
                {
                    cc.Key = "";
                    break;
                }
            }

            // byte.TryParse gives 0 for text outside 0 to 255 or text that is not a number, which
            // shows the error. The entered text stays in cc.SystemID and the flow carries on.
            inputDialog = new ValueInputDialog("Enter UAV system ID (default is 1): ", "1", float.MinValue, float.MaxValue, true, false, "Confirm", "Skip");
            if (inputDialog.Result == DialogResult.OK)
            {
                cc.SystemID = inputDialog.Value;
                byte systemid = 0;
                byte.TryParse(cc.SystemID, out systemid);
                if (systemid <= 0 || systemid > 255)
                {
                    DarkMessageBox.ShowError("Wrong UAV system ID. (must be in range 1-255)", "System ID error");
                }
            }

            // The default name is the address, with "-AES" appended when a key was set.
            cc.Name = cc.Address.ToString();
            if (cc.Key.Length > 0) cc.Name += "-AES";

            bool saveToFile = true;
            // Confirm with an empty or already used name asks again, while Skip makes the config
            // session-only and it is not written to a file.
            while (true)
            {
                inputDialog = new ValueInputDialog("Enter connection name to save (optional): ", cc.Name, float.MinValue, float.MaxValue, false, false, "Confirm", "Skip");
                if (inputDialog.Result == DialogResult.OK)
                {
                    cc.Name = inputDialog.Value;
                    if (cc.Name.Length > 0)
                    {
                        var dup = ConnectionConfigs.GetInstance().GetByName(cc.Name);
                        if (dup == null)
                        {
                            break;
                        }
                        else
                        {
                            DarkMessageBox.ShowWarning("Given connection name is already exists. Please enter other name.", "Connection exists.");
                            continue;
                        }
                        
                    }
                    else
                    {
                        continue;
                    }
                    
                }
                else
                {
                    saveToFile = false;
                    cc.SessionOnly = true;
                    break;
                }
            }

            if (saveToFile)
            {
                // Saved as "<name>.uav", and the dropdown then shows the new name.
                ConnectionConfigs.GetInstance().WritetoFile(cc.Name + ".uav", cc);
                CMB_ConnectionDropDown.Text = cc.Name;
            }

            // Added to the in-memory list whether or not it was saved, so session-only configs are
            // listed as well.
            ConnectionConfigs.GetInstance().Configs.Add(cc);

            // The menu is rebuilt on a thread pool task, so this method returns without waiting
            // for it.
            Task.Run(new Action(() => { RebuildConnectionMenu(true); }));

            return cc.Name;
        }

        #endregion

        /// <summary>
        /// Duplicates are ignored, so each handler gets a key press at most once.
        /// </summary>
        public void RegisterHotkeyHandler(IHotkeyHandler handler)
        {
            if (!hotkeyHandlers.Contains(handler))
            {
                hotkeyHandlers.Add(handler);
            }
        }

        public void UnregisterHotkeyHandler(IHotkeyHandler handler)
        {
            hotkeyHandlers.Remove(handler);
        }

        /// <summary>
        /// Handlers are tried in registration order and the first to return true stops the loop.
        /// The built-in keys below are still checked even when e.Handled was set.
        /// </summary>
        private void ParsekeyAction(object sender, KeyEventArgs e)
        {
            foreach (IHotkeyHandler handler in hotkeyHandlers)
            {
                if (handler.HandleKeyEvent(e))
                {
                    e.Handled = true;
                    break;
                }
            }
            
            // Undo and redo are allowed only with no active connection or a disarmed vehicle, the
            // same armed test that MissionLocked uses.
            if (e.Modifiers == Keys.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Z:
                        if (MavConnection == null || MavConnection.CurrentState.IsVehicleArmed == false) Mission.Undo();
                        break;

                    case Keys.Y:
                        if (MavConnection == null || MavConnection.CurrentState.IsVehicleArmed == false) Mission.Redo();
                        break;
                } 
            }
            else
            {
                // The whole test comes down to no modifiers being held; PageUp and PageDown change
                // the map zoom by one step.
                if (e.Modifiers != Keys.Shift && e.Modifiers != Keys.Alt && e.Modifiers == 0)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.PageUp:
                            _dockMap.MainMap.Zoom++;
                            break;
                        
                        case Keys.PageDown:
                            _dockMap.MainMap.Zoom--;
                            break;
                    }
                }
            }
        }
    }
}
