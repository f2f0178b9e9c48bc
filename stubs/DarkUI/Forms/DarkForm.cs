// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Forms
{
    public class DarkForm : Form
    {
        bool flatBorder;

        public DarkForm()
        {
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }

        /// <summary>Draws a one-pixel border in the dark border colour, for borderless forms.</summary>
        public bool FlatBorder
        {
            get { return flatBorder; }
            set { flatBorder = value; Invalidate(); }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (!flatBorder)
                return;
            using (var pen = new Pen(Colors.DarkBorder))
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }
}
