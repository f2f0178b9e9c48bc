/*
 * Adds simulator controls to the ground station's Settings menu and draws an arrow for
 * hardware-in-the-loop state packets on a dedicated map overlay. RunOnStart first builds the menu
 * and inserts the overlay, then attaches the packet handler to the MAVLink connection, either at
 * once or when the Connected event fires. Incoming HIL_STATE or HIL_STATE_QUATERNION packets
 * become a single heading arrow, shown only while the overlay toggle is on. The other menu actions
 * set the simulated home by a map click, send a wind vector entered in two dialogs, or ask the
 * vehicle to restart, falling back to an offer to shut it down.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen;
using FenvaRa;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using torsaFen.Forms.Dialogs;
using torsaFen.ElbeLor.GMapMarkers;
using MavLinkNet;
using Utilities;

namespace SimulatorSettingsPlugin
{
    public class SimulatorSettings : IPlugin
    {
        /// <summary>
        /// Holds at most one marker, because UpdateMarkerPosition clears it before each add.
        /// </summary>
        GMapOverlay SimulatorOverlay = new GMapOverlay("SimulatorOverlay");
        /// <summary>
        /// Read by UpdateMarkerPosition and flipped by the overlay menu item, which starts checked
        /// to match.
        /// </summary>
        bool IsSimulatorOverlayEnabled = true;
        /// <summary>
        /// Captured once when the plugin object is built, so MainView._dockMap must already exist
        /// then; the home-picking handlers restore this cursor afterwards.
        /// </summary>
        Cursor cursorState = MainView._dockMap.MainMap.Cursor;

        public DarkToolWindow pluginUI { get; set; }
        public string Name { get { return "Simulator Settings"; } }
        public string InsertAfter { get { return ""; } }
        public string MenuPath { get { return ""; } }
        public string gcsVersion { get { return "1.5.0.x"; } }
        public bool isWidget { get { return false; } }
        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// Run and RunOnClose do nothing: all setup happens in RunOnStart, and nothing is detached
        /// on close.
        /// </summary>
        public void Run()
        {

        }

        public void RunOnClose()
        {

        }

        public void RunOnStart()
        {
            InitializeMenu();
            HookEvents();
        }

        private void InitializeMenu()
        {
            // With false, Find searches only the top-level items, so if no "Menu_Settings" item
            // exists the menu is skipped but the overlay is still inserted below.
            var mainMenu = MainView.GetInstance().TopMenuToolStrip.Items.Find("Menu_Settings", false);

            if (mainMenu.Length > 0)
            {
                ToolStripMenuItem setSimulatorHomeMenuItem = new ToolStripMenuItem() { ForeColor = Color.FromArgb(220, 220, 220), Name = "setSimulatorHomeToolStripMenuItem", Text = "Set home position", Size = new Size(180, 22) };
                ToolStripMenuItem setSimulatorWindMenuItem = new ToolStripMenuItem() { ForeColor = Color.FromArgb(220, 220, 220), Name = "setSimulatorWindToolStripMenuItem", Text = "Set simulator wind direction", Size = new Size(180, 22) };
                ToolStripMenuItem restartSimulatorMenuItem = new ToolStripMenuItem() { ForeColor = Color.FromArgb(220, 220, 220), Name = "restartSimulatorToolStripMenuItem", Text = "Restart UAV", Size = new Size(180, 22) };
                ToolStripMenuItem enableSimulatorOverlayMenuItem = new ToolStripMenuItem() { ForeColor = Color.FromArgb(220, 220, 220), Name = "enableSimulatorOverlayToolStripMenuItem", Text = "Show simulator overlay", Size = new Size(180, 22), Checked = IsSimulatorOverlayEnabled };

                setSimulatorHomeMenuItem.Click += SetSimulatorHomeToolStripMenuItem_Click;
                setSimulatorWindMenuItem.Click += SetSimulatorWindToolStripMenuItem_Click;
                restartSimulatorMenuItem.Click += RestartSimulatorToolStripMenuItem_Click;
                enableSimulatorOverlayMenuItem.Click += EnableSimulatorOverlayToolStripMenuItem_Click;

                ((ToolStripDropDownButton)mainMenu[0]).DropDownItems.AddRange(new ToolStripItem[] {
                    new ToolStripSeparator(),
                    setSimulatorHomeMenuItem,
                    setSimulatorWindMenuItem,
                    restartSimulatorMenuItem,
                    enableSimulatorOverlayMenuItem,
                    new ToolStripSeparator()});
            }

            // The Contains check stops a second copy being inserted; index 0 puts the overlay
            // first in the map's overlay list.
            if (!MainView._dockMap.MapHelper.MapControl.Overlays.Contains(SimulatorOverlay))
            {
                MainView._dockMap.MapHelper.MapControl.Overlays.Insert(0, SimulatorOverlay);
            }
        }

        private void HookEvents()
        {
            MainView.Connected += OnConnectEventHandle;
            MainView.Disconnected += OnDisconnectEventHandle;
            // A connection made before the plugin started raises no Connected event, so the
            // handler is attached directly here.
            if (MainView.MavConnection != null && MainView.MavConnection.IsConnected)
            {
                ConnectToMavlink();
            }
        }

        private void OnConnectEventHandle(object sender, EventArgs e)
        {
            ConnectToMavlink();
        }

        private void OnDisconnectEventHandle(object sender, EventArgs e)
        {
            DisconnectFromMavlink();
            
        }

        void ConnectToMavlink()
        {
            if (MainView.MavConnection != null)
            {
                // Each call adds one subscription and DisconnectFromMavlink removes one, so
                // connect and disconnect must alternate to keep exactly one handler.
                MainView.MavConnection.OnPacketReceived += MavConnection_OnPacketReceived;
            }
        }

        void DisconnectFromMavlink()
        {
            if (MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived -= MavConnection_OnPacketReceived;
            }
        }

        private void MavConnection_OnPacketReceived(object sender, MavLinkPacketBase e)
        {
            handleHilMessage(e.Message);
        }

        /// <summary>
        /// Only the two HIL state message types are handled; every other message is ignored.
        /// </summary>
        void handleHilMessage(UasMessage message)
        {
            if (message is UasHilState)
            {
                handleHilState(message as UasHilState);
                return;
            }
            if (message is UasHilStateQuaternion)
            {
                handleHilStateQuaternion(message as UasHilStateQuaternion);
                return;
            }
        }

        void handleHilState(UasHilState hilState)
        {
            // Lat and Lon arrive as degrees times 1E7, so 473977418 becomes 47.3977418; the
            // heading comes from the connection's current state, not from this message.
            var position = new PointLatLng(hilState.Lat / 1E7, hilState.Lon / 1E7);
            UpdateMarkerPosition(position, MainView.MavConnection.CurrentState.VehicleYaw);
        }

        void handleHilStateQuaternion(UasHilStateQuaternion hilStateQuaternion)
        {
            var position = new PointLatLng(hilStateQuaternion.Lat / 1E7, hilStateQuaternion.Lon / 1E7);
            var heading = MainView.MavConnection.CurrentState.VehicleYaw;
            // If the array does not hold exactly four elements, the current vehicle yaw is kept as
            // the heading.
            if (hilStateQuaternion.AttitudeQuaternion.Length == 4)
            {
                // Passes elements 1, 2, 3 and then 0, moving the first element (w in MAVLink's
                // w,x,y,z order) to the end, and converts the Z angle from radians to degrees,
                // e.g. π/2 gives 90.
                heading = (float)(MathHelper.QuaternionToEuler(hilStateQuaternion.AttitudeQuaternion[1], hilStateQuaternion.AttitudeQuaternion[2], hilStateQuaternion.AttitudeQuaternion[3], hilStateQuaternion.AttitudeQuaternion[0]).Z * 180.0 / Math.PI);
            }
            UpdateMarkerPosition(position, heading);
        }

        /// <summary>
        /// Clearing first means turning the overlay off removes the arrow on the next packet. While
        /// the toggle is on, an arrow is drawn only when the horizontal position accuracy value is
        /// above 5.0.
        /// </summary>
        void UpdateMarkerPosition(PointLatLng position, float heading, string name = "HIL")
        {
            if (SimulatorOverlay.Markers.Count > 0)
            {
                SimulatorOverlay.Markers.Clear();
            }
            if (!IsSimulatorOverlayEnabled)
            {
                return;
            }
            if (MainView.MavConnection.CurrentState.EstimatorPosAccuracy_Horiz > 5.0f)
            {
                GMapMarkerArrow hilMarker = new GMapMarkerArrow(position, heading, 0f, false, name);
                SimulatorOverlay.Markers.Add(hilMarker);
            }
        }

        void EnableSimulatorOverlayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The change shows on the next HIL packet; until then any existing arrow stays on the
            // map.
            IsSimulatorOverlayEnabled = !IsSimulatorOverlayEnabled;
            (sender as ToolStripMenuItem).Checked = IsSimulatorOverlayEnabled;
        }

        void SetSimulatorHomeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Starts a one-shot pick mode: the next mouse-down on the map sets the home, and
            // Escape cancels. Both exits remove both handlers and restore the saved cursor.
            MainView._dockMap.MainMap.Cursor = Cursors.Cross;
            MainView._dockMap.MainMap.MouseDown += MainMap_MouseDown;
            MainView.GetInstance().KeyDown += SimulatorSettings_KeyDown; ;
        }

        void SimulatorSettings_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                MainView._dockMap.MainMap.MouseDown -= MainMap_MouseDown;
                MainView.GetInstance().KeyDown -= SimulatorSettings_KeyDown;
                MainView._dockMap.MainMap.Cursor = cursorState;
            }
        }

        void MainMap_MouseDown(object sender, MouseEventArgs e)
        {
            // Unsubscribing first makes this a single click. Any mouse button counts, and the
            // pixel position is converted to latitude and longitude.
            MainView._dockMap.MainMap.MouseDown -= MainMap_MouseDown;
            MainView.GetInstance().KeyDown -= SimulatorSettings_KeyDown;
            MainView._dockMap.MainMap.Cursor = cursorState;
            PointLatLng newHomeLocation = MainView._dockMap.MapHelper.MapControl.FromLocalToLatLng(e.X, e.Y);
            SendSimulatorHomePosition(newHomeLocation);
        }

        private void SendSimulatorHomePosition(PointLatLng position)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error");
                return;
            }

            // A connection object that exists but is not connected returns here without any
            // message.
            if (!MainView.GetInstance().IsConnected)
            {
                return;
            }

            // Terrain altitude plus one, rounded up, e.g. 432.2 becomes 434.
            double srtmElevationAtPosition = Math.Ceiling(srtm.getAltitude(position.Lat, position.Lng, 16.0).alt + 1.0);

            // The command is sent three times, 50 ms apart, and the sleeps block the calling UI
            // thread for about 150 ms.
            for (int i = 0; i < 3; i++)
            {
                MainView.MavConnection.DoCommandFast(MavCmd.DO_SET_HOME, 0f, float.NaN, float.NaN, float.NaN, (float)position.Lat, (float)position.Lng, (float)srtmElevationAtPosition);
                Thread.Sleep(50);
            }
        }

        private void SetSimulatorWindToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error");
                return;
            }

            if (!MainView.GetInstance().IsConnected)
            {
                return;
            }

            float windSpeedNorth = 0.0f;
            float windSpeedEast = 0.0f;
            // Cancelling either dialog returns before any command is sent; values are parsed with
            // the invariant culture, so the decimal separator is '.'.
            ValueInputDialog northDialog = new ValueInputDialog("Enter simulation wind speed north(m/s):", "0.0", float.MinValue, float.MaxValue, true, true, "Set", "Cancel");
            if (northDialog.Result == DialogResult.OK)
                windSpeedNorth = float.Parse(northDialog.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
            else
                return;
            ValueInputDialog eastDialog = new ValueInputDialog("Enter simulation wind speed east(m/s):", "0.0", float.MinValue, float.MaxValue, true, true, "Set", "Cancel");
            if (eastDialog.Result == DialogResult.OK)
                windSpeedEast = float.Parse(eastDialog.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
            else
                return;

            // North and east speeds fill the first two parameters; the rest are NaN.
            MainView.MavConnection.DoCommandFast(MavCmd.WIND_STREAM, windSpeedNorth, windSpeedEast, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN);

        }

        private void RestartSimulatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Returns silently when not connected, with no error box.
            if (!MainView.GetInstance().IsConnected)
            {
                return;
            }
            // The callback's thread is not known, so the dialog is marshalled onto the map
            // control's thread. Only DENIED or UNSUPPORTED lead to the shutdown offer; other
            // results do nothing.
            MainView.MavConnection.RequestVehicleRestart(delegate (MavResult result)
            {
                if (result == MavResult.DENIED || result == MavResult.UNSUPPORTED)
                {
                    // Build without reboot-system support: restart = shut the vehicle down.
                    MainView.InvokeIfRequired(MainView._dockMap, delegate () { OfferShutdownInstead(); });
                }
            });
        }

        private void OfferShutdownInstead()
        {
            var confirm = new ConfirmationDialog("RESTART UAV", "This firmware cannot reboot (simulator build).\nShut the vehicle down instead?\nIt comes back only if its launcher starts it again.",
                "Shut down", "Cancel");
            // Anything but Yes, including Cancel or closing the dialog, leaves the vehicle
            // running.
            if (confirm.Result != DialogResult.Yes)
            {
                return;
            }
            MainView.MavConnection.RequestVehicleShutdown();
        }
    }
}
