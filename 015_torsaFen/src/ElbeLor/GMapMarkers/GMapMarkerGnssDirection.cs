using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    /// <summary>
    /// Bearing line from the UAV to the GNSS base with a distance label beyond the marker.
    /// </summary>
    public class GMapMarkerGnssDirection : GMapMarker
    {
        /// <summary>
        /// Dashed line from the UAV toward the GNSS base, with a distance label.
        /// </summary>
        private const float LineStart = 47;           // px, just past the marker's radius
        private const float LabelGap = 25;            // px beyond for the label
        private const float MaxLineLength = 10000;    // px, caps very long lines

        private readonly double m_distance;
        private readonly double m_bearing;

        public GMapMarkerGnssDirection(PointLatLng uav, double distanceM, double bearingDeg) : base(uav)
        {
            m_distance = distanceM;
            m_bearing = bearingDeg;
            IsHitTestVisible = false;
        }

        public override void OnRender(Graphics g)
        {
            if (Overlay == null) return;

            // Screen direction of the bearing with map rotation removed. 0° points up (-y) and 90°
            // points right (+x).
            double rad = (m_bearing - Overlay.Control.Bearing) * System.Math.PI / 180;
            float dirx = (float)System.Math.Sin(rad);
            float diry = (float)-System.Math.Cos(rad);

            float x = LocalPosition.X, y = LocalPosition.Y;
            Color color = MarkerDrawing.GnssColor;
            float r = (float)(m_distance * MarkerDrawing.PixelsPerMeter(Overlay.Control));
            // The line stops at the GNSS icon's edge, r minus IconRadius, and is capped at
            // MaxLineLength px so it stays within a bounded length when zoomed in.
            float lineEnd = System.Math.Min(r - GMapMarkerGnss.IconRadius, MaxLineLength);

            // When the base is within LineStart px, no line is drawn.
            if (lineEnd > LineStart)
            {
                using (Pen pen = new Pen(color, 2f) {DashStyle = System.Drawing.Drawing2D.DashStyle.Dash})
                    g.DrawLine(pen, x + dirx * LineStart, y + diry * LineStart, x + dirx * lineEnd, y + diry * lineEnd);
            }

            string label = "GNSS " + MarkerDrawing.Distance(m_distance);

            // Pushed outward along the bearing so it never sits under the line.
            SizeF s = MarkerDrawing.LabelSize(g, label);
            // Distance from the label centre to its edge along the bearing, so the
            // gap holds at any angle rather than only when horizontal.
            float halfAlong = System.Math.Abs(dirx) * s.Width * 0.5f + System.Math.Abs(diry) * s.Height * 0.5f;
            float labelDist = LineStart + halfAlong + LabelGap;

            // When there is no room for the label between the start and the base icon, it goes
            // just below the base icon instead of along the line.
            if (r < labelDist + halfAlong + GMapMarkerGnss.IconRadius)
                MarkerDrawing.Label(g, label, x + dirx * r, y + diry * r + GMapMarkerGnss.IconRadius + s.Height * 0.5f, color);
            else
                MarkerDrawing.Label(g, label, x + dirx * labelDist, y + diry * labelDist, color);
        }
    }
}
