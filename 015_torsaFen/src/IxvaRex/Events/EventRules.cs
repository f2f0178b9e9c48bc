using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torsaFen.IxvaRex.Events
{
    /// <summary>
    /// the one file of the rules: ship&Rules\event_rules_MAJOR.MINOR.json, the
    /// per-event block of "docs/EVENTS_vs_MESSAGE.md" as data
    /// </summary>
    public class EventRules
    {
        /// <summary>
        /// the classification of one event. Group names are the groups of the document
        /// </summary>
        public enum Group
        {
            R1,  //asset position -> the map, nothing on the Messages page
            R2,  //own-position hint -> the map, nothing on the Messages page
            R3,  //route-completion hint -> the map, nothing on the Messages page
            R4,  //the three handling cases
            R5,  //health&arming_check -> the Health and arming page
            R7,  //log page
            R8,  //shown only while the event is flowing
            R9,  //condition -> the status line and the map, nothing on the Messages page
            R10  //no written rule -> the PX4 default, whatever the component says
        }

        public class Rule
        {
            public Group Group;
            public string Field = "none";
            public string[] EndEvents = new string[0];
            public string[] Clears = new string[0];
            public int KeyArgument = -1;
            public string EndCondition = "";
            public int TimeoutS;
            public string Slot = "";
            public string Remedy = "";
            public bool InFlight;
            public string PilotText = "";
            public int Level = -1;
            public string WhenGnssOff = "";
            public string[] StatusTextCopies = new string[0];
            public bool Px4Acts;
            public string MapText = "";
            public bool FromFile;
        }

        /// <summary>
        /// Stays "(none: PX4's tags only)" when Load finds no file; otherwise the file name, with "
        /// + " and the user file's name when that file changed anything.
        /// </summary>
        public string Source { get; private set; } = "(none: PX4's tags only)";
        public string Firmware { get; private set; } = "";
        public string Version { get; private set; } = "";

        private readonly Dictionary<string, Rule> rules = new Dictionary<string, Rule>();
        /// <summary>
        /// Kept apart from the rules, so an event keeps its time limit even when its rule is
        /// unknown or could not be read.
        /// </summary>
        private readonly Dictionary<string, int> mapSeconds = new Dictionary<string, int>();
        private readonly HashSet<string> copyTexts = new HashSet<string>();
        /// <summary>
        /// Prefixes of copies written with '%'. A copy is matched by StartsWith, so everything
        /// after the prefix may vary.
        /// </summary>
        private readonly List<string> copyTextStarts = new List<string>();

        /// <summary>
        /// Reads the rules file; a missing one gives an empty set, and
        /// then this is all there is: PX4's tags decide everything
        /// </summary>
        public static EventRules Load(string path)
        {
            // With no file, every lookup falls through to PX4's tags in For, and MapSecondsOf
            // gives -1 for every event.
            EventRules rules = new EventRules();
            if (path == null || !File.Exists(path))
                return rules;
            JObject root = JObject.Parse(File.ReadAllText(path));
            rules.Source = Path.GetFileName(path);
            rules.Firmware = (string)root["firmware"] ?? "";
            rules.Version = (string)root["version"] ?? "";
            JObject events = root["events"] as JObject;
            if (events != null)
            {
                // The user's changes go into the parsed tree before anything is read, so every
                // step below sees the merged values.
                if (applyUserChanges(events))
                    rules.Source += " + " + Path.GetFileName(EventFiles.UserRulesFile);
                foreach (JProperty p in events.Properties())
                {
                    JToken v = p.Value;
                    // A negative or non-integer value is ignored, so no limit is stored; 0 is kept
                    // as a valid limit.
                    if (v["mapSeconds"]?.Type == JTokenType.Integer && (int)v["mapSeconds"] >= 0)
                        rules.mapSeconds[p.Name] = (int)v["mapSeconds"];
                    Group group;
                    // A missing or unknown "rule" name skips the event. Its mapSeconds above has
                    // still been stored.
                    if (!Enum.TryParse((string)v["rule"], out group))
                        continue;
                    // A value of the wrong type, such as text in "keyArgument", throws on the
                    // cast. The event is then left without a rule, so For classifies it by PX4's
                    // tags, and its copies are never registered.
                    try
                    {
                        rules.rules[p.Name] = ruleOf(group, v);
                    }
                    catch (Exception ex)
                    {
                        MainView.log.Warning("Vehicle messages: rule of " + p.Name + " not read, PX4's tags are used", ex);
                        EventFiles.TellPilot("Vehicle messages: the rule of " + p.Name + " could not be read (check event_rules_user.json); PX4's defaults are used for it.", "Warning");
                        continue;
                    }
                    foreach (string copy in rules.rules[p.Name].StatusTextCopies)
                    {
                        // The text before '%' is the fixed part. For example, "Preflight Fail: %1"
                        // gives the prefix "Preflight Fail: " (star 16). A copy with no '%' must
                        // match exactly. A copy whose '%' sits before position 8 is dropped
                        // altogether.
                        int star = copy.IndexOf('%');
                        if (star < 0)
                            rules.copyTexts.Add(copy);
                        else if (star >= 8) // a prefix this short would swallow everything, the key comes first in the text
                            rules.copyTextStarts.Add(copy.Substring(0, star));
                    }
                }
            }
            return rules;
        }

        /// <summary>
        /// Every absent key gets the same default as the Rule field initialisers. FromFile is set
        /// only here, which tells written rules apart from the ones For builds.
        /// </summary>
        private static Rule ruleOf(Group group, JToken v) => new Rule
        {
            Group = group,
            Field = (string)v["field"] ?? "none",
            EndEvents = v["endEvents"]?.Select(x => (string)x).ToArray() ?? new string[0],
            Clears = v["clears"]?.Select(x => (string)x).ToArray() ?? new string[0],
            KeyArgument = v["keyArgument"] != null ? (int)v["keyArgument"] : -1,
            EndCondition = (string)v["endCondition"] ?? "",
            TimeoutS = v["timeoutS"] != null ? (int)v["timeoutS"] : 0,
            Slot = (string)v["slot"] ?? "",
            Remedy = (string)v["remedy"] ?? "",
            InFlight = v["inFlight"] != null && (bool)v["inFlight"],
            PilotText = (string)v["pilotText"] ?? "",
            //a level name PX4 does not know is read as nothing, not as a warning
            Level = LevelOf((string)v["level"]),
            WhenGnssOff = (string)v["whenGnssOff"] ?? "",
            StatusTextCopies = v["statusTextCopies"]?.Select(x => (string)x).ToArray() ?? new string[0],
            Px4Acts = v["px4Acts"] != null && (bool)v["px4Acts"],
            MapText = (string)v["mapText"] ?? "",
            FromFile = true,
        };

        /// <summary>
        /// Lays the diverting parts of the user's file over the shipped rules, key by key:
        /// the shipped file is not touched, and what the user did not write stays as it is
        /// </summary>
        private static bool applyUserChanges(JObject events)
        {
            // Returns true once the user's file has a non-empty "events" object, even if none of
            // its entries is an object.
            string path = EventFiles.UserRulesFile;
            if (path == null || !File.Exists(path))
                return false;
            JObject root;
            try
            {
                root = JObject.Parse(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                MainView.log.Warning("Vehicle messages: " + path + " not read, the shipped rules are used", ex);
                EventFiles.TellPilot("Vehicle messages: " + Path.GetFileName(path) + " could not be read (JSON error); your changes are not used.", "Warning");
                return false;
            }
            // An empty or absent "events" object counts as no change.
            if (!(root["events"] is JObject changes) || !changes.HasValues)
                return false;
            foreach (JProperty change in changes.Properties())
            {
                // Entries that are not objects are skipped, so a user cannot remove an event by
                // writing null.
                if (!(change.Value is JObject fields))
                    continue;
                // Known events are overwritten field by field, so unwritten fields keep their
                // shipped values. Unknown events are added whole. The clones keep the user's tree
                // out of the merged one.
                if (events[change.Name] is JObject shipped)
                {
                    foreach (JProperty field in fields.Properties())
                        shipped[field.Name] = field.Value.DeepClone();
                }
                else
                    events[change.Name] = fields.DeepClone();
            }
            return true;
        }

        /// <summary>
        /// The tape time limit for this event, in seconds; -1 where the file says none
        /// </summary>
        public int MapSecondsOf(string eventName)
        {
            int seconds;
            // -1 means "no limit written"; 0 is a real limit.
            return mapSeconds.TryGetValue(eventName, out seconds) ? seconds : -1;
        }

        /// <summary>
        /// True for a STATUSTEXT PX4 uses to copy a health or arming group into the text stream
        /// </summary>
        public bool IsStatusTextCopy(string statusText)
        {
            // Ordinal and case-sensitive: the copy text must match PX4's text byte for byte.
            return copyTexts.Contains(statusText)
                || copyTextStarts.Any(start => statusText.StartsWith(start, StringComparison.Ordinal));
        }

        /// <summary>
        /// The rules file that goes with a definitions file, or null for a custom one
        /// </summary>
        public static string FileFor(string definitionsPath)
        {
            if (definitionsPath == null)
                return null;
            // Example: "D/Defs/all_events_1.2.json" gives "D/Defs/../Rules/event_rules_1.2.json".
            // The ".." is left unresolved.
            string name = Path.GetFileName(definitionsPath).Replace("all_events_", "event_rules_");
            return Path.Combine(Path.GetDirectoryName(definitionsPath), "..", "Rules", name);
        }

        /// <summary>
        /// The classification of an event: the file when it has one, otherwise PX4's own
        /// tags, the way PX4 says the fallback must be
        /// </summary>
        public Rule For(EventDefinitions.EventDefinition def, int px4Level)
        {
            Rule rule;
            // A written rule wins regardless of the level PX4 sent.
            if (def != null && rules.TryGetValue(def.Name, out rule))
                return rule;
            //an id the message set does not know: PX4 prints those, so they are log
            if (px4Level >= 8 || def == null)
                return new Rule { Group = Group.R10 };
            // Summaries and calibration go to R10 before the group test, so a health or arming
            // summary never lands in R5 through this fallback.
            if (def.Type == "summary" || def.Group == "calibration")
                return new Rule { Group = Group.R10 };
            if (def.Group == "health" || def.Group == "arming_check")
                return new Rule { Group = Group.R5 };
            return new Rule { Group = Group.R9 };
        }

        /// <summary>
        /// The written rule of an event, or null when the file does not know it
        /// </summary>
        public Rule ForName(string name)
        {
            Rule rule;
            return rules.TryGetValue(name, out rule) ? rule : null;
        }

        /// <summary>
        /// PX4's stages, most severe first, in the block's own words
        /// </summary>
        public static readonly string[] LevelNames = { "emergency", "alert", "critical", "error", "warning", "notice", "info", "debug", "protocol", "disabled" };

        public static int LevelOf(string name)
        {
            // The match ignores case. Unknown, null or empty names all give -1; known ones give 0
            // (emergency) to 9 (disabled).
            return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(LevelNames, name.ToLowerInvariant());
        }
    }
}
