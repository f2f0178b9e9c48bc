/*
 * Handles the map dock's flight controls: sending the vehicle to a point as a loiter, orbit or
 * figure 8, editing altitude, radius, yaw and airspeed from quick boxes, switching flight modes
 * from quick buttons, zooming, and waypoint actions from the context menu. Most altitude, radius
 * and yaw edits end in GoToLocationAction, which runs its checks and confirmation dialogs on the
 * UI thread and only then sends the MAVLink command on a background task. That task writes the new
 * target back into MainView.MavConnection.CurrentState and updates the boxes through BeginInvoke.
 * Which controls are visible follows the armed state and flight mode, and the last applied mode is
 * cached in _flightModeQuickControls.
 */
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.Maps;
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using Translate;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        #region Управление вертолётом

        /// <summary>
        /// Checks, confirms and sends a guided target; a NaN figure8Yaw means a plain loiter, any
        /// number means a figure 8 with that heading in degrees. NaN newAglAlt keeps the vehicle's
        /// current height above ground, and newRadius 0 takes a radius from the current position
        /// target. Each failed check posts a message or asks the user and returns before anything
        /// is sent. The command itself runs on a worker thread, so the method returns before the
        /// vehicle answers.
        /// </summary>
        public void GoToLocationAction(PointLatLng targetPosition, bool askRadius = false, float newAglAlt = float.NaN,
            float figure8Yaw = float.NaN, float newRadius = 0)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            var newLocationLat = targetPosition.Lat;
            var newLocationLng = targetPosition.Lng;
            // A latitude or longitude of exactly 0 is treated as "no position known", so points on
            // the equator or the prime meridian are refused as well.
            if (newLocationLat == 0.0 || newLocationLng == 0.0)
            {
                MessageColorManager.AddMessage("Unable to go to location, vehicle loiter location is unknown.",
                    "GCS", "Warning");
                return;
            }

            // A target change is refused during either VTOL transition, and a figure 8 is only
            // allowed once the vehicle is in fixed-wing flight.
            var vtol = MainView.MavConnection.CurrentState.VehicleVTOL_Status;
            bool transition = vtol == MavVtolState.TransitionToFw ||
                              vtol == MavVtolState.TransitionToMc;
            bool isFigure8 = !float.IsNaN(figure8Yaw);

            if (transition)
            {
                MessageColorManager.AddMessage((isFigure8 ? "Unable to fly figure 8" : "Unable to go to location") + ": vehicle is in transition",
                    "GCS", "Warning");
                return;
            }

            if (isFigure8 && vtol != MavVtolState.Fw)
            {
                MessageColorManager.AddMessage("Figure 8 is only possible in fixed wing flight",
                    "GCS", "Warning");
                return;
            }
            // With no radius given, falls back to the YawRate field of the last position target,
            // as long as that field holds a number.
            if (newRadius == 0 && !double.IsNaN(MainView.MavConnection.CurrentState.PositionTargetGlobalInt.YawRate))
            {
                newRadius = MainView.MavConnection.CurrentState.PositionTargetGlobalInt.YawRate;
            }

            // Terrain height at the target; the AGL request is turned into the AMSL altitude that
            // is sent.
            var target = Terrain.At(newLocationLat, newLocationLng);

            if (float.IsNaN(newAglAlt))
                newAglAlt = (float) MainView.MavConnection.CurrentState.VehicleAltitudeAGL;

            float groundCorrection = (float) MainView.MavConnection.CurrentState.GroundCorrectionAt(
                newLocationLat, newLocationLng);
            float newAmslAlt;
            // Worked case: terrain 300 m AMSL, requested 80 m AGL and ground correction 5 m give
            // 385 m AMSL. Requests at or below Default.AglAltitude are raised to that value first.
            if (target.IsKnown && !float.IsNaN(newAglAlt))
            {
                newAglAlt = newAglAlt <= Default.AglAltitude ? Default.AglAltitude : newAglAlt;
                newAmslAlt = (float) target.Amsl + newAglAlt + groundCorrection;
                if (target.IsEstimate)
                    MessageColorManager.AddMessage(
                        "Terrain data missing: the altitude above ground is taken from the take-off height",
                        "GCS", "Warning");
            }
            else
            {
                // With no usable terrain or AGL value, the vehicle's present AMSL altitude is sent
                // unchanged, so the target is level with where it flies now.
                newAmslAlt = (float) MainView.MavConnection.CurrentState.VehicleAltitudeASL;
                MessageColorManager.AddMessage(
                    "No terrain data and no take-off height: the UAV keeps its present altitude",
                    "GCS", "Warning");
            }

            //Проверка дистанции
            var targetDistance = getDistance(
                (PointLatLngAlt) MainView.MavConnection.CurrentState.VehiclePosition,
                new PointLatLngAlt(newLocationLat, newLocationLng, 0));
            // Only the horizontal distance counts, because the target point is built with altitude
            // 0; beyond maxGotoHereDistance the user must confirm.
            if (targetDistance > maxGotoHereDistance)
            {
                var confirmationDialog = new ConfirmationDialog("GO TO LOCATION",
                    "Target location is too far. Proceed?", "Yes", "No");
                if (confirmationDialog.Result == DialogResult.Abort)
                    return;
            }

            //show TextBox for acquiring a new loiter radius value
            if (askRadius && MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.Fw)
            {
                // The dialog works in display units, bounded by ±999 autopilot units converted for
                // display; a negative entry is allowed and keeps its sign after the minimum-radius
                // rule below.
                var inputRadius = new ValueInputDialog("Enter loiter radius (" +
                                                       MainView.UnitsConverter.GetDistanceUnits + "):",
                    MainView.UnitsConverter.DistanceToDisplayUnits((int) newRadius).ToString(),
                    (float) MainView.UnitsConverter.DistanceToDisplayUnits(-999),
                    (float) MainView.UnitsConverter.DistanceToDisplayUnits(999), true, true, "Confirm", "Cancel");
                if (inputRadius.Result == DialogResult.OK)
                {
                    // A comma decimal separator is turned into a dot so the invariant-culture
                    // parse accepts input like "12,5".
                    if (inputRadius.Value.Contains(","))
                        inputRadius.Value = inputRadius.Value.Replace(",", ".");
                    // On Cancel this line is skipped and the earlier newRadius stays in effect.
                    newRadius = (float) MainView.UnitsConverter.DistanceToApUnits(
                        float.Parse(inputRadius.Value, CultureInfo.InvariantCulture));
                }
            }

            float newLocationYaw;
            var minRadius = Math.Abs(Default.LoiterRadius);
            // For a figure 8 the degrees are converted into the yaw form the connected protocol
            // version expects, and the radius floor becomes Default.Figure8Radius in place of the
            // loiter default.
            if (!double.IsNaN(figure8Yaw))
            {
                newLocationYaw = (float) MathHelper.Deg2Yaw(figure8Yaw, MainView.MavConnection.CurrentState.isV1_11);
                minRadius = Default.Figure8Radius;
            }
            else
            {
                newLocationYaw = float.NaN;
            }

            // Raises a too-small radius to the floor and keeps its sign: with a floor of 50, -30
            // becomes -50, and 0 becomes 50 because Math.Sign(0) is 0.
            if (Math.Abs(newRadius) < minRadius)
            {
                newRadius = Math.Sign(newRadius) != 0 ? Math.Sign(newRadius) * minRadius : minRadius;
            }

            //Проверка высоты
            if (checkTerrainCollision(MainView.MavConnection.CurrentState.VehiclePositionOnTerrain,
                    new PointLatLngAlt(newLocationLat, newLocationLng, 0), 50) ||
                checkTerrainRadiusCollision(new PointLatLngAlt(newLocationLat, newLocationLng, newAmslAlt - groundCorrection),
                    (int) newRadius, 50))
            {
                // Only in fixed-wing flight does a terrain hit ask for confirmation; in any other
                // VTOL state the command goes on without a prompt.
                if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.Fw)
                {
                    //show messagebox for confirmation of changing alt
                    var confirmationDialog = new ConfirmationDialog("WARNING!", "Dangerous altitude! Proceed anyway?",
                        "Yes", "No");
                    if (confirmationDialog.Result == DialogResult.Abort)
                        return;
                }
            }

            // проверка границ полётной зоны и геозон
            string zoneName;
            // The fence check sees the full AMSL target; zoneName comes back with the zone text
            // that the messages and dialogs below show.
            FenceCheckResult zoneResult = FenceCheck.CheckTarget(
                MainView.MavConnection.CurrentState.VehiclePosition,
                new PointLatLngAlt(newLocationLat, newLocationLng, newAmslAlt), out zoneName);
            // Blocked targets are refused outright, while the two softer results below each need
            // an explicit Yes.
            if (zoneResult == FenceCheckResult.Blocked)
            {
                MessageColorManager.AddMessage("Unable to go to location: " + zoneName, "GCS", "Warning");
                return;
            }

            if (zoneResult == FenceCheckResult.ConfirmationRequired)
            {
                var zDialog = new ConfirmationDialog("GEOGRAPHICAL ZONE",
                    "The " + zoneName + ".\nProceed anyway?", "Yes", "No");
                if (zDialog.Result != DialogResult.Yes)
                    return;
            }

            if (zoneResult == FenceCheckResult.FenceNotEnforced)
            {
                var fDialog = new ConfirmationDialog("GEOFENCE", "The " + zoneName + ".\nProceed anyway?",
                    "Yes", "No");
                if (fDialog.Result != DialogResult.Yes)
                    return;
            }

            // Everything from here on runs off the UI thread so the command round trip does not
            // freeze the form; every exception is caught and turned into a log message.
            Task.Run(() =>
            {
                bool success = false;
                try
                {
                    string commandName = float.IsNaN(figure8Yaw) ? "Loiter" : "Figure 8";
                    // The collector is passed as the reply callback of each DoCommand, and the
                    // command name lets the result message say which kind of command it belongs
                    // to.
                    Action<MavResult> collector = result => onLoiterCommandResult(commandName, result);
                    // Called before the command is sent, with the same centre, radius and name as
                    // the command.
                    beginLoiterConfirmation(newLocationLat, newLocationLng, newRadius, commandName);

                    // Newer protocol versions use a single DoReposition for loiter and figure 8
                    // with the radius and yaw in parameters 3 and 4. In MAVLink, a speed of -1
                    // keeps the default and flag 1 asks the vehicle to switch into guided mode.
                    if (MainView.MavConnection.CurrentState.isV1_11)
                    {
                        success = MainView.MavConnection.DoCommand(MavCmd.DoReposition, -1, 1,
                            newRadius, newLocationYaw, (float)newLocationLat, (float)newLocationLng, newAmslAlt,
                            (int)MavFrame.GlobalRelativeAlt, collector, true);
                    }
                    else if (float.IsNaN(figure8Yaw))
                    {
                        // On older versions a plain loiter is sent as DoOrbit with the radius as
                        // its first parameter.
                        success = MainView.MavConnection.DoCommand(MavCmd.DoOrbit, newRadius, 0, 0, 0,
                            (float)newLocationLat, (float)newLocationLng, newAmslAlt,
                            (int)MavFrame.GlobalRelativeAlt, collector, true);
                    }
                    else
                    {
                        // On older versions a figure 8 is sent as DoFigureEight with the radius, a
                        // fixed 60 and the converted yaw.
                        success = MainView.MavConnection.DoCommand(MavCmd.DoFigureEight, newRadius, 60, float.NaN, newLocationYaw,
                            (float)newLocationLat, (float)newLocationLng, newAmslAlt,
                            (int)MavFrame.GlobalRelativeAlt, collector, true);
                    }

                    if (success)
                    {
                        // Saves the accepted target in the shared state; the quick buttons later
                        // read it back through the GuidedPosition values.
                        MainView.MavConnection.CurrentState.SetTargetGlobalInt(newLocationLat, newLocationLng,
                            newAmslAlt, newRadius, newLocationYaw);
                        // Marks guided mode as set and records the time it was set.
                        MainView.isGuidedModeSet = true;
                        MainView.isGuidedModeSetTime = DateTime.Now;

                        try
                        {
                            // The boxes are WinForms controls, so they are updated through
                            // BeginInvoke from this worker thread. The surrounding catch swallows
                            // errors from BeginInvoke, for example when the form has no handle.
                            BeginInvoke((MethodInvoker) delegate
                            {
                                if (double.IsNaN(figure8Yaw))
                                {
                                    // After a plain loiter the yaw box shows "NaN", which
                                    // BTN_ChangeLoiterYaw_Click parses back to NaN and so keeps
                                    // plain loiter.
                                    ITB_ChangeLoiterYaw.Value = "NaN";
                                    ITB_ChangeLoiterYaw.resetImageBlack = Properties.Resources.infinity_black_23;
                                    ITB_ChangeLoiterYaw.resetImageWhite = Properties.Resources.infinity_white_23;
                                }
                                else
                                {
                                    // After a figure 8 the box shows the whole-degree heading, and
                                    // the reset icons are swapped.
                                    ITB_ChangeLoiterYaw.Value = ((int)figure8Yaw).ToString();
                                    ITB_ChangeLoiterYaw.resetImageBlack = Properties.Resources.loiter_b_23;
                                    ITB_ChangeLoiterYaw.resetImageWhite = Properties.Resources.loiter_23;
                                }
                                ITB_ChangeLoiterYaw.SwitchIcons(false);
                                // Shows the radius rounded in display units; the altitude is read
                                // back from the state that SetTargetGlobalInt has just updated.
                                ITB_ChangeLoiterRadius.Value = 
                                    ((int) Math.Round(MainView.UnitsConverter.DistanceToDisplayUnits(newRadius))).ToString();
                                ITB_ChangeAltitude.Value =
                                    ((int) Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(
                                        MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt))).ToString();
                            });
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    else
                    {
                        MessageColorManager.AddMessage(float.IsNaN(figure8Yaw) ? "Loiter command rejected" : "Figure 8 command rejected",
                            "GCS", "Warning");
                    }
                }
                catch
                {
                    MessageColorManager.AddMessage("Go to location command failed", "GCS", "Warning");
                }
            });
        }

        /// <summary>
        /// Resends the current guided target with the yaw typed in the yaw box, keeping its
        /// altitude and radius. A number switches to a figure 8 and "NaN" switches to a plain
        /// loiter.
        /// </summary>
        private void BTN_ChangeLoiterYaw_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            // Without a stored guided position there is no centre to re-aim, so the request is
            // refused.
            if (MainView.MavConnection.CurrentState.GuidedPositionLat == 0 ||
                MainView.MavConnection.CurrentState.GuidedPositionLon == 0)
            {
                MessageColorManager.AddMessage("Unable to change loiter yaw, loiter location is not set.", "GCS");
                return;
            }

            // Comma is normalised to dot before the invariant parse; text that is not a number
            // makes float.Parse throw inside this click handler.
            float newYaw = float.Parse(ITB_ChangeLoiterYaw.Value.Replace(",", "."), CultureInfo.InvariantCulture);
            var newLocation = new PointLatLng(MainView.MavConnection.CurrentState.GuidedPositionLat,
                MainView.MavConnection.CurrentState.GuidedPositionLon);
            // The guided relative altitude is passed as the AGL request, so GoToLocationAction
            // turns it back into AMSL over the terrain at the centre.
            GoToLocationAction(newLocation, false, (float) MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt, newYaw,
                (float) MainView.MavConnection.CurrentState.GuidedPositionRadius);
        }


        /// <summary>
        /// Resends the current guided centre with the altitude typed in the box. Unlike the radius
        /// and yaw buttons, it does not check that a guided position is set, so a zero centre is
        /// left to the check inside GoToLocationAction.
        /// </summary>
        private void BTN_ChangeAltitude_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            float newAlt = float.Parse(ITB_ChangeAltitude.Value.Replace(",", "."), CultureInfo.InvariantCulture);
            var newLocation = new PointLatLng(MainView.MavConnection.CurrentState.GuidedPositionLat,
                MainView.MavConnection.CurrentState.GuidedPositionLon);
            // The stored guided yaw goes in as figure8Yaw: NaN keeps a plain loiter, and a number
            // keeps the figure 8, which then needs fixed-wing flight.
            GoToLocationAction(newLocation, false, (float) MainView.UnitsConverter.AltitudeToApUnits(newAlt),
                (float) MainView.MavConnection.CurrentState.GuidedPositionYaw,
                (float) MainView.MavConnection.CurrentState.GuidedPositionRadius);
        }

        /// <summary>
        /// Both step buttons pass themselves as the InteractiveTextBox so that a value typed into
        /// them can replace the step.
        /// </summary>
        private void BTN_IncreaseAltitude_Click(object sender, EventArgs e)
        {
            StepAltitude(sender as InteractiveTextBox, 1);
        }

        private void BTN_DecreaseAltitude_Click(object sender, EventArgs e)
        {
            StepAltitude(sender as InteractiveTextBox, -1);
        }

        // соседние кнопки — шаг на ITB_ChangeAltitude.Increment, с учётом набранного вручную
        private void StepAltitude(InteractiveTextBox itb, int direction)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            float stepAlt = MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.Fw
                ? ITB_ChangeAltitude.Increment : 1f;
            double newAlt = Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(
                MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt) + direction * stepAlt);
            float typed;
            // A positive number typed while the box is in input mode wins over the step result;
            // zero, negative or unparsable text keeps the step.
            if (itb != null && itb.IsInputActive
                && float.TryParse(itb.Value, System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out typed) && typed > 0)
            {
                newAlt = typed;
            }

            var newLocation = new PointLatLng(MainView.MavConnection.CurrentState.GuidedPositionLat,
                MainView.MavConnection.CurrentState.GuidedPositionLon);
            // The display value goes back to autopilot units and is passed as the AGL request,
            // with the stored yaw and radius left as they are.
            GoToLocationAction(newLocation, false, (float) MainView.UnitsConverter.AltitudeToApUnits(newAlt),
                (float) MainView.MavConnection.CurrentState.GuidedPositionYaw,
                (float) MainView.MavConnection.CurrentState.GuidedPositionRadius);
        }

        /// <summary>
        /// Resends the current guided centre and altitude with the radius typed in the box,
        /// converted from display to autopilot units; GoToLocationAction still applies the
        /// minimum-radius floor.
        /// </summary>
        private void BTN_ChangeLoiterRadius_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            if (MainView.MavConnection.CurrentState.GuidedPositionLat == 0 ||
                MainView.MavConnection.CurrentState.GuidedPositionLon == 0)
            {
                MessageColorManager.AddMessage("Unable to change loiter radius, loiter location is not set.", "GCS");
                return;
            }

            float newRadius = float.Parse(ITB_ChangeLoiterRadius.Value.Replace(",", "."), CultureInfo.InvariantCulture);
            var newLocation = new PointLatLng(MainView.MavConnection.CurrentState.GuidedPositionLat,
                MainView.MavConnection.CurrentState.GuidedPositionLon);
            GoToLocationAction(newLocation, false, (float) MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt,
                (float) MainView.MavConnection.CurrentState.GuidedPositionYaw,
                (float) MainView.UnitsConverter.DistanceToApUnits(newRadius));
        }

        /// <summary>
        /// Sends the airspeed typed into the box; ChangeAirspeed does the unit conversion and the
        /// range check.
        /// </summary>
        private void BTN_ChangeAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            var newAirspeed = float.Parse(ITB_ChangeAirspeed.Value.Replace(",", "."), CultureInfo.InvariantCulture);
            ChangeAirspeed(newAirspeed);
        }

        /// <summary>
        /// Adds one increment to the measured airspeed, not to the last commanded one: at 18 with
        /// an increment of 2 it asks for 20.
        /// </summary>
        private void BTN_IncreaseAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            var newAirspeed = MainView.MavConnection.CurrentState.VehicleAirSpeed +
                              ITB_ChangeAirspeed.Increment;
            // A positive value typed while the box is in input mode replaces the computed speed;
            // TryParse leaves 0 on failure, so bad text is ignored.
            if ((sender as InteractiveTextBox).IsInputActive)
            {
                float.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out float airspeed);
                if (airspeed > 0)
                {
                    newAirspeed = airspeed;
                }
            }

            ChangeAirspeed(newAirspeed);
            // The box shows at least two integer digits and one decimal, for example 7.5 as
            // "07.5", with a comma separator turned into a dot.
            ITB_ChangeAirspeed.Value = string.Format("{0:F}", newAirspeed.ToString("00.0").Replace(',', '.'));
        }

        /// <summary>
        /// Mirror of the increase handler, subtracting the increment from the measured airspeed.
        /// </summary>
        private void BTN_DecreaseAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            var newAirspeed = MainView.MavConnection.CurrentState.VehicleAirSpeed -
                              ITB_ChangeAirspeed.Increment;
            if ((sender as InteractiveTextBox).IsInputActive)
            {
                float.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out float airspeed);
                if (airspeed > 0)
                {
                    newAirspeed = airspeed;
                }
            }

            ChangeAirspeed(newAirspeed);
            ITB_ChangeAirspeed.Value = string.Format("{0:F}", newAirspeed.ToString("00.0").Replace(',', '.'));
        }

        /// <summary>
        /// Takes a speed in display units, converts it to autopilot units, checks it against the
        /// vehicle's airspeed limits and sends a speed change. When it is out of range it only
        /// posts a message and sends nothing.
        /// </summary>
        private void ChangeAirspeed(float newAirspeed)
        {
            //Проверка скорости
            newAirspeed = (float) MainView.UnitsConverter.SpeedToApUnits(newAirspeed);
            try
            {
                // The box's allowed range is taken from the autopilot's min and max airspeed
                // parameters, found through anyPx4.GetParamName. If any lookup throws, the range
                // is not updated and the catch below takes over.
                ITB_ChangeAirspeed.SetAllowedRange(new List<InteractiveTextBox.Range>
                {
                    new InteractiveTextBox.Range {
                        minValue = (float)
                            MainView.MavConnection.ParamList[
                                MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_MIN")],
                        maxValue = (float)
                            MainView.MavConnection.ParamList[
                                MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_MAX")]
                    }
                });
                if (newAirspeed <
                        (float) MainView.MavConnection.ParamList[
                            MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_MIN")] ||
                    newAirspeed > (float) MainView.MavConnection.ParamList[
                            MainView.GetInstance().anyPx4.GetParamName("FW_AIRSPD_MAX")])
                {
                    MessageColorManager.AddMessage("Mission airspeed is invalid.", "GCS");
                    return;
                }
            }
            catch
            {
                // Fallback bounds of 10 to 40 in autopilot units, used when the parameter limits
                // cannot be read.
                if (newAirspeed < 10f || newAirspeed > 40f)
                {
                    MessageColorManager.AddMessage("Mission airspeed is invalid.", "GCS");
                    return;
                }
            }
        
            // Sent without a reply callback, so a rejection is not reported; only an exception
            // produces a message.
            Task.Run(() =>
            {
                try
                {
                    // In MAVLink the first parameter 0 selects airspeed, and -1 for throttle means
                    // no change.
                    MainView.MavConnection.DoCommand(MavCmd.DoChangeSpeed, 0,
                        newAirspeed, -1, 0, 0, 0, 0,
                        (int)MavFrame.GlobalRelativeAlt, (Action<MavResult>)null, true);
                }
                catch
                {
                    MessageColorManager.AddMessage("Change mission airspeed command failed", "GCS");
                }
            });
            
            // The confirmation message is posted right after the task is queued, before the
            // vehicle has answered, and shows the converted speed back in display units.
            var buffer = MainView.UnitsConverter.SpeedToDisplayUnits(newAirspeed).ToString("0.00");
            MessageColorManager.AddMessage(
                "Mission airspeed: " + buffer + "(" + MainView.UnitsConverter.GetSpeedUnits + ")", "GCS");
            ITB_ChangeAirspeed.ActionText = "Speed";
        }

        #endregion

        #region Кнопки масштабирования карты

        /// <summary>
        /// Each click changes the map zoom by one level.
        /// </summary>
        private void BTN_ZoomIn_Click(object sender, EventArgs e)
        {
            MainMap.Zoom += 1;
        }

        private void BTN_ZoomOut_Click(object sender, EventArgs e)
        {
            MainMap.Zoom -= 1;
        }

        #endregion

        #region Панели быстрого доступа

        /// <summary>
        /// Shows the airspeed box whenever the vehicle is armed and connected, and the altitude,
        /// radius and yaw boxes only in LOITER. Work is done only when the mode differs from the
        /// cached _flightModeQuickControls, so repeated calls with the same mode leave the boxes
        /// alone.
        /// </summary>
        private void ToggleQuickControls(string flightMode)
        {
            BeginInvoke((MethodInvoker) delegate
            {
                if (MainView.MavConnection.CurrentState.IsVehicleArmed && MainView.GetInstance().IsConnected) //Armed
                {
                    if (_flightModeQuickControls != flightMode)
                    {
                        ITB_ChangeAirspeed.Visible = true;
                        ITB_ChangeAirspeed.ActionText = "Speed";
                        if (flightMode != "LOITER")
                        {
                            ITB_ChangeAltitude.Visible = false;
                            ITB_ChangeLoiterRadius.Visible = false;
                            ITB_ChangeLoiterYaw.Visible = false;
                        }
                        else //Если в режиме кружения
                        {
                            ITB_ChangeAltitude.Visible = true;
                            ITB_ChangeLoiterRadius.Visible = true;
                            ITB_ChangeLoiterYaw.Visible = true;
                        }

                        _flightModeQuickControls = flightMode;
                    }
                }
                else //Disarmed
                {
                    // Clearing the cache on disarm makes the next armed call apply visibility
                    // again, even if the mode name is the same as before.
                    _flightModeQuickControls = null;
                    ITB_ChangeAirspeed.Visible = false;
                    ITB_ChangeAltitude.Visible = false;
                    ITB_ChangeLoiterRadius.Visible = false;
                    ITB_ChangeLoiterYaw.Visible = false;
                }
            });
        }

        /// <summary>
        /// Sets which quick buttons are shown. Disconnected hides them all, disarmed shows only
        /// mission start, and armed shows hold, resume, land and return, with hold disabled in
        /// LOITER and resume disabled in MISSION.
        /// </summary>
        private void ToggleQuickActions(string flightMode)
        {
            BeginInvoke((MethodInvoker) delegate
            {
                if (!MainView.GetInstance().IsConnected)
                {
                    BTN_StartAutoMission.Visible = false;
                    BTN_Hold.Visible = false;
                    BTN_Resume.Visible = false;
                    BTN_Land.Visible = false;
                    BTN_Return.Visible = false;
                }
                else if (MainView.MavConnection.CurrentState.IsVehicleArmed)
                {
                    switch (flightMode)
                    {
                        case "MISSION":
                            BTN_StartAutoMission.Visible = false;
                            BTN_Hold.Visible = true;
                            BTN_Hold.Enabled = true;
                            BTN_Resume.Visible = true;
                            BTN_Resume.Enabled = false;
                            BTN_Land.Visible = true;
                            BTN_Return.Visible = true;
                            break;
                        case "LOITER":
                            BTN_StartAutoMission.Visible = false;
                            BTN_Hold.Visible = true;
                            BTN_Hold.Enabled = false;
                            BTN_Resume.Visible = true;
                            BTN_Resume.Enabled = true;
                            BTN_Land.Visible = true;
                            BTN_Return.Visible = true;
                            break;
                        default:
                            BTN_StartAutoMission.Visible = false;
                            BTN_Hold.Visible = true;
                            BTN_Hold.Enabled = true;
                            BTN_Resume.Visible = true;
                            BTN_Resume.Enabled = true;
                            BTN_Land.Visible = true;
                            BTN_Return.Visible = true;
                            break;
                    }
                }
                else
                {
                    BTN_StartAutoMission.Visible = true;
                    BTN_Hold.Visible = false;
                    BTN_Resume.Visible = false;
                    BTN_Land.Visible = false;
                    BTN_Return.Visible = false;
                }
            });
        }

        /// <summary>
        /// Starts the mission from the quick button: it can first move the mission start back to
        /// waypoint 1, then asks for confirmation, then switches to MISSION and arms on a worker
        /// thread.
        /// </summary>
        private void StartAutoMissionQuick(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            var state = MainView.MavConnection.CurrentState;

            bool startAtWaypoint1 = false;
            // The extra question is asked only while disarmed and when the vehicle reports that
            // the mission would continue from a later waypoint.
            if (!state.IsVehicleArmed && state.MissionContinuesMidway)
            {
                startAtWaypoint1 = new ConfirmationDialog("Mission start waypoint",
                    $"The mission would continue at waypoint {state.NextWaypoint}, not at the start.\nStart from waypoint 1?",
                    "Yes", "No").Result == DialogResult.Yes;
            }

            var confirmationDialog = new ConfirmationDialog("START MISSION", "Please confirm mission flight",
                "Yes", "No");
            if (confirmationDialog.Result == DialogResult.Yes)
            {
                ((Button)sender).Enabled = false;
                Task.Run(() =>
                {
                    try
                    {
                        if (startAtWaypoint1)
                        {
                            // If the vehicle does not accept waypoint 1 as the start, nothing else
                            // is sent, so the mission never starts midway by mistake.
                            if (!MainView.MavConnection.SetMissionStartWaypoint())
                            {
                                MessageColorManager.AddMessage(
                                    "Mission not started: the vehicle did not take waypoint 1 as the start",
                                    "GCS", "Warning");
                                return;
                            }

                            MessageColorManager.AddMessage("Mission starts at waypoint 1", "GCS");
                        }

                        Thread.Sleep(100);
                        MainView.MavConnection.setFlightModeAndValidate("MISSION");
                        // Waits for the mode change to show up in the telemetry state; arming
                        // happens only if the mode really became MISSION and the vehicle is still
                        // disarmed.
                        Thread.Sleep(2000);
                        if (MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION") &&
                            !MainView.MavConnection.CurrentState.IsVehicleArmed)
                        {
                            Thread.Sleep(100);
                            MainView.MavConnection.DoARM(true);
                        }
                    }
                    catch
                    {
                        MessageColorManager.AddMessage("Start mission command failed.", "GCS");
                    }
                });

                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Puts the vehicle into LOITER. The box captions are reset first, and the button is
        /// re-enabled once the background task has been queued.
        /// </summary>
        private void HoldQuick(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            ((Button)sender).Enabled = false;
            ITB_ChangeLoiterRadius.ActionText = "Radius";
            ITB_ChangeAltitude.ActionText = "Altitude";
            ITB_ChangeAirspeed.ActionText = "Speed";

            Task.Run(() =>
            {
                try
                {
                    // When the vehicle is not already loitering and its position is known,
                    // holdLocationModify gets the current position before the mode switch. When it
                    // is already in LOITER, the existing hold point is left as it is.
                    if (MainView.MavConnection.CurrentState.VehicleFlightMode != "LOITER" &&
                        MainView.MavConnection.CurrentState.HasVehiclePosition)
                    {
                        MainView._dockMap.holdLocationModify(
                            MainView.MavConnection.CurrentState.VehicleLatitude,
                            MainView.MavConnection.CurrentState.VehicleLongitude);
                    }

                    MainView.MavConnection.setFlightModeAndValidate("LOITER");
                }
                catch
                {
                    MessageColorManager.AddMessage("Loiter command failed", "GCS");
                }
            });
            ((Button)sender).Enabled = true;
        }

        /// <summary>
        /// After confirmation, switches back to MISSION on a worker thread; a failure only posts a
        /// message.
        /// </summary>
        public void ResumeMissionQuick(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            ConfirmationDialog confirmationDialog =
                new ConfirmationDialog("RESUME MISSION", "Please confirm resume mission flight.", "Yes", "No");
            if (confirmationDialog.Result == DialogResult.Yes)
            {
                ((Button)sender).Enabled = false;
                Task.Run(() =>
                {
                    try
                    {
                        MainView.MavConnection.setFlightModeAndValidate("MISSION");
                    }
                    catch
                    {
                        MessageColorManager.AddMessage("Mission command failed", "GCS");
                    }
                });
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Switches to RETURN right away, with no confirmation dialog.
        /// </summary>
        public void ReturnQuick(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            ((Button)sender).Enabled = false;
            Task.Run(() =>
            {
                try
                {
                    MainView.MavConnection.setFlightModeAndValidate("RETURN");
                }
                catch
                {
                    MessageColorManager.AddMessage("Return Home command failed", "GCS");
                }
            });
            ((Button)sender).Enabled = true;
        }

        /// <summary>
        /// Lands at the current position; in fixed-wing flight the user must confirm first, while
        /// in any other VTOL state the landing is sent at once.
        /// </summary>
        public void LandQuick(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS");
                return;
            }

            // Shared by both paths so the button handling and the LAND mode request stay the same.
            Action landNow = () =>
            {
                ((Button)sender).Enabled = false;
                Task.Run(() =>
                {
                    try
                    {
                        MainView.MavConnection.setFlightModeAndValidate("LAND");
                    }
                    catch
                    {
                        MessageColorManager.AddMessage("Emergency land command failed", "GCS");
                    }
                });
                ((Button)sender).Enabled = true;
            };

            if (MainView.MavConnection.CurrentState.VehicleVTOL_Status != MavVtolState.Fw)
            {
                landNow();
                return;
            }

            ConfirmationDialog confirmationDialog =
                new ConfirmationDialog("LAND AT CURRENT POSITION", "Please confirm land at current position", "", "");
            if (confirmationDialog.Result == DialogResult.Yes)
            {
                landNow();
            }
        }

        #endregion

        /// <summary>
        /// Makes the selected map waypoint the current mission item on the vehicle; the network
        /// call runs on a worker thread and failures only post a message.
        /// </summary>
        private void setAsCurrentWaypointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                // Unlike the other handlers here, a missing connection is reported with a modal
                // error box, not in the message log.
                DarkMessageBox.ShowError("Please connect to UAV.", "UAV is not connected", DarkDialogButton.OkCancel);
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    MainView.MavConnection.setWPCurrent(MapHelper.SelectedPoint);
                }
                catch
                {
                    MessageColorManager.AddMessage("Switch waypoint command failed", "GCS");
                }
            });
        }

        /// <summary>
        /// Reverses the order of the mission's waypoints.
        /// </summary>
        private void reverseMissionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MainView.Mission.ReverseMission();
        }

        private void deleteSelectedWaypointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Finds the waypoint behind the selected marker and deletes it, then clears the marker
            // and the selection so no reference to the removed point remains.
            int wpIndex = MainView.Mission.GetWaypointIndexByTag(MapHelper.SelectedPoint);
            MainView.Mission.DeleteWaypoint((ushort)wpIndex);
            MapHelper.CurrentRectMarker = null;
            MapHelper.SelectedPointReset();
        }
    }
}
