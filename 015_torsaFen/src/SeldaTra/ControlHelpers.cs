using System;
using System.Windows.Forms;

namespace torsaFen.SeldaTra
{
    public static class ControlHelpers
    {
        /// <summary>
        /// Runs the action on the control's UI thread: at once when already there (also before the
        /// control has a handle), else queued without waiting.
        /// </summary>
        public static void BeginInvokeIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }
}
