/*
 * Builds the altitude editing row for a mission element from one waypoint and returns it as an
 * array of controls for the caller to add. GenerateControls wraps the waypoint altitude in a
 * SingleRowTextBox whose label names the frame, and forwards each edit to the caller's callback.
 * When exactly one waypoint ID is given, the label gets a context menu that switches that waypoint
 * between absolute and relative altitude through MainView.Mission. An absolute waypoint also gets
 * a line showing its height above the terrain.
 */
using DarkUI.Controls;
using torsaFen.SeldaTra;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class SingleRowAltitudeControl
    {
        public static Control[] GenerateControls(int[] WaypointID, Utilities.Locationwp wp, Action onValueChanged)
        {
            var controls = new List<Control>();

            // The label and the positive-only flag follow the frame. A relative altitude is
            // labelled relative and may go negative; any other frame is labelled absolute and
            // limited to positive values. The field steps by 5 m.
            var altitudeRow = new SingleRowTextBox(wp.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT
                ? "Altitude Relative (m):"
                : "Altitude Absolute (m):", wp.alt, float.MinValue, float.MaxValue, 5.0, (wp.frame != (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT));

            altitudeRow.OnValueChanged += (sender, e) => onValueChanged();

            // Frame switching and the terrain readout apply to a single waypoint only; with
            // several IDs only the altitude row is returned.
            if (WaypointID.Length == 1)
            {
                var frameMenu = new ContextMenu();
                altitudeRow.LabelContextMenu = frameMenu;
                var absoluteMenu = new MenuItem("Absolute");
                var relativeMenu = new MenuItem("Relative");

                absoluteMenu.Click += (s, e) =>
                {
                    // The waypoint is already absolute, so there is nothing to convert.
                    if (wp.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL)
                        return;
                    TerrainHeight terrain = Terrain.At(wp.lat, wp.lng);
                    if (!terrain.IsKnown)
                    {
                        Translate.MessageColorManager.AddMessage("Altitude not converted: no terrain data and no take-off height here", "GCS", "Warning", "DockMessages", false);
                        return;
                    }
                    // The relative altitude is added to the terrain height and rounded up to a
                    // whole metre. For example, terrain at 120.3 m plus 50 m relative gives 171 m
                    // absolute. The altitude is written before the frame is changed.
                    float absAlt = (float)Math.Ceiling(terrain.Amsl + wp.alt);
                    MainView.Mission.ModifyAltitude(WaypointID[0], absAlt, true);
                    MainView.Mission.ModifyWaypointFrame(WaypointID[0], MavLinkNet.MavFrame.FRAME_GLOBAL, false);
                };
                // Switching to relative changes only the frame; the stored altitude number stays
                // as it is.
                relativeMenu.Click += (s, e) => MainView.Mission.ModifyWaypointFrame(WaypointID[0], MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT, false);

                frameMenu.MenuItems.AddRange(new MenuItem[] { absoluteMenu, relativeMenu });

                if (wp.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL)
                {
                    DarkLabel aglInfo = new DarkLabel
                    {
                        Dock = DockStyle.Top,
                        AutoSize = false,
                        TextAlign = ContentAlignment.MiddleCenter,
                        Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold)
                    };

                    // Recomputes the height above terrain from an absolute altitude, marked with
                    // "≈ " when the terrain height is an estimate. For example, 171 m over terrain
                    // at 120.3 m reads 50.70.
                    Action<double> showAgl = altitudeAmsl =>
                    {
                        TerrainHeight terrain = Terrain.At(wp.lat, wp.lng);
                        double agl = altitudeAmsl - terrain.Amsl;
                        aglInfo.Text = terrain.IsKnown
                            ? "Altitude AGL: " + (terrain.IsEstimate ? "≈ " : "") + agl.ToString("0.00")
                            : "Altitude AGL: unknown, no terrain data";
                        // Unknown terrain is flagged in the same colours as an altitude at or
                        // below the ground.
                        if (!terrain.IsKnown || agl <= 0)
                        {
                            // Por debajo del terreno: lo avisa
                            aglInfo.BackColor = Color.Red;
                            aglInfo.ForeColor = Color.White;
                        }
                    };

                    // Shows the value once at build time, then again on each edit of the altitude
                    // field.
                    showAgl(wp.alt);
                    altitudeRow.OnValueChanged += (sender, e) => showAgl(altitudeRow.Value);

                    // Added before the altitude row, so it comes first in the returned array.
                    controls.Add(aglInfo);
                }
            }

            controls.Add(altitudeRow);

            return controls.ToArray();
        }
    }
}
