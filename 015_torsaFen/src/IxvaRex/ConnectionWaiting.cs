/*
 * Polls every PollMs until the vehicle heartbeat flag is set or the wait is cancelled. Each round
 * it builds one status text from all open transports and adds it to the reporter list and the log
 * only when it differs from the last one. For a UDP target that has sent nothing, a background
 * ping is started. The result is cached per address in a dictionary that the poll thread and the
 * ping tasks share under a lock, and later rounds append it to the status text.
 */
using torsaFen.Forms.Dialogs;
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using static torsaFen.Forms.Dialogs.ConnectionProgressReporterDialog;

namespace torsaFen.IxvaRex
{
    /* Waiting for the UAV after the transports are opened: the status line names what MAVLink packets
     * did (not) arrive, and an address left without MAVLink gets a ping - a coordinator that answers
     * proves the network, a switched-off one or a wrong address does not. */
    public class ConnectionWaiting
    {
        private const int PollMs = 200;

        private const double UnreachableRecentSeconds = 3; //UDP "not reachable" older than this is forgotten
        private const double FirstPingAfterSeconds = 5; //a network problem is not concluded before this, everything may still come up
        private const int FirstPingAfterUnreachableReports = 3; //or earlier, once the console itself refuses the datagrams three times
        private const double PingEverySeconds = 10;
        private const int PingTimeoutMs = 2000;

        /*  A UAV that is switched on sends HEARTBEAT at 1 Hz: 3 x that. */
        private const double HeartbeatPeriodSeconds = 3;

        private readonly MAVConnection mav;
        /// <summary>
        /// Null at start, so the first description is always reported; it is kept across calls on
        /// the same instance.
        /// </summary>
        private string lastState;
        /// <summary>
        /// One entry per target address; ping tasks write to it from other threads, so every access
        /// locks it.
        /// </summary>
        private readonly Dictionary<IPAddress, PingState> pings = new Dictionary<IPAddress, PingState>();
        /// <summary>
        /// The moment MAVLink was first seen on any transport; DateTime.MinValue means not yet. It
        /// is never reset, so all transports share one grace period.
        /// </summary>
        private DateTime firstMavlink = DateTime.MinValue;

        public ConnectionWaiting(MAVConnection mav)
        {
            this.mav = mav;
        }

        /*  True once the UAV's heartbeat is in. Until then the status shows why nothing has arrived yet. */
        public bool WaitForVehicle(ConnectionProgressReporterDialog reporter, CancellationToken cancel)
        {
            DateTime start = DateTime.Now;
            while (true)
            {
                double waited = (DateTime.Now - start).TotalSeconds;
                // Cancellation is checked before the heartbeat, so when both hold in the same
                // round the result is false.
                if (cancel.IsCancellationRequested)
                {
                    MainView.log.Info(string.Format("Connect: cancelled while waiting for the UAV, after {0:0} s", waited));
                    return false;
                }
                if (mav.VehicleHeartbeatReceived)
                {
                    reporter.UpdateStatusList(string.Format("UAV heartbeat received after {0:0} s", waited), ProgressStatus.OK);
                    MainView.log.Info(string.Format("Connect: UAV heartbeat received after {0:0.0} s", waited));
                    return true;
                }
                // The elapsed-time line is refreshed every round, while the list entry changes
                // only with the state text.
                reporter.UpdateStatus(string.Format("Waiting for the UAV... {0:0} s", waited));
                string state = describe(waited);
                if (state != lastState)
                {
                    reporter.UpdateStatusList(state, ProgressStatus.PENDING);
                    MainView.log.Info(string.Format("Connect: {0} (after {1:0} s)", state, waited));
                    lastState = state;
                }
                // Blocks the calling thread, so cancellation and heartbeat are noticed up to one
                // poll period late.
                Thread.Sleep(PollMs);
            }
        }

        private string describe(double waited)
        {
            // One part per transport, joined by "; ", for example "no answer from <target> - <ping
            // result>; no data on <port>".
            List<string> states = new List<string>();
            //connected says nothing: a UDP transport is "connected" as soon as the socket is bound to the target address
            foreach (MavLinkGenericTransport transport in mav.Transports)
            {
                if (transport is MavLinkUdpTransport udp)
                    states.Add(describeUdp(udp, waited));
                else if (transport is MavLinkSerialPortTransport serial)
                    states.Add(describeSerial(serial));
                else
                    states.Add("reading");
            }
            return states.Count > 0 ? string.Join("; ", states) : "no transport open";
        }

        //MAVLink arrives, only not as the profiled UAV
        private string noAutopilotHeartbeat(string from)
        {
            // Set by the first transport that reports MAVLink packets.
            if (firstMavlink == DateTime.MinValue)
                firstMavlink = DateTime.Now;

            // Example: if the first MAVLink arrives at 4 s into the wait, the mild text shows
            // until 7 s, and the no-heartbeat text after that.
            if ((DateTime.Now - firstMavlink).TotalSeconds < HeartbeatPeriodSeconds)
                return "MAVLink comes " + from + ", waiting for the autopilot's heartbeat";
            return "MAVLink comes " + from + ", but no heartbeat of the UAV's autopilot (torsaFen takes MAV_TYPE 21, VTOL tiltrotor, only)";
        }

        private string describeUdp(MavLinkUdpTransport udp, double waited)
        {
            string target = string.Format("{0}:{1}", udp.TargetIpAddress, udp.UdpTargetPort);
            // The checks go from most to least progress: MAVLink packets, then raw bytes without
            // MAVLink, then silence.
            if (udp.MavlinkPacketsReceivedTotal > 0)
                return noAutopilotHeartbeat("from " + target);
            if (udp.BytesReceivedTotal > 0)
                return "data comes from " + target + ", but no MAVLink (AES key?)";

            // An unreachable report shows only while it is under UnreachableRecentSeconds (3 s)
            // old; after that the text falls back to "no answer".
            string reason = (DateTime.Now - udp.LastUnreachableTime).TotalSeconds < UnreachableRecentSeconds
                ? target + " not reachable: " + udp.LastUnreachableReason
                : "no answer from " + target;

            // Example: three unreachable reports at 1.5 s start the ping then; without them, it
            // starts once 5 s have passed.
            if (waited >= FirstPingAfterSeconds || udp.UnreachableReports >= FirstPingAfterUnreachableReports)
                pingIfDue(udp.TargetIpAddress, udp.UdpTargetPort);

            // Null until a ping has finished; while a repeat ping runs, the previous result stays
            // shown.
            string pingState = pingResult(udp.TargetIpAddress);
            return pingState != null ? reason + " - " + pingState : reason;
        }

        private string describeSerial(MavLinkSerialPortTransport serial)
        {
            // Same order as for UDP, minus the ping, which has no meaning for a serial port.
            if (serial.MavlinkPacketsReceivedTotal > 0)
                return noAutopilotHeartbeat("on " + serial.SerialPortName);
            if (serial.BytesReceivedTotal > 0)
                return string.Format("data on {0} at {1} baud, but no MAVLink (baud rate?)", serial.SerialPortName, serial.BaudRate);
            return "no data on " + serial.SerialPortName;
        }

        private void pingIfDue(IPAddress address, int port)
        {
            PingState ping;
            // Reservation and the due check happen in one locked step, so two polls cannot start
            // two pings to the same address. A new entry starts with Started at MinValue, so it is
            // due at once.
            lock (pings)
            {
                if (!pings.TryGetValue(address, out ping))
                    pings[address] = ping = new PingState();
                // Example: a ping started at 5 s is not repeated before 15 s, and never while the
                // last one is still running.
                if (ping.Running || (DateTime.Now - ping.Started).TotalSeconds < PingEverySeconds)
                    return;
                ping.Running = true;
                ping.Started = DateTime.Now;
            }
            //never on the main thread, a dead ping may wait PingTimeoutMs
            Task.Run(() =>
            {
                string result;
                try
                {
                    using (Ping pinger = new Ping())
                    {
                        // Synchronous send on the task's thread; it returns within PingTimeoutMs
                        // (2 s) with a status instead of throwing on timeout.
                        PingReply reply = pinger.Send(address, PingTimeoutMs);
                        switch (reply.Status)
                        {
                            case IPStatus.Success:
                                result = string.Format("{0} answers ping ({1} ms): the address lives, but nothing comes back on port {2}", address, reply.RoundtripTime, port);
                                break;
                            case IPStatus.TimedOut:
                                result = string.Format("{0} does not answer ping (switched off, wrong address, or ping blocked on the way)", address);
                                break;
                            case IPStatus.DestinationNetworkUnreachable:
                            case IPStatus.DestinationHostUnreachable:
                                result = string.Format("no route to {0} (network adapter, cable)", address);
                                break;
                            default:
                                result = string.Format("ping {0}: {1}", address, reply.Status);
                                break;
                        }
                    }
                }
                catch (PingException pingException)
                {
                    // Uses the inner exception's message when there is one, since it usually names
                    // the underlying cause.
                    result = string.Format("ping {0} not possible: {1}", address, (pingException.InnerException ?? pingException).Message);
                }
                catch (Exception exception)
                {
                    result = string.Format("ping {0} not possible: {1}", address, exception.Message);
                }
                // Clearing Running under the lock lets the next due check see the finished ping;
                // the next ping counts from the earlier Started time.
                lock (pings)
                {
                    ping.Result = result;
                    ping.Running = false;
                }
            });
        }

        private string pingResult(IPAddress address)
        {
            lock (pings)
            {
                return pings.TryGetValue(address, out PingState ping) ? ping.Result : null;
            }
        }

        /// <summary>
        /// Mutable per-address record; its fields are read and written only while the pings
        /// dictionary is locked.
        /// </summary>
        private class PingState
        {
            public bool Running;
            public string Result;
            public DateTime Started = DateTime.MinValue;
        }
    }
}
