using System;
using System.Collections.Generic;
using GMap.NET;

namespace Utilities
{
    /// <summary>
    /// A WGS84 position in degrees with an altitude in metres, and the great-circle arithmetic on
    /// it (distance, bearing, destination point). Serializable, since the mission's undo copies it
    /// with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class PointLatLngAlt
    {
        /// <summary>Mean earth radius in metres used by the spherical formulas.</summary>
        public const double EarthRadius = 6371000.0;

        /// <summary>A new point at 0, 0, 0 on every read, so no caller can change it for the others.</summary>
        public static PointLatLngAlt Zero => new PointLatLngAlt();

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }

        /// <summary>Free text marking the point's role, e.g. the grid generator's "S" and "E".</summary>
        public string Tag { get; set; }

        public PointLatLngAlt()
        {
        }

        public PointLatLngAlt(double lat, double lng, double alt = 0)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public PointLatLngAlt(PointLatLng point) : this(point.Lat, point.Lng)
        {
        }

        public PointLatLngAlt(Locationwp wp) : this(wp.lat, wp.lng, wp.alt)
        {
        }

        public static implicit operator PointLatLng(PointLatLngAlt point)
        {
            return point == null ? default(PointLatLng) : new PointLatLng(point.Lat, point.Lng);
        }

        public static implicit operator PointLatLngAlt(PointLatLng point)
        {
            return new PointLatLngAlt(point);
        }

        public PointLatLng ToPointLatLng()
        {
            return new PointLatLng(Lat, Lng);
        }

        /// <summary>Whether this is a usable position: finite, within range and not 0, 0.</summary>
        public bool isValid()
        {
            return !double.IsNaN(Lat) && !double.IsNaN(Lng) && Math.Abs(Lat) <= 90 && Math.Abs(Lng) <= 180
                && !(Lat == 0 && Lng == 0);
        }

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public double GetDistance(PointLatLngAlt other)
        {
            return GetDistance(other.Lat, other.Lng);
        }

        public double GetDistance(PointLatLng other)
        {
            return GetDistance(other.Lat, other.Lng);
        }

        double GetDistance(double lat, double lng)
        {
            double lat1 = Lat * MathHelper.deg2rad, lat2 = lat * MathHelper.deg2rad;
            double dLat = lat2 - lat1, dLng = (lng - Lng) * MathHelper.deg2rad;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>Initial great-circle bearing to the other point, in degrees 0 to 360 from north.</summary>
        public double GetBearing(PointLatLngAlt other)
        {
            double lat1 = Lat * MathHelper.deg2rad, lat2 = other.Lat * MathHelper.deg2rad;
            double dLng = (other.Lng - Lng) * MathHelper.deg2rad;
            double y = Math.Sin(dLng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
            return MathHelper.WrapDegrees(Math.Atan2(y, x) * MathHelper.rad2deg);
        }

        /// <summary>
        /// The point reached from here after distance metres along the great circle that starts
        /// with the given bearing (degrees); its altitude is this one's plus altChange.
        /// </summary>
        public PointLatLngAlt newpos(double bearing, double distance, double altChange = 0)
        {
            double lat1 = Lat * MathHelper.deg2rad, lng1 = Lng * MathHelper.deg2rad;
            double brg = bearing * MathHelper.deg2rad, d = distance / EarthRadius;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(brg));
            double lng2 = lng1 + Math.Atan2(Math.Sin(brg) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            double lng = lng2 * MathHelper.rad2deg;
            lng = (lng + 540) % 360 - 180;
            return new PointLatLngAlt(lat2 * MathHelper.rad2deg, lng, Alt + altChange);
        }

        /// <summary>This point moved east and north by the given metres (a local flat-earth offset).</summary>
        public PointLatLngAlt gps_offset(double east, double north)
        {
            double lat = Lat + north / EarthRadius * MathHelper.rad2deg;
            double lng = Lng + east / (EarthRadius * Math.Cos(Lat * MathHelper.deg2rad)) * MathHelper.rad2deg;
            return new PointLatLngAlt(lat, lng, Alt) { Tag = Tag };
        }

        /// <summary>UTM zone of this point (1 to 60), negative in the southern hemisphere.</summary>
        public int GetUTMZone()
        {
            int zone = (int)Math.Floor((Lng + 180.0) / 6.0) + 1;
            zone = Math.Max(1, Math.Min(60, zone));
            return Lat < 0 ? -zone : zone;
        }

        /// <summary>Each point as { easting, northing } in metres in the given UTM zone (negative zone: south).</summary>
        public static List<double[]> ToUTM(int zone, List<PointLatLngAlt> points)
        {
            var result = new List<double[]>(points.Count);
            foreach (var point in points)
            {
                utmpos.Forward(point.Lat, point.Lng, zone, out double easting, out double northing);
                result.Add(new[] { easting, northing });
            }
            return result;
        }

        /// <summary>
        /// Where segment start1-end1 crosses segment start2-end2, or null when they do not cross.
        /// The segments are taken as straight in a local equirectangular plane, which holds for
        /// the few kilometres of a mission leg or a fence edge.
        /// </summary>
        public static PointLatLngAlt FindLineIntersection(PointLatLngAlt start1, PointLatLngAlt end1, PointLatLngAlt start2, PointLatLngAlt end2)
        {
            double scale = Math.Cos(start1.Lat * MathHelper.deg2rad);
            double x1 = start1.Lng * scale, y1 = start1.Lat, x2 = end1.Lng * scale, y2 = end1.Lat;
            double x3 = start2.Lng * scale, y3 = start2.Lat, x4 = end2.Lng * scale, y4 = end2.Lat;

            double denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            if (denominator == 0)
                return null; // parallel or degenerate

            double ua = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / denominator;
            double ub = ((x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3)) / denominator;
            if (ua < 0 || ua > 1 || ub < 0 || ub > 1)
                return null;

            return new PointLatLngAlt(start1.Lat + ua * (end1.Lat - start1.Lat), start1.Lng + ua * (end1.Lng - start1.Lng),
                start1.Alt + ua * (end1.Alt - start1.Alt));
        }

        /// <summary>Equal when latitude, longitude and altitude are equal (the tag is not compared).</summary>
        public override bool Equals(object obj)
        {
            return obj is PointLatLngAlt other && Lat.Equals(other.Lat) && Lng.Equals(other.Lng) && Alt.Equals(other.Alt);
        }

        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ (Lng.GetHashCode() * 397) ^ Alt.GetHashCode();
        }
    }
}
