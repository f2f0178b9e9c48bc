/*
 * Draws a filled orange-red dot, 10 px across, centred on the marker's position, and draws nothing
 * while the marker has no control.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    public class GMapMarkerFootprint : GMapMarker
    {
        private readonly int m_wprad = 10;
        public GMapMarkerFootprint(PointLatLng p)
            : base(p)
        {
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            if (m_wprad == 0 || Overlay.Control == null)
                return;

            // Half the diameter (5), so the dot is centred on LocalPosition.
            int rad = (int)(m_wprad * 0.5);

            // radius
            g.FillEllipse(
                Brushes.OrangeRed,
                LocalPosition.X - rad,
                LocalPosition.Y - rad,
                m_wprad,
                m_wprad
                );
        }
    }
}
