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
                new MainView(false, true, new string[0]).Show();
            }
            return MainView.GetInstance();
        }
    }
}
