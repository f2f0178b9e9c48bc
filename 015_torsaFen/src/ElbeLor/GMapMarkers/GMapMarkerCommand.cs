/*
 * Draws a small gray-ringed circle with a pre-rendered caption beside a map position. The circle
 * is filled green when the connected vehicle's next waypoint, as text, equals the caption. It is
 * black otherwise, including when there is no connection.
 */
using System.Collections.Generic;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    internal class GMapMarkerCommand : GMapMarker
    {
        public string Caption => m_caption;
        private readonly string m_wpno = "";
        private readonly string m_caption = "";

        private readonly int m_wprad = 24;
        private readonly int m_shift = 1;
        private readonly Color m_wpcolor = Color.Gray;

        /// <summary>
        /// Caption bitmaps keyed by caption text; the constructor stores the single entry that
        /// OnRender looks up, and m_TxtSize keeps that text's size for centring.
        /// </summary>
        private Dictionary<string, Bitmap> m_fontBitmaps = new Dictionary<string, Bitmap>();
        private SizeF m_TxtSize;

        public GMapMarkerCommand(PointLatLng p, string wpno, string caption, int shift) : base(p)
        {
            m_wpno = wpno;
            m_caption = caption;
            m_shift = shift;

            m_fontBitmaps[caption] = MakeCaption(caption, m_wprad, out m_TxtSize);
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            if (m_wprad == 0 || Overlay.Control == null)
                return;

            int halfRad = m_wprad / 2;
            // Horizontal shift counted in whole circle widths; e.g. shift 2 moves both circle and
            // caption 48 px right of the position.
            int shiftPx = m_shift * m_wprad;

            Brush fillBrush = Brushes.Black;

            if (MainView.MavConnection != null)
            {
                if (MainView.MavConnection.CurrentState.NextWaypoint.ToString() == m_caption)
                {
                    fillBrush = Brushes.Green;
                }
                else
                {
                    fillBrush = Brushes.Black;
                }
            }

            g.FillEllipse(fillBrush, LocalPosition.X - halfRad + shiftPx, LocalPosition.Y - halfRad, m_wprad, m_wprad);
            g.DrawArc(new Pen(m_wpcolor, 2), LocalPosition.X - halfRad + shiftPx, LocalPosition.Y - halfRad, m_wprad, m_wprad, 0, 360);
            // Subtracting half the text size centres the caption on the shifted circle.
            g.DrawImageUnscaled(m_fontBitmaps[m_caption], (int)(LocalPosition.X - m_TxtSize.Width * 0.5) + shiftPx, (int)(LocalPosition.Y - m_TxtSize.Height * 0.5));
        }
    }
}
