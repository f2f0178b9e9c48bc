/*
 * Builds a dialog that lists each differing safety setting and records which of four answers the
 * user picked. The constructor stacks a heading, a four-column list and a button row. Every button
 * comes from MakeButton, which stores its Answer in Choice and closes the form. Choice starts as
 * Ignore, so a caller reading it after the form closes any other way, such as from the title bar,
 * gets Ignore. With an empty difference list only a Close button is offered, which also answers
 * Ignore.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torsaFen.TorteVio;

namespace torsaFen.Forms
{
    /// <summary>
    /// Shown when the UAV's safety settings do not match the loaded safety profile. The user can
    /// send the profile's values to the UAV, take the UAV's values into the profile, open the
    /// Emergency actions page to set values by hand, or ignore the difference.
    /// </summary>
    public class SafetyDifferencesDialog : DarkForm
    {
        public enum Answer
        {
            Ignore,
            ProfileToUav,
            UavToProfile,
            Edit
        }

        public Answer Choice { get; private set; } = Answer.Ignore;

        /// <summary>
        /// One ToolTip serves every button, and the 20000 ms pop delay keeps the longer
        /// explanations visible for 20 seconds.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip { AutoPopDelay = 20000 };

        public SafetyDifferencesDialog(string profileName, string batteryText, List<SafetyComparison> differences)
        {
            //Form
            Text = "Safety profile check";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(760, 420);

            //Heading label
            DarkLabel heading = new DarkLabel();
            heading.Dock = DockStyle.Top;
            heading.Height = 48;
            heading.Padding = new Padding(10, 10, 10, 0);
            // With three differences and a profile named P, this reads "The UAV differs in 3
            // setting(s) from the safety profile "P"; " followed by the battery text and a full
            // stop.
            heading.Text = differences.Count == 0
                ? "The UAV matches the safety profile \"" + profileName + "\"; " + batteryText + "."
                : $"The UAV differs in {differences.Count} setting(s) from the safety profile \"{profileName}\"; {batteryText}.";

            //Difference list
            ListView list = new ListView();
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            list.BackColor = DarkUI.Config.Colors.LightBackground;
            list.ForeColor = DarkUI.Config.Colors.LightText;
            list.BorderStyle = BorderStyle.None;
            list.Columns.Add("Section", 170);
            list.Columns.Add("Setting", 230);
            list.Columns.Add("Profile", 160);
            list.Columns.Add("UAV", 160);
            foreach (SafetyComparison difference in differences)
            {
                SafetySetting setting = difference.Setting;
                // A null section title becomes an empty first cell.
                ListViewItem row = new ListViewItem(setting.SectionTitle ?? "");
                row.SubItems.Add(setting.Label);
                // When the profile value or the UAV value is missing, its cell shows "-" instead
                // of a formatted value.
                row.SubItems.Add(difference.Target.HasValue ? setting.FormatValue(difference.Target.Value) : "-");
                row.SubItems.Add(difference.UavValue.HasValue ? setting.FormatValue(difference.UavValue.Value) : "-");
                list.Items.Add(row);
            }

            //Buttons
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 46;
            // Right-to-left flow puts the first added button at the right edge, so Edit sits
            // rightmost and Ignore leftmost.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Padding = new Padding(6);
            if (differences.Count == 0)
            {
                buttons.Controls.Add(MakeButton("Close", Answer.Ignore));
            }
            else
            {
                buttons.Controls.Add(MakeButton("Edit", Answer.Edit, "Opens the Emergency actions page."));
                buttons.Controls.Add(MakeButton("Profile → UAV", Answer.ProfileToUav, "Writes the profile's values shown above to the UAV."));
                buttons.Controls.Add(MakeButton("UAV → Profile", Answer.UavToProfile, "Stores the UAV's values shown above in the profile, on this PC. The UAV stays as it is."));
                buttons.Controls.Add(MakeButton("Ignore", Answer.Ignore, "Changes nothing, for this connection."));
            }

            // The filling list is added before the heading and the button row because WinForms
            // docks later-added controls first, so the list takes only the space they leave; added
            // last, it would lie under them.
            Controls.Add(list);
            Controls.Add(buttons);
            Controls.Add(heading);
        }

        private DarkButton MakeButton(string text, Answer answer, string explanation = null)
        {
            DarkButton button = new DarkButton { Text = text, Width = 120, Height = 30 };
            // The lambda captures this call's answer, so each button sets its own value before
            // closing.
            button.Click += (s, e) => { Choice = answer; Close(); };
            // Without an explanation, as for Close, the button gets no tooltip.
            if (explanation != null) toolTip.SetToolTip(button, explanation);
            return button;
        }
    }
}
