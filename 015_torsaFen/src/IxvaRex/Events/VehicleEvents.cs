using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace torsaFen.IxvaRex.Events
{
    /// <summary>
    /// PX4 events and arming checks, the GCS side of their use: loads the firmware's
    /// definitions and rules, turns events and the vehicle's health and arming report into
    /// messages, spoken alerts and active states for the indicators and the map.
    /// </summary>
    public class VehicleEvents
    {
        public class ActiveState
        {
            public string Key;
            public string Name;
            public string Text;
            /// <summary>
            /// The cause of the situation (from the arming report) in pilot words, after the text.
            /// </summary>
            public string Reason = "";
            /// <summary>
            /// The names of the situation's causes in the arming report.
            /// </summary>
            public System.Collections.Generic.List<string> ReasonNames = new System.Collections.Generic.List<string>();
            public int Level;
            public string Field;
            public EventRules.Group Group;
            public DateTime Since;
            public DateTime EndsAt = DateTime.MaxValue;
            public string EndCondition = "";
            public bool Px4Acts;
            public bool OnMap = true;
            public string MapText = "";
            public int MapSeconds = -1;

            /// <summary>
            /// What the situation is and what its cause is.
            /// </summary>
            public string TextWithReason => Reason.Length > 0 ? Text.TrimEnd(':', ' ') + ": " + Reason : Text;

            public string MapTextWithReason => Reason.Length > 0 ? MapText.TrimEnd(':', ' ') + ": " + Reason : MapText;
        }

        private const double ModeChangeGraceS = 3;
        /// <summary>How long a flight state line stays, seconds.</summary>
        private const double FlightStateLineS = 30;

        private readonly MAVConnection connection;

        public EventDefinitions Definitions { get; private set; }
        public EventRules Rules { get; private set; }
        public HealthArmingReport Report { get; } = new HealthArmingReport();

        public event EventHandler Changed;

        private readonly object sync = new object();
        private readonly Dictionary<string, VehicleEvents.ActiveState> states = new Dictionary<string, VehicleEvents.ActiveState>();
        private readonly List<MavLinkNet.UasEvent> waiting = new List<MavLinkNet.UasEvent>();
        private DateTime firstWaiting = DateTime.MinValue;

        private EventReceiver receiver;
        private bool versionKnown;
        private int major, minor, patch;
        private DateTime lastEvent = DateTime.MinValue;
        /// <summary>
        /// When each spoken text was last said - the same wording is said at most once in ten seconds.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastSpoken = new Dictionary<string, DateTime>();
        private DateTime lastReboot = DateTime.MinValue;
        /// <summary>
        /// When each event last arrived.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastReceived = new Dictionary<string, DateTime>();

        public VehicleEvents(MAVConnection connection)
        {
            this.connection = connection;

            // A mode change ends mode-bound and delay-bound states and the status line, but only
            // those older than three seconds, so a state started by the event that came with the
            // mode switch itself survives it.
            connection.OnFlightModeChanged += (s, mode) => { endStates(st => (DateTime.Now - st.Since).TotalSeconds > ModeChangeGraceS && (st.EndCondition.StartsWith("mode_change") || st.EndCondition == "action_or_delay" || st.Key == "status")); };
            // Disarming ends every state whose end condition names disarm, and the status line;
            // arming does nothing here.
            connection.OnArmingStateChanged += (s, armed) => { if (!armed) endStates(st => st.EndCondition.Contains("disarm") || st.Key == "status"); };

            Report.SetCompleted += onSetCompleted;
        }

        /// <summary>PX4 sends events and a GCS that is configured can decode them.</summary>
        public bool Decoding => Definitions != null && (DateTime.Now - lastEvent).TotalMinutes < 10;

        /// <summary>
        /// The flight stack's software version (AUTOPILOT_VERSION) selects the definitions
        /// and rules to load. When the version stays unknown the 1.16.1 set is used.
        /// </summary>
        public void FirmwareVersion(uint flightSwVersion)
        {
            lock (sync)
            {
                // Only the first version report counts; later broadcasts never switch the loaded
                // definitions, so reconnecting to other firmware needs Clear and a new instance
                // state.
                if (versionKnown)
                    return;
                versionKnown = true;
                // AUTOPILOT_VERSION packs the version one byte per part from the top: 0x010E0300
                // gives major 1, minor 14, patch 3. The low byte is not read.
                major = (int)(flightSwVersion >> 24) & 0xFF;
                minor = (int)(flightSwVersion >> 16) & 0xFF;
                patch = (int)(flightSwVersion >> 8) & 0xFF;
            }

            // 1.12 predates the events service
            if (major == 1 && minor < 13)
                return;

            loadDefinitions();
        }

        public void Event(UasEvent msg)
        {
            lastEvent = DateTime.Now;

            if (Definitions == null)
            {
                lock (sync)
                {
                    // The wait is timed from the first held event, not the last, so a steady
                    // stream cannot postpone the fallback load.
                    if (waiting.Count == 0)
                        firstWaiting = DateTime.Now;
                    // At most 100 events are held before the definitions exist; later ones are
                    // dropped and left to the receiver's sequence tracking.
                    if (waiting.Count < 100)
                        waiting.Add(msg);
                }

                // events can precede the version broadcast
                loadDefinitionsIfVersionLate();
                return;
            }

            receiverFor().Event(msg);
        }

        public void CurrentSequence(UasCurrentEventSequence msg)
        {
            lastEvent = DateTime.Now;
            if (Definitions != null)
                receiverFor().CurrentSequence(msg);
            else
                loadDefinitionsIfVersionLate();
        }

        private void loadDefinitionsIfVersionLate()
        {
            bool later;
            lock (sync)
                later = Definitions == null && waiting.Count > 0 && (DateTime.Now - firstWaiting).TotalSeconds > 10;
            if (later)
                loadDefinitions();
        }

        public void Error(UasResponseEventError msg)
        {
            if (Definitions != null)
                receiverFor().Error(msg);
        }

        private EventReceiver receiverFor()
        {
            if (receiver == null)
            {
                // The receiver is built once, on first use, with the system id known at that time;
                // component 1 is the autopilot.
                receiver = new EventReceiver(connection.SystemId, 1)
                {
                    HandleEvent = handleEvent,
                    EventsLost = n =>
                    {
                        // Lost events may have included health and arming entries, so the partial
                        // report is dropped rather than kept incomplete.
                        Report.Reset();
                        MainView.log.Info($"Events: {n} event(s) lost (no longer in the vehicle's buffer)");
                        Translate.MessageColorManager.AddMessage($"{n} vehicle message(s) lost", "AP", "Warning", "DockMessages");
                    },
                    VehicleRebooted = vehicleRebooted,
                    Send = msg => connection.SendMessage(msg)
                };
            }
            return receiver;
        }

        private void loadDefinitions()
        {
            List<UasEvent> late;
            string which;
            lock (sync)
            {
                // Checked again under the lock because the version path, the late path and Tick
                // can all try to load at once; only the first one loads.
                if (Definitions != null)
                    return;

                var file = versionKnown ? EventDefinitions.FileFor(major, minor, patch) : EventDefinitions.FileFor(1, 16, 1);
                if (file == null)
                {
                    MainView.log.Warning($"Events: no definitions file in {EventFiles.DefinitionsFolder}, events are not shown");
                    return;
                }
                try
                {
                    Definitions = EventDefinitions.Load(file);
                    Rules = EventRules.Load(EventRules.FileFor(file));
                }
                catch (Exception ex)
                {
                    MainView.log.Error($"Events: definitions {file} not loaded", ex);
                    // A definitions file that loaded while its rules file failed is thrown away,
                    // so Definitions and Rules are either both set or both unset.
                    Definitions = null;
                    return;
                }
                // The held events are copied and cleared under the lock but replayed outside it,
                // since the handlers take the same lock.
                late = waiting.ToList();
                waiting.Clear();
            }

            which = versionKnown ? $"PX4 {major}.{minor}.{patch}" : "PX4 version unknown";
            MainView.log.Info($"Events: {which}, definitions {Definitions.Source} ({Definitions.Count} events), " +
                              $"rules {Rules.Source} (version {Rules.Version}), from {Path.GetDirectoryName(EventFiles.DefinitionsFolder)}");
            Translate.MessageColorManager.AddMessage($"Vehicle messages: definitions {Definitions.Source}", "GCS", "", "DockMessages");
            foreach (var m in late)
                receiverFor().Event(m);

            // a report that predates the definitions is re-fetched with names
            RequestHealthReport();
        }

        /// <summary>The detailed report of all modes, asked where the report message exists.</summary>
        public void RequestHealthReport()
        {
            if (Definitions == null || !Definitions.SupportedProtocols.Contains("health_and_arming_check"))
                return;

            // Only the last parameter is set, to 3; its meaning belongs to the vehicle's handling
            // of RUN_PREARM_CHECKS.
            connection.DoCommand(MavCmd.RUN_PREARM_CHECKS, 0, 0, 0, 0, 0, 0, 0, 3);
        }

        private void vehicleRebooted()
        {
            lock (sync)
            {
                // Reboots reported within 20 seconds of the last one count as the same reboot, so
                // states are cleared and the message is shown once.
                if ((DateTime.Now - lastReboot).TotalSeconds < 20)
                    return;
                lastReboot = DateTime.Now;
            }

            Report.Clear();
            endStates(st => true);
            Translate.MessageColorManager.AddMessage("Vehicle rebooted", "AP", "Warning", "DockMessages");

            // the vehicle re-runs its checks on start-up
            Task.Delay(5000).ContinueWith(_ => RequestHealthReport());
        }

        /// <summary>
        /// A vehicle firmware that copies events into STATUSTEXT must not show the same line
        /// twice. Preflight lines are covered by the report once there is one.
        /// </summary>
        public bool IsCopyOfEvent(string statusText)
        {
            // Preflight STATUSTEXT lines are dropped whenever a report exists, even when event
            // decoding has stopped.
            if (statusText.StartsWith("Preflight", StringComparison.OrdinalIgnoreCase))
                return Report.Current != null;
            return Decoding && Rules != null && Rules.IsStatusTextCopy(statusText);
        }

        // ------------------------------------------------------------------------ event -> GCS

        private void handleEvent(UasEvent msg)
        {
            // the log level is in the low four bits of LogLevels
            var level = msg.LogLevels & 0x0F;
            // A message without arguments is read as 40 zero bytes, so formatting and argument
            // reads never index past the end.
            var args = msg.Arguments ?? new byte[40];

            var def = Definitions.Find(msg.Id);
            if (def == null)
            {
                MainView.log.Info($"Events: unknown event 0x{msg.Id:X8} (seq {msg.Sequence}, level {level}) - definitions {Definitions.Source}");
                // Unknown events are always logged but shown to the pilot only at warning level
                // (4) or worse.
                if (level <= 4)
                    Translate.MessageColorManager.AddMessage($"Unknown vehicle message 0x{msg.Id:X8} (definitions of another firmware?)", "AP", severityKey(level), "DockMessages");
                return;
            }

            // Health and arming events are never shown one by one; they only feed the report,
            // which announces its changes when a set completes.
            if (def.Group == "health" || def.Group == "arming_check")
            {
                Report.Handle(Definitions, def, args, level);
                return;
            }

            var rule = Rules.For(def, level);
            var text = Definitions.Format(def, args, def.Message);
            lock (sync)
                lastReceived[def.Name] = DateTime.Now;
            MainView.log.Info($"Event {def.Name} [{EventRules.LevelNames[Math.Min(level, 9)]}] {text}");

            // Rules group R10 and levels 8 and above are logged only.
            if (rule.Group == EventRules.Group.R10 || level >= 8)
                return;

            // A rule level of zero or more replaces the vehicle's level; a negative rule level
            // keeps the vehicle's.
            var shown = rule.Level >= 0 ? rule.Level : level;
            var without = rule.WhenGnssOff.Length > 0 && connection.Gnss.Switch == GnssStatus.SwitchState.Off ? rule.WhenGnssOff : "";
            var history = without == "history" || without == "now";

            var map = rule.MapText.Length > 0 ? Definitions.Format(def, args, rule.MapText) : text;
            if (history)
            {
                // With GNSS switched off, a history-only or now-only event is shown as at least a
                // warning (4) and marked in its text.
                shown = Math.Max(shown, 4);
                text += " (GNSS OFF)";
                map += " (GNSS OFF)";
            }

            // the manual control sources the vehicle listens to and what it last did with each
            var sources = false;
            if (def.Name == "commander_rc_lost")
            {
                var line = connection.ManualControlSources.Lost();
                text = map = line.Text;
                sources = line.Kind == ManualControlSource.Kind.History;
                if (sources)
                    shown = Math.Max(shown, 5);
            }
            else if (def.Name == "commander_rc_regained")
                text = map = text.Replace("Manual control", connection.ManualControlSources.RegainedSource());

            var causes = def.Type == "append_health_and_arming_messages"
                ? problemsOfMode((uint)EventDefinitions.ArgumentInt(def, args, 0))
                : new List<HealthArmingReport.Problem>();

            var reason = string.Join("; ", causes.Select(p => p.Text).Distinct());

            // a single cause that has a pilot text says it all
            var clearedByCause = rule.EndCondition.StartsWith("cause_cleared");
            // The null-conditional yields null for an unknown cause name, so the comparison is
            // false and the cause is not treated as self-explaining.
            var causeAlone = clearedByCause && causes.Count == 1 && Rules.ForName(causes[0].Name)?.PilotText.Length > 0;
            if (causeAlone)
            {
                text = map = causes[0].Text;
                reason = "";
            }

            // shown with the cause (“Preflight Fail: Parachute: Deployed”)
            var announced = reason.Length > 0 ? text.TrimEnd(':', ' ') + ": " + reason : text;

            Translate.MessageColorManager.AddMessage(announced, "AP", severityKey(shown), "DockMessages");

            // A closing event removes its paired open states before any new state of its own is
            // started.
            if (rule.Clears.Length > 0)
                endPair(rule, def, args);

            // kept in the history only, nothing on the indicators
            if (without == "history" || sources)
            {
                Changed?.Invoke(this, EventArgs.Empty);
                return;
            }

            var timedOut = without != "now";
            switch (rule.Group)
            {
                case EventRules.Group.R1:
                    // An R1 event that closes others only clears them; it never opens a state of
                    // its own.
                    if (rule.Clears.Length == 0)
                        startState(def.Name, keyOf(rule, def, args), text, map, shown, rule, null, DateTime.MaxValue, timedOut);
                    if (!history)
                        speak(def.Name, text, shown, true);
                    break;

                case EventRules.Group.R2:
                    var endsAt = DateTime.MaxValue;
                    if (rule.EndCondition == "action_or_delay")
                        endsAt = DateTime.Now.AddSeconds(delayOf(def, args) + 5);
                    else if (rule.TimeoutS > 0)
                        endsAt = DateTime.Now.AddSeconds(rule.TimeoutS);

                    if (def.Name.StartsWith("commander_failsafe_enter"))
                        endStates(st => st.EndCondition == "action_or_delay");

                    // When the single cause already became the text, the reason is not shown a
                    // second time after it.
                    startState(def.Name, def.Name, text, map, shown, rule, causes, endsAt, timedOut, !causeAlone);
                    speak(def.Name, announced, shown, true);
                    break;

                case EventRules.Group.R3:
                    var slot = rule.Slot.Length > 0 ? rule.Slot : "status";
                    // Flight state lines expire after FlightStateLineS; other status lines hold
                    // until replaced in the same slot or ended otherwise.
                    startState(def.Name, slot, text, map, shown, rule, null, slot == "flight_state" ? DateTime.Now.AddSeconds(FlightStateLineS) : DateTime.MaxValue, timedOut);
                    break;

                case EventRules.Group.R4:
                    startState(def.Name, def.Name, text, map, shown, rule, null, DateTime.MaxValue, timedOut);
                    if (!history)
                        speak(def.Name, text, shown, true);
                    break;

                case EventRules.Group.R7:
                case EventRules.Group.R9:
                    // R7 and R9 events at critical or emergency level go to the map's critical
                    // banner and speech; below that, only R7 flashes for four seconds and R9 shows
                    // nothing extra.
                    if (shown <= 2)
                    {
                        MainView._dockMap?.MessageCritical(announced);
                        speak(def.Name, text, shown, false);
                    }
                    else if (rule.Group == EventRules.Group.R7)
                    {
                        MainView._dockMap?.FlashMessage(announced, 4);
                    }
                    break;
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Where the rule keeps the instance in the key, each instance is its own state.
        /// </summary>
        private static string keyOf(EventRules.Rule rule, EventDefinitions.EventDefinition def, byte[] args)
        {
            // Keyed instances share the "traffic#" prefix plus the argument value, e.g. argument
            // 42 gives "traffic#42", so each instance is its own state.
            return rule.KeyArgument >= 0 ? "traffic#" + EventDefinitions.ArgumentInt(def, args, rule.KeyArgument) : def.Name;
        }

        private void endPair(EventRules.Rule rule, EventDefinitions.EventDefinition def, byte[] args)
        {
            // only the open alarm of this instance a shut event can close
            var instanceKey = rule.KeyArgument >= 0 ? keyOf(rule, def, args) : null;
            lock (sync)
            {
                foreach (var key in states.Values.Where(s => rule.Clears.Contains(s.Name) && (instanceKey == null || s.Key == instanceKey)).Select(s => s.Key).ToList())
                    states.Remove(key);
            }
        }

        private static int delayOf(EventDefinitions.EventDefinition def, byte[] args)
        {
            // The first UInt16 argument is taken as the delay in seconds; with none, 10 seconds is
            // assumed.
            for (var i = 0; i < def.Arguments.Count; i++)
            {
                if (def.Arguments[i].Type == EventDefinitions.BaseType.UInt16)
                    return (int)EventDefinitions.ArgumentInt(def, args, i);
            }
            return 10;
        }

        private void startState(string name, string key, string text, string mapText, int level, EventRules.Rule rule,
                                List<HealthArmingReport.Problem> reasonProblems, DateTime endsAt, bool onMap, bool showReason = true)
        {
            reasonProblems = reasonProblems ?? new List<HealthArmingReport.Problem>();

            // R4 states ignore the rule's end condition and last until reboot, which ends every
            // state.
            var endCondition = rule.Group == EventRules.Group.R4 ? "reboot" : rule.EndCondition;
            if (endCondition.StartsWith("cause_cleared") && reasonProblems.Count == 0)
                // without a known cause nothing can clear it, it holds until mode change or disarm
                endCondition = "mode_change_disarm";

            lock (sync)
            {
                // A state with the same key overwrites the older one, so one slot or name holds at
                // most one state.
                states[key] = new VehicleEvents.ActiveState
                {
                    Key = key,
                    Name = name,
                    Text = text,
                    Reason = showReason ? string.Join("; ", reasonProblems.Select(p => p.Text).Distinct()) : "",
                    ReasonNames = reasonProblems.Select(p => p.Name).Distinct().ToList(),
                    Level = level,
                    Field = rule.Field,
                    Group = rule.Group,
                    Since = DateTime.Now,
                    EndsAt = endsAt,
                    EndCondition = endCondition,
                    OnMap = onMap,
                    Px4Acts = rule.Px4Acts,
                    MapText = mapText,
                    MapSeconds = mapSecondsOf(name, reasonProblems)
                };
            }
        }

        /// <summary>
        /// How long the alarm shows on the map for its causes - 0 when any cause says 0,
        /// otherwise the longest of them; without causes the alarm's own.
        /// </summary>
        private int mapSecondsOf(string alarmName, List<HealthArmingReport.Problem> causes)
        {
            if (Rules == null)
                return -1;

            var seconds = causes.Select(p => Rules.MapSecondsOf(p.Name)).Where(s => s >= 0).ToList();
            // For example cause seconds of 5, 20 and -1 give 20; any 0 among them gives 0. A
            // negative value means the rule has no setting.
            if (seconds.Count > 0)
                return seconds.Contains(0) ? 0 : seconds.Max();

            return Rules.MapSecondsOf(alarmName);
        }

        private void endStates(Func<VehicleEvents.ActiveState, bool> which)
        {
            bool ended;
            lock (sync)
            {
                // Keys are collected first and removed afterwards, because a dictionary cannot be
                // changed while it is enumerated.
                var keys = states.Values.Where(which).Select(s => s.Key).ToList();
                ended = keys.Count > 0;
                foreach (var key in keys)
                    states.Remove(key);
            }
            // Changed is raised only when something was actually removed, so the frequent Tick
            // does not cause redraws for nothing.
            if (ended)
                Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Tick()
        {
            loadDefinitionsIfVersionLate();
            endStates(st => DateTime.Now >= st.EndsAt);
        }

        public void Clear()
        {
            lock (sync)
            {
                states.Clear();
                waiting.Clear();
            }
            Report.Clear();
            // The receiver object is kept, stopped, and reused by receiverFor later.
            receiver?.Stop();
        }

        // ------------------------------------------------------------------ arming report -> GCS

        private void onSetCompleted(HealthArmingReport.Set previous, HealthArmingReport.Set current)
        {
            // the manual control check names what the GCS saw of the sources
            foreach (var p in current.Problems.Where(p => p.Name == "check_modes_manual_control"))
            {
                var line = connection.ManualControlSources.Missing();
                p.Text = line.Text;
                if (line.Kind == ManualControlSource.Kind.Note)
                    p.Level = Math.Max(p.Level, 5);
            }

            // the pilot's words and thresholds from the rules where there are some
            foreach (var p in current.Problems)
            {
                var pilot = pilotTextOf(p.Name);
                if (pilot != null)
                    p.Text = pilot;
            }

            // Problems are compared by name and text together, so a check whose wording changes
            // counts as one failure gone and one new.
            var before = new HashSet<string>(previous?.Problems.Select(p => p.Name + "|" + p.Text) ?? Enumerable.Empty<string>());
            var now = new HashSet<string>(current.Problems.Select(p => p.Name + "|" + p.Text));

            // new failures since the previous set go to the history
            foreach (var p in current.Problems.Where(p => !before.Contains(p.Name + "|" + p.Text) && shownInHistory(p)))
                Translate.MessageColorManager.AddMessage("Check: " + p.Text, "AP", severityKey(p.Level), "DockMessages");

            // failures of the previous set that are gone now have passed
            if (previous != null)
                foreach (var p in previous.Problems.Where(p => !now.Contains(p.Name + "|" + p.Text) && shownInHistory(p)))
                    Translate.MessageColorManager.AddMessage("Check passed: " + p.Text, "AP", "", "DockMessages");

            // a wind state ends once no wind check fails
            if (!current.Problems.Any(p => p.Name.Contains("wind")))
                endStates(st => st.EndCondition == "set_or_timeout" && st.Name.Contains("wind"));

            // a state whose causes all left the failing set is cleared
            var problemNames = new HashSet<string>(current.Problems.Select(p => p.Name));
            // States without any recorded cause names match here, since Any over an empty list is
            // false; startState avoids this by switching those to mode_change_disarm.
            endStates(st => st.EndCondition.StartsWith("cause_cleared") && !st.ReasonNames.Any(problemNames.Contains));

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The rules' pilot wording for the check, with the vehicle's parameters filled into
        /// the placeholders. Null when not every placeholder's value is known yet - the
        /// vehicle's own text stays.
        /// </summary>
        private string pilotTextOf(string problemName)
        {
            var template = Rules?.ForName(problemName)?.PilotText;
            if (string.IsNullOrEmpty(template))
                return null;

            var allValuesKnown = true;
            // Placeholders are upper-case parameter names in braces; each is replaced by the
            // parameter's value with up to two decimals and an invariant decimal point.
            var text = Regex.Replace(template, @"\{([A-Z][A-Z0-9_]*)\}", placeholder =>
            {
                var param = connection.ParamList[placeholder.Groups[1].Value];
                if (param == null)
                {
                    allValuesKnown = false;
                    return "";
                }
                return param.GetValue().ToString("0.##", CultureInfo.InvariantCulture);
            });
            if (!allValuesKnown)
                return null;

            // the C3 note only where the vertical fence is 120 m
            var ceiling = connection.ParamList["GF_MAX_VER_DIST"];
            // When the parameter is still unknown the note stays in the text.
            if (ceiling != null && Math.Round(ceiling.GetValue()) != 120)
                text = text.Replace(" (C3 height limit)", "");

            return text;
        }

        /// <summary>
        /// Errors and warnings only, and none that the rules hide.
        /// </summary>
        private bool shownInHistory(HealthArmingReport.Problem p)
        {
            if (p.Level > 4)
                return false;
            var rule = Rules?.ForName(p.Name);
            return rule == null || rule.Group != EventRules.Group.R10;
        }

        private List<HealthArmingReport.Problem> problemsOfMode(uint customMode)
        {
            var set = Report.Current;
            if (set == null || Definitions == null)
                return new List<HealthArmingReport.Problem>();

            var group = Definitions.ModeGroupOf(customMode);
            var list = set.ProblemsOf(group).Where(notHidden).ToList();

            // errors name the failure, else warnings, else all
            var errors = list.Where(p => p.Level <= 3).ToList();
            // The failure is described by errors (level 3 or worse) when there are any, else by
            // warnings (level 4), else by whatever the mode group lists.
            return errors.Count > 0 ? errors : list.Where(p => p.Level == 4).ToList() is var warnings && warnings.Count > 0 ? warnings : list;
        }

        // ------------------------------------------------------------ status for Telemetry.cs

        public List<VehicleEvents.ActiveState> ActiveStates()
        {
            lock (sync)
                return states.Values.OrderByDescending(s => s.Since).ToList();
        }

        public bool IsActive(string eventName)
        {
            lock (sync)
                return states.Values.Any(s => s.Name == eventName);
        }

        /// <summary>
        /// Whether the vehicle sent this event within the given seconds.
        /// </summary>
        public bool ReceivedWithin(string eventName, double seconds)
        {
            lock (sync)
                return lastReceived.TryGetValue(eventName, out var at) && (DateTime.Now - at).TotalSeconds <= seconds;
        }

        /// <summary>Which mode's column the displayed set has (-1 before the definitions).</summary>
        public int CurrentModeGroup => Definitions != null && connection.CurrentState.HeartBeat.IsValid ? Definitions.ModeGroupOf(connection.CurrentState.HeartBeat.CustomMode) : -1;

        public int ModeGroupOf(uint customMode) => Definitions?.ModeGroupOf(customMode) ?? -1;

        /// <summary>
        /// Why the mode cannot be set now, from the failing checks of the mode's group -
        /// null while the report has nothing against it.
        /// </summary>
        public string ModeUnavailableReason(uint customMode)
        {
            var set = Report.Current;
            if (set == null || Definitions == null)
                return null;
            var group = Definitions.ModeGroupOf(customMode);
            if (group < 0)
                return null;

            var running = connection.CurrentState.IsVehicleArmed;
            // Armed, the mode is judged by whether it can run; disarmed, by whether it can be
            // armed in.
            if (running ? set.CanRunIn(group) : set.CanArmIn(group))
                return null;

            var failing = set.ProblemsOf(group).Where(p => p.Level <= 4).Select(p => p.Text).Distinct().ToList();
            if (failing.Count > 0)
                return string.Join("; ", failing);

            // The report can refuse the mode without any error or warning for it, so a general
            // line is given instead.
            return running ? "not available now" : "cannot arm in this mode now";
        }

        /// <summary>
        /// The worst level and the texts of what the vehicle reports on one indicator.
        /// With allModes - every failed check whatever mode it belongs to.
        /// </summary>
        public (int level, List<string> tooltips) FieldLevel(string field, bool allModes = false)
        {
            // 8 is above every shown level, so an indicator with nothing against it returns 8 and
            // an empty list.
            var level = 8;
            var texts = new List<string>();

            foreach (var s in ActiveStates().Where(s => s.Field == field))
            {
                level = Math.Min(level, s.Level);
                texts.Add(s.Text);
            }

            var set = Report.Current;
            if (set != null && Rules != null)
            {
                var mode = CurrentModeGroup;
                // Before the mode group is known, every problem of the set counts as if allModes
                // were set.
                foreach (var p in allModes || mode < 0 ? set.Problems : set.ProblemsOf(mode))
                {
                    var rule = Rules.ForName(p.Name);
                    if (rule != null && rule.Field == field && rule.Group != EventRules.Group.R10)
                    {
                        level = Math.Min(level, p.Level);
                        texts.Add(p.Text);
                    }
                }
            }

            return (level, texts.Distinct().ToList());
        }

        // ------------------------------------------------------------------------- helpers

        public static string severityKey(int level)
        {
            if (level <= 1) return "Emergency";
            if (level <= 3) return "Critical";
            if (level == 4) return "Warning";
            return "";
        }

        /// <summary>
        /// Says the text when it is critical or emergency, or when always is set; the same
        /// text is said at most once in 10 seconds.
        /// </summary>
        private void speak(string name, string text, int level, bool always)
        {
            // With always set, levels above 2 are also spoken, though in the normal voice.
            if (!always && level > 2)
                return;

            lock (sync)
            {
                // Repeats are keyed on the wording, not the event name, so two events with the
                // same text share one ten-second limit.
                if (lastSpoken.TryGetValue(text, out var at) && (DateTime.Now - at).TotalSeconds < 10)
                    return;
                lastSpoken[text] = DateTime.Now;
            }

            if (level <= 2)
                SpeechEngine.SpeechEngine.GetInstance().SayCritical(text);
            else
                SpeechEngine.SpeechEngine.GetInstance().Say(text);
        }

        private bool notHidden(HealthArmingReport.Problem p) => Rules?.ForName(p.Name)?.Group != EventRules.Group.R10;
    }
}
