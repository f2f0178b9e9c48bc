// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: the message classes this program uses.
// Fields, wire order, types, array lengths and CRC_EXTRA follow the MAVLink common message set; property names are the
// ones the program uses. Each constructor lists the fields in wire order, MAVLink 2 extension fields after "|".
using System;

namespace MavLinkNet
{
    /// <summary>HEARTBEAT (0).</summary>
    public class UasHeartbeat : UasMessage
    {
        public UasHeartbeat() : base(0, 50, "CustomMode Type Autopilot BaseMode SystemStatus MavlinkVersion") { }
        public uint CustomMode { get; set; }
        public MavType Type { get; set; }
        public MavAutopilot Autopilot { get; set; }
        public MavModeFlag BaseMode { get; set; }
        public byte SystemStatus { get; set; }
        public byte MavlinkVersion { get; set; } = 3;
    }

    /// <summary>SYS_STATUS (1).</summary>
    public class UasSysStatus : UasMessage
    {
        public UasSysStatus() : base(1, 124, "OnboardControlSensorsPresent OnboardControlSensorsEnabled OnboardControlSensorsHealth Load VoltageBattery CurrentBattery DropRateComm ErrorsComm ErrorsCount1 ErrorsCount2 ErrorsCount3 ErrorsCount4 BatteryRemaining") { }
        public MavSysStatusSensor OnboardControlSensorsPresent { get; set; }
        public MavSysStatusSensor OnboardControlSensorsEnabled { get; set; }
        public MavSysStatusSensor OnboardControlSensorsHealth { get; set; }
        public ushort Load { get; set; }
        public ushort VoltageBattery { get; set; }
        public short CurrentBattery { get; set; }
        public ushort DropRateComm { get; set; }
        public ushort ErrorsComm { get; set; }
        public ushort ErrorsCount1 { get; set; }
        public ushort ErrorsCount2 { get; set; }
        public ushort ErrorsCount3 { get; set; }
        public ushort ErrorsCount4 { get; set; }
        public sbyte BatteryRemaining { get; set; }
    }

    /// <summary>SYSTEM_TIME (2).</summary>
    public class UasSystemTime : UasMessage
    {
        public UasSystemTime() : base(2, 137, "TimeUnixUsec TimeBootMs") { }
        public ulong TimeUnixUsec { get; set; }
        public uint TimeBootMs { get; set; }
    }

    /// <summary>PING (4).</summary>
    public class UasPing : UasMessage
    {
        public UasPing() : base(4, 237, "TimeUsec Seq TargetSystem TargetComponent") { }
        public ulong TimeUsec { get; set; }
        public uint Seq { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>SET_MODE (11).</summary>
    public class UasSetMode : UasMessage
    {
        public UasSetMode() : base(11, 89, "CustomMode TargetSystem BaseMode") { }
        public uint CustomMode { get; set; }
        public byte TargetSystem { get; set; }
        public byte BaseMode { get; set; }
    }

    /// <summary>PARAM_REQUEST_READ (20).</summary>
    public class UasParamRequestRead : UasMessage
    {
        public UasParamRequestRead() : base(20, 214, "ParamIndex TargetSystem TargetComponent ParamId[16]") { }
        public short ParamIndex { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public char[] ParamId { get; set; } = new char[16];
    }

    /// <summary>PARAM_REQUEST_LIST (21).</summary>
    public class UasParamRequestList : UasMessage
    {
        public UasParamRequestList() : base(21, 159, "TargetSystem TargetComponent") { }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>PARAM_VALUE (22).</summary>
    public class UasParamValue : UasMessage
    {
        public UasParamValue() : base(22, 220, "ParamValue ParamCount ParamIndex ParamId[16] ParamType") { }
        public float ParamValue { get; set; }
        public ushort ParamCount { get; set; }
        public ushort ParamIndex { get; set; }
        public char[] ParamId { get; set; } = new char[16];
        public MavParamType ParamType { get; set; }
    }

    /// <summary>PARAM_SET (23).</summary>
    public class UasParamSet : UasMessage
    {
        public UasParamSet() : base(23, 168, "ParamValue TargetSystem TargetComponent ParamId[16] ParamType") { }
        public float ParamValue { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public char[] ParamId { get; set; } = new char[16];
        public MavParamType ParamType { get; set; }
    }

    /// <summary>GPS_RAW_INT (24).</summary>
    public class UasGpsRawInt : UasMessage
    {
        public UasGpsRawInt() : base(24, 24, "TimeUsec Lat Lon Alt Eph Epv Vel Cog FixType SatellitesVisible | AltEllipsoid HAcc VAcc VelAcc HdgAcc Yaw") { }
        public ulong TimeUsec { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public ushort Eph { get; set; }
        public ushort Epv { get; set; }
        public ushort Vel { get; set; }
        public ushort Cog { get; set; }
        public GpsFixType FixType { get; set; }
        public byte SatellitesVisible { get; set; }
        public int AltEllipsoid { get; set; }
        public uint HAcc { get; set; }
        public uint VAcc { get; set; }
        public uint VelAcc { get; set; }
        public uint HdgAcc { get; set; }
        public ushort Yaw { get; set; }
    }

    /// <summary>SCALED_IMU (26).</summary>
    public class UasScaledImu : UasMessage
    {
        public UasScaledImu() : base(26, 170, "TimeBootMs Xacc Yacc Zacc Xgyro Ygyro Zgyro Xmag Ymag Zmag | Temperature") { }
        public uint TimeBootMs { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
        public short Xgyro { get; set; }
        public short Ygyro { get; set; }
        public short Zgyro { get; set; }
        public short Xmag { get; set; }
        public short Ymag { get; set; }
        public short Zmag { get; set; }
        public short Temperature { get; set; }
    }

    /// <summary>RAW_IMU (27).</summary>
    public class UasRawImu : UasMessage
    {
        public UasRawImu() : base(27, 144, "TimeUsec Xacc Yacc Zacc Xgyro Ygyro Zgyro Xmag Ymag Zmag | Id Temperature") { }
        public ulong TimeUsec { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
        public short Xgyro { get; set; }
        public short Ygyro { get; set; }
        public short Zgyro { get; set; }
        public short Xmag { get; set; }
        public short Ymag { get; set; }
        public short Zmag { get; set; }
        public byte Id { get; set; }
        public short Temperature { get; set; }
    }

    /// <summary>SCALED_PRESSURE (29).</summary>
    public class UasScaledPressure : UasMessage
    {
        public UasScaledPressure() : base(29, 115, "TimeBootMs PressAbs PressDiff Temperature | TemperaturePressDiff") { }
        public uint TimeBootMs { get; set; }
        public float PressAbs { get; set; }
        public float PressDiff { get; set; }
        public short Temperature { get; set; }
        public short TemperaturePressDiff { get; set; }
    }

    /// <summary>ATTITUDE (30).</summary>
    public class UasAttitude : UasMessage
    {
        public UasAttitude() : base(30, 39, "TimeBootMs Roll Pitch Yaw Rollspeed Pitchspeed Yawspeed") { }
        public uint TimeBootMs { get; set; }
        public float Roll { get; set; }
        public float Pitch { get; set; }
        public float Yaw { get; set; }
        public float Rollspeed { get; set; }
        public float Pitchspeed { get; set; }
        public float Yawspeed { get; set; }
    }

    /// <summary>LOCAL_POSITION_NED (32).</summary>
    public class UasLocalPositionNed : UasMessage
    {
        public UasLocalPositionNed() : base(32, 185, "TimeBootMs X Y Z Vx Vy Vz") { }
        public uint TimeBootMs { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Vx { get; set; }
        public float Vy { get; set; }
        public float Vz { get; set; }
    }

    /// <summary>GLOBAL_POSITION_INT (33).</summary>
    public class UasGlobalPositionInt : UasMessage
    {
        public UasGlobalPositionInt() : base(33, 104, "TimeBootMs Lat Lon Alt RelativeAlt Vx Vy Vz Hdg") { }
        public uint TimeBootMs { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public int RelativeAlt { get; set; }
        public short Vx { get; set; }
        public short Vy { get; set; }
        public short Vz { get; set; }
        public ushort Hdg { get; set; }
    }

    /// <summary>MISSION_ITEM (39).</summary>
    public class UasMissionItem : UasMessage
    {
        public UasMissionItem() : base(39, 254, "Param1 Param2 Param3 Param4 X Y Z Seq Command TargetSystem TargetComponent Frame Current Autocontinue | MissionType") { }
        public float Param1 { get; set; }
        public float Param2 { get; set; }
        public float Param3 { get; set; }
        public float Param4 { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public ushort Seq { get; set; }
        public MavCmd Command { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavFrame Frame { get; set; }
        public byte Current { get; set; }
        public byte Autocontinue { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>MISSION_REQUEST (40).</summary>
    public class UasMissionRequest : UasMessage
    {
        public UasMissionRequest() : base(40, 230, "Seq TargetSystem TargetComponent | MissionType") { }
        public ushort Seq { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>MISSION_SET_CURRENT (41).</summary>
    public class UasMissionSetCurrent : UasMessage
    {
        public UasMissionSetCurrent() : base(41, 28, "Seq TargetSystem TargetComponent") { }
        public ushort Seq { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>MISSION_CURRENT (42).</summary>
    public class UasMissionCurrent : UasMessage
    {
        public UasMissionCurrent() : base(42, 28, "Seq | Total MissionState MissionMode MissionId FenceId RallyPointsId") { }
        public ushort Seq { get; set; }
        public ushort Total { get; set; }
        public byte MissionState { get; set; }
        public byte MissionMode { get; set; }
        public uint MissionId { get; set; }
        public uint FenceId { get; set; }
        public uint RallyPointsId { get; set; }
    }

    /// <summary>MISSION_REQUEST_LIST (43).</summary>
    public class UasMissionRequestList : UasMessage
    {
        public UasMissionRequestList() : base(43, 132, "TargetSystem TargetComponent | MissionType") { }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>MISSION_COUNT (44).</summary>
    public class UasMissionCount : UasMessage
    {
        public UasMissionCount() : base(44, 221, "Count TargetSystem TargetComponent | MissionType") { }
        public ushort Count { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>MISSION_ACK (47).</summary>
    public class UasMissionAck : UasMessage
    {
        public UasMissionAck() : base(47, 153, "TargetSystem TargetComponent Type | MissionType") { }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavMissionResult Type { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>MISSION_REQUEST_INT (51).</summary>
    public class UasMissionRequestInt : UasMessage
    {
        public UasMissionRequestInt() : base(51, 196, "Seq TargetSystem TargetComponent | MissionType") { }
        public ushort Seq { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>NAV_CONTROLLER_OUTPUT (62).</summary>
    public class UasNavControllerOutput : UasMessage
    {
        public UasNavControllerOutput() : base(62, 183, "NavRoll NavPitch AltError AspdError XtrackError NavBearing TargetBearing WpDist") { }
        public float NavRoll { get; set; }
        public float NavPitch { get; set; }
        public float AltError { get; set; }
        public float AspdError { get; set; }
        public float XtrackError { get; set; }
        public short NavBearing { get; set; }
        public short TargetBearing { get; set; }
        public ushort WpDist { get; set; }
    }

    /// <summary>RC_CHANNELS (65).</summary>
    public class UasRcChannels : UasMessage
    {
        public UasRcChannels() : base(65, 118, "TimeBootMs Chan1Raw Chan2Raw Chan3Raw Chan4Raw Chan5Raw Chan6Raw Chan7Raw Chan8Raw Chan9Raw Chan10Raw Chan11Raw Chan12Raw Chan13Raw Chan14Raw Chan15Raw Chan16Raw Chan17Raw Chan18Raw Chancount Rssi") { }
        public uint TimeBootMs { get; set; }
        public ushort Chan1Raw { get; set; }
        public ushort Chan2Raw { get; set; }
        public ushort Chan3Raw { get; set; }
        public ushort Chan4Raw { get; set; }
        public ushort Chan5Raw { get; set; }
        public ushort Chan6Raw { get; set; }
        public ushort Chan7Raw { get; set; }
        public ushort Chan8Raw { get; set; }
        public ushort Chan9Raw { get; set; }
        public ushort Chan10Raw { get; set; }
        public ushort Chan11Raw { get; set; }
        public ushort Chan12Raw { get; set; }
        public ushort Chan13Raw { get; set; }
        public ushort Chan14Raw { get; set; }
        public ushort Chan15Raw { get; set; }
        public ushort Chan16Raw { get; set; }
        public ushort Chan17Raw { get; set; }
        public ushort Chan18Raw { get; set; }
        public byte Chancount { get; set; }
        public byte Rssi { get; set; }
    }

    /// <summary>RC_CHANNELS_OVERRIDE (70).</summary>
    public class UasRcChannelsOverride : UasMessage
    {
        public UasRcChannelsOverride() : base(70, 124, "Chan1Raw Chan2Raw Chan3Raw Chan4Raw Chan5Raw Chan6Raw Chan7Raw Chan8Raw TargetSystem TargetComponent | Chan9Raw Chan10Raw Chan11Raw Chan12Raw Chan13Raw Chan14Raw Chan15Raw Chan16Raw Chan17Raw Chan18Raw") { }
        public ushort Chan1Raw { get; set; }
        public ushort Chan2Raw { get; set; }
        public ushort Chan3Raw { get; set; }
        public ushort Chan4Raw { get; set; }
        public ushort Chan5Raw { get; set; }
        public ushort Chan6Raw { get; set; }
        public ushort Chan7Raw { get; set; }
        public ushort Chan8Raw { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public ushort Chan9Raw { get; set; }
        public ushort Chan10Raw { get; set; }
        public ushort Chan11Raw { get; set; }
        public ushort Chan12Raw { get; set; }
        public ushort Chan13Raw { get; set; }
        public ushort Chan14Raw { get; set; }
        public ushort Chan15Raw { get; set; }
        public ushort Chan16Raw { get; set; }
        public ushort Chan17Raw { get; set; }
        public ushort Chan18Raw { get; set; }
    }

    /// <summary>MISSION_ITEM_INT (73).</summary>
    public class UasMissionItemInt : UasMessage
    {
        public UasMissionItemInt() : base(73, 38, "Param1 Param2 Param3 Param4 X Y Z Seq Command TargetSystem TargetComponent Frame Current Autocontinue | MissionType") { }
        public float Param1 { get; set; }
        public float Param2 { get; set; }
        public float Param3 { get; set; }
        public float Param4 { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public float Z { get; set; }
        public ushort Seq { get; set; }
        public MavCmd Command { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavFrame Frame { get; set; }
        public byte Current { get; set; }
        public byte Autocontinue { get; set; }
        public MavMissionType MissionType { get; set; }
    }

    /// <summary>VFR_HUD (74).</summary>
    public class UasVfrHud : UasMessage
    {
        public UasVfrHud() : base(74, 20, "Airspeed Groundspeed Alt Climb Heading Throttle") { }
        public float Airspeed { get; set; }
        public float Groundspeed { get; set; }
        public float Alt { get; set; }
        public float Climb { get; set; }
        public short Heading { get; set; }
        public ushort Throttle { get; set; }
    }

    /// <summary>COMMAND_INT (75).</summary>
    public class UasCommandInt : UasMessage
    {
        public UasCommandInt() : base(75, 158, "Param1 Param2 Param3 Param4 X Y Z Command TargetSystem TargetComponent Frame Current Autocontinue") { }
        public float Param1 { get; set; }
        public float Param2 { get; set; }
        public float Param3 { get; set; }
        public float Param4 { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public float Z { get; set; }
        public MavCmd Command { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public MavFrame Frame { get; set; }
        public byte Current { get; set; }
        public byte Autocontinue { get; set; }
    }

    /// <summary>COMMAND_LONG (76).</summary>
    public class UasCommandLong : UasMessage
    {
        public UasCommandLong() : base(76, 152, "Param1 Param2 Param3 Param4 Param5 Param6 Param7 Command TargetSystem TargetComponent Confirmation") { }
        public float Param1 { get; set; }
        public float Param2 { get; set; }
        public float Param3 { get; set; }
        public float Param4 { get; set; }
        public float Param5 { get; set; }
        public float Param6 { get; set; }
        public float Param7 { get; set; }
        public MavCmd Command { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public byte Confirmation { get; set; }
    }

    /// <summary>COMMAND_ACK (77).</summary>
    public class UasCommandAck : UasMessage
    {
        public UasCommandAck() : base(77, 143, "Command Result | Progress ResultParam2 TargetSystem TargetComponent") { }
        public MavCmd Command { get; set; }
        public MavResult Result { get; set; }
        public byte Progress { get; set; }
        public int ResultParam2 { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>COMMAND_CANCEL (80).</summary>
    public class UasCommandCancel : UasMessage
    {
        public UasCommandCancel() : base(80, 14, "Command TargetSystem TargetComponent") { }
        public MavCmd Command { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>ATTITUDE_TARGET (83).</summary>
    public class UasAttitudeTarget : UasMessage
    {
        public UasAttitudeTarget() : base(83, 22, "TimeBootMs Q[4] BodyRollRate BodyPitchRate BodyYawRate Thrust TypeMask") { }
        public uint TimeBootMs { get; set; }
        public float[] Q { get; set; } = new float[4];
        public float BodyRollRate { get; set; }
        public float BodyPitchRate { get; set; }
        public float BodyYawRate { get; set; }
        public float Thrust { get; set; }
        public byte TypeMask { get; set; }
    }

    /// <summary>POSITION_TARGET_LOCAL_NED (85).</summary>
    public class UasPositionTargetLocalNed : UasMessage
    {
        public UasPositionTargetLocalNed() : base(85, 140, "TimeBootMs X Y Z Vx Vy Vz Afx Afy Afz Yaw YawRate TypeMask CoordinateFrame") { }
        public uint TimeBootMs { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Vx { get; set; }
        public float Vy { get; set; }
        public float Vz { get; set; }
        public float Afx { get; set; }
        public float Afy { get; set; }
        public float Afz { get; set; }
        public float Yaw { get; set; }
        public float YawRate { get; set; }
        public ushort TypeMask { get; set; }
        public byte CoordinateFrame { get; set; }
    }

    /// <summary>POSITION_TARGET_GLOBAL_INT (87).</summary>
    public class UasPositionTargetGlobalInt : UasMessage
    {
        public UasPositionTargetGlobalInt() : base(87, 150, "TimeBootMs LatInt LonInt Alt Vx Vy Vz Afx Afy Afz Yaw YawRate TypeMask CoordinateFrame") { }
        public uint TimeBootMs { get; set; }
        public int LatInt { get; set; }
        public int LonInt { get; set; }
        public float Alt { get; set; }
        public float Vx { get; set; }
        public float Vy { get; set; }
        public float Vz { get; set; }
        public float Afx { get; set; }
        public float Afy { get; set; }
        public float Afz { get; set; }
        public float Yaw { get; set; }
        public float YawRate { get; set; }
        public ushort TypeMask { get; set; }
        public byte CoordinateFrame { get; set; }
    }

    /// <summary>HIL_STATE (90).</summary>
    public class UasHilState : UasMessage
    {
        public UasHilState() : base(90, 183, "TimeUsec Roll Pitch Yaw Rollspeed Pitchspeed Yawspeed Lat Lon Alt Vx Vy Vz Xacc Yacc Zacc") { }
        public ulong TimeUsec { get; set; }
        public float Roll { get; set; }
        public float Pitch { get; set; }
        public float Yaw { get; set; }
        public float Rollspeed { get; set; }
        public float Pitchspeed { get; set; }
        public float Yawspeed { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public short Vx { get; set; }
        public short Vy { get; set; }
        public short Vz { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
    }

    /// <summary>HIGHRES_IMU (105).</summary>
    public class UasHighresImu : UasMessage
    {
        public UasHighresImu() : base(105, 93, "TimeUsec Xacc Yacc Zacc Xgyro Ygyro Zgyro Xmag Ymag Zmag AbsPressure DiffPressure PressureAlt Temperature FieldsUpdated | Id") { }
        public ulong TimeUsec { get; set; }
        public float Xacc { get; set; }
        public float Yacc { get; set; }
        public float Zacc { get; set; }
        public float Xgyro { get; set; }
        public float Ygyro { get; set; }
        public float Zgyro { get; set; }
        public float Xmag { get; set; }
        public float Ymag { get; set; }
        public float Zmag { get; set; }
        public float AbsPressure { get; set; }
        public float DiffPressure { get; set; }
        public float PressureAlt { get; set; }
        public float Temperature { get; set; }
        public ushort FieldsUpdated { get; set; }
        public byte Id { get; set; }
    }

    /// <summary>RADIO_STATUS (109).</summary>
    public class UasRadioStatus : UasMessage
    {
        public UasRadioStatus() : base(109, 185, "Rxerrors Fixed Rssi Remrssi Txbuf Noise Remnoise") { }
        public ushort Rxerrors { get; set; }
        public ushort Fixed { get; set; }
        public byte Rssi { get; set; }
        public byte Remrssi { get; set; }
        public byte Txbuf { get; set; }
        public byte Noise { get; set; }
        public byte Remnoise { get; set; }
    }

    /// <summary>FILE_TRANSFER_PROTOCOL (110).</summary>
    public class UasFileTransferProtocol : UasMessage
    {
        public UasFileTransferProtocol() : base(110, 84, "TargetNetwork TargetSystem TargetComponent Payload[251]") { }
        public byte TargetNetwork { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public byte[] Payload { get; set; } = new byte[251];
    }

    /// <summary>TIMESYNC (111).</summary>
    public class UasTimesync : UasMessage
    {
        public UasTimesync() : base(111, 34, "Tc1 Ts1 | TargetSystem TargetComponent") { }
        public long Tc1 { get; set; }
        public long Ts1 { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>HIL_STATE_QUATERNION (115).</summary>
    public class UasHilStateQuaternion : UasMessage
    {
        public UasHilStateQuaternion() : base(115, 4, "TimeUsec AttitudeQuaternion[4] Rollspeed Pitchspeed Yawspeed Lat Lon Alt Vx Vy Vz IndAirspeed TrueAirspeed Xacc Yacc Zacc") { }
        public ulong TimeUsec { get; set; }
        public float[] AttitudeQuaternion { get; set; } = new float[4];
        public float Rollspeed { get; set; }
        public float Pitchspeed { get; set; }
        public float Yawspeed { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public short Vx { get; set; }
        public short Vy { get; set; }
        public short Vz { get; set; }
        public ushort IndAirspeed { get; set; }
        public ushort TrueAirspeed { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
    }

    /// <summary>SCALED_IMU2 (116).</summary>
    public class UasScaledImu2 : UasMessage
    {
        public UasScaledImu2() : base(116, 76, "TimeBootMs Xacc Yacc Zacc Xgyro Ygyro Zgyro Xmag Ymag Zmag | Temperature") { }
        public uint TimeBootMs { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
        public short Xgyro { get; set; }
        public short Ygyro { get; set; }
        public short Zgyro { get; set; }
        public short Xmag { get; set; }
        public short Ymag { get; set; }
        public short Zmag { get; set; }
        public short Temperature { get; set; }
    }

    /// <summary>LOG_REQUEST_LIST (117).</summary>
    public class UasLogRequestList : UasMessage
    {
        public UasLogRequestList() : base(117, 128, "Start End TargetSystem TargetComponent") { }
        public ushort Start { get; set; }
        public ushort End { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>LOG_ENTRY (118).</summary>
    public class UasLogEntry : UasMessage
    {
        public UasLogEntry() : base(118, 56, "TimeUtc Size Id NumLogs LastLogNum") { }
        public uint TimeUtc { get; set; }
        public uint Size { get; set; }
        public ushort Id { get; set; }
        public ushort NumLogs { get; set; }
        public ushort LastLogNum { get; set; }
    }

    /// <summary>LOG_REQUEST_DATA (119).</summary>
    public class UasLogRequestData : UasMessage
    {
        public UasLogRequestData() : base(119, 116, "Ofs Count Id TargetSystem TargetComponent") { }
        public uint Ofs { get; set; }
        public uint Count { get; set; }
        public ushort Id { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>LOG_DATA (120).</summary>
    public class UasLogData : UasMessage
    {
        public UasLogData() : base(120, 134, "Ofs Id Count Data[90]") { }
        public uint Ofs { get; set; }
        public ushort Id { get; set; }
        public byte Count { get; set; }
        public byte[] Data { get; set; } = new byte[90];
    }

    /// <summary>LOG_ERASE (121).</summary>
    public class UasLogErase : UasMessage
    {
        public UasLogErase() : base(121, 237, "TargetSystem TargetComponent") { }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>LOG_REQUEST_END (122).</summary>
    public class UasLogRequestEnd : UasMessage
    {
        public UasLogRequestEnd() : base(122, 203, "TargetSystem TargetComponent") { }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>GPS2_RAW (124).</summary>
    public class UasGps2Raw : UasMessage
    {
        public UasGps2Raw() : base(124, 87, "TimeUsec Lat Lon Alt DgpsAge Eph Epv Vel Cog FixType SatellitesVisible DgpsNumch | Yaw AltEllipsoid HAcc VAcc VelAcc HdgAcc") { }
        public ulong TimeUsec { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public uint DgpsAge { get; set; }
        public ushort Eph { get; set; }
        public ushort Epv { get; set; }
        public ushort Vel { get; set; }
        public ushort Cog { get; set; }
        public GpsFixType FixType { get; set; }
        public byte SatellitesVisible { get; set; }
        public byte DgpsNumch { get; set; }
        public ushort Yaw { get; set; }
        public int AltEllipsoid { get; set; }
        public uint HAcc { get; set; }
        public uint VAcc { get; set; }
        public uint VelAcc { get; set; }
        public uint HdgAcc { get; set; }
    }

    /// <summary>SERIAL_CONTROL (126).</summary>
    public class UasSerialControl : UasMessage
    {
        public UasSerialControl() : base(126, 220, "Baudrate Timeout Device Flags Count Data[70]") { }
        public uint Baudrate { get; set; }
        public ushort Timeout { get; set; }
        public SerialControlDev Device { get; set; }
        public SerialControlFlag Flags { get; set; }
        public byte Count { get; set; }
        public byte[] Data { get; set; } = new byte[70];
    }

    /// <summary>SCALED_IMU3 (129).</summary>
    public class UasScaledImu3 : UasMessage
    {
        public UasScaledImu3() : base(129, 46, "TimeBootMs Xacc Yacc Zacc Xgyro Ygyro Zgyro Xmag Ymag Zmag | Temperature") { }
        public uint TimeBootMs { get; set; }
        public short Xacc { get; set; }
        public short Yacc { get; set; }
        public short Zacc { get; set; }
        public short Xgyro { get; set; }
        public short Ygyro { get; set; }
        public short Zgyro { get; set; }
        public short Xmag { get; set; }
        public short Ymag { get; set; }
        public short Zmag { get; set; }
        public short Temperature { get; set; }
    }

    /// <summary>DISTANCE_SENSOR (132).</summary>
    public class UasDistanceSensor : UasMessage
    {
        public UasDistanceSensor() : base(132, 85, "TimeBootMs MinDistance MaxDistance CurrentDistance Type Id Orientation Covariance | HorizontalFov VerticalFov Quaternion[4] SignalQuality") { }
        public uint TimeBootMs { get; set; }
        public ushort MinDistance { get; set; }
        public ushort MaxDistance { get; set; }
        public ushort CurrentDistance { get; set; }
        public byte Type { get; set; }
        public byte Id { get; set; }
        public byte Orientation { get; set; }
        public byte Covariance { get; set; }
        public float HorizontalFov { get; set; }
        public float VerticalFov { get; set; }
        public float[] Quaternion { get; set; } = new float[4];
        public byte SignalQuality { get; set; }
    }

    /// <summary>ACTUATOR_CONTROL_TARGET (140).</summary>
    public class UasActuatorControlTarget : UasMessage
    {
        public UasActuatorControlTarget() : base(140, 181, "TimeUsec Controls[8] GroupMlx") { }
        public ulong TimeUsec { get; set; }
        public float[] Controls { get; set; } = new float[8];
        public byte GroupMlx { get; set; }
    }

    /// <summary>ALTITUDE (141).</summary>
    public class UasAltitude : UasMessage
    {
        public UasAltitude() : base(141, 47, "TimeUsec AltitudeMonotonic AltitudeAmsl AltitudeLocal AltitudeRelative AltitudeTerrain BottomClearance") { }
        public ulong TimeUsec { get; set; }
        public float AltitudeMonotonic { get; set; }
        public float AltitudeAmsl { get; set; }
        public float AltitudeLocal { get; set; }
        public float AltitudeRelative { get; set; }
        public float AltitudeTerrain { get; set; }
        public float BottomClearance { get; set; }
    }

    /// <summary>BATTERY_STATUS (147).</summary>
    public class UasBatteryStatus : UasMessage
    {
        public UasBatteryStatus() : base(147, 154, "CurrentConsumed EnergyConsumed Temperature Voltages[10] CurrentBattery Id BatteryFunction Type BatteryRemaining | TimeRemaining ChargeState VoltagesExt[4] Mode FaultBitmask") { }
        public int CurrentConsumed { get; set; }
        public int EnergyConsumed { get; set; }
        public short Temperature { get; set; }
        public ushort[] Voltages { get; set; } = new ushort[10];
        public short CurrentBattery { get; set; }
        public byte Id { get; set; }
        public byte BatteryFunction { get; set; }
        public byte Type { get; set; }
        public sbyte BatteryRemaining { get; set; }
        public int TimeRemaining { get; set; }
        public byte ChargeState { get; set; }
        public ushort[] VoltagesExt { get; set; } = new ushort[4];
        public byte Mode { get; set; }
        public uint FaultBitmask { get; set; }
    }

    /// <summary>AUTOPILOT_VERSION (148).</summary>
    public class UasAutopilotVersion : UasMessage
    {
        public UasAutopilotVersion() : base(148, 178, "Capabilities Uid FlightSwVersion MiddlewareSwVersion OsSwVersion BoardVersion VendorId ProductId FlightCustomVersion[8] MiddlewareCustomVersion[8] OsCustomVersion[8] | Uid2[18]") { }
        public ulong Capabilities { get; set; }
        public ulong Uid { get; set; }
        public uint FlightSwVersion { get; set; }
        public uint MiddlewareSwVersion { get; set; }
        public uint OsSwVersion { get; set; }
        public uint BoardVersion { get; set; }
        public ushort VendorId { get; set; }
        public ushort ProductId { get; set; }
        public byte[] FlightCustomVersion { get; set; } = new byte[8];
        public byte[] MiddlewareCustomVersion { get; set; } = new byte[8];
        public byte[] OsCustomVersion { get; set; } = new byte[8];
        public byte[] Uid2 { get; set; } = new byte[18];
    }

    /// <summary>ESTIMATOR_STATUS (230).</summary>
    public class UasEstimatorStatus : UasMessage
    {
        public UasEstimatorStatus() : base(230, 163, "TimeUsec VelRatio PosHorizRatio PosVertRatio MagRatio HaglRatio TasRatio PosHorizAccuracy PosVertAccuracy Flags") { }
        public ulong TimeUsec { get; set; }
        public float VelRatio { get; set; }
        public float PosHorizRatio { get; set; }
        public float PosVertRatio { get; set; }
        public float MagRatio { get; set; }
        public float HaglRatio { get; set; }
        public float TasRatio { get; set; }
        public float PosHorizAccuracy { get; set; }
        public float PosVertAccuracy { get; set; }
        public EstimatorStatusFlags Flags { get; set; }
    }

    /// <summary>WIND_COV (231).</summary>
    public class UasWindCov : UasMessage
    {
        public UasWindCov() : base(231, 105, "TimeUsec WindX WindY WindZ VarHoriz VarVert WindAlt HorizAccuracy VertAccuracy") { }
        public ulong TimeUsec { get; set; }
        public float WindX { get; set; }
        public float WindY { get; set; }
        public float WindZ { get; set; }
        public float VarHoriz { get; set; }
        public float VarVert { get; set; }
        public float WindAlt { get; set; }
        public float HorizAccuracy { get; set; }
        public float VertAccuracy { get; set; }
    }

    /// <summary>HIGH_LATENCY (234).</summary>
    public class UasHighLatency : UasMessage
    {
        public UasHighLatency() : base(234, 150, "CustomMode Latitude Longitude Roll Pitch Heading HeadingSp AltitudeAmsl AltitudeSp WpDistance BaseMode LandedState Throttle Airspeed AirspeedSp Groundspeed ClimbRate GpsNsat GpsFixType BatteryRemaining Temperature TemperatureAir Failsafe WpNum") { }
        public uint CustomMode { get; set; }
        public int Latitude { get; set; }
        public int Longitude { get; set; }
        public short Roll { get; set; }
        public short Pitch { get; set; }
        public ushort Heading { get; set; }
        public short HeadingSp { get; set; }
        public short AltitudeAmsl { get; set; }
        public short AltitudeSp { get; set; }
        public ushort WpDistance { get; set; }
        public byte BaseMode { get; set; }
        public byte LandedState { get; set; }
        public sbyte Throttle { get; set; }
        public byte Airspeed { get; set; }
        public byte AirspeedSp { get; set; }
        public byte Groundspeed { get; set; }
        public sbyte ClimbRate { get; set; }
        public byte GpsNsat { get; set; }
        public byte GpsFixType { get; set; }
        public byte BatteryRemaining { get; set; }
        public sbyte Temperature { get; set; }
        public sbyte TemperatureAir { get; set; }
        public byte Failsafe { get; set; }
        public byte WpNum { get; set; }
    }

    /// <summary>HIGH_LATENCY2 (235).</summary>
    public class UasHighLatency2 : UasMessage
    {
        public UasHighLatency2() : base(235, 179, "Timestamp Latitude Longitude CustomMode Altitude TargetAltitude TargetDistance WpNum FailureFlags Type Autopilot Heading TargetHeading Throttle Airspeed AirspeedSp Groundspeed Windspeed WindHeading Eph Epv TemperatureAir ClimbRate Battery Custom0 Custom1 Custom2") { }
        public uint Timestamp { get; set; }
        public int Latitude { get; set; }
        public int Longitude { get; set; }
        public ushort CustomMode { get; set; }
        public short Altitude { get; set; }
        public short TargetAltitude { get; set; }
        public ushort TargetDistance { get; set; }
        public ushort WpNum { get; set; }
        public ushort FailureFlags { get; set; }
        public MavType Type { get; set; }
        public MavAutopilot Autopilot { get; set; }
        public byte Heading { get; set; }
        public byte TargetHeading { get; set; }
        public byte Throttle { get; set; }
        public byte Airspeed { get; set; }
        public byte AirspeedSp { get; set; }
        public byte Groundspeed { get; set; }
        public byte Windspeed { get; set; }
        public byte WindHeading { get; set; }
        public byte Eph { get; set; }
        public byte Epv { get; set; }
        public sbyte TemperatureAir { get; set; }
        public sbyte ClimbRate { get; set; }
        public sbyte Battery { get; set; }
        public sbyte Custom0 { get; set; }
        public sbyte Custom1 { get; set; }
        public sbyte Custom2 { get; set; }
    }

    /// <summary>VIBRATION (241).</summary>
    public class UasVibration : UasMessage
    {
        public UasVibration() : base(241, 90, "TimeUsec VibrationX VibrationY VibrationZ Clipping0 Clipping1 Clipping2") { }
        public ulong TimeUsec { get; set; }
        public float VibrationX { get; set; }
        public float VibrationY { get; set; }
        public float VibrationZ { get; set; }
        public uint Clipping0 { get; set; }
        public uint Clipping1 { get; set; }
        public uint Clipping2 { get; set; }
    }

    /// <summary>HOME_POSITION (242).</summary>
    public class UasHomePosition : UasMessage
    {
        public UasHomePosition() : base(242, 104, "Latitude Longitude Altitude X Y Z Q[4] ApproachX ApproachY ApproachZ | TimeUsec") { }
        public int Latitude { get; set; }
        public int Longitude { get; set; }
        public int Altitude { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float[] Q { get; set; } = new float[4];
        public float ApproachX { get; set; }
        public float ApproachY { get; set; }
        public float ApproachZ { get; set; }
        public ulong TimeUsec { get; set; }
    }

    /// <summary>EXTENDED_SYS_STATE (245).</summary>
    public class UasExtendedSysState : UasMessage
    {
        public UasExtendedSysState() : base(245, 130, "VtolState LandedState") { }
        public MavVtolState VtolState { get; set; }
        public MavLandedState LandedState { get; set; }
    }

    /// <summary>ADSB_VEHICLE (246).</summary>
    public class UasAdsbVehicle : UasMessage
    {
        public UasAdsbVehicle() : base(246, 184, "IcaoAddress Lat Lon Altitude Heading HorVelocity VerVelocity Flags Squawk AltitudeType Callsign[9] EmitterType Tslc") { }
        public uint IcaoAddress { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Altitude { get; set; }
        public ushort Heading { get; set; }
        public ushort HorVelocity { get; set; }
        public short VerVelocity { get; set; }
        public ushort Flags { get; set; }
        public ushort Squawk { get; set; }
        public byte AltitudeType { get; set; }
        public char[] Callsign { get; set; } = new char[9];
        public byte EmitterType { get; set; }
        public byte Tslc { get; set; }
    }

    /// <summary>V2_EXTENSION (248).</summary>
    public partial class UasV2Extension : UasMessage
    {
        public UasV2Extension() : base(248, 8, "MessageType TargetNetwork TargetSystem TargetComponent Payload[249]") { }
        public ushort MessageType { get; set; }
        public byte TargetNetwork { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public byte[] Payload { get; set; } = new byte[249];
    }

    /// <summary>MEMORY_VECT (249).</summary>
    public class UasMemoryVect : UasMessage
    {
        public UasMemoryVect() : base(249, 204, "Address Ver Type Value[32]") { }
        public ushort Address { get; set; }
        public byte Ver { get; set; }
        public byte Type { get; set; }
        public sbyte[] Value { get; set; } = new sbyte[32];
    }

    /// <summary>DEBUG_VECT (250).</summary>
    public class UasDebugVect : UasMessage
    {
        public UasDebugVect() : base(250, 49, "TimeUsec X Y Z Name[10]") { }
        public ulong TimeUsec { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public char[] Name { get; set; } = new char[10];
    }

    /// <summary>NAMED_VALUE_FLOAT (251).</summary>
    public class UasNamedValueFloat : UasMessage
    {
        public UasNamedValueFloat() : base(251, 170, "TimeBootMs Value Name[10]") { }
        public uint TimeBootMs { get; set; }
        public float Value { get; set; }
        public char[] Name { get; set; } = new char[10];
    }

    /// <summary>STATUSTEXT (253).</summary>
    public class UasStatustext : UasMessage
    {
        public UasStatustext() : base(253, 83, "Severity Text[50] | Id ChunkSeq") { }
        public MavSeverity Severity { get; set; }
        public char[] Text { get; set; } = new char[50];
        public ushort Id { get; set; }
        public byte ChunkSeq { get; set; }
    }

    /// <summary>STORAGE_INFORMATION (261).</summary>
    public class UasStorageInformation : UasMessage
    {
        public UasStorageInformation() : base(261, 179, "TimeBootMs TotalCapacity UsedCapacity AvailableCapacity ReadSpeed WriteSpeed StorageId StorageCount Status | Type Name[32]") { }
        public uint TimeBootMs { get; set; }
        public float TotalCapacity { get; set; }
        public float UsedCapacity { get; set; }
        public float AvailableCapacity { get; set; }
        public float ReadSpeed { get; set; }
        public float WriteSpeed { get; set; }
        public byte StorageId { get; set; }
        public byte StorageCount { get; set; }
        public StorageStatus Status { get; set; }
        public byte Type { get; set; }
        public char[] Name { get; set; } = new char[32];
    }

    /// <summary>CAMERA_IMAGE_CAPTURED (263).</summary>
    public class UasCameraImageCaptured : UasMessage
    {
        public UasCameraImageCaptured() : base(263, 133, "TimeUtc TimeBootMs Lat Lon Alt RelativeAlt Q[4] ImageIndex CameraId CaptureResult FileUrl[205]") { }
        public ulong TimeUtc { get; set; }
        public uint TimeBootMs { get; set; }
        public int Lat { get; set; }
        public int Lon { get; set; }
        public int Alt { get; set; }
        public int RelativeAlt { get; set; }
        public float[] Q { get; set; } = new float[4];
        public int ImageIndex { get; set; }
        public byte CameraId { get; set; }
        public sbyte CaptureResult { get; set; }
        public char[] FileUrl { get; set; } = new char[205];
    }

    /// <summary>FLIGHT_INFORMATION (264).</summary>
    public class UasFlightInformation : UasMessage
    {
        public UasFlightInformation() : base(264, 49, "ArmingTimeUtc TakeoffTimeUtc FlightUuid TimeBootMs") { }
        public ulong ArmingTimeUtc { get; set; }
        public ulong TakeoffTimeUtc { get; set; }
        public ulong FlightUuid { get; set; }
        public uint TimeBootMs { get; set; }
    }

    /// <summary>MOUNT_ORIENTATION (265).</summary>
    public class UasMountOrientation : UasMessage
    {
        public UasMountOrientation() : base(265, 26, "TimeBootMs Roll Pitch Yaw | YawAbsolute") { }
        public uint TimeBootMs { get; set; }
        public float Roll { get; set; }
        public float Pitch { get; set; }
        public float Yaw { get; set; }
        public float YawAbsolute { get; set; }
    }

    /// <summary>DEBUG_FLOAT_ARRAY (350).</summary>
    public class UasDebugFloatArray : UasMessage
    {
        public UasDebugFloatArray() : base(350, 232, "TimeUsec ArrayId Name[10] | Data[58]") { }
        public ulong TimeUsec { get; set; }
        public ushort ArrayId { get; set; }
        public char[] Name { get; set; } = new char[10];
        public float[] Data { get; set; } = new float[58];
    }

    /// <summary>EVENT (410).</summary>
    public class UasEvent : UasMessage
    {
        public UasEvent() : base(410, 160, "Id EventTimeBootMs Sequence DestinationComponent DestinationSystem LogLevels Arguments[40]") { }
        public uint Id { get; set; }
        public uint EventTimeBootMs { get; set; }
        public ushort Sequence { get; set; }
        public byte DestinationComponent { get; set; }
        public byte DestinationSystem { get; set; }
        public byte LogLevels { get; set; }
        public byte[] Arguments { get; set; } = new byte[40];
    }

    /// <summary>CURRENT_EVENT_SEQUENCE (411).</summary>
    public class UasCurrentEventSequence : UasMessage
    {
        public UasCurrentEventSequence() : base(411, 106, "Sequence Flags") { }
        [Flags] public enum EventFlags : byte { Reset = 1 }
        public ushort Sequence { get; set; }
        public EventFlags Flags { get; set; }
    }

    /// <summary>REQUEST_EVENT (412).</summary>
    public class UasRequestEvent : UasMessage
    {
        public UasRequestEvent() : base(412, 33, "FirstSequence LastSequence TargetSystem TargetComponent") { }
        public ushort FirstSequence { get; set; }
        public ushort LastSequence { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
    }

    /// <summary>RESPONSE_EVENT_ERROR (413).</summary>
    public class UasResponseEventError : UasMessage
    {
        public UasResponseEventError() : base(413, 77, "Sequence SequenceOldestAvailable TargetSystem TargetComponent Reason") { }
        public ushort Sequence { get; set; }
        public ushort SequenceOldestAvailable { get; set; }
        public byte TargetSystem { get; set; }
        public byte TargetComponent { get; set; }
        public byte Reason { get; set; }
    }

    /// <summary>CURRENT_MODE (436).</summary>
    public class UasCurrentMode : UasMessage
    {
        public UasCurrentMode() : base(436, 193, "CustomMode IntendedCustomMode StandardMode") { }
        public uint CustomMode { get; set; }
        public uint IntendedCustomMode { get; set; }
        public byte StandardMode { get; set; }
    }
}
