using torsaFen.MissionStorage;
using GMap.NET;
using System.Collections.Generic;
using Utilities;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// A geographical zone: a geo-fence with a name, a kind text and whether it blocks a
    /// target inside it.
    /// </summary>
    public class GeoZone
    {
        /// <summary>
        /// The zone itself: polygon or circle plus the altitude band
        /// </summary>
        public GeoFence Fence { get; set; }

        /// <summary>
        /// true when a target in the zone is blocked; false when it only needs a confirmation
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// The zone's kind text, shown after the name
        /// </summary>
        public string Effect { get; set; } = "";

        /// <summary>
        /// Name of the zone, shown in messages
        /// </summary>
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Supplies GeoZone lists. The providers are set by the outer application. When nothing
    /// is set, the lists are empty.
    /// </summary>
    public static class GeoZones
    {
        /// <summary>
        /// Called on the calling thread for each lookup. A null result or an exception yields an
        /// empty list.
        /// </summary>
        public static System.Func<PointLatLng, List<GeoZone>> Provider;

        /// <summary>
        /// Returns the zones stored on the UAV right now
        /// </summary>
        public static System.Func<List<GeoZone>> AtVehicleProvider;
        /// <summary>
        /// True when a nearby-zone source is set. It says nothing about AtVehicleProvider.
        /// </summary>
        public static bool Available => Provider != null;

        /// <summary>
        /// The zones stored on the UAV right now; empty when the source is not available
        /// or reading fails
        /// </summary>
        public static List<GeoZone> AtVehicle()
        {
            // The delegate is copied to a local first, so a concurrent reset to null between the
            // check and the call cannot cause a null call.
            var atVehicle = AtVehicleProvider;
            if (atVehicle == null)
            {
                return new List<GeoZone>();
            }
            try
            {
                // Callers can iterate the result without a null check; a null from the provider
                // becomes an empty list.
                return atVehicle() ?? new List<GeoZone>();
            }
            catch (System.Exception ex)
            {
                // A failing source is logged and treated as no zones, so FenceCheck then sees no
                // zone conflicts.
                MainView.log.Warning("Reading the geographical zones at the UAV failed.", ex);
                return new List<GeoZone>();
            }
        }

        /// <summary>
        /// Zones near a point; empty when no provider is set or reading fails
        /// </summary>
        public static List<GeoZone> Near(PointLatLng point)
        {
            // Same local copy as in AtVehicle, for the same reason.
            var provider = Provider;
            if (provider == null)
            {
                return new List<GeoZone>();
            }
            try
            {
                // A null result becomes an empty list, which FenceCheck treats as no zones near
                // the target.
                return provider(point) ?? new List<GeoZone>();
            }
            catch (System.Exception ex)
            {
                // An exception here makes the check continue as if there were no zones, not return
                // Unknown.
                MainView.log.Warning("Reading geographical zones failed.", ex);
                return new List<GeoZone>();
            }
        }
    }
}
