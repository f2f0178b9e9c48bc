// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls.
// Map providers: each names a tile source and carries the projection. Tiles are a server's and a renderer's work,
// so no provider here fetches or decodes any; the control draws a plain background instead.
namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        public PureProjection Projection { get; } = new PureProjection();
    }

    public class EmptyProvider : GMapProvider
    {
        public static readonly EmptyProvider Instance = new EmptyProvider();
    }

    public class GoogleHybridMapProvider : GMapProvider
    {
        public static readonly GoogleHybridMapProvider Instance = new GoogleHybridMapProvider();
    }

    public class GoogleTerrainMapProvider : GMapProvider
    {
        public static readonly GoogleTerrainMapProvider Instance = new GoogleTerrainMapProvider();
    }

    public class OpenStreetMapProvider : GMapProvider
    {
        public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider();
    }

    public class BingHybridMapProvider : GMapProvider
    {
        public static readonly BingHybridMapProvider Instance = new BingHybridMapProvider();
    }

    public class OpenSeaMapHybridProvider : GMapProvider
    {
        public static readonly OpenSeaMapHybridProvider Instance = new OpenSeaMapHybridProvider();
    }

    /// <summary>Tiles from a local folder.</summary>
    public class FileSystemMapProvider : GMapProvider
    {
    }

    /// <summary>Layers read only from the local tile cache that UAMapCacheImporter fills.</summary>
    public abstract class UALocalMapProviderBase : GMapProvider
    {
    }

    public class UASatelliteMapProvider : UALocalMapProviderBase
    {
        public static readonly UASatelliteMapProvider Instance = new UASatelliteMapProvider();
    }

    public class UAOsmMapProvider : UALocalMapProviderBase
    {
        public static readonly UAOsmMapProvider Instance = new UAOsmMapProvider();
    }

    public class UAGenshtabMapProvider : UALocalMapProviderBase
    {
        public static readonly UAGenshtabMapProvider Instance = new UAGenshtabMapProvider();
    }
}
