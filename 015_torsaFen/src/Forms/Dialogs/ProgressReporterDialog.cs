using DarkUI.Controls;
using DarkUI.Forms;
using System;
using System.Threading;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Modal form with one status line that runs the DoWork callback on a pool thread and closes
    /// itself when the work ends.
    /// </summary>
    public class ProgressReporterDialog : DarkForm, IProgressReporterDialog
    {
        /// <summary>
        /// Event fired from the background thread doing the work.
        /// </summary>
        public event Utilities.DoWorkEventHandler DoWork;

        /// <summary>
        /// Guards _status, which the worker thread writes and the refresh timer reads.
        /// </summary>
        private readonly object locker = new object();
        private string _status = "";

        private System.Windows.Forms.Timer StatusUpdateTimer;
        private DarkLabel ProgressMessage;
        private Panel BottomPanel;
        private DarkButton BTN_Cancel;

        /// <summary>
        /// The Cancel button is shown but disabled unless cancelable is true; it closes the dialog
        /// and leaves the work running.
        /// </summary>
        public ProgressReporterDialog(bool cancelable = false)
        {
            InitializeComponent();

            BTN_Cancel.Enabled = cancelable;
            BTN_Cancel.Click += (sender, e) => Close();

            // Refreshes the label every 100 ms on the UI thread.
            StatusUpdateTimer = new System.Windows.Forms.Timer { Interval = 100 };
            StatusUpdateTimer.Tick += (sender, e) =>
            {
                lock (locker)
                {
                    ProgressMessage.Text = _status;
                }
            };
            FormClosed += (sender, e) => StatusUpdateTimer.Stop();
        }

        /// <summary>
        /// Use this to update the ui text; it may be called from any thread.
        /// </summary>
        public void UpdateStatus(string status)
        {
            lock (locker)
            {
                _status = status;
            }
        }

        /// <summary>
        /// Show the modal dialog and start the work once it is on screen; blocks until the dialog
        /// closes.
        /// </summary>
        public void RunBackgroundOperation()
        {
            ProgressMessage.Text = _status;
            Shown += (sender, e) =>
            {
                StatusUpdateTimer.Start();
                ThreadPool.QueueUserWorkItem(DoWorkThread);
            };
            ShowDialog();
        }

        private void DoWorkThread(object o)
        {
            try
            {
                if (DoWork != null)
                    DoWork(this);
            }
            catch (Exception ex)
            {
                // A failure stays on screen until the user closes the dialog.
                MainView.log.Error("ProgressReporter Dialog: dowork failed", ex);
                UpdateStatus(ex.Message);
                try
                {
                    BeginInvoke((MethodInvoker)delegate ()
                    {
                        BTN_Cancel.Text = "Close";
                        BTN_Cancel.Enabled = true;
                    });
                }
                catch (InvalidOperationException) { }
                return;
            }

            try
            {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    Close();
                });
            }
            catch (InvalidOperationException)
            {
                // The dialog was already closed with Cancel.
            }
        }

        private void InitializeComponent()
        {
            this.ProgressMessage = new DarkUI.Controls.DarkLabel();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.BTN_Cancel = new DarkUI.Controls.DarkButton();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressMessage
            // 
            this.ProgressMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgressMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProgressMessage.Name = "ProgressMessage";
            this.ProgressMessage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.ProgressMessage.TabIndex = 0;
            this.ProgressMessage.Text = "Status";
            this.ProgressMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.BTN_Cancel);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(400, 36);
            this.BottomPanel.TabIndex = 1;
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Location = new System.Drawing.Point(159, 6);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new System.Drawing.Size(82, 24);
            this.BTN_Cancel.TabIndex = 0;
            this.BTN_Cancel.Text = "Cancel";
            // 
            // ProgressReporterDialog
            // 
            this.ClientSize = new System.Drawing.Size(400, 110);
            this.ControlBox = false;
            this.Controls.Add(this.ProgressMessage);
            this.Controls.Add(this.BottomPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ProgressReporterDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        IAsyncResult IProgressReporterDialog.BeginInvoke(Delegate method)
        {
            return this.BeginInvoke(method);
        }
    }
}
