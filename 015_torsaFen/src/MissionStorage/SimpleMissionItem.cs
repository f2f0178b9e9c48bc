/*
 * A mission item that only holds a position: Update does nothing and GenerateWaypoints returns
 * null without setting Waypoints, so ConvertGridToWaypoints falls back to the single Waypoint.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace torsaFen.MissionStorage
{
    [Serializable()]
    public class SimpleMissionItem : GenericMissionItem
    {
        public SimpleMissionItem()
        {
        }

        public SimpleMissionItem(PointLatLngAlt p)
        {
            Position = p;
        }

        public override void Update(){}

        public override List<Locationwp> GenerateWaypoints()
        {
            return null;
        }
    }
}
