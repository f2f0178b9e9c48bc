using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen.IxvaRex.Events
{
    /// <summary>
    /// The columns of the PX4 campaign (docs/PX4_HEALTH_ARMING_CAMPAIGN_2026-08-04.md),
    /// read back from the Events stream: the two component bitmaps and the check arguments
    /// say what PX4 checked BEFORE it decided, so nothing here is a guess about the decision
    /// </summary>
    public class HealthArmingReport
    {
        /// <summary>
        /// One component of the health set: present, error, warning - the same three columns
        /// as in the campaign, because that is what the vehicle reported, not a calculation
        /// </summary>
        public class Part
        {
            public string Name;
            public string Label;
            public bool Present;
            public bool HealthError;
            public bool HealthWarning;
            public bool ArmingError;
            public bool ArmingWarning;

            /// <summary>
            /// A part counts as failing when either the health bitmap or the arming bitmap flags
            /// it.
            /// </summary>
            public bool Error => HealthError || ArmingError;
            public bool Warning => HealthWarning || ArmingWarning;
        }

        /// <summary>
        /// PX4's own cross-check problem: one problem_counter tick. The text is what the two
        /// group2str tables say about it - the same words as in the campaign PDF and in
        /// eventStatus_group2str_*.json, because this build is built from those tables, not
        /// copied from a ground station
        /// </summary>
        public class Problem
        {
            public string Name;
            public string Text;
            public string Description;
            public bool IsHealth;
            public int Level;
            //the mode groups the problem is reportable in (bit i = mode group i); 0 where the event has no such argument
            public ulong ModeGroups;
            //health problems name the component whose check found them
            public int HealthComponentIndex;
            public string HealthComponent;
        }

        public class Set
        {
            public DateTime Time;
            public ulong CanArm;
            public ulong CanRun;
            public List<string> ModeGroupNames = new List<string>();
            public List<string> ModeGroupLabels = new List<string>();
            //in health bit order, the order of health_component_t
            public Dictionary<string, Part> Parts = new Dictionary<string, Part>();
            public List<Problem> Problems = new List<Problem>();

            /// <summary>
            /// The range test is needed: C# masks a ulong shift count to 6 bits, so 1UL &lt;&lt; 64
            /// would test bit 0.
            /// </summary>
            public bool CanArmIn(int modeGroup) => modeGroup >= 0 && modeGroup < 64 && (CanArm & (1UL << modeGroup)) != 0;
            public bool CanRunIn(int modeGroup) => modeGroup >= 0 && modeGroup < 64 && (CanRun & (1UL << modeGroup)) != 0;

            /// <summary>
            /// Outside 0..63 every problem is returned, unfiltered.
            /// </summary>
            public IEnumerable<Problem> ProblemsOf(int modeGroup) => modeGroup < 0 || modeGroup >= 64
                ? (IEnumerable<Problem>)Problems
                : Problems.Where(p => (p.ModeGroups & (1UL << modeGroup)) != 0);

            public IEnumerable<Problem> ProblemsOfPart(string part) => Problems.Where(p => p.HealthComponent == part);

            public string ModeGroupName(int modeGroup) => modeGroup >= 0 && modeGroup < ModeGroupNames.Count ? ModeGroupNames[modeGroup] : "";
            public string ModeGroupLabel(int modeGroup) => modeGroup >= 0 && modeGroup < ModeGroupLabels.Count ? ModeGroupLabels[modeGroup] : "";
        }

        public Set Current { get; private set; }
        public event Action<Set, Set> SetCompleted;

        /// <summary>
        /// The set is a fixed sequence: the arming summary, then its problems, then the health
        /// summary.
        /// </summary>
        private enum Expect { ArmingCheckSummary, Problem }
        private Expect expected = Expect.ArmingCheckSummary;
        private Set building;

        //health_component bit -> enum entry, taken from the sets themselves
        private Dictionary<ulong, (string name, string label)> healthEnum = new Dictionary<ulong, (string, string)>();

        /// <summary>
        /// Called for every decoded event: gathers one set at a time. Returns true for the
        /// health summary that closes a set. A set that never completes is simply not shown
        /// afterwards: its start summary gets a result whenever the sender decides to, and
        /// until it completes it is "still working", which the campaign defines as NOT
        /// competing for the primary panel.
        /// </summary>
        public bool Handle(EventDefinitions defs, EventDefinitions.EventDefinition def, byte[] args, int level)
        {
            bool summary = def.Type == "summary";
            // An arming check summary always starts over, discarding any half-built set.
            if (def.Group == "arming_check" && summary)
            {
                startSet(def, args);
                return false;
            }
            // Anything arriving outside a started set is ignored.
            if (expected != Expect.Problem || building == null)
                return false;
            if (def.Group == "health" && summary)
            {
                finishSet(def, args);
                return true;
            }
            // Problem events carry the mode-group bitmap in argument 0 and the health component
            // index in argument 1. Index 0, or an index beyond the health enum, leaves the part
            // name empty.
            ulong modeGroups = EventDefinitions.ArgumentInt(def, args, 0);
            int component = (int)EventDefinitions.ArgumentInt(def, args, 1);
            string part = "";
            // healthEnum is keyed by bit value, so index 3 is looked up as 8.
            if (component > 0 && component < 64 && healthEnum.TryGetValue(1UL << component, out var entry))
                part = entry.name;
            building.Problems.Add(new Problem
            {
                Name = def.Name,
                Text = defs.Format(def, args, def.Message),
                Description = defs.Format(def, args, def.Description),
                IsHealth = def.Group == "health",
                Level = level,
                ModeGroups = modeGroups,
                HealthComponentIndex = component,
                HealthComponent = part,
            });
            return false;
        }

        /// <summary>
        /// Starts a set from the arming check summary: the arming error and warning bitmaps
        /// of the health components, and the mode groups that can arm and run.
        /// </summary>
        private void startSet(EventDefinitions.EventDefinition def, byte[] args)
        {
            building = null;
            expected = Expect.ArmingCheckSummary;
            // Without both enums the set cannot be labelled. building stays null, so every event
            // until the next arming summary is dropped.
            if (def.Arguments.Count < 5 || def.Arguments[1].Enum == null || def.Arguments[3].Enum == null)
                return;
            var set = new Set { Time = DateTime.Now };
            ulong error = EventDefinitions.ArgumentInt(def, args, 1);
            ulong warning = EventDefinitions.ArgumentInt(def, args, 2);
            set.CanArm = EventDefinitions.ArgumentInt(def, args, 3);
            set.CanRun = EventDefinitions.ArgumentInt(def, args, 4);
            foreach (var e in def.Arguments[3].Enum.Entries)
            {
                // Enum keys are bit values, for example 8 gives 3. The lists are padded with "" so
                // that list index equals bit index.
                int i = bitIndex(e.Key);
                while (set.ModeGroupNames.Count <= i)
                {
                    set.ModeGroupNames.Add("");
                    set.ModeGroupLabels.Add("");
                }
                set.ModeGroupNames[i] = e.Value.name;
                set.ModeGroupLabels[i] = e.Value.label;
            }
            // Replaced on every start, so problem lookups and finishSet use this set's own enum.
            healthEnum = def.Arguments[1].Enum.Entries.ToDictionary(e => e.Key, e => (e.Value.name, e.Value.label));
            foreach (var e in def.Arguments[1].Enum.Entries)
            {
                // Parts come only from this enum; finishSet only fills those in.
                set.Parts[e.Value.name] = new Part
                {
                    Name = e.Value.name,
                    Label = e.Value.label,
                    ArmingError = (error & e.Key) != 0,
                    ArmingWarning = (warning & e.Key) != 0,
                };
            }
            building = set;
            expected = Expect.Problem;
        }

        private void finishSet(EventDefinitions.EventDefinition def, byte[] args)
        {
            expected = Expect.ArmingCheckSummary;
            // A short health summary drops the set, and Current keeps the previous one.
            if (def.Arguments.Count < 4)
            {
                building = null;
                return;
            }
            //health_component_error_report_summary: ALL health bitmaps, including the ignored
            //and the unavailable part - the columns of the campaign
            ulong present = EventDefinitions.ArgumentInt(def, args, 1);
            ulong error = EventDefinitions.ArgumentInt(def, args, 2);
            ulong warning = EventDefinitions.ArgumentInt(def, args, 3);
            foreach (var e in healthEnum)
            {
                if (!building.Parts.TryGetValue(e.Value.name, out var part))
                    continue;
                part.Present = (present & e.Key) != 0;
                part.HealthError = (error & e.Key) != 0;
                part.HealthWarning = (warning & e.Key) != 0;
            }
            // Handlers get the old set, which is null the first time, and the new one, so they can
            // compare.
            var previous = Current;
            Current = building;
            building = null;
            SetCompleted?.Invoke(previous, Current);
        }

        /// <summary>
        /// Drops only the set in progress; Current survives.
        /// </summary>
        public void Reset()
        {
            expected = Expect.ArmingCheckSummary;
            building = null;
        }

        public void Clear()
        {
            Reset();
            Current = null;
        }

        /// <summary>
        /// Position of the highest set bit, for example 8 gives 3. Both 0 and 1 give 0.
        /// </summary>
        private static int bitIndex(ulong bit)
        {
            int i = 0;
            while (bit > 1)
            {
                bit >>= 1;
                i++;
            }
            return i;
        }
    }
}
