/*
 * Draws a mission on the map and keeps the map's live elements refreshed. DrawMarkers first
 * rebuilds the flight route through GenerateFlightRoute. It then clears the objects overlay and
 * adds a marker for each drawable mission item, then geofence and rally markers, and finally
 * survey footprints, so the clear must come before every add. Commands without a position of their
 * own are pinned to the last navigation position, using a running offset counter. A background
 * thread started by RunThread runs the per-frame update methods on the UI thread every 250 ms
 * until StopThread clears the shared run flag.
 */
using GMap.NET;
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using torsaFen.ElbeLor;
using torsaFen.ElbeLor.GMapMarkers;
using torsaFen.MissionStorage;
using torsaFen.Forms.CustomControls;
using DarkUI.Docking;
using DarkUI.Controls;
using Translate;
using System.Globalization;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Rebuilds the markers of the given mission. selectedGeofence marks the fence whose
        /// position in GetGeoFences matches it; -1 matches none, because positions start at 0.
        /// </summary>
        private void DrawMarkers(ref Mission mission, int selectedWaypoint = -1, int selectedGeofence = -1, int selectedRally = -1)
        {
            // The route is regenerated before the markers, so the polygon and distance label
            // reflect the same mission as the markers drawn below.
            GenerateFlightRoute();

            // Lets the map control repaint again; the update thread sets HoldInvalidation to true
            // while it batches its changes.
            MainView._dockMap.MapHelper.MapControl.HoldInvalidation = false;

            // Clearing the overlay first means each call replaces, rather than adds to, the
            // markers of a previous draw; footprints are put back at the end by
            // GenerateFootprints.
            if (MapHelper.objectsoverlay != null)
                MapHelper.objectsoverlay.Markers.Clear();

            // Anchor for commands that carry no position of their own; it stays at 0,0 until the
            // first navigation command, so a command placed before any navigation item is drawn at
            // that origin.
            var lastPos = new PointLatLngAlt(0, 0, 0);
            // Offset counter for stacking several command markers at the same anchor; it resets to
            // 0 on each navigation command and is stepped so that it does not pass 0 to
            // addCommandMarker.
            var lastposcounter = 0;

            // Home altitude is read once and used to turn relative waypoint altitudes into heights
            // above the terrain below each point.
            var homealt = mission.HomePosition.alt;

            for (int i = 0; i < mission.WaypointCount; i++)
            {
                // Each item has its own try block, so a failure on one item is logged and the loop
                // continues with the next.
                try
                {
                    //Nota: por defecto fullWPmarkerEnabled es true
                    bool fullWPmarkerEnabled = true;

                    GenericMissionItem wp =  mission.GetWaypoint (i);

                    ushort loc_command = wp.Waypoint.id;
                    // The tag, not the loop index, becomes the marker's identifier.
                    int loc_tag = wp.WaypointTag;

                    // Items that Common.isWaypointDrawable rejects get no marker and do not move
                    // lastPos.
                    if (Common.isWaypointDrawable(loc_command))
                    {
                        double loc_altitude = wp.Waypoint.alt;
                        double loc_lat = wp.Waypoint.lat;
                        double loc_lon = wp.Waypoint.lng;

                        float loc_param1 = wp.Waypoint.p1;
                        float loc_param2 = wp.Waypoint.p2;
                        float loc_param3 = wp.Waypoint.p3;
                        float loc_param4 = wp.Waypoint.p4;

                        // Height over terrain for a relative altitude is home altitude plus
                        // waypoint altitude minus the terrain elevation, floored; home 100,
                        // waypoint 50 and terrain 120 give 30.
                        var loc_altitude_ASL = (int)Math.Floor(homealt + loc_altitude - srtm.getAltitude(loc_lat, loc_lon).alt);

                        // Frame 0 is the MAVLink global frame, where alt is already above mean sea
                        // level, so home altitude is left out: altitude 250 over terrain 120 gives
                        // 130.
                        if (wp.Waypoint.frame == 0)
                        {
                            loc_altitude_ASL = (int)Math.Floor(loc_altitude - srtm.getAltitude(loc_lat, loc_lon).alt);
                        }

                        // Flooring happens after the terrain-relative height is computed, so here
                        // it only rounds down the displayed waypoint altitude.
                        loc_altitude = Math.Floor(loc_altitude);

                        // Only navigation commands move the anchor, so the command markers that
                        // follow are drawn at this waypoint.
                        if (Common.isNavigationCommand(loc_command))
                        {
                            lastPos = new PointLatLngAlt(loc_lat, loc_lon, loc_altitude);
                            lastposcounter = 0;
                        }

                        switch (loc_command)
                        {
                            // The tooltip defaults to a single shot and is replaced for param1
                            // modes 2, 3 and 26; each mode picks one of two texts by the sign of
                            // param2, and for mode 26 a negative param2 means PILOT.
                            case 203:   //MAV_CMD_DO_DIGICAM_CONTROL
                                string markerToolTip = "Trigger onboard camera once.";

                                // Camera Command: Record OFF/ON
                                if (loc_param1 == 2)
                                {
                                    markerToolTip = (loc_param2 > 0) ?
                                        "Record ON" :
                                        "Record OFF";
                                }
                                // Camera Command: Mode IR/DAY
                                else if (loc_param1 == 3)
                                {
                                    markerToolTip = (loc_param2 > 0) ?
                                        "Camera mode: IR" :
                                        "Camera mode: DAY";
                                }
                                // Camera Command: Mode PILOT/STOW
                                else if (loc_param1 == 26)
                                {
                                    markerToolTip = (loc_param2 < 0) ?
                                        "Camera mode: PILOT" :
                                        "Camera mode: STOW";
                                }

                                // Steps the offset first and skips 0. The counter reaches 0 here
                                // only after a land start has driven it negative: -1 becomes 0 and
                                // then 1.
                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), markerToolTip, lastPos.Lng, lastPos.Lat, lastposcounter);

                                break;

                            case 177: //jump
                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                // param1 holds the jump target as a zero-based index and is shown
                                // one-based, so param1 4 is displayed as 5; param2 is the repeat
                                // count.
                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), "Jump to waypoint:" + ": " + (loc_param1 + 1) + " " +
                                                                                      "\n" + "Repeat" + " " + loc_param2 +
                                                                                      " " + "times" + "."
                                    , lastPos.Lng, lastPos.Lat, lastposcounter);
                                break;
                            case 93: //delay
                                string temp = "";

                                // When param2 to param4 sum to zero, the delay comes from param1
                                // in seconds. Otherwise those three are shown as hours, minutes
                                // and seconds, so 0, 2, 30 gives 0:2:30.
                                if (loc_param2 + loc_param3 + loc_param4 == 0)
                                {
                                    temp = "Wait for" + " " + loc_param1 + " " + "seconds";
                                }
                                else
                                {
                                    temp = "Wait for (H:M:S)" + " " + loc_param2 + ":" + loc_param3 + ":" + loc_param4;
                                }

                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), temp, lastPos.Lng, lastPos.Lat, lastposcounter);

                                break;
                            case 3000:  //do transition
                                string trString = "Do transition to";
                                // param1 equal to 3 selects the copter text; any other value
                                // selects the airplane text.
                                trString += loc_param1 == 3 ? "Copter" : "Airplane";

                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), trString, lastPos.Lng, lastPos.Lat, lastposcounter);

                                break;
                            case 206:  //camera trigger distance
                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                // param1 is the trigger distance: 0 disables triggering, and any
                                // other value is converted to display units and shown with two
                                // decimals.
                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), loc_param1 == 0 ? "Disable camera trigger" : "Enable camera trigger\nDistance: " + 
                                                                            MainView.UnitsConverter.DistanceToDisplayUnits(loc_param1).ToString("0.00") + " (" + MainView.UnitsConverter.GetDistanceUnits + ").", lastPos.Lng, lastPos.Lat, lastposcounter);
                                break;
                            // land home
                            case 20:
                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), "Return to launch and land.", lastPos.Lng, lastPos.Lat, lastposcounter);
                                break;
                            case 178:
                                lastposcounter++;
                                if (lastposcounter == 0)
                                    lastposcounter++;

                                // The new speed comes from param2, converted to display speed
                                // units and shown with two decimals.
                                MapHelper.addCommandMarker(loc_tag.ToString(), loc_tag.ToString(), "Change airspeed to " + MainView.UnitsConverter.SpeedToDisplayUnits(loc_param2).ToString("0.00") + " (" + MainView.UnitsConverter.GetSpeedUnits + ")", lastPos.Lng, lastPos.Lat, lastposcounter);
                                break;
                            case 189:
                                // land start
                                // find next waypoint we can get a position from
                                var foundland = false;
                                // The search starts at the land start item itself and walks
                                // forward to the first navigation command with a valid position,
                                // so the marker sits where that landing leg begins.
                                for (int j = i; j < mission.WaypointCount; j++)
                                {
                                    GenericMissionItem wpnav = mission.GetWaypoint(j);

                                    if (Common.isNavigationCommand(wpnav.Waypoint.id))
                                    {
                                        if (wpnav.Waypoint.toLatLonAlt().isValid())
                                        {
                                            var landlat = wpnav.Waypoint.lat;
                                            var landlon = wpnav.Waypoint.lng;
                                            // Land start markers count downward from the current
                                            // value, skipping 0 in that direction, while the other
                                            // commands count upward.
                                            lastposcounter--;
                                            if (lastposcounter == 0)
                                                lastposcounter--;

                                            MapHelper.addCommandMarker(loc_tag.ToString(), "LS", "Land start", landlon, landlat, lastposcounter);
                                            foundland = true;
                                            break;
                                        }
                                    }
                                }

                                // If no later navigation item has a valid position, the marker
                                // falls back to the last anchor with an upward offset.
                                if (!foundland)
                                {
                                    lastposcounter++;
                                    if (lastposcounter == 0)
                                        lastposcounter++;

                                    MapHelper.addCommandMarker(loc_tag.ToString(), "LS", "Land start", lastPos.Lng, lastPos.Lat, lastposcounter);
                                }
                                break;
                            // takeoff
                            case 84:
                            case 22:
                                // Takeoff markers show the stored altitude and the computed
                                // terrain-relative height, each converted to display units and
                                // truncated to an integer.
                                MapHelper.addTakeoffMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                    "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL), (double)loc_lon, (double)loc_lat);
                                break;
                            // appendland
                            case 85:
                            case 21:
                                // A positive param2 adds a line saying the vehicle lands at the
                                // takeoff point.
                                var landat = (loc_param2 > 0) ? "\n" + "Land at Takeoff" : "";
                                var WPAlt = MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude);
                                var AGLAlt = MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL);
                                MapHelper.addLandMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)WPAlt + " " +
                                    "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)AGLAlt + " " + landat, loc_lon, loc_lat);
                                break;
                            // loiter
                            case 31:
                                // Loiter with its radius in param2; the marker gets that radius
                                // truncated to an integer and NaN as yaw.
                                MapHelper.addLoiterMarker(loc_tag, "Target altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                 "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL) + " " +
                                 "\n" + "Radius" + " " + "(" + MainView.UnitsConverter.GetDistanceUnits + ")" + ": " + (int)MainView.UnitsConverter.DistanceToDisplayUnits(loc_param2),
                                 loc_lon, loc_lat, null, (int)loc_param2, float.NaN);
                                break;
                            case 19:
                                // time
                                var yawstring2 = float.IsNaN(loc_param4) ? "" : string.Format("\n" + "Yaw" + ": {0}", (int)loc_param4); 
                                MapHelper.addLoiterMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL) + " "
                                + "\n" + "Hold time (sec)" + ": " + loc_param1 + " " +
                                "\n" + "Radius" + " " + "(" + MainView.UnitsConverter.GetDistanceUnits + ")" + ": " + (int)MainView.UnitsConverter.DistanceToDisplayUnits(loc_param3) + " " + yawstring2,
                                loc_lon, loc_lat, null, (int)loc_param3, loc_param4);
                                break;
                            case 17:
                                // unlim
                                var yawstring1 = float.IsNaN(loc_param4) ? "" : string.Format("\n" + "Yaw" + ": {0}", (int)loc_param4);
                                MapHelper.addLoiterMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL) + " "
                                + "\n" + "Radius" + " " + "(" + MainView.UnitsConverter.GetDistanceUnits + ")" + ": " + (int)MainView.UnitsConverter.DistanceToDisplayUnits(loc_param3) + " " + yawstring1,
                                loc_lon, loc_lat, null, (int)loc_param3, loc_param4);
                                break;
                            case 18:
                                // turns
                                var yawstring = float.IsNaN(loc_param4) ? "" : string.Format("\n" + "Yaw" + ": {0}", (int)loc_param4);
                                MapHelper.addLoiterMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL) + " "
                                + "\n" + "Turns" + " " + loc_param1 + " " +
                                "\n" + "Radius" + " " + "(" + MainView.UnitsConverter.GetDistanceUnits + ")" + ": " + (int)MainView.UnitsConverter.DistanceToDisplayUnits(loc_param3) + " " + yawstring,
                                loc_lon, loc_lat, null, (int)loc_param3, loc_param4);
                                break;
                            case 50000:
                                {
                                    // The item is read from MainView.Mission at the same index,
                                    // and Update is called before the marker reads its Bounds,
                                    // CalibrationLocations and Position.
                                    GenericMissionItem wpSurveyItem = MainView.Mission.GetWaypoint(i);

                                    wpSurveyItem.Update();

                                    string text = string.Empty;

                                    // Only a SurveyMissionItem gets text; for any other type the
                                    // marker text stays empty.
                                    if (wpSurveyItem is SurveyMissionItem)
                                    {
                                        var plg = wpSurveyItem as SurveyMissionItem;

                                        // The area is rounded to whole square metres and divided
                                        // by 1,000,000 for km², so 2,345,678 m² shows as 2.346
                                        // km².
                                        int area = (int)Math.Round(plg.AreaCoverage);
                                        text = "Area: " + (area / 1000000.0).ToString("0.000") + " km²";

                                        // The photo count line appears only when the count is
                                        // positive; overlap and sidelap are listed for every
                                        // survey item.
                                        if (plg.ImagesCount > 0)
                                            text += "\n" + "Photos count" + ":" + (plg.ImagesCount);
                                        text += "\n" + "Overlap" + ":" + (plg.Camera.Overlap);
                                        text += "\n" + "Sidelap" + ":" + (plg.Camera.Sidelap);

                                    }

                                    MapHelper.addSurveyGridMarker(
                                    ((loc_tag)).ToString(),
                                    wpSurveyItem.Bounds,
                                    wpSurveyItem.CalibrationLocations,
                                    wpSurveyItem.Position,
                                    text,
                                    fullWPmarkerEnabled
                                    );
                                }
                                break;
                                case 50001:
                                    {
                                        // Corridor scans follow the survey steps, but no text is
                                        // passed to the marker.
                                        GenericMissionItem wpItem = MainView.Mission.GetWaypoint(i);
                                        wpItem.Update();
                                        MapHelper.addCoridorGridMarker(
                                        ((loc_tag)).ToString(),
                                        wpItem.Bounds,
                                        wpItem.CalibrationLocations,
                                        wpItem.Position,
                                        fullWPmarkerEnabled
                                        );
                                    }
                                    break;

                            case 195:
                                string name_Cam_ROI = "Camera ROI";
                                // A non-empty stored name replaces the default label.
                                if (!string.IsNullOrEmpty(wp.Waypoint.name))
                                    name_Cam_ROI = wp.Waypoint.name;

                                MapHelper.addROIMarker(
                                    ((loc_tag)).ToString(),
                                    wp.Waypoint.wpType,
                                    name_Cam_ROI,
                                    wp.Waypoint.lng,
                                    wp.Waypoint.lat
                                    );
                                break;
                            //others
                            default:
                                // Any other drawable command becomes a plain waypoint marker;
                                // altitude buttons are drawn only when they are enabled and the
                                // mission is not locked.
                                MapHelper.addWaypointMarker(loc_tag, "Altitude" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude) + " " +
                                "\n" + "AGL" + " " + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")" + ": " + (int)MainView.UnitsConverter.AltitudeToDisplayUnits(loc_altitude_ASL), loc_lon, loc_lat,
                                     null, true,
                                    drawButtons: MainView.drawAltitudeButtons && !MainView.MissionLocked);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MainView.log.Warning("DockMap: DrawMarkers method failed.", ex);
                }
            }

            // g is the fence's position in GetGeoFences. It serves as the marker name and as the
            // value compared with selectedGeofence, and it counts every fence, including types
            // that draw nothing.
            var g = 0;
            foreach (GeoFence item in mission.GetGeoFences())
            {
                bool selected = g == selectedGeofence;

                if (item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION || item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION)
                {
                    // The style code adds 0 for inclusion and 1 for exclusion, plus 2 when active,
                    // giving 0 to 3; an active exclusion polygon is 1 + 2 = 3.
                    int inc_exc_op =
                        (item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION ? 0 : 1) + ((item.active) ? 2 : 0);

                    MapHelper.addGeoFenceMarker(g.ToString(), item.Bounds, inc_exc_op, selected);

                }
                else if (item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION || item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION)
                {
                    int inc_exc = (item.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION ? 0 : 1) + ((item.active) ? 2 : 0);

                    // Circle fences use the waypoint as centre and param1 as radius, with the same
                    // 0 to 3 style code.
                    MapHelper.addGeoFenceCircleMarker(g.ToString(), item.Waypoint.lng, item.Waypoint.lat, item.Waypoint.p1, inc_exc, selected);
                }

                g++;
            }

            // Rally markers are named by their zero-based position in GetRallyPoints.
            int rally = 0;
            foreach (RallyPoint item in mission.GetRallyPoints())
            {
                MapHelper.addRallyPointMarker(rally.ToString(), item.Name, item.Waypoint.lng, item.Waypoint.lat);
                rally++;
            }

            // Footprints are added after the overlay was cleared above, so they join the fresh
            // markers instead of being wiped.
            this.GenerateFootprints();
        }

        /// <summary>
        /// Collects the footprint points of each item with command 50000 in MainView.Mission, in
        /// mission order, and adds one footprint marker per point to the objects overlay. An
        /// exception while adding stops the adding silently and keeps the markers already added.
        /// </summary>
        public void GenerateFootprints()
        {
            // Llevar los puntos de footprint de la misión a una única lista
            List<PointLatLngAlt> lstFootPrint = new List<PointLatLngAlt>();
            for (int i = 0; i < MainView.Mission.WaypointCount; i++)
            {
                if (MainView.Mission.GetWaypoint(i).Waypoint.id == 50000)
                {
                    var item = MainView.Mission.GetWaypoint(i);
                    // Each such item is treated as a SurveyMissionItem to read its
                    // FootPrintPoints.
                    lstFootPrint.AddRange((item as SurveyMissionItem).FootPrintPoints);
                }
            }

            try
            {
                foreach (PointLatLngAlt point in lstFootPrint)
                {
                    MapHelper.objectsoverlay.Markers.Add(new GMapMarkerFootprint(point.ToPointLatLng()));
                }
            }
            catch 
            { }

        }

        /// <summary>
        /// Builds the ordered route points for MainView.Mission and hands them to
        /// MapHelper.RegeneratePolygon with the index of the first unlimited loiter. It then raises
        /// the route-generated event and queues an update of the total-distance label on the UI
        /// thread.
        /// </summary>
        public void GenerateFlightRoute()
        {
            List<PointLatLngAlt> Route = new List<PointLatLngAlt>();

            // Reconstruimos el mapa para dibujar la ruta
            PointLatLngAlt lastPos = new PointLatLngAlt(0, 0, 0);

            // Find Return Home marker index
            int RTHindex = -1;

            for (int i = 0; i < MainView.Mission.WaypointCount; i++)
            {
                ushort loc_command = MainView.Mission.GetWaypoint(i).Waypoint.id;

                if (Common.isWaypointDrawable(loc_command))
                {
                    // do not overwrite lastpos on nonnav commands
                    if (Common.isNavigationCommand(loc_command))
                    {
                        // The anchor stores the lat, lng and alt of the navigation item, so the
                        // position-less commands below repeat it.
                        lastPos = new PointLatLngAlt(MainView.Mission.GetWaypoint(i).Waypoint.lat, MainView.Mission.GetWaypoint(i).Waypoint.lng, MainView.Mission.GetWaypoint(i).Waypoint.alt);
                    }

                    switch (loc_command)
                    {
                        // Commands with no position repeat the last anchor, so each still adds one
                        // point to Route; before any navigation item that point is 0,0,0.
                        case 177: //jump
                        case 93: //delay
                        case 20: //RTL
                        case 178: //speed change
                        case 189: //land start
                        case 203: //Camera (cam tag)
                        case 3000:
                        case 206:
                        case 195:
                            Route.Add(lastPos);
                            break;
                        // Survey and corridor items add their whole grid, and the last grid point
                        // becomes the anchor for the commands that follow; an empty grid adds
                        // nothing and leaves the anchor unchanged.
                        case 50000:     //MAV_CMD_DO_SURVEY
                        case 50001:     //MAV_CMD_DO_CORIDOR_SCAN

                            {
                                GenericMissionItem wp = MainView.Mission.GetWaypoint(i);
                                Route.AddRange(wp.Grid);
                                if (wp.Grid.Count > 0)
                                    lastPos = wp.Grid[wp.Grid.Count - 1];
                            }
                            break;
                        default:
                            Route.Add(new PointLatLngAlt(MainView.Mission.GetWaypoint(i).Waypoint.lat, MainView.Mission.GetWaypoint(i).Waypoint.lng, MainView.Mission.GetWaypoint(i).Waypoint.alt));
                            break;
                    }
                }

                // Checked for every item, drawable or not. Only the first LOITER_UNLIM sets the
                // index, and -1 remains when there is none.
                if (loc_command == (ushort)MavCmd.LOITER_UNLIM && RTHindex < 0) RTHindex = i;
            }

            try
            {
                // Failures in the polygon rebuild or in event handlers are swallowed, so the
                // distance label is still updated below.
                MapHelper.RegeneratePolygon(Route, DisplayDistances, RTHindex, true);
                onFlightRouteGenerated(new FlightRouteEventArgs() { Route = Route });
            }
            catch { }

            // Show distance of total mission
            this.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    // Runs on the UI thread through BeginInvoke, possibly after this method has
                    // returned. The distance is floored after unit conversion, so 1234.9 shows as
                    // 1234.
                    string DistanceMission = Math.Floor(MainView.UnitsConverter.DistanceToDisplayUnits(MapHelper.getMissionDistance(Route))).ToString();
                    MainView._dockMap.LBL_MissionDistance.Text = DistanceMission + " " + MainView.UnitsConverter.GetDistanceUnits;
                }
                catch (Exception ex)
                {
                    MainView.log.Error("DockMap: GenerateFlight route failed.", ex);
                }
            });
        }


        #region UpdaterThread

        private void RunThread()
        {
            // The run flag keeps a second thread from starting while one is running; the thread is
            // a background thread, so it does not keep the process alive.
            if (UI_UpdateThreadRun)
                return;

            UI_UpdateThread = new Thread(mainloop)
            {
                IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "MAP Thread"
            };

            // The flag is set before Start so that the first check in mainloop sees it true.
            UI_UpdateThreadRun = true;
            UI_UpdateThread.Start();
        }

        private void StopThread()
        {
            // Clearing the flag lets mainloop finish its current pass and exit; the thread is not
            // joined, so one more update can run after this returns.
            UI_UpdateThreadRun = false;
            SetToolsModeVisibility(true);
        }

        /// <summary>
        /// Every 250 ms, while the map is docked and visible, runs the update sequence on the UI
        /// thread with Invoke, which blocks this thread until the sequence finishes. While
        /// undocked, it only re-checks the flag once a second.
        /// </summary>
        private void mainloop()
        {
            while (UI_UpdateThreadRun)
            {
                if (!IsOnDock)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    this.Invoke((MethodInvoker) delegate
                    {
                        if (Visible)
                        {
                            // Invalidation is held while the markers change, and Refresh at the
                            // end repaints once for the whole batch.
                            MainMap.HoldInvalidation = true;
                            updatePlaneMarker();
                            checkLoiterConfirmation();
                            updateLoiterMarker(false);
                            updateWarning();
                            updateMissionStartButton();
                            MainMap.Refresh();

                        }
                    });
                }
                catch (Exception ex)
                {
                    // An exception from any update step is logged, and the loop carries on at the
                    // next tick.
                    MainView.log.Error("Map update plane marker failed: " + ex.Message);
                }
            
                Thread.Sleep(250);
            }
        }

        #endregion

        private int getDistance(PointLatLngAlt vehiclePosition, PointLatLngAlt targetPosition)
        {
            // Distance in the units returned by PointLatLngAlt.GetDistance, truncated toward zero.
            return (int)vehiclePosition.GetDistance(targetPosition);
        }

        private bool checkTerrainCollision(PointLatLngAlt vehiclePosition, PointLatLngAlt targetPosition, int minHeight = 50)
        {

            // Samples terrain every TrackJumpMarginM along the straight line to the target. A 1000
            // m track with a 100 m margin gives 10 samples, at 0%, 10% and so on up to 90% of the
            // way; a track shorter than one margin gives no samples and returns false.
            var incSteps = (int)(vehiclePosition.GetDistance(targetPosition) / TrackJumpMarginM);

            if (incSteps == 0)
                return false;

            var latIncrements = (float)(targetPosition.Lat - vehiclePosition.Lat) / incSteps;
            var lonIncrements = (float)(targetPosition.Lng - vehiclePosition.Lng) / incSteps;
            // Every sample is compared against the vehicle's own Alt; the target altitude is not
            // used.
            var altSteepness  = (float)vehiclePosition.Alt;

            for (int i = 0; i < incSteps; i++)
            {
                // Latitude and longitude are interpolated linearly in degrees, using float step
                // sizes.
                TerrainHeight th = Terrain.At(vehiclePosition.Lat + i * latIncrements, vehiclePosition.Lng + i * lonIncrements);

                // A non-zero Source counts as missing data: a warning is posted and the method
                // returns false, reporting no collision.
                if (th.Source != 0) // Datos no disponibles
                {
                    MessageColorManager.AddMessage("Terrain data missing: ground collision on the way not checked", "GCS", "Warning", "DockMessages"); 
                    return false;
                }
                  
                // A collision is reported when terrain plus clearance reaches the altitude:
                // terrain 400 with minHeight 50 against altitude 440 gives 450 >= 440, so true.
                if ((th.Amsl + minHeight) >= altSteepness)
                    return true;
            }

            return false;
        }

        private bool checkTerrainRadiusCollision(PointLatLngAlt targetPosition, int radius, int minHeight = 50)
        {
            // Checks 36 points on a circle of the given radius around the target, one every 10
            // degrees of bearing. Each uses the target's altitude with the same clearance rule and
            // missing-data handling as checkTerrainCollision.
            var altSteepness = (float)targetPosition.Alt;

            for (int i = 0; i < 360; i += 10)
            {
                var pos = targetPosition.newpos(i, radius);

                TerrainHeight th = Terrain.At(pos.Lat, pos.Lng);

                if (th.Source != 0) // Datos no disponibles
                {
                    MessageColorManager.AddMessage("Terrain data missing: ground collision around the loiter not checked", "GCS", "Warning", "DockMessages");
                    return false;
                }

                if ((th.Amsl + minHeight) >= altSteepness)
                    return true;
            }

            return false;
        }

        private void createFenceFromZoneHere(object sender, EventArgs e)
        {
            // Uses the point where the mouse went down on the map, not the current cursor
            // position.
            PointLatLng point = new PointLatLng(MapHelper.MouseDownStart.Lat, MapHelper.MouseDownStart.Lng);
            PointLatLngAlt pos = new PointLatLngAlt(point.Lat, point.Lng, 0);

            int created = 0;
            string lastName = "";

            foreach (GeoZone zone in GeoZones.Near(point))
            {
                // Zones without a fence polygon of at least three vertices are skipped.
                if (zone?.Fence == null || zone.Fence.Bounds == null || zone.Fence.Bounds.Count < 3)
                    continue;

                // Only zones whose CheckGeofenceViolation returns true at the clicked point become
                // fences.
                if (!zone.Fence.CheckGeofenceViolation(pos))
                    continue;

                double minAmsl, maxAmsl;
                // The zone's altitude band at the point is truncated to whole numbers before it is
                // stored with the fence.
                zone.Fence.AltitudeBandAmslAt(point.Lat, point.Lng, out minAmsl, out maxAmsl);

                int idx = MainView.Mission.AddFenceFromZone(
                    zone.Fence.Bounds.ConvertAll(p => new PointLatLng(p.Lat, p.Lng)),
                    zone.Name, (int)minAmsl, (int)maxAmsl);

                // A negative index from AddFenceFromZone is not counted; lastName keeps the name
                // of the latest success for the single-fence message.
                if (idx >= 0)
                {
                    created++;
                    lastName = zone.Name;
                }
            }

            if (created == 0)
            {
                MessageColorManager.AddMessage("No geographical zone at this position", "GCS", "", "DockMessages");
                return;
            }

            // A single fence is reported with its zone name; more than one is reported only by
            // count.
            MessageColorManager.AddMessage(created == 1
                ? "Fence created from zone " + lastName + ". Upload to activate it on the vehicle."
                : string.Format("{0} fences created from zones. Upload to activate them on the vehicle.", created),
                "GCS", "", "DockMessages");
        }

        private void goToLocation(object sender, EventArgs e)
        {
            // Acts on the mouse-down location captured by MapHelper.
            GoToLocationAction(new PointLatLng(MapHelper.MouseDownStart.Lat, MapHelper.MouseDownStart.Lng));
        }

        private float toggleLoiterYaw()
        {
            // Flips the yaw box between NaN and a number. From NaN it takes the current guided yaw
            // rounded to an integer (87.6 gives 88), or 0 if that yaw is NaN; from any number it
            // goes back to NaN.
            MainView.InvokeIfRequired(this, () =>
            {
                var currentYaw = MainView.MavConnection.CurrentState.GuidedPositionYaw;
                ITB_ChangeLoiterYaw.Value = ITB_ChangeLoiterYaw.Value == "NaN" ? 
                double.IsNaN(currentYaw) ? "0" : ((int)Math.Round(currentYaw)).ToString() : "NaN";
            });

            // Parsed with the invariant culture, so the text NaN becomes float.NaN and digits
            // parse the same in any locale.
            return float.Parse(ITB_ChangeLoiterYaw.Value, CultureInfo.InvariantCulture);
        }

        public void PointCameraAction(PointLatLngAlt targetPoint, bool forceAltitudeOverride = false)
        {
            // The terrain lookup and the command send run on a background task, so the caller is
            // not blocked.
            Task.Run(() =>
            {
                try
                {
                    // The ROI altitude starts from the SRTM terrain elevation at the target;
                    // forceAltitudeOverride adds the target's own Alt, so terrain 300 plus 20
                    // gives 320.
                    double altitude = srtm.getAltitude(targetPoint.Lat, targetPoint.Lng).alt;

                    if (forceAltitudeOverride)
                        altitude += targetPoint.Alt;

                    // Params 5 to 7 carry latitude, longitude and altitude as floats, and the
                    // frame is sent as GlobalRelativeAlt.
                    MainView.MavConnection.DoCommand(
                        MavCmd.DoSetRoiLocation,
                        0f, 0f, 0f, 0f,
                        (float)targetPoint.Lat, (float)targetPoint.Lng, (float)altitude,
                        (int)MavFrame.GlobalRelativeAlt);
                }
                catch
                {
                    // Any failure, in the lookup or the send, is reported as this single message.
                    MessageColorManager.AddMessage("Camera Do-Set-Roi failed", "GCS", "", "DockMessages");
                }
            });
        }

        public void holdLocationModify(double lat, double lng)
        {
            // Uses Default.LoiterRadius unless the parameter list has a value under the name that
            // anyPx4 maps NAV_LOITER_RAD to.
            double loiterRad = Default.LoiterRadius;

            if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_LOITER_RAD")] != null)
            {
                loiterRad = MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("NAV_LOITER_RAD")].GetValue();
            }
            // The chosen radius is passed to SetTargetGlobalInt on the current vehicle state.
            MainView.MavConnection.CurrentState.SetTargetGlobalInt(loiterRad);
        }
    }
}
