/*
 * Plans an area survey over the polygon in Bounds. Update builds a tagged point grid at Angle,
 * optionally adds a second pass rotated 90 degrees at Altitude2, and can also compute photo
 * footprints and an image count. GenerateWaypoints rebuilds that grid, by its own route when
 * terrain following is on, then turns the tags into MAVLink waypoints and camera trigger-distance
 * commands. Lidar payloads with calibration shapes enabled keep only the plain waypoints and gain
 * a loiter at each end, recorded in CalibrationLocations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkUI.Docking;
using Utilities;

namespace torsaFen.MissionStorage
{
    [Serializable()]
    public class SurveyMissionItem : GenericMissionItem
    {
        public double Altitude = 100;
        public double Altitude2 = 100;
        /// <summary>
        /// Grid heading. The cross pass uses Angle + 90, and so do the end calibration loiters.
        /// </summary>
        public double Angle;
        public PhotoCamera Camera;
        public double GroundArea;
        public GroundResolution GroundRes;
        /// <summary>
        /// Filled only by Update when CalculateFootPrints is set, and cleared by every Update call.
        /// </summary>
        public List<PointLatLngAlt> FootPrintPoints = new List<PointLatLngAlt>();
        public int GridStartPoint;
        public int LaneSeparation;
        /// <summary>
        /// Passed to the grid generators in three places. In waypoint generation, zero gives a
        /// single trigger start and end, a positive value gives per-leg trigger commands, and a
        /// negative value gives neither.
        /// </summary>
        public double Overshoot = 150;
        public double Spacing = 100;
        public bool CalculateFootPrints;
        public double TrigDist = 30;
        public bool DoCrosspattern;
        public bool DoTerrainFollowing;
        public bool EnableCalibrationShapes;
        /// <summary>
        /// Image count written by GenerateFootprintPoints through ref and exposed by ImagesCount;
        /// it keeps the last computed value.
        /// </summary>
        private int _images;

        /// <summary>
        /// A failed Settings read is swallowed, leaving the default camera; UpdateCameraSettings
        /// always runs afterwards.
        /// </summary>
        public SurveyMissionItem()
        {
            Bounds = new List<PointLatLngAlt>();
            CalibrationLocations = new List<Locationwp>();
            Grid = new List<PointLatLngAlt>();

            Camera = new PhotoCamera();
            try
            {
                if (Settings.Instance["CameraPresetName"] != null)
                {
                    Camera.CameraPresetName = Settings.Instance["CameraPresetName"];
                }
            }
            catch{}

            UpdateCameraSettings();
        }

        /// <summary>
        /// Seeds a four-corner square of bounds around p, each corner offset by offset on both
        /// axes. UpdateCameraSettings runs at the end whether or not a preset was found.
        /// </summary>
        public SurveyMissionItem(PointLatLngAlt p, int offset = 100)
        {
            Position = p;

            Bounds = new List<PointLatLngAlt>();
            CalibrationLocations = new List<Locationwp>();
            Grid = new List<PointLatLngAlt>();

            Camera = new PhotoCamera();
            try
            {
                if (Settings.Instance["CameraPresetName"] != null)
                {
                    Camera.CameraPresetName = Settings.Instance["CameraPresetName"];
                    UpdateCameraSettings();
                }
            }
            catch{}

            // add default bounds
            Bounds.Add(p.gps_offset(-offset, -offset));
            Bounds.Add(p.gps_offset(-offset, offset));
            Bounds.Add(p.gps_offset(offset, offset));
            Bounds.Add(p.gps_offset(offset, -offset));

            UpdateCameraSettings();
        }

        public double AreaCoverage => GridHelpers.CalculatePolygonArea(Bounds);

        public int ImagesCount => _images;

        private bool IsLidar
        {
            get { return Camera.payloadType == PhotoCamera.PayloadType.Lidar; }
        }

        /// <summary>
        /// Cycles 0, 1, 2, 3, then back to 0; the cross pass ignores it and receives -1.
        /// </summary>
        public void SwitchGridStartPoint()
        {
            GridStartPoint++;
            if (GridStartPoint >= 4)
            {
                GridStartPoint = 0;
            }
        }

        /// <summary>
        /// Without footprints, the plain generator appends into the cleared list and uses the frame
        /// field. With footprints, CreateGridFull replaces Grid, always using GLOBAL_RELATIVE_ALT.
        /// In both cases the cross pass is added only when the first pass produced points, and it
        /// starts from the first pass's last point.
        /// </summary>
        public override void Update()
        {
            Grid.Clear();
            Grid.TrimExcess();
            FootPrintPoints.Clear();
            FootPrintPoints.TrimExcess();
            GC.Collect();

            // generate grid
            if (!CalculateFootPrints)
            {
                Grid.AddRange(MissionStorage.Grid.CreateGrid(Bounds, Altitude, Spacing, TrigDist,
                    Angle, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                    GridStartPoint, null, frame, DoTerrainFollowing));

                // duplicate survey leg rotated 90deg
                if (DoCrosspattern && Grid.Count > 0)
                    Grid.AddRange(MissionStorage.Grid.CreateGrid(Bounds, Altitude2, Spacing, TrigDist,
                        Angle + 90, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                        -1, Grid[Grid.Count - 1], frame, DoTerrainFollowing));
            }
            else
            {
                Grid = MissionStorage.Grid.CreateGridFull(Bounds, Altitude, Spacing, TrigDist,
                    TrigDist, Angle, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                    GridStartPoint, null, (byte) MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT, DoTerrainFollowing);

                // duplicate survey leg rotated 90deg
                if (DoCrosspattern && Grid.Count > 0)
                    Grid.AddRange(MissionStorage.Grid.CreateGridFull(Bounds, Altitude2, Spacing, TrigDist,
                        TrigDist, Angle + 90, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                        -1, Grid[Grid.Count - 1], (byte) MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT, DoTerrainFollowing));

                // Footprints cover both passes because they are computed after the cross pass is
                // appended.
                FootPrintPoints = MissionStorage.Grid.GenerateFootprintPoints(Grid, ref _images);
            }
        }

        /// <summary>
        /// Derives trigger distance and lane spacing from the camera at Altitude, rounds them to
        /// three decimals, and saves the preset name to Settings; Altitude2 plays no part.
        /// </summary>
        public void UpdateCameraSettings()
        {
            GroundRes = Camera.GetGroundResolution(Altitude);
            TrigDist = Math.Round(GroundRes.TriggerDistance, 3);
            Spacing = Math.Round(GroundRes.Spacing, 3);
            Settings.Instance["CameraPresetName"] = Camera.CameraPresetName;
        }

        /// <summary>
        /// Rebuilds the grid before converting it; unlike the corridor item, the result is returned
        /// without being stored in Waypoints.
        /// </summary>
        public override List<Locationwp> GenerateWaypoints()
        {
            // Terrain following takes its own path: CreateGridFull with the frame field, bypassing
            // Update, so FootPrintPoints are left untouched.
            if (DoTerrainFollowing)
            {
                Grid.Clear();
                Grid = MissionStorage.Grid.CreateGridFull(Bounds, Altitude, Spacing, TrigDist,
                    TrigDist, Angle, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                    GridStartPoint, null, frame, DoTerrainFollowing);
                if (DoCrosspattern && Grid.Count > 0)
                {
                    Grid.AddRange(MissionStorage.Grid.CreateGridFull(Bounds, Altitude2, Spacing, TrigDist,
                        TrigDist, Angle + 90, Overshoot, Overshoot, LaneSeparation, (float) Overshoot,
                        -1, Grid[Grid.Count - 1], frame, DoTerrainFollowing));
                }

                return GenerateWaypoints(Grid);
            }

            // CalculateFootPrints is turned off around Update so the plain generator builds the
            // grid. That Update still clears FootPrintPoints, which stay empty afterwards.
            if (CalculateFootPrints)
            {
                CalculateFootPrints = false; 
                Update();
                CalculateFootPrints = true;
            }
            else
            {
                Update();
            }

            return GenerateWaypoints(Grid);
        }

        /// <summary>
        /// Walks the tagged grid, skipping consecutive duplicate points, and stops once the list
        /// exceeds 10000 entries.
        /// </summary>
        private List<Locationwp> GenerateWaypoints(List<PointLatLngAlt> grid)
        {
            List<Locationwp> ret = new List<Locationwp>();

            bool doneStartPoint = Overshoot != 0;
            var lastPoint = PointLatLngAlt.Zero;
            lastPoint_skipped = PointLatLngAlt.Zero;
            foreach (var point in grid)
            {
                if (ret.Count > 10000)
                    break;
                if (point.Lat != lastPoint.Lat || point.Lng != lastPoint.Lng || point.Alt != lastPoint.Alt)
                {
                    // M points become waypoints only under terrain following, via
                    // AddTerrainWaypoint. S, E, SM and ME always become waypoints, and other tags
                    // are dropped.
                    switch (point.Tag)
                    {
                        case "M":
                            if (DoTerrainFollowing)
                                AddTerrainWaypoint(ref ret, point, terrain_follow_alt_range_m <= 0.1);
                            break;
                        case "S":
                            ret.Add(new Locationwp(point, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastPoint_skipped = PointLatLngAlt.Zero;
                            break;
                        case "E":
                            ret.Add(new Locationwp(point, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            // With positive Overshoot, the end waypoint is retagged StopT by
                            // removing and re-appending it. A trigger-distance command at the
                            // previous grid point follows, with p1 left as constructed.
                            if (Overshoot > 0)
                            {
                                Locationwp item = ret.Last();
                                ret.Remove(item);
                                item.Tag = "StopT";
                                ret.Add(item);
                                Locationwp item2 = new Locationwp(lastPoint,
                                    (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST,
                                    frame);
                                ret.Add(item2);
                            }
                            lastPoint_skipped = PointLatLngAlt.Zero;
                            break;
                        case "SM":
                            ret.Add(new Locationwp(point, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));

                            // Likewise, the start waypoint is retagged StartT, and a trigger
                            // command at the previous grid point starts triggering with TrigDist.
                            if (Overshoot > 0)
                            {
                                Locationwp item1 = ret.Last();
                                ret.Remove(item1);
                                item1.Tag = "StartT";
                                ret.Add(item1);
                                Locationwp item = new Locationwp(lastPoint, (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST,
                                    frame);
                                item.p1 = (float) TrigDist;
                                ret.Add(item);
                            }

                            lastPoint_skipped = PointLatLngAlt.Zero;
                            break;
                        case "ME":
                            ret.Add(new Locationwp(point, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastPoint_skipped = PointLatLngAlt.Zero;
                            break;
                    }
                }

                // With Overshoot zero, one trigger start is placed at the first grid point right
                // after that point is handled.
                if (!doneStartPoint)
                {
                    Locationwp item = new Locationwp(grid[0], (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST, frame);
                    item.p1 = (float) TrigDist;
                    ret.Add(item);
                    doneStartPoint = true;
                }

                lastPoint = point;
            }

            // The closing trigger command carries no tag and sits at the last grid point, or at
            // PointLatLngAlt.Zero for an empty grid.
            if (Overshoot == 0)
            {
                // we are not using Overshoot, so add a last point at the last item
                Locationwp item = new Locationwp().Set(lastPoint.Lat, lastPoint.Lng, lastPoint.Alt,
                    (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST,
                    frame);
                ret.Add(item);
            }

            return PostProcessGeneratedGrid(ret);
        }

        /// <summary>
        /// Resets CalibrationLocations, then returns input unchanged unless the payload is lidar
        /// with calibration shapes enabled. In that case only WAYPOINT commands (id 16) are kept,
        /// and consecutive entries at the same position are merged, so A, A, B becomes A, B; the
        /// first entry is added once and then matches itself.
        /// </summary>
        private List<Locationwp> PostProcessGeneratedGrid(List<Locationwp> input)
        {
            List<Locationwp> processed = new List<Locationwp>();
            CalibrationLocations = new List<Locationwp>();
            
			if(!IsLidar)
                return input;
            if (!EnableCalibrationShapes)
                return input;

            input.ForEach(wp =>
            {
                if (wp.id == 16)
                {
                    if (processed.Count == 0)
                        processed.Add(wp);

                    if (!processed.Last().toLatLonAlt().Equals(wp.toLatLonAlt()))
                        processed.Add(wp);
                }
            });

            // The start and end loiters reuse the positions of the first and last kept waypoints,
            // and both are recorded in CalibrationLocations; no mid-route shapes are added here.
            var first = processed.First();
            var last = processed.Last();
            
            // belongs at beginning
            processed.Insert(0,
                new Locationwp().Set(first.lat, first.lng, first.alt, (ushort) MAVLink.MAV_CMD.LOITER_TIME, 120,
                    float.NaN,
                    151f, (float) Angle + 90, frame));
            // belongs at end
            processed.Add(new Locationwp().Set(last.lat, last.lng, last.alt, (ushort) MAVLink.MAV_CMD.LOITER_TIME,
                120, float.NaN,
                151f, (float) Angle + 90, frame));

            CalibrationLocations.Add(processed.First());
            CalibrationLocations.Add(processed.Last());

            return processed;
        }
    }
}
