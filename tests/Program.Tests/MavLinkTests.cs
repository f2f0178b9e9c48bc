/*
 * A simulated vehicle transport and the program's MAVConnection exchange messages over loopback
 * UDP. The tlog that connection records is then exported to a CSV separated by semicolons, and its
 * rows are checked column by column. The two decoder tests build PX4 custom mode values from the
 * program's own mode list and from chosen numbers. They check names, known-mode flags and raw
 * values for each layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MavLinkNet;
using torsaFen;
using torsaFen.IxvaRex;
using torsaFen.IxvaRex.Heartbeat_decoder;
using torsaFen.SeldaTra;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The MAVLink link as the program uses it: the .tlog its vehicle connection records, read back by the
    /// tlog export, and the decoding of the PX4 custom mode a vehicle reports.
    /// </summary>
    public class MavLinkTests
    {

        /// <summary>
        /// Copies the text into a fixed-size array and pads it with '\0', as the STATUSTEXT text
        /// field expects. Text longer than length makes CopyTo throw.
        /// </summary>
        static char[] Chars(string text, int length)
        {
            var chars = new char[length];
            text.CopyTo(0, chars, 0, text.Length);
            return chars;
        }

        [Fact]
        public void ATlogRecordedByTheVehicleConnectionIsReadBackByTheExportWithTheMessagesSentBothWays()
        {
            using (new TestFolders())
            {
                // The vehicle listens on vehiclePort and sends to gcsPort; the program's UDP
                // address below names the two ports the other way round.
                int gcsPort = Ports.FreeUdpPort(), vehiclePort = Ports.FreeUdpPort();
                // the vehicle, system 1 component 1, records nothing itself
                var vehicle = new MavLinkUdpTransport { TargetIpAddress = IPAddress.Loopback, UdpTargetPort = gcsPort, UdpListeningPort = vehiclePort, MavlinkSystemId = 1, MavlinkComponentId = 1 };
                // Filled on the transport's receive thread, so it is locked there and wherever it
                // is read.
                var commands = new List<UasCommandLong>();
                vehicle.OnPacketReceived += (s, p) => { if (p.Message is UasCommandLong c) lock (commands) commands.Add(c); };
                vehicle.Initialize();
                // the program's UDP link to it, which records into the tlog folder
                var gcs = new MAVConnection(null, "udp://127.0.0.1:" + vehiclePort + ":" + gcsPort + ":", 1, "TLOGTEST");
                try
                {
                    // Single() requires the connection to have opened exactly one transport.
                    gcs.StartConnectionThread();
                    MavLinkGenericTransport link = gcs.Transports.Single();

                    vehicle.SendMessage(new UasHeartbeat
                    {
                        Type = MavType.MAV_TYPE_VTOL_TILTROTOR, Autopilot = MavAutopilot.MAV_AUTOPILOT_PX4, SystemStatus = 4,
                        BaseMode = MavModeFlag.MAV_MODE_FLAG_CUSTOM_MODE_ENABLED | MavModeFlag.MAV_MODE_FLAG_SAFETY_ARMED,
                        CustomMode = 0x04040000,    // AUTO.MISSION
                    });
                    vehicle.SendMessage(new UasGlobalPositionInt { Lat = 473977420, Lon = 85455940, Alt = 488000, RelativeAlt = 35500 });
                    vehicle.SendMessage(new UasVfrHud { Airspeed = 17.5f, Groundspeed = 12.5f, Heading = 271 });
                    // The three packets are the heartbeat, the position and the HUD; ">="
                    // tolerates any extra packets.
                    FormsTests.Until(() => link.MavlinkPacketsReceivedTotal >= 3, "vehicle state received");
                    // Sent only after that state has arrived, so the status text's row carries the
                    // mode, position and speeds sent before it.
                    vehicle.SendMessage(new UasStatustext { Severity = MavSeverity.WARNING, Text = Chars("Takeoff detected", 50) });
                    FormsTests.Until(() => link.MavlinkPacketsReceivedTotal >= 4, "status text received");
                    // The change-speed command goes to system 1, component 1, the vehicle's ids,
                    // with its seven parameters.
                    gcs.DoCommandFast(1, 1, MavCmd.DO_CHANGE_SPEED, 1, 15, -1, 0, 0, 0, 0);
                    // Waits until the vehicle has received it, so the command frame is in the tlog
                    // before the link stops.
                    FormsTests.Until(() => { lock (commands) return commands.Count == 1; }, "command received");
                }
                finally
                {
                    // Stopped in finally, so the sockets are released even when one of the waits
                    // times out.
                    gcs.StopConnectionThread();
                    vehicle.Dispose();
                }

                // Single() requires the run to have left exactly one tlog.
                string tlog = Directory.GetFiles(LogFolders.Tlogs, "*.tlog").Single();
                TlogExport.Result result = TlogExport.Export(tlog);

                string[] lines = File.ReadAllLines(result.CsvPath);
                // Rows counts data rows only; the CSV's first line is the header.
                Assert.Equal(result.Rows, lines.Length - 1);
                // the GCS heartbeat, the vehicle's four messages and the command at least
                Assert.InRange(result.Frames, 6, 100);
                string[][] rows = lines.Skip(1).Select(l => l.Split(';')).ToArray();

                // Columns: 2 is the source, 3 the text, 4 the mode, 5 the arm state, 8 to 13
                // position, altitude and speeds, and 15 the heading. For example, Lat 473977420 in
                // 1e-7 degrees becomes 47.3977420, Alt 488000 mm becomes 488.0 m and RelativeAlt
                // 35500 becomes 35.5.
                string[] text = rows.Single(r => r[3] == "[WARNING] Takeoff detected");
                Assert.Equal("UAV", text[2]);
                Assert.Equal("MISSION", text[4]);
                Assert.Equal("armed", text[5]);
                Assert.Equal("47.3977420", text[8]);
                Assert.Equal("8.5455940", text[9]);
                Assert.Equal("488.0", text[10]);
                Assert.Equal("35.5", text[11]);
                Assert.Equal("17.5", text[12]);
                Assert.Equal("12.5", text[13]);
                Assert.Equal("271", text[15]);

                // The command the program sent is logged with the program as its source, and its
                // target is shown as system/component.
                string[] sent = rows.Single(r => r[2] == "torsaFen");
                Assert.Equal(MavCmd.DO_CHANGE_SPEED + " (1, 15, -1, 0, 0, 0, 0) to 1/1", sent[3]);
                // Rows keep the order in which frames were recorded: the text came in before the
                // command went out.
                Assert.True(Array.IndexOf(rows, text) < Array.IndexOf(rows, sent));
            }
        }

        [Fact]
        public void EachModeOfTheProgramsModeListIsDecodedFromTheHeartbeatAndTheHighLatencyLayout()
        {
            var expected = new Dictionary<string, string>
            {
                { "MANUAL", "MANUAL" }, { "STABILIZED", "STABILIZED" }, { "ACRO", "ACRO" }, { "RATTITUDE", "RATTITUDE" },
                { "ALTITUDE", "ALTCTL" }, { "POSITION", "POSCTL.POSCTL" }, { "OFFBOARD", "OFFBOARD" },
                { "LOITER", "AUTO.LOITER" }, { "MISSION", "AUTO.MISSION" }, { "RETURN", "AUTO.RTL" }, { "FOLLOWME", "AUTO.FOLLOW_TARGET" },
                { "LAND", "AUTO.LAND" }, { "PRECLAND", "AUTO.PRECLAND" }, { "READY", "AUTO.READY" },
                { "RTGS", "AUTO.RESERVED_DO_NOT_USE" }, { "TAKEOFF", "AUTO.TAKEOFF" },
            };
            // Each entry's key holds main_mode and sub_mode, and its value is the name shown to
            // the user.
            var modes = Common.getAvailableModesList();
            // The list must hold exactly these sixteen names.
            Assert.Equal(expected.Keys.OrderBy(k => k), modes.Select(m => m.Value).OrderBy(k => k));

            foreach (var mode in modes)
            {
                // as the vehicle puts it into HEARTBEAT.custom_mode; the low 16 bits are not the mode
                uint heartbeat = (mode.Key.main_mode << 16) + (mode.Key.sub_mode << 24) + 0x1234;
                // For main 4 and sub 4 the value is 0x04041234. The decoder must ignore the 0x1234
                // in the low 16 bits.
                Px4DecodedMode decoded = Px4CustomModeDecoder.DecodeStandardPx4CustomMode(heartbeat);
                Assert.Equal(expected[mode.Value], decoded.DisplayName);
                Assert.Equal(mode.Key.main_mode, decoded.MainMode);
                Assert.Equal(mode.Key.sub_mode, decoded.SubMode);
                Assert.True(decoded.IsKnownMainMode && decoded.IsKnownSubMode, mode.Value);
                // Raw32 keeps the full value, low bits included.
                Assert.Equal(heartbeat, decoded.Raw32);
                Assert.Equal("HEARTBEAT", decoded.Source);

                // HIGH_LATENCY2.custom_mode: main mode in the low byte, sub mode in the high one
                ushort highLatency = (ushort)(mode.Key.main_mode + (mode.Key.sub_mode << 8));
                // For main 4 and sub 4 the 16-bit value is 0x0404.
                Px4DecodedMode decoded2 = Px4CustomModeDecoder.DecodePx4HighLatency2Mode(highLatency);
                Assert.Equal(expected[mode.Value], decoded2.DisplayName);
                Assert.Equal(highLatency, decoded2.Raw16);
                // Raw32 stays 0 when the source is the 16-bit layout.
                Assert.Equal(0u, decoded2.Raw32);
            }
        }

        [Fact]
        public void ModesOutsideThoseThePx4DecoderKnowsAreShownWithTheirNumbers()
        {
            // Builds the HEARTBEAT layout with the low 16 bits zero.
            Px4DecodedMode Decode(uint main, uint sub) => Px4CustomModeDecoder.DecodeStandardPx4CustomMode((main << 16) + (sub << 24));

            // Main mode 99 is outside the known list, so both numbers appear in the name.
            Px4DecodedMode unknownMain = Decode(99, 0);
            Assert.Equal("UNKNOWN(main=99, sub=0)", unknownMain.DisplayName);
            Assert.False(unknownMain.IsKnownMainMode);
            Assert.Equal("UNKNOWN_MAIN_99", unknownMain.MainModeName);

            // Main 4 is known, so the name keeps AUTO and only the sub mode is shown as unknown.
            Assert.Equal("AUTO.UNKNOWN_SUB_50", Decode(4, 50).DisplayName);
            Assert.False(Decode(4, 50).IsKnownSubMode);
            // Main 3 is shown as POSCTL, with its unknown sub mode.
            Assert.Equal("POSCTL.UNKNOWN_SUB_9", Decode(3, 9).DisplayName);
            // AUTO without a sub mode is known; any sub mode of the other main modes is not
            Assert.Equal("AUTO.UNSPECIFIED", Decode(4, 0).DisplayName);
            Assert.True(Decode(4, 0).IsKnownSubMode);
            // MANUAL accepts no sub mode, so sub 5 is marked unknown while the main mode stays
            // known.
            Px4DecodedMode manualWithSub = Decode(1, 5);
            Assert.Equal("MANUAL.SUB_5", manualWithSub.DisplayName);
            Assert.True(manualWithSub.IsKnownMainMode);
            Assert.False(manualWithSub.IsKnownSubMode);
        }
    }
}
