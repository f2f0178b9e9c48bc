/*
 * Handles the main window's menu and toolbar actions. These cover the UA map cache import dialogs
 * and report, clearing the map tile cache, searching the map, and moving waypoints to and from the
 * vehicle on a worker thread. They also cover loading, saving and exporting mission files, the
 * View menu of dockable tool windows, and a simple loiter mission wizard. Most handlers work on
 * the shared `Mission`, `MavConnection` and `_dockMap` objects. The loiter wizard keeps its inputs
 * in form fields (`homePosition`, `takeoffLand_bearing_deg`, `loiter_height_m`, `clockwiseTurn`,
 * `_missionWizard`). It must set these before `simpleLoiterWizard_proceed` runs, either straight
 * away from vehicle telemetry or later from a map click.
 */
using DarkUI.Config;
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using DarkUI.Win32;
using DLogger;
using torsaFen;
using torsaFen.Forms;
using torsaFen.Forms.Docking;
using torsaFen.Forms.Dialogs;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using torsaFen.MissionStorage;
using GMap.NET;
using GMap.NET.CacheProviders;
using GMap.NET.MapProviders;
using MavLinkNet;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;

namespace torsaFen
{
    public partial class MainView : Form
    {
        /// <summary>
        /// Builds a modal dialog with four layer checkboxes, all ticked at first, and turns the
        /// ticked boxes into combined flags. For example, ticking only satellite and OSM gives
        /// `Satellite | Osm`. It returns true only when the user confirms with at least one layer
        /// chosen.
        /// </summary>
        private bool ShowUaMapImportOptionsDialog(out UAMapImportLayers selectedLayers)
        {
            // The out value must be set before any return, so a cancelled dialog hands the caller
            // None.
            selectedLayers = UAMapImportLayers.None;

            // The using blocks dispose the form and every control once the dialog closes, so the
            // checkbox states are read inside the block.
            using (var dialog = new Form())
            using (var satelliteCheckBox = new CheckBox())
            using (var labelsCheckBox = new CheckBox())
            using (var osmCheckBox = new CheckBox())
            using (var genshtabCheckBox = new CheckBox())
            using (var okButton = new Button())
            using (var cancelButton = new Button())
            using (var contentPanel = new FlowLayoutPanel())
            using (var buttonsPanel = new FlowLayoutPanel())
            {
                dialog.Text = "Import UA map cache";
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Width = 420;
                dialog.Height = 235;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowIcon = false;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;

                satelliteCheckBox.Text = "Супутник / UA_SAT imagery";
                labelsCheckBox.Text = "Написи / UA_SAT labels overlay";
                osmCheckBox.Text = "OSM / UA_OSM";
                genshtabCheckBox.Text = "Генштаб / UA_Genshtab";
                satelliteCheckBox.Checked = true;
                labelsCheckBox.Checked = true;
                osmCheckBox.Checked = true;
                genshtabCheckBox.Checked = true;
                satelliteCheckBox.AutoSize = true;
                labelsCheckBox.AutoSize = true;
                osmCheckBox.AutoSize = true;
                genshtabCheckBox.AutoSize = true;

                okButton.Text = "Import";
                okButton.Width = 90;
                okButton.DialogResult = DialogResult.OK;

                cancelButton.Text = "Cancel";
                cancelButton.Width = 90;
                cancelButton.DialogResult = DialogResult.Cancel;

                // Import stays enabled only while at least one box is ticked; unticking all four
                // greys it out.
                Action updateOkState = () => okButton.Enabled =
                    satelliteCheckBox.Checked ||
                    labelsCheckBox.Checked ||
                    osmCheckBox.Checked ||
                    genshtabCheckBox.Checked;
                satelliteCheckBox.CheckedChanged += (sender, args) => updateOkState();
                labelsCheckBox.CheckedChanged += (sender, args) => updateOkState();
                osmCheckBox.CheckedChanged += (sender, args) => updateOkState();
                genshtabCheckBox.CheckedChanged += (sender, args) => updateOkState();

                contentPanel.Dock = DockStyle.Fill;
                contentPanel.FlowDirection = FlowDirection.TopDown;
                contentPanel.WrapContents = false;
                contentPanel.Padding = new Padding(16, 14, 16, 8);
                contentPanel.Controls.Add(satelliteCheckBox);
                contentPanel.Controls.Add(labelsCheckBox);
                contentPanel.Controls.Add(osmCheckBox);
                contentPanel.Controls.Add(genshtabCheckBox);

                buttonsPanel.Dock = DockStyle.Bottom;
                // With right-to-left flow, the Cancel button (added first) sits at the far right
                // and Import lands to its left.
                buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
                buttonsPanel.Height = 44;
                buttonsPanel.Padding = new Padding(8);
                buttonsPanel.Controls.Add(cancelButton);
                buttonsPanel.Controls.Add(okButton);

                dialog.Controls.Add(contentPanel);
                dialog.Controls.Add(buttonsPanel);
                dialog.AcceptButton = okButton;
                dialog.CancelButton = cancelButton;

                // The dialog takes the same day or night colour scheme as the main window, chosen
                // from `isDayMode`.
                ColorTheme themer = new ColorTheme
                {
                    Theme = isDayMode ? ColorTheme.ColorScheme.DayMode : ColorTheme.ColorScheme.NightMode
                };
                themer.ApplyTheme(dialog.Controls);
                // Runs once after theming to set the Import button's starting state; with all
                // boxes ticked it begins enabled.
                updateOkState();

                // Any result other than OK returns false with selectedLayers still None; this
                // covers Cancel, Escape through CancelButton and the close box.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }

                // Each ticked box ORs its own flag into the result, so the four checks are
                // independent.
                if (satelliteCheckBox.Checked)
                {
                    selectedLayers |= UAMapImportLayers.Satellite;
                }

                if (labelsCheckBox.Checked)
                {
                    selectedLayers |= UAMapImportLayers.Labels;
                }

                if (osmCheckBox.Checked)
                {
                    selectedLayers |= UAMapImportLayers.Osm;
                }

                if (genshtabCheckBox.Checked)
                {
                    selectedLayers |= UAMapImportLayers.Genshtab;
                }

                // A second guard on the result, so true always means at least one layer flag is
                // set.
                return selectedLayers != UAMapImportLayers.None;
            }
        }

        /// <summary>
        /// Formats the import result as plain text. A totals line and the cache file path always
        /// appear. A "Layers:" section, one line per layer with its zoom range and imported/total
        /// tile counts, and a "Warnings:" section each appear only when their list is non-empty.
        /// </summary>
        private string BuildUaMapImportReport(UAMapCacheImportResult importResult)
        {
            var report = new StringBuilder();
            report.AppendLine($"Imported {importResult.ImportedTiles} tiles from {importResult.ImportedLayers} layers.");
            report.AppendLine($"Cache file: {importResult.CacheFile}");

            if (importResult.LayerResults.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("Layers:");

                foreach (UAMapLayerImportResult layerResult in importResult.LayerResults)
                {
                    report.AppendLine(
                        $"- {layerResult.LayerName} ({layerResult.ProviderName}): " +
                        $"zoom {layerResult.MinZoom}..{layerResult.MaxZoom}, " +
                        $"max zoom {layerResult.MaxZoom}, " +
                        $"imported {layerResult.ImportedTiles}/{layerResult.TotalEntries} tiles");
                }
            }

            if (importResult.Warnings.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("Warnings:");
                foreach (string warning in importResult.Warnings)
                {
                    report.AppendLine("- " + warning);
                }
            }

            return report.ToString();
        }

        /// <summary>
        /// Shows the report in a read-only, multiline, non-wrapping text box with a monospaced font
        /// and scroll bars, so the user can select and copy the text.
        /// </summary>
        private void ShowCopyableUaMapImportReport(string title, string report)
        {
            using (var reportForm = new Form())
            using (var reportTextBox = new TextBox())
            using (var closeButton = new Button())
            {
                reportForm.Text = title;
                reportForm.StartPosition = FormStartPosition.CenterParent;
                reportForm.Width = 800;
                reportForm.Height = 420;
                reportForm.MinimizeBox = false;
                reportForm.MaximizeBox = true;
                reportForm.ShowIcon = false;

                reportTextBox.Multiline = true;
                reportTextBox.ReadOnly = true;
                reportTextBox.ScrollBars = ScrollBars.Both;
                reportTextBox.WordWrap = false;
                reportTextBox.Dock = DockStyle.Fill;
                reportTextBox.Font = new System.Drawing.Font("Consolas", 9f);
                reportTextBox.Text = report;
                // Puts the caret at the start with nothing selected, so the text does not open
                // highlighted.
                reportTextBox.Select(0, 0);

                closeButton.Text = "Close";
                closeButton.Dock = DockStyle.Bottom;
                closeButton.Height = 32;
                // Giving the Close button the OK result closes the modal form when it is clicked
                // or when Enter triggers it as AcceptButton.
                closeButton.DialogResult = DialogResult.OK;

                reportForm.Controls.Add(reportTextBox);
                reportForm.Controls.Add(closeButton);
                reportForm.AcceptButton = closeButton;
                reportForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Clears the disk and memory tile caches while the map is set to server-only access and an
        /// empty provider. The original mode and provider are restored after the try/catch, so they
        /// come back whether or not clearing threw.
        /// </summary>
        private void cleanMapCacheToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AccessMode origMode = GMaps.Instance.Mode;
            GMapProvider origProvider = _dockMap.MainMap.MapProvider;
            try
            {
                // In ServerOnly mode the map does not read the cache while it is being wiped.
                GMaps.Instance.Mode = AccessMode.ServerOnly;
                GMaps.Instance.PrimaryCache.CleanCache();
                GMaps.Instance.MemoryCache.Clear();
                // The empty provider keeps the map from showing tiles for the cache being cleared.
                _dockMap.MainMap.MapProvider = EmptyProvider.Instance;
                System.Threading.Thread.Sleep(100);

            }
            catch
            {
                // Any exception from the cache calls lands here and shows this message; the
                // restore steps below still run.
                DarkMessageBox.ShowError("Unable to delete cache folder. Folder is read-only.", "Write protection error.", DarkDialogButton.Ok);
            }

            // put back orig. provider
            GMaps.Instance.Mode = origMode;
            _dockMap.MainMap.MapProvider = origProvider;

            // Setting the cache location again points the map back at the configured cache
            // directory after the wipe.
            _dockMap.MainMap.CacheLocation = Settings.GetMapCacheDirectory();
        }
        /// <summary>
        /// Asks for free text and passes it to the map's keyword search to move the view. The
        /// dialog's Result is checked straight after it is built.
        /// </summary>
        public void navigateToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var _vid_dlg = new ValueInputDialog(
                                                "Navigate To", // Title
                                                "", // Message
                                                float.MinValue, // Min value
                                                float.MaxValue, // Max value
                                                false, // Integer
                                                false, // No units
                                                "Confirm", // Confirm button text
                                                "Cancel" // Cancel button text
                                                );

            // The map moves only when the dialog is confirmed; cancelling leaves the view as it
            // was.
            if (_vid_dlg.Result == DialogResult.OK)
            {
                _dockMap.MainMap.SetPositionByKeywords(_vid_dlg.Value);
            }
        }

        /// <summary>
        /// Asks the mission to stop the current transfer with the vehicle.
        /// </summary>
        public void BTN_Cancel_Click(object sender, EventArgs e)
        {
            Mission.DoCancel();
        }

        /// <summary>
        /// Downloads the vehicle's waypoints. It first requires a connection object, an active link
        /// and a mission. It then settles any transfer in progress and runs the download on a
        /// worker thread. If the mission has waypoints afterwards, it zooms the map to fit them.
        /// </summary>
        public async void BTN_Download_Click(object sender, EventArgs e)
        {

            if (MavConnection == null)
            {
                DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkDialogButton.Ok);
                return;
            }
            if (!IsConnected)
            {
                DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkDialogButton.Ok);
                return;
            }
            if (Mission == null)
                return;
            try
            {
                // Only one transfer runs at a time. The user either cancels the running one and
                // clears the flag, or this click is dropped.
                if (Mission.SyncInProgress)
                {
                    if (DarkMessageBox.ShowWarning("Mission uploading in progress, cancel?", "Warning", DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        Mission.DoCancel();
                        Mission.SyncInProgress = false;
                    }
                    else
                        return;
                }
                // The download runs off the UI thread. The progress bar is shown and hidden
                // through the thread-safe property helper because this lambda is not on the UI
                // thread.
                await Task.Run(() =>
                        {
                            ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", true);
                            bool status = Mission.DownloadWPS(MainProgressBar);
                            ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", false);
                            // After a whole download the local mission matches the vehicle, so it
                            // is no longer dirty.
                            Mission.IsDirty = !status;
                        });
            }
            catch (Exception ex)
            {
                // After a failure the bar is hidden and the mission is marked dirty, because the
                // local copy may no longer match the vehicle.
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", false);
                Mission.IsDirty = true;
                log.Error("BTN_Download click action fails.", ex);
            }
            // Runs whether the download succeeded or not; zooming happens only when some waypoints
            // are present.
            if (Mission.WaypointCount > 0)
            {
                try
                {

                    // BeginInvoke needs a window handle, so the zoom is skipped until the map
                    // control has one.
                    if (_dockMap.IsHandleCreated)
                        _dockMap.BeginInvoke(new MethodInvoker(() =>
                        {
                            _dockMap.MapHelper.MapControl.ZoomAndCenterMarkers("objects");
                        }));
                }
                catch (Exception ex)
                {
                    log.Error("Zoom and center markers failed at btn_docnload_click method.", ex);
                }
            }
        }

        /// <summary>
        /// Uploads the local waypoints to the vehicle. It follows the same transfer guard,
        /// worker-thread and progress-bar pattern as the download handler.
        /// </summary>
        public async void BTN_Upload_Click(object sender, EventArgs e)
        {
            if (!IsConnected)
            {
                DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkDialogButton.Ok);
                return;
            }

            // When the vehicle is armed and flying in MISSION mode, the handler returns without
            // uploading and without any message.
            if (MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION") && MavConnection.CurrentState.IsVehicleArmed)
                return;

            try
            {
                if (Mission.SyncInProgress)
                {
                    if (DarkMessageBox.ShowWarning("Mission uploading in progress, cancel?", "Warning", DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        Mission.DoCancel();
                        Mission.SyncInProgress = false;
                    }
                    else
                        return;
                }

                await Task.Run(() =>
                {
                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", true);
                    bool status = Mission.UploadWPS(MainProgressBar);
                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", false);
                    // A successful upload leaves the vehicle holding the local mission, so it is
                    // no longer dirty; a failed one keeps it dirty.
                    Mission.IsDirty = !status;
                });
            }
            catch (Exception ex)
            {
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, "Visible", false);
                Mission.IsDirty = true;
                log.Error("BTN_Upload click action fails.", ex);
            }
        }

        /// <summary>
        /// Opens a .plan file, loads it into the mission and updates the window title. It then
        /// zooms to the mission objects and marks the mission dirty, since the loaded plan has not
        /// been uploaded.
        /// </summary>
        private void loadMissionFromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Mission File|*.plan";
                ofd.ShowDialog();

                var filename = ofd.FileName;

                // The dialog result is not read; File.Exists is the only check, and a cancelled
                // dialog gives no existing file.
                if (File.Exists(filename))
                {
                    Mission.LoadFromFile(filename);
                    UpdateWindowTitle();
                }
            }
            _dockMap.MapHelper.MapControl.ZoomAndCenterMarkers("objects");
            Mission.IsDirty = true;
        }


        /// <summary>
        /// Like loading a mission, but only the geofence is imported from the chosen .plan file.
        /// The map is then zoomed and the mission marked dirty.
        /// </summary>
        private void importGeofenceFromPlanFile(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Mission File|*.plan";
                ofd.ShowDialog();

                var filename = ofd.FileName;

                if (File.Exists(filename))
                {
                    Mission.ImportGeofenceFromFile(filename);
                
                }
            }
            _dockMap.MapHelper.MapControl.ZoomAndCenterMarkers("objects");
            Mission.IsDirty = true;
        }

        /// <summary>
        /// Writes the mission as CSV, offering "export" as the default name. It writes nothing
        /// unless the save dialog returns OK.
        /// </summary>
        private void exportMissionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "CSV File|*.csv";
                sfd.DefaultExt = ".csv";
                sfd.FileName = "export";
                if (sfd.ShowDialog() != DialogResult.OK) return;
                Mission.SaveToFile_CSV(sfd.FileName);
            }

        }

        /// <summary>
        /// Saves the mission as a .plan file and then refreshes the window title.
        /// </summary>
        private void saveMissionToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Mission File|*.plan";
                sfd.DefaultExt = ".plan";
                // The suggested name is the current mission file name. If there is none, it is
                // "mission_" plus the local time in yyyy-MM-dd_HHmmss format.
                sfd.FileName = Mission.MissionFilename.Length <= 0 ? "mission_" + DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd_HHmmss") : Mission.MissionFilename;
                if (sfd.ShowDialog() != DialogResult.OK) return;
                Mission.SaveToFile(sfd.FileName);
                UpdateWindowTitle();
            }
        }

        #region Docking Panel

        /// <summary>
        /// A tool window with no DockPanel is not docked, so it is added; otherwise it is removed,
        /// making each call flip its state.
        /// </summary>
        private void ToggleToolWindow(DarkToolWindow toolWindow)
        {
            if (toolWindow.DockPanel == null)
                DockPanel.AddContent(toolWindow);
            else
                DockPanel.RemoveContent(toolWindow);
        }

        /// <summary>
        /// Rebuilds the View menu from `_toolWindows`. It skips the map window and any tool without
        /// DockText. Each item starts checked when its tool is docked, and a click toggles the tool
        /// and then sets the check mark again.
        /// </summary>
        private void InitWindowMenu()
        {
            // Clear all existing items.
            Menu_View.DropDownItems.Clear();

            // Build window items.
            foreach (DarkDockContent tool in _toolWindows)
            {
                // don't add map window to menu
                if (tool is DockMap)
                    continue;

                if (!string.IsNullOrEmpty(tool.DockText))
                {
                    var item = new ToolStripMenuItem(tool.DockText)
                    {
                        Name = tool.Name
                    };

                    // The check mark shows whether the tool is docked at the time the menu is
                    // built.
                    item.Checked = DockPanel.ContainsContent(tool);
                    item.Click += (sender, e) =>
                    {
                        ToggleToolWindow(tool as DarkToolWindow);
                        (sender as ToolStripMenuItem).Checked = DockPanel.Contains(tool);
                    };

                    Menu_View.DropDownItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Refreshes the View menu check marks without rebuilding it. Each item is matched to its
        /// tool by comparing the item text with DockText.
        /// </summary>
        private void BuildWindowMenu()
        {

            foreach (ToolStripMenuItem item in Menu_View.DropDownItems)
            {
                DarkDockContent tool = _toolWindows.Find(x => x.DockText == item.Text);
                item.Checked = DockPanel.ContainsContent(tool);
            }

        }

        private void planNewMissionToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            createNewMission();
        }

        /// <summary>
        /// Clears the mission and returns true. It returns false and leaves the mission as it is
        /// when the vehicle is armed outside LOITER, or when the user declines to discard existing
        /// waypoints.
        /// </summary>
        private bool createNewMission()
        {
            // With no connection object the armed and mode check is skipped entirely.
            if (MavConnection != null && MavConnection.CurrentState.IsVehicleArmed && !MavConnection.CurrentState.VehicleFlightMode.Equals("LOITER"))
            {
                DarkMessageBox.ShowWarning("Not in loiter mode! Mission can't be cleared now.", "Warning", DarkDialogButton.Ok);
                return false;
            }
            if (Mission.WaypointCount > 0)
            {
                // Confirmation is asked only when the mission has waypoints; an empty mission is
                // cleared without a prompt.
                if (DarkMessageBox.ShowWarning("This action will create a new empty mission. \nContinue?", "Create new mission.", DarkDialogButton.YesNo) == DialogResult.No)
                    return false;
            }
            Mission.ClearMission(false);
            UpdateWindowTitle();
            return true;
        }

        /// <summary>
        /// Starts the simple loiter wizard on a freshly cleared mission. It resets the altitude to
        /// 100 m and the bearing to 0, then picks a home position.
        /// </summary>
        private void simpleLoiterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!createNewMission())
                return;

            loiter_height_m = 100.0;
            takeoffLand_bearing_deg = 0;
            _missionWizard = new MissionStorage.MissionWizard(_dockMap, Mission);

            // With a live vehicle position, home and takeoff bearing come from telemetry and the
            // wizard continues at once.
            if (MavConnection != null && MavConnection.IsConnected && MavConnection.CurrentState.HasVehiclePosition)
            {
                homePosition = MavConnection.CurrentState.VehiclePositionAlt; // vehicle home position
                takeoffLand_bearing_deg = MavConnection.CurrentState.VehicleYaw; // vehicle heading to set as takeoff/ land heading
                simpleLoiterWizard_proceed();
            }
            else
            {
                // fetch a point from the map.
                _dockMap.MainMap.ShowWarningOverlay = true;
                // Otherwise the map enters pick mode, with a prompt, a cross cursor and a one-shot
                // mouse handler. Escape on the form cancels the pick.
                _dockMap.MainMap.CleanWarningMessages();
                _dockMap.MainMap.PushWarningMessage("choose the landing location on the map");
                _dockMap.MainMap.Cursor = Cursors.Cross;
                _dockMap.MainMap.MouseDown += Mission_Wizard_MouseDown;
                GetInstance().KeyDown += escapeToCancel_KeyDown;
            }
        }
        /// <summary>
        /// Handles the single map click of the loiter wizard. Both handlers are removed first, so
        /// later clicks or Escape presses do nothing. The click's pixel position is then turned
        /// into a map coordinate used as home.
        /// </summary>
        private void Mission_Wizard_MouseDown(object sender, MouseEventArgs e)
        {
            _dockMap.MainMap.MouseDown -= Mission_Wizard_MouseDown;
            GetInstance().KeyDown -= escapeToCancel_KeyDown;
            _dockMap.MainMap.Cursor = Cursors.Arrow;
            homePosition = _dockMap.MapHelper.MapControl.FromLocalToLatLng(e.X, e.Y);
            _dockMap.MainMap.CleanWarningMessages();
            simpleLoiterWizard_proceed();
        }

        /// <summary>
        /// Escape ends pick mode by removing both handlers and restoring the cursor; the wizard
        /// does not continue and the mission stays cleared.
        /// </summary>
        private void escapeToCancel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                _dockMap.MainMap.MouseDown -= Mission_Wizard_MouseDown;
                GetInstance().KeyDown -= escapeToCancel_KeyDown;
                _dockMap.MainMap.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Asks in turn for the takeoff bearing, the turn direction and the loiter altitude, then
        /// builds the template mission. Cancelling any dialog stops the wizard with the mission
        /// left empty.
        /// </summary>
        private void simpleLoiterWizard_proceed()
        {
            // The default bearing is the current bearing rounded; for example, a yaw of 87.6 shows
            // as 88. Input is an integer from -360 to 360.
            ValueInputDialog vdTheta = new ValueInputDialog("Enter the takeoff bearing in degrees: [-360:360]",
                                                            $"{Math.Round(takeoffLand_bearing_deg)}", // default vehicle heading
                                                -360, // Min value
                                                360, // Max value
                                                true, // Integer
                                                true, // Units
                                                "Confirm", // Confirm button text
                                                "Cancel" // Cancel button text
                                                );
            if (vdTheta.Result == DialogResult.OK)
            {
                // If the text does not parse, TryParse sets the bearing to 0.
                double.TryParse(vdTheta.Value, out takeoffLand_bearing_deg);
                DirectionInputDialog dvl = new DirectionInputDialog();
                if (dvl.Result == DialogResult.OK) //Clockwise turn
                {
                    clockwiseTurn = dvl.Value;

                    // The altitude dialog accepts integers from 35 to 110 and suggests 100.
                    var _vid_dlg = new ValueInputDialog(
                                                                    "altitude of the loiter [m]", // Title
                                                                    "100", // Message
                                                                    35, // Min value
                                                                    110, // Max value
                                                                    true, // Integer
                                                                    false, // No units
                                                                    "Confirm", // Confirm button text
                                                                    "Cancel" // Cancel button text
                                                                    );

                    if (_vid_dlg.Result == DialogResult.OK)
                    {
                        double.TryParse(_vid_dlg.Value, out loiter_height_m);
                        // Builds the mission from the chosen home position, bearing, altitude and
                        // turn direction.
                        _missionWizard.DoMissionWizardLoiterTemplate1(homePosition, takeoffLand_bearing_deg, loiter_height_m, clockwiseTurn);
                    }
                }
            }
        }

        private void MainView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the main window ends the whole application.
            Application.Exit();
        }

        private void safetySettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenEmergencyActions();
        }

        /// <summary>
        /// Opens the safety profile page as a document. InvokeIfRequired lets it be called from any
        /// thread; a failure is logged and shown to the user.
        /// </summary>
        public void OpenEmergencyActions()
        {
            InvokeIfRequired(this, () =>
            {
                try
                {
                    CreateActivateDocument(new SafetyProfilePage(), "SafetyProfilePage");
                }
                catch (Exception ex)
                {
                    log.Error("Emergency actions page cannot open.", ex);
                    DarkMessageBox.ShowError("The Emergency actions page cannot open:\n" + ex.Message,
                        "Emergency actions", DarkDialogButton.Ok);
                }
            });
        }


        private void uavEntrailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenUavEntrails();
        }

        /// <summary>Grey out the UAV config menu item while the link has no FTP service to talk over.</summary>
        private void updateUavEntrailsMenuItem()
        {
            // The tooltip explains the greyed item only while it is disabled; it is cleared once
            // FTP is available.
            bool noFtp = VehicleMetadata.NoFtpOnThisLink;
            uavEntrailsToolStripMenuItem.Enabled = !noFtp;
            uavEntrailsToolStripMenuItem.ToolTipText = noFtp ? NoFtpOnThisLinkText : "";
        }

        /// <summary>
        /// Public entry point that runs the page-opening sequence on the UI thread.
        /// </summary>
        public void OpenUavEntrails()
        {
            InvokeIfRequired(this, () => openUavEntrails());
        }

        /// <summary>
        /// Checks readiness and reads the sockets configuration when it exists only on the vehicle.
        /// It then offers parameter descriptions, requires MAVLink FTP and requests any parameters
        /// not yet received. After checking readiness again, it opens the UAV config page. Being
        /// async void, it catches and reports every exception itself.
        /// </summary>
        private async void openUavEntrails()
        {
            try
            {
                string reason = UavEntrailsPage.WhyNotNow();
                if (reason != null)
                {
                    DarkMessageBox.ShowError(reason, "UAV config", DarkDialogButton.Ok);
                    return;
                }

                var socketsFile = VehicleMetadata.SocketsConfigFile;
                // The file is searched for only when it was never looked for or the last search
                // failed; otherwise its known status is reused.
                if (socketsFile.Status == VehicleMetadataFile.State.NotLooked || socketsFile.Status == VehicleMetadataFile.State.Failed)
                    await socketsFile.LookForIt();

                // A failed read only posts a warning to the message dock and does not stop the
                // page from opening.
                if (socketsFile.Status == VehicleMetadataFile.State.OnVehicleOnly)
                {
                    Translate.MessageColorManager.AddMessage("UAV config: reading the UAV's sockets configuration...", "GCS", "", "DockMessages", false);
                    try
                    {
                        await socketsFile.ReadFromVehicle();
                    }
                    catch (Exception ex)
                    {
                        Translate.MessageColorManager.AddMessage("UAV config: the sockets configuration could not be read: " + ex.Message, "GCS", "Warning", "DockMessages", false);
                    }
                }

                await VehicleMetadata.OfferParameterDescriptions("UAV config");

                if (VehicleMetadata.NoFtpOnThisLink)
                {
                    DarkMessageBox.ShowError("No MAVLink FTP on this link.", "UAV config", DarkDialogButton.Ok);
                    return;
                }

                // Ask the vehicle for the parameters not yet received, and wait a while for them.
                foreach (string name in UavEntrailsPage.UnlistedParameters())
                    MavConnection.GetParam(name);

                DateTime asked = DateTime.Now;
                // Polls every 200 ms until all parameters have arrived or 3 seconds have passed,
                // so at most about 15 polls.
                while (UavEntrailsPage.UnlistedParameters().Count > 0 && (DateTime.Now - asked).TotalSeconds < 3)
                    await Task.Delay(200);

                // A readiness problem takes precedence; only when there is none is the "nothing to
                // show" reason checked.
                reason = UavEntrailsPage.WhyNotNow() ?? UavEntrailsPage.WhyNothingToShow();
                if (reason != null)
                {
                    DarkMessageBox.ShowError(reason, "UAV config", DarkDialogButton.Ok);
                    return;
                }

                CreateActivateDocument(new UavEntrailsPage(), "UavEntrailsPage");
            }
            catch (Exception ex)
            {
                log.Error("UAV config page cannot open.", ex);
                DarkMessageBox.ShowError("The page cannot open:\n" + ex.Message, "UAV config", DarkDialogButton.Ok);
            }
        }

        /// <summary>
        /// Sends a camera control command on a worker thread once connected, with the parameter
        /// values passed as given. A failure is posted to the message dock, not shown in a dialog.
        /// </summary>
        private void testCameraTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection != null)
            {
                if (!IsConnected)
                {
                    Translate.MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages", false);
                    return;
                }

                Task.Run(() =>
                {
                    try
                    {
                        MavConnection.DoCommand(MavCmd.DO_DIGICAM_CONTROL, 0, 0, 0, 0, 1, 0, 1, 3);
                    }
                    catch (Exception)
                    {
                        Translate.MessageColorManager.AddMessage("Camera trigger command failed", "GCS", "", "DockMessages", false);
                    }
                });
            }
            else
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error", DarkDialogButton.Ok);
                return;
            }
        }

        /// <summary>
        /// Opens the log download tool. It is refused while the vehicle is armed on an active link
        /// and when there is no connection object.
        /// </summary>
        private void downloadLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection != null)
            {
                if (MavConnection.CurrentState.IsVehicleArmed && IsConnected)
                {
                    DarkMessageBox.ShowWarning("UAV is Armed! Log download function is not allowed.", "Warning", DarkDialogButton.Ok);
                    return;
                }
                CreateActivateDocument(new LogDownload(), "LogDownloadTool");
            }
            else
            {
                DarkMessageBox.ShowWarning("UAV is not connected!", "Warning", DarkDialogButton.Ok);
                return;
            }
        }

        private void LogKeyFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the Documents\torsaFen\ULogs folder in Explorer (under Mono in the desktop's opener).
            String strPath = Path.Combine(Environment.GetFolderPath(
                                       Environment.SpecialFolder.Personal), "torsaFen", "ULogs");
            // Under Mono the folder is handed to the desktop's opener; otherwise it is opened in
            // Explorer.
            Process.Start(Program.OnMono ? "xdg-open" : "explorer.exe", strPath);
        }

        /// <summary>
        /// Opens the compass window without blocking, and only while connected.
        /// </summary>
        private void CompassToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsConnected)
            {
                DarkMessageBox.ShowWarning("UAV is not connected!", "Warning", DarkDialogButton.Ok);
                return;
            }
            Compass compass = new Compass();
            compass.Show();
        }
        #endregion

        #region checkForUpdatesToolStripMenuItem
        /// <summary>
        /// Fetches the latest version number from the update server, using the configured server or
        /// a built-in fallback, and waits for the result synchronously. It compares that number
        /// with the running version and, if the user agrees, runs the update and closes the form.
        /// Any failure while checking shows an error and returns.
        /// </summary>
        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (UpdateWizard vu = new UpdateWizard
            {
                updateURL = (Settings.Instance["UpdateServer"] ?? "https://updates.example") + "/pub/gcs/"
            })
            {
                bool newUpdateAvailable = false;
                String newVersion = "";
                try
                {
                    SoftwareVersion serverVersion = vu.CheckForUpdateService((Settings.Instance["UpdateServer"] ?? "https://updates.example") + "/gcs-manager/SoftwareVersion/latest").Result;
                    string[] appVersion = Application.ProductVersion.Split('.');
                    // ProductVersion must have four numeric parts; fewer parts or a non-number
                    // throws and lands in the catch.
                    System.Version curr_ver = new Version(Int32.Parse(appVersion[0]), Int32.Parse(appVersion[1]), Int32.Parse(appVersion[2]), Int32.Parse(appVersion[3]));
                    Version new_ver = new Version(serverVersion.Version);
                    newVersion = new_ver.ToString();
                    vu.UpdateFile = new_ver.ToString() + ".msi";
                    if (curr_ver < new_ver)
                        newUpdateAvailable = true;
                }
                catch
                {
                    DarkMessageBox.ShowError("Update service not available. Please retry later.", "Update wizard", DarkDialogButton.OkCancel);

                    return;
                }

                if (newUpdateAvailable)
                {
                    if (DarkMessageBox.ShowInformation("New software " + newVersion + " update is available." + " Proceed update?", "Update wizard", DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        try
                        {
                            vu.doUpdate();
                            // The form closes only when the wizard reports that the update did not
                            // fail.
                            if (!vu.updateFailed)
                                this.Close();
                        }
                        catch
                        {
                            DarkMessageBox.ShowError("Update service not available. Please retry later.", "Update wizard", DarkDialogButton.OkCancel);
                        }
                    }
                }
                else
                {
                    DarkMessageBox.ShowInformation("No new update were published. Already up to date. " + newVersion, "Update wizard", DarkDialogButton.OkCancel);
                }
            }
        }
        #endregion


    }
}
