// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System.Windows.Forms;

namespace DarkUI.Win32
{
    /// <summary>Registered by the program; the wheel goes to the focused control as WinForms delivers it, so messages pass on.</summary>
    public class ControlScrollFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }
}
