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
        /// Runs <paramref name="open"/>, which shows a modal dialog of type T from its constructor, and
        /// drives the dialog once it is on screen. A dialog still open after 10 seconds is closed, so
        /// the test cannot hang.
        /// </summary>
        static T WithModal<T>(Func<T> open, Action<T> drive) where T : Form
        {
            Exception failure = null;
            int ticks = 0;
            bool driven = false;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    ticks++;
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (form == null)
                        return;
                    if (!driven)
                    {
                        driven = true;
                        try { drive(form); }
                        catch (Exception ex) { failure = ex; }
                    }
                    if (ticks > 200 || failure != null)
                        form.Close();
                };
                timer.Start();
                T dialog = open();
                timer.Stop();
                if (failure != null)
                    throw new Exception("driving the dialog failed", failure);
                Assert.True(driven, "the dialog was never shown");
                return dialog;
            }
        }

        static TControl Find<TControl>(Control parent, string name) where TControl : Control
        {
            return (TControl)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Types a value and presses Confirm; returns the dialog's Result right after.</summary>
        static DialogResult Enter(ValueInputDialog dialog, string text)
        {
            Find<TextBox>(dialog, "ValueBox").Text = text;
            Find<Button>(dialog, "BTN_Confirm").PerformClick();
            return dialog.Result;
        }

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
            Assert.Contains("35", Find<Label>(dialog, "RuleText").Text);
        }

        [Fact]
        public void TheValueDialogTakesFractionsForAQuantityInUnitsAndAnyTextForAName()
        {
            DialogResult tooLarge = DialogResult.None;
            // as the loiter radius: a quantity in units, -999 to 999, with a comma as decimal point
            ValueInputDialog radius = WithModal(
                () => new ValueInputDialog("Enter loiter radius (m):", "80", -999, 999, true, true, "Confirm", "Cancel"),
                d =>
                {
                    tooLarge = Enter(d, "999.5");
                    Enter(d, "-12,5");
                });
            Assert.Equal(DialogResult.Cancel, tooLarge);
            Assert.Equal(DialogResult.OK, radius.Result);
            Assert.Equal("-12,5", radius.Value);

            // as the rename of a geofence: no number asked, any text goes
            ValueInputDialog name = WithModal(
                () => new ValueInputDialog("Rename geofence:", "Fence", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel"),
                d => Enter(d, "North field"));
            Assert.Equal(DialogResult.OK, name.Result);
            Assert.Equal("North field", name.Value);

            // Cancel leaves the text given to the dialog
            ValueInputDialog cancelled = WithModal(
                () => new ValueInputDialog("Enter rows count:", "3", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel"),
                d =>
                {
                    Find<TextBox>(d, "ValueBox").Text = "7";
                    Find<Button>(d, "BTN_Cancel").PerformClick();
                });
            Assert.Equal(DialogResult.Cancel, cancelled.Result);
            Assert.Equal("3", cancelled.Value);
        }

        [Fact]
        public void AnExtensionSwitchedOffAndOnInTheModuleManagerIsFoundUnderAnyLetterCase()
        {
            using (var folders = new TestFolders())
            {
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                // a DLL with version information, named as a plugin
                string dll = Path.Combine(folders.UserData, "TrimPlugin.dll");
                File.Copy(typeof(PluginLoader).Assembly.Location, dll);
                var row = new ModuleControlUI(dll);
                Button switchButton = Find<Button>(row, "BTN_Switch");
                Assert.Equal("Switch off", switchButton.Text);

                switchButton.PerformClick();

                Assert.True(PluginLoader.IsSwitchedOff("trimplugin"));
                Assert.True(PluginLoader.IsSwitchedOff("TRIMPLUGIN"));
                Assert.Equal("Switch on", switchButton.Text);
                Assert.Equal("Off after the restart of torsaFen", Find<Label>(row, "LBL_State").Text);

                // switching off again under another case keeps one entry; the choice is saved
                PluginLoader.SetSwitchedOff("TRIMPLUGIN", true);
                Assert.Single(PluginLoader.SwitchedOffDllNames());
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                Settings.Instance.Load();
                Assert.True(PluginLoader.IsSwitchedOff("TrimPlugin"));

                // switched on under yet another case, the name leaves the list
                PluginLoader.SetSwitchedOff("trimPlugin", false);
                Assert.False(PluginLoader.IsSwitchedOff("TrimPlugin"));
                Assert.Empty(PluginLoader.SwitchedOffDllNames());
            }
        }
    
        // ------------------------------------------------------------------ pages over a link to VehicleSim

        static int FreeUdpPort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>Waits, with the window's messages handled, until <paramref name="done"/> holds; throws after the time given.</summary>
        static void Until(Func<bool> done, string what, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(what);
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// VehicleSim, the stand-in vehicle, started with mono on free 127.0.0.1 ports, and a GCS link to it made the
        /// program's active connection as the connect worker makes it (with the PX4 name table it creates), in the
        /// program's main window behind the licence check. Disposing removes the link and stops VehicleSim.
        /// </summary>
        sealed class Sim : IDisposable
        {
            public readonly MAVConnection Connection;
            readonly Process process;
            readonly object manager;
            static readonly FieldInfo AnyPx4Field = typeof(MainView).GetField("_anyPx4", BindingFlags.NonPublic | BindingFlags.Instance);

            public Sim(string logs = null)
            {
                TheMainWindow.Get();
                Assert.NotEqual(IntPtr.Zero, MainView.GetInstance().Handle);
                int gcsPort = FreeUdpPort(), vehiclePort = FreeUdpPort();
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehicleSim.exe");
                string arguments = "\"" + exe + "\" --port " + vehiclePort + " --gcs-port " + gcsPort + (logs != null ? " --logs \"" + logs + "\"" : "");
                process = Process.Start(new ProcessStartInfo("mono", arguments)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
                });
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    Connection = new MAVConnection(null, "udp://127.0.0.1:" + vehiclePort + ":" + gcsPort + ":", 1, "FORMSTEST");
                    Assert.NotNull(Connection.CurrentState);
                    manager = typeof(MainView).GetField("mavManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    manager.GetType().GetMethod("AddConnection").Invoke(manager, new object[] { Connection });
                    MainView.GetInstance().ActiveConnection = Connection.ConnectionName;
                    AnyPx4Field.SetValue(MainView.GetInstance(), new torsaFen.Modules.AnyPx4(Connection.CurrentState));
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
                var read = new readAllParams();
                bool done = false;
                read.AllParamsRead += (s, e) => done = true;
                using (var cancel = new System.Threading.CancellationTokenSource())
                {
                    System.Threading.Tasks.Task reading = System.Threading.Tasks.Task.Run(() => read.ReadAllParams(cancel.Token));
                    try
                    {
                        Until(() => done, "the parameters read", 60000);
                    }
                    finally
                    {
                        cancel.Cancel();
                        Until(() => reading.IsCompleted, "the parameter read ended", 20000);
                    }
                }
                Assert.True(SafetyCheck.AllParametersReceived, "all parameters received");
            }

            public void Dispose()
            {
                if (manager != null)
                    manager.GetType().GetMethod("RemoveAll").Invoke(manager, null);
                var anyPx4 = (IDisposable)AnyPx4Field.GetValue(MainView.GetInstance());
                AnyPx4Field.SetValue(MainView.GetInstance(), null);
                anyPx4?.Dispose();
                try
                {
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

        /// <summary>
        /// Moves a folder of the user's Documents aside for one test, so the program starts it afresh from what it
        /// ships; disposing deletes what the test left there and puts the user's folder back.
        /// </summary>
        sealed class FolderSetAside : IDisposable
        {
            readonly string folder, aside;

            public FolderSetAside(string folder)
            {
                this.folder = folder;
                if (Directory.Exists(folder))
                {
                    aside = folder + ".test-" + Guid.NewGuid().ToString("N");
                    Directory.Move(folder, aside);
                }
            }

            public void Dispose()
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (aside != null)
                    Directory.Move(aside, folder);
            }
        }

        /// <summary>Takes settings out for one test and puts their values back after it.</summary>
        sealed class SettingsSetAside : IDisposable
        {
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

        static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T match)
                    yield return match;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        static DarkButton Button(Control page, string text) => All<DarkButton>(page).Single(b => b.Text == text);

        static T OpenDocument<T>() where T : Control =>
            MainView.GetInstance().DockPanel.GetDocuments().OfType<T>().Single();

        static double? VehicleValue(MAVConnection connection, string name) => connection.ParamList[name]?.GetValue();

        [Fact]
        public void TheEmergencyActionsPageWritesToTheVehicleTheValuesOfTheProfileThatDiffer()
        {
            var messages = new List<string>();
            EventHandler<MessageColorManager.MessageAdd> note = (s, e) => { lock (messages) messages.Add(e.Message.Text); };
            using (new TestFolders())
            using (new FolderSetAside(SafetyFiles.UserFolder))
            using (new SettingsSetAside("SafetyProfile", "SafetyBattery"))
            using (var sim = new Sim())
            {
                sim.ReadParameters();
                MessageColorManager.OnMessageAdd += note;
                MainView.GetInstance().OpenEmergencyActions();
                SafetyProfilePage page = OpenDocument<SafetyProfilePage>();
                try
                {
                    // the profile shipped for VTOL airframes, as the page found it for VehicleSim's airframe
                    Label status = All<Label>(page).Single(l => l.Text.StartsWith("Profile \""));
                    Assert.StartsWith("Profile \"Standard\"", status.Text);
                    Assert.Contains("differs in 1 setting(s)", status.Text);   // the geofence action

                    // the installed battery: its type's levels join the comparison
                    ComboBox battery = All<ComboBox>(page).Single(c => c.Items.Contains("Battery 1"));
                    battery.SelectedItem = "Battery 1";
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(battery, new object[] { EventArgs.Empty });
                    Assert.Contains("battery type \"6S Li-ion\"", status.Text);
                    Assert.Contains("differs in 3 setting(s)", status.Text);

                    Button(page, "Apply to UAV").PerformClick();

                    Until(() => VehicleValue(sim.Connection, "GF_ACTION") == 3
                                && Math.Abs(VehicleValue(sim.Connection, "BAT_LOW_THR").Value - 0.2) < 1e-6
                                && Math.Abs(VehicleValue(sim.Connection, "BAT_CRIT_THR").Value - 0.1) < 1e-6, "the differing values on the vehicle");
                    Until(() => status.Text.Contains("matches the profile"), "the page showing the vehicle matching", 5000);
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
                var random = new Random(9);
                byte[] older = new byte[1800], newer = new byte[20007];
                random.NextBytes(older);
                random.NextBytes(newer);
                File.WriteAllBytes(Path.Combine(logs, "older.ulg"), older);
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
                        Assert.EndsWith("1.8 kB", list.Items[0].Text);
                        Assert.EndsWith("19.5 kB", list.Items[1].Text);

                        list.SelectItem(1);
                        Button(page, "Download").PerformClick();
                        Label status = All<Label>(page).Single(l => l.Text.StartsWith("Downloading") || l.Text.Contains("downloaded"));
                        Until(() => status.Text.Contains("downloaded to"), "the download", 20000);

                        Assert.StartsWith("1 log(s) downloaded to", status.Text);
                        var entry = (UasLogEntry)list.Items[1].Tag;
                        string file = Path.Combine(LogDownload.Folder, LogDownload.FileName(entry));
                        Assert.StartsWith(folders.UserData, file);
                        Assert.Equal(newer.Length, new FileInfo(file).Length);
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
    }
}
