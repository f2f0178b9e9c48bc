/*
 * Builds the editor rows for a jump mission item. The target waypoint is stored zero-based in
 * param 1 and the repeat count in param 2. The target row shows the target one-based. Apply writes
 * both params back, turning the target back to zero-based, and Cancel reloads them from wp.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_DoJump
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();
            var applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true) { Name = "ApplyButton", Visible = false };
            // The row shows p1 + 1, so a stored 3 appears as 4. The upper limit is WaypointCount -
            // 1.
            var waypointIdRow = new SingleRowTextBox("Jump to waypoint #:", wp.p1 + 1, 1, MainView.Mission.WaypointCount - 1, 1, true);
            // The repeat count runs from 1 to 100.
            var repeatRow = new SingleRowTextBox("Repeat times:", wp.p2, 1, 100, 1, true);

            // Events
            waypointIdRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            repeatRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            applyActionButton.OnApplyPressed += (object sender, EventArgs e) =>
            {
                // Subtracting 1 undoes the display offset. Each call writes one param and passes
                // NaN for the others; only the first call passes true as its last argument.
                MainView.Mission.ModifyParams(WaypointID, (float)waypointIdRow.Value - 1, float.NaN, float.NaN, float.NaN, true);
                MainView.Mission.ModifyParams(WaypointID, float.NaN, (float)repeatRow.Value, float.NaN, float.NaN, false);
                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (object sender, EventArgs e) =>
            {
                // Cancel adds the same +1 display offset as the initial value.
                waypointIdRow.Value = wp.p1 + 1;
                repeatRow.Value = wp.p2;
                applyActionButton.Visible = false;
            };

            generatedCotrols.Add(applyActionButton);
            generatedCotrols.Add(repeatRow);
            generatedCotrols.Add(waypointIdRow);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
