// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): the mission protocol for the
// mission, the geofence and the rally points, each stored apart. Downloads are answered with MISSION_ITEM_INT;
// uploads are asked item by item with MISSION_REQUEST_INT and end in a MISSION_ACK. One transfer runs at a time: a
// request for another while one runs is not served, and the program's own retries fetch it afterwards.
using System;
using System.Collections.Generic;
using MavLinkNet;

namespace VehicleSim
{
    /// <summary>One stored item, in the MISSION_ITEM_INT form (position in 1e-7 degrees).</summary>
    class MissionItem
    {
        public MavFrame Frame;
        public MavCmd Command;
        public byte Autocontinue;
        public float P1, P2, P3, P4, Z;
        public int X, Y;

        public double Lat => X / 1e7;
        public double Lon => Y / 1e7;
        /// <summary>A global frame with a position other than 0,0 (which means "here").</summary>
        public bool HasPosition => Frame != MavFrame.MISSION && (X != 0 || Y != 0);

        public static MissionItem From(UasMissionItemInt i) => new MissionItem
        { Frame = i.Frame, Command = i.Command, Autocontinue = i.Autocontinue, P1 = i.Param1, P2 = i.Param2, P3 = i.Param3, P4 = i.Param4, X = i.X, Y = i.Y, Z = i.Z };

        /// <summary>The float form: degrees become 1e-7 degrees, except in the MISSION frame, whose x and y are plain values.</summary>
        public static MissionItem From(UasMissionItem i)
        {
            double scale = i.Frame == MavFrame.MISSION ? 1 : 1e7;
            return new MissionItem
            {
                Frame = i.Frame, Command = i.Command, Autocontinue = i.Autocontinue, P1 = i.Param1, P2 = i.Param2, P3 = i.Param3, P4 = i.Param4,
                X = (int)Math.Round(i.X * scale), Y = (int)Math.Round(i.Y * scale), Z = i.Z,
            };
        }
    }

    partial class Vehicle
    {
        readonly Dictionary<MavMissionType, List<MissionItem>> Missions = new Dictionary<MavMissionType, List<MissionItem>>
        {
            [MavMissionType.Mission] = new List<MissionItem>(),
            [MavMissionType.Fence] = new List<MissionItem>(),
            [MavMissionType.Rally] = new List<MissionItem>(),
        };

        /// <summary>The upload in progress: its type, the items so far, and when the next one was last asked for.</summary>
        class Upload
        {
            public MavMissionType Type;
            public MissionItem[] Items;
            public int Next, Tries;
            public DateTime AskedAt;
        }
        Upload upload;

        /// <summary>The download in progress (from a MISSION_COUNT of items until the program's MISSION_ACK) and when it was last asked.</summary>
        MavMissionType? download;
        DateTime downloadAskedAt;

        const byte MissionError = 1; // MAV_MISSION_ERROR

        void MissionAck(MavMissionType type, MavMissionResult result) =>
            Send(new UasMissionAck { TargetSystem = gcsSystem, TargetComponent = gcsComponent, MissionType = type, Type = result });

        void MissionRequestList(MavMissionType type)
        {
            if (!Missions.TryGetValue(type, out List<MissionItem> items)) { MissionAck(type, MavMissionResult.MavMissionUnsupported); return; }
            if (upload != null || download != null && download != type) return;
            Send(new UasMissionCount { TargetSystem = gcsSystem, TargetComponent = gcsComponent, MissionType = type, Count = (ushort)items.Count });
            download = items.Count > 0 ? type : (MavMissionType?)null;
            downloadAskedAt = DateTime.Now;
        }

        void MissionRequest(ushort seq, MavMissionType type)
        {
            if (!Missions.TryGetValue(type, out List<MissionItem> items)) { MissionAck(type, MavMissionResult.MavMissionUnsupported); return; }
            if (upload != null || download != null && download != type) return;
            if (seq >= items.Count) { MissionAck(type, MavMissionResult.MavMissionInvalidSequence); return; }
            downloadAskedAt = DateTime.Now;
            MissionItem i = items[seq];
            Send(new UasMissionItemInt
            {
                TargetSystem = gcsSystem, TargetComponent = gcsComponent, MissionType = type, Seq = seq,
                Frame = i.Frame, Command = i.Command, Current = (byte)(type == MavMissionType.Mission && seq == missionCurrent ? 1 : 0), Autocontinue = i.Autocontinue,
                Param1 = i.P1, Param2 = i.P2, Param3 = i.P3, Param4 = i.P4, X = i.X, Y = i.Y, Z = i.Z,
            });
        }

        /// <summary>The program's MISSION_ACK ends the download of its type.</summary>
        void MissionAckReceived(MavMissionType type)
        {
            if (download == type) download = null;
        }

        /// <summary>MISSION_COUNT starts an upload (again, when one of its type runs); a count of 0 clears the stored list at once.</summary>
        void MissionCount(ushort count, MavMissionType type)
        {
            if (!Missions.ContainsKey(type)) { MissionAck(type, MavMissionResult.MavMissionUnsupported); return; }
            if (download != null || upload != null && upload.Type != type) return;
            upload = null;
            if (count == 0)
            {
                Store(type, new MissionItem[0]);
                MissionAck(type, MavMissionResult.MavMissionAccepted);
                return;
            }
            upload = new Upload { Type = type, Items = new MissionItem[count] };
            AskNextItem();
        }

        void AskNextItem()
        {
            upload.AskedAt = DateTime.Now;
            Send(new UasMissionRequestInt { TargetSystem = gcsSystem, TargetComponent = gcsComponent, MissionType = upload.Type, Seq = (ushort)upload.Next });
        }

        void MissionItemReceived(MissionItem item, ushort seq, MavMissionType type)
        {
            if (upload == null || type != upload.Type) return;
            if (seq != upload.Next)
            {
                if (seq > upload.Next) AskNextItem(); // one was lost: ask again for the one missing
                return;
            }
            upload.Items[seq] = item;
            upload.Next++;
            upload.Tries = 0;
            if (upload.Next < upload.Items.Length) { AskNextItem(); return; }
            Store(type, upload.Items);
            upload = null;
            MissionAck(type, MavMissionResult.MavMissionAccepted);
        }

        /// <summary>
        /// A download the program no longer asks for ends after five seconds. An unanswered upload request is sent again
        /// after a second, five times, then the upload is given up.
        /// </summary>
        void PumpTransfers(DateTime now)
        {
            if (download != null && (now - downloadAskedAt).TotalSeconds > 5) download = null;
            if (upload == null || (now - upload.AskedAt).TotalSeconds < 1) return;
            if (++upload.Tries > 5)
            {
                Say(MavSeverity.WARNING, $"Mission upload ({upload.Type}) timed out at item {upload.Next} of {upload.Items.Length}");
                MissionAck(upload.Type, (MavMissionResult)MissionError);
                upload = null;
                return;
            }
            AskNextItem();
        }

        void Store(MavMissionType type, IEnumerable<MissionItem> items)
        {
            Missions[type] = new List<MissionItem>(items);
            if (type != MavMissionType.Mission) return;
            jumpsDone.Clear();
            GoToItem(0);
        }

        void MissionSetCurrent(ushort seq)
        {
            if (seq < Missions[MavMissionType.Mission].Count)
            {
                jumpsDone.Clear();
                GoToItem(seq);
            }
            else Send(BuildMissionCurrent());
        }
    }
}
