// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): its parameters. PX4 sends an INT32
// value byte-wise in the float of PARAM_VALUE, and so does this table; _HASH_CHECK answers with the CRC32 of the
// names and values that do not change on their own, the way the program recognises a set it has stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        class Parameter
        {
            public string Name;
            public MavParamType Type;
            public double Value;
            /// <summary>Changed by the vehicle itself (flight time and count): left out of the hash.</summary>
            public bool Volatile;

            /// <summary>The PARAM_VALUE float: the value itself, or an INT32's four bytes.</summary>
            public float Wire => Type == MavParamType.MAV_PARAM_TYPE_INT32 ? BitConverter.ToSingle(BitConverter.GetBytes((int)Value), 0) : (float)Value;
        }

        const MavParamType Int = MavParamType.MAV_PARAM_TYPE_INT32, Real = MavParamType.MAV_PARAM_TYPE_REAL32;
        readonly List<Parameter> parameters = new List<Parameter>();

        void InitParameters()
        {
            void Add(string name, MavParamType type, double value, bool isVolatile = false) =>
                parameters.Add(new Parameter { Name = name, Type = type, Value = value, Volatile = isVolatile });
            Add("BAT_CAPACITY", Real, 10000);
            Add("BAT_CRIT_THR", Real, 0.07);
            Add("BAT_EMERGEN_THR", Real, 0.05);
            Add("BAT_LOW_THR", Real, 0.15);
            Add("BAT_N_CELLS", Int, 6);
            Add("BAT1_N_CELLS", Int, 6);
            Add("CBRK_VELPOSERR", Int, 0);
            // two serial sockets in use: a telemetry radio on UART 1, a GNSS receiver on UART 2 (baud 0 = Auto)
            Add("CFG_UART1_BAUD", Int, 57600);
            Add("CFG_UART1_MRATE", Int, 1200);
            Add("CFG_UART1_PROF", Int, 1);
            Add("CFG_UART2_BAUD", Int, 0);
            Add("CFG_UART2_MRATE", Int, 0);
            Add("CFG_UART2_PROF", Int, 2);
            Add("COM_DL_LOSS_T", Int, 10);
            Add("COM_LOW_BAT_ACT", Int, 3);
            Add("COM_RC_IN_MODE", Int, 1);
            Add("COM_RC_LOSS_T", Real, 0.5);
            Add("EKF2_NOAID_TOUT", Int, 5000000);
            Add("FW_AIRSPD_MAX", Real, 25);
            Add("FW_AIRSPD_MIN", Real, 14);
            Add("FW_AIRSPD_TRIM", Real, 18);
            Add("GF_ACTION", Int, 1);
            Add("GF_MAX_HOR_DIST", Real, 0);
            Add("GF_MAX_VER_DIST", Real, 0);
            Add("LND_FLIGHT_COUNT", Int, 0, true);
            Add("LND_FLIGHT_T_HI", Int, 0, true);
            Add("LND_FLIGHT_T_LO", Int, 0, true);
            Add("MAV_REFINE_POS", Int, 0);
            Add("MAV_USEHILGPS", Int, 0);
            Add("MIS_TAKEOFF_ALT", Real, 30);
            Add("NAV_DLL_ACT", Int, 2);
            Add("NAV_GPSF_LT", Real, 0);
            Add("NAV_LOITER_RAD", Real, 80);
            Add("NAV_MIN_LTR_ALT", Real, 30);
            Add("NAV_RCL_ACT", Int, 2);
            for (int i = 1; i <= 4; i++) Add("PWM_AUX_TRIM" + i, Real, 0);
            Add("RTL_DESCEND_ALT", Real, 30);
            Add("RTL_RETURN_ALT", Real, 60);
            Add("RTL_TYPE", Int, 0);
            Add("SDLOG_CRYPTO", Int, 0);
            Add("SENS_GNSS_OFF", Int, 0);
            Add("SYS_AUTOSTART", Int, 13013); // a standard VTOL tiltrotor airframe number
            Add("SYS_HAS_GPS", Int, 1);
        }

        double Param(string name) => parameters.First(p => p.Name == name).Value;

        void SetParam(string name, double value) => parameters.First(p => p.Name == name).Value = value;

        UasParamValue ParamValue(Parameter p, int index, bool hash = false) => new UasParamValue
        {
            ParamId = Name16(p.Name), ParamValue = p.Wire, ParamType = p.Type,
            ParamCount = (ushort)parameters.Count, ParamIndex = hash ? ushort.MaxValue : (ushort)index,
        };

        /// <summary>_HASH_CHECK: the CRC32 of every stable name and value, its four bytes sent like an INT32's.</summary>
        UasParamValue HashCheck()
        {
            uint crc = 0;
            foreach (Parameter p in parameters.Where(p => !p.Volatile))
            {
                crc = Crc32(Encoding.ASCII.GetBytes(p.Name), crc);
                crc = Crc32(BitConverter.GetBytes(p.Wire), crc);
            }
            return ParamValue(new Parameter { Name = "_HASH_CHECK", Type = Int, Value = unchecked((int)crc) }, -1, true);
        }

        /// <summary>PARAM_REQUEST_LIST: every value by index, then the hash, as PX4 ends its list.</summary>
        void SendAllParameters()
        {
            for (int i = 0; i < parameters.Count; i++) Send(ParamValue(parameters[i], i));
            Send(HashCheck());
        }

        void ReadParameter(UasParamRequestRead r)
        {
            if (r.ParamIndex >= 0)
            {
                if (r.ParamIndex < parameters.Count) Send(ParamValue(parameters[r.ParamIndex], r.ParamIndex));
                return;
            }
            string name = Name(r.ParamId);
            if (name == "_HASH_CHECK") { Send(HashCheck()); return; }
            int index = parameters.FindIndex(p => p.Name == name);
            if (index >= 0) Send(ParamValue(parameters[index], index));
        }

        /// <summary>
        /// PARAM_SET: the value is read by the type it was sent with and kept in the parameter's own type; the echo
        /// carries what was kept (the old value when it does not fit, such as a fraction for an INT32).
        /// </summary>
        void SetParameter(UasParamSet s)
        {
            int index = parameters.FindIndex(p => p.Name == Name(s.ParamId));
            if (index < 0) return;
            Parameter p = parameters[index];
            double value = s.ParamType == MavParamType.MAV_PARAM_TYPE_INT32 ? BitConverter.ToInt32(BitConverter.GetBytes(s.ParamValue), 0) : s.ParamValue;
            if (!double.IsNaN(value) && (p.Type != Int || value == Math.Round(value)))
                p.Value = p.Type == Int ? value : (float)value;
            Send(ParamValue(p, index));
        }

        static char[] Name16(string name)
        {
            var chars = new char[16];
            name.CopyTo(0, chars, 0, Math.Min(16, name.Length));
            return chars;
        }

        static string Name(char[] id) => new string(id ?? new char[0]).Split('\0')[0];

        /// <summary>CRC-32 with the reflected polynomial 0xEDB88320, continued from <paramref name="crc"/> (0 to start), no final inversion.</summary>
        static uint Crc32(byte[] data, uint crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }
    }
}
