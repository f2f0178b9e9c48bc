// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): the telemetry it streams, every
// message computed from its own state, at rates SET_MESSAGE_INTERVAL may change; REQUEST_MESSAGE gets any of them once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        /// <summary>Seconds between two sends, by message id; the heartbeat is the 1 Hz one.</summary>
        readonly Dictionary<uint, double> intervals = new Dictionary<uint, double>
        {
            [0] = 1, [1] = 1, [24] = 0.5, [33] = 0.2, [30] = 0.2, [74] = 0.25, [245] = 1, [242] = 2, [147] = 1,
            [42] = 1, [141] = 0.5, [109] = 1, [230] = 1, [87] = 1, [411] = 1, [241] = 1, [231] = 1, [115] = 0.2,
        };
        readonly Dictionary<uint, double> defaultIntervals = new Dictionary<uint, double>();
        readonly Dictionary<uint, DateTime> due = new Dictionary<uint, DateTime>();

        void Stream(DateTime now)
        {
            foreach (var entry in intervals.ToList())
            {
                if (due.TryGetValue(entry.Key, out DateTime at) && now < at) continue;
                due[entry.Key] = now.AddSeconds(entry.Value);
                UasMessage message = Build(entry.Key);
                if (message != null) Send(message);
            }
        }

        /// <summary>SET_MESSAGE_INTERVAL: microseconds, -1 stops the message, 0 restores its default rate.</summary>
        MavResult SetInterval(uint id, float microseconds)
        {
            if (Build(id) == null) return MavResult.UNSUPPORTED;
            // Rates faster than 20 Hz are held to one send every 0.05 s, the period of the loop
            // that calls Stream, where PX4 itself can stream faster.
            if (defaultIntervals.Count == 0) foreach (var entry in intervals) defaultIntervals[entry.Key] = entry.Value;
            if (microseconds < 0) intervals.Remove(id);
            else if (microseconds == 0 && defaultIntervals.TryGetValue(id, out double standard)) intervals[id] = standard;
            else if (microseconds == 0) intervals.Remove(id);
            else intervals[id] = Math.Max(0.05, microseconds / 1e6);
            due.Remove(id);
            return MavResult.ACCEPTED;
        }

        /// <summary>The message <paramref name="id"/> as the vehicle would send it now; null for one it has not.</summary>
        UasMessage Build(uint id)
        {
            int latE7 = (int)Math.Round(lat * 1e7), lonE7 = (int)Math.Round(lon * 1e7);
            double amsl = homeAlt + alt;
            // over the ground: through the air along the heading, and carried by the wind while in the air
            double north = airSpeed * Math.Cos(heading * Math.PI / 180) + (InAir ? windNorth : 0), east = airSpeed * Math.Sin(heading * Math.PI / 180) + (InAir ? windEast : 0);
            double groundSpeed = Math.Sqrt(north * north + east * east), course = (Math.Atan2(east, north) * 180 / Math.PI + 360) % 360;
            double remaining = BatteryRemaining;
            switch (id)
            {
                case 0:
                    return new UasHeartbeat
                    {
                        Type = MavType.MAV_TYPE_VTOL_TILTROTOR,
                        Autopilot = MavAutopilot.MAV_AUTOPILOT_PX4,
                        BaseMode = MavModeFlag.MAV_MODE_FLAG_CUSTOM_MODE_ENABLED | (armed ? MavModeFlag.MAV_MODE_FLAG_SAFETY_ARMED : 0),
                        CustomMode = CustomMode,
                        SystemStatus = (byte)(armed ? 4 : 3), // MAV_STATE_ACTIVE / MAV_STATE_STANDBY
                    };
                case 1:
                    // gyro, accel, mag, baro, airspeed, GPS, and the controllers, all present, enabled and healthy (GPS while it works)
                    var sensors = (MavSysStatusSensor)(1 | 2 | 4 | 8 | 16 | 32 | 1024 | 2048 | 8192 | 16384 | 32768 | 0x2000000);
                    var healthy = GpsOk ? sensors : sensors & ~(MavSysStatusSensor)32;
                    // Load is a fixed 350, which is 35.0 % in SYS_STATUS's tenths of a percent,
                    // where a real autopilot reports its measured main-loop load.
                    return new UasSysStatus
                    {
                        OnboardControlSensorsPresent = sensors, OnboardControlSensorsEnabled = sensors, OnboardControlSensorsHealth = healthy,
                        Load = 350, VoltageBattery = (ushort)(Voltage() * 1000), CurrentBattery = (short)(Current() * 100),
                        BatteryRemaining = (sbyte)Math.Round(remaining * 100),
                    };
                case 24:
                    // While GPS works, the fix type, the 16 satellites and the accuracies are
                    // fixed. The ellipsoid height is the AMSL height plus a constant 18 m, where a
                    // real receiver's geoid separation depends on the place.
                    return new UasGpsRawInt
                    {
                        TimeUsec = UnixUsec(DateTime.UtcNow), Lat = GpsOk ? latE7 : 0, Lon = GpsOk ? lonE7 : 0, Alt = GpsOk ? (int)(amsl * 1000) : 0,
                        Eph = (ushort)(GpsOk ? 80 : ushort.MaxValue), Epv = (ushort)(GpsOk ? 120 : ushort.MaxValue),
                        Vel = (ushort)(groundSpeed * 100), Cog = (ushort)(course * 100),
                        FixType = GpsOk ? GpsFixType.GPS_FIX_TYPE_3D_FIX : GpsFixType.GPS_FIX_TYPE_NO_FIX, SatellitesVisible = (byte)(GpsOk ? 16 : 0),
                        AltEllipsoid = (int)((amsl + 18) * 1000), HAcc = GpsOk ? 600u : 0, VAcc = GpsOk ? 900u : 0, VelAcc = 150, HdgAcc = 0,
                    };
                case 30:
                    double yaw = heading > 180 ? heading - 360 : heading;
                    return new UasAttitude { TimeBootMs = BootMs, Roll = (float)roll, Pitch = (float)pitch, Yaw = (float)(yaw * Math.PI / 180) };
                case 33:
                    return new UasGlobalPositionInt
                    {
                        TimeBootMs = BootMs, Lat = latE7, Lon = lonE7, Alt = (int)(amsl * 1000), RelativeAlt = (int)(alt * 1000),
                        Vx = (short)(north * 100), Vy = (short)(east * 100), Vz = (short)(-climb * 100), Hdg = (ushort)(heading * 100),
                    };
                case 42:
                    return BuildMissionCurrent();
                case 74:
                    return new UasVfrHud
                    {
                        Airspeed = (float)airSpeed, Groundspeed = (float)groundSpeed, Alt = (float)amsl, Climb = (float)climb,
                        Heading = (short)Math.Round(heading), Throttle = (ushort)(!armed ? 0 : vtol == MavVtolState.Fw ? 55 : InAir ? 65 : 10),
                    };
                case 87:
                    if (!armed || !InAir) return null;
                    return new UasPositionTargetGlobalInt
                    {
                        TimeBootMs = BootMs, LatInt = (int)Math.Round(holdLat * 1e7), LonInt = (int)Math.Round(holdLon * 1e7), Alt = (float)(homeAlt + holdAlt),
                        Yaw = float.NaN, YawRate = (float)holdRadius, CoordinateFrame = 5, // MAV_FRAME_GLOBAL_INT; the radius rides in YawRate as the program reads it
                    };
                case 105:
                    double psi = heading * Math.PI / 180;
                    // Acceleration is pure gravity, and the magnetic field turns with the heading
                    // alone, ignoring roll, pitch and motion, unlike a real IMU.
                    return new UasHighresImu
                    {
                        TimeUsec = (ulong)BootMs * 1000, Zacc = -9.81f, Xmag = (float)(0.2 * Math.Cos(psi)), Ymag = (float)(-0.2 * Math.Sin(psi)), Zmag = 0.45f,
                        AbsPressure = (float)(1013.25 * Math.Pow(1 - 2.25577e-5 * amsl, 5.25588)), PressureAlt = (float)amsl, Temperature = 35,
                        FieldsUpdated = 0x1FFF, Id = 0,
                    };
                case 109:
                    return new UasRadioStatus { Rssi = 180, Remrssi = 178, Txbuf = 100, Noise = 40, Remnoise = 42 };
                case 115:
                    // the simulator's truth, whether or not the GNSS works: position, attitude and speeds (accelerations in mG)
                    return new UasHilStateQuaternion
                    {
                        TimeUsec = (ulong)BootMs * 1000, AttitudeQuaternion = Quaternion(), Lat = latE7, Lon = lonE7, Alt = (int)(amsl * 1000),
                        Vx = (short)(north * 100), Vy = (short)(east * 100), Vz = (short)(-climb * 100),
                        IndAirspeed = (ushort)(airSpeed * 100), TrueAirspeed = (ushort)(airSpeed * 100), Zacc = -1000,
                    };
                case 141:
                    return new UasAltitude
                    {
                        TimeUsec = (ulong)BootMs * 1000, AltitudeMonotonic = (float)amsl, AltitudeAmsl = (float)amsl, AltitudeLocal = (float)alt,
                        AltitudeRelative = (float)alt, AltitudeTerrain = (float)homeAlt, BottomClearance = (float)alt,
                    };
                case 147:
                    var cells = new ushort[10];
                    // Every cell reads an equal share of the pack voltage and the temperature is a
                    // fixed 28 °C, where a real pack's cells and temperature differ.
                    for (int i = 0; i < cells.Length; i++) cells[i] = i < Param("BAT_N_CELLS") ? (ushort)(Voltage() / Param("BAT_N_CELLS") * 1000) : ushort.MaxValue;
                    return new UasBatteryStatus
                    {
                        Id = 0, BatteryFunction = 1, Type = 3, Temperature = 2800, Voltages = cells, CurrentBattery = (short)(Current() * 100),
                        CurrentConsumed = (int)energyUsedMah, EnergyConsumed = (int)(energyUsedMah * 3.6 * 3.7 * Param("BAT_N_CELLS") / 10),
                        BatteryRemaining = (sbyte)Math.Round(remaining * 100),
                        TimeRemaining = (int)(remaining * Param("BAT_CAPACITY") * 3.6 / Math.Max(0.1, Current())),
                    };
                case 148:
                    return BuildAutopilotVersion();
                case 230:
                    return new UasEstimatorStatus
                    {
                        TimeUsec = (ulong)BootMs * 1000, PosHorizAccuracy = GpsOk ? 0.6f : 50, PosVertAccuracy = 0.9f,
                        // attitude, velocity, relative position, and the absolute position while the GPS works
                        Flags = (EstimatorStatusFlags)(1 | 2 | 4 | 8 | 32 | (GpsOk ? 16 : 0)),
                    };
                case 231:
                    return new UasWindCov { TimeUsec = (ulong)BootMs * 1000, WindX = (float)windNorth, WindY = (float)windEast, WindAlt = (float)amsl };
                case 241:
                    // The motors shake the frame the more, the harder they work (the current they draw), most along z.
                    double shake = 0.05 + 0.1 * Current(), t = BootMs / 1000.0;
                    return new UasVibration
                    {
                        TimeUsec = (ulong)BootMs * 1000, VibrationX = (float)(shake * (0.8 + 0.1 * Math.Sin(1.3 * t))),
                        VibrationY = (float)(shake * (0.7 + 0.1 * Math.Sin(1.7 * t))), VibrationZ = (float)(shake * (1.2 + 0.15 * Math.Sin(0.9 * t))),
                    };
                case 242:
                    return new UasHomePosition { Latitude = (int)Math.Round(homeLat * 1e7), Longitude = (int)Math.Round(homeLon * 1e7), Altitude = (int)(homeAlt * 1000), Q = new float[] { 1, 0, 0, 0 } };
                case 245:
                    return new UasExtendedSysState { VtolState = vtol, LandedState = landed };
                case 261:
                    double usedMib = LogFiles().Sum(f => f.Length) / 1048576.0;
                    // Total capacity is a fixed 30436 MiB and the used space counts only the log
                    // files, where a real vehicle reports its SD card's own figures.
                    return new UasStorageInformation
                    {
                        TimeBootMs = BootMs, StorageId = 1, StorageCount = 1, Status = (StorageStatus)2, Type = 2, // READY, an SD card
                        TotalCapacity = 30436, UsedCapacity = (float)usedMib, AvailableCapacity = (float)(30436 - usedMib), ReadSpeed = 20, WriteSpeed = 10,
                    };
                case 264:
                    return new UasFlightInformation
                    {
                        // both times in microseconds on the boot clock, as PX4 sends them and the program reads them
                        TimeBootMs = BootMs, ArmingTimeUtc = armed ? BootUsec(armedAt) : 0,
                        TakeoffTimeUtc = armed && takeoffAt != DateTime.MinValue ? BootUsec(takeoffAt) : 0, FlightUuid = (ulong)Param("LND_FLIGHT_COUNT"),
                    };
                case 411:
                    return BuildEventSequence();
                default:
                    return null;
            }
        }

        UasMissionCurrent BuildMissionCurrent()
        {
            int count = Missions[MavMissionType.Mission].Count;
            bool inMission = mainMode == MainAuto && subMode == SubMission;
            // MISSION_STATE: 1 no mission, 2 not started, 3 active, 4 paused, 5 complete
            byte state = (byte)(count == 0 ? 1 : missionCurrent >= count ? 5 : inMission && armed ? 3 : missionCurrent == 0 ? 2 : 4);
            return new UasMissionCurrent { Seq = (ushort)missionCurrent, Total = (ushort)count, MissionState = state, MissionMode = (byte)(inMission ? 1 : 0) };
        }

        /// <summary>PX4 1.15.0 release; the build time packed as the program reads it, and a unique id made of the listening port.</summary>
        UasAutopilotVersion BuildAutopilotVersion()
        {
            // The build time is the write time of this program's own file, not of any firmware,
            // and the uid below depends on the listening port rather than on board hardware.
            DateTime built = File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location);
            uint packed = (uint)((built.Year - 2000) << 26 | built.Month << 22 | built.Day << 17 | built.Hour << 12 | built.Minute << 6);
            var custom = new byte[8];
            BitConverter.GetBytes(packed).CopyTo(custom, 0);
            BitConverter.GetBytes(0x5653494Du).CopyTo(custom, 4); // "VSIM"
            return new UasAutopilotVersion
            {
                // MISSION_FLOAT, PARAM_FLOAT, MISSION_INT, COMMAND_INT, FTP, MAVLINK2, MISSION_FENCE, MISSION_RALLY
                Capabilities = 1 | 2 | 4 | 8 | 32 | 8192 | 16384 | 32768,
                FlightSwVersion = 0x010F00FF, MiddlewareSwVersion = 0x010F00FF, OsSwVersion = 0x0C030000,
                BoardVersion = 0x00320000, VendorId = 0x26AC, ProductId = 0x0032,
                Uid = 0x5653000000000000UL | (uint)options.ListenPort,
                FlightCustomVersion = custom, MiddlewareCustomVersion = new byte[] { 0x1d, 0x2c, 0x3b, 0x4a, 0x59, 0x68, 0x77, 0x86 },
                OsCustomVersion = new byte[8],
            };
        }
    }
}
