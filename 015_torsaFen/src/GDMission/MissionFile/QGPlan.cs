/*
 * Plain property classes that Newtonsoft.Json fills from a plan file and writes back to one.
 * QGPlan is the root: it holds a geofence of polygons and circles, a mission with its ordered list
 * of items, and rally points. Each JSON key maps to the property of the same name. The one
 * exception is the item "params" key, which needs an explicit attribute. Reference-typed
 * properties the JSON does not contain stay null, and numbers and flags stay at 0 or false, so
 * readers must allow for missing sections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torsaFen.GDMission.MissionFile
{
    class QGPlan
    {
        public string fileType { get; set; }
        /// <summary>
        /// Null when the JSON has no geoFence object; the same holds for mission and rallyPoints.
        /// </summary>
        public QGGeofence geoFence { get; set; }
        public string groundStation { get; set; }
        public QGMission mission { get; set; }
        public int version { get; set; }
        public QGRallyPoints rallyPoints { get; set; }
    }

    class QGGeofence
    {
        public List<QGGeofencePolygon> polygons { get; set; } 
        public List<QGGeofenceCircle> circles { get; set; }
    }

    class QGGeofencePolygon
    {
        /// <summary>
        /// Nested list: each inner list is one entry whose values are kept as strings, so callers
        /// parse them to numbers themselves.
        /// </summary>
        public List<List<string>> polygon { get; set; }
        public bool exclusion { get; set; }
        public string name { get; set; }
        public int alt_lower_bound_m { get; set; }
        public int alt_upper_bound_m { get; set; }
        public bool active { get; set; }
    }

    class QGGeofenceCircle
    {
        /// <summary>
        /// Without a JsonProperty attribute, Newtonsoft uses the property name itself as the JSON
        /// key.
        /// </summary>
        public List<string> _params { get; set; } //params
        public bool exclusion { get; set; }
        public string name { get; set; }
        public int alt_lower_bound_m { get; set; }
        public int alt_upper_bound_m { get; set; }
        public bool active { get; set; }
    }

    class QGRallyPoints
    {
        public int version { get; set; }
        public List<QGRallyPoint> points { get; set; }
    }

    class QGRallyPoint
    {
        /// <summary>
        /// Raw numeric array; its length and the meaning of each position are not checked here.
        /// </summary>
        public float[] point { get; set; }
    }

    class QGMission
    {
        public int cruiseSpeed { get; set; }
        public int firmwareType { get; set; }
        public int hoverSpeed { get; set; }
        public List<QGMissionItem> items { get; set; }
        /// <summary>
        /// Kept as strings like the polygon entries, so parsing and checking the count is up to the
        /// reader.
        /// </summary>
        public List<string> plannedHomePosition { get; set; }
        public int vehicleType { get; set; }
        public int version { get; set; }
    }

    /// <summary>
    /// One class carries both the plain command fields (command, frame, params) and the survey
    /// fields (camera, grid, polygon); for any item, the fields that are not filled keep their
    /// defaults.
    /// </summary>
    class QGMissionItem
    {
        public bool autoContinue { get; set; }
        public int command { get; set; }
        public int doJumpId { get; set; }
        public int frame { get; set; }
        /// <summary>
        /// "params" is a C# keyword, so the property is named _params and this attribute restores
        /// the JSON key "params" for both reading and writing.
        /// </summary>
        [JsonProperty("params")]
        public List<string> _params { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Null unless the item's JSON contains a camera object; the same holds for grid.
        /// </summary>
        public QGCameraSetting camera { get; set; }
        public float cameraTriggerDistance { get; set; }
        public bool cameraTriggerInTurnaround { get; set; }
        public string complexItemType { get; set; }
        public bool fixedValueIsAltitude { get; set; }
        public QGGrid grid { get; set; }
        public bool hoverAndCapture { get; set; }
        public bool manualGrid { get; set; }
        public List<List<string>> polygon { get; set; } //polygon
        public bool refly90Degrees { get; set; }
        public int version { get; set; }
        
    }



    class QGCameraSetting
    {
        public int focalLength { get; set; }
        public int imageFrontalOverlap { get; set; }
        public int imageSideOverlap { get; set; }
        public string name { get; set; }
        public int resolutionHeight { get; set; }
        public int resolutionWidth { get; set; }
        public float sensorHeight { get; set; }
        public float sensorWidth { get; set; }
    }

    /// <summary>
    /// Grid settings of a survey item; the numeric types are fixed here, so a fractional value in a
    /// field declared int would not fit it.
    /// </summary>
    class QGGrid
    {
        public float altitude { get; set; }
        public float altitude2 { get; set; }
        public int angle { get; set; }
        public int entryLocation { get; set; }
        public bool relativeAltitude { get; set; }
        public float spacing { get; set; }
        public float width { get; set; }
        public int turnAroundDistance { get; set; }
        public bool isGrid { get; set; }
        public bool doCrossPattern { get; set; }
        public int laneSeparation { get; set; }
        public bool doTerrainFollow { get; set; }
        public float terrainAccuracy { get; set; }
    }
}
