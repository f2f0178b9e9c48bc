/*
 * Draws a rally point as a 24 px black disc with a light gray ring and a caption centred on it.
 * The caption bitmap is made once, in the constructor, and reused on every render.
 */
using System.Collections.Generic;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    public class GMapMarkerRallyPoint : GMapMarker
    {
        private readonly string m_wpno = "";
        private readonly string m_caption = "";
        /// <summary>
        /// Disc diameter in pixels; it is also the size passed when the caption is made.
        /// </summary>
        private readonly int m_wprad = 24;
        private readonly Color m_wpcolor = Color.LightGray;
        private SizeF m_TxtSize;

        /// <summary>
        /// Per-instance cache holding only this marker's caption, keyed by its text.
        /// </summary>
        private Dictionary<string, Bitmap> m_fontBitmaps = new Dictionary<string, Bitmap>();

        public GMapMarkerRallyPoint(PointLatLng p, string wpno, string caption)
            : base(p)
        {
            m_wpno = wpno;
            m_caption = caption;
            m_fontBitmaps[caption] = MakeCaption(caption, m_wprad, out m_TxtSize);
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            // Half the diameter (12), so the disc and ring are centred on LocalPosition.
            int rad = (int)(m_wprad * 0.5);

            // radius
            g.FillEllipse(
                Brushes.Black,
                LocalPosition.X - rad,
                LocalPosition.Y - rad,
                m_wprad,
                m_wprad
                );
            g.DrawArc(new Pen(m_wpcolor, 2), LocalPosition.X - rad, LocalPosition.Y - rad, m_wprad, m_wprad, 0, 360);

            // m_TxtSize from the constructor centres the caption on the disc.
            g.DrawImageUnscaled(m_fontBitmaps[m_caption], 
                (int)(LocalPosition.X - m_TxtSize.Width * 0.5), 
                (int)(LocalPosition.Y - m_TxtSize.Height * 0.5));
        }
    }
}
