// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: only the enum members this program uses.
// Values are those of the MAVLink common message set. The library this replaces spells many members in several ways
// (MavResult.ACCEPTED, Accepted, MAV_RESULT_ACCEPTED); every spelling the program uses is a member with the same value.
// Members of the program maker's own dialect whose numbers the code does not give take numbers that MAVLink leaves
// for custom use; each such choice is marked "custom" below.
using System;

namespace MavLinkNet
{
    public enum WireProtocolVersion { v10 = 1, v20 = 2, V20 = v20 }

    /// <summary>MAV_CMD (uint16 on the wire); an int, as the program unboxes it ((int)Enum.Parse in DockWaypointManager).</summary>
    public enum MavCmd
    {
        WAYPOINT = 16,
        LOITER_UNLIM = 17, NAV_LOITER_UNLIM = 17,
        LOITER_TURNS = 18,
        LOITER_TIME = 19,
        RETURN_TO_LAUNCH = 20, NAV_RETURN_TO_LAUNCH = 20,
        LAND = 21, NAV_LAND = 21, NavLand = 21,
        TAKEOFF = 22, NavTakeoff = 22,
        LOITER_TO_ALT = 31,
        DO_ORBIT = 34, DoOrbit = 34,
        DO_FIGURE_EIGHT = 35, DoFigureEight = 35,
        VTOL_TAKEOFF = 84, NavVtolTakeoff = 84,
        VTOL_LAND = 85, NavVtolLand = 85,
        DELAY = 93, NavDelay = 93,
        DO_SET_MODE = 176, DoSetMode = 176,
        DO_JUMP = 177, DoJump = 177,
        DO_CHANGE_SPEED = 178, DoChangeSpeed = 178,
        DO_SET_HOME = 179, DoSetHome = 179,
        DO_FLIGHTTERMINATION = 185,
        DO_CHANGE_ALTITUDE = 186,
        DO_LAND_START = 189, DoLandStart = 189,
        DO_REPOSITION = 192, DoReposition = 192,
        DO_SET_ROI_LOCATION = 195, DoSetRoiLocation = 195,
        DO_DIGICAM_CONTROL = 203, DoDigicamControl = 203,
        DO_SET_CAM_TRIGG_DIST = 206,
        PREFLIGHT_REBOOT_SHUTDOWN = 246, MAV_CMD_PREFLIGHT_REBOOT_SHUTDOWN = 246,
        COMPONENT_ARM_DISARM = 400,
        RUN_PREARM_CHECKS = 401,
        INJECT_FAILURE = 420,
        SET_MESSAGE_INTERVAL = 511, SetMessageInterval = 511,
        REQUEST_MESSAGE = 512, RequestMessage = 512,
        REQUEST_AUTOPILOT_CAPABILITIES = 520,
        DO_VTOL_TRANSITION = 3000, DoVtolTransition = 3000,
        ARM_AUTHORIZATION_REQUEST = 3001,
        FENCE_POLYGON_VERTEX_INCLUSION = 5001,
        FENCE_POLYGON_VERTEX_EXCLUSION = 5002,
        FENCE_CIRCLE_INCLUSION = 5003,
        FENCE_CIRCLE_EXCLUSION = 5004,
        RALLY_POINT = 5100,
        AIRLINKER_ACTION = 31010, // custom: MAV_CMD_USER_1
        WIND_STREAM = 31011, // custom: MAV_CMD_USER_2
        EXTERNAL_POSITION_ESTIMATE = 43003,
        SurveyGridPattern = 50000, // the program's own mission item ids (DockMap.Drawing.cs, DockWaypointManager.cs)
        CorridorGridPattern = 50001,
    }

    public enum MavResult : byte
    {
        ACCEPTED = 0, Accepted = 0, MAV_RESULT_ACCEPTED = 0,
        TEMPORARILY_REJECTED = 1,
        DENIED = 2, Denied = 2,
        UNSUPPORTED = 3,
        FAILED = 4, Failed = 4, MAV_RESULT_FAILED = 4,
        IN_PROGRESS = 5,
    }

    public enum MavFrame : byte
    {
        GLOBAL = 0, Global = 0, FRAME_GLOBAL = 0, MAV_FRAME_GLOBAL = 0,
        MISSION = 2,
        GlobalRelativeAlt = 3, FRAME_GLOBAL_RELATIVE_ALT = 3, MAV_FRAME_GLOBAL_RELATIVE_ALT = 3,
    }

    public enum MavVtolState : byte
    {
        UNDEFINED = 0, Undefined = 0,
        TransitionToFw = 1,
        TransitionToMc = 2,
        MC = 3, Mc = 3,
        FW = 4, Fw = 4,
        QUADRUPLANE = 128, HELIROTOR = 129, FIXEDROTOR = 130, // custom: above the standard values
    }

    public enum MavMissionResult : byte
    {
        MavMissionAccepted = 0,
        MavMissionUnsupportedFrame = 2,
        MavMissionUnsupported = 3, Unsupported = 3,
        MavMissionNoSpace = 4,
        MavMissionInvalidParam1 = 6, MavMissionInvalidParam2 = 7, MavMissionInvalidParam3 = 8, MavMissionInvalidParam4 = 9,
        MavMissionInvalidParam5Int = 10, MavMissionInvalidParam6Int = 11, MavMissionInvalidParam7 = 12,
        MavMissionInvalidSequence = 13,
    }

    public enum MavMissionType : byte { MavMissionTypeMission = 0, Mission = 0, Fence = 1, Rally = 2 }

    public enum MavParamType : byte
    {
        MAV_PARAM_TYPE_INT32 = 6,
        MAV_PARAM_TYPE_REAL32 = 9, REAL32 = 9, Real32 = 9,
        REAL64 = 10, Real64 = 10,
    }

    public enum MavAutopilot : byte { MAV_AUTOPILOT_ARDUPILOTMEGA = 3, MAV_AUTOPILOT_INVALID = 8, Invalid = 8, MAV_AUTOPILOT_PX4 = 12 }

    public enum MavType : byte { MAV_TYPE_GCS = 6, MAV_TYPE_ONBOARD_CONTROLLER = 18, MAV_TYPE_VTOL_TILTROTOR = 21 }

    [Flags]
    public enum MavModeFlag : byte { MAV_MODE_FLAG_CUSTOM_MODE_ENABLED = 1, MAV_MODE_FLAG_SAFETY_ARMED = 128 }

    public enum MavLandedState : byte { Undefined = 0, OnGround = 1, MAV_LANDED_STATE_ON_GROUND = 1, InAir = 2, Takeoff = 3, Landing = 4 }

    public enum MavSeverity : byte { EMERGENCY = 0, ALERT = 1, CRITICAL = 2, ERROR = 3, WARNING = 4, NOTICE = 5, INFO = 6, DEBUG = 7 }

    [Flags]
    public enum MavSysStatusSensor : uint { MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE = 16 }

    public enum MavComponent { AUTOPILOT1 = 1 }

    public enum GpsFixType : byte
    {
        GPS_FIX_TYPE_NO_GPS = 0, GPS_FIX_TYPE_NO_FIX = 1, GPS_FIX_TYPE_2D_FIX = 2, GPS_FIX_TYPE_3D_FIX = 3, GPS_FIX_TYPE_DGPS = 4,
        GPS_FIX_TYPE_RTK_FLOAT = 5, GPS_FIX_TYPE_RTK_FIXED = 6, GPS_FIX_TYPE_STATIC = 7, GPS_FIX_TYPE_PPP = 8,
    }

    public enum SerialControlDev : byte { SHELL = 10 }

    [Flags]
    public enum SerialControlFlag : byte { REPLY = 1, RESPOND = 2, EXCLUSIVE = 4, MULTI = 16 }

    [Flags]
    public enum EstimatorStatusFlags : ushort { EstimatorPosHorizAbs = 16 }

    public enum StorageStatus : byte { Empty = 0 }

    /// <summary>Message types of the program maker's V2_EXTENSION reports: custom, from the range 32768-65535 that V2_EXTENSION leaves for local use.</summary>
    public enum Nvision_MsgId : ushort { SYS_REPORT = 32768, GND_CRS_REPORT = 32769, LOS_REPORT = 32770 }
}

namespace MAVLink
{
    public enum MAV_CMD : ushort
    {
        WAYPOINT = 16, LOITER_TIME = 19, VTOL_TAKEOFF = 84, VTOL_LAND = 85, DO_SET_ROI_LOCATION = 195, DO_SET_CAM_TRIGG_DIST = 206,
        FENCE_POLYGON_VERTEX_INCLUSION = 5001, FENCE_POLYGON_VERTEX_EXCLUSION = 5002, FENCE_CIRCLE_INCLUSION = 5003, FENCE_CIRCLE_EXCLUSION = 5004,
        RALLY_POINT = 5100,
    }

    public enum MAV_FRAME : byte { GLOBAL = 0, GLOBAL_RELATIVE_ALT = 3 }
}

namespace Mavlink.Common
{
    public enum MAV_CMD : ushort { LAND = 21, VTOL_LAND = 85, DO_LAND_START = 189 }
}

namespace Mavlink.Net.Messages
{
    /// <summary>MAV_SYS_STATUS_SENSOR bits.</summary>
    public enum MAVSYSSTATUSSENSOR
    {
        MAV_SYS_STATUS_SENSOR_3D_GYRO = 1, MAV_SYS_STATUS_SENSOR_3D_ACCEL = 2, MAV_SYS_STATUS_SENSOR_3D_MAG = 4,
        MAV_SYS_STATUS_SENSOR_ABSOLUTE_PRESSURE = 8, MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE = 16, MAV_SYS_STATUS_SENSOR_GPS = 32,
        MAV_SYS_STATUS_SENSOR_OPTICAL_FLOW = 64, MAV_SYS_STATUS_SENSOR_VISION_POSITION = 128, MAV_SYS_STATUS_SENSOR_LASER_POSITION = 256,
        MAV_SYS_STATUS_SENSOR_EXTERNAL_GROUND_TRUTH = 512, MAV_SYS_STATUS_SENSOR_ANGULAR_RATE_CONTROL = 1024,
        MAV_SYS_STATUS_SENSOR_ATTITUDE_STABILIZATION = 2048, MAV_SYS_STATUS_SENSOR_YAW_POSITION = 4096,
        MAV_SYS_STATUS_SENSOR_Z_ALTITUDE_CONTROL = 8192, MAV_SYS_STATUS_SENSOR_XY_POSITION_CONTROL = 16384,
        MAV_SYS_STATUS_SENSOR_MOTOR_OUTPUTS = 32768, MAV_SYS_STATUS_SENSOR_RC_RECEIVER = 65536, MAV_SYS_STATUS_SENSOR_3D_GYRO2 = 131072,
        MAV_SYS_STATUS_SENSOR_3D_ACCEL2 = 262144, MAV_SYS_STATUS_SENSOR_3D_MAG2 = 524288, MAV_SYS_STATUS_GEOFENCE = 1048576,
        MAV_SYS_STATUS_AHRS = 2097152, MAV_SYS_STATUS_TERRAIN = 4194304, MAV_SYS_STATUS_REVERSE_MOTOR = 8388608,
        MAV_SYS_STATUS_LOGGING = 16777216, MAV_SYS_STATUS_SENSOR_BATTERY = 33554432, MAV_SYS_STATUS_PREARM_CHECK = 268435456,
    }
}

// The unqualified names that MissionStorage/Mission.cs and DockMap.Markers.cs use. They live in the global namespace: in
// namespace MavLinkNet they would be ambiguous with Mavlink.Common.MAV_CMD in DockMap.Markers.cs, which imports both.
public enum MAV_CMD : ushort
{
    WAYPOINT = 16, LOITER_UNLIM = 17, LOITER_TURNS = 18, LOITER_TIME = 19, RETURN_TO_LAUNCH = 20, LAND = 21, TAKEOFF = 22,
    LOITER_TO_ALT = 31, VTOL_TAKEOFF = 84, VTOL_LAND = 85, DELAY = 93, DO_JUMP = 177, DO_CHANGE_SPEED = 178, DO_LAND_START = 189,
    DO_SET_ROI_LOCATION = 195, DO_DIGICAM_CONTROL = 203, DO_SET_CAM_TRIGG_DIST = 206, DO_VTOL_TRANSITION = 3000, RALLY_POINT = 5100,
}

public enum MAV_FRAME : byte { GLOBAL = 0, GLOBAL_RELATIVE_ALT = 3 }

public enum MAV_AUTOPILOT : byte { PX4 = 12 }
