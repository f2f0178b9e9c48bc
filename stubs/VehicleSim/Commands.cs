// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): COMMAND_LONG and COMMAND_INT, each
// answered by a COMMAND_ACK with the real result; what the stand-in does not do is UNSUPPORTED. Its camera reports a
// shot after the ack with CAMERA_IMAGE_CAPTURED.
using System;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        /// <summary>A command from either message; X, Y are degrees and Z is metres above sea level where they are a position.</summary>
        struct Cmd
        {
            public MavCmd Id;
            public float P1, P2, P3, P4;
            public double X, Y;
            public float Z;
            public bool HasPosition => !double.IsNaN(X) && !double.IsNaN(Y) && !(X == 0 && Y == 0);
        }

        void Command(Cmd c)
        {
            MavResult result = Execute(c);
            Send(new UasCommandAck { Command = c.Id, Result = result, TargetSystem = gcsSystem, TargetComponent = gcsComponent });
            if (c.Id == MavCmd.DO_DIGICAM_CONTROL && c.X == 1) Send(ImageCaptured());
            if (c.Id == MavCmd.PREFLIGHT_REBOOT_SHUTDOWN && result == MavResult.ACCEPTED)
            {
                if (c.P1 == 1) Reboot();
                else running = false; // shut down: the process ends
            }
        }

        MavResult Execute(Cmd c)
        {
            switch (c.Id)
            {
                case MavCmd.REQUEST_MESSAGE:
                    UasMessage message = Build((uint)c.P1);
                    if (message == null) return MavResult.UNSUPPORTED;
                    Send(message);
                    return MavResult.ACCEPTED;
                case MavCmd.REQUEST_AUTOPILOT_CAPABILITIES:
                    Send(Build(148));
                    return MavResult.ACCEPTED;
                case MavCmd.SET_MESSAGE_INTERVAL:
                    return SetInterval((uint)c.P1, c.P2);
                case MavCmd.COMPONENT_ARM_DISARM:
                    return c.P1 == 1 ? Arm(c.P2 == 2989) : DisarmCommand(c.P2 == 21196);
                case MavCmd.DO_SET_MODE:
                    return ((int)c.P1 & 1) == 0 ? MavResult.DENIED : SetMode((byte)c.P2, (byte)c.P3);
                case MavCmd.PREFLIGHT_REBOOT_SHUTDOWN:
                    if (c.P1 != 1 && c.P1 != 2) return MavResult.UNSUPPORTED;
                    return armed ? MavResult.DENIED : MavResult.ACCEPTED;
                case MavCmd.RUN_PREARM_CHECKS:
                    if (armed) return MavResult.DENIED;
                    Event(GpsOk ? "health_preflight_ok" : "health_no_global_position", (byte)(GpsOk ? 6 : 4));
                    return MavResult.ACCEPTED;
                case MavCmd.NAV_RETURN_TO_LAUNCH:
                    return SetMode(MainAuto, SubRtl);
                case MavCmd.NAV_LAND:
                    return SetMode(MainAuto, SubLand);
                case MavCmd.NAV_LOITER_UNLIM:
                    return SetMode(MainAuto, SubLoiter);
                case MavCmd.TAKEOFF:
                case MavCmd.VTOL_TAKEOFF:
                    if (!armed) return MavResult.TEMPORARILY_REJECTED;
                    MavResult taking = SetMode(MainAuto, SubTakeoff);
                    if (!float.IsNaN(c.Z) && c.Z > homeAlt) takeoffAlt = c.Z - homeAlt;
                    return taking;
                case MavCmd.DO_REPOSITION:
                case MavCmd.DO_ORBIT:
                    return GoTo(c);
                case MavCmd.DO_CHANGE_SPEED:
                    if (!(c.P2 > 0)) return MavResult.DENIED;
                    speedOverride = c.P2;
                    return MavResult.ACCEPTED;
                case MavCmd.DO_CHANGE_ALTITUDE:
                    if (!InAir || float.IsNaN(c.P1)) return MavResult.TEMPORARILY_REJECTED;
                    holdAlt = c.P2 == (float)MavFrame.GlobalRelativeAlt ? c.P1 : c.P1 - homeAlt;
                    return MavResult.ACCEPTED;
                case MavCmd.DO_SET_HOME:
                    if (c.P1 == 1) SetHome(lat, lon, homeAlt + alt);
                    else if (c.HasPosition) SetHome(c.X, c.Y, float.IsNaN(c.Z) ? homeAlt : c.Z);
                    else return MavResult.DENIED;
                    Send(Build(242));
                    return MavResult.ACCEPTED;
                case MavCmd.DO_VTOL_TRANSITION:
                    if (!InAir) return MavResult.TEMPORARILY_REJECTED;
                    if (c.P1 != (float)MavVtolState.Fw && c.P1 != (float)MavVtolState.Mc) return MavResult.DENIED;
                    vtol = c.P1 == (float)MavVtolState.Fw ? MavVtolState.Fw : MavVtolState.Mc;
                    return MavResult.ACCEPTED;
                case MavCmd.INJECT_FAILURE:
                    // Unit 4 is the GPS; type 0 mends it, 1 switches it off. SENS_GNSS_OFF shows the switch, and its new value is sent.
                    if (c.P1 != 4 || (c.P2 != 0 && c.P2 != 1)) return MavResult.UNSUPPORTED;
                    SetParam("SENS_GNSS_OFF", c.P2);
                    int index = parameters.FindIndex(p => p.Name == "SENS_GNSS_OFF");
                    Send(ParamValue(parameters[index], index));
                    Say(MavSeverity.WARNING, c.P2 == 1 ? "Failure injected: GPS off" : "Failure mended: GPS on");
                    return MavResult.ACCEPTED;
                case MavCmd.WIND_STREAM:
                    // the simulator's wind: north and east, m/s
                    windNorth = c.P1;
                    windEast = c.P2;
                    return MavResult.ACCEPTED;
                case MavCmd.EXTERNAL_POSITION_ESTIMATE:
                    if (!c.HasPosition) return MavResult.DENIED;
                    lat = c.X;
                    lon = c.Y;
                    return MavResult.ACCEPTED;
                case MavCmd.DO_DIGICAM_CONTROL:
                    return MavResult.ACCEPTED; // a shot (param 5 = 1) is taken once the ack is out
                case MavCmd.DO_FLIGHTTERMINATION:
                    if (c.P1 < 0.5) return MavResult.ACCEPTED;
                    return DisarmCommand(true);
                default:
                    return MavResult.UNSUPPORTED;
            }
        }

        int imageIndex;
        /// <summary>The camera's report of a shot: where the vehicle is at this moment and how it lies, with the running image index.</summary>
        UasCameraImageCaptured ImageCaptured()
        {
            return new UasCameraImageCaptured
            {
                TimeUtc = UnixUsec(DateTime.UtcNow), TimeBootMs = BootMs, Lat = (int)Math.Round(lat * 1e7), Lon = (int)Math.Round(lon * 1e7),
                Alt = (int)((homeAlt + alt) * 1000), RelativeAlt = (int)(alt * 1000), ImageIndex = imageIndex++, CaptureResult = 1,
                Q = Quaternion(),
            };
        }

        /// <summary>How it lies (roll, pitch, heading) as a quaternion w, x, y, z.</summary>
        float[] Quaternion()
        {
            double yaw = heading * Math.PI / 180;
            double cr = Math.Cos(roll / 2), sr = Math.Sin(roll / 2), cp = Math.Cos(pitch / 2), sp = Math.Sin(pitch / 2), cy = Math.Cos(yaw / 2), sy = Math.Sin(yaw / 2);
            return new[] { (float)(cr * cp * cy + sr * sp * sy), (float)(sr * cp * cy - cr * sp * sy), (float)(cr * sp * cy + sr * cp * sy), (float)(cr * cp * sy - sr * sp * cy) };
        }

        /// <summary>DO_REPOSITION and DO_ORBIT: hold at the point (an orbit at its radius), at its altitude when given.</summary>
        MavResult GoTo(Cmd c)
        {
            if (!armed || !InAir) return MavResult.TEMPORARILY_REJECTED;
            double targetAlt = float.IsNaN(c.Z) ? alt : c.Z - homeAlt;
            double targetLat = c.HasPosition ? c.X : lat, targetLon = c.HasPosition ? c.Y : lon;
            if (c.Id == MavCmd.DO_ORBIT)
            {
                MavResult result = SetMode(MainPosctl, SubOrbit);
                Hold(targetLat, targetLon, targetAlt, float.IsNaN(c.P1) || Math.Abs(c.P1) < 1 ? Param("NAV_LOITER_RAD") : Math.Abs(c.P1));
                return result;
            }
            MavResult hold = SetMode(MainAuto, SubLoiter);
            if (c.P1 > 0) speedOverride = c.P1;
            Hold(targetLat, targetLon, targetAlt, float.IsNaN(c.P3) || Math.Abs(c.P3) < 1 ? Param("NAV_LOITER_RAD") : Math.Abs(c.P3));
            return hold;
        }
    }
}
