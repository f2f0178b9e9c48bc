using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// What a PX4 parameter is, and what values it may take, read from
    /// parameters_168163075.json.
    ///
    /// The file the vehicle's firmware provided is used when it is ready,
    /// otherwise a bundled copy in a Metadata folder.
    ///
    /// Loaded the first time it is asked for, and re-read only when the file
    /// in use has changed.
    /// </summary>
    public static class ParameterDescriptions
    {
        /// <summary>
        /// The bundled copy must be a file with exactly this name inside a Metadata folder.
        /// </summary>
        public const string FileName = "parameters_168163075.json";

        private static readonly object sync = new object();
        /// <summary>
        /// Keyed by name with ordinal, case-sensitive comparison. Null until the first call to All.
        /// </summary>
        private static Dictionary<string, Description> byName;
        /// <summary>
        /// The path byName was read from. If FilePath returns a different path, the cache is
        /// reloaded.
        /// </summary>
        private static string loadedPath;

        /// <summary>What this parameter is. Null if PX4 does not describe it.
        /// An empty LongText means the JSON had no longDesc for it.</summary>
        public static Description Find(string name)
        {
            Description description;
            // Returns null for names the file does not contain. A null name makes the dictionary
            // lookup throw.
            return All().TryGetValue(name, out description) ? description : null;
        }

        public static List<Description> InGroup(string group)
        {
            // Sorted ordinally by name so the list order is stable, whatever order the JSON used.
            // Passing a null group matches parameters whose group field is missing.
            return All().Values.Where(d => d.Group == @group).OrderBy(d => d.Name, StringComparer.Ordinal).ToList();
        }

        public static Dictionary<string, Description> All()
        {
            // The path check and the reload happen under one lock, so concurrent callers never see
            // byName and loadedPath out of step. The same dictionary instance is returned to every
            // caller.
            lock (sync)
            {
                // Can throw FileNotFoundException. The exception leaves the lock and keeps the
                // previous cache.
                var path = FilePath();
                if (byName == null || path != loadedPath)
                {
                    byName = load(path);
                    loadedPath = path;
                }
                return byName;
            }
        }

        /// <summary>
        /// The firmware's own file, once it is ready and present, otherwise the
        /// bundled one. Throws FileNotFoundException if neither is there.
        /// </summary>
        public static string FilePath()
        {
            var fromTheFirmware = VehicleMetadata.ParameterDescriptionsFile;
            // A Ready status alone is not enough. The file must also exist on disk, or the bundled
            // copy is used instead.
            if (fromTheFirmware.Status == VehicleMetadataFile.State.Ready && File.Exists(fromTheFirmware.LocalPath))
            {
                return fromTheFirmware.LocalPath;
            }
            return BundledFilePath();
        }

        /// <summary>
        /// Where the descriptions come from, for the setup screen's hint line:
        /// the firmware's file or the bundled one.
        /// </summary>
        public static string SourceText
        {
            get
            {
                var fromTheFirmware = VehicleMetadata.ParameterDescriptionsFile;
                // This checks only the status, not File.Exists. It can therefore name the
                // firmware's file while FilePath has fallen back to the bundled one.
                return fromTheFirmware.Status == VehicleMetadataFile.State.Ready
                    ? "of the UAV's firmware (" + fromTheFirmware.FileName + ")"
                    : "bundled with torsaFen (" + FileName + "), not read from the UAV's firmware";
            }
        }

        /// <summary>
        /// Metadata\parameters_168163075.json, looked for in the user's plugins
        /// directory, the current directory and the program's directory, in that order.
        /// </summary>
        public static string BundledFilePath()
        {
            var candidates = new[]
            {
                Path.Combine(Settings.GetUserPluginsDirectory(), "Metadata", FileName),
                Path.Combine(Environment.CurrentDirectory, "Metadata", FileName),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metadata", FileName)
            };
            foreach (var candidate in candidates)
            {
                if (File.Exists(candidate)) return candidate;
            }
            // The path reported in the exception is the first candidate, the plugins directory.
            throw new FileNotFoundException("PX4 parameter descriptions " + FileName + " not found", candidates[0]);
        }

        private static Dictionary<string, Description> load(string path)
        {
            var result = new Dictionary<string, Description>(StringComparer.Ordinal);
            // The whole file is parsed in one go. If the top-level "parameters" array is missing,
            // the foreach throws on null.
            var file = JObject.Parse(File.ReadAllText(path));
            foreach (JToken p in (JArray)file["parameters"])
            {
                var description = new Description
                {
                    Name = (string)p["name"],
                    Group = (string)p["group"],
                    ShortText = (string)p["shortDesc"] ?? "",
                    LongText = (string)p["longDesc"] ?? "",
                    Type = (string)p["type"],
                    Units = (string)p["units"] ?? "",
                    Min = (double?)p["min"],
                    Max = (double?)p["max"],
                    RebootRequired = (bool?)p["rebootRequired"] == true,
                    Volatile = (bool?)p["volatile"] == true
                };
                if (p["values"] is JArray values)
                {
                    foreach (JToken value in values)
                    {
                        // Each option must have a numeric "value". A missing one makes the double
                        // cast throw and aborts the load.
                        description.Values.Add(new KeyValuePair<double, string>((double)value["value"], (string)value["description"]));
                    }
                }
                // Entries with no name are dropped. If a name appears twice, the later entry wins.
                if (!string.IsNullOrEmpty(description.Name)) result[description.Name] = description;
            }
            return result;
        }

        public class Description
        {
            public string Name;
            /// <summary>PX4's own group.</summary>
            public string Group;
            public string ShortText;
            public string LongText;
            /// <summary>INT32, FLOAT, ... exactly as PX4 spells them.</summary>
            public string Type;
            public string Units;
            public double? Min;
            public double? Max;
            /// <summary>The raw value of each option and its description.</summary>
            public List<KeyValuePair<double, string>> Values = new List<KeyValuePair<double, string>>();
            /// <summary>The firmware has to be rebooted before this takes effect.</summary>
            public bool RebootRequired;
            /// <summary>
            /// Taken from the JSON's "volatile" flag. False when absent.
            /// </summary>
            public bool Volatile;
        }
    }
}
