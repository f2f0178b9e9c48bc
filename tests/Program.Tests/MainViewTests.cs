/*
 * Checks the main window from outside. It covers its docked windows and their saved layout, the
 * Help menu's manual opener, and the program started both as a separate mono process and in an
 * application domain of its own. Private members of MainView are reached by reflection, through
 * Call here and the Field helper of MissionLayerTests. The start in its own domain runs once,
 * behind the lazy started field. Both start tests read the one string it returns, so the licence
 * check and the plugin check see the same run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DarkUI.Docking;
using FenvaRa;
using torsaFen;
using Xunit;

namespace Program.Tests
{
    public class MainViewTests
    {
        /// <summary>
        /// Invokes a non-public instance method by name. An exception thrown inside the method
        /// arrives wrapped in a TargetInvocationException. A misspelt name makes GetMethod return
        /// null, so Invoke then fails with a NullReferenceException.
        /// </summary>
        static object Call(MainView view, string method, params object[] args)
        {
            return typeof(MainView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, args);
        }

        /// <summary>
        /// The grandparent of a docked window is taken as the region that holds it. Comparing it by
        /// reference tells whether a window sits in the same region or in another one.
        /// </summary>
        static Control RegionOf(DarkDockContent content) => content.Parent.Parent;

        [Fact]
        public void TheMainWindowDocksItsSixWindowsAndASavedLayoutRestoresThem()
        {
            using (var folders = new TestFolders())
            {
                MainView view = TheMainWindow.Get();
                // Four docks are public statics. The waypoint manager and the elevation plot are
                // private statics, so they are read by reflection with a null target.
                var docks = new DarkDockContent[] { MainView._dockMap, MainView._dockAHRS, MainView._dockTelemetry, MainView._dockMessages,
                    (DarkDockContent)typeof(MainView).GetField("_dockWpManager", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null),
                    (DarkDockContent)typeof(MainView).GetField("_dockElevationPlot", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) };
                // Every one of the six must belong to the window's own panel, not merely to some
                // panel.
                Assert.All(docks, dock => Assert.Same(view.DockPanel, dock.DockPanel));

                // Kept before anything moves, so the restore can later be checked against this
                // very control.
                Control ahrsRegion = RegionOf(MainView._dockAHRS);
                string layout = Path.Combine(folders.UserData, "layout", "dockpanel.config");
                // The layout is written while all six windows are still in their starting places.
                Call(view, "SerializeDockPanel", layout);

                // Messages is taken out entirely and AHRS is re-added on the right. The restore
                // then has to bring back both a missing window and a moved one.
                view.DockPanel.RemoveContent(MainView._dockMessages);
                view.DockPanel.RemoveContent(MainView._dockAHRS);
                MainView._dockAHRS.DefaultDockArea = DarkDockArea.Right;
                view.DockPanel.AddContent(MainView._dockAHRS);
                // Shows the move really happened; without it the final check would also pass if
                // the restore did nothing.
                Assert.NotSame(ahrsRegion, RegionOf(MainView._dockAHRS));

                // A true result means the file was read and applied.
                Assert.True((bool)Call(view, "DeserializeDockPanel", layout));
                Assert.Same(view.DockPanel, MainView._dockMessages.DockPanel);
                // AHRS must be back in the same region object, not just in some region on the same
                // side.
                Assert.Same(ahrsRegion, RegionOf(MainView._dockAHRS));
            }
        }

        [Fact]
        public void HelpUserManualHandsTheShippedPdfToTheDesktopsOpener()
        {
            using (var folders = new TestFolders())
            {
                // An xdg-open first on PATH that writes down what it is given.
                string opener = Path.Combine(folders.UserData, "xdg-open"), opened = Path.Combine(folders.UserData, "opened");
                // The script writes all of its arguments as one line, ending in a newline, into
                // the opened file.
                File.WriteAllText(opener, "#!/bin/sh\necho \"$@\" > '" + opened + "'\n");
                // WriteAllText leaves the file without the execute bit, so chmod is run and waited
                // for before the menu is clicked.
                Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                // Prepended with the Unix ':' separator, so this script is found before any real
                // opener. PATH is process-wide, so the finally block puts it back.
                Environment.SetEnvironmentVariable("PATH", folders.UserData + ":" + path);
                try
                {
                    ((ToolStripMenuItem)MissionLayerTests.Field(typeof(MainView), TheMainWindow.Get(), "userManualToolStripMenuItem")).PerformClick();
                    // The file can exist before echo has finished writing to it; the trailing
                    // newline shows the line is complete.
                    FormsTests.Until(() => File.Exists(opened) && File.ReadAllText(opened).EndsWith("\n"), "the opener is called");
                    // The expected path is built from the current directory, so this holds only
                    // while the tests run from the folder where the Manual folder is shipped.
                    Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "Manual", "Technical_Manual_Songbird.pdf") + "\n", File.ReadAllText(opened));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }

        /// <summary>The program as the README starts it: mono torsaFen.exe, in its own folder.</summary>
        static Process Start(string arguments, string home)
        {
            // The folder of the assembly that holds MainView, where torsaFen.exe is expected.
            string folder = Path.GetDirectoryName(typeof(MainView).Assembly.Location);
            var start = new ProcessStartInfo("mono", "torsaFen.exe " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // HOME points at the test's folder, so anything the program writes under the user's
            // home stays out of the real one.
            start.EnvironmentVariables["HOME"] = home;
            // MONO_IOMAP=all lets Mono match file paths case-insensitively and accept backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Returns as soon as the process starts; the caller must read its output and wait for
            // it.
            return Process.Start(start);
        }

        [Fact]
        public void HelpPrintsTheFlags()
        {
            using (var folders = new TestFolders())
            using (Process program = Start("--help", folders.UserData))
            {
                // Output is read to the end before waiting. A full redirected pipe could otherwise
                // block the child and leave WaitForExit hanging.
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(30000));
                Assert.Contains("--module_manager", output);
                Assert.Contains("--ignore_license_iam_god", output);
            }
        }

        /// <summary>
        /// Switched off before the start in the other domain; the plugin test expects it to be
        /// absent from the loaded list.
        /// </summary>
        const string SwitchedOffPlugin = "AirspeedPlotPlugin";

        /// <summary>Runs the program's start in a domain of its own and reports what the user sees.</summary>
        public class StartProbe : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the other domain, reached through a proxy because the class derives from
            /// MarshalByRefObject. It points the folders at the test's own, switches one plugin off
            /// and starts the program with no arguments. The callback returns null until the
            /// licence form exists and the main window is visible, then returns one summary line.
            /// </summary>
            public string Run(string userData, string plugins)
            {
                torsaFen.Dir.UserData = userData;
                torsaFen.Dir.Plugins = plugins;
                TheMainWindow.KeepServersOnThisMachine();
                PluginLoader.SetSwitchedOff(SwitchedOffPlugin, true);
                return OwnDomain.StartProgram(new string[0], 300, () =>
                {
                    // Found by type name, so the form's type does not have to be referenced here.
                    Form licence = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "LicenseForm");
                    MainView main = MainView.GetInstance();
                    if (licence == null || main == null || !main.Visible)
                        return null;
                    // LoadedPlugins is private; each plugin is reported by the simple name of its
                    // assembly.
                    var plugins = (ICollection<IPlugin>)typeof(MainView).GetField("LoadedPlugins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
                    // The two start tests parse this format: the licence and enabled states first,
                    // then the plugin names after ", plugins ", separated by spaces.
                    return "licence form shown " + licence.Visible + ", main window enabled " + main.Enabled
                        + ", plugins " + string.Join(" ", plugins.Select(p => p.GetType().Assembly.GetName().Name));
                });
            }
        }

        /// <summary>The program's folder as the README's build leaves it (015_torsaFen/bin/Debug).</summary>
        internal static string ProgramFolder()
        {
            // For a tests folder such as root/tests/Program.Tests/bin/Debug, four steps up lead to
            // root. The result is then root/015_torsaFen/bin/Debug, with the configuration name
            // taken from the tests' own folder.
            string tests = Path.GetDirectoryName(typeof(MainViewTests).Assembly.Location);
            return Path.GetFullPath(Path.Combine(tests, "..", "..", "..", "..", "015_torsaFen", "bin", Path.GetFileName(tests)));
        }

        /// <summary>
        /// Exactly these ten assemblies, and nothing else, are expected in the Plugins folder.
        /// </summary>
        static readonly string[] TenPlugins = { "AirspeedPlotPlugin", "BatteryWidgetPlugin", "GeotaggingPlugin", "PhotoCameraPlugin",
            "RadioLinkCoveragePlugin", "SimulatorSettingsPlugin", "SORAPlugin", "TrimPlugin", "VibrationPlotPlugin", "VideoPlugin" };

        // The program's plugins folder is the README's build's; the program itself and the libraries both builds share
        // stay the tests' own, as Mono shares an assembly loaded by name between domains.
        static readonly Lazy<string> started = new Lazy<string>(() => OwnDomain.Run((StartProbe probe) =>
            probe.Run(Path.Combine(Path.GetTempPath(), "torsaFen-tests", Guid.NewGuid().ToString("N")), ProgramFolder())));

        [Fact]
        public void StartedTheReadmeWayTheLicenceFormIsShownAndTheMainWindowIsDisabled()
        {
            // StartsWith, because the plugin list follows these two states.
            Assert.StartsWith("licence form shown True, main window enabled False", started.Value);
        }

        [Fact]
        public void TheBuildPutsTheTenPluginsAloneIntoPluginsWhereTheyLoadButOneSwitchedOff()
        {
            string[] dlls = Directory.GetFiles(Path.Combine(ProgramFolder(), "Plugins"), "*.dll").Select(Path.GetFileNameWithoutExtension).ToArray();
            // Both sides are sorted, so the order of the directory listing does not matter.
            // Equality means all ten files are there and no other DLL is.
            Assert.Equal(TenPlugins.OrderBy(name => name), dlls.OrderBy(name => name));

            // Everything after ", plugins " is the list of loaded assembly names.
            string loaded = started.Value.Substring(started.Value.IndexOf(", plugins ") + ", plugins ".Length);
            // Nine names are expected, the ten minus the one switched off.
            Assert.Equal(TenPlugins.Where(name => name != SwitchedOffPlugin).OrderBy(name => name), loaded.Split(' ').OrderBy(name => name));
        }
    }
}
