/*
 * Builds the editor for a camera-control mission item. A combo box picks the action, which is
 * stored in param 1, and each action except triggering shows its own radio-button panel, which
 * sets param 2. The action code in p1 decides which panel is visible at first. A combo change
 * hides all panels, shows the matching one and writes the new code. Every radio click writes param
 * 2 to the mission at once, with no Apply step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_DoDigicamControl
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();

            // Recording panel: param 2 is 1 for on and 0 for off.
            var recordingControlPanel = new Panel() { Name = "recordingControlPanel", Dock = DockStyle.Top, Visible = false, Height = 27 };
            var cb_rec_on = new RadioButton() { Text = "Record on.", Dock = DockStyle.Right, Checked = wp.p2 == 1 };
            var cb_rec_off = new RadioButton() { Text = "Record off.", Dock = DockStyle.Right, Checked = wp.p2 == 0 };

            // Events
            cb_rec_on.CheckedChanged += (_sender, _e) =>
            {
                // Both buttons' handlers compute the value from cb_rec_on alone. A switch raises
                // CheckedChanged on both buttons, so the same value is written twice.
                MainView.Mission.ModifyParam2(WaypointID, cb_rec_on.Checked ? 1 : 0, false);
            };
            cb_rec_off.CheckedChanged += (_sender, _e) =>
            {
                MainView.Mission.ModifyParam2(WaypointID, cb_rec_on.Checked ? 1 : 0, false);
            };
            recordingControlPanel.Controls.Add(cb_rec_on);
            recordingControlPanel.Controls.Add(cb_rec_off);


            // Day/IR panel: param 2 is 0 for day mode and 1 for IR mode, decided by cb_dayMode.
            var IrStatusControlPanel = new Panel() { Name = "IrStatusControlPanel", Dock = DockStyle.Top, Visible = false, Height = 27 };
            var cb_dayMode = new RadioButton() { Text = "Day mode.", Dock = DockStyle.Right, Checked = wp.p2 == 0 };
            var cb_irMode = new RadioButton() { Text = "IR mode.", Dock = DockStyle.Right, Checked = wp.p2 == 1 };

            // Events
            cb_dayMode.CheckedChanged += (_sender, _e) =>
            {
                MainView.Mission.ModifyParam2(WaypointID, cb_dayMode.Checked ? 0 : 1, false);
            };
            cb_irMode.CheckedChanged += (_sender, _e) =>
            {
                MainView.Mission.ModifyParam2(WaypointID, cb_dayMode.Checked ? 0 : 1, false);
            };
            IrStatusControlPanel.Controls.Add(cb_dayMode);
            IrStatusControlPanel.Controls.Add(cb_irMode);


            var ChangeCamModeControlPanel = new Panel() { Name = "ChangeCamModeControlPanel", Dock = DockStyle.Top, Visible = false, Height = 27 };
            // Pilot is preselected for any non-zero param 2, not only the value this panel writes.
            var cb_pilotMode = new RadioButton() { Text = "Pilot", Dock = DockStyle.Right, Checked = wp.p2 != 0 };
            var cb_stowMode = new RadioButton() { Text = "Stow", Dock = DockStyle.Right, Checked = wp.p2 == 0 };

            // Events
            cb_pilotMode.CheckedChanged += (_sender, _e) =>
            {
                // Selecting Pilot writes -35 to param 2, and selecting Stow writes 0.
                MainView.Mission.ModifyParam2(WaypointID, cb_pilotMode.Checked ? -35 : 0, false);
            };
            cb_stowMode.CheckedChanged += (_sender, _e) =>
            {
                MainView.Mission.ModifyParam2(WaypointID, cb_pilotMode.Checked ? -35 : 0, false);
            };
            ChangeCamModeControlPanel.Controls.Add(cb_pilotMode);
            ChangeCamModeControlPanel.Controls.Add(cb_stowMode);


            // The array index is the combo position used below; the action codes are 0, 2, 3 and
            // 26, in that order.
            string[] possibleActions = new string[]{
                "Trigger camera",
                "Recording control",
                "IR status Day/Night",
                "Change camera mode"
            };
            int aIndex = 0;
            // Maps the stored action code in p1 to a combo index and shows its panel. Any unlisted
            // code falls back to "Trigger camera", but p1 is left unchanged until the user picks
            // again.
            switch (wp.p1)
            {
                case 0f:
                    aIndex = 0;
                    break;
                case 2f:
                    aIndex = 1;
                    recordingControlPanel.Visible = true;
                    break;
                case 3f:
                    aIndex = 2;
                    IrStatusControlPanel.Visible = true;
                    break;
                case 26f:
                    aIndex = 3;
                    ChangeCamModeControlPanel.Visible = true;
                    break;
                default:
                    aIndex = 0;
                    break;
            }
            var ActionType = new SingleRowComboBox("Action:", aIndex >= 0 && aIndex < possibleActions.Length ? possibleActions[aIndex] : "Not Set", possibleActions);

            // Events
            ActionType.OnValueChanged += (object sender, EventArgs e) =>
            {
                // All panels are hidden first, so at most one is visible after the switch.
                recordingControlPanel.Visible = false;
                IrStatusControlPanel.Visible = false;
                ChangeCamModeControlPanel.Visible = false;

                string selected = ActionType.SelectedValue;
                if (selected != null)
                {
                    if (selected.Equals(possibleActions[0]))
                    {
                        // Choosing "Trigger camera" also moves the item to a fixed position and
                        // zeroes all four params, rather than only writing param 1.
                        MainView.Mission.ModifyPosition(WaypointID, new PointLatLngAlt(1, 0, 0), true, true);
                        MainView.Mission.ModifyParams(WaypointID, 0, 0, 0, 0, false);
                    }
                    else if (selected.Equals(possibleActions[1]))
                    {
                        recordingControlPanel.Visible = true;
                        // The other actions write only param 1, so param 2 keeps whatever value
                        // the previous panel left.
                        MainView.Mission.ModifyParam1(WaypointID, 2, false);
                    }
                    else if (selected.Equals(possibleActions[2]))
                    {
                        IrStatusControlPanel.Visible = true;
                        MainView.Mission.ModifyParam1(WaypointID, 3, false);
                    }
                    else if (selected.Equals(possibleActions[3]))
                    {
                        ChangeCamModeControlPanel.Visible = true;
                        MainView.Mission.ModifyParam1(WaypointID, 26, false);
                    }
                }
            };

            generatedCotrols.Add(ChangeCamModeControlPanel);
            generatedCotrols.Add(IrStatusControlPanel);
            generatedCotrols.Add(recordingControlPanel);
            generatedCotrols.Add(ActionType);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                // Disabling each panel also disables its radio buttons, since WinForms disables a
                // container's children along with it.
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
