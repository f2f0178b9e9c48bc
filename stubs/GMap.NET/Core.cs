// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls.
// Core types: coordinates, pixel points, the projection and the tile cache settings.
using System;
using System.Globalization;
using System.IO;

namespace GMap.NET
{
    /// <summary>A geographic position in degrees (WGS84).</summary>
    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng a, PointLatLng b) => a.Lat == b.Lat && a.Lng == b.Lng;
        public static bool operator !=(PointLatLng a, PointLatLng b) => !(a == b);
        public override bool Equals(object obj) => obj is PointLatLng p && p == this;
        public override int GetHashCode() => Lat.GetHashCode() ^ (Lng.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{Lat={0}, Lng={1}}}", Lat, Lng);
    }

    /// <summary>A point in map pixels (local to the control or on the world map).</summary>
    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }
        public long Y { get; set; }

        public static GPoint operator +(GPoint a, GPoint b) => new GPoint(a.X + b.X, a.Y + b.Y);
        public override string ToString() => "{X=" + X + ", Y=" + Y + "}";
    }

    /// <summary>Where tiles may come from. This stand-in fetches no tiles, whatever the mode.</summary>
    public enum AccessMode
    {
        ServerOnly,
        ServerAndCache,
        CacheOnly
    }

    public enum MouseWheelZoomType
    {
        /// <summary>The point under the mouse stays where it is while zooming.</summary>
        MousePositionWithoutCenter
    }

    /// <summary>Spherical Web Mercator (the projection of web map tiles, 256 px tiles).</summary>
    public class PureProjection
    {
        const double EarthRadiusKm = 6378.137;
        const double MaxLat = 85.05112878;

        /// <summary>Great-circle distance in kilometres.</summary>
        public double GetDistance(PointLatLng p1, PointLatLng p2)
        {
            double lat1 = p1.Lat * Math.PI / 180, lat2 = p2.Lat * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = (p2.Lng - p1.Lng) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        internal static double MapSize(double zoom) => 256.0 * Math.Pow(2, zoom);

        internal static void ToPixel(PointLatLng p, double zoom, out double x, out double y)
        {
            double size = MapSize(zoom);
            double s = Math.Sin(Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat)) * Math.PI / 180);
            x = (p.Lng + 180) / 360 * size;
            y = (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * size;
        }

        internal static PointLatLng FromPixel(double x, double y, double zoom)
        {
            double size = MapSize(zoom);
            double lat = Math.Atan(Math.Sinh(Math.PI - 2 * Math.PI * y / size)) * 180 / Math.PI;
            return new PointLatLng(lat, x / size * 360 - 180);
        }

        /// <summary>Ground metres per pixel at a latitude and zoom.</summary>
        internal static double MetersPerPixel(double lat, double zoom) =>
            Math.Cos(lat * Math.PI / 180) * 2 * Math.PI * EarthRadiusKm * 1000 / MapSize(zoom);
    }

    /// <summary>The tile cache on disk: one file per tile under CacheLocation/TileDBv5/&lt;layer&gt;/z/x/y.</summary>
    public class PureImageCache
    {
        internal const string TileFolder = "TileDBv5";

        internal string CacheLocation { get; set; }

        internal static string TileRoot(string cacheLocation) => Path.Combine(cacheLocation, TileFolder);

        /// <summary>Deletes every cached tile; throws when the folder cannot be deleted.</summary>
        public void CleanCache()
        {
            if (string.IsNullOrEmpty(CacheLocation)) return;
            string root = TileRoot(CacheLocation);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    /// <summary>Tiles held in memory. This stand-in draws no tiles, so it never holds any.</summary>
    public class MemoryCache
    {
        public void Clear()
        {
        }
    }

    /// <summary>Global map settings shared by every map control.</summary>
    public class GMaps
    {
        public static GMaps Instance { get; } = new GMaps();

        GMaps()
        {
        }

        public AccessMode Mode { get; set; } = AccessMode.ServerAndCache;
        public PureImageCache PrimaryCache { get; } = new PureImageCache();
        public MemoryCache MemoryCache { get; } = new MemoryCache();
        public bool CacheOnIdleRead { get; set; } = true;
        public bool BoostCacheEngine { get; set; }
    }
}
