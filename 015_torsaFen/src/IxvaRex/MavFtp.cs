using MavLinkNet;
using System;
using System.Threading.Tasks;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// The MAVLink FTP client.
    ///
    /// Only one request runs at a time: the wire payload carries a single seq, and the connection
    /// (MainView.MavConnection) is shared. Every UasFileTransferProtocol arriving from the flight controller goes
    /// through OnMessage, at which point only the single waiting request (if any) can match it.
    /// </summary>
    public static class MavFtp
    {
        // opcodes
        private const byte OpTerminateSession = 1;
        private const byte OpResetSessions = 2;
        private const byte OpOpenFileRO = 4;
        private const byte OpReadFile = 5;
        private const byte OpCalcFileCrc32 = 14;
        private const byte OpAck = 128;
        private const byte OpNak = 129;

        /// <summary>NAK error codes.</summary>
        public const byte ErrNoSessionsAvailable = 5;
        public const byte ErrEof = 6;
        public const byte ErrFileNotFound = 10;

        private const int PayloadLength = 251;
        private const int DataOffset = 12;
        private const int DataMax = 239;
        private const int AnswerTimeoutMs = 1000;
        private const int Tries = 5;

        /// <summary>Response time of the last answered request.</summary>
        public static double LastAnswerTimeMs { get; private set; } = 200;

        // The one request at a time is serialized with this; a second concurrent request would clobber
        // lastSequence and the waiting request.
        private static readonly System.Threading.SemaphoreSlim oneAtATime = new System.Threading.SemaphoreSlim(1, 1);
        private static ushort lastSequence;

        public class NakException : Exception
        {
            public readonly byte Error;
            public NakException(byte error, string what) : base(string.Format("MAVLink FTP {0}: NAK {1}", what, error)) { Error = error; }
        }

        private class Reply
        {
            public bool Ack;
            public byte Session;
            public byte Size;
            public byte[] Data;
            /// <summary>
            /// A NAK puts its error code in the first data byte; an empty data block reads as 0.
            /// </summary>
            public byte Error { get { return Data.Length > 0 ? Data[0] : (byte)0; } }
        }

        // The single request waiting for an answer, watched by OnMessage.
        private static readonly object sync = new object();
        private static System.Threading.Tasks.TaskCompletionSource<Reply> waiting;
        private static ushort waitingSequence;
        private static byte waitingOpcode;

        /// <summary>
        /// CRC32 of the whole file on the flight controller.
        /// </summary>
        public static async Task<uint> CalcFileCrc32(string path)
        {
            await oneAtATime.WaitAsync();
            try
            {
                var result = await request(OpCalcFileCrc32, 0, 0, System.Text.Encoding.ASCII.GetBytes(path), "CalcFileCRC32 " + path);
                if (!result.Ack) throw new NakException(result.Error, "CalcFileCRC32 " + path);
                // The CRC comes back as a little-endian uint32 in the first 4 data bytes.
                return BitConverter.ToUInt32(result.Data, 0);
            }
            finally
            { oneAtATime.Release(); }
        }

        /// <summary>Downloads a whole file: sequential reads until we have what the length said there is.</summary>
        public static async Task<byte[]> ReadFile(string path, Action<long, long> progress = null, Func<bool> stop = null)
        {
            await oneAtATime.WaitAsync();
            try
            {
                var name = System.Text.Encoding.ASCII.GetBytes(path);

                var reply = await request(OpOpenFileRO, 0, 0, name, "OpenFileRO " + path);
                // Only ErrNoSessionsAvailable earns one reset and one retry; any other NAK, or a
                // second NAK, is thrown below.
                if (!reply.Ack && reply.Error == ErrNoSessionsAvailable)
                {
                    // a leftover open session keeps us out: reset the sessions and try again
                    await request(OpResetSessions, 0, 0, null, "ResetSessions");
                    reply = await request(OpOpenFileRO, 0, 0, name, "OpenFileRO " + path);
                }
                if (!reply.Ack) throw new NakException(reply.Error, "OpenFileRO " + path);

                var session = reply.Session;
                // The open ACK carries the file length as a little-endian uint32 in the first 4
                // data bytes; the read loop runs until that many bytes are collected.
                var length = BitConverter.ToUInt32(reply.Data, 0);
                var content = new System.IO.MemoryStream();
                try
                {
                    while (content.Length < length)
                    {
                        if (stop != null && stop()) throw new System.OperationCanceledException("MAVLink FTP ReadFile " + path + ": stopped");

                        // Each read asks for up to DataMax (239) bytes, the most that fits after
                        // the 12-byte header in the 251-byte payload.
                        reply = await request(OpReadFile, session, (uint)content.Length, null, "ReadFile " + path, DataMax);
                        if (!reply.Ack && reply.Error == ErrEof) break;     // never asked to go past the end, but be safe
                        if (!reply.Ack) throw new NakException(reply.Error, "ReadFile " + path);
                        // A zero-size ACK means no more data; without this break a short file
                        // would loop until the retries run out.
                        if (reply.Size == 0) break;

                        content.Write(reply.Data, 0, reply.Size);
                        progress?.Invoke(content.Length, length);
                    }
                }
                finally
                {
                    // closes the session
                    try { await request(OpTerminateSession, session, 0, null, "TerminateSession"); }
                    catch (Exception e) { MainView.log.Warning(string.Format("MAVLink FTP: session {0} not closed: {1}", session, e.Message)); }
                }

                return content.ToArray();
            }
            finally
            { oneAtATime.Release(); }
        }

        /// <summary>
        /// Sends a request, waiting for its ACK/NAK: sends again after 1s, up to 5 times in all.
        /// </summary>
        private static async Task<Reply> request(byte opcode, byte session, uint offset, byte[] data, string what, byte requestedReadSize = 0)
        {
            var connection = MainView.MavConnection;
            if (connection == null) throw new InvalidOperationException("no connection");

            // The sequence is fixed once per request and reused on every retry, so a late ACK to
            // an earlier send still completes this request; it wraps from 65535 to 0.
            var sequence = lastSequence = (ushort)(lastSequence + 1);
            var payload = new byte[PayloadLength];
            payload[0] = (byte)sequence;
            payload[1] = (byte)(sequence >> 8);
            payload[2] = session;
            payload[3] = opcode;
            // For open/CRC the size is the path length; for reads it is the number of bytes
            // requested.
            payload[4] = (data != null) ? (byte)data.Length : requestedReadSize;
            // the offset (bytes 8..11, little endian)
            BitConverter.GetBytes(offset).CopyTo(payload, 8);
            // The path is copied at DataOffset (12); a path longer than DataMax would not fit the
            // payload.
            data?.CopyTo(payload, DataOffset);

            for (int attempt = 1; attempt <= Tries; attempt++)
            {
                // RunContinuationsAsynchronously keeps the awaiting code from running inside
                // OnMessage while sync is held.
                var answer = new TaskCompletionSource<Reply>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (sync)
                {
                    // A fresh completion source for each attempt replaces the previous one; only
                    // the latest is left for OnMessage to complete.
                    waiting = answer;
                    waitingSequence = sequence;
                    waitingOpcode = opcode;
                }

                connection.SendMessage(new UasFileTransferProtocol
                {
                    TargetNetwork = 0,      // local, not relayed
                    TargetSystem = connection.SystemId,
                    TargetComponent = 1,    // MAV_COMP_ID_AUTOPILOT1
                    Payload = payload
                });

                var sent = DateTime.Now;
                // Five tries of 1000 ms each bound a request to about 5 s before TimeoutException.
                if (await Task.WhenAny(answer.Task, Task.Delay(AnswerTimeoutMs)) == answer.Task)
                {
                    LastAnswerTimeMs = (DateTime.Now - sent).TotalMilliseconds;
                    return answer.Task.Result;
                }
            }

            // Clearing waiting stops a late reply from completing a request nobody is awaiting any
            // more.
            lock (sync) { waiting = null; }
            throw new TimeoutException("MAVLink FTP " + what + ": no answer");
        }

        /// <summary>
        /// Looks at every UasFileTransferProtocol from the flight controller.
        /// </summary>
        public static void OnMessage(UasFileTransferProtocol message)
        {
            var entire = message.Payload;

            var sequence = (ushort)(entire[0] | (entire[1] << 8));
            var opcode = entire[3];
            var size = entire[4];
            var referenceOpcode = entire[5];

            if (opcode != OpAck && opcode != OpNak) return;     // a request, another client on the bus

            var reply = new Reply
            {
                Ack = opcode == OpAck,
                Session = entire[2],
                Size = size,
                Data = new byte[Math.Min((int)size, DataMax)]
            };
            Array.Copy(entire, DataOffset, reply.Data, 0, reply.Data.Length);

            lock (sync)
            {
                // answers to our last request carry seq + 1
                if (waiting == null || referenceOpcode != waitingOpcode || sequence != (ushort)(waitingSequence + 1)) return;

                waiting.TrySetResult(reply);
                waiting = null;
            }
        }
    }
}
