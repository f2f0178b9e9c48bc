// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): MAVLink FTP over a folder given by
// argument, which stands for the vehicle's file system root. Payload: [0-1] seq, [2] session, [3] opcode, [4] size,
// [5] the request's opcode (in replies), [8-11] offset, data from 12; a reply carries the request's seq + 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VehicleSim
{
    partial class Vehicle
    {
        const byte FtpTerminateSession = 1, FtpResetSessions = 2, FtpOpenFileRO = 4, FtpReadFile = 5, FtpCalcFileCrc32 = 14;
        const byte FtpAck = 128, FtpNak = 129;
        const byte FtpErrInvalidSession = 4, FtpErrNoSessions = 5, FtpErrEof = 6, FtpErrUnknownCommand = 7, FtpErrFileNotFound = 10;
        const int FtpDataMax = 239, FtpSessionsMax = 4;

        readonly Dictionary<byte, FileStream> ftpSessions = new Dictionary<byte, FileStream>();

        void Ftp(byte[] request)
        {
            byte opcode = request[3], session = request[2], size = request[4];
            uint offset = BitConverter.ToUInt32(request, 8);
            var reply = new byte[251];
            ushort seq = (ushort)(request[0] | request[1] << 8);
            reply[0] = (byte)(seq + 1);
            reply[1] = (byte)((seq + 1) >> 8);
            reply[2] = session;
            reply[3] = FtpAck;
            reply[5] = opcode;
            Array.Copy(request, 8, reply, 8, 4);

            byte error = 0;
            switch (opcode)
            {
                case FtpTerminateSession:
                    if (ftpSessions.TryGetValue(session, out FileStream closing)) { closing.Dispose(); ftpSessions.Remove(session); }
                    else error = FtpErrInvalidSession;
                    break;
                case FtpResetSessions:
                    foreach (FileStream open in ftpSessions.Values) open.Dispose();
                    ftpSessions.Clear();
                    break;
                case FtpOpenFileRO:
                    string path = FtpPath(request, size);
                    if (path == null || !File.Exists(path)) { error = FtpErrFileNotFound; break; }
                    if (ftpSessions.Count >= FtpSessionsMax) { error = FtpErrNoSessions; break; }
                    byte id = 0;
                    while (ftpSessions.ContainsKey(id)) id++;
                    ftpSessions[id] = File.OpenRead(path);
                    reply[2] = id;
                    reply[4] = 4;
                    BitConverter.GetBytes((uint)ftpSessions[id].Length).CopyTo(reply, 12);
                    break;
                case FtpReadFile:
                    if (!ftpSessions.TryGetValue(session, out FileStream file)) { error = FtpErrInvalidSession; break; }
                    if (offset >= file.Length) { error = FtpErrEof; break; }
                    file.Position = offset;
                    reply[4] = (byte)file.Read(reply, 12, Math.Min(size == 0 ? FtpDataMax : size, FtpDataMax));
                    break;
                case FtpCalcFileCrc32:
                    string crcPath = FtpPath(request, size);
                    if (crcPath == null || !File.Exists(crcPath)) { error = FtpErrFileNotFound; break; }
                    reply[4] = 4;
                    BitConverter.GetBytes(Crc32(File.ReadAllBytes(crcPath), 0)).CopyTo(reply, 12);
                    break;
                // Only the five opcodes above are served. Any other opcode, such as ListDirectory,
                // CreateFile, WriteFile, RemoveFile or BurstReadFile, gets a NAK with
                // UnknownCommand, whereas PX4 implements those commands.
                default:
                    error = FtpErrUnknownCommand;
                    break;
            }
            if (error != 0)
            {
                reply[3] = FtpNak;
                reply[4] = 1;
                reply[12] = error;
            }
            Send(new MavLinkNet.UasFileTransferProtocol { TargetNetwork = 0, TargetSystem = gcsSystem, TargetComponent = gcsComponent, Payload = reply });
        }

        /// <summary>The file a vehicle path names inside the FTP folder; null without a folder or for a path that leaves it.</summary>
        string FtpPath(byte[] request, int size)
        {
            if (options.FtpRoot == null) return null;
            string name = Encoding.ASCII.GetString(request, 12, Math.Min(size, FtpDataMax)).Split('\0')[0];
            string full = Path.GetFullPath(Path.Combine(options.FtpRoot, name.TrimStart('/')));
            return full.StartsWith(options.FtpRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) ? full : null;
        }
    }
}
