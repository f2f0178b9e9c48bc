/*
 * These tests cover the mission model and its neighbours: plan file round trips, undo and redo,
 * and survey and corridor grid generation. They also cover uploads to a simulated vehicle, the
 * waypoint manager's type menu, and Save and Export cancelled in their file dialogs. Unit,
 * distance and UTM conversions, the safety profile comparison and the zipped log report are tested
 * as well. Most tests share the single MainView.Mission, so each starts from EmptyMission.
 * Settings, the current directory, event handlers and vehicle state changed by a test are put back
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Controls;
using torsaFen;
using torsaFen.MissionStorage;
using torsaFen.SeldaTra;
using torsaFen.TorteVio;
using Translate;
using Utilities;
using Xunit;

namespace Program.Tests
{
    public class MissionLayerTests
    {
        const byte Relative = 3;   // MAV_FRAME_GLOBAL_RELATIVE_ALT
        /// <summary>
        /// MAVLink command ids, stored as Locationwp.id; TriggerDistance is looked for in the
        /// expanded plain mission.
        /// </summary>
        const ushort Takeoff = 84, Waypoint = 16, Land = 85, TriggerDistance = 206;

        /// <summary>The default camera at 100 m: 35.9 mm sensor, 21 mm lens, 70 % sidelap and overlap.</summary>
        static readonly double FootprintWidth = 35.9 * 100 / 21;
        /// <summary>
        /// With 70 % sidelap, each line adds 30 % of a footprint of new ground: 35.9 × 100 / 21 ≈
        /// 170.95 m, so about 51.29 m between lines.
        /// </summary>
        static readonly double LineSpacing = 0.3 * FootprintWidth;

        /// <summary>
        /// Clears and returns the one mission the main window holds; every test that calls it works
        /// on that shared instance.
        /// </summary>
        static Mission EmptyMission()
        {
            // A camera preset left by another test would change the survey's camera.
            Settings.Instance["CameraPresetName"] = null;
            Mission mission = MainView.Mission;
            mission.ClearMission();
            return mission;
        }

        static double Easting(Locationwp wp)
        {
            // Always projected into zone 33, so eastings from different points are compared in one
            // grid; [0][0] is the easting of the only point.
            return PointLatLngAlt.ToUTM(33, new List<PointLatLngAlt> { wp.toLatLonAlt() })[0][0];
        }

        static double EastDistance(double lat, double lng1, double lng2)
        {
            // Both points share a latitude, so this is the ground distance east or west between
            // the two longitudes.
            return new PointLatLngAlt(lat, lng1).GetDistance(new PointLatLngAlt(lat, lng2));
        }

        [Fact]
        public void AMissionSavedToAPlanFileAndLoadedAgainHasTheSameMissionFencesAndRallyPoints()
        {
            using (var folders = new TestFolders())
            {
                Mission mission = EmptyMission();
                // Five items, one of each kind that is saved differently: takeoff, waypoint,
                // survey grid, corridor and land.
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 35, Takeoff, Relative));
                mission.AddWP(new Locationwp().Set(50.11, 15.01, 120, Waypoint, Relative));
                mission.AddWP(new Locationwp().Set(50.12, 15.02, 100, (ushort)Altmode.Grid, Relative));
                mission.AddWP(new Locationwp().Set(50.13, 15.03, 100, (ushort)Altmode.Corridor, Relative));
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 0, Land, Relative));
                // Fence and rally items are kept in lists of their own, apart from the waypoints.
                mission.AddFence(new Locationwp().Set(50.14, 15.04, 0, 5002, 0));
                mission.AddFence(new Locationwp().Set(50.15, 15.05, 0, 5003, 250, 0, 0, 0, 0));
                // The name goes to the second fence, index 1.
                mission.SetFenceName(1, "Airfield");
                mission.AddRally(new Locationwp().Set(50.16, 15.06, 40, 5100, 0));
                // Captured before saving, so the reloaded mission is compared with what was
                // written.
                List<GenericMissionItem> saved = mission.GetWaypoints();
                List<GeoFence> savedFences = mission.GetGeoFences();
                string plan = Path.Combine(folders.UserData, "flight.plan");

                mission.SaveToFile(plan);
                mission.ClearMission();
                mission.LoadFromFile(plan);

                List<GenericMissionItem> loaded = mission.GetWaypoints();
                // Ids and altitudes are compared for all five items, in order.
                Assert.Equal(saved.Select(w => w.Waypoint.id), loaded.Select(w => w.Waypoint.id));
                Assert.Equal(saved.Select(w => w.Waypoint.alt), loaded.Select(w => w.Waypoint.alt));
                // Only the plain items have their position compared, to 9 decimal places.
                foreach (int i in new[] { 0, 1, 4 })
                {
                    Assert.Equal(saved[i].Waypoint.lat, loaded[i].Waypoint.lat, 9);
                    Assert.Equal(saved[i].Waypoint.lng, loaded[i].Waypoint.lng, 9);
                }
                // The survey and the corridor are compared by their outline: the same number of
                // corners, each within 1 m.
                foreach (int i in new[] { 2, 3 })
                {
                    Assert.Equal(saved[i].Bounds.Count, loaded[i].Bounds.Count);
                    for (int k = 0; k < saved[i].Bounds.Count; k++)
                        Assert.True(saved[i].Bounds[k].GetDistance(loaded[i].Bounds[k]) < 1);
                }
                // Loading must rebuild the grid items as their own types, not as plain waypoints.
                Assert.IsType<SurveyMissionItem>(loaded[2]);
                Assert.IsType<CorridorMissionItem>(loaded[3]);

                Assert.Equal(2, mission.GeofenceCount);
                // Fences come back in the order they were added.
                GeoFence polygon = mission.GetFence(0), circle = mission.GetFence(1);
                Assert.Equal(5002, polygon.Waypoint.id);
                Assert.Equal(4, polygon.Bounds.Count);
                for (int k = 0; k < 4; k++)
                    Assert.True(savedFences[0].Bounds[k].GetDistance(polygon.Bounds[k]) < 1);
                Assert.Equal(5003, circle.Waypoint.id);
                Assert.Equal(250, circle.Waypoint.p1);
                Assert.Equal("Airfield", circle.Name);
                // The circle's centre is checked within 1 m of where it was set.
                Assert.True(new PointLatLngAlt(50.15, 15.05).GetDistance(circle.Waypoint.toLatLonAlt()) < 1);

                Assert.Equal(1, mission.RallypointCount);
                Locationwp rally = mission.GetRally(0).Waypoint;
                Assert.True(new PointLatLngAlt(50.16, 15.06).GetDistance(rally.toLatLonAlt()) < 1);
                Assert.Equal(40, rally.alt);
            }
        }

        // ------------------------------------------------------------------ mission jobs in the main window

        internal static object Field(Type type, object owner, string name) =>
            type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(owner);

        [Fact]
        public void AnItemsTypeChangedInTheWaypointManagerIsTheTypePicked()
        {
            using (new TestFolders())
            {
                // Makes sure the main window, and with it the waypoint manager, exists.
                TheMainWindow.Get();
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 35, Takeoff, Relative));
                mission.AddWP(new Locationwp().Set(50.11, 15.01, 120, Waypoint, Relative));
                // A static field, so the owner passed is null.
                var manager = (Control)Field(typeof(MainView), null, "_dockWpManager");
                // Reading Handle creates the control if it has not been created yet, so it starts
                // listing the mission.
                Assert.NotEqual(IntPtr.Zero, manager.Handle);
                var list = (DarkListView)Field(manager.GetType(), manager, "WaypointList");
                var menu = (ToolStrip)Field(manager.GetType(), manager, "ChangeCommandMenu");
                // Polls until both items are listed.
                FormsTests.Until(() => list.Items.Count == 2, "the items listed");

                list.SelectItem(1);
                // Calls ToolStrip's protected OnItemClicked with the item whose text matches, as a
                // click on the menu would. Single() fails if the text is missing or appears twice.
                Action<string> pick = type => typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == type)) });
                pick("Change speed");

                // The type change is written into the mission item at once, not only into the
                // list.
                Assert.Equal(178, mission.GetWaypoint(1).Waypoint.id);   // MAV_CMD_DO_CHANGE_SPEED
                FormsTests.Until(() => list.Items[1].Text.EndsWith("Change speed"), "the item listed with its new type");

                // a second change from the same menu changes the same item again, item 0 stays as it was
                pick("Loiter unlimited");
                // Item 0 is still the takeoff; item 1 has changed from change speed to loiter
                // unlimited (17).
                Assert.Equal(new ushort[] { Takeoff, 17 }, mission.GetWaypoints().Select(w => w.Waypoint.id));   // MAV_CMD_NAV_LOITER_UNLIM

                // a change of the row already selected rebuilds its editor for the new type
                var info = (Label)Field(manager.GetType(), manager, "WaypointInfoLabel");
                // Selects the takeoff, so its editor is the one shown.
                list.SelectItem(0);
                FormsTests.Until(() => info.Text.StartsWith("Takeoff"), "the takeoff's editor");
                // The change is picked while the takeoff is selected; its editor must be rebuilt
                // for the new type.
                pick("Loiter time");
                FormsTests.Until(() => info.Text.StartsWith("Loiter around specified position for"), "the loiter time editor");
            }
        }

        /// <summary>Runs the program's start in a domain of its own with a .plan argument and reports what the main window holds.</summary>
        public class PlanStartProbe : MarshalByRefObject
        {
            /// <summary>
            /// Runs in another domain, reached through a proxy. The program gets the plan as its
            /// only argument, with its own user data folder. The callback returns null until the
            /// window is visible and the mission has items, then lists the item ids and the
            /// mission's file name.
            /// </summary>
            public string Run(string userData, string plan)
            {
                torsaFen.Dir.UserData = userData;
                TheMainWindow.KeepServersOnThisMachine();
                return OwnDomain.StartProgram(new[] { plan }, 150, () =>
                {
                    MainView main = MainView.GetInstance();
                    if (main == null || !main.Visible || MainView.Mission.WaypointCount == 0)
                        return null;
                    return "items " + string.Join(" ", MainView.Mission.GetWaypoints().Select(w => w.Waypoint.id)) + ", file " + MainView.Mission.MissionFilename;
                });
            }
        }

        [Fact]
        public void APlanFileGivenAtTheStartIsTheMissionOpened()
        {
            using (var folders = new TestFolders())
            {
                // The plan is written by this domain's mission, then opened by the program started
                // in the other domain.
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 35, Takeoff, Relative));
                mission.AddWP(new Locationwp().Set(50.11, 15.01, 120, Waypoint, Relative));
                string plan = Path.Combine(folders.UserData, "m1.plan");
                mission.SaveToFile(plan);
                // 84 and 16 are the takeoff and waypoint ids, in the order they were saved.
                Assert.Equal("items 84 16, file " + plan, OwnDomain.Run((PlanStartProbe probe) => probe.Run(Path.Combine(folders.UserData, "start"), plan)));
            }
        }

        /// <summary>Clicks a menu item that opens a file dialog and presses the dialog's Cancel; a dialog still open after 10 s is closed.</summary>
        static void ClickAndCancel(ToolStripMenuItem item)
        {
            // A modal dialog runs its own message loop, so this Windows Forms timer still ticks
            // while PerformClick is blocked in the dialog.
            bool cancelled = false;
            int ticks = 0;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The first modal form that is visible is taken to be the dialog.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                    Button cancel = dialog == null ? null : FormsTests.All<Button>(dialog).FirstOrDefault(b => b.Text == "Cancel");
                    // Cancel is pressed only once. Ticks that still find a dialog after that are
                    // counted, and after 100 ticks (about 10 s at 100 ms) it is closed.
                    if (cancel != null && !cancelled)
                    {
                        cancelled = true;
                        cancel.PerformClick();
                    }
                    else if (dialog != null && ++ticks > 100)
                        dialog.Close();
                };
                timer.Start();
                // Blocks until the dialog closes; the timer is disposed once it has.
                item.PerformClick();
            }
            // Fails if no Cancel button was ever found, even though the dialog was closed.
            Assert.True(cancelled, "the dialog's Cancel pressed");
        }

        [Fact]
        public void CancelInSaveMissionAndExportMissionWritesNothing()
        {
            // The current directory is process-wide, so it is kept here and put back in finally.
            string folder = Environment.CurrentDirectory;
            using (var folders = new TestFolders())
            {
                MainView view = TheMainWindow.Get();
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 35, Takeoff, Relative));
                string plan = Path.Combine(folders.UserData, "m1.plan");
                mission.SaveToFile(plan);
                // The file's text is kept to show later that nothing overwrote it.
                string saved = File.ReadAllText(plan);
                // A second item makes the mission differ from the file, so a save that went
                // through would change it.
                mission.AddWP(new Locationwp().Set(50.11, 15.01, 120, Waypoint, Relative));
                // Any file the dialogs wrote relative to the current directory would land in
                // UserData and show up in the folder check below.
                Environment.CurrentDirectory = folders.UserData;
                try
                {
                    ClickAndCancel((ToolStripMenuItem)Field(typeof(MainView), view, "saveMissionToFileToolStripMenuItem"));
                    ClickAndCancel((ToolStripMenuItem)Field(typeof(MainView), view, "exportMissionToolStripMenuItem"));
                }
                finally
                {
                    Environment.CurrentDirectory = folder;
                }

                // The plan is unchanged and is still the only file in the folder.
                Assert.Equal(saved, File.ReadAllText(plan));
                Assert.Equal(new[] { plan }, Directory.GetFiles(folders.UserData));
            }
        }

        [Fact]
        public void AnEmptyMissionUploadedToTheVehicleEndsInSuccessAndNoLaterFailure()
        {
            // The handler may be called from another thread, so the list is locked where it is
            // written and where it is read.
            var messages = new List<string>();
            EventHandler<MessageColorManager.MessageAdd> note = (s, e) => { lock (messages) messages.Add(e.Message.Text); };
            using (new TestFolders())
            using (new FormsTests.Sim())
            {
                Mission mission = EmptyMission();
                // what the program then knows of the vehicle's fences and rally points is put back for the tests after
                var known = new[] { "VehicleFences", "FencesReadFromVehicleAt", "RallyPointsOnVehicleAt" }
                    .ToDictionary(name => typeof(Mission).GetProperty(name), name => typeof(Mission).GetProperty(name).GetValue(mission));
                // Subscribed to the static event; removed in finally so later tests are not
                // affected.
                MessageColorManager.OnMessageAdd += note;
                try
                {
                    // Uploads a mission with no items to the simulated vehicle.
                    MainView.GetInstance().BTN_Upload_Click(null, EventArgs.Empty);
                    FormsTests.Until(() => { lock (messages) return messages.Any(m => m.EndsWith("Uploaded 0 waypoints.")); }, "the upload reported");
                    // The report can come before the sync ends, so both are waited for.
                    FormsTests.Until(() => !mission.SyncInProgress, "the upload ended");
                    // past the 3.5 s that the program waits for a vehicle's acknowledgement
                    DateTime end = DateTime.Now.AddSeconds(5);
                    // DoEvents keeps the UI thread's messages flowing, so a failure raised on it
                    // during the wait would still be reported.
                    while (DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
                finally
                {
                    MessageColorManager.OnMessageAdd -= note;
                    // Puts back the three properties read before the upload, so the next tests see
                    // the same fence and rally state.
                    foreach (var property in known)
                        property.Key.SetValue(mission, property.Value);
                }
                // No message may report a failed write, even one that came after the success.
                lock (messages) Assert.DoesNotContain(messages, m => m.Contains("write failed"));
                // A successful upload leaves the mission marked as unchanged.
                Assert.False(mission.IsDirty);
            }
        }

        [Fact]
        public void AnUploadCancelledBeforeTheVehicleConfirmsLeavesTheMissionDirty()
        {
            // Changed with Interlocked, because the handler may run on another thread. Only the
            // first "Starting upload of" message presses Cancel.
            int started = 0;
            // Sync > Cancel pressed as the upload starts, before anything is sent to the vehicle
            EventHandler<MessageColorManager.MessageAdd> cancel = (s, e) =>
            {
                if (e.Message.Text.Contains("Starting upload of") && Interlocked.Increment(ref started) == 1)
                    MainView.GetInstance().BTN_Cancel_Click(null, EventArgs.Empty);
            };
            using (new TestFolders())
            using (new FormsTests.Sim())
            {
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.10, 15.00, 35, Takeoff, Relative));
                MessageColorManager.OnMessageAdd += cancel;
                try
                {
                    MainView.GetInstance().BTN_Upload_Click(null, EventArgs.Empty);
                    // the fence, mission and rally stages each start and end at once; the click's result is kept right after
                    FormsTests.Until(() => started == 3, "the three stages started");
                    // Another second passes before the mission's state is checked.
                    DateTime end = DateTime.Now.AddSeconds(1);
                    FormsTests.Until(() => DateTime.Now > end, "the upload's result kept");
                }
                finally
                {
                    MessageColorManager.OnMessageAdd -= cancel;
                }
                // The cancelled upload must not mark the mission as synced.
                Assert.True(mission.IsDirty);
            }
        }

        [Fact]
        public void UndoStepsBackOneChangeAndRedoStepsForwardAgain()
        {
            using (new TestFolders())
            {
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.0, 15.0, 35, Takeoff, Relative));
                mission.AddWP(new Locationwp().Set(50.01, 15.0, 100, Waypoint, Relative));
                // Three changes are made: two additions and one altitude change.
                mission.ModifyAltitude(1, 150);

                // The first undo reverts only the altitude; the second removes the second
                // waypoint.
                mission.Undo();
                Assert.Equal(2, mission.WaypointCount);
                Assert.Equal(100, mission.GetWaypoint(1).Waypoint.alt);
                mission.Undo();
                Assert.Equal(1, mission.WaypointCount);

                // Two redos bring back the waypoint and then its 150 m altitude.
                mission.Redo();
                mission.Redo();
                Assert.Equal(2, mission.WaypointCount);
                Assert.Equal(150, mission.GetWaypoint(1).Waypoint.alt);
            }
        }

        [Fact]
        public void AChangeMadeAfterAnUndoDropsTheStepsThatCouldBeRedone()
        {
            using (new TestFolders())
            {
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.0, 15.0, 35, Takeoff, Relative));
                mission.AddWP(new Locationwp().Set(50.01, 15.0, 100, Waypoint, Relative));
                // Undo removes the second waypoint, which makes one redo step available.
                mission.Undo();

                // A new change after the undo throws that redo step away.
                mission.AddWP(new Locationwp().Set(50.02, 15.0, 80, Waypoint, Relative));
                // With nothing left to redo, this leaves the mission as it is.
                mission.Redo();

                // Two items, and the second is the new one at 50.02, not the undone one at 50.01.
                Assert.Equal(2, mission.WaypointCount);
                Assert.Equal(50.02, mission.GetWaypoint(1).Waypoint.lat, 9);
            }
        }

        [Fact]
        public void TheSurveyGridCoversItsPolygonWithLinesAsFarApartAsItsCameraGives()
        {
            using (new TestFolders())
            {
                Mission mission = EmptyMission();
                // On the central meridian of UTM zone 33, so the lines run true north.
                mission.AddWP(new Locationwp().Set(50.0, 15.0, 100, (ushort)Altmode.Grid, Relative));
                SurveyMissionItem survey = (SurveyMissionItem)mission.GetWaypoint(0);
                // Expands each mission item into the plain commands that would be flown.
                List<Locationwp> plain = mission.GeneratePlainMission();

                // About 51.29 m, compared to 2 decimal places.
                Assert.Equal(LineSpacing, survey.Spacing, 2);
                List<Locationwp> waypoints = plain.Where(w => w.id == Waypoint).ToList();
                // Each line: start of the lead-in, first photo, last photo, end of the overshoot.
                var lines = Enumerable.Range(0, waypoints.Count / 4).Select(i => waypoints.Skip(i * 4).Take(4).ToList()).ToList();
                // The integer division above would drop leftover waypoints; this makes sure every
                // waypoint belongs to a full line of four.
                Assert.Equal(waypoints.Count, lines.Count * 4);
                Assert.All(lines, line => Assert.Equal("StartT", line[1].Tag));
                Assert.All(lines, line => Assert.Equal("StopT", line[3].Tag));

                // measured in the UTM metres the planner works in
                List<double> eastings = lines.Select(l => Easting(l[1])).OrderBy(e => e).ToList();
                // Neighbouring lines, sorted west to east, must each be one spacing apart.
                for (int i = 1; i < eastings.Count; i++)
                    Assert.Equal(LineSpacing, eastings[i] - eastings[i - 1], 2);

                // Every corner and the centre lie within half a footprint of a line, between the
                // first and the last photo of that line.
                foreach (PointLatLngAlt point in survey.Bounds.Concat(new[] { new PointLatLngAlt(50.0, 15.0) }))
                {
                    // The nearest line is the one whose first photo has the smallest east-west
                    // distance to the point.
                    var nearest = lines.OrderBy(l => EastDistance(point.Lat, point.Lng, l[1].lng)).First();
                    // The point must lie within half a footprint, about 85.48 m, of that line, so
                    // the photos cover it.
                    Assert.True(EastDistance(point.Lat, point.Lng, nearest[1].lng) <= FootprintWidth / 2);
                    // The point's latitude must fall between the line's first and last photo, with
                    // 1e-5 degrees (about 1.1 m) of slack.
                    double south = Math.Min(nearest[1].lat, nearest[2].lat), north = Math.Max(nearest[1].lat, nearest[2].lat);
                    Assert.InRange(point.Lat, south - 1e-5, north + 1e-5);
                }

                // Lines are flown alternately north and south, triggering every photo spacing.
                for (int i = 1; i < lines.Count; i++)
                    Assert.NotEqual(lines[i - 1][1].lat > lines[i - 1][2].lat, lines[i][1].lat > lines[i][2].lat);
                // The trigger-distance command's first parameter must equal the survey's TrigDist.
                Assert.Contains(plain, w => w.id == TriggerDistance && Math.Abs(w.p1 - survey.TrigDist) < 1e-3);
                // 0.3 × 170.95 × 4912 / 7360 ≈ 34.23 m between photos.
                Assert.Equal(0.3 * FootprintWidth * 4912 / 7360, survey.TrigDist, 2);
            }
        }

        [Fact]
        public void ACorridorGridFliesLinesBesideItsCentrelineOneAfterTheOther()
        {
            using (new TestFolders())
            {
                Mission mission = EmptyMission();
                mission.AddWP(new Locationwp().Set(50.0, 15.0, 100, (ushort)Altmode.Corridor, Relative));
                CorridorMissionItem corridor = (CorridorMissionItem)mission.GetWaypoint(0);
                // Switched to grid mode at 100 m width; ForceMissionUpdate then regenerates the
                // item so the plain mission reflects the change.
                corridor.isGrid = true;
                corridor.Width = 100;
                mission.ForceMissionUpdate(0);

                List<Locationwp> waypoints = mission.GeneratePlainMission().Where(w => w.id == Waypoint).ToList();

                // 100 m at the item's line spacing (50 m): two lines, half a spacing each side of
                // the centreline, each with the three points of the centreline.
                Assert.Equal(6, waypoints.Count);
                // The first three waypoints are one line, the last three the other.
                List<Locationwp> first = waypoints.Take(3).ToList(), second = waypoints.Skip(3).ToList();
                // 15° east is the central meridian of UTM zone 33, easting 500000.
                Assert.All(first, w => Assert.Equal(corridor.Spacing / 2, Math.Abs(Easting(w) - 500000), 2));
                Assert.All(second, w => Assert.Equal(corridor.Spacing / 2, Math.Abs(Easting(w) - 500000), 2));
                // The two lines lie on opposite sides of the centreline.
                Assert.NotEqual(first[0].lng > 15.0, second[0].lng > 15.0);
                // The first line follows the centreline's points in their order, within 1e-5
                // degrees of latitude.
                Assert.Equal(corridor.Bounds.Select(b => b.Lat), first.Select(w => w.lat), new Tolerance(1e-5));
                // the second line starts at the end where the first one stopped
                Assert.Equal(first[2].lat, second[0].lat, 5);
                Assert.Equal(corridor.Bounds[0].Lat, second[2].lat, 5);
            }
        }

        /// <summary>
        /// Lets Assert.Equal compare two sequences of doubles within a fixed tolerance.
        /// </summary>
        class Tolerance : IEqualityComparer<double>
        {
            readonly double tolerance;
            public Tolerance(double tolerance) { this.tolerance = tolerance; }
            public bool Equals(double a, double b) => Math.Abs(a - b) <= tolerance;
            /// <summary>
            /// Every value gets the same hash, so any comparison that groups by hash still ends up
            /// calling Equals. Equality within a tolerance cannot be matched by a real hash.
            /// </summary>
            public int GetHashCode(double value) => 0;
        }

        [Fact]
        public void UnitsAreConvertedToTheChosenUnitsAndBack()
        {
            var imperial = new UnitsConverter();
            imperial.Initialize(UNITS_TYPE.Imperial);

            // 100 m is shown as 328.084 ft; converting back gives 100 again.
            Assert.Equal(328.084, imperial.DistanceToDisplayUnits(100), 3);
            Assert.Equal(100, imperial.DistanceToApUnits(imperial.DistanceToDisplayUnits(100)), 9);
            // 10 m/s is shown as 19.438 kn.
            Assert.Equal(19.438, imperial.SpeedToDisplayUnits(10), 3);
            Assert.Equal(10, imperial.SpeedToApUnits(imperial.SpeedToDisplayUnits(10)), 9);
            // 20 °C is shown as 68 °F.
            Assert.Equal(68, imperial.TemperatureToDisplayUnits(20), 9);
            Assert.Equal("ft", imperial.GetAltitudeUnits);
            Assert.Equal("kn", imperial.GetSpeedUnits);

            var metric = new UnitsConverter();
            // The unit type is read back through its name, so a name that does not match the enum
            // would fail here.
            metric.Initialize((UNITS_TYPE)Enum.Parse(typeof(UNITS_TYPE), Enum.GetName(typeof(UNITS_TYPE), UNITS_TYPE.UNIT_TYPE_METRIC)));
            Assert.Equal("METRIC", Enum.GetName(typeof(UNITS_TYPE), metric.GetUnitsType));
            Assert.Equal("IMPERIAL", Enum.GetName(typeof(UNITS_TYPE), imperial.GetUnitsType));
            Assert.Equal(100, metric.DistanceToDisplayUnits(100), 9);
            Assert.Equal("m", metric.GetDistanceUnits);
        }

        [Fact]
        public void DistanceAndBearingBetweenKnownPointsAndTheWayBack()
        {
            var landsEnd = new PointLatLngAlt(50.06639, -5.71472);
            var johnOGroats = new PointLatLngAlt(58.64389, -3.07000);

            // About 968.9 km between the two points, checked to one decimal place.
            Assert.Equal(968.9, landsEnd.GetDistance(johnOGroats) / 1000, 1);
            Assert.Equal(9.1197, landsEnd.GetBearing(johnOGroats), 3);
            // Due east along the equator is a bearing of exactly 90°.
            Assert.Equal(90, new PointLatLngAlt(0, 0).GetBearing(new PointLatLngAlt(0, 1)), 9);
            // One degree of latitude is about 111194.93 m, the length it has on a sphere of radius
            // 6371 km.
            Assert.Equal(111194.93, new PointLatLngAlt(0, 0).GetDistance(new PointLatLngAlt(1, 0)), 1);

            // Going from the start along the computed bearing and distance must land within 1 m of
            // the target.
            PointLatLngAlt reached = landsEnd.newpos(landsEnd.GetBearing(johnOGroats), landsEnd.GetDistance(johnOGroats));
            Assert.True(reached.GetDistance(johnOGroats) < 1);

            // UTM: the equator on the central meridian of zone 33 is easting 500000, northing 0.
            var onMeridian = new PointLatLngAlt(0, 15);
            Assert.Equal(33, onMeridian.GetUTMZone());
            double[] utm = PointLatLngAlt.ToUTM(33, new List<PointLatLngAlt> { onMeridian })[0];
            Assert.Equal(500000, utm[0], 3);
            Assert.Equal(0, utm[1], 3);
            int zone = landsEnd.GetUTMZone();
            // A round trip through UTM in the point's own zone must come back within 1 cm.
            PointLatLngAlt back = utmpos.ToList(PointLatLngAlt.ToUTM(zone, new List<PointLatLngAlt> { landsEnd }), zone)[0].ToLLA();
            Assert.True(back.GetDistance(landsEnd) < 0.01);
        }

        [Fact]
        public void ASafetyProfileComparedWithTheVehicleParametersListsTheDifferences()
        {
            // The Standard profile shipped beside the program, for a standard VTOL (airframe 13000).
            SafetyProfile profile = SafetyProfileStore.ProfileForAirframe(13000);
            Assert.NotNull(profile);
            Assert.Contains(13000, profile.Airframes);
            // The first battery type is the one compared against.
            BatteryType battery = SafetyProfileStore.LoadBatteries().Types.First();
            var vehicle = new Dictionary<string, double>
            {
                { "NAV_RCL_ACT", profile.Values["rc_loss_action"] },
                { "COM_RC_LOSS_T", profile.Values["rc_loss_timeout"] + 1e-7 },  // a float read back
                { "NAV_DLL_ACT", 0 },                                             // link loss: disabled
                { "BAT_LOW_THR", battery.Values["battery_low"] },
                { "BAT_CRIT_THR", 0.07 },                                         // differs from the battery type
            };

            // The vehicle is treated as connected. A parameter missing from the dictionary is
            // returned as null, which the comparison reports as not available.
            List<SafetyComparison> all = SafetySettingsFile.Load().UavSettings
                .Select(s => SafetyCheck.Compare(s, profile, battery, true,
                    setting => vehicle.TryGetValue(setting.Param, out double value) ? value : (double?)null))
                .ToList();

            // Only two settings differ; they are listed in the order of the settings file.
            List<string> different = all.Where(c => c.Match == SafetyMatch.Different).Select(c => c.Setting.Id).ToList();
            Assert.Equal(new[] { "datalink_loss_action", "battery_critical" }, different);
            // A difference of 1e-7 still counts as equal, as a float read back from the vehicle
            // would differ.
            Assert.Equal(SafetyMatch.Equal, all.Single(c => c.Setting.Id == "rc_loss_timeout").Match);
            Assert.Equal(SafetyMatch.NotAvailable, all.Single(c => c.Setting.Id == "geofence_action").Match);
            Assert.Equal("Disabled", all.Single(c => c.Setting.Id == "datalink_loss_action").Setting.FormatValue(0));

            // With no vehicle connected the result is NoUav, and no vehicle value is read even
            // though the lookup would return one.
            SafetyComparison noUav = SafetyCheck.Compare(all[0].Setting, profile, battery, false, s => 1);
            Assert.Equal(SafetyMatch.NoUav, noUav.Match);
            Assert.Null(noUav.UavValue);
        }

        [Fact]
        public void ALogReportPacksTheLogsOfTheSpanIntoAZip()
        {
            using (var folders = new TestFolders())
            {
                // The ULog folder setting is relative; the ULogs folder created under UserData
                // shows where it is resolved.
                Settings.Instance["uLogKeysDir"] = "ULogs";
                string ulogs = Path.Combine(folders.UserData, "ULogs");
                Directory.CreateDirectory(ulogs);
                DateTime now = DateTime.Now;
                string run = Write(Path.Combine(LogFolders.Debug, "debug_log_run.dbg"), "run", now);
                string tlog = Write(Path.Combine(LogFolders.Tlogs, "2026-01-01 10-00-00_UDP sim.tlog"), "frames", now);
                // Three days old, so it falls outside the one-hour span and must not be selected.
                Write(Path.Combine(LogFolders.Tlogs, "2026-01-01 08-00-00_UDP old.tlog"), "old frames", now.AddDays(-3));
                string ulog = Write(Path.Combine(ulogs, "log_1.ulg"), "ulog", now);

                List<LogReport.LogFile> logs = LogReport.FindLogs();
                // The span runs from an hour before now to a minute after. The last argument
                // decides whether ULog files are included, as the false case below shows.
                List<LogReport.LogFile> selected = LogReport.Select(logs, now.AddHours(-1), now.AddMinutes(1), true);
                Assert.Equal(new[] { "Debug/debug_log_run.dbg", "Tlogs/2026-01-01 10-00-00_UDP sim.tlog", "ULogs/log_1.ulg" },
                    selected.Select(l => l.ZipFolder + "/" + l.Name).OrderBy(n => n));
                Assert.DoesNotContain(LogReport.Select(logs, now.AddHours(-1), now.AddMinutes(1), false), l => l.ZipFolder == "ULogs");

                var percent = new List<int>();
                // The progress reporter records every percentage it is given.
                LogReport.Result result = LogReport.Pack(selected, now.AddHours(-1), now.AddMinutes(1), false, "torsaFen test",
                    new SyncProgress(percent), CancellationToken.None);

                Assert.Equal(LogFolders.Reports, Path.GetDirectoryName(result.ZipPath));
                Assert.Equal(3, result.Files);
                // Bytes is the total size of the source files, not of the zip.
                Assert.Equal(new[] { run, tlog, ulog }.Sum(f => new FileInfo(f).Length), result.Bytes);
                Assert.Equal(new FileInfo(result.ZipPath).Length, result.ZipBytes);
                // The last progress report must be 100.
                Assert.Equal(100, percent.Last());
                using (var zip = SharpCompress.Archives.Zip.ZipArchive.OpenArchive(result.ZipPath, new SharpCompress.Readers.ReaderOptions()))
                {
                    // Entries are keyed by their path inside the zip, which is the log's folder
                    // followed by its file name.
                    var entries = zip.Entries.ToDictionary(e => e.Key, e => new StreamReader(e.OpenEntryStream()).ReadToEnd());
                    Assert.Equal("frames", entries["Tlogs/2026-01-01 10-00-00_UDP sim.tlog"]);
                    Assert.Equal("ulog", entries["ULogs/log_1.ulg"]);
                    Assert.Contains("torsaFen test", entries["report.txt"]);
                    // Three logs plus report.txt.
                    Assert.Equal(4, entries.Count);
                }
            }
        }

        [Fact]
        public void ACancelledLogReportLeavesNoZip()
        {
            using (var folders = new TestFolders())
            {
                Write(Path.Combine(LogFolders.Tlogs, "2026-01-01 10-00-00_UDP sim.tlog"), "frames", DateTime.Now);
                List<LogReport.LogFile> selected = LogReport.Select(LogReport.FindLogs(), DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), false);
                var cancel = new CancellationTokenSource();
                // Cancelled before Pack is called, so packing must stop at once.
                cancel.Cancel();

                // ThrowsAny also accepts subtypes such as TaskCanceledException.
                Assert.ThrowsAny<OperationCanceledException>(() =>
                    LogReport.Pack(selected, DateTime.Now.AddHours(-1), DateTime.Now, false, "station", null, cancel.Token));
                // A cancelled pack must not leave even a partial zip in the Reports folder.
                Assert.Empty(Directory.GetFiles(LogFolders.Reports));
            }
        }

        static string Write(string file, string text, DateTime written)
        {
            File.WriteAllText(file, text);
            // The write time is set by hand, so the selection by time sees the age the test gives
            // the file.
            File.SetLastWriteTime(file, written);
            return file;
        }

        /// <summary>Records the reports at once, on the packing thread.</summary>
        class SyncProgress : IProgress<int>
        {
            /// <summary>
            /// Progress&lt;T&gt; would post each report to the captured context. Adding at once
            /// means the list is complete by the time Pack returns.
            /// </summary>
            readonly List<int> reports;
            public SyncProgress(List<int> reports) { this.reports = reports; }
            public void Report(int value) { reports.Add(value); }
        }
    }
}
