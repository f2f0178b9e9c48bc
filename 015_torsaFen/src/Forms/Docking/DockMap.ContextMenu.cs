/*
 * Implements the map's context-menu actions on the mission and the refine-position workflow for
 * the connected vehicle. Waypoint handlers read the selection from MapHelper and MainView.Mission,
 * insert or change entries through the mission's methods, then reset the map selection. A refine
 * starts from a map click, which refineUavGPSPosition arms with one-shot mouse and Esc handlers,
 * or from the GNSS marker's menu. Both paths work out a terrain altitude, call SendRefinePosition,
 * and once the vehicle accepts may follow with a set-home command. SendRefinePosition builds its
 * message inside a delegate, so the time fields are computed when that delegate runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Forms;
using torsaFen.SeldaTra;
using torsaFen.ElbeLor.GMapMarkers;
using torsaFen.IxvaRex;
using GMap.NET;
using MavLinkNet;
using Translate;

namespace torsaFen.Forms.Docking
{
   public partial class DockMap : DarkUI.Docking.DarkDocument
   {
      // Command id of the refine position command
      private const MavCmd RefinePositionCommand = (MavCmd) 43003;

      /// <summary>
      /// Rewrites the selected waypoint's altitude so the point sits wp.alt above the terrain under
      /// it, expressed relative to home. Example: terrain 520 m AMSL, home 500 m and wp.alt 100
      /// give 520 - 500 + 100 = 120.
      /// </summary>
      private void setAltitudeOverTerrainToolStripMenuItem_Click(object sender, EventArgs e)
      {
         try
         {
            // The waypoint is read by SelectedPoint used as a position, but the change is written
            // at the index that GetWaypointIndexByTag finds for the same value.
            var grwp = MainView.Mission.GetWaypoint((ushort) MapHelper.SelectedPoint);
            Utilities.Locationwp wp = grwp.Waypoint;
            // Negative altitudes are left unchanged.
            if (wp.alt < 0)
               return;
            // Takeoff and landing commands keep their altitude.
            if (wp.id == (ushort) MavCmd.NavVtolLand ||
                wp.id == (ushort) MavCmd.NavVtolTakeoff ||
                wp.id == (ushort) MavCmd.NavTakeoff ||
                wp.id == (ushort) MavCmd.NavLand)
               return;
            // AMSL of the surface from own elevation sources
            TerrainHeight terrain = Terrain.At(wp.lat, wp.lng);
            // The result mixes terrain and home altitudes, so both must come from a known source.
            if (terrain.Source != TerrainSource.Known ||
                MainView.Mission.HomeAltitudeSource == TerrainSource.Unknown)
            {
               MessageColorManager.AddMessage(
                  "Altitude over terrain not set: terrain data missing here",
                  "GCS",
                  "Warning", "DockMessages", false);
               return;
            }
            float alt = (float) (terrain.Amsl - MainView.Mission.HomePosition.alt +
                                 wp.alt);
            int index = MainView.Mission.GetWaypointIndexByTag(MapHelper.SelectedPoint);
            MainView.Mission.ModifyAltitude((ushort) index, alt, false);
            // Clears the selection so the next menu action does not reuse this point.
            MapHelper.SelectedPointReset();
         }
         catch
         {
         }
      }


      private void insertWaypointBeforeToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // Index 0 is home and nothing may go before it; selecting index 1 still inserts between
         // home and that waypoint.
         if ((MainView.Mission.SelectedWaypoint - 1) < 0) //Current Waypoing 0 reprecent home waypoint
         {
            return;
         }
         try
         {
            MainView.Mission.InsertWaypointBefore();
            MapHelper.CurrentRectMarker = null;
            MapHelper.SelectedPointReset();
         }
         catch
         {
         }
      }

      private void insertWaypointAfterToolStripMenuItem_Click(object sender, EventArgs e)
      {
         // The last waypoint cannot take an insert-after; with 5 waypoints, index 4 returns here.
         if ((MainView.Mission.SelectedWaypoint + 1) >= MainView.Mission.WaypointCount)
         {
            return;
         }
         try
         {
            MainView.Mission.InsertWaypointAfter();
            MapHelper.CurrentRectMarker = null;
            MapHelper.SelectedPointReset();
         }
         catch
         {
         }
      }

      /// <summary>
      /// Inserts a waypoint after the selection and turns it into a region-of-interest command
      /// aimed at the ground at that spot.
      /// </summary>
      private void insertPTCAfterToolStripMenuItem_Click(object sender, EventArgs e)
      {
         if ((MainView.Mission.SelectedWaypoint + 1) >= MainView.Mission.WaypointCount)
         {
            return;
         }
         try
         {
            int index = MainView.Mission.InsertWaypointAfter();
            MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoSetRoiLocation);
            TerrainHeight terrain =
               Terrain.At(MainView.Mission.GetWaypoint(index).Waypoint.lat,
                  MainView.Mission.GetWaypoint(index).Waypoint.lng);
            // Unknown terrain gives an altitude of 0.
            float altitude = terrain.IsKnown ? (float) terrain.Amsl : 0;
            MainView.Mission.ModifyAltitude(index, altitude, true);
            MapHelper.CurrentRectMarker = null;
            MapHelper.SelectedPointReset();
         }
         catch
         {
         }
      }

      /// <summary>
      /// One handler serves several special-command menu items, and the sender's Name picks the
      /// command. do_LandStart is inserted before the selection and all others after it.
      /// </summary>
      private void addSpecialCommand_Click(object sender, EventArgs e)
      {
         // This guard also applies to do_LandStart, even though that item inserts before the
         // selection.
         if ((MainView.Mission.SelectedWaypoint + 1) >= MainView.Mission.WaypointCount)
         {
            return;
         }
         ToolStripMenuItem senderItem = sender as ToolStripMenuItem;
         try
         {
            int index = 0;
            if (senderItem.Name == "do_LandStart")
            {
               index = MainView.Mission.InsertWaypointBefore();
            }
            else
            {
               index = MainView.Mission.InsertWaypointAfter();
            }
            switch (senderItem.Name)
            {
               case "do_TransitionToPlane":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoVtolTransition);
                  // Param1 gives the target VTOL state, fixed-wing here and multicopter in the
                  // next case.
                  MainView.Mission.ModifyParams(index, (float) MavVtolState.Fw, 0, 0, 0);
                  break;
               case "do_TransitionToCopter":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoVtolTransition);
                  MainView.Mission.ModifyParams(index, (float) MavVtolState.Mc, 0, 0, 0);
                  break;
               case "do_ChangeSpeed":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoChangeSpeed);
                  // Param2 carries the new speed, 18.
                  MainView.Mission.ModifyParams(index, 0, 18, 0, 0);
                  break;
               case "do_LandStart":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoLandStart);
                  break;
               case "do_Trigger":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoDigicamControl);
                  MainView.Mission.ModifyParams(index, 0, 0, 0, 1);
                  break;
               case "do_JumpToWp":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.DoJump);
                  // Jumps to mission item 1, repeated once.
                  MainView.Mission.ModifyParams(index, 1, 1, 0, 0);
                  break;
               case "do_Delay":
                  MainView.Mission.ModifyCommand(index, (ushort) MavCmd.NavDelay);
                  // Param1 is a 30 second delay.
                  MainView.Mission.ModifyParams(index, 30, 0, 0, 0);
                  break;
               default:
                  // A name with no matching case deletes the entry that was just inserted, leaving
                  // the mission as it was.
                  MainView.Mission.DeleteWaypoint(index, false);
                  break;
            }
            MapHelper.SelectedPointReset();
         }
         catch (Exception ex)
         {
         }
      }


      /// <summary>
      /// Arms a one-shot pick mode in which nothing is sent until the next click on the map.
      /// </summary>
      public void refineUavGPSPosition(object sender, EventArgs e)
      {
         if (MainView.MavConnection == null)
         {
            DarkMessageBox.ShowError(
               "Please connect to UAV.",
               "UAV is not connected", DarkDialogButton.OkCancel);
            return;
         }

         // The refine goes out on the next left click on the map
         MainView._dockMap.MainMap.Cursor = Cursors.Cross;
         // Each handler removes both subscriptions, so whichever fires first ends the mode.
         MainView._dockMap.MainMap.MouseDown += RefineMouseDown;
         MainView.GetInstance().KeyDown += RefineKeyDown;
      }

      private void RefineKeyDown(object sender, KeyEventArgs e)
      {
         // Esc leaves the mode without sending a refine, so the cursor cannot stay
         // an unrequested cross forever.
         if (e.KeyCode == Keys.Escape)
         {
            MainView._dockMap.MainMap.MouseDown -= RefineMouseDown;
            MainView.GetInstance().KeyDown -= RefineKeyDown;
            MainView._dockMap.MainMap.Cursor = Cursors.Arrow;
         }
      }

      private void RefineMouseDown(object sender, MouseEventArgs e)
      {
         // The mode ends on any mouse button, but only a left click goes on to send a refine.
         MainView._dockMap.MainMap.MouseDown -= RefineMouseDown;
         MainView.GetInstance().KeyDown -= RefineKeyDown;
         MainView._dockMap.MainMap.Cursor = Cursors.Arrow;

         if (e.Button != MouseButtons.Left)
         {
            return;
         }

         // Turns the clicked pixel into map coordinates.
         PointLatLng location =
            MainView._dockMap.MapHelper.MapControl.FromLocalToLatLng(e.X, e.Y);

         // The connection is checked again because it may have dropped between arming and the
         // click.
         if (MainView.MavConnection == null)
         {
            return;
         }

         MAVCurrentState cs = MainView.MavConnection.CurrentState;
         if (cs.HasVehiclePosition)
         {
            // The reported offset is rounded to whole metres, so 12.6 m shows as "13 m".
            double distance =
               new Utilities.PointLatLngAlt(cs.VehiclePosition).GetDistance(
                  (Utilities.PointLatLngAlt) location);
            MessageColorManager.AddMessage(
               string.Format("Refine Position by: {0:F0} m sent", distance),
               "GCS", "", "DockMessages", false);
         }
         else
         {
            MessageColorManager.AddMessage("Refine Position sent (the UAV had no position)",
               "GCS", "", "DockMessages", false);
         }

         double altitude = refineAltitude(location);
         // A map click carries no accuracy, so NaN is sent. The home update runs only from the
         // acceptance callback.
         SendRefinePosition(location.Lat, location.Lng, altitude, float.NaN,
            () => setHomeAfterGroundRefine(location.Lat, location.Lng,
               homeAltitudeAfterRefine(altitude)));
      }

      // Terrain altitude at the refined spot, NaN when the vehicle is not on the ground
      // or the terrain there is not known
      private static double refineAltitude(PointLatLng location)
      {
         // Example: landed with known terrain of 412.3 m gives 412.3; armed and in the air gives
         // NaN.
         bool landed = vehicleOnGround(MainView.MavConnection.CurrentState);
         TerrainHeight terrain = Terrain.At(location.Lat, location.Lng);
         return landed && terrain.Source == TerrainSource.Known
                ? terrain.Amsl
                : double.NaN;
      }

      // Home altitude after a refine: the terrain altitude sent with the refine, else
      // the vehicle's own altitude while it is on the ground
      private static double homeAltitudeAfterRefine(double refineAltitude)
      {
         // The terrain altitude takes precedence over the vehicle's own altitude.
         if (!double.IsNaN(refineAltitude))
         {
            return refineAltitude;
         }
         MAVCurrentState cs = MainView.MavConnection.CurrentState;
         return vehicleOnGround(cs) ? cs.VehicleAltitudeASL : double.NaN;
      }

      // Vehicle landed or disarmed
      private static bool vehicleOnGround(MAVCurrentState cs)
      {
         // A disarmed vehicle counts as on the ground whatever LandedState reports.
         return cs.ExtendedSysState.LandedState ==
                MavLandedState.OnGround ||
                !cs.IsVehicleArmed;
      }

      // Sets the home position at the refined spot when the vehicle has no home yet
      // or its GNSS is switched off
      private void setHomeAfterGroundRefine(double lat, double lng, double altitudeAmsl)
      {
         MAVConnection mav = MainView.MavConnection;
         // NaN means neither terrain nor vehicle altitude was available, so no home is set.
         if (mav == null || double.IsNaN(altitudeAmsl))
         {
            return;
         }
         // An existing home stays unless GNSS is switched off.
         bool applies = !mav.CurrentState.HasHomePosition
                       || mav.Gnss.Switch == GnssStatus.SwitchState.Off;
         if (!applies)
         {
            return;
         }
         // The delegate captures mav, lat, lng and altitudeAmsl for DoCommandMessage. Params 2 to
         // 4 are NaN, and 5 to 7 carry the location.
         Func<UasMessage> buildMessage = () => new UasCommandLong
         {
            TargetSystem = mav.SystemId,
            TargetComponent = mav.ComponentId,
            Command = MavCmd.DoSetHome,
            Param1 = 0, // set the home by given location, not by the vehicle position
            Param2 = float.NaN,
            Param3 = float.NaN,
            Param4 = float.NaN,
            Param5 = (float) lat,
            Param6 = (float) lng,
            Param7 = (float) altitudeAmsl
         };
         mav.DoCommandMessage(MavCmd.DoSetHome, buildMessage, 3, false,
            result =>
            {
               // Only Accepted counts as success; any other result is shown by name as a warning.
               if (result == MavResult.Accepted)
               {
                  MessageColorManager.AddMessage(
                     "Home position set at the refined position",
                     "GCS", "", "DockMessages", false);
               }
               else
               {
                  MessageColorManager.AddMessage(
                     $"Home position not set: {result}",
                     "GCS",
                     "Warning", "DockMessages", false);
               }
            });
      }


      // Parked state: landed or disarmed, position announced, GNSS off and mission invalid
      private static bool manualTakeoffOnly(MAVConnection connection)
      {
         MAVCurrentState cs = connection.CurrentState;
         bool gnssOff = connection.Gnss.Switch == GnssStatus.SwitchState.Off;
         bool position = cs.HasVehiclePosition;
         // Automation counts as available only while UavPosition is Valid, the same test the start
         // button uses.
         bool automation =
            connection.UavPosition.Uav == UavPositionStatus.UavState.Valid;
         return vehicleOnGround(cs) && gnssOff && position && !automation;
      }

      // The start button is enabled only while the UAV position is valid
      private void updateMissionStartButton()
      {
         // While disconnected or hidden, the button keeps its last state.
         if (MainView.MavConnection == null || !BTN_StartAutoMission.Visible)
         {
            return;
         }
         bool available =
            MainView.MavConnection.UavPosition.Uav == UavPositionStatus.UavState.Valid;
         // Enabled is written only when it changes.
         if (BTN_StartAutoMission.Enabled != available)
         {
            BTN_StartAutoMission.Enabled = available;
         }
      }


      private void skipMapMenuOnGnss(object sender, CancelEventArgs e)
      {
         // Cancels the map's own menu while gnssMenuClick holds a value.
         if (gnssMenuClick.HasValue)
         {
            e.Cancel = true;
         }
      }

      private bool isGnssMarkerHit(MouseEventArgs e)
      {
         // Each GNSS marker is projected to screen pixels and the click offset from it is passed
         // to IsHit; the first hit returns true.
         foreach (GMapMarkerGnss marker in MapHelper.planeoverlay.Markers.OfType<GMapMarkerGnss>())
         {
            GPoint globePosition = MainMap.FromLatLngToLocal(marker.Position);
            if (GMapMarkerGnss.IsHit(e.X - globePosition.X, e.Y - globePosition.Y))
            {
               return true;
            }
         }
         return false;
      }

      private DarkContextMenu gnssMarkerMenu()
      {
         double accuracy = MainView.MavConnection.UavPosition.GnssAccuracy;
         // Accuracy label: NaN gives no label, 3.456 gives " (±3.5 m)" and 12.7 gives " (±13 m)".
         string accuracyText = double.IsNaN(accuracy)
            ? ""
            : accuracy < 10 ? string.Format(" (±{0:F1} m)", accuracy) : string.Format(" (±{0:F0} m)", accuracy);
         ToolStripMenuItem refine = new ToolStripMenuItem("Refine UAV position to the GNSS position" + accuracyText);
         // The refine reads the GNSS state when clicked, not when the menu was built.
         refine.Click += (sender, e) => refineToGnssPosition();
         return new DarkContextMenu {Items = {refine}};
      }

      private void refineToGnssPosition()
      {
         MAVConnection connection = MainView.MavConnection;
         if (connection == null)
         {
            return;
         }
         UavPositionStatus uavPosition = connection.UavPosition;
         // Refresh so that only a still valid fix is sent
         uavPosition.Refresh();
         // No refine is sent unless the refreshed status still has a GNSS fix.
         if (!uavPosition.HasGnss)
         {
            MessageColorManager.AddMessage(
               "Refine not sent: the GNSS receiver has no position any more",
               "GCS",
               "Warning", "DockMessages", false);
            return;
         }
         Utilities.PointLatLngAlt point = uavPosition.GnssLocation;
         // The refine goes to the GNSS fix itself, with its accuracy. Its altitude follows the
         // same landed and known-terrain rule as a map click.
         double altitude = refineAltitude((PointLatLng) point);
         MessageColorManager.AddMessage("Refine Position to the GNSS position sent",
            "GCS", "", "DockMessages", false);
         SendRefinePosition(point.Lat, point.Lng, altitude,
            (float) uavPosition.GnssAccuracy,
            () => setHomeAfterGroundRefine(point.Lat, point.Lng,
               homeAltitudeAfterRefine(altitude)));
      }

      /// <summary>
      /// Sends the refined position to the vehicle, as a command or, when the
      /// MAV_REFINE_POS parameter is set, as a memory vector; onAccepted runs when the
      /// vehicle accepts it
      /// </summary>
      public void SendRefinePosition(double lat, double lng, double altitudeAmsl = double.NaN,
         float accuracy = float.NaN, Action onAccepted = null)
      {
         // Without a connection nothing is sent and onAccepted never runs.
         MAVConnection connection = MainView.MavConnection;
         if (connection == null)
         {
            return;
         }
         // Captured once per request; processingTime measures from here to the moment the message
         // is built.
         DateTime observedAt = DateTime.UtcNow;
         // Degrees scaled by 1e7 and rounded, e.g. 47.1234567 gives 471234567. Even ±180 degrees
         // gives 1.8e9, which fits in an int.
         int latE7 = (int) Math.Round(lat * 1e7);
         int lngE7 = (int) Math.Round(lng * 1e7);
         // NaN stays NaN after the cast, so an unknown altitude is sent as NaN.
         float altitude = (float) altitudeAmsl;
         // A missing MAV_REFINE_POS parameter or a value of 0 selects the command path.
         bool viaMemoryVect = connection.ParamList.ContainsKey("MAV_REFINE_POS")
                              && connection.ParamList["MAV_REFINE_POS"].Value != 0;

         Func<UasMessage> buildMessage = () =>
         {
            DateTime now = DateTime.UtcNow;
            // Seconds since UTC midnight, wrapped by RefineTransmissionTimeWrapS; at 13:00:05 the
            // value before wrapping is 46805.
            float transmissionTime =
               (float) (now.TimeOfDay.TotalSeconds % RefineTransmissionTimeWrapS);
            float processingTime = (float) (now - observedAt).TotalSeconds;

            if (viaMemoryVect)
            {
               // refine position payload: transmission time, processing time, accuracy,
               // latitude and longitude in E7, amsl altitude
               return buildRefineMemoryVect(transmissionTime, processingTime, accuracy, latE7,
                  lngE7, altitude);
            }

            // A COMMAND_INT in the Global frame carries latitude and longitude as integer X and Y,
            // and altitude as Z.
            return new UasCommandInt
            {
               TargetSystem = connection.SystemId,
               TargetComponent = connection.ComponentId,
               Frame = MavFrame.Global,
               Command = RefinePositionCommand,
               Param1 = transmissionTime,
               Param2 = processingTime,
               Param3 = accuracy,
               Param4 = float.NaN,
               X = latE7,
               Y = lngE7,
               Z = altitude
            };
         };

         connection.DoCommandMessage(
            RefinePositionCommand,
            buildMessage,
            3,
            false,
            result =>
            {
               if (result == MavResult.Accepted)
               {
                  MessageColorManager.AddMessage("Refine position accepted",
                     "GCS", "", "DockMessages", false);
                  // onAccepted runs only after an Accepted result, and only if one was given.
                  onAccepted?.Invoke();
               }
               else
               {
                  MessageColorManager.AddMessage(
                     $"Refine position not applied: {result}",
                     "GCS",
                     "Warning", "DockMessages", false);
               }
            });
      }

      // Refine position payload: three floats, two 32-bit ints and a float,
      // little-endian in 32 bytes
      private static UasMemoryVect buildRefineMemoryVect(
         float transmissionTime, float processingTime, float accuracy, int latE7, int lngE7,
         float altitudeAmsl)
      {
         // Six 4-byte fields fill 24 bytes; the last 8 bytes of the buffer stay zero. BinaryWriter
         // always writes little-endian.
         byte[] data = new byte[32];
         using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
         using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
         {
            writer.Write(transmissionTime);
            writer.Write(processingTime);
            writer.Write(accuracy);
            writer.Write(latE7);
            writer.Write(lngE7);
            writer.Write(altitudeAmsl);
         }
         // Each byte is reinterpreted as sbyte with its bits kept, so 200 becomes -56.
         return new UasMemoryVect
         {
            Address = RefineMemoryVectAddress,
            Ver = 2,
            Type = RefineMemoryVectType,
            Value = Array.ConvertAll(data, b => (sbyte) b)
         };
      }

      /// <summary>
      /// Releases the designer components before the base class disposes itself.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
   }
}
