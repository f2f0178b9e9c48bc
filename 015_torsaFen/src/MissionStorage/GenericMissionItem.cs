/*
 * Abstract base for serializable mission items. It holds the bounds, the generated grid, the
 * waypoint lists, the MAVLink frame and the terrain-following tolerance that subclasses fill
 * through Update and GenerateWaypoints. It also converts waypoints back to points, checks a climb
 * between two points against fixed limits, and filters terrain-following points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Drawing.Point;
using Utilities;

namespace torsaFen.MissionStorage
{
    [Serializable()]
    public abstract class GenericMissionItem
    {
        public byte frame = (byte) MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
        /// <summary>
        /// Altitude change needed before a non-forced terrain point becomes a waypoint; at 0.1 or
        /// less, subclasses force every terrain point in.
        /// </summary>
        public double terrain_follow_alt_range_m = 12;
        protected PointLatLngAlt lastPoint_skipped = PointLatLngAlt.Zero;

        public string wpName { get; set; } = "";

        protected GenericMissionItem()
        {
        }

        public List<PointLatLngAlt> Bounds { get; set; }

        public List<Locationwp> CalibrationLocations { get; set; }
        public List<PointLatLngAlt> Grid { get; set; }

        public PointLatLngAlt Position { get; set; }

        public Locationwp Waypoint { get; set; }

        public List<Locationwp> Waypoints { get; set; }

        public int WaypointTag { get; set; }

        public abstract void Update();

        /// <summary>
        /// Falls back to the single Waypoint when Waypoints was never set.
        /// </summary>
        public List<PointLatLngAlt> ConvertGridToWaypoints()
        {
            if (Waypoints == null)
                return new List<PointLatLngAlt>() {new PointLatLngAlt(Waypoint)};

            var points = new List<PointLatLngAlt>();
            foreach (var loc in Waypoints)
            {
                points.Add(new PointLatLngAlt(loc));
            }

            return points;
        }

        /// <summary>
        /// Distance is floored at 1, and a speed of 15 is assumed. For example, 300 apart with 30
        /// of climb gives about 5.7 degrees and a climb rate of 1.5, which passes all limits.
        /// </summary>
        public static bool CheckStall(PointLatLngAlt wp1, PointLatLngAlt wp2)
        {
            var distance = (float) Math.Max(wp1.GetDistance(wp2), 1);

            var altdiff = (float) (wp2.Alt - wp1.Alt);

            var angle = (float) ((float) Math.Atan(altdiff/distance)*(180.0/Math.PI));

            float speedms = 15;
            float totalseconds = distance/speedms;

            var climbrate = (float) (altdiff/totalseconds);

            if (angle < 17f && angle > -10f && climbrate <= 4.50 && climbrate >= -3.0 && distance >= 200)
                return true;

            return false;
        }

        public abstract List<Locationwp> GenerateWaypoints();

        /// <summary>
        /// Unless forced, the point is added only when its altitude differs from the last entry by
        /// more than terrain_follow_alt_range_m and it lies at least 200 away; ret must then be
        /// non-empty.
        /// </summary>
        protected void AddTerrainWaypoint(ref List<Locationwp> ret, PointLatLngAlt plla, bool force = true)
        {
            if (force)
            {
                ret.Add(new Locationwp(plla, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                return;
            }

            if (Math.Abs(ret.Last().toLatLonAlt().Alt - plla.Alt) > terrain_follow_alt_range_m)
            {
                if (ret.Last().toLatLonAlt().GetDistance(plla) >= 200)
                {
                    ret.Add(new Locationwp(plla, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                }
            }
        }
    }
}
