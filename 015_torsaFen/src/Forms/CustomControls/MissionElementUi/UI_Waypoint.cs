using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    /// <summary>
    /// Builds the rows for a waypoint, a takeoff or a camera point; for a group of waypoints the
    /// rows show the first one and Apply writes every waypoint of the group. A plain waypoint also
    /// has its hold time in p1.
    /// </summary>
    public static class UI_Waypoint
    {
        public static Control[] GenerateControls(int[] WaypointIDs, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };

            bool isWaypoint = wp.id == (ushort)MavLinkNet.MavCmd.WAYPOINT;
            SingleRowTextBox holdTimeRow = new SingleRowTextBox("Hold (sec):", wp.p1, 0, 3600, 5, true) { Visible = isWaypoint };

            Control[] altitudeControls = SingleRowAltitudeControl.GenerateControls(
                    WaypointIDs,
                    wp,
                    new Action(() => applyActionButton.Visible = true)
                );
            SingleRowTextBox altitudeRow = altitudeControls[altitudeControls.Length - 1] as SingleRowTextBox;

            //
            // setup 
            //
            holdTimeRow.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                foreach (int id in WaypointIDs)
                {
                    if (isWaypoint)
                        MainView.Mission.ModifyParam1(id, (float)holdTimeRow.Value, true);
                    MainView.Mission.ModifyAltitude(id, (float)altitudeRow.Value);
                }

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                holdTimeRow.Value = wp.p1;
                altitudeRow.Value = wp.alt;

                applyActionButton.Visible = false;
            };

            //
            // add items to controls list
            //
            controls.Add(applyActionButton);

            controls.Add(holdTimeRow);
            controls.AddRange(altitudeControls);

            //
            // Set controls to disable if mission is locked
            //
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;

            return controls.ToArray();
        }
    }
}
