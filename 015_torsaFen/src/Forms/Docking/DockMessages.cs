/*
 * Shows vehicle and ground station messages in a dockable window, newest first, and offers a
 * second status view built from the connection's events. Messages arrive through
 * MessageColorManager.OnMessageAdd and are marshalled to the UI thread. Each one is checked
 * against the top line, timestamped, colored and trimmed to a bounded history. A one-second timer
 * rebuilds a StatusReport and switches views around arming unless the pilot has picked one; it
 * also repaints the caption strip, where a clickable selector label is drawn. Message and
 * telemetry subscriptions are added on Connected and removed on Disconnected.
 */
using DarkUI.Docking;
using SpeechEngine;
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static torsaFen.MainView;
using Translate;
using System.Diagnostics;
using torsaFen.IxvaRex.Events;
using DarkUI.Controls;
using torsaFen.SeldaTra;

namespace torsaFen.Forms.Docking
{
    public partial class DockMessages : DarkToolWindow
    {
        /// <summary>
        /// Upper bound on history lines; once exceeded, TrimExcessLines cuts back to 100 below it.
        /// </summary>
        private const int MaxLines = 2000;
        public bool IsOnDock => Parent != null;


        private void HandleMessageAdd(object sender, MessageColorManager.MessageAdd e)
        {
            Console.WriteLine($"DockMessages received message: {e.Message.Text}");
            // The event may be raised off the UI thread, and RichTextBox must only be touched on
            // the thread that created it, so the call is marshalled with Invoke.
            if (MessagesBox.InvokeRequired)
            {
                MessagesBox.Invoke(new Action(() => InsertColoredText(MessagesBox, e.Message)));
            }
            else
            {
                InsertColoredText(MessagesBox, e.Message);
            }
        }

        private void InsertColoredText(RichTextBox box, MessageColored message)
        {
            // Deduplicate inside this component, regardless of who enqueued it.
            string[] lines = box.Lines;
            if (lines.Length > 0)
            {
                // Only the message's first line is compared, because multi-line text becomes
                // several box lines and only the top one is checked.
                int newlineIndex = message.Text.IndexOf('\n');
                string matchText = newlineIndex == -1 ? message.Text : message.Text.Substring(0, newlineIndex);

                // New entries go in at position 0, so the first box line is the most recent
                // message. Contains is used because that line carries the "[HH:mm:ss] " prefix. A
                // message whose first line is empty matches any line and is dropped whenever the
                // box has text.
                if (lines.First().Contains(matchText))
                {
                    return;
                }
            }

            var now = DateTime.Now.ToString("HH:mm:ss");
            var textToAdd = $"[{now}] {message.Text}{Environment.NewLine}";

            // A zero-length selection at offset 0 makes SelectedText an insertion at the top, so
            // history reads newest first.
            box.SelectionStart = 0;
            box.SelectionLength = 0;
            // Color.Empty in the message's color means no color was chosen, so the box defaults
            // are used.
            box.SelectionColor = message.TextColor.TextColor != Color.Empty ? message.TextColor.TextColor : box.ForeColor;
            box.SelectionBackColor = message.TextColor.BackgroundColor != Color.Empty ? message.TextColor.BackgroundColor : box.BackColor;
            box.SelectedText = textToAdd;

            // Resets the selection colors so the next insertion does not inherit this message's
            // colors.
            box.SelectionColor = box.ForeColor;
            box.SelectionBackColor = box.BackColor;

            // Keep only the newest lines of history.
            TrimExcessLines(box, MaxLines);
        }

        private void TrimExcessLines(RichTextBox box, int maxLines)
        {
            string[] lines = box.Lines;

            if (lines.Length > maxLines)
            {
                // Keeps the top, newest lines and drops the oldest ones at the bottom. For
                // example, 2001 lines leave the first 1900.
                string[] linesToKeep = lines.Take(maxLines - 100).ToArray();
                // Each kept line counts its length plus one newline character. The total is capped
                // at TextLength so the selection below never runs past the end of the text.
                int keepLength = Math.Min(linesToKeep.Sum(l => l.Length + 1), box.TextLength);
                box.Select(keepLength, box.TextLength - keepLength);
                box.SelectedText = "";

                // Deleting the tail moves the caret to the end, so it is set back to 0 to keep the
                // newest messages in view.
                box.SelectionStart = 0;
                box.ScrollToCaret();
            }
        }

        private void localizeString(ref StringBuilder messages, string toReplace)
        {
            messages.Replace(toReplace, toReplace);
        }

        private void localizeMessages(ref StringBuilder messages)
        {
            // ReadBlackBoxMessages
            localizeString(ref messages, "UAV Total flight time");
            localizeString(ref messages, "Aircraft battery cells");
            localizeString(ref messages, "Aircraft total flights");
            localizeString(ref messages, "Aircraft battery capacity");
            localizeString(ref messages, "Aircraft cruise airspeed is");
            localizeString(ref messages, "Firmware version");
            localizeString(ref messages, "Firmware hash");
            //IxvaRex
            localizeString(ref messages, "Data link regained");
            localizeString(ref messages, "WARNING! system power unavailable");
            localizeString(ref messages, "WARNING! Connection to ground station lost");
            localizeString(ref messages, "WARNING! Airspeed: switched from sensor");
            localizeString(ref messages, "Aircraft minimum allowed airspeed is");
            localizeString(ref messages, "No airspeed sensor detected.");
            localizeString(ref messages, "Switch to non-airspeed mode");
            localizeString(ref messages, "WARNING! BARO #0 failed");
            localizeString(ref messages, "TIMEOUT");
            localizeString(ref messages, "Start waypoint is set на 1");
            localizeString(ref messages, "Loiter altitude changed to");
            localizeString(ref messages, "Loiter radius changed to");
            localizeString(ref messages, "Mission airspeed is invalid.");
            localizeString(ref messages, "Mission airspeed changed to");
            localizeString(ref messages, "WARNING! Manual control lost");
            localizeString(ref messages, "Loiter yaw changed to");
            localizeString(ref messages, "Loiter yaw disabled");
            localizeString(ref messages, "WARNING! Low battery level! Return advised");
            localizeString(ref messages, "WARNING! Critical battery level!, landing advised");
            localizeString(ref messages, "Takeoff detected");
            localizeString(ref messages, "Armed by external command");
            localizeString(ref messages, "Takeoff to");
            localizeString(ref messages, "meters above home");
            localizeString(ref messages, "WARNING! First waypoint");
            localizeString(ref messages, "too far away");
            localizeString(ref messages, "WARNING! PDB Temp. too high");
            localizeString(ref messages, "PDB Temp. normalized");
            localizeString(ref messages, "to");
        }

        public DockMessages()
        {
            InitializeComponent();
            initStatusView();

            // The handlers are attached only while connected, because they dereference
            // MavConnection and its CurrentState.
            Connected += (object sender, EventArgs e) =>
            {
                MessageColorManager.OnMessageAdd += HandleMessageAdd;
                MavConnection.CurrentState.OnTelemetryLost += Cs_OnTelemetryLost;
                MavConnection.CurrentState.OnTelemetryRecover += Cs_OnTelemetryRecover;
                MavConnection.OnArmingStateChanged += Cs_OnArmingStateChanged;
            };

            Disconnected += (object sender, EventArgs e) =>
            {
                // Clearing the pilot's choice lets the next connection switch views automatically
                // again.
                viewChosenByPilot = false;
                MessageColorManager.OnMessageAdd -= HandleMessageAdd;
                MavConnection.CurrentState.OnTelemetryLost -= Cs_OnTelemetryLost;
                MavConnection.CurrentState.OnTelemetryRecover -= Cs_OnTelemetryRecover;
                MavConnection.OnArmingStateChanged -= Cs_OnArmingStateChanged;
            };

        }

        #region Colored records

        /// <summary>
        /// Views of the docker: the full message history, or a status summary
        /// built from the connection's current events.
        /// </summary>
        private enum View { History, Status }

        private View view = View.History;
        private Rectangle viewSelectorRect = Rectangle.Empty;
        private RichTextBox StatusBox;
        private System.Windows.Forms.Timer statusTimer;
        private DarkContextMenu viewMenu;
        private bool viewChosenByPilot = false; // once the pilot switches manually, stop auto switching
        private bool wasArmed = false;
        private string shownStatus = "";
        private StatusReport lastReport = null;

        /// <summary>
        /// Builds the status box hidden, sharing the history box's font and colors, and starts the
        /// timer that drives refreshStatus once per second.
        /// </summary>
        private void initStatusView()
        {
            StatusBox = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                Font = MessagesBox.Font,
                BackColor = MessagesBox.BackColor,
                ForeColor = MessagesBox.ForeColor,
                Cursor = Cursors.Arrow,
                Visible = false
            };
            Controls.Add(StatusBox);

            viewMenu = new DarkContextMenu();
            statusTimer = new System.Windows.Forms.Timer() { Interval = 1000 };
            statusTimer.Tick += (s, e) => refreshStatus();
            statusTimer.Start();
        }

        /// <summary>
        /// Runs on each timer tick and from the view menu. It rebuilds the report, applies the
        /// automatic view rules and repaints the 25-pixel caption strip where OnPaint draws the
        /// selector.
        /// </summary>
        private void refreshStatus()
        {
            var c = MavConnection;
            // Without a live connection there is no report, so the status view falls back to
            // history and the caption shows the plain "History" label.
            if (c == null || !MainView.GetInstance().IsConnected)
            {
                lastReport = null;
                if (view == View.Status) showView(View.History);
                Invalidate(new Rectangle(0, 0, Width, 25));
                return;
            }

            var report = StatusReport.Build(c.Events, c.CurrentState);
            lastReport = report;

            // While disarmed, a report whose title level is 3 or lower, which levelColor paints
            // OrangeRed, brings up the status view unless the pilot has chosen a view.
            if (!report.Armed && report.TitleLevel <= 3 && !viewChosenByPilot && view == View.History)
                showView(View.Status);
            // The view switches back to history only on the disarmed-to-armed transition, tracked
            // by wasArmed. Once armed, the pilot can still open the status view without it being
            // pulled away on later ticks.
            if (report.Armed && !wasArmed && !viewChosenByPilot && view == View.Status)
                showView(View.History);
            wasArmed = report.Armed;

            if (view == View.Status) renderStatus(report);
            Invalidate(new Rectangle(0, 0, Width, 25));
        }

        private void renderStatus(StatusReport report)
        {
            // A level-plus-text key of all lines. Matching the last rendered key skips the Clear
            // and redraw, so an unchanged report is not repainted every second.
            string desc = string.Join("\n", report.Lines.Select(l => l.Level + l.Text));
            if (desc == shownStatus) return;   // only repaint when something changed
            shownStatus = desc;

            StatusBox.BackColor = MessagesBox.BackColor;
            StatusBox.ForeColor = MessagesBox.ForeColor;
            StatusBox.SuspendLayout();
            StatusBox.Clear();
            using (var headingFont = new Font(MessagesBox.Font, FontStyle.Bold))
            using (var smallFont = new Font(MessagesBox.Font.FontFamily, MessagesBox.Font.Size - 0.5f, FontStyle.Regular))
            {
                foreach (var line in report.Lines)
                {
                    StatusBox.SelectionStart = StatusBox.TextLength;
                    // Headings use a bold copy of the base font and detail lines a font half a
                    // point smaller. Both fonts are created per render and disposed after the
                    // loop.
                    StatusBox.SelectionFont = line.Heading ? headingFont : (line.Detail ? smallFont : MessagesBox.Font);
                    StatusBox.SelectionColor = line.Detail ? Color.Gray : levelColor(line.Level, StatusBox.ForeColor);
                    StatusBox.AppendText(line.Text + Environment.NewLine);
                }
            }
            StatusBox.ResumeLayout();
        }

        /// <summary>
        /// Lower levels are more severe here: 3 or less is OrangeRed, 4 is DarkOrange, anything
        /// higher keeps the normal color.
        /// </summary>
        private static Color levelColor(int level, Color normal)
        {
            if (level <= 3) return Color.OrangeRed;
            if (level == 4) return Color.DarkOrange;
            return normal;
        }

        /// <summary>
        /// Only one box is visible at a time. Switching to status clears shownStatus so the last
        /// report is redrawn even if its key is unchanged.
        /// </summary>
        private void showView(View v)
        {
            view = v;
            MessagesBox.Visible = v == View.History;
            StatusBox.Visible = v == View.Status;
            if (v == View.Status)
            {
                shownStatus = "";
                if (lastReport != null) renderStatus(lastReport);
            }
            Invalidate(new Rectangle(0, 0, Width, 25));
        }

        /// <summary>
        /// Labels the status choice by arming state: "Preflight" when disarmed, "Now" when armed,
        /// and "Status" when there is no report.
        /// </summary>
        private string statusViewName => lastReport != null && !lastReport.Armed ? "Preflight" : (lastReport != null ? "Now" : "Status");

        /// <summary>
        /// Marks the choice as the pilot's so the timer stops switching views. It refreshes first
        /// so showView renders the latest report.
        /// </summary>
        public void ShowStatusView()
        {
            viewChosenByPilot = true;
            refreshStatus();
            showView(View.Status);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Draw the view selector as a plain right-aligned label in the caption.
            var caption = lastReport == null ? "History  ▾"
                : ((view == View.History ? "History  ·  " : "")
                   + lastReport.Title + "  ▾");

            using (var captionFont = new Font(Font, FontStyle.Bold))
            {
                var textSize = System.Windows.Forms.TextRenderer.MeasureText(caption, captionFont);
                // The label ends 30 pixels from the right edge. Its left side never moves into the
                // space taken by DockText plus 12 pixels, and EndEllipsis shortens text that no
                // longer fits.
                int labelRight = Width - 30;
                int reserved = TextRenderer.MeasureText(DockText, Font).Width + 12;
                int left = Math.Max(reserved, labelRight - textSize.Width);
                // Stored so OnMouseDown can hit-test clicks against the same area that was
                // painted.
                viewSelectorRect = new Rectangle(left, 0, labelRight - left, 25);

                // Uses the same severity scale as levelColor: no report or a level above 4 uses
                // the light text color, 4 is orange and lower levels are OrangeRed.
                var color = lastReport == null || lastReport.TitleLevel > 4 ? DarkUI.Config.Colors.LightText
                    : (lastReport.TitleLevel == 4 ? Color.Orange : Color.OrangeRed);

                TextRenderer.DrawText(e.Graphics, caption, captionFont, viewSelectorRect, color,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (viewSelectorRect.Contains(e.Location))
            {
                // The menu is rebuilt on each click so its check marks and the status item's name
                // reflect the current view and arming state.
                viewMenu.Items.Clear();
                var historyItem = new ToolStripMenuItem("History: all messages") { Checked = view == View.History };
                historyItem.Click += (s, a) => { viewChosenByPilot = true; showView(View.History); };
                var statusItem = new ToolStripMenuItem(statusViewName + (statusViewName == "Now" ? ": active alarms and states" : ": problems and what to do")) { Checked = view == View.Status };
                // Refreshes after switching so the newly shown view gets a current report at once
                // instead of waiting for the next tick.
                statusItem.Click += (s, a) => { viewChosenByPilot = true; showView(View.Status); refreshStatus(); };
                viewMenu.Items.Add(historyItem);
                viewMenu.Items.Add(statusItem);
                viewMenu.Show(this, new Point(viewSelectorRect.Left, viewSelectorRect.Bottom));
                // A click on the selector opens the menu and is not passed to the base handler.
                return;
            }
            base.OnMouseDown(e);
        }

        #endregion

        #region Voice Announces

        private void Cs_OnTelemetryLost(object sender, EventArgs e)
        {
            // Adds a critical GCS entry to the message log and speaks a telemetry-lost alert.
            MessageColorManager.AddMessage(".", "GCS", "Critical", "DockMessages", false);
            SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY LOST");
        }

        private void Cs_OnTelemetryRecover(object sender, EventArgs e)
        {
            // When the event carries TelemetryRecoverEventArgs, the logged text includes how many
            // seconds telemetry was lost. Otherwise a plain message is logged; both cases speak
            // the same alert.
            var v = e as torsaFen.IxvaRex.MAVCurrentState.TelemetryRecoverEventArgs;
            if (v != null)
            {
                var time = v.TelemetryLostSeconds;
                MessageColorManager.AddMessage($"TELEMETRY REGAINED. {time}s", "GCS", "Warning", "DockMessages", false);
                SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY REGAINED");
            }
            else
            {
                MessageColorManager.AddMessage("TELEMETRY REGAINED.", "GCS", "Warning", "DockMessages", false);
                SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY REGAINED");
            }
        }

        private void Cs_OnArmingStateChanged(object sender, bool isArmed)
        {
            // Warns on arming when the mission resumes partway, naming the next waypoint instead
            // of the first.
            if (isArmed && MavConnection.CurrentState.MissionContinuesMidway)
            {
                MessageColorManager.AddMessage($"Mission continues at WP {MavConnection.CurrentState.NextWaypoint}, not at WP 1.", "GCS", "Warning", "DockMessages", false);
            }
        }
        #endregion

        private void clearMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A failure to clear is logged instead of being raised from the menu click.
            try
            {
                MessagesBox.Clear();
            }
            catch (Exception err)
            {
                MainView.log.Error("DockMessages: clear messages failed.", err);
            }
        }
    }
}
