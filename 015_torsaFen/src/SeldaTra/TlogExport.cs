using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MavLinkNet;

namespace torsaFen.SeldaTra
{

    /// <summary>
    /// Converts a MAVLink telemetry log (.tlog) to a semicolon-separated .csv table: the flight state once per second, plus events and commands.
    /// </summary>
    public static class TlogExport
    {
        public class Result { public string CsvPath; public int Frames; public int Rows; }

        /// <summary>System id of the ground control station.</summary>
        const byte GcsSystemId = 255;

        /// <summary>A gap this long between the packets of any one system is reported in the Text column.</summary>
        const double GapSeconds = 3;

        /// <summary>The longest step forward, in microseconds, accepted from one time stamp to the next (one hour).</summary>
        const double MaxStampStepUs = 3.6e9;

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static Result Export(string tlogPath)
        {
            byte[] file = File.ReadAllBytes(tlogPath);
            var stamped = SplitAtTimeStamps(file);

            // Join the data of all records, remembering where each record starts in the joined data.
            var readings = new MemoryStream(file.Length);
            var record = new List<int>();
            foreach (var r in stamped) { record.Add((int)readings.Length); readings.Write(file, r.DataStart, r.DataLength); }
            byte[] log = readings.ToArray();

            var frames = new List<(MavLinkPacketBase Packet, DateTime Time)>();
            // Frames may span record boundaries, so the scan runs over the joined data; a byte
            // that does not start a valid frame is skipped one at a time to resync.
            for (int record_i = 0, i = 0; i < log.Length;)
            {
                var packet = FrameAt(log, i, out int bytes);
                if (packet == null) { i++; continue; }
                while (record_i + 1 < record.Count && record[record_i + 1] <= i) record_i++;
                frames.Add((packet, stamped[record_i].Time));
                i += bytes;
            }

            // The first heartbeat from a non-GCS system with a real autopilot picks the UAV; -1
            // when none, so no system matches and every frame is listed as sent.
            int uav = frames.Select(f => f.Packet).Where(p => p.SystemId != GcsSystemId && p.Message is UasHeartbeat h && h.Autopilot != MavAutopilot.Invalid).Select(p => (int)p.SystemId).DefaultIfEmpty(-1).First();

            string csvPath = Path.ChangeExtension(tlogPath, ".csv");
            var table = new Table(csvPath, uav);
            foreach (var (packet, time) in frames) table.Add(packet, time);
            // Close must run before the row count is read so the file is flushed; Path is read
            // first since Close ends the table.
            return new Result { CsvPath = table.Path, Frames = frames.Count, Rows = table.Close() };
        }

        /// <summary>
        /// Splits the file into its records: an 8-byte time stamp followed by the data recorded at that time.
        /// </summary>
        static List<Record> SplitAtTimeStamps(byte[] file)
        {
            var records = new List<Record>();
            if (file.Length < 9) return records;
            // The stamp is big-endian microseconds since 1970; a first year outside 2015–2100
            // means the file is not a tlog, so nothing is parsed from it.
            ulong stamp = ReadStamp(file, 0);
            var recorded = ToUtc(stamp);
            if (recorded.Year < 2015 || recorded.Year > 2100) throw new InvalidDataException("The file does not begin with a tlog time stamp.");
            // Each pass reads one record; the loop stops when fewer than 9 bytes remain, so a
            // trailing stamp with no data is dropped.
            for (int p = 0, next = 0; p + 8 < file.Length; p = next)
            {
                next = NextStamp(file, p, stamp);
                records.Add(new Record { Time = ToUtc(stamp), DataStart = p + 8, DataLength = next - (p + 8) });
                if (next >= file.Length) break;
                stamp = ReadStamp(file, next);
            }
            return records;
        }

        /// <summary>
        /// Finds where the record that follows the one at <paramref name="p"/> starts.
        /// Most often the frame has its length in the right place; when not, the following stamp is searched for byte by byte.
        /// </summary>
        static int NextStamp(byte[] file, int p, ulong stamp)
        {
            int length = FrameLength(file, p + 8);
            // Fast path: trust the frame's own length only when a plausible stamp follows it;
            // otherwise a corrupt or unknown frame would misplace every later record.
            if (length > 0 && p + 8 + length + 8 <= file.Length && IsNextStamp(file, p + 8 + length, stamp)) return p + 8 + length;
            // Candidates must repeat the current stamp's two high bytes, which change only over
            // very long spans, so the byte scan rarely tests random data.
            for (int q = p + 9; q + 8 <= file.Length; q++)
                if (file[q] == file[p] && file[q + 1] == file[p + 1] && IsNextStamp(file, q, stamp)) return q;
            // With no later stamp found, the rest of the file is data of the current record.
            return file.Length;
        }

        /// <summary>A following stamp may be up to a second earlier than the current one and at most an hour later.</summary>
        static bool IsNextStamp(byte[] file, int q, ulong stamp)
        {
            ulong next = ReadStamp(file, q);
            // Adding 1000000 on the left keeps the unsigned sum from wrapping below zero; a
            // one-second step back is tolerated, anything earlier or over an hour later is taken
            // as data.
            return next + 1000000 >= stamp && next <= stamp + MaxStampStepUs;
        }

        static ulong ReadStamp(byte[] b, int p)
        {
            ulong s = 0;
            for (int i = 0; i < 8; i++) s = (s << 8) | b[p + i];
            return s;
        }

        static DateTime ToUtc(ulong microseconds) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks((long)microseconds * 10);

        /// <summary>Length of the frame starting at <paramref name="i"/>, or 0 when the bytes there do not begin one.</summary>
        static int FrameLength(byte[] b, int i) => i + 2 < b.Length
            ? b[i] == 0xFD ? 12 + b[i + 1] + ((b[i + 2] & 1) != 0 ? 13 : 0) : b[i] == 0xFE ? 8 + b[i + 1] : 0
            : 0;

        /// <summary>
        /// The MAVLink frame at <paramref name="i"/>, or <c>null</c> when <paramref name="b"/> does not hold a whole, valid one carrying a known message.
        /// </summary>
        static MavLinkPacketBase FrameAt(byte[] b, int i, out int length)
        {
            length = FrameLength(b, i);
            if (length == 0 || i + length > b.Length) return null;
            try
            {
                // The reader starts after the start byte, since Deserialize is called with the
                // marker already consumed.
                using (var payload = new BinaryReader(new MemoryStream(b, i + 1, length - 1)))
                {
                    MavLinkPacketBase packet;
                    if (b[i] == 0xFD) packet = MavLinkPacketV20.Deserialize(payload, 0);
                    else packet = MavLinkPacketV10.Deserialize(payload, 0);
                    // Frames failing their checks or carrying an unknown message are rejected so
                    // the caller can resync one byte further on.
                    return packet != null && packet.IsValid && packet.Message != null ? packet : null;
                }
            }
            catch (EndOfStreamException) { return null; }
        }

        struct Record { public DateTime Time; public int DataStart, DataLength; }

        class Table
        {
            public readonly string Path;
            readonly StreamWriter csv;
            int rows;
            readonly int uav;
            long lastRowSecond = long.MinValue;
            DateTime lastUavFrame = DateTime.MinValue, lastGcsFrame = DateTime.MinValue;

            // Flight state, carried over from the frame that reported it.
            string mode = "", armed = "", vtol = "", landed = "", fix = "";
            double lat = double.NaN, lon = double.NaN, altAmsl = double.NaN, altHome = double.NaN;
            double airspeed = double.NaN, groundspeed = double.NaN, climb = double.NaN, heading = double.NaN, throttle = double.NaN;
            double roll = double.NaN, pitch = double.NaN, yaw = double.NaN;
            double volt = double.NaN, amp = double.NaN, percent = double.NaN;
            double sats = double.NaN, rssi = double.NaN, remoteRssi = double.NaN;
            readonly Dictionary<string, string> textChunks = new Dictionary<string, string>();

            public Table(string path, int uav)
            {
                Path = path;
                this.uav = uav;
                // The UTF-8 byte order mark lets spreadsheet programs detect the encoding.
                csv = new StreamWriter(path, false, new System.Text.UTF8Encoding(true));
                csv.WriteLine("UTC;Local;From;Text;Mode;Armed;VTOL state;Landed;Lat;Lon;Alt AMSL (m);Alt above home (m);Airspeed (m/s);Groundspeed (m/s);Climb (m/s);Heading (deg);Throttle (%);Roll (deg);Pitch (deg);Yaw (deg);Battery (V);Current (A);Battery (%);GPS fix;Satellites;RSSI;Remote RSSI");
            }

            public int Close() { csv.Close(); return rows; }

            public void Add(MavLinkPacketBase packet, DateTime time)
            {
                var message = packet.Message;
                byte system = packet.SystemId;

                if (system == GcsSystemId)
                {
                    // The gap is checked before lastGcsFrame moves, so the first frame never
                    // reports one.
                    if (lastGcsFrame != DateTime.MinValue && (time - lastGcsFrame).TotalSeconds >= GapSeconds)
                        Row(time, "torsaFen", string.Format("no frame sent by torsaFen for {0:0.0} s (since {1:HH:mm:ss.fff} local)", (time - lastGcsFrame).TotalSeconds, lastGcsFrame.ToLocalTime()));
                    lastGcsFrame = time;
                    AddSent(message, time, "torsaFen");
                    return;
                }
                if (system != uav) { AddSent(message, time, $"system {system}"); return; }   // Other systems: only what they send is listed.
                if (lastUavFrame != DateTime.MinValue && (time - lastUavFrame).TotalSeconds >= GapSeconds)
                    Row(time, "UAV", string.Format("no frame from the UAV for {0:0.0} s (since {1:HH:mm:ss.fff} local)", (time - lastUavFrame).TotalSeconds, lastUavFrame.ToLocalTime()));
                lastUavFrame = time;
                string source = packet.ComponentId == 1 ? "UAV" : $"UAV comp {packet.ComponentId}";

                switch (message)
                {
                    // Only the autopilot component's heartbeat sets mode and armed, so other
                    // components such as a camera cannot overwrite them.
                    case UasHeartbeat h when packet.ComponentId == 1:
                        mode = ModeName(h);
                        // Base mode bit 128 is the safety-armed flag.
                        armed = ((int)h.BaseMode & 128) != 0 ? "armed" : "disarmed";
                        break;
                    case UasGlobalPositionInt g:
                        // Lat and lon arrive in 1e-7 degrees and altitudes in millimetres, e.g.
                        // 473977420 gives 47.3977420.
                        lat = g.Lat / 1e7; lon = g.Lon / 1e7; altAmsl = g.Alt / 1000.0; altHome = g.RelativeAlt / 1000.0;
                        break;
                    case UasVfrHud hud:
                        airspeed = hud.Airspeed; groundspeed = hud.Groundspeed; climb = hud.Climb; heading = hud.Heading; throttle = hud.Throttle;
                        break;
                    case UasAttitude a:
                        roll = a.Roll * 180 / Math.PI; pitch = a.Pitch * 180 / Math.PI; yaw = a.Yaw * 180 / Math.PI;
                        break;
                    case UasSysStatus s:
                        // 65535 and negative values are the message's "unknown" markers and become
                        // empty cells.
                        volt = s.VoltageBattery == 65535 ? double.NaN : s.VoltageBattery / 1000.0;
                        amp = s.CurrentBattery < 0 ? double.NaN : s.CurrentBattery / 100.0;
                        percent = s.BatteryRemaining < 0 ? double.NaN : s.BatteryRemaining;
                        break;
                    case UasGpsRawInt s:
                        fix = s.FixType.ToString(); sats = s.SatellitesVisible == 255 ? double.NaN : s.SatellitesVisible;
                        break;
                    case UasExtendedSysState s:
                        vtol = s.VtolState.ToString(); landed = s.LandedState.ToString();
                        break;
                    case UasRadioStatus s:
                        rssi = s.Rssi; remoteRssi = s.Remrssi;
                        break;
                    case UasStatustext t:
                        StatusText(time, source, t);
                        break;
                    case UasCommandAck a:
                        if (!QuietCommands.Contains(a.Command)) Row(time, source, $"answer to {a.Command}: {a.Result}");
                        break;
                }

                // Rows are also written for events, so the per-second row follows any event row of
                // that same second and shows the state after the frame.
                long second = time.Ticks / TimeSpan.TicksPerSecond;                 // Continuous state gets one row per second.
                if (second > lastRowSecond) { lastRowSecond = second; Row(time, "", ""); }
            }

            /// <summary>Commands not worth a row: message interval settings and message requests.</summary>
            static readonly HashSet<MavCmd> QuietCommands = new HashSet<MavCmd> {
                MavCmd.RequestMessage, MavCmd.SetMessageInterval};

            void AddSent(UasMessage m, DateTime time, string from)
            {
                switch (m)
                {
                    case UasCommandLong c when !QuietCommands.Contains(c.Command):
                        Row(time, from, $"{c.Command} ({Num(c.Param1)}, {Num(c.Param2)}, {Num(c.Param3)}, {Num(c.Param4)}, " +
                            $"{Num(c.Param5)}, {Num(c.Param6)}, {Num(c.Param7)}) to {c.TargetSystem}/{c.TargetComponent}");
                        break;
                    case UasCommandInt c when !QuietCommands.Contains(c.Command):
                        Row(time, from, $"{c.Command} ({Num(c.Param1)}, {Num(c.Param2)}, {Num(c.Param3)}, {Num(c.Param4)}, " +
                            $"x {c.X}, y {c.Y}, z {Num(c.Z)}, {c.Frame}) to {c.TargetSystem}/{c.TargetComponent}");
                        break;
                    case UasParamSet p: Row(time, from, $"PARAM_SET {Text(p.ParamId)} = {Num(p.ParamValue)}"); break;
                    case UasSetMode m2: Row(time, from, $"SET_MODE custom mode 0x{m2.CustomMode:X8}"); break;
                    case UasMissionCount u: Row(time, from, $"upload {u.MissionType}: {u.Count} items"); break;
                    case UasStatustext t: StatusText(time, from, t); break;
                }
            }

            /// <summary>A message with id 0 is sent whole; a longer one arrives as consecutive fragments of the same id, which are joined up before the row is written.</summary>
            void StatusText(DateTime time, string from, UasStatustext t)
            {
                string text = Text(t.Text);
                if (t.Id == 0) { Row(time, from, $"[{t.Severity}] {text}"); return; }
                // Keyed by sender and id so fragments from different senders do not mix.
                string key = from + "/" + t.Id;
                textChunks.TryGetValue(key, out string so_far);
                string message = so_far + text;
                // A chunk shorter than the field was null-terminated and so ends the message; a
                // full-length chunk means more fragments follow under the same key.
                if (text.Length < t.Text.Length) { Row(time, from, $"[{t.Severity}] {message}"); textChunks.Remove(key); }
                else textChunks[key] = message;
            }

            void Row(DateTime time, string from, string text)
            {
                csv.WriteLine(string.Join(";",
                    time.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
                    time.ToLocalTime().ToString("HH:mm:ss.fff", Inv),
                    from, Clean(text), mode, armed, vtol, landed,
                    Num(lat, "F7"), Num(lon, "F7"), Num(altAmsl, "F1"), Num(altHome, "F1"),
                    Num(airspeed, "F1"), Num(groundspeed, "F1"), Num(climb, "F1"), Num(heading, "F0"), Num(throttle, "F0"),
                    Num(roll, "F1"), Num(pitch, "F1"), Num(yaw, "F1"),
                    Num(volt, "F2"), Num(amp, "F2"), Num(percent, "F0"), fix, Num(sats, "F0"), Num(rssi, "F0"), Num(remoteRssi, "F0")));
                rows++;
            }

            /// <summary>The flight mode as torsaFen names it, or the hexadecimal number for a mode outside the main and sub modes it lets choose.</summary>
            static string ModeName(UasHeartbeat h)
            {
                // Without base mode bit 1 (custom mode enabled) the custom mode means nothing, so
                // the cell stays empty.
                if (((int)h.BaseMode & 1) == 0) return "";
                foreach (var mode in Common.getAvailableModesList())
                    if ((mode.Key.main_mode << 16) + (mode.Key.sub_mode << 24) == h.CustomMode) return mode.Value;
                return $"0x{h.CustomMode:X8}";
            }

            /// <summary>
            /// NaN marks a value never received and prints as an empty cell; the invariant culture
            /// keeps '.' decimals so ';' stays the only separator.
            /// </summary>
            static string Num(double v, string format = "G7") => double.IsNaN(v) ? "" : v.ToString(format, Inv);
            static string Num(float v) => Num(v, "G7");
            static string Text(char[] chars) => new string(chars.TakeWhile(c => c != 0).ToArray());
            /// <summary>
            /// Semicolons and line breaks are replaced so free text cannot split a cell or a row.
            /// </summary>
            static string Clean(string s) => s.Replace(';', ',').Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').TrimEnd();
        }
    }
}
