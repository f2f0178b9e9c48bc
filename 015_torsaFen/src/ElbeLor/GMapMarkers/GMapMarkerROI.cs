using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;


namespace torsaFen.ElbeLor.GMapMarkers
{
    /// <summary>
    /// Class that holds an image as overlay, represting a ROI on the map
    /// </summary>
    public class GMapMarkerROI : GMapMarker
    {
        /// <summary>
        /// Stored but not read by any shown member; only the caption is drawn.
        /// </summary>
        private readonly string m_wpno = "";     // the mission order number
        private readonly string m_caption = "";
        public string Caption { get { return m_caption; } }
        private readonly int m_wprad = 24;
        
        private readonly Color m_wpcolor = Color.LightGray;

        /// <summary>
        /// Set by MakeCaption in the constructor and used to centre the caption bitmap on the
        /// marker.
        /// </summary>
        private SizeF m_TxtSize;

        // this stores the pre-rendered font bitmap for the caption
        Dictionary<string, Bitmap> m_fontBitmaps = new Dictionary<string, Bitmap>();


        /// <summary>
        /// The caption bitmap is rendered once here, so a caption that changes later would not be
        /// redrawn.
        /// </summary>
        public GMapMarkerROI(PointLatLng p, string wpno, string caption) : base(p)
        {
            m_wpno = wpno;
            m_caption = caption;

            // pre render the string to a bitmap and store in dictionary
            m_fontBitmaps[caption] = MakeCaption(caption, m_wprad, out m_TxtSize);
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            // A zero radius or a marker not yet attached to a map control draws nothing beyond the
            // base marker.
            if (m_wprad == 0 || Overlay.Control == null) return;

            // render ROI point
            int length = m_wprad / 2;
            
            ushort cross_offset = 7;
            // draw ROI as circle with cross
            g.FillEllipse(Brushes.Black, LocalPosition.X - length, LocalPosition.Y - length, m_wprad, m_wprad);
            g.DrawArc(new Pen(m_wpcolor, 2), LocalPosition.X - length, LocalPosition.Y - length, m_wprad, m_wprad, 0, 360);

            // Moves the corner ticks 3 pixels outside the circle; with radius 24 they start 15
            // pixels from the centre and run 7 pixels inward.
            length = length + 3;

            g.DrawLine(new Pen(m_wpcolor, 2), LocalPosition.X - length, LocalPosition.Y - length, LocalPosition.X - length + cross_offset, LocalPosition.Y - length + cross_offset);
            g.DrawLine(new Pen(m_wpcolor, 2), LocalPosition.X + length, LocalPosition.Y - length, LocalPosition.X + length - cross_offset, LocalPosition.Y - length + cross_offset);

            g.DrawLine(new Pen(m_wpcolor, 2), LocalPosition.X - length, LocalPosition.Y + length, LocalPosition.X - length + cross_offset, LocalPosition.Y + length - cross_offset);
            g.DrawLine(new Pen(m_wpcolor, 2), LocalPosition.X + length, LocalPosition.Y + length, LocalPosition.X + length - cross_offset, LocalPosition.Y + length - cross_offset);

            // Lookup by the constructor caption always hits, since that is the key stored there.
            g.DrawImageUnscaled(m_fontBitmaps[m_caption], (int)(LocalPosition.X - (m_TxtSize.Width*0.5)), (int)(LocalPosition.Y - (m_TxtSize.Height * 0.5)));
        }

    }
}
