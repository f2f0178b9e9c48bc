/*
 * Builds the editing rows for a geofence mission item. A rule checkbox switches the item between
 * inclusion and exclusion. When Mission.GetFence finds a fence entry for the item, rows are added
 * for its active flag and altitude limits, and circular fences also get radius, centre and loiter
 * controls. Each handler changes the shared GeoFence object gf and passes it to ModifyFence at
 * once, with no Apply step. The lock is checked when Enabled is set and again inside the handlers,
 * because it can change after the rows are built.
 */
using Utilities;
using torsaFen.MissionStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_GeofenceMode
    {
        public static Control[] GenerateControls(int WaypointID, Locationwp wp)
        {
            List<Control> controls = new List<Control>();

            // Checked means exclusion. The box starts ticked when wp.id is the polygon-vertex or
            // the circle exclusion command, and any other id leaves it clear.
            SingleRowCheckBox geofenceModeRow = new SingleRowCheckBox("Fence rule:", "EXCLUSION",
                        wp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION || wp.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION ? true : false);

            geofenceModeRow.Enabled = !MainView.MissionLocked;
            geofenceModeRow.OnValueChanged += (sender, e) =>
            {
                // While locked, a change is undone: the box is recomputed from wp.id and nothing
                // is written.
                if (!MainView.MissionLocked)
                    MainView.Mission.ModifyFence(WaypointID, geofenceModeRow.IsChecked); // Update geodefence entry list 
                else
                    geofenceModeRow.IsChecked = wp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION || wp.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION ? true : false;

            };

            // A null result skips every fence row, so an item without a fence entry gets only the
            // rule row.
            GeoFence gf = MainView.Mission.GetFence(WaypointID);

            if (gf != null)
            {
                SingleRowCheckBox geofenceActiveRow = new SingleRowCheckBox("Fence active:", "Active", gf.active);
                geofenceActiveRow.Enabled = !MainView.MissionLocked;
                geofenceActiveRow.OnValueChanged += (sender, e) =>
                {
                    // While locked, the box is reset to gf.active and the fence is left unchanged.
                    if (MainView.MissionLocked)
                    {
                        geofenceActiveRow.IsChecked = gf.active;
                        return;
                    }

                    gf.active = geofenceActiveRow.IsChecked;
                    MainView.Mission.ModifyFence(WaypointID, gf);
                };
                controls.Add(geofenceActiveRow);

                // The lower limit runs from DEFAULT_ALT_LOWER_BOUND_M to DEFAULT_ALT_UPPER_BOUND_M
                // in 10 m steps, with no unit conversion.
                SingleRowTextBox geofenceAltitudeLower = new SingleRowTextBox("Lower Limit Alt. (AMSL in m)", gf.alt_lower_bound_m,
                    MissionStorage.GeoFence.DEFAULT_ALT_LOWER_BOUND_M, MissionStorage.GeoFence.DEFAULT_ALT_UPPER_BOUND_M, 10, false);
                geofenceAltitudeLower.Enabled = !MainView.MissionLocked;
                geofenceAltitudeLower.OnValueChanged += (sender, e) =>
                {
                    if (!MainView.MissionLocked)
                    {
                        // The cast to int drops the fraction, so 123.7 is stored as 123 m.
                        gf.alt_lower_bound_m = (int)geofenceAltitudeLower.Value;
                        MainView.Mission.ModifyFence(WaypointID, gf);
                    }
                };
                controls.Add(geofenceAltitudeLower);

                // The upper limit has a floor of 0 and the same ceiling as the lower row.
                SingleRowTextBox geofenceAltitudeUpper = new SingleRowTextBox("Upper Limit Alt. (AMSL in m)", gf.alt_upper_bound_m,
                    0, MissionStorage.GeoFence.DEFAULT_ALT_UPPER_BOUND_M, 10, false);
                geofenceAltitudeUpper.Enabled = !MainView.MissionLocked;
                geofenceAltitudeUpper.OnValueChanged += (sender, e) =>
                {
                    if (!MainView.MissionLocked)
                    {
                        gf.alt_upper_bound_m = (int)geofenceAltitudeUpper.Value;
                        MainView.Mission.ModifyFence(WaypointID, gf);
                    }
                };
                controls.Add(geofenceAltitudeUpper);

                // show radius/lat/lon for circles only
                if (gf.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION ||
                    gf.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION)
                {
                    // The loiter button is added to the list only when the fence is inactive.
                    SingleRowButton GeofenceAsLoiter = new SingleRowButton("Use as Loiter", !gf.active && MainView.MissionLocked);
                    GeofenceAsLoiter.OnPressed += (sender, e) =>
                    {
                        // A press acts only when a connection object exists, reports IsConnected,
                        // and the fence is still inactive.
                        if (MainView.MavConnection != null && MainView.MavConnection.IsConnected)
                        {
                            if (!gf.active)
                                MainView._dockMap.GoToLocationAction(new GMap.NET.PointLatLng(gf.Waypoint.lat, gf.Waypoint.lng), Math.Abs(gf.Waypoint.p1) < 100, float.NaN, float.NaN, gf.Waypoint.p1);
                        }
                    };
                    if (!gf.active)
                        controls.Add(GeofenceAsLoiter);

                    SingleRowTextBox geofenceRadius =
                        new SingleRowTextBox("Radius (in m)", (int)gf.Waypoint.p1, 1, 10000, 10, false);
                    // Circle geometry stays editable if the mission is unlocked or the fence is
                    // inactive, so an inactive circle can be changed even in a locked mission.
                    geofenceRadius.Enabled = !MainView.MissionLocked || !gf.active;
                    geofenceRadius.OnValueChanged += (sender, e) =>
                    {
                        if (!MainView.MissionLocked || !gf.active)
                        {
                            // The waypoint is read into a local, one field is changed, and the
                            // whole waypoint is assigned back before ModifyFence is called.
                            Locationwp fenceWp = gf.Waypoint;
                            // The radius is truncated to whole metres within 1 to 10000.
                            fenceWp.p1 = (int)geofenceRadius.Value;
                            gf.Waypoint = fenceWp;
                            MainView.Mission.ModifyFence(WaypointID, gf);
                        }
                    };
                    controls.Add(geofenceRadius);

                    SingleRowTextBox geofencePosLon =
                        new SingleRowTextBox("Longitude (in deg)", gf.Waypoint.lng, -180, 180, 0.0003, false);
                    geofencePosLon.Enabled = !MainView.MissionLocked || !gf.active;
                    geofencePosLon.OnValueChanged += (sender, e) =>
                    {
                        if (!MainView.MissionLocked || !gf.active)
                        {
                            Locationwp fenceWp = gf.Waypoint;
                            fenceWp.lng = geofencePosLon.Value;
                            gf.Waypoint = fenceWp;
                            MainView.Mission.ModifyFence(WaypointID, gf);
                        }
                    };
                    controls.Add(geofencePosLon);

                    SingleRowTextBox geofencePosLat =
                        new SingleRowTextBox("Latitude (in deg)", gf.Waypoint.lat, -180, 180, 0.0003, false);
                    geofencePosLat.Enabled = !MainView.MissionLocked || !gf.active;
                    geofencePosLat.OnValueChanged += (sender, e) =>
                    {
                        if (!MainView.MissionLocked || !gf.active)
                        {
                            Locationwp fenceWp = gf.Waypoint;
                            fenceWp.lat = geofencePosLat.Value;
                            gf.Waypoint = fenceWp;
                            MainView.Mission.ModifyFence(WaypointID, gf);
                        }
                    };
                    controls.Add(geofencePosLat);
                }
            }

            // The rule row is added after any fence rows, so it comes last in the returned array.
            controls.Add(geofenceModeRow);
            return controls.ToArray();
        }
    }
}
