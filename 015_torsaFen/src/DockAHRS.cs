/*
 * Shows a flight display and a three-column status strip (flight time, GPS, battery) for the
 * connected vehicle in a dockable window. On connect, a background loop runs at about 25 Hz while
 * connected. Each pass, it marshals onto the UI thread, copies telemetry from the connection's
 * current state into the PFD control, and refreshes the strip's texts, colours and tooltips.
 * Disconnect clears the loop's run flag, zeroes the display and greys out the GPS fields. Each
 * status colour is the worse of a locally derived level and a PX4 event level. Right-clicking the
 * battery field lets the user set the vehicle's BAT_CAPACITY from presets found as CSV files, or
 * from a typed value.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Translate;
using Utilities;
using static DarkUI.Forms.DarkMessageBox;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;

using MavLinkNet;

namespace torsaFen
{
    namespace Forms.Docking
    {
        public class DockAHRS : DarkToolWindow
        {
            readonly Label FlightTimeValue = new Label
            {
                Text = "00:00:00",
                AutoSize = true,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };

            readonly Label GPSValue = new Label
            {
                Text = "Satellites: -",
                AutoSize = true,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };

            /// <summary>
            /// Static, so this one label is shared by every instance of the dock; it sits at grid
            /// index 1 and is recoloured through StatusGrid.Controls[1].
            /// </summary>
            public readonly static Label GPSstatus = new Label
            {
                Text = "GPS",
                AutoSize = true,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            /// <summary>
            /// One ToolTip component serves the GPS fields and, through setFieldTip, the
            /// flight-time and battery values too.
            /// </summary>
            readonly ToolTip GPSToolTip = new ToolTip();

            readonly Label BatteryValue = new Label
            {
                Text = "0 %",
                AutoSize = true,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            readonly DarkContextMenu BatteryTypeMenu = new DarkContextMenu();
            /// <summary>
            /// Maps each battery menu caption to its capacity in mAh; rebuilt from disk every time
            /// the menu opens.
            /// </summary>
            Dictionary<string, float> BatterySet = new Dictionary<string, float>();

            // last text shown in the GPS tooltip
            private string shownGpsTooltip;

            // button look already applied; the toolstrip is only touched
            // when one of these actually changes
            private bool? shownGpsButtonOn;
            private bool? shownGpsButtonLight;

            /// <summary>
            /// The loop uses this to idle while the window is undocked, since there is no parent to
            /// draw into.
            /// </summary>
            private bool IsOnDock { get { return Parent != null; } }

            Thread UI_UpdateThread;
            /// <summary>
            /// Set by RunThread and cleared by StopThread or by the loop itself; the loop checks it
            /// once per pass, so a stop takes effect within one sleep interval.
            /// </summary>
            public bool UI_UpdateThreadRun = false;

            /// <summary>
            /// Last tooltip text applied to each control, so unchanged text is not pushed to the
            /// ToolTip 25 times a second.
            /// </summary>
            private readonly Dictionary<Control, string> shownFieldTips =
                new Dictionary<Control, string>();

            private IContainer components = null;
            internal CustomControls.AHRS_Garmin PFD;
            private TableLayoutPanel StatusGrid;

            public DockAHRS()
            {
                InitializeComponent();

                PFD.AirspeedUnits = MainView.UnitsConverter.GetSpeedUnits;
                PFD.AltitudeUnits = MainView.UnitsConverter.GetAltitudeUnits;

                // Set fonts
                Font f1 = new Font("Calibri", 9, FontStyle.Bold);
                Font f2 = new Font("Calibri", 9, FontStyle.Bold);
                FlightTimeValue.Font = f2;
                GPSValue.Font = f2;
                GPSstatus.Font = f1;
                BatteryValue.Font = f2;

                // Grid children are indexed in the order they are added: 0 flight-time caption, 1
                // GPSstatus, 2 battery caption, 3 FlightTimeValue, 4 GPSValue, 5 BatteryValue; the
                // colour helpers below depend on this order.
                StatusGrid.Controls.Add(new Label
                {
                    Text = "FLIGHT TIME",
                    AutoSize = true,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = f1
                }, 0, 0);
                StatusGrid.Controls.Add(GPSstatus, 1, 0);
                StatusGrid.Controls.Add(new Label
                {
                    Text = "BATTERY",
                    AutoSize = true,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = f1
                }, 2, 0);

                StatusGrid.Controls.Add(FlightTimeValue, 0, 1);
                StatusGrid.Controls.Add(GPSValue, 1, 1);
                StatusGrid.Controls.Add(BatteryValue, 2, 1);

                BatteryValue.Click += (sender, e) => ActivateBatteryMenu(e as MouseEventArgs);
                // Controls[2] is the "BATTERY" caption, so a right-click on either the caption or
                // the value opens the menu.
                StatusGrid.Controls[2].Click += (sender, e) => ActivateBatteryMenu(e as MouseEventArgs);
                // Replaces the designer's uneven column widths with equal percentages.
                UpdateStatusGrid(3);

                // repaint the grid in the new colour scheme
                MainView.ColorModeSwitched += (sender, e) =>
                {
                    // Without a connection object there is no state to colour from, so the GPS
                    // fields are reset to their inactive look instead.
                    if (MainView.MavConnection != null)
                        updateStatusGridColors(MainView.MavConnection.CurrentState);
                    else
                        showGnssNotConnected();
                };

                // hook events
                HookEvents();
            }

            private void HookEvents()
            {
                MainView.Connected += (cs, ce) =>
                {
                    RunThread();
                };

                MainView.Disconnected += (cs, ce) =>
                {
                    // Clearing the flag only asks the loop to exit; the GNSS reset is posted to
                    // the UI thread because this event may be raised on another thread.
                    StopThread();

                    // show the GPS fields as not connected
                    ControlHelpers.BeginInvokeIfRequired(this, new Action(() =>
                    {
                        showGnssNotConnected();
                    }));
                };
            }

            private ushort batWarningTreshold
            {
                get
                {
                    // Default warning level in percent, used when the parameter is missing or any
                    // lookup throws.
                    ushort level = 35;
                    // The parameter holds a fraction, scaled to a percentage, e.g. 0.15 becomes
                    // 15; the empty catch keeps the default if there is no connection, parameter
                    // list or name mapping.
                    try { if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_LOW_THR")] != null) level = (ushort)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_LOW_THR")].GetValue() * 100); } catch { }
                    return level;
                }
            }

            private ushort batCriticalTreshold
            {
                get
                {
                    // Default critical level in percent; the result is compared against remaining
                    // charge in batteryLevel.
                    ushort level = 10;

                    try { if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR")] != null) level = (ushort)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR")].GetValue() * 100); } catch { }

                    try
                    {
                        int n_cells = -1;

                        // The cell count comes from BAT_N_CELLS, then BAT1_N_CELLS overrides it if
                        // that parameter exists; if neither exists, n_cells stays -1 and the
                        // voltage test is skipped.
                        if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_N_CELLS")] != null)
                        {
                            n_cells = (int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_N_CELLS")].GetValue());
                        }

                        if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT1_N_CELLS")] != null)
                        {
                            n_cells = (int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT1_N_CELLS")].GetValue());
                        }

                        // A pack voltage of about 3.1 V per cell or less counts as critical
                        if (n_cells > 0 &&
                            MainView.MavConnection.CurrentState.VehicleBatteryVoltageKnown &&
                            MainView.MavConnection.CurrentState.VehicleBateryVoltage <= n_cells * 3.1
                        )
                        {
                            // 100 works as a flag: batteryLevel treats it as an alarm whatever the
                            // remaining percentage, e.g. 4 cells at 12.3 V is at or below 12.4 V
                            // and raises it.
                            level = 100;
                        }
                    }
                    catch { }

                    return level;
                }
            }

            private void ActivateBatteryMenu(MouseEventArgs e)
            {
                // The capacity menu is only offered when a connection exists and the vehicle is
                // disarmed.
                if (MainView.MavConnection == null || MainView.MavConnection.CurrentState.IsVehicleArmed)
                    return;

                if (e.Button == MouseButtons.Right)
                {
                    InitBatteryMenu();
                    BatteryTypeMenu.Show(BatteryValue, new Point(0, BatteryValue.Height));
                }
            }

            private void InitBatterySet()
            {
                // Cleared first, so files deleted since the last opening drop out of the menu.
                BatterySet.Clear();

                string path = Path.Combine(Settings.GetUserPluginsDirectory(), "batt_data");

                if (Directory.Exists(path))
                {
                    foreach (string f in Directory.GetFiles(path, "*.*").Where(s => s.EndsWith(".csv") || s.EndsWith(".CSV")).OrderBy(f => f))
                    {

                        // Strips the directory part, leaving only the file name for the regex.
                        string basicBatData = f.Remove(0, f.LastIndexOf('\\') + Path.DirectorySeparatorChar.ToString().Length);
                        // The pattern has capture groups, so Regex.Split returns the captured
                        // pieces as separate elements; for "batt_6S16000.csv" the parts are "",
                        // "batt_6S", "16000", ".csv", "", and the first one that parses as a
                        // number is the capacity.
                        string[] splittedBasicBatData = Regex.Split(basicBatData, @"(batt_{1}[0-9]+S{1})([0-9]+)(.[a-zA-Z]+)", RegexOptions.Singleline);

                        foreach (var param in splittedBasicBatData)
                        {
                            if (float.TryParse(param, out float batCapacity))
                            {
                                // A second file with an already-listed capacity is skipped, which
                                // also prevents a duplicate key in Add, since equal capacities
                                // give equal captions.
                                if (BatterySet.ContainsValue(batCapacity))
                                    break;

                                // The caption shows amp-hours, e.g. 16000 mAh gives "16 Ah", while
                                // the value stays in mAh for BAT_CAPACITY.
                                BatterySet.Add(string.Format("TELRANOR {0} Ah", batCapacity * 0.001f), batCapacity);

                                break;
                            }
                        }
                    }
                }
            }

            private void UncheckAllBatteries()
            {
                foreach (var it in BatteryTypeMenu.Items)
                {
                    (it as ToolStripMenuItem).Checked = false;
                }
            }

            private void ShowRebootConfirmationDialog()
            {
                // The answer is read straight after construction, and the reboot is sent only when
                // the user agrees and the vehicle reports disarmed.
                var answer = new ConfirmationDialog("Battery Capacity", "Battery capacity is changed, reboot vehicle now?", "", "");
                if (answer.Result == DialogResult.Yes && MainView.MavConnection.CurrentState.IsVehicleArmed == true)
                {
                    ShowWarning("Vehicle is armed. Unable reboot vehicle.", "Battery settings", DarkDialogButton.Ok);
                    return;
                }

                if (answer.Result == DialogResult.Yes && MainView.MavConnection.CurrentState.IsVehicleArmed == false)
                {
                    // PREFLIGHT_REBOOT_SHUTDOWN with a first parameter of 1 asks the autopilot to
                    // reboot, so the new capacity takes effect.
                    MainView.MavConnection.DoCommand(MavCmd.PREFLIGHT_REBOOT_SHUTDOWN, 1, 0, 0, 0, 0, 0, 0, 3);
                }

            }

            private void InitBatteryMenu()
            {
                // The preset list and the menu are rebuilt on every right-click, so new or removed
                // CSV files appear without restarting.
                InitBatterySet();
                BatteryTypeMenu.Items.Clear();

                // Asks the vehicle for the current BAT_CAPACITY before the comparison below; a
                // failure is only logged, and the comparison then uses whatever value the list
                // already holds, or throws and is caught per item.
                try { MainView.MavConnection.GetParam("BAT_CAPACITY", 0, 1500); } catch (Exception ex) { MainView.log.Info("DockAHRS: Initbattery menu failed " + MainView.GetInstance().anyPx4.GetParamName("BAT_CAPACITY"), ex); }

                // Becomes true when some preset matches the vehicle's capacity; "Other value" is
                // checked only while it stays false.
                var isotherBatCapacity = false;
                foreach (var item in BatterySet)
                {
                    var bat = new ToolStripMenuItem(item.Key);

                    try
                    {
                        // Exact float comparison, so a preset is ticked only when the stored
                        // capacity equals the file's number, e.g. 16000 and 16000.
                        if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CAPACITY")].GetValue() == item.Value)
                        {
                            isotherBatCapacity = true;
                            bat.Checked = true;
                        }
                        else
                        {
                            bat.Checked = false;
                        }
                    }
                    catch(Exception ex) { MainView.log.Info("DockAHRS: Initbattery menu failed set BAT_CAPACITY", ex); }

                    BatteryTypeMenu.Items.Add(bat);

                    // Each handler looks its capacity up by the clicked item's caption, which is
                    // the BatterySet key.
                    bat.Click += (sender, e) =>
                    {
                        // Keeps a single tick in the menu, the "Other value" item included.
                        UncheckAllBatteries();

                        var it = sender as ToolStripMenuItem;
                        it.Checked = true;

                        if (MainView.MavConnection != null)
                        {
                            try
                            {
                                var capacity = BatterySet[it.Text];

                                // SetParam returning false is reported to the user and to the
                                // message list; only a successful write leads to the reboot
                                // prompt.
                                if (MainView.MavConnection.SetParam("BAT_CAPACITY", capacity))
                                {
                                    MessageColorManager.AddMessage(string.Format("Aircraft battery capacity: {0} mAh", capacity), "GCS", "", "DockMessages", false);
                                    ShowRebootConfirmationDialog();
                                }
                                else
                                {
                                    ShowError("Unable to change battery capacity parameter. Please retry.", "Battery settings", DarkDialogButton.OkCancel);
                                    MessageColorManager.AddMessage("Unable to change aircraft battery capacity.", "GCS", "", "DockMessages", false);
                                }
                            }
                            catch (Exception ex)
                            {
                                MainView.log.Warning("DockAHRS: Unable to change battery capacity", ex);
                            }
                        }
                    };
                }

                var BatteryOther = new ToolStripMenuItem("Other value");
                if (!isotherBatCapacity)
                    BatteryOther.Checked = true;

                BatteryOther.Click += (sender, e) =>
                {
                    // The dialog bounds are the whole float range, so any number the dialog
                    // accepts is sent unchanged.
                    var dialog = new ValueInputDialog("Enter own battery capacity (mAh):", "10000", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");
                    if (dialog.Result == DialogResult.OK)
                    {
                        try
                        {
                            // Parsed with the invariant culture, so a dot is always the decimal
                            // separator whatever the system locale.
                            var capacity = float.Parse(dialog.Value, NumberStyles.Any, CultureInfo.InvariantCulture);

                            if (!MainView.MavConnection.SetParam("BAT_CAPACITY", capacity))
                            {
                                // A rejected write is turned into an exception so it shares the
                                // error handling below with parse failures.
                                throw new Exception();
                            }
                            else
                            {
                                MessageColorManager.AddMessage(string.Format("Aircraft battery capacity: {0}mAh", capacity), "GCS", "", "DockMessages", false);
                                ShowRebootConfirmationDialog();
                            }
                        }
                        catch (Exception ex)
                        {
                            ShowError("Unable to change battery capacity parameter. Please retry.", "Battery settings", DarkDialogButton.OkCancel);
                            MessageColorManager.AddMessage("Unable to change aircraft battery capacity.", "GCS", "", "DockMessages", false);
                            MainView.log.Error("DockAHRS: Unable to change aircraft battery capacity.", ex);
                        }
                    }
                };

                BatteryTypeMenu.Items.Add(BatteryOther);
            }

            /// <summary>
            /// Start mainloop
            /// </summary>
            private void RunThread()
            {
                // Prevents a second loop when Connected fires again while one is running.
                if (UI_UpdateThreadRun)
                    return;

                UI_UpdateThread = new Thread(mainloop)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Normal,
                    Name = "AHRS Thread"
                };

                UI_UpdateThreadRun = true;
                UI_UpdateThread.Start();
            }

            private void StopThread()
            {
                UI_UpdateThreadRun = false;
                // Zeroes the display at once rather than waiting for the loop to finish its
                // current pass.
                ResetState();
            }

            /// <summary>
            /// Message of the last logged loop failure; an identical error repeating at 25 Hz is
            /// logged only once.
            /// </summary>
            private string lastLoopError = "";
            private void mainloop()
            {
                // don't crash the gui if it errors
                while (UI_UpdateThreadRun)
                {
                    // check for UI
                    if (!IsOnDock || !Visible)
                    {
                        // While the dock is hidden or undocked, the loop checks only once a second
                        // instead of 25 times.
                        Thread.Sleep(1000);
                        continue;
                    }

                    if (IsDisposed)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    try
                    {
                        // Invoke blocks this thread until the UI thread has run the update, so
                        // passes never pile up in the message queue.
                        Invoke(new MethodInvoker(() =>
                        {
                            // NaN means no value yet; the PFD keeps its last roll and pitch
                            // instead of drawing an invalid angle.
                            if (!System.Single.IsNaN(MainView.MavConnection.CurrentState.VehicleRoll))
                                PFD.Roll = MainView.MavConnection.CurrentState.VehicleRoll;

                            if (!System.Single.IsNaN(MainView.MavConnection.CurrentState.VehiclePitch))
                                PFD.Pitch = MainView.MavConnection.CurrentState.VehiclePitch;

                            var temp = MainView.MavConnection.CurrentState.VehicleYaw;

                            if (!System.Single.IsNaN(temp))
                            {
                                // One wrap only: 370 becomes 10; Math.Abs then turns a negative
                                // yaw such as -30 into 30.
                                if (temp > 360)
                                    temp -= 360;
                                PFD.Heading = Math.Abs(temp);
                            }

                            PFD.Airspeed = MainView.MavConnection.CurrentState.VehicleAirSpeed;
                            PFD.TargetAirspeed = MainView.MavConnection.CurrentState.NavTargetAirspeed;

                            // altitude above ground
                            PFD.Altitude = (float)MainView.MavConnection.CurrentState.VehicleAltitudeAGL;
                            PFD.AltitudeIsEstimate = MainView.MavConnection.CurrentState.VehicleAltitudeAGLIsEstimate;

                            PFD.TargetAltitude = MainView.MavConnection.CurrentState.NavTargetAltitude;
                            PFD.VerticalSpeed = MainView.MavConnection.CurrentState.VerticalSpeed;

                            PFD.LidarAltitude = MainView.MavConnection.CurrentState.dist_sensor;

                            try
                            {
                                Int32 aileron_output = 0;
                                // MathHelper.map scales the roll control from ±0.1 into ±7,
                                // rounded to whole steps; the two ailerons get opposite signs.
                                aileron_output = (int)Math.Round(MathHelper.map(MainView.MavConnection.CurrentState.ActuatorControlTargetFW.Controls[0], -0.1, 0.1, -7, 7)); // Aileron target

                                PFD.AileronLeft = -aileron_output;
                                PFD.AileronRight = +aileron_output;
                            } catch
                            {
                                // Any failure reading the actuator targets, e.g. no fixed-wing
                                // control data yet, shows neutral surfaces.
                                PFD.AileronLeft = 0;
                                PFD.AileronRight = 0;
                            }

                            try
                            {
                                double vtail_output = 0;
                                vtail_output = MathHelper.map(MainView.MavConnection.CurrentState.ActuatorControlTargetFW.Controls[1], -0.1, 0.1, -7, 7); // Elevator target

                                int vtail_left_out = 0;
                                int vtail_right_out = 0;

                                // Both tail surfaces receive the same elevator value, so they move
                                // together rather than differentially.
                                vtail_left_out = (int)Math.Round(vtail_output); // Elevator target
                                vtail_right_out = (int)Math.Round(vtail_output); // Elevator target

                                PFD.VtailLeft = -vtail_left_out;
                                PFD.VtailRight = -vtail_right_out;
                            } catch
                            {
                                PFD.VtailLeft = 0;
                                PFD.VtailRight = 0;
                            }

                            try
                            {
                                // Zero when no home position is known, see CalculateHomeBearing.
                                PFD.HomeBearing = CalculateHomeBearing(); // Bearing to Home location
                            } catch
                            {
                                PFD.HomeBearing = 0;
                            }

                            var gnss = MainView.MavConnection.Gnss;
                            // Refreshed before use, so the button, texts and colours below all
                            // read the same snapshot.
                            gnss.Refresh();

                            // The toolbar button is updated even when the dock is hidden; the
                            // labels below are only touched while visible.
                            updateGpsButton(gnss);

                            if (Visible)
                            {
                                PFD.Invalidate();
                                FlightTimeValue.Text = MainView.MavConnection.CurrentState.timeInAirHMS;

                                GPSValue.Text = gnss.SatellitesText;

                                // A second receiver's satellite count is appended only when its
                                // raw data is valid.
                                if (MainView.MavConnection.CurrentState.Gps2Raw.IsValid)
                                    GPSValue.Text += " GPS2: " + MainView.MavConnection.CurrentState.VehicleGPS2_Count;

                                updateStatusGridColors(MainView.MavConnection.CurrentState);
                            }
                        }));
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window is gone, so the loop ends instead of retrying.
                        UI_UpdateThreadRun = false;
                    }
                    catch (InvalidOperationException) when (!IsHandleCreated)
                    {
                        UI_UpdateThreadRun = false;
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != lastLoopError)
                        {
                            lastLoopError = ex.Message;
                            // The loop keeps running after other errors; only the log is
                            // throttled.
                            MainView.log.Error("DockAHRS: update failed, next try in 40 ms.", ex);
                        }
                    }

                    Thread.Sleep(40); // 25Hz
                }

            }

            private ColorTheme.StatusLevel batteryLevel(MAVCurrentState cs)
            {
                // With neither percentage nor voltage known, the field stays neutral rather than
                // alarming.
                if (!cs.VehicleBatteryRemainingKnown && !cs.VehicleBatteryVoltageKnown)
                    return ColorTheme.StatusLevel.Normal;

                // Read once, since the getter queries parameters on every access; 100 here means
                // the per-cell voltage test fired.
                int alert = batCriticalTreshold;
                if (alert == 100 || (cs.VehicleBatteryRemainingKnown && cs.VehicleBatteryRemaining <= alert))
                    return ColorTheme.StatusLevel.Alarm;

                // With the defaults of 35 and 10: 8 % is Alarm, 30 % is Warning, 50 % is Normal.
                if (cs.VehicleBatteryRemainingKnown && cs.VehicleBatteryRemaining <= batWarningTreshold)
                    return ColorTheme.StatusLevel.Warning;

                return ColorTheme.StatusLevel.Normal;
            }

            private void updateStatusGridColors(MAVCurrentState cs)
            {
                if (MainView.MavConnection.IsConnected)
                {
                    // PX4 events report a level and tooltip lines per named field; levelOfPx4
                    // turns the level into a colour level.
                    var flightTime = MainView.MavConnection.Events.FieldLevel("flight_time");
                    setTimeHighlightColor(ColorTheme.StatusColor(levelOfPx4(flightTime.level)));
                    setFieldTip(FlightTimeValue, string.Join("\n", flightTime.tooltips));

                    var battery = MainView.MavConnection.Events.FieldLevel("battery");
                    // The battery colour is the worse of the local level and PX4's, so either
                    // source alone can raise a warning.
                    setBatteryHighlightColor(ColorTheme.StatusColor(
                        worse (batteryLevel(cs), levelOfPx4(battery.level))));
                    setFieldTip(BatteryValue,
                        battery.tooltips.Count > 0
                            ? "PX4:\n• " + string.Join("\n• ", battery.tooltips)
                            : "");

                    showGnss(MainView.MavConnection.Gnss);
                }
                else
                {
                    setTimeHighlightColor(ColorTheme.StatusColor(ColorTheme.StatusLevel.Normal));
                    setBatteryHighlightColor(ColorTheme.StatusColor(ColorTheme.StatusLevel.Normal));
                    showGnssNotConnected();
                }

                // battery caption: remaining percentage and voltage
                if (IsHandleCreated)
                {
                    // Posted rather than run inline, and skipped until the handle exists, since
                    // BeginInvoke needs one.
                    BeginInvoke(new MethodInvoker(() =>
                    {
                        var state = MainView.MavConnection.CurrentState;

                        string perc = state.VehicleBatteryRemainingKnown
                            ? string.Format("{0}", state.VehicleBatteryRemaining)
                            : "---";
                        string voltage = state.VehicleBatteryVoltageKnown
                            ? state.VehicleBateryVoltage.ToString("0.00")
                            : "---";
                        // Gives captions such as "87 % / 15.20 V", with "---" for whichever
                        // reading is unknown.
                        BatteryValue.Text = perc + " % / " + voltage + " V";
                    }));
                }
            }

            private void showGnss(GnssStatus gnss)
            {
                var px4 = MainView.MavConnection.Events.FieldLevel("gps");

                GPSstatus.Text = gnss.Text;
                // The status cell takes the worse of the GNSS level and PX4's gps level; the
                // satellites cell uses only the GNSS satellite level.
                setColors(StatusGrid.Controls[1], ColorTheme.StatusColor(
                    worse (gnss.Level, levelOfPx4(px4.level))));
                setColors(StatusGrid.Controls[4], ColorTheme.StatusColor(gnss.SatellitesLevel));

                // PX4 lines are appended as a bulleted block only when there are any.
                string tooltip = gnss.Tooltip +
                    (px4.tooltips.Count > 0 ? "\n\nPX4:\n• " + string.Join("\n• ", px4.tooltips) : "");

                if (tooltip != shownGpsTooltip)
                {
                    GPSToolTip.SetToolTip(GPSstatus, tooltip);
                    GPSToolTip.SetToolTip(GPSValue, tooltip);
                    shownGpsTooltip = tooltip;
                }
            }

            private static ColorTheme.StatusLevel levelOfPx4(int level)
            {
                // Levels 0 to 3 give Alarm, 4 gives Warning, and anything higher, e.g. 6, gives
                // Normal.
                if (level <= 3)
                    return ColorTheme.StatusLevel.Alarm;
                if (level == 4)
                    return ColorTheme.StatusLevel.Warning;
                return ColorTheme.StatusLevel.Normal;
            }

            // the more severe of two levels
            private static ColorTheme.StatusLevel worse(ColorTheme.StatusLevel a, ColorTheme.StatusLevel b)
            {
                // Only Alarm, Warning and Good are ranked; every other level counts as 0, the
                // lowest.
                int rank(ColorTheme.StatusLevel l)
                {
                    switch (l)
                    {
                        case ColorTheme.StatusLevel.Alarm: return 3;
                        case ColorTheme.StatusLevel.Warning: return 2;
                        case ColorTheme.StatusLevel.Good: return 1;
                        default: return 0;
                    }
                }
                // On a tie the first argument is returned, e.g. worse(Normal, Inactive) gives
                // Normal.
                return (rank(b) > rank(a)) ? b : a;
            }

            // the tooltip is only set again when its text changes
            private void setFieldTip(Control control, string tip)
            {
                // The first call for a control always sets the tip, because no entry exists yet.
                if (shownFieldTips.TryGetValue(control, out var prev) && prev == tip)
                    return;

                shownFieldTips[control] = tip;
                GPSToolTip.SetToolTip(control, tip);
            }

            private void showGnssNotConnected()
            {
                GPSstatus.Text = "GPS";
                GPSValue.Text = "Satellites: -";
                // Both GPS cells use the Inactive colours whatever the theme; the fixed tooltip is
                // cached like the live one.
                setColors(StatusGrid.Controls[1], ColorTheme.StatusColor(ColorTheme.StatusLevel.Inactive));
                setColors(StatusGrid.Controls[4], ColorTheme.StatusColor(ColorTheme.StatusLevel.Inactive));

                if (shownGpsTooltip != "UAV not connected")
                {
                    GPSToolTip.SetToolTip(GPSstatus, "UAV not connected");
                    GPSToolTip.SetToolTip(GPSValue, "UAV not connected");
                    shownGpsTooltip = "UAV not connected";
                }

                // The toolbar button is turned off too, so it cannot show a stale on state after
                // disconnect.
                showGpsButton(false, "GPS on/off (UAV not connected)");
            }

            /// <summary>
            /// Static caches shared by all instances, filled on the first call to gpsButtonImage.
            /// </summary>
            private static Image gpsIconOn;
            private static Image gpsIconOff;
            private static Image gpsIconOnLight;
            private static Image gpsIconOffLight;

            // all variants are computed on first use
            private static Image gpsButtonImage(bool on, bool lightScheme)
            {
                // The first call fills all four variants, and only gpsIconOn is checked; the
                // light-scheme variants are tinted copies of the dark-scheme ones.
                if (gpsIconOn == null)
                {
                    gpsIconOn = recolor(Properties.Resources.gps_on, Color.FromArgb(100, 185, 245));
                    gpsIconOff = Properties.Resources.gps_off;
                    gpsIconOnLight = recolor(gpsIconOn, Color.FromArgb(30, 110, 180));
                    gpsIconOffLight = recolor(gpsIconOff, Color.FromArgb(110, 110, 110));
                }
                return lightScheme
                    ? (on ? gpsIconOnLight : gpsIconOffLight)
                    : (on ? gpsIconOn : gpsIconOff);
            }

            // same silhouette, recoloured
            private static Image recolor(Image icon, Color color)
            {
                // Copies into a new Bitmap so the source image is not modified; GetPixel works on
                // any format this yields.
                var source = new Bitmap(icon);
                var result = new Bitmap(source.Width, source.Height);

                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        var p = source.GetPixel(x, y);
                        // Keeps each pixel's alpha and replaces its colour, so transparent areas
                        // stay transparent and the shape is unchanged.
                        result.SetPixel(x, y, Color.FromArgb(p.A, color));
                    }
                }

                return result;
            }

            private void updateGpsButton(GnssStatus gnss)
            {
                // Known switch states give an explicit on/off tooltip; otherwise the tooltip tells
                // "not connected" apart from "not known yet".
                switch (gnss.Switch)
                {
                    case GnssStatus.SwitchState.On:
                        showGpsButton(true, "GNSS ON: click to switch it OFF");
                        break;
                    case GnssStatus.SwitchState.Off:
                        showGpsButton(false, "GNSS OFF: click to switch it ON");
                        break;
                    default:
                        showGpsButton(false, gnss.State == GnssStatus.DisplayState.NotConnected
                            ? "GPS on/off (UAV not connected)"
                            : "GNSS state not known yet");
                        break;
                }
            }

            private void showGpsButton(bool on, string tooltip)
            {
                // Returns quietly when the main view or its button does not exist yet.
                var button = MainView.GetInstance()?.BTN_TurnGPS_On_Off;
                if (button == null)
                    return;

                bool light = ColorTheme.IsLightScheme;
                // The flags start null, so the first call always sets the image; afterwards the
                // image is replaced only when the on state or the colour scheme changes.
                bool modeChanged = shownGpsButtonOn != on || shownGpsButtonLight != light;

                if (modeChanged)
                {
                    button.Image = gpsButtonImage(on, light);
                    shownGpsButtonOn = on;
                    shownGpsButtonLight = light;
                }

                // The tooltip is assigned on every call, since its text can change while the on
                // state stays the same.
                button.ToolTipText = tooltip;
            }

            private float CalculateHomeBearing()
            {
                if (!MainView.MavConnection.CurrentState.HasHomePosition)
                    return 0f;

                // Bearing from the vehicle position to home, used by the PFD's home pointer.
                return (float)((PointLatLngAlt)MainView.MavConnection.CurrentState.VehiclePosition).GetBearing(
                   (PointLatLngAlt)MainView.MavConnection.CurrentState.VehicleHomeLocation);
            }

            private void setTimeHighlightColor(ColorTheme.StatusColors colors)
            {
                // Index 0 is the flight-time caption and 3 its value, so both cells share one
                // colour.
                setColors(StatusGrid.Controls[0], colors);
                setColors(StatusGrid.Controls[3], colors);
            }

            private void setBatteryHighlightColor(ColorTheme.StatusColors colors)
            {
                // Index 2 is the battery caption and 5 its value.
                setColors(StatusGrid.Controls[2], colors);
                setColors(StatusGrid.Controls[5], colors);
            }

            // the label and the value beside it
            private static void setColors(Control control, ColorTheme.StatusColors colors)
            {
                control.BackColor = colors.Back;
                control.ForeColor = colors.Text;
            }

            private void DockAhrs_Resize(object sender, EventArgs e)
            {
                // Every resize re-applies three equal columns.
                UpdateStatusGrid(3);
            }

            private void UpdateStatusGrid(int colCount)
            {
                StatusGrid.ColumnCount = colCount;

                // Integer division: with 3 columns each gets 33, so the widths total 99 percent.
                float cellwidth = 100 / StatusGrid.ColumnCount;
                for (int i = 0; i < StatusGrid.ColumnCount; i++)
                {
                    // Adds missing styles when there are more columns than styles; existing styles
                    // are reused and switched to percent sizing.
                    if (StatusGrid.ColumnStyles.Count <= i)
                        StatusGrid.ColumnStyles.Add(new ColumnStyle());
                    StatusGrid.ColumnStyles[i].SizeType = SizeType.Percent;
                    StatusGrid.ColumnStyles[i].Width = cellwidth;
                }
            }

            public void ResetState()
            {
                // Only attitude, heading, speed, altitude and home bearing are zeroed; the other
                // PFD values keep their last values until the next update.
                PFD.Roll = 0;
                PFD.Pitch = 0;
                PFD.Heading = 0;

                PFD.Airspeed = 0;
                PFD.Altitude = 0;

                PFD.HomeBearing = 0;
                
                PFD.Invalidate();
            }

            /// <summary>
            /// Disposes the components container, and with it the components it holds, before the
            /// base window.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Lays out the status grid docked at the top and the PFD filling the rest of the
            /// window, and hooks the resize handler that evens out the columns.
            /// </summary>
            private void InitializeComponent()
            {
                components = new Container();
                StatusGrid = new TableLayoutPanel();
                PFD = new CustomControls.AHRS_Garmin();
                StatusGrid.SuspendLayout();
                SuspendLayout();

                StatusGrid.ColumnCount = 3;
                StatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 49.20635F));
                StatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.79365F));
                StatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 107F));
                StatusGrid.Dock = DockStyle.Top;
                StatusGrid.Location = new Point(0, 25);
                StatusGrid.Name = "ModeStatusGrid";
                StatusGrid.RowCount = 2;
                StatusGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
                StatusGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
                StatusGrid.Size = new Size(283, 35);
                StatusGrid.TabIndex = 20;

                PFD.BackColor = Color.Black;
                PFD.Dock = DockStyle.Fill;
                PFD.Location = new Point(0, 25);
                PFD.Name = "ahrS_HUD1";
                PFD.Size = new Size(400, 400);
                PFD.TabIndex = 15;
                PFD.VSync = false;

                AutoScaleDimensions = new SizeF(6F, 13F);
                AutoScaleMode = AutoScaleMode.Font;
                Controls.Add(PFD);
                Controls.Add(StatusGrid);
                DefaultDockArea = DarkDockArea.Left;
                DockText = "Artificial Horizon";
                Name = "DockAHRS";
                SerializationKey = "DockAHRS";
                Size = new Size(410, 410);
                Resize += new EventHandler(DockAhrs_Resize);
                StatusGrid.ResumeLayout(false);
                StatusGrid.PerformLayout();
                ResumeLayout(false);
            }
        }
    }
}
