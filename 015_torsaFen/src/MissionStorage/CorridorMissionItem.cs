/*
 * Plans a corridor or path mission from a list of bound points. Update turns Bounds into a tagged
 * point grid. GenerateWaypoints always calls Update first, then converts the tags into MAVLink
 * waypoints and camera trigger-distance commands and stores the result in Waypoints. Camera
 * settings derive TrigDist and Spacing from Altitude, and the preset name is shared through global
 * Settings. Lidar payloads with calibration shapes enabled get loiter waypoints at both ends and
 * roughly every 2000 distance units, also listed in CalibrationLocations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.MissionStorage
{
    [Serializable()]
    public class CorridorMissionItem : GenericMissionItem
    {
        /// <summary>
        /// UpdateCameraSettings reads this to derive TrigDist and Spacing, so call it again after
        /// changing the altitude.
        /// </summary>
        public double Altitude = 100;
        public double Spacing = 50;
        public PhotoCamera Camera;
        public GroundResolution GroundRes;
        /// <summary>
        /// True selects CreateCorridor, which also receives Spacing; false selects CreatePath.
        /// </summary>
        public bool isGrid;
        public double TrigDist = 30;
        /// <summary>
        /// Zero gives one trigger start after the first grid point and one trigger command tagged
        /// End after the last. A positive value instead emits trigger commands at each SM and E
        /// point, and a negative value emits neither.
        /// </summary>
        public double Overshoot = 0;
        public double Width = 100.0;
        public double AcceptableWPRadius = 0;
        public int GridStartPoint;
        public bool DoTerrainFollowing = false;
        public bool EnableCalibrationShapes;

        /// <summary>
        /// A failed Settings read is swallowed and leaves the default camera; UpdateCameraSettings
        /// then always runs.
        /// </summary>
        public CorridorMissionItem()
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
        /// Seeds three default bound points: p and two points offset by offset on either side of it
        /// along one axis. UpdateCameraSettings runs only when a preset name is found, so otherwise
        /// TrigDist and Spacing keep their field defaults of 30 and 50 and GroundRes is not set.
        /// </summary>
        public CorridorMissionItem(PointLatLngAlt p, int offset = 100)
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
            Bounds.Add(p.gps_offset(0, -offset));
            Bounds.Add(p);
            Bounds.Add(p.gps_offset(0, offset));
        }

        private bool IsLidar
        {
            get { return Camera.payloadType == PhotoCamera.PayloadType.Lidar; }
        }

        /// <summary>
        /// Cycles 0, 1, 2, 3, then back to 0.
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
        /// Clears the old grid and forces a garbage collection, then replaces Grid with a new list
        /// from the generator chosen by isGrid.
        /// </summary>
        public override void Update()
        {
            Grid.Clear();
            Grid.TrimExcess();
            GC.Collect();
            
            if (!isGrid)
            {
                Grid = MissionStorage.Grid.CreatePath(Bounds, Altitude, (float) Width, Overshoot,
                    GridStartPoint, frame, DoTerrainFollowing);
            }
            else
            {
                Grid = MissionStorage.Grid.CreateCorridor(Bounds, Altitude, Spacing, (float) Width, Overshoot,
                    GridStartPoint, frame, DoTerrainFollowing);
            }
        }

        /// <summary>
        /// Derives ground resolution from the camera at the current Altitude and rounds trigger
        /// distance and spacing to three decimals, so 12.34567 becomes 12.346. The preset name is
        /// also saved to Settings.
        /// </summary>
        public void UpdateCameraSettings()
        {
            GroundRes = Camera.GetGroundResolution(Altitude);
            TrigDist = Math.Round(GroundRes.TriggerDistance, 3);
            Spacing = Math.Round(GroundRes.Spacing, 3);
            Settings.Instance["CameraPresetName"] = Camera.CameraPresetName;
        }

        public override List<Locationwp> GenerateWaypoints()
        {
            Update();

            List<Locationwp> ret = new List<Locationwp>();

            // With Overshoot zero the start trigger is still pending and is emitted right after
            // the first grid point; otherwise it counts as done.
            bool doneStartPoint = Overshoot != 0;
            var lastPoint = PointLatLngAlt.Zero;
            var lastGridPoint = PointLatLngAlt.Zero;
            int prev_gridpoint_count = 0;
            foreach (var p1 in Grid)
            {
                prev_gridpoint_count += 1;
                // Consecutive grid points with identical latitude, longitude and altitude are
                // skipped; the first point is compared against PointLatLngAlt.Zero.
                if (p1.Lat != lastPoint.Lat || p1.Lng != lastPoint.Lng || p1.Alt != lastPoint.Alt)
                {
                    // T points become waypoints only with terrain following. M, S, E, SM and ME
                    // always become plain waypoints, and any other tag is dropped.
                    switch (p1.Tag)
                    {
                        case "T":
                            if(DoTerrainFollowing)
                                AddTerrainWaypoint(ref ret, p1, terrain_follow_alt_range_m <= 0.1);
                            break;
                        case "M":
                            ret.Add(new Locationwp(p1, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastGridPoint = PointLatLngAlt.Zero;
                            break;
                        case "S":
                            ret.Add(new Locationwp(p1, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastGridPoint = PointLatLngAlt.Zero;
                            break;
                        case "E":
                            ret.Add(new Locationwp(p1, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastGridPoint = PointLatLngAlt.Zero;
                            // Adds a trigger-distance command at the previous grid point, with p1
                            // left as constructed, after the leg's end waypoint.
                            if (Overshoot > 0)
                            {
                                Locationwp item = new Locationwp(lastPoint, (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST, frame);
                                ret.Add(item);
                            }
                            break;
                        case "SM":
                            ret.Add(new Locationwp(p1, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastGridPoint = PointLatLngAlt.Zero;
                            // Starts triggering with TrigDist, using the first grid point as the
                            // command's location rather than the current one.
                            if (Overshoot > 0)
                            {
                                Locationwp item = new Locationwp(Grid[0], (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST, frame);
                                item.p1 = (float) TrigDist;
                                ret.Add(item);
                            }

                            break;
                        case "ME":
                            ret.Add(new Locationwp(p1, (ushort) MAVLink.MAV_CMD.WAYPOINT, frame));
                            lastGridPoint = PointLatLngAlt.Zero;
                            break;
                            
                    }
                }

                if (!doneStartPoint)
                {
                    Locationwp item = new Locationwp(Grid[0], (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST, frame);
                    item.p1 = (float) TrigDist;
                    ret.Add(item);
                    doneStartPoint = true;
                }

                lastPoint = p1;
            }
            // The closing trigger command sits at the last grid point, or at PointLatLngAlt.Zero
            // if the grid was empty.
            if (Overshoot == 0)
            {
                // we are not using Overshoot, so add a last point at the last item
                Locationwp item = new Locationwp(lastPoint, (ushort) MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST, frame);
                item.Tag = "End";
                ret.Add(item);
            }

            Waypoints = PostProcessGeneratedGrid(ret);
            return Waypoints;
        }

        /// <summary>
        /// Resets CalibrationLocations on every call, even when input is returned unchanged for
        /// non-lidar payloads or disabled shapes. Otherwise only MAVLink WAYPOINT commands (id 16)
        /// are copied to the output, and at most one calibration loiter follows each waypoint once
        /// the accumulated distance reaches 2000.
        /// </summary>
        private List<Locationwp> PostProcessGeneratedGrid(List<Locationwp> input)
        {
            List<Locationwp> output = new List<Locationwp>();
            CalibrationLocations = new List<Locationwp>();

            if (!IsLidar)
                return input;
            if (!EnableCalibrationShapes)
                return input;

            // The running distance covers all input entries, including non-waypoint commands, and
            // each step is truncated to an integer before it is added.
            float currentDist = 0;
            int distBetweenCalibrationShapes = 2000;

            for (int i = 0; i < input.Count; i++)
            {
                var current = input[i];
                if (i >= 1)
                    currentDist += (int) current.toLatLonAlt().GetDistance(input[i - 1].toLatLonAlt());
                if (current.id == 16)
                {
                    output.Add(current);
                    // Example: a running total of 2300 places the loiter 300 from the current
                    // waypoint along the bearing toward the previous entry, and 300 carries over.
                    // Only one loiter is added per waypoint, so any further excess waits for the
                    // next waypoint.
                    if (currentDist >= distBetweenCalibrationShapes)
                    {
                        if (i >= 1)
                        {
                            float currentAngle = (float) current.toLatLonAlt().GetBearing(input[i - 1].toLatLonAlt());
                            PointLatLngAlt newpos = current.toLatLonAlt().newpos(currentAngle,
                                currentDist - distBetweenCalibrationShapes);
                            // belongs into middle
                            Locationwp calibrationWP = new Locationwp().Set(newpos.Lat, newpos.Lng, current.alt,
                                (ushort) MAVLink.MAV_CMD.LOITER_TIME, 60, float.NaN,
                                151f, currentAngle + 45, frame);
                            output.Add(calibrationWP);
                            CalibrationLocations.Add(calibrationWP);
                            currentDist -= distBetweenCalibrationShapes;
                        }
                    }
                }
            }

            // calibration shapes as 1st and last wp (c shape facing the flying path + point towards the following / or towards the previous wp if last wp reached
            var first = output.First();
            var last = output.Last();
            float angle_of_first = 0f;
            float angle_of_last = 0f;

            // With fewer than three input entries both headings stay 0. Otherwise they are the
            // bearings of the first and last legs of input, which may include trigger commands.
            if (input.Count >= 3)
            {
                angle_of_first = (float) input[0]
                    .toLatLonAlt().GetBearing(input[1].toLatLonAlt());
                angle_of_last = (float) input[input.Count - 2]
                    .toLatLonAlt().GetBearing(input[input.Count - 1].toLatLonAlt());
            }

            // belongs at beginning
            output.Insert(0,
                new Locationwp().Set(first.lat, first.lng, first.alt, (ushort) MAVLink.MAV_CMD.LOITER_TIME, 120,
                    float.NaN,
                    151f, angle_of_first + 45, frame));
            // belongs at end
            output.Add(new Locationwp().Set(last.lat, last.lng, last.alt, (ushort) MAVLink.MAV_CMD.LOITER_TIME, 120,
                float.NaN,
                151f, angle_of_last + 45, frame));

            CalibrationLocations.Add(output.First());
            CalibrationLocations.Add(output.Last());

            return output;
        }
    }
}
