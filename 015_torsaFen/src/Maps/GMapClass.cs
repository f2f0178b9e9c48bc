/*
 * Wraps a GMap.NET map control: InitializeMap stores the control, centres and zooms it, and
 * attaches four overlays that the other methods fill. Each marker method builds a marker, several
 * also wrap it in a rectangular border marker, and adds them to the objects overlay; only the goto
 * marker goes to the guided overlay. Exceptions inside these methods are swallowed, so a bad entry
 * just leaves its marker out. The flown track is kept as one live route plus a capped list of
 * earlier pieces: BreakTrack moves the current piece into that list, and ShowTrack pushes all of
 * them into a given overlay. RegeneratePolygon redraws the mission path from waypoints, and
 * MapCleanup empties the overlays and the track; m_mapControl stays null until InitializeMap or
 * the MapControl setter assigns it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Utilities;
using torsaFen.ElbeLor.GMapMarkers;

#pragma warning disable IDE1006 // Naming Styles
namespace torsaFen.Maps
{
    public class GMapClass
    {
        public void InitializeMap(GMap.NET.WindowsForms.GMapControl mapControl)
        {
            // Kept first, because every later step and PointTo work through this field.
            m_mapControl = mapControl;

            // The centre comes from a place-name search; zoom is set after it, and CurrentMarker
            // is placed at whatever position results.
            m_mapControl.SetPositionByKeywords("Berlin, Germany");

            m_mapControl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mapControl.Zoom = 10;
            
            // BreakTrack copies this Stroke onto each saved piece, so earlier track is drawn in
            // the same red 2-pixel line with straight segments.
            planetrack.Stroke = new Pen(Color.Red, 2.0f);
            planetrack.RenderAsSpline = false;

            // add overlays
            m_mapControl.Overlays.Add(objectsoverlay);
            m_mapControl.Overlays.Add(guidedoverlay);
            m_mapControl.Overlays.Add(planeoverlay);
            m_mapControl.Overlays.Add(groundoverlay);
            CurrentMarker = new GMarkerCross(m_mapControl.Position);
            loadMapDependencies();
        }

        public bool isMouseDown = false;
        public bool isMouseDraging = false;
        public bool isMouseClickOffMenu = false;

        /// <summary>
        /// These selection and drawing holders start as null and are left for callers to set;
        /// nothing in this class assigns them.
        /// </summary>
        public GMapMarkerRect CurrentRectMarker = null;
        public GMapMarkerFence CurrentFenceMarker = null;
        public GMapMarkerFenceCircle CurrentFenceMarkerCircle = null;
        public GMapMarkerLoiter CurrentLoiterMarker = null;
        public GMapMarkerSurvey CurrentSurveyMarker = null;
        public GMapMarkerCoridor CurrentCoridorMarker = null;

        public GMapMarker CurrentMarker;
        public PointLatLng MouseDownStart;
        public PointLatLng MouseDownEnd;


        /// <summary>
        /// -1 means nothing is selected. Setting a waypoint clears the rally selection, so at most
        /// one kind is ever selected: SelectedRallyPoint = 2 followed by SelectedPoint = 5 leaves
        /// the rally selection at -1.
        /// </summary>
        public int SelectedPoint
        {
            get
            {
                return _selectedPoint;
            }
            set
            {
                _selectedPoint = value;
                _selectedRallyPoint = -1;
            }
        }

        /// <summary>
        /// Mirror of SelectedPoint: it clears the waypoint selection before storing the rally
        /// index.
        /// </summary>
        public int SelectedRallyPoint
        {
            get
            {
                return _selectedRallyPoint;
            }
            set
            {
                _selectedPoint = -1;
                _selectedRallyPoint = value;
            }
        }

        public void SelectedPointReset()
        {
            _selectedPoint = -1;
            _selectedRallyPoint = -1;
        }

        private int _selectedPoint = -1;
        private int _selectedRallyPoint = -1;
        /// <summary>
        /// The live piece of flown track; ShowTrack adds this same object to an overlay, so that
        /// overlay shares its point list.
        /// </summary>
        public GMapRoute planetrack = new GMapRoute("planetrack");
        /// <summary>
        /// Little pieces of track that were flown earlier in this mission, for instance before a goto.
        /// </summary>
        public readonly List<GMapRoute> planetrackEarlier = new List<GMapRoute>();
        private const int MaxEarlierTrackPieces = 20; ///< At most so many pieces of earlier track are remembered

        /// <summary>
        /// Only objectsoverlay and guidedoverlay receive markers here; planeoverlay is never
        /// cleared by MapCleanup.
        /// </summary>
        public GMapOverlay guidedoverlay = new GMapOverlay("guided");
        public GMapOverlay planeoverlay = new GMapOverlay("plane");
        public GMapOverlay objectsoverlay = new GMapOverlay("objects");
        public GMapOverlay groundoverlay = new GMapOverlay("groundinfo");

        private GMap.NET.WindowsForms.GMapControl m_mapControl; ///< For accessing the gmap class (via InitializeMap(...))


        /// <summary>
        /// The GMap.Net map control used by this class, set via 'InitializeMap(...)'.
        /// </summary>
        /// <value>A GMap.Net object.</value>
        public GMap.NET.WindowsForms.GMapControl MapControl {
            get {
                return m_mapControl;
            }
            set {
                // Only swaps the reference; the overlays and CurrentMarker are not attached to a
                // control that is set here.
                if (value != m_mapControl) {
                    m_mapControl = value;
                }
            }
        }


        /// <summary>
        /// A piece with fewer than 2 points is dropped rather than saved. The copy gets its own
        /// point list, so the following Clear does not empty it.
        /// </summary>
        public void BreakTrack()
        {
            // If there is a piece of track worth having, keep it
            if (planetrack.Points.Count >= 2) {
                // Do a deep copy (although we don't adjust 'planetrack.Points.Count' or 'planetrack.From', we assume these are set internally)
                planetrackEarlier.Add(new GMapRoute(new List<GMap.NET.PointLatLng>(planetrack.Points), "planetrack earlier") {
                    Stroke = planetrack.Stroke,
                    RenderAsSpline = false
                });
                // Remember at most so many pieces
                if (planetrackEarlier.Count > GMapClass.MaxEarlierTrackPieces) {
                    // The cap is checked after each add, so adding a 21st piece removes the oldest
                    // one at index 0 and leaves 20.
                    planetrackEarlier.RemoveAt(0);
                }
            }
            // break track for goto
            planetrack.Points.Clear();
        }

        /// <summary>
        /// Clears the track completely.
        ///
        /// Usefull e.g. when setting the home location.
        /// </summary>
        public void ClearTrack()
        {
            planetrack.Points.Clear();
            planetrackEarlier.Clear();
        }

        /// <summary>
        /// Replaces every route in the target overlay. Earlier pieces are added oldest first, and
        /// the live track last.
        /// </summary>
        public void ShowTrack(GMapOverlay overlay) {
            overlay.Routes.Clear();
            // Remember earlier pieces of track in this mission
            foreach (GMapRoute route in planetrackEarlier) {
                overlay.Routes.Add(route);
            }

            // Add the track flown in this mission
            overlay.Routes.Add(planetrack);
        }

        /// <summary>
        /// Recentres without changing the zoom; it needs the control to be set first.
        /// </summary>
        public void PointTo(PointLatLng point)
        {
            m_mapControl.Position = point;
        }

        private void loadMapDependencies()
        {
        }

        #region Markers
        /// <summary>
        /// This method adds a waypoint marker to the overlay.
        /// </summary>
        /// <param name="waypointId">Waypoint index, saved as tag in the added markers; the caption shows the index plus one</param>
        /// <param name="toolTip">Tooltip text to show on mouse hover</param>
        /// <param name="lng">Longitude</param>
        /// <param name="lat">Latitude</param>
        /// <param name="color">Optional marker colour</param>
        /// <param name="dynamic">True if a selection border marker is to be added, else false</param>
        /// <param name="drawButtons">True if UP/Down/Remove buttons are to be rendered, else false</param>
        public void addWaypointMarker(int waypointId, string toolTip, double lng, double lat, Color? color, bool dynamic = true, bool drawButtons = false)
        {
            // The waypoint marker is added before the border is built, so if building the border
            // throws, the inner marker stays on the map without it.
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // The tag keeps the zero-based index and the caption shows it plus one, e.g.
                // waypointId 0 shows "1". The optional colour goes to the inner marker only.
                GMapMarkerWP m = new GMapMarkerWP(point, waypointId, (waypointId+1).ToString(), color, false);
                m.drawButtons = drawButtons;
                m.Tag = waypointId.ToString();
                objectsoverlay.Markers.Add(m);

                // The border always gets LimeGreen and carries the tooltip; with dynamic false the
                // toolTip argument is not used at all.
                if (dynamic)
                {
                    GMapMarkerRect mBorders = new GMapMarkerRect(point)
                    {
                        InnerMarker = m,
                        Tag = waypointId.ToString(),
                        wprad = 24,
                        Color = Color.LimeGreen,
                        ToolTipMode = MarkerTooltipMode.OnMouseOver,
                        ToolTipText = toolTip
                    };
                    objectsoverlay.Markers.Add(mBorders);
                }
            }
            catch (Exception)
            {
            }
        }

        public void addROIMarker(string tag, WPType wpType, string toolTip, double lng, double lat)
        {
            // These are the defaults for non-ROI types: a 24-pixel light-grey border.
            int radius = 24;
            Color color = Color.LightGray;

            try {
                PointLatLng point = new PointLatLng(lat, lng);
                string displayLocation = tag;
                // first check is for ints, second check is to account for upcoming floats
                if (Regex.Matches(displayLocation, "[^0-9,.,.-]").Count == 0) {
                    try {
                        displayLocation = (int.Parse(displayLocation) + 1).ToString();
                    } catch /* error */ { }
                }

                GMapMarkerROI m = new GMapMarkerROI(point, tag, displayLocation);
                m.Tag = tag;

                // ROI points get a larger 36-pixel orange-red border to stand apart from other
                // point types.
                if (wpType == WPType.ROI) {

                    radius = 36;
                    color = Color.OrangeRed;
                }

                objectsoverlay.Markers.Add(m);

                GMapMarkerRect mBorders = new GMapMarkerRect(point)
                {
                    InnerMarker = m,
                    Tag = tag,
                    wprad = radius,
                    Color = color,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver,
                    ToolTipText = toolTip
                };
                objectsoverlay.Markers.Add(mBorders);
            }catch { }
        }

        public void addRallyPointMarker(string tag, string toolTip, double lng, double lat)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                string displayLocation = tag;
                // first check is for ints, second check is to account for upcoming floats
                if (Regex.Matches(displayLocation, "[^0-9,.,.-]").Count == 0) {
                    try {
                        displayLocation = (int.Parse(displayLocation) + 1).ToString();
                    } catch /* error */ { }
                }
                GMapMarkerRallyPoint m = new GMapMarkerRallyPoint(point, tag, displayLocation);
                m.Tag = tag;

                // Both markers are built before either is added, so a failure here adds neither.
                GMapMarkerRect mBorders = new GMapMarkerRect(point)
                {
                    InnerMarker = m,
                    Tag = tag,
                    wprad = 24,
                    Color = Color.AliceBlue,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver,
                    ToolTipText = toolTip
                };
                objectsoverlay.Markers.Add(m);
                objectsoverlay.Markers.Add(mBorders);
            }
            catch { }
        }

        public void addCommandMarker(string tag, string caption, string toolTip, double lng, double lat, int shift)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // first check is for ints, second check is to account for upcoming floats
                if (Regex.Matches(caption, "[^0-9,.,.-]").Count == 0) {
                    try {
                        caption = (int.Parse(caption) + 1).ToString();
                    } catch /* error */ { }
                }
                GMapMarkerCommand m = new GMapMarkerCommand(point, tag, caption, shift);

                // Command markers get no border; a tooltip appears only when text is given.
                if (!string.IsNullOrEmpty(toolTip))
                {
                    m.ToolTipMode = MarkerTooltipMode.OnMouseOver;
                    m.ToolTipText = toolTip;
                }
                m.Tag = tag;
                objectsoverlay.Markers.Add(m);
            }
            catch (Exception)
            {
            }
        }

        public void addLoiterMarker(int waypointId, string toolTip, double lng, double lat, Color? color, int loiterRadius, float loiterYaw=0)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // The caption is the index plus one. The colour argument applies only to the
                // border and falls back to Orange when null.
                GMapMarkerLoiter m = new GMapMarkerLoiter(point, loiterRadius, waypointId, (waypointId+1).ToString(), loiterYaw);
                m.Tag = waypointId.ToString();

                GMapMarkerRect mBorders = new GMapMarkerRect(point)
                {
                    InnerMarker = m,
                    Tag = waypointId.ToString(),
                    wprad = 24,
                    Color = color.HasValue ? color.Value : Color.Orange,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver,
                    ToolTipText = toolTip
                };

                objectsoverlay.Markers.Add(m);
                objectsoverlay.Markers.Add(mBorders);
            }
            catch (Exception)
            {
            }
        }

        public void addGotoHereMarker(int tag, double lng, double lat, double loiterRadius, double loiterYaw = 0, string toolTipText = "", double minorRadius=60d)
        {
            // Coordinates of exactly (0, 0) are treated as having no target, and nothing is drawn.
            if (lng == 0 && lat == 0) return;

            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // Drawn in the guided overlay with caption "G". The tooltip text is stored, but
                // mode Never keeps it from showing on hover.
                GMapMarkerLoiter m = new GMapMarkerLoiter(point, loiterRadius, tag, "G", (float)loiterYaw, false, minorRadius);
                m.ToolTipMode = MarkerTooltipMode.Never;
                m.Size = new System.Drawing.Size(24, 24);

                m.ToolTipText = toolTipText;
                m.Tag = tag.ToString();
                guidedoverlay.Markers.Add(m);
            }
            catch (Exception)
            {
            }
        }

        public void addTakeoffMarker(int waypointId, string toolTip, double lng, double lat, Color? color = null)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // Caption "T". The optional colour goes to the inner marker, while the border is
                // always Lime.
                GMapMarkerWP m = new GMapMarkerWP(point, waypointId, "T", color, false);
                m.Tag = waypointId.ToString();

                GMapMarkerRect mBorders = new GMapMarkerRect(point)
                {
                    InnerMarker = m,
                    Tag = waypointId.ToString(),
                    wprad = 24,
                    Color = Color.Lime,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver,
                    ToolTipText = toolTip
                };
                objectsoverlay.Markers.Add(m);
                objectsoverlay.Markers.Add(mBorders);
            }
            catch (Exception)
            {
            }
        }

        public void addLandMarker(int waypointId, string toolTip, double lng, double lat)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                // Caption "L" with the marker's default colour; unlike addTakeoffMarker, no colour
                // can be passed.
                GMapMarkerWP m = new GMapMarkerWP(point, waypointId, "L");
                m.Tag = waypointId.ToString();

                GMapMarkerRect mBorders = new GMapMarkerRect(point)
                {
                    InnerMarker = m,
                    Tag = waypointId.ToString(),
                    wprad = 24,
                    Color = Color.Lime,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver,
                    ToolTipText = toolTip
                };
                objectsoverlay.Markers.Add(m);
                objectsoverlay.Markers.Add(mBorders);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Fence
        public void addGeoFenceMarker(string tag, List<PointLatLngAlt> bounds, int gf_type, bool editable = false)
        {
            try
            {
                // Polygon fences get no border marker. Their tag doubles as tooltip text, which
                // mode Never keeps hidden.
                GMapMarkerFence m = new GMapMarkerFence(bounds, tag, gf_type, editable) {
                    ToolTipMode = MarkerTooltipMode.Never,
                    ToolTipText = tag,
                    Tag = tag
                };

                objectsoverlay.Markers.Add(m);
            }
            catch (Exception)
            {
            }
        }

        public void addGeoFenceCircleMarker(string tag, double lng, double lat, double radius, int gf_type, bool editable = false)
        {
            try
            {
                PointLatLng point = new PointLatLng(lat, lng);
                GMapMarkerFenceCircle m = new GMapMarkerFenceCircle(point, radius, gf_type, tag, editable)
                {
                    ToolTipMode = MarkerTooltipMode.Never,
                    ToolTipText = tag,
                    Tag = tag
                };

                // The circle's centre gets a small 10-pixel light-blue border, with no tooltip
                // text assigned.
                GMapMarkerRect mBorders = new GMapMarkerRect(new PointLatLng(lat, lng))
                {
                    InnerMarker = m,
                    Tag = tag,
                    wprad = 10,
                    Color = Color.LightBlue,
                    ToolTipMode = MarkerTooltipMode.OnMouseOver
                };

                objectsoverlay.Markers.Add(m);
                objectsoverlay.Markers.Add(mBorders);
            }
            catch
            {
            }
        }

        #endregion
        #region Survey
        public void addSurveyGridMarker(string tag, List<PointLatLngAlt> bounds, List<Locationwp> calibrationLocations, PointLatLngAlt point, string textInfo, bool editable = true)
        {
            try
            {
                // The textInfo argument goes into the marker itself; tag is used only for tooltip
                // text and Tag.
                GMapMarkerSurvey m = new GMapMarkerSurvey(bounds, calibrationLocations, point, textInfo, editable) {
                    ToolTipMode = MarkerTooltipMode.Never,
                    ToolTipText = tag,
                    Tag = tag
                };

                objectsoverlay.Markers.Add(m);
            }
            catch
            {
            }
        }

        public void addCoridorGridMarker(string tag, List<PointLatLngAlt> bounds, List<Locationwp> calibrationLocations, PointLatLngAlt point, bool editable = true)
        {
            try
            {
                GMapMarkerCoridor m = new GMapMarkerCoridor(bounds, calibrationLocations, point, tag, editable)
                {
                    ToolTipMode = MarkerTooltipMode.Never,
                    ToolTipText = tag,
                    Tag = tag
                };

                objectsoverlay.Markers.Add(m);
            }
            catch
            {
            }
        }

        #endregion



        #region Utilities
        /// <summary>
        /// Sums the legs between consecutive points. Each leg is truncated to an int before adding,
        /// so legs of 10.7 and 20.6 give 30, not 31; fewer than 2 points give 0.
        /// </summary>
        public int getMissionDistance(List<PointLatLngAlt> wps)
        {
            int a = 0;
            int distance = 0;

            foreach (PointLatLngAlt loc in wps) {
                if (a > 0) {
                    distance += (int)wps[a - 1].GetDistance(loc);
                }
                a++;
            }
            return distance;
        }

        public void RegeneratePolygon(List<PointLatLngAlt> wps, bool renderDistances, int routeNoDrawIndex = -1, bool doVisualize = true)
        {
            // Routes are cleared before the count check, so a list with fewer than 2 points
            // removes the old path and draws none.
            objectsoverlay.Routes.Clear();

            if (wps.Count < 2)
                return; // need 2 points to draw a line

            GMapRoute route = new GMapRoute("wp path");
            route.RenderDistances = renderDistances;
            // The distance labels use the unit setting of MainView's converter.
            route.DistanceDisplayUnits = (int)MainView.UnitsConverter.GetUnitsType;
            route.RouteNoDrawIndex = routeNoDrawIndex;

            if (MainView.MavConnection != null) {
                // The path turns orange while the connected vehicle is armed; with no connection
                // it stays lime green.
                route.Stroke = MainView.MavConnection.CurrentState.IsVehicleArmed ? new Pen(Color.Orange, 2f) : new Pen(Color.LimeGreen, 2f);
            } else {
                route.Stroke = new Pen(Color.LimeGreen, 2f);
            }
            route.Stroke.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;

            foreach (PointLatLngAlt loc in wps)
            {
                route.Points.Add(new GMap.NET.PointLatLng(loc.Lat, loc.Lng));
            }

            // With doVisualize false the route is built but not added, so the overlay is left with
            // no routes.
            if(doVisualize)
                objectsoverlay.Routes.Add(route);
        }
        #endregion

        /// <summary>
        /// planetrack is emptied through ClearTrack, but any overlay that ShowTrack filled still
        /// holds the route objects. GC.Collect then forces a collection after the markers are
        /// released.
        /// </summary>
        public void MapCleanup()
        {
            objectsoverlay.Routes.Clear();
            objectsoverlay.Markers.Clear();
            ClearTrack();
            guidedoverlay.Polygons.Clear();
            guidedoverlay.Markers.Clear();
            groundoverlay.Polygons.Clear();
            groundoverlay.Markers.Clear();
            GC.Collect();
        }
    }
}
