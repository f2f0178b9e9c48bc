/*
 * Sets a control property by name through reflection, first moving the call to the control's UI
 * thread when needed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace torsaFen
{
    //Thread events helper
    public static class ControlPropertyHelper
    {
        private delegate void SetControlPropertyThreadSafeDelegate(Control control, String propertyName, Object propertyValue);

        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            try
            {
                // BeginInvoke queues this same method on the UI thread and returns without
                // waiting. That second call takes the reflection path. Any failure there, such as
                // an unknown property name, is logged as a warning.
                if (control.InvokeRequired)
                    control.BeginInvoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
                else
                    control.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
            catch (Exception ex)
            {
                MainView.log.Warning("Set control property helper failed.",ex);
            }
        }
    }
}
