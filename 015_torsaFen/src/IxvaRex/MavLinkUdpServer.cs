/*
 * Runs a UDP endpoint on one port that learns its peers from whoever sends to it and relays
 * MAVLink frames to them. An asynchronous receive chain records each sender in a client table and
 * queues the datagram; a receive worker hands queued bytes to the MAVLink parser, while a single
 * send worker drains an outgoing queue either to one endpoint or to every unexpired client. A
 * cleanup loop drops clients not heard from within ClientTimeoutMs. Socket errors that point at an
 * unreachable peer remove that peer, and on the receive side they also rebuild the listening
 * socket. Initialize starts the socket and workers, and Dispose stops every loop through the
 * shared _isActive flag and empties both queues.
 */
using MavLinkNet;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Multi-client UDP server.
    /// One server, many clients, queued receive, queued send, single send worker.
    /// Clients are keyed by remote IP:port.
    /// </summary>
    public class MavLinkUdpServer : MavLinkGenericTransport
    {
        /// <summary>
        /// Replaced by RestartListenerSocket and nulled by DisposeInternal, so every user checks it
        /// for null and tolerates ObjectDisposedException from a socket closed underneath it.
        /// </summary>
        private UdpClient _udpClient;

        /// <summary>
        /// Keyed by GetClientKey text, so the same address on another port is a separate client.
        /// Entries are added only by UpsertClient on receive, so datagrams go only to endpoints
        /// that have first sent something here.
        /// </summary>
        private readonly ConcurrentDictionary<string, ClientInfo> _clients =
            new ConcurrentDictionary<string, ClientInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Filled by ReceiveCallback on the socket completion thread and drained by
        /// ProcessReceiveQueue, which keeps MAVLink parsing off the receive callback.
        /// </summary>
        private readonly ConcurrentQueue<IncomingDatagram> _receiveQueue =
            new ConcurrentQueue<IncomingDatagram>();

        /// <summary>
        /// Each entry owns its own copy of the bytes, made in EnqueueOutgoing; a null
        /// RemoteEndPoint marks a broadcast.
        /// </summary>
        private readonly ConcurrentQueue<OutgoingDatagram> _sendQueue =
            new ConcurrentQueue<OutgoingDatagram>();

        /// <summary>
        /// Set after each enqueue so the matching worker wakes at once instead of at its 200 ms
        /// poll.
        /// </summary>
        private readonly AutoResetEvent _receiveSignal = new AutoResetEvent(false);
        private readonly AutoResetEvent _sendSignal = new AutoResetEvent(false);

        /// <summary>
        /// The run condition of every worker loop; clearing it is how DisposeInternal stops the
        /// receive, send, cleanup and heartbeat workers.
        /// </summary>
        private volatile bool _isActive;
        private volatile bool _heartbeatLoopActive;
        private readonly object _sync = new object();

        private readonly object _listenerRestartSync = new object();
        /// <summary>
        /// Holds 0 or 1 and is swapped with Interlocked, so only one socket rebuild is pending at a
        /// time.
        /// </summary>
        private int _listenerRestarting = 0;
        /// <summary>
        /// Guards the endpoint and ticks pair below so they are always read and written together.
        /// </summary>
        private readonly object _lastSendSync = new object();

        /// <summary>
        /// Last endpoint a datagram was written to, with its UTC ticks, so a later receive-side
        /// ICMP error can be pinned on a client when several are connected.
        /// </summary>
        private IPEndPoint _lastSendRemoteEp;
        private long _lastSendTicksUtc;

        /// <summary>
        /// Read again by RestartListenerSocket, so a new value takes effect on the next Initialize
        /// or socket rebuild.
        /// </summary>
        public int UdpListeningPort = 14550;

        /// <summary>
        /// A client last heard from more than this many milliseconds ago counts as gone: broadcasts
        /// skip it, SendOne refuses it and the cleanup loop removes it.
        /// </summary>
        public int ClientTimeoutMs = 5000;
        public int CleanupPeriodMs = 1000;

        /// <summary>
        /// Raised from the receive worker with a copy of the sender endpoint and the raw datagram,
        /// before MAVLink parsing; exceptions thrown by handlers are swallowed.
        /// </summary>
        public event Action<IPEndPoint, byte[]> OnRawDatagramReceived;

        public override void Initialize()
        {
            // Shared with Dispose so a start and a stop cannot interleave.
            lock (_sync)
            {
                // Tears down any previous socket, workers and queues first, so calling Initialize
                // again restarts the server on a fresh socket with empty queues.
                DisposeInternal();

                try
                {
                    _connectionStatus = string.Empty;
                    _isActive = true;
                    _heartbeatLoopActive = false;

                    mMavLink = new MavLinkAsyncWalker();
                    mMavLink.PacketReceived += HandlePacketReceived;

                    InitializeLogger("udp_server_" + UdpListeningPort);

                    var localEp = new IPEndPoint(IPAddress.Any, UdpListeningPort);
                    _udpClient = new UdpClient(localEp);

                    // Arms the first asynchronous receive; ReceiveCallback re-arms it after each
                    // completion, keeping one receive outstanding.
                    _udpClient.BeginReceive(ReceiveCallback, null);

                    ThreadPool.QueueUserWorkItem(ProcessReceiveQueue);
                    ThreadPool.QueueUserWorkItem(ProcessSendQueue);
                    ThreadPool.QueueUserWorkItem(ProcessCleanupLoop);

                    _connectionStatus = "UDP server active";
                }
                catch (Exception ex)
                {
                    // On failure, for example when the port is already bound, the status keeps the
                    // exception text and the server stays inactive; any worker that did start
                    // exits on its next flag check.
                    _connectionStatus = ex.Message;
                    _isActive = false;
                    _heartbeatLoopActive = false;

                    try
                    {
                        if (_udpClient != null)
                        {
                            _udpClient.Close();
                            _udpClient = null;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Leaves the object reusable: a later Initialize builds a new socket and new workers.
        /// </summary>
        public override void Dispose()
        {
            lock (_sync)
            {
                DisposeInternal();
            }
        }

        private void DisposeInternal()
        {
            // Clearing the flags first makes each worker loop end on its next check.
            _heartbeatLoopActive = false;
            _isActive = false;

            try
            {
                if (_udpClient != null)
                {
                    _udpClient.Close();
                    _udpClient = null;
                }
            }
            catch { }

            // Wakes the receive and send workers from WaitOne so they notice the cleared flag; the
            // 50 ms sleep gives them a moment to exit before the queues are emptied.
            _receiveSignal.Set();
            _sendSignal.Set();

            Thread.Sleep(50);

            StopLogger();

            // Queued datagrams, including outgoing ones not yet sent, are discarded rather than
            // delivered.
            IncomingDatagram incoming;
            while (_receiveQueue.TryDequeue(out incoming)) { }

            OutgoingDatagram outgoing;
            while (_sendQueue.TryDequeue(out outgoing)) { }

            _clients.Clear();
        }

        public override void BeginHeartBeatLoop()
        {
            // A second call while the loop runs does nothing; only Initialize or DisposeInternal
            // clears the flag.
            if (_heartbeatLoopActive)
                return;

            _heartbeatLoopActive = true;
            ThreadPool.QueueUserWorkItem(HeartBeatLoop);
        }

        public override void SendMessage(UasMessage msg)
        {
            if (msg == null)
                return;

            // The frame is built by the MAVLink walker created in Initialize and stamped with this
            // transport's system and component ids.
            var frame = mMavLink.SerializeMessage(msg, MavlinkSystemId, MavlinkComponentId, true, 1);
            if (frame == null || frame.Length == 0)
                return;

            // Each outgoing frame is logged once here, before queuing, however many clients it
            // later reaches.
            EnqueueLogData(frame, frame.Length);

            // null remote = broadcast to all current clients
            EnqueueOutgoing(frame, frame.Length, null);
        }

        /// <summary>
        /// Relays bytes unchanged: no parsing or re-stamping, only a copy into the send queue as a
        /// broadcast.
        /// </summary>
        public void ForwardRawToAllClients(byte[] frame, int length)
        {
            if (frame == null || length <= 0)
                return;

            EnqueueLogData(frame, length);
            EnqueueOutgoing(frame, length, null);
        }

        /// <summary>
        /// The endpoint is cloned at enqueue time; SendOne still drops the datagram unless this
        /// endpoint has sent to the server within ClientTimeoutMs.
        /// </summary>
        public void ForwardRawToClient(byte[] frame, int length, IPEndPoint remoteEp)
        {
            if (frame == null || length <= 0 || remoteEp == null)
                return;

            EnqueueLogData(frame, length);
            EnqueueOutgoing(frame, length, CloneEndpoint(remoteEp));
        }


        /// <summary>
        /// Expired entries are purged first, so the result lists only clients heard from within
        /// ClientTimeoutMs; each endpoint is a clone, sorted by address text and then port.
        /// </summary>
        public IPEndPoint[] GetActiveClients()
        {
            RemoveExpiredClients();

            return _clients.Values
                .Where(c => c.RemoteEndPoint != null)
                .Select(c => CloneEndpoint(c.RemoteEndPoint))
                .OrderBy(c => c.Address.ToString(), StringComparer.OrdinalIgnoreCase)
                .ThenBy(c => c.Port)
                .ToArray();
        }

        /// <summary>
        /// Does not purge; it only compares the last-seen time, inclusive of the limit: with the
        /// default 5000 ms, a client seen 5000 ms ago is active and one seen 5001 ms ago is not.
        /// </summary>
        public bool IsClientActive(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
                return false;

            ClientInfo info;
            var key = GetClientKey(remoteEndPoint);

            if (!_clients.TryGetValue(key, out info))
                return false;

            return (DateTime.UtcNow - info.LastSeenUtc).TotalMilliseconds <= ClientTimeoutMs;
        }

        /// <summary>
        /// The bytes are copied so the caller may reuse its buffer; the transmit rate is counted at
        /// enqueue time, not when the send worker writes the datagram.
        /// </summary>
        private void EnqueueOutgoing(byte[] data, int length, IPEndPoint remoteEp)
        {
            if (data == null || length <= 0)
                return;

            var copy = new byte[length];
            Buffer.BlockCopy(data, 0, copy, 0, length);

            _sendQueue.Enqueue(new OutgoingDatagram
            {
                Data = copy,
                Length = length,
                RemoteEndPoint = remoteEp
            });

            UpdateTxBps(length);
            _sendSignal.Set();
        }

        private void EnqueueLogData(byte[] data, int length)
        {
            if (data == null)
                return;

            WriteLogData(data, length);
        }

        /// <summary>
        /// Called just before each socket send, so the record names the target of the most recent
        /// write attempt.
        /// </summary>
        private void RememberLastSendTarget(IPEndPoint ep)
        {
            if (ep == null)
                return;

            lock (_lastSendSync)
            {
                _lastSendRemoteEp = CloneEndpoint(ep);
                _lastSendTicksUtc = DateTime.UtcNow.Ticks;
            }
        }

        /// <summary>
        /// Returns null if nothing was sent yet or the last send is too old; with maxAgeMs 1500, a
        /// send 1200 ms ago is returned and one 1600 ms ago is not.
        /// </summary>
        private IPEndPoint GetRecentLastSendTarget(int maxAgeMs)
        {
            lock (_lastSendSync)
            {
                if (_lastSendRemoteEp == null || _lastSendTicksUtc <= 0)
                    return null;

                var ageMs = (DateTime.UtcNow - new DateTime(_lastSendTicksUtc, DateTimeKind.Utc)).TotalMilliseconds;
                if (ageMs > maxAgeMs)
                    return null;

                return CloneEndpoint(_lastSendRemoteEp);
            }
        }

        /// <summary>
        /// These codes arise while the socket is being closed, as during Dispose or a rebuild, and
        /// end the current operation quietly instead of counting as a client problem.
        /// </summary>
        private static bool IsSocketStopping(SocketException ex)
        {
            switch (ex.SocketErrorCode)
            {
                case SocketError.Interrupted:
                case SocketError.OperationAborted:
                case SocketError.Shutdown:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Treated as a sign that a recent send reached an unreachable peer; the receive side then
        /// drops that peer and rebuilds the socket instead of re-arming it.
        /// </summary>
        private static bool IsReceiveSocketPoisoned(SocketException ex)
        {
            switch (ex.SocketErrorCode)
            {
                case SocketError.ConnectionReset:     // ICMP Port Unreachable echoed back
                case SocketError.HostUnreachable:
                case SocketError.NetworkUnreachable:
                case SocketError.NetworkDown:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Receives a datagram asynchronously.
        /// Registers sender in _clients, pushes datagram to _receiveQueue, signals receive queue - that's it.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            // A completion that arrives after Dispose or during a rebuild is ignored and not
            // re-armed.
            if (!_isActive || _udpClient == null)
                return;

            bool socketPoisoned = false;

            try
            {
                // EndReceive overwrites this placeholder with the real sender.
                var remoteEp = new IPEndPoint(IPAddress.Any, 0);
                var data = _udpClient.EndReceive(ar, ref remoteEp);

                if (data != null && data.Length > 0)
                {
                    // The sender is recorded before queuing, so its last-seen time advances even
                    // if parsing later fails.
                    UpsertClient(remoteEp);

                    _receiveQueue.Enqueue(new IncomingDatagram
                    {
                        Data = data,
                        Length = data.Length,
                        RemoteEndPoint = CloneEndpoint(remoteEp)
                    });

                    _receiveSignal.Set();
                }
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException socketEx)
            {
                if (IsSocketStopping(socketEx))
                    return;

                if (IsReceiveSocketPoisoned(socketEx))
                {
                    // Only unexpired clients count here: if exactly one remains, the error can
                    // only concern it.
                    var clients = GetActiveClients();

                    if (clients.Length == 1)
                    {
                        // definitely single-client: remove it
                        RemoveClient(clients[0], "receive ICMP unreachable");
                    }
                    else
                    {
                        // multi-client ICMP attribution: bind to last send target
                        var last = GetRecentLastSendTarget(1500);
                        // With several clients the error is pinned on the endpoint sent to within
                        // the last 1500 ms; if there is none, no client is removed, but the socket
                        // is still rebuilt.
                        if (last != null)
                            RemoveClient(last, "receive ICMP unreachable after recent send");
                    }

                    socketPoisoned = true;
                }
            }
            catch (Exception ex)
            {
                _connectionStatus = ex.Message;
            }

            // recreate the socket outside the catch
            if (socketPoisoned)
            {
                RestartListenerSocket();
                return; // the restart begins receiving again
            }

            // normal route: chain BeginReceive
            if (_isActive && _udpClient != null)
            {
                try
                {
                    // Re-arming after every completion, including one that failed with a non-fatal
                    // error, keeps the server listening.
                    _udpClient.BeginReceive(ReceiveCallback, null);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException socketEx)
                {
                    if (IsSocketStopping(socketEx))
                        return;

                    // a poisoned socket reported synchronously by BeginReceive: recreate it
                    if (IsReceiveSocketPoisoned(socketEx))
                        RestartListenerSocket();
                }
                catch (Exception ex)
                {
                    // Any other failure here only leaves its message in the connection status, and
                    // no further receive is armed.
                    _connectionStatus = ex.Message;
                }
            }
        }
        private void RestartListenerSocket()
        {
            // A server that is stopping is not rebuilt.
            if (!_isActive)
                return;

            // restart flag
            if (Interlocked.Exchange(ref _listenerRestarting, 1) != 0)
                return;

            // The rebuild runs on a pool thread, outside the receive callback that asked for it; a
            // request made while one is pending has already returned because the flag was still 1.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // The lock serializes rebuilds, and _isActive is checked again because Dispose
                    // may have run since the work was queued.
                    lock (_listenerRestartSync)
                    {
                        if (!_isActive)
                            return;

                        // close old socket
                        try
                        {
                            if (_udpClient != null)
                            {
                                _udpClient.Close();
                                _udpClient = null;
                            }
                        }
                        catch { }

                        // new socket
                        _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, UdpListeningPort));

                        // restart receive chain
                        _udpClient.BeginReceive(ReceiveCallback, null);
                    }
                }
                catch (Exception ex)
                {
                    _connectionStatus = ex.Message;
                }
                finally
                {
                    // The flag is reset even when binding the new socket fails, so a later error
                    // can request another rebuild.
                    Interlocked.Exchange(ref _listenerRestarting, 0);
                }
            });
        }

        /// <summary>
        /// Worker loop. Takes datagrams from _receiveQueue, passes them to the MAVLink walker for parsing.
        /// </summary>
        private void ProcessReceiveQueue(object state)
        {
            // Ends once _isActive is cleared, after which HandleReceptionEnded is called once.
            while (_isActive)
            {
                try
                {
                    IncomingDatagram datagram;

                    if (_receiveQueue.TryDequeue(out datagram))
                    {
                        // Order is rate, log, raw event, then parse, so subscribers see every
                        // datagram even if the parser rejects it.
                        UpdateRxBps(datagram.Length);
                        EnqueueLogData(datagram.Data, datagram.Length);
                        try { OnRawDatagramReceived?.Invoke(CloneEndpoint(datagram.RemoteEndPoint), datagram.Data); } catch { }
                        try
                        {
                            // Parser failures are swallowed so one malformed datagram cannot stop
                            // the worker; completed packets reach HandlePacketReceived, attached
                            // in Initialize.
                            mMavLink.ProcessReceivedBytes(datagram.Data, 0, datagram.Length);
                        }
                        catch
                        {
                        }

                        ConnectionStatisicsUpdate();
                    }
                    else
                    {
                        // The 200 ms timeout lets the loop recheck _isActive even when no signal
                        // arrives.
                        _receiveSignal.WaitOne(200);
                    }
                }
                catch (Exception ex)
                {
                    _connectionStatus = ex.Message;
                }
            }

            HandleReceptionEnded(this);
        }

        /// <summary>
        /// Worker loop. Takes outgoing datagrams from _sendQueue.
        /// RemoteEndPoint!=null: sends to that client only.
        /// RemoteEndPoint==null: broadcast to all clients.
        /// </summary>
        private void ProcessSendQueue(object state)
        {
            // As the only consumer, this worker sends datagrams in the order they were enqueued.
            while (_isActive)
            {
                try
                {
                    OutgoingDatagram datagram;

                    if (_sendQueue.TryDequeue(out datagram))
                    {
                        if (datagram.RemoteEndPoint != null)
                            SendOne(datagram);
                        else
                            Broadcast(datagram);

                        ConnectionStatisicsUpdate();
                    }
                    else
                    {
                        _sendSignal.WaitOne(200);
                    }
                }
                catch (Exception ex)
                {
                    _connectionStatus = ex.Message;
                }
            }
        }

        /// <summary>
        /// Sends an outgoing datagram to a single client.
        /// Called only from ProcessSendQueue.
        /// </summary>
        private void SendOne(OutgoingDatagram datagram)
        {
            if (datagram == null || datagram.Data == null || datagram.Length <= 0)
                return;

            if (datagram.RemoteEndPoint == null)
                return;

            if (!_isActive || _udpClient == null)
                return;

            // A target not heard from within ClientTimeoutMs, or never seen at all, is removed and
            // this datagram dropped.
            if (!IsClientActive(datagram.RemoteEndPoint))
            {
                RemoveClient(datagram.RemoteEndPoint, "timeout before send");
                return;
            }

            try
            {
                // Recorded before the send so a receive-side ICMP error that follows can be traced
                // to this endpoint.
                RememberLastSendTarget(datagram.RemoteEndPoint);
                _udpClient.Send(datagram.Data, datagram.Length, datagram.RemoteEndPoint);

                // If the client was removed in the meantime, the lookup fails and the count is
                // simply not kept.
                ClientInfo info;
                if (_clients.TryGetValue(GetClientKey(datagram.RemoteEndPoint), out info))
                    Interlocked.Increment(ref info.TxDatagrams);
            }
            catch (ObjectDisposedException)
            { }
            catch (SocketException socketEx)
            {
                // An unreachable peer is removed; any other socket error drops only this datagram.
                if (IsRemoteDeadOnSend(socketEx))
                {
                    RemoveClient(
                        datagram.RemoteEndPoint,
                        "send failed: " + socketEx.SocketErrorCode.ToString());
                }
                else if (IsSocketStopping(socketEx))
                {
                    return;
                }
            }
        }
        private void Broadcast(OutgoingDatagram datagram)
        {
            if (datagram == null || datagram.Data == null || datagram.Length <= 0)
                return;

            if (!_isActive || _udpClient == null)
                return;

            // One sorted snapshot per datagram; clients that register during the loop get the next
            // broadcast.
            var clients = GetActiveClients();

            foreach (var ep in clients)
            {
                try
                {
                    RememberLastSendTarget(ep);
                    _udpClient.Send(datagram.Data, datagram.Length, ep);

                    ClientInfo info;
                    if (_clients.TryGetValue(GetClientKey(ep), out info))
                        Interlocked.Increment(ref info.TxDatagrams);
                }
                catch (ObjectDisposedException)
                {
                    // A closed socket would fail for every remaining client too, so the loop
                    // stops.
                    break;
                }
                catch (SocketException socketEx)
                {
                    // Only the failing client is removed; the loop goes on with the rest.
                    if (IsRemoteDeadOnSend(socketEx))
                    {
                        // This is a dead/unreachable client, so remove it from active client list
                        RemoveClient(ep, "broadcast failed: " + socketEx.SocketErrorCode.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sweeps every CleanupPeriodMs, so with the defaults a silent client disappears somewhere
        /// between about 5000 and 6000 ms after its last datagram.
        /// </summary>
        private void ProcessCleanupLoop(object state)
        {
            while (_isActive)
            {
                try
                {
                    RemoveExpiredClients();
                }
                catch (Exception)
                {
                }

                Thread.Sleep(CleanupPeriodMs);
            }
        }

        /// <summary>
        /// ConcurrentDictionary allows removal while enumerating; with the default 5000 ms, an
        /// entry last seen 5200 ms ago is removed and one seen 4800 ms ago is kept.
        /// </summary>
        private void RemoveExpiredClients()
        {
            var nowUtc = DateTime.UtcNow;

            foreach (var kv in _clients)
            {
                var age = (nowUtc - kv.Value.LastSeenUtc).TotalMilliseconds;

                if (age <= ClientTimeoutMs)
                    continue;

                ClientInfo removed;
                _clients.TryRemove(kv.Key, out removed);
            }
        }

        /// <summary>
        /// Removing an absent key does nothing, so the send and receive paths may both remove the
        /// same client.
        /// </summary>
        private void RemoveClient(IPEndPoint ep, string reason)
        {
            if (ep == null)
                return;

            var key = GetClientKey(ep);

            ClientInfo removed;
            _clients.TryRemove(key, out removed);
        }


        /// <summary>
        /// Called for each received datagram: a new sender starts with one received and no sent
        /// datagrams, while a known one gets its endpoint re-cloned, its last-seen time refreshed
        /// and its receive count raised atomically.
        /// </summary>
        private void UpsertClient(IPEndPoint remoteEp)
        {
            var key = GetClientKey(remoteEp);
            var nowUtc = DateTime.UtcNow;

            _clients.AddOrUpdate(
                key,
                _ =>
                {
                    return new ClientInfo
                    {
                        RemoteEndPoint = CloneEndpoint(remoteEp),
                        LastSeenUtc = nowUtc,
                        RxDatagrams = 1,
                        TxDatagrams = 0
                    };
                },
                (_, existing) =>
                {
                    existing.RemoteEndPoint = CloneEndpoint(remoteEp);
                    existing.LastSeenUtc = nowUtc;
                    Interlocked.Increment(ref existing.RxDatagrams);

                    return existing;
                }
            );
        }

        /// <summary>
        /// Sends the heartbeat objects once a second through SendMessage, so they are broadcast to
        /// all active clients; errors are swallowed so one failed round does not end the loop.
        /// </summary>
        private void HeartBeatLoop(object state)
        {
            while (_heartbeatLoopActive && _isActive)
            {
                try
                {
                    var objects = UavState.GetHeartBeatObjects();
                    foreach (var message in objects)
                        SendMessage(message);
                }
                catch
                {
                }

                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Unlike SendMessage, the packet is written back byte for byte with its own sequence, ids
        /// and checksum. A packet that is neither V1 nor V2 throws NotSupportedException to the
        /// caller.
        /// </summary>
        public void SendPacketToAllClients(MavLinkPacketBase packet)
        {
            if (packet == null)
                return;

            var frame = SerializePacketExact(packet, true);
            if (frame == null || frame.Length == 0)
                return;

            EnqueueLogData(frame, frame.Length);
            EnqueueOutgoing(frame, frame.Length, null);
        }

        /// <summary>
        /// Same framing as SendPacketToAllClients, but queued for one endpoint, so SendOne's
        /// active-client check applies.
        /// </summary>
        public void SendPacketToClient(MavLinkPacketBase packet, IPEndPoint remoteEp)
        {
            if (packet == null || remoteEp == null)
                return;

            var frame = SerializePacketExact(packet, true);
            if (frame == null || frame.Length == 0)
                return;

            EnqueueLogData(frame, frame.Length);
            EnqueueOutgoing(frame, frame.Length, CloneEndpoint(remoteEp));
        }


        private static bool IsRemoteDeadOnSend(SocketException ex)
        {
            switch (ex.SocketErrorCode)
            {
                case SocketError.ConnectionReset:   // ICMP Port Unreachable
                case SocketError.HostUnreachable:
                case SocketError.NetworkUnreachable:
                case SocketError.NetworkDown:
                    return true;
                default:
                    return false;
            }
        }
        private sealed class ClientInfo
        {
            public IPEndPoint RemoteEndPoint;
            public DateTime LastSeenUtc;
            public long RxDatagrams;
            public long TxDatagrams;
        }

        private sealed class IncomingDatagram
        {
            public byte[] Data;
            public int Length;
            public IPEndPoint RemoteEndPoint;
        }

        private sealed class OutgoingDatagram
        {
            public byte[] Data;
            public int Length;
            public IPEndPoint RemoteEndPoint;
        }

        private static string GetClientKey(IPEndPoint ep)
        {
            return ep.Address + ":" + ep.Port;
        }

        /// <summary>
        /// Copies are handed out so callers and the table never share one IPEndPoint instance.
        /// </summary>
        private static IPEndPoint CloneEndpoint(IPEndPoint ep)
        {
            if (ep == null)
                return null;

            return new IPEndPoint(ep.Address, ep.Port);
        }

        private static string FormatEndpoint(IPEndPoint ep)
        {
            if (ep == null)
                return "<null>";

            return ep.Address + ":" + ep.Port;
        }


        // MavLinkPacketBase serializers:
        // - v1: 8 + PayLoadLength with start byte (len/seq/sys/comp/msgid + 2 checksum)
        // - v2: 12 + PayLoadLength with start byte (len/incompat/compat/seq/sys/comp + 3 msgid + 2 checksum)
        private static byte[] SerializePacketExact(MavLinkPacketBase packet, bool includeStartByte)
        {
            if (packet == null)
                return null;

            // IMPORTANT:
            // The incoming relayed packet is expected to already be the correct protocol type.
            // Do not rewrite magic byte heuristically.
            var v2 = packet as MavLinkPacketV20;
            // V2 is tested first, and the start byte follows the packet's own type rather than any
            // header field.
            if (v2 != null)
                return SerializePacketExactV20(v2, includeStartByte);

            var v1 = packet as MavLinkPacketV10;
            if (v1 != null)
                return SerializePacketExactV10(v1, includeStartByte);

            throw new NotSupportedException("Unsupported packet type: " + packet.GetType().FullName);
        }

        // v2 serializers:
        private static byte[] SerializePacketExactV20(MavLinkPacketV20 p, bool includeStartByte)
        {
            if (p == null)
                return null;

            // Start byte, six one-byte header fields, three id bytes, payload and two checksum
            // bytes; with the start byte and a 9-byte payload: 1 + 6 + 3 + 9 + 2 = 21 bytes.
            int frameLength = (includeStartByte ? 1 : 0) + 1 + 1 + 1 + 1 + 1 + 1 + 3 + p.PayLoadLength + 2;
            var data = new byte[frameLength];
            int i = 0;

            if (includeStartByte)
                data[i++] = 0xFD;

            data[i++] = p.PayLoadLength;
            data[i++] = p.IncompatibilityFlags;
            data[i++] = p.CompatibilityFlags;
            data[i++] = p.PacketSequenceNumber;
            data[i++] = p.SystemId;
            data[i++] = p.ComponentId;
            // The 24-bit message id is written least significant byte first: 0x012345 becomes
            // 0x45, 0x23, 0x01.
            data[i++] = (byte)(p.MessageId & 0xFF);
            data[i++] = (byte)((p.MessageId >> 8) & 0xFF);
            data[i++] = (byte)((p.MessageId >> 16) & 0xFF);

            // If Payload is null, the payload bytes stay zero while the length byte still states
            // PayLoadLength, so the frame keeps its declared size.
            if (p.Payload != null && p.PayLoadLength > 0)
            {
                Buffer.BlockCopy(p.Payload, 0, data, i, p.PayLoadLength);
                i += p.PayLoadLength;
            }

            // Checksum bytes are copied, not recomputed, so the frame matches the packet as
            // received; editing any field above would leave them stale.
            data[i++] = p.Checksum1;
            data[i++] = p.Checksum2;

            return data;
        }

        // v1 serializers
        private static byte[] SerializePacketExactV10(MavLinkPacketV10 p, bool includeStartByte)
        {
            if (p == null)
                return null;

            // Five one-byte header fields; with the start byte and a 9-byte payload: 1 + 5 + 9 + 2
            // = 17 bytes.
            int frameLength = (includeStartByte ? 1 : 0) + 1 + 1 + 1 + 1 + 1 + p.PayLoadLength + 2;
            var data = new byte[frameLength];
            int i = 0;

            if (includeStartByte)
                data[i++] = 0xFE;

            data[i++] = p.PayLoadLength;
            data[i++] = p.PacketSequenceNumber;
            data[i++] = p.SystemId;
            data[i++] = p.ComponentId;
            // V1 carries a single-byte message id.
            data[i++] = p.MessageId;

            if (p.Payload != null && p.PayLoadLength > 0)
            {
                Buffer.BlockCopy(p.Payload, 0, data, i, p.PayLoadLength);
                i += p.PayLoadLength;
            }

            data[i++] = p.Checksum1;
            data[i++] = p.Checksum2;

            return data;
        }

    }
}
