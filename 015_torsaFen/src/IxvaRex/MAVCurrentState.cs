/*
 * Keeps the latest MAVLink telemetry for one vehicle and turns it into display values, most of
 * them tagged with DisplayText. Fields hold the last message of each kind, and properties derive
 * values from those messages on every read. VehiclePositionUpdate is the entry point for each new
 * fix. It stores the coordinates, refreshes the ground correction through updateGroundCorrection
 * and RaisedLevel, checks the AGL limit and adds to the distance travelled; the AGL, terrain and
 * target-altitude getters then depend on that correction. Commanded targets go in through
 * SetTargetGlobalInt and reported ones through ApplyReportedTarget, and the read-once
 * TargetGlobalIntUpdated flag signals changes between them. Some getters change state as they are
 * read: battery integration, airspeed smoothing, the HIGHRES_IMU request flag and the shared
 * guided flag.
 */
using System;
using System.Collections.Generic;
using GMap.NET;
using torsaFen.SeldaTra;
using Utilities;
using Common = torsaFen.Common;
using GMap.NET.WindowsForms.Markers;
using System.Resources;
using System.Windows.Forms;
using torsaFen.IxvaRex;
using MavLinkNet;
using static Utilities.MathHelper;
using System.Collections.Concurrent;
using System.Linq;
using torsaFen.IxvaRex.Heartbeat_decoder;
using DarkUI.Forms;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Clone is a shallow MemberwiseClone, so a clone shares every message object, list, lock and
    /// the RaisedLevel with its source. Only value-type fields are copied independently. The static
    /// ADS-B list is shared by all instances regardless.
    /// </summary>
    public class MAVCurrentState : ICloneable
    {
        /// <summary>
        /// Chooses how ApplyReportedTarget and GuidedPositionYaw read the target's yaw fields. When
        /// false, the sign of YawRate carries direction, and yaw is kept only while the report
        /// echoes the commanded position.
        /// </summary>
        public bool isV1_11;
        internal MAVSensors sensors_enabled = new MAVSensors();
        internal MAVSensors sensors_health = new MAVSensors();
        internal MAVSensors sensors_present = new MAVSensors();
        /// <summary>
        /// Latched state of the AGL limit warning. VehiclePositionUpdate sets it on the first fix
        /// above AglAltitudeMax and clears it on the first fix below, so the map message is pushed
        /// once per crossing rather than on every position.
        /// </summary>
        public bool AglAltitudeMaxWaring = false;

        public ulong TimestampBootLast;
        /// <summary>
        /// Raised by the InternalTemperatureDegC getter when no temperature is found or the
        /// HIGHRES_IMU data is past half the validity timeout; nothing in this class lowers it
        /// again.
        /// </summary>
        public bool requestHiresImu;

        /// <summary>
        /// Above this relative altitude an armed vehicle no longer refreshes the ground correction.
        /// </summary>
        const double GroundCorrectionMaxAboveTakeOffM = 10.0;
        /// <summary>How long ahead to look for terrain while the vehicle
        /// is flying.</summary>
        const double TerrainLookAheadSec = 3.0;
        /// <summary>Seconds without a CaldeLia message after which the NV link counts as lost.</summary>
        const double NvLinkTimeoutS = 10.0;

        /// <summary>
        /// Running value behind NavTargetAirspeed. Because it starts at 0, the first read returns
        /// only half of the rounded target.
        /// </summary>
        private float _targetairspeed = 0;
        /// <summary>
        /// Firmware Version
        /// </summary>
        uint _majorVersion, _minorVersion, _patchVersion;
        /// <summary>
        /// Last target latitude and longitude in degrees ×1e7, recorded by SetTargetGlobalInt and
        /// zeroed by ForgetCommandedTarget. ApplyReportedTarget compares reports against them to
        /// decide whether the commanded yaw still applies.
        /// </summary>
        private int _commandedLatInt;
        private int _commandedLonInt;
        /// <summary>
        /// Echo tolerance in 1e-7 degree units: 500 is 0.00005°, roughly 5.6 m of latitude.
        /// </summary>
        private const int SameTargetTolerance_e7 = 500;
        /// <summary>
        /// Pending-change flag behind TargetGlobalIntUpdated; the first read after a change
        /// consumes it.
        /// </summary>
        private bool _targetGlobalIntUpdated;

        public MavLinkNet.UasV2Extension.SysReport NvSysReport;
        public MavLinkNet.UasV2Extension.LosReport NvLosReport;
        public MavLinkNet.UasV2Extension.GndCrsReport NvGndCrsReport;
        /// <summary>
        /// Gimbal angles written through the NV_Pitch and NV_Roll setters, returned only while
        /// MountOrientation is not valid or holds NaN.
        /// </summary>
        private float _sys_report_pitch;
        private float _sys_report_roll;
        /// <summary>
        /// Recreated as an empty list by ResetInternals.
        /// </summary>
        public List<PointLatLng> gimbal_los_points;

        /// <summary>
        /// Last time-in-air figure computed while armed; timeInAir keeps returning it after the
        /// vehicle disarms.
        /// </summary>
        private int _flightTimeSec;

        /// <summary>
        /// NAMED DEBUG_VECT messages by Name. See: http://mavlink.org/messages/common#DEBUG_VECT
        /// </summary>
        public Dictionary<string, UasDebugVect> debugPackets = new Dictionary<string, UasDebugVect>();
        /// <summary>
        /// Guards debugPackets in getDebugPacket and clearDebugPacket. Any other code touching the
        /// dictionary has to take the same lock to stay consistent with them.
        /// </summary>
        public object debugPacketsLock = new object();

        public UasHighLatency HighLatency = new UasHighLatency();
        public UasHighLatency2 HighLatency2 = new UasHighLatency2();

        [DisplayText("Vertical Speed", float.NaN, float.NaN, 1, MeasurementType.Speed)]
        public float VerticalSpeed { get; set; } = float.NaN;
        
        /// <summary>
        /// Set only by VehiclePositionUpdate, to the local clock time of the last fix.
        /// </summary>
        public DateTime LastVehiclePositionUpdate { get; private set; } = DateTime.MinValue;
        public UasCurrentMode CurrentMode = new UasCurrentMode();
        public Px4DecodedMode CustomMode = new Px4DecodedMode();
        public Px4DecodedMode CustomModeHl2 = new Px4DecodedMode();
        public Px4DecodedMode IntendedCustomMode = new Px4DecodedMode();
        public UasHeartbeat HeartBeat = new UasHeartbeat();
        public UasSysStatus SysStatus = new UasSysStatus();
        public UasBatteryStatus BatteryStatusVehicle = new UasBatteryStatus();
        public UasBatteryStatus BatteryStatusPayload = new UasBatteryStatus();
        public DateTime LastGpsUpdate { get; set; } = DateTime.MinValue;
        public DateTime LastGpsRawIntUpdate { get; set; } = DateTime.MinValue;
        public UasGpsRawInt GpsRawInt = new UasGpsRawInt();
        /// <summary>
        /// NaN until updateGroundCorrection takes a sample on the ground over SRTM terrain. While
        /// it is NaN, GroundCorrection falls back to the home position.
        /// </summary>
        double groundCorrectionOnGround = double.NaN;
        /// <summary>
        /// Built once per instance at construction, with limits read from settings by
        /// raisedLevelWithLimitsFromSettings.
        /// </summary>
        public readonly RaisedLevel RaisedLevel = raisedLevelWithLimitsFromSettings();
        /// <summary>
        /// Time of the last ALTITUDE data. updateGroundCorrection passes Altitude.AltitudeMonotonic
        /// to RaisedLevel only while this is younger than TerrainLookAheadSec, otherwise NaN.
        /// </summary>
        public DateTime AltitudeTime = DateTime.MinValue;
        public UasGps2Raw Gps2Raw = new UasGps2Raw();
        public UasAttitudeTarget AttitudeTarget = new UasAttitudeTarget();
        public UasAttitude Attitude = new UasAttitude();
        public UasGlobalPositionInt GlobalPositionInt = new UasGlobalPositionInt();
        public DateTime LastGlobalPositionUpdate { get; set; } = DateTime.MinValue;
        public UasLocalPositionNed LocalPositionNed = new UasLocalPositionNed();
        public UasMissionCurrent MissionCurrent = new UasMissionCurrent();
        public UasNavControllerOutput NavControllerOutput = new UasNavControllerOutput();
        /// <summary>
        /// NaN until assigned, which makes NavTargetAltitude NaN as well.
        /// </summary>
        public double NavTargetAltitudeAmsl { get; set; } = Double.NaN;
        public UasRcChannels RcChannels = new UasRcChannels();
        public DateTime RcChannelsTime = DateTime.MinValue;
        public UasRcChannelsOverride RcChannelsOverride = new UasRcChannelsOverride();
        public UasPositionTargetLocalNed PositionTargetLocalNed = new UasPositionTargetLocalNed();
        public UasHighresImu HighResImu = new UasHighresImu();
        public UasScaledImu UasScaledImu = new UasScaledImu();
        public UasScaledPressure UasScaledPressure = new UasScaledPressure();
        public UasRawImu UasRawImu = new UasRawImu();
        public UasScaledImu2 UasScaledImu2 = new UasScaledImu2();
        public UasScaledImu3 UasScaledImu3 = new UasScaledImu3();
        public UasActuatorControlTarget ActuatorControlTargetMC = new UasActuatorControlTarget();
        public UasActuatorControlTarget ActuatorControlTargetFW = new UasActuatorControlTarget();
        public UasPositionTargetGlobalInt PositionTargetGlobalInt = new UasPositionTargetGlobalInt() { Yaw = float.NaN, /*unknown by default*/ YawRate = 150 /*safe default for older firmwares that used YawRate sign as direction flag*/ };
        /// <summary>
        /// Yaw given with the last SetTargetGlobalInt. On firmware before 1.11, ApplyReportedTarget
        /// copies it back into the target while reports echo the commanded position.
        /// </summary>
        float _commandedYaw = float.NaN;
        public DateTime LastTargetReportAt { get; private set; } = DateTime.MinValue;

        public UasVfrHud VfrHud = new UasVfrHud();
        public UasAltitude Altitude = new UasAltitude();
        public UasHomePosition HomePosition = new UasHomePosition();

        public UasExtendedSysState ExtendedSysState = new UasExtendedSysState();
        public UasWindCov WindCov = new UasWindCov();
        public UasMountOrientation MountOrientation = new UasMountOrientation();
        public UasRadioStatus RadioStatus = new UasRadioStatus();
        public UasRadioStatus RadioStatusLte = new UasRadioStatus();
        public UasEstimatorStatus EstimatorStatus = new UasEstimatorStatus();
        public DateTime LastEstimatorStatusUpdate { get; set; } = DateTime.MinValue;
        Utilities.PointLatLngAlt _movingbase = new Utilities.PointLatLngAlt();

        /// <summary>
        /// Arming and take-off times start at 0. timeInAir subtracts ArmingTimeUtc from the
        /// attitude boot time.
        /// </summary>
        public UasFlightInformation FlightInformation = new UasFlightInformation() { ArmingTimeUtc = 0, TakeoffTimeUtc = 0 };
        public UasStorageInformation _storageInformation = new UasStorageInformation();

        /// <summary>
        /// Starts as NaN, and NaN compares false with 4. The first assignment to
        /// telemetryLostSeconds can therefore raise the lost event but never the recover event.
        /// </summary>
        float _telemetryLostSeconds = float.NaN;

        public MAVCurrentState()
        {
            ResetInternals();
        }

        //
        // UTIL
        //

        public int AglAltitudeMax
        {
            get
            {
                // Takes the GF_MAX_VER_DIST parameter when the connection's parameter list holds a
                // non-zero value for it; a missing or zero parameter gives 2000 m. This runs on
                // every position update.
                if (MainView.MavConnection != null && MainView.MavConnection.ParamList != null && MainView.MavConnection.ParamList.ContainsKey("GF_MAX_VER_DIST") &&
                    (int)MainView.MavConnection.ParamList["GF_MAX_VER_DIST"] != 0)
                    return (int)MainView.MavConnection.ParamList["GF_MAX_VER_DIST"];
                return 2000;
            }
        }

        /// <summary>
        /// Clears the per-connection accumulators and restarts connectedTime. Message objects, the
        /// position, HasVehiclePosition and the ground correction are left unchanged.
        /// </summary>
        public void ResetInternals()
        {
            VehicleBatteryUsed = 0;

            lastcurrent = DateTime.MinValue;
            // With lastcurrent at MinValue, the next VehicleBatteryCurrent read restarts its mAh
            // integration from the current datetime instead of integrating across the reset.
            datetime = DateTime.MinValue;
            caldeliaMessageSeen = DateTime.MinValue;
            connectedTime = DateTime.Now;
            gimbal_los_points = new List<PointLatLng>();

            gndCrsAlt = 0.0f;
            gndCrsLat = 0.0f;
            gndCrsLon = 0.0f;

            _telemetryLostSeconds = float.NaN;

            _storageInformation = new UasStorageInformation();

            distTraveled = 0;

            TimestampBootLast = 0;            
        }

        /// <summary>
        /// MemberwiseClone copies references, so the returned state shares its messages and
        /// collections with this one.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        // debug packets
        public UasDebugVect getDebugPacket(string debugValue)
        {
            // get value
            lock (debugPacketsLock)
            {
                // Returns null both for names never seen and for names cleared by
                // clearDebugPacket.
                if (debugPackets.ContainsKey(debugValue))
                {
                    return debugPackets[debugValue];
                }
            }
            return null;
        }

        public void clearDebugPacket(string debugValue)
        {
            lock (debugPacketsLock)
            {
                if (debugPackets.ContainsKey(debugValue))
                {
                    // Keeps the key and stores null instead of removing the entry.
                    debugPackets[debugValue] = null;
                }
            }
        }

        public DateTime connectedTime { get; set; }

        /// <summary>
        /// Clock for the battery integration in VehicleBatteryCurrent. This class only resets it,
        /// so the integration step is zero unless it moves forward between reads.
        /// </summary>
        public DateTime datetime { get; set; }

        /// <summary>
        /// Time of the last CaldeLia message; NV_Connected compares the clock against it.
        /// </summary>
        public DateTime caldeliaMessageSeen { get; set; }

        DateTime lastcurrent { get; set; }

        [DisplayText("Internal Temperature", float.NaN, 90, 2, MeasurementType.Temperature)]
        public int InternalTemperatureDegC
        {
            get
            {
                // Starts at 0, so the Max calls ignore sub-zero readings from the scaled sources.
                // A result of exactly 0 is also treated below as having no reading.
                float tempDegC = 0.0f;
                // HIGHRES_IMU reports degrees Celsius directly; a value of 200 or more is skipped.
                if (HighResImu.IsValid && HighResImu.Temperature < 200)
                {
                    tempDegC = HighResImu.Temperature;
                }
                // The scaled, raw and pressure sources report centidegrees, so 4550 becomes 45.5
                // °C. Zero and values of 20000 (200 °C) or more are skipped, and the hottest valid
                // source wins.
                if (UasScaledImu.IsValid && UasScaledImu.Temperature != 0 && UasScaledImu.Temperature < 20000)
                {
                    tempDegC = Math.Max(tempDegC, UasScaledImu.Temperature * 0.01f);
                }
                if (UasScaledImu2.IsValid && UasScaledImu2.Temperature != 0 && UasScaledImu2.Temperature < 20000)
                {
                    tempDegC = Math.Max(tempDegC, UasScaledImu2.Temperature * 0.01f);
                }
                if (UasScaledImu3.IsValid && UasScaledImu3.Temperature != 0 && UasScaledImu3.Temperature < 20000)
                {
                    tempDegC = Math.Max(tempDegC, UasScaledImu3.Temperature * 0.01f);
                }
                if (UasRawImu.IsValid && UasRawImu.Temperature != 0 && UasRawImu.Temperature < 20000)
                {
                    tempDegC = Math.Max(tempDegC, UasRawImu.Temperature * 0.01f);
                }
                if (UasScaledPressure.IsValid && UasScaledPressure.Temperature != 0 && UasScaledPressure.Temperature < 20000)
                {
                    tempDegC = Math.Max(tempDegC, UasScaledPressure.Temperature * 0.01f);
                }
                // Requests HIGHRES_IMU when nothing was found or its data has passed half the
                // validity timeout, so each display refresh can set the flag.
                if(tempDegC == 0.0f || HighResImu.GetAgeSeconds > UasMessage.VALID_TIMEOUT_S * 0.5)
                {
                    requestHiresImu = true;
                }
                // Math.Round sends midpoints to the even integer: 45.5 gives 46, and 44.5 gives
                // 44.
                return (int)Math.Round(tempDegC);
            }
        }

        /// <summary>
        /// Metres added by VehiclePositionUpdate between consecutive fixes while armed; zeroed by
        /// ResetInternals.
        /// </summary>
        [DisplayText("Traveled Distance", float.NaN, float.NaN, 0, MeasurementType.Distance)]
        public float distTraveled { get; set; }

        [DisplayText("Distance Sensor", float.NaN, float.NaN, 1, MeasurementType.Altitude)]
        public float dist_sensor { get; set; }

        // from enum MAV_PROTOCOL_CAPABILITY
        public uint Capabilities { get; set; }

        #region VEHICLE POSITION
        public void VehiclePositionUpdate(int latitude_e7, int longitude_e7, int alt_mm)
        {
            // Captured before the flag is set, so the first fix is not counted as movement from
            // the default lastpos.
            var hadPosition = HasVehiclePosition;
            // Example: latitude_e7 473977420 gives 47.397742°, and alt_mm 488000 gives 488 m ASL.
            VehicleLatitude = latitude_e7 / 1e7;
            VehicleLongitude = longitude_e7 / 1e7;
            VehicleAltitudeASL = alt_mm / 1000f;            
            HasVehiclePosition = true;
            LastVehiclePositionUpdate = DateTime.Now;
            // Runs after the new coordinates are stored and before the AGL check, because
            // VehicleAltitudeAGL depends on the correction refreshed here.
            updateGroundCorrection();
            

            // A NaN AGL (no terrain frame) compares false, so it clears the warning rather than
            // raising it.
            if ((VehicleAltitudeAGL > AglAltitudeMax))
            {
                if (!AglAltitudeMaxWaring)
                {
                    AglAltitudeMaxWaring = true;
                    MainView._dockMap.MainMap.ShowWarningOverlay = true;
                    MainView._dockMap.MainMap.CleanWarningMessages();
                    MainView._dockMap.MainMap.PushWarningMessage(string.Format("Vechicle exceeds {0}m", AglAltitudeMax), System.Drawing.Color.Red);
                }
            } else
            {
                if (AglAltitudeMaxWaring)
                {
                    AglAltitudeMaxWaring = false;
                    MainView._dockMap.MainMap.ShowWarningOverlay = false;
                }
            }

            // Only armed movement is summed. lastpos is updated on every fix, so a stretch moved
            // while disarmed is not added on the next armed fix.
            if (hadPosition && IsVehicleArmed)
            {
                distTraveled += (float)lastpos.GetDistance(VehiclePosition);
            }

            lastpos = VehiclePosition;
        }
            

        /// <summary>
        /// Set by the first VehiclePositionUpdate and never cleared in this class. The AGL and
        /// target-altitude getters return NaN until it is set.
        /// </summary>
        public bool HasVehiclePosition { get; private set; }
        Utilities.PointLatLngAlt lastpos = new Utilities.PointLatLngAlt();
        /// <summary>
        /// Tests bit 128 of the heartbeat base mode, the MAVLink safety-armed flag.
        /// </summary>
        public bool IsVehicleArmed { get { return ((byte)HeartBeat.BaseMode & 128) == 128; } }
        public bool IsVehicleLandet { get { return (byte)HeartBeat.SystemStatus == 3; } }
        public bool IsVehicleFailsafe { get { return (byte)HeartBeat.SystemStatus == 5; } }
        public string VehicleFlightMode
        {
            get
            {
                // Bit 0x01 of the base mode is the MAVLink custom-mode-enabled flag. Without it,
                // or without a mode list or a match, the result is "Unknown".
                if (((byte)HeartBeat.BaseMode & 0x01) != 0)
                {
                    List<KeyValuePair<Common.Modes2Name, string>> avalableModesList = Common.getAvailableModesList();
                    if (avalableModesList != null)
                    {
                        foreach (KeyValuePair<Common.Modes2Name, string> mode in avalableModesList)
                        {
                            // Each known mode is encoded with the main mode in bits 16–23 and the
                            // sub mode in bits 24–31, then compared with the heartbeat custom
                            // mode. Main 4 with sub 3 gives 0x03040000, and the first match wins.
                            if ((mode.Key.main_mode << 16) + (mode.Key.sub_mode << 24) == HeartBeat.CustomMode)
                            {
                                // Any mode other than LOITER clears the shared
                                // MainView.isGuidedModeSet once more than 2 s have passed since
                                // isGuidedModeSetTime, so reading this property can change global
                                // state.
                                if (mode.Value.ToString() != "LOITER")
                                {
                                    if (MainView.isGuidedModeSetTime.AddSeconds(2) < DateTime.Now)
                                        MainView.isGuidedModeSet = false;
                                }
                                return mode.Value.ToString();
                            }
                        }
                    }

                }
                return "Unknown";
            }
        }

        [DisplayText("Battery Voltage (V)")]
        public double VehicleBateryVoltage
        {
            get
            {
                double batteryVoltage = SysStatus.VoltageBattery / 1000f;
                return batteryVoltage * 0.4f + batteryVoltage * 0.6f;
            }
        }

        [DisplayText("Battery Percentage (%)", 15, float.NaN, 2, MeasurementType.None)]
        public int VehicleBatteryRemaining
        {
            get
            {
                // Clamps to 0..100, so the MAVLink unknown value -1 reads as 0.
                // VehicleBatteryRemainingKnown is what tells "unknown" apart from "empty".
                int remaining = SysStatus.BatteryRemaining;
                if (remaining < 0)
                {
                    remaining = 0;
                }
                if (remaining > 100)
                {
                    remaining = 100;
                }
                return remaining;
            }
        }

        public bool VehicleBatteryRemainingKnown
        {
            get
            {
                return SysStatus.IsValid && SysStatus.BatteryRemaining >= 0;
            }
        }
        public bool VehicleBatteryVoltageKnown
        {
            get
            {
                // Both 0 and 65535 (UINT16_MAX) mean that no voltage was reported.
                return SysStatus.IsValid && SysStatus.VoltageBattery > 0 && SysStatus.VoltageBattery != 65535;
            }
        }

        [DisplayText("Battery Current (A)")]
        public float VehicleBatteryCurrent
        {
            get
            {
                try
                {
                    // SYS_STATUS current is in centiamps: 1250 becomes 12.5 A.
                    float batteryCurrent = SysStatus.CurrentBattery / 100f;
                    // On the first read the integration starts at the current datetime, so nothing
                    // is added for time before that.
                    if (lastcurrent == DateTime.MinValue)
                        lastcurrent = datetime;

                    // check if the current is not -1 which is the "its not set" value
                    if (batteryCurrent == -0.01f)
                    {
                        return 0;
                    }

                    // A * 1000 * h = mAh
                    VehicleBatteryUsed += ((batteryCurrent * 1000 * (datetime - lastcurrent).TotalHours));

                    lastcurrent = datetime;

                    return batteryCurrent;
                }
                catch
                {
                    return -1;
                } // bad sensor
            }
        }

        /// <summary>
        /// mAh integrated by the VehicleBatteryCurrent getter. This is separate from
        /// VehicleBatteryConsumed, which is the autopilot's own BATTERY_STATUS figure.
        /// </summary>
        public double VehicleBatteryUsed { get; set; }

        [DisplayText("Battery Used (mAh)")]
        public int VehicleBatteryConsumed
        {
            get
            {
                return BatteryStatusVehicle.CurrentConsumed;
            }
        }

        [DisplayText("Battery Watts")]
        public int VehicleBatteryWatts
        {
            get
            {
                // BATTERY_STATUS current in centiamps times the SYS_STATUS voltage: 1500 cA at 16
                // V gives 240 W, truncated to an int.
                return (int)(BatteryStatusVehicle.CurrentBattery * 0.01f * VehicleBateryVoltage);
            }
        }

        [DisplayText("Battery Remaining (H:M)")]
        public string VehicleBatteryTimeRemaining
        {
            get
            {
                // TimeRemaining is in seconds and is shown as hours and minutes: 5430 s reads as
                // 01:30.
                TimeSpan t = TimeSpan.FromSeconds(BatteryStatusVehicle.TimeRemaining);

                string answer = string.Format("{0:D2}:{1:D2}",
                t.Hours,
                t.Minutes);
                return answer;
            }
        }

        [DisplayText("Payload Used (mAh)")]
        public int PayloadBatteryConsumed
        {
            get
            {
                return BatteryStatusPayload.CurrentConsumed;
            }
        }

        [DisplayText("Payload Watts")]
        public int PayloadBatteryWatts
        {
            get
            {
                // Multiplies by the vehicle battery voltage, since no payload voltage is read
                // here.
                return (int)(BatteryStatusPayload.CurrentBattery * 0.01f * VehicleBateryVoltage);
            }
        }

        [DisplayText("Payload Current (A)")]
        public float PayloadBatteryCurrent
        {
            get
            {
                return (BatteryStatusPayload.CurrentBattery * 0.01f);
            }
        }

        [DisplayText("GPS Status")]
        public int VehicleGPS_Status { get { return (int)GpsRawInt.FixType; } }
        public float VehicleGPS_HDOP
        {
            get
            {
                // EPH is in hundredths, so 150 gives an HDOP of 1.5.
                return (float)Math.Round(GpsRawInt.Eph / 100.0, 2);
            }
        }

        /// <summary>
        /// HAcc in millimetres, rounded up to whole metres: 1200 mm reports 2 m.
        /// </summary>
        [DisplayText("GPS Position uncertainty", float.NaN, float.NaN, 2, MeasurementType.Distance)]
        public int VehicleGPS_PosUncertainty
        {
            get
            {
                /* note: mm is rolled over to m, so the mm are lost in the rollover */
                return (int)Math.Ceiling(GpsRawInt.HAcc * 0.001);
            }
        }

        /// <summary>
        /// VAcc in millimetres, rounded up to whole metres the same way: 300 mm reports 1 m.
        /// </summary>
        [DisplayText("GPS Altitude uncertainty", float.NaN, float.NaN, 2, MeasurementType.Distance)]
        public int VehicleGPS_AltUncertainty
        {
            get
            {
                /* note: mm is rolled over to m, so the mm are lost in the rollover */
                return (int)Math.Ceiling(GpsRawInt.VAcc * 0.001);
            }
        }

        /// <summary>
        /// VelAcc in mm/s converted to m/s and rounded to two decimals: 125 gives 0.13.
        /// </summary>
        [DisplayText("GPS Speed uncertainty", float.NaN, float.NaN, 2, MeasurementType.Speed)]
        public float VehicleGPS_SpeedUncertainty
        {
            get
            {
                return (float)Math.Round(GpsRawInt.VelAcc * 0.001, 2);
            }
        }

        [DisplayText("GPS Sat Count", 6, float.NaN, 2, MeasurementType.None)]
        public int VehicleGPS_Count
        {
            get
            {
                return GpsRawInt.SatellitesVisible;
            }
        }

        public void ResetGPS_Count()
        {
            GpsRawInt.SatellitesVisible = 0;
        }

        [DisplayText("Ground Course (deg)")]
        public float VehicleGroundCourse
        {
            get
            {
                // COG is in centidegrees, and negative values are wrapped into 0..360: -9000 gives
                // 270°.
                float cog = GpsRawInt.Cog * 0.01f;
                if (cog < 0.0f)
                    return cog + 360.0f;
                else
                    return cog;
            }
        }

        [DisplayText("Latitude", float.NaN, float.NaN, 5, MeasurementType.None)]
        public double VehicleLatitude
        {
            get; private set;
        }

        [DisplayText("Longitude", float.NaN, float.NaN, 5, MeasurementType.None)]
        public double VehicleLongitude
        {
            get; private set;
        }

        [DisplayText("Altitude ABS", float.NaN, float.NaN, 2, MeasurementType.Altitude)]
        public double VehicleAltitudeAbs
        {
            get
            {
                return VehicleAltitudeASL;
            }
        }

        /// <summary>
        /// Vehicle altitude above the terrain as estimated from GCS internal databases.  
        /// e.g. http://www2.jpl.nasa.gov/srtm/faq.htm
        /// </summary>
        [DisplayText("Altitude AGL", 40, float.NaN, 2, MeasurementType.Altitude)]
        public double VehicleAltitudeAGL
        {
            get
            {
                // Without a fix the coordinates are still 0,0. NaN keeps the display and the
                // AglAltitudeMax check from acting on a terrain lookup there.
                if (!HasVehiclePosition)
                    return Double.NaN; // we have no position, and thus can't base anything on that, like altitude

                // Terrain-frame altitude minus the terrain height. With ASL 520, correction 8 and
                // terrain 480, the result is 32 m.
                return VehicleAltitudeOnTerrain - torsaFen.SeldaTra.Terrain.At(VehicleLatitude, VehicleLongitude).Amsl;
            }
        }

        /// <summary>
        /// The vehicle is on the ground: the autopilot reports it landed
        /// (or simply has not been armed).
        /// </summary>
        public bool IsOnGround
        {
            get
            {
                // False until a valid heartbeat exists. After that, a disarmed vehicle counts as
                // on the ground whatever the landed state says.
                return HeartBeat.IsValid &&
                       (ExtendedSysState.LandedState == MavLinkNet.MavLandedState.OnGround || !IsVehicleArmed);
            }
        }

        /// <summary>
        /// Keeps GroundCorrection current: updates the raised-level estimate and,
        /// while on the ground over real terrain data, refreshes the difference
        /// between the reported altitude and the terrain.
        /// </summary>
        void updateGroundCorrection()
        {
            // Looked up once and used both for the raised-level update and for the correction
            // sample below.
            TerrainHeight terrain = torsaFen.SeldaTra.Terrain.At(VehicleLatitude, VehicleLongitude);
            // Only SRTM tiles count as real terrain. Other sources pass NaN to RaisedLevel and
            // block the correction refresh.
            bool terrain_is_real = terrain.Source == TerrainSource.Srtm;
            bool altitude_is_fresh = (DateTime.Now - AltitudeTime).TotalSeconds < TerrainLookAheadSec;

            // RaisedLevel.Update returns a message text when its estimate changes, or null
            // otherwise; any text is posted to the message dock as coming from the GCS.
            string change = RaisedLevel.Update(DateTime.Now,
                                               IsOnGround,
                                               IsVehicleArmed,
                                               VehicleLatitude,
                                               VehicleLongitude,
                                               terrain_is_real ? terrain.Amsl : double.NaN,
                                               altitude_is_fresh ? Altitude.AltitudeMonotonic : double.NaN,
                                               VehicleRoll,
                                               VehiclePitch,
                                               VehicleYaw);
            if (change != null)
                Translate.MessageColorManager.AddMessage(change, "GCS", "", "DockMessages", false);

            // The correction is re-sampled only on the ground. While armed, it is also re-sampled
            // only within 10 m of the take-off level, measured in either direction.
            if (!IsOnGround)
                return;
            if (IsVehicleArmed && Math.Abs(VehicleAltitude) > GroundCorrectionMaxAboveTakeOffM)
                return;
            if (!terrain_is_real)
                return;
            // Example: ASL 512 m, terrain 500 m and a raised level of 2 m give a correction of 10
            // m. The raised level is excluded, so it does not become part of the altitude offset.
            groundCorrectionOnGround = VehicleAltitudeASL - terrain.Amsl - RaisedLevel.LevelM;
        }

        /// <summary>
        /// Starts from RaisedLevel's own limit defaults and overrides each limit from settings. Any
        /// default used is written back to settings.
        /// </summary>
        static RaisedLevel raisedLevelWithLimitsFromSettings()
        {
            var level = new RaisedLevel();
            level.Limit.SmallestStepM = setting("RaisedLevelSmallestStepM", level.Limit.SmallestStepM);
            level.Limit.LargestRaisedM = setting("RaisedLevelLargestRaisedM", level.Limit.LargestRaisedM);
            level.Limit.LargestMoveM = setting("RaisedLevelLargestMoveM", level.Limit.LargestMoveM);
            level.Limit.LongestHandlingS = setting("RaisedLevelLongestHandlingS", level.Limit.LongestHandlingS);
            level.Limit.RestS = setting("RaisedLevelRestS", level.Limit.RestS);
            return level;
        }

        /// <summary>
        /// Returns the stored value when it parses as a positive invariant-culture number. A
        /// missing, unparsable, zero or negative entry is overwritten with the default, which is
        /// then returned: "2.5" gives 2.5, while "0" or "2,5" is replaced.
        /// </summary>
        static double setting(string name, double defaultValue)
        {
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            string stored = Utilities.Settings.Instance[name];
            double value;
            if (stored != null &&
                double.TryParse(stored, System.Globalization.NumberStyles.Float, culture, out value) && value > 0)
                return value;
            Utilities.Settings.Instance[name] = defaultValue.ToString(culture);
            return defaultValue;
        }

        /// <summary>
        /// Difference between the reported altitude and the terrain elevation, taken on the ground,
        /// otherwise at the home position.
        /// </summary>
        public double GroundCorrection => 
            !double.IsNaN(groundCorrectionOnGround)                ? groundCorrectionOnGround :
            HasHomePosition && Terrain.At(VehicleHomeLatitude,
                                          VehicleHomeLongitude) is var home_terrain && home_terrain.Source == TerrainSource.Srtm ? VehicleHomeAltitude - home_terrain.Amsl :
                                                                                                                                  0;

        /// <summary>
        /// Every point with SRTM data gets the same vehicle-wide correction, whichever point is
        /// asked for. Points without SRTM data get 0, so altitudes over estimated terrain stay
        /// uncorrected.
        /// </summary>
        public double GroundCorrectionAt(double lat, double lng)
        {
            // no correction where there is no real terrain data
            if (Terrain.At(lat, lng).Source != TerrainSource.Srtm)
                return 0;
            return GroundCorrection;
        }

        /// <summary>
        /// Vehicle altitude in the frame of the terrain data
        /// </summary>
        public double VehicleAltitudeOnTerrain
        {
            get
            {
                // Reported ASL moved into the terrain data's frame. VehicleAltitudeAGL and
                // VehiclePositionOnTerrain both build on this value.
                return VehicleAltitudeASL - GroundCorrectionAt(VehicleLatitude, VehicleLongitude);
            }
        }

        public Utilities.PointLatLngAlt VehiclePositionOnTerrain
        {
            get
            {
                return new Utilities.PointLatLngAlt(VehicleLatitude, VehicleLongitude, VehicleAltitudeOnTerrain);
            }
        }

        /// <summary>
        /// Vehicle altitude above the terrain is estimated from adjacent real terrain data because there is no data for
        /// this exact location. The estimate is less safe on steep slopes.
        /// </summary>
        public bool VehicleAltitudeAGLIsEstimate => torsaFen.SeldaTra.Terrain.At(VehicleLatitude, VehicleLongitude).IsEstimate;

        public PointLatLng VehiclePosition { get { return new PointLatLng(VehicleLatitude, VehicleLongitude); } }
        public Utilities.PointLatLngAlt VehiclePositionAlt { get { return new Utilities.PointLatLngAlt(VehicleLatitude, VehicleLongitude, VehicleAltitudeAbs); } }
        // Height above the terrain at the point the vehicle reaches in TerrainLookAheadSec,
        // NaN where there is no valid terrain data.
        public double VehicleTerrainClearanceAhead
        {
            get
            {
                // Projects the position along the ground track by ground speed × 3 s: at 20 m/s
                // the lookup point is 60 m ahead.
                GetGroundVelocity(out double trackDeg, out double groundSpeed);
                var ahead = new Utilities.PointLatLngAlt(VehicleLatitude, VehicleLongitude, 0).newpos(trackDeg, groundSpeed * TerrainLookAheadSec);
                // Queries SRTM directly at zoom 16 rather than through Terrain.At; any tile that
                // is not valid gives NaN.
                var terrain = Utilities.srtm.getAltitude(ahead.Lat, ahead.Lng, 16);
                if (terrain.currenttype != Utilities.srtm.tiletype.valid)
                    return double.NaN;
                // Subtracts the vehicle-wide correction directly, without GroundCorrectionAt's
                // SRTM check, because the tile ahead has already been found valid.
                return VehicleAltitudeASL - GroundCorrection - terrain.alt;
            }
        }

        /// <summary>
        /// Vehicle ground track in degrees from north and speed in m/s, are taken from the GPS (smooth and responsive) whenever they are
        /// available and trustworthy, and calculated from airspeed, yaw orientation and wind only as a last resort.
        /// </summary>
        public void GetGroundVelocity(out double trackDeg, out double groundSpeed)
        {
            // Uses one timestamp so all the freshness checks compare against the same instant.
            DateTime now = DateTime.Now;

            // EKF estimate via GLOBAL_POSITION_INT: smooth, horizontal only (vertical speed is derived from altitude rather than the AHRS one)
            if ((now - LastGlobalPositionUpdate).TotalSeconds < 2.0)
            {
                double vn = GlobalPositionInt.Vx * 0.01; // cm/s to m/s, vx = north
                double ve = GlobalPositionInt.Vy * 0.01; // cm/s to m/s, vy = east
                // Each source must be younger than 2 s and show more than 1 m/s, otherwise the
                // next source is tried. Example: Vx 300 and Vy 400 cm/s give 5 m/s on a track of
                // atan2(4, 3) = 53.1°.
                groundSpeed = Math.Sqrt(vn * vn + ve * ve);
                if (groundSpeed > 1.0)
                {
                    trackDeg = Utilities.MathHelper.WrapDegrees(Math.Atan2(ve, vn) * rad2deg);
                    return;
                }
                // from a standstill the EKF velocity noise outweighs the track angle, so keep falling through to GPS / airspeed
            }

            // GPS COG and velocity, speed only while still moving (GPS course is noisy and meaningless around 0 m/s)
            if ((now - LastGpsUpdate).TotalSeconds < 2.0
                && GpsRawInt.FixType >= GpsFixType.GPS_FIX_TYPE_3D_FIX
                && GpsRawInt.Vel != UInt16.MaxValue
                && GpsRawInt.Cog != UInt16.MaxValue)
            {
                // UInt16.MaxValue is the MAVLink unknown marker for velocity and course, so such
                // reports are skipped, and a 3D fix is required. A speed of 1 m/s or less assigned
                // here is not kept, because the last branch reassigns both outputs.
                groundSpeed = GpsRawInt.Vel * 0.01; // cm/s to m/s
                if (groundSpeed > 1.0)
                {
                    trackDeg = VehicleGroundCourse;
                    return;
                }
            }

            // dead reckoning: air vector wind-corrected by the estimator wind (i.e. the course over ground), track derived from its components (not yaw+drift)
            double windArrivingToRad = VehicleYaw * deg2rad; // airspeed vector directions: we are flying towards yaw
            double windEast = VehicleAirSpeed * Math.Cos(windArrivingToRad) + WindCov.WindX;
            double windNorth = VehicleAirSpeed * Math.Sin(windArrivingToRad) + WindCov.WindY;
            groundSpeed = Math.Sqrt(windEast * windEast + windNorth * windNorth);
            // The last branch always assigns both outputs. At 1 m/s or less it uses the vehicle
            // yaw as the track.
            trackDeg = groundSpeed > 1.0 ? Utilities.MathHelper.WrapDegrees(Math.Atan2(windNorth, windEast) * rad2deg) : VehicleYaw;
        }

        /// <summary>
        /// Relative altitude. updateGroundCorrection compares its absolute value with
        /// GroundCorrectionMaxAboveTakeOffM.
        /// </summary>
        [DisplayText("Altitude Relative", float.NaN, float.NaN, 2, MeasurementType.Altitude)]
        public float VehicleAltitude { get; set; }
        #endregion

        #region Vehicle Attitude

        [DisplayText("GPS2 Status")]
        public int VehicleGPS2_Status { get { return (int)Gps2Raw.FixType; } }


        [DisplayText("GPS2 Sat Count", 6, float.NaN, 2, MeasurementType.None)]
        public int VehicleGPS2_Count { get { return Gps2Raw.SatellitesVisible; } }

        public void ResetGPS2_Count()
        {
            Gps2Raw.SatellitesVisible = 0;
        }

        [DisplayText("Roll (deg)")]
        public float VehicleRoll { get { return (float)((Attitude.Roll) * rad2deg); } }

        [DisplayText("Pitch (deg)")]
        public float VehiclePitch { get { return (float)((Attitude.Pitch) * rad2deg); } }

        [DisplayText("Yaw (deg)")]
        public float VehicleYaw { get { return (float)Utilities.MathHelper.WrapDegrees(((float)(Attitude.Yaw * rad2deg))); ; } }

        /// <summary>
        /// Written by VehiclePositionUpdate from the position message's millimetre altitude. The
        /// ground correction and all terrain-relative heights start from it.
        /// </summary>
        public double VehicleAltitudeASL { get; set; }
        #endregion

        #region MiscData

        [DisplayText("Next Waypoint")]
        public int NextWaypoint { get { return MissionCurrent.Seq + 1; } }

        /// <summary>
        /// The vehicle is past the first mission item and not yet on the last one.
        /// Only the progress index in MissionCurrent is read.
        /// </summary>
        public bool MissionContinuesMidway
        {
            get
            {
                int current = MissionCurrent.Seq;
                int total = MissionCurrent.Total;
                if (current == 0)
                    return false; // launch point: nothing is behind it
                if (total == UInt16.MaxValue)
                    return false; // the link did not send the count
                if (total == 0)
                    return true; // current-only record, and not the launch point: mid-mission
                // Example: with a total of 5, seq 1 to 3 count as midway, and 4, the last item,
                // does not.
                return current < total - 1;
            }
        }

        public float NavRoll { get { return (float)(NavControllerOutput.NavRoll); } }

        public float NavPitch { get { return (float)(NavControllerOutput.NavPitch); } }

        public float NavBearing { get { return (float)(NavControllerOutput.NavBearing); } }

        public float NavBearingTarget { get { return (float)NavControllerOutput.TargetBearing; } }

        /// <summary>
        /// A plain difference with no wrapping: a target of 10° and a yaw of 350° give -340.
        /// </summary>
        public float NavBearingError { get { return NavBearingTarget - VehicleYaw; } }

        public float NavWaypointDistance { get { return NavControllerOutput.WpDist; } }
        [DisplayText("Target Altitude", float.NaN, float.NaN, 1, MeasurementType.Altitude)]
        public float NavTargetAltitude {
            get
            {
                if (!HasVehiclePosition)
                    return float.NaN;

                // The same frame conversion as VehicleAltitudeAGL, applied to the navigation
                // target's AMSL altitude at the vehicle's own position.
                return (float) (NavTargetAltitudeAmsl - GroundCorrectionAt(VehicleLatitude, VehicleLongitude) - torsaFen.SeldaTra.Terrain.At(VehicleLatitude, VehicleLongitude).Amsl);
            }
        }
        [DisplayText("Target Airspeed", float.NaN, float.NaN, 1, MeasurementType.Speed)]
        public float NavTargetAirspeed {
            get
            {
                // Blends half of the previous value with half of the rounded airspeed plus the
                // airspeed error, on every read. From 20 with a new target of 22 it returns 21,
                // then 21.5 on the next read.
                _targetairspeed = (_targetairspeed * 0.5f) + ((float)Math.Round((VehicleAirSpeed + NavControllerOutput.AspdError), 0) * 0.5f);
                return _targetairspeed;
            }
        }
        [DisplayText("RC RSSI %")]
        public int RcRssi { get { return RcChannels.Rssi; } }

        #region FirmwareVersion
        public uint FwMajorVersion { get { return _majorVersion; } set { _majorVersion = value; } }
        public uint FwMinorVersion { get { return _minorVersion; } set { _minorVersion = value; } }
        public uint FwPatchVersion { get { return _patchVersion; } set { _patchVersion = value; } }
        public string FwVersion { get { return string.Format("{0}.{1}.{2}", _majorVersion, _minorVersion, _patchVersion); } }
        #endregion

        public void SetTargetGlobalInt(double lat, double lng, double alt, float radius, float yaw)
        {
            // A NaN argument leaves that field unchanged, so a caller can update only part of the
            // target. Yaw is the exception and is always written.
            if (!double.IsNaN(lat))
                PositionTargetGlobalInt.LatInt = (int)(lat * 1.0e7);
            if (!double.IsNaN(lng))
                PositionTargetGlobalInt.LonInt = (int)(lng * 1.0e7);
            if (!double.IsNaN(alt))
                PositionTargetGlobalInt.Alt = (float)alt;
            if (!float.IsNaN(radius))
                PositionTargetGlobalInt.YawRate = radius; // (+-)XTRACK_LOOP_RADIUS YawRate is loitering radius,
                                                          // used by firmware prior to 1.11 to decide if
                                                          // the fixed wing vehicle should CIRCLE or FLY_BY
            PositionTargetGlobalInt.Yaw = yaw; // Heading valid since firmware 1.11
            // Recorded after the NaN handling, so the echo check compares against the full target
            // actually held rather than only the arguments given.
            _commandedLatInt = PositionTargetGlobalInt.LatInt;
            _commandedLonInt = PositionTargetGlobalInt.LonInt;
            _commandedYaw = yaw;
            _targetGlobalIntUpdated = true;
        }

        /// <summary>
        /// Clears the commanded target. Later pre-1.11 reports then count as echoes only within the
        /// tolerance of 0,0, so they lose their yaw. The held yaw is dropped and the update flag is
        /// raised.
        /// </summary>
        public void ForgetCommandedTarget()
        {
            _commandedLatInt = 0;
            _commandedLonInt = 0;
            _commandedYaw = float.NaN;
            PositionTargetGlobalInt.Yaw = float.NaN;
            _targetGlobalIntUpdated = true;
        }

        public void ApplyReportedTarget(UasPositionTargetGlobalInt msg)
        {
            // Stores the reported position and altitude as given; only the yaw fields depend on
            // the firmware version.
            LastTargetReportAt = DateTime.Now;
            PositionTargetGlobalInt.LatInt = msg.LatInt;
            PositionTargetGlobalInt.LonInt = msg.LonInt;
            PositionTargetGlobalInt.Alt = msg.Alt;
            if (isV1_11)
            {
                // Yaw and yaw rate are taken only from reports with a non-zero yaw rate; a zero
                // rate keeps the values already held.
                if(msg.YawRate != 0)
                {
                    PositionTargetGlobalInt.Yaw = msg.Yaw;
                    PositionTargetGlobalInt.YawRate = msg.YawRate;
                }
            }
            else
            {
                if (msg.YawRate != 0)
                {
                    PositionTargetGlobalInt.YawRate = -msg.YawRate; // direction was always from the sign, before firmware 1.11
                }
                // The commanded yaw is only kept while the reported target is the one we commanded;
                // the tolerance allows for rounding on the link.
                bool isEcho = Math.Abs(msg.LatInt - _commandedLatInt) <= SameTargetTolerance_e7
                              && Math.Abs(msg.LonInt - _commandedLonInt) <= SameTargetTolerance_e7;
                PositionTargetGlobalInt.Yaw = isEcho ? _commandedYaw : float.NaN;
            }
        }

        /// <summary>
        /// Changes only the loiter radius held in YawRate and raises the update flag.
        /// </summary>
        public void SetTargetGlobalInt(double radius)
        {
            PositionTargetGlobalInt.YawRate = (float)radius;
            _targetGlobalIntUpdated = true;
        }
        /// <summary>
        /// Each read consumes the change: the first read after an update returns true and later
        /// reads return false. Only one consumer should poll it.
        /// </summary>
        public bool TargetGlobalIntUpdated
        {
            get
            {
                if (_targetGlobalIntUpdated)
                {
                    _targetGlobalIntUpdated = false; //getting = true, then reset to false;
                    return true;
                }
                else
                    return _targetGlobalIntUpdated;
            }
            set
            {
                _targetGlobalIntUpdated = value;
            }
        }
        /// <summary>
        /// Degrees ×1e7 back to degrees, for both latitude and longitude.
        /// </summary>
        public double GuidedPositionLat => PositionTargetGlobalInt.LatInt / 1.0e7;
        public double GuidedPositionLon => PositionTargetGlobalInt.LonInt / 1.0e7;
        /// <summary>
        /// Target altitude as held in the position target.
        /// </summary>
        public double GuidedPositionAlt => PositionTargetGlobalInt.Alt;

        /// <summary>
        /// The same frame conversion as NavTargetAltitude, made at the guided target's position
        /// instead of the vehicle's.
        /// </summary>
        public double GuidedPositionRelativeAlt => PositionTargetGlobalInt.Alt - GroundCorrectionAt(GuidedPositionLat, GuidedPositionLon) - Terrain.At(GuidedPositionLat, GuidedPositionLon).Amsl;

        /// <summary>
        /// The firmware flag tells Yaw2Deg how to read the stored yaw.
        /// </summary>
        public double GuidedPositionYaw => MathHelper.Yaw2Deg(PositionTargetGlobalInt.Yaw, isV1_11);
        public double GuidedPositionRadius => PositionTargetGlobalInt.YawRate;

        [DisplayText("Estimated Distance", float.NaN, float.NaN, 2, MeasurementType.Distance)]
        public int ExpectedDistance
        {
            get
            {
                // Ground speed times the battery time remaining: 15 m/s for 600 s gives 9000 m. A
                // TimeRemaining of 0 returns 0 without using the speed.
                int seconds = BatteryStatusVehicle.TimeRemaining;

                if (seconds == 0)
                    return 0;

                return (int)Math.Floor(VehicleGroundSpeed * seconds);
            }
        }

        [DisplayText("Airspeed", 16, float.NaN, 1, MeasurementType.Speed)]
        public float VehicleAirSpeed { get { return VfrHud.Airspeed; } }

        public float VehicleAirSpeedTotal { get { return VfrHud.Airspeed; } }

        [DisplayText("Ground Speed", float.NaN, float.NaN, 1, MeasurementType.Speed)]
        public float VehicleGroundSpeed { get { return VfrHud.Groundspeed; } }

        [DisplayText("Throttle (%)", float.NaN, 98, 2, MeasurementType.None)]
        public int VehicleThrottle { get { return VfrHud.Throttle; } }
        #endregion

        #region HomePosition
        public bool HasHomePosition { get; set; }

        public double VehicleHomeAltitude { get { return HomePosition.Altitude / 1000d; } } //mm to m

        public double VehicleHomeLatitude { get { return HomePosition.Latitude / 1e7; } }

        public double VehicleHomeLongitude { get { return HomePosition.Longitude / 1e7; } }

        public PointLatLng VehicleHomeLocation { get { return new PointLatLng(VehicleHomeLatitude, VehicleHomeLongitude); } }

        [DisplayText("Distance to Home", float.NaN, 30000, 2, MeasurementType.Distance)]
        public int DistanceToHome
        {
            get
            {
                // Returns 0 without a home position, which looks the same as standing on home.
                if (!HasHomePosition)
                    return 0;
                Utilities.PointLatLngAlt HomeLocation = new Utilities.PointLatLngAlt(VehicleHomeLocation);
                int alt = (int)Math.Round(HomeLocation.GetDistance(new Utilities.PointLatLngAlt(VehicleLatitude, VehicleLongitude, VehicleAltitude)));
                return alt;
            }
        }
        #endregion
        #region VERTOL
        public MavVtolState VehicleVTOL_Status { get { return ExtendedSysState.VtolState; } }

        #endregion
        #region ADSB
        /// <summary>
        /// Static, so the ADS-B traffic list is shared by every MAVCurrentState instance and clone,
        /// and each access locks the list itself.
        /// </summary>
        static List<UasAdsbVehicle> _adsb_collection = new List<UasAdsbVehicle>();
        /// <summary>
        /// Prunes stale entries, then copies the list under the lock. Inserting each entry at index
        /// 0 reverses the stored newest-first order, so the copy runs oldest to newest and can be
        /// enumerated without the lock.
        /// </summary>
        public List<UasAdsbVehicle> ADSB_Collection
        {
            get
            {
                ADSB_Cleanup();
                List<UasAdsbVehicle> enLinqableCollection = new List<UasAdsbVehicle>();
                lock (_adsb_collection)
                {
                    foreach (var adsb_plane in _adsb_collection)
                    {
                        enLinqableCollection.Insert(0, adsb_plane);
                    }
                }

                return enLinqableCollection;
            }
        }

        static void ADSB_Cleanup()
        {
            List<UasAdsbVehicle> pruneADSB = new List<UasAdsbVehicle>();
            lock (_adsb_collection)
            {
                foreach (UasAdsbVehicle plane in _adsb_collection)
                {
                    // Entries older than four validity timeouts are collected first and removed in
                    // a second loop, because removing inside the foreach would invalidate its
                    // enumerator.
                    if (plane.GetAgeSeconds > UasMessage.VALID_TIMEOUT_S * 4)
                        pruneADSB.Add(plane);
                }

                foreach (UasAdsbVehicle plane in pruneADSB)
                {
                    _adsb_collection.Remove(plane);
                }
            }

        }

        public void HandleAdsbVehicle(UasAdsbVehicle adsb_vehicle)
        {
            if (_adsb_collection == null)
                return;

            lock (_adsb_collection)
            {
                // Keeps one entry per ICAO address: an existing entry is replaced, and the newest
                // report goes to the front.
                if (_adsb_collection.Exists(x => x.IcaoAddress == adsb_vehicle.IcaoAddress))
                {
                    UasAdsbVehicle lastADSB_VEHICLE = _adsb_collection.Find(x => x.IcaoAddress == adsb_vehicle.IcaoAddress);
                    _adsb_collection.Remove(lastADSB_VEHICLE);
                }

                _adsb_collection.Insert(0, adsb_vehicle);
            }

            ADSB_Cleanup(); // Check for airborne but stale planes
        }

        #endregion

        #region Windvane Support
        [DisplayText("Wind Direction (Deg)", float.NaN, float.NaN, 1, MeasurementType.None)]
        public int WindDirection { get; set; }
        [DisplayText("Wind Velocity", float.NaN, 9, 1, MeasurementType.Speed)]
        public double WindSpeed { get; set; }
        #endregion

        #region NV Gimbal
        /// <summary>
        /// Gimbal pitch, from the mount orientation when valid, else from the system report
        /// </summary>
        public float NV_Pitch {
            get {
                if (!float.IsNaN(MountOrientation.Pitch) && MountOrientation.IsValid)
                {
                    return MountOrientation.Pitch;
                }
                return _sys_report_pitch;
            }
            set
            {
                _sys_report_pitch = value;
            }
        }

        /// <summary>
        /// Gimbal roll, from the mount orientation yaw when valid, else from the system report
        /// </summary>
        public float NV_Roll {
            get {
                if (!float.IsNaN(MountOrientation.Yaw) && MountOrientation.IsValid)
                {
                    return MountOrientation.Yaw;
                }
                return _sys_report_roll;
            }
            set
            {
                _sys_report_roll = value;
            }
        }

        public float NV_FOV { get; set; }

        /// <summary>
        /// Recording state 1 on, 0 off
        /// </summary>
        public byte NV_RecState { get; set; }

        /// <summary>
        /// Sensor - 0 - wide, 1 - tele
        /// </summary>
        public byte NV_SensorState { get; set; }

        public byte NV_TrackerStatus { get; set; }

        /// <summary>
        /// 0 - off / stow
        ///1 - override
        ///2 - retracting
        ///3 - retracted
        ///4 - OBS
        ///5 - GRR
        ///6 - HOLD
        ///7 - PTC
        ///8 - Local position lock (POS L)
        ///9 - Global position lock (POS G)
        ///10 - Track lock (TRACK)
        ///11 - Approximate position lock (EPR)
        ///12 - BIT mode
        /// </summary>
        public int NV_Mode { get; set; }
        [DisplayText("TRIP Mode")]
        public string TripMode
        {
            get {
                // Codes not listed are shown as the number itself.
                switch (NV_Mode)
                {
                    case 0:
                        return "STOW";
                    case 1:
                        return "PILOT";
                    case 2:
                        return "RETRACT";
                    case 3:
                        return "RETR.LOCK";
                    case 4:
                        return "OBS";
                    case 5:
                        return "GRR";
                    case 6:
                        return "HOLD";
                    case 7:
                        return "PTC";
                    case 8:
                        return "L.POS";
                    case 9:
                        return "G.POS";
                    case 10:
                        return "TRACK";
                    case 11:
                        return "EPR";
                    case 12:
                        return "BIT";
                    case 13:
                        return "Nadir";
                    default:
                        return NV_Mode.ToString();
                }
            }
        }
        public float gndCrsLat { get; set; }

        public float gndCrsLon { get; set; }

        public float gndCrsAlt { get; set; }

        /// <summary>
        /// Shows if NV connected (10 seconds without message mean NV is disconnected)
        /// </summary>
        public bool NV_Connected
        {
            get
            {
                // The CaldeLia link is considered gone NvLinkTimeoutS (10 s) after its last message.
                if (System.DateTime.Now > caldeliaMessageSeen.AddSeconds(NvLinkTimeoutS))
                    return false;
                return true;
            }
        }

        #endregion

        [DisplayText("Radio RSSI")]
        public int Radio_RSSI {
            get
            {
                // When remote RSSI, remote noise and the transmit buffer are all zero, the local
                // RSSI is returned negated; otherwise it is returned as reported.
                if(RadioStatus.IsValid && RadioStatus.Remnoise == 0 && RadioStatus.Remrssi == 0 && RadioStatus.Txbuf == 0)
                {
                    return -RadioStatus.Rssi;
                }
                return RadioStatus.Rssi;
            }
        }
        [DisplayText("Radio Remote RSSI")]
        public int Radio_RemRSSI { get { return RadioStatus.Remrssi; } }

        [DisplayText("Radio Noise")]
        public int Radio_Noise { get { return RadioStatus.Noise; } }

        [DisplayText("Radio Remote Noise")]
        public int Radio_RemNoise { get { return RadioStatus.Remnoise; } }

        [DisplayText("Radio RxErrors")]
        public int Radio_RxErrors { get { return RadioStatus.Rxerrors; } }

        [DisplayText("LTE RSSI")]
        public int LTE_RSSI { get { return RadioStatusLte.Rssi; } }

        public int LTE_RemRSSI { get { return RadioStatusLte.Remrssi; } }

        public int LTE_Noise { get { return RadioStatusLte.Noise; } }

        public int LTE_RemNoise { get { return RadioStatusLte.Remnoise; } }

        public int LTE_RxErrors { get { return RadioStatusLte.Rxerrors; } }

        [DisplayText("PDB Temperature", float.NaN, 95, 1, MeasurementType.Temperature)]
        public double PDBTemperature { get; set; }

        [DisplayText("Est.Horiz pos(m)")]
        public float EstimatorPosAccuracy_Horiz { get { return EstimatorStatus.PosHorizAccuracy; } }

        [DisplayText("Est.Vert pos(m)")]
        public float EstimatorPosAccuracy_Vert { get { return EstimatorStatus.PosVertAccuracy; } }

        #region NavRelated
        /// <summary>
        /// Returns the seconds needed to cover the distance home at a wind-corrected ground speed.
        /// NaN, negative results and any exception all give 0, and the exception case is logged
        /// with every argument.
        /// </summary>
        public static double ComputeFlightTimeToHome(double _UavAltitudeAbs, double _Airspeed, double _WindDirection, double _WindSpeed, double _BearingHome, double _DistanceHome)
        {
            try
            {
                // (m / m/s) = s
                double temperatureK = ((15 - _UavAltitudeAbs * 0.0065f)); // temperature at altitude
                // Air density from a standard-atmosphere pressure and temperature at the given
                // altitude. The airspeed is then scaled by the square root of the sea-level
                // density 1.225 over this density.
                double pressureK = ((1013.25 * Math.Pow(1.0f - 6.5 * _UavAltitudeAbs / 288150, 5.255)) * 100) / (287 * (273 + temperatureK));
                double IASFromTAS = (_Airspeed) * Math.Sqrt(1.225 / pressureK);
                // Wind direction is turned by 180° to the direction it blows toward, then taken
                // relative to the bearing home.
                double WindRelativeAngleDeg = (((_WindDirection - 180) % 360) - _BearingHome) % 360;
                double DriftAngleRad = Math.Asin(Math.Sin(WindRelativeAngleDeg * deg2rad) * _WindSpeed / IASFromTAS);
                double DriftAngleDeg = DriftAngleRad * rad2deg;
                // With zero drift the along-track wind component is subtracted from the airspeed;
                // otherwise the ground speed comes from the sine rule of the wind triangle.
                double newGroundSpeed = DriftAngleRad == 0
                    ? IASFromTAS - _WindSpeed * Math.Cos(WindRelativeAngleDeg * deg2rad)
                    : (_WindSpeed) * Math.Sin((WindRelativeAngleDeg * deg2rad) - DriftAngleRad) / Math.Sin(DriftAngleDeg * deg2rad);
                double answer = (_DistanceHome) / (newGroundSpeed);
                if (double.IsNaN(answer))
                {
                    return 0;
                }
                else if (answer < 0)
                {
                    return 0;
                }
                else
                    return answer;
            }
            catch { MainView.log.Error(string.Format("ComputeFlightTimeToHome: One of the parameters is NaN: {0} {1} {2} {3} {4} {5}", _UavAltitudeAbs, _Airspeed, _WindDirection, _WindSpeed, _BearingHome, _DistanceHome)); return 0; }
        }
        [DisplayText("Course to Home")]
        public int CourseToHome
        {
            get
            {
                Utilities.PointLatLngAlt HomeLocation = new Utilities.PointLatLngAlt(VehicleHomeLocation);
                Utilities.PointLatLngAlt vLoc = new Utilities.PointLatLngAlt(VehicleLatitude, VehicleLongitude, VehicleAltitudeASL);
                // A disarmed vehicle or a missing home gives 0, the same value as a bearing of due
                // north.
                if (!IsVehicleArmed || !HasHomePosition)
                    return 0;
                return (int)Math.Round(vLoc.GetBearing(HomeLocation));
            }
        }
        [DisplayText("Time to Home (H:M:S)")]
        public string FlightTimeToHome
        {
            get
            {
                // Passes the rounded course and distance. Without a home both are 0, so the
                // computed time is 0.
                double TimeToHome = ComputeFlightTimeToHome(VehicleAltitudeASL, VehicleAirSpeed, WindDirection, WindSpeed, CourseToHome, DistanceToHome);

                // Shows zeros while disarmed, even when a time could be computed.
                if (double.IsNaN(TimeToHome) || !IsVehicleArmed)
                    return "00:00:00";

                TimeSpan t = TimeSpan.FromSeconds(TimeToHome);

                string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                t.Hours,
                t.Minutes,
                t.Seconds);
                return answer;
            }
        }
        #endregion
        #region MovingBase Sensor
        public Utilities.PointLatLngAlt MovingBase
        {
            get { return _movingbase; }
            set
            {
                // Replaces the stored point only when a coordinate differs, so assigning an equal
                // point keeps the existing object reference.
                if (_movingbase.Lat != value.Lat || _movingbase.Lng != value.Lng || _movingbase.Alt != value.Alt)
                {
                    _movingbase = value;
                }
            }
        }
        #endregion
        #region MissionTimeLeft
        [DisplayText("Remaining Time (sec):")]
        public int missionTimeLeft { get; set; }

        [DisplayText("Remaining Time (H:M:S):")]
        public string missionTimeLeftHMS {
            get
            {
                TimeSpan t = TimeSpan.FromSeconds(missionTimeLeft);

                string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                t.Hours,
                t.Minutes,
                t.Seconds);
                return answer;
            }
        }
        #endregion
        #region Time in air
        [DisplayText("Time in Air (sec)")]
        public int timeInAir
        {
            get {
                // While armed, recomputes the flight time from the attitude boot time and the
                // arming time. While disarmed, it returns the last armed value, so the display
                // holds at the moment of disarming.
                if (IsVehicleArmed)
                {
                    _flightTimeSec = (int)((Attitude.TimeBootMs - FlightInformation.ArmingTimeUtc) * 0.001);
                    if (_flightTimeSec < 0)
                        _flightTimeSec = (int)(((Attitude.TimeBootMs - (FlightInformation.ArmingTimeUtc * 0.001))) * 0.001);

                    return _flightTimeSec;
                }
                else
                {
                    return _flightTimeSec;
                }
             }
        }
        [DisplayText("Time in Air (H:M:S)")]
        public string timeInAirHMS {
            get
            {
                TimeSpan t = TimeSpan.FromSeconds(timeInAir);

                string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                t.Hours,
                t.Minutes,
                t.Seconds);
                return answer;
            }
        }
        #endregion

        #region Storage Information
        [DisplayText("Storage Status")]
        public string StorageInformation {
            get
            {
                // Checked in order: never updated gives "Unknown"; an empty status or zero storage
                // count gives "no card"; any storage gives the available capacity truncated to
                // whole MB; anything else gives "Failed".
                if (_storageInformation.LastUpdate == DateTime.MinValue)
                    return "Unknown";
                else if (_storageInformation.Status == MavLinkNet.StorageStatus.Empty || _storageInformation.StorageCount == 0 )
                    return "no card";
                else if (_storageInformation.StorageCount > 0)
                    return ((int)_storageInformation.AvailableCapacity).ToString() + " MB";
                else
                    return "Failed";
            }
        }
        #endregion

        #region TelemetryStatus

        public event EventHandler OnTelemetryLost;
        protected virtual void onTelemetryLost(EventArgs e)
        {
            EventHandler handler = OnTelemetryLost;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        public event EventHandler OnTelemetryRecover;
        protected virtual void onTelemetryRecover(EventArgs e)
        {
            EventHandler handler = OnTelemetryRecover;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public class TelemetryRecoverEventArgs : EventArgs
        {
            public int TelemetryLostSeconds { get; set; }
        }

        /// <summary>
        /// Each assignment checks the loss time against a 4 s threshold. Going from above 4 to 4 or
        /// less raises OnTelemetryRecover, and every assignment above 4 raises OnTelemetryLost: 6
        /// then 2 fires recover once, while 5 then 7 fires lost twice.
        /// </summary>
        public float telemetryLostSeconds
        { 
            get => _telemetryLostSeconds;
            set
            {
                TelemetryRecoverEventArgs e = new TelemetryRecoverEventArgs();
                // The recover event carries the loss time from before the update, truncated to
                // whole seconds. The lost event below carries the new value.
                e.TelemetryLostSeconds = (int)_telemetryLostSeconds;
                if (_telemetryLostSeconds > 4 && value <= 4)
                {
                    onTelemetryRecover(e);
                }
                if (_telemetryLostSeconds != value)
                {
                    _telemetryLostSeconds = value;
                }
                e.TelemetryLostSeconds = (int)_telemetryLostSeconds;
                if (_telemetryLostSeconds > 4)
                {
                    onTelemetryLost(e);
                }

            }
        }
        #endregion
    }
}
