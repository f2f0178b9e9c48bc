/*
 * Keeps one component's events in sequence order, handing each in-order event to HandleEvent and
 * dropping older ones and repeats. Gaps, losses and vehicle reboots are repaired by requesting the
 * next missing number through Send. Event, CurrentSequence and Error share the latest sequence
 * under one lock, and their callbacks run after the lock is released or on the thread pool. A
 * one-shot timer sends the request again every 100 ms until the awaited event arrives.
 */
using MavLinkNet;
using System;
using System.Threading;

namespace torsaFen.IxvaRex.Events;

/// <summary>
/// Keeps track of the event stream of a component, in order, and without duplicates, and asks again when events are lost.
/// </summary>
public class EventReceiver
{
    private readonly byte systemId;
    private readonly byte componentId;
    /// <summary>How long to wait for a requested event before asking again</summary>
    private const ushort retryIntervalMs = 100;

    public Action<UasEvent> HandleEvent;
    public Action<int> EventsLost;
    public Action VehicleRebooted;
    public Action<UasRequestEvent> Send;

    private ushort latestSequence;
    private bool hasSequence;
    private uint lastTimestampMs;
    private bool hasCurrentSequence;
    private ushort latestCurrentSequence;
    private readonly Timer retryTimer;
    private readonly object sync = new();

    public EventReceiver(byte systemId, byte componentId)
    {
        this.systemId = systemId;
        this.componentId = componentId;
        // Created with no due time, so it stays idle until requestEvent arms it.
        retryTimer = new Timer(_ => { lock (sync) { requestEvent((ushort)(latestSequence + 1)); } });
    }

    public void Event(UasEvent msg)
    {
        UasEvent handle = null;
        lock (sync)
        {
            checkTimestampReset(msg.EventTimeBootMs);
            if (!hasSequence)
            {
                hasSequence = true;
                // Seeding one below makes the first event seen count as the expected one.
                latestSequence = (ushort)(msg.Sequence - 1);
            }
            // An event ahead of the expected one is dropped and only the missing number is
            // requested; the later ones are fetched one at a time after it arrives.
            switch (compare((ushort)(latestSequence + 1), msg.Sequence)) {
                case Compare.Older:
                    return;
                case Compare.Newer:
                    requestEvent((ushort)(latestSequence + 1));
                    return;
            }
            latestSequence = msg.Sequence;
            lastTimestampMs = msg.EventTimeBootMs;
            retryTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // While the announced current sequence is still ahead, the next event is requested at
            // once.
            if (hasCurrentSequence && compare(latestSequence, latestCurrentSequence) == Compare.Newer)
            {
                requestEvent((ushort)(latestSequence + 1));
            }
            handle = msg;
        }
        HandleEvent?.Invoke(handle);
    }

    public void CurrentSequence(UasCurrentEventSequence msg)
    {
        bool reboot = false;
        lock (sync)
        {
            if ((msg.Flags & UasCurrentEventSequence.EventFlags.Reset) != 0)
            {
                // A reset counts as a reboot only if a sequence was already being tracked.
                reboot = hasSequence;
                hasSequence = false;
            }
            if (!hasSequence)
            {
                hasSequence = true;
                latestSequence = msg.Sequence;
            }
            if (compare(latestSequence, msg.Sequence) == Compare.Newer)
            {
                requestEvent((ushort)(latestSequence + 1));
            }
            hasCurrentSequence = true;
            latestCurrentSequence = msg.Sequence;
        }
        if (reboot)
        {
            VehicleRebooted?.Invoke();
        }
    }

    public void Error(UasResponseEventError msg)
    {
        int lost;
        lock (sync)
        {
            if (compare((ushort)(latestSequence + 1), msg.Sequence) != Compare.Equal)
            {
                return;
            }
            // Example: latest 10 and oldest available 15 give 4 lost (11 to 14), and the request
            // moves on to 15.
            lost = (ushort)(msg.SequenceOldestAvailable - latestSequence - 1);
            latestSequence = (ushort)(msg.SequenceOldestAvailable - 1);
            requestEvent((ushort)(latestSequence + 1));
        }
        EventsLost?.Invoke(lost);
    }

    /// <summary>Sequence numbers compare with a half range, so "older" is a number above it</summary>
    private static Compare compare(ushort expected, ushort incoming)
    {
        if (expected == incoming)
        {
            return Compare.Equal;
        }
        // Example: expected 65535 and incoming 2 give (ushort)(2 - 65535) = 3, so 2 counts as
        // newer across the wrap.
        return (ushort)(incoming - expected) <= ushort.MaxValue / 2 ? Compare.Newer : Compare.Older;
    }

    private void requestEvent(ushort sequence)
    {
        Send?.Invoke(new UasRequestEvent { TargetSystem = systemId, TargetComponent = componentId, FirstSequence = sequence, LastSequence = sequence });
        retryTimer.Change(retryIntervalMs, Timeout.Infinite);
    }

    private void checkTimestampReset(uint timestampMs)
    {
        if (lastTimestampMs == 0)
        {
            lastTimestampMs = timestampMs;
        }
        // A timestamp more than 10 s behind the last one means a reboot, unless the last one is
        // within 60 s of the 32-bit limit, where a wrap is expected. The callback is queued
        // because the lock is held.
        if (timestampMs + 10000UL < lastTimestampMs && lastTimestampMs < 0xFFFFFFFF - 60000)
        {
            hasSequence = false;
            hasCurrentSequence = false;
            lastTimestampMs = timestampMs;
            ThreadPool.QueueUserWorkItem(_ => VehicleRebooted?.Invoke());
        }
    }

    public void Stop() => retryTimer.Change(Timeout.Infinite, Timeout.Infinite);

    private enum Compare { Older, Equal, Newer }
}
