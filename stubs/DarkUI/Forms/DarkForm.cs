// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Forms
{
    public class DarkForm : Form
    {
        public DarkForm()
        {
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }
    }
}
