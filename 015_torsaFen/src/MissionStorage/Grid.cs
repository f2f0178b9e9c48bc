using System;
using System.Collections.Generic;
using System.Linq;
using torsaFen.SeldaTra;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// Builds the flight lines of survey and corridor items. The work is done in UTM metres of the
    /// zone of the first bound. Every point carries a tag that the items turn into commands:
    /// "S" start of a line (before the lead-in), "SM" first photo, "M" a photo or a corner inside
    /// the line, "ME" last photo, "E" end of the line (after the overshoot), and "T" a terrain
    /// sample of a corridor.
    /// </summary>
    public static class Grid
    {
        /// <summary>Distance between the terrain samples of a corridor: the SRTM cell size.</summary>
        const double TerrainSampleM = 30;

        /// <summary>
        /// Parallel lines <paramref name="distance"/> metres apart at bearing
        /// <paramref name="angle"/>, covering the polygon, as S, SM, ME, E per line.
        /// </summary>
        public static List<PointLatLngAlt> CreateGrid(List<PointLatLngAlt> polygon, double altitude, double distance,
            double spacing, double angle, double overshoot1, double overshoot2, int laneSeparation, float leadin,
            int startPoint, PointLatLngAlt lastPoint, byte frame, bool terrain)
        {
            return CreateSurvey(polygon, altitude, distance, 0, 0, angle, overshoot1, overshoot2, laneSeparation, leadin,
                startPoint, lastPoint, frame, terrain);
        }

        /// <summary>
        /// As CreateGrid, with an "M" point at every photo between SM and ME: every
        /// <paramref name="spacing1"/> metres on lines flown in the direction of the bearing,
        /// every <paramref name="spacing2"/> metres on lines flown against it.
        /// </summary>
        public static List<PointLatLngAlt> CreateGridFull(List<PointLatLngAlt> polygon, double altitude, double distance,
            double spacing1, double spacing2, double angle, double overshoot1, double overshoot2, int laneSeparation,
            float leadin, int startPoint, PointLatLngAlt lastPoint, byte frame, bool terrain)
        {
            return CreateSurvey(polygon, altitude, distance, spacing1, spacing2, angle, overshoot1, overshoot2,
                laneSeparation, leadin, startPoint, lastPoint, frame, terrain);
        }

        /// <summary>The photo positions of a full grid (SM and M points); images is their count.</summary>
        public static List<PointLatLngAlt> GenerateFootprintPoints(List<PointLatLngAlt> grid, ref int images)
        {
            List<PointLatLngAlt> photos = grid.Where(p => p.Tag == "SM" || p.Tag == "M")
                .Select(p => new PointLatLngAlt(p.Lat, p.Lng, p.Alt) { Tag = p.Tag }).ToList();
            images = photos.Count;
            return photos;
        }

        /// <summary>
        /// One line along the centreline in <paramref name="bounds"/>; an odd start point flies it
        /// from the last bound to the first. The width is what the line covers, it is flown on
        /// the centreline.
        /// </summary>
        public static List<PointLatLngAlt> CreatePath(List<PointLatLngAlt> bounds, double altitude, float width,
            double overshoot, int startPoint, byte frame, bool terrain)
        {
            return CreateLanes(bounds, altitude, new[] { 0.0 }, overshoot, startPoint, frame, terrain);
        }

        /// <summary>
        /// Lines parallel to the centreline, <paramref name="spacing"/> metres apart, as many as
        /// cover <paramref name="width"/>, flown one after the other. Start points 2 and 3 begin
        /// on the right-hand side, odd start points fly the first line backwards.
        /// </summary>
        public static List<PointLatLngAlt> CreateCorridor(List<PointLatLngAlt> bounds, double altitude, double spacing,
            float width, double overshoot, int startPoint, byte frame, bool terrain)
        {
            if (spacing <= 0)
                return new List<PointLatLngAlt>();
            int count = Math.Max(1, (int)Math.Ceiling(width / spacing - 1e-9));
            double[] offsets = Enumerable.Range(0, count).Select(i => (i - (count - 1) / 2.0) * spacing).ToArray();
            return CreateLanes(bounds, altitude, offsets, overshoot, startPoint, frame, terrain);
        }

        static List<PointLatLngAlt> CreateSurvey(List<PointLatLngAlt> polygon, double altitude, double distance,
            double spacing1, double spacing2, double angle, double overshoot1, double overshoot2, int laneSeparation,
            float leadin, int startPoint, PointLatLngAlt lastPoint, byte frame, bool terrain)
        {
            var result = new List<PointLatLngAlt>();
            if (polygon == null || polygon.Count < 3 || distance <= 0)
                return result;

            int zone = polygon[0].GetUTMZone();
            List<double[]> corners = PointLatLngAlt.ToUTM(zone, polygon);
            double rad = angle * MathHelper.deg2rad;
            double[] along = { Math.Sin(rad), Math.Cos(rad) };
            double[] across = { Math.Cos(rad), -Math.Sin(rad) };

            // Lines exactly `distance` apart, centred on the polygon's extent across them, so the
            // outer lines lie at most half a spacing inside the outer corners.
            double[] offsets = corners.Select(c => Dot(c, across)).ToArray();
            double min = offsets.Min(), max = offsets.Max();
            int count = Math.Max(1, (int)Math.Ceiling((max - min) / distance - 1e-9));
            double first = min + ((max - min) - (count - 1) * distance) / 2;

            // each lane: its two ends as positions along the bearing
            var lanes = new List<double[]>();
            for (int i = 0; i < count; i++)
            {
                double offset = first + i * distance;
                var crossings = new List<double>();
                for (int k = 0; k < corners.Count; k++)
                {
                    double[] a = corners[k], b = corners[(k + 1) % corners.Count];
                    double oa = offsets[k], ob = offsets[(k + 1) % corners.Count];
                    if (oa == ob || (oa - offset) * (ob - offset) > 0)
                        continue;
                    double s = (offset - oa) / (ob - oa);
                    crossings.Add(Dot(new[] { a[0] + s * (b[0] - a[0]), a[1] + s * (b[1] - a[1]) }, along));
                }
                if (crossings.Count >= 2)
                    lanes.Add(new[] { offset, crossings.Min(), crossings.Max() });
            }
            if (lanes.Count == 0)
                return result;

            Func<double, double, double[]> at = (offset, t) =>
                new[] { offset * across[0] + t * along[0], offset * across[1] + t * along[1] };

            // first lane and its entry end: a corner (0 first lane from its start, 1 first lane
            // from its end, 2 and 3 the same on the last lane), or the lane end nearest lastPoint
            int firstLane;
            bool forward;
            if (lastPoint != null && startPoint < 0)
            {
                double[] last = PointLatLngAlt.ToUTM(zone, new List<PointLatLngAlt> { lastPoint })[0];
                var ends = lanes.SelectMany((l, i) => new[]
                {
                    new { Lane = i, Forward = true, Distance = Distance(at(l[0], l[1]), last) },
                    new { Lane = i, Forward = false, Distance = Distance(at(l[0], l[2]), last) }
                }).OrderBy(e => e.Distance).First();
                firstLane = ends.Lane;
                forward = ends.Forward;
            }
            else
            {
                int corner = Math.Max(0, startPoint) % 4;
                firstLane = corner < 2 ? 0 : lanes.Count - 1;
                forward = corner % 2 == 0;
            }

            double[] previousEnd = null;
            foreach (int index in LaneOrder(lanes.Count, firstLane, laneSeparation))
            {
                double[] lane = lanes[index];
                if (previousEnd != null)
                    forward = Distance(at(lane[0], lane[1]), previousEnd) <= Distance(at(lane[0], lane[2]), previousEnd);
                double start = forward ? lane[1] : lane[2];
                double end = forward ? lane[2] : lane[1];
                double sign = forward ? 1 : -1;
                double overshoot = forward ? overshoot1 : overshoot2;
                double photoSpacing = forward ? spacing1 : spacing2;

                var points = new List<Tuple<double[], string>>();
                points.Add(Tuple.Create(at(lane[0], start - sign * leadin), "S"));
                points.Add(Tuple.Create(at(lane[0], start), "SM"));
                if (photoSpacing > 0)
                    for (double d = photoSpacing; d < Math.Abs(end - start); d += photoSpacing)
                        points.Add(Tuple.Create(at(lane[0], start + sign * d), "M"));
                points.Add(Tuple.Create(at(lane[0], end), "ME"));
                points.Add(Tuple.Create(at(lane[0], end + sign * overshoot), "E"));

                foreach (var point in points)
                    result.Add(ToPoint(point.Item1, zone, point.Item2, altitude, frame, terrain));
                previousEnd = at(lane[0], end);
            }
            return result;
        }

        /// <summary>
        /// The order the lanes are flown in: from the first one always to the nearest lane that
        /// lies more than laneSeparation lanes away, or to the nearest one when none does.
        /// </summary>
        static List<int> LaneOrder(int count, int first, int laneSeparation)
        {
            var left = Enumerable.Range(0, count).ToList();
            var order = new List<int>();
            int current = first;
            while (true)
            {
                order.Add(current);
                left.Remove(current);
                if (left.Count == 0)
                    return order;
                int from = current;
                var apart = left.Where(l => Math.Abs(l - from) > laneSeparation).OrderBy(l => Math.Abs(l - from)).ToList();
                current = apart.Count > 0 ? apart[0] : left.OrderBy(l => Math.Abs(l - from)).First();
            }
        }

        static List<PointLatLngAlt> CreateLanes(List<PointLatLngAlt> bounds, double altitude, double[] offsets,
            double overshoot, int startPoint, byte frame, bool terrain)
        {
            var result = new List<PointLatLngAlt>();
            if (bounds == null || bounds.Count < 2)
                return result;

            int zone = bounds[0].GetUTMZone();
            List<double[]> line = PointLatLngAlt.ToUTM(zone, bounds);
            int corner = Math.Max(0, startPoint) % 4;
            if (corner >= 2)
                offsets = Enumerable.Reverse(offsets).ToArray();
            bool forward = corner % 2 == 0;

            foreach (double offset in offsets)
            {
                List<double[]> lane = OffsetLine(line, offset);
                if (!forward)
                    lane.Reverse();

                double[] firstDir = Unit(lane[0], lane[1]);
                double[] lastDir = Unit(lane[lane.Count - 2], lane[lane.Count - 1]);
                var points = new List<Tuple<double[], string>>();
                points.Add(Tuple.Create(new[] { lane[0][0] - firstDir[0] * overshoot, lane[0][1] - firstDir[1] * overshoot }, "S"));
                for (int i = 0; i < lane.Count; i++)
                {
                    if (i > 0 && terrain)
                    {
                        double length = Distance(lane[i - 1], lane[i]);
                        double[] dir = Unit(lane[i - 1], lane[i]);
                        for (double d = TerrainSampleM; d < length; d += TerrainSampleM)
                            points.Add(Tuple.Create(new[] { lane[i - 1][0] + dir[0] * d, lane[i - 1][1] + dir[1] * d }, "T"));
                    }
                    points.Add(Tuple.Create(lane[i], i == 0 ? "SM" : i == lane.Count - 1 ? "ME" : "M"));
                }
                double[] last = lane[lane.Count - 1];
                points.Add(Tuple.Create(new[] { last[0] + lastDir[0] * overshoot, last[1] + lastDir[1] * overshoot }, "E"));

                foreach (var point in points)
                    result.Add(ToPoint(point.Item1, zone, point.Item2, altitude, frame, terrain));
                forward = !forward;
            }
            return result;
        }

        /// <summary>The line moved sideways by offset metres (to the left of its direction), with mitred corners.</summary>
        static List<double[]> OffsetLine(List<double[]> line, double offset)
        {
            var result = new List<double[]>();
            for (int i = 0; i < line.Count; i++)
            {
                double[] normalIn = i > 0 ? LeftNormal(line[i - 1], line[i]) : null;
                double[] normalOut = i < line.Count - 1 ? LeftNormal(line[i], line[i + 1]) : null;
                double[] normal = normalIn ?? normalOut;
                double length = offset;
                if (normalIn != null && normalOut != null)
                {
                    double[] sum = { normalIn[0] + normalOut[0], normalIn[1] + normalOut[1] };
                    double norm = Math.Sqrt(Dot(sum, sum));
                    if (norm > 1e-9)
                    {
                        normal = new[] { sum[0] / norm, sum[1] / norm };
                        length = offset / Dot(normal, normalIn);
                    }
                }
                result.Add(new[] { line[i][0] + normal[0] * length, line[i][1] + normal[1] * length });
            }
            return result;
        }

        static PointLatLngAlt ToPoint(double[] utm, int zone, string tag, double altitude, byte frame, bool terrain)
        {
            PointLatLngAlt point = new utmpos(utm[0], utm[1], zone).ToLLA();
            point.Alt = terrain ? AltitudeOverTerrain(point, altitude, frame) : altitude;
            point.Tag = tag;
            return point;
        }

        /// <summary>
        /// The altitude that keeps the point altitude metres above the terrain, in the frame of
        /// the item: AMSL in the absolute frame, above home in the relative one. Where the terrain
        /// is unknown, or the frame is the vehicle's own terrain frame, it stays as given.
        /// </summary>
        static double AltitudeOverTerrain(PointLatLngAlt point, double altitude, byte frame)
        {
            TerrainHeight ground = Terrain.At(point.Lat, point.Lng);
            if (!ground.IsKnown)
                return altitude;
            if (frame == (byte)MAVLink.MAV_FRAME.GLOBAL)
                return altitude + ground.Amsl;
            if (frame == (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT)
                return altitude + ground.Amsl - MainView.Mission.HomePosition.alt;
            return altitude;
        }

        static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1];
        }

        static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));
        }

        static double[] Unit(double[] from, double[] to)
        {
            double length = Math.Max(Distance(from, to), 1e-9);
            return new[] { (to[0] - from[0]) / length, (to[1] - from[1]) / length };
        }

        static double[] LeftNormal(double[] from, double[] to)
        {
            double[] dir = Unit(from, to);
            return new[] { -dir[1], dir[0] };
        }
    }
}
