/*
 * Turns mouse input on the map document into edits of the mission. A press records the start point
 * and checks each marker in MapHelper's overlays against the cursor. Any fence, loiter, survey or
 * corridor marker it picks is stored in MapHelper's shared "current" fields, and a picked plane
 * becomes the active connection. Moving with the left button held then drags the picked vertex,
 * radius or waypoint, or pans the map; moving with no button pressed writes radius and shape edits
 * to the mission. Releasing writes dragged waypoint, rally and fence positions and requests an
 * update for a touched polygon. A double-click goes through AddWPToMap, which builds one mission
 * item for the selected planner tool and sends it to the fence, rally or waypoint list; mission
 * change events redraw the markers.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DarkUI.Docking;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Utilities;
using torsaFen;
using torsaFen.Maps;
using System.Security.Permissions;
using DarkUI.Config;
using DarkUI.Controls;
using torsaFen.MissionStorage;
using torsaFen.Forms;
using torsaFen.SeldaTra;
using torsaFen.ElbeLor;
using torsaFen.ElbeLor.GMapMarkers;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Raised through onFlightRouteGenerated, with this map document as the sender.
        /// </summary>
        public event EventHandler<FlightRouteEventArgs> OnFlightRouteGenerated;

        /// <summary>
        /// Press handler and the start of every drag. The start point, marker picks and isMouseDown
        /// set here are read later by onMouseMove and onMouseUp.
        /// </summary>
        private void onMouseDown(object sender, MouseEventArgs e)
        {
            // While the flag is set the whole press is ignored: no start point is recorded,
            // nothing is picked, and isMouseDown keeps its old value.
            if (MapHelper.isMouseClickOffMenu)
                return;

            // onMouseMove compares the cursor against this anchor and pans the map by the
            // difference from it.
            MapHelper.MouseDownStart = MapHelper.MapControl.FromLocalToLatLng(e.X, e.Y);
            if (e.Button == MouseButtons.Right)
            {
                // Check whether the click is on the GNSS marker.
                gnssMenuClick = isGnssMarkerHit(e) ? e.Location : (Point?)null;
                // A null gnssMenuClick means the press missed the GNSS marker, so the general menu
                // is toggled. A stored point is instead used by onMouseUp to show the GNSS menu
                // there.
                if (gnssMenuClick == null)
                    toggleContextMenu();
            }

            // If any marker throws, the rest of the marker loop is abandoned and the error is
            // logged, but plane picking and the isMouseDown update below still run.
            try
            {
                foreach (GMapMarker m in MapHelper.objectsoverlay.Markers)
                {
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerFence)
                    {
                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerFence marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerFence;
                        // Pickers take coordinates relative to the map centre. On an 800x600 map,
                        // a click at (500,200) becomes (100,-100). The last argument is true only
                        // for a right click while the mission is unlocked.
                        marker.BoundsPicker(
                            (int)(e.X - MainMap.Width * 0.5f),
                            (int)(e.Y - MainMap.Height * 0.5f),
                            15,
                            e.Button == MouseButtons.Right && !MainView.MissionLocked);
                        // Midpoints can be picked only on an unlocked mission. A selected index of
                        // zero or more makes this polygon the fence that onMouseMove drags.
                        if (!MainView.MissionLocked)
                        {
                            marker.MidpointsPicker(
                                (int)(e.X - MainMap.Width * 0.5f),
                                (int)(e.Y - MainMap.Height * 0.5f),
                                e.X,
                                e.Y,
                                15);
                            if (marker.m_selectedIndex >= 0)
                                MapHelper.CurrentFenceMarker = marker;
                        }
                    }
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerFenceCircle)
                    {
                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerFenceCircle marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerFenceCircle;
                        bool isNotActive = !marker.isActive;
                        if (!MainView.MissionLocked || isNotActive) //not Active fence can be touched all the time
                        {
                            // A hit on the circle's radius makes it the circle whose radius
                            // onMouseMove drags and then commits with ModifyFenceRadius.
                            if (marker.RadiusPicker(
                                     (int)(e.X - MainMap.Width * 0.5f),
                                     (int)(e.Y - MainMap.Height * 0.5f),
                                     15))
                            {
                                MapHelper.CurrentFenceMarkerCircle = marker;
                            }
                        }
                    }
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerLoiter)
                    {
                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerLoiter marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerLoiter;
                        if (!MainView.MissionLocked)
                        {
                            // Loiter radii can be picked only on an unlocked mission in PLAN mode,
                            // and onMouseMove checks the same two conditions again while dragging.
                            if (_toolsMode == DockWaypointManager.ToolsMode.PLAN)
                            {
                                if (marker.RadiusPicker(
                                         (int)(e.X - MainMap.Width * 0.5f),
                                         (int)(e.Y - MainMap.Height * 0.5f),
                                         15))
                                {
                                    MapHelper.CurrentLoiterMarker = marker;
                                }
                            }
                        }
                    }
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerSurvey)
                    {
                        _ = MainView.Mission.GetCurrentWaypoint().Waypoint;

                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerSurvey marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerSurvey;

                        // The waypoint tag stays 0 if it can't be parsed. A null Tag throws in
                        // ToString, which the empty catch swallows, so the tag is also 0 then.
                        int IndexOfWP = 0;
                        try
                        {
                            int.TryParse(marker.Tag.ToString(), out IndexOfWP);
                        }
                        catch { }

                        // A right click on the survey outline suppresses the map context menu, so
                        // only the marker responds to that click.
                        bool bounderyClicked = marker.BoundsPicker(
                       (int)(e.X - MainMap.Width * 0.5f),
                       (int)(e.Y - MainMap.Height * 0.5f),
                       15,
                       (e.Button == MouseButtons.Right && !MainView.MissionLocked));
                        if (bounderyClicked && e.Button == MouseButtons.Right)
                        {
                            disableContextMenu();
                        }

                        if (!MainView.MissionLocked)
                        {
                            if (_toolsMode == DockWaypointManager.ToolsMode.PLAN)
                            {
                                marker.MidpointsPicker(
                                    (int)(e.X - MainMap.Width * 0.5f),
                                    (int)(e.Y - MainMap.Height * 0.5f),
                                    e.X,
                                    e.Y,
                                    15);

                                if (marker.m_selectedIndex >= 0)
                                    MapHelper.CurrentSurveyMarker = marker;
                            }
                        }
                        // This is set for every survey marker the loop reaches, hit or not, so it
                        // ends up holding the tag of the last survey or corridor marker reached. A
                        // boundary hit breaks out of the loop and keeps the tag of the hit marker.
                        pickedPolygonToRedraw = new Tuple<bool, int>(true, IndexOfWP);

                        if (bounderyClicked)
                            break;
                    }
                    // Corridor markers follow the survey steps above, apart from where the
                    // selection is stored.
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerCoridor)
                    {
                        _ = MainView.Mission.GetCurrentWaypoint().Waypoint;

                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerCoridor marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerCoridor;

                        int IndexOfWP = 0;
                        try
                        {
                            int.TryParse(marker.Tag.ToString(), out IndexOfWP);
                        }
                        catch { }

                        bool bounderyClicked = marker.BoundsPicker(
                       (int)(e.X - MainMap.Width * 0.5f),
                       (int)(e.Y - MainMap.Height * 0.5f),
                       15,
                       (e.Button == MouseButtons.Right && !MainView.MissionLocked));
                        if (bounderyClicked && e.Button == MouseButtons.Right)
                        {
                            disableContextMenu();
                        }

                        if (!MainView.MissionLocked)
                        {
                            if (_toolsMode == DockWaypointManager.ToolsMode.PLAN)
                            {
                                marker.MidpointsPicker(
                                    (int)(e.X - MainMap.Width * 0.5f),
                                    (int)(e.Y - MainMap.Height * 0.5f),
                                    e.X,
                                    e.Y,
                                    15);
                            }
                        }

                        // This check sits outside the lock and mode tests. A selection left by
                        // BoundsPicker alone can therefore make the corridor current.
                        if (marker.m_selectedIndex >= 0)
                            MapHelper.CurrentCoridorMarker = marker;

                        pickedPolygonToRedraw = new Tuple<bool, int>(true, IndexOfWP);

                        if (bounderyClicked)
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                MainView.log.Error($"DockMap: OnMouseDown method failed.", ex);
            }

            // Planes are picked in a separate pass over planeoverlay, with 60 in place of the 15
            // used for mission markers. A hit that returns a non-empty connection key makes that
            // key the active connection.
            try
            {
                foreach (GMapMarker m in MapHelper.planeoverlay.Markers)
                {
                    if (m is torsaFen.ElbeLor.GMapMarkers.GMapMarkerPlane)
                    {
                        torsaFen.ElbeLor.GMapMarkers.GMapMarkerPlane marker = m as torsaFen.ElbeLor.GMapMarkers.GMapMarkerPlane;

                        string connectionkey = "";

                        if (marker.PickMarker((int)(e.X - MainMap.Width * 0.5f),
                           (int)(e.Y - MainMap.Height * 0.5f),
                           ref connectionkey, 60))
                        {
                            if (!string.IsNullOrEmpty(connectionkey))
                            {
                                lock (MainView.GetInstance().ActiveConnection)
                                {
                                    MainView.GetInstance().ActiveConnection = connectionkey;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error($"DockMap: OnMouseDown pick plane method failed.", ex);
            }

            // Only a left press arms dragging. isMouseDraging is cleared here and set again by
            // onMouseMove only once a waypoint or rally drag really starts.
            if (e.Button == MouseButtons.Left)
            {
                MapHelper.isMouseDown = true;
                MapHelper.isMouseDraging = false;
            }
        }

        /// <summary>
        /// Runs on every cursor move, whether or not a button is held. It updates the labels, moves
        /// CurrentMarker, and either drags or pans (left button) or commits pending edits (no
        /// button).
        /// </summary>
        private void onMouseMove(object sender, MouseEventArgs e)
        {
            PointLatLng point = MapHelper.MapControl.FromLocalToLatLng(e.X, e.Y);
            // The coordinates label changes only when terrain altitude is valid. Otherwise the
            // altitude shows N/A and the last coordinates stay on screen.
            if (srtm.getAltitude(point.Lat, point.Lng, 16) != srtm.altresponce.Invalid)
            {

                // The value is floored after conversion to display units. For example, 123.7 shows
                // as 123 and -2.3 shows as -3.
                double alt = MainView.UnitsConverter.AltitudeToDisplayUnits(srtm.getAltitude(point.Lat, point.Lng, 16).alt);
                LBL_AMSL.Text = $"{(int)Math.Floor(alt)} {MainView.UnitsConverter.GetAltitudeUnits}";
                LBL_coordinates.Text = $"{point.Lat}    {point.Lng}";
            }
            else
            {
                LBL_AMSL.Text = $"N/A";
            }

            // When the cursor is back on the exact press point, the method returns here.
            // CurrentMarker then does not move, and the no-button commit branch below does not run
            // either.
            if (MapHelper.MouseDownStart == point)
                return;

            // CurrentMarker follows the cursor. MainMap_MouseDoubleClick reads its position as the
            // place for a new item.
            MapHelper.CurrentMarker.Position = point;

            try
            {
                // Only one picked item is dragged, checked in this order: loiter radius, fence
                // circle radius, fence vertex, survey vertex, corridor vertex, waypoint, rally
                // point. When none is picked, the map pans.
                if (e.Button == MouseButtons.Left && MapHelper.isMouseDown)
                {
                    MainMap.HoldInvalidation = true;

                    if (MapHelper.CurrentLoiterMarker != null)
                    {

                        // The lock or the tool mode can change in the middle of a drag. The pick
                        // is then dropped, and the radius stays where the last move left it.
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.PLAN)
                        {
                            MapHelper.CurrentLoiterMarker = null;
                            return;
                        }
                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);
                        MapHelper.CurrentLoiterMarker.DragRadius(p);
                    }
                    else if (MapHelper.CurrentFenceMarkerCircle != null)
                    {
                        // Only active circles are frozen by the lock, the same rule onMouseDown
                        // applies when picking.
                        if (MainView.MissionLocked && MapHelper.CurrentFenceMarkerCircle.isActive)
                        {
                            MapHelper.CurrentFenceMarkerCircle = null;
                            return;
                        }
                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);
                        MapHelper.CurrentFenceMarkerCircle.DragRadius(p);
                    }
                    else if (MapHelper.CurrentFenceMarker != null)
                    {
                        if (MainView.MissionLocked)
                        {
                            MapHelper.CurrentFenceMarker = null;
                            return;
                        }

                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);
                        MapHelper.CurrentFenceMarker.MoveSelectedBound(p);
                    }
                    else if (MapHelper.CurrentSurveyMarker != null)
                    {
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.PLAN)
                        {
                            MapHelper.CurrentSurveyMarker = null;
                            return;
                        }

                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);
                        MapHelper.CurrentSurveyMarker.MoveSelectedBound(p);
                    }
                    else if (MapHelper.CurrentCoridorMarker != null)
                    {
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.PLAN)
                        {
                            MapHelper.CurrentCoridorMarker = null;
                            return;
                        }

                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);
                        MapHelper.CurrentCoridorMarker.MoveSelectedBound(p);
                    }
                    else if (MapHelper.CurrentRectMarker != null && MapHelper.SelectedPoint >= 0)
                    {
                        if (MainView.MissionLocked)
                        {
                            MapHelper.CurrentRectMarker = null;
                            MapHelper.isMouseDraging = false;
                            return;
                        }

                        MapHelper.isMouseDraging = true;
                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);

                        // Circle fence centres move only in FENCE mode, and every other inner
                        // marker moves only in PLAN mode. The rect marker and its inner marker get
                        // the same point so they stay together.
                        if (MapHelper.CurrentRectMarker.InnerMarker is torsaFen.ElbeLor.GMapMarkers.GMapMarkerFenceCircle)
                        {
                            if (_toolsMode != DockWaypointManager.ToolsMode.FENCE)
                            {
                                MapHelper.CurrentRectMarker = null;
                                MapHelper.isMouseDraging = false;
                                return;
                            }
                            MapHelper.CurrentRectMarker.InnerMarker.Position = p;
                            MapHelper.CurrentRectMarker.Position = p;
                        }
                        else
                        {
                            if (_toolsMode != DockWaypointManager.ToolsMode.PLAN)
                            {
                                MapHelper.CurrentRectMarker = null;
                                MapHelper.isMouseDraging = false;
                                return;
                            }
                            MapHelper.CurrentRectMarker.Position = p;

                            if (MapHelper.CurrentRectMarker.InnerMarker != null)
                                MapHelper.CurrentRectMarker.InnerMarker.Position = p;
                        }

                    }
                    else if (MapHelper.CurrentRectMarker != null && MapHelper.SelectedRallyPoint >= 0)
                    {

                        // Rally points can be dragged only in RALLY mode on an unlocked mission.
                        // Their final position is written in onMouseUp.
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.RALLY)
                        {
                            MapHelper.CurrentRectMarker = null;
                            MapHelper.isMouseDraging = false;
                            return;
                        }

                        MapHelper.isMouseDraging = true;
                        PointLatLng p = MainMap.FromLocalToLatLng(e.X, e.Y);

                        if (MapHelper.CurrentRectMarker.InnerMarker is torsaFen.ElbeLor.GMapMarkers.GMapMarkerRallyPoint)
                        {
                            MapHelper.CurrentRectMarker.Position = p;

                            if (MapHelper.CurrentRectMarker.InnerMarker != null)
                                MapHelper.CurrentRectMarker.InnerMarker.Position = p;
                        }
                    }
                    else
                    {
                        // When following is on, its status-changed handler runs first, before the
                        // pan.
                        if (FollowUAV != Follow_UAV.Off) onFollowUAV_StatusChanged(EventArgs.Empty);
                        // The anchor's map point goes back under the cursor. If the press was at
                        // latitude 50.000 and the cursor now reads 49.999, the centre moves north
                        // by 0.001, so 50.000 again sits under the cursor.
                        double latdif = MapHelper.MouseDownStart.Lat - point.Lat;
                        double lngdif = MapHelper.MouseDownStart.Lng - point.Lng;

                        // After a zoom, the stored Position is first reset to the latitude and
                        // longitude at the control's pixel centre. The delta is then applied to
                        // the centre actually on screen, and the flag is cleared so this happens
                        // once.
                        if (MapHelper.MapControl.IsZoomChanged)
                        {
                            PointF centerPoint = new PointF((float)MapHelper.MapControl.Width / 2.0F, (float)MapHelper.MapControl.Height / 2.0F);
                            MapHelper.MapControl.Position = MapHelper.MapControl.FromLocalToLatLng((int)centerPoint.X, (int)centerPoint.Y);
                            MapHelper.MapControl.IsZoomChanged = false;
                        }

                        MapHelper.MapControl.Position = new PointLatLng(MapHelper.MapControl.Position.Lat + latdif, MapHelper.MapControl.Position.Lng + lngdif);
                    }

                    MainMap.Invalidate();
                }
                else if (e.Button == MouseButtons.None)
                {
                    if (MapHelper.CurrentLoiterMarker != null)
                    {
                        int tagId = 0;
                        // The loiter radius is written by waypoint index, looked up from the tag.
                        // The fence circle radius below is written by the tag itself.
                        int.TryParse(MapHelper.CurrentLoiterMarker.Tag.ToString(), out tagId);
                        int IndexOfWP = MainView.Mission.GetWaypointIndexByTag(tagId);

                        MainView.Mission.ModifyLoiterRadius(IndexOfWP, MapHelper.CurrentLoiterMarker.m_loiterRadius);
                        MapHelper.CurrentLoiterMarker = null;
                    }
                    if (MapHelper.CurrentFenceMarker != null)
                    {
                        MapHelper.CurrentFenceMarker = null;
                    }
                    if (MapHelper.CurrentFenceMarkerCircle != null)
                    {
                        int tag = 0;
                        try
                        {
                            int.TryParse(MapHelper.CurrentFenceMarkerCircle.Tag.ToString(), out tag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error($"DockMap:OnMouseMove CurrentFenceMarker failed", ex);
                        }

                        // If the tag can't be parsed, it stays 0, and the radius is written with
                        // tag 0.
                        MainView.Mission.ModifyFenceRadius(tag, MapHelper.CurrentFenceMarkerCircle.m_fenceRadius);
                        MapHelper.CurrentFenceMarkerCircle = null;
                    }
                    if (MapHelper.CurrentSurveyMarker != null)
                    {
                        int tag = 0;
                        try
                        {
                            int.TryParse(MapHelper.CurrentSurveyMarker.Tag.ToString(), out tag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error($"DockMap:OnMouseMove CurrentSurveyMarker failed", ex);
                        }

                        // Survey and corridor edits are finished by looking up the item by tag and
                        // calling its Update.
                        int i = MainView.Mission.GetWaypointIndexByTag(tag);
                        GenericMissionItem gmi = MainView.Mission.GetWaypoint(i);
                        gmi.Update();
                        MapHelper.CurrentSurveyMarker = null;
                    }
                    if (MapHelper.CurrentCoridorMarker != null)
                    {
                        int tag = 0;
                        try
                        {
                            int.TryParse(MapHelper.CurrentCoridorMarker.Tag.ToString(), out tag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error($"DockMap:OnMouseMove CurrentCorridorMarker failed", ex);
                        }

                        int i = MainView.Mission.GetWaypointIndexByTag(tag);
                        GenericMissionItem gmi = MainView.Mission.GetWaypoint(i);
                        gmi.Update();
                        MapHelper.CurrentCoridorMarker = null;
                    }

                    // Clearing the flag here keeps later moves from continuing the drag after the
                    // button is already released.
                    MapHelper.isMouseDown = false;
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error($"DockMap: onMouseMove method failed.", ex);
            }

        }

        /// <summary>
        /// Release handler. It shows a pending GNSS menu, commits a waypoint, rally or fence-centre
        /// drag, requests a polygon update, and resets the drag state.
        /// </summary>
        private void onMouseUp(object sender, MouseEventArgs e)
        {
            MapHelper.MouseDownEnd = MainMap.FromLocalToLatLng(e.X, e.Y);

            // The menu appears at the press location stored by onMouseDown, not at the release
            // point.
            if (e.Button == MouseButtons.Right && gnssMenuClick != null)
                gnssMarkerMenu().Show(MainMap, gnssMenuClick.Value);

            if (MapHelper.isMouseDown && e.Button == MouseButtons.Left)
            {
                MapHelper.isMouseDown = false;
            }


            // isMouseDraging is set only by the waypoint and rally branches of onMouseMove, and
            // those require CurrentRectMarker to be non-null.
            if (MapHelper.isMouseDraging && e.Button == MouseButtons.Left)
            {
                int tag = 0;
                // An unparsable tag becomes -1 before it is passed to GetWaypointIndexByTag.
                if (!int.TryParse(MapHelper.CurrentRectMarker.Tag.ToString(), out tag))
                {
                    tag = -1;
                }

                // Rally points are written by Mission.SelectedRallyWaypoint rather than by tag,
                // with altitude 0.
                if (MapHelper.CurrentRectMarker.InnerMarker is torsaFen.ElbeLor.GMapMarkers.GMapMarkerRallyPoint)
                {
                    MainView.Mission.ModifyRallyPosition(MainView.Mission.SelectedRallyWaypoint,
                        new PointLatLngAlt(MapHelper.MouseDownEnd.Lat,
                        MapHelper.MouseDownEnd.Lng,
                        0.0f));
                }
                else if (MapHelper.CurrentRectMarker.InnerMarker is torsaFen.ElbeLor.GMapMarkers.GMapMarkerFenceCircle)
                {
                    int tagId = 0;
                    try
                    {
                        // Fence circle centres are written by tag, and any exception from parsing
                        // or writing is swallowed.
                        int.TryParse(MapHelper.CurrentRectMarker.Tag.ToString(), out tagId);
                    }
                    catch
                    {
                    }
                    try
                    {
                        MainView.Mission.ModifyFencePosition(tagId, new PointLatLngAlt(MapHelper.MouseDownEnd.Lat, MapHelper.MouseDownEnd.Lng, 0.0f));
                    }
                    catch { }
                }
                else if (MapHelper.CurrentRectMarker != null)
                    MainView.Mission.ModifyPosition(MainView.Mission.GetWaypointIndexByTag(tag),
                        new PointLatLngAlt(MapHelper.MouseDownEnd.Lat, MapHelper.MouseDownEnd.Lng, double.NaN),
                        true);

                // The rect marker and selected point are cleared together so the next press starts
                // a fresh pick.
                MapHelper.CurrentRectMarker = null;
                MapHelper.SelectedPointReset();
            }

            // The update is requested only in PLAN mode, but any non-negative index clears the
            // request whatever the mode. A negative index leaves the request in place.
            if (pickedPolygonToRedraw != null)
            {
                if (pickedPolygonToRedraw.Item1)
                {
                    if (pickedPolygonToRedraw.Item2 >= 0)
                    {
                        if (_toolsMode == DockWaypointManager.ToolsMode.PLAN)
                        {
                            MainView.Mission.ForceMissionUpdate(pickedPolygonToRedraw.Item2, MissionStorage.Mission.Action.BoundChanged);
                        }
                        pickedPolygonToRedraw = null;
                    }
                }
            }

            // Both resets run on every release, whatever button was used.
            MapHelper.isMouseDraging = false;
            MapHelper.CurrentRectMarker = null;
        }

        /// <summary>
        /// A circle fence can be added on any double-click, locked or not, and even while syncing,
        /// with altitude 0 (AddWPToMap then sets its own altitude). Other tools need a left
        /// double-click, an unlocked mission and no sync in progress, and start from altitude 60.
        /// </summary>
        private void MainMap_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.SelectedTool == GdPlannerTools.GEOFENCE_CIRCLE)
            {
                double lat = this.MapHelper.CurrentMarker.Position.Lat;
                double lng = this.MapHelper.CurrentMarker.Position.Lng;
                AddWPToMap(lat, lng, 0, this.SelectedTool);
                return;
            }

            if (MainView.MissionLocked || (e.Button == MouseButtons.Left) == false)
                return;

            if (MainView.Mission.SyncInProgress)
                return;

            int alt = 60;

            AddWPToMap(this.MapHelper.CurrentMarker.Position.Lat, this.MapHelper.CurrentMarker.Position.Lng, alt, this.SelectedTool);
        }




        /// <summary>
        /// Builds a Locationwp with a relative-altitude frame and sets the command and parameters
        /// for the tool. It applies the first-item takeoff rule and then sends the item to the
        /// fence, rally or waypoint list.
        /// </summary>
        public void AddWPToMap(double lat, double lng, int alt, GdPlannerTools tool,
            double? param1 = null,
            double? param2 = null,
            double? param3 = null,
            double? param4 = null
            , string name = "")
        {
            WPType poiType = WPType.normal;
            // An "InflightPOI" prefix (11 characters) is stripped and marks the item as poiNormal.
            // For example, "InflightPOITower" becomes "Tower".
            if (name.StartsWith("InflightPOI"))
            {
                name = name.Substring(11);
                poiType = WPType.poiNormal;
            }

            Locationwp loc = new Locationwp()
            {
                lat = lat,
                lng = lng,
                alt = alt,
                name = name,
                wpType = poiType,
                frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT
            };
            switch (tool)
            {
                // Landing forces altitude 0, sets p2 to 1 and leaves p4 as NaN.
                case GdPlannerTools.LAND:
                    loc.id = (UInt16)MAVLink.MAV_CMD.VTOL_LAND;
                    loc.alt = 0;
                    loc.p4 = float.NaN;
                    loc.p2 = 1;
                    break;
                case GdPlannerTools.TAKEOFF:
                    loc.id = (UInt16)MAVLink.MAV_CMD.VTOL_TAKEOFF;
                    loc.alt = 35;
                    loc.p4 = float.NaN;
                    break;
                case GdPlannerTools.LOITER:
                    loc.id = (UInt16)MAVLink.MAV_CMD.LOITER_TIME;
                    loc.alt = alt;

                    // p1 defaults to 60 and p3 to 100 unless the caller supplies them.
                    if (param1 != null)
                        loc.p1 = (float)param1.Value;
                    else
                        loc.p1 = 60;

                    if (param3 != null)
                        loc.p3 = (float)param3.Value;
                    else
                        loc.p3 = 100;

                    loc.p4 = float.NaN;
                    break;
                case GdPlannerTools.SURVEY_GRID_PATTERN:
                    loc.id = (ushort)QGCSurveyMission.Survey;
                    loc.alt = 100;
                    break;
                case GdPlannerTools.CORRIDOR_PATTERN:
                    // When the last item is already a corridor, the click only adds a vertex to
                    // its bounds and regenerates the flight route, and no new item is made. On an
                    // empty mission no id is set here, and the takeoff rule below then turns this
                    // click into a takeoff.
                    if (MainView.Mission.WaypointCount > 0)
                    {
                        if (MainView.Mission.GetLastWaypoint().Waypoint.id == (ushort)QGCSurveyMission.Corridor)
                        {
                            GenericMissionItem wp = MainView.Mission.GetLastWaypoint();
                            wp.Bounds.Add(new PointLatLngAlt(lat, lng, alt));

                            wp.Update();

                            GenerateFlightRoute();
                            return;
                        }
                        else
                        {
                            loc.id = (ushort)QGCSurveyMission.Corridor;
                            loc.alt = 100;
                        }
                    }
                    break;
                case GdPlannerTools.GEOFENCE:
                    loc.id = (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION;
                    loc.alt = 35;
                    break;
                case GdPlannerTools.GEOFENCE_CIRCLE:
                    loc.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
                    loc.alt = 35;
                    //p1 = radius
                    loc.p1 = 100;
                    // A circle fence added on a locked mission is tagged "Inactive" with altitude
                    // 0. This matches the inactive circles that onMouseDown lets the user edit
                    // while locked.
                    if (MainView.MissionLocked)
                    {
                        loc.Tag = "Inactive";
                        loc.alt = 0;
                    }

                    break;
                case GdPlannerTools.POI:
                    loc.id = (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION;

                    TerrainHeight poiTerrainHeight = Terrain.At(loc.lat, loc.lng);
                    // The ground height is above sea level, so the frame is GLOBAL. Without terrain
                    // data, the ROI altitude falls back to 0.
                    loc.alt = poiTerrainHeight.IsKnown ? (float)poiTerrainHeight.Amsl : 0;
                    loc.frame = (byte)MAVLink.MAV_FRAME.GLOBAL;
                    // Inflight POIs keep poiNormal. Other POIs become poiGeneric and get a default
                    // name if they have none.
                    if (loc.wpType == WPType.normal)
                        loc.wpType = WPType.poiGeneric;
                    if (string.IsNullOrEmpty(loc.name))
                        loc.name = "Camera ROI";
                    break;
                case GdPlannerTools.RALLY:
                    loc.id = (ushort)MAVLink.MAV_CMD.RALLY_POINT;

                    TerrainHeight rallyTerrainHeight = Terrain.At(loc.lat, loc.lng);
                    // The rally altitude is the terrain height above sea level, or 0 when the
                    // height is unknown, while the frame keeps its relative-altitude value.
                    loc.alt = rallyTerrainHeight.IsKnown ? (float)rallyTerrainHeight.Amsl : 0;
                    break;
                case GdPlannerTools.WAYPOINT:
                default:
                    loc.id = (ushort)MAVLink.MAV_CMD.WAYPOINT;
                    break;
            }

            // Any tool used on an empty mission produces a VTOL takeoff at 35. A takeoff added to
            // a mission that already has items becomes a plain waypoint with p4 0 and keeps
            // altitude 35.
            if (tool != GdPlannerTools.TAKEOFF && MainView.Mission.WaypointCount == 0)
            {
                loc.id = (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF;
                loc.alt = 35;
            }
            else if (tool == GdPlannerTools.TAKEOFF && MainView.Mission.WaypointCount > 0)
            {
                loc.id = (ushort)MAVLink.MAV_CMD.WAYPOINT;
                loc.p4 = 0;
            }

            // The fence cases set their ids again because the takeoff rule above may have
            // overwritten them. Fences are added with !MissionLocked as the flag, and POIs are
            // added with false where other items get true.
            switch (tool)
            {
                case GdPlannerTools.GEOFENCE:
                    loc.id = (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION;
                    MainView.Mission.AddFence(loc, !MainView.MissionLocked);
                    break;
                case GdPlannerTools.GEOFENCE_CIRCLE:
                    loc.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
                    MainView.Mission.AddFence(loc, !MainView.MissionLocked);
                    break;
                case GdPlannerTools.RALLY:
                    MainView.Mission.AddRally(loc);
                    break;
                case GdPlannerTools.POI:
                    MainView.Mission.AddWP(loc, false);
                    break;
                default:
                    MainView.Mission.AddWP(loc, true);
                    break;
            }
        }


        /// <summary>
        /// Flat-earth offset on a 6,371,000 m sphere; the returned altitude is always 0. At
        /// latitude 60°, cos is 0.5, so 1000 m north adds about 0.008993° of latitude and 1000 m
        /// west subtracts about 0.017986° of longitude.
        /// </summary>
        public static PointLatLngAlt RelativePointFromMetersNW(PointLatLngAlt currentLocation, double northMeters, double westMeters)
        {
            double radLat = currentLocation.Lat * 0.017453292519943295; // radians
            double radLon = currentLocation.Lng * 0.017453292519943295; // radians

            // Convert North and West displacement to latitude and longitude offsets
            double deltaLat = northMeters / 6371000; // Earth radius in meters
            // The divisor goes to zero near the poles, where the longitude offset grows without
            // bound.
            double deltaLon = westMeters / (6371000 * Math.Cos(radLat)); // Adjust longitude by cosine of latitude for shrinking effect

            // Calculate the new latitude and longitude
            double newLat = radLat + deltaLat;
            // Longitude is subtracted because the offset is measured westward.
            double newLon = radLon - deltaLon;

            // Convert radians back to degrees and return as PointLatLngAlt
            return new PointLatLngAlt(newLat * 57.29577951308232, newLon * 57.29577951308232, 0);
        }

        /// <summary>
        /// Great-circle destination point on a 6,371,000 m sphere. The bearing is the heading plus
        /// the relative angle, in degrees clockwise from north. For example, heading 90, relative 0
        /// and 1000 m from (0,0) gives latitude 0 and longitude about 0.008993°. Altitude is always
        /// 0.
        /// </summary>
        public static PointLatLngAlt RelativePointFromMetersGD(PointLatLngAlt currentLocation, double currentBearing, double relativeBearingDegrees, double distance)
        {
            // Convert Latitude and Longitude to radians
            double radLat = currentLocation.Lat * 0.017453292519943295; // radians
            double radLon = currentLocation.Lng * 0.017453292519943295; // radians

            // Calculate the adjusted bearing considering the current heading
            double adjustedBearing = (currentBearing + relativeBearingDegrees) * 0.017453292519943295; // Convert degrees to radians

            // Calculate the new latitude and longitude
            double lat2 = Math.Asin(Math.Sin(radLat) * Math.Cos(distance / 6371000) + Math.Cos(radLat) * Math.Sin(distance / 6371000) * Math.Cos(adjustedBearing));
            double lon2 = radLon + Math.Atan2(Math.Sin(adjustedBearing) * Math.Sin(distance / 6371000) * Math.Cos(radLat), Math.Cos(distance / 6371000) - Math.Sin(radLat) * Math.Sin(lat2));

            // Convert radians back to degrees and return as PointLatLngAlt
            return new PointLatLngAlt(lat2 * 57.29577951308232, lon2 * 57.29577951308232, 0);
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call can't cause a null invocation.
        /// </summary>
        protected virtual void onFlightRouteGenerated(FlightRouteEventArgs e)
        {
            EventHandler<FlightRouteEventArgs> handler = OnFlightRouteGenerated;
            if (handler != null)
            {
                handler(this, e);
            }
        }



        /// <summary>
        /// Every mission change redraws all markers, and a reset first clears the map so no stale
        /// markers remain.
        /// </summary>
        private void Mission_CollectionChanged(object sender, MissionStorage.Mission.CollectionChangedEventArguments e)
        {
            if (e.Action == MissionStorage.Mission.Action.Reset)
                this.MapHelper.MapCleanup();

            DrawMarkers(ref MainView.Mission);
        }


        /// <summary>
        /// Redraws the markers, passing -1 and the newly selected geofence index to DrawMarkers.
        /// </summary>
        private void Mission_SelectedGeofenceChanged(object sender, int e)
        {

            DrawMarkers(ref MainView.Mission, -1, e);
        }
    }
}
