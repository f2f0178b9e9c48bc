/*
 * Builds the main map document: it sets up a GMap.NET control with a map provider chosen from
 * settings, wires map mouse and marker handlers, and keeps a set of planner tool buttons where the
 * selected tool is the one highlighted button. SetToolsMode switches between three overlapping
 * tool panels for waypoints, fences and rally points, picks a default tool for each mode, and
 * hides the waypoint and rally panels while a connected vehicle reports armed. When a connection
 * opens, handlers for flight mode, arming and VTOL state are attached to the MAVLink connection;
 * they store that state and update the quick controls and the altitude limits, and they are
 * detached again on disconnect. A five-second WinForms timer refreshes the weather while
 * disconnected and moves the laptop marker whenever the geolocation reports a new position.
 */
using DarkUI.Docking;
using torsaFen.SeldaTra;
using torsaFen.ElbeLor.GMapMarkers;
using torsaFen.IxvaRex;
using torsaFen.Maps;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Mavlink;
using MavLinkNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Utilities;
using Settings = Utilities.Settings;
using Timer = System.Timers.Timer;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Filled from the Geolocation singleton in InitGeolocationUpdate and read on every timer
        /// tick to place the laptop marker.
        /// </summary>
        public torsaFen.SeldaTra.Geolocation geoLocation;
        #region Planner modes

        public GMapControl MainMap;
        public Panel ToolsPanel;
        public Button BTN_wp_Survey;
        public Button BTN_wp_Loiter;
        public Button BTN_wp_Land;
        public Button BTN_wp_Waypoint;
        public Button BTN_wp_Takeoff;
        public Button BTN_wp_Coridor;
        public torsaFen.Forms.CustomControls.InteractiveTextBox ITB_ChangeLoiterYaw;
        public torsaFen.Forms.CustomControls.InteractiveTextBox ITB_ChangeAltitude;
        public torsaFen.Forms.CustomControls.InteractiveTextBox ITB_ChangeAirspeed;
        public torsaFen.Forms.CustomControls.InteractiveTextBox ITB_ChangeLoiterRadius;
        public DarkUI.Controls.DarkContextMenu MapActionsMenu;
        private ToolStripMenuItem flyHereAndLoiterToolStripMenuItem1;
        private ToolStripMenuItem flyToWaypointDialogToolStripMenuItem;
        private ToolStripMenuItem setCameraPointToolStripMenuItem;
        #endregion
        
        private ToolStripMenuItem ShowCameraPOIList;
        /// <summary>
        /// Wraps MainMap once the constructor calls InitializeMap; its planeoverlay and
        /// groundoverlay hold the routes, track and laptop marker used below.
        /// </summary>
        public GMapClass MapHelper = new GMapClass();
        
        /// <summary>
        /// Refreshed by UpdateWeather, both from the timer tick and on every read of
        /// GetWindForecast.
        /// </summary>
        private WeatherForecast WF = new WeatherForecast();
        private Panel WeatherPanel;
        private DarkUI.Controls.DarkLabel WeatherInfoString1;
        private PictureBox WeatherIcon;
        private ToolTip toolTip;
        
        /// <summary>
        /// Last laptop position drawn. It starts as Empty so the first valid location is always
        /// drawn, and later ticks compare against it so the marker is rebuilt only after a move.
        /// </summary>
        private PointLatLng laptopMarkerPosition = PointLatLng.Empty;
        private string _criticalMessage = "";
        private DateTime _criticalMessageTime = DateTime.MinValue;
        private string _flashMessage = "";
        private DateTime _flashMessageUntil = DateTime.MinValue;
        private Color? _flashMessageColor = null;
        private const int MaxEventAlarmLines = 4;
        private const double MapInfoAlarmS = 60.0;
        public Button BTN_wp_NoFlyRect;
        public Button BTN_wp_POI;
        public Button BTN_ZoomIn;
        public Button BTN_ZoomOut;
        public DarkUI.Controls.DarkContextMenu MapPlanningToolsMenu;
        private ToolStripMenuItem reverseMissionToolStripMenuItem;
        private ToolStripMenuItem deleteSelectedWaypointToolStripMenuItem;
        private DarkUI.Controls.DarkLabel LBL_mission_distance;
        private DarkUI.Controls.DarkLabel LBL_coordinates;
        public DarkUI.Controls.DarkLabel LBL_MissionDistance;
        public Panel MapInfoPanel;
        public DarkUI.Controls.DarkLabel LBL_AMSL;
        public DarkUI.Controls.DarkLabel LBL_amsl;
        public DarkUI.Controls.DarkLabel LBL_ZOOM;
        public DarkUI.Controls.DarkLabel LBL_zoom;
        private ToolStripMenuItem setAltitudeOverTerrainToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem insertWaypointBeforeToolStripMenuItem;
        private ToolStripMenuItem insertWaypointAfterToolStripMenuItem;
        private ToolStripMenuItem insertPTCAfterToolStripMenuItem;
        private ToolStripMenuItem refineUavGpsPositionToolStripMenuItem;
        private ToolStripMenuItem refineUavGpsPositionToolStripMenuItem2;
        private ToolStripMenuItem setAsCurrentWaypointToolStripMenuItem;
        private DarkUI.Controls.DarkButton BTN_StartAutoMission;
        private DarkUI.Controls.DarkButton BTN_Hold;
        private DarkUI.Controls.DarkButton BTN_Resume;
        private DarkUI.Controls.DarkButton BTN_Land;
        private DarkUI.Controls.DarkButton BTN_Return;
        private ToolStripMenuItem insertSpecialActionWaypoint;

        public DockWaypointManager.ToolsMode GetToolsMode()
        {
            return _toolsMode;
        }
        /// <summary>
        /// The selected tool changes only when the mode really changes, so calling this again with
        /// the current mode (as SetToolsModeVisibility does) keeps the user's tool and only
        /// recomputes which panel is visible. For example, in WAYPOINTS mode with no connection the
        /// waypoint panel is shown; with a connection whose vehicle is armed it is hidden.
        /// </summary>
        public void SetToolsMode(DockWaypointManager.ToolsMode toolsMode)
        {
            if (_toolsMode != toolsMode)
            {
                if (toolsMode == DockWaypointManager.ToolsMode.WAYPOINTS)
                    SelectedTool = DockMap.GdPlannerTools.TAKEOFF;
                if (toolsMode == DockWaypointManager.ToolsMode.FENCE)
                    SelectedTool = GdPlannerTools.GEOFENCE;
                if (toolsMode == DockWaypointManager.ToolsMode.RALLY)
                    SelectedTool = GdPlannerTools.RALLY;
                // The new mode is stored after SelectedTool is set. At that moment the panels that
                // are still visible belong to the previous mode, because visibility is updated by
                // the switch below.
                _toolsMode = toolsMode;
            }               
            switch (toolsMode)
            {
                case DockWaypointManager.ToolsMode.WAYPOINTS:
                    // With no connection object the panel is always shown. Otherwise it follows
                    // the arming flag in CurrentState and is hidden while the vehicle is armed.
                    ToolsPanel.Visible = MainView.MavConnection != null? !MainView.MavConnection.CurrentState.IsVehicleArmed : true;
                    FenceToolsPanel.Visible = false;
                    RallyToolsPanel.Visible = false;
                    break;
                case DockWaypointManager.ToolsMode.FENCE:
                    ToolsPanel.Visible = false;
                    FenceToolsPanel.Visible = (MainView.MavConnection != null ? true : true);
                    RallyToolsPanel.Visible = false;
                    break;
                case DockWaypointManager.ToolsMode.RALLY:
                    ToolsPanel.Visible = false;
                    FenceToolsPanel.Visible = false;
                    // Uses the same arming rule as the waypoint panel.
                    RallyToolsPanel.Visible = MainView.MavConnection != null ? !MainView.MavConnection.CurrentState.IsVehicleArmed : true;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Passing false hides all three panels. Passing true re-runs SetToolsMode with the
        /// unchanged mode, which leaves the tool alone and shows only the panel that belongs to the
        /// current mode under the current arming state.
        /// </summary>
        private void SetToolsModeVisibility(bool isVisible)
        {
            if (!isVisible)
            {
                if(ToolsPanel.Visible)
                    ToolsPanel.Visible = false;
                if (FenceToolsPanel.Visible)
                    FenceToolsPanel.Visible = false;
                if (RallyToolsPanel.Visible)
                    RallyToolsPanel.Visible = false;
            }
            else
                SetToolsMode(_toolsMode);

        }

        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it greys every control in
        /// each panel that is visible at the moment and then highlights the one button that belongs
        /// to the new tool. A tool not listed in the switch leaves every button grey.
        /// </summary>
        public GdPlannerTools SelectedTool
        {
            set
            {
                if (_selectedTool != value)
                {
                    _selectedTool = value;
                    if (ToolsPanel.Visible)
                        foreach (Control control in ToolsPanel.Controls)
                            control.BackColor = DarkUI.Config.Colors.GreyBackground;
                    if (FenceToolsPanel.Visible)
                        foreach (Control control in FenceToolsPanel.Controls)
                            control.BackColor = DarkUI.Config.Colors.GreyBackground;
                    if (RallyToolsPanel.Visible)
                        foreach (Control control in RallyToolsPanel.Controls)
                            control.BackColor = DarkUI.Config.Colors.GreyBackground;

                    // Background colour for the active tool button; all other buttons use the
                    // DarkUI grey background.
                    Color activeColor = Color.FromArgb(72, 95, 154);
                    switch (_selectedTool)
                    {
                        case GdPlannerTools.TAKEOFF:
                            BTN_wp_Takeoff.BackColor = activeColor;
                            break;
                        case GdPlannerTools.WAYPOINT:
                            BTN_wp_Waypoint.BackColor = activeColor;
                            break;
                        case GdPlannerTools.LOITER:
                            BTN_wp_Loiter.BackColor = activeColor;
                            break;
                        case GdPlannerTools.SURVEY_GRID_PATTERN:
                            BTN_wp_Survey.BackColor = activeColor;
                            break;
                        case GdPlannerTools.CORRIDOR_PATTERN:
                            BTN_wp_Coridor.BackColor = activeColor;
                            break;
                        case GdPlannerTools.LAND:
                            BTN_wp_Land.BackColor = activeColor;
                            break;
                        case GdPlannerTools.POI:
                            BTN_wp_POI.BackColor = activeColor;
                            break;
                        case GdPlannerTools.GEOFENCE:
                            BTN_wp_NoFlyRect.BackColor = activeColor;
                            break;
                        case GdPlannerTools.GEOFENCE_CIRCLE:
                            BTN_wp_NoFlyCircle.BackColor = activeColor;
                            break;
                        case GdPlannerTools.RALLY:
                            BTN_wp_RallyPoint.BackColor = activeColor;
                            break;
                        default:
                            break;
                    }
                }
            }
            get
            {
                return _selectedTool;
            }
        }
        /// <summary>
        /// Backing fields compared in SelectedTool and SetToolsMode so that repeated assignments
        /// skip the recolouring and the default-tool logic.
        /// </summary>
        private GdPlannerTools _selectedTool;
        private DockWaypointManager.ToolsMode _toolsMode;

        public Button BTN_wp_NoFlyCircle;
        /// <summary>
        /// Raised through onFollowUAV_StatusChanged with this document as the sender.
        /// </summary>
        public event EventHandler FollowUAV_StatusChanged;
        public Follow_UAV FollowUAV;
        public bool DisplayDistances = false;
        private int MAX_TRACK_POINTS = 100;
        private DateTime trackLastPositionTime = DateTime.MinValue;
        private Utilities.PointLatLngAlt previousLocation = new Utilities.PointLatLngAlt(double.NaN, double.NaN);
        private Utilities.PointLatLngAlt currentLocation = new Utilities.PointLatLngAlt(double.NaN, double.NaN);
        private const double TrackMaxSpeedMS = 60.0;
        private const double TrackJumpMarginM = 50.0;

        private Utilities.PointLatLngAlt trackLastPosition;
        private readonly object _pendingLoiterLock = new object();
        private PendingLoiterCommand _pendingLoiter;
        private const double LoiterConfirmToleranceM = 5.0;
        private const double LoiterConfirmTimeoutSec = 2.5;

        private Tuple<bool, int> pickedPolygonToRedraw = null;
        private Thread UI_UpdateThread;
        private bool UI_UpdateThreadRun = false;
        private const int maxGotoHereDistance = 2000;
        private Point? gnssMenuClick;
        private const ushort RefineMemoryVectAddress = 18244;
        private const byte RefineMemoryVectType = 82;
        private const byte RefineMemoryVectVersion = 2;
        private const double RefineTransmissionTimeWrapS = 36000.0;
        private IContainer components;

        private string flightModeState = "";
        private int armingState = -1;
        private string _flightModeQuickControls = "";
        private Panel RallyToolsPanel;
        public Button BTN_wp_RallyPoint;
        public Panel FenceToolsPanel;

        /// <summary>
        /// Every read runs UpdateWeather first, so reading this property refreshes WF before
        /// returning its wind speed, which the trailing comment gives in m/s.
        /// </summary>
        public float GetWindForecast
        {
            get
            {
                UpdateWeather();
                return WF.WindSpeed; //m/s
            }
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a subscriber removed on
        /// another thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void onFollowUAV_StatusChanged(EventArgs e)
        {
            EventHandler handler = FollowUAV_StatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// If the document exists on the dock.
        /// </summary>
        private bool IsOnDock
        {
            get { return Parent != null; }
        }


        /// <summary>
        /// Subscribed to the map's onZoomChange at the end of the constructor so LBL_ZOOM follows
        /// every zoom change.
        /// </summary>
        private void ChangeZoomText(int zoom)
        {
            LBL_ZOOM.Text = zoom.ToString();

        }
        public DockMap()
        {
            // Must run first: every control used below, such as MainMap, the buttons, the panels
            // and toolTip, is created here.
            InitializeComponent();

            MapHelper.InitializeMap(MainMap);
            MainMap.MaxZoom = 19;
            MainMap.ForceDoubleBuffer = true; //ledove prekreslovanie
            // Hybrid is set before settings are read, so a missing key, an unknown stored name or
            // an exception from Settings (swallowed below) all leave this provider in place.
            MainMap.MapProvider = GoogleHybridMapProvider.Instance; //default map
            try
            {
                // The setting holds a provider's full type name, compared against
                // typeof(...).ToString(). For example, a stored value equal to
                // typeof(OpenStreetMapProvider).ToString() selects OpenStreetMapProvider.Instance;
                // a value that matches none of the branches keeps the default.
                if (Settings.Instance.ContainsKey("MapProvider"))
                {
                    if (Settings.Instance["MapProvider"] == typeof(GoogleHybridMapProvider).ToString())
                        MainMap.MapProvider = GoogleHybridMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(GoogleTerrainMapProvider).ToString())
                        MainMap.MapProvider = GoogleTerrainMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(OpenStreetMapProvider).ToString())
                        MainMap.MapProvider = OpenStreetMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(BingHybridMapProvider).ToString())
                        MainMap.MapProvider = BingHybridMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(OpenSeaMapHybridProvider).ToString())
                        MainMap.MapProvider = OpenSeaMapHybridProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(UASatelliteMapProvider).ToString())
                        MainMap.MapProvider = UASatelliteMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(UAOsmMapProvider).ToString())
                        MainMap.MapProvider = UAOsmMapProvider.Instance;
                    else if (Settings.Instance["MapProvider"] == typeof(UAGenshtabMapProvider).ToString())
                        MainMap.MapProvider = UAGenshtabMapProvider.Instance;
                }
            }
            catch { }

            // GMaps.Instance is process-wide, so this access mode applies to every map. Local and
            // UA satellite providers are set to CacheOnly, meaning tiles come only from the cache;
            // all other providers may fetch from the server and fill the cache.
            if (MainMap.MapProvider is UALocalMapProviderBase || MainMap.MapProvider is UASatelliteMapProvider)
                GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
            else
                GMaps.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;
            MainMap.CacheLocation = Settings.GetMapCacheDirectory();
            MainMap.MapScaleInfoEnabled = true; //aktivuje meritko na mape
            MainMap.DisableFocusOnMouseEnter = true; //mapa sa necentruje na mys ale na povodne miesto

            // Mouse and marker events of the map control are routed to this document's handlers.
            MainMap.MouseDown += onMouseDown;
            MainMap.MouseUp += onMouseUp;
            MainMap.MouseMove += onMouseMove;
            MainMap.OnMarkerEnter += onMarkerEnter;
            MainMap.OnMarkerLeave += onMarkerLeave;
            MainMap.OnMarkerClick += onMarkerClick;

            // Each tool button only sets SelectedTool; the property setter does the highlighting.
            BTN_wp_Takeoff.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.TAKEOFF; };
            BTN_wp_Waypoint.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.WAYPOINT; };
            BTN_wp_Loiter.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.LOITER; };
            BTN_wp_Survey.Click += (object sender, EventArgs e) => { SelectedTool= GdPlannerTools.SURVEY_GRID_PATTERN; };
            BTN_wp_Coridor.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.CORRIDOR_PATTERN; };
            BTN_wp_Land.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.LAND; };
            BTN_wp_POI.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.POI; };
            BTN_wp_NoFlyRect.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.GEOFENCE; };
            BTN_wp_NoFlyCircle.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.GEOFENCE_CIRCLE; };
            BTN_wp_RallyPoint.Click += (object sender, EventArgs e) => { SelectedTool = GdPlannerTools.RALLY;  };

            // Gives the waypoint panel an initial tool before any mode has been set.
            SelectedTool = GdPlannerTools.TAKEOFF;

            toolTip.SetToolTip(BTN_wp_Takeoff, "Takeoff waypoint tool");
            toolTip.SetToolTip(BTN_wp_Waypoint, "Navigation waypoint tool");
            toolTip.SetToolTip(BTN_wp_Loiter, "Loiter waypoint tool");
            toolTip.SetToolTip(BTN_wp_Survey, "Grid survey tool");
            toolTip.SetToolTip(BTN_wp_Coridor, "Coridor survey tool");
            toolTip.SetToolTip(BTN_wp_Land, "Land waypoint tool");
            toolTip.SetToolTip(BTN_wp_NoFlyRect, "Define no-fly zone polygon area");
            toolTip.SetToolTip(BTN_wp_NoFlyCircle, "Define no-fly zone circle area");
            toolTip.SetToolTip(BTN_wp_RallyPoint, "Define Rally point position");

            toolTip.SetToolTip(ITB_ChangeAirspeed, "Change mission airspeed");
            toolTip.SetToolTip(ITB_ChangeAltitude, "Change loiter altitude");
            toolTip.SetToolTip(ITB_ChangeLoiterRadius, "Change loiter radius parameter");
            toolTip.SetToolTip(ITB_ChangeLoiterYaw, "Change loiter yaw parameter");

            toolTip.SetToolTip(BTN_StartAutoMission, "Start mission flight immediately");
            toolTip.SetToolTip(BTN_Hold, "Start loitering at current position");
            toolTip.SetToolTip(BTN_Resume, "Resume mission flight mode");
            toolTip.SetToolTip(BTN_Return, "Go to take-off position and wait");
            toolTip.SetToolTip(BTN_Land, "Emergency land at current position immediately");

            // The fence and rally panels sit at the same spot as ToolsPanel, so the three panels
            // overlap and SetToolsMode shows one at a time.
            FenceToolsPanel.Visible = false;
            FenceToolsPanel.Location = ToolsPanel.Location;

            RallyToolsPanel.Visible = false;
            RallyToolsPanel.Location = ToolsPanel.Location;


            DockText = "Main Map";

            // The warning overlay is kept off while handlers and menus are hooked, then turned on
            // with a single "Not connected" message.
            MainMap.ShowWarningOverlay = false;
            BTN_StartAutoMission.Click += StartAutoMissionQuick;
            BTN_Hold.Click += HoldQuick;
            BTN_Resume.Click += ResumeMissionQuick;
            BTN_Return.Click += ReturnQuick;
            BTN_Land.Click += LandQuick;
            HookEvents();
            disableContextMenu();

            MainMap.ShowWarningOverlay = true;
            MainMap.CleanWarningMessages();
            MainMap.PushWarningMessage("Not connected");
            // If the planning menu closes for any reason other than an item click (for example a
            // click outside it or Escape), the point picked for that menu is reset in MapHelper,
            // so a dismissed menu leaves no pending selection.
            MapPlanningToolsMenu.Closing += new ToolStripDropDownClosingEventHandler((object sender, ToolStripDropDownClosingEventArgs e) => { if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked) MapHelper.SelectedPointReset(); });

            // Added in code instead of in the designer. Its visibility is recalculated on every
            // Opening, so it appears only when GeoZones are available and Settings.ForC3 is false.
            ToolStripMenuItem createFenceFromZoneItem = new ToolStripMenuItem()
            {
                Name = "createFenceFromZoneToolStripMenuItem",
                Text = "Create fence from zone here",
                ForeColor = Color.FromArgb(220, 220, 220)
            };
            createFenceFromZoneItem.Click += createFenceFromZoneHere;
            this.MapPlanningToolsMenu.Items.Add(createFenceFromZoneItem);
            this.MapPlanningToolsMenu.Opening += delegate (object sender, CancelEventArgs e)
            {
                createFenceFromZoneItem.Visible = GeoZones.Available && !Settings.ForC3;
            };
            // Both context menus share this Opening handler.
            this.MapPlanningToolsMenu.Opening += skipMapMenuOnGnss;
            this.MapActionsMenu.Opening += skipMapMenuOnGnss;

            // The loiter yaw box starts with the text "NaN" and allows a single range from -300 to
            // 500. Unlike the boxes below, these values are not converted to display units.
            SetInitialValuesToITB(
                ITB_ChangeLoiterYaw,
                "NaN",
                10,
                new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range>
                {
                    new torsaFen.Forms.CustomControls.InteractiveTextBox.Range
                    {
                        minValue = -300f,
                        maxValue = 500f
                    }
                });
            // Infinity icons for the reset image, in both colour variants; the black or white one
            // is chosen through SwitchIcons.
            ITB_ChangeLoiterYaw.resetImageBlack = Resources.infinity_black_23;
            ITB_ChangeLoiterYaw.resetImageWhite = Resources.infinity_white_23;
            ITB_ChangeLoiterYaw.SwitchIcons(false);

            // The two ranges leave out the band between -Default.LoiterRadius and
            // +Default.LoiterRadius, so the radius may have either sign but its size must lie
            // between the default radius and 1000. For example, if the default were 80, the
            // allowed values would be -1000 to -80 and 80 to 1000, each converted to display
            // distance units.
            SetInitialValuesToITB(
                ITB_ChangeLoiterRadius,
                Default.LoiterRadius.ToString(),
                (float)MainView.UnitsConverter.DistanceToDisplayUnits(10),
                new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range>
                {
                    new torsaFen.Forms.CustomControls.InteractiveTextBox.Range
                    {
                        minValue = (float)MainView.UnitsConverter.DistanceToDisplayUnits(-1000),
                        maxValue = (float)MainView.UnitsConverter.DistanceToDisplayUnits(-Default.LoiterRadius)
                    },
                    new torsaFen.Forms.CustomControls.InteractiveTextBox.Range
                    {
                        minValue = (float)MainView.UnitsConverter.DistanceToDisplayUnits(Default.LoiterRadius),
                        maxValue = (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000)
                    }
                });

            // The limits of ±10000 and the second value are converted to display altitude units,
            // but the initial text "100" is passed as it stands.
            SetInitialValuesToITB(
                ITB_ChangeAltitude,
                "100",
                (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10),
                new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range>
                {
                    new torsaFen.Forms.CustomControls.InteractiveTextBox.Range
                    {
                        minValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000),
                        maxValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000)
                    }
                });

            // The airspeed box allows 17 to 35 and uses 0.5 as its second value, all converted to
            // display speed units; the initial text "18" is not converted.
            SetInitialValuesToITB(
                ITB_ChangeAirspeed,
                "18",
                (float)MainView.UnitsConverter.SpeedToDisplayUnits(0.5),
                new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range>
                {
                    new torsaFen.Forms.CustomControls.InteractiveTextBox.Range
                    {
                        minValue = (float)MainView.UnitsConverter.SpeedToDisplayUnits(17),
                        maxValue = (float)MainView.UnitsConverter.SpeedToDisplayUnits(35)
                    }
                });

            // Runs after all four boxes have their values and ranges.
            HookEventsToITB();

            // On each connect, the three state handlers are attached to the current MavConnection,
            // the quick actions and quick controls are synced to its present flight mode, and
            // fences are reloaded from the vehicle. The old plane routes and track are then
            // cleared; a failure there is logged and does not stop the rest of the handler.
            MainView.Connected += (s, e) =>
            {
                MainView.MavConnection.OnVtolStatusChanged += Cs_OnVtolStatusChanged;
                MainView.MavConnection.OnFlightModeChanged += Cs_OnFlightModeChanged;
                MainView.MavConnection.OnArmingStateChanged += Cs_OnArmingStateChanged;
                ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
                MainView.Mission.RefreshFencesFromVehicle();
             
                try
                {
                    MapHelper.planeoverlay.Routes.Clear();
                    MapHelper.ClearTrack();
                }
                catch (Exception ex)
                {
                    MainView.log.Error("Routes clear on BTN_Connect failed.", ex);
                }
            };
            // Removes the same three handlers added on connect, so a later Connected event on the
            // same connection object does not leave duplicate subscriptions. The quick controls
            // are then re-evaluated with the flight mode still held in CurrentState.
            MainView.Disconnected += (s, e) =>
            {
                MainView.MavConnection.OnVtolStatusChanged -= Cs_OnVtolStatusChanged;
                MainView.MavConnection.OnFlightModeChanged -= Cs_OnFlightModeChanged;
                MainView.MavConnection.OnArmingStateChanged -= Cs_OnArmingStateChanged;
                ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
            };


            #region Special (wpType) waypoint new MissionItems init

            // These special-command items all share one click handler, so the items differ only by
            // their Name and Text.
            insertSpecialActionWaypoint.DropDownItems.AddRange(new ToolStripItem[]
            {
                new ToolStripMenuItem
                {
                    Name = "do_TransitionToPlane",
                    Text = "Transition to Plane"
                },
                new ToolStripMenuItem
                {
                    Name = "do_TransitionToCopter",
                    Text = "Transition to Copter"
                },
                new ToolStripMenuItem
                {
                    Name = "do_ChangeSpeed",
                    Text = "Change Airspeed"
                },
                new ToolStripMenuItem
                {
                    Name = "do_LandStart",
                    Text = "Land Start"
                },
                new ToolStripMenuItem
                {
                    Name = "do_Trigger",
                    Text = "Trigger Camera"
                },
                new ToolStripMenuItem
                {
                    Name = "do_JumpToWp",
                    Text = "Jump to Waypoint"
                },
                new ToolStripMenuItem
                {
                    Name = "do_Delay",
                    Text = "Delay"
                },
            });

            // The cast in the foreach assumes every entry in DropDownItems is a ToolStripMenuItem.
            // That holds for the items added above; a separator or other item type would throw
            // InvalidCastException here.
            foreach (ToolStripMenuItem item in insertSpecialActionWaypoint.DropDownItems)
                item.Click += addSpecialCommand_Click;
            #endregion

            // Sets the map's wind readout to the same speed units as the rest of the UI.
            MainMap.WindSpeedUnits = MainView.UnitsConverter.GetSpeedUnits;

            InitGeolocationUpdate();

            // The label is set once from the current zoom, because ChangeZoomText only runs on
            // later changes.
            LBL_ZOOM.Text = MapHelper.MapControl.Zoom.ToString();
            MapHelper.MapControl.onZoomChange += ChangeZoomText;
            
        }

        /// <summary>
        /// The WinForms timer is enabled at creation and first ticks after 5000 ms, not at once.
        /// Its ticks run on the UI thread, so updateLaptopMarker can change the map overlays
        /// directly.
        /// </summary>
        private void InitGeolocationUpdate()
        {
            geoLocation = torsaFen.SeldaTra.Geolocation.GetInstance();
            // inicializuje timer - ktory aktualizuje pozicu laptopu v intervale
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Enabled = true, Interval = 5000 };

            t.Tick += (sender, e) => {
                updateLaptopMarker();
            };
        }
        /**
         * zobrazi na mape lokaciu mojho laptopu
         */
        private void updateLaptopMarker()
        {
            // Weather is fetched only while not connected. Any exception is logged as a warning,
            // so the marker update below still runs on that tick.
            try 
            { 
                if(!MainView.GetInstance().IsConnected) //if connected dont execute openweathermap
                    UpdateWeather();
            }
            catch (Exception ex)
            {
                MainView.log.Warning("DockMap: Update weather failed.", ex);
            }

            // The marker is rebuilt only when the location has changed and is not Empty, so an
            // unknown position keeps the last marker on the map. Clearing groundoverlay removes
            // every marker in it, which leaves only the laptop marker there. The marker is not
            // hit-testable and shows no tooltip, so map clicks pass through it.
            if ((!laptopMarkerPosition.Equals(geoLocation.GetLocation)) && geoLocation.GetLocation != PointLatLng.Empty)
            {
                MapHelper.groundoverlay.Markers.Clear();
                MapHelper.groundoverlay.Markers.Add(new GMapMarkerGCS(geoLocation.GetLocation)
                {
                    ToolTipMode = MarkerTooltipMode.Never, 
                    IsHitTestVisible = false
                });
                laptopMarkerPosition = geoLocation.GetLocation;
            }

        }


        #region Flight mode and Alarms

        /// <summary>
        /// Stores the mode string before calling toggleFlightModeChanged, which can then read the
        /// new value.
        /// </summary>
        private void Cs_OnFlightModeChanged(object sender, string mode)
        {
            flightModeState = mode;
            toggleFlightModeChanged();
        }
        private void Cs_OnArmingStateChanged(object sender, bool armed)
        {
            // armingState is -1 until the first arming event, then 1 for armed and 0 for disarmed.
            armingState = (armed == true) ? 1 : 0;
            toggleArmingStateChanged();
        }

        /// <summary>
        /// The FW and MC states both reset the altitude box to ±10000 in display units and refresh
        /// the loiter marker with true; any other VTOL state changes nothing.
        /// </summary>
        private void Cs_OnVtolStatusChanged(object sender, MavVtolState e)
        {
            switch (e)
            {
                case MavVtolState.FW:
                    ITB_ChangeAltitude.SetAllowedRange(new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range> { new torsaFen.Forms.CustomControls.InteractiveTextBox.Range { minValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000), maxValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000) } });
                    updateLoiterMarker(true);
                    break;
                case MavVtolState.MC:
                    ITB_ChangeAltitude.SetAllowedRange(new List<torsaFen.Forms.CustomControls.InteractiveTextBox.Range> { new torsaFen.Forms.CustomControls.InteractiveTextBox.Range { minValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000), maxValue = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000) } });
                    updateLoiterMarker(true);
                    break;
                default:
                    break;
            }
        }
        #endregion

    }
}
