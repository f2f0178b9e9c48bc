using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    /// <summary>
    /// Builds the rows for a command the planner has no editor for: they show its id and its four
    /// parameters, which are uploaded as they are.
    /// </summary>
    public static class UI_UnknownCommand
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            var generatedCotrols = new List<Control>();

            var paramsRow = new SingleRowLabelBox(string.Format(CultureInfo.InvariantCulture,
                "p1: {0}   p2: {1}   p3: {2}   p4: {3}", wp.p1, wp.p2, wp.p3, wp.p4));
            var commandRow = new SingleRowLabelBox("Command " + wp.id + " is kept unchanged in the mission.");

            // Added in reverse of display order, as each row docks to the top.
            generatedCotrols.Add(paramsRow);
            generatedCotrols.Add(commandRow);

            return generatedCotrols.ToArray();
        }
    }
}
