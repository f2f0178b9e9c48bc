using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Translate;

namespace torsaFen.TorteVio
{
    /// <summary>
    /// One safety-relevant setting, as listed in the settings file.
    /// Values are shown to the user in engineering units (Scale converts).
    /// </summary>
    public class SafetySetting
    {
        /// <summary>Unique key inside a profile.</summary>
        public string Id { get; set; }

        /// <summary>Section id, see SafetySettingsFile.Sections.</summary>
        public string Section { get; set; }

        public string Label { get; set; }

        public string Help { get; set; }

        /// <summary>PX4 parameter name, without the prefix (CP_DIST).</summary>
        public string Param { get; set; }

        /// <summary>enum, bitmask, number, text, action.</summary>
        public string Kind { get; set; }

        /// <summary>
        /// Where the value lives:
        /// - "profile": one value per profile.
        /// - "battery": the selected battery type's value.
        /// - "gcs": a ground station setting.
        /// </summary>
        public string Source { get; set; }

        /// <summary>enum: "0" → "Disabled".</summary>
        public Dictionary<string, string> Options { get; set; }

        /// <summary>bitmask: bit number as text → label, e.g. "0" → "Manual control".</summary>
        public Dictionary<string, string> Bits { get; set; }

        public string Unit { get; set; }

        /// <summary>Engineering = UAV value × Scale.</summary>
        public double? Scale { get; set; }

        public double? Min { get; set; }

        public double? Max { get; set; }

        /// <summary>Decimal places in the UI.</summary>
        public int? Decimals { get; set; }

        /// <summary>A setting for experts.</summary>
        public bool Expert { get; set; }

        /// <summary>PX4 takes the value only after a reboot.</summary>
        public bool Reboot { get; set; }

        /// <summary>PX4 fail state this parameter is the trigger for, if any.</summary>
        public string FailState { get; set; }

        public bool IsEnum { get { return Kind == "enum"; } }
        public bool IsBitmask { get { return Kind == "bitmask"; } }
        public bool IsNumber { get { return Kind == "number"; } }

        /// <summary>Whether the value comes from the battery type, not the profile.</summary>
        public bool IsBatterySetting { get { return Source == "battery"; } }

        public bool IsGcsSetting { get { return Source == "gcs"; } }

        /// <summary>Whether the value is saved in the profile.</summary>
        public bool IsProfileSetting { get { return !IsBatterySetting && !IsGcsSetting; } }

        /// <summary>The settings dialog shows the section title before the label.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string SectionTitle { get; set; }

        public string FullLabel
        {
            get { return string.IsNullOrEmpty(SectionTitle) ? Label : SectionTitle + " › " + Label; }
        }

        public double DisplayScale
        {
            get { return Scale ?? 1.0; }
        }

        public int DisplayDecimals
        {
            get { return Decimals ?? 1; }
        }

        /// <summary>The value as the user sees it, e.g. "Disabled", "8.0 m/s²", "6.0 min".</summary>
        public string FormatValue(double value)
        {
            if (IsEnum)
            {
                string label;
                return Options != null && Options.TryGetValue(ValueKey(value), out label)
                    ? label
                    : "unknown (" + ValueKey(value) + ")";
            }
            if (IsBitmask)
            {
                // Bitmask values are rounded to whole numbers first; a key that is not an integer
                // makes int.Parse throw.
                long bits = (long)System.Math.Round(value);
                List<string> found = new List<string>();
                if (Bits != null)
                    foreach (var bit in Bits)
                    {
                        int number = int.Parse(bit.Key, CultureInfo.InvariantCulture);
                        if ((bits & (1L << number)) != 0)
                            found.Add(bit.Value);
                    }
                // Bits set on the UAV but missing from the label list are shown as a number, e.g.
                // value 5 with only bit 0 known gives "unknown bits (4)".
                long known = Bits == null ? 0 : Bits.Keys.Select(k => 1L << int.Parse(k, CultureInfo.InvariantCulture)).Aggregate(0L, (a, b) => a | b);
                if ((bits & ~known) != 0)
                    found.Add($"unknown bits ({bits & ~known})");
                return found.Count == 0 ? "none" : string.Join(", ", found);
            }

            // Scale applies only to plain values; e.g. 0.1 with Scale 60 and one decimal shows
            // "6.0 min".
            string text = (value * DisplayScale).ToString("F" + DisplayDecimals, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(Unit) ? text : text + " " + Unit;
        }

        public static string ValueKey(double value)
        {
            return ((long)System.Math.Round(value)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether two values mean the same. Numbers are compared with
        /// a tolerance: a PX4 float and a profile value typed as text rarely match
        /// bit by bit, yet they mean the same setting.
        /// </summary>
        public bool SameValue(double a, double b)
        {
            // Enums, bitmasks and other kinds match when both round to the same whole number.
            if (!IsNumber)
                return System.Math.Round(a) == System.Math.Round(b);
            // Relative tolerance of 1e-5 with a floor of 1e-6; e.g. for 8.0 values within 0.00008
            // are equal.
            double tolerance = System.Math.Max(1e-6, System.Math.Abs(a) * 1e-5);
            return System.Math.Abs(a - b) <= tolerance;
        }
    }

    /// <summary>A group of settings in the settings dialog.</summary>
    public class SafetySection
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool Expert { get; set; }
    }

    /// <summary>
    /// PX4 failsafe states: what the UAV does, and the section of settings
    /// belonging to each one.
    /// </summary>
    public class SafetyFailState
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Action { get; set; }

        /// <summary>PX4's own name, like "Criticallevelaction".</summary>
        public string BuiltIn { get; set; }

        /// <summary>Section id of the accompanying settings, if any.</summary>
        public string Section { get; set; }
    }

    /// <summary>
    /// safety_settings.json: per setting the description, the help text, the
    /// unit, and how the value is shown. Reading from the UAV, writing and the
    /// profiles themselves are separate parts of the safety check.
    /// </summary>
    public class SafetySettingsFile
    {
        public string Comment { get; set; }

        public string Version { get; set; }

        private static SafetySettingsFile loaded;

        public static SafetySettingsFile Load()
        {
            // Read once per program run; later file changes need a restart.
            if (loaded != null)
                return loaded;

            SafetyFiles.EnsureUserFiles();
            try
            {
                loaded = JsonFile.Read<SafetySettingsFile>(SafetyFiles.SettingsFile);
            }
            catch (System.Exception ex)
            {
                MessageColorManager.AddMessage(
                    "Emergency actions: " + SafetyFiles.SettingsFile + " cannot be read (" + ex.Message + "); using the default.",
                    "GCS", "Warning", "DockMessages", false);
                // A second failure here is not caught and reaches the caller.
                loaded = JsonFile.Read<SafetySettingsFile>(Path.Combine(SafetyFiles.ProgramFolder, SafetyFiles.SettingsFileName));
            }
            // Section titles are joined in after reading, since SectionTitle is not stored in the
            // file.
            foreach (SafetySetting setting in loaded.Settings)
                setting.SectionTitle = loaded.Sections.FirstOrDefault(s => s.Id == setting.Section)?.Title;
            return loaded;
        }

        public List<SafetySection> Sections { get; set; } = new List<SafetySection>();

        public List<SafetySetting> Settings { get; set; } = new List<SafetySetting>();

        /// <summary>PX4 failsafe states and the parameter triggering each one.</summary>
        public List<SafetyFailState> FailStates { get; set; } = new List<SafetyFailState>();

        public SafetySetting Find(string id)
        {
            return Settings.FirstOrDefault(s => s.Id == id);
        }

        public IEnumerable<SafetySetting> InSection(string sectionId)
        {
            return Settings.Where(s => s.Section == sectionId);
        }

        /// <summary>The UAV settings, in the order of the file (GCS settings and settings without a parameter excluded).</summary>
        public IEnumerable<SafetySetting> UavSettings
        {
            get { return Settings.Where(s => !s.IsGcsSetting && !string.IsNullOrEmpty(s.Param)); }
        }
    }
}
