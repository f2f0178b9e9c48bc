using System;
using MavLinkNet;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// One parameter of the vehicle: its name, index and the four bytes of the PARAM_VALUE's float field. ArduPilot
    /// sends every value as a float (wire type REAL32); PX4 copies the value byte-wise into the float, so an INT32
    /// travels as its own four bytes (wire type = parameter type).
    /// </summary>
    public class MAVLinkParam
    {
        public string Name { get; set; }

        /// <summary>The type the four bytes are read as.</summary>
        public MavParamType Type { get; set; }

        /// <summary>The type the autopilot declares for the parameter.</summary>
        public MavParamType TypeAP { get; set; }

        public ushort ParamIndex { get; set; }

        /// <summary>The raw four bytes of the float field.</summary>
        public byte[] data { get; } = new byte[4];

        /// <summary>The four bytes as a float, the value that goes into PARAM_SET / comes in PARAM_VALUE.</summary>
        public float float_value
        {
            get { return BitConverter.ToSingle(data, 0); }
        }

        public double Value
        {
            get { return GetValue(); }
        }

        /// <summary>From the wire: the four bytes of the float field.</summary>
        public MAVLinkParam(string name, byte[] inputwire, MavParamType wireType, MavParamType typeAP)
        {
            Name = name;
            Type = wireType;
            TypeAP = typeAP;
            Array.Copy(inputwire, data, Math.Min(inputwire.Length, data.Length));
        }

        /// <summary>From a value: it is put into the four bytes as the type says.</summary>
        public MAVLinkParam(string name, double value, MavParamType wireType)
        {
            Name = name;
            Type = wireType;
            TypeAP = wireType;
            SetValue(value);
        }

        // MAV_PARAM_TYPE: 1 UINT8, 2 INT8, 3 UINT16, 4 INT16, 5 UINT32, 6 INT32, 9 REAL32, 10 REAL64
        public double GetValue()
        {
            switch ((int)Type)
            {
                case 1: return data[0];
                case 2: return (sbyte)data[0];
                case 3: return BitConverter.ToUInt16(data, 0);
                case 4: return BitConverter.ToInt16(data, 0);
                case 5: return BitConverter.ToUInt32(data, 0);
                case 6: return BitConverter.ToInt32(data, 0);
                default: return float_value;
            }
        }

        private void SetValue(double value)
        {
            byte[] bytes;
            switch ((int)Type)
            {
                case 1: bytes = new byte[] { (byte)value }; break;
                case 2: bytes = new byte[] { (byte)(sbyte)value }; break;
                case 3: bytes = BitConverter.GetBytes((ushort)value); break;
                case 4: bytes = BitConverter.GetBytes((short)value); break;
                case 5: bytes = BitConverter.GetBytes((uint)value); break;
                case 6: bytes = BitConverter.GetBytes((int)value); break;
                default: bytes = BitConverter.GetBytes((float)value); break;
            }
            Array.Clear(data, 0, data.Length);
            Array.Copy(bytes, data, bytes.Length);
        }

        public static explicit operator int(MAVLinkParam param)
        {
            return (int)param.GetValue();
        }
    }
}
