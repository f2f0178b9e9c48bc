/*
 * Shows the vehicle's battery, RC-loss, telemetry-loss, geofence, return-home and cruise-airspeed
 * parameters in a docked form, and writes edited values back through MainView.MavConnection. When
 * the window handle is created, it waits briefly for pending parameter reads, then wires the
 * radio-button handlers, fills every field from MainView.MavConnection.ParamList and attaches the
 * tooltips, in that order. Values come in through UpdateUI, which turns battery fractions into
 * percentages and rounds distances. They go out through BTN_Apply_Click, which checks each text
 * box with ValidateFields and converts back before calling SetParam. ValidateFields and the Apply
 * handler share the allTestsPassed flag, which decides whether the form closes after a write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using DarkUI.Forms;
using DarkUI.Docking;
using DarkUI.Controls;
using System.Globalization;
using System.Text.RegularExpressions;

using torsaFen.Properties;
using System.Threading;
using Translate;
using torsaFen.SeldaTra;

namespace torsaFen.Forms
{
    class SafetyConfig : DarkDocument
    {
        /// <summary>
        /// Static table keyed by the parameter names this form reads in UpdateUI and writes in
        /// BTN_Apply_Click, each starting with a false flag. Because it is static, every
        /// SafetyConfig instance sees the same dictionary.
        /// </summary>
        public static Dictionary<string, bool> paramsStack = new Dictionary<string, bool>
        {
            {"COM_LOW_BAT_ACT", false},
            {"BAT_LOW_THR", false},
            {"BAT_CRIT_THR", false},
            {"BAT_EMERGEN_THR", false},

            {"NAV_RCL_ACT", false},
            {"COM_RC_LOSS_T", false},

            {"NAV_DLL_ACT", false},
            {"COM_DL_LOSS_T", false},

            {"GF_ACTION", false},
            {"GF_MAX_HOR_DIST", false},
            {"GF_MAX_VER_DIST", false},

            {"RTL_RETURN_ALT", false},
            {"RTL_TYPE", false},
            {"RTL_DESCEND_ALT", false},

            {"FW_AIRSPD_TRIM", false},
        };

        /// <summary>
        /// Set to true only by the Close button handler just before the form closes.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// Shared pass/fail flag for one Apply. BTN_Apply_Click resets it to true. Any field that
        /// ValidateFields rejects, or any exception during the writes, sets it to false, and the
        /// form then stays open.
        /// </summary>
        private bool allTestsPassed = true;

        /// <summary>
        /// InitializeComponent must run first so that every control exists before the HandleCreated
        /// handler reads or wires them.
        /// </summary>
        public SafetyConfig()
        {
            InitializeComponent();

            // Loading is deferred to HandleCreated so the controls have window handles before
            // their text, visibility and tooltips are set.
            HandleCreated += (s, e) =>
             {
                 // HookEvents runs before UpdateUI so that the radio buttons UpdateUI checks
                 // already drive the battery field layout and the enabled state of the timeout
                 // boxes.
                 if (RequestSafetyParams())
                 {
                     // Handlers are attached only on this path, so when the connection is missing
                     // the radio buttons change nothing else on the form.
                     HookEvents();
                     UpdateUI();
                     SetTooltips();
                 }
                 else
                 {
                     // Only a missing connection reaches this branch. The form then keeps its
                     // designer defaults and gets no tooltips.
                     MessageColorManager.AddMessage("Not all safety parameters received.", "GCS", "Warning", "DockMessages", false);
                 }
             };
        }

        /// <summary>
        /// Polls the connection's pending-read list every 10 ms for up to MAX_TRY rounds, so it
        /// waits at most about 100 × 10 ms = 1 s. It returns false only when MainView.MavConnection
        /// is null. Otherwise it returns true after the loop ends.
        /// </summary>
        bool RequestSafetyParams()
        {
            // Wait until there are no more parameters to read.
            // The wait may only be a couple of ms.

            if (MainView.MavConnection == null)
                return false;

            // Together with the 10 ms sleep this caps the wait. It blocks the calling thread,
            // which here is the thread that raised HandleCreated.
            const int MAX_TRY = 100;
            int retry = MAX_TRY;
            while ((!MainView.MavConnection.ParamReadListEmpty()) && retry > 0)
            {
                Thread.Sleep(10);
                retry--;
            }

            // Reached both when the list empties and when the retries run out. Any parameter still
            // missing is caught later by UpdateUI's null checks.
            return true;
        }
        /// <summary>
        /// Attaches text to one question-mark icon through the shared uiToolTip.
        /// </summary>
        void SetToolTip(PictureBox targetToolTipIcon, string toolTipText)
        {
            string name = targetToolTipIcon.Name;
            // name is read from the same icon, so the equality test holds and toolTipText is what
            // gets attached.
            if (name.Equals(targetToolTipIcon.Name) || string.IsNullOrEmpty(name))
            {
                uiToolTip.SetToolTip(targetToolTipIcon, toolTipText);
            }
            else
            {
                uiToolTip.SetToolTip(targetToolTipIcon, name);
            }
        }
        /// <summary>
        /// Fills the help text for every icon, grouped as the form is. Icons 1, 2, 22 and 23 cover
        /// the four return types, 3–6 the battery actions and 7–10 the RC-loss actions. Icons 11–14
        /// cover telemetry loss, 15–18 the geofence actions, 19–20 the geofence radius and
        /// altitude, and 21 the cruise airspeed.
        /// </summary>
        void SetTooltips()
        {
            SetToolTip(ToolTipIcon_1, "Return to arming position via direct path. \r\nClimb to 'Return Home Altitude' if lower, otherwise stay at current altitude. \r\nDo a transition to fixed-wing when in copter and far away from arming point. \r\nFly toward the arming position in a strait line at constant altitude. \r\nBegin a loiter down to 'Loiter Altitude' when close to the home point. \r\nDo transition to multi-rotor when reaching 'Loiter Altitude'. \r\nLand vertical at arming position.");
            SetToolTip(ToolTipIcon_2, "Return to a planned mission landing, if available, via direct path, \r\nelse return to home via direct path.");
            SetToolTip(ToolTipIcon_22, "This return type uses the mission (if defined) to provide a safe return path, \r\nand the mission landing pattern (if defined) to provide landing behaviour. \r\nIf there is a mission but no mission landing pattern, the mission is flown in reverse. \r\nRally points, if any, are ignored.");
            SetToolTip(ToolTipIcon_23, "Return via direct path to closest destination: home, start of mission \r\nlanding pattern or safe point. If the destination is a mission landing pattern, follow the pattern to land.");

            SetToolTip(ToolTipIcon_3, "Only display warning messages. \r\nNo automatic action will be triggered at any battery level. \r\nThe pilot has the full responsibility to land before the battery is empty.");
            SetToolTip(ToolTipIcon_4, "The 'Return Home Mode' is activated \r\nwhen reaching the 'Battery Action Level' according to the settings for 'Return Home Settings'.  \r\nIt can be overruled by sending variant commands via the GCS or manual flight control.");
            SetToolTip(ToolTipIcon_5, "When reaching the 'Battery Action Level', \r\na transition to copter mode is performed immediately and a vertical descent \r\nwith maximum sink rate is performed at the current position. \r\nThis emergency landing could damage the airframe even when landing on a level surface.\r\nIt can be aborted by sending variant commands via the GCS or manual flight control.");
            SetToolTip(ToolTipIcon_6, "A combination of the above: \r\nThe 'Return Mode' is activated when reaching the 'Battery Action Level'. \r\nIf the landing is not completed when the 'Battery Emergency Level' is reached, \r\na transition to multi-rotor mode and fast descent at the current position are performed. \r\nAll actions can be overruled by sending variant commands via the GCS or manual flight control.");

            SetToolTip(ToolTipIcon_7, "No Action, the current Flight mode is not changed.");
            SetToolTip(ToolTipIcon_8, "Switch to Loiter mode. Vehicle will circle around its current GPS position and altitude.");
            SetToolTip(ToolTipIcon_9, "The 'Return Home Mode' is activated according to the settings for 'Return Home Settings'");
            SetToolTip(ToolTipIcon_10, "A transition to copter mode is performed and a vertical decent with maximum sink rate \r\nat the current position and altitude. \r\nThis emergency landing could damage the airframe even when landing on a level surface");

            SetToolTip(ToolTipIcon_11, "No Action, the current Flight mode is not changed.");
            SetToolTip(ToolTipIcon_12, "Switch to Loiter mode. Vehicle will circle around its current GPS position and altitude.");
            SetToolTip(ToolTipIcon_13, "The 'Return Home Mode' is activated according to the settings for 'Return Home Settings'");
            SetToolTip(ToolTipIcon_14, "A transition to copter mode is performed and a vertical decent with maximum sink rate \r\nat the current position and altitude. \r\nThis emergency landing could damage the airframe even when landing on a level surface");

            SetToolTip(ToolTipIcon_15, "No Action, the current Flight mode is not changed.");
            SetToolTip(ToolTipIcon_16, "Only display warning messages. No automatic action will be triggered.");
            SetToolTip(ToolTipIcon_17, "Switch to Loiter mode. Vehicle will circle around its current GPS position and altitude.");
            SetToolTip(ToolTipIcon_18, "The 'Return Home Mode' is activated according to the settings for 'Return Home Settings'");

            SetToolTip(ToolTipIcon_19, "Default geofence radius around the home point(arming position). \r\nthis will independent of other geofences that are defined in mission. \r\nSet to 0 when the function is not in use.");
            SetToolTip(ToolTipIcon_20, "Default geofence altitude around the home point(arming position). \r\nthis will independent of other geofences that are defined in mission. \r\nSet to 0 when the function is not in use.");
            SetToolTip(ToolTipIcon_21, "Default fixed wing cruise airspeed.");

        }
        /// <summary>
        /// Wires the live reactions of the form. The "no action" option of RC loss and of telemetry
        /// loss disables its timeout box, and each battery option re-arranges the battery threshold
        /// fields. The handlers run on every CheckedChanged, whether a button becomes checked or
        /// unchecked.
        /// </summary>
        private void HookEvents()
        {
            TelemetryLossOption_1.CheckedChanged += delegate (object sender, EventArgs e)
            {
                // A timeout is only editable when a loss action other than the first option is
                // selected.
                TB_DataLinkLossTimeout.Enabled = !TelemetryLossOption_1.Checked;
            };

            RCLossOption_1.CheckedChanged += delegate (object sender, EventArgs e)
            {
                TB_RcLossTimeout.Enabled = !RCLossOption_1.Checked;
            };

            LowBatteryOption_1.CheckedChanged += delegate (object sender, EventArgs e)
            {

                // The number passed matches the COM_LOW_BAT_ACT value that option stands for, the
                // same 0–3 mapping used by UpdateUI and BTN_Apply_Click.
                ToggleRTLType(0);
            };

            LowBatteryOption_2.CheckedChanged += delegate (object sender, EventArgs e)
            {

                ToggleRTLType(1);
            };

            LowBatteryOption_3.CheckedChanged += delegate (object sender, EventArgs e)
            {

                ToggleRTLType(2);
            };

            LowBatteryOption_4.CheckedChanged += delegate (object sender, EventArgs e)
            {

                ToggleRTLType(3);
            };
        }

        /// <summary>
        /// Shows only the threshold boxes that the chosen low-battery action uses and relabels
        /// them. The warning box is enabled in every case.
        /// </summary>
        private void ToggleRTLType(int type)
        {
            switch (type)
            {
                // Warning only: just the warning level is shown.
                case 0:
                    TB_BatteryWarn.Enabled = true;
                    BatteryWarningLabel.Visible = true;
                    TB_BatteryFailsafe.Visible = false;
                    BatteryActionLabel.Visible = false;
                    TB_BatteryEmergency.Visible = false;
                    BatteryEmergencyLabel.Visible = false;
                    break;
                // Return: adds the action level, labelled as the return level.
                case 1:
                    TB_BatteryWarn.Enabled = true;
                    BatteryWarningLabel.Visible = true;
                    TB_BatteryFailsafe.Visible = true;
                    BatteryActionLabel.Visible = true;
                    BatteryActionLabel.Text = "Battery return level %:";
                    TB_BatteryEmergency.Visible = false;
                    BatteryEmergencyLabel.Visible = false;
                    break;
                // Land: the action level is shown, labelled as the land level.
                case 2:
                    TB_BatteryWarn.Enabled = true;
                    BatteryWarningLabel.Visible = true;
                    TB_BatteryFailsafe.Visible = true;
                    BatteryActionLabel.Visible = true;
                    BatteryActionLabel.Text = "Battery land level %:";
                    TB_BatteryEmergency.Visible = false;
                    BatteryEmergencyLabel.Visible = false;
                    break;

                // Combination: return at the action level, then land at the emergency level, so
                // all three boxes are shown.
                case 3:
                    TB_BatteryWarn.Enabled = true;
                    BatteryWarningLabel.Visible = true;
                    TB_BatteryFailsafe.Visible = true;
                    BatteryActionLabel.Visible = true;
                    BatteryActionLabel.Text = "Battery return level %:";
                    TB_BatteryEmergency.Visible = true;
                    BatteryEmergencyLabel.Visible = true;
                    BatteryEmergencyLabel.Text = "Battery land level %:";
                    break;

                // Any other value, for example 4, shows every box and keeps whatever label texts
                // were set before.
                default:
                    TB_BatteryWarn.Enabled = true;
                    BatteryWarningLabel.Visible = true;
                    TB_BatteryFailsafe.Visible = true;
                    BatteryActionLabel.Visible = true;
                    TB_BatteryEmergency.Visible = true;
                    BatteryEmergencyLabel.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Copies each parameter group from ParamList into the controls, each group inside its own
        /// try block. A group whose parameter is missing throws into its catch, shows an error and
        /// returns false, so the later groups stay at their designer defaults. Only the
        /// cruise-airspeed group continues after a failure. Names are mapped through
        /// anyPx4.GetParamName before lookup. The constructor ignores the returned value.
        /// </summary>
        private bool UpdateUI()
        {
            try
            {
                // The explicit null test turns a missing entry into an exception so the shared
                // catch below handles it like any other read failure.
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_LOW_BAT_ACT")] is null) throw new NullReferenceException();

                // Checking a radio button raises CheckedChanged and with it ToggleRTLType. A value
                // outside 0–3 leaves the current selection unchanged.
                switch ((int)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_LOW_BAT_ACT")])
                {
                    case 0: LowBatteryOption_1.Checked = true; break;
                    case 1: LowBatteryOption_2.Checked = true; break;
                    case 2: LowBatteryOption_3.Checked = true; break;
                    case 3: LowBatteryOption_4.Checked = true; break;
                }
                // CheckedChanged fires only when the state actually changes. With value 0, for
                // example, the designer already has LowBatteryOption_1 checked and no handler
                // runs, so this direct call keeps the field layout in step with the parameter.
                ToggleRTLType((int)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_LOW_BAT_ACT")]);

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_LOW_THR")] is null) throw new NullReferenceException();
                // The vehicle stores battery thresholds as fractions, shown here as whole
                // percentages. For example, 0.15 × 100 = 15 is shown as "15", and 0.154 rounds to
                // "15".
                TB_BatteryWarn.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_LOW_THR")].GetValue() * 100.0)));

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR")] is null) throw new NullReferenceException();
                TB_BatteryFailsafe.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR")].GetValue() * 100.0)));

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_EMERGEN_THR")] is null) throw new NullReferenceException();
                TB_BatteryEmergency.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_EMERGEN_THR")].GetValue() * 100.0)));
            }
            catch
            {
                // Returning here skips all the groups below, including the RC and geofence
                // settings.
                DarkMessageBox.ShowError("Battery parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_RCL_ACT")] is null) throw new NullReferenceException();
                switch ((int)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_RCL_ACT")].GetValue())
                {
                    case 0: RCLossOption_1.Checked = true; break;
                    case 1: RCLossOption_2.Checked = true; break;
                    case 2: RCLossOption_3.Checked = true; break;
                    case 3: RCLossOption_4.Checked = true; break;
                }

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_RC_LOSS_T")] is null) throw new NullReferenceException();
                // Timeouts keep two decimals. For example, 0.5 s becomes "0.50" and 10 becomes
                // "10.00".
                TB_RcLossTimeout.Text = String.Format("{0:F2}", ((float)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_RC_LOSS_T")].GetValue()));
                // Repeats the HookEvents rule because the designer default may already match the
                // parameter and then raise no event.
                TB_RcLossTimeout.Enabled = !RCLossOption_1.Checked;
            }
            catch
            {
                DarkMessageBox.ShowError("RC Link loss parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_DLL_ACT")] is null) throw new NullReferenceException();
                switch ((int)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_DLL_ACT")].GetValue())
                {
                    case 0: TelemetryLossOption_1.Checked = true; break;
                    case 1: TelemetryLossOption_2.Checked = true; break;
                    case 2: TelemetryLossOption_3.Checked = true; break;
                    case 3: TelemetryLossOption_4.Checked = true; break;
                }

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_DL_LOSS_T")] is null) throw new NullReferenceException();
                TB_DataLinkLossTimeout.Text = String.Format("{0:F2}", ((float)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("COM_DL_LOSS_T")].GetValue()));
                // Same reason as the RC timeout: keeps the enabled state right when no
                // CheckedChanged fired.
                TB_DataLinkLossTimeout.Enabled = !TelemetryLossOption_1.Checked;
            }
            catch
            {
                DarkMessageBox.ShowError("Data Link loss parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_ACTION")] is null) throw new NullReferenceException();
                switch ((int)(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_ACTION")].GetValue()))
                {
                    case 0: GeoBreachOption_1.Checked = true; break;
                    case 1: GeoBreachOption_2.Checked = true; break;
                    case 2: GeoBreachOption_3.Checked = true; break;
                    case 3: GeoBreachOption_4.Checked = true; break;
                }

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_MAX_HOR_DIST")] is null) throw new NullReferenceException();
                // Geofence distances are shown as rounded whole metres. For example, 120.4 becomes
                // "120". A value of 0 is kept, and the tooltip gives 0 as the setting for an
                // unused fence.
                TB_GeofenceRadius.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_MAX_HOR_DIST")].GetValue())));

                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_MAX_VER_DIST")] is null) throw new NullReferenceException();
                TB_GeofenceAltitude.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("GF_MAX_VER_DIST")].GetValue())));
            }
            catch
            {
                DarkMessageBox.ShowError("Geofence parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_RETURN_ALT")] is null) throw new NullReferenceException();
                TB_RTL_Altitude.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_RETURN_ALT")].GetValue())));

                // Also pushes the vehicle's return altitude into MainView.Mission so mission code
                // uses the same value the form shows.
                MainView.Mission.ReturnAltitude = (float)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_RETURN_ALT")].GetValue();
            }
            catch
            {
                DarkMessageBox.ShowError("RTL altitude parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_TYPE")] is null) throw new NullReferenceException();
                switch ((int)MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_TYPE")].GetValue())
                {
                    case 0: RTL_Type0.Checked = true; break;
                    case 1: RTL_Type1.Checked = true; break;
                    case 2: RTL_Type2.Checked = true; break;
                    case 3: RTL_Type3.Checked = true; break;
                    // An unknown return type falls back to the first option, and Apply then writes
                    // 0 unless the user picks another.
                    default: RTL_Type0.Checked = true; break;
                }
            }
            catch
            {
                DarkMessageBox.ShowError("RTL type parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_DESCEND_ALT")] is null) throw new NullReferenceException();
                TB_RTL_LoiterAltitude.Text = String.Format("{0:D}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("RTL_DESCEND_ALT")].GetValue())));
                    
            }
            catch
            {
                DarkMessageBox.ShowError("RTL loiter parameters are not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                return false;
            }

            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_TRIM")] is null) throw new NullReferenceException();
                // The airspeed is rounded to a whole number before the two-decimal format. For
                // example, 15.7 m/s becomes 16 and shows as "16.00".
                TB_CruiseAirspeed.Text = String.Format("{0:F2}", ((int)Math.Round(MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_TRIM")].GetValue())));

            }
            catch
            {
                // A failure here still shows an error, but loading goes on to the telemetry
                // warning field and UpdateUI still returns true.
                DarkMessageBox.ShowError("Fixed wing mission cruise airspeed not available. Please retry...", "Parameters reading error", DarkDialogButton.OkCancel);
                //do not return false. This is optional feaeture
            }

            // This value comes from MainView, not from the vehicle, so no parameter lookup or
            // error handling is needed.
            TB_TelemetryLostWarningTimeout.Text = MainView.TelemetryWarningTimeout.ToString();

            return true;
        }

        /// <summary>
        /// Closes without writing anything. Unsaved edits are simply dropped.
        /// </summary>
        private void darkButton2_Click(object sender, EventArgs e)
        {
            isClosed = true;
            Close();
        }
        /// <summary>
        /// Checks the characters of a number string before it is parsed. The string may contain
        /// only digits, '.', ',' and '-', must not be empty or start with a decimal mark, and may
        /// have at most one decimal mark once commas count as dots. For example, "12.5" passes,
        /// "1,2.3" fails with two marks, ".5" fails and "abc" fails. "1-2" passes here but is
        /// rejected later by TryParse.
        /// </summary>
        private bool ValidateInput(string value)
        {
            bool isValid = false;
            // cnt counts every character outside the allowed set, so any letter or space makes it
            // non-zero.
            int cnt = Regex.Matches(value, @"[^0-9,.,.-]").Count;  //regex to extract non-digits 
            value = value.Replace(",", ".");                      // replace "," with "."
            // Split gives one more part than there are dots. For example, "3.5" gives 2 parts and
            // "1.2.3" gives 3, so the later check of ≤ 2 allows a single dot.
            int numOfDots = value.Split('.').Length;
            // Counting the empty or leading-mark case as a bad character makes it fail the same
            // test as a letter.
            if (value.Length == 0 || value[0] == '.' || value[0] == ',')
            {
                cnt += 1;                                        // restict first char is "." or ","
            }
            // Both conditions must hold for the string to pass.
            if (cnt == 0 && numOfDots <= 2)
            {
                isValid = true;
            }
            return isValid;
        }
        /// <summary>
        /// Checks one control and colours it. A ComboBox passes when its text is non-empty and is
        /// one of its items. A DarkTextBox passes when ValidateInput accepts it and it parses to a
        /// float within [minValue, maxValue], bounds included. Any other control type fails. A
        /// failure also clears allTestsPassed, so the caller only has to look at the returned value
        /// or the flag.
        /// </summary>
        private bool ValidateFields(Control ctr, float minValue = float.MinValue, float maxValue = float.MaxValue)
        {
            bool isValid = false;
            // The defaults of float.MinValue and float.MaxValue make the range check a no-op,
            // which is how the geofence fields are called.
            if (ctr is ComboBox)
            {
                ComboBox cb = ctr as ComboBox;
                isValid = true;
                if (cb.Text.Length == 0)
                {
                    isValid = false;
                }
                if (!cb.Items.Contains(cb.Text))
                {
                    isValid = false;
                }
            }
            else if (ctr is DarkTextBox)
            {
                DarkTextBox tb = ctr as DarkTextBox;
                // Commas are rewritten in the control itself, so the user sees the normalised
                // text. This matters because the invariant culture with NumberStyles.Any treats a
                // comma as a thousands separator, and "1,5" would otherwise parse as 15.
                tb.Text = tb.Text.Replace(",", ".");                        //accept "." and ","

                isValid = ValidateInput(tb.Text);
                if (tb.Text.Length == 0)
                {
                    isValid = false;
                }
                float newValue = float.NaN;
                // The parse here uses the same style and culture as the callers' later TryParse,
                // so a value that passes here will parse there too.
                if (float.TryParse(tb.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                {
                    // Both bounds are inclusive. For example, with 0–100, "100" passes and "100.1"
                    // fails.
                    if (newValue > maxValue || newValue < minValue)
                        isValid = false;
                }
                else
                {
                    isValid = false;
                }

            }
            else
            {
                // Any other control type is treated as invalid and also marks the whole Apply as
                // failed.
                isValid = false;
            }

            if (isValid)           //isValid true
            {
                ColorTheme ct = new ColorTheme();
                // The colour scheme is picked from MainView.isDayMode so that a corrected field
                // gets the same background and text colours as the rest of the theme.
                ct.Theme = MainView.isDayMode ? ColorTheme.ColorScheme.Dark : ColorTheme.ColorScheme.Light;
                ctr.BackColor = ct.BackColorLight;
                ctr.ForeColor = ct.ForeColor;
            }
            else
            {
                // Orange marks the rejected field. It stays orange until a later Apply validates
                // it again.
                ctr.BackColor = Color.Orange;
                ctr.ForeColor = Color.Black;
                allTestsPassed = false;
            }
            return isValid;
        }
        /// <summary>
        /// Writes every group to the vehicle, but only while MainView reports a connection. Each
        /// radio group is sent as 0–3, and each text field is validated, converted and sent on its
        /// own, so one bad field skips just that parameter while the others are still written. The
        /// form closes only if nothing failed. The telemetry warning timeout is a local setting
        /// handled last.
        /// </summary>
        private void BTN_Apply_Click(object sender, EventArgs e)
        {


            if (MainView.GetInstance().IsConnected)
            {
                // Reset on every click so a failure from an earlier attempt does not block this
                // one.
                allTestsPassed = true;

                // Safety Tools - Low Battery Emergency

                try
                {
                    // If no option is checked, value stays 0, the first option.
                    int value = 0;
                    if (LowBatteryOption_1.Checked)
                    {
                        value = 0;
                    }
                    else if (LowBatteryOption_2.Checked)
                    {
                        value = 1;
                    }
                    else if (LowBatteryOption_3.Checked)
                    {
                        value = 2;
                    }
                    else if (LowBatteryOption_4.Checked)
                    {
                        value = 3;
                    }
                    // The action is sent before its thresholds are validated, so a rejected
                    // threshold does not hold back the action change. Writes use the plain
                    // parameter names, not GetParamName.
                    MainView.MavConnection.SetParam("COM_LOW_BAT_ACT", value);
                    if (ValidateFields(TB_BatteryWarn, 0, 100))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_BatteryWarn.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            // Converts a percentage back into the stored fraction. For example, 20
                            // becomes 0.2, the reverse of UpdateUI's × 100.
                            MainView.MavConnection.SetParam("BAT_LOW_THR", newValue * 0.01f);
                        }
                    }

                    if (ValidateFields(TB_BatteryFailsafe, 0, 100))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_BatteryFailsafe.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("BAT_CRIT_THR", newValue * 0.01f);
                        }
                    }

                    if (ValidateFields(TB_BatteryEmergency, 0, 100))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_BatteryEmergency.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("BAT_EMERGEN_THR", newValue * 0.01f);
                        }
                    }

                    // Safety Tools - RC Loss Action

                    value = 0;
                    if (RCLossOption_1.Checked)
                    {
                        value = 0;
                    }
                    else if (RCLossOption_2.Checked)
                    {
                        value = 1;
                    }
                    else if (RCLossOption_3.Checked)
                    {
                        value = 2;
                    }
                    else if (RCLossOption_4.Checked)
                    {
                        value = 3;
                    }
                    MainView.MavConnection.SetParam("NAV_RCL_ACT", value);

                    // The timeout is sent as a float in seconds, limited to the range 0 to 300.
                    if (ValidateFields(TB_RcLossTimeout, 0, 300))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_RcLossTimeout.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("COM_RC_LOSS_T", newValue);
                        }
                    }

                    // Safety Tools - Telemetry Loss Action

                    value = 0;
                    if (TelemetryLossOption_1.Checked)
                    {
                        value = 0;
                    }
                    else if (TelemetryLossOption_2.Checked)
                    {
                        value = 1;
                    }
                    else if (TelemetryLossOption_3.Checked)
                    {
                        value = 2;
                    }
                    else if (TelemetryLossOption_4.Checked)
                    {
                        value = 3;
                    }
                    MainView.MavConnection.SetParam("NAV_DLL_ACT", value);

                    if (ValidateFields(TB_DataLinkLossTimeout, 0, 300))
                    {
                        int newValue = 0;
                        // This timeout is parsed as an int. Text such as "10.00", the form
                        // UpdateUI writes, parses to 10, but a value with a non-zero fraction such
                        // as "2.5" passes ValidateFields and fails int.TryParse, so nothing is
                        // sent for it.
                        if (int.TryParse(TB_DataLinkLossTimeout.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("COM_DL_LOSS_T", newValue);
                        }
                    }

                    // Safety Tools - Geofence Breach Action

                    value = 0;
                    if (GeoBreachOption_1.Checked)
                    {
                        value = 0;
                    }
                    else if (GeoBreachOption_2.Checked)
                    {
                        value = 1;
                    }
                    else if (GeoBreachOption_3.Checked)
                    {
                        value = 2;
                    }
                    else if (GeoBreachOption_4.Checked)
                    {
                        value = 3;
                    }
                    MainView.MavConnection.SetParam("GF_ACTION", value);

                    // No range is given, so any number that parses is accepted, including 0 and
                    // negatives.
                    if (ValidateFields(TB_GeofenceRadius))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_GeofenceRadius.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("GF_MAX_HOR_DIST", newValue);
                        }
                    }

                    if (ValidateFields(TB_GeofenceAltitude))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_GeofenceAltitude.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("GF_MAX_VER_DIST", newValue);
                        }
                    }

                    //return home settings

                    if (RTL_Type0.Checked)
                    {
                        MainView.MavConnection.SetParam("RTL_TYPE", 0);
                    }
                    else if (RTL_Type1.Checked)
                    {
                        MainView.MavConnection.SetParam("RTL_TYPE", 1);
                    }
                    else if (RTL_Type2.Checked)
                    {
                        MainView.MavConnection.SetParam("RTL_TYPE", 2);
                    }
                    else if (RTL_Type3.Checked)
                    {
                        MainView.MavConnection.SetParam("RTL_TYPE", 3);
                    }
                    else
                    {
                        // Reached only when no return-type button is checked, and sends the same
                        // value as the first option.
                        MainView.MavConnection.SetParam("RTL_TYPE", 0);
                    }

                    if (ValidateFields(TB_RTL_Altitude, 0, float.MaxValue))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_RTL_Altitude.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("RTL_RETURN_ALT", newValue);
                            // Keeps MainView.Mission in step with the altitude just written, as
                            // UpdateUI does on load.
                            MainView.Mission.ReturnAltitude = newValue;
                        }
                    }

                    if (ValidateFields(TB_RTL_LoiterAltitude, 0, float.MaxValue))
                    {
                        float newValue = 0;
                        if (float.TryParse(TB_RTL_LoiterAltitude.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("RTL_DESCEND_ALT", newValue);
                        }
                    }

                    //cruise airspeed
                    if (ValidateFields(TB_CruiseAirspeed, 14,37))
                    {
                        // The airspeed field is limited to 14–37 m/s. For example, 12 turns the
                        // field orange and keeps the form open, while the other parameters are
                        // still written.
                        float newValue = 0;
                        if (float.TryParse(TB_CruiseAirspeed.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        {
                            MainView.MavConnection.SetParam("FW_AIRSPD_TRIM", newValue);
                        }
                    }
                }
                catch
                {
                    // An exception from any SetParam or conversion ends the remaining writes and
                    // marks the attempt as failed, so the form stays open.
                    DarkMessageBox.ShowError("Unable to write parameters. Please retry...", "Ooops, something went wrong", DarkDialogButton.OkCancel);
                    allTestsPassed = false;
                }
                // Closes only when every field passed and no write threw. The information message
                // is shown after Close has been called.
                if (allTestsPassed)
                {
                    Close();
                    DarkMessageBox.ShowInformation("Safety parameters are changed. Please replug aircraft battery.", "Safety settings");
                }
                // Safety tools - telemetry warning at startup

                int newValueInt = 0;
                // Handled after the close decision, so an invalid value here colours the field but
                // does not keep the form open. The lower bound of 1 rules out 0 and negative
                // timeouts.
                if (ValidateFields(TB_TelemetryLostWarningTimeout, 1, Int32.MaxValue))
                {
                    if (Int32.TryParse(TB_TelemetryLostWarningTimeout.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValueInt))
                    {
                        MainView.TelemetryWarningTimeout = newValueInt;
                    }
                }
            }
            else
            {
                // Nothing is validated or written while disconnected, and allTestsPassed keeps its
                // previous value.
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error", DarkDialogButton.Ok);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Container for designer-created components such as uiToolTip. Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox GB_LowBatteryActions;
        private DarkUI.Controls.DarkTextBox TB_BatteryEmergency;
        private DarkUI.Controls.DarkTextBox TB_BatteryFailsafe;
        private DarkUI.Controls.DarkTextBox TB_BatteryWarn;
        private DarkUI.Controls.DarkLabel BatteryEmergencyLabel;
        private DarkUI.Controls.DarkLabel BatteryActionLabel;
        private DarkUI.Controls.DarkLabel BatteryWarningLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private DarkUI.Controls.DarkTextBox TB_RcLossTimeout;
        private DarkUI.Controls.DarkLabel darkLabel6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private DarkUI.Controls.DarkTextBox TB_DataLinkLossTimeout;
        private DarkUI.Controls.DarkLabel darkLabel7;
        private DarkUI.Controls.DarkTextBox TB_GeofenceAltitude;
        private DarkUI.Controls.DarkTextBox TB_GeofenceRadius;
        private DarkUI.Controls.DarkTextBox TB_RTL_LoiterAltitude;
        private DarkUI.Controls.DarkLabel darkLabel13;
        private DarkUI.Controls.DarkTextBox TB_RTL_Altitude;
        private DarkUI.Controls.DarkLabel darkLabel10;
        private DarkUI.Controls.DarkButton BTN_Apply;
        private DarkUI.Controls.DarkButton darkButton2;
        private DarkUI.Controls.DarkRadioButton RTL_Type0;
        private DarkUI.Controls.DarkRadioButton RTL_Type1;
        private DarkUI.Controls.DarkRadioButton LowBatteryOption_2;
        private DarkUI.Controls.DarkRadioButton LowBatteryOption_1;
        private DarkUI.Controls.DarkRadioButton RCLossOption_1;
        private DarkUI.Controls.DarkRadioButton LowBatteryOption_3;
        private DarkUI.Controls.DarkRadioButton LowBatteryOption_4;
        private DarkUI.Controls.DarkRadioButton RCLossOption_4;
        private DarkUI.Controls.DarkRadioButton RCLossOption_3;
        private DarkUI.Controls.DarkRadioButton RCLossOption_2;
        private DarkUI.Controls.DarkRadioButton TelemetryLossOption_4;
        private DarkUI.Controls.DarkRadioButton TelemetryLossOption_3;
        private DarkUI.Controls.DarkRadioButton TelemetryLossOption_2;
        private DarkUI.Controls.DarkRadioButton TelemetryLossOption_1;
        private DarkUI.Controls.DarkRadioButton GeoBreachOption_4;
        private DarkUI.Controls.DarkRadioButton GeoBreachOption_3;
        private DarkUI.Controls.DarkRadioButton GeoBreachOption_2;
        private DarkUI.Controls.DarkRadioButton GeoBreachOption_1;
        private DarkUI.Controls.DarkLabel darkLabel5;
        private DarkUI.Controls.DarkLabel darkLabel1;
        private System.Windows.Forms.PictureBox ToolTipIcon_1;
        private System.Windows.Forms.PictureBox ToolTipIcon_2;
        private System.Windows.Forms.PictureBox ToolTipIcon_3;
        private System.Windows.Forms.PictureBox ToolTipIcon_4;
        private System.Windows.Forms.PictureBox ToolTipIcon_5;
        private System.Windows.Forms.PictureBox ToolTipIcon_6;
        private System.Windows.Forms.PictureBox ToolTipIcon_7;
        private System.Windows.Forms.PictureBox ToolTipIcon_8;
        private System.Windows.Forms.PictureBox ToolTipIcon_9;
        private System.Windows.Forms.PictureBox ToolTipIcon_10;
        private System.Windows.Forms.PictureBox ToolTipIcon_11;
        private System.Windows.Forms.PictureBox ToolTipIcon_12;
        private System.Windows.Forms.PictureBox ToolTipIcon_13;
        private System.Windows.Forms.PictureBox ToolTipIcon_14;
        private System.Windows.Forms.PictureBox ToolTipIcon_15;
        private System.Windows.Forms.PictureBox ToolTipIcon_16;
        private System.Windows.Forms.PictureBox ToolTipIcon_17;
        private System.Windows.Forms.PictureBox ToolTipIcon_18;
        /// <summary>
        /// Shared tooltip used by every question-mark icon. Its delays are set in
        /// InitializeComponent, and its texts come from SetTooltips.
        /// </summary>
        private System.Windows.Forms.ToolTip uiToolTip;
        private System.Windows.Forms.PictureBox ToolTipIcon_19;
        private System.Windows.Forms.PictureBox ToolTipIcon_20;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.PictureBox ToolTipIcon_21;
        private DarkUI.Controls.DarkTextBox TB_CruiseAirspeed;
        private DarkUI.Controls.DarkLabel darkLabel8;
        private DarkUI.Controls.DarkRadioButton RTL_Type3;
        private DarkUI.Controls.DarkRadioButton RTL_Type2;
        private PictureBox ToolTipIcon_23;
        private PictureBox ToolTipIcon_22;
        private DarkUI.Controls.DarkTextBox TB_TelemetryLostWarningTimeout;
        private DarkUI.Controls.DarkLabel darkLabel2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only when disposing is true are the managed components released. A call with false
            // goes straight to the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.GB_LowBatteryActions = new System.Windows.Forms.GroupBox();
            this.LowBatteryOption_4 = new DarkUI.Controls.DarkRadioButton();
            this.LowBatteryOption_3 = new DarkUI.Controls.DarkRadioButton();
            this.LowBatteryOption_2 = new DarkUI.Controls.DarkRadioButton();
            this.LowBatteryOption_1 = new DarkUI.Controls.DarkRadioButton();
            this.TB_BatteryEmergency = new DarkUI.Controls.DarkTextBox();
            this.TB_BatteryFailsafe = new DarkUI.Controls.DarkTextBox();
            this.TB_BatteryWarn = new DarkUI.Controls.DarkTextBox();
            this.BatteryEmergencyLabel = new DarkUI.Controls.DarkLabel();
            this.BatteryActionLabel = new DarkUI.Controls.DarkLabel();
            this.BatteryWarningLabel = new DarkUI.Controls.DarkLabel();
            this.ToolTipIcon_3 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_4 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_6 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_5 = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.RCLossOption_4 = new DarkUI.Controls.DarkRadioButton();
            this.RCLossOption_3 = new DarkUI.Controls.DarkRadioButton();
            this.RCLossOption_2 = new DarkUI.Controls.DarkRadioButton();
            this.TB_RcLossTimeout = new DarkUI.Controls.DarkTextBox();
            this.darkLabel6 = new DarkUI.Controls.DarkLabel();
            this.RCLossOption_1 = new DarkUI.Controls.DarkRadioButton();
            this.ToolTipIcon_7 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_8 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_10 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_9 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.TelemetryLossOption_4 = new DarkUI.Controls.DarkRadioButton();
            this.TelemetryLossOption_3 = new DarkUI.Controls.DarkRadioButton();
            this.TelemetryLossOption_2 = new DarkUI.Controls.DarkRadioButton();
            this.TelemetryLossOption_1 = new DarkUI.Controls.DarkRadioButton();
            this.ToolTipIcon_14 = new System.Windows.Forms.PictureBox();
            this.TB_DataLinkLossTimeout = new DarkUI.Controls.DarkTextBox();
            this.ToolTipIcon_13 = new System.Windows.Forms.PictureBox();
            this.darkLabel7 = new DarkUI.Controls.DarkLabel();
            this.ToolTipIcon_12 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_11 = new System.Windows.Forms.PictureBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.ToolTipIcon_19 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_20 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_18 = new System.Windows.Forms.PictureBox();
            this.darkLabel5 = new DarkUI.Controls.DarkLabel();
            this.ToolTipIcon_17 = new System.Windows.Forms.PictureBox();
            this.darkLabel1 = new DarkUI.Controls.DarkLabel();
            this.ToolTipIcon_16 = new System.Windows.Forms.PictureBox();
            this.GeoBreachOption_4 = new DarkUI.Controls.DarkRadioButton();
            this.ToolTipIcon_15 = new System.Windows.Forms.PictureBox();
            this.GeoBreachOption_3 = new DarkUI.Controls.DarkRadioButton();
            this.GeoBreachOption_2 = new DarkUI.Controls.DarkRadioButton();
            this.GeoBreachOption_1 = new DarkUI.Controls.DarkRadioButton();
            this.TB_GeofenceAltitude = new DarkUI.Controls.DarkTextBox();
            this.TB_GeofenceRadius = new DarkUI.Controls.DarkTextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.ToolTipIcon_23 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_22 = new System.Windows.Forms.PictureBox();
            this.RTL_Type3 = new DarkUI.Controls.DarkRadioButton();
            this.RTL_Type2 = new DarkUI.Controls.DarkRadioButton();
            this.RTL_Type1 = new DarkUI.Controls.DarkRadioButton();
            this.RTL_Type0 = new DarkUI.Controls.DarkRadioButton();
            this.TB_RTL_LoiterAltitude = new DarkUI.Controls.DarkTextBox();
            this.darkLabel13 = new DarkUI.Controls.DarkLabel();
            this.TB_RTL_Altitude = new DarkUI.Controls.DarkTextBox();
            this.darkLabel10 = new DarkUI.Controls.DarkLabel();
            this.ToolTipIcon_1 = new System.Windows.Forms.PictureBox();
            this.ToolTipIcon_2 = new System.Windows.Forms.PictureBox();
            this.BTN_Apply = new DarkUI.Controls.DarkButton();
            this.darkButton2 = new DarkUI.Controls.DarkButton();
            this.uiToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.ToolTipIcon_21 = new System.Windows.Forms.PictureBox();
            this.TB_CruiseAirspeed = new DarkUI.Controls.DarkTextBox();
            this.darkLabel8 = new DarkUI.Controls.DarkLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.darkLabel2 = new DarkUI.Controls.DarkLabel();
            this.TB_TelemetryLostWarningTimeout = new DarkUI.Controls.DarkTextBox();
            this.GB_LowBatteryActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_5)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_9)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_11)).BeginInit();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_19)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_20)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_18)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_17)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_15)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_23)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_2)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_21)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // GB_LowBatteryActions
            // 
            this.GB_LowBatteryActions.Controls.Add(this.LowBatteryOption_4);
            this.GB_LowBatteryActions.Controls.Add(this.LowBatteryOption_3);
            this.GB_LowBatteryActions.Controls.Add(this.LowBatteryOption_2);
            this.GB_LowBatteryActions.Controls.Add(this.LowBatteryOption_1);
            this.GB_LowBatteryActions.Controls.Add(this.TB_BatteryEmergency);
            this.GB_LowBatteryActions.Controls.Add(this.TB_BatteryFailsafe);
            this.GB_LowBatteryActions.Controls.Add(this.TB_BatteryWarn);
            this.GB_LowBatteryActions.Controls.Add(this.BatteryEmergencyLabel);
            this.GB_LowBatteryActions.Controls.Add(this.BatteryActionLabel);
            this.GB_LowBatteryActions.Controls.Add(this.BatteryWarningLabel);
            this.GB_LowBatteryActions.Controls.Add(this.ToolTipIcon_3);
            this.GB_LowBatteryActions.Controls.Add(this.ToolTipIcon_4);
            this.GB_LowBatteryActions.Controls.Add(this.ToolTipIcon_6);
            this.GB_LowBatteryActions.Controls.Add(this.ToolTipIcon_5);
            this.GB_LowBatteryActions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.GB_LowBatteryActions.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.GB_LowBatteryActions.Location = new System.Drawing.Point(341, 13);
            this.GB_LowBatteryActions.Name = "GB_LowBatteryActions";
            this.GB_LowBatteryActions.Size = new System.Drawing.Size(322, 228);
            this.GB_LowBatteryActions.TabIndex = 0;
            this.GB_LowBatteryActions.TabStop = false;
            this.GB_LowBatteryActions.Text = "Low battery emergency actions";
            // 
            // LowBatteryOption_4
            // 
            this.LowBatteryOption_4.Location = new System.Drawing.Point(6, 102);
            this.LowBatteryOption_4.Name = "LowBatteryOption_4";
            this.LowBatteryOption_4.Size = new System.Drawing.Size(286, 38);
            this.LowBatteryOption_4.TabIndex = 12;
            this.LowBatteryOption_4.Text = "A combination of the above.";
            // 
            // LowBatteryOption_3
            // 
            this.LowBatteryOption_3.Location = new System.Drawing.Point(6, 80);
            this.LowBatteryOption_3.Name = "LowBatteryOption_3";
            this.LowBatteryOption_3.Size = new System.Drawing.Size(286, 21);
            this.LowBatteryOption_3.TabIndex = 11;
            this.LowBatteryOption_3.Text = "The \'Land\' mode is activated.";
            // 
            // LowBatteryOption_2
            // 
            this.LowBatteryOption_2.Location = new System.Drawing.Point(6, 49);
            this.LowBatteryOption_2.Name = "LowBatteryOption_2";
            this.LowBatteryOption_2.Size = new System.Drawing.Size(286, 21);
            this.LowBatteryOption_2.TabIndex = 10;
            this.LowBatteryOption_2.Text = "The \'Return\' mode is activated.";
            // 
            // LowBatteryOption_1
            // 
            this.LowBatteryOption_1.Checked = true;
            this.LowBatteryOption_1.Location = new System.Drawing.Point(6, 19);
            this.LowBatteryOption_1.Name = "LowBatteryOption_1";
            this.LowBatteryOption_1.Size = new System.Drawing.Size(286, 21);
            this.LowBatteryOption_1.TabIndex = 9;
            this.LowBatteryOption_1.TabStop = true;
            this.LowBatteryOption_1.Text = "Only display warning messages.";
            // 
            // TB_BatteryEmergency
            // 
            this.TB_BatteryEmergency.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_BatteryEmergency.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_BatteryEmergency.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_BatteryEmergency.Location = new System.Drawing.Point(196, 200);
            this.TB_BatteryEmergency.Name = "TB_BatteryEmergency";
            this.TB_BatteryEmergency.Size = new System.Drawing.Size(121, 20);
            this.TB_BatteryEmergency.TabIndex = 7;
            // 
            // TB_BatteryFailsafe
            // 
            this.TB_BatteryFailsafe.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_BatteryFailsafe.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_BatteryFailsafe.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_BatteryFailsafe.Location = new System.Drawing.Point(196, 174);
            this.TB_BatteryFailsafe.Name = "TB_BatteryFailsafe";
            this.TB_BatteryFailsafe.Size = new System.Drawing.Size(121, 20);
            this.TB_BatteryFailsafe.TabIndex = 6;
            // 
            // TB_BatteryWarn
            // 
            this.TB_BatteryWarn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_BatteryWarn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_BatteryWarn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_BatteryWarn.Location = new System.Drawing.Point(196, 148);
            this.TB_BatteryWarn.Name = "TB_BatteryWarn";
            this.TB_BatteryWarn.Size = new System.Drawing.Size(121, 20);
            this.TB_BatteryWarn.TabIndex = 5;
            // 
            // BatteryEmergencyLabel
            // 
            this.BatteryEmergencyLabel.AutoSize = true;
            this.BatteryEmergencyLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.BatteryEmergencyLabel.Location = new System.Drawing.Point(4, 202);
            this.BatteryEmergencyLabel.Name = "BatteryEmergencyLabel";
            this.BatteryEmergencyLabel.Size = new System.Drawing.Size(134, 13);
            this.BatteryEmergencyLabel.TabIndex = 3;
            this.BatteryEmergencyLabel.Text = "Battery emergency level %:";
            // 
            // BatteryActionLabel
            // 
            this.BatteryActionLabel.AutoSize = true;
            this.BatteryActionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.BatteryActionLabel.Location = new System.Drawing.Point(4, 176);
            this.BatteryActionLabel.Name = "BatteryActionLabel";
            this.BatteryActionLabel.Size = new System.Drawing.Size(111, 13);
            this.BatteryActionLabel.TabIndex = 2;
            this.BatteryActionLabel.Text = "Battery action level %:";
            // 
            // BatteryWarningLabel
            // 
            this.BatteryWarningLabel.AutoSize = true;
            this.BatteryWarningLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.BatteryWarningLabel.Location = new System.Drawing.Point(4, 150);
            this.BatteryWarningLabel.Name = "BatteryWarningLabel";
            this.BatteryWarningLabel.Size = new System.Drawing.Size(119, 13);
            this.BatteryWarningLabel.TabIndex = 1;
            this.BatteryWarningLabel.Text = "Battery warning level %:";
            // 
            // ToolTipIcon_3
            // 
            this.ToolTipIcon_3.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_3.Location = new System.Drawing.Point(300, 19);
            this.ToolTipIcon_3.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_3.Name = "ToolTipIcon_3";
            this.ToolTipIcon_3.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_3.TabIndex = 10;
            this.ToolTipIcon_3.TabStop = false;
            // 
            // ToolTipIcon_4
            // 
            this.ToolTipIcon_4.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_4.Location = new System.Drawing.Point(300, 49);
            this.ToolTipIcon_4.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_4.Name = "ToolTipIcon_4";
            this.ToolTipIcon_4.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_4.TabIndex = 11;
            this.ToolTipIcon_4.TabStop = false;
            // 
            // ToolTipIcon_6
            // 
            this.ToolTipIcon_6.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_6.Location = new System.Drawing.Point(300, 114);
            this.ToolTipIcon_6.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_6.Name = "ToolTipIcon_6";
            this.ToolTipIcon_6.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_6.TabIndex = 13;
            this.ToolTipIcon_6.TabStop = false;
            // 
            // ToolTipIcon_5
            // 
            this.ToolTipIcon_5.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_5.Location = new System.Drawing.Point(300, 82);
            this.ToolTipIcon_5.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_5.Name = "ToolTipIcon_5";
            this.ToolTipIcon_5.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_5.TabIndex = 12;
            this.ToolTipIcon_5.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.RCLossOption_4);
            this.groupBox2.Controls.Add(this.RCLossOption_3);
            this.groupBox2.Controls.Add(this.RCLossOption_2);
            this.groupBox2.Controls.Add(this.TB_RcLossTimeout);
            this.groupBox2.Controls.Add(this.darkLabel6);
            this.groupBox2.Controls.Add(this.RCLossOption_1);
            this.groupBox2.Controls.Add(this.ToolTipIcon_7);
            this.groupBox2.Controls.Add(this.ToolTipIcon_8);
            this.groupBox2.Controls.Add(this.ToolTipIcon_10);
            this.groupBox2.Controls.Add(this.ToolTipIcon_9);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox2.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox2.Location = new System.Drawing.Point(13, 246);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(322, 179);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "RC loss action";
            // 
            // RCLossOption_4
            // 
            this.RCLossOption_4.Location = new System.Drawing.Point(6, 102);
            this.RCLossOption_4.Name = "RCLossOption_4";
            this.RCLossOption_4.Size = new System.Drawing.Size(286, 21);
            this.RCLossOption_4.TabIndex = 12;
            this.RCLossOption_4.Text = "The \'Land\' mode is activated.";
            // 
            // RCLossOption_3
            // 
            this.RCLossOption_3.Location = new System.Drawing.Point(6, 74);
            this.RCLossOption_3.Name = "RCLossOption_3";
            this.RCLossOption_3.Size = new System.Drawing.Size(286, 21);
            this.RCLossOption_3.TabIndex = 11;
            this.RCLossOption_3.Text = "The \'Return\' mode is activated.";
            // 
            // RCLossOption_2
            // 
            this.RCLossOption_2.Location = new System.Drawing.Point(6, 46);
            this.RCLossOption_2.Name = "RCLossOption_2";
            this.RCLossOption_2.Size = new System.Drawing.Size(286, 21);
            this.RCLossOption_2.TabIndex = 9;
            this.RCLossOption_2.TabStop = true;
            this.RCLossOption_2.Text = "Switch to \'Loiter\' mode.";
            // 
            // TB_RcLossTimeout
            // 
            this.TB_RcLossTimeout.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_RcLossTimeout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_RcLossTimeout.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_RcLossTimeout.Location = new System.Drawing.Point(194, 132);
            this.TB_RcLossTimeout.Name = "TB_RcLossTimeout";
            this.TB_RcLossTimeout.Size = new System.Drawing.Size(121, 20);
            this.TB_RcLossTimeout.TabIndex = 8;
            // 
            // darkLabel6
            // 
            this.darkLabel6.AutoSize = true;
            this.darkLabel6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel6.Location = new System.Drawing.Point(4, 133);
            this.darkLabel6.Name = "darkLabel6";
            this.darkLabel6.Size = new System.Drawing.Size(105, 13);
            this.darkLabel6.TabIndex = 7;
            this.darkLabel6.Text = "RC Loss Timeout (s):";
            // 
            // RCLossOption_1
            // 
            this.RCLossOption_1.Checked = true;
            this.RCLossOption_1.Location = new System.Drawing.Point(6, 19);
            this.RCLossOption_1.Name = "RCLossOption_1";
            this.RCLossOption_1.Size = new System.Drawing.Size(286, 21);
            this.RCLossOption_1.TabIndex = 8;
            this.RCLossOption_1.TabStop = true;
            this.RCLossOption_1.Text = "No Action, the current Flight mode is not changed.";
            // 
            // ToolTipIcon_7
            // 
            this.ToolTipIcon_7.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_7.Location = new System.Drawing.Point(298, 19);
            this.ToolTipIcon_7.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_7.Name = "ToolTipIcon_7";
            this.ToolTipIcon_7.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_7.TabIndex = 14;
            this.ToolTipIcon_7.TabStop = false;
            // 
            // ToolTipIcon_8
            // 
            this.ToolTipIcon_8.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_8.Location = new System.Drawing.Point(298, 46);
            this.ToolTipIcon_8.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_8.Name = "ToolTipIcon_8";
            this.ToolTipIcon_8.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_8.TabIndex = 15;
            this.ToolTipIcon_8.TabStop = false;
            // 
            // ToolTipIcon_10
            // 
            this.ToolTipIcon_10.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_10.Location = new System.Drawing.Point(298, 102);
            this.ToolTipIcon_10.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_10.Name = "ToolTipIcon_10";
            this.ToolTipIcon_10.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_10.TabIndex = 17;
            this.ToolTipIcon_10.TabStop = false;
            // 
            // ToolTipIcon_9
            // 
            this.ToolTipIcon_9.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_9.Location = new System.Drawing.Point(298, 74);
            this.ToolTipIcon_9.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_9.Name = "ToolTipIcon_9";
            this.ToolTipIcon_9.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_9.TabIndex = 16;
            this.ToolTipIcon_9.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.TB_TelemetryLostWarningTimeout);
            this.groupBox3.Controls.Add(this.darkLabel2);
            this.groupBox3.Controls.Add(this.TelemetryLossOption_4);
            this.groupBox3.Controls.Add(this.TelemetryLossOption_3);
            this.groupBox3.Controls.Add(this.TelemetryLossOption_2);
            this.groupBox3.Controls.Add(this.TelemetryLossOption_1);
            this.groupBox3.Controls.Add(this.ToolTipIcon_14);
            this.groupBox3.Controls.Add(this.TB_DataLinkLossTimeout);
            this.groupBox3.Controls.Add(this.ToolTipIcon_13);
            this.groupBox3.Controls.Add(this.darkLabel7);
            this.groupBox3.Controls.Add(this.ToolTipIcon_12);
            this.groupBox3.Controls.Add(this.ToolTipIcon_11);
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox3.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox3.Location = new System.Drawing.Point(13, 431);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(322, 190);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Telemetry loss action";
            // 
            // TelemetryLossOption_4
            // 
            this.TelemetryLossOption_4.Location = new System.Drawing.Point(6, 102);
            this.TelemetryLossOption_4.Name = "TelemetryLossOption_4";
            this.TelemetryLossOption_4.Size = new System.Drawing.Size(286, 21);
            this.TelemetryLossOption_4.TabIndex = 16;
            this.TelemetryLossOption_4.Text = "The \'Land\' mode is activated.";
            // 
            // TelemetryLossOption_3
            // 
            this.TelemetryLossOption_3.Location = new System.Drawing.Point(6, 74);
            this.TelemetryLossOption_3.Name = "TelemetryLossOption_3";
            this.TelemetryLossOption_3.Size = new System.Drawing.Size(286, 21);
            this.TelemetryLossOption_3.TabIndex = 15;
            this.TelemetryLossOption_3.Text = "The \'Return\' mode is activated.";
            // 
            // TelemetryLossOption_2
            // 
            this.TelemetryLossOption_2.Location = new System.Drawing.Point(6, 46);
            this.TelemetryLossOption_2.Name = "TelemetryLossOption_2";
            this.TelemetryLossOption_2.Size = new System.Drawing.Size(286, 21);
            this.TelemetryLossOption_2.TabIndex = 14;
            this.TelemetryLossOption_2.TabStop = true;
            this.TelemetryLossOption_2.Text = "Switch to \'Loiter\' mode.";
            // 
            // TelemetryLossOption_1
            // 
            this.TelemetryLossOption_1.Checked = true;
            this.TelemetryLossOption_1.Location = new System.Drawing.Point(6, 19);
            this.TelemetryLossOption_1.Name = "TelemetryLossOption_1";
            this.TelemetryLossOption_1.Size = new System.Drawing.Size(286, 21);
            this.TelemetryLossOption_1.TabIndex = 13;
            this.TelemetryLossOption_1.TabStop = true;
            this.TelemetryLossOption_1.Text = "No Action, the current Flight mode is not changed.";
            // 
            // ToolTipIcon_14
            // 
            this.ToolTipIcon_14.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_14.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_14.Location = new System.Drawing.Point(298, 102);
            this.ToolTipIcon_14.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_14.Name = "ToolTipIcon_14";
            this.ToolTipIcon_14.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_14.TabIndex = 21;
            this.ToolTipIcon_14.TabStop = false;
            // 
            // TB_DataLinkLossTimeout
            // 
            this.TB_DataLinkLossTimeout.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_DataLinkLossTimeout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_DataLinkLossTimeout.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_DataLinkLossTimeout.Location = new System.Drawing.Point(194, 132);
            this.TB_DataLinkLossTimeout.Name = "TB_DataLinkLossTimeout";
            this.TB_DataLinkLossTimeout.Size = new System.Drawing.Size(121, 20);
            this.TB_DataLinkLossTimeout.TabIndex = 12;
            // 
            // ToolTipIcon_13
            // 
            this.ToolTipIcon_13.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_13.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_13.Location = new System.Drawing.Point(298, 74);
            this.ToolTipIcon_13.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_13.Name = "ToolTipIcon_13";
            this.ToolTipIcon_13.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_13.TabIndex = 20;
            this.ToolTipIcon_13.TabStop = false;
            // 
            // darkLabel7
            // 
            this.darkLabel7.AutoSize = true;
            this.darkLabel7.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel7.Location = new System.Drawing.Point(4, 133);
            this.darkLabel7.Name = "darkLabel7";
            this.darkLabel7.Size = new System.Drawing.Size(136, 13);
            this.darkLabel7.TabIndex = 11;
            this.darkLabel7.Text = "Data Link Loss Timeout (s):";
            // 
            // ToolTipIcon_12
            // 
            this.ToolTipIcon_12.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_12.Location = new System.Drawing.Point(298, 46);
            this.ToolTipIcon_12.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_12.Name = "ToolTipIcon_12";
            this.ToolTipIcon_12.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_12.TabIndex = 19;
            this.ToolTipIcon_12.TabStop = false;
            // 
            // ToolTipIcon_11
            // 
            this.ToolTipIcon_11.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_11.Location = new System.Drawing.Point(298, 19);
            this.ToolTipIcon_11.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_11.Name = "ToolTipIcon_11";
            this.ToolTipIcon_11.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_11.TabIndex = 18;
            this.ToolTipIcon_11.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.ToolTipIcon_19);
            this.groupBox4.Controls.Add(this.ToolTipIcon_20);
            this.groupBox4.Controls.Add(this.ToolTipIcon_18);
            this.groupBox4.Controls.Add(this.darkLabel5);
            this.groupBox4.Controls.Add(this.ToolTipIcon_17);
            this.groupBox4.Controls.Add(this.darkLabel1);
            this.groupBox4.Controls.Add(this.ToolTipIcon_16);
            this.groupBox4.Controls.Add(this.GeoBreachOption_4);
            this.groupBox4.Controls.Add(this.ToolTipIcon_15);
            this.groupBox4.Controls.Add(this.GeoBreachOption_3);
            this.groupBox4.Controls.Add(this.GeoBreachOption_2);
            this.groupBox4.Controls.Add(this.GeoBreachOption_1);
            this.groupBox4.Controls.Add(this.TB_GeofenceAltitude);
            this.groupBox4.Controls.Add(this.TB_GeofenceRadius);
            this.groupBox4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox4.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox4.Location = new System.Drawing.Point(341, 247);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(322, 179);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Geofence breach action";
            // 
            // ToolTipIcon_19
            // 
            this.ToolTipIcon_19.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_19.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_19.Location = new System.Drawing.Point(300, 130);
            this.ToolTipIcon_19.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_19.Name = "ToolTipIcon_19";
            this.ToolTipIcon_19.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_19.TabIndex = 27;
            this.ToolTipIcon_19.TabStop = false;
            // 
            // ToolTipIcon_20
            // 
            this.ToolTipIcon_20.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_20.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_20.Location = new System.Drawing.Point(300, 155);
            this.ToolTipIcon_20.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_20.Name = "ToolTipIcon_20";
            this.ToolTipIcon_20.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_20.TabIndex = 26;
            this.ToolTipIcon_20.TabStop = false;
            // 
            // ToolTipIcon_18
            // 
            this.ToolTipIcon_18.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_18.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_18.Location = new System.Drawing.Point(300, 102);
            this.ToolTipIcon_18.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_18.Name = "ToolTipIcon_18";
            this.ToolTipIcon_18.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_18.TabIndex = 25;
            this.ToolTipIcon_18.TabStop = false;
            // 
            // darkLabel5
            // 
            this.darkLabel5.AutoSize = true;
            this.darkLabel5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel5.Location = new System.Drawing.Point(4, 155);
            this.darkLabel5.Name = "darkLabel5";
            this.darkLabel5.Size = new System.Drawing.Size(84, 13);
            this.darkLabel5.TabIndex = 22;
            this.darkLabel5.Text = "Max altitude (m):";
            // 
            // ToolTipIcon_17
            // 
            this.ToolTipIcon_17.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_17.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_17.Location = new System.Drawing.Point(300, 74);
            this.ToolTipIcon_17.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_17.Name = "ToolTipIcon_17";
            this.ToolTipIcon_17.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_17.TabIndex = 24;
            this.ToolTipIcon_17.TabStop = false;
            // 
            // darkLabel1
            // 
            this.darkLabel1.AutoSize = true;
            this.darkLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel1.Location = new System.Drawing.Point(4, 130);
            this.darkLabel1.Name = "darkLabel1";
            this.darkLabel1.Size = new System.Drawing.Size(78, 13);
            this.darkLabel1.TabIndex = 21;
            this.darkLabel1.Text = "Max radius (m):";
            // 
            // ToolTipIcon_16
            // 
            this.ToolTipIcon_16.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_16.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_16.Location = new System.Drawing.Point(300, 46);
            this.ToolTipIcon_16.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_16.Name = "ToolTipIcon_16";
            this.ToolTipIcon_16.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_16.TabIndex = 23;
            this.ToolTipIcon_16.TabStop = false;
            // 
            // GeoBreachOption_4
            // 
            this.GeoBreachOption_4.Location = new System.Drawing.Point(6, 102);
            this.GeoBreachOption_4.Name = "GeoBreachOption_4";
            this.GeoBreachOption_4.Size = new System.Drawing.Size(286, 21);
            this.GeoBreachOption_4.TabIndex = 20;
            this.GeoBreachOption_4.Text = "The \'Return\' mode is activated.";
            // 
            // ToolTipIcon_15
            // 
            this.ToolTipIcon_15.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_15.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_15.Location = new System.Drawing.Point(300, 19);
            this.ToolTipIcon_15.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_15.Name = "ToolTipIcon_15";
            this.ToolTipIcon_15.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_15.TabIndex = 22;
            this.ToolTipIcon_15.TabStop = false;
            // 
            // GeoBreachOption_3
            // 
            this.GeoBreachOption_3.Location = new System.Drawing.Point(6, 74);
            this.GeoBreachOption_3.Name = "GeoBreachOption_3";
            this.GeoBreachOption_3.Size = new System.Drawing.Size(286, 21);
            this.GeoBreachOption_3.TabIndex = 19;
            this.GeoBreachOption_3.TabStop = true;
            this.GeoBreachOption_3.Text = "Switch to \'Loiter\' mode.";
            // 
            // GeoBreachOption_2
            // 
            this.GeoBreachOption_2.Location = new System.Drawing.Point(6, 46);
            this.GeoBreachOption_2.Name = "GeoBreachOption_2";
            this.GeoBreachOption_2.Size = new System.Drawing.Size(286, 21);
            this.GeoBreachOption_2.TabIndex = 18;
            this.GeoBreachOption_2.Text = "Only display warning messages.";
            // 
            // GeoBreachOption_1
            // 
            this.GeoBreachOption_1.Checked = true;
            this.GeoBreachOption_1.Location = new System.Drawing.Point(6, 19);
            this.GeoBreachOption_1.Name = "GeoBreachOption_1";
            this.GeoBreachOption_1.Size = new System.Drawing.Size(286, 21);
            this.GeoBreachOption_1.TabIndex = 17;
            this.GeoBreachOption_1.TabStop = true;
            this.GeoBreachOption_1.Text = "No Action, the current Flight mode is not changed.";
            // 
            // TB_GeofenceAltitude
            // 
            this.TB_GeofenceAltitude.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_GeofenceAltitude.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_GeofenceAltitude.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_GeofenceAltitude.Location = new System.Drawing.Point(196, 154);
            this.TB_GeofenceAltitude.Name = "TB_GeofenceAltitude";
            this.TB_GeofenceAltitude.Size = new System.Drawing.Size(96, 20);
            this.TB_GeofenceAltitude.TabIndex = 14;
            // 
            // TB_GeofenceRadius
            // 
            this.TB_GeofenceRadius.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_GeofenceRadius.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_GeofenceRadius.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_GeofenceRadius.Location = new System.Drawing.Point(196, 128);
            this.TB_GeofenceRadius.Name = "TB_GeofenceRadius";
            this.TB_GeofenceRadius.Size = new System.Drawing.Size(96, 20);
            this.TB_GeofenceRadius.TabIndex = 13;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.ToolTipIcon_23);
            this.groupBox5.Controls.Add(this.ToolTipIcon_22);
            this.groupBox5.Controls.Add(this.RTL_Type3);
            this.groupBox5.Controls.Add(this.RTL_Type2);
            this.groupBox5.Controls.Add(this.RTL_Type1);
            this.groupBox5.Controls.Add(this.RTL_Type0);
            this.groupBox5.Controls.Add(this.TB_RTL_LoiterAltitude);
            this.groupBox5.Controls.Add(this.darkLabel13);
            this.groupBox5.Controls.Add(this.TB_RTL_Altitude);
            this.groupBox5.Controls.Add(this.darkLabel10);
            this.groupBox5.Controls.Add(this.ToolTipIcon_1);
            this.groupBox5.Controls.Add(this.ToolTipIcon_2);
            this.groupBox5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox5.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox5.Location = new System.Drawing.Point(13, 13);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(322, 227);
            this.groupBox5.TabIndex = 4;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Return home settings";
            // 
            // ToolTipIcon_23
            // 
            this.ToolTipIcon_23.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_23.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_23.Location = new System.Drawing.Point(298, 108);
            this.ToolTipIcon_23.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_23.Name = "ToolTipIcon_23";
            this.ToolTipIcon_23.Size = new System.Drawing.Size(15, 15);
            this.ToolTipIcon_23.TabIndex = 29;
            this.ToolTipIcon_23.TabStop = false;
            // 
            // ToolTipIcon_22
            // 
            this.ToolTipIcon_22.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_22.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_22.Location = new System.Drawing.Point(298, 75);
            this.ToolTipIcon_22.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_22.Name = "ToolTipIcon_22";
            this.ToolTipIcon_22.Size = new System.Drawing.Size(15, 15);
            this.ToolTipIcon_22.TabIndex = 28;
            this.ToolTipIcon_22.TabStop = false;
            // 
            // RTL_Type3
            // 
            this.RTL_Type3.Location = new System.Drawing.Point(6, 108);
            this.RTL_Type3.Name = "RTL_Type3";
            this.RTL_Type3.Size = new System.Drawing.Size(286, 32);
            this.RTL_Type3.TabIndex = 27;
            this.RTL_Type3.TabStop = true;
            this.RTL_Type3.Text = "Return via direct path to closest destination: home, start of mission landing pat" +
    "ern or safe point";
            // 
            // RTL_Type2
            // 
            this.RTL_Type2.Location = new System.Drawing.Point(6, 74);
            this.RTL_Type2.Name = "RTL_Type2";
            this.RTL_Type2.Size = new System.Drawing.Size(286, 32);
            this.RTL_Type2.TabIndex = 26;
            this.RTL_Type2.TabStop = true;
            this.RTL_Type2.Text = "Return type uses the mission (if defined) to provide a safe return path";
            // 
            // RTL_Type1
            // 
            this.RTL_Type1.Location = new System.Drawing.Point(6, 48);
            this.RTL_Type1.Name = "RTL_Type1";
            this.RTL_Type1.Size = new System.Drawing.Size(286, 21);
            this.RTL_Type1.TabIndex = 25;
            this.RTL_Type1.TabStop = true;
            this.RTL_Type1.Text = "Return to a planned mission landing.";
            // 
            // RTL_Type0
            // 
            this.RTL_Type0.Checked = true;
            this.RTL_Type0.Location = new System.Drawing.Point(6, 19);
            this.RTL_Type0.Name = "RTL_Type0";
            this.RTL_Type0.Size = new System.Drawing.Size(286, 21);
            this.RTL_Type0.TabIndex = 24;
            this.RTL_Type0.TabStop = true;
            this.RTL_Type0.Text = "Return to arming position via direct path.";
            // 
            // TB_RTL_LoiterAltitude
            // 
            this.TB_RTL_LoiterAltitude.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_RTL_LoiterAltitude.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_RTL_LoiterAltitude.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_RTL_LoiterAltitude.Location = new System.Drawing.Point(194, 174);
            this.TB_RTL_LoiterAltitude.Name = "TB_RTL_LoiterAltitude";
            this.TB_RTL_LoiterAltitude.Size = new System.Drawing.Size(121, 20);
            this.TB_RTL_LoiterAltitude.TabIndex = 22;
            // 
            // darkLabel13
            // 
            this.darkLabel13.AutoSize = true;
            this.darkLabel13.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel13.Location = new System.Drawing.Point(7, 176);
            this.darkLabel13.Name = "darkLabel13";
            this.darkLabel13.Size = new System.Drawing.Size(91, 13);
            this.darkLabel13.TabIndex = 21;
            this.darkLabel13.Text = "Loiter Altitude (m):";
            // 
            // TB_RTL_Altitude
            // 
            this.TB_RTL_Altitude.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_RTL_Altitude.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_RTL_Altitude.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_RTL_Altitude.Location = new System.Drawing.Point(194, 148);
            this.TB_RTL_Altitude.Name = "TB_RTL_Altitude";
            this.TB_RTL_Altitude.Size = new System.Drawing.Size(121, 20);
            this.TB_RTL_Altitude.TabIndex = 14;
            // 
            // darkLabel10
            // 
            this.darkLabel10.AutoSize = true;
            this.darkLabel10.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel10.Location = new System.Drawing.Point(7, 150);
            this.darkLabel10.Name = "darkLabel10";
            this.darkLabel10.Size = new System.Drawing.Size(125, 13);
            this.darkLabel10.TabIndex = 13;
            this.darkLabel10.Text = "Return home altitude (m):";
            // 
            // ToolTipIcon_1
            // 
            this.ToolTipIcon_1.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_1.Location = new System.Drawing.Point(298, 21);
            this.ToolTipIcon_1.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_1.Name = "ToolTipIcon_1";
            this.ToolTipIcon_1.Size = new System.Drawing.Size(15, 15);
            this.ToolTipIcon_1.TabIndex = 8;
            this.ToolTipIcon_1.TabStop = false;
            // 
            // ToolTipIcon_2
            // 
            this.ToolTipIcon_2.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_2.Location = new System.Drawing.Point(298, 48);
            this.ToolTipIcon_2.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_2.Name = "ToolTipIcon_2";
            this.ToolTipIcon_2.Size = new System.Drawing.Size(15, 15);
            this.ToolTipIcon_2.TabIndex = 9;
            this.ToolTipIcon_2.TabStop = false;
            // 
            // BTN_Apply
            // 
            this.BTN_Apply.Location = new System.Drawing.Point(3, 3);
            this.BTN_Apply.Name = "BTN_Apply";
            this.BTN_Apply.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Apply.Size = new System.Drawing.Size(102, 27);
            this.BTN_Apply.TabIndex = 5;
            this.BTN_Apply.Text = "Apply Settings";
            this.BTN_Apply.Click += new System.EventHandler(this.BTN_Apply_Click);
            // 
            // darkButton2
            // 
            this.darkButton2.Location = new System.Drawing.Point(111, 3);
            this.darkButton2.Name = "darkButton2";
            this.darkButton2.Padding = new System.Windows.Forms.Padding(5);
            this.darkButton2.Size = new System.Drawing.Size(102, 27);
            this.darkButton2.TabIndex = 6;
            this.darkButton2.Text = "Close";
            this.darkButton2.Click += new System.EventHandler(this.darkButton2_Click);
            // 
            // uiToolTip
            // 
            this.uiToolTip.AutomaticDelay = 32767;
            this.uiToolTip.AutoPopDelay = 32767;
            this.uiToolTip.InitialDelay = 500;
            this.uiToolTip.ReshowDelay = 100;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.AutoScrollMargin = new System.Drawing.Size(20, 20);
            this.panel1.Controls.Add(this.groupBox6);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.groupBox4);
            this.panel1.Controls.Add(this.groupBox5);
            this.panel1.Controls.Add(this.GB_LowBatteryActions);
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10);
            this.panel1.Size = new System.Drawing.Size(816, 685);
            this.panel1.TabIndex = 7;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.ToolTipIcon_21);
            this.groupBox6.Controls.Add(this.TB_CruiseAirspeed);
            this.groupBox6.Controls.Add(this.darkLabel8);
            this.groupBox6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox6.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox6.Location = new System.Drawing.Point(341, 432);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(322, 51);
            this.groupBox6.TabIndex = 5;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Default airspeed settings";
            // 
            // ToolTipIcon_21
            // 
            this.ToolTipIcon_21.BackgroundImage = global::torsaFen.Properties.Resources.questionMark;
            this.ToolTipIcon_21.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ToolTipIcon_21.Location = new System.Drawing.Point(301, 22);
            this.ToolTipIcon_21.Margin = new System.Windows.Forms.Padding(2);
            this.ToolTipIcon_21.Name = "ToolTipIcon_21";
            this.ToolTipIcon_21.Size = new System.Drawing.Size(16, 16);
            this.ToolTipIcon_21.TabIndex = 27;
            this.ToolTipIcon_21.TabStop = false;
            // 
            // TB_CruiseAirspeed
            // 
            this.TB_CruiseAirspeed.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_CruiseAirspeed.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_CruiseAirspeed.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_CruiseAirspeed.Location = new System.Drawing.Point(196, 19);
            this.TB_CruiseAirspeed.Name = "TB_CruiseAirspeed";
            this.TB_CruiseAirspeed.Size = new System.Drawing.Size(96, 20);
            this.TB_CruiseAirspeed.TabIndex = 24;
            // 
            // darkLabel8
            // 
            this.darkLabel8.AutoSize = true;
            this.darkLabel8.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel8.Location = new System.Drawing.Point(6, 22);
            this.darkLabel8.Name = "darkLabel8";
            this.darkLabel8.Size = new System.Drawing.Size(149, 13);
            this.darkLabel8.TabIndex = 23;
            this.darkLabel8.Text = "Mission cruise airspeed  (m/s):";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.darkButton2);
            this.panel2.Controls.Add(this.BTN_Apply);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(10, 641);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(796, 34);
            this.panel2.TabIndex = 0;
            // 
            // darkLabel2
            // 
            this.darkLabel2.AutoSize = true;
            this.darkLabel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel2.Location = new System.Drawing.Point(4, 160);
            this.darkLabel2.Name = "darkLabel2";
            this.darkLabel2.Size = new System.Drawing.Size(132, 13);
            this.darkLabel2.TabIndex = 22;
            this.darkLabel2.Text = "Show warning Timeout (s):";
            // 
            // TB_TelemetryLostWarningTimeout
            // 
            this.TB_TelemetryLostWarningTimeout.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_TelemetryLostWarningTimeout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_TelemetryLostWarningTimeout.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_TelemetryLostWarningTimeout.Location = new System.Drawing.Point(194, 158);
            this.TB_TelemetryLostWarningTimeout.Name = "TB_TelemetryLostWarningTimeout";
            this.TB_TelemetryLostWarningTimeout.Size = new System.Drawing.Size(121, 20);
            this.TB_TelemetryLostWarningTimeout.TabIndex = 23;
            // 
            // SafetyConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panel1);
            this.Name = "SafetyConfig";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(826, 695);
            this.Tag = "SafetyConfigTool";
            this.GB_LowBatteryActions.ResumeLayout(false);
            this.GB_LowBatteryActions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_5)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_9)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_11)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_19)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_20)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_18)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_17)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_15)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_23)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_2)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ToolTipIcon_21)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
