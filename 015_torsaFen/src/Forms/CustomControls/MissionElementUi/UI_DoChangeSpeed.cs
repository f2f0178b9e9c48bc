/*
 * Builds a single airspeed row for a change-speed mission item. The speed is stored in param 2 in
 * autopilot units and converted for display. Apply converts it back and writes it to the mission,
 * and Cancel reloads it from wp.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_DoChangeSpeed
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();
            var applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true) { Name = "ApplyButton", Visible = false };
            // The lower bound is the mission-wide minimum airspeed and the upper bound is 35 in
            // autopilot units; both are converted, so they track the display units.
            var changeAirspeedRow = new SingleRowTextBox("Airspeed (" + MainView.UnitsConverter.GetSpeedUnits + "):", (float)MainView.UnitsConverter.SpeedToDisplayUnits(wp.p2), (float)MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MissionMinAirspeed), (float)MainView.UnitsConverter.SpeedToDisplayUnits(35), 1, true);

            // Events
            changeAirspeedRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            applyActionButton.OnApplyPressed += (object sender, EventArgs e) =>
            {
                // Param 1 is written as 0, and NaN is passed for params 3 and 4, the slots this
                // row does not edit.
                MainView.Mission.ModifyParams(WaypointID, 0, (float)MainView.UnitsConverter.SpeedToApUnits(changeAirspeedRow.Value), float.NaN, float.NaN, false);
                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (object sender, EventArgs e) =>
            {
                // Cancel converts the captured param 2 again, so the shown value is in the current
                // display units.
                changeAirspeedRow.Value = (float)MainView.UnitsConverter.SpeedToDisplayUnits(wp.p2);
                applyActionButton.Visible = false;
            };

            generatedCotrols.Add(applyActionButton);
            generatedCotrols.Add(changeAirspeedRow);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
