using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.SeldaTra;
using DLogger;
using Utilities;

namespace torsaFen
{
    static class Program
    {
        static readonly LogManager log = LogManager.GetLogger();
        static readonly System.Collections.Generic.HashSet<string> uiErrorsShown
            = new System.Collections.Generic.HashSet<string>();

        static Mutex singleInstance;
        const int SW_RESTORE = 9;

        /// <summary>True under Mono, where documents and folders go to the desktop's opener (xdg-open) and a restart goes through the runtime.</summary>
        internal static bool OnMono => Type.GetType("Mono.Runtime") != null;

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        const int LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;
        const int LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetDefaultDllDirectories(int flags);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr AddDllDirectory(string path);

        [STAThread]
        static void Main(string[] args)
        {
            // A second copy brings the running one forward and goes away; torsafen_config.xml and
            // its log folder cannot be written by two processes at the same time.
            if (!IsFirstInstance())
            {
                BringRunningInstanceToFront();
                return;
            }

            // Exceptions on the UI thread go to OnUiThreadException instead of ending the program.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += OnUiThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnBackgroundThreadException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            // Logging starts before the arguments are read, so "--help" is logged and its end is
            // recorded.
            StartLogs();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool startModuleManager = false;
            foreach (string a in args)
            {
                switch (a)
                {
                    case "--module_manager":
                        startModuleManager = true;
                        break;

                    case "--help":
                        OutputHelp();
                        EndLogs("--help");
                        return;
                }
            }

            // Plugin assemblies are resolved from the user plugins folder before the splash screen
            // loads anything.
            AppDomain.CurrentDomain.AssemblyResolve += ResolvePluginAssemblies;
            Application.Run(new SplashScreenEx(startModuleManager, args));
            EndLogs("normal");
            // Released only after the window loop ends, so a second start made while it runs just
            // brings this one forward.
            ReleaseSingleInstance();
        }

        /// <summary>True for the instance that should carry on.</summary>
        static bool IsFirstInstance()
        {
            // "Local\" limits the mutex to the current login session, so other users on the same
            // machine can run their own copy.
            singleInstance = new Mutex(false, @"Local\torsaFen_single_instance");
            try
            {
                // A zero timeout returns at once: true when this process now owns the mutex.
                return singleInstance.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // The previous instance crashed without letting go, so we have it now.
                return true;
            }
        }

        /// <summary>Call this before starting a second torsaFen instead of letting it write to the log and config of the one that is already running.</summary>
        public static void ReleaseSingleInstance()
        {
            // ReleaseMutex throws if this thread does not own the mutex, which is ignored.
            try { singleInstance?.ReleaseMutex(); } catch { }
        }

        static void BringRunningInstanceToFront()
        {
            // The running one may still be showing the splash screen, which has no title and no taskbar button.
            var running = Process.GetCurrentProcess();
            foreach (var other in Process.GetProcessesByName(running.ProcessName))
            {
                // Processes still without a main window handle are skipped; only the first one
                // with a window is brought forward.
                if (other.Id == running.Id || other.MainWindowHandle == IntPtr.Zero)
                    continue;
                if (IsIconic(other.MainWindowHandle))
                    ShowWindow(other.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(other.MainWindowHandle);
                return;
            }
        }

        static void StartLogs()
        {
            string settingsError = null;
            // A settings read failure is kept and logged once the log is running instead of
            // stopping the start.
            try { Settings.Instance.Load(); }
            catch (Exception ex) { settingsError = ex.ToString(); }

            LogFolders.SetDefaultSettings();
            string moved = null, removedLogs = null;
            try
            {
                moved = LogFolders.MoveOldLogs(Settings.GetUserDataDirectory());
                removedLogs = LogFolders.DeleteOldLogs();
            }
            catch (Exception ex) { removedLogs = "Log cleanup failed: " + ex.Message; }

            log.Start(LogFolders.Debug);

            var build = "Release";
            log.Info("torsaFen start: version " + Application.ProductVersion +
                     ", " + build + " build" +
                     ", Windows user " + Environment.UserName +
                     ", log folder " + LogFolders.Root);
            if (moved != null)
                log.Info(moved);
            // Cleanup that fails is written to the log as a message in place of the list of
            // removed logs.
            log.Info(removedLogs);
            if (settingsError != null)
                log.Error("torsafen_config.xml could not be read: " + settingsError);
        }

        static void EndLogs(string how)
        {
            log.Info("torsaFen end (" + how + ")");
            LogFileWriter.CloseAll();
        }

        /// <summary>Exception on the UI thread that nothing caught: log it and keep the window open.</summary>
        static void OnUiThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            log.Error("Exception on the UI thread nobody caught; torsaFen goes on", e.Exception);
            try
            {
                // Telemetry arrives many times a second and would raise the same message every time.
                var key = e.Exception.GetType().Name + ": " + e.Exception.Message;
                // Each distinct type and message pair is shown only once per run; later repeats
                // are only logged.
                if (uiErrorsShown.Add(key))
                    DarkMessageBox.ShowError(
                        "torsaFen error, written to the debug log; torsaFen goes on.\n\n" + key,
                        "torsaFen error");
            }
            catch { }
        }

        /// <summary>Exception on a thread that is not running the window loop: Windows will end the application whatever this handler does.</summary>
        static void OnBackgroundThreadException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Crash("torsaFen crashed: exception on thread \"" + System.Threading.Thread.CurrentThread.Name + "\" nobody caught", e.ExceptionObject as Exception);
        }

        /// <summary>A task whose exception nobody awaited: UnhandledException is not called for these past .NET 4.0, so losing the controller link would leave no trace.</summary>
        static void OnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            log.Warning("Task exception nobody looked at",
                        e.Exception?.GetBaseException());
            // Marking it observed keeps the exception from ending the process on finalization.
            e.SetObserved();
        }

        static void InitializeNativeDllSearch()
        {
            string d = Settings.GetUserPluginsDirectory();
            if (!System.IO.Directory.Exists(d))
                return;
            // Turning on the restricted search is required before AddDllDirectory changes where
            // native DLLs are found.
            if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS | LOAD_LIBRARY_SEARCH_APPLICATION_DIR))
                return;
            bool added = AddDllDirectory(d) != IntPtr.Zero;
        }

        /// <summary>
        /// The plugins folder is tried first, then its "Plugins" subfolder; null lets normal
        /// loading fail as usual.
        /// </summary>
        static Assembly ResolvePluginAssemblies(object sender, ResolveEventArgs args)
        {
            var dir = Settings.GetUserPluginsDirectory();
            var sub = System.IO.Path.Combine(dir, "Plugins");
            var name = new AssemblyName(args.Name).Name + ".dll";
            var path = System.IO.Path.Combine(dir, name);
            if (System.IO.File.Exists(path))
                return Assembly.LoadFrom(path);
            path = System.IO.Path.Combine(sub, name);
            if (System.IO.File.Exists(path))
                return Assembly.LoadFrom(path);
            return null;
        }

        static void OutputHelp()
        {
            Console.WriteLine("Drone Intelligence App");
            Console.WriteLine("Useful flags:");
            Console.WriteLine("  --module_manager");
            Console.WriteLine("  --ignore_license_iam_god");
        }
    }
}
