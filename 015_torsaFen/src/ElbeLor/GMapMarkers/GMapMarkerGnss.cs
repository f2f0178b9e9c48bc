/*
 * Draws a GNSS position as a scaled arrow icon turned to the heading, inside a dashed accuracy
 * circle. Hit testing is off, so clicks pass through to the plane marker. The static IconRadius
 * and IsHit are exposed to other code; the GNSS direction marker uses IconRadius to start its line
 * and label clear of the icon.
 */
using System.Drawing;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    public class GMapMarkerGnss : GMapMarker
    {
        private const float PickDistance = 30;      // px, search radius for click / hover
        private const float IconScale = 0.75f;

        private static readonly Bitmap icon = Resources.planetrackerArrow;
        /// <summary>
        /// The icon is drawn square at 75% of the bitmap's width, with the height taken from the
        /// width.
        /// </summary>
        private static readonly int iconSize = (int)(icon.Width * IconScale);

        private readonly double m_accuracy;         // meters
        private readonly float m_heading;           // actual UAV heading in deg, used for icon rotation

        public static float IconRadius => iconSize / 2f;

        public GMapMarkerGnss(PointLatLng p, double accuracy, float heading) : base(p)
        {
            m_accuracy = accuracy;
            m_heading = heading;
            IsHitTestVisible = false;                // let clicks pass to the plane marker

            Size = new Size(iconSize, iconSize);
        }

        // Hover radius in pixels
        public static bool IsHit(long dx, long dy) =>
            System.Math.Abs(dx) < PickDistance && System.Math.Abs(dy) < PickDistance;

        public override void OnRender(Graphics g)
        {
            if (Overlay == null) return;

            float x = LocalPosition.X, y = LocalPosition.Y;

            // The accuracy circle is drawn before the icon, so the icon sits on top.
            MarkerDrawing.AccuracyCircle(g, Overlay.Control, x, y, m_accuracy,
                MarkerDrawing.GnssColor, System.Drawing.Drawing2D.DashStyle.Dash, IconRadius);

            System.Drawing.Drawing2D.Matrix prt = g.Transform;
            g.TranslateTransform(x, y);
            // Cancels the map's bearing so that the heading is measured from north; a NaN heading
            // leaves the arrow pointing map-up.
            g.RotateTransform(-Overlay.Control.Bearing);
            if (!float.IsNaN(m_heading))
                g.RotateTransform(m_heading);

            g.DrawImage(icon, -IconRadius, -IconRadius, iconSize, iconSize);

            g.Transform = prt;
        }
    }
}
