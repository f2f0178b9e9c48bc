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
}
