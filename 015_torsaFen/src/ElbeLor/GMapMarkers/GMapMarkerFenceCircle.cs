/*
 * Draws a circular fence whose radius is kept in metres and turned into pixels on each render,
 * using the ground distance across the top edge of the control. While the fence is editable, each
 * render also draws a handle on the east edge and saves its screen point. RadiusPicker tests a
 * click against that saved point. DragRadius then sets the radius to the distance from the centre
 * to the dragged point.
 */
using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerFenceCircle : GMapMarker
    {
        public int m_fenceRadius;
        private int m_fenceType;
        private bool m_editable;
        /// <summary>
        /// Holds (0,0) until the first render in edit mode.
        /// </summary>
        private GPoint m_radiusScroller;
        public GMapMarkerFenceCircle(PointLatLng p, double radius, int gf_type, string tag, bool editable)
            : base(p)
        {
            // The radius is cut to whole metres.
            m_fenceRadius = (int)radius;
            m_fenceType = gf_type;
            m_editable = editable;
        }

        /// <summary>
        /// True when bit 0x2 is set, the same bit that draws the fence in red.
        /// </summary>
        public bool isActive => (m_fenceType & 0x2) == 0x2;

        public bool RadiusPicker(int x, int y, int picker_offset = 15)
        {
            if (!m_editable)
            {
                return false;
            }

            // Square hit test of half-width picker_offset around the handle from the last render.
            if (Math.Abs(x - m_radiusScroller.X) < picker_offset && Math.Abs(y - m_radiusScroller.Y) < picker_offset)
            {
                return true;
            }

            return false;
        }

        public void DragRadius(PointLatLng pnew)
        {
            var coordSrc = new PointLatLngAlt(Position.Lat, Position.Lng);
            var coordPnew = new PointLatLngAlt(pnew.Lat, pnew.Lng);
            var dist = coordSrc.GetDistance(coordPnew);

            // Floored to a whole number, matching the integer radius.
            m_fenceRadius=(int)Math.Floor(dist);
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            if (Overlay.Control == null)
                return;

            var mapProjection = Overlay.Control.MapProvider.Projection;
            // The projection's GetDistance gives kilometres, so ×1000 gives the metres spanned by
            // the control's width.
            var distance = mapProjection.GetDistance(
                Overlay.Control.FromLocalToLatLng(0, 0),
                Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0)) * 1000.0;

            double pixelRatio = Overlay.Control.Width / distance;
            // p2 is offset by the diameter in pixels. For example, 1000 px spanning 2000 m gives
            // 0.5 px/m, so a 100 m radius gives width 100 and rad 50.
            var p2 = new GPoint((int)(LocalPosition.X - pixelRatio * m_fenceRadius * 2), (int)LocalPosition.Y);

            int width = (int)Math.Abs(p2.X - LocalPosition.X);
            int rad = width / 2;

            Color m_polyFillColor = Color.Yellow;
            if ((m_fenceType & 0x2) == 0x2) m_polyFillColor = Color.Red;

            if ((m_fenceType & 0x1) == 0x1)
            {
                g.FillEllipse(
                    new SolidBrush(Color.FromArgb(50, m_polyFillColor)),
                    LocalPosition.X - rad,
                    LocalPosition.Y - rad,
                    width,
                    width
                    );
            }

            // Skips the outline when the radius rounds down to zero pixels.
            if (width > 0)
            {
                g.DrawArc(new Pen(m_polyFillColor, (m_editable ? 2 : 1)), LocalPosition.X - rad, LocalPosition.Y - rad, width, width, 0, 360);
            }

            if (m_editable)
            {
                // Gambar scroller radius hanya saat edit
                m_radiusScroller = new GPoint(LocalPosition.X + rad, LocalPosition.Y);
                g.FillEllipse(
                        new SolidBrush(Color.White),
                        (int)(m_radiusScroller.X - 8),
                        (int)(m_radiusScroller.Y - 8),
                        16,
                        16
                        );
                g.DrawEllipse(new Pen(Color.Black, 2), (int)(m_radiusScroller.X - 8), (int)(m_radiusScroller.Y - 8), 16, 16);
            }
        }
    }
}
