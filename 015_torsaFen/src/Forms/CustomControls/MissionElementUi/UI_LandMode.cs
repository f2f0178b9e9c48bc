/*
 * Builds the editing rows for a land mission item. It has two checkboxes stored in p1 and p2 as 1
 * or 0, the shared altitude rows from SingleRowAltitudeControl, and a button that moves the
 * landing point. Checkbox and altitude edits only reveal the Apply/Cancel row. Apply writes p1, p2
 * and the altitude together, while the position button writes at once. All rows are disabled if
 * the mission is locked when they are built.
 */
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_LandMode
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };

            // Only a stored value of exactly 1 ticks a box; 0, 2 or NaN leave it clear.
            SingleRowCheckBox landModeRow = new SingleRowCheckBox("Continue mission?", "", wp.p1 == 1);
            SingleRowCheckBox landAtTakeoff = new SingleRowCheckBox("Land at Takeoff", "", wp.p2 == 1);
            SingleRowButton setUavPosition = new SingleRowButton("Set at UAV position", true);

            // The callback makes any altitude edit show the Apply row, as the checkboxes do.
            Control[] altitudeControls = SingleRowAltitudeControl.GenerateControls(
                    new int[] { WaypointID },
                    wp,
                    new Action(() => applyActionButton.Visible = true)
                );
            // The altitude text box is taken to be the last control returned; if the last one is
            // not a SingleRowTextBox, the cast gives null.
            SingleRowTextBox altitudeRow = altitudeControls[altitudeControls.Length - 1] as SingleRowTextBox;

            //
            // setup 
            //
            landModeRow.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };
            landAtTakeoff.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };

            //
            // Set land at UAV position
            //
            setUavPosition.OnPressed += (sender, e) =>
            {
                // With no connection object at all, the point is moved to the mission home
                // position and keeps wp.alt.
                if (MainView.MavConnection == null)
                {
                    MainView.Mission.ModifyPosition(WaypointID, new Utilities.PointLatLngAlt(MainView.Mission.HomePosition.lat, MainView.Mission.HomePosition.lng, wp.alt), true);
                    applyActionButton.Visible = false;
                    return;
                }
                // When connected, the vehicle's position is used only if the vehicle is disarmed
                // and reports a position; otherwise the press does nothing.
                if (MainView.MavConnection.IsConnected && (!MainView.MavConnection.CurrentState.IsVehicleArmed && MainView.MavConnection.CurrentState.HasVehiclePosition))
                {
                    MainView.Mission.ModifyPosition(WaypointID, new Utilities.PointLatLngAlt(MainView.MavConnection.CurrentState.VehicleLatitude,
                        MainView.MavConnection.CurrentState.VehicleLongitude, wp.alt), true);
                    applyActionButton.Visible = false;
                }
            };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                // A ticked box is written as 1 and a clear one as 0, which matches how the boxes
                // were read.
                MainView.Mission.ModifyParam1(WaypointID, landModeRow.IsChecked ? 1f : 0f);
                MainView.Mission.ModifyParam2(WaypointID, landAtTakeoff.IsChecked ? 1f : 0f);
                MainView.Mission.ModifyAltitude(WaypointID, (float)altitudeRow.Value);

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                // Cancel restores the altitude and the checkboxes.
                altitudeRow.Value = wp.alt;
                landModeRow.IsChecked = wp.p1 == 1;
                landAtTakeoff.IsChecked = wp.p2 == 1;
                // Hiding the Apply row comes last, so change events raised by the restoring
                // setters cannot leave it shown.
                applyActionButton.Visible = false;
            };

            //
            // add items to controls list
            //
            controls.Add(applyActionButton);

            controls.Add(setUavPosition);
            controls.Add(landAtTakeoff);
            controls.Add(landModeRow);
            controls.AddRange(altitudeControls);

            //
            // Set controls to disable if mission is locked
            //
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;

            return controls.ToArray();
        }
    }
}
