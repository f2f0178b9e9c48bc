/*
 * Builds the editor rows for a timed-hold mission item. The four rows map to params 1 to 4 of the
 * waypoint: a hold in seconds, then an hour, minute and second in UTC. An edit only reveals the
 * Apply/Cancel bar. Apply writes all four values to the mission in one ModifyParams call, and
 * Cancel reloads them from the wp passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_DelayTime
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();
            var applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true) { Name = "ApplyButton", Visible = false };
            // Range limits: 0 to 3600 seconds, 0 to 23 for the hour, 0 to 59 for minutes and
            // seconds. The fifth argument is the step size.
            var holdParam1Row = new SingleRowTextBox("Hold (sec):", wp.p1, 0, 3600, 5, true);
            var holdParam2Row = new SingleRowTextBox("Hour (UTC):", wp.p2, 0, 23, 1, true);
            var holdParam3Row = new SingleRowTextBox("Minute (UTC):", wp.p3, 0, 59, 5, true);
            var holdParam4Row = new SingleRowTextBox("Second (UTC):", wp.p4, 0, 59, 30, true);

            // Events
            holdParam1Row.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            holdParam2Row.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            holdParam3Row.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            holdParam4Row.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            applyActionButton.OnApplyPressed += (object sender, EventArgs e) =>
            {
                // All four params are sent together, so a single changed row still rewrites every
                // slot.
                MainView.Mission.ModifyParams(WaypointID, (float)holdParam1Row.Value, (float)holdParam2Row.Value, (float)holdParam3Row.Value, (float)holdParam4Row.Value, false);
                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (object sender, EventArgs e) =>
            {
                // The values come from the wp snapshot captured when the rows were built, not from
                // the mission.
                holdParam1Row.Value = wp.p1;
                holdParam2Row.Value = wp.p2;
                holdParam3Row.Value = wp.p3;
                holdParam4Row.Value = wp.p4;
                applyActionButton.Visible = false;
            };

            generatedCotrols.Add(applyActionButton);
            generatedCotrols.Add(holdParam4Row);
            generatedCotrols.Add(holdParam3Row);
            generatedCotrols.Add(holdParam2Row);
            generatedCotrols.Add(holdParam1Row);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
