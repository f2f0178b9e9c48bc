/*
 * Registers a geotagging tool under the host's Tools menu; Run opens a new GeotaggingUI as a
 * document, while RunOnStart leaves the tool-window property empty.
 */
namespace GeotaggingPlugin
{
    public class Geotagging : FenvaRa.IPlugin
    {
        public DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        public bool isWidget { get { return false; } }
        public string Name { get { return "Geo tagging tool"; } }
        public string InsertAfter { get { return ""; } }
        public string MenuPath { get { return "Tools/Geo tagging tool"; } }
        public string gcsVersion { get { return "1.8.11.0"; } }
        public bool isLicenseValidated { get; set; }

        public void RunOnStart()
        {
            pluginUI = null;
        }

        public void Run()
        {
            // Each call builds a fresh GeotaggingUI and passes it with the fixed key
            // PluginGeotaggingTool.
            torsaFen.MainView.GetInstance().CreateActivateDocument(new GeotaggingUI(), "PluginGeotaggingTool");
        }

        public void RunOnClose()
        {
        }
    }

}
