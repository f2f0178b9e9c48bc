using System.Collections.Generic;

namespace torsaFen.TorteVio
{
    /// <summary>
    /// A safety profile: the expected PX4 safety parameters for a group of
    /// airframe types, stored as a .json file in the profiles folder.
    /// </summary>
    public class SafetyProfile
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        /// <summary>SYS_AUTOSTART values this profile applies to.</summary>
        public List<int> Airframes { get; set; } = new List<int>();

        /// <summary>
        /// Kept as text from the file; the check does not read it.
        /// </summary>
        public string MadeForPx4 { get; set; }

        public string LastChange { get; set; }

        /// <summary>Setting id → profile value, in the UAV's units.</summary>
        public Dictionary<string, double> Values { get; set; } = new Dictionary<string, double>();

        /// <summary>Setting ids the profile does not cover for this UAV.</summary>
        public List<string> Excluded { get; set; } = new List<string>();
    }
}
