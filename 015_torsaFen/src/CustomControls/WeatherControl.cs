/*
 * Declares an empty Windows Forms user control whose layout method names it and sets a 172 by 54
 * size.
 */
using GMap.NET.WindowsForms.Markers;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Forms;

namespace torsaFen.CustomControls
{
    public class WeatherControl : UserControl
    {
        public WeatherControl()
        {
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // WeatherControl
            //
            this.Name = "WeatherControl";
            this.Size = new System.Drawing.Size(172, 54);
            this.ResumeLayout(false);

        }
    }

}
