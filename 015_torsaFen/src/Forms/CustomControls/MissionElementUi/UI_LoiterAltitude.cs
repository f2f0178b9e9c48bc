/*
 * Builds the editing rows for a loiter-to-altitude item: a loiter radius held in p2 in metres, and
 * the shared altitude rows. Edits reveal the Apply/Cancel row. Apply writes p2 with
 * preserveExisting true and then the altitude. Cancel restores both rows from wp.
 */
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_LoiterAltitude
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            SingleRowButtonApplyCancel applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true)
            {
                Name = "ApplyButton",
                Visible = false,
            };

            // A stored p2 of 0 is shown as 100 m. The -1000 to 1000 m range and the 10 m step are
            // converted to display units like the start value.
            SingleRowTextBox loiterRadiusRow = new SingleRowTextBox("Loiter radius (" + MainView.UnitsConverter.GetDistanceUnits + "):",
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p2 == 0 ? 100 : (double)wp.p2), // default level
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(-1000),                           // absolute min
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000),                            // absolute max
                                                          (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), false);                          // 10 m resolution


            Control[] altitudeControls = SingleRowAltitudeControl.GenerateControls(
                    new int[] { WaypointID },
                    wp,
                    new Action(() => applyActionButton.Visible = true)
                );
            // The altitude text box is taken to be the last control returned; any other last
            // control would leave altitudeRow null.
            SingleRowTextBox altitudeRow = altitudeControls[altitudeControls.Length - 1] as SingleRowTextBox;

            //
            // setup 
            //
            loiterRadiusRow.OnValueChanged += (sender, e) => { applyActionButton.Visible = true; };

            applyActionButton.OnApplyPressed += (sender, e) =>
            {
                // The row holds display units, so its value is converted back to metres before it
                // is stored in p2.
                MainView.Mission.ModifyParams(WaypointID, p2: (float)MainView.UnitsConverter.DistanceToApUnits(loiterRadiusRow.Value), preserveExisting: true);
                MainView.Mission.ModifyAltitude(WaypointID, (float)altitudeRow.Value);

                applyActionButton.Visible = false;
            };
            applyActionButton.OnCancelPressed += (sender, e) =>
            {
                // The same rule as the constructor turns 0 into 100, so Cancel shows what the rows
                // first showed.
                loiterRadiusRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(wp.p2 == 0 ? 100 : wp.p2);
                altitudeRow.Value = wp.alt;

                applyActionButton.Visible = false;
            };

            //
            // add items to controls list
            //
            controls.Add(applyActionButton);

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
