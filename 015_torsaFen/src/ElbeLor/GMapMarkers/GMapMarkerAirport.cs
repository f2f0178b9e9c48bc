/*
 * Draws a red ring with a faint red fill around a map position. The ring's radius is set in metres
 * and converted to pixels on every render. The marker ignores mouse hits and shows its tooltip
 * only on hover.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerAirport : GMapMarker
    {
        private readonly int m_wprad;
        public GMapMarker InnerMarker;

        public GMapMarkerAirport(PointLatLng p) : base(p)
        {
            // Radius in metres is 9000, except in the latitude/longitude range tested below, where
            // it becomes (int)(3 * 1853.25) = 5559.
            m_wprad = 9000;
            if (p.Lng < -25)
                m_wprad = 9000; //us
            if (p.Lat < -10 && p.Lng > 109 && p.Lng < 180)
                m_wprad = (int) (3 * 1853.25); //au

            Size = new Size(50, 50);
            Offset = new Point(-Size.Width/2, -Size.Height/2);

            IsHitTestVisible = false;
            ToolTipMode = MarkerTooltipMode.OnMouseOver;
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            if (m_wprad == 0 || Overlay.Control == null)
                return;

            // Metres spanned by the control's width (distance scaled by 1000), so Width / rad is
            // pixels per metre; e.g. 1000 px over 10 000 m gives 0.1, and a 9000 m radius then
            // gives an 1800 px diameter.
            double rad = Overlay.Control.MapProvider.Projection.GetDistance(Overlay.Control.FromLocalToLatLng(0, 0),
                Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0))*1000;
            var pixellat = Overlay.Control.Width/rad;
            var pixellon = Overlay.Control.Height/rad;

            var pntend = new GPoint((int) (LocalPosition.X - pixellat*m_wprad*2), LocalPosition.Y);

            // Adding back the negative Offset (25 px) and subtracting half the diameter puts the
            // ellipse's bounding box around that point.
            var p = (LocalPosition.X - Offset.X) - (int) (Math.Abs(pntend.X - LocalPosition.X)/2);
            var p2 = (LocalPosition.Y - Offset.Y) - (int) Math.Abs(pntend.X - LocalPosition.X)/2;

            var ans1 = (int) Math.Abs(pntend.X - LocalPosition.X);
            var ans2 = (int) Math.Abs(pntend.X - LocalPosition.X);
            // Nothing is drawn when the diameter rounds to zero, reaches 200000000 px, or the zoom
            // is 3 or lower.
            if ((ans1 > 0) && (ans1 < 200000000) && (Overlay.Control.Zoom > 3))
            {
                g.DrawEllipse(new Pen(Color.Red, 1), p, p2, ans1, ans2);
                g.FillPie(new SolidBrush(Color.FromArgb(25, Color.Red)), p, p2, ans1, ans2, 0, 360);
            }
        }
    }
}
