/*
 * Carries the main window's top-bar, menu and connection actions: an update check, map follow and
 * fullscreen modes, day/night theming, font scaling, document docking, log export and reporting,
 * relay buttons, GNSS switching and emergency disarm. Button and menu handlers mostly check that a
 * MavConnection exists, ask for confirmation where the action is risky, then send one MAVLink
 * command and report the outcome to the DockMessages pane through Translate.MessageColorManager.
 * Several handlers share form state: isDayMode drives both the theme and the choice of icons,
 * _dockMap holds the follow mode, RelayUi holds the relay labels, and _px4Shell with
 * _px4ConsoleForm holds the console. Transport events can arrive off the UI thread, so the
 * console-related handlers marshal back with BeginInvoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Docking;
using DarkUI.Forms;
using MavLinkNet;
using torsaFen.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.Forms.Docking;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using torsaFen.IxvaRex.Events;
using torsaFen.ModuleManager;
using torsaFen.Properties;

namespace torsaFen
{
    public partial class MainView : Form
    {
        private void upDateReminder()
        {
            // Builds the download URL from the UpdateServer setting, falling back to the built-in
            // host, and then asks the same server for its latest published version.
            using (UpdateWizard wizard = new UpdateWizard())
            {
                wizard.updateURL = (Utilities.Settings.Instance["UpdateServer"] ?? "https://updates.example") + "/pub/gcs/";

                bool newVersionAvailable = false;
                string pubVersion = "";

                try
                {
                    // Blocks on the task's Result, so this call waits for the network reply before
                    // the rest of the method runs.
                    SoftwareVersion version = wizard
                        .CheckForUpdateService((Utilities.Settings.Instance["UpdateServer"] ?? "https://updates.example") + "/gcs-manager/SoftwareVersion/latest")
                        .Result;

                    // Split and parse the running version into 4 components
                    string[] productNumbers = Application.ProductVersion.Split('.');
                    // Needs a four-part product version; with fewer parts the indexing throws, and
                    // the catch below ends the check silently.
                    Version currentVersion = new Version(
                        int.Parse(productNumbers[0]),
                        int.Parse(productNumbers[1]),
                        int.Parse(productNumbers[2]),
                        int.Parse(productNumbers[3])
                    );

                    Version publishedVersion = new Version(version.Version);
                    pubVersion = publishedVersion.ToString();

                    if (currentVersion < publishedVersion)
                    {
                        newVersionAvailable = true;
                    }

                    if (newVersionAvailable)
                    {
                        // The three messages are added in this order, so the pane lists the menu
                        // hint first, then the new version, then the current one.
                        Translate.MessageColorManager.AddMessage("\r\nPlease refer to menu : Tools => Check For updates \n\r ", "GCS", "", "DockMessages", false);

                        Translate.MessageColorManager.AddMessage("\r\nNew version " + pubVersion + " Drone Intelligence is available!\n\r", "GCS", "",
                            "DockMessages", false);
                        Translate.MessageColorManager.AddMessage("Your Current Version is : " + currentVersion, "GCS", "",
                            "DockMessages", false);
                    }
                }
                catch
                {
                    // Ignore remote check failures
                }
            }
        }

        private void HookEventsTopActions()
        {
            // The map's follow-status event calls ToggleFollowUAV with a null sender, and that
            // method returns at once on a null sender.
            _dockMap.FollowUAV_StatusChanged += (sender, e) => ToggleFollowUAV(null, null);

            BTN_Fullscreen.Click += (sender, e) => ToggleFullScreen();

            BTN_ShowDistances.Click += (sender, e) =>
            {
                // Flips the flag and then regenerates the route, so the distance labels are
                // redrawn or removed right away.
                _dockMap.DisplayDistances = !_dockMap.DisplayDistances;
                _dockMap.GenerateFlightRoute();
            };

            BTN_TurnGPS_On_Off.Click += (sender, e) => TurnGPS_On_Off();
            disarmToolStripMenuItem.Click += (sender, e) => Emergency_Disarm();
            // best position refinement
            BT_refinePosition.Click += _dockMap.refineUavGPSPosition;

            // right-click the connection-quality signal: pick which link to show
            sQualityIndicator.MouseDown += SQualityIndicator_Click;
        }

        /// <summary>
        /// Rebuilds the menu on every right click, so it always lists the manager's current
        /// connections; left clicks do nothing.
        /// </summary>
        private void SQualityIndicator_Click(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                activeConnectionsContextMenu.Items.Clear();

                foreach (var conn in mavManager.GetAllConnections())
                {
                    var newItem = new ToolStripMenuItem(conn.ConnectionName);
                    // Disconnected links still appear but cannot be picked.
                    newItem.Enabled = conn.IsConnected;
                    newItem.Click += (s, itemArgs) =>
                    {
                        lock (ActiveConnection)
                        {
                            // Stores the link's name; other code compares ActiveConnection by
                            // name, as the Checked test below does.
                            ActiveConnection = newItem.Text;
                        }
                    };

                    // Marks the entry whose name equals the stored active name, so at most one
                    // entry of each name shows a tick.
                    newItem.Checked = ActiveConnection.Equals(conn.ConnectionName);
                    activeConnectionsContextMenu.Items.Add(newItem);
                }
                activeConnectionsContextMenu.Show(Cursor.Position);
            }
        }
        private void dayNightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reads isDayMode before ToggleColorTheme flips it, so a day-mode window gets plus_b,
            // the icon used after the switch to night.
            BT_refinePosition.Image = isDayMode ? Resources.plus_b : Resources.plus;
            ToggleColorTheme();
        }

        /// <summary>
        /// Does nothing without a live connection; otherwise it reads the vehicle's GNSS switch and
        /// either turns GNSS on straight away or, after checks and a confirmation, turns it off.
        /// </summary>
        public void TurnGPS_On_Off()
        {
            if (MavConnection == null || !IsConnected)
                return;

            GnssStatus gnss = MavConnection.Gnss;
            // Refreshes before reading Switch, so the decision uses the latest known state rather
            // than a cached one.
            gnss.Refresh();

            // An Unknown state sends nothing and asks the operator to retry, because neither on
            // nor off can be chosen safely.
            if (gnss.Switch == GnssStatus.SwitchState.Unknown)
            {
                Translate.MessageColorManager.AddMessage("GNSS state not known yet, try again in a moment", "GCS", "Warning", "DockMessages", false);
                return;
            }

            if (gnss.Switch == GnssStatus.SwitchState.Off)
            {
                // Turning GNSS on needs no confirmation; the callback reports the vehicle's answer
                // once it arrives.
                MavConnection.doGPS_on(result => reportGpsSwitchResult("GNSS ON", result));
                return;
            }

            // on PX4 v1.11 GNSS OFF is only sent when these parameters are set for it
            try
            {
                // Starts as true, so on any firmware other than "1.11" the parameter test is
                // skipped and the method goes on to confirmation.
                bool refuses = true;
                // On "1.11" the value stays true only when all four parameters hold the listed
                // values; the last one only needs to be at least the given value, not equal to it.
                if (anyPx4.GcsVersionString == "1.11")
                    refuses = MavConnection.ParamList[GetInstance().anyPx4.GetParamName("CBRK_VELPOSERR", false)].Value == 201607.0
                           && MavConnection.ParamList[GetInstance().anyPx4.GetParamName("MAV_USEHILGPS", false)].Value == 1.0
                           && MavConnection.ParamList[GetInstance().anyPx4.GetParamName("NAV_GPSF_LT", false)].Value == 0.0
                           && MavConnection.ParamList[GetInstance().anyPx4.GetParamName("EKF2_NOAID_TOUT", false)].Value >= 20000000.0;
                // If any parameter differs, nothing is sent and the warning names all four
                // parameters the operator must set.
                if (!refuses)
                {
                    Translate.MessageColorManager.AddMessage("GNSS OFF not sent: PX4 v1.11 needs CBRK_VELPOSERR, MAV_USEHILGPS, NAV_GPSF_LT, EKF2_NOAID_TOUT set for it", "GCS", "Warning", "DockMessages", false);
                    return;
                }
            }
            catch (Exception ex)
            {
                // A parameter that is absent from ParamList or cannot be looked up lands here; the
                // command is then not sent and the reason goes to both the log and the message
                // pane.
                log.Error("TurnGPS_On_Off: GNSS OFF check failed", ex);
                Translate.MessageColorManager.AddMessage("GNSS OFF not sent: " + ex.Message, "GCS", "Warning", "DockMessages", false);
                return;
            }

            RedConfirmationDialog confirm = new RedConfirmationDialog(
                                    "TURN GPS OFF",
                                    "Disable onboard GPS?",
                                    "Yes",
                                    "No"
                                    );

            // Only Abort cancels; any other dialog result goes on to send the off command.
            if (confirm.Result == DialogResult.Abort)
            {
                return;
            }

            MavConnection.doGPS_off(result => reportGpsSwitchResult("GNSS OFF", result));
        }

        // Reports whether the vehicle took the GNSS switch
        private static void reportGpsSwitchResult(string action, MavLinkNet.MavResult result)
        {
            // ACCEPTED is a confirmation and FAILED is reported as no answer; every other
            // MAV_RESULT, such as DENIED or UNSUPPORTED, is printed by its enum name as not
            // applied.
            switch (result)
            {
                case MavLinkNet.MavResult.MAV_RESULT_ACCEPTED:
                    Translate.MessageColorManager.AddMessage(action + " confirmed", "GCS", "", "DockMessages", false);
                    break;
                case MavLinkNet.MavResult.MAV_RESULT_FAILED:
                    Translate.MessageColorManager.AddMessage(action + ": no answer from the vehicle", "GCS", "Warning", "DockMessages", false);
                    break;
                default:
                    Translate.MessageColorManager.AddMessage(string.Format("{0} not applied: {1}", action, result), "GCS", "Warning", "DockMessages", false);
                    break;
            }
        }

        /// <summary>
        /// Asks for confirmation and then sends the disarm; without a connection the method returns
        /// before the dialog is shown.
        /// </summary>
        public void Emergency_Disarm()
        {
            if (!IsConnected) return;

            RedConfirmationDialog confirmationToForce =
            new RedConfirmationDialog(
            "EMERGENCY DISARM",
            "Are you sure to DISARM?",
            "Yes",
            "No"
            );

            // Abort is the only result that cancels, the same rule TurnGPS_On_Off uses.
            if (confirmationToForce.Result == DialogResult.Abort)
            {
                return;
            }
            else
            {
                try
                {
                    // A failure is logged and reported to the operator.
                    if (!MavConnection.doEmergencyDisarm())
                    {
                        // A false return means the command did not leave the ground station, and
                        // the operator sees this in the message pane as well as the log.
                        log.Error("Emergency Disarm failed: not sent");
                        Translate.MessageColorManager.AddMessage("EMERGENCY DISARM failed: not sent", "GCS", "Warning", "DockMessages", false);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Emergency Disarm failed", ex);
                    Translate.MessageColorManager.AddMessage("EMERGENCY DISARM failed: " + ex.Message, "GCS", "Warning", "DockMessages", false);
                }
            }
        }

        /// <summary>
        /// Decodes the relay bitmask: each relay owns one bit in item.Mask, and a set bit means on.
        /// </summary>
        public void OnRelayHeartbeatReceived(int mask)
        {
            // The relay menu becomes usable once a relay heartbeat has arrived.
            relayMenu.Enabled = true;

            foreach (var item in RelayUi.Values)
            {
                // Example: mask 0b0101 against an item mask of 0b0100 gives a nonzero result, so
                // that relay is shown as on; against 0b0010 it gives 0, so off.
                bool state = (mask & item.Mask) != 0;
                UpdateRelayState(item.Key, state);
            }
        }

        public void ToggleFollowUAV(object sender, EventArgs e)
        {
            // Only a menu item can choose a mode; null senders and other control types leave the
            // follow mode unchanged.
            if (sender == null) return;

            string name = "";
            // All three labels lose their tick first, so after the switch only the picked mode
            // shows one.
            BTN_NotFollow.Text = "Not follow";
            BTN_UavOnBorder.Text = "Catch at border";
            BTN_UavInCenter.Text = "UAV in center";
            if (sender is ToolStripMenuItem followUAV_Btn)
            {
                name = followUAV_Btn.Name;
            }
            else
            {
                return;
            }
            // Matches on the control's Name; an item whose name is not listed leaves FollowUAV
            // unchanged but the labels stay untouched by a tick.
            switch (name)
            {
                case "BTN_NotFollow":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.NotFollow;
                    BTN_NotFollow.Text = "✅ Not follow";
                    break;

                case "BTN_UavOnBorder":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.FollowUav;
                    BTN_UavOnBorder.Text = "✅ Catch at border";
                    break;

                case "BTN_UavInCenter":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.UavInCenter;
                    BTN_UavInCenter.Text = "✅ UAV in center";
                    break;
            }

            // The follow icon has four variants, on or off in day or night, and the theme chooses
            // which set to use.
            if (_dockMap.FollowUAV != DockMap.Follow_UAV.NotFollow)
            {
                BTN_FollowUAV.Image = isDayMode ? Resources.folowEnabled : Resources.folowEnabled_b;
            }
            else
            {
                BTN_FollowUAV.Image = isDayMode ? Resources.folowDisabled : Resources.folowDisabled_b;
            }
        }

        /// <summary>
        /// Flips isDayMode first and then paints everything from the new value, so callers read the
        /// old value only before calling this.
        /// </summary>
        private void ToggleColorTheme()
        {
            ColorTheme theme = new ColorTheme();
            isDayMode = !isDayMode;
            theme.Theme = (isDayMode == true) ? ColorTheme.ColorScheme.DayMode : ColorTheme.ColorScheme.NightMode;
            // ApplyTheme covers the form's own controls; docked tool windows keep their own
            // Controls collections and get themed in the loop below.
            theme.ApplyTheme(Controls);
            theme.SwitchIcons(isDayMode ? ColorTheme.ColorScheme.DayMode : ColorTheme.ColorScheme.NightMode);

            foreach (DarkDockContent dock in _toolWindows)
            {
                theme.ApplyTheme(dock.Controls);
            }


            _dockMap.BackColor = theme.BackColor;

            // Only plain buttons and drop-down buttons on the top strip are recoloured; other item
            // types keep their colours.
            foreach (ToolStripItem item in TopMenuToolStrip.Items)
            {
                if (item is ToolStripButton toolButton)
                {
                    toolButton.ForeColor = theme.ForeColor;
                }
                else if (item is ToolStripDropDownButton dropButton)
                {
                    dropButton.ForeColor = theme.ForeColor;
                }
            }
            // Relay labels live inside ToolStripControlHost panels, so the strip loop above does
            // not reach them.
            foreach (var kvp in RelayUi)
            {
                kvp.Value.StateLabel.ForeColor = theme.ForeColor;
                kvp.Value.StateLabel.BackColor = theme.BackColor;
            }
            // Picks icons to match the new mode, reapplying the current follow state so the follow
            // icon still shows on or off.
            if (isDayMode)
            {
                BTN_Fullscreen.Image = Resources.droneSize;
                BTN_ShowDistances.Image = Resources.ruler;
                BTN_FollowUAV.Image = (_dockMap.FollowUAV != DockMap.Follow_UAV.NotFollow) ? Resources.folowEnabled : Resources.folowDisabled;
                BTN_syncDropDown.Image = Resources.sync_b;
                UrgencyToolStripDropDownButton.ForeColor = Color.Orange;
            }
            else
            {
                BTN_Fullscreen.Image = Resources.droneSize_b;
                BTN_ShowDistances.Image = Resources.ruler_b;
                BTN_FollowUAV.Image = (_dockMap.FollowUAV != DockMap.Follow_UAV.NotFollow) ? Resources.folowEnabled_b : Resources.folowDisabled_b;
                BTN_syncDropDown.Image = Resources.sync;
                UrgencyToolStripDropDownButton.ForeColor = Color.Red;
            }
            sQualityIndicator.ForeColor = theme.ForeColor;
            // Raises the colour-mode event after all recolouring, so subscribers see the final
            // state.
            OnColorModeSwitched(EventArgs.Empty);
        }

        /// <summary>
        /// Switches between a borderless window covering one whole screen and the previous bordered
        /// window.
        /// </summary>
        private void ToggleFullScreen()
        {
            if (!isFullscreen)
            {
                // Remove border
                FormBorderStyle = FormBorderStyle.None;
                // Leaves any maximized state before the size is stored, so the bounds set here and
                // the ones restored later act on a normal window.
                WindowState = FormWindowState.Normal; // allow manual resize
                // Saves the bounds before they change; the restore branch reads them back, so they
                // must be recorded before the resize.
                formPrevSize = Size;
                formPrevLocation = Location;
                // Find the screen the form is currently on
                foreach (Screen screen in Screen.AllScreens)
                {
                    // The screen is chosen by the window's top-left corner; a window dragged
                    // partly off-screen to the left or top matches none of them.
                    if (screen.Bounds.Contains(new Point(this.Left, this.Top)))
                    {
                        // Set form to cover the screen bounds
                        this.Left = screen.Bounds.X;
                        this.Top = screen.Bounds.Y;
                        this.Width = screen.Bounds.Width;
                        this.Height = screen.Bounds.Height;
                        isFullscreen = true;
                        return;
                    }
                }
                // Fallback: set to primary screen
                this.Left = 0;
                // Reached only when no screen contains the top-left corner, and then the primary
                // screen is filled.
                this.Top = 0;
                this.Width = Screen.PrimaryScreen.Bounds.Width;
                this.Height = Screen.PrimaryScreen.Bounds.Height;
                isFullscreen = true;
            }
            else
            {
                // Restores size and location before giving back the border.
                Size = formPrevSize;
                Location = formPrevLocation;
                FormBorderStyle = FormBorderStyle.Sizable;
                WindowState = FormWindowState.Normal; // allow manual resize
                isFullscreen = false;
            }
        }

        /// <summary>
        /// Merges the health report entries named in parts into one indicator piece: any error
        /// beats any warning, a warning beats a present part, and if no listed part is found the
        /// state reads not reported.
        /// </summary>
        private void showSensorPiece(SensorHealthControl.Piece piece, HealthArmingReport.Set set, string label, params string[] parts)
        {
            bool error = false, warning = false, present = false;
            List<string> details = new List<string>();
            foreach (string part in parts)
            {
                // Parts missing from the report are skipped, so they affect neither the state nor
                // the details.
                if (!set.Parts.TryGetValue(part, out HealthArmingReport.Part entry))
                    continue;
                error |= entry.Error;
                warning |= entry.Warning;
                present |= entry.Present;
                details.AddRange(set.ProblemsOfPart(part).Select(p => "• " + p.Text));
            }
            // Example: parts A with Warning and B with Error give "error"; A Present alone gives
            // "OK".
            string state = error ? "error" : warning ? "warning" : present ? "OK" : "not reported";
            // Distinct removes problem lines repeated across parts before they are joined under
            // the label.
            string pieceText = label + ": " + state + (details.Count > 0 ? "\n" + string.Join("\n", details.Distinct()) : "");

            // The flag passed is true only for warning without error.
            sHealthIndicator.SetPiece(piece, warning && !error, pieceText);
        }

        /// <summary>
        /// Configures the timer but leaves it stopped; StartObserverTimer turns it on. Each call
        /// adds another lm handler, so it is meant to run once.
        /// </summary>
        private void InitializeObserverTimer(int interval = 500)
        {
            observerTimer.Enabled = false;
            observerTimer.Interval = interval;
            observerTimer.Tick += lm;
        }

        private void StartObserverTimer()
        {
            observerTimer.Enabled = true;
        }

        private void StopObserverTimer()
        {
            observerTimer.Enabled = false;
        }
        private void manageModulesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateActivateDocument(new ModuleManagerUI(), "ModuleManagerUI");
        }

        /// <summary>
        /// Opens a document under a serialization key, keeping at most one instance per key and
        /// leaving only that document and DockMap open.
        /// </summary>
        public void CreateActivateDocument(DarkDockContent dockContent, string serializationKey)
        {
            dockContent.SerializationKey = serializationKey;
            // The new dockContent is not in the panel yet, so this finds only documents already
            // open with the same key.
            List<DarkDockContent> Is_ModuleManagerUI_available =
                    DockPanel.GetDocuments().FindAll(x => x.SerializationKey.Equals(serializationKey));
            // More than one copy under the key: all are removed, and a fresh copy is added below.
            if (Is_ModuleManagerUI_available.Count > 1)
            {
                foreach (DarkDockContent module in Is_ModuleManagerUI_available)
                {
                    DockPanel.RemoveContent(module);
                }
            }
            else if (Is_ModuleManagerUI_available.Count == 1)
            {
                // Exactly one copy: it is brought to front and the passed dockContent is not
                // added.
                Is_ModuleManagerUI_available[0].Select();
                return;
            }
            ColorTheme theme = new ColorTheme();
            // New content is themed before it is docked, so it appears in the current colours at
            // once.
            theme.Theme = (isDayMode == true) ? ColorTheme.ColorScheme.DayMode : ColorTheme.ColorScheme.NightMode;
            theme.ApplyTheme(dockContent.Controls);
            DockPanel.AddContent(dockContent, DarkDockArea.None);

            // Close all documents except "DockMap" and the "dockContent"
            foreach (var document in DockPanel.GetDocuments())
            {
                // Every other document is closed after the add, so opening a module switches the
                // document area to it, with the map as the only other document kept.
                if (!document.SerializationKey.Equals("DockMap") && !document.SerializationKey.Equals(serializationKey))
                {
                    document.Close();
                }
            }
        }

        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The manual folder is resolved against the process's working directory, not the
            // executable's folder.
            string currentDirectory = Directory.GetCurrentDirectory();
            // Path to the directory
            string filePath = currentDirectory + Path.DirectorySeparatorChar + "Manual" + Path.DirectorySeparatorChar;

            // Check if directory exists
            if (Directory.Exists(filePath))
            {
                // Get all files matching the pattern "Technical_Manual_Songbird*.pdf"
                string[] files = Directory.GetFiles(filePath, @"Technical_Manual_Songbird*.pdf");

                // Opens every matching PDF; with no folder or no match the click does nothing and
                // shows no message.
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        // Start the file using the default application
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = Program.OnMono ? "xdg-open" : file,
                            Arguments = Program.OnMono ? "\"" + file + "\"" : "",
                            UseShellExecute = true
                        });
                    }
                }
            }
        }

        private void englishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only stores the choice; the new language takes effect after a restart.
            Utilities.Settings.Instance["Language"] = "EN";

            DarkMessageBox.ShowInformation("Please restart GCS to activate changes.",
                                           "Change language",
                                           DarkDialogButton.Ok);

        }

        private void ukrainianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Utilities.Settings.Instance["Language"] = "Uk";

            DarkMessageBox.ShowInformation("Please restart GCS to activate changes..",
                                           "Change language",
                                           DarkDialogButton.Ok);
        }

        private void NoLogEncryptionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Needs a live MavConnection; without one nothing is sent, as with the other MAVLink
            // actions.
            if (MavConnection == null)
                return;
            // The value each menu item writes is fixed by that item: 0 here, 1 and 2 in the next
            // two handlers.
            MavConnection.SetParam("SDLOG_CRYPTO", 0);
        }

        private void LogEncryption1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection == null)
                return;
            MavConnection.SetParam("SDLOG_CRYPTO", 1);
        }

        private void LogEncryption2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection == null)
                return;
            MavConnection.SetParam("SDLOG_CRYPTO", 2);
        }

        private void checkListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            // Path to the directory
            string filePath = currentDirectory + Path.DirectorySeparatorChar + "Manual" + Path.DirectorySeparatorChar;

            // Check if directory exists
            if (Directory.Exists(filePath))
            {
                // Get all files matching the pattern "Preflight_Checklist*.pdf"
                string[] files = Directory.GetFiles(filePath, @"Preflight_Checklist*.pdf");

                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        // Start the file using the default application
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = Program.OnMono ? "xdg-open" : file,
                            Arguments = Program.OnMono ? "\"" + file + "\"" : "",
                            UseShellExecute = true
                        });
                    }
                }
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {

        }

        private void fontSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens without blocking, so the main window stays usable while the font form is open.
            FontSize fsForm = new FontSize(this);
            fsForm.Show();
        }
        /// <summary>
        /// fontSize is a delta added to each current size, not an absolute size; the form and every
        /// nested control get the same delta.
        /// </summary>
        public void ChangeFontSizeForAll(int fontSize)
        {
            //if font size is too small then form cannot be enlarge and fonts become oversize
            //therefore restrict form to make it smaller if fonts are already small
            float smallestSize = this.Font.Size + fontSize;
            // The floor of 5 points blocks fonts too small to read: 9 with -2 gives 7 and is
            // applied, 6 with -2 gives 4 and is skipped.
            if (smallestSize > 5)
            {
                this.Font = new Font(this.Font.FontFamily, smallestSize, FontStyle.Regular);
            }

            foreach (Control ctr in this.Controls)
            {
                ChangeFontSizeForItem(ctr, fontSize);
            }
        }

        /// <summary>
        /// Works recursively, so controls inside group boxes and panels change too; a control held
        /// at its size by the floor still has its children visited.
        /// </summary>
        private void ChangeFontSizeForItem(Control item, int fontSize)
        {
            float smallestSize = item.Font.Size + fontSize;
            if (smallestSize > 5)
            {
                item.Font = new Font(item.Font.FontFamily, smallestSize, FontStyle.Regular);
            }

            //this is to check if the item's controls has any sub control.
            //this is mainly if a control has a child control. example groupbox, panel etc
            if (item != null)
            {
                foreach (Control subItem in item.Controls)
                {
                    ChangeFontSizeForItem(subItem, fontSize);
                }
            }
        }

        /// <summary>
        /// async void, because this is an event handler; the export runs on a worker thread so the
        /// window keeps painting while it works.
        /// </summary>
        private async void ExportTlogToCsv_Click(object sender, EventArgs e)
        {
            string tlog;
            using (var dialog = new OpenFileDialog
            {
                Filter = "tLog file |*.tlog",
                InitialDirectory = Utilities.LogFolders.Tlogs
            })
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                else tlog = dialog.FileName;
            // Cancelling the file dialog returns before this point, so tlog is always set when
            // used here.
            try
            {
                // The wait cursor is reset in finally, so a failed export does not leave it
                // showing.
                Cursor = Cursors.WaitCursor;
                var res = await Task.Run(() => TlogExport.Export(tlog));
                log.Info($"Tlog exported: {res.CsvPath}, {res.Rows} rows from {res.Frames} frames");
                DarkMessageBox.ShowInformation(
                    $"Written: {res.CsvPath}\n{res.Rows} rows from {res.Frames} MAVLink frames.",
                    "Export tlog to CSV", DarkDialogButton.Ok);
            }
            catch (Exception x)
            {
                log.Warning("Tlog export of " + tlog + " failed", x);
                DarkMessageBox.ShowError(
                    "The tlog could not be exported.\n" + x.Message,
                    "Export tlog to CSV", DarkDialogButton.Ok);
            }
            finally { Cursor = Cursors.Default; }
        }

        /// <summary>
        /// The dialog builds the archive; a null Result is treated the same as a cancel.
        /// </summary>
        private void ReportLogs_Click(object sender, EventArgs e)
        {
            LogReport.Result res;
            using (var dialog = new ReportLogsDialog(Text))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK || dialog.Result == null)
                    return;
                res = dialog.Result;
            }
            // The log shows integer kilobytes; the message box shows megabytes to one decimal,
            // e.g. 3,670,016 bytes shows as 3.5 MB.
            log.Info($"Logs reported: {res.ZipPath}, {res.Files} files, {res.Bytes/1024} KB packed into {res.ZipBytes/1024} KB");
            DarkMessageBox.ShowInformation(
                $"Written: {res.ZipPath}\n{res.Files} files, {res.ZipBytes/1048576.0:0.0} MB.",
                "Report logs", DarkDialogButton.Ok);
            // Opens the file browser with the archive selected; if that cannot start, the archive
            // is still written and the error is ignored.
            try { Process.Start("explorer.exe", "/select,\"" + res.ZipPath + "\""); } catch { /* optional convenience */ }
        }

        private void bingHybridMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a network the map reads tiles only from the local cache, so no request is
            // made.
            GMap.NET.GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GMap.NET.MapProviders.BingHybridMapProvider.Instance;
        }

        public static void ReportDebug(string line)
        {
            log.Info(line);
        }

        private void UdpServer_OnRawDatagramReceived(IPEndPoint ep, byte[] data)
        {
            // Do not call anything here that reads raw UDP Receive() - the reader is single-consumer and would be corrupted.
        }
        /// <summary>
        /// Forwards each message received from a UDP client to the vehicle link; packets without a
        /// message, or arriving with no connection, are dropped.
        /// </summary>
        private void UdpServer_OnPacketReceived(object sender, MavLinkNet.MavLinkPacketBase packet)
        {
            if (packet?.Message == null || MavConnection == null)
                return;
                MavConnection.SendMessage(packet.Message);
        }

        /// <summary>
        /// Sends each packet arriving from the vehicle link to every UDP client, making the two
        /// handlers above a two-way relay.
        /// </summary>
        private void UdpServer_OnMavConnection_OnPacketReceived(object sender, MavLinkPacketBase packet)
        {
            if (packet == null)
                return;
            udpServer.SendPacketToAllClients(packet);
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it re-queues itself with BeginInvoke, and
        /// after disposal it returns before touching the menu.
        /// </summary>
        private void UpdatePx4ConsoleMenuState()
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdatePx4ConsoleMenuState));
                return;
            }

            px4ConsoleToolStripMenuItem.Enabled = IsConnected;
        }

        /// <summary>
        /// Removing before adding keeps the handler from being attached twice when this runs more
        /// than once for the same connection.
        /// </summary>
        private void AttachMavlinkTransport()
        {
            if (MavConnection != null)
                MavConnection.OnPacketReceived -= ActiveTransport_OnPacketReceived;
            if (MavConnection != null)
                MavConnection.OnPacketReceived += ActiveTransport_OnPacketReceived;
            // The shell is given the connection even when it is null.
            _px4Shell.AttachTransport(MavConnection);
            UpdatePx4ConsoleMenuState();
        }

        /// <summary>
        /// Unhooks the vehicle link, detaches the console shell and closes any open console window.
        /// </summary>
        private void DetachMavlinkTransport()
        {
            if (MavConnection != null)
                MavConnection.OnPacketReceived -= ActiveTransport_OnPacketReceived;
            _px4Shell.DetachTransport();
            UpdatePx4ConsoleMenuState();

            if (_px4ConsoleForm != null && !_px4ConsoleForm.IsDisposed)
            {
                _px4ConsoleForm.Close();
                // Clearing the reference makes the next console click build a new window on the
                // current shell.
                _px4ConsoleForm = null;
            }
        }

        /// <summary>
        /// Reuses the open console window if there is one; a closed or disposed one is replaced.
        /// </summary>
        private void px4ConsoleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection == null)
                return;

            if (_px4ConsoleForm == null || _px4ConsoleForm.IsDisposed)
                _px4ConsoleForm = new torsaFen.Px4ConsoleForm(_px4Shell);

            _px4ConsoleForm.Show(this);
            _px4ConsoleForm.BringToFront();
            _px4ConsoleForm.Focus();
        }

        /// <summary>
        /// Passes only valid packets that carry a decoded message to the console shell.
        /// </summary>
        private void ActiveTransport_OnPacketReceived(object sender, MavLinkPacketBase packet)
        {
            if (packet == null || !packet.IsValid || packet.Message == null)
                return;

            _px4Shell.HandleIncomingMessage(packet.Message);
        }

        /// <summary>
        /// Reception can end on a transport thread, so detaching is moved onto the UI thread before
        /// the controls are touched.
        /// </summary>
        private void ActiveTransport_OnReceptionEnded(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(DetachMavlinkTransport));
                return;
            }

            DetachMavlinkTransport();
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
        /// Builds one clickable relay entry: a Label inside a Panel, hosted so it can sit in a
        /// ToolStrip. The relay name is the key in RelayUi and must already be there, or the lookup
        /// at the end throws.
        /// </summary>
        ToolStripControlHost CreateRelayControl(string relayName)
        {
            // Label
            string command = relayName;  // key + text as needed for your logic
            // The label shows "name: is OFF" until a relay heartbeat reports the real state.
            string displayText = relayName;

            // create label
            var label = new Label
            {
                AutoSize = false,
                Text = displayText + ": is OFF",
                Tag = command,
                Cursor = Cursors.Hand,
                ForeColor = Color.FromArgb(220, 220, 220),
                BackColor = DarkUI.Config.Colors.GreyBackground,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 3, 6, 3),
                Margin = new Padding(0),
                MinimumSize = new Size(120, 24)
            };

            // create panel and add label
            var container = new Panel
            {
                AutoSize = true,
                Padding = new Padding(6, 3, 6, 3),
                Margin = new Padding(4, 2, 4, 2),
                BackColor = DarkUI.Config.Colors.GreyBackground,
                BorderStyle = BorderStyle.FixedSingle,
                Tag = label,
                Controls = { label }
            };

            // With AutoSize off, the label's width is set by hand from its preferred text width
            // plus 12 pixels of slack.
            label.Location = new Point(0, 0);
            label.Size = new Size(label.PreferredWidth + 12, 24);

            // attach handlers
            label.Click += RelayStateLabel_Click;
            // Both the label and the panel take clicks; the panel's handler reaches the label
            // through its Tag, which is why the label is stored there.
            container.Click += RelayContainer_Click;

            label.MouseEnter += RelayControl_MouseEnter;
            label.MouseLeave += RelayControl_MouseLeave;
            container.MouseEnter += RelayControl_MouseEnter;
            container.MouseLeave += RelayControl_MouseLeave;

            // store label reference for this relay
            RelayUi[command].StateLabel = label;

            // host the panel inside the ToolStrip
            return new ToolStripControlHost(container)
            {
                Margin = new Padding(2, 1, 2, 1),
                Padding = Padding.Empty,
                AutoSize = true
            };
        }

        /// <summary>
        /// Sends panel clicks through the label handler, so a click on the padding acts like a
        /// click on the text.
        /// </summary>
        private void RelayContainer_Click(object sender, EventArgs e)
        {
            if (!(sender is Panel pnl))
                return;

            if (!(pnl.Tag is Label lbl))
                return;
            // reuse the label's click handler so logic stays centralized
            RelayStateLabel_Click(lbl, EventArgs.Empty);
        }

        /// <summary>
        /// Either control may raise the event: a label finds its panel through Parent, a panel
        /// finds its label through Tag, and both are highlighted together.
        /// </summary>
        private void RelayControl_MouseEnter(object sender, EventArgs e)
        {
            // resolve label and parent panel for either sender type
            Panel parentPanel = null;
            Label lbl = null;

            if (sender is Label l)
            {
                lbl = l;
                parentPanel = l.Parent as Panel;
            }
            else if (sender is Panel p)
            {
                parentPanel = p;
                lbl = p.Tag as Label;
            }

            if (parentPanel == null || lbl == null)
                return;

            parentPanel.BackColor = RelayHoverBackColor;
            lbl.BackColor = RelayHoverBackColor;
        }

        /// <summary>
        /// Mirrors the enter handler, then hands both controls back to RestoreRelayBackground.
        /// </summary>
        private void RelayControl_MouseLeave(object sender, EventArgs e)
        {
            Panel parentPanel = null;
            Label lbl = null;

            if (sender is Label l)
            {
                lbl = l;
                parentPanel = l.Parent as Panel;
            }
            else if (sender is Panel p)
            {
                parentPanel = p;
                lbl = p.Tag as Label;
            }

            if (parentPanel == null || lbl == null)
                return;

            RestoreRelayBackground(parentPanel, lbl);
        }

        /// <summary>
        /// Sends the opposite of the stored CurrentState; this handler does not change
        /// CurrentState, and OnRelayHeartbeatReceived passes the reported state to
        /// UpdateRelayState.
        /// </summary>
        private void RelayStateLabel_Click(object sender, EventArgs e)
        {
            if (MavConnection == null)
                return;

            if (!(sender is Label lbl))
                return;

            // Tag holds the relay name set in CreateRelayControl; a missing name or an unknown
            // relay sends nothing.
            var relayName = lbl.Tag as string;
            if (string.IsNullOrEmpty(relayName))
                return;

            if (!RelayUi.TryGetValue(relayName, out var item))
                return;

            // Flashes before sending, so the operator sees the click even before the vehicle
            // answers.
            FlashRelayControl(lbl);
            bool newState = !item.CurrentState;
            MavConnection.relaySwitch(item.Command, newState);
        }


    }
}
