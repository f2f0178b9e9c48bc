/*
 * Shows the logs the vehicle holds in a docked page, downloads the selected ones one at a time
 * into the flight logs folder, and can erase all logs on the vehicle. The controller reports
 * through events and callbacks, and OnUiThread runs each of them on the UI thread. A download is a
 * chain: DownloadSelected fills the queue, DownloadNext starts one entry, and LogRead counts it
 * and calls DownloadNext again until the queue is empty or a download fails. The busy flag, set
 * through SetBusy, disables the three action buttons so that a list read, a download chain and an
 * erase never overlap.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.IxvaRex;
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms
{
    /// <summary>
    /// Document listing the logs the UAV holds; the chosen ones are downloaded one after the other
    /// into the flight logs folder, and all of them can be erased on the UAV. All
    /// vehicle traffic goes through LogDownloadController.
    /// </summary>
    public class LogDownload : DarkDocument
    {
        public const string PageTitle = "Download log files";

        private readonly LogDownloadController controller;
        private DarkListView logList;
        private DarkLabel statusLabel;
        private ProgressBar progressBar;
        private DarkButton refreshButton;
        private DarkButton downloadButton;
        private DarkButton eraseButton;

        // the downloads still to do and the one running; touched on the UI thread only
        private readonly Queue<UasLogEntry> pending = new Queue<UasLogEntry>();
        /// <summary>
        /// Null whenever no download is running. LogRead and ShowProgress ignore callbacks while it
        /// is null, so reports that arrive after a cancel or a failure are dropped.
        /// </summary>
        private UasLogEntry current;
        private string currentPath;
        /// <summary>
        /// Logs finished in the current batch; it is shown in the final status, including after a
        /// failure.
        /// </summary>
        private int downloaded;
        /// <summary>
        /// True from the start of a list read or download chain until it ends. RefreshList,
        /// DownloadSelected and EraseAll return at once while it is set.
        /// </summary>
        private bool busy;

        /// <summary>
        /// The folder downloads go to: the flight logs folder in the user data folder (setting
        /// "uLogKeysDir", MainView's start sets it), where the log report looks for ULogs.
        /// </summary>
        public static string Folder
        {
            get
            {
                // When the setting returns null, the folder is named "ULogs".
                string folder = Path.Combine(Settings.GetUserDataDirectory(), Settings.Instance["uLogKeysDir"] ?? "ULogs");
                // CreateDirectory does nothing for an existing folder, so every read of Folder
                // makes sure the folder exists before a file is written to it.
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// The list is asked from the UAV as soon as the page is built.
        /// </summary>
        public LogDownload()
        {
            DockText = PageTitle;
            Padding = new Padding(5);
            Size = new Size(600, 450);
            BuildLayout();

            controller = new LogDownloadController(MainView.MavConnection);
            // OnUiThread moves the controller's messages and progress onto the UI thread whichever
            // thread raises them.
            controller.OnMessagePosted += (sender, message) => OnUiThread(() => ShowStatus(message));
            controller.OnProgressReport += (sender, bytes) => OnUiThread(() => ShowProgress(bytes));

            RefreshList();
        }

        private void BuildLayout()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0, 4, 0, 4), WrapContents = true
            };
            refreshButton = MakeButton("Refresh", delegate { RefreshList(); });
            downloadButton = MakeButton("Download", delegate { DownloadSelected(); });
            eraseButton = MakeButton("Erase all", delegate { EraseAll(); });
            buttons.Controls.Add(refreshButton);
            buttons.Controls.Add(downloadButton);
            buttons.Controls.Add(eraseButton);
            buttons.Controls.Add(MakeButton("Close", delegate { Close(); }));

            statusLabel = new DarkLabel
            {
                Dock = DockStyle.Top, AutoSize = false, Height = 24, Padding = new Padding(4, 3, 0, 0)
            };
            progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 18, Minimum = 0, Maximum = 100 };

            logList = new DarkListView { Dock = DockStyle.Fill, MultiSelect = true };

            // add the fill first, then the docked controls
            Controls.Add(logList);
            // Docking works from the last-added control, so the buttons end up at the top, with
            // the status label and then the progress bar below them; the list fills the rest.
            Controls.Add(progressBar);
            Controls.Add(statusLabel);
            Controls.Add(buttons);
        }

        private static DarkButton MakeButton(string text, EventHandler click)
        {
            DarkButton button = new DarkButton { Text = text, AutoSize = true, Margin = new Padding(3, 3, 6, 3) };
            button.Click += click;
            return button;
        }

        private void OnUiThread(Action action)
        {
            // A callback that arrives after the page is disposed is dropped.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                try
                {
                    // BeginInvoke queues the action without waiting, so the calling thread does
                    // not wait for the UI.
                    BeginInvoke(action);
                }
                catch (InvalidOperationException)
                {
                    // The page was closed meanwhile.
                }
            }
            else
            {
                action();
            }
        }

        private void ShowStatus(string text)
        {
            statusLabel.Text = text;
        }

        private void SetBusy(bool on)
        {
            busy = on;
            // Close is not among these buttons, so a running job can still be cancelled.
            refreshButton.Enabled = downloadButton.Enabled = eraseButton.Enabled = !on;
        }

        /// <summary>
        /// The text of one row: number, date of the log and its size.
        /// </summary>
        private static string RowText(UasLogEntry entry)
        {
            // A TimeUtc of 0 means the log has no date. The size is shown in kB: a Size of 20480
            // gives "20.0 kB".
            string date = entry.TimeUtc > 0
                ? LogTime(entry).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : "date unknown";
            return string.Format(CultureInfo.InvariantCulture, "Log {0}   {1}   {2:0.0} kB", entry.Id, date, entry.Size / 1024.0);
        }

        private static DateTime LogTime(UasLogEntry entry)
        {
            // TimeUtc counts seconds since the Unix epoch in UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(entry.TimeUtc);
        }

        /// <summary>
        /// The file a log is saved to, e.g. log_3_2025-07-22_14-27-08.ulg; a log without a date is
        /// named by its number only.
        /// </summary>
        public static string FileName(UasLogEntry entry)
        {
            // The file name uses the UTC time, while RowText shows local time.
            return entry.TimeUtc > 0
                ? string.Format(CultureInfo.InvariantCulture, "log_{0}_{1:yyyy-MM-dd_HH-mm-ss}.ulg", entry.Id, LogTime(entry))
                : string.Format(CultureInfo.InvariantCulture, "log_{0}.ulg", entry.Id);
        }

        private void RefreshList()
        {
            if (busy)
                return;
            SetBusy(true);
            logList.Items.Clear();
            progressBar.Value = 0;
            ShowStatus("Reading the list of logs from the UAV...");
            controller.ReadLogListFromVehicle((success, entries) => OnUiThread(() => ListRead(success, entries)));
        }

        private void ListRead(bool success, Dictionary<ushort, UasLogEntry> entries)
        {
            // Busy is cleared before the success check, so the buttons come back on a failed read
            // too.
            SetBusy(false);
            if (!success)
            {
                ShowStatus("The UAV did not send its list of logs.");
                return;
            }
            // Sorting by Id lists the rows in number order, whatever order the dictionary holds.
            foreach (UasLogEntry entry in entries.Values.OrderBy(e => e.Id))
            {
                logList.Items.Add(new DarkListItem(RowText(entry)) { Tag = entry });
            }
            ShowStatus(logList.Items.Count == 0 ? "The UAV holds no logs." : logList.Items.Count + " log(s) on the UAV. Select the ones to download.");
        }

        private void DownloadSelected()
        {
            if (busy)
                return;
            if (logList.SelectedIndices.Count == 0)
            {
                ShowStatus("Select the logs to download first.");
                return;
            }
            pending.Clear();
            // Each row's Tag holds the entry that ListRead stored there.
            foreach (int index in logList.SelectedIndices)
            {
                pending.Enqueue((UasLogEntry)logList.Items[index].Tag);
            }
            // busy stays set until DownloadNext finds the queue empty or LogRead sees a failure.
            downloaded = 0;
            SetBusy(true);
            DownloadNext();
        }

        private void DownloadNext()
        {
            // The empty queue ends the batch and reports the count.
            if (pending.Count == 0)
            {
                current = null;
                SetBusy(false);
                ShowStatus(downloaded + " log(s) downloaded to " + Folder);
                return;
            }
            current = pending.Dequeue();
            currentPath = Path.Combine(Folder, FileName(current));
            progressBar.Value = 0;
            ShowStatus("Downloading log " + current.Id + " to " + currentPath);
            // The controller's answer comes back through LogRead on the UI thread, which continues
            // the chain.
            controller.DownloadLogFromVehicle(success => OnUiThread(() => LogRead(success)), current.Id, currentPath, current.Size);
        }

        private void LogRead(bool success)
        {
            // Close clears current before cancelling, so any answer the cancel produces ends here.
            if (current == null)
                return;
            if (!success)
            {
                // The controller has deleted the partial file; the remaining logs are not tried.
                pending.Clear();
                current = null;
                SetBusy(false);
                ShowStatus("Download failed. " + downloaded + " log(s) downloaded to " + Folder);
                return;
            }
            downloaded++;
            // The bar is filled even when the last progress report fell short of the size.
            progressBar.Value = progressBar.Maximum;
            DownloadNext();
        }

        private void ShowProgress(uint bytes)
        {
            // The Size check keeps the division below from dividing by zero.
            if (current == null || current.Size == 0)
                return;
            // The product is taken as a long so that bytes * 100 cannot overflow a uint, and the
            // result is capped at the bar's maximum. For example, 30720 of 61440 bytes gives 50.
            progressBar.Value = (int)Math.Min(progressBar.Maximum, bytes * 100L / current.Size);
            ShowStatus(string.Format(CultureInfo.InvariantCulture, "Downloading log {0}: {1:0.0} of {2:0.0} kB", current.Id, bytes / 1024.0, current.Size / 1024.0));
        }

        private void EraseAll()
        {
            if (busy)
                return;
            // Any answer other than Yes cancels the erase.
            if (DarkMessageBox.ShowWarning("Erase all logs on the UAV? This cannot be undone.", PageTitle, DarkDialogButton.YesNo) != DialogResult.Yes)
                return;
            // The erase is sent without waiting for a reply. The list is then read again to show
            // what the vehicle reports.
            controller.EraseAll();
            ShowStatus("Erase sent to the UAV.");
            RefreshList();
        }

        /// <summary>
        /// A download still running is cancelled and its partial file deleted.
        /// </summary>
        public override void Close()
        {
            if (busy)
            {
                pending.Clear();
                // Clearing current before FinishTransaction makes LogRead ignore any callback that
                // the cancel triggers.
                current = null;
                controller.FinishTransaction(false);
            }
            base.Close();
        }
    }
}
