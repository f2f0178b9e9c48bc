// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): the link, the 20 Hz loop and the
// routing of what arrives. One lock guards the whole state; the receive thread and the loop both take it.
using System;
using System.Net;
using System.Text;
using System.Threading;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        const byte SystemId = 1, ComponentId = 1;

        readonly object sync = new object();
        readonly Options options;
        readonly MavLinkUdpTransport link;
        DateTime bootTime = DateTime.Now;
        /// <summary>While rebooting the vehicle neither sends nor hears anything.</summary>
        DateTime offlineUntil = DateTime.MinValue;
        bool running = true;
        /// <summary>Who asked last: answers are addressed to it.</summary>
        byte gcsSystem = 255, gcsComponent = 1;

        public Vehicle(Options options)
        {
            this.options = options;
            // The link is UDP on the loopback address only, where a real vehicle is reached over
            // its own radio, serial or network link.
            link = new MavLinkUdpTransport
            {
                TargetIpAddress = IPAddress.Loopback,
                UdpTargetPort = options.GcsPort,
                UdpListeningPort = options.ListenPort,
                MavlinkSystemId = SystemId,
                MavlinkComponentId = ComponentId,
                WireProtocolVersion = WireProtocolVersion.v20,
            };
            link.OnPacketReceived += OnPacket;
            InitParameters();
            SetHome(options.HomeLat, options.HomeLon, options.HomeAlt);
            lat = homeLat;
            lon = homeLon;
        }

        public void Run()
        {
            link.Initialize();
            Console.WriteLine($"VehicleSim: PX4 VTOL stand-in, system {SystemId} component {ComponentId}, listening on UDP {options.ListenPort}, " +
                              $"sending to 127.0.0.1:{options.GcsPort}; home {homeLat:0.000000},{homeLon:0.000000} at {homeAlt:0.#} m");
            lock (sync) Boot();
            DateTime last = DateTime.Now;
            while (running)
            {
                Thread.Sleep(50);
                lock (sync)
                {
                    DateTime now = DateTime.Now;
                    double dt = (now - last).TotalSeconds;
                    last = now;
                    if (!Online) continue;
                    if (bootPending) Boot();
                    Step(dt);
                    Stream(now);
                    PumpTransfers(now);
                    PumpLogData();
                }
            }
            link.Dispose();
        }

        bool Online => DateTime.Now >= offlineUntil;
        uint BootMs => (uint)(DateTime.Now - bootTime).TotalMilliseconds;
        ulong BootUsec(DateTime local) => (ulong)((local - bootTime).Ticks / 10);
        static ulong UnixUsec(DateTime utc) => (ulong)((utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10);

        void Send(UasMessage message)
        {
            if (Online) link.SendMessage(message);
        }

        /// <summary>A restart: silent for three seconds, then up again disarmed where it stands.</summary>
        bool bootPending;
        void Reboot()
        {
            Say(MavSeverity.INFO, "Rebooting");
            // The restart always lasts exactly three seconds here, where a real autopilot's boot
            // time varies.
            offlineUntil = DateTime.Now.AddSeconds(3);
            bootPending = true;
        }

        void Boot()
        {
            bootPending = false;
            bootTime = DateTime.Now;
            // A boot sets the altitude to 0 and the vehicle on the ground at once, even if it
            // rebooted in the air, which a real vehicle could not do.
            armed = false;
            alt = 0;
            landed = MavLandedState.OnGround;
            vtol = MavVtolState.Mc;
            mainMode = MainAuto;
            subMode = SubLoiter;
            missionCurrent = 0;
            speedOverride = double.NaN;
            ResetEvents();
            Say(MavSeverity.INFO, "VehicleSim PX4 VTOL stand-in ready");
        }

        static bool ForUs(byte system, byte component) => (system == 0 || system == SystemId) && (component == 0 || component == ComponentId);

        void OnPacket(object sender, MavLinkPacketBase packet)
        {
            if (packet.Message == null || packet.SystemId == SystemId) return;
            lock (sync)
            {
                if (!Online) return;
                if (!(packet.Message is UasHeartbeat))
                {
                    gcsSystem = packet.SystemId;
                    gcsComponent = packet.ComponentId;
                }
                try { Handle(packet.Message); }
                catch (Exception e) { Console.WriteLine($"VehicleSim: {packet.Message.GetType().Name} not handled: {e.Message}"); }
            }
        }

        void Handle(UasMessage m)
        {
            switch (m)
            {
                case UasCommandLong c when ForUs(c.TargetSystem, c.TargetComponent):
                    Command(new Cmd { Id = c.Command, P1 = c.Param1, P2 = c.Param2, P3 = c.Param3, P4 = c.Param4, X = c.Param5, Y = c.Param6, Z = c.Param7 });
                    break;
                case UasCommandInt c when ForUs(c.TargetSystem, c.TargetComponent):
                    // COMMAND_INT carries the position in 1e-7 degrees; a relative altitude is made AMSL like COMMAND_LONG's.
                    bool relative = c.Frame == MavFrame.GlobalRelativeAlt || (byte)c.Frame == 6 || (byte)c.Frame == 10 || (byte)c.Frame == 11;
                    Command(new Cmd { Id = c.Command, P1 = c.Param1, P2 = c.Param2, P3 = c.Param3, P4 = c.Param4, X = c.X / 1e7, Y = c.Y / 1e7, Z = relative ? (float)(c.Z + homeAlt) : c.Z });
                    break;
                case UasParamRequestList r when ForUs(r.TargetSystem, r.TargetComponent): SendAllParameters(); break;
                case UasParamRequestRead r when ForUs(r.TargetSystem, r.TargetComponent): ReadParameter(r); break;
                case UasParamSet s when ForUs(s.TargetSystem, s.TargetComponent): SetParameter(s); break;
                case UasMissionRequestList r when ForUs(r.TargetSystem, r.TargetComponent): MissionRequestList(r.MissionType); break;
                case UasMissionRequest r when ForUs(r.TargetSystem, r.TargetComponent): MissionRequest(r.Seq, r.MissionType); break;
                case UasMissionRequestInt r when ForUs(r.TargetSystem, r.TargetComponent): MissionRequest(r.Seq, r.MissionType); break;
                case UasMissionCount c when ForUs(c.TargetSystem, c.TargetComponent): MissionCount(c.Count, c.MissionType); break;
                case UasMissionItemInt i when ForUs(i.TargetSystem, i.TargetComponent): MissionItemReceived(MissionItem.From(i), i.Seq, i.MissionType); break;
                case UasMissionItem i when ForUs(i.TargetSystem, i.TargetComponent): MissionItemReceived(MissionItem.From(i), i.Seq, i.MissionType); break;
                case UasMissionAck a when ForUs(a.TargetSystem, a.TargetComponent): MissionAckReceived(a.MissionType); break;
                case UasMissionSetCurrent s when ForUs(s.TargetSystem, s.TargetComponent): MissionSetCurrent(s.Seq); break;
                case UasFileTransferProtocol f when ForUs(f.TargetSystem, f.TargetComponent): Ftp(f.Payload); break;
                case UasSerialControl s when s.Device == SerialControlDev.SHELL: Shell(s); break;
                case UasLogRequestList r when ForUs(r.TargetSystem, r.TargetComponent): LogList(r.Start, r.End); break;
                case UasLogRequestData r when ForUs(r.TargetSystem, r.TargetComponent): LogData(r.Id, r.Ofs, r.Count); break;
                case UasLogRequestEnd r when ForUs(r.TargetSystem, r.TargetComponent): logTransfer = null; break;
                case UasLogErase r when ForUs(r.TargetSystem, r.TargetComponent): LogErase(); break;
                case UasRequestEvent r when ForUs(r.TargetSystem, r.TargetComponent): RequestEvents(r.FirstSequence, r.LastSequence); break;
            }
        }

        /// <summary>Sends <paramref name="text"/> as STATUSTEXT, in 50-character chunks with one id when it is longer.</summary>
        ushort statusTextId;
        void Say(MavSeverity severity, string text)
        {
            Console.WriteLine("VehicleSim: " + text);
            shellLog.AppendLine(text);
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            // A longer text goes in chunks of one id; the last chunk always holds the terminating zero, which ends it.
            ushort id = bytes.Length > 50 ? ++statusTextId : (ushort)0;
            int chunks = id == 0 ? 1 : bytes.Length / 50 + 1;
            for (int chunk = 0; chunk < chunks; chunk++)
            {
                var chars = new char[50];
                for (int i = 0; i < 50 && chunk * 50 + i < bytes.Length; i++) chars[i] = (char)bytes[chunk * 50 + i];
                Send(new UasStatustext { Severity = severity, Text = chars, Id = id, ChunkSeq = (byte)chunk });
            }
        }
    }
}
