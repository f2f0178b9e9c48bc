// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: the message base class.
// Each message class names its fields in MAVLink wire order ("|" before the MAVLink 2 extension fields); the wire type
// of a field is the type of its property (an enum counts as its underlying type, MavCmd as the uint16 of MAV_CMD), so
// one reflection-driven pair of Serialize/Deserialize serves every message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MavLinkNet
{
    public abstract class UasMessage
    {
        /// <summary>A message older than this many seconds is no longer <see cref="IsValid"/>.</summary>
        public const double VALID_TIMEOUT_S = 5.0;

        private static readonly Dictionary<Type, Layout> layouts = new Dictionary<Type, Layout>();
        private static Dictionary<uint, Type> types;
        private readonly Layout layout;

        protected UasMessage(uint messageId, byte crcExtra, string fields)
        {
            MessageId = messageId;
            CrcExtra = crcExtra;
            lock (layouts)
                if (!layouts.TryGetValue(GetType(), out layout))
                    layouts[GetType()] = layout = new Layout(GetType(), fields);
        }

        public uint MessageId { get; }

        /// <summary>The CRC_EXTRA byte of this message, folded into every frame's checksum.</summary>
        public byte CrcExtra { get; }

        /// <summary>When this message was last received (or marked updated); MinValue when never.</summary>
        public DateTime LastUpdate { get; private set; } = DateTime.MinValue;

        public void DataUpdated() => LastUpdate = DateTime.Now;

        public double GetAgeSeconds => (DateTime.Now - LastUpdate).TotalSeconds;

        public bool IsEmpty => LastUpdate == DateTime.MinValue;

        public bool IsValid => !IsEmpty && GetAgeSeconds < VALID_TIMEOUT_S;

        /// <summary>The payload: all fields for MAVLink 2, the fields before the extensions for MAVLink 1 (not yet truncated).</summary>
        internal byte[] Serialize(bool withExtensions)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            int count = withExtensions ? layout.Properties.Length : layout.BaseCount;
            for (int i = 0; i < count; i++)
            {
                PropertyInfo p = layout.Properties[i];
                object value = p.GetValue(this);
                if (layout.Lengths[i] == 0) { WriteScalar(writer, p.PropertyType, value); continue; }
                Type element = p.PropertyType.GetElementType();
                var array = value as Array;
                for (int k = 0; k < layout.Lengths[i]; k++)
                    WriteScalar(writer, element, array != null && k < array.Length ? array.GetValue(k) : null);
            }
            return stream.ToArray();
        }

        /// <summary>Sets the fields from a received payload; a short (truncated) payload reads as zeros past its end.</summary>
        internal void Deserialize(byte[] payload, int length)
        {
            var full = new byte[Math.Max(length, layout.FullLength)];
            Array.Copy(payload, full, length);
            var reader = new BinaryReader(new MemoryStream(full));
            for (int i = 0; i < layout.Properties.Length; i++)
            {
                PropertyInfo p = layout.Properties[i];
                if (layout.Lengths[i] == 0) { p.SetValue(this, ReadScalar(reader, p.PropertyType)); continue; }
                Type element = p.PropertyType.GetElementType();
                Array array = Array.CreateInstance(element, layout.Lengths[i]);
                for (int k = 0; k < array.Length; k++) array.SetValue(ReadScalar(reader, element), k);
                p.SetValue(this, array);
            }
        }

        /// <summary>A new message of the class for <paramref name="messageId"/>, or null when the id is not known.</summary>
        internal static UasMessage Create(uint messageId)
        {
            if (types == null)
                types = typeof(UasMessage).Assembly.GetTypes()
                    .Where(t => t.IsSubclassOf(typeof(UasMessage)) && !t.IsAbstract)
                    .ToDictionary(t => ((UasMessage)Activator.CreateInstance(t)).MessageId);
            return types.TryGetValue(messageId, out Type type) ? (UasMessage)Activator.CreateInstance(type) : null;
        }

        private static void WriteScalar(BinaryWriter w, Type type, object value)
        {
            // A missing array element is written as zero of the element's size.
            switch (Type.GetTypeCode(WireType(type)))
            {
                case TypeCode.Byte: w.Write(value == null ? (byte)0 : Convert.ToByte(value)); break;
                case TypeCode.SByte: w.Write(value == null ? (sbyte)0 : Convert.ToSByte(value)); break;
                case TypeCode.Char: w.Write(value == null ? (byte)0 : (byte)(char)value); break;
                case TypeCode.UInt16: w.Write(value == null ? (ushort)0 : Convert.ToUInt16(value)); break;
                case TypeCode.Int16: w.Write(value == null ? (short)0 : Convert.ToInt16(value)); break;
                case TypeCode.UInt32: w.Write(value == null ? 0u : Convert.ToUInt32(value)); break;
                case TypeCode.Int32: w.Write(value == null ? 0 : Convert.ToInt32(value)); break;
                case TypeCode.UInt64: w.Write(value == null ? 0ul : Convert.ToUInt64(value)); break;
                case TypeCode.Int64: w.Write(value == null ? 0L : Convert.ToInt64(value)); break;
                case TypeCode.Single: w.Write(value == null ? 0f : (float)value); break;
                case TypeCode.Double: w.Write(value == null ? 0d : (double)value); break;
                default: throw new NotSupportedException(type.Name);
            }
        }

        private static object ReadScalar(BinaryReader r, Type type)
        {
            object value;
            switch (Type.GetTypeCode(WireType(type)))
            {
                case TypeCode.Byte: value = r.ReadByte(); break;
                case TypeCode.SByte: value = r.ReadSByte(); break;
                case TypeCode.Char: value = (char)r.ReadByte(); break;
                case TypeCode.UInt16: value = r.ReadUInt16(); break;
                case TypeCode.Int16: value = r.ReadInt16(); break;
                case TypeCode.UInt32: value = r.ReadUInt32(); break;
                case TypeCode.Int32: value = r.ReadInt32(); break;
                case TypeCode.UInt64: value = r.ReadUInt64(); break;
                case TypeCode.Int64: value = r.ReadInt64(); break;
                case TypeCode.Single: value = r.ReadSingle(); break;
                case TypeCode.Double: value = r.ReadDouble(); break;
                default: throw new NotSupportedException(type.Name);
            }
            return type.IsEnum ? Enum.ToObject(type, value) : value;
        }

        private static Type WireType(Type type) => type == typeof(MavCmd) ? typeof(ushort) : type;

        /// <summary>The wire layout of one message class, parsed once from its field list.</summary>
        private sealed class Layout
        {
            public readonly PropertyInfo[] Properties;
            public readonly int[] Lengths; // array length, 0 for a single value
            public readonly int BaseCount; // fields before the extensions
            public readonly int FullLength; // payload bytes with all extensions

            public Layout(Type type, string fields)
            {
                string[] parts = fields.Split('|');
                var names = parts.SelectMany(p => p.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                BaseCount = parts[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                Properties = new PropertyInfo[names.Length];
                Lengths = new int[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    int bracket = names[i].IndexOf('[');
                    string name = bracket < 0 ? names[i] : names[i].Substring(0, bracket);
                    if (bracket >= 0) Lengths[i] = int.Parse(names[i].Substring(bracket + 1).TrimEnd(']'));
                    Properties[i] = type.GetProperty(name) ?? throw new MissingMemberException(type.Name, name);
                    Type element = bracket < 0 ? Properties[i].PropertyType : Properties[i].PropertyType.GetElementType();
                    FullLength += Math.Max(1, Lengths[i]) * SizeOf(element);
                }
            }

            private static int SizeOf(Type type)
            {
                switch (Type.GetTypeCode(WireType(type)))
                {
                    case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Char: return 1;
                    case TypeCode.UInt16: case TypeCode.Int16: return 2;
                    case TypeCode.UInt32: case TypeCode.Int32: case TypeCode.Single: return 4;
                    default: return 8;
                }
            }
        }
    }
}
