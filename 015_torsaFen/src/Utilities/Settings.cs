using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Utilities
{
    /// <summary>
    /// The program's own settings: string values by key, kept in torsafen_config.xml in the user
    /// data folder. A key that was never set reads null.
    /// </summary>
    public class Settings
    {
        public const string FileName = "torsafen_config.xml";

        public static Settings Instance { get; } = new Settings();

        /// <summary>Whether a vehicle link is up; speech is only given while it is.</summary>
        public static bool IsConnected { get; set; }

        /// <summary>The C3 build hides the geofence and limits parts of the user interface.</summary>
        public static bool ForC3 => bool.TryParse(Instance["ForC3"], out bool forC3) && forC3;

        readonly Dictionary<string, string> config = new Dictionary<string, string>();

        public string this[string key]
        {
            get { lock (config) return config.TryGetValue(key, out string value) ? value : null; }
            set { lock (config) config[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            lock (config) return config.ContainsKey(key);
        }

        public int GetInt32(string key, int defaultValue = 0)
        {
            return int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public double GetDouble(string key, double defaultValue = 0)
        {
            return double.TryParse(this[key], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return (float)GetDouble(key, defaultValue);
        }

        /// <summary>
        /// Reads the defaults shipped beside the program, then the user's own file over them.
        /// </summary>
        public void Load()
        {
            foreach (var file in new[] { Path.Combine(GetRunningDirectory(), FileName), Path.Combine(GetUserDataDirectory(), FileName) })
            {
                if (!File.Exists(file))
                    continue;
                foreach (var setting in XDocument.Load(file).Root.Elements("setting"))
                    this[(string)setting.Attribute("key")] = (string)setting.Attribute("value");
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(GetUserDataDirectory());
            XElement root;
            lock (config)
                root = new XElement("settings", config.Where(pair => pair.Value != null).OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(pair => new XElement("setting", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value))));
            new XDocument(root).Save(Path.Combine(GetUserDataDirectory(), FileName));
        }

        public static string GetUserDataDirectory()
        {
            return torsaFen.Dir.UserData;
        }

        /// <summary>The program's own folder: plugins and shipped files are found beside the exe.</summary>
        public static string GetUserPluginsDirectory()
        {
            return torsaFen.Dir.Plugins;
        }

        public static string GetRunningDirectory()
        {
            return torsaFen.Dir.Exe;
        }

        public static string GetMapCacheDirectory()
        {
            return Path.Combine(GetUserDataDirectory(), "gmapcache");
        }
    }
}
