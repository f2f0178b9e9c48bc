/*
 * Holds the file name and version string of one plugin.
 */
namespace FenvaRa
{
    public struct PluginInfo
    {
        public string PluginFileName { get; set; }
        public string PluginVersion { get; set; }
    }
}
