/*
 * Builds the editing rows for an unlimited loiter item: radius in p3 in metres, an optional
 * figure-eight yaw in p4, and the shared altitude rows. There is no time or turn row, and Apply
 * writes p1 as NaN. A NaN p4 means the shape is off. Edits reveal the Apply/Cancel row. Apply
 * raises the radius to at least 151 m when the shape is on, stores the parameters and the
 * altitude, and hides the row. Cancel restores every row from wp.
 */
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_LoiterUnlim
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };

            // Yaw runs from 0 to 359 degrees in 10 degree steps and shows 0 while p4 is NaN.
            SingleRowTextBox loiterYawRow = new SingleRowTextBox("8 shape yaw (deg):", float.IsNaN(wp.p4) ? 0 : wp.p4, 0, 359, 10, false);
            SingleRowCheckBox useLoiterYaw = new SingleRowCheckBox("Loiter 8 shape:", "Enable", !float.IsNaN(wp.p4));

            // A stored p3 of 0 is shown as 100 m, and the shape raises the minimum to 151 m.
            SingleRowTextBox loiterRadiusRow = new SingleRowTextBox("Loiter radius (" + MainView.UnitsConverter.GetDistanceUnits + "):",
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p3 == 0 ? 100 : (double)wp.p3), // default level
                                                          float.IsNaN(wp.p4) ? (float)MainView.UnitsConverter.DistanceToDisplayUnits(-1000) : (float)MainView.UnitsConverter.DistanceToDisplayUnits(151), // absolute min
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000),                            // absolute max
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), false);                          // 10 m resolution


            // The callback makes altitude edits reveal the Apply row, like the other rows.
            Control[] altitudeControls = SingleRowAltitudeControl.GenerateControls(
                    new int[] { WaypointID },
                    wp,
                    new Action(() => applyActionButton.Visible = true)
                );
            // This assumes the altitude text box is the last control returned; otherwise
            // altitudeRow is null.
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

                loiterYawRow.Visible = useLoiterYaw.IsChecked;
                applyActionButton.Visible = true;
            };

            // Changing the radius only reveals Apply and writes nothing until Apply is pressed.
            loiterRadiusRow.OnValueChanged += (s, e) => { applyActionButton.Visible = true; };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                // The row's minimum was set from wp.p4 at build time, so a shape enabled later can
                // still hold a small radius. A radius worth 90 m becomes 151 m here before it is
                // stored.
                if (useLoiterYaw.IsChecked && MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value) < 151)
                    loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(151);

                // p1 is written as NaN, since this item has no time or turn row. p4 is NaN when
                // the shape is off.
                MainView.Mission.ModifyParams(WaypointID,
                                             p1: float.NaN,
                                             p3: (float)MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value),
                                             p4: useLoiterYaw.IsChecked ? (float)loiterYawRow.Value : float.NaN,
                                             preserveExisting: true);

                // p4 is written again through ModifyParam4, with the same value as in the call
                // above.
                MainView.Mission.ModifyParam4(WaypointID, useLoiterYaw.IsChecked ? (float)loiterYawRow.Value : float.NaN);
                MainView.Mission.ModifyAltitude(WaypointID, (float)altitudeRow.Value);

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                // The checkbox is restored before the rows and Apply is hidden last, so events
                // raised by these setters cannot leave it visible.
                useLoiterYaw.IsChecked = !float.IsNaN(wp.p4);
                loiterYawRow.Value = float.IsNaN(wp.p4) ? 0 : wp.p4;
                loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p3 == 0 ? 100 : wp.p3);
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

            controls.AddRange(altitudeControls);

            //
            // Set controls to disable if mission is locked
            //
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;

            return controls.ToArray();
        }
    }
}
