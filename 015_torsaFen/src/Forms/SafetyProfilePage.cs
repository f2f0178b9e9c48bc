/*
 * Edits named profiles of failsafe settings and compares them with the parameters of the connected
 * UAV. The constructor builds the fixed layout, loads the profile for the UAV's airframe, fills
 * the section list and shows the overview. It then starts a one-second timer that refreshes the
 * UAV column. ShowSection rebuilds the content panel on every switch and refills `rows`, which
 * RefreshUavColumn walks to color the UAV cells, the section list and the status line. Editor
 * changes reach `profile.Values` or the selected battery type's `Values` through SetTarget, which
 * marks the page modified until Save, Revert or a profile switch.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.SeldaTra;
using torsaFen.TorteVio;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Translate;
using Utilities;
using DarkDialogButton = DarkUI.Forms.DarkDialogButton;

namespace torsaFen.Forms
{
    /// <summary>
    /// Emergency actions: named profiles of the failsafe settings, compared against the connected UAV.
    /// </summary>
    public class SafetyProfilePage : DarkDocument
    {
        /// <summary>
        /// Also the dock text, with " *" appended while modified, and the caption of every message
        /// box on this page.
        /// </summary>
        private const string PageTitle = "Emergency actions";
        private const int SectionListWidth = 170;
        /// <summary>
        /// Maximum width in pixels of setting names and overview links; labels wrap to more lines
        /// beyond it.
        /// </summary>
        private const int NameWidth = 220;
        /// <summary>
        /// Width of the drop-downs and the battery selector, the maximum width of bitmask checkbox
        /// panels, and the wrap width of the overview profile cell.
        /// </summary>
        private const int EditorWidth = 200;
        private const int NumberBoxWidth = 80;
        /// <summary>
        /// Maximum width of a UAV cell before its text wraps.
        /// </summary>
        private const int UavWidth = 170;
        /// <summary>
        /// First entry of the battery selector; SelectBattery turns it into a null
        /// SelectedBatteryName.
        /// </summary>
        private const string NoBattery = "(none)";

        /// <summary>
        /// Section, setting and fail state definitions, loaded once per page and never replaced.
        /// </summary>
        readonly SafetySettingsFile definitions = SafetySettingsFile.Load();
        /// <summary>
        /// Not null once the constructor has run: LoadProfile falls back to a fresh unsaved
        /// profile.
        /// </summary>
        SafetyProfile profile;
        /// <summary>
        /// Reloaded with every LoadProfile and written with every Save, so battery type edits are
        /// kept or discarded together with the profile.
        /// </summary>
        BatteryFile batteries;
        /// <summary>
        /// Set only through SetModified; drives the title asterisk, the status line and the save
        /// prompt in AskToSaveChanges.
        /// </summary>
        bool modified;
        bool expertView;
        /// <summary>
        /// Id of the shown section; "overview" is built by BuildOverview, every other id by
        /// BuildSettingsTable.
        /// </summary>
        string currentSection = "overview";

        ComboBox profileSelector;
        ComboBox batterySelector;
        DarkCheckBox expertCheck;
        DarkLabel statusLabel;
        DarkListView sectionList;
        Panel content;
        /// <summary>
        /// ShowSection clears its tips on each rebuild; the 20000 ms pop delay keeps long help
        /// texts readable.
        /// </summary>
        readonly ToolTip toolTip = new ToolTip { AutoPopDelay = 20000 };

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so its handler can update controls
        /// directly.
        /// </summary>
        readonly Timer refreshTimer = new Timer { Interval = 1000 };
        /// <summary>
        /// True while BuildSettingsTable creates editors, so SetTarget ignores change events raised
        /// while initial values are set.
        /// </summary>
        bool fillingEditors;

        /// <summary>
        /// Ties a setting to its controls in the shown section; Editor stays null for overview
        /// rows.
        /// </summary>
        class FieldRow
        {
            public SafetySetting Setting;
            public Label Name;
            public Control Editor;
            public Label Uav;
        }

        /// <summary>
        /// Drop-down item pairing a parameter value with its display text; ComboBox shows the
        /// ToString result.
        /// </summary>
        class Option
        {
            public double Value;
            public string Text;

            public override string ToString() => Text;
        }

        /// <summary>
        /// Holds only the rows of the current section; cleared at the start of every ShowSection.
        /// </summary>
        readonly List<FieldRow> rows = new List<FieldRow>();
        /// <summary>
        /// Created on first use by BoldFont and disposed in Dispose.
        /// </summary>
        Font boldFont;

        /// <summary>
        /// BuildLayout must come first: LoadProfile fills both selectors and, through SetModified,
        /// writes the status label. A null profile name from the store falls back to the first
        /// stored profile.
        /// </summary>
        public SafetyProfilePage()
        {
            DockText = PageTitle;
            Padding = new Padding(5);
            Size = new Size(1100, 720);

            BuildLayout();
            LoadProfile(SafetyProfileStore.ProfileForAirframe(SafetyCheck.Airframe())?.Name);
            FillSectionList();
            ShowSection("overview");

            // Started last, so the first tick already finds the overview rows in place.
            refreshTimer.Tick += (s, e) => RefreshUavColumn();
            refreshTimer.Start();
        }

        #region Layout

        void BuildLayout()
        {
            // Wrapping lets the buttons move to a second line on a narrow page; AutoSize grows the
            // row to fit.
            FlowLayoutPanel top = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0, 4, 0, 4),
                WrapContents = true
            };

            top.Controls.Add(new DarkLabel { Text = "Profile", AutoSize = true, Margin = new Padding(3, 8, 3, 0) });
            profileSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            // SelectionChangeCommitted fires only on a user choice, not when LoadProfile sets
            // SelectedItem in code, so reloading does not call SwitchProfile again.
            profileSelector.SelectionChangeCommitted += (s, e) => SwitchProfile(profileSelector.SelectedItem as string);
            top.Controls.Add(profileSelector);

            top.Controls.Add(new DarkLabel { Text = "Battery", AutoSize = true, Margin = new Padding(12, 8, 3, 0) });
            batterySelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = EditorWidth };
            batterySelector.SelectionChangeCommitted += (s, e) => SelectBattery();
            top.Controls.Add(batterySelector);

            top.Controls.Add(MakeButton("Save", (s, e) => Save()));
            top.Controls.Add(MakeButton("Save as...", (s, e) => SaveAs()));
            top.Controls.Add(MakeButton("Revert", (s, e) => Revert()));
            top.Controls.Add(MakeButton("Take from UAV", (s, e) => TakeFromUav()));
            top.Controls.Add(MakeButton("Apply to UAV", (s, e) => ApplyToUav()));
            top.Controls.Add(MakeButton("Check now", (s, e) => CheckNow()));
            top.Controls.Add(MakeButton("Profiles folder", (s, e) => OpenProfilesFolder()));
            top.Controls.Add(MakeButton("Close", (s, e) => Close()));

            expertCheck = new DarkCheckBox { Text = "Expert view", AutoSize = true, Margin = new Padding(12, 8, 3, 0) };
            // An expert-only section would vanish from the list when expert view is turned off, so
            // the page falls back to the overview before the list and content are rebuilt.
            expertCheck.CheckedChanged += (s, e) =>
            {
                expertView = expertCheck.Checked;
                SafetySection section = definitions.Sections.FirstOrDefault(x => x.Id == currentSection);
                if (!expertView && section != null && section.Expert) currentSection = "overview";
                FillSectionList();
                ShowSection(currentSection);
            };
            top.Controls.Add(expertCheck);

            statusLabel = new DarkLabel
            {
                Dock = DockStyle.Top,
                AutoSize = false,
                Height = 36,
                Padding = new Padding(4, 3, 0, 0)
            };

            sectionList = new DarkListView
            {
                Dock = DockStyle.Left,
                Width = 170
            };
            // When ShowSection itself selects the item, currentSection already equals its id, so
            // the guard avoids a second rebuild.
            sectionList.SelectedIndicesChanged += (s, e) =>
            {
                if (sectionList.SelectedIndices.Count == 0) return;
                SafetySection section = sectionList.Items[sectionList.SelectedIndices[0]].Tag as SafetySection;
                if (section != null && section.Id != currentSection) ShowSection(section.Id);
            };

            content = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Padding = new Padding(10, 0, 0, 0)
            };

            // Docked controls added later claim their edge first. `top` takes the full top edge,
            // the status line sits under it, the section list takes the left side of the rest, and
            // `content` fills what remains.
            Controls.Add(content);
            Controls.Add(sectionList); // left of the content area, below the profile row and the status line
            Controls.Add(statusLabel);
            Controls.Add(top);
        }

        DarkButton MakeButton(string text, EventHandler onClick)
        {
            // AutoSize is off, so the width is the measured text plus 24 pixels for border and
            // padding.
            int width = TextRenderer.MeasureText(text, Font).Width + 24;
            DarkButton button = new DarkButton
            {
                Text = text,
                AutoSize = false,
                Width = width,
                Height = 26,
                Padding = new Padding(2),
                Margin = new Padding(6, 3, 0, 0)
            };
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// Rebuilds the list and skips expert sections outside expert view and sections hidden for
        /// the C3, then reselects the current section.
        /// </summary>
        void FillSectionList()
        {
            sectionList.Items.Clear();
            foreach (SafetySection section in definitions.Sections)
            {
                if (section.Expert && !expertView) continue;
                if (HiddenForC3(section.Id)) continue;
                sectionList.Items.Add(new DarkListItem(section.Title) { Tag = section });
            }
            SelectCurrentSectionInList();
        }

        /// <summary>
        /// Leaves the selection unchanged when the current section is not in the list.
        /// </summary>
        void SelectCurrentSectionInList()
        {
            for (int index = 0; index < sectionList.Items.Count; index++)
                if ((sectionList.Items[index].Tag as SafetySection)?.Id == currentSection)
                {
                    sectionList.SelectItem(index);
                    return;
                }
        }

        // the combined state of a section vs the UAV: different wins, then equal; null when there is nothing to compare yet
        SafetyMatch? SectionMatch(SafetySection section)
        {
            // No color for the overview, and none until all parameters are in, because comparisons
            // would be incomplete.
            if (section.Id == "overview" || !SafetyCheck.AllParametersReceived) return null;

            // Settings of the ground station have no UAV parameter. Only Equal and Different
            // count; for example Equal, Excluded and NoTarget give Equal, and any Different gives
            // Different.
            List<SafetyMatch> parts = VisibleSettings(section.Id)
                .Where(s => !s.IsGcsSetting)
                .Select(s => Compare(s).Match).ToList();
            if (parts.Contains(SafetyMatch.Different)) return SafetyMatch.Different;
            if (parts.Contains(SafetyMatch.Equal)) return SafetyMatch.Equal;
            return null;
        }

        // section list colors
        static Color MatchText => ColorTheme.IsLightScheme ? Color.FromArgb(30, 120, 30) : Color.FromArgb(110, 210, 110);
        static Color DifferText => ColorTheme.IsLightScheme ? Color.FromArgb(190, 90, 0) : Color.FromArgb(245, 155, 45);

        IEnumerable<SafetySetting> VisibleSettings(string sectionId) => definitions.InSection(sectionId).Where(s => expertView || !s.Expert);

        /// <summary>
        /// Null when no batteries file is loaded; otherwise looks up the battery stored as selected
        /// and asks the file for its type.
        /// </summary>
        BatteryType SelectedBatteryType()
        {
            Battery setBattery = batteries?.Batteries.FirstOrDefault(b => b.Name == SafetyProfileStore.SelectedBatteryName);
            return batteries?.TypeOf(setBattery);
        }

        /// <summary>
        /// Each comparison pairs the setting with the current profile and the selected battery
        /// type, so the result follows battery changes.
        /// </summary>
        SafetyComparison Compare(SafetySetting setting) => SafetyCheck.Compare(setting, profile, SelectedBatteryType());

        #endregion

        #region Profiles

        /// <summary>
        /// An unknown or null name falls back to the first stored profile. If the store is empty,
        /// or loading gives null, an unsaved "New profile" is used instead. Batteries are reloaded
        /// too, so unsaved battery type edits are discarded as well.
        /// </summary>
        void LoadProfile(string name)
        {
            List<string> names = SafetyProfileStore.ProfileNames();
            if (name == null || !names.Contains(name)) name = names.FirstOrDefault();

            profile = name != null ? SafetyProfileStore.LoadProfile(name) : null;
            if (profile == null) profile = new SafetyProfile { Name = "New profile" };
            SafetyProfileStore.ActiveProfileName = profile.Name;

            batteries = SafetyProfileStore.LoadBatteries();
            SetModified(false);

            profileSelector.Items.Clear();
            foreach (string item in names) profileSelector.Items.Add(item);
            // The selector lists only stored names, so an unsaved "New profile" shows no
            // selection.
            profileSelector.SelectedItem = profile.Name;

            batterySelector.Items.Clear();
            batterySelector.Items.Add(NoBattery);
            foreach (Battery battery in batteries.Batteries) batterySelector.Items.Add(battery.Name);
            // Shows the stored battery only if it still exists in the batteries file, otherwise
            // "(none)".
            batterySelector.SelectedItem = batteries.Batteries.Any(b => b.Name == SafetyProfileStore.SelectedBatteryName)
                ? SafetyProfileStore.SelectedBatteryName : NoBattery;
        }

        /// <summary>
        /// Cancel in the save prompt puts the selector back on the current profile; Yes saves
        /// before the new profile loads.
        /// </summary>
        void SwitchProfile(string name)
        {
            if (name == null || name == profile.Name) return;
            if (!AskToSaveChanges()) { profileSelector.SelectedItem = profile.Name; return; }
            LoadProfile(name);
            ShowSection(currentSection);
        }

        /// <summary>
        /// The section is rebuilt because battery settings take their values and their enabled
        /// state from the selected battery type.
        /// </summary>
        void SelectBattery()
        {
            string value = batterySelector.SelectedItem as string;
            SafetyProfileStore.SelectedBatteryName = value == NoBattery ? null : value;
            ShowSection(currentSection);
        }

        void SetModified(bool value)
        {
            modified = value;
            DockText = modified ? PageTitle + " *" : PageTitle;
            UpdateStatusLine();
        }

        // the two lines under the profile row: which profile and battery are the check against, and what the UAV holds now
        void UpdateStatusLine()
        {
            // Returns quietly while the label or the profile is not yet set.
            if (statusLabel == null || profile == null) return;

            string airframes = profile.Airframes == null || profile.Airframes.Count == 0 ? "any airframe" : "airframes " + string.Join(", ", profile.Airframes);
            BatteryType type = SelectedBatteryType();
            string battery = type != null ? "battery type \"" + type.Name + "\"" : "no battery selected";
            string changes = modified ? "   • unsaved changes" : "";

            // Example: Profile "Default" for any airframe; no battery selected. The UAV summary
            // and any unsaved note go on the second line.
            statusLabel.Text = $"Profile \"{profile.Name}\" for {airframes}; {battery}.\n{UavSummary()}{changes}";
        }

        /// <summary>
        /// Stops at the first stage that applies: no UAV, parameters incomplete, full match, or a
        /// count of differences.
        /// </summary>
        string UavSummary()
        {
            if (!SafetyCheck.UavConnected) return "No UAV connected.";

            string summary = $"UAV airframe {SafetyCheck.Airframe()?.ToString() ?? "?"}";
            if (!SafetyCheck.AllParametersReceived) return summary + ": parameters not all received yet.";

            List<SafetyComparison> comparisons = SafetyCheck.CompareAll(profile, SelectedBatteryType());
            int differing = comparisons.Count(c => c.Match == SafetyMatch.Different);
            if (differing == 0) return summary + " matches the profile.";

            // Counts differences the user cannot see without expert view. Example: 5 differing, 2
            // of them expert settings, gives "differs in 5 setting(s), 2 of them shown only in
            // expert view."
            int hidden = expertView ? 0 : comparisons.Count(c => c.Match == SafetyMatch.Different && (c.Setting.Expert || IsExpertSection(c.Setting.Section)));
            return hidden > 0
                ? $"{summary} differs in {differing} setting(s), {hidden} of them shown only in expert view."
                : $"{summary} differs in {differing} setting(s).";
        }

        bool IsExpertSection(string sectionId) => definitions.Sections.Any(s => s.Id == sectionId && s.Expert);

        // sections hidden when running for the C3
        static bool HiddenForC3(string sectionId) =>
            Settings.ForC3 && (sectionId == "limits" || sectionId == "vtol" || sectionId == "offboard");

        /// <summary>
        /// Returns false only on Cancel; No returns true without saving, so the caller goes on and
        /// the changes are lost.
        /// </summary>
        bool AskToSaveChanges()
        {
            if (!modified) return true;
            DialogResult result = DarkMessageBox.ShowWarning("Save the changes of the profile \"" + profile.Name + "\"?", PageTitle, DarkDialogButton.YesNoCancel);
            if (result == DialogResult.Cancel) return false;
            if (result == DialogResult.Yes) Save();
            return true;
        }

        /// <summary>
        /// Writes the profile and the batteries file together, since battery type values live only
        /// in the latter.
        /// </summary>
        void Save()
        {
            SafetyProfileStore.SaveProfile(profile);
            SafetyProfileStore.SaveBatteries(batteries);
            SafetyProfileStore.ActiveProfileName = profile.Name;
            SetModified(false);
            MessageColorManager.AddMessage("Safety profile \"" + profile.Name + "\" saved.", "GCS", "", "DockMessages", false);
        }

        void SaveAs()
        {
            ValueInputDialog dialog = new ValueInputDialog("New profile name", profile.Name + " copy", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel");
            if (dialog.Result != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.Value)) return;

            string name = dialog.Value.Trim();
            // Names with characters invalid in file names, and "batteries" in any letter case, are
            // rejected.
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Equals("batteries", StringComparison.OrdinalIgnoreCase))
            {
                DarkMessageBox.ShowError("\"" + name + "\" cannot be a profile name.", PageTitle);
                return;
            }
            if (SafetyProfileStore.ProfileNames().Contains(name))
            {
                DarkMessageBox.ShowError("A profile \"" + name + "\" exists already.", PageTitle);
                return;
            }

            // Renames the loaded profile in place, saves it under the new name, then reloads so
            // the selector lists the new name.
            profile.Name = name;
            Save();
            LoadProfile(name);
            ShowSection(currentSection);
        }

        // reload the file: take back everything not saved
        void Revert()
        {
            LoadProfile(profile.Name);
            ShowSection(currentSection);
        }

        #endregion

        #region UAV

        /// <summary>
        /// Copies every UAV value the UAV reports into the profile. Battery settings go into the
        /// selected battery type and are skipped when no battery is selected. Nothing is saved; the
        /// page is only marked modified.
        /// </summary>
        void TakeFromUav()
        {
            if (!SafetyCheck.AllParametersReceived)
            {
                DarkMessageBox.ShowError("No UAV connected, or its parameters are not all received yet.", PageTitle);
                return;
            }

            BatteryType type = SelectedBatteryType();
            int taken = 0;
            foreach (SafetySetting setting in definitions.UavSettings)
            {
                double? value = SafetyCheck.UavValue(setting);
                if (!value.HasValue) continue;

                if (setting.IsBatterySetting)
                {
                    if (type == null) continue; // no battery selected: nothing to assign the battery values to
                    type.Values[setting.Id] = value.Value;
                }
                else
                    profile.Values[setting.Id] = value.Value;

                // Counts only values actually stored, so skipped battery settings are left out of
                // the message.
                taken++;
            }

            SetModified(true);
            ShowSection(currentSection);
            MessageColorManager.AddMessage(
                $"Safety profile \"{profile.Name}\": {taken} values taken from the UAV (not saved yet)." +
                (type == null ? " No battery selected: battery values not taken." : ""),
                "GCS", "", "DockMessages", false);
        }

        /// <summary>
        /// Sends only the comparisons that differ, so matching, excluded or unavailable settings
        /// are not written.
        /// </summary>
        void ApplyToUav()
        {
            if (!SafetyCheck.AllParametersReceived)
            {
                DarkMessageBox.ShowError("No UAV connected, or its parameters are not all received yet.", PageTitle);
                return;
            }

            List<SafetyComparison> differences = SafetyCheck.CompareAll(profile, SelectedBatteryType()).Where(c => c.Match == SafetyMatch.Different).ToList();
            if (differences.Count == 0)
            {
                MessageColorManager.AddMessage("Safety profile \"" + profile.Name + "\": the UAV already matches.", "GCS", "", "DockMessages", false);
                return;
            }
            SafetyCheck.Apply(differences, profile.Name);
        }

        // check now: show the result of the check in a dialog
        void CheckNow()
        {
            if (!SafetyCheck.AllParametersReceived)
            {
                DarkMessageBox.ShowError("No UAV connected, or its parameters are not all received yet.", PageTitle);
                return;
            }

            BatteryType type = SelectedBatteryType();
            string batteryText = type != null ? "battery \"" + SafetyProfileStore.SelectedBatteryName + "\" (" + type.Name + ")" : "no battery selected";

            SafetyCheck.ShowResult(profile, type, batteryText, true, () =>
            {
                SetModified(true);
                ShowSection(currentSection);
            });
        }

        void OpenProfilesFolder()
        {
            // The folder is created first, so the file browser always has a folder to open.
            SafetyProfileStore.EnsureFolder();
            // xdg-open under Mono, Explorer otherwise.
            System.Diagnostics.Process.Start(Program.OnMono ? "xdg-open" : "explorer.exe", SafetyProfileStore.Folder);
        }

        /// <summary>
        /// Cancel in the save prompt keeps the page open with its timer running.
        /// </summary>
        public override void Close()
        {
            // make sure nothing unsaved is lost
            if (!AskToSaveChanges()) return;
            refreshTimer.Stop();
            base.Close();
        }

        #endregion

        #region Sections

        /// <summary>
        /// Rebuilds the content panel from scratch. Removed controls are disposed, because Clear
        /// only detaches them. Layout is suspended while the table is built and themed, then the
        /// list selection, status line and UAV column are brought up to date.
        /// </summary>
        void ShowSection(string sectionId)
        {
            currentSection = sectionId;
            rows.Clear();

            content.SuspendLayout();
            toolTip.RemoveAll();
            // Copied first, because Clear empties the collection that the dispose loop needs.
            List<Control> oldControls = content.Controls.Cast<Control>().ToList();
            content.Controls.Clear();
            foreach (Control control in oldControls) control.Dispose();

            if (sectionId == "overview")
                BuildOverview();
            else
                BuildSettingsTable(sectionId);

            ApplyTheme(content);
            content.ResumeLayout();

            SelectCurrentSectionInList();
            UpdateStatusLine();
            RefreshUavColumn();
        }

        /// <summary>
        /// Row 0 holds the bold headers, so callers start their data rows at 1; every column sizes
        /// to its content.
        /// </summary>
        TableLayoutPanel NewTable(params string[] headers)
        {
            TableLayoutPanel table = new TableLayoutPanel
            {
                AutoSize = true,
                ColumnCount = headers.Length,
                Dock = DockStyle.Top,
                Padding = new Padding(0, 6, 0, 6)
            };
            for (int column = 0; column < headers.Length; column++)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                table.Controls.Add(new DarkLabel { Text = headers[column], AutoSize = true, Font = BoldFont(), Margin = new Padding(3, 3, 8, 6) }, column, 0);
            }
            return table;
        }

        // one bold font for all section content, made once and disposed with the page
        Font BoldFont()
        {
            return boldFont ?? (boldFont = new Font(Font, FontStyle.Bold));
        }

        /// <summary>
        /// A maximum width with height 0 makes the label wrap at that width and grow in height.
        /// </summary>
        static Label WrappingLabel(string text, int width)
        {
            return new Label
            {
                Text = text,
                AutoSize = true,
                MaximumSize = new Size(width, 0),
                Margin = new Padding(3, 5, 8, 5)
            };
        }

        // the UAV cell: content, background and text color show the state of the setting against the UAV
        static Label UavCell() => new Label
        {
            AutoSize = true,
            MaximumSize = new Size(UavWidth, 0),
            MinimumSize = new Size(50, 0),
            Padding = new Padding(4, 2, 4, 2),
            Margin = new Padding(3, 3, 8, 3)
        };

        /// <summary>
        /// Two parts. First come fail states with an action setting, with the profile target and a
        /// UAV cell that is refreshed like any setting row. Then, under a heading spanning all
        /// columns, the fail states PX4 handles itself, with their built-in behavior.
        /// </summary>
        void BuildOverview()
        {
            TableLayoutPanel table = NewTable("Fail state", "Profile", "UAV");

            int row = 1;
            foreach (SafetyFailState failState in definitions.FailStates.Where(f => f.Action != null))
            {
                SafetySetting action = definitions.Find(failState.Action);
                // A fail state whose action lies in a section hidden for the C3 is left out.
                if (HiddenForC3(action.Section)) continue;

                LinkLabel name = SectionLink(failState.Name, action.Section);
                SafetyComparison comparison = Compare(action);
                // "-" when the profile gives no target for the action.
                Label profileCell = WrappingLabel(comparison.Target.HasValue ? action.FormatValue(comparison.Target.Value) : "-", EditorWidth);
                Label uav = UavCell();

                table.Controls.Add(name, 0, row);
                table.Controls.Add(profileCell, 1, row);
                table.Controls.Add(uav, 2, row);

                // Registered with a null Editor so RefreshUavColumn keeps the UAV cell current.
                rows.Add(new FieldRow { Setting = action, Name = name, Uav = uav });
                row++;
            }

            DarkLabel builtIn = new DarkLabel
            {
                Text = "Built in: PX4 decides the action",
                AutoSize = true,
                Font = BoldFont(),
                Margin = new Padding(3, 16, 8, 6)
            };
            table.Controls.Add(builtIn, 0, row);
            table.SetColumnSpan(builtIn, 3);
            row++;

            foreach (SafetyFailState failState in definitions.FailStates.Where(f => f.Action == null && !HiddenForC3(f.Section)))
            {
                // A link is made only if its section can be shown in the current view; otherwise a
                // plain label is used, and the tooltip points to expert view.
                bool hasSection = failState.Section != null && (expertView || !IsExpertSection(failState.Section));
                Control name = hasSection ? (Control)SectionLink(failState.Name, failState.Section) : WrappingLabel(failState.Name, NameWidth);
                string tip = failState.Section == null ? "Nothing to set."
                           : "When it fires: settings in \"" + definitions.Sections.First(s => s.Id == failState.Section).Title
                             + "\"" + (hasSection ? "." : " (expert view).");
                toolTip.SetToolTip(name, tip);

                // Spans the profile and UAV columns, wrapping at 370 pixels.
                Label behavior = WrappingLabel(failState.BuiltIn, 370);

                table.Controls.Add(name, 0, row);
                table.Controls.Add(behavior, 1, row);
                table.SetColumnSpan(behavior, 2);
                row++;
            }

            content.Controls.Add(table);
        }

        // overview rows for the fail states that have settings: the name goes to the section described there
        LinkLabel SectionLink(string text, string sectionId)
        {
            LinkLabel link = new LinkLabel
            {
                Text = text,
                AutoSize = true,
                MaximumSize = new Size(NameWidth, 0),
                Margin = new Padding(3, 5, 8, 5)
            };
            // Clicking the link switches the page to the section given by sectionId.
            link.Click += (s, e) => ShowSection(sectionId);
            return link;
        }

        void BuildSettingsTable(string sectionId)
        {
            // setting name, profile value, UAV value, and in expert view also the check column
            string[] headers = expertView ? new[] { "Setting", "Profile", "UAV", "Check" } : new[] { "Setting", "Profile", "UAV" };
            TableLayoutPanel table = NewTable(headers);

            int row = 1;
            fillingEditors = true;
            foreach (SafetySetting setting in VisibleSettings(sectionId))
            {
                // In expert view the PX4 parameter name goes on a second line under the label.
                string nameText = expertView && !string.IsNullOrEmpty(setting.Param) ? setting.Label + "\n" + setting.Param : setting.Label;
                Label name = WrappingLabel(nameText, NameWidth);
                Control editor = MakeEditor(setting);
                Label uav = UavCell();

                table.Controls.Add(name, 0, row);
                table.Controls.Add(editor, 1, row);
                table.Controls.Add(uav, 2, row);

                if (expertView && !setting.IsGcsSetting)
                {
                    // Checked means the setting is part of the check; unchecking adds its id to
                    // Excluded at most once.
                    DarkCheckBox include = new DarkCheckBox { Checked = !profile.Excluded.Contains(setting.Id), AutoSize = true, Margin = new Padding(12, 6, 3, 3) };
                    string id = setting.Id;
                    include.CheckedChanged += (s, e) =>
                    {
                        if (include.Checked) profile.Excluded.Remove(id);
                        else if (!profile.Excluded.Contains(id)) profile.Excluded.Add(id);
                        SetModified(true);
                        RefreshUavColumn();
                    };
                    table.Controls.Add(include, 3, row);
                }

                string help = HelpText(setting);
                if (help.Length > 0)
                {
                    toolTip.SetToolTip(name, help);
                    // Drop-downs get a tooltip combining the chosen option and the help in
                    // MakeDropdown, so it is not set here.
                    if (!setting.IsEnum) toolTip.SetToolTip(editor, help);
                }

                rows.Add(new FieldRow { Setting = setting, Name = name, Editor = editor, Uav = uav });
                row++;
            }
            fillingEditors = false;

            content.Controls.Add(table);

            // A note under the battery section tells where its values are stored, or asks for a
            // battery.
            if (sectionId == "battery")
            {
                BatteryType type = SelectedBatteryType();
                content.Controls.Add(new DarkLabel
                {
                    Dock = DockStyle.Top,
                    Height = 36,
                    Padding = new Padding(3, 8, 0, 0),
                    Text = type != null
                        ? "Levels and battery data belong to the battery type \"" + type.Name + "\" (" + type.Chemistry + "): a change applies to all batteries of this type. Types and batteries: batteries.json in the profiles folder."
                        : "Select the installed battery above: the levels and battery data belong to its type."
                });
            }
        }

        /// <summary>
        /// Example order: the battery type line, then "PX4: param", then the help, then the reboot
        /// note; Trim gives "" when there is nothing.
        /// </summary>
        string HelpText(SafetySetting setting)
        {
            string text = setting.Help ?? "";
            if (expertView && !string.IsNullOrEmpty(setting.Param)) text = "PX4: " + setting.Param + "\n" + text;
            if (setting.IsBatterySetting) text = "Stored in the battery type \"" + (SelectedBatteryType()?.Name ?? "(no battery selected)") + "\".\n" + text;
            if (setting.Reboot) text += "\nTakes effect only after a reboot of the UAV.";
            return text.Trim();
        }

        Control MakeEditor(SafetySetting setting)
        {
            // The ground station setting edits MainView.TelemetryWarningTimeout instead of a
            // profile value.
            double? target = setting.IsGcsSetting ? MainView.TelemetryWarningTimeout : TargetOf(setting);

            if (setting.IsEnum) return MakeDropdown(setting, target);
            if (setting.IsBitmask) return MakeCheckboxes(setting, target);
            return MakeNumberBox(setting, target);
        }

        double? TargetOf(SafetySetting setting) => SafetyCheck.TargetValue(setting, profile, SelectedBatteryType());

        Control MakeDropdown(SafetySetting setting, double? value)
        {
            ComboBox dropdown = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = EditorWidth, Margin = new Padding(3, 3, 8, 3) };
            // Option keys are parsed with the invariant culture, so "0.5" reads the same on every
            // locale.
            foreach (KeyValuePair<string, string> option in setting.Options)
                dropdown.Items.Add(new Option { Value = double.Parse(option.Key, CultureInfo.InvariantCulture), Text = option.Value });

            // drop-down: the longest option must be read in full
            int longest = setting.Options.Values.Max(text => TextRenderer.MeasureText(text, dropdown.Font).Width) + 24;
            dropdown.DropDownWidth = Math.Max(EditorWidth, longest);

            if (value.HasValue)
            {
                // A value matching no option gets an extra item with its formatted value, so the
                // current target is still shown.
                Option current = dropdown.Items.Cast<Option>().FirstOrDefault(o => setting.SameValue(o.Value, value.Value));
                if (current == null)
                {
                    current = new Option { Value = value.Value, Text = setting.FormatValue(value.Value) };
                    dropdown.Items.Add(current);
                }
                dropdown.SelectedItem = current;
            }
            // Sets the drop-down's tooltip to the chosen option's text, followed by the help text
            // when there is any.
            void UpdateTip()
            {
                string text = (dropdown.SelectedItem as Option)?.Text ?? "";
                string help = HelpText(setting);
                toolTip.SetToolTip(dropdown, help.Length > 0 ? text + "\n\n" + help : text);
            }
            UpdateTip();
            // Attached after the initial selection, so setting SelectedItem above does not write a
            // target.
            dropdown.SelectedIndexChanged += (s, e) =>
            {
                if (dropdown.SelectedItem is Option option) SetTarget(setting, option.Value);
                UpdateTip();
            };
            if (!CanEdit(setting)) dropdown.Enabled = false;
            return dropdown;
        }

        Control MakeCheckboxes(SafetySetting setting, double? value)
        {
            // Creates one check box per bit, checked from the rounded target; each change writes
            // the updated bitmask back through SetTarget.
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(EditorWidth, 0), Margin = new Padding(3, 3, 8, 3) };
            // Example: a target of 5 checks bits 0 and 2; no target checks none.
            long bits = value.HasValue ? (long)Math.Round(value.Value) : 0;

            foreach (KeyValuePair<string, string> bit in setting.Bits)
            {
                int bitNumber = int.Parse(bit.Key, CultureInfo.InvariantCulture);
                DarkCheckBox box = new DarkCheckBox { Text = bit.Value, AutoSize = true, Checked = (bits & (1L << bitNumber)) != 0, Tag = bitNumber };
                box.CheckedChanged += (s, e) =>
                {
                    // Reads the current target on every click, so changes to several boxes add up.
                    // Example: target 5 with bit 2 unchecked gives 5 & ~4 = 1.
                    long current = (long)Math.Round(TargetOf(setting) ?? 0);
                    long updated = box.Checked ? current | (1L << bitNumber) : current & ~(1L << bitNumber);
                    SetTarget(setting, updated);
                };
                panel.Controls.Add(box);
            }
            if (!CanEdit(setting)) panel.Enabled = false;
            return panel;
        }

        /// <summary>
        /// Shows the value times DisplayScale with DisplayDecimals places, for example 0.15 at
        /// scale 100 and 0 decimals as "15". An entry is divided back before it is stored.
        /// </summary>
        Control MakeNumberBox(SafetySetting setting, double? value)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(3, 3, 12, 3) };

            DarkTextBox box = new DarkTextBox { Text = value.HasValue ? (value.Value * setting.DisplayScale).ToString("F" + setting.DisplayDecimals, CultureInfo.InvariantCulture) : "", Width = NumberBoxWidth };
            panel.Controls.Add(box);

            if (!string.IsNullOrEmpty(setting.Unit))
                panel.Controls.Add(new DarkLabel { Text = setting.Unit, AutoSize = true, Margin = new Padding(4, 6, 0, 0) });

            // a new value when leaving the box, and also right away with Enter
            void TakeValue()
            {
                // A comma is read as a decimal point. Example: "15,5" at scale 100 becomes 0.155;
                // the 1e-9 margin keeps limits from failing on rounding.
                bool ok = double.TryParse(box.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double displayed);
                double parsed = displayed / setting.DisplayScale;
                if (ok && setting.Min is double min && parsed < min - 1e-9) ok = false;
                if (ok && setting.Max is double max && parsed > max + 1e-9) ok = false;
                if (!ok)
                {
                    // An invalid entry is marked orange and the allowed range pops up for 3
                    // seconds; the target stays unchanged.
                    box.BackColor = Color.Orange;
                    box.ForeColor = Color.Black;
                    string range = (setting.Min * setting.DisplayScale ?? double.NaN) + " to " + (setting.Max * setting.DisplayScale ?? double.NaN);
                    toolTip.Show("Allowed: " + range + " " + setting.Unit, box, 0, box.Height, 3000);
                    return;
                }
                box.BackColor = Palette.BackColorLight;
                box.ForeColor = Palette.ForeColor;
                // Written to MainView as a rounded integer; it does not mark the profile modified.
                if (setting.IsGcsSetting)
                    MainView.TelemetryWarningTimeout = (int)Math.Round(parsed);
                else
                    SetTarget(setting, parsed);
            }
            box.Leave += (s, e) => TakeValue();
            box.KeyDown += (s, e) =>
            {
                // Takes the value at once and stops the Enter key from being passed on to the box.
                if (e.KeyCode == Keys.Return) { TakeValue(); e.SuppressKeyPress = true; }
            };

            if (!CanEdit(setting)) panel.Enabled = false;
            return panel;
        }

        // battery settings need a selected battery; UAV settings need a known UAV value once all parameters are received
        bool CanEdit(SafetySetting setting)
        {
            if (setting.IsBatterySetting && SelectedBatteryType() == null) return false;
            // Before all parameters are in, UAV settings stay editable; afterwards a setting the
            // UAV does not report is locked.
            if (SafetyCheck.AllParametersReceived && !setting.IsGcsSetting && SafetyCheck.UavValue(setting) == null) return false;
            return true;
        }

        /// <summary>
        /// Stores a new target and marks the profile modified. It does nothing while editors are
        /// being filled, or when SameValue finds the value unchanged, so re-entering a value does
        /// not mark the profile modified.
        /// </summary>
        void SetTarget(SafetySetting setting, double value)
        {
            if (fillingEditors) return;
            double? current = TargetOf(setting);
            if (current.HasValue && setting.SameValue(current.Value, value)) return;

            if (setting.IsBatterySetting)
            {
                BatteryType type = SelectedBatteryType();
                // A battery value with no battery selected has nowhere to be stored and is
                // dropped.
                if (type == null) return;
                type.Values[setting.Id] = value;
            }
            else
                profile.Values[setting.Id] = value;

            SetModified(true);
            RefreshUavColumn();
        }

        #endregion

        #region State columns

        // refreshes the UAV column
        void RefreshUavColumn()
        {
            // The timer can still tick after the page is disposed; this guard stops it from
            // touching dead controls.
            if (IsDisposed) return;

            foreach (FieldRow row in rows)
            {
                // Settings of the ground station have no UAV value; their cell shows a fixed note.
                if (row.Setting.IsGcsSetting)
                {
                    ShowUav(row.Uav, "(torsaFen setting)", ColorTheme.StatusLevel.Normal);
                    continue;
                }

                SafetyComparison comparison = Compare(row.Setting);
                string uavText = comparison.UavValue.HasValue ? row.Setting.FormatValue(comparison.UavValue.Value) : "-";
                switch (comparison.Match)
                {
                    case SafetyMatch.Equal: ShowUav(row.Uav, uavText, ColorTheme.StatusLevel.Good); break;
                    case SafetyMatch.Different: ShowUav(row.Uav, uavText, ColorTheme.StatusLevel.Warning); break;
                    case SafetyMatch.NotAvailable: ShowUav(row.Uav, "not available", ColorTheme.StatusLevel.Inactive); break;
                    case SafetyMatch.Excluded: ShowUav(row.Uav, uavText + " (not checked)", ColorTheme.StatusLevel.Inactive); break;
                    case SafetyMatch.NoTarget: ShowUav(row.Uav, uavText + " (no profile value)", ColorTheme.StatusLevel.Inactive); break;
                    default: ShowUav(row.Uav, "-", ColorTheme.StatusLevel.Normal); break;
                }
                // The name is grayed when the UAV lacks the setting; the color is only assigned
                // when it differs.
                if (comparison.Match == SafetyMatch.NotAvailable && row.Name.ForeColor != ColorTheme.StatusColor(ColorTheme.StatusLevel.Inactive).Text)
                    row.Name.ForeColor = ColorTheme.StatusColor(ColorTheme.StatusLevel.Inactive).Text;
            }

            // tabs in the color of their content: differences, or full agreement
            for (int index = 0; index < sectionList.Items.Count; index++)
            {
                DarkListItem item = sectionList.Items[index];
                SafetyMatch? match = SectionMatch(item.Tag as SafetySection);
                // Orange for any difference, green for full agreement, the normal text color
                // otherwise.
                Color color = match == SafetyMatch.Different ? DifferText : match == SafetyMatch.Equal ? MatchText : Palette.ForeColor;
                // Repaints only on a change, not on every tick.
                if (item.TextColor != color)
                {
                    item.TextColor = color;
                    sectionList.Invalidate();
                }
            }

            UpdateStatusLine();
        }

        // content, background and text color of the UAV cell: the state of the setting against the UAV
        static void ShowUav(Label cell, string text, ColorTheme.StatusLevel level)
        {
            ColorTheme.StatusColors colors = ColorTheme.StatusColor(level);
            // Each property is compared before it is assigned, so the one-second refresh causes no
            // redundant repaints.
            if (cell.Text != text) cell.Text = text;
            if (cell.BackColor != colors.Back) cell.BackColor = colors.Back;
            if (cell.ForeColor != colors.Text) cell.ForeColor = colors.Text;
        }

        // editor colors, theme specific
        static ColorTheme.ColorSet Palette => ColorTheme.Colors[ColorTheme.IsLightScheme ? ColorTheme.ColorScheme.Light : ColorTheme.ColorScheme.Dark];

        /// <summary>
        /// Walks all child controls recursively. Enabled text boxes and drop-downs get the lighter
        /// field background; disabled ones blend into the page. Link colors follow the text color.
        /// </summary>
        static void ApplyTheme(Control container)
        {
            ColorTheme.ColorSet colors = Palette;

            foreach (Control control in container.Controls)
            {
                if (control is DarkButton) continue; // buttons have their own theme

                bool field = (control is TextBox || control is ComboBox) && control.Enabled;
                control.BackColor = field ? colors.BackColorLight : colors.BackColor;
                control.ForeColor = colors.ForeColor;

                if (control is LinkLabel link)
                {
                    link.LinkColor = colors.ForeColor;
                    link.ActiveLinkColor = colors.ForeColor;
                }

                ApplyTheme(control);
            }
        }

        #endregion

        /// <summary>
        /// The timer is stopped before the base disposal, so no tick runs against disposed
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                refreshTimer.Stop();
                refreshTimer.Dispose();
                toolTip.Dispose();
                boldFont?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
