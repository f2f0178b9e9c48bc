using GMap.NET;
using Utilities;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// The position of the ground station itself (the laptop marker on the map, the answer to the vehicle's
    /// request for the ground station's position). It is the position kept in the settings "GcsLat" and "GcsLng"
    /// (degrees); <see cref="PointLatLng.Empty"/> while none is set.
    /// </summary>
    public class Geolocation
    {
        private static Geolocation instance;
        private static readonly object sync = new object();

        public static Geolocation GetInstance()
        {
            lock (sync)
            {
                if (instance == null)
                    instance = new Geolocation();
                return instance;
            }
        }

        /// <summary>The ground station's position.</summary>
        public PointLatLng GetLocation
        {
            get
            {
                if (!Settings.Instance.ContainsKey("GcsLat") || !Settings.Instance.ContainsKey("GcsLng"))
                    return PointLatLng.Empty;
                return new PointLatLng(Settings.Instance.GetDouble("GcsLat"), Settings.Instance.GetDouble("GcsLng"));
            }
        }
    }
}
