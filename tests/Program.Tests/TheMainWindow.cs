using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using torsaFen;
using Utilities;

namespace Program.Tests
{
    /// <summary>
    /// The program's main window, built once for the whole test run behind the licence check (as a
    /// test may), after the shipped settings are read as Program.Main reads them.
    /// </summary>
    static class TheMainWindow
    {
        public static MainView Get()
        {
            if (MainView.GetInstance() == null)
            {
                Settings.Instance.Load();
                KeepServersOnThisMachine();
                new MainView(false, true, new string[0]).Show();
            }
            return MainView.GetInstance();
        }

        /// <summary>The addresses the code names point at this machine, where nothing answers: no test reaches outside.</summary>
        public static void KeepServersOnThisMachine()
        {
            Settings.Instance["NetworkCheckHosts"] = "127.0.0.1;127.0.0.1;127.0.0.1";
            foreach (string server in new[] { "UpdateServer", "WeatherServer", "PackageServer" })
                Settings.Instance[server] = "http://127.0.0.1:9";
        }
    }

    /// <summary>The program in a domain of its own, based in the tests' folder, so its statics start afresh.</summary>
    static class OwnDomain
    {
        /// <summary>Makes a T in a new domain, calls it and unloads the domain.</summary>
        public static TResult Run<T, TResult>(Func<T, TResult> call) where T : MarshalByRefObject
        {
            string folder = Path.GetDirectoryName(typeof(MainView).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain(typeof(T).Name, null, new AppDomainSetup { ApplicationBase = folder });
            try
            {
                return call((T)domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Called in that domain: starts the program (Program.Main) with the arguments and looks every 200 ms until look
        /// sees something (not null) or the ticks run out; then the program ends and what was seen is returned.
        /// </summary>
        public static string StartProgram(string[] arguments, int ticks, Func<string> look)
        {
            string seen = null;
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                int tick = 0;
                timer.Tick += (s, e) =>
                {
                    seen = look();
                    if (seen != null || ++tick > ticks)
                    {
                        timer.Stop();
                        Application.Exit();
                    }
                };
                timer.Start();
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(MainView).Assembly.Location, arguments);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join(ticks * 200 + 30000);
            return seen ?? "nothing within " + ticks / 5 + " s";
        }
    }
}
