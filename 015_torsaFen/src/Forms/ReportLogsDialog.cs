/*
 * Lets the user choose a time span of log files and packs the logs in it into a zip on a
 * background task. The span comes either from selecting torsaFen runs in the list, which fills the
 * From/To pickers, or from editing the pickers directly. The constructor loads every log once with
 * LogReport.FindLogs, and each later computation filters that one list. Any change to the pickers
 * or the ULog checkbox recomputes the summary line through LogReport.Select. Pack_Click sends the
 * same selection to LogReport.Pack; while the packing field is set, both the Close button and
 * closing the window cancel the work instead of closing.
 */
using DarkUI.Config;
using DarkUI.Controls;
using DarkUI.Forms;
using torsaFen.SeldaTra;
using static torsaFen.SeldaTra.LogReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms
{
    public class ReportLogsDialog : DarkForm
    {
        /// <summary>
        /// Passed unchanged to LogReport.Pack.
        /// </summary>
        private readonly string station;
        /// <summary>
        /// Filled once in the constructor and never reloaded, so logs written after the dialog
        /// opens do not appear in the rows or the selection.
        /// </summary>
        private readonly List<LogFile> logs;

        private readonly ListView runList;
        private readonly DateTimePicker fromPicker;
        private readonly DateTimePicker toPicker;
        private readonly DarkCheckBox withULogs;
        private readonly DarkCheckBox withSettings;
        private readonly DarkLabel included;
        private readonly ProgressBar progress;
        private readonly DarkButton packButton;
        private readonly DarkButton cancelButton;

        /// <summary>
        /// Set only while a pack is running, and cleared on every outcome of Pack_Click. The cancel
        /// button and FormClosing check it to choose between cancelling and closing.
        /// </summary>
        private CancellationTokenSource packing;

        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Assigned only when LogReport.Pack returns without throwing; after a cancel or an error
        /// it keeps its previous value.
        /// </summary>
        public Result Result { get; private set; }

        public ReportLogsDialog(string station)
        {
            this.station = station;
            logs = LogReport.FindLogs();

            Text = "Report logs";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(760, 520);

            DarkLabel intro = new DarkLabel
            {
                Dock = DockStyle.Top,
                Height = 52,
                Padding = new Padding(10, 10, 10, 0),
                Text = "Choose the torsaFen runs of the flight, or set the time span. Every log with data in the span is packed whole into a zip in " + LogFolders.Reports + "."
            };

            runList = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = true,
                HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                BackColor = Colors.LightBackground,
                ForeColor = Colors.LightText,
                BorderStyle = BorderStyle.None
            };
            runList.Columns.Add("torsaFen run", 250);
            runList.Columns.Add("Connections (tlogs)", 390);
            runList.Columns.Add("Size", 90, HorizontalAlignment.Right);
            // Newest run first, so the row selected by default below is the latest run.
            foreach (LogFile run in logs.Where(l => l.IsRun).OrderByDescending(l => l.Start))
            {
                IEnumerable<string> connections = logs
                    .Where(l => l.IsConnection && l.Overlaps(run.Start, run.End))
                    .Select(l => string.Format("{0} {1:HH:mm}-{2:HH:mm}", ConnectionName(l), l.Start, l.End));
                // The size column counts overlapping logs outside the ULogs folder, whatever the
                // ULog checkbox says.
                long size = logs.Where(l => l.ZipFolder != "ULogs" && l.Overlaps(run.Start, run.End)).Sum(l => l.Size);
                ListViewItem item = new ListViewItem(Period(run.Start, run.End)) { Tag = run };
                item.SubItems.Add(string.Join(", ", connections));
                item.SubItems.Add(Megabytes(size));
                runList.Items.Add(item);
            }
            // This only rewrites the pickers; their ValueChanged handlers then refresh the
            // summary.
            runList.SelectedIndexChanged += (s, e) => SpanFromSelectedRuns();

            TableLayoutPanel options = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 128,
                ColumnCount = 4,
                RowCount = 4,
                Padding = new Padding(10, 6, 10, 0)
            };
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50));
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            fromPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = TimeFormat, Width = 180 };
            toPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = TimeFormat, Width = 180 };
            fromPicker.ValueChanged += (s, e) => ShowIncluded();
            toPicker.ValueChanged += (s, e) => ShowIncluded();
            options.Controls.Add(new DarkLabel { Text = "From", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            options.Controls.Add(fromPicker, 1, 0);
            options.Controls.Add(new DarkLabel { Text = "To", AutoSize = true, Anchor = AnchorStyles.Left }, 2, 0);
            options.Controls.Add(toPicker, 3, 0);

            withULogs = new DarkCheckBox { Text = "UAV flight logs (ULogs from Logs download) that start in the span", AutoSize = true, Checked = true };
            withULogs.CheckedChanged += (s, e) => ShowIncluded();
            options.Controls.Add(withULogs, 0, 1);
            options.SetColumnSpan(withULogs, 4);
            // Read only when packing starts and not shown in the summary, so it needs no handler.
            withSettings = new DarkCheckBox { Text = "Settings of this station (torsafen_config.xml)", AutoSize = true, Checked = false };
            options.Controls.Add(withSettings, 0, 2);
            options.SetColumnSpan(withSettings, 4);

            included = new DarkLabel { AutoSize = true, Anchor = AnchorStyles.Left };
            options.Controls.Add(included, 0, 3);
            options.SetColumnSpan(included, 4);

            progress = new ProgressBar { Width = 300, Height = 20, Visible = false, Margin = new Padding(10, 10, 10, 0) };
            packButton = new DarkButton { Text = "Pack", Width = 120, Height = 30 };
            cancelButton = new DarkButton { Text = "Close", Width = 120, Height = 30 };
            packButton.Click += Pack_Click;
            cancelButton.Click += (s, e) =>
            {
                // During packing the button reads Cancel; cancelling leaves the dialog open, and
                // Pack_Click's catch restores the controls.
                if (packing != null)
                {
                    packing.Cancel();
                }
                else
                {
                    Close();
                }
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(6)
            };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(packButton);
            buttons.Controls.Add(progress);

            Controls.Add(runList);
            Controls.Add(options);
            Controls.Add(buttons);
            Controls.Add(intro);

            // A close request during packing is turned into a cancel and refused, so the user has
            // to close again once the pack has stopped.
            FormClosing += (s, e) =>
            {
                if (packing != null)
                {
                    packing.Cancel();
                    e.Cancel = true;
                }
            };

            // Selecting the first row goes through SpanFromSelectedRuns and fills the pickers;
            // with no runs the span runs from today's midnight to now.
            if (runList.Items.Count > 0)
            {
                runList.Items[0].Selected = true;
            }
            else
            {
                fromPicker.Value = DateTime.Today;
                toPicker.Value = DateTime.Now;
            }
            // Called directly so the summary and the Pack button state are set even if no picker
            // event fired above.
            ShowIncluded();
        }

        private void SpanFromSelectedRuns()
        {
            List<LogFile> selected = runList.SelectedItems.Cast<ListViewItem>().Select(i => (LogFile)i.Tag).ToList();
            if (selected.Count == 0)
            {
                return;
            }
            // The pickers show whole seconds, so the start is cut down to its second. The end is
            // cut down and then moved one second on, so a run ending at 12:00:05.400 gives
            // 12:00:06 and its last part-second stays in the span.
            fromPicker.Value = WholeSecond(selected.Min(r => r.Start));
            toPicker.Value = WholeSecond(selected.Max(r => r.End)).AddSeconds(1);
        }

        private List<LogFile> SelectedLogs()
        {
            // Both the summary and Pack use this call, and the inputs are disabled while packing,
            // so the files packed match the files counted.
            return LogReport.Select(logs, fromPicker.Value, toPicker.Value, withULogs.Checked);
        }

        private void ShowIncluded()
        {
            if (included == null)
            {
                return;
            }
            // A reversed span disables Pack and skips the selection entirely.
            if (toPicker.Value < fromPicker.Value)
            {
                included.Text = "\"To\" is before \"From\".";
                packButton.Enabled = false;
                return;
            }
            List<LogFile> selected = SelectedLogs();
            // Counts files per zip folder; for example, two ULogs files give "ULogs 2".
            IEnumerable<string> parts = selected.GroupBy(l => l.ZipFolder).Select(g => string.Format("{0} {1}", g.Key, g.Count()));
            included.Text = selected.Count == 0
                ? "No log has data in this span."
                : string.Format("Included: {0} files ({1}), {2}", selected.Count, string.Join(", ", parts), Megabytes(selected.Sum(l => l.Size)));
            packButton.Enabled = selected.Count > 0;
        }

        private async void Pack_Click(object sender, EventArgs e)
        {
            // The selection and options are read here on the UI thread, because the worker task
            // must not touch controls.
            List<LogFile> selected = SelectedLogs();
            DateTime from = fromPicker.Value;
            DateTime to = toPicker.Value;
            bool settings = withSettings.Checked;

            packing = new CancellationTokenSource();
            SetPacking(true);
            // Progress<T> posts its callback to the context it was created on, so the bar is
            // updated on the UI thread.
            Progress<int> percent = new Progress<int>(p => progress.Value = p);
            try
            {
                Result = await Task.Run(() => LogReport.Pack(selected, from, to, settings, station, percent, packing.Token));
                // Cleared before Close so FormClosing does not turn the close into a cancel.
                packing = null;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (OperationCanceledException)
            {
                packing = null;
                SetPacking(false);
                included.Text = "Packing cancelled, no zip written.";
            }
            catch (Exception ex)
            {
                packing = null;
                SetPacking(false);
                DarkMessageBox.ShowError("The logs could not be packed.\n" + ex.Message, "Report logs");
                // SetPacking(false) re-enables Pack unconditionally, so this call re-checks
                // whether the current span selects anything.
                ShowIncluded();
            }
        }

        private void SetPacking(bool on)
        {
            // Freezes the span and options while packing; only the Cancel button stays usable.
            runList.Enabled = fromPicker.Enabled = toPicker.Enabled = withULogs.Enabled = withSettings.Enabled = packButton.Enabled = !on;
            progress.Value = 0;
            progress.Visible = on;
            cancelButton.Text = on ? "Cancel" : "Close";
        }

        private static string ConnectionName(LogFile tlog)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(tlog.Name);
            // If the base name is longer than 20 characters and character 19 is '_', the first 20
            // characters are dropped; a 19-character prefix followed by "_COM5" gives "COM5".
            // Other names are shown whole.
            return name.Length > 20 && name[19] == '_' ? name.Substring(20) : name;
        }

        private static string Period(DateTime start, DateTime end)
        {
            // On a single day this shows the start with its date and only the end's time to the
            // second; across days it shows both dates, to the minute.
            return start.Date == end.Date
                ? string.Format("{0:yyyy-MM-dd HH:mm:ss} - {1:HH:mm:ss}", start, end)
                : string.Format("{0:yyyy-MM-dd HH:mm} - {1:yyyy-MM-dd HH:mm}", start, end);
        }

        private static string Megabytes(long bytes)
        {
            // Divides by 2^20, so 5,242,880 bytes shows as "5.0 MB".
            return string.Format("{0:0.0} MB", bytes / 1048576.0);
        }

        private static DateTime WholeSecond(DateTime t)
        {
            // Drops the sub-second ticks and keeps Kind: 10,000,000 ticks make one second, so
            // 12:00:05.4 becomes 12:00:05.
            return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, t.Kind);
        }
    }
}
