/*
 * Placeholder control that only sets its designer name and size; the bounds constructor runs the
 * same initialization.
 */
using GMap.NET;
using System.Collections.Generic;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SingleRowGeoTable : UserControl
    {

        public SingleRowGeoTable()
        {
            InitializeComponent();
        }

        public SingleRowGeoTable(List<PointLatLng> bounds) : this()
        {

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SingleRowGeoTable";
            this.Size = new System.Drawing.Size(211, 98);
            this.ResumeLayout(false);
        }

    }
}
