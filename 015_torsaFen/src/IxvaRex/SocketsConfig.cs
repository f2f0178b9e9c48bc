/*
 * Maps the JSON sockets configuration onto plain fields through Newtonsoft.Json attributes, each
 * field bound to its snake_case key. VehicleSocketsConfig deserializes the metadata text into this
 * type and keeps the result only when Format equals KnownFormat; otherwise it reports a problem
 * text instead. The lists and the rule set start non-null, so a key missing from the text leaves
 * an empty collection rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace torsaFen.IxvaRex {
    /// <summary>
    /// The sockets configuration read from the vehicle metadata: the sockets, their profiles, the rules between
    /// profiles and the variant parameter sets.
    /// </summary>
    public class SocketsConfig
    {
        /// <summary>
        /// The only format VehicleSocketsConfig accepts; a text without a "format" key keeps Format
        /// at 0 and is rejected.
        /// </summary>
        public const int KnownFormat = 1;

        [JsonProperty("format")] public int Format = 0;
        [JsonProperty("sockets")] public List<Socket> Sockets = new List<Socket>();
        [JsonProperty("profiles")] public List<Profile> Profiles = new List<Profile>();
        /// <summary>
        /// Created up front, so a configuration without "rules" still yields empty ExcludedPairs
        /// and Requires lists.
        /// </summary>
        [JsonProperty("rules")] public RuleSet Rules = new RuleSet();
        [JsonProperty("parameter_sets")] public List<ParameterSet> ParameterSets = new List<ParameterSet>();

        public class Socket {
            /// <summary>
            /// Integer and bool fields keep their initial value when their key is absent, while the
            /// string fields stay null.
            /// </summary>
            [JsonProperty("uart")] public int Uart = 0;
            [JsonProperty("device")] public string Device;
            [JsonProperty("name")] public string Name;
            [JsonProperty("profile_parameter")] public string ProfileParameter;
            [JsonProperty("baud_parameter")] public string BaudParameter;
            [JsonProperty("rate_parameter")] public string RateParameter;
        }
        public class Profile {
            [JsonProperty("number")] public int Number = 0;
            [JsonProperty("name")] public string Name;
            [JsonProperty("kind")] public string Kind;
            [JsonProperty("max_uarts")] public int MaxUarts = 0;
            [JsonProperty("uses_baud")] public bool UsesBaud = false;
            [JsonProperty("baud_auto")] public bool BaudAuto = false;
            [JsonProperty("uses_rate")] public bool UsesRate = false;
        }
        public class RuleSet {
            [JsonProperty("excluded_pairs")] public List<ExcludedPair> ExcludedPairs = new List<ExcludedPair>();
            [JsonProperty("requires")] public List<Requirement> Requires = new List<Requirement>();
        }
        public class ExcludedPair {
            [JsonProperty("profiles")] public List<int> Profiles = new List<int>();
            [JsonProperty("parameters")] public List<string> Parameters = new List<string>();
        }
        public class Requirement {
            /// <summary>
            /// The JSON key "requires" fills Required, not a field of the same name; both numbers
            /// stay 0 when their keys are missing.
            /// </summary>
            [JsonProperty("profile")] public int Profile = 0;
            [JsonProperty("requires")] public int Required = 0;
        }

        /// <summary>
        /// One variant parameter of the build with its variants.
        /// </summary>
        public class ParameterSet {
            [JsonProperty("name")] public string Name;
            [JsonProperty("selector")] public string Selector;
            [JsonProperty("variants")] public List<Variant> Variants = new List<Variant>();
        }
        public class Variant {
            /// <summary>
            /// Number keeps 0 when the key is absent, and Name then stays null.
            /// </summary>
            [JsonProperty("number")] public int Number = 0;
            [JsonProperty("name")] public string Name;
        }
    }
}
