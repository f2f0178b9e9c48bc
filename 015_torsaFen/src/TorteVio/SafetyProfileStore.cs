using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;

namespace torsaFen.TorteVio
{
    /// <summary>
    /// A battery type, holding the battery settings shared by its batteries.
    /// </summary>
    public class BatteryType
    {
        public string Name { get; set; }

        public string Chemistry { get; set; }

        public string Producer { get; set; }

        /// <summary>Setting id → value.</summary>
        public Dictionary<string, double> Values { get; set; } = new Dictionary<string, double>();
    }

    /// <summary>A battery: one physical pack, reused across sorties. The profile's
    /// battery settings come from its battery type.</summary>
    public class Battery
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// batteries.json: the batteries and their types.
    /// </summary>
    public class BatteryFile
    {
        public string Comment { get; set; }

        public List<BatteryType> Types { get; set; } = new List<BatteryType>();

        public List<Battery> Batteries { get; set; } = new List<Battery>();

        public BatteryType TypeOf(Battery battery)
        {
            // Matched by exact, case-sensitive type name; an unknown type gives null, as does no
            // battery.
            return battery == null ? null : Types.FirstOrDefault(t => t.Name == battery.Type);
        }
    }

    /// <summary>
    /// Safety profiles on disk. batteries.json holds batteries and battery types;
    /// the selected battery and the profile in use are program settings.
    /// </summary>
    public static class SafetyProfileStore
    {
        public static string Folder
        {
            get { return SafetyFiles.ProfilesFolder; }
        }

        private const string BatteryFileName = "batteries.json";

        private const string ActiveProfileKey = "SafetyProfile";
        private const string SelectedBatteryKey = "SafetyBattery";

        public static void EnsureFolder()
        {
            SafetyFiles.EnsureUserFiles();
        }

        /// <summary>All profile names, without batteries.json and subfolders.</summary>
        public static List<string> ProfileNames()
        {
            EnsureFolder();
            // Only the top folder is listed, and the result is sorted so "the first profile" is
            // stable.
            return Directory.GetFiles(Folder, "*.json")
                .Where(f => !Path.GetFileName(f).Equals(BatteryFileName, StringComparison.OrdinalIgnoreCase))
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .OrderBy(n => n)
                .ToList();
        }

        public static SafetyProfile LoadProfile(string name)
        {
            string file = Path.Combine(Folder, name + ".json");
            if (!File.Exists(file))
                return null;
            SafetyProfile profile = JsonFile.Read<SafetyProfile>(file);
            if (profile != null)
                profile.Name = name;
            return profile;
        }

        public static void SaveProfile(SafetyProfile profile)
        {
            EnsureFolder();
            // Every save stamps local time, so LastChange changes even when no value did.
            profile.LastChange = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            JsonFile.Write(profile, Path.Combine(Folder, profile.Name + ".json"));
        }

        public static BatteryFile LoadBatteries()
        {
            EnsureFolder();
            string file = Path.Combine(Folder, BatteryFileName);
            if (!File.Exists(file))
                return new BatteryFile();
            // A missing or empty file gives an empty BatteryFile, so callers never get null.
            return JsonFile.Read<BatteryFile>(file) ?? new BatteryFile();
        }

        public static void SaveBatteries(BatteryFile batteries)
        {
            EnsureFolder();
            JsonFile.Write(batteries, Path.Combine(Folder, BatteryFileName));
        }

        public static string ActiveProfileName
        {
            get { return Settings.Instance.ContainsKey(ActiveProfileKey) ? Settings.Instance[ActiveProfileKey] : null; }
            set { Settings.Instance[ActiveProfileKey] = value; }
        }

        /// <summary>The battery in use on this UAV, kept on this PC across sessions.</summary>
        public static string SelectedBatteryName
        {
            get
            {
                string value = Settings.Instance.ContainsKey(SelectedBatteryKey)
                    ? Settings.Instance[SelectedBatteryKey] : null;
                // Null is stored as "", and "" reads back as null, so "no battery" survives across
                // sessions.
                return string.IsNullOrEmpty(value) ? null : value;
            }
            set { Settings.Instance[SelectedBatteryKey] = value ?? ""; }
        }

        /// <summary>
        /// The profile for an airframe type: the active profile when it applies,
        /// otherwise the first profile listing the airframe, otherwise the
        /// active profile regardless, otherwise the first profile.
        /// </summary>
        public static SafetyProfile ProfileForAirframe(int? airframe)
        {
            List<string> names = ProfileNames();
            string active = ActiveProfileName;
            // An active name with no file behind it is treated as no active profile.
            SafetyProfile activeProfile = active != null && names.Contains(active) ? LoadProfile(active) : null;

            if (airframe != null)
            {
                if (ListsAirframe(activeProfile, airframe.Value))
                    return activeProfile;
                foreach (string name in names)
                {
                    // Profiles load one at a time in name order, and the first one listing the
                    // airframe wins.
                    SafetyProfile profile = LoadProfile(name);
                    if (ListsAirframe(profile, airframe.Value))
                        return profile;
                }
            }

            if (activeProfile != null)
                return activeProfile;
            return names.Count > 0 ? LoadProfile(names[0]) : null;
        }

        private static bool ListsAirframe(SafetyProfile profile, int airframe)
        {
            return profile != null && profile.Airframes != null && profile.Airframes.Contains(airframe);
        }
    }
}
