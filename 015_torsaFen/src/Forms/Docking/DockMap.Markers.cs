/*
 * Draws the vehicle and target markers on the map and handles clicks, hovers and context menus on
 * mission markers. updatePlaneMarker clears the plane overlay and rebuilds it on each call: the
 * home marker, the flown track, one marker per vehicle, GNSS markers, follow mode and the wind
 * readout on the compass. A sent loiter command goes through beginLoiterConfirmation, then
 * onLoiterCommandResult for the ack and checkLoiterConfirmation for the echoed target; a rejection
 * or mismatch calls revertToReportedTarget. Marker events go through pickMarker to set the
 * selected point, and a click on an armed vehicle can set the next waypoint. Vehicle commands run
 * on background tasks that log their own failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Docking;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using torsaFen;
using torsaFen.Forms.Dialogs;
using torsaFen.ElbeLor;
using torsaFen.ElbeLor.GMapMarkers;
using torsaFen.IxvaRex;
using System.Security.Policy;
using DarkUI.Forms;
using DarkUI.Controls;
using torsaFen.Forms.CustomControls;
using Utilities;
using torsaFen.Forms;
using torsaFen.Properties;
using Mavlink.Common;
using MavLinkNet;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Every marker in the plane overlay is removed first and then re-added, so a marker that
        /// this call does not add is gone after it. With no connection the method returns right
        /// after the clear, which leaves the overlay without markers, but its routes are kept.
        /// </summary>
        private void updatePlaneMarker()
        {
            this.MapHelper.planeoverlay.Markers.Clear();

            //----------------------------------------------------------------------------------
            if (MainView.MavConnection == null)
                return;

            //----------------------------------------------------------------------------------
            if (MainView.MavConnection.CurrentState.HasHomePosition)
            {
                // A failure while building the home marker is logged, and the rest of the update
                // still runs.
                try
                {
                    // drawRcLine is passed to the home marker. It is only true in RETURN mode when
                    // the mission item two places before NextWaypoint is not DO_LAND_START.
                    bool drawRcLine = false;
                    if (MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN"))
                    {
                        int nextWP = MainView.MavConnection.CurrentState.NextWaypoint;
                        // The check needs nextWP above 2. For example, nextWP 5 inspects
                        // GetWaypoint(3), while nextWP 2 or lower leaves drawRcLine false.
                        if (nextWP > 2)
                        {
                            if (MainView.Mission.GetWaypoint(nextWP - 2).Waypoint.id == (ushort)Mavlink.Common.MAV_CMD.DO_LAND_START)
                            {
                                drawRcLine = false;
                            }
                            else
                            {
                                drawRcLine = true;
                            }
                        }
                    }
                    // The home marker is built from VehicleHomeLocation with -1 and the label "H".
                    this.MapHelper.planeoverlay.Markers.Add(new GMapMarkerWP(MainView.MavConnection.CurrentState.VehicleHomeLocation, -1, "H", drawRcLine: drawRcLine));
                }
                catch (Exception ex)
                {
                    MainView.log.Error("DockMap: Update plane marker failed.", ex);
                }
            }
            //----------------------------------------------------------------------------------
            MAVCurrentState cs = MainView.MavConnection.CurrentState;
            // currentLocation is updated even without a vehicle position, but only the branches
            // that check HasVehiclePosition use it.
            currentLocation = cs.VehiclePositionAlt;
            if (cs.HasVehiclePosition)
            {
                // A NaN coordinate in previousLocation counts as having no earlier point. The
                // current point seeds it, and the old routes are cleared so the new track does not
                // join onto a stale one.
                if (double.IsNaN(previousLocation.Lat) || double.IsNaN(previousLocation.Lng))
                {
                    previousLocation = currentLocation;
                    this.MapHelper.planeoverlay.Routes.Clear();
                }
                bool addPlaneTrack = false;

                // When positionJumped reports a jump, the track is broken and the current point
                // begins a new segment without waiting for the distance test.
                if (positionJumped(cs))
                {
                    this.MapHelper.BreakTrack();
                    addPlaneTrack = true;
                }
                else if (previousLocation.GetDistance(currentLocation) > 25)
                {
                    addPlaneTrack = true;
                }
                if (addPlaneTrack)
                {
                    // The Routes collection is used as the lock object, so other code that locks
                    // it cannot interleave with the trim, append and redraw.
                    lock (this.MapHelper.planeoverlay.Routes)
                    {
                        // Dropping the oldest point before the append keeps the track at
                        // MAX_TRACK_POINTS or fewer once it has reached that size.
                        if (this.MapHelper.planetrack.Points.Count >= MAX_TRACK_POINTS) this.MapHelper.planetrack.Points.RemoveAt(0);
                        this.MapHelper.planetrack.Points.Add(currentLocation);
                        this.MapHelper.ShowTrack(this.MapHelper.planeoverlay);
                    }
                    previousLocation = currentLocation;
                }
            }

            //----------------------------------------------------------------------------------
            var pos = MainView.MavConnection.UavPosition;
            // The main connection's position status is refreshed here, because ShowGnss,
            // GnssLocation and Uav are read from it further down.
            pos.Refresh();

            //----------------------------------------------------------------------------------
            var list = MainView.GetPlanesPositions();

            // With a multi-vehicle manager, every entry from GetPlanesPositions gets a marker.
            // Otherwise only the main connection's vehicle is drawn, and only if it has a
            // position.
            if (MainView.MavManagerCapacity > 0)
            {
                foreach (var t in list)
                {
                    // A name with no connection gives mav null. The marker then falls back to an
                    // arrow that is not outdated, has an empty label and NaN accuracy.
                    MAVConnection mav = MainView.GetConnectionByName(t.Item3);
                    var state = mav?.CurrentState?.VehicleVTOL_Status ?? MavVtolState.UNDEFINED;
                    var posStatus = mav?.UavPosition;
                    // The main connection was already refreshed above, so only the other vehicles
                    // are refreshed here.
                    if (mav != null && mav != MainView.MavConnection) posStatus?.Refresh();

                    // A vehicle is shown as outdated when its position state is anything other
                    // than Valid.
                    var outdated = posStatus != null && posStatus.Uav != UavPositionStatus.UavState.Valid;
                    var uavlabel = posStatus?.UavLabel ?? "";
                    var accuracy = posStatus != null ? (float)posStatus.UavAccuracy : float.NaN;

                    // An UNDEFINED VTOL status draws an arrow and any other status draws a plane
                    // shape. The marker is highlighted when its name equals the active connection.
                    if (state == MavVtolState.UNDEFINED)
                    {
                        this.MapHelper.planeoverlay.Markers.Add(new GMapMarkerArrow(t.Item1, t.Item2, 0, t.Item3.Equals(MainView.GetInstance().ActiveConnection), t.Item3, accuracy, outdated, uavlabel));
                    }
                    else
                    {
                        this.MapHelper.planeoverlay.Markers.Add(new GMapMarkerPlane(t.Item1, t.Item2, 0, t.Item3.Equals(MainView.GetInstance().ActiveConnection), t.Item3, accuracy, outdated, uavlabel));
                    }
                }
            }
            else
            {
                // The single-vehicle markers take the heading from VehicleYaw, are always drawn as
                // active, and get an empty name.
                if (cs.HasVehiclePosition)
                {
                    if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.UNDEFINED)
                    {
                        // standard UAV
                        this.MapHelper.planeoverlay.Markers.Add(new
                            GMapMarkerArrow(currentLocation,
                            MainView.MavConnection.CurrentState.VehicleYaw,
                            0, true, ""));
                    }
                    else
                    {
                        // VTOL
                        this.MapHelper.planeoverlay.Markers.Add(new
                            GMapMarkerPlane(currentLocation,
                            MainView.MavConnection.CurrentState.VehicleYaw,
                            0, true, ""));
                    }
                }
            }
            //----------------------------------------------------------------------------------
            if (MainView.MavConnection.IsConnected)
            { 
                // GNSS fix for viewing
                if (pos.ShowGnss)
                {
                    // The GNSS fix marker is added only while connected and only when the position
                    // status asks for it.
                    this.MapHelper.planeoverlay.Markers.Add(new GMapMarkerGnss(pos.GnssLocation, pos.GnssAccuracy, cs.VehicleYaw));

                    // Add direction line when GNSS fix off target.
                    if (pos.Uav != UavPositionStatus.UavState.Valid)
                        this.MapHelper.planeoverlay.Markers.Add(new GMapMarkerGnssDirection(pos.UavLocation, pos.GnssDistance, pos.GnssBearing));
                }
            }

            // Follow mode acts only when a vehicle position is known, so the map is never moved to
            // a stale or NaN location.
            if (FollowUAV != Follow_UAV.Off && cs.HasVehiclePosition)
            {
                followUAV(currentLocation, 50);
            }

            // Wind direction and speed for the map compass
            try
            {
                // Wind speed is converted to display units for the compass. A failure here is
                // logged so that it cannot abort the marker update.
                MainMap.WindDirection = MainView.MavConnection.CurrentState.WindDirection;
                MainMap.WindSpeedTelemetry = (float)MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.WindSpeed);
            }
            catch(Exception ex)
            {
                MainView.log.Error("DockMap: Wind direction update failed", ex);
            }
        }

        // Records a loiter command that has just been sent and now waits for confirmation.
        private void beginLoiterConfirmation(double lat, double lng, float radius, string name)
        {
            // There is a single pending slot, so a new loiter command replaces any command still
            // waiting. SentAt uses local time and is later compared with LastTargetReportAt.
            lock (_pendingLoiterLock)
            {
                _pendingLoiter = new PendingLoiterCommand
                {
                    Lat = lat,
                    Lng = lng,
                    Radius = radius,
                    Name = name,
                    SentAt = DateTime.Now
                };
            }
        }

        // Command ack: a rejection drops the pending command and rolls back to the reported target.
        private void onLoiterCommandResult(string name, MavResult result)
        {
            // ACCEPTED and IN_PROGRESS leave the pending command in place, and
            // checkLoiterConfirmation then decides from the reported target.
            if (result == MavResult.ACCEPTED || result == MavResult.IN_PROGRESS)
                return;

            lock (_pendingLoiterLock)
            {
                // Clearing the slot stops checkLoiterConfirmation from acting on a command that
                // has already been rejected.
                _pendingLoiter = null;
            }

            string reason;
            // The listed results get readable reasons, and any other result is shown by its enum
            // name.
            switch (result)
            {
                case MavResult.DENIED: reason = "denied by vehicle"; break;
                case MavResult.UNSUPPORTED: reason = "not supported by this firmware"; break;
                case MavResult.TEMPORARILY_REJECTED: reason = "rejected, wrong mode or busy"; break;
                case MavResult.FAILED: reason = "no answer from vehicle"; break;
                default: reason = result.ToString(); break;
            }
            Translate.MessageColorManager.AddMessage(name + " command rejected: " + reason, "GCS", "Warning", "DockMessages", false);

            // The revert touches input fields and map markers, so it is marshalled to the UI
            // thread.
            MainView.InvokeIfRequired(this, () =>
            {
                revertToReportedTarget();
            });
        }

        // Confirms or gives up on the pending loiter command.
        private void checkLoiterConfirmation()
        {
            // The pending command is copied under the lock and then checked outside it, so the
            // lock is never held while state is read or the UI is updated.
            PendingLoiterCommand pending;
            lock (_pendingLoiterLock)
            {
                pending = _pendingLoiter;
            }
            if (pending == null)
                return;

            MAVCurrentState cs = MainView.MavConnection.CurrentState;
            // A confirmation needs a target report newer than the send time, and that report must
            // be within 5 of the sent latitude and longitude. Altitude is zeroed on both sides, so
            // only the horizontal position is compared.
            bool reportedNewTarget = cs.LastTargetReportAt > pending.SentAt;
            bool echoesCommand = new PointLatLngAlt(pending.Lat, pending.Lng, 0)
                .GetDistance(new PointLatLngAlt(cs.GuidedPositionLat, cs.GuidedPositionLon, 0)) <= 5;

            // Once confirmed, the slot is cleared and the input fields take the vehicle's reported
            // values.
            if (reportedNewTarget && echoesCommand)
            {
                // The vehicle echoed the commanded target back.
                lock (_pendingLoiterLock)
                {
                    _pendingLoiter = null;
                }
                syncLoiterControlsToVehicle();
                return;
            }

            // Until LoiterConfirmTimeoutSec has passed since SentAt, the method returns and tries
            // again on its next call.
            if ((DateTime.Now - pending.SentAt).TotalSeconds < LoiterConfirmTimeoutSec)
                return;

            // After the timeout the pending command is dropped in every case, so each command is
            // judged only once.
            lock (_pendingLoiterLock)
            {
                _pendingLoiter = null;
            }

            // With no new report, the fields and markers stay as they are and no warning is
            // posted.
            if (!reportedNewTarget)
                // No new target reported, so this is not treated as a rejection.
                return;

            // The vehicle reported a target, but not the one we sent.
            Translate.MessageColorManager.AddMessage(pending.Name + " not taken by vehicle, showing its own target", "GCS", "Warning", "DockMessages", false);
            // The vehicle reported a different target, so the UI is moved back to what the vehicle
            // reports.
            revertToReportedTarget();
        }

        // Puts the map markers and the data entry fields back on the last reported vehicle target.
        private void revertToReportedTarget()
        {
            // The commanded target is forgotten before the sync and redraw, which both read the
            // guided-position fields of CurrentState.
            MainView.MavConnection.CurrentState.ForgetCommandedTarget();
            syncLoiterControlsToVehicle();
            // forceRedraw makes the loiter marker redraw even when TargetGlobalIntUpdated is not
            // set.
            updateLoiterMarker(true);
        }

        // Copies the reported vehicle target into the data entry fields.
        private void syncLoiterControlsToVehicle()
        {
            // The state is read here, but the fields are written inside the invoked delegate so
            // that the controls change on the UI thread.
            MAVCurrentState cs = MainView.MavConnection.CurrentState;
            MainView.InvokeIfRequired(this, () =>
            {
                // Radius and relative altitude are converted to display units and rounded to whole
                // numbers before being written as text.
                ITB_ChangeLoiterRadius.Value = ((int)Math.Round(MainView.UnitsConverter.DistanceToDisplayUnits(cs.GuidedPositionRadius))).ToString();
                ITB_ChangeAltitude.Value = ((int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(cs.GuidedPositionRelativeAlt))).ToString();
                // A NaN yaw is written as the text "NaN". yawActive then selects the infinity
                // icons in place of the loiter icons for the yaw field.
                ITB_ChangeLoiterYaw.Value = double.IsNaN(cs.GuidedPositionYaw) ? "NaN" : ((int)Math.Round(cs.GuidedPositionYaw)).ToString();
                bool yawActive = !double.IsNaN(cs.GuidedPositionYaw);
                ITB_ChangeLoiterYaw.resetImageBlack = yawActive ? Resources.loiter_b_23 : Resources.infinity_black_23;
                ITB_ChangeLoiterYaw.resetImageWhite = yawActive ? Resources.loiter_23 : Resources.infinity_white_23;
                ITB_ChangeLoiterYaw.SwitchIcons(false);
            });
        }

        /// <summary>
        /// In LOITER mode the guided overlay is rebuilt only when a new target was received or a
        /// redraw is forced. In any other mode the overlay is emptied.
        /// </summary>
        private void updateLoiterMarker(bool forceRedraw = false)
        {
            if (MainView.MavConnection.CurrentState.VehicleFlightMode == "LOITER")
            {
                if (MainView.MavConnection.CurrentState.TargetGlobalIntUpdated || forceRedraw)
                {
                    this.MapHelper.guidedoverlay.Markers.Clear();

                    MAVCurrentState cs = MainView.MavConnection.CurrentState;
                    // The label shows AMSL and AGL altitude plus radius, each rounded in display
                    // units. For example, it reads "Altitude AMSL(m): 120 \nAGL(m): 80
                    // \nRadius(m): 150" when the units are metres.
                    int altRel = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(cs.GuidedPositionRelativeAlt));
                    int altAmsl = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(cs.GuidedPositionAlt));
                    int radius = (int)Math.Round(MainView.UnitsConverter.DistanceToDisplayUnits(cs.GuidedPositionRadius));

                    string pointName = String.Format("Altitude AMSL({0}): {1} \nAGL({2}): {3} \nRadius({4}): {5}",
                            MainView.UnitsConverter.GetAltitudeUnits, altAmsl,
                            MainView.UnitsConverter.GetAltitudeUnits, altRel,
                            MainView.UnitsConverter.GetDistanceUnits, radius);

                    // Figure-8 yaw target, only shown when one is actually set
                    if (!double.IsNaN(cs.GuidedPositionYaw))
                        pointName += string.Format("\nFigure 8 yaw: {0}", (int)Math.Round(cs.GuidedPositionYaw));

                    // the loiter target is only displayed in QuadPlane for now
                    double radiusShown = cs.VehicleVTOL_Status == MavVtolState.QUADRUPLANE ? cs.GuidedPositionRadius : 0;

                    // Longitude comes before latitude in this call, and the raw yaw is passed even
                    // when it is NaN.
                    this.MapHelper.addGotoHereMarker(-1, cs.GuidedPositionLon, cs.GuidedPositionLat, radiusShown, cs.GuidedPositionYaw, pointName, 60);
                }
            }
            else
            {
                // The overlay is cleared only when it holds markers, which avoids a redundant
                // clear on every update outside LOITER.
                if (this.MapHelper.guidedoverlay.Markers.Count > 0) this.MapHelper.guidedoverlay.Markers.Clear();
            }
        }

        /// <summary>
        /// Resolves a marker to a selected index and stores it in MapHelper, or returns -1. Nothing
        /// is picked during a map drag, for temporary grid rectangles, or for fence markers while
        /// the vehicle is armed.
        /// </summary>
        private int pickMarker(GMapMarker item)
        {
            if (this.MapHelper.isMouseDraging) return -1;

            if (item is GMapMarkerRect)
            {
                if (item.Tag != null && item.Tag.ToString().Contains("temp_grid"))
                {
                    return -1;
                }

                GMapMarkerRect m = item as GMapMarkerRect;
                int selected = -1;

                if (MainView.MavConnection != null && MainView.MavConnection.CurrentState.IsVehicleArmed)
                {

                     if (m.InnerMarker is GMapMarkerFenceCircle || m.InnerMarker is GMapMarkerFence)
                     {
                         return -1;
                     }
                }

                // The number comes from the inner marker's Tag. Rally pins update the rally
                // selection, and other markers are mapped through GetWaypointIndexByTag to the
                // mission's selected waypoint.
                if (item.Tag != null && m.InnerMarker != null && int.TryParse((m.InnerMarker.Tag).ToString(), out selected))
                {
                    // Rally pins are a separate marker family, so their wpno
                    // must not be resolved against the mission waypoint map.
                    if (m.InnerMarker is GMapMarkerRallyPoint)
                    {
                        this.MapHelper.SelectedRallyPoint = selected;
                        MainView.Mission.SelectedRallyWaypoint = this.MapHelper.SelectedRallyPoint;
                    }
                    else
                    {
                        this.MapHelper.SelectedPoint = selected;
                        MainView.Mission.SelectedWaypoint = MainView.Mission.GetWaypointIndexByTag(this.MapHelper.SelectedPoint);
                    }
                }

                // The rectangle becomes the current marker even when its tag did not parse, and in
                // that case selected stays -1.
                this.MapHelper.CurrentRectMarker = m;
                return selected;
            }
            else if (item is GMapMarkerCommand)
            {
                int selected;
                // SelectedPoint on a command marker changes only when its Tag parses as an
                // integer.
                if(int.TryParse((item.Tag).ToString(), out selected))
                {
                    this.MapHelper.SelectedPoint = selected;
                }
                
                return selected;
            }

            return -1;
        }

        /// <summary>
        /// Hover selection is skipped while a mouse button is held, so a press or drag keeps its
        /// marker.
        /// </summary>
        private void onMarkerEnter(GMapMarker item)
        { 
            if (!this.MapHelper.isMouseDown)
            {
                pickMarker(item);
            }
        }

        /// <summary>
        /// Leaving a marker clears both the rectangle and the point selection, unless a mouse
        /// button is down.
        /// </summary>
        private void onMarkerLeave(GMapMarker item)
        {
            if (!this.MapHelper.isMouseDown)
            {
                if (item is GMapMarkerRect)
                {
                    this.MapHelper.CurrentRectMarker = null;
                }
                this.MapHelper.SelectedPoint = -1;
                this.MapHelper.SelectedPointReset();
            }
        }

        /// <summary>
        /// A click always re-picks the marker. Only on an armed vehicle does it go on to offer a
        /// next-waypoint change through confirmation dialogs.
        /// </summary>
        private void onMarkerClick(GMapMarker item, MouseEventArgs e)
        {
            try
            {
                if (item.Tag != null)
                {
                    pickMarker(item);

                    if (MapHelper.SelectedPoint >= 0)
                    {
                        MainView.Mission.SelectedWaypoint = MainView.Mission.GetWaypointIndexByTag(this.MapHelper.SelectedPoint);

                        if (MainView.MavConnection != null && MainView.MavConnection.CurrentState.IsVehicleArmed)
                        {
                            torsaFen.MissionStorage.GenericMissionItem waypoint = MainView.Mission.GetCurrentWaypoint();

                            // For a LAND or VTOL_LAND item on a QuadPlane, helicopter-rotor or
                            // fixed-rotor vehicle, an extra confirmation must be accepted before
                            // the usual prompt.
                            if (waypoint.Waypoint.id == (ushort)MAV_CMD.LAND || waypoint.Waypoint.id == (ushort)MAV_CMD.VTOL_LAND)
                            {
                                if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.QUADRUPLANE ||
                                    MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.HELIROTOR ||
                                    MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.FIXEDROTOR)
                                {
                                    ConfirmationDialog dialog = new ConfirmationDialog("NEXT WAYPOINT", "Set next waypoint to LAND?", "Yes", "No");
                                    if (dialog.Result != DialogResult.Yes)
                                    {
                                        return;
                                    }
                                }
                            }

                            // The mode is sampled before the prompt, and the same value later
                            // decides both the command sequence and whether to offer a switch to
                            // MISSION.
                            bool modeIsReturn = MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN");

                            // The prompt shows the index plus one. For example, SelectedPoint 3
                            // displays "#4" and sends setWPCurrent(3).
                            ConfirmationDialog confirmation = new ConfirmationDialog("NEXT WAYPOINT", "Set next mission waypoint to #" + (MapHelper.SelectedPoint + 1), "Yes", "No");
                            if (confirmation.Result == DialogResult.Yes)
                            {
                                // The index is copied before Task.Run, so a hover change during
                                // the background call cannot alter the waypoint that is sent.
                                int gotoSeq = this.MapHelper.SelectedPoint;
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        // In RETURN the current waypoint is set, the mode is
                                        // switched to MISSION, and the waypoint is set a second
                                        // time after the switch.
                                        if (modeIsReturn)
                                        {
                                            //Apply WP_Current and Switch to Mission without going home
                                            MainView.MavConnection.setWPCurrent(gotoSeq);
                                            MainView.MavConnection.setFlightModeAndValidate("MISSION");
                                            MainView.MavConnection.setWPCurrent(gotoSeq);
                                        }
                                        else
                                        {
                                            //Apply directly without any RTH
                                            MainView.MavConnection.setWPCurrent(gotoSeq);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Translate.MessageColorManager.AddMessage("Switch waypoint command failed", "GCS", "", "DockMessages");
                                        MainView.log.Warning("DockMap:Switch waypoint command failed", ex);
                                    }
                                });
                            }
                            else
                            {
                                return;
                            }

                            // While in RTH the waypoint command above already drives the
                            // mission resume. Switching to MISSION on top of it, or asking
                            // the pilot again, just makes the same request a second time.
                            if (modeIsReturn)
                            {
                                return;
                            }

                            // Outside RETURN and MISSION, the pilot is offered a switch to
                            // MISSION. This task and the one above run independently, with no
                            // order enforced between them.
                            if (!MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION"))
                            {
                                //Ask for Switch flight mode to mission
                                ConfirmationDialog confirm = new ConfirmationDialog("CONTINUE MISSION", "Switch flight mode to mission?", "Yes", "No");
                                if (confirm.Result == DialogResult.Yes)
                                {                               
                                    Task.Run(() =>
                                    {
                                        try
                                        {
                                            MainView.MavConnection.setFlightModeAndValidate("MISSION");
                                        }
                                        catch (Exception ex)
                                        {
                                            Translate.MessageColorManager.AddMessage("Switch flight mode command failed", "GCS", "", "DockMessages");
                                            MainView.log.Warning("DockMap: Switch flightmode failed", ex);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers only the UI-thread work. Exceptions inside the background
                // tasks are handled within those tasks.
                MainView.log.Warning("DockMap:Onmapclick method failed", ex);
            }
        }

        /// <summary>
        /// Both checks must pass: a connection object has to exist and MainView has to report
        /// itself connected.
        /// </summary>
        private void goNextWaypointDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }

            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }

            // The prompt shows the range 1 to WaypointCount, the connection's NextWaypoint is the
            // default, and 1 and 65000 are passed to the dialog as its limits.
            using (ValueInputDialog dialog = new ValueInputDialog(
                        String.Format("{0}(1-{1})", "Enter waypoint ID to continue", MainView.Mission.WaypointCount),
                        String.Format("{0}", MainView.MavConnection.CurrentState.NextWaypoint.ToString()),
                        1,
                        65000,
                        true,
                        false, "Confirm", "Cancel"))
            {
                if (dialog.Result == DialogResult.OK)
                {
                    // The one-based entry becomes a zero-based index. Entering 4 selects and sends
                    // 3.
                    int dialogValue = int.Parse(dialog.Value) - 1;

                    MainView.Mission.SelectedWaypoint = dialogValue;

                    // The waypoint command runs off the UI thread, and a failure posts a GCS
                    // message and a log warning.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            MainView.MavConnection.setWPCurrent(dialogValue);
                        }
                        catch (Exception ex)
                        {
                            Translate.MessageColorManager.AddMessage("Switch waypoint command failed", "GCS", "", "DockMessages");
                            MainView.log.Warning("DockMap:Switch waypoint command failed", ex);
                        }
                    });
                }
            }
        }

        private void SetCameraPointDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }

            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }


            // The coordinate fields start at the point where the mouse was last pressed on the
            // map.
            using (CoordinateInputDialog dialog = new CoordinateInputDialog("Enter Camera Point coordinates", "InFlight Camera Point", MapHelper.MouseDownStart.Lat, MapHelper.MouseDownStart.Lng))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var name = "InflightPOI" + dialog.PointName;

                    // Name and coordinates are copied to locals before the task starts, because
                    // the dialog is disposed when the using block ends.
                    double lat = dialog.Latitude, lon = dialog.Longitude;
                    MainView.Mission.SelectedWaypoint = 5;
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // The camera point goes through AddWPToMap on a background task as a
                            // DO_SET_CAM_TRIGG_DIST item. Any exception is reported to the message
                            // dock and the log.
                            AddWPToMap(lat, lon, 0, GdPlannerTools.DO_SET_CAM_TRIGG_DIST, null, null, null, null, name);
                        }
                        catch (Exception ex)
                        {
                            Translate.MessageColorManager.AddMessage("Set CameraPointOnMission command failed", "GCS", "", "DockMessages");
                            MainView.log.Warning("DockMap:Set CameraPointOnMission command failed", ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// After the same two connection checks, the camera POI list for the current mission opens
        /// modally, owned by this form.
        /// </summary>
        private void ShowCameraPOIListDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }

            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.Ok);
                return;
            }

            torsaFen.MissionStorage.Mission mission = MainView.Mission;

            using (CameraPOIList dialog = new CameraPOIList("CameraPOI list", mission))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Chooses the map's context menu. An armed vehicle gets the action menu. With waypoints
        /// and no active tool the planning menu is used, and its selection items are enabled to
        /// match the selection. Otherwise the map has no menu.
        /// </summary>
        private void toggleContextMenu()
        {
            if (MainView.MavConnection != null && MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                MainMap.ContextMenuStrip = MapActionsMenu;
            }
            else if (MainView.Mission.WaypointCount > 0 && _toolsMode == DockWaypointManager.ToolsMode.Off)
            {
                // The result is negative when SelectedPoint does not map to a mission item, and
                // then the selection-dependent items are disabled.
                int index = MainView.Mission.GetWaypointIndexByTag(MapHelper.SelectedPoint);

                MainMap.ContextMenuStrip = MapPlanningToolsMenu;

                if (index >= 0)
                {
                    // A selected non-navigation item gets a new one-item delete menu on each call,
                    // in place of the planning menu.
                    if (!Common.isNavigationCommand(MainView.Mission.GetWaypoint(index).Waypoint))
                    {
                        DarkContextMenu markerMenu = new DarkContextMenu();

                        markerMenu.Opening += this.skipMapMenuOnGnss;

                        ToolStripMenuItem deleteItem = new ToolStripMenuItem();
                        deleteItem.Text = "Delete waypoint";
                        deleteItem.Click += this.deleteSelectedWaypointToolStripMenuItem_Click;

                        markerMenu.Items.AddRange(new ToolStripItem[] { deleteItem });

                        MainMap.ContextMenuStrip = markerMenu;
                    }
                        
                    // The planning menu items are enabled even when the delete-only menu was
                    // assigned. Each named item has to exist at the top level, because First
                    // throws on an empty result.
                    MapPlanningToolsMenu.Items.Find("deleteSelectedWaypointToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertSpecialActionWaypoint", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("setAltitudeOverTerrainToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertWaypointBeforeToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertWaypointAfterToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertPTCAfterToolStripMenuItem", false).First().Enabled = true;
                }
                else
                {
                    MapPlanningToolsMenu.Items.Find("deleteSelectedWaypointToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertSpecialActionWaypoint", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("setAltitudeOverTerrainToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertWaypointBeforeToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertWaypointAfterToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertPTCAfterToolStripMenuItem", false).First().Enabled = false;
                }   
            }
            else
            {
                // Neither condition holds, so the map shows no context menu.
                MainMap.ContextMenuStrip = null;
            }
        }

        /// <summary>
        /// Clears the map's context menu, whichever one was assigned.
        /// </summary>
        private void disableContextMenu()
        {
            MainMap.ContextMenuStrip = null;
        }
    }
}
