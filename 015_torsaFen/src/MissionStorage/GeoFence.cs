using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    [Serializable]
    public class GeoFence : IDisposable
    {
        /// <summary>
        /// These sentinels mark an unset bound. HasAltitudeBand compares against them, and
        /// AltitudeBandAmslAt falls back to them when terrain is unknown.
        /// </summary>
        public static int DEFAULT_ALT_LOWER_BOUND_M = -10000;
        public static int DEFAULT_ALT_UPPER_BOUND_M = 100000;
        public Locationwp Waypoint { get; set; }
        public List<PointLatLngAlt> Bounds { get; set; }
        public int alt_lower_bound_m = DEFAULT_ALT_LOWER_BOUND_M;
        public int alt_upper_bound_m = DEFAULT_ALT_UPPER_BOUND_M;
        public bool alt_lower_above_ground = false;
        public bool alt_upper_above_ground = false;
        public string Name { get; set; }
        public bool active = true;

        public GeoFence()
        {
            Bounds = new List<PointLatLngAlt>();
        }

        public GeoFence(Locationwp wp, double radius_m, bool exclusion, string name = "", int lower_bound_m = 0, int upper_bound_m = 0)
        {
            Bounds = new List<PointLatLngAlt>();

            if (exclusion)
            {
                // The fence kind lives in the waypoint id, and every check dispatches on it.
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
            }
            else
            {
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION;
            }
            // The radius in meters is stored in p1 because the check methods read it from there.
            wp.p1 = (float)radius_m; 

            Waypoint = wp;
            Name = name;
            alt_lower_bound_m = lower_bound_m;
            alt_upper_bound_m = upper_bound_m;

            // default/invalid values would result in empty range, clear it
            if (alt_upper_bound_m == alt_lower_bound_m)
            {
                alt_lower_bound_m = DEFAULT_ALT_LOWER_BOUND_M;
                alt_upper_bound_m = DEFAULT_ALT_UPPER_BOUND_M;
            }
        }

        public GeoFence(Locationwp wp)
        {
            Bounds = new List<PointLatLngAlt>();

            Waypoint = wp;

            // A tag whose text is one character or shorter is not used as the name.
            if (wp.Tag != null && wp.Tag.ToString().Length > 1)
            {
                Name = wp.Tag.ToString();
            }
        }

        /// <summary>
        /// Corners are added in order around the square, so consecutive Bounds entries form its
        /// edges. Each side is twice the offset, so the default of 100 gives sides of 200.
        /// </summary>
        public GeoFence(PointLatLngAlt p, int offset = 100)
        { // creates a square with sides of twice the offset centered at p
            Bounds = new List<PointLatLngAlt>();
            Bounds.Add(p.gps_offset(-offset, -offset));
            Bounds.Add(p.gps_offset(-offset, offset));
            Bounds.Add(p.gps_offset(offset, offset));
            Bounds.Add(p.gps_offset(offset, -offset));
        }

        private List<Tuple<GMap.NET.PointLatLng, GMap.NET.PointLatLng>> getPolygonEdges()
        {
            List<Tuple<GMap.NET.PointLatLng, GMap.NET.PointLatLng>> segments = new List<Tuple<GMap.NET.PointLatLng, GMap.NET.PointLatLng>> { };

            // Circle fences get no edges, so IsVectorCrossPolygon reports no crossing for them.
            if (Waypoint.id != (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION
                && Waypoint.id != (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION) 
            {
                // this function is only intended for polygon fences
                return segments;
            }

            for (int i = 0; i < Bounds.Count; i++)
            {
                if (i > 0)
                {
                    // Each edge joins consecutive vertices, starting from index 1.
                    var segment = new Tuple<GMap.NET.PointLatLng, GMap.NET.PointLatLng>(Bounds[i - 1], Bounds[i]);
                    segments.Add(segment);
                }
            }

            // Add final segment of polygon back to the first point
            var finalSegment = new Tuple<GMap.NET.PointLatLng, GMap.NET.PointLatLng>(Bounds[Bounds.Count-1], Bounds[0]);
            segments.Add(finalSegment);

            return segments;
        }

        // True when the fence is restrictive (violation = penetration).
        public bool IsExclusionZone
        {
            get
            {
                return Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION
                    || Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
            }
        }

        // The band is enforced when at least one bound was set away from the
        // "always enforced" sentinels.
        public bool HasAltitudeBand
        {
            // Either bound moved off its sentinel is enough to count as a band.
            get { return alt_lower_bound_m != DEFAULT_ALT_LOWER_BOUND_M || (alt_upper_bound_m != DEFAULT_ALT_UPPER_BOUND_M); }
        }

        // Effective AMSL altitude band at (lat, lng). Without the above-ground
        // flags the bounds are just numbers; with them they are relative to the
        // terrain at that spot, so the band has to be re-resolved per point.
        public void AltitudeBandAmslAt(double lat, double lng, out double lowerAmsl, out double upperAmsl)
        {
            lowerAmsl = alt_lower_bound_m;
            upperAmsl = alt_upper_bound_m;

            // With neither above-ground flag set, the band is the stored bounds as they are, and
            // no terrain lookup is made.
            if (!alt_lower_above_ground && !alt_upper_above_ground)
            {
                return;
            }

            torsaFen.SeldaTra.TerrainHeight terrain = torsaFen.SeldaTra.Terrain.At(lat, lng);

            if (alt_lower_above_ground)
            {
                // No terrain = no floor: leave it always enforced rather than guess
                lowerAmsl = terrain.IsKnown ? terrain.Amsl + alt_lower_bound_m : DEFAULT_ALT_LOWER_BOUND_M;
            }
            if (alt_upper_above_ground)
            {
                // An above-ground ceiling with no known terrain falls back to the sentinel, so the
                // point is still treated as inside the band.
                upperAmsl = terrain.IsKnown ? terrain.Amsl + alt_upper_bound_m : DEFAULT_ALT_UPPER_BOUND_M;
            }
        }

        // True when this fence is enforced at the point's own altitude
        public bool AppliesAtAltitudeAmsl(PointLatLngAlt point)
        {
            double lower;
            double upper;
            AltitudeBandAmslAt(point.Lat, point.Lng, out lower, out upper);

            // Both bounds are inclusive: a point exactly at the floor or ceiling is inside the
            // band.
            return point.Alt >= lower && point.Alt <= upper;
        }

        // True when the leg overlaps the band, so a segment flying over or under
        // the fence entirely is not reported as a breach
        public bool AppliesToSegmentAmsl(PointLatLngAlt from, PointLatLngAlt to)
        {
            double fromLower;
            double fromUpper;
            AltitudeBandAmslAt(from.Lat, from.Lng, out fromLower, out fromUpper);

            double toLower;
            double toUpper;
            AltitudeBandAmslAt(to.Lat, to.Lng, out toLower, out toUpper);

            // The leg is treated as spanning every altitude between its endpoints, whichever end
            // is higher.
            double segmentLower = Math.Min(from.Alt, to.Alt);
            double segmentUpper = Math.Max(from.Alt, to.Alt);

            // Taking the lowest floor and highest ceiling of the two endpoints widens the band
            // over uneven terrain, so a leg is more likely to count than to be skipped.
            double bandLower = Math.Min(fromLower, toLower);
            double bandUpper = Math.Max(fromUpper, toUpper);

            // Closed-interval overlap test: a leg from 50 m to 80 m against a band of 100 m to 200
            // m gives 80 >= 100, which is false, so the fence is ignored for that leg.
            return segmentUpper >= bandLower && segmentLower <= bandUpper;
        }

        // Same decision as CheckGeofenceViolation, except that for exclusion
        // fences a segment that crosses the fence between its endpoints also counts.
        public bool CheckGeofenceViolationVector(PointLatLngAlt fromPoint, PointLatLngAlt targetPoint)
        {
            // An inactive fence never reports a violation.
            if (!active)
            {
                return false;
            }

            // Endpoint containment is checked first for every fence kind, and the crossing tests
            // below run only for exclusion fences.
            if (CheckGeofenceViolation(targetPoint))
            {
                return true;
            }

            switch (Waypoint.id)
            {
                case (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION:
                    {
                        if (IsVectorCrossPolygon(fromPoint, targetPoint))
                        {
                            return true;
                        }
                        break;
                    }
                case (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION:
                    {
                        if (IsVectorCrossCircle(fromPoint, targetPoint))
                        {
                            return true;
                        }
                        break;
                    }
            }

            return false;
        }

        public bool CheckGeofenceViolation(PointLatLngAlt point)
        {
            if (!active)
            {
                return false;
            }

            switch (Waypoint.id)
            {
                case (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION:
                    {
                        if (IsPointInPolygon(point))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                case (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION:
                    {
                        if (IsPointInPolygon(point))
                        {
                            return true;
                        }
                        break;
                    }
                case (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION:
                    {
                        if (IsPointInCircle(point, Waypoint.p1))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                case (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION:
                    {
                        if (IsPointInCircle(point, Waypoint.p1))
                        {
                            return true;
                        }
                        break;
                    }
                // A waypoint id that is not one of the four fence commands always counts as a
                // violation.
                default:
                    return true;
            }
            return false;
        }
        // Does the segment from fromPoint to targetPoint cross the circle's diameter
        // that runs through the center perpendicular to the direction of travel?
        // The circle center is the Waypoint and its radius is in p1.
        private bool IsVectorCrossCircle(PointLatLngAlt fromPoint, PointLatLngAlt targetPoint)
        {
            PointLatLngAlt circleCenter = Waypoint.toLatLonAlt();

            // Key idea: take the bearing from fromPoint to targetPoint and turn it by 90 degrees.
            // Along that bearing we build a line segment through the circle center whose
            // half-length is the circle radius.
            // We then check if that line intersects the line segment between fromPoint and targetPoint.
            // If it does then we have returned an intersection.

            double bearing = (fromPoint.GetBearing(targetPoint) + 90);
            // The radius is read from p1, where the circle constructor stores it in meters.
            float radius = Waypoint.p1;
            PointLatLngAlt NWPoint = circleCenter.newpos(bearing, radius);
            // Adding 180 degrees reaches the opposite end of the same diameter, so the two points
            // are one diameter apart and centered on the circle.
            PointLatLngAlt SEPoint = circleCenter.newpos(bearing + 180, radius);

            // Check if the vector going from fromPoint to target will cross the geofence
            PointLatLngAlt intersectionPt = PointLatLngAlt.FindLineIntersection(fromPoint, targetPoint, NWPoint, SEPoint);
            // Any intersection found, at any point along the leg, counts as a crossing.
            if (intersectionPt != null)
            {
                return true;
            }
            return false;
        }
        private bool IsVectorCrossPolygon(PointLatLngAlt fromPoint, PointLatLngAlt targetPoint)
        {
            var edges = getPolygonEdges();

            // Loop through every pair of polygon vertices to check if the segment intersects.
            foreach (var edge in edges)
            {
                // These casts turn the edge points back into PointLatLngAlt so they can be passed
                // to FindLineIntersection.
                var vertexA = (PointLatLngAlt)edge.Item1;
                var vertexB = (PointLatLngAlt)edge.Item2;

                // Check for intersection between the two segments
                PointLatLngAlt intersectionPt = PointLatLngAlt.FindLineIntersection(fromPoint, targetPoint, vertexA, vertexB);
                if (intersectionPt != null)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsPointInPolygon(PointLatLngAlt testPoint)
        {
            bool isInPolygon = false;

            // Then we have to iterate through each side of the polygon
            int i, j = Bounds.Count() - 1;

            for (i = 0; i < Bounds.Count(); i++)
            {
                //Here we are looping for every side of the polygon
                if ((Bounds[i].Lng < testPoint.Lng && Bounds[j].Lng >= testPoint.Lng)
                       || (Bounds[j].Lng < testPoint.Lng && Bounds[i].Lng >= testPoint.Lng))
                {
                    // Ray casting: this is the latitude where edge i-j crosses the test longitude,
                    // and each crossing below the point flips inside/outside. The division cannot
                    // hit zero because the enclosing test needs one vertex strictly below the test
                    // longitude and the other at or above it.
                    if (Bounds[i].Lat
                           + (testPoint.Lng - Bounds[i].Lng) / (Bounds[j].Lng - Bounds[i].Lng) * (Bounds[j].Lat - Bounds[i].Lat)
                           < testPoint.Lat)
                    {
                        //Change the value of isInPolygon variable from true to false or from false to true
                        isInPolygon = !isInPolygon;
                    }
                }
                // j trails i, so the first pass pairs vertex 0 with the last vertex and the ring
                // stays closed.
                j = i;
            }
            return isInPolygon;
        }

        private bool IsPointInCircle(PointLatLngAlt testPoint, float radius)
        {
            double dist = Waypoint.toLatLonAlt().GetDistance(testPoint);
            // The comparison is inclusive, so a point exactly on the rim counts as inside the
            // circle.
            if (dist <= radius)
            {
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Bounds.Clear();
            Bounds.TrimExcess();
            GC.Collect();
        }
    }
}
