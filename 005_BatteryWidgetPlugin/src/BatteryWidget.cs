/*
 * Plugin entry point for the host: Run creates the battery dock and gives it the key the docking
 * layout uses to save and restore it, while the other members return fixed menu and identity
 * values and the start and close hooks do nothing.
 */
using DarkUI.Docking;
using FenvaRa;

namespace BatteryWidgetPlugin
{
    public class BatteryWidget : IPlugin
    {
        public DarkToolWindow pluginUI { get; set; }

        public string Name
        {
            get { return "Battery Widget"; }
        }

        public string InsertAfter
        {
            get { return ""; }
        }

        public string MenuPath
        {
            get { return "View/Battery Widget"; }
        }

        public string gcsVersion
        {
            get { return "1.8.11.0"; }
        }

        public bool isWidget { get { return true; } }

        public bool isLicenseValidated { get; set; }

        public void Run()
        {
            pluginUI = new BatteryWidgetDock();
            pluginUI.SerializationKey = "BatteryWidgetPlugin";
        }

        public void RunOnClose()
        {
        }

        public void RunOnStart()
        {
        }
    }
}
