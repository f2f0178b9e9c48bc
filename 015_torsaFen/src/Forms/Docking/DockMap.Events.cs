/*
 * Wires the map document's interactive text boxes and connection events to their handlers, and
 * refreshes map-side status: quick actions and controls after flight-mode or arming changes, the
 * weather panel, and the list of warning messages on the map overlay. A connect calls RunThread
 * and subscribes to active-connection changes, and a disconnect calls StopThread and unsubscribes.
 * updateWarning rebuilds the warning list on each call, reading the flash and critical messages
 * that FlashMessage and MessageCritical store with their timestamps. followUAV moves the map
 * toward the vehicle according to the FollowUAV mode, and positionJumped compares successive
 * position fixes to spot jumps in the track.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GMap.NET;
using torsaFen.Forms.CustomControls;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using Utilities;

namespace torsaFen.Forms.Docking;

public partial class DockMap : DarkUI.Docking.DarkDocument
{
    /// <summary>
    /// Sets the allowed range first, then the value and the step used by the increase and decrease
    /// buttons.
    /// </summary>
    private void SetInitialValuesToITB(InteractiveTextBox control, string value, float increment, List<InteractiveTextBox.Range> allowedRange)
    {
        control.SetAllowedRange(allowedRange);
        control.Value = value;
        control.Increment = increment;
    }

    private void HookEventsToITB()
    {
        // The main button loads the current guided relative altitude, converted to display units
        // and cut to an integer by the cast, e.g. 123.7 becomes "123".
        ITB_ChangeAltitude.OnMainButtonClicked += (_, _) => ITB_ChangeAltitude.Value = ((int)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt)).ToString();
        // Editing and the +/- buttons forward to the altitude button handlers, passing the text
        // box as sender.
        ITB_ChangeAltitude.OnValueChanged += (sender, e) => BTN_ChangeAltitude_Click(sender, e);
        ITB_ChangeAltitude.OnIncreaseClicked += (sender, e) => BTN_IncreaseAltitude_Click(sender, e);
        ITB_ChangeAltitude.OnDecreaseClicked += (sender, e) => BTN_DecreaseAltitude_Click(sender, e);

        // Airspeed is formatted with two decimals and any comma is replaced by a dot, so a
        // decimal-comma culture still gives e.g. "12.50".
        ITB_ChangeAirspeed.OnMainButtonClicked += (_, _) => ITB_ChangeAirspeed.Value = MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAirSpeed).ToString("0.00").Replace(',', '.');
        ITB_ChangeAirspeed.OnValueChanged += (sender, e) => BTN_ChangeAirspeed_Click(sender, e);
        ITB_ChangeAirspeed.OnIncreaseClicked += (sender, e) => BTN_IncreaseAirspeed_Click(sender, e);
        ITB_ChangeAirspeed.OnDecreaseClicked += (sender, e) => BTN_DecreaseAirspeed_Click(sender, e);

        // The loiter radius main button does nothing, and all three value events go to the one
        // change handler.
        ITB_ChangeLoiterRadius.OnMainButtonClicked += (_, _) => { };
        ITB_ChangeLoiterRadius.OnValueChanged += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);
        ITB_ChangeLoiterRadius.OnIncreaseClicked += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);
        ITB_ChangeLoiterRadius.OnDecreaseClicked += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);

        // The main button handler may run off the UI thread, so the value is set through Invoke
        // when the control requires it.
        ITB_ChangeLoiterYaw.OnMainButtonClicked += (_, _) =>
        {
            if (ITB_ChangeLoiterYaw.InvokeRequired)
            {
                ITB_ChangeLoiterYaw.Invoke((MethodInvoker)(() => SetLoiterYawValue()));
            }
            else
            {
                SetLoiterYawValue();
            }
        };
        // The default reset is turned off; the reset button instead toggles loiter yaw and then
        // sends the value through the same handler as an edit.
        ITB_ChangeLoiterYaw.SuppressDefaultResetBehavior = true;
        ITB_ChangeLoiterYaw.BTN_ResetValue.Click += (sender, e) =>
        {
            toggleLoiterYaw();
            BTN_ChangeLoiterYaw_Click(sender, e);
        };
        ITB_ChangeLoiterYaw.OnValueChanged += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
        ITB_ChangeLoiterYaw.OnIncreaseClicked += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
        ITB_ChangeLoiterYaw.OnDecreaseClicked += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
        ITB_ChangeLoiterYaw.DefaultValue = float.NaN;
        ITB_ChangeLoiterYaw.UseResetFunction = true;
    }

    private void SetLoiterYawValue()
    {
        // Only load the drone's current loiter yaw from CurrentState.
        double src = MainView.MavConnection.CurrentState.GuidedPositionYaw;
        // A NaN yaw shows "0"; otherwise the yaw is rounded to a whole number with Math.Round's
        // default to-even rule, e.g. 44.6 gives "45" and 44.5 gives "44".
        ITB_ChangeLoiterYaw.Value = double.IsNaN(src) ? "0" : ((int)Math.Round(src)).ToString();
    }

    private void HookEvents()
    {
        // The active-connection handler is added inside Connected and removed inside Disconnected,
        // so it is attached only between the two events.
        MainView.Mission.CollectionChanged += Mission_CollectionChanged;
        MainView.Mission.SelectedGeofenceChanged += Mission_SelectedGeofenceChanged;
        MainView.Connected += (cs, ce) =>
        {
            RunThread();
            MainView.GetInstance().OnActiveConnectionChanged += DockMap_OnActiveConnectionChanged;
        };
        MainView.Disconnected += (cs, ce) =>
        {
            StopThread();
            MainView.GetInstance().OnActiveConnectionChanged -= DockMap_OnActiveConnectionChanged;
        };
    }

    private void DockMap_OnActiveConnectionChanged(object sender, string e)
    {
        //trigger update of quick actions and controls
        flightModeState = "";
        armingState = -1;
        // The new connection only moves the map if it already reports a vehicle position.
        if (MainView.MavConnection.CurrentState.HasVehiclePosition)
        {
            followUAV(MainView.MavConnection.CurrentState.VehiclePosition);
        }
    }

    private void toggleFlightModeChanged()
    {
        try
        {
            // Invoke runs both toggles on the UI thread and waits for them; any exception from
            // them, from the settings update or from speech is caught and logged.
            Invoke(new MethodInvoker(() =>
            {
                ToggleQuickActions(flightModeState);
                ToggleQuickControls(flightModeState);
            }));

            // Settings.IsConnected is copied from MainView, and the live flight mode name is
            // spoken.
            Settings.IsConnected = MainView.GetInstance().IsConnected;

            SpeechEngine.SpeechEngine.GetInstance().Say(
                MainView.MavConnection.CurrentState.VehicleFlightMode);
        }
        catch (Exception ex)
        {
            MainView.log.Error("Map toggle controls failed: " + ex.Message);
        }
    }

    private void toggleArmingStateChanged()
    {
        // Only a positive armingState counts as armed, so 0 and the reset value -1 both mean
        // disarmed.
        bool isArmed = armingState > 0;
        try
        {
            // Planning tools are visible only while disarmed.
            Invoke(new MethodInvoker(() => { SetToolsModeVisibility(!isArmed); }));
        }
        catch (Exception ex)
        {
            MainView.log.Error("Map context menu failed: " + ex.Message);
        }

        try
        {
            // On arming the old track and the plane overlay routes are cleared so a new flight
            // starts with an empty trail; failures here are ignored.
            if (isArmed)
            {
                MapHelper.ClearTrack();
                MapHelper.planeoverlay.Routes.Clear();
            }
        }
        catch
        {
        }

        try
        {
            Invoke(new MethodInvoker(() =>
            {
                // The toggles here use the live VehicleFlightMode, not the cached flightModeState.
                ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
            }));
        }
        catch (Exception ex)
        {
            MainView.log.Error("Map toggle controls failed: " + ex.Message);
        }


        try
        {
            // The menu follows the live IsVehicleArmed flag, not isArmed, and is only reassigned
            // when it differs from the current one.
            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                if (MainMap.ContextMenuStrip != MapActionsMenu)
                    MainMap.ContextMenuStrip = MapActionsMenu;
            }
            else
            {
                if (MainMap.ContextMenuStrip != MapPlanningToolsMenu)
                    MainMap.ContextMenuStrip = MapPlanningToolsMenu;
            }
        }
        catch (Exception ex)
        {
            MainView.log.Error("Map context menu switch error: " + ex.Message);
        }

        // GenerateFlightRoute runs outside any try block, so its exceptions reach the caller.
        GenerateFlightRoute();
    }

    private void UpdateWeather()
    {
        // Returns early when there is no network, GetForecast fails, or CloudsType is null or
        // empty; the panel is never hidden here, so the last shown weather stays on screen.
        if (!MainView.isNetworkAvailable)
            return;

        if (!WF.GetForecast(MainMap.Position.Lat, MainMap.Position.Lng))
            return;

        if (WF.CloudsType == null)
            return;

        if (WF.CloudsType.Length != 0)
        {
            WeatherPanel.Visible = true;

            // Any description not listed falls back to the clear-sky icon.
            switch (WF.CloudsType)
            {
                case "clear sky":
                    WeatherIcon.Image = Properties.Resources.clear_sky;
                    break;
                case "few clouds":
                    WeatherIcon.Image = Properties.Resources.few_clouds;
                    break;
                case "scattered clouds":
                    WeatherIcon.Image = Properties.Resources.scattered_clouds;
                    break;
                case "broken clouds":
                    WeatherIcon.Image = Properties.Resources.broken_clouds;
                    break;
                case "shower rain":
                    WeatherIcon.Image = Properties.Resources.shower_rain;
                    break;
                case "rain":
                    WeatherIcon.Image = Properties.Resources.rain;
                    break;
                case "thunderstorm":
                    WeatherIcon.Image = Properties.Resources.thunderstorm;
                    break;
                case "snow":
                    WeatherIcon.Image = Properties.Resources.snow;
                    break;
                case "mist":
                    WeatherIcon.Image = Properties.Resources.mist;
                    break;
                default:
                    WeatherIcon.Image = Properties.Resources.clear_sky;
                    break;
            }

            //Wind direction cardinal and intercardinal degrees

            string windDir = "N";
            // Each band is 45 degrees wide and centred on one of eight directions; windDir starts
            // as "N" and keeps it for any value that matches no band, such as 350 or 10.
            if (WF.WindDirection >= 337.5f && WF.WindDirection < 22.5f) { windDir = "N"; }
            else if (WF.WindDirection >= 22.5f && WF.WindDirection < 67.5f) { windDir = "NE"; }
            else if (WF.WindDirection >= 67.5f && WF.WindDirection < 112.5f) { windDir = "E"; }
            else if (WF.WindDirection >= 112.5f && WF.WindDirection < 157.5f) { windDir = "SE"; }
            else if (WF.WindDirection >= 157.5f && WF.WindDirection < 202.5f) { windDir = "S"; }
            else if (WF.WindDirection >= 202.5f && WF.WindDirection < 247.5f) { windDir = "SW"; }
            else if (WF.WindDirection >= 247.5f && WF.WindDirection < 292.5f) { windDir = "W"; }
            else if (WF.WindDirection >= 292.5f && WF.WindDirection < 337.5f) { windDir = "NW"; }


            // Builds one label from temperature and wind in display units, e.g. "Temp: 21.3 <unit>
            // Wind: NE 4.2 <unit>".
            WeatherInfoString1.Text = "Temp: " + (MainView.UnitsConverter.TemperatureToDisplayUnits(WF.Temperature))
                                                    .ToString("0.0") + " " + MainView.UnitsConverter.GetTemperatureUnits;
            WeatherInfoString1.Text += "   ";
            WeatherInfoString1.Text += "Wind: " + windDir + " "
                                       + (MainView.UnitsConverter.SpeedToDisplayUnits(WF.WindSpeed)).ToString("0.0") + " " + MainView.UnitsConverter.GetSpeedUnits;
        }
    }

    private void resizeBottomInfoPanel()
    {
    }

    /// <summary>
    /// Critical battery threshold in percent, default 10; the parameter value is multiplied by 100
    /// and rounded, e.g. 0.07 gives 7, and any exception during lookup keeps 10.
    /// </summary>
    private ushort batCriticalTreshold
    {
        get
        {
            ushort bat_crit_threshold = 10;
            try
            {
                if (MainView.MavConnection.ParamList[MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR", false)] != null)
                {
                    bat_crit_threshold = (ushort)Math.Round(MainView.MavConnection.ParamList[
                        MainView.GetInstance().anyPx4.GetParamName("BAT_CRIT_THR", false)].GetValue() * 100);
                }
            }
            catch
            {
            }

            return bat_crit_threshold;
        }
    }

    public void MessageCritical(string message)
    {
        // Sending the same text again does not renew its timestamp, so it still expires 5 seconds
        // after it first arrived; updateWarning empties _criticalMessage on expiry so the same
        // text can start again later.
        if (message != _criticalMessage) // if new message then it starts to update, otherwise it will return
        {
            _criticalMessage = message;
            _criticalMessageTime = DateTime.Now;
        }
        else
        {
            return;
        }
    }

    public void FlashMessage(string message, double seconds = 2.0, Color? color = null)
    {
        // A new flash message replaces the previous one; it stays up until now plus seconds, and a
        // null color is passed on unchanged.
        _flashMessage = message;
        _flashMessageUntil = DateTime.Now.AddSeconds(seconds);
        _flashMessageColor = color;
    }

    private void updateWarning()
    {
        // The list is cleared on every call; each matching condition pushes a message and turns
        // the overlay on, and the final check hides the overlay if nothing was pushed.
        MainMap.CleanWarningMessages();

        // The flash and not-connected messages are checked before any connection test, so they
        // show even without a connection.
        if (DateTime.Now < _flashMessageUntil)
        {
            MainMap.ShowWarningOverlay = true;
            MainMap.PushWarningMessage(_flashMessage, _flashMessageColor);
        }

        if (!MainView.GetInstance().IsConnected)
        {
            MainMap.ShowWarningOverlay = true;
            MainMap.PushWarningMessage("Not connected");
        }

        if (TerrainCoverage.MissingTiles.Count > 0)
        {
            MainMap.ShowWarningOverlay = true;
            MainMap.PushWarningMessage("Terrain data missing", Color.Orange);
        }

        // ToUpper makes the replay connection name match regardless of case.
        if (MainView.GetInstance().IsConnected && MainView.MavConnection.ConnectionName.ToUpper().Equals("TLOG_LOCAL"))
        {
            MainMap.ShowWarningOverlay = true;
            MainMap.PushWarningMessage("LOG REPLAY", Color.Green);
        }

        // A NaN loss time only warns once 5 seconds have passed since connectedTime; e.g. 3
        // seconds after connecting the overlay is turned on but nothing is pushed, and the final
        // check hides it again.
        if (MainView.GetInstance().IsConnected && (MainView.MavConnection.CurrentState.telemetryLostSeconds > MainView.TelemetryWarningTimeout ||
                                                   double.IsNaN(MainView.MavConnection.CurrentState.telemetryLostSeconds)))
        {
            MainMap.ShowWarningOverlay = true;
            if (double.IsNaN(MainView.MavConnection.CurrentState.telemetryLostSeconds)) // connected but no data
            {
                if ((DateTime.Now - MainView.MavConnection.CurrentState.connectedTime).TotalSeconds > 5)
                {
                    MainMap.PushWarningMessage("No telemetry! Check connection. " + MainView.MavConnection.ConnectionStatus(), Color.Red);
                }
            }
            else
            {
                MainMap.PushWarningMessage(string.Format("Telemetry lost:{0}s {1}",
                    (int)MainView.MavConnection.CurrentState.telemetryLostSeconds,
                    MainView.MavConnection.ConnectionStatus()), Color.Red);
            }
        }
        else if (MainView.MavConnection == null)
        {
            // Returning here also skips the final overlay-hide check.
            return;
        }
        else
        {
            // The checks in this branch run only while telemetry is current; home position is
            // required only while disarmed.
            if (!MainView.MavConnection.CurrentState.IsVehicleArmed && !MainView.MavConnection.CurrentState.HasHomePosition)
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("Home position not set!", Color.Red);
            }

            var onGround = MainView.MavConnection.CurrentState.ExtendedSysState.LandedState ==
                           MavLinkNet.MavLandedState.OnGround;

            // The midway warning needs a disarmed vehicle and no mission sync in progress, and
            // then either a failed mission reset or a vehicle not on the ground.
            if (!MainView.MavConnection.CurrentState.IsVehicleArmed
                && MainView.MavConnection.CurrentState.MissionContinuesMidway
                && !MainView.Mission.SyncInProgress)
            {
                if (MainView.MavConnection.MissionResetFailed || !onGround)
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage($"Mission continues at WP {MainView.MavConnection.CurrentState.NextWaypoint}, not at WP 1", Color.Red);
                }
            }

            // Being armed in any mode other than the four listed, compared case-sensitively,
            // counts as manual; the warning is spoken again on every call while it lasts.
            if (MainView.MavConnection.CurrentState.IsVehicleArmed && !MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION")
                                                                   && !MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("LOITER")
                                                                   && !MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("LAND")
                                                                   && !MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN"))
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("WARNING: MANUAL " + MainView.MavConnection.CurrentState.VehicleFlightMode + " MODE!", Color.Red);
                SpeechEngine.SpeechEngine.GetInstance().Say("WARNING: MANUAL " + MainView.MavConnection.CurrentState.VehicleFlightMode + " MODE!");
            }

            // Throttle at 98 or above warns.
            if (MainView.GetInstance().IsConnected && MainView.MavConnection.CurrentState.VehicleThrottle >= 98)
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("Throttle overload!");
            }

            if (MainView.GetInstance().IsConnected)
            {
                // Refresh runs before State is read; Off, NoData or DataLost, NoFix and
                // SwitchingOn each map to a message, and any other state pushes none.
                var Gnss = MainView.MavConnection.Gnss;
                Gnss.Refresh();
                string? GnssMsg = null;
                switch (Gnss.State)
                {
                    case GnssStatus.DisplayState.Off:
                        GnssMsg = "GPS OFF!";
                        break;
                    case GnssStatus.DisplayState.NoData:
                    case GnssStatus.DisplayState.DataLost:
                        GnssMsg = "NO GPS DATA!";
                        break;
                    case GnssStatus.DisplayState.NoFix:
                        GnssMsg = "No GPS lock!";
                        break;
                    case GnssStatus.DisplayState.SwitchingOn:
                        GnssMsg = "GPS ON in progress";
                        break;
                }
                if (GnssMsg != null)
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage(GnssMsg);
                }
                // The manual-takeoff notice is pushed independently of the GNSS state message.
                if (manualTakeoffOnly(MainView.MavConnection))
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage("GNSS OFF: manual takeoff only");
                }
            }

            // The event query drops group R3, levels above 4 and events not marked OnMap, then
            // keeps events where Px4Acts is set, the group is R1, MapSeconds is 0, or the age is
            // under MapSeconds (60 when MapSeconds is negative); e.g. MapSeconds -1 with age 70 s
            // is dropped. Px4Acts events come first, then lower levels, and at most 4 are shown.
            if (MainView.GetInstance().IsConnected)
            {
                // Interactive events with severity are mapped with description on main map overlay.
                foreach (var ev in MainView.MavConnection.Events.ActiveStates()
                    .Where(s => s.Group != IxvaRex.Events.EventRules.Group.R3 && s.Level <= 4 && s.OnMap)
                    .Where(s => s.Px4Acts || s.Group == IxvaRex.Events.EventRules.Group.R1 || s.MapSeconds == 0 || (DateTime.Now - s.Since).TotalSeconds < (s.MapSeconds > 0 ? s.MapSeconds : 60))
                    .OrderByDescending(s => s.Px4Acts)
                    .ThenBy(s => s.Level)
                    .Take(4)
                    .ToList())
                {
                    MainMap.ShowWarningOverlay = true;
                    var since = DateTime.Now - ev.Since;
                    // Age shown as total minutes and seconds, e.g. 75 s gives "(01:15)" and 2 h 5
                    // min gives "(125:00)".
                    var timeLocal = $"({(int)since.TotalMinutes:00}:{since.Seconds:00})";
                    var severityColor = ev.Px4Acts ? Color.Red : Color.Orange;
                    // When there is a reason and the combined text is over 70 characters, it is
                    // split into two lines; a reason over 90 characters is cut to 87 plus "...",
                    // so it never exceeds 90.
                    if (ev.Reason.Length > 0 && ev.MapTextWithReason.Length > 70)
                    {
                        MainMap.PushWarningMessage(ev.MapText.TrimEnd(':', ' ') + " " + timeLocal, severityColor);
                        MainMap.PushWarningMessage(ev.Reason.Length > 90 ? ev.Reason.Substring(0, 87) + "..." : ev.Reason, severityColor);
                    }
                    else
                    {
                        MainMap.PushWarningMessage(ev.MapTextWithReason + " " + timeLocal, severityColor);
                    }
                }
            }

            // A remaining value of 0 is excluded; with the default threshold 10, values 1 to 9
            // warn and are spoken.
            if ((MainView.MavConnection.CurrentState.VehicleBatteryRemaining > 0) && (MainView.MavConnection.CurrentState.VehicleBatteryRemaining < batCriticalTreshold))
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("Battery power is critical low!", Color.Red);
                SpeechEngine.SpeechEngine.GetInstance().Say("Battery power is critical low!");
            }

            // Terrain clearance is only checked in the fixed-wing state; in other states NaN turns
            // the check off.
            double squawkAheadTerr = MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavLinkNet.MavVtolState.Fw
                ? MainView.MavConnection.CurrentState.VehicleTerrainClearanceAhead
                : double.NaN;
            // Clearance below 30 warns; the text truncates the value with a cast and the speech
            // uses Math.Floor.
            if (!double.IsNaN(squawkAheadTerr) && squawkAheadTerr < 30)
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage($"WARNING! Low over terrain:{(int)squawkAheadTerr}m");
                SpeechEngine.SpeechEngine.GetInstance().Say(
                    $"Terrain! Pull up! {Math.Floor(squawkAheadTerr)} meter.");
            }

            // PDB temperature above 75 warns only outside the fixed-wing state.
            if (MainView.MavConnection.CurrentState.PDBTemperature > 75
                && MainView.MavConnection.CurrentState.VehicleVTOL_Status != MavLinkNet.MavVtolState.Fw)
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("PDB Temperature too high!", Color.Red);
            }

            // The critical message stays on the map for 5 seconds after _criticalMessageTime, then
            // is emptied.
            if (DateTime.Now < _criticalMessageTime.AddSeconds(5))
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage(_criticalMessage, Color.Red);
            }
            else
            {
                _criticalMessage = "";
            }
        }

        // Hides the overlay when the checks above pushed no message.
        if (MainMap.GetWarningMessagesCount == 0 && MainMap.ShowWarningOverlay)
        {
            MainMap.ShowWarningOverlay = false;
        }
    }

    public void followUAV(PointLatLng current, int border = 50)
    {
        // A latitude or longitude of exactly 0 is treated as no position, and the map is left
        // alone.
        if (current.Lng == 0 || current.Lat == 0)
            return;

        switch (FollowUAV)
        {
            case Follow_UAV.UavInCenter:
            {
                const double Dlat = 0.00005; // ~5.6m
                // Recentres only when latitude or longitude differs from previousLocation by more
                // than 0.00005 degrees; the same limit is used for both axes.
                if (Math.Abs(current.Lat - previousLocation.Lat) > Dlat ||
                    Math.Abs(current.Lng - previousLocation.Lng) > Dlat)
                {
                    MainMap.FromLatLngToLocal(current);
                    MainMap.Position = current;
                }

                return;
            }
            case Follow_UAV.FollowUav:
            {
                // Recentres only when the vehicle's screen point is within border pixels of an
                // edge, e.g. width 800 and border 50: X 760 recentres, X 700 does not.
                var point = MainMap.FromLatLngToLocal(current);

                if (point.X < border || point.X > MainMap.Width - border || point.Y < border || point.Y > MainMap.Height - border)
                {
                    MainMap.Position = current;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Same timestamp as the last fix returns false and stores nothing. Otherwise a jump is a
    /// distance above 60 per elapsed second plus TrackJumpMarginM, e.g. 2 seconds allows 120 plus
    /// the margin. The first fix never counts as a jump, and the new fix is stored after the
    /// comparison.
    /// </summary>
    private bool positionJumped(MAVCurrentState cs)
    {
        if (cs.LastVehiclePositionUpdate == trackLastPositionTime)
        {
            return false;
        }
        else
        {
            var pos = cs.VehiclePositionAlt;
            bool jumped = trackLastPosition != null &&
                          trackLastPosition.GetDistance(pos) > 60.0 * (cs.LastVehiclePositionUpdate - trackLastPositionTime).TotalSeconds + TrackJumpMarginM;
            trackLastPosition = pos;
            trackLastPositionTime = cs.LastVehiclePositionUpdate;
            return jumped;
        }
    }
}
