/*
 * Holds the planner's mission (waypoints, geofences and rally points kept in a MissionOriginator)
 * and edits them, flattens them into MAVLink item lists, syncs them with the vehicle and reads and
 * writes JSON plan files and CSV exports. Most mutators change the originator's lists and then
 * call OnCollectionChanged. That call marks the mission dirty, takes HomePosition from the first
 * waypoint, renumbers waypoint tags, raises CollectionChanged and hands the new state to the
 * Caretaker for undo and redo; silent flags skip this whole step. DownloadWPS and UploadWPS run
 * the mission, fence and rally transfers in a fixed order and block the caller while polling every
 * 25 ms. SyncInProgress guards them against overlapping, and DoCancel can cancel them. Grid and
 * corridor items stay as single list entries and are expanded through GenerateWaypoints only when
 * the mission is flattened; waypoint tags map the expanded numbering back to list entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MavLinkNet;
using Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Windows.Forms;
using GMap.NET;
using Translate;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using torsaFen.GDMission.MissionFile;
using torsaFen.MissionStorage;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// Wraps the originator's three lists with selection indexes, a dirty flag, the home position
    /// and a snapshot of what the vehicle last reported. It is the object the rest of the program
    /// reaches through MainView.Mission.
    /// </summary>
    public class Mission
    {
        /// <summary>
        /// Index into the rally point list, kept in range by SelectedRallyWaypoint.
        /// </summary>
        private int _selectedRallyWaypoint;
        /// <summary>
        /// Index into the geofence list, kept in range by SelectedGeofence.
        /// </summary>
        private int _selectedGeofence;
        /// <summary>
        /// Set by every OnCollectionChanged call. Cleared only in the download callback and after a
        /// successful mission upload.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Time at which SyncInProgress last went from false to true; the getter measures the 30
        /// second timeout from it.
        /// </summary>
        private DateTime _syncTimeLock;
        private bool _syncInProgress;
        /// <summary>
        /// Overwritten with the first waypoint on every non-silent change, and its alt is then
        /// replaced by terrain height. LoadFromFile reads its lat/lng as the nominal position of
        /// imported survey and corridor items, and SaveToFile writes it as the planned home.
        /// </summary>
        public Locationwp HomePosition;
        public float ReturnAltitude;

        /// <summary>
        /// Receives Reset, LoadIfEmpty and Backup calls from OnCollectionChanged, and Undo and Redo
        /// from the public methods. It is built around the same originator, so it sees the live
        /// lists.
        /// </summary>
        private Caretaker caretaker;
        /// <summary>
        /// Owns the live waypoint, geofence and rally lists. Every method here reads and writes
        /// them directly, and some replace a whole list with a new instance.
        /// </summary>
        private MissionOriginator missionOriginator;
        
        /// <summary>
        /// Public backing value for SelectedWaypoint. Writing it skips the clamping and the
        /// SelectedWaypointChanged event, which AddWP, the insert methods and LoadFromFile rely on.
        /// </summary>
        public int _selectedWaypoint { get; set; }

        /// <summary>
        /// Maximum centre distance (10) and radius difference (1) at which isSameFenceShape treats
        /// a local fence and a vehicle fence as the same.
        /// </summary>
        private const double FenceMatchToleranceM = 10.0;
        private const double FenceRadiusToleranceM = 1.0;

        /// <summary>
        /// Selected entry of the waypoint list. Out-of-range values are clamped to the nearest end
        /// instead of throwing.
        /// </summary>
        public int SelectedWaypoint
        {
            get
            {
                return _selectedWaypoint;
            }
            set
            {
                // Listeners get the requested value before it is clamped, and also when it equals
                // the current one. For example, with 5 waypoints, setting 9 reports 9 but stores
                // 4.
                SelectedWaypointChanged?.Invoke(this, value);
                // Setting the current value again does nothing beyond the event.
                if (value != (_selectedWaypoint))
                {
                    if (value < 0)
                    {
                        _selectedWaypoint = 0;
                        return;
                    }
                    else if (value >= missionOriginator._waypoints.Count)
                    {
                        // Clamp to the last index. With an empty list this stores -1, so
                        // GetCurrentWaypoint would then throw.
                        _selectedWaypoint = missionOriginator._waypoints.Count - 1;
                        return;
                    }

                    _selectedWaypoint = value;
                }
            }
        }

        /// <summary>
        /// Same clamping scheme as SelectedWaypoint, bounded by the rally point count.
        /// SelectedRallyPointChanged also fires with the unclamped value.
        /// </summary>
        public int SelectedRallyWaypoint
        {
            get
            {
                return _selectedRallyWaypoint;
            }
            set
            {
                SelectedRallyPointChanged?.Invoke(this, value);
                if (value != (_selectedRallyWaypoint))
                {
                    if (value < 0)
                    {
                        _selectedRallyWaypoint = 0;
                        return;
                    }
                    else if (value >= missionOriginator._rallypoints.Count)
                    {
                        _selectedRallyWaypoint = missionOriginator._rallypoints.Count - 1;
                        return;
                    }

                    _selectedRallyWaypoint = value;
                }
            }
        }

        /// <summary>
        /// Same clamping scheme as SelectedWaypoint, bounded by the geofence count.
        /// SelectedGeofenceChanged also fires with the unclamped value.
        /// </summary>
        public int SelectedGeofence
        {
            get
            {
                return _selectedGeofence;
            }
            set
            {
                SelectedGeofenceChanged?.Invoke(this, value);
                if (value != (_selectedGeofence))
                {
                    if (value < 0)
                    {
                        _selectedGeofence = 0;
                        return;
                    }
                    else if (value >= missionOriginator._geofences.Count)
                    {
                        _selectedGeofence = missionOriginator._geofences.Count - 1;
                        return;
                    }

                    _selectedGeofence = value;
                }
            }
        }

        /// <summary>
        /// Plain flag that callers may also reset. OnCollectionChanged sets it back to true on the
        /// next reported change.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Lock for vehicle transfers that expires on its own. Once more than 30 seconds separate
        /// the last start from now (in either direction, so clock changes count too), the getter
        /// clears it. This lets a stalled transfer stop blocking new ones.
        /// </summary>
        public bool SyncInProgress
        {
            get
            {
                // For example, after a start at 12:00:00, a read at 12:00:31 returns false and
                // clears the flag.
                if (Math.Abs((_syncTimeLock - DateTime.Now).TotalSeconds) > 30)
                    _syncInProgress = false;
                return _syncInProgress;
            }
            set
            {
                if (value) //If we're trying to start downloading a mission, record the time, so we can time it out.
                    if (!_syncInProgress)
                        _syncTimeLock = DateTime.Now;
                // Setting true while already true keeps the original start time, so repeated
                // starts do not extend the 30 second window.
                _syncInProgress = value;
            }
        }

        /// <summary>
        /// Where the current HomePosition.alt came from. It is updated together with it in
        /// UpdateHomeAltitude and is Unknown until the first waypoint exists.
        /// </summary>
        public TerrainSource HomeAltitudeSource { get; private set; } = TerrainSource.Unknown;

        /// <summary>
        /// Terrain height above mean sea level at the point, or 0 when no source knows it.
        /// Region-of-interest items get this absolute value as their altitude.
        /// </summary>
        private static float RoiGroundAltitude(double lat, double lng)
        {
            TerrainHeight height = Terrain.At(lat, lng);
            return height.IsKnown ? (float)height.Amsl : 0.0f;
        }

        /// <summary>
        /// Gives HomePosition the terrain height under the first waypoint, or 0 when the height is
        /// unknown, and records the terrain source. With no waypoints, both values keep what they
        /// held before.
        /// </summary>
        public void UpdateHomeAltitude()
        {
            if (missionOriginator._waypoints.Count == 0)
            {
                return;
            }

            Locationwp home = missionOriginator._waypoints[0].Waypoint;
            TerrainHeight homeHeight = Terrain.At(home.lat, home.lng);
            // Only alt is written here. The lat/lng were copied from the first waypoint by
            // OnCollectionChanged just before this call.
            HomePosition.alt = homeHeight.IsKnown ? (float)homeHeight.Amsl : 0.0f;
            HomeAltitudeSource = homeHeight.Source;
        }

        /// <summary>
        /// Raised by the three selection setters. The int argument is the index requested, which
        /// can be outside the list.
        /// </summary>
        public event EventHandler<int>          SelectedWaypointChanged;
        public event EventHandler<int>          SelectedRallyPointChanged;
        public event EventHandler<int>          SelectedGeofenceChanged;

        public String MissionFilename { get; set; }

        /// <summary>
        /// Payload of CollectionChanged, which says what kind of change happened and to which
        /// entry.
        /// </summary>
        public class CollectionChangedEventArguments : EventArgs
        {
            public Action Action { get; set; }
            /// <summary>
            /// List index of the affected entry, or -1 when the change covers the whole list
            /// (ranges, resets, loads, reorders). For Modify, only a positive index lets
            /// OnCollectionChanged skip renumbering tags.
            /// </summary>
            public int ItemID { get; set; }
        }

        /// <summary>
        /// Kind of change reported to CollectionChanged. Reset, Load and BoundChanged also decide
        /// how the Caretaker is updated.
        /// </summary>
        public enum Action
        {
            Add,
            Insert,
            Remove,
            Modify,
            Reverse,
            Load,
            Reset,
            /// <summary>
            /// Reported for both SwapWaypoints and ReorderWaypoints.
            /// </summary>
            Swapped,
            /// <summary>
            /// Same handling as other changes, except that no backup is taken when
            /// caretaker.IsFakedBoundChange() reports true.
            /// </summary>
            BoundChanged,
            // ClearMission reports Reset; plugins read it as Clear.
            Clear = Reset
        };
        /// <summary>
        /// Raised after dirty marking, home update and tag renumbering are done, so handlers see
        /// consistent tags. It fires before the Caretaker records the state.
        /// </summary>
        public event EventHandler<CollectionChangedEventArguments> CollectionChanged;
        
        /// <summary>
        /// Central post-change step for every non-silent mutation. The order matters: home and tags
        /// are refreshed first, then subscribers are told, and then undo history is updated. The
        /// sender is the list that changed or this Mission.
        /// </summary>
        private void OnCollectionChanged(object sender, CollectionChangedEventArguments e)
        {
            _isDirty = true;
            // An empty waypoint list leaves HomePosition at its previous value.
            if (missionOriginator._waypoints.Count > 0)
            {
                HomePosition = missionOriginator._waypoints[0].Waypoint;
                UpdateHomeAltitude();
            }
            
            // Whole-list changes, adds, removes and Modify with ItemID -1 always renumber the
            // tags, because any of them can shift later tags.
            if (e.Action != Action.Modify || e.ItemID == -1)
            {
                UpdateWaypointTags();
            }
            else
            {
                /*
                 * Update the waypoint tag after modifing a grid item
                 * Modification in lines count or new lines added in grids must trigger an update
                */
                int idx = e.ItemID;
                // Index 0 is excluded here, so a Modify of the first entry skips renumbering even
                // when it is a grid item.
                if (idx > 0 && idx < missionOriginator._waypoints.Count)
                {
                    if (missionOriginator._waypoints[idx] is SurveyMissionItem ||
                        missionOriginator._waypoints[idx] is CorridorMissionItem)
                        UpdateWaypointTags();
                }
            }

            // Callers pass either the changed list or this Mission as sender, and handlers get it
            // unchanged.
            CollectionChanged?.Invoke(sender, e);
            if (e.Action == Action.BoundChanged)
            {
                // A bound change the Caretaker reports as faked is announced but not backed up, so
                // it adds no undo step.
                if (caretaker.IsFakedBoundChange())
                {
                    return;
                }
            }
            // Clear is an alias of Reset, so ClearMission, ClearWaypoints, ClearGeofences and
            // ClearRallyPoints all restart the history here.
            if (e.Action == Action.Reset)
            {
                caretaker.Reset();
            }
            else if (e.Action == Action.Load)
            {
                // Loads from file or vehicle, undo and redo all report Load, so they go through
                // LoadIfEmpty rather than taking a new backup.
                caretaker.LoadIfEmpty();
            }
            else
            {
                // Every other action, including Modify, Insert, Remove, Swapped and Reverse,
                // stores a new snapshot.
                caretaker.Backup();
            }
        }

        /// <summary>
        /// Gives each list entry the number its first item will have once the mission is flattened,
        /// so the numbers vehicles report can be mapped back to entries. For example, [waypoint,
        /// grid producing 5 items, waypoint] gets tags 0, 1 and 6.
        /// </summary>
        private void UpdateWaypointTags()
        {
            /*
             * The waypoint tag is an ID to link the waypoint created by the grid system
             * to a grid item, it's only used at the GCS side and MUST keep linear
            */
            int tag = 0;
            for (int i = 0; i < missionOriginator._waypoints.Count; i++)
            {
                // The switch reads Waypoint.id, not the item's class, so the id alone decides
                // whether the entry is expanded.
                switch (missionOriginator._waypoints[i].Waypoint.id)
                {
                    case ((ushort)Altmode.Corridor):
                    case ((ushort)Altmode.Grid):
                        missionOriginator._waypoints[i].WaypointTag = tag;
                        // GenerateWaypoints is called just to count the items. A grid that
                        // produces nothing gives the next entry the same tag.
                        tag += missionOriginator._waypoints[i].GenerateWaypoints().Count;
                        break;
                    default:
                        missionOriginator._waypoints[i].WaypointTag = tag;
                        tag++;
                        break;
                }
            }
        }

        /// <summary>
        /// Re-announces a change to one waypoint without altering it, which leads to tag
        /// renumbering, the CollectionChanged event and a Caretaker backup (unless the action is
        /// Reset or Load). wpId may be either a list index or a waypoint tag.
        /// </summary>
        public void ForceMissionUpdate(int wpId, Action action = Action.Modify)
        {
            /*
             * Force the view to update an Waypoint
             * This is used by GridBase to update a waypoint after an external source
             * changed properties that are not bound to grid UI controls
            */
            int idx = wpId;
            // Only values above the entry count are treated as tags. For example, with 3 entries,
            // wpId 7 is looked up by tag, while 3 is used as an index as it stands.
            if (wpId > WaypointCount)
            {
                //Id is actually the waypoint tag
                idx = MainView.Mission.GetWaypointIndexByTag(wpId);
            }
            // A tag with no matching entry gives -1 and nothing is reported.
            if (idx < 0)
            {
                return;
            }
            // idx is a list index, as the Modify branch of OnCollectionChanged expects.
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = action, ItemID = idx });
        }

        /// <summary>
        /// Restores the previous snapshot into the shared originator, then reports Load with ItemID
        /// -1 so home and tags are recomputed and listeners redraw.
        /// </summary>
        public void Undo()
        {
            caretaker.Undo();
            OnCollectionChanged(this, 
                new CollectionChangedEventArguments() {Action = Action.Load, ItemID=-1});
        }

        /// <summary>
        /// Mirror of Undo, moving forward in the Caretaker history.
        /// </summary>
        public void Redo()
        {
            caretaker.Redo();
            OnCollectionChanged(this, 
                new CollectionChangedEventArguments() { Action = Action.Load, ItemID = -1 });
        }

        /// <summary>
        /// Returns a new list holding the same item references. Adding to or removing from it
        /// leaves the mission unchanged, but editing an item through it changes the live item
        /// without any event.
        /// </summary>
        public List<GenericMissionItem> GetWaypoints()
        {
            return new List<GenericMissionItem>(missionOriginator._waypoints);
        }

        /// <summary>
        /// Count of list entries. A grid or corridor counts once, however many items it expands to.
        /// </summary>
        public int WaypointCount { get { return missionOriginator._waypoints.Count; } }

        public List<GeoFence> GetGeoFences()
        {
            return new List<GeoFence>(missionOriginator._geofences);
        }

        public int GeofenceCount { get { return missionOriginator._geofences.Count; } }

        public List<RallyPoint> GetRallyPoints()
        {
            return new List<RallyPoint>(missionOriginator._rallypoints);
        }

        public int RallypointCount { get { return missionOriginator._rallypoints.Count; } }

        /// <summary>
        /// Token for the current transfer. DownloadWPS and UploadWPS replace it at their start, and
        /// DoCancel cancels whichever instance is current.
        /// </summary>
        CancellationTokenSource cancelationToken = new CancellationTokenSource();

        /// <summary>
        /// Fences as the vehicle last reported or accepted them, kept apart from the planner list
        /// so both can be shown side by side.
        /// </summary>
        public List<GeoFence> VehicleFences { get; private set; } = new List<GeoFence>();

        // Fences as read from the vehicle by the last download or upload
        public DateTime FencesReadFromVehicleAt { get; private set; } = DateTime.MinValue;

        // Rally points as read from the vehicle by the last download or upload
        public DateTime RallyPointsOnVehicleAt { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Creates the originator and the Caretaker bound to it, then gives all three lists empty
        /// instances. Other members can therefore assume the lists are non-null.
        /// </summary>
        public Mission()
        {
            missionOriginator = new MissionOriginator();
            caretaker = new Caretaker(missionOriginator);

            missionOriginator._waypoints = new List<GenericMissionItem>();
            missionOriginator._geofences = new List<GeoFence>();
            missionOriginator._rallypoints = new List<RallyPoint>();

            MissionFilename = "";
        }

        /// <summary>
        /// MinValue in RallyPointsOnVehicleAt means the local rally points have changed since they
        /// last matched the vehicle. Every rally edit here, except renaming and moving, calls this
        /// before changing the list.
        /// </summary>
        private void markRallyPointsLocalOnly()
        {
            RallyPointsOnVehicleAt = DateTime.MinValue;
        }

        /// <summary>
        /// Appends a rally point built from the waypoint and reports Add with its new index.
        /// </summary>
        public void AddRally(Locationwp wp)
        {
            markRallyPointsLocalOnly();
            missionOriginator._rallypoints.Add(new RallyPoint(wp));
            OnCollectionChanged(missionOriginator._rallypoints, 
                new CollectionChangedEventArguments() { Action = Action.Add, ItemID = missionOriginator._rallypoints.Count - 1 });
        }

        /// <summary>
        /// Removes one rally point by index and throws when the index is out of range. With silent
        /// set, the list changes but no dirty mark, event or undo backup follows, although the
        /// rally points are still marked local-only.
        /// </summary>
        public void DeleteRally(int index, bool silent = false)
        {
            if (index < 0 || index >= missionOriginator._rallypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }
            int _delIndex = index;
            markRallyPointsLocalOnly();
            missionOriginator._rallypoints.RemoveAt(_delIndex);
            if (silent)
            {
                return;
            }
            OnCollectionChanged(missionOriginator._rallypoints, 
                new CollectionChangedEventArguments() { Action = Action.Remove, ItemID = index });
        }

        /// <summary>
        /// Moves a rally point to the new lat/lng and leaves its altitude as it was. The waypoint
        /// is read, edited and assigned back as a whole. Unlike deletion, this leaves
        /// RallyPointsOnVehicleAt unchanged.
        /// </summary>
        public void ModifyRallyPosition(int index, PointLatLngAlt pnew)
        {
            if (index < 0 || index >= missionOriginator._rallypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }
            Locationwp nwp = missionOriginator._rallypoints[index].Waypoint;
            nwp.lat = pnew.Lat;
            nwp.lng = pnew.Lng;
            missionOriginator._rallypoints[index].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._rallypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = index });
        }

        /// <summary>
        /// Renames without reporting a change, so the mission is not marked dirty and no undo step
        /// is stored. An out-of-range index throws from the list indexer.
        /// </summary>
        public void SetRallyName(int index, String name)
        {
            missionOriginator._rallypoints[index].Name = name;
        }

        /// <summary>
        /// Bounds-checked access that returns the stored RallyPoint itself, not a copy.
        /// </summary>
        public RallyPoint GetRally(int id)
        {
            if( id < 0 || id >= missionOriginator._rallypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }

            return missionOriginator._rallypoints[id];
        }        

        /// <summary>
        /// Appends the fence object as given and reports Add with its index. The caller's reference
        /// stays linked to the stored fence.
        /// </summary>
        public void AddFence(GeoFence gf)
        {
            missionOriginator._geofences.Add(gf);
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Add, ItemID = missionOriginator._geofences.Count - 1 });
        }

        // Creates an exclusion polygon fence from a zone outline within the given altitude band.
        // Returns the fence index, or -1 when the outline is too small.
        public int AddFenceFromZone(List<PointLatLng> outline, string name, int lowerBoundAmsl, int upperBoundAmsl)
        {
            // An outline needs at least three points to form a polygon. Null or shorter input adds
            // nothing.
            if (outline == null || outline.Count < 3)
            {
                return -1;
            }

            // The first outline point stands in as the fence waypoint position, and p1 holds the
            // vertex count, the same convention GeneratePlainFences and applyDownloadedFences use
            // for polygons. For example, a 4-point outline gives p1 = 4.
            var wp = new Utilities.Locationwp()
            {
                id = (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION, // Exclusion polygon
                lat = outline[0].Lat,
                lng = outline[0].Lng,
                p1 = outline.Count,
                frame = (byte)0,
            };

            var fence = new GeoFence(wp);
            // A null, empty or blank name becomes "Zone".
            fence.Name = string.IsNullOrWhiteSpace(name) ? "Zone" : name;
            fence.active = true;
            fence.alt_lower_bound_m = lowerBoundAmsl;
            fence.alt_upper_bound_m = upperBoundAmsl;
            // Vertices are stored with altitude 0. The altitude limits come only from the lower
            // and upper bounds set just above.
            foreach (var point in outline)
            {
                fence.Bounds.Add(new PointLatLngAlt(point.Lat, point.Lng, 0));
            }

            AddFence(fence);
            // AddFence appends at the end, so the new fence is the last entry, even after
            // CollectionChanged handlers have run.
            return missionOriginator._geofences.Count - 1;
        }

        /// <summary>
        /// Adds a fence from a single waypoint. Polygon vertex ids get the GeoFence constructor
        /// that takes a position plus 100, and the waypoint is then assigned over it. Any other id
        /// is wrapped directly. The active flag lets callers add fences that are kept locally and
        /// not uploaded.
        /// </summary>
        public void AddFence(Locationwp wp, bool active = true)
        {
            if (wp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION || wp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION)
            {
                missionOriginator._geofences.Add(
                    new GeoFence(new PointLatLngAlt(wp), 100)
                    { Waypoint = wp, active = active }
                );
            }
            else
            {
                missionOriginator._geofences.Add(new GeoFence(wp) { active = active });
            }
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Add, ItemID = missionOriginator._geofences.Count - 1 });
        }

        /// <summary>
        /// Removes a fence by index and throws when the index is out of range. Active fences are
        /// not removed while MainView.MissionLocked is set, but inactive ones are. silent skips the
        /// change reporting.
        /// </summary>
        public void DeleteFence(int index, bool silent = false)
        {
            if (index < 0 || index >= missionOriginator._geofences.Count)
            {
                throw new IndexOutOfRangeException();
            }
            int _delIndex = index;
            // This return is silent: no exception and no event, so callers cannot tell the fence
            // is still there.
            if (missionOriginator._geofences[_delIndex].active && MainView.MissionLocked)
            {
                return;
            }

            missionOriginator._geofences.RemoveAt(_delIndex);
            if (silent)
            {
                return;
            }

            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Remove, ItemID = index });
        }

        /// <summary>
        /// Moves only the fence's anchor waypoint, which is the centre for circles. For polygons,
        /// Bounds keeps the vertices unchanged.
        /// </summary>
        public void ModifyFencePosition(int index, PointLatLngAlt pnew)
        {
            if (index < 0 || index >= missionOriginator._geofences.Count)
            {
                throw new IndexOutOfRangeException();
            }
            Locationwp nwp = missionOriginator._geofences[index].Waypoint;
            nwp.lat = pnew.Lat;
            nwp.lng = pnew.Lng;
            missionOriginator._geofences[index].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = index });
        }

        public GeoFence GetFence(int id)
        {
            if (id < 0 || id >= missionOriginator._geofences.Count)
            {
                throw new IndexOutOfRangeException();
            }

            return missionOriginator._geofences[id];
        }

        /// <summary>
        /// Renames without reporting a change and without a bounds check, like SetRallyName.
        /// </summary>
        public void SetFenceName(int index, String name)
        {
            missionOriginator._geofences[index].Name = name;
        }

        /// <summary>
        /// p1 of a circle fence holds its radius, the same slot ImportGeofence, SaveToFile and
        /// isSameFenceShape use. The method writes p1 whatever the fence type is.
        /// </summary>
        public void ModifyFenceRadius(int index, float radius)
        {
            int _oldId = index;
            Locationwp nwp = missionOriginator._geofences[index].Waypoint;
            nwp.p1 = radius;
            missionOriginator._geofences[index].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = _oldId });
        }

        /// <summary>
        /// Switches a fence between inclusion and exclusion while keeping its shape. Polygon ids
        /// stay polygons and every other id becomes a circle of the requested kind.
        /// </summary>
        public void ModifyFence(int index, bool exclusion)
        {
            Locationwp nwp = missionOriginator._geofences[index].Waypoint;
            bool inclusionCheck = false;
            if (nwp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION || nwp.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION)
            {
                inclusionCheck = true;
            }
            // For example, an inclusion polygon with exclusion = true becomes an exclusion
            // polygon, and an inclusion circle becomes an exclusion circle.
            if (inclusionCheck)
            {
                nwp.id = exclusion ? (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION : (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION;
            }
            else
            {
                nwp.id = exclusion ? (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION : (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION;
            }
            missionOriginator._geofences[index].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = index });
        }

        /// <summary>
        /// Replaces the stored fence object with the one given and reports Modify. The old object
        /// is no longer referenced by the list.
        /// </summary>
        public void ModifyFence(int index, GeoFence fence)
        {
            missionOriginator._geofences[index] = fence;
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = index });
        }

        /// <summary>
        /// Adds an entire list of waypoints at once
        /// </summary>
        /// <param name="wps"></param>
        public void AddWPRange(List<Locationwp> wps, bool silent = false)
        {
            // Each waypoint is wrapped as a SimpleMissionItem whatever its id, so grid or corridor
            // ids passed here do not become survey or corridor items.
            List<GenericMissionItem> tmp = new List<GenericMissionItem>();
            foreach (Locationwp wp in wps)
            {
                tmp.Add(new SimpleMissionItem
                {
                    Waypoint = wp
                });
            }
            // The whole range is added before any event, so listeners see a single change instead
            // of one per waypoint.
            missionOriginator._waypoints.AddRange(tmp);
            if (silent)
            {
                return;
            }
            // Insert with ItemID -1 renumbers all tags and takes one undo backup for the whole
            // range. With silent set, none of that happens.
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Insert, ItemID = -1 });
        }

        /// <summary>
        /// Adds a waypoint to the mission that represents the Item 
        /// </summary>
        /// <param name="wp">Waypoint to add</param>
        public void AddWP(Locationwp wp, bool autoAltitude = false)
        {
            //Try to reuse the last mission altitude when auto altitude is applied
            if (missionOriginator._waypoints.Count > 0 && wp.id != ((ushort)MAV_CMD.LAND)
                && wp.id != ((ushort)MAV_CMD.VTOL_LAND) && autoAltitude)
            {
                // Altitude and frame of the last entry, used when no earlier navigation command is
                // found.
                float alt = missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.alt;
                byte frame = missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.frame;
                
                //Try to enforce the Mission altitude
                int mIndex = missionOriginator._waypoints.Count - 1;
                // Walks backwards to the most recent navigation command, so non-navigation
                // commands such as speed changes do not set the altitude. The last entry itself is
                // checked first.
                for (; mIndex >= 0; mIndex--)
                {
                    if (Common.isNavigationCommand(missionOriginator._waypoints[mIndex].Waypoint.id))
                    {
                        alt = missionOriginator._waypoints[mIndex].Waypoint.alt;
                        frame = missionOriginator._waypoints[mIndex].Waypoint.frame;
                        break;
                    }
                }

                // Altitude is only ever raised. For example, if the last navigation item is at 120
                // and the new waypoint asks for 50, it gets 120 and that item's frame; a request
                // for 150 keeps 150 and its own frame.
                if (alt > wp.alt) 
                {
                    wp.alt = alt;
                    wp.frame = frame;
                }
            }

            // The id decides the item class. Grid and corridor ids get their expandable item
            // types, and everything else is a plain item.
            switch (wp.id)
            {
                /*
                 * Grid/complex mission item must be added after wp.alt has been filled.
                 * All the other commands should be handled before, since altitude will
                 * be clamped to whatever bounds provides.
                 */
                case (ushort)Altmode.Grid:
                    missionOriginator._waypoints.Add(new SurveyMissionItem(new PointLatLngAlt(wp), 100)
                    {
                        Waypoint = wp,
                    });
                    break;
                case (ushort)Altmode.Corridor:
                    missionOriginator._waypoints.Add(new CorridorMissionItem(new PointLatLngAlt(wp), 100)
                    {
                        Waypoint = wp,
                    });
                    break;
                default:
                    missionOriginator._waypoints.Add(new SimpleMissionItem
                    {
                        Waypoint = wp,
                    });
                    break;
            }

            // The selection moves to the new waypoint through the backing value, so
            // SelectedWaypointChanged is not raised.
            if (autoAltitude)
            {
                //Update the view with the last added wp
                _selectedWaypoint = missionOriginator._waypoints.Count - 1;
            }

            // Reports Add with the new index. That renumbers tags and stores an undo step.
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Add, ItemID = missionOriginator._waypoints.Count - 1 });
        }

        /// <summary>
        /// Applies to the selected waypoint through its backing index, without a range check.
        /// </summary>
        public void ModifyWaypointFrame(MavFrame frame, bool silent = false)
        {
            ModifyWaypointFrame(_selectedWaypoint, frame, silent);
        }

        /// <summary>
        /// Changes only the frame byte. Altitude and the other fields keep their values, so the
        /// same number is read against the new reference afterwards.
        /// </summary>
        public void ModifyWaypointFrame(int wpID, MavFrame frame, bool silent = false)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.frame = (byte)frame;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }

            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// Applies to the selected waypoint through its backing index.
        /// </summary>
        public void ModifyCommand(ushort commandID)
        {
            ModifyCommand(_selectedWaypoint, commandID);
        }

        /// <summary>
        /// Changes a waypoint's command and resets its parameters to that command's defaults
        /// through SetDefaultValues. Position stays as it was, and altitude is kept unless the
        /// defaults or the ROI rule change it.
        /// </summary>
        public void ModifyCommand(int wpID, ushort commandID)
        {
            /*
             * If the waypoint is from grid, replace the ID by default waypoint and clear all the values
             * since other waypoint params might not match with other waypoint command
             */
            if (missionOriginator._waypoints[wpID] is SurveyMissionItem ||
                missionOriginator._waypoints[wpID] is CorridorMissionItem)
            {
                // A survey or corridor entry is replaced in place by a plain item carrying its
                // anchor waypoint. The grid settings are dropped, and the entry keeps its list
                // index.
                Locationwp gridwp = missionOriginator._waypoints[wpID].Waypoint;
                missionOriginator._waypoints.RemoveAt(wpID);
                missionOriginator._waypoints.Insert(wpID, new SimpleMissionItem());
                missionOriginator._waypoints[wpID].Waypoint = gridwp;
            }

            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.id = commandID;

            /* Roi (Region Of Interest) does not support alt reference, so we must
             * write an absolute value, in this case, the ground value */
            if (nwp.id == (ushort)MAV_CMD.DO_SET_ROI_LOCATION)
            {
                // Set before the defaults are applied. SetDefaultValues has no case for this
                // command, so the ground altitude stays.
                nwp.alt = RoiGroundAltitude(nwp.lat, nwp.lng);
            }

            // Takes the waypoint by ref because its fields are rewritten on the local copy before
            // it is stored back.
            SetDefaultValues(ref nwp);

            missionOriginator._waypoints[wpID].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// Fills parameters for a newly chosen command. Altitude is only filled when it is not
        /// positive (or cleared for landings), so a user's altitude survives a command change. For
        /// example, turning a waypoint at 80 into LOITER_TIME keeps 80 and sets p1 to 60 and p3 to
        /// 100. Commands not listed keep all their fields.
        /// </summary>
        private void SetDefaultValues(ref Locationwp waypoint)
        {
            switch (waypoint.id)
            {
                case (ushort)MAV_CMD.WAYPOINT:
                    {
                        // Only missing or non-positive altitudes get a default; a positive
                        // altitude is never lowered or raised here.
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 100;
                        }
                        waypoint.p1 = 0;
                        waypoint.p2 = 0;
                        waypoint.p3 = 0;
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.TAKEOFF:
                case (ushort)MAV_CMD.VTOL_TAKEOFF:
                    {
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 35;
                        }
                        waypoint.p1 = 0;
                        waypoint.p2 = 3;
                        waypoint.p3 = 0;
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.LAND:
                case (ushort)MAV_CMD.VTOL_LAND:
                    {
                        // Landing items are forced down to altitude 0. Zero and negative values
                        // are kept.
                        if (waypoint.alt > 0)
                        {
                            waypoint.alt = 0;
                        }
                        waypoint.p1 = 0;
                        waypoint.p2 = 0;
                        waypoint.p3 = 0;
                        waypoint.p4 = float.NaN; // Desired yaw angle
                    }
                    break;
                case (ushort)MAV_CMD.DO_LAND_START:
                    {

                        // NaN is written to every parameter of this command, and also for
                        // RETURN_TO_LAUNCH.
                        waypoint.p1 = float.NaN;
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = float.NaN;
                        waypoint.p4 = float.NaN;
                    }
                    break;

                case (ushort)MAV_CMD.LOITER_TO_ALT:
                    {
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 100;
                        }
                        waypoint.p1 = 0;
                        // The radius sits in p2 for this command but in p3 for the other loiter
                        // commands. ModifyLoiterRadius and GetMissionDistance read the same slots.
                        waypoint.p2 = 100; // Radius
                        waypoint.p3 = float.NaN;
                        waypoint.p4 = 1;
                    }
                    break;
                case (ushort)MAV_CMD.LOITER_UNLIM:
                    {
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 100;
                        }
                        waypoint.p1 = 0;
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = 100; // Radius
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.LOITER_TURNS:
                    {
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 100;
                        }
                        waypoint.p1 = 5; // Turns
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = 100; // Radius
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.LOITER_TIME:
                    {
                        if (waypoint.alt <= 0)
                        {
                            waypoint.alt = 100;
                        }
                        waypoint.p1 = 60; // Seconds
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = 100; // Radius
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.DO_CHANGE_SPEED:
                    {
                        waypoint.p1 = 0;
                        waypoint.p2 = 18; //Fly Speed
                        waypoint.p3 = 0;
                        waypoint.p4 = 0;
                    }
                    break;
                case (ushort)MAV_CMD.DELAY:
                    {
                        waypoint.p1 = 30; // Delay
                        waypoint.p2 = 0;
                        waypoint.p3 = 0;
                        waypoint.p4 = 0;
                    }
                    break;
                case (ushort)MAV_CMD.DO_JUMP:
                    {
                        waypoint.p1 = 1; // Waypoint to go to
                        waypoint.p2 = 1; // Repeat count
                        waypoint.p3 = 0;
                        waypoint.p4 = 0;
                    }
                    break;
                case (ushort)MAV_CMD.RETURN_TO_LAUNCH:
                    {
                        waypoint.p1 = float.NaN;
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = float.NaN;
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.DO_VTOL_TRANSITION:
                    {
                        // p1 keeps its value when it is already 3 or 4 and is set to 3 otherwise.
                        if (waypoint.p1 != 3 && waypoint.p1 != 4)
                        {
                            waypoint.p1 = 3;
                        }
                        waypoint.p2 = 0;
                        waypoint.p3 = 0;
                        waypoint.p4 = 0;
                    }
                    break;
                case (ushort)MAV_CMD.DO_SET_CAM_TRIGG_DIST:
                    {
                        waypoint.p1 = 25; // Distance
                        waypoint.p2 = float.NaN;
                        waypoint.p3 = float.NaN;
                        waypoint.p4 = float.NaN;
                    }
                    break;
                case (ushort)MAV_CMD.DO_DIGICAM_CONTROL:
                    {
                        waypoint.p1 = 0;
                        waypoint.p2 = 0;
                        waypoint.p3 = 0;
                        waypoint.p4 = 0;
                        // This command uses the position fields for extra arguments, so lat, lng
                        // and alt are overwritten with plain numbers, not a location.
                        waypoint.lat = 1; // Take a shot
                        waypoint.lng = 0;
                        waypoint.alt = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// The four single-parameter setters share one shape: read the waypoint, replace one field,
        /// store it back, and report Modify unless silent is set. None checks the index, so an
        /// out-of-range index throws from the list indexer.
        /// </summary>
        public void ModifyParam1(int wpID, float p1, bool silent = false)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.p1 = p1;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }

            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        public void ModifyParam2(int wpID, float p2, bool silent = false)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.p2 = p2;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }
            
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        public void ModifyParam3(int wpID, float p3, bool silent = false)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.p3 = p3;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        public void ModifyParam4(int wpID, float p4, bool silent = false)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.p4 = p4;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }

            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// With preserveExisting (the default) NaN means keep the current value; without it every
        /// parameter is written as given, NaN included.
        /// </summary>
        public void ModifyParams(int wpID, float p1 = float.NaN, float p2 = float.NaN, float p3 = float.NaN, float p4 = float.NaN, bool silent = false, bool preserveExisting = true)
        {
            // Sets any of p1 to p4 in one store and at most one change report, so listeners and
            // undo history see a single step.
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            // For example, ModifyParams(3, p2: 50) changes only p2. With preserveExisting false,
            // the same call also writes NaN into p1, p3 and p4.
            if (!preserveExisting || !float.IsNaN(p1))
            {
                nwp.p1 = p1;
            }
            if (!preserveExisting || !float.IsNaN(p2))
            {
                nwp.p2 = p2;
            }
            if (!preserveExisting || !float.IsNaN(p3))
            {
                nwp.p3 = p3;
            }
            if (!preserveExisting || !float.IsNaN(p4))
            {
                nwp.p4 = p4;
            }
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// Sets a waypoint's altitude. An index past the end is ignored, but a negative one throws.
        /// </summary>
        public void ModifyAltitude(int wpID, float alt, bool silent = false)
        {
            if (wpID >= missionOriginator._waypoints.Count)
            {
                return;
            }
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            // Survey and corridor entries keep a separate Altitude for their generated items, so
            // both it and the anchor waypoint are updated.
            switch (nwp.id)
            {
                case ((ushort)Altmode.Grid):
                    (missionOriginator._waypoints[wpID] as SurveyMissionItem).Altitude = alt;
                    break;
                case ((ushort)Altmode.Corridor):
                    (missionOriginator._waypoints[wpID] as CorridorMissionItem).Altitude = alt;
                    break;
            }

            // The altitude is stored as given and read in the waypoint's existing frame.
            nwp.alt = alt;
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (silent)
            {
                return;
            }

            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// Writes a loiter radius to the slot each command uses (p3 or p2). Other commands are
        /// stored back unchanged but still report Modify, which takes an undo backup.
        /// </summary>
        public void ModifyLoiterRadius(int wpID, float radius)
        {
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            switch (nwp.id)
            {
                case ((ushort)MAV_CMD.LOITER_TURNS):
                case ((ushort)MAV_CMD.LOITER_TIME):
                case ((ushort)MAV_CMD.LOITER_UNLIM):
                    nwp.p3 = radius;
                    break;
                case ((ushort)MAV_CMD.LOITER_TO_ALT):
                    nwp.p2 = radius;
                    break;
                default:
                    break;
            }
            missionOriginator._waypoints[wpID].Waypoint = nwp;
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
        }

        /// <summary>
        /// Moves the selected waypoint through its backing index and always reports the change.
        /// </summary>
        public void ModifyPosition(PointLatLngAlt pnew)
        {
            ModifyPosition(_selectedWaypoint, pnew, true, false);
        }

        /// <summary>
        /// Moves a waypoint and keeps the item's Position and its waypoint lat/lng in step. A
        /// negative index is ignored, but one past the end throws.
        /// </summary>
        public void ModifyPosition(int wpID, PointLatLngAlt pnew, bool userAction = true, bool silent = false)
        {
            if (wpID < 0)
            {
                return;
            }
            missionOriginator._waypoints[wpID].Position = pnew;
            Locationwp nwp = missionOriginator._waypoints[wpID].Waypoint;
            nwp.lat = pnew.Lat;
            nwp.lng = pnew.Lng;
            // A NaN altitude means the move is horizontal only and the current altitude stays.
            if (!double.IsNaN(pnew.Alt))
            {
                nwp.alt = (float)pnew.Alt;
            }

            // A region-of-interest item always follows the ground, so its altitude is recomputed
            // from terrain at the new spot, replacing any altitude just given.
            if (nwp.id == (ushort)MAV_CMD.DO_SET_ROI_LOCATION)
            {
                nwp.alt = RoiGroundAltitude(nwp.lat, nwp.lng);
            }

            missionOriginator._waypoints[wpID].Waypoint = nwp;
            if (!silent)
            {
                OnCollectionChanged(missionOriginator._waypoints, 
                    new CollectionChangedEventArguments() { Action = Action.Modify, ItemID = wpID });
            }
        }

        /// <summary>
        /// Exchanges two entries while the mission is not locked. Reporting Swapped with ItemID -1
        /// renumbers all tags.
        /// </summary>
        public void SwapWaypoints(int indexA, int indexB)
        {
            if (MainView.MissionLocked)
            {
                return;
            }
            GenericMissionItem tmp = missionOriginator._waypoints[indexA];
            missionOriginator._waypoints[indexA] = missionOriginator._waypoints[indexB];
            missionOriginator._waypoints[indexB] = tmp;
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Swapped, ItemID = -1 });
        }

        /// <summary>
        /// Moves one entry from indexA to indexB and shifts the entries in between. Nothing happens
        /// when the mission is locked or the indexes are equal.
        /// </summary>
        public void ReorderWaypoints(int indexA, int indexB)
        {
            if (MainView.MissionLocked)
            {
                return;
            }
            if (indexA == indexB)
            {
                return;
            }
            GenericMissionItem tmp = missionOriginator._waypoints[indexA];
            // Remove takes out the first occurrence of this reference, which is indexA, and indexB
            // then applies to the shortened list. For example, [A,B,C,D] with (0,2) gives
            // [B,C,A,D].
            missionOriginator._waypoints.Remove(tmp);
            missionOriginator._waypoints.Insert(indexB, tmp);
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Swapped, ItemID = -1 });
        }

        /// <summary>
        /// Finds the entry for a tag as numbered by UpdateWaypointTags, and returns null when none
        /// matches. FindLast matters when tags repeat: if a grid that produces no items and the
        /// next waypoint both have tag 3, the waypoint is returned.
        /// </summary>
        public GenericMissionItem GetWaypointByTag(int tag)
        {
            /*
             * For grided waypoints, the Vehicles only understands the first waypoint from the group
             * so it's possible to reference the wp by tag, that's done by storing a tag index at the
             * property WaypointTag
             * */
            return missionOriginator._waypoints.FindLast(x => x.WaypointTag == tag);
        }

        /// <summary>
        /// Index version of GetWaypointByTag: the same last-match rule, with -1 when no entry has
        /// the tag.
        /// </summary>
        public int GetWaypointIndexByTag(int tag)
        {
            return missionOriginator._waypoints.FindLastIndex(x => x.WaypointTag == tag);
        }

        /// <summary>
        /// Bounds-checked access that returns the stored item, so changes made through it are not
        /// reported.
        /// </summary>
        public GenericMissionItem GetWaypoint(int id)
        {
            if (id < 0 || id >= missionOriginator._waypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }
            return missionOriginator._waypoints[id];
        }

        /// <summary>
        /// Throws when the selection is -1 or past the end, which includes an empty mission.
        /// </summary>
        public GenericMissionItem GetCurrentWaypoint()
        {
            return GetWaypoint(_selectedWaypoint);
        }

        /// <summary>
        /// Throws on an empty mission instead of returning null.
        /// </summary>
        public GenericMissionItem GetLastWaypoint()
        {
            if (missionOriginator._waypoints.Count > 0)
            {
                return missionOriginator._waypoints[missionOriginator._waypoints.Count - 1];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Empties the waypoint list while the mission is not locked and reports Reset, which
        /// restarts undo history. Geofences and rally points are kept.
        /// </summary>
        public void ClearWaypoints()
        {
            if (MainView.MissionLocked)
            {
                return;
            }
            missionOriginator._waypoints.Clear();
            missionOriginator._waypoints.TrimExcess();
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Reset, ItemID = -1 });
        }

        /// <summary>
        /// Unlike ClearWaypoints, this does not check the mission lock, and it removes active
        /// fences as well.
        /// </summary>
        public void ClearGeofences()
        {
            missionOriginator._geofences.Clear();
            missionOriginator._geofences.TrimExcess();
            OnCollectionChanged(missionOriginator._geofences, 
                new CollectionChangedEventArguments() { Action = Action.Reset, ItemID = -1 });
        }

        /// <summary>
        /// Empties the rally list, marks it local-only, and reports Reset, which restarts undo
        /// history.
        /// </summary>
        public void ClearRallyPoints()
        {
            markRallyPointsLocalOnly();
            missionOriginator._rallypoints.Clear();
            missionOriginator._rallypoints.TrimExcess();
            OnCollectionChanged(missionOriginator._rallypoints, 
                new CollectionChangedEventArguments() { Action = Action.Reset, ItemID = -1 });
        }

        /// <summary>
        /// Clears all the mission container data
        /// </summary>
        public void ClearMission(bool downloading = false)
        {
            /*
             * The Reason for not clearing all the mission when loading a mission from vehicle
             * is because the grid system needs the previous waypoint reference after updating
             * the waypoints with the new data
             * If you wish to do waypoint by waypoint from the vehicle it won't be necessary
             * since the GridBase grabs the handler every modification, a lot of additional
             * events are required from other classes use the vehicle waypoints
             * */
            missionOriginator._waypoints.Clear();
            // All three lists are emptied in place, so references already handed out still point
            // at the same list objects.
            missionOriginator._geofences.Clear();
            missionOriginator._rallypoints.Clear();
            MissionFilename = "";
            // While downloading, no Reset is reported: no dirty mark, no home or tag refresh and
            // no history reset. The caller reports the final state itself. HomePosition keeps its
            // old value either way, because an empty list skips the home update.
            if (!downloading)
            {
                OnCollectionChanged(missionOriginator._waypoints, 
                    new CollectionChangedEventArguments() { Action = Action.Reset, ItemID = -1 });
            }
        }

        /// <summary>
        /// Removes the selected waypoint. Unlike DeleteWaypoint, a bad selection throws. The
        /// selection is not moved, so after removing the last entry it points one past the end.
        /// </summary>
        public void DeleteCurrentWaypoint()
        {
            if (MainView.MissionLocked)
            {
                return;
            }
            if (_selectedWaypoint < 0 || _selectedWaypoint >= missionOriginator._waypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }
            int _delIndex = _selectedWaypoint;
            missionOriginator._waypoints.RemoveAt(_delIndex);
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Remove, ItemID = _delIndex });
        }

        /// <summary>
        /// Removes a waypoint while the mission is not locked. Out-of-range indexes are ignored
        /// without an exception, and silent skips change reporting.
        /// </summary>
        public void DeleteWaypoint(int index, bool silent = false)
        {
            if (MainView.MissionLocked)
            {
                return;
            }
            if (index < 0 || index >= missionOriginator._waypoints.Count)
            {
                return;
            }
            int _delIndex = index;
            missionOriginator._waypoints.RemoveAt(_delIndex);
            if (silent)
            {
                return;
            }
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Remove, ItemID = _delIndex });
        }
        
        /// <summary>
        /// Inserts a plain waypoint just before the selected one and returns where it went, or 0
        /// when nothing was inserted. Without newPoint, it is placed halfway between the nearest
        /// earlier positioned item and the selected item, at their mean altitude. _selectedWaypoint
        /// is used as the insert position and may be moved back first.
        /// </summary>
        public int InsertWaypointBefore(PointLatLngAlt newPoint = null)
        {
            if (MainView.MissionLocked)
            {
                return 0;
            }

            // The selected item must have an entry before it, so selecting 0 (or an empty
            // selection) throws.
            if (_selectedWaypoint - 1 < 0)
            {
                throw new IndexOutOfRangeException();
            }

            int countOffSet = 1;
            Locationwp bWp = missionOriginator._waypoints[_selectedWaypoint - 1].Waypoint;

            int i = _selectedWaypoint - 1;

            int jumpCount = 0;
            // Searches backwards for the nearest item with a valid position to use as the start
            // point. If none is found, the item just before the selection is used as it stands.
            while (i >= 0)
            {
                //Waypoint+1 has a jump instruction, then it can't be used as reference
                if (missionOriginator._waypoints[i].Waypoint.id == 189)
                    ++jumpCount;

                // An item with id 189 is counted even when it is the positioned item that ends the
                // search.
                if (Common.isValidPosition(missionOriginator._waypoints[i].Waypoint))
                {
                    bWp = missionOriginator._waypoints[i].Waypoint;
                    // A survey or corridor entry is represented by its last generated point, since
                    // the vehicle leaves the grid there.
                    if (bWp.id == (ushort)Altmode.Corridor ||
                        bWp.id == (ushort)Altmode.Grid)
                    {
                        bWp.lat = missionOriginator._waypoints[i].Grid.Last().Lat;
                        bWp.lng = missionOriginator._waypoints[i].Grid.Last().Lng;
                        bWp.alt = (float)missionOriginator._waypoints[i].Grid.Last().Alt;
                    }
                    break;                  
                }
                ++countOffSet;
                --i;
            }

            // The end point is the selected entry's own anchor waypoint, even when it is a grid or
            // has no valid position.
            Locationwp aWp = missionOriginator._waypoints[_selectedWaypoint].Waypoint;

            // The new waypoint starts as a copy of the start waypoint, so it keeps that item's
            // frame and any field not overwritten below.
            Locationwp newWP = bWp;

            newWP.id = (ushort)MAV_CMD.WAYPOINT;

            PointLatLngAlt bPoint = new PointLatLngAlt(bWp.lat, bWp.lng, bWp.alt);    //B
            PointLatLngAlt aPoint = new PointLatLngAlt(aWp.lat, aWp.lng, aWp.alt);    //A

            // For example, a start at 100 and an end at 140 give 120; the position is half the
            // great-circle distance along the start-to-end bearing.
            double newAltitude = bPoint.Alt + ((aPoint.Alt - bPoint.Alt) / 2);
            double bearing = bPoint.GetBearing(aPoint);
            double distance = bPoint.GetDistance(aPoint);

            // A supplied point sets position and altitude directly, and the midpoint is not used.
            // Both paths reset p1 to p4 to plain waypoint values.
            if (newPoint == null)
            {
                newPoint = bPoint.newpos(bearing, distance / 2);

                newWP.lat = newPoint.Lat;
                newWP.lng = newPoint.Lng;
                newWP.alt = (float)newAltitude;
                newWP.p1 = 0;
                newWP.p2 = 0;
                newWP.p3 = 0;
                newWP.p4 = float.NaN;
            }
            else
            {
                newWP.lat = newPoint.Lat;
                newWP.lng = newPoint.Lng;
                newWP.alt = (float)newPoint.Alt;
                newWP.p1 = 0;
                newWP.p2 = 0;
                newWP.p3 = 0;
                newWP.p4 = float.NaN;
            }

            // The selection, which is also the insert position, is moved back by the number of
            // id-189 items seen. For example, selection 5 with one such item inserts at 4.
            if (jumpCount > 0)
            {
                _selectedWaypoint = _selectedWaypoint - jumpCount;
            }
            // If that moves it below 0, nothing is inserted, 0 is returned, and the lowered
            // selection is kept.
            if (_selectedWaypoint < 0)
                return 0;

            // Inserting at the selection index pushes the previously selected entry one place
            // later, while _selectedWaypoint now points at the new waypoint.
            missionOriginator._waypoints.Insert(_selectedWaypoint, new SimpleMissionItem
            {
                Waypoint = newWP,
            });

            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Insert, ItemID = _selectedWaypoint });
            return _selectedWaypoint;
        }

        /// <summary>
        /// Inserts a plain waypoint after the selected one, halfway to the next item with a valid
        /// position and at the mean altitude, and returns the new index or 0 when the mission is
        /// locked.
        /// </summary>
        public int InsertWaypointAfter()
        {
            if (MainView.MissionLocked)
            {
                return 0;
            }
            // The selected item needs a following entry, so selecting the last entry throws.
            if (_selectedWaypoint + 1 >= missionOriginator._waypoints.Count)
            {
                throw new IndexOutOfRangeException();
            }
            // The start point is the selected entry's own anchor waypoint; unlike
            // InsertWaypointBefore, no grid end point is used here.
            Locationwp bWp = missionOriginator._waypoints[_selectedWaypoint].Waypoint;
            int countOffSet = 0;
            int i = _selectedWaypoint + 1;
            Locationwp aWp = missionOriginator._waypoints[_selectedWaypoint + 1].Waypoint;
            int jumpCount = 0;
            // Searches forward from the next entry. If nothing positioned is found, i ends equal
            // to the entry count and the end point stays the next entry's raw waypoint.
            while (i < missionOriginator._waypoints.Count)
            {
                //Waypoint+1 has a jump instruction, then it can't be used as reference
                if (missionOriginator._waypoints[i].Waypoint.id == 189)
                    ++jumpCount;

                if (Common.isValidPosition(missionOriginator._waypoints[i].Waypoint))
                {
                    aWp = missionOriginator._waypoints[i].Waypoint;
                    // A survey or corridor entry is represented by its first generated point,
                    // where the vehicle enters the grid.
                    if (aWp.id == (ushort)Altmode.Corridor ||
                        aWp.id == (ushort)Altmode.Grid)
                    {
                        aWp.lat = missionOriginator._waypoints[i].Grid.First().Lat;
                        aWp.lng = missionOriginator._waypoints[i].Grid.First().Lng;
                        aWp.alt = (float)missionOriginator._waypoints[i].Grid.First().Alt;
                    }
                    break;
                }
                ++i;
                ++countOffSet;
            }

            Locationwp newWP = bWp;

            newWP.id = (ushort)MAV_CMD.WAYPOINT;

            PointLatLngAlt bPoint = new PointLatLngAlt(bWp.lat, bWp.lng, bWp.alt);    //A
            PointLatLngAlt aPoint = new PointLatLngAlt(aWp.lat, aWp.lng, aWp.alt);    //B

            // The midpoint is computed the same way as in InsertWaypointBefore: half the
            // great-circle distance along the bearing, at the average altitude.
            double newAltitude = bPoint.Alt + ((aPoint.Alt - bPoint.Alt) / 2);
            double bearing = bPoint.GetBearing(aPoint);
            double distance = bPoint.GetDistance(aPoint);

            PointLatLng newPoint = (PointLatLng)bPoint.newpos(bearing, distance / 2);

            newWP.lat = newPoint.Lat;
            newWP.lng = newPoint.Lng;
            newWP.alt = (float)newAltitude;

            newWP.p1 = 0;
            newWP.p2 = 0;
            newWP.p3 = 0;
            newWP.p4 = float.NaN;

            // When positionless entries were skipped, or none was found, the new waypoint goes in
            // front of the found entry instead of right after the selection. For example, with
            // selection 2, positionless entries 3 and 4, and a positioned entry 5, it is inserted
            // at 5.
            if (Math.Abs(_selectedWaypoint - i) > 1)
            {
                // That index is moved back by the number of id-189 entries seen in the forward
                // search.
                if (jumpCount > 0 && i > 0)
                {
                    i  -= jumpCount;
                }
                missionOriginator._waypoints.Insert(i, new SimpleMissionItem
                {
                    Waypoint = newWP,
                });

                OnCollectionChanged(missionOriginator._waypoints, 
                    new CollectionChangedEventArguments() { Action = Action.Insert, ItemID = i });
                return i;
            }
            // Adjacent case: the found entry directly follows the selection, so the waypoint goes
            // between them.
            missionOriginator._waypoints.Insert(_selectedWaypoint + 1,
                new SimpleMissionItem
                {
                    Waypoint = newWP,
                });
            // In this branch the reported ItemID is the selection index, while the return value is
            // the index the waypoint was inserted at.
            OnCollectionChanged(missionOriginator._waypoints, 
                new CollectionChangedEventArguments() { Action = Action.Insert, ItemID = _selectedWaypoint });

            return _selectedWaypoint + 1;
        }

        /// <summary>
        /// Reverses waypoint order while the mission is not locked, then swaps VTOL landing and
        /// takeoff at the ends. The old landing becomes the first item and a takeoff, and the old
        /// takeoff becomes the last item and a landing.
        /// </summary>
        public void ReverseMission()
        {
            /*
             * Reversing a mission with a grid inside might give reference
             * problems since the grid system uses the items position as reference
             * It's necessary to convert waypoints to grid after the mission has been
             * reversed.
            */
            if (MainView.MissionLocked)
            {
                return;
            }
            if (missionOriginator._waypoints.Count > 0)
            {
                // Reversed in place, so survey and corridor entries keep their own internal
                // direction.
                missionOriginator._waypoints.Reverse();

                // This runs before the last item is converted, so its takeoff altitude can still
                // be read as the altitude for the new first takeoff.
                if (missionOriginator._waypoints[0].Waypoint.id == (ushort)MAV_CMD.VTOL_LAND)
                {
                    ModifyCommand(0, (ushort)MAV_CMD.VTOL_TAKEOFF);
                    // Default takeoff altitude when the old takeoff, now last, cannot provide one.
                    float alt = 35;
                    if (missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.id == (ushort)MAV_CMD.VTOL_TAKEOFF)
                    {
                        alt = missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.alt;
                    }
                    if (missionOriginator._waypoints[0].Waypoint.alt == 0)
                        ModifyAltitude(0, alt);
                }

                // Each ModifyCommand and ModifyAltitude call reports its own Modify, so a reverse
                // can store several undo steps before the final Reverse report.
                if (missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.id == (ushort)MAV_CMD.VTOL_TAKEOFF)
                {
                    ModifyCommand(missionOriginator._waypoints.Count - 1, (ushort)MAV_CMD.VTOL_LAND);
                    if (missionOriginator._waypoints[missionOriginator._waypoints.Count - 1].Waypoint.alt > 0)
                        ModifyAltitude(missionOriginator._waypoints.Count - 1, 0);
                }

                OnCollectionChanged(missionOriginator._waypoints, 
                    new CollectionChangedEventArguments() { Action = Action.Reverse, ItemID = -1 });
            }
        }

        /// <summary>
        /// Flattens the active fences into MAVLink fence items; inactive fences stay only in the
        /// planner. For example, an active 4-vertex polygon plus an active circle gives 5 items.
        /// Fence ids other than polygon vertices and circles are left out.
        /// </summary>
        public List<Locationwp> GeneratePlainFences()
        {
            List<Locationwp> plainFences = new List<Locationwp>();

            // fences
            foreach (var geofence in missionOriginator._geofences)
            {
                // The active flag decides what is uploaded, which also matches which fences
                // mergeVehicleFencesIntoPlanner compares with the vehicle.
                if (geofence.active)
                {
                    if (geofence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION || geofence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION)
                    {
                        // A polygon becomes one item per vertex in order, each a copy of the fence
                        // waypoint with that vertex's lat/lng.
                        for (int ni = 0; ni < geofence.Bounds.Count; ni++)
                        {
                            PointLatLng p1 = (PointLatLng)geofence.Bounds[ni];
                            Locationwp temp = geofence.Waypoint;
                            temp.lat = p1.Lat;
                            temp.lng = p1.Lng;
                            // Every vertex item carries the total vertex count, which
                            // applyDownloadedFences uses to group vertices back into one polygon.
                            temp.p1 = (ushort)geofence.Bounds.Count();
                            temp.frame = (byte)MAV_FRAME.GLOBAL;
                            plainFences.Add(temp);
                        }
                    }
                    else if (geofence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION || geofence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION)
                    {
                        // A circle goes out as its stored waypoint: centre in lat/lng and radius
                        // in p1.
                        Locationwp temp = geofence.Waypoint;
                        plainFences.Add(temp);
                    }
                }
            }
            return plainFences;
        }

        /// <summary>
        /// Rally points are sent as RALLY_POINT items in the GLOBAL frame, whatever id and frame
        /// they were stored with. Since rally points have no active flag, all of them are included.
        /// </summary>
        public List<Locationwp> GeneratePlainRallyPoints()
        {
            List<Locationwp> plainRPs = new List<Locationwp>();

            // rally points
            foreach (var rally in missionOriginator._rallypoints)
            {
                var loc = rally.Waypoint;
                loc.id = (ushort)MAV_CMD.RALLY_POINT;
                loc.frame = (byte)MAV_FRAME.GLOBAL;
                plainRPs.Add(loc);
            }

            return plainRPs;
        }

        /// <summary>
        /// Copies a whole object graph by serializing it with BinaryFormatter into memory and
        /// reading it back, so the copy shares no references with the source. Every type in the
        /// graph must be marked serializable or Serialize throws.
        /// </summary>
        public static object DeepClone(object obj)
        {
            object objResult = null;
            using (var ms = new MemoryStream())
            {
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, obj);

                ms.Position = 0;
                objResult = bf.Deserialize(ms);
            }
            return objResult;
        }

        /// <summary>
        /// Builds the flat item list sent to the vehicle and used for CSV export and distance
        /// totals. Survey and corridor entries are expanded into their generated items, and every
        /// item's frame is passed through Common.getWaypointFrame for its command.
        /// </summary>
        public List<Locationwp> GeneratePlainMission()
        {
            List<Locationwp> plainWPs = new List<Locationwp>();
            Locationwp[] wps;

            // Works on a deep copy of the waypoint list, so anything GenerateWaypoints changes on
            // an item stays in the copy.
            var wpsTmp = (List<GenericMissionItem>)DeepClone(missionOriginator._waypoints);

            // waypoints
            foreach (var item in wpsTmp)
            {
                // The id, not the item class, decides expansion, the same rule UpdateWaypointTags
                // uses, which keeps tags and flattened indexes aligned.
                switch (item.Waypoint.id)
                {
                    case ((ushort)Altmode.Grid):
                    case ((ushort)Altmode.Corridor):
                        plainWPs.AddRange(item.GenerateWaypoints());
                        break;
                    default:
                        plainWPs.Add(item.Waypoint);
                        break;
                }
            }

            wps = plainWPs.ToArray();

            // Frames are rewritten after expansion, so generated grid items get adjusted as well.
            for (int i = 0; i < wps.Length; i++)
            {
                wps[i].frame = (byte)Common.getWaypointFrame(wps[i].id, (MavFrame)wps[i].frame);
            }

            return new List<Locationwp>(wps);
        }

        /// <summary>
        /// Cancels the current transfer. The wait loops in DownloadWPS and UploadWPS stop at their
        /// next 25 ms check and the method then returns false.
        /// </summary>
        public void DoCancel()
        {
            SyncInProgress = false;

            cancelationToken.Cancel();
        }

        /// <summary>
        /// After a fence upload, the vehicle snapshot becomes deep copies of the active fences, so
        /// later edits in the planner do not alter what is recorded as on the vehicle.
        /// </summary>
        private void markFencesUploaded()
        {
            List<GeoFence> uploaded = new List<GeoFence>();
            foreach (var fence in missionOriginator._geofences)
            {
                if (fence.active)
                {
                    uploaded.Add((GeoFence)DeepClone(fence));
                }
            }
            VehicleFences = uploaded;
            FencesReadFromVehicleAt = DateTime.Now;
        }

        /// <summary>
        /// Rebuilds fence objects from the flat items the vehicle returned, stores them as the
        /// vehicle snapshot and, when asked, merges them into the planner list.
        /// </summary>
        private void applyDownloadedFences(Locationwp[] waypoints, bool replacePlannerList)
        {
            List<GeoFence> downloaded = new List<GeoFence>();
            for (int i = 0; i < waypoints.Count(); i++)
            {
                // Every item starts a new fence. Polygon vertices after the first are consumed by
                // the inner loop below, so they do not start fences of their own.
                GeoFence fence = new GeoFence(waypoints[i]);
                if (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION || fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION)
                {
                    // The vertex count is carried in p1 of each polygon item
                    fence.Bounds.Add(new PointLatLngAlt(fence.Waypoint.lat, fence.Waypoint.lng, fence.Waypoint.alt));
                    // Reads p1 - 1 more vertices, bounded by the array length. For example,
                    // [polygon vertex with p1 = 3, vertex, vertex, circle] gives a 3-vertex
                    // polygon and a circle. The ids of the consumed items are not checked.
                    for (int ni = 1; ni < fence.Waypoint.p1 && i + 1 < waypoints.Length; ni++)
                    {
                        Locationwp gf = waypoints[++i];
                        fence.Bounds.Add(new PointLatLngAlt(gf.lat, gf.lng, gf.alt));
                    }
                }
                downloaded.Add(fence);
            }

            VehicleFences = downloaded;
            FencesReadFromVehicleAt = DateTime.Now;

            // Only DownloadWPS passes true. RefreshFencesFromVehicle only updates VehicleFences.
            if (replacePlannerList)
            {
                mergeVehicleFencesIntoPlanner(downloaded);
            }
        }

        /// <summary>
        /// Replaces the planner's fences with a merged list. Inactive local fences are kept as they
        /// are, active ones are kept only if the vehicle still has a fence of the same shape, and
        /// vehicle fences that match nothing are appended. The list is replaced without an event;
        /// the caller reports the change.
        /// </summary>
        private void mergeVehicleFencesIntoPlanner(List<GeoFence> vehicleFences)
        {
            // Only the active fences are synced with the vehicle, the local zones stay where they are
            List<GeoFence> merged = new List<GeoFence>();
            List<GeoFence> used = new List<GeoFence>();
            int updated = 0;
            int removedOnVehicle = 0;
            int keptLocal = 0;

            // Local order is preserved in the result, and vehicle-only fences follow after all
            // local ones.
            foreach (var local in missionOriginator._geofences)
            {
                if (!local.active)
                {
                    merged.Add(local);
                    keptLocal++;
                    continue;
                }

                // Each vehicle fence can match only one local fence. For example, with two
                // identical active local fences and one vehicle fence, the first is updated and
                // the second counts as removed.
                var match = vehicleFences.Find(v => !used.Contains(v) && isSameFenceShape(local, v));
                // An active local fence without a match is left out of the merged list.
                if (match == null)
                {
                    // Present before and gone now, the vehicle deleted it
                    removedOnVehicle++;
                    continue;
                }

                // The match is recorded before the local fence is updated, so later local fences
                // cannot claim it.
                used.Add(match);
                // Keep the local name and active state, take anything the vehicle changed
                local.Waypoint = match.Waypoint;
                local.Bounds = match.Bounds;
                merged.Add(local);
                updated++;
            }

            int added = 0;
            // Vehicle fences that matched no local fence are added as new fences, taking the
            // object built from the download.
            foreach (var vehicleFence in vehicleFences)
            {
                if (!used.Contains(vehicleFence))
                {
                    merged.Add(vehicleFence);
                    added++;
                }
            }

            // The originator gets a new list instance. References to the previous list kept
            // elsewhere no longer see the planner's fences.
            missionOriginator._geofences = merged;
            MessageColorManager.AddMessage(
                String.Format(
                    "Geofences from vehicle: {0} updated, {1} new, {2} removed. {3} local zones kept.",
                    updated, added, removedOnVehicle, keptLocal),
                "GCS", "", "DockMessages", false);
        }

        // Two fences match when they are of the same type and their centres lie within the
        // tolerance; circles must also have about the same radius, polygons the same vertex count
        private static bool isSameFenceShape(GeoFence a, GeoFence b)
        {
            // Different commands (circle versus polygon, or inclusion versus exclusion) never
            // match.
            if (a.Waypoint.id != b.Waypoint.id)
            {
                return false;
            }
            // Circles are compared by centre distance and by radius in p1. For example, radius 100
            // against 100.8 matches, but 100 against 102 does not.
            if (a.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION || a.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION)
            {
                PointLatLngAlt ca = new PointLatLngAlt(a.Waypoint.lat, a.Waypoint.lng, 0);
                PointLatLngAlt cb = new PointLatLngAlt(b.Waypoint.lat, b.Waypoint.lng, 0);
                return ca.GetDistance(cb) <= FenceMatchToleranceM
                       && Math.Abs(a.Waypoint.p1 - b.Waypoint.p1) <= FenceRadiusToleranceM;
            }
            // Any other id is compared as a polygon, and needs both vertex lists present.
            if (a.Bounds == null || b.Bounds == null)
            {
                return false;
            }
            if (a.Bounds.Count != b.Bounds.Count || a.Bounds.Count == 0)
            {
                return false;
            }
            // Polygons with the same vertex count match when their vertex averages lie within the
            // tolerance. The vertex positions themselves are not compared one by one.
            return fenceCentre(a).GetDistance(fenceCentre(b)) <= FenceMatchToleranceM;
        }

        /// <summary>
        /// Plain mean of the vertex latitudes and longitudes, not the area centroid. The fence must
        /// have at least one vertex; isSameFenceShape checks this before calling.
        /// </summary>
        private static PointLatLngAlt fenceCentre(GeoFence fence)
        {
            double lat = 0;
            double lng = 0;
            foreach (var point in fence.Bounds)
            {
                lat += point.Lat;
                lng += point.Lng;
            }
            return new PointLatLngAlt(lat / fence.Bounds.Count, lng / fence.Bounds.Count, 0);
        }

        /// <summary>
        /// Reads the fences off the vehicle into the preview list, the planner list stays untouched.
        /// </summary>
        public void RefreshFencesFromVehicle()
        {
            // Skipped while a transfer holds the sync lock or when there is no open connection.
            // This method does not take the lock itself.
            if (SyncInProgress || MainView.MavConnection == null || !MainView.MavConnection.IsConnected)
            {
                return;
            }
            try
            {
                MissionMavlinkController mc = new MissionMavlinkController(MainView.MavConnection);
                // The callback fills only the preview snapshot. On failure nothing changes and the
                // previous snapshot stays.
                mc.LoadFromVehicle(MavMissionType.Fence, delegate (bool result, Locationwp[] waypoints)
                {
                    if (result)
                    {
                        applyDownloadedFences(waypoints, false);
                    }
                });
            }
            catch (Exception e)
            {
                MainView.log.Warning("Reading geofences from vehicle failed.", e);
            }
        }

        /// <summary>
        /// Downloads mission, fences and rally points in that order on the calling thread, and
        /// blocks until each finishes, is cancelled, or the link drops. It returns false when
        /// another transfer is running, after a cancel, or on disconnect.
        /// </summary>
        public bool DownloadWPS(ProgressBar progressBar)
        {
            // Check if there is a mission download already in progress, If there is a download in progress, then return false
            if (SyncInProgress)
                return false;
            // Taken before any request, so a second call during this download returns false right
            // away.
            SyncInProgress = true;

            // A fresh token per transfer, so a cancel from an earlier transfer does not end this
            // one.
            cancelationToken = new CancellationTokenSource();

            MissionMavlinkController mc = new MissionMavlinkController(MainView.MavConnection);

            // Handle progressbar update event from Mission controller
            mc.OnProgressReport += (s, progress) => { ControlPropertyHelper.SetControlPropertyThreadSafe(progressBar, "Value", progress); };

            // Handle message update event from Mission controller
            mc.OnMessagePosted += (s, message) => { MessageColorManager.AddMessage(message, "GCS", "", "DockMessages", false); };

            // Set from the controller callbacks and polled below; it is reset before each stage
            // because all three callbacks share it.
            bool downloadFinished = false;

            /*
             * Downloads waypoints from the UAV
             * */
            mc.LoadFromVehicle(MavMissionType.Mission, delegate (bool result, Locationwp[] waypoints)
            {
                // Set if mission is downloaded or not
                if (result)
                {
                    // Convert base waypoint type to parsed waypoint type
                    List<GenericMissionItem> genericList = new List<GenericMissionItem>();
                    foreach (var waypoint in waypoints)
                    {
                        genericList.Add(new SimpleMissionItem(new PointLatLngAlt(waypoint.lat, waypoint.lng, waypoint.alt))
                        {
                            Waypoint = waypoint
                        });
                    }
                    // The downloaded items replace the planner list wholesale as plain items, so
                    // survey and corridor entries come back as their expanded waypoints.
                    missionOriginator._waypoints = new List<GenericMissionItem>(genericList);
                    downloadFinished = true;
                    _isDirty = false;
                }
                else
                {
                    // A failed stage cancels the token, which ends this stage's wait. The fence
                    // and rally stages are still requested afterwards.
                    DoCancel();
                }
            });

            /* Check for mission download is finished or not, else sleeps the thread 25ms */
           
            while (downloadFinished == false)
            {
                // On a cancel the loop breaks and the later stages still run; the method then
                // returns false.
                if (cancelationToken.IsCancellationRequested)
                    break;
                else if (!MainView.MavConnection.IsConnected)
                {
                    DoCancel();
                    return false;
                }

                Thread.Sleep(25);
            }

            // Stage two: fences, merged into the planner list by applyDownloadedFences.
            downloadFinished = false;
            mc.LoadFromVehicle(MavMissionType.Fence, delegate (bool result, Locationwp[] waypoints)
            {
                if (result)
                {
                    // Merging changes the planner list; the final Load report below announces it
                    // together with the mission.
                    applyDownloadedFences(waypoints, true);
                    downloadFinished = true;
                }
                else
                {
                    DoCancel();
                }
            });

            while (downloadFinished == false)
            {
                if (cancelationToken.IsCancellationRequested)
                    break;
                else if (!MainView.MavConnection.IsConnected)
                {
                    DoCancel();
                    return false;
                }

                Thread.Sleep(25);
            }

            /*
             * Loading rally points here
             */

            downloadFinished = false;
            // Stage three: rally points. A failure here only posts a warning and does not cancel,
            // so the mission and fences already downloaded are kept.
            mc.LoadFromVehicle(MavMissionType.Rally, delegate (bool result, Locationwp[] waypoints)
            {
                if (result)
                {
                    applyDownloadedRallyPoints(waypoints);
                }
                else
                {
                    MessageColorManager.AddMessage(
                        mc.LastMissionResult == MavMissionResult.Unsupported
                            ? "Vehicle does not support rally points"
                            : "Rally points download failed",
                        "GCS", "Warning", "DockMessages", false);
                }
                // Set on both success and failure, so the wait ends either way.
                downloadFinished = true;
            });

            while (downloadFinished == false)
            {
                if (cancelationToken.IsCancellationRequested)
                    break;
                else if (!MainView.MavConnection.IsConnected)
                {
                    DoCancel();
                    return false;
                }

                Thread.Sleep(25);
            }

            // One Load report covers all three lists: it marks the change, refreshes home and
            // tags, and lets the Caretaker load the state if its history is empty.
            OnCollectionChanged(this, new CollectionChangedEventArguments() { Action = Action.Load , ItemID = this._selectedWaypoint});

            SyncInProgress = false;

            // True unless something cancelled the token during any stage.
            return !cancelationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Replaces the rally list with the vehicle's points and stamps the time, which marks the
        /// local list as matching the vehicle.
        /// </summary>
        private void applyDownloadedRallyPoints(Locationwp[] waypoints)
        {
            List<RallyPoint> rallypoints = new List<RallyPoint>();
            foreach (var waypoint in waypoints)
            {
                rallypoints.Add(new RallyPoint(waypoint));
            }
            missionOriginator._rallypoints = rallypoints;
            RallyPointsOnVehicleAt = DateTime.Now;
        }

        /// <summary>
        /// Uploads fences, then the mission, then rally points, blocking the caller like
        /// DownloadWPS. It returns false if a transfer is already running or the token was
        /// cancelled. Unlike the download, these waits do not check the connection.
        /// </summary>
        public bool UploadWPS(ProgressBar progressBar)
        {
            // Check if there is a mission upload already in progress, If there is a upload in progress, then return false
            if (SyncInProgress)
                return false;
            SyncInProgress = true;

            cancelationToken = new CancellationTokenSource();

            // The mission is flattened before any transfer starts, so edits made during the upload
            // are not sent.
            List<Locationwp> wpl = GeneratePlainMission();
            MissionMavlinkController mc = new MissionMavlinkController(MainView.MavConnection);

            bool uploadFinished = false;

            // Handle progressbar update event from Mission controller
            mc.OnProgressReport += (s, progress) => { ControlPropertyHelper.SetControlPropertyThreadSafe(progressBar, "Value", progress); };

            // Handle message update event from Mission controller
            mc.OnMessagePosted += (s, message) =>
            {
                MessageColorManager.AddMessage(message, "GCS", "", "DockMessages", false);
                // A controller message starting with "Error" ends whichever wait is active at that
                // moment, because every stage shares uploadFinished.
                if (message != null && message.StartsWith("Error"))
                {
                    uploadFinished = true; // unblock the wait loop below too
                }
            };

            // With the C3 setting an empty fence list is uploaded
            bool noFencesForC3 = Settings.ForC3;
            // With Settings.ForC3 the vehicle's fence list is replaced by an empty one, and the
            // planner fences are left as they are.
            List<Locationwp> fenceItems = noFencesForC3
                ? new List<Locationwp>()
                : GeneratePlainFences();
            // A failed fence upload cancels the token, so the mission and rally stages below are
            // still requested but the method returns false.
            mc.WriteMissionItems(MavMissionType.Fence, fenceItems,
                delegate (bool result, int count)
                {
                    if (result)
                    {
                        if (noFencesForC3)
                        {
                            VehicleFences = new List<GeoFence>();
                            FencesReadFromVehicleAt = DateTime.Now;
                        }
                        else
                        {
                            markFencesUploaded();
                        }
                        uploadFinished = true;
                    }
                    else
                    {
                        DoCancel();
                    }
                }, false);

            // Fence wait: ends on success, cancel or an "Error" message.
            while (uploadFinished == false)
            {
                if (cancelationToken.IsCancellationRequested)
                    break;

                Thread.Sleep(25);
            }

            // Cleared before the next stage, because an "Error" message may already have set it.
            uploadFinished = false;
            // The mission is written as the flat list, so grids are sent as their generated items.
            mc.WriteMissionItems(MavMissionType.Mission, wpl,
                delegate (bool result, int count)
                {
                    if (result)
                    {
                        uploadFinished = true;
                        MessageColorManager.AddMessage(String.Format("Uploaded {0} waypoints.", count), "GCS", "", "DockMessages", false);
                        _isDirty = false;
                    }
                    else
                    {
                        DoCancel();
                    }
                }, false);

            while (uploadFinished == false)
            {
                if (cancelationToken.IsCancellationRequested)
                    break;
                Thread.Sleep(25);
            }

            uploadFinished = false;
            List<Locationwp> rallyItems = GeneratePlainRallyPoints();
            bool rallyUploaded = false;
            // Rally points follow the mission. A failure here only warns and leaves the points
            // marked as local-only.
            mc.WriteMissionItems(MavMissionType.Rally, rallyItems,
                delegate (bool result, int count)
                {
                    rallyUploaded = result;
                    if (result && count > 0)
                    {
                        MessageColorManager.AddMessage(String.Format("Uploaded {0} rally points.", count), "GCS", "", "DockMessages", false);
                    }
                    else if (!result)
                    {
                        MessageColorManager.AddMessage(
                            mc.LastMissionResult == MavMissionResult.Unsupported
                                ? "Vehicle does not support rally points, they stay in the GCS only"
                                : "Rally points upload failed, they stay in the GCS only",
                            "GCS", "Warning", "DockMessages", false);
                    }
                    // The callback always ends the wait. rallyUploaded carries the outcome.
                    uploadFinished = true;
                }, false);

            while (uploadFinished == false)
            {
                if (cancelationToken.IsCancellationRequested)
                    break;

                Thread.Sleep(25);
            }
            // If the wait ended by cancellation before the callback, rallyUploaded is still false
            // and the points count as not on the vehicle.
            RallyPointsOnVehicleAt = rallyUploaded ? DateTime.Now : DateTime.MinValue;

            SyncInProgress = false;
            return !cancelationToken.IsCancellationRequested;
        }

        /// <summary>
        ///  Load the mission, geofences and rally points from a QGC plan file (JSON).
        /// </summary>
        /// <param name="file"></param>
        public void LoadFromFile(String file)
        {
            // Reports Reset, so undo history restarts before loading. HomePosition keeps the
            // previous mission's value until the Load report at the end.
            ClearMission(false);
            MissionFilename = file;
            // The selection goes to 0 through the backing value, without the changed event.
            _selectedWaypoint = 0;
            try
            {
                /*
                * Load QGC Waypoints format
                */
                QGPlan mission_obj = JsonConvert.DeserializeObject<QGPlan>(File.ReadAllText(file));

                ImportGeofence(mission_obj);
                ImportRally(mission_obj);
                // Entries are appended in file order. Complex items become survey or corridor
                // entries, and all others become plain items.
                foreach (var cmd in mission_obj.mission.items)
                {

                    if (cmd.type == "ComplexItem")
                    {
                        switch (cmd.complexItemType)
                        {
                            case "corridor":
                                // The anchor sits at the current HomePosition lat/lng, which at
                                // this point is still the previous mission's home. Its real area
                                // comes from the polygon below.
                                var corridorWp = new Locationwp()
                                {
                                    id = (ushort)Altmode.Corridor,
                                    alt = cmd.grid.altitude,
                                    lat = HomePosition.lat,
                                    lng = HomePosition.lng,
                                    frame = mission_obj.version == 1 ? (byte)MavFrame.GlobalRelativeAlt : (byte)cmd.frame,
                                };

                                var CorridorMissionItem = new CorridorMissionItem()
                                {
                                    Waypoint = corridorWp,
                                    Altitude = cmd.grid.altitude,
                                    GridStartPoint = cmd.grid.entryLocation,
                                    Width = cmd.grid.width,
                                    Overshoot = cmd.grid.turnAroundDistance,
                                    isGrid = cmd.grid.isGrid,
                                    DoTerrainFollowing = cmd.grid.doTerrainFollow,
                                    terrain_follow_alt_range_m = cmd.grid.terrainAccuracy,
                                    frame = mission_obj.version == 1 ? (byte)MavFrame.GlobalRelativeAlt : (byte)cmd.frame,
                                };

                                // Polygon vertices are stored as strings and parsed with the
                                // invariant culture. A failed parse leaves 0, and the vertex is
                                // still added.
                                for (int k = 0; k < cmd.polygon.Count; k++)
                                {
                                    float.TryParse(cmd.polygon[k][0], NumberStyles.Any, CultureInfo.InvariantCulture, out float lat);
                                    float.TryParse(cmd.polygon[k][1], NumberStyles.Any, CultureInfo.InvariantCulture, out float lon);
                                    PointLatLngAlt polyp = new PointLatLngAlt(lat, lon, CorridorMissionItem.Altitude);
                                    CorridorMissionItem.Bounds.Add(polyp);
                                    // Position ends as the last polygon vertex.
                                    CorridorMissionItem.Position = polyp;   //Dummy to keep the consistency of the position in the class
                                }

                                CorridorMissionItem.Camera.focalLength = cmd.camera.focalLength;
                                CorridorMissionItem.Camera.sensorHeight = cmd.camera.sensorHeight;
                                CorridorMissionItem.Camera.sensorWidth = cmd.camera.sensorWidth;
                                CorridorMissionItem.Camera.imageHeight = cmd.camera.resolutionHeight;
                                CorridorMissionItem.Camera.imageWidth = cmd.camera.resolutionWidth;
                                CorridorMissionItem.Camera.Overlap = cmd.camera.imageFrontalOverlap;
                                CorridorMissionItem.Camera.Sidelap = cmd.camera.imageSideOverlap;
                                CorridorMissionItem.Camera.CameraPresetName = cmd.camera.name ?? "";
                                // Called after every camera field is set, so derived settings use
                                // the complete camera.
                                CorridorMissionItem.UpdateCameraSettings();

                                CorridorMissionItem.TrigDist = cmd.cameraTriggerDistance;
                                CorridorMissionItem.Spacing = cmd.grid.spacing;

                                missionOriginator._waypoints.Add(CorridorMissionItem);
                                break;
                            case "survey":
                                var surveyWp = new Locationwp()
                                {
                                    id = (ushort)Altmode.Grid,
                                    alt = cmd.grid.altitude,
                                    lat = HomePosition.lat,
                                    lng = HomePosition.lng,
                                    frame = mission_obj.version == 1 ? (byte)MavFrame.GlobalRelativeAlt : (byte)cmd.frame,
                                };

                                var temp = new SurveyMissionItem()
                                {
                                    Waypoint = surveyWp,
                                    Altitude = cmd.grid.altitude,
                                    Altitude2 = cmd.grid.altitude2,
                                    Angle = cmd.grid.angle,
                                    DoCrosspattern = cmd.grid.doCrossPattern,
                                    GridStartPoint = cmd.grid.entryLocation,
                                    Overshoot = cmd.grid.turnAroundDistance,
                                    LaneSeparation = cmd.grid.laneSeparation,
                                    DoTerrainFollowing = cmd.grid.doTerrainFollow,
                                    terrain_follow_alt_range_m = cmd.grid.terrainAccuracy,
                                    frame = mission_obj.version == 1 ? (byte)MavFrame.GlobalRelativeAlt : (byte)cmd.frame,
                                };

                                for (int k = 0; k < cmd.polygon.Count; k++)
                                {
                                    float.TryParse(cmd.polygon[k][0], NumberStyles.Any, CultureInfo.InvariantCulture, out float lat);
                                    float.TryParse(cmd.polygon[k][1], NumberStyles.Any, CultureInfo.InvariantCulture, out float lon);
                                    PointLatLngAlt polyp = new PointLatLngAlt(lat, lon, temp.Altitude);
                                    temp.Bounds.Add(polyp);
                                    temp.Position = polyp;   //Dummy to keep the consistency of the position in the class
                                }

                                temp.Camera.focalLength = cmd.camera.focalLength;
                                temp.Camera.sensorHeight = cmd.camera.sensorHeight;
                                temp.Camera.sensorWidth = cmd.camera.sensorWidth;
                                temp.Camera.imageHeight = cmd.camera.resolutionHeight;
                                temp.Camera.imageWidth = cmd.camera.resolutionWidth;
                                temp.Camera.Overlap = cmd.camera.imageFrontalOverlap;
                                temp.Camera.Sidelap = cmd.camera.imageSideOverlap;
                                temp.Camera.CameraPresetName = cmd.camera.name ?? "";
                                temp.UpdateCameraSettings();

                                temp.TrigDist = cmd.cameraTriggerDistance;
                                temp.Spacing = cmd.grid.spacing;

                                missionOriginator._waypoints.Add(temp);
                                break;
                        }
                    }
                    else
                    {
                        // A simple item's parameter list is read as p1 to p4, then lat, lng and
                        // alt, the same order SaveToFile writes.
                        var wp = new Locationwp()
                        {
                            id = (ushort)cmd.command,
                        };

                        // lat and lng are parsed as double, so coordinates keep full precision,
                        // unlike polygon vertices, which are parsed as float.
                        double.TryParse(cmd._params[4], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.lat);
                        double.TryParse(cmd._params[5], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.lng);
                        float.TryParse(cmd._params[6], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.alt);
                        float.TryParse(cmd._params[0], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.p1);
                        float.TryParse(cmd._params[1], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.p2);
                        float.TryParse(cmd._params[2], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.p3);
                        float.TryParse(cmd._params[3], NumberStyles.Any, CultureInfo.InvariantCulture, out wp.p4);
                        // Files of version 1 are read with a relative-altitude frame for every
                        // item, and later versions use each item's stored frame.
                        wp.frame = mission_obj.version == 1 ? (byte)MavFrame.GlobalRelativeAlt : (byte)cmd.frame;

                        var SimpleMissionItem = new SimpleMissionItem(new PointLatLngAlt(wp.lat, wp.lng, wp.alt))
                        {
                            Waypoint = wp,
                        };

                        missionOriginator._waypoints.Add(SimpleMissionItem);
                    }
                    
                }

           }
           catch (Exception ex)
           {
               MainView.log.Error("Mission: Load mission from file failed", ex);
           }
            // Reported even after a failure, so whatever was read before the error stays loaded
            // and is shown.
            OnCollectionChanged(this, new CollectionChangedEventArguments() { Action = Action.Load, ItemID = -1 });
        }

        /// <summary>
        /// Appends rally points from a plan file as [lat, lng, alt] triples. The list is not
        /// cleared here; LoadFromFile empties it beforehand.
        /// </summary>
        private void ImportRally(QGPlan plan)
        {
            markRallyPointsLocalOnly();
            // A plan without rally point data adds nothing, but the list is still marked
            // local-only.
            if (plan.rallyPoints.points != null)
            {
                foreach (var rally in plan.rallyPoints.points)
                {
                    RallyPoint temp = new RallyPoint(new PointLatLngAlt(rally.point[0], rally.point[1], rally.point[2]));
                    missionOriginator._rallypoints.Add(temp);
                }
            }
        }

        /// <summary>
        /// Appends the plan's polygon and circle fences to the current list; nothing existing is
        /// removed. Polygons are added before circles.
        /// </summary>
        private void ImportGeofence(QGPlan plan)
        {
            if (plan.geoFence.polygons != null)
            {
                foreach (var gfp in plan.geoFence.polygons)
                {
                    GeoFence fence = new GeoFence();
                    fence.Bounds = new List<PointLatLngAlt>();
                    // Vertices are parsed as float with the invariant culture and given altitude
                    // 0. A failed parse leaves a 0 coordinate.
                    for (int k = 0; k < gfp.polygon.Count; k++)
                    {
                        float.TryParse(gfp.polygon[k][0], NumberStyles.Any, CultureInfo.InvariantCulture, out float lat);
                        float.TryParse(gfp.polygon[k][1], NumberStyles.Any, CultureInfo.InvariantCulture, out float lon);
                        PointLatLngAlt gf = new PointLatLngAlt(lat, lon, 0);
                        fence.Bounds.Add(gf);
                    }
                    // The polygon's anchor waypoint gets only an id; its lat/lng stay at their
                    // defaults.
                    var wp = new Locationwp();
                    if (gfp.exclusion)
                    {
                        wp.id = ((ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION);
                    }
                    else
                    {
                        wp.id = ((ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION);
                    }
                    fence.Waypoint = wp;
                    fence.Name = gfp.name;
                    fence.alt_lower_bound_m = gfp.alt_lower_bound_m;
                    fence.alt_upper_bound_m = gfp.alt_upper_bound_m;
                    fence.active = gfp.active;
                    // Equal lower and upper limits, such as both 0 when a file omits them, are
                    // replaced by the GeoFence defaults, and the fence is forced active.
                    if (fence.alt_upper_bound_m == fence.alt_lower_bound_m)
                    {
                        fence.alt_lower_bound_m = GeoFence.DEFAULT_ALT_LOWER_BOUND_M;
                        fence.alt_upper_bound_m = GeoFence.DEFAULT_ALT_UPPER_BOUND_M;
                        fence.active = true;
                    }                    
                    missionOriginator._geofences.Add(fence);
                }
            }
            if (plan.geoFence.circles != null)
            {
                foreach (var gfc in plan.geoFence.circles)
                {
                    GeoFence fence = new GeoFence();
                    fence.Bounds = new List<PointLatLngAlt>();
                    // A circle's parameters are read in the order lat, lng, radius, the order
                    // SaveToFile writes.
                    float.TryParse(gfc._params[0], NumberStyles.Any, CultureInfo.InvariantCulture, out float lat);
                    float.TryParse(gfc._params[1], NumberStyles.Any, CultureInfo.InvariantCulture, out float lon);
                    float.TryParse(gfc._params[2], NumberStyles.Any, CultureInfo.InvariantCulture, out float rad);
                    var wp = new Locationwp();
                    if (gfc.exclusion)
                    {
                        wp.id = ((ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION);
                    }
                    else
                    {
                        wp.id = ((ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION);
                    }
                    wp.lat = lat;
                    wp.lng = lon;
                    wp.p1 = rad; //radius
                    fence.Waypoint = wp;
                    fence.Name = gfc.name;
                    fence.alt_lower_bound_m = gfc.alt_lower_bound_m;
                    fence.alt_upper_bound_m = gfc.alt_upper_bound_m;
                    fence.active = gfc.active;
                    if (fence.alt_upper_bound_m == fence.alt_lower_bound_m)
                    {
                        fence.alt_lower_bound_m = GeoFence.DEFAULT_ALT_LOWER_BOUND_M;
                        fence.alt_upper_bound_m = GeoFence.DEFAULT_ALT_UPPER_BOUND_M;
                        fence.active = true;
                    }
                    missionOriginator._geofences.Add(fence);
                }
            }
        }

        /// <summary>
        /// Appends fences from a plan file to the current mission and leaves waypoints and rally
        /// points as they are. The Load report is raised even when reading fails.
        /// </summary>
        public void ImportGeofenceFromFile(string file)
        {
            //Check geofence QGC  Format
            try
            {
                QGPlan mission_obj = JsonConvert.DeserializeObject<QGPlan>(File.ReadAllText(file));
                ImportGeofence(mission_obj);       
            }
            catch (Exception ex)
            {
                MainView.log.Error("Mission: Load mission from file failed", ex);
            }
            OnCollectionChanged(this, new CollectionChangedEventArguments() { Action = Action.Load, ItemID = -1 });
        }

        /// <summary>
        /// Writes the whole mission as an indented JSON plan of version 2, so reloading uses each
        /// item's stored frame. Errors are logged, not thrown. MissionFilename is updated even if
        /// writing fails, and IsDirty is left as it is.
        /// </summary>
        public void SaveToFile(String file)
        {
            // generate mission

            MissionFilename = file;

            try
            {
                //QGC Format

                QGPlan save_file = new QGPlan();
                save_file.fileType = "Plan";
                save_file.groundStation = "TORSAFEN";
                save_file.version = 2;

                //GeoFence
                save_file.geoFence = new QGGeofence();
                save_file.geoFence.polygons = new List<QGGeofencePolygon>();
                save_file.geoFence.circles = new List<QGGeofenceCircle>();
                // All polygons are written before all circles. A list ordered [circle, polygon]
                // therefore comes back as [polygon, circle] after a save and load.
                foreach (var fence in missionOriginator._geofences)
                {
                    if (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION || fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION)
                    {
                        QGGeofencePolygon gfp = new QGGeofencePolygon();
                        gfp.polygon = new List<List<String>>();
                        gfp.exclusion = (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION) ? true : false;
                        gfp.name = fence.Name;
                        gfp.alt_lower_bound_m = fence.alt_lower_bound_m;
                        gfp.alt_upper_bound_m = fence.alt_upper_bound_m;
                        gfp.active = fence.active;
                        foreach (PointLatLngAlt gf in fence.Bounds)
                        {
                            List<String> vertices = new List<String>();
                            vertices.Add(gf.Lat.ToString(CultureInfo.InvariantCulture));
                            vertices.Add(gf.Lng.ToString(CultureInfo.InvariantCulture));
                            gfp.polygon.Add(vertices);
                        }
                        save_file.geoFence.polygons.Add(gfp);
                    }
                }

                // Circle centre and radius go into the parameter list in the order lat, lng,
                // radius.
                foreach (var fence in missionOriginator._geofences)
                {
                    if (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION || fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION)
                    {
                        QGGeofenceCircle gfc = new QGGeofenceCircle();
                        gfc._params = new List<String>();
                        gfc.exclusion = (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION) ? true : false;
                        gfc.name = fence.Name;
                        gfc.alt_upper_bound_m = fence.alt_upper_bound_m;
                        gfc.alt_lower_bound_m = fence.alt_lower_bound_m;
                        gfc.active = fence.active;
                        gfc._params.Add(fence.Waypoint.lat.ToString(CultureInfo.InvariantCulture));
                        gfc._params.Add(fence.Waypoint.lng.ToString(CultureInfo.InvariantCulture));
                        gfc._params.Add(fence.Waypoint.p1.ToString(CultureInfo.InvariantCulture));
                        save_file.geoFence.circles.Add(gfc);
                    }
                }

                //Rally
                save_file.rallyPoints = new QGRallyPoints();
                save_file.rallyPoints.version = 2;
                save_file.rallyPoints.points = new List<QGRallyPoint>();
                foreach (var toSave in missionOriginator._rallypoints)
                {
                    // Rally latitude and longitude are written as Single, so they lose precision
                    // compared with the stored doubles.
                    save_file.rallyPoints.points.Add(new QGRallyPoint { point = new Single[] { (Single)toSave.Waypoint.lat, (Single)toSave.Waypoint.lng, toSave.Waypoint.alt } });
                }

                //Mission
                save_file.mission = new QGMission();
                save_file.mission.cruiseSpeed = 18;
                save_file.mission.firmwareType = (int)MAV_AUTOPILOT.PX4;
                save_file.mission.hoverSpeed = 5;
                save_file.mission.items = new List<QGMissionItem>();
                save_file.mission.vehicleType = 20; // MAV_TYPE VTOL quadrotor
                save_file.mission.version = 2;

                // Survey and corridor entries are saved as complex items with their settings and
                // outline. Every other entry is saved as a simple item with seven parameters.
                foreach (var wp in missionOriginator._waypoints)
                {
                    switch (wp.Waypoint.id)
                    {
                        case (ushort)Altmode.Grid:
                            {
                                SurveyMissionItem tMItem = wp as SurveyMissionItem;
                                QGMissionItem temp = new QGMissionItem();
                                temp.autoContinue = true;
                                temp.command = wp.Waypoint.id;
                                temp.frame = tMItem.frame;
                                temp.complexItemType = "survey";

                                temp.grid = new QGGrid();
                                temp.polygon = new List<List<String>>();
                                temp.camera = new QGCameraSetting();

                                temp.camera.focalLength = (int)tMItem.Camera.focalLength;
                                temp.camera.sensorHeight = tMItem.Camera.sensorHeight;
                                temp.camera.sensorWidth = tMItem.Camera.sensorWidth;
                                temp.camera.resolutionHeight = (int)tMItem.Camera.imageHeight;
                                temp.camera.resolutionWidth = (int)tMItem.Camera.imageWidth;
                                temp.camera.imageFrontalOverlap = tMItem.Camera.Overlap;
                                temp.camera.imageSideOverlap = tMItem.Camera.Sidelap;
                                temp.camera.name = tMItem.Camera.CameraPresetName;

                                // Several grid values are cast to int when saved (angle,
                                // turnaround, camera focal length and resolution), so fractional
                                // values do not survive a save and load.
                                temp.grid.altitude = (float)tMItem.Altitude;
                                temp.grid.altitude2 = (float)tMItem.Altitude2;
                                temp.grid.doCrossPattern = tMItem.DoCrosspattern;
                                temp.grid.angle = (int)tMItem.Angle;
                                temp.grid.entryLocation = tMItem.GridStartPoint;
                                temp.cameraTriggerDistance = (float)tMItem.TrigDist;
                                temp.grid.spacing = (float)tMItem.Spacing;
                                temp.grid.turnAroundDistance = (int)tMItem.Overshoot;
                                temp.grid.laneSeparation = tMItem.LaneSeparation;
                                temp.grid.doTerrainFollow = tMItem.DoTerrainFollowing;
                                temp.grid.terrainAccuracy = (float)tMItem.terrain_follow_alt_range_m;

                                foreach (PointLatLngAlt point in tMItem.Bounds)
                                {
                                    List<String> vertices = new List<String>();
                                    vertices.Add(point.Lat.ToString(CultureInfo.InvariantCulture));
                                    vertices.Add(point.Lng.ToString(CultureInfo.InvariantCulture));
                                    temp.polygon.Add(vertices);
                                }
                                temp.type = "ComplexItem";
                                save_file.mission.items.Add(temp);
                            }
                            break;
                        case (ushort)Altmode.Corridor:
                            {
                                CorridorMissionItem cMItem = wp as CorridorMissionItem;
                                QGMissionItem temp = new QGMissionItem();
                                temp.autoContinue = true;
                                temp.command = wp.Waypoint.id;
                                temp.frame = cMItem.frame;
                                temp.complexItemType = "corridor";

                                temp.grid = new QGGrid();
                                temp.polygon = new List<List<String>>();
                                temp.camera = new QGCameraSetting();

                                temp.camera.focalLength = (int)cMItem.Camera.focalLength;
                                temp.camera.sensorHeight = cMItem.Camera.sensorHeight;
                                temp.camera.sensorWidth = cMItem.Camera.sensorWidth;
                                temp.camera.resolutionHeight = (int)cMItem.Camera.imageHeight;
                                temp.camera.resolutionWidth = (int)cMItem.Camera.imageWidth;
                                temp.camera.imageFrontalOverlap = cMItem.Camera.Overlap;
                                temp.camera.imageSideOverlap = cMItem.Camera.Sidelap;
                                temp.camera.name = cMItem.Camera.CameraPresetName;

                                temp.grid.altitude = (float)cMItem.Altitude;
                                temp.grid.entryLocation = cMItem.GridStartPoint;
                                temp.cameraTriggerDistance = (float)cMItem.TrigDist;
                                temp.grid.spacing = (float)cMItem.Spacing;
                                temp.grid.width = (int)cMItem.Width;
                                temp.grid.turnAroundDistance = (int)cMItem.Overshoot;
                                temp.grid.isGrid = cMItem.isGrid;
                                temp.grid.doTerrainFollow = cMItem.DoTerrainFollowing;
                                temp.grid.terrainAccuracy = (float)cMItem.terrain_follow_alt_range_m;

                                foreach (PointLatLngAlt point in cMItem.Bounds)
                                {
                                    List<String> vertices = new List<String>();
                                    vertices.Add(point.Lat.ToString(CultureInfo.InvariantCulture));
                                    vertices.Add(point.Lng.ToString(CultureInfo.InvariantCulture));
                                    temp.polygon.Add(vertices);
                                }
                                temp.type = "ComplexItem";
                                save_file.mission.items.Add(temp);
                            }
                            break;
                          default:
                            {
                                QGMissionItem temp = new QGMissionItem();
                                temp.autoContinue = true;
                                temp.command = wp.Waypoint.id;
                                temp.frame = wp.Waypoint.frame;
                                temp._params = new List<String>();
                                temp._params.Add(wp.Waypoint.p1.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.p2.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.p3.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.p4.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.lat.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.lng.ToString(CultureInfo.InvariantCulture));
                                temp._params.Add(wp.Waypoint.alt.ToString(CultureInfo.InvariantCulture));
                                temp.type = "SimpleItem";
                                save_file.mission.items.Add(temp);
                            }
                            break;
                    }                    
                }
                // Saved as three strings: lat, lng and alt.
                save_file.mission.plannedHomePosition = new List<String>();
                save_file.mission.plannedHomePosition.Add(HomePosition.lat.ToString(CultureInfo.InvariantCulture));
                save_file.mission.plannedHomePosition.Add(HomePosition.lng.ToString(CultureInfo.InvariantCulture));
                save_file.mission.plannedHomePosition.Add(HomePosition.alt.ToString(CultureInfo.InvariantCulture));                  
                // Nothing is written to disk until the whole plan has been built, so an error
                // while building leaves an existing file untouched.
                File.WriteAllText(file, JsonConvert.SerializeObject(save_file, Newtonsoft.Json.Formatting.Indented));
            }
            catch (Exception ex)
            {
                MainView.log.Error("Mission: Save mission to file failed", ex);
            }
        }

        /// <summary>
        /// Writes a string to the stream as UTF-8 bytes. A null stream is ignored.
        /// </summary>
        private void addCSVText(FileStream fs, string value)
        {
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            // Add some information to the file.
            if (fs != null)
            {
                fs.Write(info, 0, info.Length);
            }
        }

        /// <summary>
        /// Exports the flattened mission as semicolon-separated rows of number, latitude, longitude
        /// and altitude in metres and feet. Items without a valid position are skipped.
        /// </summary>
        public void SaveToFile_CSV(String file)
        {
            using (FileStream fs = File.Create(file))
            {
                //No QGC Format but widely compatible and easy to use
                addCSVText(fs, "Waypoint #;Lattitude;Longitude;AMSL(meter);AMSL(feets);\r\n");
                // Flattening expands grids and remaps frames first, so the frame tested below is
                // the remapped one.
                List<Locationwp> mlist = GeneratePlainMission();
                int number = 0;
                foreach (Locationwp wp in mlist)
                {
                    // Numbering counts only exported rows, so it can differ from the item indexes.
                    if (Common.isValidPosition(wp))
                    {
                        number++;
                        string rowtext = "";
                        rowtext += number + ";";
                        rowtext += wp.lat.ToString(CultureInfo.InvariantCulture) + ";";
                        rowtext += wp.lng.ToString(CultureInfo.InvariantCulture) + ";";
                        float alt = wp.alt;
                        // Relative altitudes are made absolute by adding the home altitude. For
                        // example, 50 above a home at 200 becomes 250 m, or 820.25 ft.
                        if (wp.frame == (byte)MAV_FRAME.GLOBAL_RELATIVE_ALT)
                            alt += (float)HomePosition.alt;
                        rowtext += alt.ToString(CultureInfo.InvariantCulture) + ";";
                        // Feet are the metre value times 3.281, rounded only by float arithmetic.
                        rowtext += (alt * 3.281f).ToString(CultureInfo.InvariantCulture) + ";";
                        rowtext += "\r\n";
                        addCSVText(fs, rowtext);
                    }
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Sums the leg lengths of the flattened mission between two item indexes. Each leg is
        /// truncated to a whole number before it is added, so legs of 10.7 and 20.9 give 30.
        /// toPoint below 0 or past the end means the last item.
        /// </summary>
        public int GetMissionDistance(int fromPoint = 0, int toPoint = -1)
        {
            int dist = 0;
            List<Locationwp> mlist = GeneratePlainMission();
            // fromPoint is not clamped, but an index past the end simply ends the loop below.
            if (toPoint >= mlist.Count || toPoint < 0)
                toPoint = mlist.Count - 1;
            for (int ncnt = fromPoint; ncnt <= toPoint; ncnt++)
            {
                if (ncnt >= mlist.Count)
                    break;
                // Positionless items add nothing; legs connect positioned items, skipping the ones
                // in between.
                if (Common.isValidPosition(mlist[ncnt]))
                {
                    // skip first point
                    if (ncnt == 0)
                        continue;


                    // The leg into an item starts at the closest earlier positioned item, even one
                    // before fromPoint. For example, fromPoint 3 still counts the leg from item 2
                    // to item 3.
                    int prev = ncnt - 1;
                    while (prev >= 0 && !Common.isValidPosition(mlist[prev]))
                        prev--;
                    if (prev < 0)
                        continue;
                    Locationwp previous = mlist[prev];
                    Locationwp current = mlist[ncnt];
                    // Lat, lng and alt of both ends are passed to GetDistance.
                    dist += (int)previous.toLatLonAlt().GetDistance(current.toLatLonAlt());
                    // negate the distance travled in a loiter
                    if (current.id == (ushort)MAV_CMD.LOITER_TURNS || current.id == (ushort)MAV_CMD.LOITER_TIME || current.id == (ushort)MAV_CMD.LOITER_UNLIM)
                    {
                        // For the three loiter commands with a radius in p3, one radius is
                        // subtracted and one full circle is added. For example, radius 100 adds
                        // -100 + 628 = 528.
                        int loiterRadius = (int)Math.Abs(Math.Floor(current.p3));

                        dist -= (loiterRadius); // subtract 1m/s for each second loitering..
                        dist += (int)((2 * Math.PI) * loiterRadius); // and add in the circumfrence
                    }
                    if (current.id == (ushort)MAV_CMD.LOITER_TO_ALT)
                    {
                        // LOITER_TO_ALT keeps its radius in p2, matching SetDefaultValues, and
                        // gets the same adjustment.
                        int loiter_rad = (int)Math.Abs(Math.Floor(current.p2));
                        dist -= (loiter_rad); // subtract 1m/s for each second loitering..
                        dist += (int)((2 * Math.PI) * loiter_rad); // and add in the circumfrence
                    }
                }
            }
            return dist;
        }

    }
}
