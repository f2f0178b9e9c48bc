using DarkUI.Docking;
using DarkUI.Win32;
using DarkUI.Forms;
using torsaFen;
using FenvaRa;

namespace TrimPlugin
{
    public class TrimPlugin : IPlugin
    {
        // This is the primary form or user control of the plugin
        public DarkToolWindow pluginUI { get; set; }

        // This property informs the GCS whether the plugin desires to be display as a widget
        public bool isWidget
        {
            get { return false; }
        }

        // This is the name that will be reflected on all drop down plugin menus
        public string Name
        {
            get { return "Trim ailerons setup"; }
        }

        // This determines where your drop down plugin menu item will be placed
        public string InsertAfter
        {
            // Empty string, so the entry takes no position after another item.
            get { return ""; }
        }

        /// <summary>
        /// Menu location of the entry; the part after the last slash matches Name.
        /// </summary>
        public string MenuPath
        {
            get { return "Settings/Trim ailerons setup"; }
        }

        // This property defines the version of the GCS that this plugin is targeting
        public string gcsVersion { get { return "1.5.0.x"; } }

        public bool isLicenseValidated { get; set; }

        // This function runs when your menu item is clicked
        public void Run()
        {
            // The trim window needs a live link, so it is only opened while a connection object
            // exists.
            if (MainView.MavConnection != null)
            {
                // A new TrimConfig is constructed on every click; "TrimConfigUI" is the key passed
                // along with it to the document host.
                MainView.GetInstance().CreateActivateDocument(new TrimConfig(), "TrimConfigUI");
            }
            else
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error", DarkDialogButton.Ok);
            }
        }

        // This function runs when your plugin is closed
        public void RunOnClose()
        {
        }

        // This function runs when your plugin is first initialized
        public void RunOnStart()
        {
        }
    }

}
