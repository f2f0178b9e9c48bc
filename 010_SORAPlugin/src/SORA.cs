/*
 * Draws three nested buffer outlines around the planned mission route on a map overlay that a
 * toolbar button switches on and off. RunOnStart adds the button, the overlay and the event
 * handlers. Mission edits and button clicks both rebuild the outlines on a background task,
 * serialised by volumeLock. CalculateVolumes clears the overlay and, if the overlay is enabled,
 * builds each outline: the waypoints are projected into the UTM zone of the first waypoint,
 * widened with GenerateOffsets through Clipper, and converted back to latitude and longitude. Only
 * the ground risk buffer adds a per-vertex widening based on height above terrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DarkUI.Docking;
using System.Windows.Forms;
using torsaFen;
using System.Drawing;
using DarkUI.Forms;
using FenvaRa;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;
using SORAPlugin.Properties;
using Clipper2Lib;

namespace SORAPlugin
{
    /// <summary>
    /// Holds the on/off state and the overlay shared by the UI handlers and the background
    /// recalculation.
    /// </summary>
    public class SORA : IPlugin
    {
        /// <summary>
        /// One overlay is reused for all three outlines, so clearing its Polygons removes every
        /// outline at once.
        /// </summary>
        GMapOverlay SoraVolumeOverlay = new GMapOverlay("SoraVolumeOverlay");
        /// <summary>
        /// Serialises CalculateVolumes, so a click and a mission change arriving together can't
        /// interleave their clear and insert steps.
        /// </summary>
        private readonly object volumeLock = new object();
        private ToolStripButton tsButton;

        /// <summary>
        /// deg2rad converts the bank limit PhiMax to radians before Math.Tan.
        /// </summary>
        public const double rad2deg = (180.0 / Math.PI);
        public const double deg2rad = (1.0 / rad2deg);

        public DarkToolWindow pluginUI { get; set; }
        public bool isWidget { get { return false; } }

        public string Name { get { return "SORA Overlay";} }

        public string InsertAfter { get { return ""; } }

        public string MenuPath { get { return ""; } }

        public string gcsVersion { get { return "1.5.0.x"; } }

        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// Starts false, so nothing is drawn until the first click.
        /// </summary>
        private bool IsOverlayEnabled { get; set; }

        public void Run()
        {
        }



        public void RunOnClose()
        {
        }

        /// <summary>
        /// The button goes before the item named MissionWarning if one exists, and otherwise at the
        /// end of the strip.
        /// </summary>
        public void RunOnStart()
        {
            MainView GCSView = MainView.GetInstance();
            tsButton = new System.Windows.Forms.ToolStripButton
            {
                Alignment = ToolStripItemAlignment.Right,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Name = "SORA Overlay",
                ToolTipText = $"Show/Hide Sora overlay",
                Text = "SORA Overlay",
                Size = new Size(29, 29),
                Margin = new Padding(7, 1, 0, 2),
                Image = Resources.sora_polygon,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = Color.Magenta
            };

            int warningIndex = -1;
            for (int i = 0; i < GCSView.TopMenuToolStrip.Items.Count; i++)
            {
                if (GCSView.TopMenuToolStrip.Items[i].Name == "MissionWarning")
                {
                    warningIndex = i;
                    break;
                }
            }

            if (warningIndex >= 0)
            {
                GCSView.TopMenuToolStrip.Items.Insert(warningIndex, tsButton);
            }
            else
            {
                GCSView.TopMenuToolStrip.Items.Add(tsButton);
            }

            tsButton.Visible = true;
            tsButton.AutoSize = true;
            tsButton.Click += TsButton_Click;

            // The Contains check keeps the overlay from being inserted twice if start-up runs
            // again; index 0 places it first in the map's overlay list.
            if (!MainView._dockMap.MapHelper.MapControl.Overlays.Contains(SoraVolumeOverlay))
            {
                MainView._dockMap.MapHelper.MapControl.Overlays.Insert(0, SoraVolumeOverlay);
            }

            // Swaps the button icon to the variant that matches the current day or night colour
            // mode.
            MainView.ColorModeSwitched += (s, e) =>
            {
                if (MainView.isDayMode)
                {
                    tsButton.Image = Resources.sora_polygon;
                }
                else
                {
                    tsButton.Image = Resources.sora_polygon_b;
                }
            };

            // Rebuilds the outlines whenever the mission is edited, even while the overlay is off;
            // in that case the rebuild just clears.
            MainView.Mission.CollectionChanged += Mission_CollectionChanged;
        }

        private void Mission_CollectionChanged(object sender, torsaFen.MissionStorage.Mission.CollectionChangedEventArguments e)
        {
            Task.Run(() => { lock (volumeLock) { CalculateVolumes(); } });
        }

        /// <summary>
        /// Turning the overlay off also goes through CalculateVolumes, which clears the polygons
        /// and returns early.
        /// </summary>
        private void TsButton_Click(object sender, EventArgs e)
        {
            IsOverlayEnabled = !IsOverlayEnabled;
            Task.Run(() => { lock (volumeLock) { CalculateVolumes(); } });
        }

		/// <summary>
		/// Each call clears the overlay and rebuilds all three outlines from scratch. Because every
		/// polygon is inserted at index 0, the list ends up with the ground risk polygons first,
		/// then contingency, then flight geography.
		/// </summary>
		private void CalculateVolumes()
        {
			if (SoraVolumeOverlay.Polygons.Count != 0)
				SoraVolumeOverlay.Polygons.Clear();

			// Clearing before this check is what makes a disabled overlay empty.
			if (!IsOverlayEnabled) return;


            List<Locationwp> mission = MainView.Mission.GeneratePlainMission();

            // The Calculate methods read the first point for its UTM zone, so they need at least
            // one waypoint.
            if (mission.Count < 1) return;

            // 3.1 is passed as CD, so the outline lies 3 × 3.1 = 9.3 m around the path.
            var flightgeo = CalculateFlightGeography(mission, 3.1f);

            if (flightgeo != null)
            {
                for (int i = 0; i < flightgeo.Count; i++)
                {
                    flightgeo[i].Fill = new SolidBrush(Color.Transparent);
                    flightgeo[i].Stroke = new Pen(Color.Green, 2f);
                    SoraVolumeOverlay.Polygons.Insert(0, flightgeo[i]);
                }
            }

            // With these defaults the offset is 3 + 3 + 1 + 20 + 20²/(9.81·tan 45°) ≈ 67.77 m.
            var contingencyVolume = CalculateContingencyVolume(mission, 3.0f, 3.0f, 1.0f, 20f, 45.0f);

            if (contingencyVolume != null)
            {
                for (int i = 0; i < contingencyVolume.Count; i++)
                {
                    contingencyVolume[i].Fill = new SolidBrush(Color.Transparent);
                    contingencyVolume[i].Stroke = new Pen(Color.Orange, 2f);
                    SoraVolumeOverlay.Polygons.Insert(0, contingencyVolume[i]);
                }
            }

            // Same parameters as the contingency volume; the waypoints passed on let
            // GenerateOffsets add height above terrain per vertex.
            var groundRiskBuffer = CalculateGroundRiskBuffer(mission, 3.0f, 3.0f, 1.0f, 20f, 45.0f);

            if (groundRiskBuffer != null)
            {
                for (int i = 0; i < groundRiskBuffer.Count; i++)
                {
                    groundRiskBuffer[i].Fill = new SolidBrush(Color.Transparent);
                    groundRiskBuffer[i].Stroke = new Pen(Color.Red, 2f);
                    SoraVolumeOverlay.Polygons.Insert(0, groundRiskBuffer[i]);
                }
            }
		}

		/// <summary>
		/// All points use the first waypoint's UTM zone, so coordinates stay in one metric grid
		/// even if the route crosses a zone border.
		/// </summary>
		private List<GMapPolygon> CalculateFlightGeography(List<Locationwp> points, float CD = 3.1f)
        {
            List<PointLatLngAlt> polypoints = new List<PointLatLngAlt>();
            foreach (Locationwp locationwp in points)
            {
                polypoints.Add(locationwp.toLatLonAlt());
            }

            int utmzone = polypoints[0].GetUTMZone();
            List<utmpos> utmpositions = utmpos.ToList(PointLatLngAlt.ToUTM(utmzone, polypoints), utmzone);

            // The offset is in metres, because the UTM coordinates are in metres.
            var offset = 3f * CD;

            var offsetPoly = GenerateOffsets(utmpositions, offset, utmzone);

            List<GMapPolygon> resultPolygons = new List<GMapPolygon>();

            foreach (var item in offsetPoly)
            {
                List<PointLatLng> polyPoints = new List<PointLatLng>();

                item.ForEach(pnt =>
                {
                    var tmpplla = new utmpos(pnt.x, pnt.y, utmzone);
                    polyPoints.Add(tmpplla.ToLLA());
                });

                resultPolygons.Add(new GMapPolygon(polyPoints, "FlightGeography"));
            }
            return resultPolygons;
        }

        /// <summary>
        /// The offset Ss is the sum of the five terms Sgnss, Spos, Sk, Su and Sb; Su is v0 times 1,
        /// and Sb is v0² / (9.81·tan PhiMax).
        /// </summary>
        private List<GMapPolygon> CalculateContingencyVolume(List<Locationwp> points, float Sgnss = 3f, float Spos = 3f, float Sk = 1f, float v0 = 20f, float PhiMax = 45f)
        {
            List<PointLatLngAlt> polypoints = new List<PointLatLngAlt>();
            foreach (Locationwp locationwp in points)
            {
                polypoints.Add(locationwp.toLatLonAlt());
            }

            int utmzone = polypoints[0].GetUTMZone();
            List<utmpos> utmpositions = utmpos.ToList(PointLatLngAlt.ToUTM(utmzone, polypoints), utmzone);

            var Su = 1 * v0;
            // Example: v0 = 20 and PhiMax = 45° give 400 / (9.81 × 1) ≈ 40.77.
            var Sb = (float)((v0 * v0) / (9.81 * Math.Tan(PhiMax * deg2rad)));
            var Ss = Sgnss + Spos + Sk + Su + Sb;

            var offsetPoly = GenerateOffsets(utmpositions, Ss, utmzone);

            List<GMapPolygon> resultPolygons = new List<GMapPolygon>();

            foreach (var item in offsetPoly)
            {
                List<PointLatLng> polyPoints = new List<PointLatLng>();

                item.ForEach(pnt =>
                {
                    var tmpplla = new utmpos(pnt.x, pnt.y, utmzone);
                    polyPoints.Add(tmpplla.ToLLA());
                });

                resultPolygons.Add(new GMapPolygon(polyPoints, "ContingencyVolume"));
            }
            return resultPolygons;
        }

        /// <summary>
        /// Computes the same Ss as CalculateContingencyVolume, but the result varies along the
        /// route because terrain heights are applied.
        /// </summary>
        private List<GMapPolygon> CalculateGroundRiskBuffer(List<Locationwp> points, float Sgnss = 3f, float Spos = 3f, float Sk = 1f, float v0 = 20f, float PhiMax = 45f)
        {
            List<PointLatLngAlt> polypoints = new List<PointLatLngAlt>();
            foreach (Locationwp locationwp in points)
            {
                polypoints.Add(locationwp.toLatLonAlt());
            }

            int utmzone = polypoints[0].GetUTMZone();
            List<utmpos> utmpositions = utmpos.ToList(PointLatLngAlt.ToUTM(utmzone, polypoints), utmzone);

            var Su = 1 * v0;
            var Sb = (float)((v0 * v0) / (9.81 * Math.Tan(PhiMax * deg2rad)));
            var Ss = Sgnss + Spos + Sk + Su + Sb;

            // Passing polypoints, which has one entry per UTM position, turns on the per-vertex
            // heights in GenerateOffsets.
            var offsetPoly = GenerateOffsets(utmpositions, Ss, utmzone, polypoints);

            List<GMapPolygon> resultPolygons = new List<GMapPolygon>();

            foreach (var item in offsetPoly)
            {
                List<PointLatLng> polyPoints = new List<PointLatLng>();

                item.ForEach(pnt =>
                {
                    var tmpplla = new utmpos(pnt.x, pnt.y, utmzone);
                    polyPoints.Add(tmpplla.ToLLA());
                });

                resultPolygons.Add(new GMapPolygon(polyPoints, "GroundRiskBuffer"));
            }
            return resultPolygons;
        }

        private static double OffsetCallback64(Dictionary<Point64, double> zHeights, Point64 pt)
        {
            // Clipper asks here for each vertex's offset, which replaces the one given to Execute.
            // Half of the vertex's Z is used, so a 40 m base plus 30 m height gives a 35 m offset
            // at that vertex.
            return zHeights[pt] * 0.5f;
        }

        /// <summary>
        /// Turns the waypoint path into a rounded buffer. The path is treated as open, with round
        /// joins and round ends, and widened by offset, or per vertex by the callback when terrain
        /// heights are used. Clipper may return several paths, and each becomes one list of UTM
        /// points.
        /// </summary>
        private static List<List<utmpos>> GenerateOffsets(List<utmpos> utmpositions, double offset, int utmzone, List<PointLatLngAlt> points = null)
        {
            // Heights are used only when points lines up index for index with utmpositions.
            bool useTerrainHeights = false;
            if (points != null && points.Count == utmpositions.Count) useTerrainHeights = true;

            Path64 path64 = new Path64();
            Dictionary<Point64, double> zHeights = new Dictionary<Point64, double>();

            Paths64 solution = new Paths64();

            for (int i = 0; i < utmpositions.Count; i++)
            {
                utmpos pos = utmpositions[i];
                double zHeight = offset; //this is the height to be used for a flat polygon


                if (useTerrainHeights)
                {
                    // Height above ground is home altitude plus the waypoint's relative altitude
                    // minus the SRTM terrain altitude, floored. Example: 100 + 50 − 120 = 30 m;
                    // with offset 67.77 this gives 97.77.
                    int expectedmissionaltitude = (int)Math.Floor(MainView.Mission.HomePosition.alt + points[i].Alt - srtm.getAltitude(points[i].Lat, points[i].Lng, 16).alt);
                    // Waypoints below terrain add nothing, rather than shrinking the buffer below
                    // the base offset.
                    if (expectedmissionaltitude < 0) expectedmissionaltitude = 0;
                    // Z, kept per vertex in zHeights, carries the distance that OffsetCallback64
                    // reads back during the offset.
                    zHeight = offset + expectedmissionaltitude;
                }

                // Casting to long truncates the UTM coordinates to whole metres.
                path64.Add(new Point64((long)pos.x, (long)pos.y));
                // The rounded point is the dictionary key, so a later vertex that rounds to the
                // same point overwrites the earlier height.
                zHeights[path64[path64.Count - 1]] = zHeight;
            }

            // With round joins and round ends the miter limit of 2 has no effect.
            ClipperOffset offsetter = new ClipperOffset(2, 0, false, false);
            offsetter.AddPath(path64, JoinType.Round, EndType.Round);

            if (useTerrainHeights)
            {
                // The callback is set only in terrain mode; otherwise every vertex uses the fixed
                // offset passed to Execute.
                offsetter.DeltaCallback = (path, path_norms, currPt, prevPt) => OffsetCallback64(zHeights, path[currPt]);
            }

            offsetter.Execute(offset, solution);

            List<List<utmpos>> offsetPolygons = new List<List<utmpos>>();

            // Converts Clipper's integer points back to UTM in the same zone that was used for
            // projection.
            foreach (var item in solution)
            {
                List<utmpos> offsetPolygon = new List<utmpos>();

                item.ForEach(pnt => offsetPolygon.Add(new utmpos(pnt.X, pnt.Y, utmzone)));

                offsetPolygons.Add(offsetPolygon);
            }

            offsetter.Clear();

            return offsetPolygons;
        }
    }
}
