/*
 * Returns an empty control array for a rally point item, so it shows no editing rows; the lock
 * loop runs over an empty list and changes nothing.
 */
using Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_RallyPoint
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            // Set controls to disable if mission is locked
            foreach (Control control in controls) control.Enabled = !MainView.MissionLocked;


            return controls.ToArray();
        }
    }
}
