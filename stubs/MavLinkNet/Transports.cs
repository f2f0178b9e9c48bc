// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: the links (UDP, serial port,
// .tlog replay), their 1 Hz GCS heartbeat, statistics and .tlog recording. A .tlog is a series of records, each an
// 8-byte big-endian time stamp (microseconds since 1970, UTC) followed by the bytes sent or received at that time.
// The transport encryption of the library this replaces (DoEncryption, MavlinkAESKey) has no documented format, so the
// key is accepted and kept but frames always travel plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MavLinkNet
{
    /// <summary>What the GCS side announces about itself.</summary>
    public class MavLinkState
    {
        /// <summary>The messages the heartbeat loop sends once a second: a GCS heartbeat.</summary>
        public IEnumerable<UasMessage> GetHeartBeatObjects()
        {
            yield return new UasHeartbeat { Type = MavType.MAV_TYPE_GCS, Autopilot = MavAutopilot.MAV_AUTOPILOT_INVALID, SystemStatus = 4 /* MAV_STATE_ACTIVE */ };
        }
    }

    public abstract class MavLinkGenericTransport : IDisposable
    {
        protected string _connectionStatus = string.Empty;
        protected MavLinkAsyncWalker mMavLink = new MavLinkAsyncWalker();
        protected MavLinkState UavState = new MavLinkState();

        private readonly object statisticsLock = new object();
        private DateTime windowStart = DateTime.Now, firstPacket = DateTime.MinValue;
        private long windowRxBytes, windowTxBytes, windowPackets, windowHeartbeats, lastValid, lastInvalid;
        private MavLinkAsyncWalker countedWalker;
        private readonly object logLock = new object();
        private FileStream log;
        private int sequence;

        public byte MavlinkSystemId { get; set; } = 255;
        public byte MavlinkComponentId { get; set; } = 1;
        public WireProtocolVersion WireProtocolVersion { get; set; } = WireProtocolVersion.v20;
        /// <summary>Folder for .tlog recordings; null or empty records nothing.</summary>
        public string LogFilePath { get; set; }
        public bool AcceptAnyHeartbeatAsConnection { get; set; }

        public virtual string ConnectionAddress => GetType().Name;
        public string connectionStatus => _connectionStatus;
        /// <summary>Seconds since the first MAVLink packet arrived; 0 before.</summary>
        public double connectedTimeS => firstPacket == DateTime.MinValue ? 0 : (DateTime.Now - firstPacket).TotalSeconds;
        /// <summary>Bytes per second received and sent, over the last second.</summary>
        public uint rx_bps { get; private set; }
        public uint tx_bps { get; private set; }
        public uint rx_package_rate { get; private set; }
        public uint rx_packages_invalid_percent { get; private set; }
        public double rx_heartbeat_rate { get; private set; }
        public long BytesReceivedTotal { get; protected set; }
        public long MavlinkPacketsReceivedTotal { get; private set; }

        public event EventHandler<MavLinkPacketBase> OnPacketReceived;
        public event EventHandler OnReceptionEnded;

        public abstract void Initialize();
        public abstract void Dispose();
        public abstract void BeginHeartBeatLoop();
        public abstract void SendMessage(UasMessage message);

        protected void HandlePacketReceived(object sender, MavLinkPacketBase packet)
        {
            lock (statisticsLock)
            {
                if (firstPacket == DateTime.MinValue) firstPacket = DateTime.Now;
                MavlinkPacketsReceivedTotal++;
                windowPackets++;
                if (packet.Message is UasHeartbeat) windowHeartbeats++;
            }
            OnPacketReceived?.Invoke(this, packet);
        }

        protected void HandleReceptionEnded(object sender) => OnReceptionEnded?.Invoke(sender, EventArgs.Empty);

        /// <summary>Starts a new .tlog named after the time and <paramref name="name"/> in <see cref="LogFilePath"/>.</summary>
        protected void InitializeLogger(string name)
        {
            StopLogger();
            if (string.IsNullOrEmpty(LogFilePath)) return;
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            lock (logLock)
            {
                try
                {
                    Directory.CreateDirectory(LogFilePath);
                    log = new FileStream(Path.Combine(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "_" + name + ".tlog"), FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                catch (Exception e) { _connectionStatus = "tlog not written: " + e.Message; }
            }
        }

        protected void StopLogger()
        {
            lock (logLock) { log?.Dispose(); log = null; }
        }

        /// <summary>Appends one .tlog record: the time stamp, then <paramref name="length"/> bytes of <paramref name="data"/>.</summary>
        protected void WriteLogData(byte[] data, int length)
        {
            lock (logLock)
            {
                if (log == null) return;
                ulong stamp = (ulong)((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10);
                for (int i = 7; i >= 0; i--) log.WriteByte((byte)(stamp >> (8 * i)));
                log.Write(data, 0, length);
            }
        }

        protected void UpdateRxBps(int bytes) { lock (statisticsLock) windowRxBytes += bytes; }

        protected void UpdateTxBps(int bytes) { lock (statisticsLock) windowTxBytes += bytes; }

        /// <summary>Turns the counts of the last second or more into the rates.</summary>
        protected void ConnectionStatisicsUpdate()
        {
            lock (statisticsLock)
            {
                double seconds = (DateTime.Now - windowStart).TotalSeconds;
                if (seconds < 1) return;
                // A derived transport may replace the walker; its counts then start from zero.
                if (countedWalker != mMavLink) { countedWalker = mMavLink; lastValid = lastInvalid = 0; }
                long valid = mMavLink.ValidPackets - lastValid, invalid = mMavLink.InvalidPackets - lastInvalid;
                rx_bps = (uint)(windowRxBytes / seconds);
                tx_bps = (uint)(windowTxBytes / seconds);
                rx_package_rate = (uint)(windowPackets / seconds);
                rx_heartbeat_rate = windowHeartbeats / seconds;
                rx_packages_invalid_percent = valid + invalid == 0 ? 0 : (uint)(100 * invalid / (valid + invalid));
                lastValid += valid;
                lastInvalid += invalid;
                windowRxBytes = windowTxBytes = windowPackets = windowHeartbeats = 0;
                windowStart = DateTime.Now;
            }
        }

        /// <summary>Frames <paramref name="message"/> as this GCS with the next sequence number.</summary>
        internal byte[] Frame(UasMessage message)
        {
            mMavLink.WireProtocolVersion = WireProtocolVersion;
            return mMavLink.SerializeMessage(message, MavlinkSystemId, MavlinkComponentId, true, (byte)Interlocked.Increment(ref sequence));
        }

        /// <summary>Sends the heartbeat messages and updates the statistics once a second while <paramref name="running"/> holds.</summary>
        internal void StartHeartBeats(Func<bool> running)
        {
            new Thread(() =>
            {
                while (running())
                {
                    try { foreach (var message in UavState.GetHeartBeatObjects()) SendMessage(message); }
                    catch (ThreadAbortException) { throw; }
                    catch { }
                    ConnectionStatisicsUpdate();
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true, Name = "MAVLink heartbeat" }.Start();
        }
    }

    /// <summary>MAVLink over UDP: listens on <see cref="UdpListeningPort"/>, sends to <see cref="TargetIpAddress"/>:<see cref="UdpTargetPort"/>.</summary>
    public class MavLinkUdpTransport : MavLinkGenericTransport
    {
        private UdpClient client;
        private volatile bool running, heartbeats;

        public IPAddress TargetIpAddress { get; set; } = IPAddress.Loopback;
        public int UdpTargetPort { get; set; } = 18570;
        public int UdpListeningPort { get; set; } = 14550;
        /// <summary>Which local address to prefer; the stand-in listens on all local addresses.</summary>
        public string ChooseLocalIP { get; set; }
        /// <summary>Kept only: frames are never encrypted (see the file header).</summary>
        public bool DoEncryption { get; set; }
        public byte[] MavlinkAESKey { get; set; }
        /// <summary>When and why the target last refused a datagram (ICMP unreachable), and how often it did.</summary>
        public DateTime LastUnreachableTime { get; private set; } = DateTime.MinValue;
        public string LastUnreachableReason { get; private set; } = string.Empty;
        public int UnreachableReports { get; private set; }

        public override string ConnectionAddress => $"udp://{TargetIpAddress}:{UdpTargetPort}:{UdpListeningPort}";

        /// <summary>Binds the listening port (a SocketException when it is taken) and starts receiving.</summary>
        public override void Initialize()
        {
            // Without address reuse (which Mono turns on for UdpClient) a port another program holds fails to bind.
            var udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            try { udp.Client.Bind(new IPEndPoint(IPAddress.Any, UdpListeningPort)); }
            catch { udp.Close(); throw; }
            client = udp;
            running = true;
            _connectionStatus = "listening on UDP port " + UdpListeningPort;
            InitializeLogger("udp_" + TargetIpAddress + "_" + UdpTargetPort);
            new Thread(Receive) { IsBackground = true, Name = "MAVLink UDP " + UdpListeningPort }.Start();
        }

        private void Receive()
        {
            mMavLink.PacketReceived += HandlePacketReceived;
            while (running)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = client.Receive(ref from);
                    BytesReceivedTotal += data.Length;
                    UpdateRxBps(data.Length);
                    WriteLogData(data, data.Length);
                    mMavLink.ProcessReceivedBytes(data, 0, data.Length);
                    ConnectionStatisicsUpdate();
                }
                catch (ThreadAbortException) { throw; } // how Mono ends background threads at exit: never swallowed
                catch (SocketException e) when (running) { Unreachable(e); }
                catch (Exception e) when (running && !(e is ObjectDisposedException)) { _connectionStatus = e.Message; Thread.Sleep(10); }
                catch { break; }
            }
            mMavLink.PacketReceived -= HandlePacketReceived;
            if (running) HandleReceptionEnded(this);
        }

        private void Unreachable(SocketException e)
        {
            switch (e.SocketErrorCode)
            {
                case SocketError.ConnectionReset:
                case SocketError.ConnectionRefused:
                case SocketError.HostUnreachable:
                case SocketError.NetworkUnreachable:
                    LastUnreachableTime = DateTime.Now;
                    LastUnreachableReason = e.Message;
                    UnreachableReports++;
                    break;
                default:
                    _connectionStatus = e.Message;
                    break;
            }
        }

        public override void BeginHeartBeatLoop()
        {
            if (heartbeats) return;
            heartbeats = true;
            StartHeartBeats(() => running);
        }

        public override void SendMessage(UasMessage message)
        {
            UdpClient udp = client;
            if (!running || udp == null) return;
            byte[] frame = Frame(message);
            try
            {
                udp.Send(frame, frame.Length, new IPEndPoint(TargetIpAddress, UdpTargetPort));
                UpdateTxBps(frame.Length);
                WriteLogData(frame, frame.Length);
            }
            catch (SocketException e) { Unreachable(e); }
            catch (ObjectDisposedException) { }
        }

        public override void Dispose()
        {
            running = false;
            heartbeats = false;
            client?.Close();
            StopLogger();
        }
    }

    /// <summary>MAVLink over a serial port.</summary>
    public class MavLinkSerialPortTransport : MavLinkGenericTransport
    {
        private SerialPort port;
        private volatile bool running, heartbeats;

        public string SerialPortName { get; set; }
        public int BaudRate { get; set; } = 57600;
        /// <summary>The protocol sent; the same as <see cref="MavLinkGenericTransport.WireProtocolVersion"/>.</summary>
        public WireProtocolVersion wireProtocolVersion { get => WireProtocolVersion; set => WireProtocolVersion = value; }

        public override string ConnectionAddress => $"serial://{SerialPortName}:{BaudRate}";

        public override void Initialize()
        {
            port = new SerialPort(SerialPortName, BaudRate) { ReadTimeout = 500, WriteTimeout = 500 };
            port.Open();
            running = true;
            _connectionStatus = "open " + SerialPortName;
            InitializeLogger(SerialPortName + "_" + BaudRate);
            new Thread(Receive) { IsBackground = true, Name = "MAVLink " + SerialPortName }.Start();
        }

        private void Receive()
        {
            mMavLink.PacketReceived += HandlePacketReceived;
            var data = new byte[4096];
            while (running)
            {
                try
                {
                    int count = port.Read(data, 0, data.Length);
                    BytesReceivedTotal += count;
                    UpdateRxBps(count);
                    WriteLogData(data, count);
                    mMavLink.ProcessReceivedBytes(data, 0, count);
                    ConnectionStatisicsUpdate();
                }
                catch (ThreadAbortException) { throw; }
                catch (TimeoutException) { }
                catch (Exception e) when (running) { _connectionStatus = e.Message; break; }
                catch { break; }
            }
            mMavLink.PacketReceived -= HandlePacketReceived;
            if (running) HandleReceptionEnded(this);
        }

        public override void BeginHeartBeatLoop()
        {
            if (heartbeats) return;
            heartbeats = true;
            StartHeartBeats(() => running);
        }

        public override void SendMessage(UasMessage message)
        {
            SerialPort serial = port;
            if (!running || serial == null) return;
            byte[] frame = Frame(message);
            try
            {
                lock (serial) serial.Write(frame, 0, frame.Length);
                UpdateTxBps(frame.Length);
                WriteLogData(frame, frame.Length);
            }
            catch (Exception e) { _connectionStatus = e.Message; }
        }

        public override void Dispose()
        {
            running = false;
            heartbeats = false;
            try { port?.Close(); } catch { }
            StopLogger();
        }
    }

    /// <summary>Replays a .tlog at the pace of its time stamps; what is sent goes nowhere.</summary>
    public class MavLinkFileTransport : MavLinkGenericTransport
    {
        private volatile bool running;

        public string FileName { get; set; }

        public override string ConnectionAddress => "tlog://" + FileName;

        public override void Initialize()
        {
            byte[] file = File.ReadAllBytes(FileName);
            running = true;
            _connectionStatus = "replaying " + Path.GetFileName(FileName);
            new Thread(() => Replay(file)) { IsBackground = true, Name = "MAVLink tlog" }.Start();
        }

        private void Replay(byte[] file)
        {
            mMavLink.PacketReceived += HandlePacketReceived;
            ulong previous = 0;
            for (int p = 0; running && p + 8 < file.Length;)
            {
                ulong stamp = 0;
                for (int i = 0; i < 8; i++) stamp = (stamp << 8) | file[p + i];
                // A stamp is plausible between 2000 and 2100; anything else is stray data, passed over a byte at a time.
                if (stamp < 946684800000000UL || stamp > 4102444800000000UL) { p++; continue; }
                if (previous != 0 && stamp > previous) Thread.Sleep((int)Math.Min(1000, (stamp - previous) / 1000));
                previous = stamp;
                // The record holds whole frames one after another up to the next stamp.
                int start = p += 8;
                while (p + 2 < file.Length && (file[p] == 0xFE || file[p] == 0xFD))
                {
                    int length = file[p] == 0xFD ? 12 + file[p + 1] + ((file[p + 2] & 1) != 0 ? 13 : 0) : 8 + file[p + 1];
                    if (p + length > file.Length) break;
                    p += length;
                }
                if (p == start) continue;
                BytesReceivedTotal += p - start;
                UpdateRxBps(p - start);
                mMavLink.ProcessReceivedBytes(file, start, p - start);
                ConnectionStatisicsUpdate();
            }
            mMavLink.PacketReceived -= HandlePacketReceived;
            _connectionStatus = "replay ended";
            if (running) HandleReceptionEnded(this);
        }

        public override void BeginHeartBeatLoop() { }

        public override void SendMessage(UasMessage message) { }

        public override void Dispose() => running = false;
    }
}
