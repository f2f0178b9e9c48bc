/*
 * Shows the waypoints, geofences or rally points held by MainView.Mission in a list, and edits the
 * selected entry in the lower half of a split panel. The tab buttons set currentLayout and rebuild
 * the list, and every list, selection and edit handler branches on that field. A list selection
 * goes through selectWaypoint or selectGroup, which build command-specific controls into
 * DynamicControls and then grow the bottom panel. Edits are written back through MainView.Mission
 * methods, whose CollectionChanged events come back into Mission_CollectionChanged to patch or
 * rebuild the rows. Most hooks are attached only once the window handle exists, and a one-second
 * timer runs while the vehicle is armed to show a loiter countdown.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using torsaFen.Forms.CustomControls.MissionElementUi;
using torsaFen.SeldaTra;
using torsaFen.GDMission;
using torsaFen.Forms.Dialogs;
using torsaFen.MissionStorage;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.WindowsForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Utilities;
using static torsaFen.MissionStorage.Mission;

namespace torsaFen.Forms.Docking
{
    public partial class DockWaypointManager : DarkToolWindow
    {

        /// <summary>
        /// Selects which of the three collections the window shows. WAYPOINTS, PLAN and Off are
        /// aliases with the same value as MISSION, so any comparison or switch treats them exactly
        /// like MISSION.
        /// </summary>
        public enum ToolsMode : int
        {
            MISSION = 0,
            FENCE = 1,
            RALLY = 2,
            // Names the map reads for the mission layout
            WAYPOINTS = MISSION,
            PLAN = MISSION,
            Off = MISSION
        }
        private ToolStripMenuItem wpContextshowOnMap;
        /// <summary>
        /// The collection currently listed. Row indices in WaypointList equal storage indices in
        /// this collection, and every handler below relies on that.
        /// </summary>
        private ToolsMode currentLayout = ToolsMode.MISSION;
        private ToolStripMenuItem wpContextMoveUp;
        private ToolStripMenuItem wpContextMoveDown;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem wpContextDelete;
        private DarkLabel InfoLabelText;
        /// <summary>
        /// Passed as the isUTM flag to ApplyLatLonChanges when Enter commits the typed coordinates.
        /// </summary>
        private bool USEUTM = false;
        private ToolStripMenuItem wpContextRename;
        /// <summary>
        /// True while the tool window has a parent. updateFullList and IsChangesApplied treat an
        /// undocked window as having nothing to refresh and nothing pending.
        /// </summary>
        private bool IsOnDock => Parent != null;
        /// <summary>
        /// Created once by InitTimer and enabled only while the vehicle is armed, through
        /// OnArmingStateChanged. Each tick runs TravelCounter_Tick.
        /// </summary>
        private System.Windows.Forms.Timer travelTimer;
        /// <summary>
        /// Index whose editor selectWaypoint built last. It is reset to -1 to force a rebuild of
        /// the same index, because selectWaypoint returns early on a repeat.
        /// </summary>
        private int _currentSeletedIndex = -1;
        /// <summary>
        /// Mission index the timer saw on its previous tick, or -1 when none has been seen. A
        /// change in this value triggers the loiter start and end logic.
        /// </summary>
        private int old_currentWp = -1;
        /// <summary>
        /// Row of the single selected item whose editor is shown. It is the target of lat/lon
        /// commits and command changes, and is -1 after a layout switch.
        /// </summary>
        private int SELECTED_INDEX = -1;
        /// <summary>
        /// Set while the vehicle's current mission item is LOITER_TIME. While it is set, each tick
        /// rewrites that row with a countdown.
        /// </summary>
        private bool LoiterTimeReached = false;
        /// <summary>
        /// Seconds left in the loiter countdown, decremented once per timer tick.
        /// </summary>
        int LoiterTimePlannedSeconds = 0;


        /// <summary>
        /// Builds the designer controls, adjusts the tab bar, and then wires events. Most of that
        /// wiring is deferred until HandleCreated.
        /// </summary>
        public DockWaypointManager()
        {
            InitializeComponent();

            // In C3 mode the Fence tab is hidden and its column collapsed to zero absolute width,
            // so the Waypoint and Rally buttons share the bar 50/50.
            if (Utilities.Settings.ForC3)
            {
                BTN_FenceTab.Visible = false;
                TopMenuContainer.ColumnStyles[0] = new ColumnStyle(SizeType.Percent, 50);
                TopMenuContainer.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, 0f);
                TopMenuContainer.ColumnStyles[2] = new ColumnStyle(SizeType.Percent, 50);
            }

            HookEvents();
        }

        /// <summary>
        /// Attaches the list's context menu items. Move up and Move down reuse one method with a
        /// direction of -1 or +1.
        /// </summary>
        private void HookContextMenuEvents()
        {

            wpContextDelete.Click += (sender, e) => deleteSelectedMissionElements();
            wpContextRename.Click += (sender, e) => renameSelectedMissionElements();
            wpContextshowOnMap.Click += (sender, e) => showSelectedMissionElements();
            wpContextMoveUp.Click += (sender, e) => WpContextMove(-1);
            wpContextMoveDown.Click += (sender, e) => WpContextMove(1);

        }

        /// <summary>
        /// Swaps the single selected waypoint with its neighbour in storage. The list is not edited
        /// here; the Swapped event from the mission makes Mission_CollectionChanged rebuild the
        /// whole list.
        /// </summary>
        private void WpContextMove(int direction)
        {
            if (WaypointList.SelectedIndices == null)
                return;

            // Moving only makes sense for exactly one row, so multi-select and empty selection are
            // ignored.
            if (WaypointList.SelectedIndices.Count != 1)
                return;

            int from = WaypointList.SelectedIndices[0];
            int to = from + direction;
            int count = WaypointList.Items.Count;

            // Stops moves past either end. For example, row 0 with direction -1 gives to = -1, and
            // the last row with +1 gives to = count; both return without a swap.
            if (to >= count || to < 0)
                return;

            MainView.Mission.SwapWaypoints(from, to);

        }

        /// <summary>
        /// Renames the single selected geofence or rally point. In mission layout neither branch
        /// matches and nothing happens; onMouseDown also disables the Rename item there.
        /// </summary>
        private void renameSelectedMissionElements()
        {
            if (WaypointList.SelectedIndices == null)
                return;

            if (WaypointList.SelectedIndices.Count != 1)
                return;

            if(currentLayout == ToolsMode.FENCE) {

                int from = WaypointList.SelectedIndices[0];
                // The selected index is stored on the mission first, and the fence is then fetched
                // through it, so the map and the dialog refer to the same item.
                MainView.Mission.SelectedGeofence = from;

                GeoFence gf = MainView.Mission.GetFence(MainView.Mission.SelectedGeofence);

                // An unnamed fence is offered "Geofence" as its starting text, the same default
                // the list row uses.
                string defText = string.IsNullOrEmpty(gf.Name) ? "Geofence" : gf.Name;

                var inputBox = new torsaFen.Forms.Dialogs.ValueInputDialog("Rename geofence:", defText,
                    float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel");

                // The dialog's Result is read right after it is created. Only OK writes the name,
                // so cancelling leaves both storage and the row unchanged.
                if(inputBox.Result == DialogResult.OK) {

                    MainView.Mission.SetFenceName(MainView.Mission.SelectedGeofence, inputBox.Value);
                    // Rewrites the row in the same format appendMissionElement uses.
                    // "F".PadLeft(3, '0') yields "00F", so a fence renamed "North" shows "[00F]
                    // North".
                    WaypointList.Items[from].Text = "[" + "F".ToString().PadLeft(3, '0') + "] " + inputBox.Value;

                }

            } else if (currentLayout == ToolsMode.RALLY) {

                int from = WaypointList.SelectedIndices[0];
                // Mirrors the fence branch for rally points. The stored name comes from the
                // dialog's Value, and the row is rebuilt as "[00R] <name>".
                MainView.Mission.SelectedRallyWaypoint = from;

                RallyPoint rp = MainView.Mission.GetRally(MainView.Mission.SelectedRallyWaypoint);

                string defText = string.IsNullOrEmpty(rp.Name) ? "Rally" : rp.Name;

                var inputBox = new torsaFen.Forms.Dialogs.ValueInputDialog("Rename rally:", defText,
                    float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel");

                if (inputBox.Result == DialogResult.OK) {

                    MainView.Mission.SetRallyName(MainView.Mission.SelectedRallyWaypoint, inputBox.Value);
                    WaypointList.Items[from].Text = "[" + "R".ToString().PadLeft(3, '0') + "] " + inputBox.Value;

                }
            }
        }

        /// <summary>
        /// Presses the main view's BTN_NotFollow button, then moves the map's Position to the given
        /// latitude and longitude.
        /// </summary>
        public void CenterToMapPosion(double Lat, double Lng)
        {
            MainView.GetInstance().BTN_NotFollow.PerformClick();
            PointLatLng pluginCursor = new PointLatLng(Lat, Lng);
            MainView._dockMap.MainMap.FromLatLngToLocal(pluginCursor);
            MainView._dockMap.MainMap.Position = pluginCursor;
        }
        /// <summary>
        /// Centres the map on the single selected item of the current layout. It also makes that
        /// item the mission's selected fence, rally point or waypoint.
        /// </summary>
        private void showSelectedMissionElements()
        {

            if (WaypointList.SelectedIndices == null)
                return;

                if (WaypointList.SelectedIndices.Count != 1)
                return;

            int idx = WaypointList.SelectedIndices[0];


            if (currentLayout == ToolsMode.FENCE)
            {
                MainView.Mission.SelectedGeofence = idx;
                GeoFence gf = MainView.Mission.GetFence(MainView.Mission.SelectedGeofence);
                // The map only moves when the item's point reports isValid, so items without a
                // usable position still update the selection but not the view.
                if (gf.Waypoint.toLatLonAlt().isValid()) { CenterToMapPosion(gf.Waypoint.lat, gf.Waypoint.lng); }
            }
            else
            if (currentLayout == ToolsMode.RALLY)
            {
                MainView.Mission.SelectedRallyWaypoint = idx;
                RallyPoint rp = MainView.Mission.GetRally(MainView.Mission.SelectedRallyWaypoint);
                if (rp.Waypoint.toLatLonAlt().isValid()) { CenterToMapPosion(rp.Waypoint.lat, rp.Waypoint.lng); }
            }
            else
            if (currentLayout == ToolsMode.MISSION)
            {
                MainView.Mission.SelectedWaypoint = idx;
                GenericMissionItem gmi = MainView.Mission.GetWaypoint(idx);
                if (gmi.Waypoint.toLatLonAlt().isValid()) { CenterToMapPosion(gmi.Waypoint.lat, gmi.Waypoint.lng); }
            }

        }

        /// <summary>
        /// Both coordinate boxes share one key filter, so either box accepts Enter to commit both
        /// values.
        /// </summary>
        private void HookLatLonEvents()
        {

            LatInput.KeyPress += new KeyPressEventHandler(onLatLonInputKeyPress);
            LonInput.KeyPress += new KeyPressEventHandler(onLatLonInputKeyPress);

        }

        /// <summary>
        /// Filters keystrokes to a signed decimal number: digits, control keys, at most one '.',
        /// and at most one '-' placed at caret position 0. Typing '-' into "12" with the caret at 2
        /// is rejected. Enter is a control character, so it passes the first test and then commits.
        /// </summary>
        private void onLatLonInputKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.') && (e.KeyChar != '-'))
            {
                e.Handled = true;
            }

            // only allow one decimal point
            if ((e.KeyChar == '.') && ((sender as TextBox).Text.IndexOf('.') > -1))
            {
                e.Handled = true;
            }
            if ((e.KeyChar == '-') && ((sender as TextBox).Text.IndexOf('-') > -1))
            {
                // already got one
                e.Handled = true;
            }
            if ((e.KeyChar == '-') && ((sender as TextBox).SelectionStart != 0))
            {
                // not at the start
                e.Handled = true;
            }

            if (e.KeyChar == '\r')
            {
                double latv = 0;
                double lonv = 0;
                // Parsing uses the invariant culture, matching how the builders write lat/lon into
                // these boxes, so '.' is always the decimal separator. An empty box leaves its
                // value at 0, while unparsable text aborts the whole commit.
                if (LatInput.Text.Length > 0 && !double.TryParse(LatInput.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out latv)) { return; }
                if (LonInput.Text.Length > 0 && !double.TryParse(LonInput.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lonv)) { return; }
                // With "47.5" and an empty longitude, this applies (47.5, 0) to the item at
                // SELECTED_INDEX.
                ApplyLatLonChanges(latv, lonv, USEUTM);
            }
        }

        /// <summary>
        /// Wraps easting, northing and zone in a utmpos and converts it to latitude, longitude and
        /// altitude.
        /// </summary>
        private PointLatLngAlt convertFromUTM(double x, double y, int zone)
        {
            return new utmpos(x, y, zone).ToLLA();
        }

        /// <summary>
        /// Writes a new position to the item at SELECTED_INDEX in the current layout. Only MISSION
        /// and RALLY have a case, so in fence layout Enter changes nothing.
        /// </summary>
        private void ApplyLatLonChanges(double latValue, double lonValue, bool isUTM = false, int zone = 0)
        {
            
            PointLatLngAlt pll = PointLatLngAlt.Zero;

            if (!isUTM)
            {
                // Altitude is given as NaN; only latitude and longitude come from the inputs.
                pll = new PointLatLngAlt(latValue, lonValue, double.NaN);
            }
            
            switch (currentLayout) {
                case ToolsMode.MISSION:
                    MainView.Mission.ModifyPosition(SELECTED_INDEX, pll);
                    break;
                case ToolsMode.RALLY:
                    MainView.Mission.ModifyRallyPosition(SELECTED_INDEX, pll);
                    break;
            }

        }

        /// <summary>
        /// Sizes the lower split pane to about `height` pixels by moving the splitter; a negative
        /// top is clamped to 0. With a container 659 px tall and height 300, SplitterDistance
        /// becomes 359. The work is marshalled to the UI thread.
        /// </summary>
        private void SetBottomPanelHeight(int height)
        {
            ControlHelpers.BeginInvokeIfRequired(this, () =>
            {
                int newTop = MainContainer.Height - height;
                if (newTop < 0)
                    newTop = 0;
                MainContainer.SplitterDistance = newTop;
            });
        }

        /// <summary>
        /// Percentage form of the same sizing, with percent clamped to [0,1]. For 0.5 of a 659 px
        /// container, Math.Round(329.5) rounds to even, giving 330, so the splitter goes to 329.
        /// </summary>
        private void SetBottomPanelHeight(float percent)
        {
            if(percent < 0) { percent = 0f; }
            if (percent > 1) { percent = 1f; }
            ControlHelpers.BeginInvokeIfRequired(this, () =>
            {
                int height = (int)Math.Round(MainContainer.Height * percent);
                int newTop = MainContainer.Height - height;
                if (newTop < 0)
                    newTop = 0;
                MainContainer.SplitterDistance = newTop;
            });
        }

        /// <summary>
        /// Shows or hides the latitude and longitude rows together. The getter is true only when
        /// both are visible.
        /// </summary>
        private bool LatLonPanelVisible {

            get { return LatContainer.Visible && LonContainer.Visible; }
            set {
                LatContainer.Visible = (value);
                LonContainer.Visible = (value);
            }

        }

        /// <summary>
        /// Adds up the heights of the editor parts and enlarges the bottom pane when they no longer
        /// fit; it never shrinks the pane. With DynamicControls 39, info 24, command 21 and both
        /// coordinate rows at 25, the total is 134, and a 100 px pane grows to 134.
        /// </summary>
        private void ResizeBottomPanel()
        {
            int panelHeight = DynamicControls.Height;
            panelHeight += WaypointInfoLabel.Height;
            panelHeight += LBL_Command.Height;

            if (LatContainer.Visible && LonContainer.Visible)
            {
                panelHeight += LatContainer.Height;
                panelHeight += LonContainer.Height;
            }

            if (panelHeight > MainContainer.Panel2.Height)
            {
                SetBottomPanelHeight(panelHeight);

            }
        }

 
 


    /// <summary>
    /// Enables drag-and-drop reordering inside the list. Drags are started only by onMouseDown and
    /// finished in onDragDrop.
    /// </summary>
    private void HookDragNDropEvents()
        {
            WaypointList.AllowDrop = true;
            WaypointList.MouseDown += onMouseDown;
            WaypointList.DragOver += onDragOver;
            WaypointList.DragDrop += onDragDrop;
        }

        /// <summary>
        /// Any drag over the list is accepted as a move; onDragDrop does the actual reorder.
        /// </summary>
        private void onDragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Right-click opens the context menu, with Move enabled only for mission items and Rename
        /// only for fences and rally points. Left-click in mission layout on the already-selected
        /// row starts a drag carrying that row's index.
        /// </summary>
        private void onMouseDown(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Right)
            {

                if (currentLayout == ToolsMode.MISSION) {

                    wpContextMoveUp.Enabled = true;
                    wpContextMoveDown.Enabled = true;
                    wpContextRename.Enabled = false;

                    // Converts the click to screen coordinates so the menu opens at the cursor.
                    Point pos = WaypointList.PointToScreen(new Point(e.X, e.Y));
                    WaypointListContextMenu.Show(pos);

                } else {

                    wpContextMoveUp.Enabled = false;
                    wpContextMoveDown.Enabled = false;
                    wpContextRename.Enabled = true;

                    Point pos = WaypointList.PointToScreen(new Point(e.X, e.Y));
                    WaypointListContextMenu.Show(pos);

                }

                // Returning here keeps a right-click from also starting a drag.
                return;
            }

            if (e.Button == MouseButtons.Left && currentLayout == ToolsMode.MISSION)
            {

                if (currentLayout != ToolsMode.MISSION) { return; }

                if (WaypointList.SelectedIndices == null) { return; }
                if (WaypointList.SelectedIndices.Count != 1) { return; }
                // The mouse position is shifted by the viewport offset so the hit test finds the
                // row under the cursor even when the list is scrolled.
                Rectangle view = WaypointList.Viewport;
                int n = WaypointList.IndexFromPoint(new Point(e.X + view.Left, e.Y + view.Top));
                // A drag starts only when the press lands on the single selected row, so clicking
                // a different row just changes the selection.
                if (WaypointList.SelectedIndices.First() == n)
                {
                    WaypointList.DoDragDrop(WaypointList.SelectedIndices.First(), DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Maps the drop point to a row and asks the mission to move the selected waypoint there.
        /// DragEventArgs gives screen coordinates, so the point is converted to client space, with
        /// the same viewport offset added as in onMouseDown.
        /// </summary>
        private void onDragDrop(object sender, DragEventArgs e)
        {
            Rectangle view = WaypointList.Viewport;
            Point localPos = WaypointList.PointToClient(new Point(e.X + view.Left, e.Y + view.Top));
            int local_point_idx = WaypointList.IndexFromPoint(localPos);
            int last_point_idx = WaypointList.SelectedIndices.First();
            // The list is not rearranged here; it is refreshed from the mission's
            // CollectionChanged event.
            MainView.Mission.ReorderWaypoints(last_point_idx, local_point_idx);
        }

        /// <summary>
        /// Fills the command menu with the human-readable names from CmdParamName. The two
        /// grid-pattern keys are skipped, so an existing item cannot be turned into a survey or
        /// corridor grid from this menu.
        /// </summary>
        private void InitChangeCommandMenu()
        {
            foreach (var item in CmdParamName.GetValue())
            {
                if (item.Key.Equals("SurveyGridPattern") || item.Key.Equals("CorridorGridPattern")) { continue; }

                ChangeCommandMenu.Items.Add(item.Value);
            }

            ChangeCommandMenu.ItemClicked += ChangeCommandMenu_ItemClicked;
        }

        /// <summary>
        /// Turns the clicked menu text back into a MavCmd and applies it to the selected item. It
        /// first reverse-looks-up the CmdParamName key whose value equals the text, then parses
        /// that key as an enum name and stores its numeric id via ModifyCommand.
        /// </summary>
        private void ChangeCommandMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // SELECTED_INDEX is -1 after a layout switch or before any single selection, and in
            // that case the click is ignored.
            if (SELECTED_INDEX < 0 || SELECTED_INDEX > WaypointList.Items.Count) { return; }
            var item = e.ClickedItem;
            var name = CmdParamName.GetValue().FirstOrDefault(x => x.Value == item.Text).Key;
            ushort id = (ushort)(int)Enum.Parse(typeof(MavLinkNet.MavCmd), name);

            MainView.Mission.ModifyCommand(SELECTED_INDEX, id);
        }

        /// <summary>
        /// Clicking the command label opens the command menu just below it. While the vehicle is
        /// armed and the main view is connected, the click is ignored.
        /// </summary>
        private void HookChangeCommandMenu()
        {
            LBL_Command.Click += new EventHandler((object sender, EventArgs e) =>
            {
                // MavConnection is null-checked first, so the menu still opens with no connection
                // object.
                if (MainView.MavConnection != null && MainView.MavConnection.CurrentState.IsVehicleArmed && MainView.GetInstance().IsConnected) { return; }

                var mySender = (Label)sender;
                // The point (0, label height) is the label's bottom-left corner, so the menu drops
                // down beneath the label.
                var location = new Point(0, mySender.Height);
                location = mySender.PointToScreen(location);
                ChangeCommandMenu.Show(location);

            });
        }

        /// <summary>
        /// Wires the window in two phases. Tab, selection, delete-key and timer setup run at
        /// construction. Everything that needs the handle, MainView.Mission or the dock map waits
        /// for HandleCreated, since updateFullList does nothing before the handle exists.
        /// </summary>
        private void HookEvents()
        {

            HandleCreated += new EventHandler((object sender, EventArgs e) =>
            {

                updateFullList();
                HookMissionEvents();
                // The lower pane starts at half of the container height.
                SetBottomPanelHeight(0.5f);
                InitChangeCommandMenu();
                HookChangeCommandMenu();
                HookDragNDropEvents();
                HookContextMenuEvents();
                HookLatLonEvents();

                // The arming-state handler can only be attached once a MavConnection exists, so it
                // is added on connect and removed on disconnect.
                MainView.Connected += MainView_Connected;
                MainView.Disconnected += MainView_Disconnected;
                MainView.ColorModeSwitched += MainView_ColorModeSwitched;

                // Highlights the Waypoint tab to match the initial MISSION layout.
                BTN_WaypointTab.BackColor = DarkUI.Config.Colors.BlueBackground;

            });

            // On close, the map is returned to mission tools and the mission and marker handlers
            // are detached, so the closed window stops reacting to edits and map clicks.
            WindowClosed += new EventHandler((object sender, EventArgs e) =>
            {
                MainView._dockMap.SetToolsMode(ToolsMode.MISSION);

                UnHookMissionEvents();
            });

            BTN_WaypointTab.Click += SwitchToolsLayout;
            BTN_FenceTab.Click += SwitchToolsLayout;
            BTN_RallyTab.Click += SwitchToolsLayout;

            WaypointList.SelectedIndicesChanged += WaypointList_SelectedIndicesChanged;

            // The Delete key removes every selected row through the same path as the context menu.
            WaypointList.PreviewKeyDown += (s, e) => {
                if (e.KeyCode == Keys.Delete) deleteSelectedMissionElements();
            };
            // The timer is created with a 1000 ms interval but stays disabled until the vehicle
            // arms.
            InitTimer(1000);
        }
        /// <summary>
        /// Swaps the dropdown icon on the command label to match the day or night colour mode.
        /// </summary>
        private void MainView_ColorModeSwitched(object sender, EventArgs e)
        {
            if (!MainView.isDayMode) { LBL_Command.Image = Resources.more_b; } else { LBL_Command.Image = Resources.more; }
        }

        private void MainView_Disconnected(object sender, EventArgs e)
        {
            MainView.MavConnection.OnArmingStateChanged -= OnArmingStateChanged;
        }

        private void MainView_Connected(object sender, EventArgs e)
        {
            MainView.MavConnection.OnArmingStateChanged += OnArmingStateChanged;
        }

        /// <summary>
        /// While armed, hides the parameter editor and runs the loiter timer; disarming does the
        /// reverse. Both updates are marshalled to the UI thread and skipped until the handle
        /// exists.
        /// </summary>
        private void OnArmingStateChanged(object sender, bool isArmed)
        {
            if (IsHandleCreated)
            {
                ControlHelpers.BeginInvokeIfRequired(this, () =>
                {
                    WaypointParamsContainer.Visible = !isArmed;
                });

                ControlHelpers.BeginInvokeIfRequired(this, () =>
                {

                    if (isArmed)
                    {

                        travelTimer.Enabled = true;

                    }
                    else
                    {
                        travelTimer.Enabled = false;
                    }

                });
            }
        }

        /// <summary>
        /// Subscribes to mission collection changes and map marker clicks. It is paired with
        /// UnHookMissionEvents on window close.
        /// </summary>
        private void HookMissionEvents()
        {
            MainView.Mission.CollectionChanged += Mission_CollectionChanged;
            MainView._dockMap.MainMap.OnMarkerClick += MainMap_OnMarkerClick;
        }

        private void UnHookMissionEvents()
        {
            MainView.Mission.CollectionChanged -= Mission_CollectionChanged;
            MainView._dockMap.MainMap.OnMarkerClick -= MainMap_OnMarkerClick;
        }

        /// <summary>
        /// Creates the timer only on its first call, so repeated calls never stack Tick handlers.
        /// Each call resets the last-seen waypoint index.
        /// </summary>
        private void InitTimer(int interval)
        {
            if (travelTimer == null)
            {
                travelTimer = new System.Windows.Forms.Timer
                {
                    Interval = interval,
                    Enabled = false
                };
                travelTimer.Tick += new EventHandler(TravelCounter_Tick);
            }

            old_currentWp = -1;
        }

        /// <summary>
        /// Runs once a second while armed to show a countdown on a LOITER_TIME row. In MISSION
        /// flight mode, reaching a LOITER_TIME item sets the countdown to p1 plus the estimated
        /// time to arrive there, and leaving it restores the plain row text. Outside MISSION mode
        /// all loiter state is cleared. Every exception is swallowed, so a missing connection or an
        /// out-of-range index only skips the tick.
        /// </summary>
        private void TravelCounter_Tick(object sender, EventArgs e)
        {
            try
            {
                if (MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION"))
                {
                    // NextWaypoint is treated as one past the item being flown, so 5 means index 4
                    // is current.
                    int currentWp = MainView.MavConnection.CurrentState.NextWaypoint - 1; // next wp == current wp

                    if (old_currentWp != currentWp)
                    {
                        var item = MainView.Mission.GetWaypoint(currentWp);

                        if (item.Waypoint.id == (ushort)MavLinkNet.MavCmd.LOITER_TIME)
                        {
                            LoiterTimeReached = true;
                            int EstimatedTravelTime = 0;
                            try
                            {
                                // Estimated arrival time is distance to the vehicle divided by
                                // airspeed; a distance of 300 at airspeed 20 gives 15. Any
                                // exception here leaves the estimate at 0.
                                EstimatedTravelTime = (int)Math.Round((item.Waypoint.toLatLonAlt().GetDistance(MainView.MavConnection.CurrentState.VehiclePosition) / MainView.MavConnection.CurrentState.VehicleAirSpeed));
                            }
                            catch { }
                            // With p1 = 60 and an estimate of 15, the countdown starts at 75.
                            LoiterTimePlannedSeconds = (int)item.Waypoint.p1 + EstimatedTravelTime;
                        }
                        else
                        {
                            // When the vehicle moves on from a loiter, the old row is reset to its
                            // plain label, for example index 4 becomes "[005]  Loiter (time)". The
                            // bounds check protects against a list that has been rebuilt with
                            // fewer rows.
                            if (LoiterTimeReached && old_currentWp >= 0 && old_currentWp < WaypointList.Items.Count)
                            {

                                this.Invoke((MethodInvoker)delegate
                                {
                                    WaypointList.Items[old_currentWp].Text = "[" + (old_currentWp + 1).ToString().PadLeft(3, '0') + "]  " + "Loiter (time)";
                                    WaypointList.Invalidate();
                                });
                            }

                            LoiterTimeReached = false;
                        }

                        // Recording the index here means the start and end logic runs only once
                        // per change of current item.
                        old_currentWp = currentWp;
                    }

                    if (LoiterTimeReached)
                    {
                        // Post-decrement shows the value before counting down, so 75 is displayed
                        // first and 74 on the next tick. Once the counter goes negative, the
                        // display holds at 0.
                        int LoiterTimeRemainingSeconds = LoiterTimePlannedSeconds--;
                        if (LoiterTimeRemainingSeconds < 0) LoiterTimeRemainingSeconds = 0;
                        // The time is shown as mm:ss from the TimeSpan components, so 75 seconds
                        // reads "01:15".
                        TimeSpan time = TimeSpan.FromSeconds(LoiterTimeRemainingSeconds);

                        var LoiterLine = "[" + (old_currentWp + 1).ToString().PadLeft(3, '0') + "]  " + "Loiter (time)";

                        if (currentWp >= 0 && currentWp < WaypointList.Items.Count - 1)
                        {
                            this.Invoke((MethodInvoker)delegate
                            {
                                WaypointList.Items[currentWp].Text = LoiterLine + " \t\t - " + time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0');
                                WaypointList.Invalidate();
                            });
                        }
                    }

                }
                else
                {
                    // Leaving MISSION flight mode clears the countdown, so re-entering it starts
                    // fresh from the next item change.
                    LoiterTimeReached = false;
                    old_currentWp = -1;
                    LoiterTimePlannedSeconds = 0;

                }

            }
            catch { }
        }

        /// <summary>
        /// Reports whether leaving the current editor would lose edits. It returns false only when
        /// the window is docked, the content panel is visible, and a visible control named
        /// "ApplyButton" exists anywhere inside it. In that case the button is also painted red as
        /// a cue.
        /// </summary>
        public bool IsChangesApplied()
        {
            if (!IsOnDock) { return true; }
            if (!ContentPanel.Visible) { return true; }
            if (ContentPanel.Controls.Find("ApplyButton", true).Length > 0)
            {
                var button = ContentPanel.Controls.Find("ApplyButton", true)[0];
                if (button.Visible)
                {
                    button.BackColor = Color.Red;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else { return true; }

        }

        /// <summary>
        /// Routes list selection to the editor. An empty selection does nothing beyond showing the
        /// editor container, and a multi-selection switches to group mode. A single new row
        /// rebuilds the editor unless there are unapplied edits.
        /// </summary>
        private void WaypointList_SelectedIndicesChanged(object sender, EventArgs e)
        {
            if (!WaypointParamsContainer.Visible) { WaypointParamsContainer.Visible = true; }


            if (WaypointList.SelectedIndices.Count <= 0) { return; }

            // A multi-selection hides the single-item content, labels the header "Group", and lets
            // selectGroup decide what to show.
            if (WaypointList.SelectedIndices.Count > 1)
            {
                if (!LBL_Command.Visible) { LBL_Command.Visible = true; }
                LBL_Command.Text = "Group";
                ContentPanel.Visible = false;
                selectGroup(WaypointList.SelectedIndices);
                return;
            }
            int idx = WaypointList.SelectedIndices[0];

            // Re-selecting the row already in the editor leaves it as it is, which keeps unsaved
            // field values.
            if (SELECTED_INDEX != idx)
            {
                // With pending edits, the previous row is re-selected and the click is undone, so
                // the editor keeps showing the values being edited.
                if (!IsChangesApplied() && SELECTED_INDEX >= 0) {


                    WaypointList.SelectItem(SELECTED_INDEX);
                    return;
                }
                if (!ContentPanel.Visible) { ContentPanel.Visible = true; }
                if (!LBL_Command.Visible) { LBL_Command.Visible = true; }
                SELECTED_INDEX = idx;
                // The header copies the row text, for example "[003]  Waypoint".
                LBL_Command.Text = WaypointList.Items[idx].Text;
                selectWaypoint(idx);
            }
        }

        /// <summary>
        /// Keeps the list in step with the map. After a marker click, the mission's
        /// SelectedWaypoint is read and that row is selected, but only in mission layout and only
        /// when the index is within the list.
        /// </summary>
        private void MainMap_OnMarkerClick(GMapMarker item, MouseEventArgs e)
        {
            if (currentLayout != ToolsMode.MISSION) { return; }
            int selectedMapWp = MainView.Mission.SelectedWaypoint;
            if (selectedMapWp >= 0 && selectedMapWp < WaypointList.Items.Count)
                WaypointList.SelectItem(selectedMapWp);
        }


        /// <summary>
        /// Switches the listed collection based on the clicked tab button's Name and highlights
        /// that tab. The map is told the new tools mode, the list is rebuilt, and the editor is
        /// hidden until a new row is chosen.
        /// </summary>
        private void SwitchToolsLayout(object sender, EventArgs e)
        {
            // Clearing the cached editor index forces the next selection to rebuild, even when it
            // has the same index as before the switch.
            _currentSeletedIndex = -1;

            switch ((sender as Control).Name)
            {
                case string s when s.Equals(BTN_WaypointTab.Name):
                    currentLayout = ToolsMode.MISSION;
                    BTN_WaypointTab.BackColor = DarkUI.Config.Colors.BlueBackground;
                    BTN_FenceTab.BackColor = DarkUI.Config.Colors.GreyBackground;
                    BTN_RallyTab.BackColor = DarkUI.Config.Colors.GreyBackground;
                    MainView.Mission.SelectedGeofence = -1;
                    break;
                case string s when s.Equals(BTN_FenceTab.Name):
                    currentLayout = ToolsMode.FENCE;
                    BTN_WaypointTab.BackColor = DarkUI.Config.Colors.GreyBackground;
                    BTN_FenceTab.BackColor = DarkUI.Config.Colors.BlueBackground;
                    BTN_RallyTab.BackColor = DarkUI.Config.Colors.GreyBackground;

                    // Entering fence layout preselects fence 0 when any exist. The other two
                    // layouts clear the fence selection with -1.
                    if (MainView.Mission.GeofenceCount > 0)
                    {
                        MainView.Mission.SelectedGeofence = 0;
                    }

                    break;
                case string s when s.Equals(BTN_RallyTab.Name):
                    currentLayout = ToolsMode.RALLY;
                    BTN_WaypointTab.BackColor = DarkUI.Config.Colors.GreyBackground;
                    BTN_FenceTab.BackColor = DarkUI.Config.Colors.GreyBackground;
                    BTN_RallyTab.BackColor = DarkUI.Config.Colors.BlueBackground;
                    MainView.Mission.SelectedGeofence = -1;
                    break;
            }

            MainView._dockMap.SetToolsMode(currentLayout);
            updateFullList();

            SELECTED_INDEX = -1;
            WaypointParamsContainer.Visible = false;
        }


        /// <summary>
        /// Single entry point for mission changes; each action patches the list in the cheapest way
        /// that keeps rows aligned with storage. The scroll offset is saved first and restored at
        /// the end, so updates do not jump the view.
        /// </summary>
        private void Mission_CollectionChanged(object sender, CollectionChangedEventArguments e)
        {

            Rectangle viewRect = WaypointList.Viewport;
            int top = viewRect.Top;

            // Load, Reset and BoundChanged skip the filtering below and go straight to the switch.
            // Every other action is dropped when its sender is a collection other than the one on
            // screen.
            if (e.Action != Mission.Action.Load &&
                e.Action != Mission.Action.Reset &&
                e.Action != Mission.Action.BoundChanged)
            {

                if (currentLayout == ToolsMode.MISSION) { WaypointList.SelectItem(0); }

                // The sender is the storage list itself, so its element type tells which tool
                // raised the event.
                if (sender is List<GenericMissionItem> && currentLayout != ToolsMode.MISSION)
                {
                    return; // ignore events from other tools
                }

                if (sender is List<GeoFence> && currentLayout != ToolsMode.FENCE)            
                {
                    return; // ignore events from other tools
                }

                if (sender is List<RallyPoint> && currentLayout != ToolsMode.RALLY)
                {
                   return; // ignore events from other tools
                }
            }


            switch (e.Action)
            {

                // Reset empties the list and hides the editor; it is marshalled because the event
                // may arrive off the UI thread.
                case Mission.Action.Reset:
                    ControlHelpers.BeginInvokeIfRequired(this, () =>
                    {
                        WaypointList.Items.Clear();
                        ContentPanel.Visible = false;
                        LBL_Command.Visible = false;
                    });
                    break;

                // New items are appended at the end of storage, so the row is appended and
                // selected.
                case Mission.Action.Add:

                    addSingleItem(e.ItemID);
                    selectLastWaypoint();
                    break;

                // A removal deletes the row and retags every later row, because their displayed
                // numbers shift down. The row above is then selected: removing item 3 selects row
                // 2, and removing item 0 gives -1 and selects nothing.
                case Mission.Action.Remove:

                    //delete item from list
                    deleteMissionElement(e.ItemID);
                    updateTags(e.ItemID);

                    int inx = e.ItemID - 1;

                    if (inx >= 0 && inx < WaypointList.Items.Count )
                        WaypointList.SelectItem(inx);

                    break;

                // A swap can change two rows and their tags, so the whole list is rebuilt.
                case Mission.Action.Swapped:

                    updateFullList();

                    break;

                case Mission.Action.Modify:

                    // Group edits change several items at once, and the group editor stays as it
                    // is.
                    if (WaypointList.SelectedIndices.Count > 1)
                    {
                        break;
                    }
                    else
                    if (WaypointList.SelectedIndices.Count == 1 && WaypointList.SelectedIndices[0] == e.ItemID && sender is List<GenericMissionItem>)
                    {
                        ushort wp_type = MainView.Mission.GetWaypoint(e.ItemID).Waypoint.id;
                        // For the single selected mission item with command id 50000 or 50001,
                        // only the row text and tags are refreshed. Rebuilding its editor here
                        // would discard the controls in use.
                        if(wp_type == 50000 || wp_type == 50001)
                        {
                            updateSingleItem(e.ItemID);
                            updateTags(e.ItemID);
                            break;
                        }
                    }

                    updateSingleItem(e.ItemID);
                    // Clears the cache so selectWaypoint does not return early for the same index
                    // and the editor reflects the new values.
                    _currentSeletedIndex = -1;
                    WaypointList.SelectItem(e.ItemID);
                    selectWaypoint(e.ItemID);

                    break;

                // Inserts usually add one row in place. When storage grew by more than one item
                // beyond the list, for example 12 waypoints against 10 rows, the list is rebuilt;
                // with 11 a single row is inserted and the later tags are renumbered.
                case Mission.Action.Insert:

                    // update entire list when two or more items added
                    if (MainView.Mission.WaypointCount - WaypointList.Items.Count > 1){
                        updateFullList();
                    }else{
                        insertWaypoint(e.ItemID);
                        updateTags(e.ItemID);
                        if (e.ItemID >= 0 && e.ItemID < WaypointList.Items.Count) 
                            WaypointList.SelectItem(e.ItemID);
                    }

                    break;

                // Load, BoundChanged and any other action fall back to a full rebuild.
                default:
                    updateFullList();
                    break;
            }

            try
            {
                // Restores the saved scroll position; a failure, such as on a list that has become
                // shorter, is ignored.
                WaypointList.VScrollTo(top);
            }
            catch (Exception) { }



        }

        /// <summary>
        /// Replaces every row with the items of the current layout in storage order, so row index
        /// equals storage index afterwards. It is marshalled to the UI thread and does nothing
        /// while undocked or before the handle exists.
        /// </summary>
        private void updateFullList()
        {
            ControlHelpers.BeginInvokeIfRequired(this, () =>
           {
               if (!IsOnDock || !IsHandleCreated) { return; }
               WaypointList.Items.Clear();
               switch (currentLayout)
               {
                   case ToolsMode.MISSION:
                       for (int i = 0; i < MainView.Mission.WaypointCount; i++)
                       {
                           appendMissionElement(MainView.Mission.GetWaypoint(i));
                       }
                       break;

                   case ToolsMode.FENCE:

                       for (int i = 0; i < MainView.Mission.GeofenceCount; i++)
                       {
                           appendMissionElement(MainView.Mission.GetFence(i));
                       }

                       break;
                   case ToolsMode.RALLY:

                       for (int i = 0; i < MainView.Mission.RallypointCount; i++)
                       {
                           appendMissionElement(MainView.Mission.GetRally(i));
                       }

                       break;
               }
           });
        }


        /// <summary>
        /// Appends the row for an item assumed to be the last one in storage, matching how the Add
        /// action is handled.
        /// </summary>
        private void addSingleItem(int itemId)
        {
            switch (currentLayout)
            {
                case ToolsMode.MISSION:
                    var item = MainView.Mission.GetWaypoint(itemId);
                    appendMissionElement(item);
                    break;
                case ToolsMode.FENCE:
                    var item_fence = MainView.Mission.GetFence(itemId);
                    appendMissionElement(item_fence);
                    break;
                case ToolsMode.RALLY:
                    var item_rally = MainView.Mission.GetRally(itemId);
                    appendMissionElement(item_rally);
                    break;

            }
        }

        private void selectLastWaypoint()
        {
            this.WaypointList.SelectItem(WaypointList.Items.Count - 1);
        }

        /// <summary>
        /// Builds the editor for one item of the current layout, then grows the bottom pane to fit.
        /// Negative indices and the index already built are ignored; callers reset
        /// _currentSeletedIndex to force a rebuild.
        /// </summary>
        private void selectWaypoint(int itemId)
        {
            if (itemId < 0) { return; }
            if (_currentSeletedIndex == itemId) { return; }
            _currentSeletedIndex = itemId;
            switch (currentLayout)
            {
                case ToolsMode.MISSION:
                    buildInterfaceForMissionObject(new int[] { itemId });
                    break;

                case ToolsMode.FENCE:
                    buildInterfaceForFenceObject(itemId);
                    break;
                case ToolsMode.RALLY:
                    buildInterfaceForRallyObject(itemId);
                    break;
            }

            ResizeBottomPanel();

        }

        /// <summary>
        /// Handles a multi-selection after sorting it in place. Only mission layout shows anything:
        /// a mixed selection gets a message and the flight distance, while a same-command selection
        /// is labelled "Group of &lt;name&gt;". Only WAYPOINT groups get shared editable controls.
        /// </summary>
        private void selectGroup(List<int> group)
        {
            if (group.Count <= 0) { return; }
            group.Sort();
            switch (currentLayout)
            {
                case ToolsMode.MISSION:
                    // -1 works as "not set yet" because command ids are unsigned and never
                    // negative.
                    int wp_command = -1;
                    foreach (int id in group)
                    {
                        var item = MainView.Mission.GetWaypoint(id);
                        if (wp_command < 0)
                        {
                            wp_command = item.Waypoint.id;
                        }
                        else if (wp_command != item.Waypoint.id)
                        {
                            // A mixed selection has no shared fields, so the coordinate rows, info
                            // text and dynamic controls are cleared away, leaving only the
                            // distance information.
                            LBL_Command.Text = "Not the same waypoint type.";
                            ContentPanel.Visible = true;
                            LatLonPanelVisible = false;
                            WaypointInfoLabel.Visible = false;
                            DynamicControls.Controls.Clear();
                            displayFlightDistance();
                            return;
                        }
                    }
                    string command = Enum.GetName(typeof(MavLinkNet.MavCmd), wp_command);
                    string humanCommand = CmdParamName.GetValue().FirstOrDefault(x => x.Key == command).Value;
                    LBL_Command.Text = "Group of " + humanCommand;

                    if (wp_command == (ushort)MavLinkNet.MavCmd.WAYPOINT)
                    {
                        if (!ContentPanel.Visible) { ContentPanel.Visible = true; }
                        buildInterfaceForMissionObject(group.ToArray());
                        displayFlightDistance();
                    }
                    break;
            }

            ResizeBottomPanel();
        }

        /// <summary>
        /// For exactly two selected rows, shows the flight distance reported by GetMissionDistance;
        /// any other count hides the label. Selecting rows 2 and 5 queries GetMissionDistance(3, 5)
        /// and displays "between waypoints 3 and 6". Any exception shows a failure text instead.
        /// </summary>
        private void displayFlightDistance()
        {
            InfoLabelText.Visible = false;
            if (WaypointList.SelectedIndices == null) { return; }
            if (WaypointList.SelectedIndices.Count != 2) { return; }
            try
            {
                int item1 = WaypointList.SelectedIndices[0];
                int item2 = WaypointList.SelectedIndices[1];
                int dist = MainView.Mission.GetMissionDistance(item1 + 1, item2);
                InfoLabelText.Text = string.Format("{0} {1} {2} {3}:" +
                    "\n\n{4} m", "Flight distance between waypoints", item1 + 1, "and", item2 + 1, dist);
                InfoLabelText.Visible = true;
            }
            catch
            {
                InfoLabelText.Text = "Flight distance calculation failed.";
                InfoLabelText.Visible = true;
            }
        }


        /// <summary>
        /// Refreshes one mission row and the header from storage after an edit, using the same
        /// label format as appendMissionElement. Fence and rally rows are left alone.
        /// </summary>
        private void updateSingleItem(int itemId)
        {
            try
            {
                switch (currentLayout)
                {
                    case ToolsMode.MISSION:
                        GenericMissionItem item = MainView.Mission.GetWaypoint(itemId);
                        string command = Enum.GetName(typeof(MavLinkNet.MavCmd), item.Waypoint.id);
                        string humanCommand = CmdParamName.GetValue().FirstOrDefault(x => x.Key == command).Value;
                        string wpTag = (item.WaypointTag + 1).ToString();
                        if (item.Waypoint.id == (ushort)MavLinkNet.MavCmd.TAKEOFF || item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_TAKEOFF)
                        {
                            wpTag = "T";
                        }
                        else if (item.Waypoint.id == (ushort)MavLinkNet.MavCmd.LAND || item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_LAND)
                        {
                            wpTag = "L";
                        }
                        if (string.IsNullOrEmpty(humanCommand)) { humanCommand = command; }

                        // Writes only when the list and storage have the same count, so a row is
                        // never written at an index that refers to a different item.
                        if (WaypointList.Items.Count == MainView.Mission.WaypointCount)
                        {
                            // A WaypointTag of 6 gives "[007]  <name>". Takeoff commands show
                            // "[00T]" and landing commands "[00L]".
                            WaypointList.Items[itemId].Text = "[" + wpTag.ToString().PadLeft(3, '0') + "]  " + humanCommand;
                            LBL_Command.Text = "[" + wpTag.ToString().PadLeft(3, '0') + "]  " + humanCommand;
                        }
                        break;
                    default: // Fence and Rally
                        break; // Can't change
                }
            }
            catch { }
        }

        /// <summary>
        /// Inserts one mission row at the storage index. Other layouts insert nothing;
        /// Mission_CollectionChanged rebuilds when more than one item arrived.
        /// </summary>
        private void insertWaypoint(int itemId)
        {
            DarkListItem item = new DarkListItem("UNKNOWN");

            switch (currentLayout)
            {
                case ToolsMode.MISSION:
                    GenericMissionItem mission_gmi = MainView.Mission.GetWaypoint(itemId);
                    string command = Enum.GetName(typeof(MavLinkNet.MavCmd), mission_gmi.Waypoint.id);
                    string map = CmdParamName.GetValue().FirstOrDefault(x => x.Key == command).Value;
                    string wpTag = (mission_gmi.WaypointTag + 1).ToString();
                    if (mission_gmi.Waypoint.id == (ushort)MavLinkNet.MavCmd.TAKEOFF || mission_gmi.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_TAKEOFF)
                    {
                        wpTag = "T";
                    }
                    else if (mission_gmi.Waypoint.id == (ushort)MavLinkNet.MavCmd.LAND || mission_gmi.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_LAND)
                    {
                        wpTag = "L";
                    }
                    if (string.IsNullOrEmpty(map)) { map = command; }
                    item.Text = "[" + wpTag.ToString().PadLeft(3, '0') + "]  " + map;
                    WaypointList.Items.Insert(itemId, item);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rewrites the labels of every mission row from startItem to the end. After an insert or
        /// removal, each later waypoint's number changes.
        /// </summary>
        private void updateTags(int startItem = 0)
        {
            switch (currentLayout)
            {
                case ToolsMode.MISSION:
                    for (int itemId = startItem; itemId < WaypointList.Items.Count; itemId++)
                    {
                        // Stops once the row index passes the storage count, so a list longer than
                        // storage is not read past its end.
                        if (itemId > MainView.Mission.WaypointCount) { break; }
                        GenericMissionItem item = MainView.Mission.GetWaypoint(itemId);
                        string command = Enum.GetName(typeof(MavLinkNet.MavCmd), item.Waypoint.id);
                        string humanCommand = CmdParamName.GetValue().FirstOrDefault(x => x.Key == command).Value;
                        string wpTag = (item.WaypointTag + 1).ToString();
                        if (item.Waypoint.id == (ushort)MavLinkNet.MavCmd.TAKEOFF || item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_TAKEOFF)
                        {
                            wpTag = "T";
                        }
                        else if (item.Waypoint.id == (ushort)MavLinkNet.MavCmd.LAND || item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_LAND)
                        {
                            wpTag = "L";
                        }
                        if (string.IsNullOrEmpty(humanCommand)) { humanCommand = command; }
                        WaypointList.Items[itemId].Text = "[" + wpTag.ToString().PadLeft(3, '0') + "]  " + humanCommand;
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes the row for a deleted item and hides the editor. When the mission is locked,
        /// neither the row nor the editor changes.
        /// </summary>
        private void deleteMissionElement(int itemId)
        {
            if (MainView.MissionLocked) { return; }
            if (itemId >= 0 && itemId < WaypointList.Items.Count)
            {
                WaypointList.Items.RemoveAt(itemId);
            }
            WaypointParamsContainer.Visible = false;
           
        }

        /// <summary>
        /// Deletes every selected item of the current layout from storage, in ascending order. Each
        /// deletion shifts the later items down by one, so counter is subtracted: selections 2, 5
        /// and 7 delete indices 2, 4 and 5.
        /// </summary>
        private void deleteSelectedMissionElements() {

            var item_list = WaypointList.SelectedIndices;
            item_list.Sort();

            int counter = 0;

            switch (currentLayout) {
                case ToolsMode.MISSION:
                    foreach (var item in item_list) {
                        MainView.Mission.DeleteWaypoint(item - counter);
                        counter++;
                    }
                    break;
                case ToolsMode.FENCE:
                    foreach (var item in item_list) {
                        MainView.Mission.DeleteFence(item - counter);
                        counter++;
                    }
                    break;
                case ToolsMode.RALLY:
                    foreach (var item in item_list) {
                        MainView.Mission.DeleteRally(item - counter);
                        counter++;
                    }
                    break;
            }

            // Requests a Load-type update from index 0. A Load event reaching
            // Mission_CollectionChanged takes the default branch and rebuilds the whole list.
            MainView.Mission.ForceMissionUpdate(0, Mission.Action.Load);
            WaypointParamsContainer.Visible = false;
        }

        /// <summary>
        /// Appends one formatted row for a mission item, geofence or rally point; any other type
        /// shows "UNKNOWN". Mission rows use the number, T or L tag followed by two spaces, while
        /// fence and rally rows use "00F" or "00R" followed by one space.
        /// </summary>
        private void appendMissionElement(object item)
        {
            DarkListItem temp = new DarkListItem("UNKNOWN");

            if (item is GenericMissionItem)
            {
                var mission_item = item as GenericMissionItem;
                string command = Enum.GetName(typeof(MavLinkNet.MavCmd), mission_item.Waypoint.id);
                string wpTag = (mission_item.WaypointTag + 1).ToString();
                if (mission_item.Waypoint.id == (ushort)MavLinkNet.MavCmd.TAKEOFF || mission_item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_TAKEOFF)
                {
                    wpTag = "T";
                } else if (mission_item.Waypoint.id == (ushort)MavLinkNet.MavCmd.LAND || mission_item.Waypoint.id == (ushort)MavLinkNet.MavCmd.VTOL_LAND)
                {
                    wpTag = "L";
                }
                string humanCommand = CmdParamName.GetValue().FirstOrDefault(x => x.Key == command).Value;
                // For camera trigger distance, p1 decides the suffix: any non-zero p1 reads
                // "enable" and 0 reads "disable".
                if (mission_item.Waypoint.id == (ushort)MavLinkNet.MavCmd.DO_SET_CAM_TRIGG_DIST)
                {
                    humanCommand = mission_item.Waypoint.p1 != 0 ? humanCommand + " enable" : humanCommand + " disable";
                }
                
                // Commands with no entry in CmdParamName fall back to their MavCmd enum name.
                if (string.IsNullOrEmpty(humanCommand)) { humanCommand = command; }

                temp.Text = "[" + wpTag.ToString().PadLeft(3, '0') + "]  " + humanCommand;

            } else if (item is GeoFence)
            {

                var fence_item = item as GeoFence;
                string wpTag = "F";
                string name = String.IsNullOrEmpty(fence_item.Name) ? "Geofence" : fence_item.Name;
                temp.Text = "[" + wpTag.ToString().PadLeft(3, '0') + "] " + name;

            } else if (item is RallyPoint)
            {

                var rally_item = item as RallyPoint;
                string wpTag = "R";
                string name = String.IsNullOrEmpty(rally_item.Name) ? "Rally" : rally_item.Name;
                temp.Text = "[" + wpTag.ToString().PadLeft(3, '0') + "] " + name;

            }

            WaypointList.Items.Add(temp);
        }


        /// <summary>
        /// Fills the editor for one mission item or a same-command group. Coordinates and
        /// command-specific controls come from the first index. Commands without a position, and
        /// every group, hide the coordinate rows. DynamicControls is then sized to the total height
        /// of its new children.
        /// </summary>
        private void buildInterfaceForMissionObject(int[] storage_indices_array)
        {
            if (storage_indices_array == null) { return; }
            // The map's selected waypoint is set only for a single item; a group clears it with
            // -1.
            MainView.Mission.SelectedWaypoint = storage_indices_array.Length == 1 ? storage_indices_array[0] : -1;
            ControlHelpers.BeginInvokeIfRequired(this, () =>
            {
                // For a group, the first selected item's values fill the shared fields.
                int idx = storage_indices_array.First();
                var missionItem = MainView.Mission.GetWaypoint(idx).Waypoint;

                LatLonPanelVisible = true;
                LatInput.Text = missionItem.lat.ToString(CultureInfo.InvariantCulture);
                LonInput.Text = missionItem.lng.ToString(CultureInfo.InvariantCulture);
                WaypointInfoLabel.Visible = true;

                switch (missionItem.id)
                {
                    case (ushort)MavLinkNet.MavCmd.TAKEOFF:
                    case (ushort)MavLinkNet.MavCmd.VTOL_TAKEOFF:
                        WaypointInfoLabel.Text = "Takeoff in VTOL mode, transition to forward flight and fly to the specified location.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_Waypoint.GenerateControls(new int[] { idx }, missionItem));
                        break;

                    case (ushort)MavLinkNet.MavCmd.DO_VTOL_TRANSITION:
                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Perform flight mode transition.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_VtolTransitionMode.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.WAYPOINT:
                        WaypointInfoLabel.Text = "Travel to a position in 3D space.";
                        DynamicControls.Controls.Clear();
                        // WAYPOINT is the one case that passes the whole index array, so its
                        // controls can apply edits to every grouped item.
                        DynamicControls.Controls.AddRange(UI_Waypoint.GenerateControls(storage_indices_array, missionItem));
                        break;

                    case (ushort)MavLinkNet.MavCmd.LAND:
                    case (ushort)MavLinkNet.MavCmd.VTOL_LAND:
                        WaypointInfoLabel.Text = "Transition to VTOL and land.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_LandMode.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DO_LAND_START:
                        WaypointInfoLabel.Text = "Marker to indicate start of landing sequence.";
                        LatLonPanelVisible = false;
                        DynamicControls.Controls.Clear();
                        DynamicControls.Height = 27;
                        break;

                    case (ushort)MavLinkNet.MavCmd.LOITER_UNLIM:
                        WaypointInfoLabel.Text = "Loiter around specified position indefinitely.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_LoiterUnlim.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.LOITER_TO_ALT:
                        WaypointInfoLabel.Text = "Loiter around specified position until altitude reached.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_LoiterAltitude.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.LOITER_TIME:
                        WaypointInfoLabel.Text = "Loiter around specified position for amount of time.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_LoiterTime.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.LOITER_TURNS:
                        WaypointInfoLabel.Text = "Loiter around this specified position for N turns.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_LoiterTurns.GenerateControls(idx, missionItem));
                        break;
                    // Survey Grid
                    case (ushort)MavLinkNet.MavCmd.SurveyGridPattern:
                        LatLonPanelVisible = false;
                        var gridItem = MainView.Mission.GetWaypoint(idx) as SurveyMissionItem;
                        WaypointInfoLabel.Text = "Area scan pattern.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_SurveyGrid.GenerateControls(idx, gridItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.CorridorGridPattern:
                        LatLonPanelVisible = false;
                        var corridorItem = MainView.Mission.GetWaypoint(idx) as CorridorMissionItem;
                        WaypointInfoLabel.Text = "Corridor scan pattern.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_CorridorGrid.GenerateControls(idx, corridorItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.RETURN_TO_LAUNCH:
                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Send the vehicle back to the home position.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Height = 27;
                        break;

                    case (ushort)MavLinkNet.MavCmd.DO_CHANGE_SPEED:

                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Change airspeed (m/s).";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_DoChangeSpeed.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DO_SET_CAM_TRIGG_DIST:

                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Set camera trigger distance.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_DoSetCameraTrigger.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DO_DIGICAM_CONTROL:

                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Onboard camera control.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_DoDigicamControl.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DO_SET_ROI_LOCATION:

                        WaypointInfoLabel.Text = "Point camera at location.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_Waypoint.GenerateControls(new int[] { idx }, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DELAY:
                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Delay until the specified time is reached.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_DelayTime.GenerateControls(idx, missionItem));
                        break;
                    case (ushort)MavLinkNet.MavCmd.DO_JUMP:

                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Jump to specified waypoint number.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_DoJump.GenerateControls(idx, missionItem));
                        break;
                    default:
                        WaypointInfoLabel.Text = "Undefined command";
                        LatLonPanelVisible = false;
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_UnknownCommand.GenerateControls(idx, missionItem));
                        break;
                }

                // Groups never show coordinates, whatever the command case above set.
                if (storage_indices_array.Length > 1)
                {
                    LatLonPanelVisible = false;
                }

                // DynamicControls takes the total height of the generated controls; two controls
                // of 27 and 30 px make it 57 px tall.
                int h = 0;
                foreach (Control ctrl in DynamicControls.Controls)
                {
                    h += ctrl.Height;
                }
                DynamicControls.Height = h;

                InfoLabelText.Visible = false;

            });

        }

        /// <summary>
        /// Fills the editor for a geofence: the mission's selected fence is set and the geofence
        /// controls are generated for polygon and circle vertex commands. Fences never show the
        /// coordinate rows.
        /// </summary>
        private void buildInterfaceForFenceObject(int item_index_in_storage)
        {
            MainView.Mission.SelectedGeofence = item_index_in_storage;
            ControlHelpers.BeginInvokeIfRequired(this, () =>
            {
                var missionItem = MainView.Mission.GetFence(item_index_in_storage).Waypoint;

                switch (missionItem.id)
                {
                    case (ushort)MavLinkNet.MavCmd.FENCE_POLYGON_VERTEX_INCLUSION:
                    case (ushort)MavLinkNet.MavCmd.FENCE_POLYGON_VERTEX_EXCLUSION:
                    case (ushort)MavLinkNet.MavCmd.FENCE_CIRCLE_INCLUSION:
                    case (ushort)MavLinkNet.MavCmd.FENCE_CIRCLE_EXCLUSION:

                        LatLonPanelVisible = false;
                        WaypointInfoLabel.Text = "Geo-Fence mission component.";
                        DynamicControls.Controls.Clear();
                        DynamicControls.Controls.AddRange(UI_GeofenceMode.GenerateControls(item_index_in_storage, missionItem));
                        break;
                }

                int h = 0;
                foreach (Control ctrl in DynamicControls.Controls)
                {
                    h += ctrl.Height;
                }
                DynamicControls.Height = h;

                InfoLabelText.Visible = false;

            });
        }

        /// <summary>
        /// Fills the editor for a rally point. Only the coordinate rows are shown, prefilled in
        /// invariant culture; pressing Enter in them sends the new position to ModifyRallyPosition
        /// through ApplyLatLonChanges.
        /// </summary>
        private void buildInterfaceForRallyObject(int item_index_in_storage)
        {
            MainView.Mission.SelectedRallyWaypoint = item_index_in_storage;
            ControlHelpers.BeginInvokeIfRequired(this, () =>
            {
                var missionItem = MainView.Mission.GetRally(item_index_in_storage).Waypoint;

                LatLonPanelVisible = true;
                LatInput.Text = missionItem.lat.ToString(CultureInfo.InvariantCulture);
                LonInput.Text = missionItem.lng.ToString(CultureInfo.InvariantCulture);


                switch (missionItem.id)
                {

                    case (ushort)MavLinkNet.MavCmd.RALLY_POINT:
                        LatLonPanelVisible = true;
                        WaypointInfoLabel.Text = "Emergency landing point.";
                        // Rally points have no extra fields, so the dynamic area is emptied and
                        // sized to 0 by the loop below.
                        DynamicControls.Controls.Clear();
                        break;
                }

                int h = 0;
                foreach (Control ctrl in DynamicControls.Controls)
                {
                    h += ctrl.Height;
                }
                DynamicControls.Height = h;

                InfoLabelText.Visible = false;

            });
        }

    }
}
