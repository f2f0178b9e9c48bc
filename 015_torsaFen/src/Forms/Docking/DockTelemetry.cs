/*
 * Shows live vehicle telemetry in a dockable tool window. It has a strip of clickable status
 * labels for flight mode, arm state and VTOL state, and a resizable grid of TelemetryModule tiles,
 * each bound through its Tag to one property of the connection's current-state object. The
 * constructor builds the layout, merges the JSON module config, and restores the grid size and
 * each tile's binding from Settings. Connect and disconnect events start and stop a background
 * loop. Every 400 ms that loop marshals onto the UI thread with Invoke, refreshes the labels, and
 * reads each tile through a getter compiled by setTM. Double-clicking a tile opens a picker that
 * rebinds the tile and saves the choice, and the mode and VTOL menus send their commands on
 * thread-pool tasks.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.IxvaRex;
using torsaFen.IxvaRex.Events;
using GMap.NET;
using MavLinkNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Translate;
using Utilities;
namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// The panel is meant to be reached through the static Instance property, which creates it on
    /// first use. GetInstance only returns whatever Instance has already created.
    /// </summary>
    public class DockTelemetry : DarkToolWindow
    {
        /// <summary>
        /// Only the Instance getter assigns this. The public constructor does not, so GetInstance
        /// returns null until Instance has been read once.
        /// </summary>
        static DockTelemetry _instance;
        /// <summary>
        /// Replaced by a new thread each time RunThread starts the loop. The old thread is never
        /// joined; it just ends once the flag below is cleared.
        /// </summary>
        private Thread UI_UpdateThread;
        /// <summary>
        /// Does two jobs: it keeps RunThread from starting a second loop, and it is the loop's exit
        /// condition. StopThread clears it, and mainloop finishes after its current sleep.
        /// </summary>
        bool UI_UpdateThreadRun;

        /// <summary>
        /// Holds the last armed state the loop acted on, so arming and disarming side effects fire
        /// once per transition rather than on every pass. It starts false, so the first armed
        /// reading counts as an arming.
        /// </summary>
        private bool shownArmed;
        /// <summary>
        /// Starts at int.MinValue so that the first armed pass of updateRemainingTime sees a
        /// different waypoint index and starts a mission-distance computation.
        /// </summary>
        private int currentNavPoint = int.MinValue;
        /// <summary>
        /// Written by a thread-pool task in updateRemainingTime and read by the telemetry thread.
        /// Until that task finishes, the previous distance is used.
        /// </summary>
        private int remainingDistance;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first once-per-second estimate in
        /// updateRemainingTime runs immediately.
        /// </summary>
        private DateTime lastUpdate;

        private System.ComponentModel.IContainer components = null;
        private DarkContextMenu darkContextMenu1;
        private ToolStripMenuItem changeColumnRowCountToolStripMenuItem;
        private TelemetryModule TM1;
        private TelemetryModule TM8;
        private TelemetryModule TM7;
        private TelemetryModule TM6;
        private TelemetryModule TM5;
        private TelemetryModule TM4;
        private TelemetryModule TM3;
        private TelemetryModule TM2;
        private TelemetryModule TM9;
        public TableLayoutPanel TelemetryGrid;
        private TableLayoutPanel ModeStatusGrid;
        public Label isArmed_Label;
        private Label ModeStatus2;
        private Label ModeStatus1;
        private DarkContextMenu ChangeModeMenu;
        private DarkContextMenu ChangeVTOL_Mode;
        private ToolStripMenuItem multirotorToolStripMenuItem;
        private ToolStripMenuItem fixedWingToolStripMenuItem;

        // Hover help for the status fields.
        private readonly ToolTip fieldTips = new ToolTip { AutoPopDelay = 20000, InitialDelay = 300 };
        /// <summary>
        /// Remembers the tooltip text last given to each control. setTip is called for three labels
        /// on every pass, and this cache lets it skip SetToolTip when the text has not changed.
        /// </summary>
        private readonly Dictionary<Control, string> shownTips = new Dictionary<Control, string>();

        public static DockTelemetry GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Creates the window lazily on first access and returns the same object afterwards. There
        /// is no locking, so it relies on being first touched from one thread.
        /// </summary>
        public static DockTelemetry Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DockTelemetry();

                return _instance;
            }
        }

        /// <summary>
        /// The order of steps matters. The module config is merged before any tile metadata is
        /// read. The default tiles get captions and tags, then the grid is normalised to 3×3. After
        /// that, saved settings may resize the grid and rebind tiles, and only then are the
        /// connection events hooked.
        /// </summary>
        public DockTelemetry()
        {
            InitializeComponent();
            LoadTelemetryModulesConfig();
            // Default bindings for the designer tiles. A Settings entry named after the tile (for
            // example "TM3") overrides both the Tag and the Description in the loop further down.
            TM2.Description = "Battery Remaining (H:M)";
            TM2.Tag = "VehicleBatteryTimeRemaining";
            TM3.Description = "Next Waypoint";
            TM3.Tag = "NextWaypoint";
            TM5.Description = "Battery Used (mAh)";
            TM5.Tag = "VehicleBatteryConsumed";
            TM6.Description = "PDB Temperature (C)";
            TM6.Tag = "PDBTemperature";
            TM7.Description = "Battery Voltage (V)";
            TM7.Tag = "VehicleBateryVoltage";
            TM8.Description = "Radio RSSI";
            TM8.Tag = "Radio_RSSI";
            TM9.Description = "Airspeed (m/s)";
            TM9.Tag = "VehicleAirSpeed";

            // Initial look before any connection. ResetState restores the same look after a
            // disconnect.
            isArmed_Label.Text = "DISARMED";
            isArmed_Label.BackColor = Color.Red;

            // Only the nine designer tiles exist at this point. Tiles added later by
            // updateTelemetryGrid attach their own double-click handlers.
            foreach (TelemetryModule module in TelemetryGrid.Controls)
            {
                module.Value.DoubleClick += TM_DoubleClick;
                module.Caption.DoubleClick += TM_DoubleClick;
            }

            // 3×3 gives nine fields, matching the nine designer tiles, so no tile is added or
            // removed. The call mainly replaces the designer's mixed column and row styles with
            // equal percent columns and 65-pixel rows, and sorts the tiles by number.
            updateTelemetryGrid(3, 3);

            ModeStatus1.Text = "MANUAL";
            ModeStatus2.Text = "COPTER";

            //flight mode change menu items
            ChangeModeMenu.Items.Clear();
            // The menu is rebuilt from the available mode list. Tag keeps the bare mode name
            // because markModesNotPossible later rewrites Text with reasons, and
            // changeModeMenuItem_Click sends the Tag.
            foreach (string mode in Common.GetAvailableModes())
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Text = mode;
                item.Tag = mode;
                item.Click += changeModeMenuItem_Click;
                ChangeModeMenu.Items.Add(item);
            }

            ModeStatus1.Cursor = Cursors.Hand;
            ModeStatus2.Cursor = Cursors.Hand;

            // Opens the menu just below the label: point (0, Height) in label coordinates,
            // converted to screen coordinates. The entries are annotated first so they reflect the
            // vehicle's current state.
            ModeStatus1.Click += (sender, e) =>
            {
                Label label = (Label)sender;
                Point pt = new Point(0, label.Height);
                pt = label.PointToScreen(pt);
                markModesNotPossible();
                ChangeModeMenu.Show(pt);
            };

            // Clicking the arm-state field opens the status view of the message window, if that
            // window exists. The NOT READY tooltip points users there.
            isArmed_Label.Cursor = Cursors.Hand;
            isArmed_Label.Click += (sender, e) =>
            {
                MainView._dockMessages?.ShowStatusView();
            };

            // Same placement as the mode menu. The VTOL entries are not annotated, and their click
            // handlers check the connection themselves.
            ModeStatus2.Click += (sender, e) =>
            {
                Label label = (Label)sender;
                Point pt = new Point(0, label.Height);
                pt = label.PointToScreen(pt);
                ChangeVTOL_Mode.Show(pt);
            };

            // The keys are written by changeColumnRowCountToolStripMenuItem_Click. Only the rows
            // key is checked; an unparsable or missing value leaves 0 from TryParse. Anything
            // thrown by the resize is logged and construction continues.
            if (Settings.Instance.ContainsKey("TelemetryViewRows"))
            {
                try
                {
                    int columns = 0;
                    int rows = 0;

                    int.TryParse(Settings.Instance["TelemetryViewCols"], out columns);
                    int.TryParse(Settings.Instance["TelemetryViewRows"], out rows);

                    updateTelemetryGrid(rows, columns);
                }
                catch (Exception ex)
                {
                    MainView.log.Error("DockTelemetry: restore from settings failed.", ex);
                }
            }

            // Restores each tile's binding. The Settings entry keyed by the tile's Name holds a
            // current-state property name. The caption, thresholds, decimals and measurement type
            // all come from that property's display attribute, exactly as when the user picks it
            // in the picker.
            foreach (TelemetryModule module in TelemetryGrid.Controls)
            {
                if (Settings.Instance.ContainsKey(module.Name))
                {
                    string key = Settings.Instance[module.Name];

                    module.Tag = key;
                    module.Description = GetNameAndUnit(key);
                    GetTresholds(key, out float min, out float max);
                    module.TresholdMin = min;
                    module.TresholdMax = max;
                    GetDecimalPlaces(key, out int decimales);
                    module.Decimals = decimales;
                    GetMeasurementType(key, out MeasurementType measurementType);
                    module.MeasurementType = measurementType;
                }

                // Every tile starts at "0.00", bound or not. The loop overwrites bound tiles on
                // its first pass.
                module.Number = "0.00";
            }

            changeColumnRowCountToolStripMenuItem.Text = "Change Column/Row Count";

            // Must come last so that a connection event cannot start the loop before the tiles are
            // set up.
            HookEvents();
        }

        /// <summary>
        /// On first run, copies the shipped template from the program directory (or its
        /// Forms/CustomControls subfolder) into the user data directory. It then always reads the
        /// user copy and merges it into the built-in defaults, so user values override and keys
        /// absent from the file keep their defaults.
        /// </summary>
        private void LoadTelemetryModulesConfig()
        {
            string configFilePath = System.IO.Path.Combine(Settings.GetUserDataDirectory(), "TelemetryModulesConfig.json");
            string configTemplateFilePath = System.IO.Path.Combine(Settings.GetRunningDirectory(), "TelemetryModulesConfig.json");

            if (!System.IO.File.Exists(configTemplateFilePath))
                configTemplateFilePath = System.IO.Path.Combine(Settings.GetRunningDirectory(), "Forms", "CustomControls", "TelemetryModulesConfig.json");
            if (!System.IO.File.Exists(configFilePath))
                System.IO.File.Copy(configTemplateFilePath, configFilePath);

            Dictionary<string, object> jsonConfig = JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(configFilePath));
            MergeDictionaries(TelemetryModuleConfig.telemetryModuleConfigs, jsonConfig);
        }

        /// <summary>
        /// Recursive merge in place. Where both sides hold a nested object under the same key, it
        /// recurses; otherwise the new value replaces the old, and keys only in original survive.
        /// Example: original {a:{x:1,y:2}} merged with {a:{y:5},b:3} gives {a:{x:1,y:5},b:3}.
        /// </summary>
        static void MergeDictionaries(Dictionary<string, object> original, Dictionary<string, object> newData)
        {
            foreach (var kvp in newData)
            {
                if (original.ContainsKey(kvp.Key))
                {
                    // Newtonsoft leaves nested JSON objects as JObject when deserialising to
                    // Dictionary<string, object>. They are converted here so the recursion sees
                    // the same dictionary type as the defaults.
                    if (kvp.Value is JObject newDict)
                    {
                        if (original[kvp.Key] is Dictionary<string, object> originalDict)
                        {
                            MergeDictionaries(originalDict, newDict.ToObject<Dictionary<string, object>>());
                        }
                        else
                        {
                            original[kvp.Key] = kvp.Value;
                        }
                    }
                    else
                    {
                        original[kvp.Key] = kvp.Value;
                    }
                }
                else
                {
                    original[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Ties the loop's lifetime to the connection: Connected starts the loop (a repeat start is
        /// ignored) and Disconnected stops it and resets the display.
        /// </summary>
        private void HookEvents()
        {
            MainView.Connected += (cs, ce) =>
            {
                RunThread();
            };

            MainView.Disconnected += (cs, ce) =>
            {
                StopThread();
            };
        }

        /// <summary>
        /// Puts the labels and every tile back to the pre-connection look. Tile bindings and
        /// compiled getters are kept, so values reappear on the next connection.
        /// </summary>
        public void ResetState()
        {
            isArmed_Label.Text = "DISARMED";
            isArmed_Label.BackColor = Color.Red;
            ModeStatus1.Text = "MANUAL";
            ModeStatus2.Text = "COPTER";

            // clear TM values
            foreach (var control in this.TelemetryGrid.Controls)
            {
                ((TelemetryModule)control).Number = "0.00";
            }
        }

        /// <summary>
        /// The flag is set before Start so the loop's first condition check already sees true. The
        /// background flag keeps the thread from holding the process open.
        /// </summary>
        private void RunThread()
        {
            if (UI_UpdateThreadRun)
                return;
            UI_UpdateThread = new Thread(mainloop)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "Telemetry Thread"
            };
            UI_UpdateThreadRun = true;
            UI_UpdateThread.Start();
        }

        /// <summary>
        /// Only clears the flag. The loop notices it at its next check, which can be up to one
        /// sleep interval later.
        /// </summary>
        private void StopThread()
        {
            UI_UpdateThreadRun = false;
            ResetState();
        }

        /// <summary>
        /// Runs on the telemetry thread. All control access goes through Invoke, while
        /// updateRemainingTime runs on this thread after the Invoke returns.
        /// </summary>
        private void mainloop()
        {
            while (UI_UpdateThreadRun)
            {
                // While the window has no parent or is hidden, it polls once a second and touches
                // no controls.
                if (!this.IsOnDock || !Visible)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    // Set inside the invoked delegate. Invoke waits for the delegate to finish, so
                    // the value is final when it is tested below.
                    bool timeRemainIsActive = false;
                    this.Invoke(new MethodInvoker(() =>
                    {
                        // Treated as disarmed whenever there is no connection.
                        bool isArmed = MainView.GetInstance().IsConnected && MainView.MavConnection.CurrentState.IsVehicleArmed;

                        // Acts only on a change while connected. Arming clears the travelled
                        // distance, and disarming asks for the total flight time after a
                        // one-second pause on a pool thread, so the comment's later logs can
                        // arrive first.
                        if (isArmed != shownArmed && MainView.GetInstance().IsConnected)
                        {
                            shownArmed = isArmed;
                            if (isArmed)
                            {
                                MainView.MavConnection.CurrentState.distTraveled = 0;
                            }
                            else
                            {
                                _ = Task.Run(() =>
                                {
                                    Thread.Sleep(1000); //wait for other logs to come in (if any)
                                    MainView.MavConnection.GetAPTotalFlightTime();
                                });
                            }
                        }

                        // The arm field gets its caption, colour and readiness tip. The mode and
                        // VTOL fields get caution colours from the vehicle's active states,
                        // filtered by the field names "mode" and "vtol".
                        showArmedField(isArmed);
                        showFieldState(ModeStatus1, "mode");
                        showFieldState(ModeStatus2, "vtol");

                        ModeStatus1.Text = MainView.MavConnection.CurrentState.VehicleFlightMode;
                        // A vehicle reporting LOITER is shown as GUIDED while the main view's
                        // guided-mode flag is set.
                        if (MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("LOITER") && MainView.isGuidedModeSet)
                        {
                            ModeStatus1.Text = "GUIDED";
                        }
                        // VTOL states not listed here leave the label's previous text in place.
                        switch (MainView.MavConnection.CurrentState.VehicleVTOL_Status)
                        {
                            case MavVtolState.Undefined:
                                ModeStatus2.Text = "UNKNOWN";
                                break;
                            case MavVtolState.TransitionToFw:
                                ModeStatus2.Text = "TO AIRPLANE";
                                break;
                            case MavVtolState.TransitionToMc:
                                ModeStatus2.Text = "TO COPTER";
                                break;
                            case MavVtolState.Mc:
                                ModeStatus2.Text = "COPTER";
                                break;
                            case MavVtolState.Fw:
                                ModeStatus2.Text = "AIRPLANE";
                                break;
                        }

                        foreach (TelemetryModule control in TelemetryGrid.Controls)
                        {
                            // Tiles with no Tag or the "None" placeholder are skipped and keep
                            // whatever text they last had.
                            if (control.Tag == null || control.Tag.ToString().Equals("None"))
                                continue;

                            // The getter is compiled lazily, on the first pass after a tile is
                            // bound or rebound. The picker sets it to null to force this. If the
                            // tag names no existing property, setTM leaves it null and the tile is
                            // skipped on every pass.
                            if (control.ValueGetter == null)
                                setTM(control);

                            if (control.ValueGetter == null)
                                continue;

                            object value = control.ValueGetter(MainView.MavConnection.CurrentState);

                            // Substring match on the Tag. It sets the flag so the remaining-time
                            // estimate is only computed while some tile shows it.
                            if (control.Tag.ToString().Contains("missionTimeLeft"))
                            {
                                timeRemainIsActive = true;
                            }

                            // Chooses formatting by the type code recorded for the bound
                            // property's declared type in setTM.
                            switch (control.BoundTypeCode)
                            {
                                case TypeCode.Single:
                                case TypeCode.Double:
                                    // The value is converted to the user's units, then formatted
                                    // with the tile's Decimals. Example: Decimals 1 gives format
                                    // "{0:F1}", so 12.345 becomes "12.3", and a culture that
                                    // writes "12,3" is forced to a dot.
                                    value = MainView.UnitsConverter.ToDisplayUnits(control.MeasurementType, Convert.ToDouble(value));
                                    control.Number = string.Format("{0:F" + control.Decimals.ToString() + "}", value).Replace(',', '.');
                                    // Text containing "NaN" is replaced by "unknown".
                                    if (control.Number.Contains("NaN"))
                                        control.Number = "unknown";
                                    break;
                                case TypeCode.Int16:
                                case TypeCode.Int32:
                                    // "D" prints a plain integer, for example 42 as "42".
                                    control.Number = string.Format("{0:D}", value);
                                    if (control.Number.Contains("NaN"))
                                        control.Number = "unknown";
                                    break;
                                // Empty strings are shown as "N/A".
                                case TypeCode.String:
                                    control.Number = value.ToString();
                                    if (string.IsNullOrEmpty(control.Number))
                                        control.Number = "N/A";
                                    break;
                                default:
                                    control.Number = value.ToString();
                                    if (control.Number.Contains("NaN"))
                                        control.Number = "unknown";
                                    break;
                            }

                            // Appends the unit label for the tile's measurement type. It is picked
                            // from the converter's table by the current unit-system index, so a
                            // Speed tile might read "12.3 " followed by that system's speed unit.
                            control.Number = control.Number + " " + UnitsConverter.MeasurementTypeConvert[control.MeasurementType].Item1[MainView.untisTypeIndex];

                            // Prepend "≈" for an estimated AGL altitude
                            if (control.Tag.ToString() == "VehicleAltitudeAGL" && MainView.MavConnection.CurrentState.VehicleAltitudeAGLIsEstimate)
                            {
                                // The prefix is added after the unit, so an estimated altitude
                                // reads "≈ 12.3 …".
                                control.Number = "≈ " + control.Number;
                            }
                        }
                    }));

                    // Runs on the telemetry thread, after the UI update has finished.
                    if (timeRemainIsActive)
                    {
                        updateRemainingTime();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during a pass is logged and the loop carries on after the normal
                    // sleep, so one bad tile or a missing handle does not stop updates.
                    MainView.log.Error("DockTelemetry: mainloop invoke failed.", ex);
                }

                // This wait between passes sets the refresh rate. The real period is 400 ms plus
                // the time the pass took.
                Thread.Sleep(400);
            }
        }

        // Is this window docked?
        private bool IsOnDock
        {
            // Counts any parent as docked. A floating or closed window without a parent makes the
            // loop idle.
            get { return Parent != null; }
        }

        /// <summary>
        /// Chooses among four states. Armed is green "ARMED". Disarmed with no readiness report or
        /// no mode group (-1 when disconnected) is red "DISARMED". A report saying arming is
        /// allowed in the current mode group is steel-blue "DISARMED" with a ready tip. Otherwise
        /// it is red "NOT READY", with a tip listing that group's problems.
        /// </summary>
        private void showArmedField(bool armed)
        {
            string caption;
            string tip = "";
            VehicleEvents events = MainView.GetInstance().IsConnected ? MainView.MavConnection.Events : null;
            Color color;
            if (armed)
            {
                caption = "ARMED";
                color = Color.Green;
            }
            else
            {
                // Without a connection, events is null, so both the report and the mode group fall
                // back to "unknown".
                var report = events?.Report.Current;
                var modeGroup = events != null ? events.CurrentModeGroup : -1;
                if (report == null || modeGroup < 0)
                {
                    caption = "DISARMED";
                    color = Color.Red;
                }
                else if (report.CanArmIn(modeGroup))
                {
                    caption = "DISARMED";
                    color = Color.SteelBlue;
                    tip = "Ready: PX4 would arm in this mode.";
                }
                else
                {
                    caption = "NOT READY";
                    color = Color.Red;
                    // Only problems with Level 4 or lower are listed. Each becomes a "• " bullet,
                    // and identical lines are merged by Distinct.
                    tip = "PX4 would not arm in this mode:\n" +
                          string.Join("\n", report.ProblemsOf(modeGroup).Where(p => p.Level <= 4).Select(p => "• " + p.Text).Distinct()) +
                          "\n\nClick: the Preflight view in the message window.";
                }
            }
            // Properties are assigned only on change, so the label is not invalidated every 400
            // ms.
            if (isArmed_Label.Text != caption) isArmed_Label.Text = caption;
            if (isArmed_Label.BackColor != color) isArmed_Label.BackColor = color;
            setTip(isArmed_Label, tip);
        }

        // Colours a field by its active states (orange = caution, red = error) with the reasons as hover help.
        private void showFieldState(Label field, string fieldName)
        {
            // Collects the active states for this field name with Level 4 or lower. With no
            // connection the list is empty.
            VehicleEvents events = MainView.GetInstance().IsConnected ? MainView.MavConnection.Events : null;
            var active = (events?.ActiveStates().Where(s => s.Field == fieldName && s.Level <= 4) ??
                          Enumerable.Empty<VehicleEvents.ActiveState>()).ToList();
            // Example: levels {4} give DarkOrange, while levels {2, 4} have a minimum of 2 and
            // give OrangeRed. No states gives Color.Empty, which makes the label inherit its
            // parent's colour.
            Color color = active.Count == 0 ? Color.Empty : (active.Min(s => s.Level) <= 3 ? Color.OrangeRed : Color.DarkOrange);
            // A label left at Color.Empty reports its parent's BackColor. Without the second test,
            // the Empty colour would be reassigned on every pass.
            if (field.BackColor != color && !(color == Color.Empty && field.BackColor == field.Parent?.BackColor))
                field.BackColor = color;
            // One tooltip line per state, with the reason in parentheses when there is one. With
            // no states the tooltip becomes empty.
            setTip(field, string.Join("\n", active.Select(s => s.Text + (s.Reason.Length > 0 ? " (" + s.Reason + ")" : ""))));
        }

        private void setTip(Control control, string tip)
        {
            // Skips the work when the control already has this exact text. The first call for a
            // control always sets it.
            if (shownTips.TryGetValue(control, out string current) && current == tip) return;
            shownTips[control] = tip;
            fieldTips.SetToolTip(control, tip);
        }

        // Annotates each mode entry with the reason the vehicle declines it; while armed such entries are disabled.
        private void markModesNotPossible()
        {
            // Reasons are only fetched while connected. When disconnected, every entry shows its
            // plain name and is enabled.
            bool connected = MainView.GetInstance().IsConnected;
            bool armed = connected && MainView.MavConnection.CurrentState.IsVehicleArmed;
            foreach (ToolStripItem entry in ChangeModeMenu.Items)
            {
                var item = entry as ToolStripMenuItem;
                // Skips separators and any item without a mode name in its Tag.
                if (item == null || item.Tag == null) continue;
                string display = item.Tag.ToString();
                string reason = null;
                if (connected)
                {
                    // A main mode of 0 is treated as "not found", so no reason is asked for.
                    Common.GetModeByName(display.ToUpper(), out uint main, out uint sub);
                    // Packs the main mode into bits 16–23 and the sub mode into bits 24–31. For
                    // example, main 4 and sub 3 give 0x03040000.
                    if (main > 0)
                        reason = MainView.MavConnection.Events.ModeUnavailableReason(main << 16 | sub << 24);
                }
                // Long reasons are cut to 67 characters plus "...", giving 70 characters in all.
                if (reason != null && reason.Length > 70) reason = reason.Substring(0, 67) + "...";
                // Tag still holds the bare name, so repeated openings rebuild the text from
                // scratch instead of piling up suffixes.
                item.Text = reason == null ? display : display + "  -  " + (armed ? "not available" : "cannot arm") + ": " + reason;
                // An entry is disabled only when the vehicle is armed and has given a reason.
                // While disarmed it stays clickable, because the reason only concerns arming.
                item.Enabled = reason == null || !armed;
            }
        }

        /// <summary>
        /// Needs a connection. The mode comparison runs on the UI thread, and the command itself
        /// runs on a pool thread, so the menu click returns at once.
        /// </summary>
        private void changeModeMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.OkCancel);
                return;
            }

            ToolStripMenuItem item = sender as ToolStripMenuItem;
            bool isModeChanged = false;

            // Compares against the bare mode name in Tag, not the possibly annotated Text.
            if (!MainView.MavConnection.CurrentState.VehicleFlightMode.Equals(item.Tag))
            {
                isModeChanged = true;
            }

            _ = Task.Run(() =>
            {
                try
                {
                    // Only when actually switching into LOITER with a known position, the map's
                    // hold point is first moved to the vehicle's current latitude and longitude.
                    if (isModeChanged && item.Tag.ToString() == "LOITER" && MainView.MavConnection.CurrentState.HasVehiclePosition)
                    {
                        MainView._dockMap.holdLocationModify(MainView.MavConnection.CurrentState.VehicleLatitude, MainView.MavConnection.CurrentState.VehicleLongitude);
                    }

                    // Any failure here, including one from the map update above, is logged rather
                    // than shown to the user.
                    MainView.MavConnection.setFlightModeAndValidate(item.Tag.ToString());
                }
                catch (Exception ex)
                {
                    MainView.log.Error("DockTelemetry: change mode failed.", ex);
                }
            });
        }

        /// <summary>
        /// Re-adds the tiles in numeric order of their names, so the grid's child order follows
        /// tile numbers. If the comparison throws, the grid is left as it was, because clearing
        /// happens only after a successful sort.
        /// </summary>
        private void SortControlsByName()
        {
            try
            {
                List<TelemetryModule> list = TelemetryGrid.Controls.OfType<TelemetryModule>().ToList();

                list.Sort((c1, c2) =>
                {
                    string name1 = c1.Name;
                    string name2 = c2.Name;

                    // Names containing "TM" compare by the number after the first two characters.
                    // Example: TM10 minus TM9 is 1, so TM10 comes after TM9, which a plain string
                    // compare would reverse.
                    if (name1.Contains("TM") && name2.Contains("TM"))
                    {
                        name1 = name1.Remove(0, 2);
                        name2 = name2.Remove(0, 2);

                        return int.Parse(name1) - int.Parse(name2);
                    }

                    return c1.Name.CompareTo(c2.Name);
                });


                this.TelemetryGrid.Controls.Clear();
                this.TelemetryGrid.Controls.AddRange(list.ToArray());
            }
            catch (Exception ex) { MainView.log.Error("DockTelemetry: sort controls failed.", ex); }
        }

        /// <summary>
        /// Reshapes the grid to rowCount × colCount. Surplus tiles are removed from the end, the
        /// styles are rewritten, and new unbound tiles are created until the count matches. The
        /// mode strip is then reset and the tiles sorted. It is also called on every Resize with
        /// the current counts.
        /// </summary>
        private void updateTelemetryGrid(int rowCount, int colCount)
        {
            // Example: going from 3×3 to 2×4 gives 8 fields, so the last tile in child order is
            // removed.
            int fieldCount = colCount * rowCount;

            // remove extra fields
            while (TelemetryGrid.Controls.Count > fieldCount)
            {
                TelemetryGrid.Controls.RemoveAt(TelemetryGrid.Controls.Count - 1);
            }


            TelemetryGrid.RowCount = rowCount;
            TelemetryGrid.ColumnCount = colCount;
            // Integer division: 3 columns give 33 each. Percent widths are shared out in
            // proportion, so equal values still give equal columns.
            int columnPercentage = (100 / TelemetryGrid.ColumnCount);

            TelemetryGrid.Height = (TelemetryGrid.Width / TelemetryGrid.ColumnCount) * TelemetryGrid.RowCount;

            // update columns
            for (int i = 0; i < TelemetryGrid.ColumnCount; i++)
            {
                // Missing styles are added. Any styles beyond the new count are kept, but only the
                // first ColumnCount are set here.
                if (TelemetryGrid.ColumnStyles.Count <= i)
                {
                    TelemetryGrid.ColumnStyles.Add(new ColumnStyle());
                }

                TelemetryGrid.ColumnStyles[i].SizeType = SizeType.Percent;
                TelemetryGrid.ColumnStyles[i].Width = columnPercentage;
            }

            // update rows
            for (int i = 0; i < TelemetryGrid.RowCount; i++)
            {
                if (TelemetryGrid.RowStyles.Count <= i)
                {
                    TelemetryGrid.RowStyles.Add(new RowStyle());
                }

                // Every row has a fixed height of 65 pixels, matching the final height set below.
                TelemetryGrid.RowStyles[i].SizeType = SizeType.Absolute;
                TelemetryGrid.RowStyles[i].Height = 65;
            }

            // add new fields
            while (fieldCount != TelemetryGrid.Controls.Count)
            {
                // A new tile is named after the count plus one. Since extras are removed from the
                // sorted end, the numbering stays contiguous, for example TM10 after TM9.
                TelemetryModule telemetryControl = new TelemetryModule("")
                {
                    Name = "TM" + (TelemetryGrid.Controls.Count + 1).ToString(),
                    Dock = DockStyle.Fill,
                    Number = "0.00",
                    Description = "None",
                    Decimals = 2,
                    Tag = "None",
                    BorderStyle = BorderStyle.FixedSingle,
                    MeasurementType = MeasurementType.None,
                };

                // New tiles are bound to nothing ("None") and only become useful through the
                // double-click picker.
                telemetryControl.Value.DoubleClick += TM_DoubleClick;
                telemetryControl.Caption.DoubleClick += TM_DoubleClick;

                TelemetryGrid.Controls.Add(telemetryControl);

                telemetryControl.GetFontSize();
            }

            // The grid's height follows its row count. Example: 4 rows give 260 pixels.
            TelemetryGrid.Height = TelemetryGrid.RowCount * 65;
            // The mode strip always has three columns: mode, arm state and VTOL state.
            UpdateModeStatusGrid(3);
            SortControlsByName();

        }

        //updates the column widths of the mode status panel
        private void UpdateModeStatusGrid(int colCount)
        {
            this.ModeStatusGrid.ColumnCount = colCount;
            int widthPercentage = (100 / this.ModeStatusGrid.ColumnCount);

            // column weighting for widget in main view default dock position size
            float chdf = 5;

            // update columns
            for (int i = 0; i < this.ModeStatusGrid.ColumnCount; i++)
            {
                if (this.ModeStatusGrid.ColumnStyles.Count <= i)
                {
                    this.ModeStatusGrid.ColumnStyles.Add(new ColumnStyle());
                }

                this.ModeStatusGrid.ColumnStyles[i].SizeType = SizeType.Percent;

                if (i == 1)
                {
                    this.ModeStatusGrid.ColumnStyles[i].Width = widthPercentage - chdf;
                }
                else
                {
                    this.ModeStatusGrid.ColumnStyles[i].Width = widthPercentage + chdf / 2;
                }

            }
        }

        /// <summary>
        /// Asks for columns, then rows. Cancelling either dialog leaves the layout and settings
        /// untouched. The new counts are saved only after the grid has been rebuilt, and the
        /// constructor reads them back on the next start.
        /// </summary>
        private void changeColumnRowCountToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int rows = TelemetryGrid.RowCount;
            int cols = TelemetryGrid.ColumnCount;

            ValueInputDialog inputBoxCols = new ValueInputDialog("Enter columns count:", cols.ToString(), 1, float.MaxValue, true, false, "Confirm", "Cancel");

            if (inputBoxCols.Result == DialogResult.OK)
                cols = int.Parse(inputBoxCols.Value);
            else
                return;

            ValueInputDialog inputBoxRows = new ValueInputDialog("Enter rows count:", rows.ToString(), 1, float.MaxValue, true, false, "Confirm", "Cancel");

            if (inputBoxRows.Result == DialogResult.OK)
                rows = int.Parse(inputBoxRows.Value);
            else
                return;

            updateTelemetryGrid(rows, cols);
            Settings.Instance["TelemetryViewRows"] = TelemetryGrid.RowCount.ToString();
            Settings.Instance["TelemetryViewCols"] = TelemetryGrid.ColumnCount.ToString();
        }

        /// <summary>
        /// The sender is a tile's Value or Caption label, so its parent is the tile to rebind. A
        /// fixed-border, auto-sizing form is built with one checkbox per displayable state property
        /// and shown modally. The checkbox handler rebinds the tile and closes the form.
        /// </summary>
        private void TM_DoubleClick(object sender, EventArgs e)
        {
            TelemetryModule parentControl = (TelemetryModule)((Label)sender).Parent;
            Form frm = new Form()
            {
                Name = "select",
                Width = 50,
                Height = 50,
                Text = "Display this",
                AutoSize = true,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                AutoScroll = true,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                BackColor = DarkUI.Config.Colors.GreyBackground,
                ForeColor = DarkUI.Config.Colors.LightText
            };

            // A fresh state object is only used to learn each property's runtime type. Properties
            // that are null on a new instance are left out.
            object type = new MAVCurrentState();
            Type myType = type.GetType();
            int maxWidth = 0;
            List<String> _list = new List<string>();

            foreach (PropertyInfo prop in myType.GetProperties())
            {
                object value = prop.GetValue(type, null);

                // Only include primitive. . . 
                if (value == null)
                    continue;

                // Only Single, Double, Int32, UInt16 and String values are offered.
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                if (!((typeCode == TypeCode.Single) || (typeCode == TypeCode.Double) || (typeCode == TypeCode.Int32) || (typeCode == TypeCode.UInt16) || (typeCode == TypeCode.String)))
                    continue;

                // Column width is measured from raw property names, plus 15 pixels of slack added
                // below.
                maxWidth = Math.Max(maxWidth, TextRenderer.MeasureText(prop.Name, frm.Font).Width);
                String name = GetNameAndUnit(prop.Name);

                // A property is listed only if GetNameAndUnit changes its name, which happens when
                // it carries a display attribute.
                if (name != prop.Name)
                {
                    _list.Add(prop.Name);
                }
            }

            maxWidth += 15;
            _list.Sort();

            // Five columns, with enough rows to hold every entry. Example: 23 entries give 23 / 5
            // = 4, plus 1 for the remainder, so 5 rows.
            int n_cols = 5;
            int m_rows = _list.Count / n_cols + (_list.Count % n_cols != 0 ? 1 : 0);
            int rowHeight = 20;

            // Maps each index in _list to its display text and then orders by that text. The boxes
            // appear alphabetically by caption, while the key still leads back to the property
            // name.
            var list2 = new Dictionary<int, string>();
            for (int i = 0; i < _list.Count; i++)
            {
                list2.Add(i, GetNameAndUnit(_list[i]));
            }

            list2 = list2.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

            for (int i = 0; i < _list.Count; i++)
            {
                string value = list2.Values.ToArray()[i];
                int key = list2.Keys.ToArray()[i];

                // Boxes fill column by column. Example: with 5 rows, box 7 goes to column 7 / 5 =
                // 1 and row 7 % 5 = 2. The Tag carries the tile being edited.
                CheckBox chk_box = new CheckBox()
                {
                    Checked = ((parentControl.Tag != null) && parentControl.Tag.ToString() == _list[key]),
                    Text = value,
                    Name = _list[key],
                    Tag = parentControl,
                    Location = new Point(5 + (i / m_rows * (maxWidth + 5)), (2 + (i % m_rows) * rowHeight)),
                    Size = new Size(maxWidth, rowHeight),
                };
                // The handler is attached only after Checked has been set, so marking the current
                // binding does not trigger a rebind.
                chk_box.CheckedChanged += chk_box_quickview_CheckedChanged;

                if (chk_box.Checked)
                {
                    chk_box.BackColor = Color.Green;
                }

                frm.Controls.Add(chk_box);
            }

            // Blocks until the user closes the form or checks a box, which closes it.
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Binds a tile to the state property named by its Tag. It records the property and its
        /// type code, and compiles obj =&gt; (object)((DeclaringType)obj).Property so each pass
        /// reads the value without reflective invoke. It returns without binding if there is no
        /// Tag, no connection, or no such property.
        /// </summary>
        private void setTM(TelemetryModule tm)
        {
            if (tm.Tag == null)
            {
                Console.WriteLine("setTM: tm.Tag == null");
                return;
            }

            if (MainView.MavConnection == null)
                return;

            // Looks the property up on the runtime type of the connection's state object, so the
            // name must match exactly.
            PropertyInfo prop = MainView.MavConnection.CurrentState.GetType().GetProperty(tm.Tag.ToString());

            if (prop == null)
            {
                Console.WriteLine(string.Format("setTM: tm.Tag {0} property == null", tm.Tag));
                return;
            }

            tm.BoundProperty = prop;
            // Uses the declared property type, so mainloop's formatting switch does not depend on
            // the value's boxed type.
            tm.BoundTypeCode = Type.GetTypeCode(prop.PropertyType);

            var sourceType = typeof(object);
            var param = Expression.Parameter(sourceType, "obj");

            if (prop.DeclaringType == null)
                throw new InvalidOperationException("Property has no declaring type.");

            // Value-type properties are boxed by the final Convert to object.
            var expr =
            Expression.Lambda<Func<object, object>>(
                Expression.Convert(
                        Expression.Property(
                            Expression.Convert(param, prop.DeclaringType), prop),
                        typeof(object)),
            param);

            var func = expr.Compile();
            tm.ValueGetter = func;
        }

        /// <summary>
        /// Only checking a box does anything; unchecking is ignored. The rebinding and the mainloop
        /// pass both run on the UI thread, so a pass cannot see a half-updated tile.
        /// </summary>
        private void chk_box_quickview_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            // The getter is cleared first so the next pass compiles one for the new property. The
            // tile's Name becomes the settings key and the property name its value, as the
            // constructor expects.
            if (chk.Checked)
            {
                ((TelemetryModule)chk.Tag).ValueGetter = null;

                Settings.Instance[((TelemetryModule)chk.Tag).Name] = chk.Name;

                String name = chk.Name;

                ((TelemetryModule)chk.Tag).Tag = name;

                GetTresholds(name, out float min, out float max);

                ((TelemetryModule)chk.Tag).TresholdMin = min;
                ((TelemetryModule)chk.Tag).TresholdMax = max;

                GetDecimalPlaces(name, out int decimales);

                ((TelemetryModule)chk.Tag).Decimals = decimales;

                GetMeasurementType(name, out MeasurementType measurementType);

                ((TelemetryModule)chk.Tag).MeasurementType = measurementType;

                // The caption includes the unit in force at this moment. A later change of units
                // only shows up after the tile is rebound or the program restarts.
                name = GetNameAndUnit(name);

                ((TelemetryModule)chk.Tag).Description = name;
                ((Form)chk.Parent).Close();
            }
        }

        /// <summary>
        /// Rebuilds with unchanged counts, which also resets the mode strip widths and re-sorts the
        /// tiles.
        /// </summary>
        private void DockTelemetry_Resize(object sender, EventArgs e)
        {
            updateTelemetryGrid(TelemetryGrid.RowCount, TelemetryGrid.ColumnCount);
        }

        /// <summary>
        /// Yields NaN for both limits when the property is unknown or has no attribute. The first
        /// custom attribute is read as a DisplayTextAttribute; if the cast fails, the error is
        /// logged and NaN stays.
        /// </summary>
        private void GetTresholds(string name, out float tresholdMin, out float tresholdMax)
        {
            tresholdMin = float.NaN;
            tresholdMax = float.NaN;

            try
            {
                PropertyInfo prop = typeof(MAVCurrentState).GetProperty(name);

                if (prop != null)
                {
                    object[] customAttributes = prop.GetCustomAttributes(false);
                    if (customAttributes.Length > 0)
                    {
                        tresholdMin = ((DisplayTextAttribute)customAttributes[0]).TresholdMin;
                        tresholdMax = ((DisplayTextAttribute)customAttributes[0]).TresholdMax;
                    }
                }
            }
            catch (Exception ex) { MainView.log.Error("DockTelemetry: get tresholds failed.", ex); }
        }

        /// <summary>
        /// Returns the attribute's display text. For Altitude, Distance, Speed and Temperature, it
        /// appends the current unit in parentheses. Example: text "Ground Speed" on a Speed
        /// property gives "Ground Speed (" plus the speed unit plus ")". An unknown property name
        /// is returned unchanged, which TM_DoubleClick relies on to filter its list.
        /// </summary>
        private string GetNameAndUnit(string name)
        {
            string ret = name;
            try
            {
                PropertyInfo prop = typeof(MAVCurrentState).GetProperty(name);

                if (prop != null)
                {
                    object[] customAttributes = prop.GetCustomAttributes(false);

                    if (customAttributes.Length > 0)
                    {
                        ret = ((DisplayTextAttribute)customAttributes[0]).Text;

                        switch (((DisplayTextAttribute)customAttributes[0]).MeasurementType)
                        {
                            case MeasurementType.Altitude:
                                ret += " (" + MainView.UnitsConverter.GetAltitudeUnits + ")";
                                break;
                            case MeasurementType.Distance:
                                ret += " (" + MainView.UnitsConverter.GetDistanceUnits + ")";
                                break;
                            case MeasurementType.Speed:
                                ret += " (" + MainView.UnitsConverter.GetSpeedUnits + ")";
                                break;
                            case MeasurementType.Temperature:
                                ret += " (" + MainView.UnitsConverter.GetTemperatureUnits + ")";
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { MainView.log.Error("DockTelemetry: get name and unit failed.", ex); }
            return ret;
        }

        /// <summary>
        /// Falls back to 2 decimals when the property has no attribute, matching the Decimals given
        /// to new tiles.
        /// </summary>
        private void GetDecimalPlaces(string name, out int decimals)
        {
            decimals = 2;

            try
            {
                PropertyInfo prop = typeof(MAVCurrentState).GetProperty(name);

                if (prop != null)
                {
                    object[] customAttributes = prop.GetCustomAttributes(false);
                    if (customAttributes.Length > 0)
                    {
                        decimals = ((DisplayTextAttribute)customAttributes[0]).Decimals;
                    }
                }
            }
            catch (Exception ex) { MainView.log.Error("DockTelemetry: get name and unit failed.", ex); }
        }

        /// <summary>
        /// Falls back to None when no attribute is found.
        /// </summary>
        private void GetMeasurementType(string name, out MeasurementType measurementType)
        {
            measurementType = MeasurementType.None;

            try
            {
                PropertyInfo prop = typeof(MAVCurrentState).GetProperty(name);

                if (prop != null)
                {
                    object[] customAttributes = prop.GetCustomAttributes(false);

                    if (customAttributes.Length > 0)
                    {
                        measurementType = ((DisplayTextAttribute)customAttributes[0]).MeasurementType;
                    }
                }
            }
            catch (Exception ex) { MainView.log.Error("DockTelemetry: get name and unit failed.", ex); }
        }

        /// <summary>
        /// Estimates the time left in the mission from the remaining route length and the ground
        /// speed, and stores it in missionTimeLeft for the tile that shows it. It does nothing
        /// while disconnected or disarmed.
        /// </summary>
        private void updateRemainingTime()
        {
            if (!MainView.GetInstance().IsConnected)
                return;

            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                // The current leg starts one before the next waypoint. When it changes, the
                // remaining route length from that point is recomputed on a pool thread.
                if (MainView.MavConnection.CurrentState.NextWaypoint - 1 != currentNavPoint)
                {
                    currentNavPoint = MainView.MavConnection.CurrentState.NextWaypoint - 1;
                    _ = Task.Run(() =>
                    {
                        remainingDistance = MainView.Mission.GetMissionDistance(currentNavPoint, -1);
                    });
                }

                // The estimate is refreshed at most once a second, even though the loop runs every
                // 400 ms.
                if (DateTime.Now >= lastUpdate.AddSeconds(1))
                {
                    float distToFirst = 0;
                    // The distance to the leg's waypoint is added only when the index is inside
                    // the mission. Otherwise it counts as 0.
                    if (currentNavPoint >= 0 && currentNavPoint < MainView.Mission.WaypointCount)
                    {
                        distToFirst = (float)MainView.Mission.GetWaypoint(currentNavPoint).Waypoint.toLatLonAlt().GetDistance(MainView.MavConnection.CurrentState.VehiclePosition);
                    }

                    // At 3 or less the last estimate is kept, which avoids huge or infinite times
                    // while hovering or stopped.
                    if (MainView.MavConnection.CurrentState.VehicleGroundSpeed > 3)
                    {
                        // Example: a remaining route of 1200 plus 300 to the waypoint, at 15
                        // ground speed, gives 100, floored into missionTimeLeft.
                        float time = (remainingDistance + distToFirst) / MainView.MavConnection.CurrentState.VehicleGroundSpeed;
                        MainView.MavConnection.CurrentState.missionTimeLeft = (int)Math.Floor(time);
                    }

                    lastUpdate = DateTime.Now;
                }
            }
        }

        private void multirotorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.OkCancel);
                return;
            }
            // Requests the multicopter state. The answer arrives through the callback in
            // requestVtolTransition.
            requestVtolTransition(MavVtolState.Mc, "COPTER");
        }

        // Sends the VTOL transition command and reports the vehicle's answer.
        private void requestVtolTransition(MavVtolState target, string name)
        {
            // Runs on a pool thread so waiting for the vehicle's answer does not block the menu.
            _ = Task.Run(() =>
            {
                try
                {
                    MainView.MavConnection.DoCommand(MavCmd.DoVtolTransition, (int)target, 0, 0, 0, 0, 0, 0,
                        3, result =>
                        {
                            // Failed is reported as "no answer" and Accepted as accepted. Any
                            // other result is shown by name as a refusal.
                            string text = result == MavResult.Failed
                                ? "VTOL transition to " + name + ": no answer from the UAV"
                                : result == MavResult.Accepted
                                    ? "VTOL transition to " + name + " accepted"
                                    : $"VTOL transition to {name} refused by the UAV ({result})";
                            // Results other than Accepted are logged as warnings and also flashed
                            // on the map, when the map exists.
                            MessageColorManager.AddMessage(text, "GCS", result == MavResult.Accepted ? "" : "Warning", "DockMessages", false);
                            if (result != MavResult.Accepted)
                                MainView._dockMap?.FlashMessage(text, 5, Color.Orange);
                        }, false);
                }
                catch
                {
                    // Anything thrown by DoCommand produces this generic message; the exception
                    // itself is not logged.
                    MessageColorManager.AddMessage("Change VTOL mode command failed", "GCS", "", "DockMessages", false);
                }
            });
        }

        /// <summary>
        /// Requests the fixed-wing state, using the same command path as the copter entry.
        /// </summary>
        private void fixedWingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.OkCancel);
                return;
            }
            requestVtolTransition(MavVtolState.Fw, "AIRPLANE");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: nine tiles, with TM1 and TM4 created already bound to
        /// property names, the mode strip, and the context menus. The constructor's
        /// updateTelemetryGrid call replaces these grid styles. The Resize handler is attached
        /// last, once the sizes are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.TelemetryGrid = new TableLayoutPanel();
            this.darkContextMenu1 = new DarkContextMenu();
            this.changeColumnRowCountToolStripMenuItem = new ToolStripMenuItem();
            this.TM9 = new TelemetryModule("");
            this.TM8 = new TelemetryModule("");
            this.TM7 = new TelemetryModule("");
            this.TM6 = new TelemetryModule("");
            this.TM5 = new TelemetryModule("");
            this.TM4 = new TelemetryModule("VehicleBatteryCurrent");
            this.TM3 = new TelemetryModule("");
            this.TM2 = new TelemetryModule("");
            this.TM1 = new TelemetryModule("VehicleGroundSpeed");
            this.ModeStatusGrid = new TableLayoutPanel();
            this.isArmed_Label = new Label();
            this.ModeStatus2 = new Label();
            this.ModeStatus1 = new Label();
            this.ChangeModeMenu = new DarkContextMenu();
            this.ChangeVTOL_Mode = new DarkContextMenu();
            this.multirotorToolStripMenuItem = new ToolStripMenuItem();
            this.fixedWingToolStripMenuItem = new ToolStripMenuItem();
            this.TelemetryGrid.SuspendLayout();
            this.darkContextMenu1.SuspendLayout();
            this.ModeStatusGrid.SuspendLayout();
            this.ChangeVTOL_Mode.SuspendLayout();
            this.SuspendLayout();
            // 
            // TelemetryGrid
            // 
            this.TelemetryGrid.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.TelemetryGrid.ColumnCount = 3;
            this.TelemetryGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TelemetryGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TelemetryGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 96F));
            this.TelemetryGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 94F));
            this.TelemetryGrid.ContextMenuStrip = this.darkContextMenu1;
            this.TelemetryGrid.Controls.Add(this.TM9, 0, 2);
            this.TelemetryGrid.Controls.Add(this.TM8, 3, 1);
            this.TelemetryGrid.Controls.Add(this.TM7, 2, 1);
            this.TelemetryGrid.Controls.Add(this.TM6, 1, 1);
            this.TelemetryGrid.Controls.Add(this.TM5, 0, 1);
            this.TelemetryGrid.Controls.Add(this.TM4, 3, 0);
            this.TelemetryGrid.Controls.Add(this.TM3, 2, 0);
            this.TelemetryGrid.Controls.Add(this.TM2, 1, 0);
            this.TelemetryGrid.Controls.Add(this.TM1, 0, 0);
            this.TelemetryGrid.Dock = DockStyle.Top;
            this.TelemetryGrid.Location = new Point(0, 50);
            this.TelemetryGrid.Name = "TelemetryGrid";
            this.TelemetryGrid.RowCount = 3;
            this.TelemetryGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 53.57143F));
            this.TelemetryGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 46.42857F));
            this.TelemetryGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 65F));
            this.TelemetryGrid.Size = new Size(306, 217);
            this.TelemetryGrid.TabIndex = 17;
            // 
            // darkContextMenu1
            // 
            this.darkContextMenu1.BackColor = Color.FromArgb(60, 63, 65);
            this.darkContextMenu1.ForeColor = Color.FromArgb(220, 220, 220);
            this.darkContextMenu1.Items.AddRange(new ToolStripItem[] {
            this.changeColumnRowCountToolStripMenuItem});
            this.darkContextMenu1.Name = "darkContextMenu1";
            this.darkContextMenu1.Size = new Size(226, 26);
            // 
            // changeColumnRowCountToolStripMenuItem
            // 
            this.changeColumnRowCountToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            this.changeColumnRowCountToolStripMenuItem.Name = "changeColumnRowCountToolStripMenuItem";
            this.changeColumnRowCountToolStripMenuItem.Size = new Size(225, 22);
            this.changeColumnRowCountToolStripMenuItem.Text = "Change Column/Row Count";
            this.changeColumnRowCountToolStripMenuItem.Click += new EventHandler(this.changeColumnRowCountToolStripMenuItem_Click);
            // 
            // TM9
            // 
            this.TM9.BorderStyle = BorderStyle.FixedSingle;
            this.TM9.Dock = DockStyle.Fill;
            this.TM9.Location = new Point(211, 152);
            this.TM9.Margin = new Padding(1);
            this.TM9.Name = "TM9";
            this.TM9.Number = "N/A";
            this.TM9.Padding = new Padding(2, 2, 2, 2);
            this.TM9.Size = new Size(94, 64);
            this.TM9.TabIndex = 8;
            // 
            // TM8
            // 
            this.TM8.BorderStyle = BorderStyle.FixedSingle;
            this.TM8.Dock = DockStyle.Fill;
            this.TM8.Location = new Point(106, 152);
            this.TM8.Margin = new Padding(1);
            this.TM8.Name = "TM8";
            this.TM8.Number = "N/A";
            this.TM8.Padding = new Padding(2, 2, 2, 2);
            this.TM8.Size = new Size(103, 64);
            this.TM8.TabIndex = 7;
            // 
            // TM7
            // 
            this.TM7.BorderStyle = BorderStyle.FixedSingle;
            this.TM7.Dock = DockStyle.Fill;
            this.TM7.Location = new Point(1, 152);
            this.TM7.Margin = new Padding(1);
            this.TM7.Name = "TM7";
            this.TM7.Number = "N/A";
            this.TM7.Padding = new Padding(2, 2, 2, 2);
            this.TM7.Size = new Size(103, 64);
            this.TM7.TabIndex = 6;
            // 
            // TM6
            // 
            this.TM6.BorderStyle = BorderStyle.FixedSingle;
            this.TM6.Dock = DockStyle.Fill;
            this.TM6.Location = new Point(211, 82);
            this.TM6.Margin = new Padding(1);
            this.TM6.Name = "TM6";
            this.TM6.Number = "N/A";
            this.TM6.Padding = new Padding(2, 2, 2, 2);
            this.TM6.Size = new Size(94, 68);
            this.TM6.TabIndex = 5;
            // 
            // TM5
            // 
            this.TM5.BorderStyle = BorderStyle.FixedSingle;
            this.TM5.Dock = DockStyle.Fill;
            this.TM5.Location = new Point(106, 82);
            this.TM5.Margin = new Padding(1);
            this.TM5.Name = "TM5";
            this.TM5.Number = "N/A";
            this.TM5.Padding = new Padding(2, 2, 2, 2);
            this.TM5.Size = new Size(103, 68);
            this.TM5.TabIndex = 4;
            // 
            // TM4
            // 
            this.TM4.BorderStyle = BorderStyle.FixedSingle;
            this.TM4.Dock = DockStyle.Fill;
            this.TM4.Location = new Point(1, 82);
            this.TM4.Margin = new Padding(1);
            this.TM4.Name = "TM4";
            this.TM4.Number = "N/A";
            this.TM4.Padding = new Padding(2, 2, 2, 2);
            this.TM4.Size = new Size(103, 68);
            this.TM4.TabIndex = 3;
            // 
            // TM3
            // 
            this.TM3.BorderStyle = BorderStyle.FixedSingle;
            this.TM3.Dock = DockStyle.Fill;
            this.TM3.Location = new Point(211, 1);
            this.TM3.Margin = new Padding(1);
            this.TM3.Name = "TM3";
            this.TM3.Number = "N/A";
            this.TM3.Padding = new Padding(2, 2, 2, 2);
            this.TM3.Size = new Size(94, 79);
            this.TM3.TabIndex = 2;
            // 
            // TM2
            // 
            this.TM2.BorderStyle = BorderStyle.FixedSingle;
            this.TM2.Dock = DockStyle.Fill;
            this.TM2.Location = new Point(106, 1);
            this.TM2.Margin = new Padding(1);
            this.TM2.Name = "TM2";
            this.TM2.Number = "N/A";
            this.TM2.Padding = new Padding(2, 2, 2, 2);
            this.TM2.Size = new Size(103, 79);
            this.TM2.TabIndex = 1;
            // 
            // TM1
            // 
            this.TM1.BorderStyle = BorderStyle.FixedSingle;
            this.TM1.Dock = DockStyle.Fill;
            this.TM1.Location = new Point(1, 1);
            this.TM1.Margin = new Padding(1);
            this.TM1.Name = "TM1";
            this.TM1.Number = "N/A";
            this.TM1.Padding = new Padding(2, 2, 2, 2);
            this.TM1.Size = new Size(103, 79);
            this.TM1.TabIndex = 0;
            // 
            // ModeStatusGrid
            // 
            this.ModeStatusGrid.ColumnCount = 3;
            this.ModeStatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 41.5F));
            this.ModeStatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58.5F));
            this.ModeStatusGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90F));
            this.ModeStatusGrid.Controls.Add(this.isArmed_Label, 1, 0);
            this.ModeStatusGrid.Controls.Add(this.ModeStatus2, 2, 0);
            this.ModeStatusGrid.Controls.Add(this.ModeStatus1, 0, 0);
            this.ModeStatusGrid.Dock = DockStyle.Top;
            this.ModeStatusGrid.Location = new Point(0, 20);
            this.ModeStatusGrid.Name = "ModeStatusGrid";
            this.ModeStatusGrid.RowCount = 1;
            this.ModeStatusGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.ModeStatusGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.ModeStatusGrid.Size = new Size(306, 30);
            this.ModeStatusGrid.TabIndex = 20;
            // 
            // isArmed_Label
            // 
            this.isArmed_Label.BorderStyle = BorderStyle.FixedSingle;
            this.isArmed_Label.Dock = DockStyle.Fill;
            this.isArmed_Label.Font = new Font("Calibri", 11F, FontStyle.Bold);
            this.isArmed_Label.Location = new Point(90, 1);
            this.isArmed_Label.Margin = new Padding(1);
            this.isArmed_Label.Name = "isArmed_Label";
            this.isArmed_Label.Padding = new Padding(2, 2, 2, 2);
            this.isArmed_Label.Size = new Size(124, 28);
            this.isArmed_Label.TabIndex = 8;
            this.isArmed_Label.Text = "DISARMED";
            this.isArmed_Label.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ModeStatus2
            // 
            this.ModeStatus2.AutoSize = true;
            this.ModeStatus2.BorderStyle = BorderStyle.FixedSingle;
            this.ModeStatus2.Dock = DockStyle.Fill;
            this.ModeStatus2.Font = new Font("Calibri", 11F, FontStyle.Bold);
            this.ModeStatus2.Location = new Point(216, 1);
            this.ModeStatus2.Margin = new Padding(1);
            this.ModeStatus2.Name = "ModeStatus2";
            this.ModeStatus2.Padding = new Padding(2, 2, 2, 2);
            this.ModeStatus2.Size = new Size(89, 28);
            this.ModeStatus2.TabIndex = 2;
            this.ModeStatus2.Text = "MODE";
            this.ModeStatus2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ModeStatus1
            // 
            this.ModeStatus1.AutoSize = true;
            this.ModeStatus1.BorderStyle = BorderStyle.FixedSingle;
            this.ModeStatus1.Dock = DockStyle.Fill;
            this.ModeStatus1.Font = new Font("Calibri", 11F, FontStyle.Bold);
            this.ModeStatus1.Location = new Point(1, 1);
            this.ModeStatus1.Margin = new Padding(1);
            this.ModeStatus1.Name = "ModeStatus1";
            this.ModeStatus1.Padding = new Padding(2);
            this.ModeStatus1.Size = new Size(87, 28);
            this.ModeStatus1.TabIndex = 0;
            this.ModeStatus1.Text = "MODE";
            this.ModeStatus1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ChangeModeMenu
            // 
            this.ChangeModeMenu.BackColor = Color.FromArgb(60, 63, 65);
            this.ChangeModeMenu.ForeColor = Color.FromArgb(220, 220, 220);
            this.ChangeModeMenu.Name = "ChangeModeMenu";
            this.ChangeModeMenu.Size = new Size(61, 4);
            // 
            // ChangeVTOL_Mode
            // 
            this.ChangeVTOL_Mode.BackColor = Color.FromArgb(60, 63, 65);
            this.ChangeVTOL_Mode.ForeColor = Color.FromArgb(220, 220, 220);
            this.ChangeVTOL_Mode.Items.AddRange(new ToolStripItem[] {
            this.multirotorToolStripMenuItem,
            this.fixedWingToolStripMenuItem});
            this.ChangeVTOL_Mode.Name = "ChangeVTOL_Mode";
            this.ChangeVTOL_Mode.Size = new Size(129, 48);
            // 
            // multirotorToolStripMenuItem
            // 
            this.multirotorToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            this.multirotorToolStripMenuItem.Name = "multirotorToolStripMenuItem";
            this.multirotorToolStripMenuItem.Size = new Size(128, 22);
            this.multirotorToolStripMenuItem.Text = "COPTER";
            this.multirotorToolStripMenuItem.Click += new EventHandler(this.multirotorToolStripMenuItem_Click);
            // 
            // fixedWingToolStripMenuItem
            // 
            this.fixedWingToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            this.fixedWingToolStripMenuItem.Name = "fixedWingToolStripMenuItem";
            this.fixedWingToolStripMenuItem.Size = new Size(128, 22);
            this.fixedWingToolStripMenuItem.Text = "AIRPLANE";
            this.fixedWingToolStripMenuItem.Click += new EventHandler(this.fixedWingToolStripMenuItem_Click);
            // 
            // DockTelemetry
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.FromArgb(60, 63, 65);
            this.Controls.Add(this.TelemetryGrid);
            this.Controls.Add(this.ModeStatusGrid);
            this.DefaultDockArea = DarkDockArea.Left;
            this.DockText = "Telemetry";
            this.Name = "DockTelemetry";
            this.SerializationKey = "DockTelemetry";
            this.Size = new Size(306, 296);
            this.Tag = "Telemetry";
            this.Resize += new EventHandler(this.DockTelemetry_Resize);
            this.TelemetryGrid.ResumeLayout(false);
            this.darkContextMenu1.ResumeLayout(false);
            this.ModeStatusGrid.ResumeLayout(false);
            this.ModeStatusGrid.PerformLayout();
            this.ChangeVTOL_Mode.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
