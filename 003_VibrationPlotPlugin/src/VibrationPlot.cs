/*
 * Exposes the vibration plot to the host through IPlugin. Run builds the VibrationPlotDock window
 * and gives it a layout key, while the start and close hooks do nothing.
 */
using DarkUI.Docking;
using FenvaRa;
using System.Windows.Forms;

namespace VibrationPlotPlugin
{
    /// <summary>
    /// In charge of the plugin initialisation
    /// </summary>
    public class VibrationPlot : IPlugin
    {
        public DarkToolWindow pluginUI { get; set; }

        /// <summary>
        /// Plugin name
        /// </summary>
        public string Name => "Vibration Plot";

        public string InsertAfter => "";

        public string MenuPath => "View/Vibration plot";

        public string gcsVersion => "1.5.0.x";

        public bool isWidget => true;

        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// Initializations
        /// </summary>
        public void Run()
        {
            // Within this class pluginUI is only assigned here, so it stays null until Run has
            // been called.
            pluginUI = new VibrationPlotDock();

            // A fixed key gives the docked window a stable identity when the dock layout is saved
            // and restored.
            pluginUI.SerializationKey = "VibrationPlotPlugin";
        }

        public void RunOnClose()
        {
        }

        public void RunOnStart()
        {
        }
    }
}
