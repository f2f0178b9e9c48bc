/*
 * Tracks telemetry link health from three inputs that share one lock. AutopilotPacket counts
 * received and lost packets per link from MAVLink sequence numbers and notes heartbeats, and
 * RadioStatus stores the latest RADIO_STATUS per system and component. The read-only properties
 * turn these into figures. Loss is summed over per-second buckets that close when packets arrive
 * and are kept for about five seconds. QualityPercent combines the heartbeat watchdog with the
 * lowest loss among active links, Describe builds the tooltip from all of it, and Reset clears
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MavLinkNet;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Telemetry link quality: our own packet accounting per autopilot link, the autopilot's
    /// RADIO_STATUS reports and a heartbeat watchdog.
    /// </summary>
    public class LinkQuality
    {
        /// <summary>
        /// Packet accounting over the last this many seconds
        /// </summary>
        const double WindowS = 5;

        /// <summary>
        /// No heartbeat for this many seconds: broken link
        /// </summary>
        const double HeartbeatLostS = 3.5;

        /// <summary>
        /// Per-link tallies: the counts of the open second, the last sequence number seen (-1
        /// before the first packet) and the closed seconds.
        /// </summary>
        class Counter
        {
            public int ReceivedThisSecond;
            public int LostThisSecond;
            public int LastSeq = -1;
            public DateTime LastPacket = DateTime.MinValue;
            /// <summary>
            /// Each entry's Start holds the time RollSecond closed that second; entries older than
            /// WindowS are dropped.
            /// </summary>
            public readonly Queue<(DateTime Start, int Received, int Lost)> Seconds = new Queue<(DateTime, int, int)>();
            /// <summary>
            /// Set at construction, so the first bucket closes with the first packet at least 1 s
            /// later.
            /// </summary>
            public DateTime SecondStart = DateTime.Now;
        }

        class RadioReport
        {
            public UasRadioStatus Status;
            public DateTime Time;
        }

        /// <summary>
        /// Keyed by the link object; a null link is stored under this instance.
        /// </summary>
        readonly Dictionary<object, Counter> counters = new Dictionary<object, Counter>();
        readonly Dictionary<string, RadioReport> radios = new Dictionary<string, RadioReport>();
        /// <summary>
        /// Guards every field below; each public member takes it.
        /// </summary>
        readonly object sync = new object();
        DateTime lastHeartbeat = DateTime.MinValue;
        int heartbeatsCounted;
        DateTime heartbeatCountStart = DateTime.Now;
        /// <summary>
        /// Smoothed rate, advanced only when HeartbeatRate is read.
        /// </summary>
        double heartbeatRate;

        /// <summary>
        /// Packet accounting of one autopilot link (each link has its own packet sequence,
        /// so it is counted apart)
        /// </summary>
        public void AutopilotPacket(object link, MavLinkPacketBase packet)
        {
            lock (sync)
            {
                if (!counters.TryGetValue(link ?? this, out Counter c))
                {
                    c = new Counter();
                    counters[link ?? this] = c;
                }
                var seq = packet.PacketSequenceNumber;
                if (c.LastSeq >= 0)
                {
                    // The 8-bit sequence wraps at 256: a last value of 250 and a new value of 3
                    // give (3-250-1+256)%256 = 8 lost packets.
                    var gap = (seq - c.LastSeq - 1 + 256) % 256;
                    // A repeated number gives gap 255 and so adds nothing.
                    if (gap < 128) // ignore sequence resets and out-of-order packets
                    {
                        c.LostThisSecond += gap;
                    }
                }
                // The new sequence is kept even when the gap was ignored, so counting resumes from
                // it.
                c.LastSeq = seq;
                c.ReceivedThisSecond++;
                c.LastPacket = DateTime.Now;
                // Buckets only roll here, so a link that stops sending keeps its open second until
                // LossPercent skips it after WindowS.
                RollSecond(c);
                if (packet.Message is UasHeartbeat)
                {
                    lastHeartbeat = DateTime.Now;
                    heartbeatsCounted++;
                }
            }
        }

        /// <summary>
        /// Autopilot RADIO_STATUS message of one component
        /// </summary>
        public void RadioStatus(byte systemId, byte componentId, UasRadioStatus status)
        {
            lock (sync)
            {
                // The key "systemId/componentId" keeps only the newest report per component.
                radios[systemId + "/" + componentId] = new RadioReport { Status = status, Time = DateTime.Now };
            }
        }

        private void RollSecond(Counter c)
        {
            var now = DateTime.Now;
            if ((now - c.SecondStart).TotalSeconds < 1)
            {
                return;
            }
            // The closed second is queued with the current time, then buckets older than WindowS
            // are dropped, leaving about five closed seconds plus the open one.
            c.Seconds.Enqueue((now, c.ReceivedThisSecond, c.LostThisSecond));
            c.ReceivedThisSecond = 0;
            c.LostThisSecond = 0;
            c.SecondStart = now;
            while (c.Seconds.Count > 0 && (now - c.Seconds.Peek().Start).TotalSeconds > WindowS)
            {
                c.Seconds.Dequeue();
            }
        }

        /// <summary>
        /// Seconds since the last heartbeat (infinity when never)
        /// </summary>
        public double HeartbeatAgeS
        {
            get
            {
                lock (sync)
                {
                    // Infinity before any heartbeat makes every age comparison treat the link as
                    // lost.
                    return lastHeartbeat == DateTime.MinValue ? double.PositiveInfinity : (DateTime.Now - lastHeartbeat).TotalSeconds;
                }
            }
        }

        /// <summary>
        /// heartbeat packets per second (measured)
        /// </summary>
        public double HeartbeatRate
        {
            get
            {
                lock (sync)
                {
                    var elapsed = (DateTime.Now - heartbeatCountStart).TotalSeconds;
                    if (elapsed >= 1)
                    {
                        // Reading advances the average: with the rate at 1.0 and 2 heartbeats over
                        // 2 s it stays 1.0; with none over 1 s it drops to 0.7.
                        heartbeatRate = 0.7 * heartbeatRate + 0.3 * (heartbeatsCounted / elapsed);
                        heartbeatsCounted = 0;
                        heartbeatCountStart = DateTime.Now;
                    }
                    return heartbeatRate;
                }
            }
        }

        /// <summary>
        /// Packet loss [%] over the last 5 s, best link (lowest loss) of the autopilot links,
        /// NaN when no data
        /// </summary>
        public double LossPercent
        {
            get
            {
                lock (sync)
                {
                    var best = double.NaN;
                    foreach (Counter c in counters.Values)
                    {
                        // With every link skipped, the result stays NaN.
                        if ((DateTime.Now - c.LastPacket).TotalSeconds > WindowS)
                        {
                            continue; // the link is gone/cold, not a loss value
                        }
                        var loss = LinkLoss(c);
                        if (!double.IsNaN(loss) && (double.IsNaN(best) || loss < best))
                        {
                            best = loss;
                        }
                    }
                    return best;
                }
            }
        }

        private static double LinkLoss(Counter c)
        {
            // The open second is included, so loss shows before a bucket closes; 95 received and 5
            // lost give 5 %.
            var received = c.ReceivedThisSecond + c.Seconds.Sum(s => s.Received);
            var lost = c.LostThisSecond + c.Seconds.Sum(s => s.Lost);
            if (received + lost == 0)
            {
                return double.NaN;
            }
            return 100.0 * lost / (received + lost);
        }

        /// <summary>
        /// Link quality [%]: 0 with a broken link or no packet loss data, else 100 minus the loss
        /// </summary>
        public int QualityPercent
        {
            get
            {
                // The watchdog overrides the loss data: after 3.5 s without a heartbeat the
                // quality is 0 whatever the loss.
                if (HeartbeatAgeS > HeartbeatLostS)
                {
                    return 0;
                }
                var loss = LossPercent;
                if (double.IsNaN(loss))
                {
                    return 0;
                }
                // A loss of 2.4 % gives 97.6, rounded to 98.
                return (int)Math.Round(Math.Max(0.0, 100.0 - loss));
            }
        }

        /// <summary>
        /// Tooltip text: heartbeat rate, packet loss per autopilot link and the latest
        /// RADIO_STATUS reports.
        /// </summary>
        public string Describe()
        {
            var sb = new StringBuilder();
            var loss = LossPercent;
            var age = HeartbeatAgeS;
            sb.AppendLine(double.IsNaN(loss) ? "Lost packets: no data" : $"Lost packets: {loss:0} % (last 5 s)");
            sb.AppendLine(double.IsInfinity(age) ? "Heartbeat: none yet" : $"Heartbeat: {HeartbeatRate:0.0} Hz, last {age:0.0} s ago");
            lock (sync)
            {
                // Per-link lines appear only when more than one link has been counted, and only
                // for links with a packet within WindowS.
                if (counters.Count > 1)
                {
                    foreach (Counter c in counters.Values.Where(c => (DateTime.Now - c.LastPacket).TotalSeconds <= WindowS))
                    {
                        var linkLoss = LinkLoss(c);
                        sb.AppendLine(double.IsNaN(linkLoss) ? "  link: no data" : $"  link: {linkLoss:0} % lost");
                    }
                }
                // Sorted as strings, so "1/10" comes before "1/2"; reports older than 10 s are
                // left out.
                foreach (System.Collections.Generic.KeyValuePair<string, RadioReport> radio in radios.OrderBy(r => r.Key))
                {
                    UasRadioStatus s = radio.Value.Status;
                    if ((DateTime.Now - radio.Value.Time).TotalSeconds > 10)
                    {
                        continue;
                    }
                    sb.AppendLine($"Radio {radio.Key}: RSSI {s.Rssi} / remote {s.Remrssi}, noise {s.Noise} / remote {s.Remnoise}, " +
                        $"TX buffer {s.Txbuf} %, RX errors {s.Rxerrors}, fixed {s.Fixed}");
                }
            }
            // TrimEnd drops the final line break.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// After this, HeartbeatAgeS is infinity and QualityPercent is 0 until heartbeats arrive
        /// again.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                counters.Clear();
                radios.Clear();
                lastHeartbeat = DateTime.MinValue;
                heartbeatsCounted = 0;
                heartbeatRate = 0;
                heartbeatCountStart = DateTime.Now;
            }
        }
    }
}
