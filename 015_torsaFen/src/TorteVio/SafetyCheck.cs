/*
 * Compares each UAV parameter named in the settings file against the value that the chosen safety
 * profile or the selected battery type expects, then lets the user settle any differences. When
 * parameters finish loading, OnParametersLoaded skips armed or incompletely loaded vehicles and
 * records the vehicle in a per-session set. It then hands off to RunCheck, which picks a profile
 * by airframe and a battery type. ShowResult runs the comparison and shows a modal dialog on the
 * GUI thread. The user's choice leads to Apply (write to the UAV, maybe reboot), to TakeFromUav
 * (copy UAV values into the profile or battery type), or to the editor page. The MainView
 * connection and the checked-vehicle set are shared by all of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Forms;
using torsaFen.Forms;
using torsaFen.IxvaRex;
using torsaFen.Modules;
using MavLinkNet;
using Translate;
using Utilities;

namespace torsaFen.TorteVio
{
    /// <summary>
    /// Checks the UAV's safety settings against the selected safety profile when
    /// a UAV connects.
    /// </summary>
    public static class SafetyCheck
    {
        // --- UAV connected ---

        private static MAVConnection Connection { get { return MainView.MavConnection; } }

        /// <summary>True when a UAV is connected.</summary>
        public static bool UavConnected
        {
            // The instance is tested for null first, so a missing main view gives false before
            // IsConnected is read.
            get { return MainView.GetInstance() != null && MainView.GetInstance().IsConnected && Connection != null; }
        }

        public static bool AllParametersReceived
        {
            // ParamsCount > 0 stops an unknown total from passing trivially, since any list count
            // is at least 0. For example, 998 of 1000 parameters received gives false.
            get { return UavConnected && Connection.ParamsCount > 0 && Connection.ParamList.Count >= Connection.ParamsCount; }
        }

        /// <summary>
        /// Without a main view or an anyPx4 instance, the name is passed through unchanged.
        /// </summary>
        private static string ParamNameOnUav(string px4Name)
        {
            AnyPx4 anyPx4 = MainView.GetInstance()?.anyPx4;
            if (anyPx4 == null)
                return px4Name;
            return anyPx4.GetParamName(px4Name, false);
        }

        private static MAVLinkParam UavParam(SafetySetting setting)
        {
            if (!UavConnected || string.IsNullOrEmpty(setting.Param))
                return null;
            // Callers treat a null result as the UAV not having the parameter.
            return Connection.ParamList[ParamNameOnUav(setting.Param)];
        }

        /// <summary>The UAV's value of a setting, or null when the UAV has not it.</summary>
        public static double? UavValue(SafetySetting setting)
        {
            MAVLinkParam param = UavParam(setting);
            return param == null ? (double?)null : param.GetValue();
        }

        /// <summary>The profile's (or the battery type's) value of a setting.</summary>
        public static double? TargetValue(SafetySetting setting, SafetyProfile profile, BatteryType battery)
        {
            double value;
            // A battery setting is looked up only in the battery type, never in the profile. A
            // null battery or a missing id yields a null target.
            if (setting.IsBatterySetting)
                return battery != null && battery.Values.TryGetValue(setting.Id, out value) ? value : (double?)null;
            return profile != null && profile.Values.TryGetValue(setting.Id, out value) ? value : (double?)null;
        }

        /// <summary>Compares one setting.</summary>
        public static SafetyComparison Compare(SafetySetting setting, SafetyProfile profile, BatteryType battery)
        {
            // Readiness here means the full parameter list has arrived. With a partial list, every
            // non-excluded setting comes out as NoUav.
            return Compare(setting, profile, battery, AllParametersReceived, s => UavValue(s));
        }

        /// <summary>
        /// Compares one setting; the caller supplies reachability and the values.
        /// </summary>
        public static SafetyComparison Compare(SafetySetting setting, SafetyProfile profile, BatteryType battery,
            bool uavReady, Func<SafetySetting, double?> uavValue)
        {
            SafetyComparison result = new SafetyComparison
            {
                Setting = setting,
                Target = TargetValue(setting, profile, battery)
            };

            // The value delegate is only called when the UAV is ready.
            result.UavValue = uavReady ? uavValue(setting) : (double?)null;

            // The order of checks decides the result. Exclusion beats everything, even with no UAV
            // connected. After that come no UAV, no UAV value, no target, and finally the value
            // comparison. For example, an excluded setting on a disconnected UAV is Excluded, not
            // NoUav.
            if (profile != null && profile.Excluded.Contains(setting.Id))
                result.Match = SafetyMatch.Excluded;
            else if (!uavReady)
                result.Match = SafetyMatch.NoUav;
            else if (!result.UavValue.HasValue)
                result.Match = SafetyMatch.NotAvailable;
            else if (!result.Target.HasValue)
                result.Match = SafetyMatch.NoTarget;
            else if (setting.SameValue(result.Target.Value, result.UavValue.Value))
                result.Match = SafetyMatch.Equal;
            else
                result.Match = SafetyMatch.Different;

            return result;
        }

        /// <summary>
        /// Only settings that have a parameter and are not ground-station settings are compared, in
        /// file order. The settings file is cached after its first load.
        /// </summary>
        public static List<SafetyComparison> CompareAll(SafetyProfile profile, BatteryType battery)
        {
            return SafetySettingsFile.Load().UavSettings
                .Select(setting => Compare(setting, profile, battery)).ToList();
        }

        // --- applying ---

        /// <summary>Writes all Different settings to the UAV.</summary>
        public static void Apply(IEnumerable<SafetyComparison> differences, string profileName)
        {
            // Does nothing, and writes no message, when no UAV is connected.
            if (!UavConnected)
                return;

            List<string> applied = new List<string>();
            List<string> rebootNeeded = new List<string>();

            foreach (SafetyComparison difference in differences)
            {
                // Only Different entries that have a target are written; anything else in the
                // sequence is skipped silently.
                if (difference.Match != SafetyMatch.Different || !difference.Target.HasValue)
                    continue;
                SafetySetting setting = difference.Setting;
                // The parameter is read again to learn its type. If it is gone from the list, the
                // setting is skipped and not reported.
                MAVLinkParam param = UavParam(setting);
                if (param == null)
                    continue;

                // Float parameters receive the target as is; every other type gets it rounded to
                // an integer. For example, a target of 2.6 on an integer parameter is written as
                // 3.
                if (param.Type == MavParamType.REAL32 || param.Type == MavParamType.REAL64)
                    Connection.SetParam(setting.Param, difference.Target.Value);
                else
                    Connection.SetParam(setting.Param, (int)Math.Round(difference.Target.Value));

                applied.Add(setting.FullLabel + ": " + setting.FormatValue(difference.UavValue.GetValueOrDefault()) + " → " + setting.FormatValue(difference.Target.Value));
                if (setting.Reboot)
                    rebootNeeded.Add(setting.FullLabel);
            }

            // When nothing was written, there is neither a message nor a reboot prompt.
            if (applied.Count == 0)
                return;

            MessageColorManager.AddMessage(
                string.Format("Safety profile \"{0}\": {1} setting(s) written. ", profileName, applied.Count)
                + string.Join("; ", applied),
                "GCS", "", "DockMessages", false);

            // A single prompt covers all written settings that need a reboot, and it comes after
            // all writes.
            if (rebootNeeded.Count > 0)
                AskForReboot(rebootNeeded);
        }

        /// <summary>
        /// Writes the UAV's Different settings into the profile, and stores it.
        /// Each changed value lands in the profile or in the battery type
        /// depending on the setting's Source. "onTaken" defers both to the caller.
        /// </summary>
        public static void TakeFromUav(List<SafetyComparison> differences, SafetyProfile profile,
            BatteryType battery, Action onTaken)
        {
            // This stays null when the caller supplies onTaken, so the battery file is neither
            // loaded nor saved here; the caller owns saving.
            BatteryFile batteries = null;
            if (onTaken == null)
            {
                // The confirmation dialog appears only in the self-saving path. Answering anything
                // but Yes leaves the profile and the battery file untouched.
                DialogResult result = DarkMessageBox.ShowWarning(
                    $"Store the UAV's {differences.Count} value(s) in the safety profile \"{profile.Name}\"?\n\n" +
                    "The profile on this PC changes, for every UAV checked with it. The UAV stays as it is.",
                    "UAV → Profile", DarkDialogButton.YesNo);
                if (result != DialogResult.Yes)
                {
                    MessageColorManager.AddMessage(
                        $"Safety profile \"{profile.Name}\": not changed; {differences.Count} difference(s) stay.",
                        "GCS", "Warning", "DockMessages", false);
                    return;
                }

                // The battery file is read here and written once, with the profile.
                batteries = SafetyProfileStore.LoadBatteries();
                // The battery argument is replaced with the matching type from the freshly loaded
                // file, so edits land in the object that is saved below. With no selected battery
                // or an unknown name, battery becomes null and battery settings are skipped.
                battery = batteries.TypeOf(batteries.Batteries
                    .FirstOrDefault(b => b.Name == SafetyProfileStore.SelectedBatteryName));
            }

            List<string> changes = new List<string>();
            foreach (SafetyComparison difference in differences)
            {
                SafetySetting setting = difference.Setting;
                // Entries without a UAV value have nothing to take.
                if (!difference.UavValue.HasValue)
                    continue;

                if (setting.IsBatterySetting)
                {
                    // A battery setting with no battery type is dropped. It is neither moved into
                    // the profile nor listed as changed.
                    if (battery == null)
                        continue;
                    battery.Values[setting.Id] = difference.UavValue.Value;
                }
                else
                {
                    profile.Values[setting.Id] = difference.UavValue.Value;
                }
                // "-" marks a setting the profile had no value for before.
                changes.Add(setting.FullLabel + ": " + (difference.Target.HasValue ? setting.FormatValue(difference.Target.Value) : "-") + " → " + setting.FormatValue(difference.UavValue.Value));
            }

            if (onTaken != null)
            {
                // The callback runs before the message, and nothing is written to disk on this
                // path.
                onTaken();
                MessageColorManager.AddMessage(
                    $"Safety profile \"{profile.Name}\": {changes.Count} value(s) taken from the UAV (not saved yet). " + string.Join("; ", changes),
                    "GCS", "", "DockMessages", false);
                return;
            }

            // SaveProfile also stamps LastChange on the profile.
            SafetyProfileStore.SaveProfile(profile);
            if (batteries != null)
                SafetyProfileStore.SaveBatteries(batteries);
            MessageColorManager.AddMessage(
                $"Safety profile \"{profile.Name}\": {changes.Count} value(s) taken from the UAV and saved. " + string.Join("; ", changes),
                "GCS", "", "DockMessages", false);
        }

        // --- on connect ---

        // UAVs checked this session.
        private static readonly HashSet<string> checkedUavs = new HashSet<string>();

        private static void AskForReboot(List<string> settings)
        {
            DialogResult result = DarkMessageBox.ShowWarning(
                "These settings take effect only after a reboot of the UAV:\n\n" + string.Join("\n", settings)
                + "\n\nReboot the UAV now?", "Reboot needed", DarkDialogButton.YesNo);
            if (result != DialogResult.Yes)
            {
                MessageColorManager.AddMessage("Safety profile: reboot postponed; the new values take effect after the next reboot.",
                    "GCS", "Warning", "DockMessages", false);
                return;
            }
            // This sends the restart request without waiting; the session continues.
            Connection.RequestVehicleRestart(null);
        }

        private static string UavIdentity()
        {
            // A missing autopilot version or a zero uid falls back to the system id. For example,
            // uid 0x1A becomes "uid 000000000000001A", padded to 16 hex digits.
            ulong uid = Connection.uasAutoPilotVersion == null ? 0UL : (ulong)Connection.uasAutoPilotVersion.Uid;
            return uid != 0 ? "uid " + uid.ToString("X16") : "sysid " + Connection.SystemId;
        }

        /// <summary>The UAV's airframe (SYS_AUTOSTART), or null.</summary>
        public static int? Airframe()
        {
            if (!UavConnected)
                return null;
            // SYS_AUTOSTART is read by this exact name, without the mapping in ParamNameOnUav.
            MAVLinkParam param = Connection.ParamList["SYS_AUTOSTART"];
            return param == null ? (int?)null : (int)Math.Round(param.GetValue());
        }

        public static BatteryType SelectedBatteryType()
        {
            // batteries.json is read from disk on each call. The result is null when no battery is
            // selected, the name is unknown, or its type is not listed.
            BatteryFile file = SafetyProfileStore.LoadBatteries();
            Battery battery = file.Batteries.FirstOrDefault(b => b.Name == SafetyProfileStore.SelectedBatteryName);
            return file.TypeOf(battery);
        }

        /// <summary>Checks the UAV once its parameters are loaded.</summary>
        public static void OnParametersLoaded()
        {
            if (!UavConnected)
                return;

            string uid = UavIdentity();

            // This check comes before recording the identity. The set only tells a reconnect
            // during flight from a vehicle first seen already armed; neither case is checked.
            if (Connection.CurrentState.IsVehicleArmed)
            {
                // The connection came back during a flight: no check, and no second one.
                if (checkedUavs.Contains(uid))
                    MessageColorManager.AddMessage(
                        "Safety profile: reconnected in the air, not checked again.",
                        "GCS", "", "DockMessages", false);
                else
                    MessageColorManager.AddMessage(
                        "Safety profile: the UAV is already in the air, not checked.",
                        "GCS", "Warning", "DockMessages", false);
                return;
            }

            // The identity is not recorded on this path, so a later connect with a complete list
            // is still checked.
            if (!AllParametersReceived)
            {
                // "Check now" runs later, over the whole list.
                MessageColorManager.AddMessage(
                    "Safety profile: not all parameters received, not checked. Use \"Check now\" on the Emergency actions page.",
                    "GCS", "Warning", "DockMessages", false);
                return;
            }

            // The identity is recorded before the check runs, so a check that throws still counts
            // as done for this session.
            checkedUavs.Add(uid);

            try
            {
                // false: the dialog opens only when differences exist.
                RunCheck(false);
            }
            catch (Exception ex)
            {
                MainView.log.Error("Safety profile check failed.", ex);
                MessageColorManager.AddMessage("Safety profile: check failed (" + ex.Message + ").",
                    "GCS", "Warning", "DockMessages", false);
            }
        }

        // --- on demand ---

        /// <summary>
        /// Compares now, with the selected battery type (battery settings included).
        /// With showWhenEqual the dialog shows even without differences.
        /// </summary>
        public static void RunCheck(bool showWhenEqual)
        {
            // A null airframe makes the lookup fall back to the active profile, then to the first
            // profile.
            SafetyProfile profile = SafetyProfileStore.ProfileForAirframe(Airframe());
            if (profile == null)
            {
                // A null airframe formats as an empty string here.
                MessageColorManager.AddMessage(
                    $"Safety profile: none for airframe {Airframe()}, not checked.",
                    "GCS", "Warning", "DockMessages", false);
                return;
            }

            BatteryType battery = SelectedBatteryType();
            string batteryText = battery == null ? "no battery selected" : "battery \"" + SafetyProfileStore.SelectedBatteryName + "\" (" + battery.Name + ")";

            ShowResult(profile, battery, batteryText, showWhenEqual);
        }

        /// <summary>
        /// Shows the dialog on the GUI thread; called when all parameters arrived,
        /// and from the on-demand check.
        /// </summary>
        public static void ShowResult(SafetyProfile profile, BatteryType battery, string batteryText, bool showWhenEqual,
            Action onTaken = null)
        {
            // Only Different entries are kept, so the dialog and every follow-up action see
            // conflicts only, not missing values or targets.
            List<SafetyComparison> differences = CompareAll(profile, battery).Where(c => c.Match == SafetyMatch.Different).ToList();

            if (differences.Count == 0)
            {
                MessageColorManager.AddMessage($"Safety profile \"{profile.Name}\", {batteryText}: UAV matches.",
                    "GCS", "", "DockMessages", false);
                // With showWhenEqual set, the dialog still opens, with an empty list.
                if (!showWhenEqual)
                    return;
            }

            // The comparison runs on the calling thread; only the dialog and the follow-up actions
            // are marshalled to the GUI thread.
            MainView.InvokeIfRequired(MainView.GetInstance(), () =>
            {
                SafetyDifferencesDialog dialog = new SafetyDifferencesDialog(profile.Name, batteryText, differences);
                // The dialog is modal, so Choice is read only after it closes.
                dialog.ShowDialog(MainView.GetInstance());

                switch (dialog.Choice)
                {
                    case SafetyDifferencesDialog.Answer.ProfileToUav:
                        // The values written are the ones from the comparison above; they are not
                        // read again after the dialog closes.
                        Apply(differences, profile.Name);
                        break;
                    case SafetyDifferencesDialog.Answer.UavToProfile:
                        TakeFromUav(differences, profile, battery, onTaken);
                        break;
                    case SafetyDifferencesDialog.Answer.Edit:
                        MainView.GetInstance().OpenEmergencyActions();
                        break;
                    default:
                        // Closing the dialog without a choice ends up here. A warning is logged
                        // only when there were differences to ignore.
                        if (differences.Count > 0)
                            MessageColorManager.AddMessage(
                                $"Safety profile \"{profile.Name}\": {differences.Count} difference(s) ignored for this connection.",
                                "GCS", "Warning", "DockMessages", false);
                        break;
                }
            });
        }
    }
}
