// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): its flight model. Flat ground at the
// home altitude; it climbs and lands as a multicopter and cruises as a fixed wing, at fixed rates. In the air the wind
// that WIND_STREAM sets carries it along: its ground track is its way through the air plus the wind (climbing or sinking
// on the spot, it heads into the wind to stay there).
using System;
using System.Collections.Generic;
using System.Linq;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        // PX4 main modes and sub modes (custom_mode = main << 16 | sub << 24), as in the program's Common.cs.
        const byte MainManual = 1, MainAltctl = 2, MainPosctl = 3, MainAuto = 4, MainAcro = 5, MainOffboard = 6, MainStabilized = 7;
        const byte SubTakeoff = 2, SubLoiter = 3, SubMission = 4, SubRtl = 5, SubLand = 6;
        const byte SubOrbit = 1; // of POSCTL

        const double EarthRadius = 6371000, Gravity = 9.81;
        const double McSpeed = 5, ClimbRate = 3, SinkRate = 1.5, AcceptRadius = 10;

        bool armed;
        byte mainMode = MainAuto, subMode = SubLoiter;
        double lat, lon, alt; // alt: metres above home
        double heading, airSpeed, climb, roll, pitch;
        /// <summary>The wind, north and east, m/s (the way it blows to), as WIND_STREAM set it.</summary>
        double windNorth, windEast;
        MavLandedState landed = MavLandedState.OnGround;
        MavVtolState vtol = MavVtolState.Mc;
        double homeLat, homeLon, homeAlt;
        /// <summary>The speed DO_CHANGE_SPEED set; NaN keeps FW_AIRSPD_TRIM.</summary>
        double speedOverride = double.NaN;
        /// <summary>Where HOLD, LOITER, ORBIT and DO_REPOSITION keep it: a centre, an altitude above home, a radius.</summary>
        double holdLat, holdLon, holdAlt, holdRadius;
        /// <summary>The altitude above home AUTO.TAKEOFF climbs to.</summary>
        double takeoffAlt;
        DateTime armedAt, takeoffAt;
        double energyUsedMah;
        bool batteryLowSaid, batteryCriticalSaid;

        double CruiseSpeed => vtol == MavVtolState.Fw ? (double.IsNaN(speedOverride) ? Param("FW_AIRSPD_TRIM") : speedOverride) : McSpeed;
        double BatteryRemaining => Math.Max(0, 1 - energyUsedMah / Math.Max(1, Param("BAT_CAPACITY")));
        bool GpsOk => Param("SENS_GNSS_OFF") == 0 && Param("SYS_HAS_GPS") != 0;
        bool InAir => landed != MavLandedState.OnGround;
        uint CustomMode => (uint)(mainMode << 16 | subMode << 24);

        void SetHome(double latitude, double longitude, double altitudeAmsl)
        {
            homeLat = latitude;
            homeLon = longitude;
            homeAlt = altitudeAmsl;
        }

        /// <summary>One step of <paramref name="dt"/> seconds: the battery drains, and armed it flies its mode.</summary>
        void Step(double dt)
        {
            DrainBattery(dt);
            airSpeed = climb = roll = pitch = 0;
            if (!armed) return;
            if (mainMode == MainAuto && subMode == SubMission) StepMission(dt);
            else if (mainMode == MainAuto && subMode == SubTakeoff) { if (Climb(takeoffAlt, dt)) SetMode(MainAuto, SubLoiter); }
            else if (mainMode == MainAuto && subMode == SubRtl) StepReturn(dt);
            else if (mainMode == MainAuto && subMode == SubLand) Descend(dt);
            else if (InAir) Circle(holdLat, holdLon, holdAlt, holdRadius, dt);
            if (InAir) Move(Math.Atan2(windEast, windNorth) * 180 / Math.PI, Math.Sqrt(windNorth * windNorth + windEast * windEast) * dt);
            // PX4 disarms by itself when it stays on the ground armed for ten seconds without taking off.
            if (armed && !InAir && (DateTime.Now - armedAt).TotalSeconds > 10 && (DateTime.Now - takeoffAt).TotalSeconds > 10)
                Disarm("Disarmed by auto preflight disarming");
        }

        void DrainBattery(double dt)
        {
            energyUsedMah += Current() * dt / 3.6;
            double remaining = BatteryRemaining;
            if (!batteryLowSaid && remaining < Param("BAT_LOW_THR"))
            {
                batteryLowSaid = true;
                Say(MavSeverity.WARNING, $"Low battery level! {remaining * 100:0}% remaining");
                Event("battery_low", 4);
            }
            if (!batteryCriticalSaid && remaining < Param("BAT_CRIT_THR"))
            {
                batteryCriticalSaid = true;
                Say(MavSeverity.CRITICAL, "Critical battery level!");
                Event("battery_critical", 2);
                int action = (int)Param("COM_LOW_BAT_ACT");
                if (armed && InAir && (action == 1 || action == 3)) SetMode(MainAuto, SubRtl);
                else if (armed && InAir && action == 2) SetMode(MainAuto, SubLand);
            }
        }

        /// <summary>The current draw in amperes: hover costs most, cruise less, the ground only the electronics.</summary>
        double Current() => !armed ? 0.4 : !InAir ? 2 : vtol == MavVtolState.Fw ? 12 : 30;

        /// <summary>The battery voltage: full 4.2 V a cell, 3.5 V when empty, less under load.</summary>
        double Voltage() => Param("BAT_N_CELLS") * (3.5 + 0.7 * BatteryRemaining) - 0.005 * Current();

        // ---------------------------------------------------------------------------------- primitives

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double north = (lat2 - lat1) * Math.PI / 180 * EarthRadius;
            double east = (lon2 - lon1) * Math.PI / 180 * EarthRadius * Math.Cos(lat1 * Math.PI / 180);
            return Math.Sqrt(north * north + east * east);
        }

        static double Bearing(double lat1, double lon1, double lat2, double lon2)
        {
            double north = lat2 - lat1, east = (lon2 - lon1) * Math.Cos(lat1 * Math.PI / 180);
            return (Math.Atan2(east, north) * 180 / Math.PI + 360) % 360;
        }

        /// <summary>Moves <paramref name="metres"/> along <paramref name="bearing"/> (degrees).</summary>
        void Move(double bearing, double metres)
        {
            double b = bearing * Math.PI / 180;
            lat += metres * Math.Cos(b) / EarthRadius * 180 / Math.PI;
            lon += metres * Math.Sin(b) / (EarthRadius * Math.Cos(lat * Math.PI / 180)) * 180 / Math.PI;
        }

        /// <summary>Climbs or sinks toward <paramref name="target"/> (metres above home); true when there.</summary>
        bool ChangeAltitude(double target, double dt)
        {
            double step = (target > alt ? ClimbRate : SinkRate) * dt;
            if (Math.Abs(target - alt) <= step) { climb = (target - alt) / dt; alt = target; return true; }
            climb = Math.Sign(target - alt) * step / dt;
            alt += climb * dt;
            return false;
        }

        /// <summary>Goes up vertically as a multicopter; leaves the ground on the way. True at <paramref name="target"/>.</summary>
        bool Climb(double target, double dt)
        {
            if (!InAir) TakeOff();
            vtol = MavVtolState.Mc;
            HoldAgainstWind(dt);
            bool there = ChangeAltitude(Math.Max(target, alt), dt);
            if (there) landed = MavLandedState.InAir;
            return there;
        }

        void TakeOff()
        {
            landed = MavLandedState.Takeoff;
            takeoffAt = DateTime.Now;
            SetParam("LND_FLIGHT_COUNT", Param("LND_FLIGHT_COUNT") + 1);
            Say(MavSeverity.INFO, "Takeoff detected");
            Event("commander_takeoff_detected", 6);
        }

        /// <summary>Flies toward a point, climbing or sinking on the way; true once within the acceptance radius and altitude.</summary>
        bool FlyTo(double targetLat, double targetLon, double targetAlt, double dt)
        {
            // Still on the ground or taking off: PX4 climbs to MIS_TAKEOFF_ALT first when the item is not a takeoff.
            if ((landed == MavLandedState.OnGround || landed == MavLandedState.Takeoff) && !Climb(Param("MIS_TAKEOFF_ALT"), dt))
                return false;
            double distance = Distance(lat, lon, targetLat, targetLon);
            if (distance > 50) vtol = MavVtolState.Fw;
            bool levelled = ChangeAltitude(targetAlt, dt);
            double step = Math.Min(distance, CruiseSpeed * dt);
            if (distance > 0.01) heading = Bearing(lat, lon, targetLat, targetLon);
            Move(heading, step);
            airSpeed = step / dt;
            pitch = Math.Atan2(climb, Math.Max(airSpeed, 1)) * (vtol == MavVtolState.Fw ? 1 : 0);
            return levelled && distance - step <= AcceptRadius;
        }

        /// <summary>Keeps its spot while it only climbs or sinks: it flies into the wind as fast as the wind blows, which Step's drift undoes.</summary>
        void HoldAgainstWind(double dt)
        {
            if (windNorth == 0 && windEast == 0) return;
            heading = (Math.Atan2(-windEast, -windNorth) * 180 / Math.PI + 360) % 360;
            airSpeed = Math.Sqrt(windNorth * windNorth + windEast * windEast);
            Move(heading, airSpeed * dt);
        }

        /// <summary>Holds a point: a fixed wing circles it at <paramref name="radius"/>, a multicopter hovers over it.</summary>
        void Circle(double centerLat, double centerLon, double centerAlt, double radius, double dt)
        {
            double distance = Distance(centerLat, centerLon, lat, lon);
            if (vtol == MavVtolState.Mc || distance > radius * 1.2 || radius < 1)
            {
                FlyTo(centerLat, centerLon, centerAlt, dt);
                return;
            }
            ChangeAltitude(centerAlt, dt);
            double angle = Bearing(centerLat, centerLon, lat, lon) + CruiseSpeed * dt / radius * 180 / Math.PI;
            lat = centerLat;
            lon = centerLon;
            Move(angle, radius);
            heading = (angle + 90) % 360;
            airSpeed = CruiseSpeed;
            roll = Math.Atan(CruiseSpeed * CruiseSpeed / (radius * Gravity));
        }

        /// <summary>Sinks as a multicopter; on the ground it counts the flight time and disarms. True when down.</summary>
        bool Descend(double dt)
        {
            if (!InAir) return true;
            vtol = MavVtolState.Mc;
            landed = MavLandedState.Landing;
            HoldAgainstWind(dt);
            if (!ChangeAltitude(0, dt)) return false;
            Landed();
            return true;
        }

        void Landed()
        {
            alt = 0;
            climb = 0;
            landed = MavLandedState.OnGround;
            // LND_FLIGHT_T_HI/LO hold the total flight time in microseconds, split in two 32-bit halves.
            long total = ((long)Param("LND_FLIGHT_T_HI") << 32 | (uint)(int)Param("LND_FLIGHT_T_LO")) + (long)((DateTime.Now - takeoffAt).TotalMilliseconds * 1000);
            SetParam("LND_FLIGHT_T_HI", (int)(total >> 32));
            SetParam("LND_FLIGHT_T_LO", (int)(uint)total);
            Say(MavSeverity.INFO, "Landing detected");
            Event("commander_landing_detected", 6);
            Disarm("Disarmed by landing");
        }

        // ---------------------------------------------------------------------------------- modes

        /// <summary>Switches mode as DO_SET_MODE asks; the answer is the COMMAND_ACK result.</summary>
        MavResult SetMode(byte main, byte sub)
        {
            if (main == MainAuto && (sub < SubTakeoff || sub > SubLand)) return MavResult.DENIED;
            if (main == MainOffboard) return MavResult.TEMPORARILY_REJECTED; // no setpoints stream: PX4 refuses
            if (main != MainAuto && main != MainManual && main != MainAltctl && main != MainPosctl && main != MainAcro && main != MainStabilized)
                return MavResult.DENIED;
            if (main == MainPosctl && sub == SubOrbit && !InAir) return MavResult.TEMPORARILY_REJECTED;
            if (main != MainAuto && main != MainPosctl) sub = 0;
            if (main == MainPosctl && sub != SubOrbit) sub = 0;
            bool changed = main != mainMode || sub != subMode;
            if (landed == MavLandedState.Landing) landed = MavLandedState.InAir; // a new mode stops the landing
            mainMode = main;
            subMode = sub;
            if (main == MainAuto && sub == SubTakeoff) takeoffAlt = Param("MIS_TAKEOFF_ALT");
            if (main == MainAuto && sub == SubMission) missionStarted = DateTime.MinValue;
            if (main == MainAuto && sub == SubMission && Missions[MavMissionType.Mission].Count == 0)
                Say(MavSeverity.WARNING, "Mission: no mission, holding");
            if (!(main == MainPosctl && sub == SubOrbit)) Hold(lat, lon, alt, Param("NAV_LOITER_RAD"));
            if (changed) Event("commander_mode_changed", 6);
            return MavResult.ACCEPTED;
        }

        void Hold(double centerLat, double centerLon, double centerAlt, double radius)
        {
            holdLat = centerLat;
            holdLon = centerLon;
            holdAlt = centerAlt;
            holdRadius = radius;
        }

        MavResult Arm(bool force)
        {
            if (armed) return MavResult.ACCEPTED;
            string refused = null;
            if (BatteryRemaining < Param("BAT_CRIT_THR")) refused = "battery critical";
            else if (!GpsOk) refused = "no global position";
            else if (mainMode == MainAuto && subMode == SubMission && Missions[MavMissionType.Mission].Count == 0) refused = "no valid mission";
            else if (mainMode == MainAuto && (subMode == SubLand || subMode == SubRtl)) refused = "not possible in this mode";
            if (refused != null && !force)
            {
                Say(MavSeverity.CRITICAL, "Arming denied: " + refused);
                Event("commander_arm_denied", 2);
                return MavResult.DENIED;
            }
            armed = true;
            armedAt = DateTime.Now;
            takeoffAt = DateTime.MinValue;
            Hold(lat, lon, alt, Param("NAV_LOITER_RAD"));
            Say(MavSeverity.INFO, "Armed by external command");
            Event("commander_armed", 6);
            return MavResult.ACCEPTED;
        }

        MavResult DisarmCommand(bool force)
        {
            if (!armed) return MavResult.ACCEPTED;
            if (InAir && !force) return MavResult.DENIED;
            if (InAir)
            {
                // Forced in the air: the motors stop and it falls where it is.
                alt = 0;
                landed = MavLandedState.OnGround;
                Say(MavSeverity.EMERGENCY, "Disarmed in the air: vehicle down");
            }
            Disarm("Disarmed by external command");
            return MavResult.ACCEPTED;
        }

        void Disarm(string why)
        {
            armed = false;
            Say(MavSeverity.INFO, why);
            Event("commander_disarmed", 6);
        }

        /// <summary>RTL: back to the nearest of home and the rally points at RTL_RETURN_ALT or higher, then down.</summary>
        void StepReturn(double dt)
        {
            if (!InAir) return;
            double targetLat = homeLat, targetLon = homeLon;
            foreach (MissionItem rally in Missions[MavMissionType.Rally])
                if (Distance(lat, lon, rally.Lat, rally.Lon) < Distance(lat, lon, targetLat, targetLon)) { targetLat = rally.Lat; targetLon = rally.Lon; }
            if (landed == MavLandedState.Landing || Distance(lat, lon, targetLat, targetLon) <= AcceptRadius) Descend(dt);
            else FlyTo(targetLat, targetLon, Math.Max(alt, Param("RTL_RETURN_ALT")), dt);
        }

        // ---------------------------------------------------------------------------------- mission

        int missionCurrent;
        DateTime missionStarted = DateTime.MinValue; // when the current item's wait (loiter, delay) began
        readonly Dictionary<int, int> jumpsDone = new Dictionary<int, int>();

        void StepMission(double dt)
        {
            List<MissionItem> mission = Missions[MavMissionType.Mission];
            if (missionCurrent >= mission.Count)
            {
                if (InAir) Circle(holdLat, holdLon, holdAlt, holdRadius, dt);
                return;
            }
            MissionItem item = mission[missionCurrent];
            double itemLat = item.HasPosition ? item.Lat : lat, itemLon = item.HasPosition ? item.Lon : lon;
            double itemAlt = item.Frame == MavFrame.Global || (byte)item.Frame == 5 ? item.Z - homeAlt : item.Z;
            switch ((ushort)item.Command)
            {
                case (ushort)MavCmd.TAKEOFF:
                case (ushort)MavCmd.VTOL_TAKEOFF:
                    if (Climb(itemAlt, dt)) NextItem();
                    break;
                case (ushort)MavCmd.LAND:
                case (ushort)MavCmd.VTOL_LAND:
                    if (landed == MavLandedState.Landing || !item.HasPosition || FlyTo(itemLat, itemLon, alt, dt))
                        if (Descend(dt)) NextItem();
                    break;
                case (ushort)MavCmd.RETURN_TO_LAUNCH:
                    NextItem();
                    SetMode(MainAuto, SubRtl);
                    break;
                case (ushort)MavCmd.LOITER_UNLIM:
                case (ushort)MavCmd.LOITER_TIME:
                case (ushort)MavCmd.LOITER_TURNS:
                    if (missionStarted == DateTime.MinValue && !(InAir && FlyTo(itemLat, itemLon, itemAlt, dt))) break;
                    if (missionStarted == DateTime.MinValue) missionStarted = DateTime.Now;
                    double radius = Math.Abs(item.P3) > 1 ? Math.Abs(item.P3) : Param("NAV_LOITER_RAD");
                    Circle(itemLat, itemLon, itemAlt, radius, dt);
                    double wait = (ushort)item.Command == (ushort)MavCmd.LOITER_TIME ? item.P1
                                : (ushort)item.Command == (ushort)MavCmd.LOITER_TURNS ? item.P1 * 2 * Math.PI * radius / Math.Max(1, CruiseSpeed) : double.PositiveInfinity;
                    if ((DateTime.Now - missionStarted).TotalSeconds >= wait) NextItem();
                    break;
                case (ushort)MavCmd.DELAY:
                    if (missionStarted == DateTime.MinValue) missionStarted = DateTime.Now;
                    if (InAir) Circle(lat, lon, alt, Param("NAV_LOITER_RAD"), dt);
                    if ((DateTime.Now - missionStarted).TotalSeconds >= item.P1) NextItem();
                    break;
                case (ushort)MavCmd.DO_JUMP:
                    jumpsDone.TryGetValue(missionCurrent, out int done);
                    if (item.P2 < 0 || done < item.P2)
                    {
                        jumpsDone[missionCurrent] = done + 1;
                        GoToItem((int)item.P1);
                    }
                    else NextItem();
                    break;
                case (ushort)MavCmd.DO_CHANGE_SPEED:
                    if (item.P2 > 0) speedOverride = item.P2;
                    NextItem();
                    break;
                case (ushort)MavCmd.DO_VTOL_TRANSITION:
                    if (InAir) vtol = item.P1 == (float)MavVtolState.Fw ? MavVtolState.Fw : MavVtolState.Mc;
                    NextItem();
                    break;
                case (ushort)MavCmd.DO_SET_HOME:
                    if (item.P1 == 1) SetHome(lat, lon, homeAlt + alt); else SetHome(item.Lat, item.Lon, item.Z);
                    NextItem();
                    break;
                default:
                    // A waypoint or another navigation item (ids below 100) is flown to; DO items pass at once.
                    if ((ushort)item.Command >= 100 || !item.HasPosition || FlyTo(itemLat, itemLon, itemAlt, dt)) NextItem();
                    break;
            }
        }

        void NextItem() => GoToItem(missionCurrent + 1);

        void GoToItem(int seq)
        {
            List<MissionItem> mission = Missions[MavMissionType.Mission];
            missionCurrent = Math.Max(0, Math.Min(seq, mission.Count));
            missionStarted = DateTime.MinValue;
            if (missionCurrent == mission.Count && mission.Count > 0)
            {
                Hold(lat, lon, alt, Param("NAV_LOITER_RAD"));
                Say(MavSeverity.INFO, InAir ? "Mission finished, loitering" : "Mission finished");
                Event("navigator_mission_finished", 6);
            }
            Send(BuildMissionCurrent());
        }
    }
}
