/*
 * Drives the program's dialogs, pages and plugin handling through their own controls, using
 * reflection where members are private. WithModal handles modal dialogs: its WinForms timer keeps
 * ticking inside the dialog's message loop while the call that opened it is blocked. Until awaits
 * work on other threads by pumping messages and polling. Tests that need a vehicle start a Sim, a
 * VehicleSim process under mono joined to the main window as its active connection. Shared state —
 * user folders, Settings, static events, the synchronization context, the mission — is set aside,
 * restored or reset in finally blocks or Dispose methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using DarkUI.Controls;
using FenvaRa;
using MavLinkNet;
using torsaFen;
using torsaFen.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.IxvaRex;
using torsaFen.MissionStorage;
using torsaFen.ModuleManager;
using torsaFen.TorteVio;
using Translate;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Dialogs, pages and the module manager, driven through their own controls as a user would.
    /// </summary>
    public class FormsTests
    {
        /// <summary>
        /// Runs <paramref name="open"/>, which shows a modal dialog of type T from its constructor (or one after
        /// another), and drives each dialog once it is on screen. A dialog still open after 10 seconds is closed, so
        /// the test cannot hang.
        /// </summary>
        static T WithModal<T>(Func<T> open, Action<T> drive) where T : Form
        {
            // failure carries an exception thrown by drive out of the tick handler. ticks counts
            // 50 ms ticks toward the 10-second limit. driven remembers the last dialog handed to
            // drive, so each dialog instance is driven once.
            Exception failure = null;
            int ticks = 0;
            T driven = null;
            using (var timer = new Timer { Interval = 50 })
            {
                // The tick handler runs on this thread, inside whatever message loop is pumping:
                // the modal dialog's loop once it is shown.
                timer.Tick += (s, e) =>
                {
                    ticks++;
                    // The first open form of type T is taken; while none is open, the tick does
                    // nothing.
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (form == null)
                        return;
                    // A new instance, such as the second of two dialogs asked in turn, differs
                    // from driven and gets its own call to drive.
                    if (form != driven)
                    {
                        driven = form;
                        // The exception is stored, not thrown from the tick. The dialog is closed
                        // on the same tick, so open() returns and the exception is rethrown below,
                        // wrapped.
                        try { drive(form); }
                        catch (Exception ex) { failure = ex; }
                    }
                    // After 200 ticks of 50 ms, that is 10 s, the form is closed whatever drive
                    // did.
                    if (ticks > 200 || failure != null)
                        form.Close();
                };
                timer.Start();
                // open() blocks in the dialog's modal loop until the dialog closes, and the timer
                // started just before keeps ticking inside that loop. When the dialog is opened by
                // a click, open returns null and WithModal returns null too.
                T dialog = open();
                timer.Stop();
                if (failure != null)
                    throw new Exception("driving the dialog failed", failure);
                // If no form of type T was ever seen, the test fails here instead of passing
                // without driving anything.
                Assert.True(driven != null, "the dialog was never shown");
                return dialog;
            }
        }

        static TControl Find<TControl>(Control parent, string name) where TControl : Control
        {
            // Controls.Find with true searches the whole subtree. Single requires exactly one
            // control of that name, and the cast fails if that control is not a TControl.
            return (TControl)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Types a value and presses Confirm; returns the dialog's Result right after.</summary>
        static DialogResult Enter(ValueInputDialog dialog, string text)
        {
            // Setting Text and calling PerformClick run the same handlers as typing and clicking.
            // Result is read at once, so a refused value shows up here while the dialog stays open
            // for the next entry.
            Find<TextBox>(dialog, "ValueBox").Text = text;
            Find<Button>(dialog, "BTN_Confirm").PerformClick();
            return dialog.Result;
        }

        /// <summary>
        /// Five inputs are each refused with Cancel as the Result: 34 is below the minimum of 35,
        /// 111 is above the maximum of 110, 50.5 is not whole, abc is not a number, and the empty
        /// string is refused too. The maximum 110 itself is then accepted, so the bounds are
        /// inclusive.
        /// </summary>
        [Fact]
        public void TheValueDialogTakesOnlyWholeNumbersFromMinToMaxWhenAskedForAnInteger()
        {
            var refused = new List<DialogResult>();
            // as the loiter wizard asks for its altitude: whole metres from 35 to 110
            ValueInputDialog dialog = WithModal(
                () => new ValueInputDialog("altitude of the loiter [m]", "100", 35, 110, true, false, "Confirm", "Cancel"),
                d =>
                {
                    foreach (string text in new[] { "34", "111", "50.5", "abc", "" })
                        refused.Add(Enter(d, text));
                    Enter(d, "110");
                });

            Assert.All(refused, result => Assert.Equal(DialogResult.Cancel, result));
            Assert.Equal(DialogResult.OK, dialog.Result);
            Assert.Equal("110", dialog.Value);
            // The rule label shown to the user must mention the minimum.
            Assert.Contains("35", Find<Label>(dialog, "RuleText").Text);
        }

        [Fact]
        public void TheValueDialogTakesFractionsForAQuantityInUnitsAndAnyTextForAName()
        {
            // None marks a result that was never set; both are assigned inside drive.
            DialogResult tooLarge = DialogResult.None, comma = DialogResult.None;
            // as the loiter radius: a quantity in units, -999 to 999, read with the invariant culture
            ValueInputDialog radius = WithModal(
                () => new ValueInputDialog("Enter loiter radius (m):", "80", -999, 999, true, true, "Confirm", "Cancel"),
                d =>
                {
                    // 999.5 is refused for exceeding 999 by half a unit. 2,5 is refused because
                    // the comma is no decimal separator under the invariant culture. -12.5 is
                    // within range and kept as typed.
                    tooLarge = Enter(d, "999.5");
                    comma = Enter(d, "2,5");
                    Enter(d, "-12.5");
                });
            Assert.Equal(DialogResult.Cancel, tooLarge);
            Assert.Equal(DialogResult.Cancel, comma);
            Assert.Equal(DialogResult.OK, radius.Result);
            Assert.Equal("-12.5", radius.Value);

            // as the rename of a geofence: no number asked, any text goes
            ValueInputDialog name = WithModal(
                () => new ValueInputDialog("Rename geofence:", "Fence", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel"),
                d => Enter(d, "North field"));
            // With no number asked and the widest float bounds, text with letters and a space is
            // returned exactly as entered.
            Assert.Equal(DialogResult.OK, name.Result);
            Assert.Equal("North field", name.Value);

            // Cancel leaves the text given to the dialog
            ValueInputDialog cancelled = WithModal(
                () => new ValueInputDialog("Enter rows count:", "3", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel"),
                d =>
                {
                    // The text is changed to 7 before Cancel is pressed; Value must still hold 3,
                    // the text the dialog was given.
                    Find<TextBox>(d, "ValueBox").Text = "7";
                    Find<Button>(d, "BTN_Cancel").PerformClick();
                });
            Assert.Equal(DialogResult.Cancel, cancelled.Result);
            Assert.Equal("3", cancelled.Value);
        }

        /// <summary>
        /// A copy of a real assembly stands as the extension's DLL. The module manager's row
        /// switches it off, and the switched-off list is then probed and changed under different
        /// letter cases.
        /// </summary>
        [Fact]
        public void AnExtensionSwitchedOffAndOnInTheModuleManagerIsFoundUnderAnyLetterCase()
        {
            using (var folders = new TestFolders())
            {
                // Clearing the setting starts the test with no extension switched off.
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                // a DLL with version information, named as a plugin
                string dll = Path.Combine(folders.UserData, "TrimPlugin.dll");
                // The assembly holding PluginLoader is copied under a plugin's name, because a row
                // needs a DLL with version information.
                File.Copy(typeof(PluginLoader).Assembly.Location, dll);
                // The row for a DLL that is switched on offers to switch it off.
                var row = new ModuleControlUI(dll);
                Button switchButton = Find<Button>(row, "BTN_Switch");
                Assert.Equal("Switch off", switchButton.Text);

                switchButton.PerformClick();

                // The list is looked up under a lower-case and an upper-case name, both without
                // the .dll ending, and both must match.
                Assert.True(PluginLoader.IsSwitchedOff("trimplugin"));
                Assert.True(PluginLoader.IsSwitchedOff("TRIMPLUGIN"));
                Assert.Equal("Switch on", switchButton.Text);
                // After the click, the button offers the opposite action, and the state label says
                // the change takes effect after a restart.
                Assert.Equal("Off after the restart of torsaFen", Find<Label>(row, "LBL_State").Text);

                // switching off again under another case keeps one entry; the choice is saved
                PluginLoader.SetSwitchedOff("TRIMPLUGIN", true);
                // Switching off again under another spelling leaves a single entry in the list.
                Assert.Single(PluginLoader.SwitchedOffDllNames());
                // The value in memory is wiped and Settings reloaded from storage; the entry is
                // still there afterwards.
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                Settings.Instance.Load();
                Assert.True(PluginLoader.IsSwitchedOff("TrimPlugin"));

                // switched on under yet another case, the name leaves the list
                PluginLoader.SetSwitchedOff("trimPlugin", false);
                // Switching on under a third spelling removes the entry, and the list ends empty.
                Assert.False(PluginLoader.IsSwitchedOff("TrimPlugin"));
                Assert.Empty(PluginLoader.SwitchedOffDllNames());
            }
        }

        // ------------------------------------------------------------------ pages over a link to VehicleSim


        /// <summary>Waits, with the window's messages handled, until <paramref name="done"/> holds; throws after the time given.</summary>
        internal static void Until(Func<bool> done, string what, int milliseconds = 10000)
        {
            // The deadline is fixed once. done is checked first, so a condition that already holds
            // returns without pumping at all.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                // Past the deadline, a TimeoutException naming what was awaited ends the test.
                if (DateTime.Now > end)
                    throw new TimeoutException(what);
                // DoEvents runs pending window messages, timer ticks and marshalled calls on this
                // thread, which the awaited work may need. The 20 ms sleep keeps the loop from
                // spinning.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// VehicleSim, the stand-in vehicle, started with mono on free 127.0.0.1 ports, and a GCS link to it made the
        /// program's active connection as the connect worker makes it (with the PX4 name table it creates), in the
        /// program's main window behind the licence check. Disposing removes the link and stops VehicleSim.
        /// </summary>
        internal sealed class Sim : IDisposable
        {
            public readonly MAVConnection Connection;
            readonly Process process;
            /// <summary>
            /// MainView's private static connection manager, kept so Dispose can remove the link.
            /// It stays null if construction failed before it was read, and Dispose checks for
            /// that.
            /// </summary>
            readonly object manager;
            /// <summary>
            /// The private MainView field that the constructor fills with a new helper for this
            /// link's state; Dispose clears the field and disposes the helper.
            /// </summary>
            static readonly FieldInfo AnyPx4Field = typeof(MainView).GetField("_anyPx4", BindingFlags.NonPublic | BindingFlags.Instance);

            public Sim(string logs = null, string ftp = null)
            {
                TheMainWindow.Get();
                Assert.NotEqual(IntPtr.Zero, MainView.GetInstance().Handle);
                // Two free UDP ports: VehicleSim listens on one, and the program's side of the
                // link uses the other. The optional logs and ftp folders are passed on as --logs
                // and --ftp.
                int gcsPort = Ports.FreeUdpPort(), vehiclePort = Ports.FreeUdpPort();
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehicleSim.exe");
                string arguments = "\"" + exe + "\" --port " + vehiclePort + " --gcs-port " + gcsPort + (logs != null ? " --logs \"" + logs + "\"" : "")
                    + (ftp != null ? " --ftp \"" + ftp + "\"" : "");
                // Output and errors are redirected and read asynchronously with handlers that do
                // nothing, so the child's pipes keep draining and it never blocks on a full pipe.
                process = Process.Start(new ProcessStartInfo("mono", arguments)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
                });
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // If anything fails after the process has started, Dispose removes what was added
                // and kills VehicleSim before the exception is rethrown.
                try
                {
                    Connection = new MAVConnection(null, "udp://127.0.0.1:" + vehiclePort + ":" + gcsPort + ":", 1, "FORMSTEST");
                    Assert.NotNull(Connection.CurrentState);
                    // The connection is added to the manager and made the active one, so the
                    // program's windows and menus act on VehicleSim.
                    manager = typeof(MainView).GetField("mavManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    manager.GetType().GetMethod("AddConnection").Invoke(manager, new object[] { Connection });
                    MainView.GetInstance().ActiveConnection = Connection.ConnectionName;
                    AnyPx4Field.SetValue(MainView.GetInstance(), new torsaFen.Modules.AnyPx4(Connection.CurrentState));
                    // Up to 15 s are allowed for VehicleSim to start under mono and send a
                    // heartbeat with the autopilot type awaited here.
                    Until(() => Connection.CurrentState.HeartBeat.Autopilot == MavAutopilot.MAV_AUTOPILOT_PX4, "VehicleSim's heartbeat", 15000);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>The whole parameter list, read as the program reads it once connected.</summary>
            public void ReadParameters()
            {
                // AllParamsRead sets the flag from the reading thread, and Until polls that flag
                // here.
                var read = new readAllParams();
                bool done = false;
                read.AllParamsRead += (s, e) => done = true;
                using (var cancel = new System.Threading.CancellationTokenSource())
                {
                    // The read runs on the thread pool, so this thread stays free to pump messages
                    // in Until.
                    System.Threading.Tasks.Task reading = System.Threading.Tasks.Task.Run(() => read.ReadAllParams(cancel.Token));
                    try
                    {
                        Until(() => done, "the parameters read", 60000);
                    }
                    finally
                    {
                        // Cancel runs whether the read finished or timed out, and the task is then
                        // awaited, so it does not outlive the test.
                        cancel.Cancel();
                        Until(() => reading.IsCompleted, "the parameter read ended", 20000);
                    }
                }
                // The program's own flag must also agree that the list is complete.
                Assert.True(SafetyCheck.AllParametersReceived, "all parameters received");
            }

            public void Dispose()
            {
                // RemoveAll clears every connection from the manager, not only this one.
                if (manager != null)
                    manager.GetType().GetMethod("RemoveAll").Invoke(manager, null);
                // The helper is taken out of MainView before it is disposed, so the field never
                // holds a disposed object.
                var anyPx4 = (IDisposable)AnyPx4Field.GetValue(MainView.GetInstance());
                AnyPx4Field.SetValue(MainView.GetInstance(), null);
                anyPx4?.Dispose();
                try
                {
                    // The process is killed only if it is still running, and the wait for its exit
                    // is limited to 5 s. The process object is disposed in every case.
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit(5000);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        // ------------------------------------------------------------------ the vehicle's plan and GNSS switch through the program

        [Fact]
        public void ConnectedWithAnEmptyPlanTheProgramTakesTheVehiclesMissionFencesAndRallyPointsEachIntoItsOwnList()
        {
            using (new TestFolders())
            using (var sim = new Sim())
            {
                // The mission is shared, so it is cleared here. In finally it is cleared again,
                // and its vehicle-side fence list and read times are set back through their
                // setters.
                Mission mission = MainView.Mission;
                mission.ClearMission();
                try
                {
                    // the vehicle's plan, uploaded by the program: three mission items, a fence polygon and a zone of 60
                    // vertices (a fence read long enough to overlap the download, as at a connect), a rally point
                    mission.AddWP(new Locationwp().Set(60.2546, 25.0428, 35, 84, 3));
                    mission.AddWP(new Locationwp().Set(60.2600, 25.0500, 100, 16, 3));
                    mission.AddWP(new Locationwp().Set(60.2546, 25.0428, 0, 85, 3));
                    mission.AddFence(new Locationwp().Set(60.2500, 25.0400, 0, 5001, 0));
                    // 60 points 6° apart (i·π/30) on an ellipse 0.002° of latitude by 0.004° of
                    // longitude around 60.26, 25.05.
                    var zone = Enumerable.Range(0, 60).Select(i => new GMap.NET.PointLatLng(60.26 + 0.002 * Math.Cos(i * Math.PI / 30), 25.05 + 0.004 * Math.Sin(i * Math.PI / 30)));
                    mission.AddFenceFromZone(zone.ToList(), "Zone", 0, 200);
                    mission.AddRally(new Locationwp().Set(60.2560, 25.0460, 40, 5100, 3));
                    // The ids of the plan as it will be sent are kept, to compare with what comes
                    // back from the vehicle.
                    ushort[] planned = mission.GeneratePlainMission().Select(w => w.id).ToArray();
                    // The upload runs on the thread pool while Until pumps messages. Afterwards
                    // the time of the rally points' upload must be set.
                    System.Threading.Tasks.Task<bool> upload = System.Threading.Tasks.Task.Run(() => mission.UploadWPS(new ProgressBar()));
                    Until(() => upload.IsCompleted, "the upload", 60000);
                    Assert.NotEqual(DateTime.MinValue, mission.RallyPointsOnVehicleAt);
                    // The local plan is emptied, so everything checked next has to come from the
                    // vehicle.
                    mission.ClearMission();

                    // what a connect with an empty plan starts at once: the map's fence read (DockMap's Connected
                    // handler) and the plan's download (mission, fences, rally points) on a thread of its own
                    DateTime connected = DateTime.Now;
                    // The fence read starts just before the download thread, so both reads of the
                    // vehicle's fences are under way at once.
                    mission.RefreshFencesFromVehicle();
                    var download = new System.Threading.Thread(() => mission.DownloadWPS(new ProgressBar()));
                    download.Start();
                    Until(() => !download.IsAlive, "the plan downloaded", 120000);

                    // The mission comes back as it was sent. The fences come back as two, with ids
                    // 5001 and 5002 and 4 and 60 points, and the vehicle-side fence list also
                    // holds two.
                    Assert.Equal(planned, mission.GetWaypoints().Select(w => w.Waypoint.id));
                    Assert.Equal(new ushort[] { 5001, 5002 }, mission.GetGeoFences().Select(f => f.Waypoint.id));
                    Assert.Equal(new[] { 4, 60 }, mission.GetGeoFences().Select(f => f.Bounds.Count));
                    Assert.Equal(2, mission.VehicleFences.Count);
                    Assert.Equal(1, mission.RallypointCount);
                    // The rally points' read time must be later than the moment taken before the
                    // reads began.
                    Assert.True(mission.RallyPointsOnVehicleAt > connected, "rally points read");
                }
                finally
                {
                    // the plan and what the program knows of the vehicle's fences and rally points as before
                    mission.ClearMission();
                    // These three properties are set back through reflection, because the reads
                    // from the vehicle changed them.
                    typeof(Mission).GetProperty("VehicleFences").SetValue(mission, new List<GeoFence>());
                    typeof(Mission).GetProperty("FencesReadFromVehicleAt").SetValue(mission, DateTime.MinValue);
                    typeof(Mission).GetProperty("RallyPointsOnVehicleAt").SetValue(mission, DateTime.MinValue);
                }
            }
        }

        [Fact]
        public void TheGpsButtonSwitchesTheVehiclesGnssOffAndOnAgain()
        {
            using (new TestFolders())
            using (var sim = new Sim())
            {
                // The displayed state follows Refresh, so the closure refreshes before each read.
                GnssStatus gnss = sim.Connection.Gnss;
                Func<GnssStatus.DisplayState> shown = () => { gnss.Refresh(); return gnss.State; };
                Until(() => shown() == GnssStatus.DisplayState.On, "GNSS on, read from the vehicle", 15000);

                // off, confirmed in the red dialog
                WithModal(() => { MainView.GetInstance().BTN_TurnGPS_On_Off.PerformClick(); return (RedConfirmationDialog)null; },
                          dialog => Find<Button>(dialog, "BTN_Confirm").PerformClick());
                // The click showed the red confirmation modally from inside PerformClick, which is
                // why open returns null and WithModal's timer finds the dialog. The display must
                // now reach Off, and SENS_GNSS_OFF must read 1 in the vehicle's parameters.
                Until(() => shown() == GnssStatus.DisplayState.Off, "GNSS off on the vehicle");
                Assert.Equal(1, VehicleValue(sim.Connection, "SENS_GNSS_OFF"));

                // on again, without a dialog
                MainView.GetInstance().BTN_TurnGPS_On_Off.PerformClick();
                // Switching on shows no dialog, so a plain click is enough, and the parameter goes
                // back to 0.
                Until(() => shown() == GnssStatus.DisplayState.On, "GNSS on again");
                Assert.Equal(0, VehicleValue(sim.Connection, "SENS_GNSS_OFF"));
            }
        }

        // ------------------------------------------------------------------ the Simulator Settings plugin with VehicleSim

        /// <summary>
        /// The Simulator Settings plugin as the program loads it (PluginLoader, from a Plugins folder: here its DLL of the
        /// README's build alone) and starts it, with the link to VehicleSim already up.
        /// </summary>
        static IPlugin StartSimulatorSettings(TestFolders folders)
        {
            // A Plugins folder under the test's user data holds a copy of the built plugin, next
            // to a text file named Broken.dll.
            string plugins = Directory.CreateDirectory(Path.Combine(folders.UserData, "Plugins")).FullName;
            File.Copy(Path.Combine(MainViewTests.ProgramFolder(), "Plugins", "SimulatorSettingsPlugin.dll"), Path.Combine(plugins, "SimulatorSettingsPlugin.dll"));
            // a file that is no assembly is passed over, and the plugin beside it still loads
            File.WriteAllText(Path.Combine(plugins, "Broken.dll"), "not an assembly");
            // Dir.Plugins points the loader at the test folder for this call only and is reset in
            // finally.
            torsaFen.Dir.Plugins = folders.UserData;
            try
            {
                var log = new System.Text.StringBuilder();
                // Single requires the broken file to be skipped and exactly one plugin to be
                // loaded; the log is filled by the loader.
                IPlugin plugin = PluginLoader.LoadPlugins(ref log).Single();
                // Starting the plugin adds its menu items, which SettingsItem finds later.
                plugin.RunOnStart();
                return plugin;
            }
            finally
            {
                torsaFen.Dir.Plugins = null;
            }
        }

        /// <summary>The plugin's item in the Settings menu (the last one added: each test starts the plugin anew).</summary>
        static ToolStripItem SettingsItem(string name)
        {
            // The Settings drop-down is found on the top menu by name, and only its direct items
            // are searched. Last picks the newest of the entries that earlier starts of the plugin
            // left there.
            var settings = (ToolStripDropDownButton)MainView.GetInstance().TopMenuToolStrip.Items.Find("Menu_Settings", false).Single();
            return settings.DropDownItems.Find(name, false).Last();
        }

        [Fact]
        public void TheSimulatorWindSetInTheSettingsMenuComesBackInTheVehiclesWindReport()
        {
            using (var folders = new TestFolders())
            using (var sim = new Sim())
            {
                StartSimulatorSettings(folders);
                // The menu item asks two dialogs in turn, and each dialog takes the next answer
                // from the queue.
                var answers = new Queue<string>(new[] { "4", "-3" }); // north, east
                WithModal(() => { SettingsItem("setSimulatorWindToolStripMenuItem").PerformClick(); return (ValueInputDialog)null; },
                          dialog => Enter(dialog, answers.Dequeue()));
                // An empty queue proves that both dialogs were shown and answered.
                Assert.Empty(answers);

                // The vehicle's WIND_COV report must carry 4 in WindX and -3 in WindY.
                Until(() => sim.Connection.CurrentState.WindCov.WindX == 4 && sim.Connection.CurrentState.WindCov.WindY == -3, "the wind in WIND_COV");

                // The time home: 1000 m at 20 m/s in calm air, and against a 5 m/s wind blowing
                // south while home lies north.
                Assert.Equal(50, MAVCurrentState.ComputeFlightTimeToHome(0, 20, 0, 0, 0, 1000), 1);
                // In calm air, 1000 m at 20 m/s takes 1000 / 20 = 50 s. The 5 m/s headwind leaves
                // 20 − 5 = 15 m/s over the ground, so 1000 / 15 ≈ 66.7 s.
                Assert.Equal(66.7, MAVCurrentState.ComputeFlightTimeToHome(0, 20, 180, 5, 0, 1000), 1);
            }
        }

        [Fact]
        public void WithTheGnssOffTheSimulatorOverlayShowsTheVehiclesTruePosition()
        {
            using (var folders = new TestFolders())
            using (var sim = new Sim())
            {
                IPlugin plugin = StartSimulatorSettings(folders);
                // The plugin's overlay is read from its private field through
                // MissionLayerTests.Field.
                var overlay = (GMap.NET.WindowsForms.GMapOverlay)MissionLayerTests.Field(plugin.GetType(), plugin, "SimulatorOverlay");
                GnssStatus gnss = sim.Connection.Gnss;
                Until(() => { gnss.Refresh(); return gnss.State == GnssStatus.DisplayState.On; }, "GNSS on, read from the vehicle", 15000);
                Assert.Empty(overlay.Markers); // the GNSS works: no marker

                WithModal(() => { MainView.GetInstance().BTN_TurnGPS_On_Off.PerformClick(); return (RedConfirmationDialog)null; },
                          dialog => Find<Button>(dialog, "BTN_Confirm").PerformClick());
                // With the GNSS off, the overlay gains exactly one marker.
                Until(() => overlay.Markers.Count == 1, "a marker in the simulator overlay");
                UasGlobalPositionInt position = sim.Connection.CurrentState.GlobalPositionInt;
                // GlobalPositionInt holds degrees × 10^7, so dividing by 1e7 gives degrees. Five
                // decimals are about a metre of latitude.
                Assert.Equal(position.Lat / 1e7, overlay.Markers[0].Position.Lat, 5);
                Assert.Equal(position.Lon / 1e7, overlay.Markers[0].Position.Lng, 5);
            }
        }

        /// <summary>
        /// Moves a folder of the user's Documents aside for one test, so the program starts it afresh from what it
        /// ships; disposing deletes what the test left there and puts the user's folder back.
        /// </summary>
        sealed class FolderSetAside : IDisposable
        {
            /// <summary>
            /// aside stays null when the folder did not exist; Dispose then only deletes what the
            /// test created.
            /// </summary>
            readonly string folder, aside;

            public FolderSetAside(string folder)
            {
                this.folder = folder;
                if (Directory.Exists(folder))
                {
                    // A GUID suffix gives a sibling name that no other folder has.
                    aside = folder + ".test-" + Guid.NewGuid().ToString("N");
                    Directory.Move(folder, aside);
                }
            }

            public void Dispose()
            {
                // The folder the test left is deleted first, so the user's folder can move back to
                // its own name.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (aside != null)
                    Directory.Move(aside, folder);
            }
        }

        /// <summary>Takes settings out for one test and puts their values back after it.</summary>
        sealed class SettingsSetAside : IDisposable
        {
            /// <summary>
            /// The value each key had before the test, null included, so Dispose writes back
            /// exactly those values.
            /// </summary>
            readonly Dictionary<string, string> kept = new Dictionary<string, string>();

            public SettingsSetAside(params string[] keys)
            {
                foreach (string key in keys)
                {
                    kept[key] = Settings.Instance[key];
                    Settings.Instance[key] = null;
                }
            }

            public void Dispose()
            {
                foreach (var pair in kept)
                    Settings.Instance[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Walks the whole tree depth first: each child is yielded if it is a T, and then its
        /// descendants are. The walk is lazy, so the tree is read as the enumeration proceeds.
        /// </summary>
        internal static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T match)
                    yield return match;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        /// <summary>
        /// The single DarkButton with that caption anywhere on the page; Single fails the test when
        /// there are none or several.
        /// </summary>
        static DarkButton Button(Control page, string text) => All<DarkButton>(page).Single(b => b.Text == text);

        static T OpenDocument<T>() where T : Control =>
            MainView.GetInstance().DockPanel.GetDocuments().OfType<T>().Single();

        /// <summary>
        /// Gives null when ParamList has no entry for the name, through the ?. operator.
        /// </summary>
        static double? VehicleValue(MAVConnection connection, string name) => connection.ParamList[name]?.GetValue();

        [Fact]
        public void TheEmergencyActionsPageWritesToTheVehicleTheValuesOfTheProfileThatDiffer()
        {
            // Messages arrive through the program's static event, possibly from other threads, so
            // the list is locked on each add and read.
            var messages = new List<string>();
            EventHandler<MessageColorManager.MessageAdd> note = (s, e) => { lock (messages) messages.Add(e.Message.Text); };
            using (new TestFolders())
            using (new FolderSetAside(SafetyFiles.UserFolder))
            using (new SettingsSetAside("SafetyProfile", "SafetyBattery"))
            using (var sim = new Sim())
            {
                // The parameters are read first, so the page compares against the vehicle's full
                // list.
                sim.ReadParameters();
                MessageColorManager.OnMessageAdd += note;
                MainView.GetInstance().OpenEmergencyActions();
                SafetyProfilePage page = OpenDocument<SafetyProfilePage>();
                try
                {
                    // the profile shipped for VTOL airframes, as the page found it for VehicleSim's airframe
                    Label status = All<Label>(page).Single(l => l.Text.StartsWith("Profile \""));
                    // The status line names the profile found for the vehicle's airframe; before a
                    // battery is chosen, one setting differs.
                    Assert.StartsWith("Profile \"Standard\"", status.Text);
                    Assert.Contains("differs in 1 setting(s)", status.Text);   // the geofence action

                    // the installed battery: its type's levels join the comparison
                    ComboBox battery = All<ComboBox>(page).Single(c => c.Items.Contains("Battery 1"));
                    // Setting SelectedItem in code does not raise SelectionChangeCommitted, which
                    // WinForms raises only for a user's choice, so the protected handler is
                    // invoked directly.
                    battery.SelectedItem = "Battery 1";
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(battery, new object[] { EventArgs.Empty });
                    Assert.Contains("battery type \"6S Li-ion\"", status.Text);
                    // With the battery chosen, its type's levels join the comparison: 3 settings
                    // now differ, GF_ACTION and the two battery thresholds checked below.
                    Assert.Contains("differs in 3 setting(s)", status.Text);

                    var confirmed = new List<string>();
                    EventHandler<MAVLinkParam> echoed = (s, p) => { lock (confirmed) confirmed.Add(p.Name); };
                    // Each echo of a parameter set is recorded by name, to prove that the vehicle
                    // confirmed all three writes.
                    sim.Connection.OnParameterSet += echoed;
                    Button(page, "Apply to UAV").PerformClick();

                    // The thresholds are compared within 1e-6 because they come back as 32-bit
                    // floats; for example, 0.2 arrives as about 0.200000003.
                    Until(() => VehicleValue(sim.Connection, "GF_ACTION") == 3
                                && Math.Abs(VehicleValue(sim.Connection, "BAT_LOW_THR").Value - 0.2) < 1e-6
                                && Math.Abs(VehicleValue(sim.Connection, "BAT_CRIT_THR").Value - 0.1) < 1e-6, "the differing values on the vehicle");
                    Until(() => status.Text.Contains("matches the profile"), "the page showing the vehicle matching", 5000);
                    // each write is confirmed by the vehicle's echo, 0.2 and 0.1 as the floats they travel as
                    Until(() => { lock (confirmed) return new[] { "GF_ACTION", "BAT_LOW_THR", "BAT_CRIT_THR" }.All(confirmed.Contains); }, "the writes confirmed", 2000);
                    sim.Connection.OnParameterSet -= echoed;
                    // Exactly one message reports the count of settings written.
                    lock (messages)
                    {
                        string written = Assert.Single(messages, m => m.Contains("setting(s) written"));
                        Assert.Contains("Safety profile \"Standard\": 3 setting(s) written.", written);
                    }
                    // what already matched stays as the vehicle had it
                    Assert.Equal(2, VehicleValue(sim.Connection, "NAV_RCL_ACT"));
                    Assert.Equal(0.05, VehicleValue(sim.Connection, "BAT_EMERGEN_THR").Value, 6);
                }
                finally
                {
                    // The handler is removed and the page closed and disposed even when an
                    // assertion fails, so neither reaches the next test.
                    MessageColorManager.OnMessageAdd -= note;
                    page.Close();
                    page.Dispose();
                }
            }
        }

        [Fact]
        public void TheLogDownloadPageListsTheVehiclesLogsAndDownloadsTheChosenOneWhole()
        {
            using (var folders = new TestFolders())
            {
                // the vehicle's two logs: the older one first; the second is no whole number of 90-byte chunks
                string logs = Path.Combine(folders.UserData, "vehicle logs");
                Directory.CreateDirectory(logs);
                // A fixed seed makes both logs' bytes the same on every run.
                var random = new Random(9);
                // 1800 bytes make exactly 20 chunks of 90. 20007 bytes make 222 full chunks plus
                // 27 bytes, so the last part of that download is a short one.
                byte[] older = new byte[1800], newer = new byte[20007];
                random.NextBytes(older);
                random.NextBytes(newer);
                File.WriteAllBytes(Path.Combine(logs, "older.ulg"), older);
                // The older log is dated two hours back, so the listing puts it first.
                File.SetLastWriteTimeUtc(Path.Combine(logs, "older.ulg"), DateTime.UtcNow.AddHours(-2));
                File.WriteAllBytes(Path.Combine(logs, "newer.ulg"), newer);

                using (var sim = new Sim(logs))
                {
                    var menu = (ToolStripMenuItem)typeof(MainView).GetField("downloadLogFilesToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainView.GetInstance());
                    menu.PerformClick();
                    LogDownload page = OpenDocument<LogDownload>();
                    try
                    {
                        DarkListView list = All<DarkListView>(page).Single();
                        Until(() => list.Items.Count == 2, "the list of logs");
                        // The expected texts fit the sizes divided by 1024 to one decimal: 1800 /
                        // 1024 ≈ 1.76 shows as 1.8, and 20007 / 1024 ≈ 19.54 as 19.5.
                        Assert.EndsWith("1.8 kB", list.Items[0].Text);
                        Assert.EndsWith("19.5 kB", list.Items[1].Text);

                        // Index 1 is the newer log, the one with the short last chunk.
                        list.SelectItem(1);
                        Button(page, "Download").PerformClick();
                        // The status label is found by its text as it reads right after the click:
                        // either still downloading or already done.
                        Label status = All<Label>(page).Single(l => l.Text.StartsWith("Downloading") || l.Text.Contains("downloaded"));
                        Until(() => status.Text.Contains("downloaded to"), "the download", 20000);

                        Assert.StartsWith("1 log(s) downloaded to", status.Text);
                        var entry = (UasLogEntry)list.Items[1].Tag;
                        // The file's name and folder come from the page's own helpers, and the
                        // folder must lie under the test's user data.
                        string file = Path.Combine(LogDownload.Folder, LogDownload.FileName(entry));
                        Assert.StartsWith(folders.UserData, file);
                        Assert.Equal(newer.Length, new FileInfo(file).Length);
                        // Both the length and every byte must match, so no chunk was lost, doubled
                        // or padded; only this one file may be in the folder.
                        Assert.Equal(newer, File.ReadAllBytes(file));
                        Assert.Single(Directory.GetFiles(LogDownload.Folder));
                    }
                    finally
                    {
                        page.Close();
                        page.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Answers the program's message boxes while it lives: each box's text is kept, and the button that
        /// <paramref name="choose"/> names for the text is pressed (the first button when it names none there).
        /// </summary>
        sealed class MessageBoxAnswers : IDisposable
        {
            /// <summary>
            /// Each box's label texts, joined by newlines, in the order the boxes were seen.
            /// </summary>
            public readonly List<string> Texts = new List<string>();
            /// <summary>
            /// A WinForms timer, so its ticks run on this thread, also inside the modal loop of a
            /// message box.
            /// </summary>
            readonly Timer timer = new Timer { Interval = 100 };

            public MessageBoxAnswers(Func<string, string> choose)
            {
                timer.Tick += (s, e) =>
                {
                    // Only visible forms whose type is nested in DarkMessageBox count. ToList
                    // copies OpenForms first, because pressing a button closes the box and changes
                    // that collection during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().DeclaringType == typeof(DarkUI.Forms.DarkMessageBox)).ToList())
                    {
                        string text = string.Join("\n", All<Label>(box).Select(l => l.Text));
                        Texts.Add(text);
                        List<Button> buttons = All<Button>(box).ToList();
                        (buttons.FirstOrDefault(b => b.Text == choose(text)) ?? buttons.First()).PerformClick();
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        [Fact]
        public void CheckForUpdatesWithNoVersionPublishedSaysTheServiceIsNotAvailable()
        {
            int port = Ports.FreeTcpPort();
            string saved = Settings.Instance["UpdateServer"];
            using (new TestFolders())
            using (var server = new HttpListener())
            {
                // the update server answers every request with 404 Not Found
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // Every request gets 404. GetContext throws once the listener stops; the exception
                // is swallowed, and the loop ends when IsListening turns false.
                System.Threading.Tasks.Task.Run(() =>
                {
                    while (server.IsListening)
                        try
                        {
                            HttpListenerContext request = server.GetContext();
                            request.Response.StatusCode = 404;
                            request.Response.Close();
                        }
                        catch (Exception) { }
                });
                TheMainWindow.Get();
                Settings.Instance["UpdateServer"] = "http://127.0.0.1:" + port;
                try
                {
                    // Whatever box appears is answered No, and its text is kept for the check
                    // below.
                    using (var answers = new MessageBoxAnswers(text => "No"))
                    {
                        var menu = (ToolStripMenuItem)typeof(MainView).GetField("checkForUpdatesToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainView.GetInstance());
                        menu.PerformClick();
                        // Exactly one box must have appeared while the menu's click ran, and its
                        // text must be the one about the service.
                        Assert.Equal("Update service not available. Please retry later.", Assert.Single(answers.Texts));
                    }
                }
                finally
                {
                    Settings.Instance["UpdateServer"] = saved;
                    server.Stop();
                }
            }
        }

        /// <summary>Packs <paramref name="text"/> with xz into <paramref name="path"/>, as the firmware holds its metadata.</summary>
        static void WriteXz(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The plain file is path without its .xz ending. xz -z -f packs it into path,
            // replacing any earlier file there, and removes the plain one.
            string plain = path.Substring(0, path.Length - ".xz".Length);
            File.WriteAllText(plain, text);
            using (Process xz = Process.Start(new ProcessStartInfo("xz", "-z -f \"" + plain + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                // An xz that has not finished within 10 s is killed, and the test fails with a
                // timeout.
                if (!xz.WaitForExit(10000))
                {
                    xz.Kill();
                    throw new TimeoutException("xz");
                }
                Assert.Equal(0, xz.ExitCode);
            }
            // Both the packed file's presence and the plain file's absence are checked.
            Assert.True(File.Exists(path) && !File.Exists(plain), "xz packed " + plain);
        }

        [Fact]
        public void TheUavConfigPageShowsTheSocketsOfTheVehiclesConfigurationWithTheirValuesAndWritesAChange()
        {
            // the firmware's sockets configuration: three sockets, of which VehicleSim's firmware reports two
            const string socketsConfig = @"{
  ""format"": 1,
  ""sockets"": [
    { ""uart"": 1, ""device"": ""/dev/ttyS1"", ""name"": ""TELEM 1"", ""profile_parameter"": ""CFG_UART1_PROF"", ""baud_parameter"": ""CFG_UART1_BAUD"", ""rate_parameter"": ""CFG_UART1_MRATE"" },
    { ""uart"": 2, ""device"": ""/dev/ttyS2"", ""name"": ""GPS 1"", ""profile_parameter"": ""CFG_UART2_PROF"", ""baud_parameter"": ""CFG_UART2_BAUD"", ""rate_parameter"": ""CFG_UART2_MRATE"" },
    { ""uart"": 3, ""device"": ""/dev/ttyS3"", ""name"": ""TELEM 2"", ""profile_parameter"": ""CFG_UART3_PROF"", ""baud_parameter"": ""CFG_UART3_BAUD"", ""rate_parameter"": ""CFG_UART3_MRATE"" }
  ],
  ""profiles"": [
    { ""number"": 1, ""name"": ""MAVLink telemetry"", ""kind"": ""mavlink"", ""max_uarts"": 2, ""uses_baud"": true, ""uses_rate"": true },
    { ""number"": 2, ""name"": ""GNSS receiver 1"", ""kind"": ""gnss1"", ""max_uarts"": 1, ""uses_baud"": true, ""baud_auto"": true }
  ],
  ""rules"": { ""excluded_pairs"": [], ""requires"": [] },
  ""parameter_sets"": []
}";
            // Every path the package server is asked for is recorded under a lock, because the
            // server loop runs on another thread.
            var asked = new List<string>();
            using (var folders = new TestFolders())
            using (new FolderSetAside(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "VehicleData")))
            using (new SettingsSetAside("PackageServer"))
            using (var server = new HttpListener())
            {
                // the package server: on 127.0.0.1, without the file
                var probe = new TcpListener(IPAddress.Loopback, 0);
                // Binding a listener to port 0 lets the system pick a free port, which is read and
                // released again for the HttpListener.
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // The setting points the package server at /configs on that port, so any request
                // for the configuration arrives under that path.
                Settings.Instance["PackageServer"] = "http://127.0.0.1:" + port + "/configs";
                System.Threading.Tasks.Task.Run(() =>
                {
                    while (server.IsListening)
                    {
                        HttpListenerContext request;
                        // GetContext throws once Stop is called in finally, which ends the loop.
                        try { request = server.GetContext(); }
                        catch (Exception) { return; }
                        lock (asked) asked.Add(request.Request.Url.AbsolutePath);
                        request.Response.StatusCode = 404;
                        request.Response.Close();
                    }
                });

                string root = Path.Combine(folders.UserData, "vehicle root");
                // The configuration is packed into etc/extras under the folder that VehicleSim
                // serves over FTP.
                WriteXz(Path.Combine(root, "etc", "extras", "sockets_config.json.xz"), socketsConfig);

                // The answerer presses No only for the reboot question; for any other box the
                // chooser names no button, so that box's first button is pressed.
                using (var sim = new Sim(ftp: root))
                using (var answers = new MessageBoxAnswers(text => text.Contains("Reboot the UAV now?") ? "No" : null))
                {
                    // the menu's handler goes on after its awaits on the window's thread, as in the program
                    var testContext = System.Threading.SynchronizationContext.Current;
                    // A WindowsForms context on this thread lets the handler's awaits resume here.
                    // The test's own context is put back in finally.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    try
                    {
                        VehicleMetadata.Forget();   // a new connection, as the connect worker starts it
                        sim.ReadParameters();
                        var menu = (ToolStripMenuItem)typeof(MainView).GetField("uavEntrailsToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainView.GetInstance());
                        menu.PerformClick();
                        // The wait ends when the page opens or any message box appears. No box may
                        // have appeared, so a failure shows its text.
                        Until(() => MainView.GetInstance().DockPanel.GetDocuments().OfType<UavEntrailsPage>().Any() || answers.Texts.Count > 0,
                              "the UAV config page", 30000);
                        Assert.Empty(answers.Texts);
                        UavEntrailsPage page = OpenDocument<UavEntrailsPage>();

                        // the configuration was read from the vehicle over MAVLink FTP, after the package server had none
                        VehicleMetadataFile file = VehicleMetadata.SocketsConfigFile;
                        // Ready, with a vehicle source, shows the file came over FTP. The single
                        // recorded path shows exactly one attempt at the package server, under a
                        // version folder and the file's own name.
                        Assert.Equal(VehicleMetadataFile.State.Ready, file.Status);
                        Assert.StartsWith("vehicle, sockets_config_", file.Source);
                        lock (asked)
                            Assert.Equal("/configs/v1.15.0/sockets_config/" + file.FileName, Assert.Single(asked));

                        // a row for each socket the vehicle reports, with the vehicle's values
                        Control Cell(string socket, int column)
                        {
                            // The label with the socket's name marks the row, and the cell is the
                            // control at the given column of that row in the same table.
                            Label name = All<Label>(page).Single(l => l.Text == socket);
                            var table = (TableLayoutPanel)name.Parent;
                            return table.GetControlFromPosition(column, table.GetRow(name));
                        }
                        string Shown(string socket, int column) => ((ComboBox)Cell(socket, column)).SelectedItem?.ToString();
                        // TELEM 2 is in the configuration but not among the sockets VehicleSim
                        // reports, so it gets no row.
                        Assert.Empty(All<Label>(page).Where(l => l.Text == "TELEM 2"));
                        Assert.Equal("MAVLink telemetry", Shown("TELEM 1", 1));
                        Assert.Equal("57600", Shown("TELEM 1", 2));
                        Assert.Equal("1200", All<DarkTextBox>(Cell("TELEM 1", 3)).Single().Text);
                        Assert.Equal("GNSS receiver 1", Shown("GPS 1", 1));
                        Assert.Equal("Auto", Shown("GPS 1", 2));
                        Assert.False(Cell("GPS 1", 3).Visible);   // a GNSS receiver has no MAVLink data rate
                        // The profile choices are Disabled, followed by the file's profiles in
                        // their order.
                        Assert.Equal(new[] { "Disabled", "MAVLink telemetry", "GNSS receiver 1" },
                                     ((ComboBox)Cell("TELEM 1", 1)).Items.Cast<object>().Select(i => i.ToString()));
                        // The status label is found by its text before anything has changed.
                        Label status = All<DarkLabel>(page).Single(l => l.Text.StartsWith("The page shows the UAV's values."));

                        // the radio moved to 115200 baud and written
                        var baud = (ComboBox)Cell("TELEM 1", 2);
                        // Choosing 115200 makes exactly one value differ from the vehicle.
                        baud.SelectedItem = baud.Items.Cast<object>().Single(i => i.ToString() == "115200");
                        Assert.StartsWith("1 value(s) differ from the UAV", status.Text);
                        Button(page, "Write to UAV").PerformClick();

                        Until(() => VehicleValue(sim.Connection, "CFG_UART1_BAUD") == 115200, "the baud rate on the vehicle");
                        // The write ends with the reboot question, which is answered No. The
                        // status then says the reboot was postponed and again shows the vehicle's
                        // values.
                        Until(() => status.Text.Contains("Reboot postponed"), "the write confirmed", 15000);
                        Assert.StartsWith("The page shows the UAV's values.", status.Text);
                        // Six values were written: the profile, baud and rate parameters of each
                        // of the two reported sockets.
                        Assert.Contains(answers.Texts, t => t.StartsWith("6 values written, the UAV confirmed them."));
                        // the other values written as the vehicle had them
                        Assert.Equal(1200, VehicleValue(sim.Connection, "CFG_UART1_MRATE"));
                        Assert.Equal(2, VehicleValue(sim.Connection, "CFG_UART2_PROF"));
                        Assert.Equal(0, VehicleValue(sim.Connection, "CFG_UART2_BAUD"));
                    }
                    finally
                    {
                        // Every open config page is closed and disposed, the metadata forgotten,
                        // the server stopped and the context restored, even when an assertion
                        // failed.
                        foreach (UavEntrailsPage open in MainView.GetInstance().DockPanel.GetDocuments().OfType<UavEntrailsPage>().ToList())
                        {
                            open.Close();
                            open.Dispose();
                        }
                        VehicleMetadata.Forget();
                        server.Stop();
                        System.Threading.SynchronizationContext.SetSynchronizationContext(testContext);
                    }
                }
            }
        }

        // ------------------------------------------------------------------ the video plugin

        static string Text(Form form, string field) => ((TextBox)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text;

        [Fact]
        public void TheSdCardCopiesLandInTheFolderTheDecryptFormTakesAsItsSource()
        {
            // Both forms are built from the same connection profile, and the SD browser's
            // destination folder must equal the decrypt form's source root.
            var profile = new GDVideoPlayerCommon.ConnectionSetting();
            using (var browser = new VideoPlugin.SDBrowser(profile))
            using (var decrypt = new VideoPlugin.VideoFolderDecryptForm(profile))
                Assert.Equal(Text(browser, "txtDestination"), Text(decrypt, "txtSourceRoot"));
        }
    }
}
