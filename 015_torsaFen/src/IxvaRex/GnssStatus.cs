using System;
using torsaFen.SeldaTra;
using MavLinkNet;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// The GNSS info card state: on/off from the vehicle, plus the receiver's condition
    /// (data, fix, satellites).
    /// </summary>
    public class GnssStatus
    {
        /// <summary>
        /// The GNSS switch parameter: 0 means the receiver data is used
        /// </summary>
        const string SwitchParam = "SENS_GNSS_OFF";

        /// <summary>
        /// 0 means the vehicle has no GNSS at all
        /// </summary>
        const string HasGnssParam = "SYS_HAS_GPS";
        /// <summary>
        /// No heartbeat for longer than this: lost connection
        /// </summary>
        const double LinkTimeoutS = 3.0;
        /// <summary>
        /// After the connection, before the first receiver packet or parameter answer
        /// </summary>
        const double FirstDataGraceS = 3.0;
        /// <summary>
        /// No GPS_RAW_INT for longer than this means data lost
        /// </summary>
        const double DataTimeoutS = 3.0;
        /// <summary>
        /// Satellite count that marks stopped receiver data
        /// </summary>
        const byte DataStoppedSatellites = 255;

        /// <summary>
        /// The GNSS switch: SENS_GNSS_OFF when the vehicle reports it; otherwise derived from
        /// the receiver data once the parameters are complete; otherwise unknown
        /// </summary>
        public enum SwitchState
        {
            Unknown,
            On,
            Off,
        }

        /// <summary>
        /// The card's state
        /// </summary>
        public enum DisplayState
        {
            /// <summary>
            /// The connection is lost (no heartbeat for more than 3 s)
            /// </summary>
            NotConnected,
            /// <summary>
            /// The vehicle has no GNSS at all (SYS_HAS_GPS 0)
            /// </summary>
            NotConfigured,
            /// <summary>
            /// Connected, the vehicle has not reported the switch and the receiver data yet
            /// </summary>
            Waiting,
            /// <summary>
            /// GNSS off (SENS_GNSS_OFF not 0): the receiver data is not used
            /// </summary>
            Off,
            /// <summary>
            /// GNSS on but no GPS_RAW_INT ever
            /// </summary>
            NoData,
            /// <summary>
            /// GNSS on but the data stopped
            /// </summary>
            DataLost,
            /// <summary>
            /// GNSS on, data arrives, but no fix
            /// </summary>
            NoFix,
            /// <summary>
            /// GNSS just switched on: the receiver has a fix but the UAV position does not
            /// match it yet
            /// </summary>
            SwitchingOn,
            /// <summary>
            /// GNSS on, data and fix good, the UAV is on the receiver position
            /// </summary>
            On,
        }

        /// <summary>
        /// Owned by the caller; this class only reads from it and requests parameters through it.
        /// </summary>
        readonly MAVConnection connection;

        //tracking of the current connection: a new one resets the switch history
        MAVCurrentState trackedState;
        /// <summary>
        /// previousSwitch and switchingOn together detect an Off-to-On change seen within the same
        /// connection.
        /// </summary>
        SwitchState previousSwitch = SwitchState.Unknown;
        bool switchingOn;
        /// <summary>
        /// MinValue marks that the current link has not been seen up yet. The parameter request and
        /// the grace time hang on this.
        /// </summary>
        DateTime connectedSince = DateTime.MinValue;

        /// <summary>
        /// The switch value from the autopilot
        /// </summary>
        public SwitchState Switch { get; private set; }

        /// <summary>
        /// The card state
        /// </summary>
        public DisplayState State { get; private set; }

        /// <summary>
        /// The card text (exact strings: GPS, GPS ON, GPS OFF, NO GPS)
        /// </summary>
        public string Text { get; private set; } = "GPS";

        /// <summary>
        /// The card tooltip (data details: satellites, data age, vehicle condition)
        /// </summary>
        public string Tooltip { get; private set; } = "UAV not connected";

        /// <summary>
        /// ColorTheme level of the card
        /// </summary>
        public ColorTheme.StatusLevel Level { get; private set; } = ColorTheme.StatusLevel.Inactive;

        /// <summary>
        /// "Satellites: N"
        /// </summary>
        public string SatellitesText { get; private set; } = "Satellites: -";

        /// <summary>
        /// ColorTheme level of the satellites item
        /// </summary>
        public ColorTheme.StatusLevel SatellitesLevel { get; private set; } = ColorTheme.StatusLevel.Inactive;

        public GnssStatus(MAVConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Recomputes the state from the vehicle data. Call it each second and when the
        /// vehicle data changes (heartbeat, GPS, parameters).
        /// </summary>
        public void Refresh()
        {
            MAVCurrentState state = connection.CurrentState;
            // The link counts as up only with a heartbeat younger than 3 s. An empty heartbeat
            // means none has arrived yet.
            var linkUp = connection.IsConnected && !state.HeartBeat.IsEmpty && state.HeartBeat.GetAgeSeconds < LinkTimeoutS;

            // a new connection starts a fresh history
            if (!linkUp || !ReferenceEquals(state, trackedState))
            {
                connectedSince = DateTime.MinValue;
                trackedState = state;
                previousSwitch = SwitchState.Unknown;
                switchingOn = false;
            }

            if (!linkUp)
            {
                Switch = SwitchState.Unknown;
                Show(DisplayState.NotConnected, "GPS", ColorTheme.StatusLevel.Inactive, "UAV not connected");
                ShowSatellites(null);
                return;
            }
            // Runs once per link-up. It starts the grace period and asks for the two parameters
            // that the card depends on.
            if (connectedSince == DateTime.MinValue)
            {
                connectedSince = DateTime.Now;
                RequestParameters();
            }

            UasGpsRawInt gps = state.GpsRawInt;
            // Without this guard the age computed from MinValue would be huge and would wrongly
            // read as lost data.
            var hasGpsData = state.LastGpsRawIntUpdate != DateTime.MinValue;
            var dataAge = (DateTime.Now - state.LastGpsRawIntUpdate).TotalSeconds;
            // Data counts as good only when it is fresh and the receiver does not report 255
            // satellites, which marks stopped data.
            var dataGood = hasGpsData && dataAge < DataTimeoutS && gps.SatellitesVisible != DataStoppedSatellites;
            var dataLost = hasGpsData && !dataGood;
            // Only a 3D fix or better counts as a fix; 2D is shown as NoFix.
            var haveFix = dataGood && gps.FixType >= GpsFixType.GPS_FIX_TYPE_3D_FIX;

            Switch = ReadSwitch(dataGood, gps.FixType);
            ShowSatellites(dataGood ? (int?)gps.SatellitesVisible : null);

            // Only a seen Off-to-On change starts SwitchingOn. Going from Unknown to On, as on
            // connecting, does not.
            if (previousSwitch == SwitchState.Off && Switch == SwitchState.On)
            {
                switchingOn = true;
            }
            if (Switch != SwitchState.On)
            {
                switchingOn = false;
            }
            previousSwitch = Switch;

            var hasGnss = VehicleHasGnss();
            var justConnected = (DateTime.Now - connectedSince).TotalSeconds < FirstDataGraceS;

            // This compares with false on purpose: a null (parameter not yet known) must not show
            // NotConfigured. Any received GPS data overrides the parameter.
            if (!hasGpsData && hasGnss == false)
            {
                // the parameter says the vehicle has no GNSS at all
                Show(DisplayState.NotConfigured, "GPS", ColorTheme.StatusLevel.Inactive, "No GNSS on this vehicle (SYS_HAS_GPS 0)");
                return;
            }
            // For the first 3 s after link-up, missing GPS data is not yet reported as NoData.
            if (Switch == SwitchState.Unknown || (!hasGpsData && justConnected))
            {
                Show(DisplayState.Waiting, "GPS", ColorTheme.StatusLevel.Inactive, "Waiting for the vehicle");
                return;
            }
            if (Switch == SwitchState.Off)
            {
                Show(DisplayState.Off, "GPS OFF", ColorTheme.StatusLevel.Alarm,
                    $"GNSS OFF: receiver data not used\nReceiver: {DescribeReceiver(hasGpsData, dataLost, dataAge, gps)}");
                return;
            }

            // GNSS is on
            if (!hasGpsData)
            {
                Show(DisplayState.NoData, "NO GPS", ColorTheme.StatusLevel.Alarm, "No data from the GNSS receiver (not connected?)");
                return;
            }
            if (dataLost)
            {
                Show(DisplayState.DataLost, "NO GPS", ColorTheme.StatusLevel.Alarm,
                    string.Format("GPS data lost {0:F0} s ago", dataAge));
                return;
            }
            if (!haveFix)
            {
                Show(DisplayState.NoFix, "NO GPS", ColorTheme.StatusLevel.Alarm, DescribeNoFix(gps));
                return;
            }

            // GNSS on, data and fix good. Right after the switch the UAV position still
            // comes from another sensor until the receiver position passes the filter.
            if (switchingOn && !UavOnReceiver())
            {
                Show(DisplayState.SwitchingOn, "GPS ON", ColorTheme.StatusLevel.Warning,
                    $"GNSS ON in progress: the UAV position is not on the receiver yet\nReceiver: {DescribeFix(gps)}");
                return;
            }
            switchingOn = false;
            Show(DisplayState.On, "GPS ON", ColorTheme.StatusLevel.Good, $"GNSS ON\nReceiver: {DescribeFix(gps)}");
        }

        /// <summary>
        /// The UAV position against the direct GPS data
        /// </summary>
        private bool UavOnReceiver()
        {
            UavPositionStatus uavPosition = connection.UavPosition;
            // Refreshed here so that the comparison uses the current positions, not the last ones
            // computed.
            uavPosition.Refresh();
            return uavPosition.UavOnReceiver;
        }

        /// <summary>
        /// Reads the GNSS switch from the autopilot. The parameter when it is synced;
        /// otherwise unknown until the parameters are complete, then derived from the
        /// receiver data.
        /// </summary>
        private SwitchState ReadSwitch(bool dataFresh, GpsFixType fix)
        {
            // A synced parameter always wins over deriving the switch from the data.
            MAVLinkParam param = connection.ParamList[SwitchParam];
            if (param != null)
            {
                // SENS_GNSS_OFF 0: the receiver data is used
                return param.GetValue() == 0 ? SwitchState.On : SwitchState.Off;
            }
            // Complete means every parameter the vehicle announced has arrived. Only then is a
            // missing SENS_GNSS_OFF taken as meaning the vehicle has no such parameter.
            bool parametersComplete = connection.ParamsCount > 0 && connection.ParamList.Count >= connection.ParamsCount;
            if (!parametersComplete)
            {
                return SwitchState.Unknown;
            }
            // no switch parameter: fresh data without a fix counts as off
            return dataFresh && fix == GpsFixType.GPS_FIX_TYPE_NO_FIX ? SwitchState.Off : SwitchState.On;
        }

        /// <summary>
        /// SYS_HAS_GPS from the autopilot; null while it is not synced or the autopilot has no GPS parameter
        /// </summary>
        private bool? VehicleHasGnss()
        {
            MAVLinkParam param = connection.ParamList[HasGnssParam];
            return param == null ? (bool?)null : param.GetValue() != 0;
        }

        private void RequestParameters()
        {
            connection.GetParam(SwitchParam, false, 5, 1500);
            connection.GetParam(HasGnssParam, false, 3, 1500);
        }

        /// <summary>
        /// The receiver's condition for the tooltip
        /// </summary>
        private static string DescribeReceiver(bool anyData, bool dataLost, double dataAge, UasGpsRawInt gps)
        {
            if (!anyData)
            {
                return "no data";
            }
            if (dataLost)
            {
                return string.Format("data lost {0:F0} s ago", dataAge);
            }
            // Below a 3D fix the no-fix wording is lowercased to fit after "Receiver:".
            return gps.FixType < GpsFixType.GPS_FIX_TYPE_3D_FIX ? DescribeNoFix(gps).ToLowerInvariant() : DescribeFix(gps);
        }

        private static string DescribeNoFix(UasGpsRawInt gps)
        {
            return gps.SatellitesVisible == 0 ? "No satellites" : $"No position ({gps.SatellitesVisible} satellites)";
        }

        private static string DescribeFix(UasGpsRawInt gps)
        {
            string fix;
            switch (gps.FixType)
            {
                case GpsFixType.GPS_FIX_TYPE_DGPS:
                    fix = "DGPS";
                    break;
                case GpsFixType.GPS_FIX_TYPE_RTK_FLOAT:
                    fix = "RTK float";
                    break;
                case GpsFixType.GPS_FIX_TYPE_RTK_FIXED:
                    fix = "RTK fixed";
                    break;
                case GpsFixType.GPS_FIX_TYPE_STATIC:
                    fix = "static";
                    break;
                case GpsFixType.GPS_FIX_TYPE_PPP:
                    fix = "PPP";
                    break;
                default:
                    fix = "3D fix";
                    break;
            }
            var text = $"{fix}, {gps.SatellitesVisible} satellites";
            // HAcc is in millimetres; 0 and values of 1 km or more are not shown. Example: 1500 is
            // shown as ±1.5 m.
            if (gps.HAcc > 0 && gps.HAcc < 1_000_000)
            {
                text += string.Format(", ±{0:F1} m", gps.HAcc / 1000.0);
            }
            return text;
        }

        private void Show(DisplayState state, string text, ColorTheme.StatusLevel level, string tooltip)
        {
            State = state;
            Text = text;
            Level = level;
            Tooltip = tooltip;
        }
        private void ShowSatellites(int? satellites)
        {
            if (satellites == null)
            {
                SatellitesText = "Satellites: -";
                SatellitesLevel = ColorTheme.StatusLevel.Inactive;
                return;
            }
            SatellitesText = $"Satellites: {satellites}";
            // 12 or more satellites is Good, 6 to 11 is Warning, and fewer than 6 is Alarm.
            SatellitesLevel = satellites >= 12 ? ColorTheme.StatusLevel.Good :
                satellites >= 6 ? ColorTheme.StatusLevel.Warning : ColorTheme.StatusLevel.Alarm;
        }
    }
}
