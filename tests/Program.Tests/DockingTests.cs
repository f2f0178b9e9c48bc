/*
 * Exercises the program's docking windows through its single main window. Map() fixes the map's
 * size, centre and zoom, so pixel-to-coordinate conversions give the same results in each test.
 * Mouse input reaches the map by invoking the controls' protected OnMouse handlers through
 * reflection. Tests that build a mission first clear the shared MainView.Mission, then read back
 * its waypoint, fence and rally lists. Other windows are reached through private members by
 * reflection. Work on other threads or timers is awaited with FormsTests.Until, which pumps window
 * messages while it polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using OxyPlot;
using OxyPlot.Series;
using torsaFen;
using torsaFen.Forms.Docking;
using torsaFen.Maps;
using Translate;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The docking windows (map, messages, elevation plot) and the map's markers, driven through the
    /// main window as the program builds it (behind the licence check).
    /// </summary>
    public class DockingTests
    {
        /// <summary>The program's main window, built once; its map laid out at 800 x 600.</summary>
        static DockMap Map()
        {
            // The main window is built on the first call and reused after it, so the mission and
            // other state carry over between tests unless a test clears them.
            TheMainWindow.Get();
            DockMap map = MainView._dockMap;
            map.ClientSize = new Size(800, 600);
            map.PerformLayout();
            // If layout left the inner GMap control at width 0, it is sized directly. The tests
            // click at pixels up to (540, 400) and convert them to coordinates, which needs a
            // control with a real size.
            if (map.MainMap.Width == 0)
                map.MainMap.Size = new Size(800, 600);
            // A fixed centre and zoom 17 make FromLocalToLatLng and FromLatLngToLocal give the
            // same answers in every test, so expected coordinates can be computed from the pixels
            // clicked.
            map.MainMap.Position = new PointLatLng(50.0, 14.0);
            map.MainMap.Zoom = 17;
            return map;
        }

        /// <summary>
        /// Raises a mouse event by invoking the named protected Control handler through reflection.
        /// The handlers are virtual, so Invoke on Control's MethodInfo runs the map control's own
        /// override. The event carries the button, the click count and the position, with a wheel
        /// delta of 0.
        /// </summary>
        static void Mouse(Control control, string handler, MouseButtons button, Point at, int clicks = 1)
        {
            // The parameter type list picks the overload taking MouseEventArgs; a misspelt handler
            // name makes GetMethod return null, and the Invoke call then throws.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(button, clicks, at.X, at.Y, 0) });
        }

        /// <summary>Paints the map once, as the screen would, so the markers know their place on it.</summary>
        static void Paint(GMapControl map)
        {
            // DrawToBitmap runs the control's painting into an off-screen bitmap of the map's
            // size; only the painting's effect on the markers is wanted, and the bitmap is
            // disposed at once.
            using (var bitmap = new Bitmap(map.Width, map.Height))
                map.DrawToBitmap(bitmap, new Rectangle(0, 0, map.Width, map.Height));
        }

        /// <summary>
        /// Converts a coordinate to the map control's local pixel, as a System.Drawing.Point that
        /// the mouse helpers take.
        /// </summary>
        static Point Pixel(GMapControl map, PointLatLng point)
        {
            GPoint p = map.FromLatLngToLocal(point);
            return new Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// The pointer is moved to the spot before the double click, so the double click arrives
        /// where the pointer already is, as with a real mouse.
        /// </summary>
        static void DoubleClickWith(DockMap map, DockMap.GdPlannerTools tool, Point at)
        {
            map.SelectedTool = tool;
            Mouse(map.MainMap, "OnMouseMove", MouseButtons.None, at);
            Mouse(map.MainMap, "OnMouseDoubleClick", MouseButtons.Left, at, 2);
        }

        /// <summary>
        /// Ten tools are used once each: seven at 40-pixel steps along row 300, then the two fence
        /// tools and the rally tool on row 400. The resulting items are then read back from the
        /// shared mission.
        /// </summary>
        [Fact]
        public void ADoubleClickInEachPlanningToolAddsTheItemThatToolMakesAndTheFirstIsAlwaysATakeoff()
        {
            using (new TestFolders())
            {
                DockMap map = Map();
                // The shared mission is emptied first; otherwise the first double click would not
                // make the mission's first item, and the takeoff rule could not be checked.
                MainView.Mission.ClearMission();

                DoubleClickWith(map, DockMap.GdPlannerTools.WAYPOINT, new Point(300, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.LOITER, new Point(340, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.SURVEY_GRID_PATTERN, new Point(380, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.CORRIDOR_PATTERN, new Point(420, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.POI, new Point(460, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.LAND, new Point(500, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.TAKEOFF, new Point(540, 300));
                DoubleClickWith(map, DockMap.GdPlannerTools.GEOFENCE, new Point(300, 400));
                DoubleClickWith(map, DockMap.GdPlannerTools.GEOFENCE_CIRCLE, new Point(400, 400));
                DoubleClickWith(map, DockMap.GdPlannerTools.RALLY, new Point(500, 400));

                // Only the seven clicks on row 300 produce mission items. The geofence, fence
                // circle and rally clicks on row 400 go to their own lists, checked at the end.
                List<Locationwp> items = MainView.Mission.GetWaypoints().Select(w => w.Waypoint).ToList();
                // waypoint made a takeoff (first), loiter time, survey, corridor, ROI, VTOL land, takeoff made a waypoint
                Assert.Equal(new ushort[] { 84, 19, 50000, 50001, 195, 85, 16 }, items.Select(w => w.id).ToArray());
                // items[1] is the loiter: it must carry 60 in p1 and 100 in p3, and sit at the
                // coordinate under pixel (340, 300), compared to six decimals.
                Assert.Equal(35, items[0].alt);
                // the ROI's altitude is the ground's above sea level
                Assert.Equal((byte)MAVLink.MAV_FRAME.GLOBAL, items[4].frame);
                Assert.Equal(60, items[1].p1);
                Assert.Equal(100, items[1].p3);
                // The expected position comes from the same pixel the double click used, so it
                // matches as long as nothing has moved the map since Map() set it.
                PointLatLng loiterAt = map.MainMap.FromLocalToLatLng(340, 300);
                Assert.Equal(loiterAt.Lat, items[1].lat, 6);
                Assert.Equal(loiterAt.Lng, items[1].lng, 6);

                // The polygon fence and the circle fence make two fences, in the order they were
                // clicked, with ids 5002 and 5004. The circle's p1 holds 100, and the single rally
                // click gives one rally point.
                Assert.Equal(2, MainView.Mission.GeofenceCount);
                Assert.Equal(5002, MainView.Mission.GetFence(0).Waypoint.id);
                Assert.Equal(5004, MainView.Mission.GetFence(1).Waypoint.id);
                Assert.Equal(100, MainView.Mission.GetFence(1).Waypoint.p1);
                Assert.Equal(1, MainView.Mission.RallypointCount);
            }
        }

        /// <summary>
        /// One geofence polygon is placed at the centre and selected. Its first vertex is then
        /// dragged 40 px right and 25 px down with a mouse down, a move and a mouse up.
        /// </summary>
        [Fact]
        public void DraggingAVertexOfTheSelectedFenceMovesItThere()
        {
            using (new TestFolders())
            {
                DockMap map = Map();
                MainView.Mission.ClearMission();
                DoubleClickWith(map, DockMap.GdPlannerTools.GEOFENCE, new Point(400, 300));
                MainView.Mission.SelectedGeofence = 0;
                // Painting before the mouse events gives the fence's vertex markers their pixel
                // positions, which the mouse-down needs to find the vertex under the pointer.
                Paint(map.MainMap);

                PointLatLngAlt vertex = MainView.Mission.GetFence(0).Bounds[0];
                // The start pixel comes from the vertex's own coordinate, so the mouse-down lands
                // on it. For example, a vertex at (380, 280) ends the drag at (420, 305).
                Point from = Pixel(map.MainMap, vertex);
                Point to = new Point(from.X + 40, from.Y + 25);
                Mouse(map.MainMap, "OnMouseDown", MouseButtons.Left, from);
                Mouse(map.MainMap, "OnMouseMove", MouseButtons.Left, to);
                // The left button is held in all three events, as in a real drag: the move carries
                // the new position, and the release ends the drag there.
                Mouse(map.MainMap, "OnMouseUp", MouseButtons.Left, to);

                // The vertex must now sit at the coordinate under the release pixel, to six
                // decimals.
                PointLatLng expected = map.MainMap.FromLocalToLatLng(to.X, to.Y);
                PointLatLngAlt moved = MainView.Mission.GetFence(0).Bounds[0];
                Assert.Equal(expected.Lat, moved.Lat, 6);
                Assert.Equal(expected.Lng, moved.Lng, 6);
            }
        }

        /// <summary>
        /// Five items are added straight to the mission, 0.01° of latitude apart, in the frame
        /// relative to home. Their markers are then read from the map helper's objects overlay.
        /// </summary>
        [Fact]
        public void EachMissionItemGetsItsMarkerOnTheMap()
        {
            using (new TestFolders())
            {
                DockMap map = Map();
                MainView.Mission.ClearMission();
                byte relative = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
                MainView.Mission.AddWP(new Locationwp().Set(50.00, 14.00, 35, 84, relative));
                MainView.Mission.AddWP(new Locationwp().Set(50.01, 14.00, 60, 16, relative));
                // This overload of Set also fills p1 = 60 and p3 = 100, the same values the loiter
                // tool gave its item in the first test.
                MainView.Mission.AddWP(new Locationwp().Set(50.02, 14.00, 60, 19, 60, 0, 100, float.NaN, relative));
                MainView.Mission.AddWP(new Locationwp().Set(50.03, 14.00, 0, 195, relative));
                MainView.Mission.AddWP(new Locationwp().Set(50.04, 14.00, 0, 85, relative));

                List<GMapMarker> markers = map.MapHelper.objectsoverlay.Markers.ToList();
                // Caption is read by reflection because the marker types differ. For a type
                // without a Caption property, the ?. operator gives null instead of throwing.
                Func<GMapMarker, string> caption = m => (string)m.GetType().GetProperty("Caption")?.GetValue(m);
                // Selection borders are left out here and counted below. Each other marker is
                // named by its type, and each waypoint marker by its caption, so the takeoff, the
                // plain waypoint and the landing read as WP T, WP 2 and WP L.
                List<string> inner = markers.Where(m => m.GetType().Name != "GMapMarkerRect")
                    .Select(m => m.GetType().Name == "GMapMarkerWP" ? "WP " + caption(m) : m.GetType().Name).ToList();
                Assert.Equal(new[] { "WP T", "WP 2", "GMapMarkerLoiter", "GMapMarkerROI", "WP L" }, inner);
                // every item's marker has a selection border
                Assert.Equal(5, markers.Count(m => m.GetType().Name == "GMapMarkerRect"));
            }
        }

        /// <summary>
        /// Two waypoints sit at pixels (400, 300) and (500, 300). Hovering two pixels right of and
        /// one above the second selects index 1 in both the map helper and the mission. Hovering
        /// far from both sets the map helper's selection back to -1.
        /// </summary>
        [Fact]
        public void PointingAtAWaypointSelectsItAndLeavingItClearsTheSelection()
        {
            using (new TestFolders())
            {
                DockMap map = Map();
                MainView.Mission.ClearMission();
                byte relative = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
                PointLatLng centre = map.MainMap.FromLocalToLatLng(400, 300);
                MainView.Mission.AddWP(new Locationwp().Set(centre.Lat, centre.Lng, 35, 84, relative));
                PointLatLng second = map.MainMap.FromLocalToLatLng(500, 300);
                MainView.Mission.AddWP(new Locationwp().Set(second.Lat, second.Lng, 60, 16, relative));
                // The painting gives both markers their areas on screen before the hover tests hit
                // them.
                Paint(map.MainMap);

                Mouse(map.MainMap, "OnMouseMove", MouseButtons.None, new Point(502, 299));
                Assert.Equal(1, map.MapHelper.SelectedPoint);
                Assert.Equal(1, MainView.Mission.SelectedWaypoint);

                Mouse(map.MainMap, "OnMouseMove", MouseButtons.None, new Point(650, 450));
                Assert.Equal(-1, map.MapHelper.SelectedPoint);
            }
        }

        /// <summary>
        /// The first part needs no window: a route of two legs, 100.9 m east and then 200.9 m
        /// north. Each leg is cut to whole metres before the legs are added, giving about 100 + 200
        /// = 300 rather than the 301 that adding first and cutting afterwards would give.
        /// </summary>
        [Fact]
        public void TheMissionDistanceAddsTheLegsEachCutToWholeMetres()
        {
            var route = new List<PointLatLngAlt>
            {
                new PointLatLngAlt(50.0, 14.0, 0),
                new PointLatLngAlt(50.0, 14.0, 0).newpos(90, 100.9),
                new PointLatLngAlt(50.0, 14.0, 0).newpos(90, 100.9).newpos(0, 200.9),
            };

            int distance = new GMapClass().getMissionDistance(route);

            // The expected sum is built from the same GetDistance calls, so it must match exactly.
            // The 299–301 range only checks that the legs are close to the 100.9 m and 200.9 m the
            // newpos steps asked for.
            int legs = (int)route[0].GetDistance(route[1]) + (int)route[1].GetDistance(route[2]);
            Assert.Equal(legs, distance);
            Assert.InRange(distance, 299, 301);
            // A route of a single point has no leg, so its distance is 0.
            Assert.Equal(0, new GMapClass().getMissionDistance(route.Take(1).ToList()));

            // The mission's own distance passes over a command that has no position (a speed change).
            using (new TestFolders())
            {
                Map();
                MainView.Mission.ClearMission();
                byte relative = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
                MainView.Mission.AddWP(new Locationwp().Set(route[0].Lat, route[0].Lng, 35, 84, relative));
                // This item sits at latitude 0 and longitude 0; counting it as a point would add
                // legs thousands of kilometres long, so a result equal to one short leg shows it
                // was passed over.
                MainView.Mission.AddWP(new Locationwp().Set(0, 0, 0, 178, relative));
                MainView.Mission.AddWP(new Locationwp().Set(route[1].Lat, route[1].Lng, 35, 16, relative));
                // The takeoff and the waypoint stand at route[0] and route[1], so the mission's
                // distance must be that single leg cut to whole metres, about 100.
                Assert.Equal((int)route[0].GetDistance(route[1]), MainView.Mission.GetMissionDistance());
            }
        }

        /// <summary>
        /// Each message is added through the program's static message manager, and the colour of a
        /// character inside the message shows which severity colour the window chose.
        /// </summary>
        [Fact]
        public void TheMessagesWindowColoursAMessageByItsSeverity()
        {
            using (new TestFolders())
            {
                Map();
                DockMessages messages = MainView._dockMessages;
                // The window listens to the messages from the moment a vehicle connects.
                var handler = (EventHandler<MessageColorManager.MessageAdd>)Delegate.CreateDelegate(
                    typeof(EventHandler<MessageColorManager.MessageAdd>), messages,
                    typeof(DockMessages).GetMethod("HandleMessageAdd", BindingFlags.Instance | BindingFlags.NonPublic));
                // The first RichTextBox found anywhere under the messages window is the box the
                // asserts read.
                RichTextBox box = FormsTests.All<RichTextBox>(messages).First();
                // The handler is attached to the static event for this test only and detached in
                // finally, so later messages from other tests do not reach this window.
                MessageColorManager.OnMessageAdd += handler;
                try
                {
                    box.Clear();
                    MessageColorManager.AddMessage("Battery low, return advised", "GCS", "warning");
                    Assert.Contains("Battery low, return advised", box.Lines[0]);
                    box.Select(2, 1);
                    // Colours are compared as ARGB integers, because Color equality also compares
                    // a colour's name and kind, so a colour parsed from HTML and the same colour
                    // read from the box are not equal as Color values.
                    Assert.Equal(ColorTranslator.FromHtml("#FFC107").ToArgb(), box.SelectionColor.ToArgb());

                    box.Clear();
                    MessageColorManager.AddMessage("Mission uploaded", "GCS", "info");
                    box.Select(2, 1);
                    Assert.Equal(ColorTranslator.FromHtml("#DCDCDC").ToArgb(), box.SelectionColor.ToArgb());
                }
                finally
                {
                    MessageColorManager.OnMessageAdd -= handler;
                }
            }
        }

        /// <summary>
        /// The ground speed travels from the simulated link into the connection's state. The
        /// window's own update loop then shows it, first in the units already set and then in
        /// imperial units.
        /// </summary>
        [Fact]
        public void TheTelemetryWindowShowsAValueFromTheVehicleStateInTheChosenUnits()
        {
            using (new TestFolders())
            using (var link = new LinkLayerTests.Link())
            {
                DockTelemetry telemetry = MainView._dockTelemetry;
                // Reading Handle creates the window's native handle before its update loop is
                // started.
                Assert.NotEqual(IntPtr.Zero, telemetry.Handle);
                // The ground-speed cell is found by its Tag; Single fails the test if none or
                // several cells carry it.
                Control cell = telemetry.TelemetryGrid.Controls.Cast<Control>().Single(c => "VehicleGroundSpeed".Equals(c.Tag));
                Assert.Equal(MeasurementType.Speed, cell.GetType().GetProperty("MeasurementType").GetValue(cell));
                // Number is read through reflection on each call, so the closure always sees the
                // text the update loop last wrote.
                Func<string> shown = () => (string)cell.GetType().GetProperty("Number").GetValue(cell);

                // The link's vehicle side sends a ground speed of 10 m/s. The wait makes sure the
                // connection's state holds it before the window's loop starts.
                link.Vehicle.Send(new MavLinkNet.UasVfrHud { Groundspeed = 10f });
                FormsTests.Until(() => link.Connection.CurrentState.VehicleGroundSpeed == 10f, "the ground speed received");
                Assert.Equal(10f, link.Connection.CurrentState.VehicleGroundSpeed);

                // what the window does when a vehicle connects, and when it disconnects
                MethodInfo connected = typeof(DockTelemetry).GetMethod("RunThread", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo disconnected = typeof(DockTelemetry).GetMethod("StopThread", BindingFlags.Instance | BindingFlags.NonPublic);
                // The units setting and MainView's units index are global: both are saved here and
                // restored in finally, so later tests see the values they started with.
                UNITS_TYPE units = MainView.UnitsConverter.GetUnitsType;
                int unitsIndex = MainView.untisTypeIndex;
                // RunThread and StopThread are private, so they are invoked through reflection, as
                // a vehicle's connect and disconnect would start and stop them.
                connected.Invoke(telemetry, null);
                try
                {
                    // The speed is shown with two decimals and its unit.
                    FormsTests.Until(() => shown() == "10.00 m/s", "the ground speed shown");
                    Assert.Equal("10.00 m/s", shown());

                    // imperial units, set as the program sets them from its settings at start
                    MainView.UnitsConverter.Initialize(UNITS_TYPE.Imperial);
                    // The converter is switched to imperial, and MainView's index is copied from
                    // it; both are put back in finally.
                    MainView.untisTypeIndex = MainView.UnitsConverter.unitsTypeIndex;
                    // 10 m/s is 10 × 3600 / 1852 = 19.438 knots, shown to two decimals as 19.44.
                    FormsTests.Until(() => shown() == "19.44 kn", "the ground speed shown in knots");
                    Assert.Equal("19.44 kn", shown());
                }
                finally
                {
                    MainView.UnitsConverter.Initialize(units);
                    MainView.untisTypeIndex = unitsIndex;
                    // StopThread ends the loop, and its thread, read from a private field, is
                    // awaited for up to 3 s; a null field counts as already ended. ResetState then
                    // runs, so no update spills into the next test.
                    disconnected.Invoke(telemetry, null);
                    var loop = (System.Threading.Thread)typeof(DockTelemetry).GetField("UI_UpdateThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(telemetry);
                    FormsTests.Until(() => loop == null || !loop.IsAlive, "the update loop ended", 3000);
                    telemetry.ResetState();
                }
            }
        }

        [Fact]
        public void TheElevationPlotGetsTheRouteOfTheMission()
        {
            using (new TestFolders())
            {
                DockMap map = Map();
                MainView.Mission.ClearMission();
                // The elevation plot window lives in a private static field of MainView and is
                // read through reflection.
                Control plot = (Control)typeof(MainView).GetField("_dockElevationPlot", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // Reading Handle creates the window's native handle before the route changes it.
                IntPtr handle = plot.Handle;
                OxyPlot.WindowsForms.PlotView plotView = FormsTests.All<OxyPlot.WindowsForms.PlotView>(plot).Single();
                // The exact-type test picks the plain LineSeries among any series derived from it;
                // that one is the series the test checks as the planned route.
                LineSeries planned = plotView.Model.Series.OfType<LineSeries>().Single(s => s.GetType() == typeof(LineSeries));

                byte relative = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
                var start = new PointLatLngAlt(50.0, 14.0, 0);
                MainView.Mission.AddWP(new Locationwp().Set(start.Lat, start.Lng, 35, 84, relative));
                // newpos(90, 300) steps 300 m east and newpos(0, 400) steps 400 m north. The
                // distances along the route are therefore 0, 300 and 700 m, at altitudes 35, 80
                // and 120.
                PointLatLngAlt second = start.newpos(90, 300);
                MainView.Mission.AddWP(new Locationwp().Set(second.Lat, second.Lng, 80, 16, relative));
                PointLatLngAlt third = second.newpos(0, 400);
                MainView.Mission.AddWP(new Locationwp().Set(third.Lat, third.Lng, 120, 16, relative));

                // the plot is rebuilt on the window's own thread after each change of the route
                FormsTests.Until(() => planned.Points.Count == 3, "the route plotted");
                // Once three points appear, another 1.5 s passes with messages pumped, so any
                // rebuild still pending runs before the points are read.
                DateTime settled = DateTime.Now.AddMilliseconds(1500);
                FormsTests.Until(() => DateTime.Now > settled, "no further change");

                Assert.Equal(3, planned.Points.Count);
                Assert.Equal(0, planned.Points[0].X);
                // X is the distance along the route in metres, with a metre or two of leeway for
                // the geodesic steps.
                Assert.InRange(planned.Points[1].X, 299, 301);
                Assert.InRange(planned.Points[2].X, 698, 702);
                // the heights keep the steps of the mission (all above the same home)
                Assert.Equal(45, planned.Points[1].Y - planned.Points[0].Y, 1);
                // Only the steps between heights are checked, to one decimal: 80 − 35 = 45 and 120
                // − 80 = 40.
                Assert.Equal(40, planned.Points[2].Y - planned.Points[1].Y, 1);
            }
        }
    
        /// <summary>
        /// A weather service process is started on a free local port and fed a data file. The map
        /// is pointed at it through settings, and the map's weather label must show the reported
        /// values.
        /// </summary>
        [Fact]
        public void TheMapShowsTheWeatherThatTheWeatherServiceReports()
        {
            using (var folders = new TestFolders())
            {
                DockMap map = Map();
                map.MainMap.Position = new PointLatLng(48.5, 9.5);
                string data = Path.Combine(folders.UserData, "weather.txt");
                // The data file holds the reported values as key=value lines. The expected label
                // joins 21.5 °C, the direction 90 shown as E, and 6.5 m/s.
                File.WriteAllText(data, "temperature=21.5\nwind_speed=6.5\nwind_direction=90\nclouds_name=rain\n");
                int port = Ports.FreeTcpPort();
                string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeatherServer.exe");
                // The server setting and the network flag are both global: they are saved here and
                // restored in finally, when the service process is also stopped.
                string saved = Settings.Instance["WeatherServer"];
                bool network = MainView.isNetworkAvailable;
                // WeatherServer.exe runs under mono, with its port and the data file as arguments;
                // the paths are quoted so spaces in them survive.
                using (Process weather = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + port + " \"" + data + "\"") { UseShellExecute = false }))
                {
                    try
                    {
                        Settings.Instance["WeatherServer"] = "http://127.0.0.1:" + port;
                        MainView.isNetworkAvailable = true;
                        Label info = FormsTests.All<Label>(map).First(l => l.Name == "WeatherInfoString1");
                        // the service may still be starting: asked again until it answers
                        FormsTests.Until(() =>
                        {
                            // Each try calls the private UpdateWeather, then sets WF as shown, and
                            // then checks the label. Tries repeat until the label starts with
                            // "Temp:" or Until's 10-second limit runs out.
                            typeof(DockMap).GetMethod("UpdateWeather", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, null);
                            typeof(DockMap).GetField("WF", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, Activator.CreateInstance(typeof(MainView).Assembly.GetType("torsaFen.WeatherForecast")));
                            return info.Text.StartsWith("Temp:");
                        }, "the weather shown");
                        // The whole label text is compared, so this line fixes the format of
                        // temperature, compass direction and wind speed.
                        Assert.Equal("Temp: 21.5 °C   Wind: E 6.5 m/s", info.Text);
                    }
                    finally
                    {
                        Settings.Instance["WeatherServer"] = saved;
                        MainView.isNetworkAvailable = network;
                        // The service is killed, and WaitForExit allows it up to 5 s to end before
                        // the using block disposes the process object.
                        weather.Kill();
                        weather.WaitForExit(5000);
                    }
                }
            }
        }
    }
}
