// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: MAVLink 1 (0xFE) and MAVLink 2
// (0xFD) frames, their X.25 checksum with each message's CRC_EXTRA, and the byte-stream parser. Signed MAVLink 2 frames
// are read with their 13 signature bytes skipped; the signature itself is not checked and none is ever written.
using System;
using System.Collections.Generic;
using System.IO;

namespace MavLinkNet
{
    public abstract class MavLinkPacketBase
    {
        public WireProtocolVersion WireProtocolVersion { get; protected set; }
        public byte PayLoadLength { get; set; }
        public byte PacketSequenceNumber { get; set; }
        public byte SystemId { get; set; }
        public byte ComponentId { get; set; }
        /// <summary>The payload as it was on the wire (a MAVLink 2 payload may be truncated).</summary>
        public byte[] Payload { get; set; }
        /// <summary>Low and high byte of the frame's checksum.</summary>
        public byte Checksum1 { get; set; }
        public byte Checksum2 { get; set; }
        /// <summary>True when the message id is known and the checksum matches.</summary>
        public bool IsValid { get; set; }
        /// <summary>The decoded message; null when the frame is not <see cref="IsValid"/>.</summary>
        public UasMessage Message { get; set; }

        /// <summary>One step of the X.25 (CRC-16/MCRF4XX) checksum MAVLink uses; start with 0xFFFF.</summary>
        public static ushort X25CrcAccumulate(byte b, ushort crc)
        {
            byte t = (byte)(b ^ (byte)(crc & 0xFF));
            t ^= (byte)(t << 4);
            return (ushort)((crc >> 8) ^ (t << 8) ^ (t << 3) ^ (t >> 4));
        }

        internal static ushort Crc(byte[] data, int offset, int count, byte crcExtra)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++) crc = X25CrcAccumulate(data[i], crc);
            return X25CrcAccumulate(crcExtra, crc);
        }

        /// <summary>Reads payload and checksum after the header, then checks and decodes.</summary>
        protected void ReadBody(BinaryReader reader, byte[] header, uint messageId)
        {
            Payload = reader.ReadBytes(PayLoadLength);
            if (Payload.Length < PayLoadLength) throw new EndOfStreamException();
            Checksum1 = reader.ReadByte();
            Checksum2 = reader.ReadByte();
            UasMessage message = UasMessage.Create(messageId);
            if (message == null) return;
            var checkedBytes = new byte[header.Length + PayLoadLength];
            header.CopyTo(checkedBytes, 0);
            Payload.CopyTo(checkedBytes, header.Length);
            ushort crc = Crc(checkedBytes, 0, checkedBytes.Length, message.CrcExtra);
            if (crc != (Checksum1 | Checksum2 << 8)) return;
            message.Deserialize(Payload, PayLoadLength);
            message.DataUpdated();
            Message = message;
            IsValid = true;
        }
    }

    public class MavLinkPacketV10 : MavLinkPacketBase
    {
        public MavLinkPacketV10() { WireProtocolVersion = WireProtocolVersion.v10; }

        public byte MessageId { get; set; }

        /// <summary>Reads one frame from <paramref name="reader"/>, which stands just after the 0xFE start byte (after <paramref name="offset"/> more bytes are skipped).</summary>
        public static MavLinkPacketBase Deserialize(BinaryReader reader, int offset)
        {
            if (offset > 0) reader.ReadBytes(offset);
            byte[] header = reader.ReadBytes(5);
            if (header.Length < 5) throw new EndOfStreamException();
            var packet = new MavLinkPacketV10 { PayLoadLength = header[0], PacketSequenceNumber = header[1], SystemId = header[2], ComponentId = header[3], MessageId = header[4] };
            packet.ReadBody(reader, header, packet.MessageId);
            return packet;
        }
    }

    public class MavLinkPacketV20 : MavLinkPacketBase
    {
        public MavLinkPacketV20() { WireProtocolVersion = WireProtocolVersion.v20; }

        public uint MessageId { get; set; }
        public byte IncompatibilityFlags { get; set; }
        public byte CompatibilityFlags { get; set; }

        /// <summary>Reads one frame from <paramref name="reader"/>, which stands just after the 0xFD start byte (after <paramref name="offset"/> more bytes are skipped).</summary>
        public static MavLinkPacketBase Deserialize(BinaryReader reader, int offset)
        {
            if (offset > 0) reader.ReadBytes(offset);
            byte[] header = reader.ReadBytes(9);
            if (header.Length < 9) throw new EndOfStreamException();
            var packet = new MavLinkPacketV20
            {
                PayLoadLength = header[0], IncompatibilityFlags = header[1], CompatibilityFlags = header[2], PacketSequenceNumber = header[3],
                SystemId = header[4], ComponentId = header[5], MessageId = (uint)(header[6] | header[7] << 8 | header[8] << 16),
            };
            packet.ReadBody(reader, header, packet.MessageId);
            if ((packet.IncompatibilityFlags & 1) != 0 && reader.ReadBytes(13).Length < 13) throw new EndOfStreamException();
            return packet;
        }
    }

    /// <summary>Parses a MAVLink byte stream into packets and serializes messages into frames.</summary>
    public class MavLinkAsyncWalker
    {
        private readonly List<byte> buffer = new List<byte>();

        /// <summary>Raised for every frame with a known message and a correct checksum.</summary>
        public event EventHandler<MavLinkPacketBase> PacketReceived;

        /// <summary>The protocol <see cref="SerializeMessage"/> writes.</summary>
        internal WireProtocolVersion WireProtocolVersion { get; set; } = WireProtocolVersion.v20;

        internal long ValidPackets, InvalidPackets;

        public void ProcessReceivedBytes(byte[] data, int offset, int count)
        {
            var packets = new List<MavLinkPacketBase>();
            lock (buffer)
            {
                for (int i = offset; i < offset + count; i++) buffer.Add(data[i]);
                while (true)
                {
                    int start = buffer.FindIndex(b => b == 0xFE || b == 0xFD);
                    if (start < 0) { buffer.Clear(); break; }
                    if (start > 0) buffer.RemoveRange(0, start);
                    if (buffer.Count < 3) break;
                    bool v2 = buffer[0] == 0xFD;
                    int length = v2 ? 12 + buffer[1] + ((buffer[2] & 1) != 0 ? 13 : 0) : 8 + buffer[1];
                    if (buffer.Count < length) break;
                    byte[] frame = buffer.GetRange(0, length).ToArray();
                    MavLinkPacketBase packet;
                    using (var reader = new BinaryReader(new MemoryStream(frame, 1, length - 1)))
                        packet = v2 ? MavLinkPacketV20.Deserialize(reader, 0) : MavLinkPacketV10.Deserialize(reader, 0);
                    if (packet.IsValid)
                    {
                        ValidPackets++;
                        packets.Add(packet);
                        buffer.RemoveRange(0, length);
                    }
                    else
                    {
                        // A frame of an unknown message, which cannot be checked, is passed over whole when a start
                        // byte follows it (it waits for the next byte to tell); otherwise, and after a checksum error,
                        // the start byte may have been stray, so the search goes on from the next byte.
                        uint id = v2 ? ((MavLinkPacketV20)packet).MessageId : ((MavLinkPacketV10)packet).MessageId;
                        bool unknown = UasMessage.Create(id) == null;
                        if (unknown && buffer.Count == length) break;
                        InvalidPackets++;
                        buffer.RemoveRange(0, unknown && (buffer[length] == 0xFE || buffer[length] == 0xFD) ? length : 1);
                    }
                }
            }
            foreach (var packet in packets) PacketReceived?.Invoke(this, packet);
        }

        /// <summary>
        /// One frame carrying <paramref name="message"/>, in <see cref="WireProtocolVersion"/> (MAVLink 2 for ids above 255).
        /// <paramref name="includeSignalMark"/> false leaves out the start byte.
        /// </summary>
        public byte[] SerializeMessage(UasMessage message, byte systemId, byte componentId, bool includeSignalMark = true, byte sequenceNumber = 1)
        {
            bool v2 = WireProtocolVersion != WireProtocolVersion.v10 || message.MessageId > 255;
            byte[] payload = message.Serialize(v2);
            int length = payload.Length;
            // MAVLink 2 drops trailing zero bytes of the payload, keeping at least one.
            if (v2) while (length > 1 && payload[length - 1] == 0) length--;
            var frame = new List<byte> { v2 ? (byte)0xFD : (byte)0xFE, (byte)length };
            if (v2) frame.AddRange(new byte[] { 0, 0 });
            frame.AddRange(new[] { sequenceNumber, systemId, componentId, (byte)message.MessageId });
            if (v2) frame.AddRange(new[] { (byte)(message.MessageId >> 8), (byte)(message.MessageId >> 16) });
            for (int i = 0; i < length; i++) frame.Add(payload[i]);
            byte[] bytes = frame.ToArray();
            ushort crc = MavLinkPacketBase.Crc(bytes, 1, bytes.Length - 1, message.CrcExtra);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            if (!includeSignalMark) frame.RemoveAt(0);
            return frame.ToArray();
        }
    }
}
