// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): the events it raises. Each EVENT
// has the next sequence number; CURRENT_EVENT_SEQUENCE tells the latest (with the reset flag once after a start);
// REQUEST_EVENT is answered from the last 64 events, or with RESPONSE_EVENT_ERROR for those no longer kept.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        const int EventsKept = 64;
        readonly List<UasEvent> events = new List<UasEvent>();
        ushort eventSequence;
        bool eventReset;

        void ResetEvents()
        {
            events.Clear();
            eventSequence = 0;
            eventReset = true;
        }

        /// <summary>
        /// Raises the event <paramref name="name"/> at a MAVLink log level (2 critical, 4 warning, 6 info). Its id is the
        /// FNV-1a hash of the name in the low 24 bits, in the autopilot's namespace (1) above them.
        /// </summary>
        void Event(string name, byte level)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.ASCII.GetBytes(name)) hash = (hash ^ b) * 16777619;
            var e = new UasEvent
            {
                Id = 1u << 24 | hash & 0xFFFFFF, EventTimeBootMs = BootMs, Sequence = ++eventSequence,
                DestinationComponent = 190, DestinationSystem = 0, LogLevels = (byte)(level << 4 | level),
            };
            events.Add(e);
            if (events.Count > EventsKept) events.RemoveAt(0);
            Send(e);
        }

        UasCurrentEventSequence BuildEventSequence()
        {
            var message = new UasCurrentEventSequence { Sequence = eventSequence, Flags = eventReset ? UasCurrentEventSequence.EventFlags.Reset : 0 };
            eventReset = false;
            return message;
        }

        void RequestEvents(ushort first, ushort last)
        {
            for (ushort sequence = first; ; sequence++)
            {
                UasEvent kept = events.FirstOrDefault(e => e.Sequence == sequence);
                if (kept != null) Send(kept);
                else
                {
                    Send(new UasResponseEventError
                    {
                        TargetSystem = gcsSystem, TargetComponent = gcsComponent, Sequence = sequence,
                        SequenceOldestAvailable = events.Count > 0 ? events[0].Sequence : (ushort)(eventSequence + 1), Reason = 0, // MAV_EVENT_ERROR_REASON_UNAVAILABLE
                    });
                    return;
                }
                if (sequence == last) return;
            }
        }
    }
}
