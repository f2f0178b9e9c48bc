// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): its logs are the files of a folder
// given by argument, numbered from 0 in the order they were written. LOG_DATA goes out in 90-byte chunks, a few
// hundred each loop step, until the request is served or LOG_REQUEST_END stops it; LOG_ERASE deletes the files.
using System;
using System.IO;
using System.Linq;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        class LogTransfer
        {
            public ushort Id;
            public byte[] Data;
            public uint Offset, End;
        }
        LogTransfer logTransfer;

        FileInfo[] LogFiles() => options.LogFolder == null || !Directory.Exists(options.LogFolder) ? new FileInfo[0]
            : new DirectoryInfo(options.LogFolder).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).ToArray();

        void LogList(ushort start, ushort end)
        {
            FileInfo[] logs = LogFiles();
            if (logs.Length == 0)
            {
                Send(new UasLogEntry { Id = 0, NumLogs = 0, LastLogNum = 0 });
                return;
            }
            for (int id = start; id <= Math.Min(end, logs.Length - 1); id++)
                Send(new UasLogEntry
                {
                    Id = (ushort)id, NumLogs = (ushort)logs.Length, LastLogNum = (ushort)(logs.Length - 1), Size = (uint)logs[id].Length,
                    TimeUtc = (uint)(UnixUsec(logs[id].LastWriteTimeUtc) / 1000000),
                });
        }

        void LogData(ushort id, uint offset, uint count)
        {
            FileInfo[] logs = LogFiles();
            if (id >= logs.Length) return;
            byte[] data = logTransfer != null && logTransfer.Id == id ? logTransfer.Data : File.ReadAllBytes(logs[id].FullName);
            uint end = (uint)Math.Min((ulong)data.Length, (ulong)offset + count);
            logTransfer = new LogTransfer { Id = id, Data = data, Offset = Math.Min(offset, end), End = end };
        }

        /// <summary>Sends the next chunks; a request past the end gets one empty chunk, which tells the end.</summary>
        void PumpLogData()
        {
            for (int sent = 0; logTransfer != null && sent < 200; sent++)
            {
                LogTransfer t = logTransfer;
                int count = (int)Math.Min(90, t.End - t.Offset);
                var chunk = new byte[90];
                Array.Copy(t.Data, (int)t.Offset, chunk, 0, count);
                Send(new UasLogData { Id = t.Id, Ofs = t.Offset, Count = (byte)count, Data = chunk });
                t.Offset += (uint)count;
                if (t.Offset >= t.End) logTransfer = null;
            }
        }

        void LogErase()
        {
            logTransfer = null;
            foreach (FileInfo log in LogFiles())
            {
                try { log.Delete(); }
                catch (Exception e) { Say(MavSeverity.WARNING, "Log " + log.Name + " not erased: " + e.Message); }
            }
        }
    }
}
