/*
 * Turns a PX4 custom_mode value from a HEARTBEAT (32-bit) or HIGH_LATENCY2 (16-bit) message into a
 * Px4DecodedMode. The result holds the numeric main and sub modes, their names, known flags and a
 * combined display string. Each public entry point only extracts the two bytes from its own layout
 * and passes them, with the raw value, to DecodeCore. DecodeCore fills in the names and then
 * builds the display name from the filled object. Unknown values do not throw; they yield UNKNOWN_
 * or SUB_ names with the known flags cleared.
 */
namespace torsaFen.IxvaRex.Heartbeat_decoder
{
    public static class Px4CustomModeDecoder
    {
        // PX4 main mode values.
        private const byte PX4_CUSTOM_MAIN_MODE_MANUAL = 1;
        private const byte PX4_CUSTOM_MAIN_MODE_ALTCTL = 2;
        private const byte PX4_CUSTOM_MAIN_MODE_POSCTL = 3;
        private const byte PX4_CUSTOM_MAIN_MODE_AUTO = 4;
        private const byte PX4_CUSTOM_MAIN_MODE_ACRO = 5;
        private const byte PX4_CUSTOM_MAIN_MODE_OFFBOARD = 6;
        private const byte PX4_CUSTOM_MAIN_MODE_STABILIZED = 7;
        /// <summary>
        /// RATTITUDE and RATTITUDE_LEGACY both equal 8, so a switch can hold only one of them as a
        /// case label; GetMainModeName uses the legacy one.
        /// </summary>
        private const byte PX4_CUSTOM_MAIN_MODE_RATTITUDE = 8;
        private const byte PX4_CUSTOM_MAIN_MODE_RATTITUDE_LEGACY = 8;
        private const byte PX4_CUSTOM_MAIN_MODE_SIMPLE = 9;
        private const byte PX4_CUSTOM_MAIN_MODE_TERMINATION = 10;

        // PX4 AUTO sub mode values.
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_READY = 1;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_TAKEOFF = 2;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_LOITER = 3;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_MISSION = 4;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_RTL = 5;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_LAND = 6;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_RESERVED_DO_NOT_USE = 7;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_FOLLOW_TARGET = 8;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_PRECLAND = 9;
        private const byte PX4_CUSTOM_SUB_MODE_AUTO_VTOL_TAKEOFF = 10;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL1 = 11;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL2 = 12;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL3 = 13;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL4 = 14;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL5 = 15;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL6 = 16;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL7 = 17;
        private const byte PX4_CUSTOM_SUB_MODE_EXTERNAL8 = 18;

        // PX4 POSCTL sub mode values.
        private const byte PX4_CUSTOM_SUB_MODE_POSCTL_POSCTL = 0;
        private const byte PX4_CUSTOM_SUB_MODE_POSCTL_ORBIT = 1;
        private const byte PX4_CUSTOM_SUB_MODE_POSCTL_SLOW = 2;

        /// <summary>
        /// Decodes HEARTBEAT.custom_mode on a standard PX4 autopilot.
        ///
        /// PX4 32-bit custom_mode layout:
        ///   bits 16..23 = MainMode
        ///   bits 24..31 = SubMode
        ///   bits 0..15  = custom sub-version / reserved
        /// </summary>
        public static Px4DecodedMode DecodeStandardPx4CustomMode(uint raw32, string source = "HEARTBEAT")
        {
            // Example: 0x04040000 gives main 4 (AUTO) and sub 4 (MISSION), displayed as
            // AUTO.MISSION; the low 16 bits are not read.
            byte mainMode = (byte)((raw32 >> 16) & 0xFF);
            byte subMode = (byte)((raw32 >> 24) & 0xFF);

            // Raw16 is passed as 0, marking a HEARTBEAT decode.
            return DecodeCore(raw32, 0, mainMode, subMode, source);
        }

        /// <summary>
        /// Decodes HIGH_LATENCY2.custom_mode on PX4.
        ///
        /// HIGH_LATENCY2.custom_mode layout:
        ///   bits 0..7  = MainMode
        ///   bits 8..15 = SubMode
        /// </summary>
        public static Px4DecodedMode DecodePx4HighLatency2Mode(ushort raw16, string source = "HIGH_LATENCY2")
        {
            // Example: 0x0403 gives main 3 (POSCTL) and sub 4, which POSCTL does not define, so
            // the display is POSCTL.UNKNOWN_SUB_4.
            byte customMode = (byte)(raw16 & 0xFF);
            byte subMode = (byte)((raw16 >> 8) & 0xFF);

            // Raw32 is 0 here; only Raw16 keeps the original value.
            return DecodeCore(0, raw16, customMode, subMode, source);
        }

        private static Px4DecodedMode DecodeCore(
            uint raw32,
            ushort raw16,
            byte mainMode,
            byte subMode,
            string source)
        {
            bool mainKnown;
            bool subKnown;

            var decoded = new Px4DecodedMode
            {
                Raw32 = raw32,
                Raw16 = raw16,
                MainMode = mainMode,
                SubMode = subMode,
                Source = source,
                MainModeName = GetMainModeName(mainMode, out mainKnown),
                SubModeName = GetSubModeName(mainMode, subMode, out subKnown),
                IsKnownMainMode = mainKnown,
                IsKnownSubMode = subKnown,
            };

            // The display name is built after the initializer because it reads the names and known
            // flags just set.
            decoded.DisplayName = BuildDisplayName(decoded);
            return decoded;
        }

        private static string GetMainModeName(byte mainMode, out bool known)
        {
            // Starts as known and is cleared only by the default branch, whose name embeds the raw
            // number, e.g. UNKNOWN_MAIN_20.
            known = true;
            switch (mainMode)
            {
                case PX4_CUSTOM_MAIN_MODE_MANUAL:
                    return "MANUAL";
                case PX4_CUSTOM_MAIN_MODE_ALTCTL:
                    return "ALTCTL";
                case PX4_CUSTOM_MAIN_MODE_POSCTL:
                    return "POSCTL";
                case PX4_CUSTOM_MAIN_MODE_AUTO:
                    return "AUTO";
                case PX4_CUSTOM_MAIN_MODE_ACRO:
                    return "ACRO";
                case PX4_CUSTOM_MAIN_MODE_OFFBOARD:
                    return "OFFBOARD";
                case PX4_CUSTOM_MAIN_MODE_STABILIZED:
                    return "STABILIZED";
                case PX4_CUSTOM_MAIN_MODE_RATTITUDE_LEGACY:
                    return "RATTITUDE";
                case PX4_CUSTOM_MAIN_MODE_SIMPLE:
                    return "SIMPLE";
                case PX4_CUSTOM_MAIN_MODE_TERMINATION:
                    return "TERMINATION";
                default:
                    known = false;
                    return "UNKNOWN_MAIN_" + mainMode;
            }
        }

        private static string GetSubModeName(byte mainMode, byte subMode, out bool known)
        {
            known = true;

            // Sub modes are looked up per main mode, so the same number differs: 1 is ORBIT under
            // POSCTL but READY under AUTO.
            if (mainMode == PX4_CUSTOM_MAIN_MODE_POSCTL)
            {
                switch (subMode)
                {
                    case PX4_CUSTOM_SUB_MODE_POSCTL_POSCTL:
                        return "POSCTL";
                    case PX4_CUSTOM_SUB_MODE_POSCTL_ORBIT:
                        return "ORBIT";
                    case PX4_CUSTOM_SUB_MODE_POSCTL_SLOW:
                        return "SLOW";
                    default:
                        known = false;
                        return "UNKNOWN_POSCTL_SUB_" + subMode;
                }
            }

            if (mainMode == PX4_CUSTOM_MAIN_MODE_AUTO)
            {
                switch (subMode)
                {
                    case PX4_CUSTOM_SUB_MODE_AUTO_READY:
                        return "READY";
                    case PX4_CUSTOM_SUB_MODE_AUTO_TAKEOFF:
                        return "TAKEOFF";
                    case PX4_CUSTOM_SUB_MODE_AUTO_LOITER:
                        return "LOITER";
                    case PX4_CUSTOM_SUB_MODE_AUTO_MISSION:
                        return "MISSION";
                    case PX4_CUSTOM_SUB_MODE_AUTO_RTL:
                        return "RTL";
                    case PX4_CUSTOM_SUB_MODE_AUTO_LAND:
                        return "LAND";
                    case PX4_CUSTOM_SUB_MODE_AUTO_RESERVED_DO_NOT_USE:
                        return "RESERVED_DO_NOT_USE";
                    case PX4_CUSTOM_SUB_MODE_AUTO_FOLLOW_TARGET:
                        return "FOLLOW_TARGET";
                    case PX4_CUSTOM_SUB_MODE_AUTO_PRECLAND:
                        return "PRECLAND";
                    case PX4_CUSTOM_SUB_MODE_AUTO_VTOL_TAKEOFF:
                        return "VTOL_TAKEOFF";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL1:
                        return "EXTERNAL1";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL2:
                        return "EXTERNAL2";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL3:
                        return "EXTERNAL3";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL4:
                        return "EXTERNAL4";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL5:
                        return "EXTERNAL5";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL6:
                        return "EXTERNAL6";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL7:
                        return "EXTERNAL7";
                    case PX4_CUSTOM_SUB_MODE_EXTERNAL8:
                        return "EXTERNAL8";
                    // Sub 0 under AUTO counts as known and displays as AUTO.UNSPECIFIED.
                    case 0:
                        return "UNSPECIFIED";
                    default:
                        known = false;
                        return "UNKNOWN_AUTO_SUB_" + subMode;
                }
            }

            // For non-AUTO, non-POSCTL modes, use the raw custom sub-mode directly.
            if (subMode == 0)
            {
                // An empty name with known left true lets BuildDisplayName show just the main
                // mode, e.g. OFFBOARD.
                return string.Empty;
            }

            // Any nonzero sub under another main mode is kept as SUB_n and marked unknown; e.g.
            // main 6 with sub 2 displays OFFBOARD.SUB_2.
            known = false;
            return "SUB_" + subMode;
        }

        private static string BuildDisplayName(Px4DecodedMode mode)
        {
            // With no sub name, a known main name stands alone. An unknown main with sub 0, such
            // as main 0, gives UNKNOWN(main=0, sub=0).
            if (string.IsNullOrEmpty(mode.SubModeName))
            {
                if (mode.IsKnownMainMode)
                {
                    return mode.MainModeName;
                }

                return string.Format("UNKNOWN(main={0}, sub={1})", mode.MainMode, mode.SubMode);
            }

            // For AUTO and POSCTL, the unknown case is rebuilt from the number, so the text reads
            // AUTO.UNKNOWN_SUB_n instead of repeating the main mode inside the sub name.
            if (mode.MainMode == PX4_CUSTOM_MAIN_MODE_AUTO)
            {
                if (mode.IsKnownSubMode)
                {
                    return "AUTO." + mode.SubModeName;
                }

                return string.Format("AUTO.UNKNOWN_SUB_{0}", mode.SubMode);
            }

            if (mode.MainMode == PX4_CUSTOM_MAIN_MODE_POSCTL)
            {
                if (mode.IsKnownSubMode)
                {
                    return "POSCTL." + mode.SubModeName;
                }

                return string.Format("POSCTL.UNKNOWN_SUB_{0}", mode.SubMode);
            }

            // All remaining cases join both names; e.g. an unknown main 20 with sub 1 gives
            // UNKNOWN_MAIN_20.SUB_1.
            return mode.MainModeName + "." + mode.SubModeName;
        }
    }
}
