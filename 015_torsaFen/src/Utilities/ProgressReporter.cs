using System;

namespace Utilities
{
    /// <summary>A dialog that shows the progress of work running on another thread.</summary>
    public interface IProgressReporterDialog
    {
        void UpdateStatus(string status);

        IAsyncResult BeginInvoke(Delegate method);
    }

    /// <summary>The work a progress dialog runs; it reports through the dialog it is given.</summary>
    public delegate void DoWorkEventHandler(IProgressReporterDialog sender);

    /// <summary>What the work of a progress dialog is asked to do.</summary>
    public class ProgressWorkerEventArgs : EventArgs
    {
        public string[] Arguments { get; set; }
    }
}
