/*
 * Runs a caller's DoWork handler on a thread-pool thread while a modal dialog shows its progress.
 * RunBackgroundOperation queues the worker and then blocks in ShowDialog. The worker starts a 100
 * ms timer, and handlers report through UpdateStatus and UpdateStatusList, which write the shared
 * _status, StatusLog and failedCases under locker. Each timer tick copies that state into the
 * controls on the UI thread and, when TimeoutSeconds is set, counts down and closes the dialog.
 * Without a failure the dialog closes itself when the work ends; after a failure it stays open
 * with Cancel enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Utilities;
using System.Timers;
using System.Threading;
using DarkUI.Forms;
using DarkUI.Controls;
/// <summary>
/// This class displyas a modal form with a progress message 
/// It enters no lofical "loops" but calls the doWork
/// callback on a diffrent thread
/// </summary>
namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Simple Progress Reporter
    /// </summary>
    public class ConnectionProgressReporterDialog : DarkForm, IProgressReporterDialog
    {
        // The timer interval for updating Status in ms
        private System.Timers.Timer StatusUpdateTimer;

        private StringBuilder StatusLog;

        /// <summary>
        /// Set by any FAIL report; it keeps the dialog open, stops the timer and enables Cancel.
        /// </summary>
        private bool failedCases;
        
        private DateTime startTime;

        /// <summary>
        /// Written by the worker thread and read by the Shown handler on the UI thread.
        /// </summary>
        private volatile bool workDone;

        /// <summary>
        /// Backkground thread working arguments and response
        /// </summary>
        public ProgressWorkerEventArgs doWorkArgs
        {
            get;
            set;
        }

        /// <summary>
        /// Event fired from backgroudn thread working on task
        /// </summary>
        public event Utilities.DoWorkEventHandler DoWork;

        /// <summary>
        /// User hits Abort process is canceled
        /// </summary>
        public event EventHandler Aborted;
        internal object locker = new object();

        /// <summary>
        /// Seconds to show before diaog will automatically close
        /// </summary>
        public int TimeoutSeconds { get; set; } = 0;

        internal string _status = "";
        private DarkLabel ProgressMessage;
        private Panel MainPanel;
        private Panel BottomPanel;
        private DarkButton BTN_Cancel;
        private DarkTextBox StatusLogBox;

        public ConnectionProgressReporterDialog(bool cancelable = false)
        {
            InitializeComponent();

            Load += (s, e) => { this.Focus(); };
            // Covers work that ends before the form is shown: CloseDialog and the worker's
            // enabling of Cancel do nothing without a window handle, so the outcome is applied
            // here instead.
            Shown += (s, e) => { if (workDone) { if (failedCases) BTN_Cancel.Enabled = true; else CloseDialog(); } };
            BTN_Cancel.Enabled = cancelable;
            this.BTN_Cancel.Click += new System.EventHandler(this.BTN_Cancel_Click);
            //set up our thread worker event
            doWorkArgs = new ProgressWorkerEventArgs();
            StatusLog = new StringBuilder();
            // Initialize the status update timer
            StatusUpdateTimer = new System.Timers.Timer();
            StatusUpdateTimer.Interval = 100;
            StatusUpdateTimer.Enabled = false;
            StatusUpdateTimer.Elapsed += StatusUpdateTimer_Elapsed;
        }

        private void BTN_Cancel_Click(object sender, EventArgs e)
        {
            MainView.log.Info("Connect: Cancel pressed in \"" + this.Text + "\"");
            // CloseDialog only queues the close, so Aborted handlers run before the form actually
            // closes.
            CloseDialog();
            if (Aborted != null)
            {
                Aborted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Use this to update the ui text
        /// </summary>
        /// <param name="status"></param>
        public void UpdateStatus(string status)
        {
            lock (locker)
            {
                _status = status;
            }
        }
        /// <summary>
        /// Use this to update the ui text
        /// </summary>
        /// <param name="status"></param>
        public void UpdateStatusList(String statusText, ProgressStatus status)
        {
            lock (locker)
            {
                // A FAIL marks the run as failed even when its text is empty; only non-empty text
                // reaches the log box.
                if (status == ProgressStatus.FAIL)
                {
                    failedCases = true;
                    MainView.log.Warning("Connect: " + statusText);
                }
                if (statusText.Length > 0)
                {
                    StatusLog.AppendLine(statusText);
                }
            }
        }

        private void StatusUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Disposing || IsDisposed)
                return;
            lock (locker)
            {
                if (this != null && this.IsHandleCreated)
                {
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        // Seconds left, truncated and floored at 0: with TimeoutSeconds 10 and 3.4
                        // s elapsed this is 6, shown after the status; at 0, including when no
                        // timeout is set, no number is appended.
                        int remaining = (int)(startTime.AddSeconds(TimeoutSeconds) - DateTime.Now).TotalSeconds;
                        if (remaining < 0)
                            remaining = 0;

                        ProgressMessage.Text = _status;
                        if (remaining != 0) {
                            ProgressMessage.Text += $" {remaining}";
                        }
                    }));
                    try
                    {
                        // Invoke is synchronous, so the tick waits for the UI thread to fill the
                        // log box; any error is ignored.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            StatusLogBox.Text = StatusLog.ToString();
                            StatusLogBox.Invalidate(); //triggers the redraw
                        }));
                    }
                    catch { }
                    // The first tick that sees a failure stops the timer, which also ends the
                    // countdown and the timeout close.
                    if (failedCases)
                        StatusUpdateTimer.Stop();
                }
            }
            // A TimeoutSeconds of 0 means the timer never closes the dialog.
            if (this.TimeoutSeconds == 0)
            {
                return;
            }

            if (DateTime.Now > this.startTime.AddSeconds(TimeoutSeconds))
            {
                try
                {
                    if (this != null && this.IsHandleCreated)
                    {
                        this.BeginInvoke((MethodInvoker)delegate ()
                        {
                            // A failed run is never closed by the timeout, so its log stays on
                            // screen.
                            if (!failedCases)
                                this.Close();
                        });
                    }
                }
                catch (Exception ex)
                {
                    MainView.log.Error("ProgressReported Dialog: onTimerUpdate failed", ex);
                }
            }
        }

        /// <summary>
        /// Show the modal dialog and start the thread worker, blocking
        /// </summary>
        public void RunBackgroundOperation()
        {
            ThreadPool.QueueUserWorkItem(RunBackgroundOperation);
            this.ShowDialog();
        }

        /// <summary>
        /// Delegate thread callback for the actual work to be done
        /// </summary>
        /// <param name="o"></param>
        private void RunBackgroundOperation(object o)
        {
            // Set on the worker, so the countdown starts when the work starts rather than when the
            // dialog appears.
            startTime = DateTime.Now;
            StatusUpdateTimer.Start();

            try
            {
                if (DoWork != null)
                    DoWork(this);
            }
            catch (Exception ex)
            {
                // An exception from DoWork becomes a FAIL entry with its message; timer ticks keep
                // running during the 2 s pause and can show it.
                MainView.log.Error("ProgressReported Dialog: dowork failed", ex);

                this.UpdateStatusList(ex.Message, ProgressStatus.FAIL);
                System.Threading.Thread.Sleep(2000);
            }

            // Set before the close decision, so the Shown handler sees it if the form was not
            // shown yet.
            workDone = true;
            if (!failedCases)
            {
                CloseDialog();
            }
            else if (this.IsHandleCreated)
                this.BeginInvoke((MethodInvoker)delegate () { BTN_Cancel.Enabled = true; });
        }

        private void CloseDialog()
        {
            // Does nothing when the window handle does not exist yet; the Shown handler makes up
            // for that case.
            if (this.IsHandleCreated)
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    StatusUpdateTimer.Stop();

                    this.Close();

                });
        }

        /// <summary>
        /// Of these values only FAIL changes behavior in this class.
        /// </summary>
        public enum ProgressStatus
        {
            OK,
            FAIL,
            PENDING
        }

        private void InitializeComponent()
        {
            this.ProgressMessage = new DarkUI.Controls.DarkLabel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.StatusLogBox = new DarkUI.Controls.DarkTextBox();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.BTN_Cancel = new DarkUI.Controls.DarkButton();
            this.MainPanel.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressMessage
            // 
            this.ProgressMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.ProgressMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProgressMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.ProgressMessage.Location = new System.Drawing.Point(10, 0);
            this.ProgressMessage.Name = "ProgressMessage";
            this.ProgressMessage.Size = new System.Drawing.Size(453, 32);
            this.ProgressMessage.TabIndex = 3;
            this.ProgressMessage.Text = "Status";
            this.ProgressMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainPanel
            // 
            this.MainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MainPanel.Controls.Add(this.StatusLogBox);
            this.MainPanel.Controls.Add(this.ProgressMessage);
            this.MainPanel.Controls.Add(this.BottomPanel);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(2, 2);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.MainPanel.Size = new System.Drawing.Size(475, 177);
            this.MainPanel.TabIndex = 5;
            // 
            // StatusLogBox
            // 
            this.StatusLogBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.StatusLogBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.StatusLogBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatusLogBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.StatusLogBox.Location = new System.Drawing.Point(10, 32);
            this.StatusLogBox.Multiline = true;
            this.StatusLogBox.Name = "StatusLogBox";
            this.StatusLogBox.Size = new System.Drawing.Size(453, 110);
            this.StatusLogBox.TabIndex = 6;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.BTN_Cancel);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(10, 142);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Padding = new System.Windows.Forms.Padding(1);
            this.BottomPanel.Size = new System.Drawing.Size(453, 33);
            this.BottomPanel.TabIndex = 5;
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Location = new System.Drawing.Point(194, 6);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Cancel.Size = new System.Drawing.Size(82, 24);
            this.BTN_Cancel.TabIndex = 0;
            this.BTN_Cancel.Text = "Cancel";
            // 
            // ConnectionProgressReporterDialog
            // 
            this.ClientSize = new System.Drawing.Size(479, 181);
            this.ControlBox = false;
            this.Controls.Add(this.MainPanel);
            this.FlatBorder = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ConnectionProgressReporterDialog";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Explicit interface member that forwards to the form's own Control.BeginInvoke.
        /// </summary>
        IAsyncResult IProgressReporterDialog.BeginInvoke(Delegate method)
        {
           return this.BeginInvoke(method);
        }
    }


}
