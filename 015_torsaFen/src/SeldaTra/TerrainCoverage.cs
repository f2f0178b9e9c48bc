using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using torsaFen.IxvaRex;
using torsaFen.MissionStorage;
using Utilities;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// Watches whether the terrain data (SRTM tiles, <see cref="srtm"/>) cover the flight area: the planned
    /// waypoints, the vehicle's position and its home. Every few seconds the tiles of these points that give no
    /// terrain height are noted as missing (names like N50E030).
    /// </summary>
    public static class TerrainCoverage
    {
        private const int CheckIntervalMs = 5000;

        private static readonly object sync = new object();
        private static List<string> missingTiles = new List<string>();
        private static Timer timer;

        /// <summary>The tiles of the flight area without terrain data, a copy of the last check.</summary>
        public static List<string> MissingTiles
        {
            get
            {
                lock (sync)
                    return new List<string>(missingTiles);
            }
        }

        /// <summary>Starts the periodic check; a second call does nothing.</summary>
        public static void Start()
        {
            lock (sync)
            {
                if (timer != null)
                    return;
                timer = new Timer(state => Check(), null, 0, CheckIntervalMs);
            }
        }

        /// <summary>The tile names for a message, e.g. "N50E030, N50E031".</summary>
        public static string Describe(List<string> tiles)
        {
            return string.Join(", ", tiles);
        }

        private static void Check()
        {
            try
            {
                List<PointLatLngAlt> points = MainView.Mission.GetWaypoints().Select(item => new PointLatLngAlt(item.Waypoint)).ToList();
                MAVConnection connection = MainView.MavConnection;
                if (connection != null)
                {
                    MAVCurrentState state = connection.CurrentState;
                    points.Add(new PointLatLngAlt(state.VehicleLatitude, state.VehicleLongitude));
                    if (state.HasHomePosition)
                        points.Add(new PointLatLngAlt(state.VehicleHomeLatitude, state.VehicleHomeLongitude));
                }

                SortedSet<string> missing = new SortedSet<string>(StringComparer.Ordinal);
                foreach (PointLatLngAlt point in points.Where(p => p.isValid()))
                {
                    if (srtm.getAltitude(point.Lat, point.Lng).currenttype == srtm.tiletype.invalid)
                        missing.Add(TileName(point.Lat, point.Lng));
                }

                lock (sync)
                    missingTiles = missing.ToList();
            }
            catch (Exception ex)
            {
                MainView.log.Warning("TerrainCoverage: check failed: " + ex.Message);
            }
        }

        private static string TileName(double lat, double lng)
        {
            int tileLat = (int)Math.Floor(lat), tileLng = Math.Min((int)Math.Floor(lng), 179);
            return string.Format("{0}{1:00}{2}{3:000}", tileLat >= 0 ? 'N' : 'S', Math.Abs(tileLat), tileLng >= 0 ? 'E' : 'W', Math.Abs(tileLng));
        }
    }
}
