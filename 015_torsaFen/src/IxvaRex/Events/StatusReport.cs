using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen.IxvaRex.Events
{
    // What the Status tab shows.
    //
    // Disarmed, it shows whether the UAV can arm in the mode it is in, the
    // problems that stand in the way, and the modes it could not arm in.
    // Armed, it shows the states active right now, the problems of the mode
    // it is in, and the modes that cannot run.
    //
    // Every problem, in both, is one the FC sent in HEALTH_AND_ARMING_CHECKS:
    // its own name, its own level, its own text.
    //
    public class StatusReport
    {
        public class Line
        {
            public string Text;
            public bool Detail;
            public bool Heading;
            /// <summary>
            /// Level 6 is the default for plain rows. Rows listing a problem or state take that
            /// item's level instead.
            /// </summary>
            public int Level = 6;
        }

        public string Title = "Status";
        /// <summary>
        /// A level of 8 is used when nothing is wrong.
        /// </summary>
        public int    TitleLevel = 8;
        public bool   Armed;

        public readonly List<Line> Lines = new List<Line>();

        // The mode groups the UAV can be flying in. The rest are left out of
        // the mode lines.
        static readonly string[] UsedModeGroups = { "manual", "stab", "altctl", "posctl",
                                                    "mission", "loiter", "rtl", "takeoff",
                                                    "land", "vtol_takeoff", "orbit" };

        // What a problem asks for, in words.
        static readonly Dictionary<string, string> RemedyText = new Dictionary<string, string>
        {
            { "wait",                 "wait: it clears by itself" },
            { "wait_move_or_gnss_off","wait, move, or fly with GNSS OFF" },
            { "fix_on_the_spot",      "fix it on the spot" },
            { "calibrate",            "calibrate" },
            { "service",              "service: no flight until fixed" },
        };

        // PX4's name for each mode group.
        static readonly Dictionary<string, string> ModeNames = new Dictionary<string, string>
        {
            { "manual", "MANUAL" }, { "stab", "STABILIZED" }, { "altctl", "ALTITUDE" },
            { "posctl", "POSITION" }, { "mission", "MISSION" }, { "loiter", "LOITER" },
            { "rtl", "RETURN" }, { "takeoff", "TAKEOFF" }, { "land", "LAND" },
            { "orbit", "ORBIT" }, { "vtol_takeoff", "VTOL TAKEOFF" },
        };


        public static StatusReport Build(VehicleEvents events, MAVCurrentState cs)
        {
            // Armed comes from the current state even when no health report exists, so the mode is
            // known before any events arrive.
            var r = new StatusReport { Armed = cs.IsVehicleArmed };

            // With no events or no definitions, only a single explanatory line is given, whether
            // the vehicle is armed or not.
            if (events == null || events.Definitions == null)
            {
                r.Title = "Status";
                r.Lines.Add(new Line { Text = "No health report from this vehicle: PX4 sends it from v1.13, "
                                            + "torsaFen shows it once the vehicle's messages are decoded." });
                return r;
            }

            HealthArmingReport.Set set   = events.Report.Current;
            int                    group = events.CurrentModeGroup;
            string                 mode  = cs.VehicleFlightMode;

            if (r.Armed)
                buildNow(r, events, set, group, mode);
            else
                buildPreflight(r, events, set, group, mode);

            return r;
        }


        // ------------------------------------------------------------------
        // Disarmed: the preflight check, per mode that counts.
        // ------------------------------------------------------------------

        static void buildPreflight(StatusReport r, VehicleEvents events, HealthArmingReport.Set set,
                                   int group, string modeName)
        {
            // Until the first report arrives there is nothing to judge, so the title says waiting
            // rather than ready or not ready.
            if (set == null)
            {
                r.Title = "Preflight: waiting";
                r.Lines.Add(new Line { Text = "Waiting for the vehicle's health and arming-check report." });
                return;
            }

            // A negative group means the current mode group is not known. The vehicle's overall
            // CanArm flag is used instead.
            bool now = group >= 0 ? set.CanArmIn(group) : set.CanArm != 0;

            // The problems in the mode the UAV is in.
            var inMode = set.ProblemsOf(group).Where(p => shown(events, p)).OrderBy(p => p.Level).ToList();

            // Lower levels are more severe. Levels 0–4 are listed as warnings with remedies, and
            // anything above 4 goes under Notes further down.
            var warnings = inMode.Where(p => p.Level <= 4).ToList();

            r.Title = now
                ? (warnings.Count > 0 ? $"Preflight: ready, {warnings.Count} warning(s)" : "Preflight: ready")
                : $"Preflight: not ready ({Math.Max(1, warnings.Count)})";
            r.TitleLevel = now
                ? (warnings.Count > 0 ? 4 : 8)
                : 2;

            r.Lines.Add(new Line {
                Heading = true,
                Text    = now ? $"{modeName}: the UAV can arm in this mode"
                              : $"{modeName}: the UAV cannot arm in this mode",
                Level   = now ? 6 : 2,
            });

            addProblems(r, events, warnings);

            addModesNotPossible(r, events, set, group, armed: false);

            // Notes: the remaining, less severe problems.
            var notes = inMode.Where(p => p.Level > 4).ToList();
            if (notes.Count > 0)
            {
                r.Lines.Add(new Line { Heading = true, Text = "Notes" });
                foreach (var p in notes)
                    r.Lines.Add(new Line { Text = "• " + p.Text, Level = p.Level });
            }
        }


        // ------------------------------------------------------------------
        // Armed: the problems of the mode it is in, and the events.
        // ------------------------------------------------------------------

        static void buildNow(StatusReport r, VehicleEvents events, HealthArmingReport.Set set,
                             int group, string modeName)
        {
            var states = events.ActiveStates();

            // The mode-exit states get rows of their own under the mode name;
            // the others are listed by level.
            var active = states.Where(s => s.Group != EventRules.Group.R3)
                               .OrderBy(s => s.Level).ToList();
            var exits  = states.Where(s => s.Group == EventRules.Group.R3).ToList();

            r.Title      = active.Count > 0 ? $"Now: {active.Count} active" : "Now";
            // The title takes the level of the most severe active state, so the smallest number
            // wins.
            r.TitleLevel = active.Count > 0 ? active.Min(a => a.Level) : 8;

            r.Lines.Add(new Line { Heading = true, Text = modeName });
            // Mode-exit states are always shown at level 6 under the mode name, whatever level
            // they carry.
            foreach (var s in exits)
                r.Lines.Add(new Line { Text = s.Text, Level = 6 });

            foreach (var s in active)
            {
                // When a state has a reason, the reason goes on its own row, so a trailing colon
                // or space left for it is trimmed; for example "Battery low: " becomes "Battery
                // low".
                string text = s.Reason.Length > 0 ? s.Text.TrimEnd(':', ' ') : s.Text;
                r.Lines.Add(new Line { Text = $"• {text}  ({age(s.Since)})", Level = s.Level });
                if (s.Reason.Length > 0)
                    r.Lines.Add(new Line { Text = $"   reason: {s.Reason}", Detail = true });
            }

            // The problems of this mode.
            if (set != null)
            {
                var inMode = set.ProblemsOf(group).Where(p => shown(events, p) && p.Level <= 4)
                                .OrderBy(p => p.Level).ToList();
                if (inMode.Count > 0)
                {
                    r.Lines.Add(new Line { Heading = true, Text = "Problems in this mode" });
                    addProblems(r, events, inMode, inFlight: true);
                }

                addModesNotPossible(r, events, set, group, armed: true);
            }
        }


        // ------------------------------------------------------------------
        // Shared pieces
        // ------------------------------------------------------------------

        // A problem, its remedy in words, and the vehicle's description of it.
        static void addProblems(StatusReport r, VehicleEvents events, List<HealthArmingReport.Problem> problems,
                                bool inFlight = false)
        {
            foreach (var p in problems)
            {
                r.Lines.Add(new Line { Text = "• " + p.Text, Level = p.Level });

                // Before flight, the remedy is the event rule's, when the problem has one.
                string remedy = inFlight ? "" : (events.Rules?.ForName(p.Name)?.Remedy ?? "");
                string text   = RemedyText.TryGetValue(remedy, out string t) ? t : "";

                // The remedy and the description are joined with ". ". Either one can stand alone,
                // and if both are empty no detail row is added.
                if (p.Description.Length > 0)
                    text = text.Length > 0 ? text + ". " + p.Description : p.Description;

                if (text.Length > 0)
                    r.Lines.Add(new Line { Text = "   " + text, Detail = true });
            }
        }


        // The modes that do not work, with the problems that stop them. Only
        // the modes the UAV can be flying in: the rest are left out.
        static void addModesNotPossible(StatusReport r, VehicleEvents events, HealthArmingReport.Set set,
                                        int current, bool armed)
        {
            var blocked = new List<int>();

            for (int g = 0; g < set.ModeGroupNames.Count; g++)
            {
                // The current mode already has its own heading and problem list, so it is not
                // repeated here.
                if (g == current) continue;
                // Groups outside UsedModeGroups are skipped even when blocked.
                if (!UsedModeGroups.Contains(set.ModeGroupName(g))) continue;

                // While armed, the question is whether the mode can run, not whether the vehicle
                // could arm in it.
                bool ok = armed ? set.CanRunIn(g) : set.CanArmIn(g);
                if (!ok) blocked.Add(g);
            }

            if (blocked.Count == 0) return;

            r.Lines.Add(new Line { Heading = true, Text = armed ? "Modes not available now" : "Modes not possible now" });

            // The same cause stops several modes the same way; they are one
            // line, not six.
            foreach (var g in blocked.GroupBy(g => string.Join("; ", set.ProblemsOf(g)
                                                                         .Where(p => shown(events, p) && p.Level <= 4)
                                                                         .Select(p => p.Text).Distinct())))
            {
                string names = string.Join(", ", g.Select(x => label(set, x)));
                r.Lines.Add(new Line { Text = g.Key.Length > 0 ? $"• {names}: {g.Key}" : $"• {names}",
                                       Level = 4 });
            }
        }


        static string label(HealthArmingReport.Set set, int group)
        {
            string name = set.ModeGroupName(group);
            // The fixed name is used first, then the group's label from the report, and then its
            // raw group name.
            if (ModeNames.TryGetValue(name, out string n)) return n;
            string l = set.ModeGroupLabel(group);
            return l.Length > 0 ? l : name;
        }

        // A problem is shown unless its rule belongs to group R10.
        static bool shown(VehicleEvents events, HealthArmingReport.Problem p)
        {
            // A problem with no matching rule, or with no rules loaded at all, is shown.
            var rule = events.Rules?.ForName(p.Name);
            return rule == null || rule.Group != EventRules.Group.R10;
        }

        static string age(DateTime since)
        {
            var span = DateTime.Now - since;
            // Under an hour the age is shown as minutes and seconds, so 95 seconds reads "01:35".
            // From one hour on, hours are shown as well, as in "1:02:03".
            return span.TotalHours >= 1 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"mm\:ss");
        }
    }
}
