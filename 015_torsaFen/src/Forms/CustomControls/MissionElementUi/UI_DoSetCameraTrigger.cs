/*
 * Builds the editing rows for a camera-trigger mission item whose trigger distance is held in the
 * waypoint's p1 in metres. The distance row shows p1 converted to display units. Editing it
 * reveals a hidden Apply/Cancel row, and Apply converts the value back to metres, writes it to p1
 * and sets p2 to p4 to NaN. The disable button writes a zero distance at once, with no Apply step.
 * Every returned control is disabled if the mission is locked when the rows are built.
 */
using Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_DoSetCameraTrigger
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();
            // The Apply/Cancel row starts hidden and appears only after the distance changes, so
            // an edit is stored only once the user confirms it.
            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };
            // The 0 to 1000 m bounds and the 1 m step are given in metres and converted, so the
            // row covers the same physical range in any display unit.
            SingleRowTextBox triggerDistanceRow = new SingleRowTextBox("Distance (" + MainView.UnitsConverter.GetDistanceUnits + "):",
                                                                   (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p1),                                            // default level
                                                                   (float)MainView.UnitsConverter.DistanceToDisplayUnits(0),                                                // absolute min
                                                                   (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000),                                             // absolute max
                                                                   (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), true);                                         // 1 m resolution

            SingleRowButton disableTriggerButton = new SingleRowButton("Disable camera trigger", true);

            //
            // setup 
            //
            disableTriggerButton.OnPressed += (sender, e) =>
            {
                // The row is set to 0 first, so the value converted from the row and written below
                // is 0, and the screen matches what is stored.
                triggerDistanceRow.Value = 0;
                // preserveExisting is false and p2 to p4 are NaN, so the item keeps only the
                // distance.
                MainView.Mission.ModifyParams(
                    WaypointID,
                    p1: (float)MainView.UnitsConverter.DistanceToApUnits(triggerDistanceRow.Value),
                    p2: float.NaN,
                    p3: float.NaN,
                    p4: float.NaN,
                    preserveExisting: false);
            };
            triggerDistanceRow.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                MainView.Mission.ModifyParams(
                    WaypointID,
                    p1: (float)MainView.UnitsConverter.DistanceToApUnits(triggerDistanceRow.Value),
                    p2: float.NaN,
                    p3: float.NaN,
                    p4: float.NaN,
                    preserveExisting: false);

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                // Cancel reloads the distance from wp and converts it, as the constructor did.
                triggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p1);
                applyActionButton.Visible = false;
            };

            //
            // add items to controls list
            //
            controls.Add(disableTriggerButton);
            controls.Add(applyActionButton);
            controls.Add(triggerDistanceRow);

            //
            // Set controls to disable if mission is locked
            //
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;

            return controls.ToArray();
        }
    }
}
