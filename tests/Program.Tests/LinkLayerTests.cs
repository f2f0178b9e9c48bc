/*
 * Exercises the program's vehicle link layer through its public types and a few private members
 * reached by reflection. Parameter and .uav tests check values and defaults directly.
 * Event-receiver tests feed sequence numbers in by hand. The rest opens a real MAVLink UDP link on
 * the loopback address, between a MAVConnection and a Vehicle object that plays the autopilot,
 * waits on FormsTests.Until for the program to react, then inspects what the Vehicle received. The
 * drop-down tests drive the main window's Connect button while a User object answers the modal
 * dialogs from a timer, and one starts VehicleSim as a separate process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using MavLinkNet;
using torsaFen;
using torsaFen.Forms.Dialogs;
using torsaFen.IxvaRex;
using torsaFen.IxvaRex.Events;
using torsaFen.SeldaTra;
using Translate;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The vehicle link layer: parameter values, .uav configs, the events receiver, and - over a
    /// MAVLink UDP link on 127.0.0.1 to a vehicle played by the test - the fence check of a go-to
    /// target and the answers to the vehicle's arm authorization requests; and connecting from the
    /// connection drop-down: a new link to VehicleSim, and the replay of a recorded tlog.
    /// </summary>
    public class LinkLayerTests
    {
        // ------------------------------------------------------------------ parameter values

        static float WireFloat(byte[] fourBytes) => BitConverter.ToSingle(fourBytes, 0);

        /// <summary>
        /// Checks that parameter values survive the float carrier of PARAM_VALUE and PARAM_SET in
        /// both directions, and a save and reload through StoredParameterSet.
        /// </summary>
        [Fact]
        public void Px4ParameterValuesTravelByteWiseInTheFloatAndSurviveTheStoredSet()
        {
            // TestFolders is disposed at the end, so the stored set written below lives only for
            // this test.
            using (new TestFolders())
            {
                // as MAVConnection builds them from PARAM_VALUE: PX4 puts an INT32's bytes into the float
                float intOnWire = WireFloat(BitConverter.GetBytes(201607));
                // intOnWire holds the INT32's four bytes read as a float, so its numeric value is
                // unrelated to 201607; GetValue has to undo the reinterpretation using the
                // parameter's type.
                var fromPx4 = new MAVLinkParam("CBRK_VELPOSERR", BitConverter.GetBytes(intOnWire), MavParamType.MAV_PARAM_TYPE_INT32, MavParamType.MAV_PARAM_TYPE_INT32) { ParamIndex = 0 };
                // A REAL32 is carried as its own float, so 14.5 needs no conversion either way.
                var real = new MAVLinkParam("FW_AIRSPD_MIN", BitConverter.GetBytes(14.5f), MavParamType.MAV_PARAM_TYPE_REAL32, MavParamType.MAV_PARAM_TYPE_REAL32) { ParamIndex = 1 };
                // ArduPilot sends the value itself as a float, whatever its type
                var fromArduPilot = new MAVLinkParam("SYSID_THISMAV", BitConverter.GetBytes(1f), MavParamType.MAV_PARAM_TYPE_REAL32, MavParamType.MAV_PARAM_TYPE_INT32);
                // The bytes of 0xDEADBEEF pass through a float and back into data; the check at
                // the end requires the bit pattern to come through unchanged, not just a nearby
                // number.
                var hash = new MAVLinkParam("_HASH_CHECK", BitConverter.GetBytes(WireFloat(BitConverter.GetBytes(0xDEADBEEFu))), MavParamType.MAV_PARAM_TYPE_INT32, MavParamType.MAV_PARAM_TYPE_INT32);

                // Both GetValue and the int conversion decode the same reinterpreted bytes back to
                // 201607.
                Assert.Equal(201607, fromPx4.GetValue());
                Assert.Equal(201607, (int)fromPx4);
                Assert.Equal(14.5, real.Value);
                // The ArduPilot case: the float is 1.0 while the declared type is INT32, and the
                // decoded value must still be 1.
                Assert.Equal(1, fromArduPilot.GetValue());
                Assert.Equal(0xDEADBEEFu, BitConverter.ToUInt32(hash.data, 0));

                // and back, as sendMavParamFromList puts it into PARAM_SET
                Assert.Equal(BitConverter.GetBytes(-3), BitConverter.GetBytes(new MAVLinkParam("NAV_DLL_ACT", -3, MavParamType.MAV_PARAM_TYPE_INT32).float_value));
                // For REAL32 the float is the value itself (2.25 stays 2.25), unlike the INT32
                // case above where only the bytes of -3 are compared.
                Assert.Equal(2.25f, new MAVLinkParam("FW_AIRSPD_TRIM", 2.25, MavParamType.MAV_PARAM_TYPE_REAL32).float_value);

                // Only fromPx4 and real are stored; the ArduPilot and hash parameters do not take
                // part in the round trip.
                var list = new MAVLinkParamList { fromPx4, real };
                // Saves the set under the key "0011aabb", and Load below reads it back under the
                // same key into an empty list.
                StoredParameterSet.FromList("0011aabb", 0xDEADBEEF, 2, list).Save();
                var again = new MAVLinkParamList();
                StoredParameterSet.Load("0011aabb").CopyInto(again);

                // After the reload the INT32 type must come back, or GetValue would read the float
                // as a plain number.
                Assert.Equal(MavParamType.MAV_PARAM_TYPE_INT32, again["CBRK_VELPOSERR"].Type);
                // Bytes are compared instead of floats, so the reinterpreted bit pattern has to
                // survive storage exactly.
                Assert.Equal(BitConverter.GetBytes(intOnWire), BitConverter.GetBytes(again["CBRK_VELPOSERR"].float_value));
                Assert.Equal(14.5, again["FW_AIRSPD_MIN"].GetValue());
                // The index set on the original (1) must come through storage along with the
                // value.
                Assert.Equal(1, again["FW_AIRSPD_MIN"].ParamIndex);
            }
        }

        // ------------------------------------------------------------------ .uav configs

        [Fact]
        public void AUavSystemGetsItsEndpointsAndChannelsWithTheirDefaults()
        {
            // Writes a .uav file with one full uav-system and one empty one, then checks which
            // endpoints and channels are kept and which defaults fill them.
            using (var folders = new TestFolders())
            {
                string file = Path.Combine(folders.UserData, "multi.uav");
                // The third endpoint has no port, com3 and COM3 differ only in case, and the EMPTY
                // system has neither endpoints nor channels.
                File.WriteAllText(file,
                    "<uav><name>MULTI</name>" +
                    "<uav-system name=\"V1\">" +
                    "<endpoint><address>127.0.0.1</address><port>14560</port><listeningport>14550</listeningport></endpoint>" +
                    "<endpoint><address>127.0.0.2</address><port>14561</port><systemid>7</systemid></endpoint>" +
                    "<endpoint><address>127.0.0.3</address></endpoint>" +
                    "<channel><serial_port>com3</serial_port></channel>" +
                    "<channel><serial_port>COM3</serial_port><serial_baud>115200</serial_baud></channel>" +
                    "<channel><serial_port>com4</serial_port><serial_baud>115200</serial_baud><direction>RX</direction></channel>" +
                    "</uav-system>" +
                    "<uav-system name=\"EMPTY\"></uav-system></uav>");

                ConnectionConfig config = ConnectionConfigs.GetInstance().ReadFromFile(file);

                // Assert.Single shows the EMPTY uav-system produces no entry.
                UavSystem uav = Assert.Single(config.Uavs);
                Assert.Equal("V1", uav.UavSystemName);
                // an endpoint without a port is not one
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, uav.Endpoints.Select(e => e.Address).ToArray());
                // The first endpoint names no systemid, so it gets the default "1"; the second
                // keeps its own 7.
                Assert.Equal("1", uav.Endpoints[0].SystemID);
                Assert.Equal("7", uav.Endpoints[1].SystemID);
                // A missing listeningport gives an empty string, not null.
                Assert.Equal("", uav.Endpoints[1].ListeningPort);
                // a port named twice is one channel, with the first one's defaults
                Assert.Equal(new[] { "COM3", "COM4" }, uav.Channels.Select(c => c.SerialPort).ToArray());
                // The merged COM3 channel takes the default baud 57600 of the first, bare com3
                // entry, not 115200 from the second one; names are upper-cased.
                Assert.Equal("57600", uav.Channels[0].SerialBaud);
                // No direction given means "TX-RX"; com4 keeps its explicit "RX".
                Assert.Equal("TX-RX", uav.Channels[0].Direction);
                Assert.Equal("RX", uav.Channels[1].Direction);
            }
        }

        // ------------------------------------------------------------------ events receiver

        static UasEvent Event(ushort sequence, uint bootMs = 5000) => new UasEvent { Id = 0x15add31, Sequence = sequence, EventTimeBootMs = bootMs, LogLevels = 6 };

        /// <summary>
        /// Traces the receiver: 10 is handled; 12 arrives with 11 missing and is dropped while 11
        /// is asked for; 11 and then 12 are handled; the late copy of 11 is dropped.
        /// </summary>
        [Fact]
        public void EventsArePassedOnInSequenceOrderAndAGapIsAskedFor()
        {
            // handled, asked and lost collect what the receiver's callbacks report; asked is
            // locked because Send may also be called from the receiver's retry timer.
            var handled = new List<ushort>();
            var asked = new List<ushort>();
            var lost = new List<int>();
            // Each receiver here gets the arguments (1, 1) and works on the test thread through
            // direct calls, apart from its repeated requests.
            var receiver = new EventReceiver(1, 1)
            {
                HandleEvent = e => handled.Add(e.Sequence),
                Send = r => { lock (asked) asked.Add(r.FirstSequence); },
                EventsLost = n => lost.Add(n),
            };
            // The finally block stops the receiver, so its timer does not keep asking after a
            // failed assertion.
            try
            {
                receiver.Event(Event(10));
                receiver.Event(Event(12));      // 11 is missing: dropped and 11 asked for
                receiver.Event(Event(11));
                receiver.Event(Event(12));
                receiver.Event(Event(11));      // a copy: dropped
                Assert.Equal(new ushort[] { 10, 11, 12 }, handled.ToArray());
                // Distinct is applied because 11 may be asked for more than once before it
                // arrives.
                lock (asked) Assert.Equal(new ushort[] { 11 }, asked.Distinct().ToArray());

                // the vehicle's current sequence is ahead: the next one is asked for
                receiver.CurrentSequence(new UasCurrentEventSequence { Sequence = 15 });
                // The last handled sequence is 12, so with the vehicle at 15 the next one wanted
                // is 13.
                lock (asked) Assert.Equal((ushort)13, asked.Last());

                // the vehicle no longer holds 13 and 14: counted lost, 15 asked for and taken
                receiver.Error(new UasResponseEventError { Sequence = 13, SequenceOldestAvailable = 15 });
                // The receiver asked for 13 and the oldest available is 15, so 15 - 13 = 2 events
                // are reported lost.
                Assert.Equal(new[] { 2 }, lost.ToArray());
                lock (asked) Assert.Equal((ushort)15, asked.Last());
                receiver.Event(Event(15));
                // After the loss, 15 is accepted as the next in order.
                Assert.Equal((ushort)15, handled.Last());

                // sequence numbers wrap: 65535 then 0 is in order
                var wrapped = new List<ushort>();
                // A separate receiver whose Send ignores requests, used only for the wrap from
                // 65535 to 0.
                var second = new EventReceiver(1, 1) { HandleEvent = e => wrapped.Add(e.Sequence), Send = r => { } };
                second.Event(Event(65535));
                second.Event(Event(0));
                second.Stop();
                // 0 counts as the successor of 65535, so it is handled and not treated as a gap or
                // a stale copy.
                Assert.Equal(new ushort[] { 65535, 0 }, wrapped.ToArray());
            }
            finally
            {
                // Stop ends the receiver's background requests; the second receiver is stopped
                // inside the try.
                receiver.Stop();
            }
        }

        /// <summary>
        /// Leaves 2 missing and counts requests: at least three must come while it is missing, and
        /// none once it has arrived.
        /// </summary>
        [Fact]
        public void AMissingEventIsAskedForAgainUntilItComes()
        {
            int asks = 0;
            var receiver = new EventReceiver(1, 1) { HandleEvent = e => { }, Send = r => Interlocked.Increment(ref asks) };
            receiver.Event(Event(1));
            receiver.Event(Event(3));
            // Waits up to 3 s for the third request, polling every 20 ms.
            DateTime end = DateTime.Now.AddSeconds(3);
            while (Volatile.Read(ref asks) < 3 && DateTime.Now < end)
                Thread.Sleep(20);
            receiver.Event(Event(2));
            // Gives any request already under way 150 ms to arrive before the count is taken.
            Thread.Sleep(150);
            int settled = Volatile.Read(ref asks);
            // A further 300 ms with no new request shows the asking stopped when 2 came.
            Thread.Sleep(300);
            receiver.Stop();

            Assert.True(settled >= 3, "asked " + settled + " times");
            Assert.Equal(settled, Volatile.Read(ref asks));
        }

        /// <summary>
        /// Loads the definitions file shipped in the program folder and the rules file found next
        /// to it.
        /// </summary>
        [Fact]
        public void TheShippedDefinitionsNameTheEventsByTheirPx4Id()
        {
            string file = Path.Combine(EventFiles.ProgramFolder, "Definitions", "all_events_v1.15.0.json");
            EventDefinitions definitions = EventDefinitions.Load(file);

            // The id 0x15add31 is the one the Event helper gives every test event; the shipped
            // file names it commander_armed.
            Assert.Equal("commander_armed", definitions.Find(0x15add31).Name);
            Assert.Equal("Low battery level", definitions.Find(0x1a66d33).Message);
            Assert.Contains("health_and_arming_check", definitions.SupportedProtocols);
            // EventRules.FileFor derives the rules file from the definitions file, and the file
            // must exist in the program folder.
            Assert.True(File.Exists(EventRules.FileFor(file)));
            // The battery_low rule belongs to group R9.
            Assert.Equal(EventRules.Group.R9, EventRules.Load(EventRules.FileFor(file)).ForName("battery_low").Group);
        }

        // ------------------------------------------------------------------ over a link to a vehicle


        /// <summary>The vehicle's side of the link: system 1, component 1 (the autopilot).</summary>
        internal sealed class Vehicle : IDisposable
        {
            /// <summary>
            /// The transport holds system id 1 and component id 1, so every message the test sends
            /// comes from the autopilot as the program sees it.
            /// </summary>
            readonly MavLinkUdpTransport transport;
            /// <summary>
            /// Every message received on the link is kept for the Vehicle's whole life; later
            /// checks must pick the one they want by its fields.
            /// </summary>
            readonly List<UasMessage> received = new List<UasMessage>();

            public Vehicle(int ownPort, int gcsPort)
            {
                // The Vehicle listens on ownPort and sends to gcsPort, the reverse of the ports
                // given to the connection.
                transport = new MavLinkUdpTransport { TargetIpAddress = IPAddress.Loopback, UdpTargetPort = gcsPort, UdpListeningPort = ownPort, MavlinkSystemId = 1, MavlinkComponentId = 1 };
                // The lock keeps the test's reads in Received in step with the handler's adds.
                transport.OnPacketReceived += (s, p) => { lock (received) received.Add(p.Message); };
                transport.Initialize();
            }

            public void Send(UasMessage message) => transport.SendMessage(message);

            /// <summary>
            /// A PX4 VTOL heartbeat with custom mode enabled; this is what the connection takes as
            /// the vehicle on the link.
            /// </summary>
            public void Heartbeat() => Send(new UasHeartbeat { Type = MavType.MAV_TYPE_VTOL_TILTROTOR, Autopilot = MavAutopilot.MAV_AUTOPILOT_PX4, BaseMode = MavModeFlag.MAV_MODE_FLAG_CUSTOM_MODE_ENABLED, SystemStatus = 3 });

            /// <summary>
            /// Returns the first kept message of type T that matches, or null if none has arrived
            /// yet; tests poll it through FormsTests.Until.
            /// </summary>
            public T Received<T>(Func<T, bool> match) where T : UasMessage
            {
                lock (received) return received.OfType<T>().FirstOrDefault(match);
            }

            public void Dispose() => transport.Dispose();
        }

        /// <summary>
        /// A GCS link to the vehicle on 127.0.0.1, made the program's active connection (as the connect worker does
        /// once the link is open), with the program's main window behind the licence check.
        /// </summary>
        internal sealed class Link : IDisposable
        {
            /// <summary>
            /// Vehicle and Connection are the two ends of the link; tests send from Vehicle and
            /// read program state from Connection.
            /// </summary>
            public readonly Vehicle Vehicle;
            public readonly MAVConnection Connection;
            /// <summary>
            /// mavManager is private and static in MainView, so it is fetched by reflection, and
            /// AddConnection and RemoveAll are called the same way.
            /// </summary>
            readonly object manager;

            public Link()
            {
                // Creates the main window first, since the connection hands calls to its UI
                // thread.
                TheMainWindow.Get();
                // the window's handles, for the calls the program hands to its UI thread
                Assert.NotEqual(IntPtr.Zero, MainView.GetInstance().Handle);
                Assert.NotEqual(IntPtr.Zero, MainView._dockMap.Handle);
                // Two free UDP ports: the program listens on gcsPort and the Vehicle on
                // vehiclePort.
                int gcsPort = Ports.FreeUdpPort(), vehiclePort = Ports.FreeUdpPort();
                Vehicle = new Vehicle(vehiclePort, gcsPort);
                Connection = new MAVConnection(null, "udp://127.0.0.1:" + vehiclePort + ":" + gcsPort + ":", 1, "LINKTEST");
                // the state is made before packets come, else they are not taken
                Assert.NotNull(Connection.CurrentState);
                manager = typeof(MainView).GetField("mavManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Registers the connection so that MainView's lookups by name find it, as the
                // connect worker would.
                manager.GetType().GetMethod("AddConnection").Invoke(manager, new object[] { Connection });
                MainView.GetInstance().ActiveConnection = Connection.ConnectionName;
                // One heartbeat at the start, so the program already sees a vehicle when the test
                // begins.
                Heartbeat();
            }

            public void Heartbeat() => Vehicle.Heartbeat();

            /// <summary>
            /// Sends HOME_POSITION in MAVLink units, degrees * 1e7 and millimetres: 10.5 becomes
            /// 105000000 and 400 m becomes 400000.
            /// </summary>
            public void Home(double lat, double lng, double altM)
            {
                Vehicle.Send(new UasHomePosition { Latitude = (int)(lat * 1e7), Longitude = (int)(lng * 1e7), Altitude = (int)(altM * 1000) });
                // Returns only once the program's state holds that home, so fence and terrain
                // checks that follow see it.
                FormsTests.Until(() => Connection.CurrentState.HasHomePosition && Math.Abs(Connection.CurrentState.VehicleHomeLatitude - lat) < 1e-6, "home position");
            }

            /// <summary>
            /// Plays a PARAM_VALUE from a PX4 vehicle and waits until the program's parameter list
            /// holds the value.
            /// </summary>
            public void Param(string name, float value, MavParamType type)
            {
                // Like PX4, an INT32's bytes go into the float: 3 is sent as the bytes of the int
                // 3; a REAL32 is sent as it is.
                float onWire = type == MavParamType.MAV_PARAM_TYPE_INT32 ? BitConverter.ToSingle(BitConverter.GetBytes((int)value), 0) : value;
                // param_id is 16 characters; the remainder stays '\0', and a name longer than 16
                // would make CopyTo throw.
                var id = new char[16];
                name.CopyTo(0, id, 0, name.Length);
                // Count 3 and index 0 are sent for every parameter; only name, value and type
                // differ between calls.
                Vehicle.Send(new UasParamValue { ParamId = id, ParamValue = onWire, ParamType = type, ParamCount = 3, ParamIndex = 0 });
                // The wait compares the decoded value with the float given, so it also checks that
                // the INT32 bytes were read back correctly.
                FormsTests.Until(() => Connection.ParamList[name] != null && Connection.ParamList[name].GetValue() == value, "parameter " + name);
            }

            public void Dispose()
            {
                // RemoveAll takes this connection (and any other) out of the manager before the
                // Vehicle's port is closed.
                manager.GetType().GetMethod("RemoveAll").Invoke(manager, null);
                Vehicle.Dispose();
            }
        }

        /// <summary>A tiny SRTM tile (3 x 3 heights of 0 m) so the terrain of this degree counts as known.</summary>
        static void TerrainTile(string userData, string name)
        {
            // Tiles go in an srtm folder under the user data folder, named like N10E020 for the
            // degree holding 10.5, 20.5.
            Directory.CreateDirectory(Path.Combine(userData, "srtm"));
            // 18 bytes are 3 x 3 heights of 2 bytes each, all zero.
            File.WriteAllBytes(Path.Combine(userData, "srtm", name + ".hgt"), new byte[18]);
        }

        /// <summary>
        /// Returns the point at the given bearing (degrees) and distance (metres) from the start,
        /// with its altitude replaced by the AMSL height given.
        /// </summary>
        static PointLatLngAlt At(PointLatLngAlt from, double bearing, double distance, double altAmsl)
        {
            PointLatLngAlt target = from.newpos(bearing, distance);
            target.Alt = altAmsl;
            return target;
        }

        /// <summary>
        /// With home at 400 m AMSL, a 500 m horizontal limit and a 120 m vertical limit, targets
        /// beyond them are blocked while GF_ACTION is 3; inside them, or with GF_ACTION 1, the
        /// result is Unknown.
        /// </summary>
        [Fact]
        public void AGoToTargetBeyondTheVehiclesFenceLimitsIsBlockedOnlyWhileTheVehicleWouldStopThere()
        {
            using (new TestFolders())
            using (var link = new Link())
            {
                // The mission is cleared first so that no fence left in the mission by an earlier
                // test enters the check.
                MainView.Mission.ClearMission();
                link.Param("GF_ACTION", 3, MavParamType.MAV_PARAM_TYPE_INT32);   // return: the vehicle stops at the fence
                link.Param("GF_MAX_HOR_DIST", 500, MavParamType.MAV_PARAM_TYPE_REAL32);
                link.Param("GF_MAX_VER_DIST", 120, MavParamType.MAV_PARAM_TYPE_REAL32);
                link.Home(10.5, 20.5, 400);
                var home = new PointLatLngAlt(10.5, 20.5, 400);

                // 600 m north is past the 500 m GF_MAX_HOR_DIST, so the target is blocked and the
                // reason names that parameter.
                Assert.Equal(FenceCheckResult.Blocked, FenceCheck.CheckTarget(home, At(home, 0, 600, 450), out string far));
                Assert.Contains("GF_MAX_HOR_DIST", far);
                // 530 m is 130 m above the 400 m home, past the 120 m GF_MAX_VER_DIST, although
                // the target is only 100 m away.
                Assert.Equal(FenceCheckResult.Blocked, FenceCheck.CheckTarget(home, At(home, 90, 100, 530), out string high));
                Assert.Contains("GF_MAX_VER_DIST", high);
                // within the limits, but the vehicle's fences were never read
                Assert.Equal(FenceCheckResult.Unknown, FenceCheck.CheckTarget(home, At(home, 90, 100, 450), out string near));
                // Unknown comes with an empty reason; the message texts are meant only for
                // Blocked.
                Assert.Equal("", near);

                // GF_ACTION 1 only warns: the distance limits do not stop the UAV
                link.Param("GF_ACTION", 1, MavParamType.MAV_PARAM_TYPE_INT32);
                // The same 600 m target as the first check is no longer blocked once GF_ACTION is
                // changed to 1.
                Assert.Equal(FenceCheckResult.Unknown, FenceCheck.CheckTarget(home, At(home, 0, 600, 450), out _));
            }
        }

        /// <summary>
        /// With a terrain tile for the vehicle's degree, an arm authorization request gets
        /// ACCEPTED; after the vehicle moves to a degree with no tile, the pilot is asked, and
        /// closing the dialog gives DENIED plus an "Arming held" note naming the tile.
        /// </summary>
        [Fact]
        public void AnArmAuthorizationRequestIsAcceptedWithTerrainDataAndDeniedWithoutUntilThePilotConfirms()
        {
            using (var folders = new TestFolders())
            using (var link = new Link())
            {
                MainView.Mission.ClearMission();
                // Only N10E020 is written, so N11E020 used later has no data.
                TerrainTile(folders.UserData, "N10E020");
                TerrainCoverage.Start();
                link.Home(10.5, 20.5, 400);
                // Position 105000000, 205000000 is 10.5, 20.5 in degrees * 1e7, inside the tile
                // just written.
                link.Vehicle.Send(new UasGlobalPositionInt { Lat = 105000000, Lon = 205000000, Alt = 400000 });
                // Waits up to 12 s for the position to arrive and for terrain coverage to report
                // no tile missing.
                FormsTests.Until(() => link.Connection.CurrentState.VehicleLatitude != 0 && TerrainCoverage.MissingTiles.Count == 0, "terrain known", 12000);

                // Param1 1 and target system 255 are sent as a vehicle requesting authorization
                // would.
                link.Vehicle.Send(new UasCommandLong { Command = MavCmd.ARM_AUTHORIZATION_REQUEST, TargetSystem = 255, Param1 = 1 });
                FormsTests.Until(() => link.Vehicle.Received<UasCommandAck>(a => a.Command == MavCmd.ARM_AUTHORIZATION_REQUEST) != null, "authorization answer");
                // Received returns the first ACK, so this is the answer to the first request; the
                // second request's check below has to filter on Denied.
                UasCommandAck accepted = link.Vehicle.Received<UasCommandAck>(a => a.Command == MavCmd.ARM_AUTHORIZATION_REQUEST);
                Assert.Equal(MavResult.Accepted, accepted.Result);
                Assert.Equal(1, accepted.Progress);
                // Progress 1 and ResultParam2 2 are the values the program sets in an accepted
                // answer; target 1/1 sends the answer back to the Vehicle.
                Assert.Equal(2, accepted.ResultParam2);
                Assert.Equal(1, accepted.TargetSystem);
                Assert.Equal(1, accepted.TargetComponent);

                // the vehicle moved to a degree without terrain data
                link.Vehicle.Send(new UasGlobalPositionInt { Lat = 115000000, Lon = 205000000, Alt = 400000 });
                // Latitude 11.5 puts the vehicle in N11E020, which has no tile, and the test waits
                // until coverage reports it missing.
                FormsTests.Until(() => TerrainCoverage.MissingTiles.Contains("N11E020"), "terrain missing", 12000);
                var messages = new List<string>();
                EventHandler<MessageColorManager.MessageAdd> note = (s, e) => { lock (messages) messages.Add(e.Message.Text); };
                MessageColorManager.OnMessageAdd += note;
                // the pilot says no: the dialog is closed as soon as it is up
                var closer = new System.Windows.Forms.Timer { Interval = 100 };
                // Closing the dialog without pressing a button counts as No; ToList takes a copy
                // because closing changes OpenForms.
                closer.Tick += (s, e) => { foreach (var dialog in Application.OpenForms.OfType<ConfirmationDialog>().ToList()) dialog.Close(); };
                closer.Start();
                try
                {
                    link.Vehicle.Send(new UasCommandLong { Command = MavCmd.ARM_AUTHORIZATION_REQUEST, TargetSystem = 255, Param1 = 1 });
                    FormsTests.Until(() => link.Vehicle.Received<UasCommandAck>(a => a.Command == MavCmd.ARM_AUTHORIZATION_REQUEST && a.Result == MavResult.Denied) != null, "denied answer");
                    // The request is denied only after the pilot has been asked, which the "pilot
                    // answered No" note shows.
                    FormsTests.Until(() => { lock (messages) return messages.Any(m => m.Contains("pilot answered No")); }, "pilot asked");
                }
                finally
                {
                    // The timer is disposed and the handler removed even when a wait times out, so
                    // neither reaches later tests.
                    closer.Dispose();
                    MessageColorManager.OnMessageAdd -= note;
                }
                // The held-arming note has to name the tile that caused it.
                lock (messages) Assert.Contains(messages, m => m.Contains("Arming held") && m.Contains("N11E020"));
            }
        }

        /// <summary>
        /// DoARM(false) must send COMPONENT_ARM_DISARM with Param1 0 and Param2 0, so no force code
        /// is set.
        /// </summary>
        [Fact]
        public void APlainDisarmIsSentWithoutTheCodeThatForcesIt()
        {
            using (new TestFolders())
            using (var link = new Link())
            {
                // Param1 0 selects disarm; Param1 1 would be an arm command.
                Func<UasCommandLong, bool> disarm = c => c.Command == MavCmd.COMPONENT_ARM_DISARM && c.Param1 == 0;
                Assert.True(link.Connection.DoARM(false));
                FormsTests.Until(() => link.Vehicle.Received(disarm) != null, "the disarm");
                Assert.Equal(0, link.Vehicle.Received(disarm).Param2);
            }
        }

        /// <summary>
        /// Two EXTENDED_SYS_STATE messages with different VTOL states raise OnVtolStatusChanged
        /// once each, in the order sent.
        /// </summary>
        [Fact]
        public void AVtolStateChangeIsPassedOnWithTheNewState()
        {
            using (new TestFolders())
            using (var link = new Link())
            {
                var states = new List<MavVtolState>();
                EventHandler<MavVtolState> changed = (s, state) => { lock (states) states.Add(state); };
                link.Connection.OnVtolStatusChanged += changed;
                try
                {
                    link.Vehicle.Send(new UasExtendedSysState { VtolState = MavVtolState.MC });
                    // Waiting for exactly one event after the first message, then two, shows each
                    // change is reported once.
                    FormsTests.Until(() => { lock (states) return states.Count == 1; }, "the change to multicopter");
                    link.Vehicle.Send(new UasExtendedSysState { VtolState = MavVtolState.FW });
                    FormsTests.Until(() => { lock (states) return states.Count == 2; }, "the change to fixed wing");
                    lock (states) Assert.Equal(new[] { MavVtolState.MC, MavVtolState.FW }, states.ToArray());
                }
                finally
                {
                    // The handler is removed, since the connection may raise more events during
                    // Link's Dispose.
                    link.Connection.OnVtolStatusChanged -= changed;
                }
            }
        }

        /// <summary>
        /// A connection built from two endpoints, the second pointing at unused ports, still
        /// requests the autopilot version from the vehicle on the first.
        /// </summary>
        [Fact]
        public void ALinkOfSeveralEndpointsAsksTheVehicleForItsAutopilotVersion()
        {
            using (new TestFolders())
            {
                // Needs the main window but not Link; this connection is not added to the manager
                // and runs its own thread.
                TheMainWindow.Get();
                int gcsPort = Ports.FreeUdpPort(), vehiclePort = Ports.FreeUdpPort();
                using (var vehicle = new Vehicle(vehiclePort, gcsPort))
                {
                    // Key "" leaves both endpoints without a key; the second endpoint's ports are
                    // free, with nothing on them.
                    var connection = new MAVConnection(null, new[]
                    {
                        new ConnectionEndpoint { Address = "127.0.0.1", Port = vehiclePort.ToString(), ListeningPort = gcsPort.ToString(), Key = "" },
                        new ConnectionEndpoint { Address = "127.0.0.1", Port = Ports.FreeUdpPort().ToString(), ListeningPort = Ports.FreeUdpPort().ToString(), Key = "" },
                    }, "ENDPOINTS");
                    Assert.NotNull(connection.CurrentState);
                    // StartConnectionThread begins reading and sending; without it no request goes
                    // out.
                    connection.StartConnectionThread();
                    try
                    {
                        // asked once the link has been up for 3 s
                        FormsTests.Until(() =>
                        {
                            // The heartbeat is sent again on every poll, so the link stays up for
                            // the 3 s before the request.
                            vehicle.Heartbeat();
                            // The REQUEST_MESSAGE must carry 148 in Param1, the message id the
                            // test waits for as the autopilot version.
                            return vehicle.Received<UasCommandLong>(c => c.Command == MavCmd.REQUEST_MESSAGE && c.Param1 == 148) != null;
                        }, "the autopilot version asked for");
                    }
                    finally
                    {
                        // The thread is stopped before the Vehicle disposes its transport.
                        connection.StopConnectionThread();
                    }
                }
            }
        }

        /// <summary>
        /// Serves a 290-byte log in 90-byte LOG_DATA chunks, dropping the one at 90: the controller
        /// has to request offset 90 again and then write the file whole.
        /// </summary>
        [Fact]
        public void ALogOfUnknownSizeIsDownloadedWholeWithTheChunkLostOnTheWayAskedForAgain()
        {
            using (var folders = new TestFolders())
            using (var link = new Link())
            {
                // Seed 3 gives the same bytes on every run.
                var log = new byte[290];
                new Random(3).NextBytes(log);
                Func<uint, UasLogData> chunk = ofs =>
                {
                    var data = new byte[90];
                    // Count is min(90, 290 - ofs): offsets 0, 90 and 180 carry 90 bytes, 270
                    // carries 20.
                    int count = Math.Min(90, log.Length - (int)ofs);
                    // The Data array is always 90 bytes; after the short last chunk the rest stays
                    // zero, and only Count marks the end.
                    Array.Copy(log, ofs, data, 0, count);
                    return new UasLogData { Id = 4, Ofs = ofs, Count = (byte)count, Data = data };
                };
                string file = Path.Combine(folders.UserData, "4.ulg");
                bool? downloaded = null;
                // 4 is the log id, the same as the Id of every chunk; the callback receives true
                // or false when the download ends.
                new LogDownloadController(link.Connection).DownloadLogFromVehicle(ok => downloaded = ok, 4, file);

                // The controller's first request at offset 0 is awaited before any data is sent.
                FormsTests.Until(() => link.Vehicle.Received<UasLogRequestData>(r => r.Ofs == 0) != null, "the log asked for");
                link.Vehicle.Send(chunk(0));
                link.Vehicle.Send(chunk(180));      // the chunk at 90 is lost
                link.Vehicle.Send(chunk(270));      // the last, short one
                // 0, 180 and 270 came and 90 did not, so the controller has to request offset 90.
                FormsTests.Until(() => link.Vehicle.Received<UasLogRequestData>(r => r.Ofs == 90) != null, "the lost chunk asked for again");
                link.Vehicle.Send(chunk(90));
                FormsTests.Until(() => downloaded != null, "the download ended");

                Assert.True(downloaded);
                // The file must be exactly 290 bytes: the short chunk's Count ends it, with no
                // zero padding after it.
                Assert.Equal(log, File.ReadAllBytes(file));
            }
        }

        // ------------------------------------------------------------------ connecting from the connection drop-down

        /// <summary>
        /// The user at the program's main window (behind the licence check), answering the dialogs the program opens
        /// while this lives: a value dialog or the file dialog gets the next of the answers given to Connect (null
        /// presses Cancel or Skip), any other dialog is closed, which leaves things as they are (the safety profile's
        /// differences shown once the parameters are read are ignored), and the connecting dialog is cancelled after
        /// 30 s. Disposing disconnects.
        /// </summary>
        sealed class User : IDisposable
        {
            /// <summary>
            /// Messages and MissionLoaded are read by the test and written from MessageColorManager
            /// and Mission events; Messages is locked on both sides.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public bool MissionLoaded;
            /// <summary>
            /// Answers are taken in order, one per value dialog, combo dialog or file dialog, as
            /// Answer sees each for the first time.
            /// </summary>
            readonly Queue<string> answers = new Queue<string>();
            /// <summary>
            /// The time each modal form was first seen: the first sight gets an answer, later ticks
            /// close it, and the connecting dialog's 30 s count starts from it.
            /// </summary>
            readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
            /// <summary>
            /// A Windows Forms timer, so Answer runs on the UI thread even while a modal dialog
            /// holds it.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };

            public User()
            {
                TheMainWindow.Get();
                MessageColorManager.OnMessageAdd += Note;
                MainView.Mission.CollectionChanged += Loaded;
                // Answer runs every 100 ms for the User's whole life.
                timer.Tick += (s, e) => Answer();
                timer.Start();
            }

            void Note(object sender, MessageColorManager.MessageAdd e) { lock (Messages) Messages.Add(e.Message.Text); }

            /// <summary>
            /// Only a Load of the mission sets the flag; the test resets it itself.
            /// </summary>
            void Loaded(object sender, torsaFen.MissionStorage.Mission.CollectionChangedEventArguments e) => MissionLoaded |= e.Action == torsaFen.MissionStorage.Mission.Action.Load;

            /// <summary>Chooses <paramref name="entry"/> in the connection drop-down (null keeps it) and presses Connect.</summary>
            public void Connect(string entry, params string[] values)
            {
                // Answers are queued before the click, because the dialogs open while PerformClick
                // has not returned yet.
                foreach (string value in values)
                    answers.Enqueue(value);
                // Setting the drop-down's text picks the entry; null leaves the current one, and
                // Connect then disconnects when already connected.
                if (entry != null)
                    ((ToolStripDropDownItem)MissionLayerTests.Field(typeof(MainView), MainView.GetInstance(), "CMB_ConnectionDropDown")).Text = entry;
                ((ToolStripButton)MissionLayerTests.Field(typeof(MainView), MainView.GetInstance(), "BTN_Connect")).PerformClick();
                // Once the click has returned, every answer must have been used, otherwise the
                // program asked fewer questions than expected.
                Assert.Empty(answers);
            }

            void Answer()
            {
                // Only modal, visible forms are handled; ToList takes a copy because clicks and
                // Close change OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    List<Control> controls = FormsTests.All<Control>(form).ToList();
                    if (!seen.ContainsKey(form))
                    {
                        seen[form] = DateTime.Now;
                        // A form counts as asking for a value if it is a ValueInputDialog or holds
                        // any ComboBox; with no answers left it is closed on a later tick instead.
                        if ((form is ValueInputDialog || controls.OfType<ComboBox>().Any()) && answers.Count > 0)
                        {
                            string answer = answers.Dequeue();
                            // The text field named ValueBox if the dialog has one, else the first
                            // empty ComboBox; First throws when there is no empty one.
                            Control box = controls.FirstOrDefault(c => c.Name == "ValueBox") ?? controls.OfType<ComboBox>().First(c => c.Text == "");
                            // A null answer leaves the box as it is and is used only to choose the
                            // button.
                            box.Text = answer ?? box.Text;
                            // null presses Cancel or Skip; any other answer presses Confirm, or
                            // Open in the file dialog.
                            controls.OfType<Button>().First(b => answer == null ? b.Text == "Cancel" || b.Text == "Skip" : b.Text == "Confirm" || b.Text == "Open").PerformClick();
                        }
                    }
                    else if (!(form is ConnectionProgressReporterDialog))
                        form.Close();
                    else if (DateTime.Now > seen[form].AddSeconds(30))
                        controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                }
            }

            public void Dispose()
            {
                try
                {
                    // Pressing Connect while connected disconnects, done here so the next test
                    // starts without a link.
                    if (MainView.GetInstance().IsConnected)
                        Connect(null);
                    object manager = typeof(MainView).GetField("mavManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    // Empties the connection manager, as Link's Dispose does, so connections made
                    // from the drop-down do not remain.
                    manager.GetType().GetMethod("RemoveAll").Invoke(manager, null);
                }
                finally
                {
                    // The timer is stopped and both handlers removed even if disconnecting throws.
                    timer.Dispose();
                    MessageColorManager.OnMessageAdd -= Note;
                    MainView.Mission.CollectionChanged -= Loaded;
                }
            }
        }

        /// <summary>
        /// Connects to VehicleSim through "Add new...", first saving the link as NEWSIM.uav, then
        /// with Skip at the name, which keeps it under its address for this session only.
        /// </summary>
        [Fact]
        public void ANewLinkAddedInTheDropDownConnectsToVehicleSimSavedToAUavFileOrKeptForTheSession()
        {
            using (var folders = new TestFolders())
            {
                int gcsPort = Ports.FreeUdpPort(), vehiclePort = Ports.FreeUdpPort();
                // VehicleSim runs under mono from the test folder, listening on vehiclePort and
                // sending to gcsPort, the same layout as the Vehicle class.
                Process sim = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehicleSim.exe") + "\" --port " + vehiclePort + " --gcs-port " + gcsPort) { UseShellExecute = false });
                try
                {
                    using (var user = new User())
                    {
                        // what the program does once connected: it reads the parameters, checks them against the
                        // safety profile and downloads the (empty) mission
                        Action settled = () =>
                        {
                            // Waits up to 30 s for the parameter check against the safety profile,
                            // then up to 20 s for the mission to load with no sync running, and
                            // resets both records for the next connect.
                            FormsTests.Until(() => { lock (user.Messages) return user.Messages.Any(m => m.Contains("Safety profile")); }, "parameters checked", 30000);
                            FormsTests.Until(() => user.MissionLoaded && !MainView.Mission.SyncInProgress, "mission downloaded", 20000);
                            lock (user.Messages) user.Messages.Clear();
                            user.MissionLoaded = false;
                        };
                        // The mission is cleared so that the Load seen by settled comes from this
                        // connection.
                        MainView.Mission.ClearMission();
                        // address, destination port, listen port, no key, system id, name
                        user.Connect("Add new...", "127.0.0.1", vehiclePort.ToString(), gcsPort.ToString(), null, "1", "NEWSIM");
                        // Connect returns once the connecting is over, so connected state can be
                        // checked at once.
                        Assert.True(MainView.GetInstance().IsConnected, "connected");
                        // The heartbeat comes from VehicleSim, which reports itself as a PX4
                        // autopilot.
                        Assert.Equal(MavAutopilot.MAV_AUTOPILOT_PX4, MainView.MavConnection.CurrentState.HeartBeat.Autopilot);
                        // The saved .uav file reads back with vehiclePort as its port.
                        Assert.Equal(vehiclePort.ToString(), ConnectionConfigs.GetInstance().ReadFromFile(Path.Combine(folders.UserData, "NEWSIM.uav")).Port);
                        // The new name is added to the drop-down after connecting, so the test
                        // waits for it.
                        FormsTests.Until(() => ((ToolStripDropDownItem)MissionLayerTests.Field(typeof(MainView), MainView.GetInstance(), "CMB_ConnectionDropDown")).DropDownItems.Cast<ToolStripItem>().Any(i => i.Text == "NEWSIM"), "NEWSIM listed");
                        // Connecting again before the program has finished its work after
                        // connecting could overlap with it, so settled runs first.
                        settled();
                        user.Connect(null);
                        Assert.False(MainView.GetInstance().IsConnected, "disconnected");

                        // "Skip" at the name: the link is kept for this session only, under its address, for the next try
                        user.Connect("Add new...", "127.0.0.1", vehiclePort.ToString(), gcsPort.ToString(), null, "1", null);
                        Assert.True(MainView.GetInstance().IsConnected, "connected without a file");
                        // Only NEWSIM.uav is in the folder, which shows Skip wrote no file.
                        Assert.Equal(new[] { "NEWSIM.uav" }, Directory.GetFiles(folders.UserData, "*.uav").Select(Path.GetFileName));
                        settled();
                        user.Connect(null);
                        // The session-only link is listed under its address, and choosing it
                        // connects without any dialog.
                        user.Connect("127.0.0.1");
                        Assert.True(MainView.GetInstance().IsConnected, "connected again");
                        settled();
                    }
                }
                finally
                {
                    // VehicleSim is killed even when the test fails, and the wait lets its ports
                    // close before the next test.
                    sim.Kill();
                    sim.WaitForExit(5000);
                    // the fences read on connecting belong to VehicleSim, not to the next test's vehicle
                    typeof(torsaFen.MissionStorage.Mission).GetProperty("FencesReadFromVehicleAt").SetValue(MainView.Mission, DateTime.MinValue);
                }
            }
        }

        /// <summary>
        /// A Link records a tlog while the Vehicle sends heartbeats and speeds; after it closes,
        /// the tlog is replayed from the drop-down and the telemetry grid must show the ground
        /// speed.
        /// </summary>
        [Fact]
        public void ATlogTheProgramRecordedIsReplayedFromTheDropDownIntoTheTelemetry()
        {
            using (new TestFolders())
            {
                // The Link is disposed before the replay, so the recording ends and the tlog is
                // closed.
                using (var link = new Link())
                {
                    // two seconds of the vehicle's heartbeat and speeds: the replayed state is made while the first ones pass
                    for (int i = 0; i < 10; i++)
                    {
                        link.Heartbeat();
                        link.Vehicle.Send(new UasVfrHud { Groundspeed = 12.5f, Airspeed = 14f });
                        // Ten rounds of 200 ms give the two seconds of traffic.
                        Thread.Sleep(200);
                    }
                    FormsTests.Until(() => link.Connection.CurrentState.VehicleGroundSpeed == 12.5f, "ground speed");
                }
                // Single: exactly one tlog is expected in the folder, the one this link wrote.
                string tlog = Directory.GetFiles(LogFolders.Tlogs, "*.tlog").Single();
                // The grid cell is found by its Tag, which names the state property it shows.
                Control cell = MainView._dockTelemetry.TelemetryGrid.Controls.Cast<Control>().Single(c => "VehicleGroundSpeed".Equals(c.Tag));
                using (var user = new User())
                {
                    // The tlog path is the answer for the file dialog, so Open is pressed with it.
                    user.Connect("TLog replay...", tlog);
                    // A replay runs as a connection named TLOG_LOCAL.
                    Assert.Equal("TLOG_LOCAL", MainView.MavConnection?.ConnectionName);
                    // Number is read by reflection; 12.5 is shown with two decimals and the unit,
                    // as "12.50 m/s".
                    FormsTests.Until(() => (string)cell.GetType().GetProperty("Number").GetValue(cell) == "12.50 m/s", "ground speed shown");
                }
            }
        }
    }
}
