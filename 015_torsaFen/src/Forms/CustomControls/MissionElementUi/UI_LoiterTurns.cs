/*
 * Builds the editing rows for a loiter-by-turns item: turn count in p1, radius in p3 in metres, an
 * optional figure-eight yaw in p4, and the shared altitude rows. A NaN p4 means the shape is off,
 * and any other number is its yaw in degrees. Every edit only reveals the Apply/Cancel row. Apply
 * enforces the 151 m minimum radius when the shape is on, then writes the parameters and the
 * altitude. Cancel rebuilds every row from wp and hides Apply.
 */
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_LoiterTurns
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };

            //
            // 8 rosette
            //
            SingleRowTextBox loiterYawRow = new SingleRowTextBox("8 shape yaw (deg):", float.IsNaN(wp.p4) ? 0 : wp.p4, 0, 359, 10, false);
            // Ticked only when p4 holds a number, so a NaN stored in p4 starts the shape switched
            // off.
            SingleRowCheckBox useLoiterYaw = new SingleRowCheckBox("Loiter 8 shape:", "Enable", !float.IsNaN(wp.p4));

            // When the 8 shape is on, the minimum radius is 151 m, converted to display units.
            SingleRowTextBox loiterRadiusRow = new SingleRowTextBox("Loiter radius (" + MainView.UnitsConverter.GetDistanceUnits + "):",
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p3 == 0 ? 100 : (double)wp.p3), // default level
                                                          float.IsNaN(wp.p4) ? (float)MainView.UnitsConverter.DistanceToDisplayUnits(-1000) : (float)MainView.UnitsConverter.DistanceToDisplayUnits(151), // absolute min
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000),                            // absolute max
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), false);                          // 10 m resolution

            // Turns run from 1 to 1000 in whole steps, start from p1, and are not unit-converted.
            SingleRowTextBox loiterTurnsRow = new SingleRowTextBox("Turns:", wp.p1, 1, 1000, 1, true);

            Control[] altitudeControls = SingleRowAltitudeControl.GenerateControls(
                    new int[] { WaypointID },
                    wp,
                    new Action(() => applyActionButton.Visible = true)
                );
            // The last altitude control must be the altitude text box, or the cast leaves
            // altitudeRow null.
            SingleRowTextBox altitudeRow = altitudeControls[altitudeControls.Length - 1] as SingleRowTextBox;

            //
            // setup 
            //
            loiterYawRow.Visible = useLoiterYaw.IsChecked;

            loiterYawRow.OnValueChanged += (s, e) => { applyActionButton.Visible = true; };
            useLoiterYaw.OnValueChanged += (sender, e) =>
            {
                // This compares the radius currently in the row, in metres, with the 151 m minimum.
                if (useLoiterYaw.IsChecked && MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value) < 151)
                    loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(151);

                // Switching the shape off hides the yaw row but keeps the radius.
                loiterYawRow.Visible = useLoiterYaw.IsChecked;
                applyActionButton.Visible = true;
            };

            loiterRadiusRow.OnValueChanged += (s, e) => { applyActionButton.Visible = true; };
            loiterTurnsRow.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                // This re-checks the minimum because the row's lower bound was fixed from wp.p4
                // when it was built. A radius worth 100 m with the shape on is raised to 151 m
                // here before it is written.
                if (useLoiterYaw.IsChecked && MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value) < 151)
                    loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(151);

                // The radius is converted from display units to metres. p4 becomes NaN when the
                // shape is off, which marks it as off the next time the rows are built.
                MainView.Mission.ModifyParams(WaypointID,
                                              p1: (float)loiterTurnsRow.Value,
                                              p3: (float)MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value),
                                              p4: useLoiterYaw.IsChecked ? (float)loiterYawRow.Value : float.NaN,
                                              preserveExisting: true);
                
                // This writes the same p4 value a second time, through ModifyParam4.
                MainView.Mission.ModifyParam4(WaypointID, useLoiterYaw.IsChecked ? (float)loiterYawRow.Value : float.NaN);
                MainView.Mission.ModifyAltitude(WaypointID, (float)altitudeRow.Value);

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                // The checkbox is restored first and Apply is hidden last, so any change events
                // raised by the restoring setters cannot leave Apply visible.
                useLoiterYaw.IsChecked = !float.IsNaN(wp.p4);
                loiterYawRow.Value = float.IsNaN(wp.p4) ? 0 : wp.p4;
                loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p3 == 0 ? 100 : wp.p3);
                loiterTurnsRow.Value = wp.p1;
                altitudeRow.Value = wp.alt;

                applyActionButton.Visible = false;
            };

            //
            // add items to controls list
            //
            controls.Add(applyActionButton);

            controls.Add(loiterYawRow);
            controls.Add(useLoiterYaw);

            controls.Add(loiterRadiusRow);
            controls.Add(loiterTurnsRow);

            controls.AddRange(altitudeControls);

            //
            // Set controls to disable if mission is locked
            //
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;

            return controls.ToArray();
        }
    }
}
