using Utilities;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// Where a terrain height comes from. The program's one source of real terrain data is SRTM,
    /// read as Known by the planner and as Srtm by the vehicle state: one value.
    /// </summary>
    public enum TerrainSource
    {
        Known = 0,
        Srtm = Known,
        Unknown = 1,
    }

    /// <summary>The terrain height at a point, in metres above mean sea level.</summary>
    public struct TerrainHeight
    {
        public double Amsl;

        /// <summary>A height is given: from terrain data, or estimated.</summary>
        public bool IsKnown;

        /// <summary>No terrain data here: the height is the take-off height of the vehicle.</summary>
        public bool IsEstimate;

        public TerrainSource Source;
    }

    /// <summary>Terrain heights from the SRTM tiles, else from the vehicle's take-off height.</summary>
    public static class Terrain
    {
        public static TerrainHeight At(double lat, double lng)
        {
            srtm.altresponce height = srtm.getAltitude(lat, lng);
            if (height.currenttype == srtm.tiletype.valid)
                return new TerrainHeight { Amsl = height.alt, IsKnown = true, Source = TerrainSource.Srtm };
            // The tile server has no tile for the sea: its surface is the height.
            if (height.currenttype == srtm.tiletype.ocean)
                return new TerrainHeight { Amsl = 0, IsKnown = true, Source = TerrainSource.Srtm };

            IxvaRex.MAVConnection vehicle = MainView.MavConnection;
            if (vehicle != null && vehicle.CurrentState != null && vehicle.CurrentState.HasHomePosition)
                return new TerrainHeight
                {
                    Amsl = vehicle.CurrentState.VehicleHomeAltitude,
                    IsKnown = true,
                    IsEstimate = true,
                    Source = TerrainSource.Unknown
                };

            return new TerrainHeight { Amsl = 0, IsKnown = false, Source = TerrainSource.Unknown };
        }
    }
}
