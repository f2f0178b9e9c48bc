using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    /// <summary>
    /// Builds the row for a VTOL transition item; p1 is the state to change to, 3 for multicopter
    /// and 4 for fixed wing.
    /// </summary>
    public static class UI_VtolTransitionMode
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();
            var modes = new string[] { "Multicopter", "Fixed wing" };
            // Any state other than fixed wing is shown as multicopter.
            var transitionRow = new SingleRowComboBox("Transition to:", wp.p1 == (float)MavLinkNet.MavVtolState.FW ? modes[1] : modes[0], modes);

            // Changing the mode applies immediately, without the Apply button.
            transitionRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                if (transitionRow.SelectedValue == null)
                    return;
                float state = transitionRow.SelectedValue == modes[1] ? (float)MavLinkNet.MavVtolState.FW : (float)MavLinkNet.MavVtolState.MC;
                MainView.Mission.ModifyParam1(WaypointID, state);
            };

            generatedCotrols.Add(transitionRow);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
