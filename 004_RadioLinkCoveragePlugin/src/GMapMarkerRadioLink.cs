/*
 * Draws a traced radio link on the map as a polyline, coloring each segment by the link state at
 * its end sample. The marker is anchored at the first sample, and every sample is projected to
 * screen coordinates again on each render.
 */
using GMap.NET;
using GMap.NET.WindowsForms;
using System.Collections.Generic;
using System.Drawing;
using Utilities;
namespace RadioLinkCoveragePlugin
{
    class GMapMarkerRadioLink : GMapMarker
    {
        [System.NonSerializedAttribute()]
        PointF[] m_polygon;
        List<RadioCoverage> m_RadioLink = new List<RadioCoverage>();
        /// <summary>
        /// The list must be non-empty, because the marker's position is taken from its first
        /// sample.
        /// </summary>
        public GMapMarkerRadioLink(List<RadioCoverage> RadioLink)
        : base(new PointLatLngAlt(RadioLink[0].Lat, RadioLink[0].Lng))
        {
            m_RadioLink.Clear();
            this.m_RadioLink = RadioLink;
            
        }
        //draw the line
        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            int n = 0;
            m_polygon = new PointF[m_RadioLink.Count];

            foreach (RadioCoverage  pointLatLng in m_RadioLink)
            {
                PointLatLng p = new PointLatLng(pointLatLng.Lat,pointLatLng.Lng);
                // Screen point is the marker's local position shifted by the sample's offset from
                // the marker. For example, a marker projected to X 100 with the sample at X 130
                // gives X 130.
                GPoint p2 = new GPoint((LocalPosition.X) - (Overlay.Control.FromLatLngToLocal(Position).X - Overlay.Control.FromLatLngToLocal(p).X), (LocalPosition.Y) - (Overlay.Control.FromLatLngToLocal(Position).Y - Overlay.Control.FromLatLngToLocal(p).Y));

                m_polygon[n] = new PointF((float)p2.X, (float)p2.Y);
                if (n > 0)
                {
                    // The segment is blue when its end sample has Signal above 0 and red
                    // otherwise, so each leg shows whether its endpoint is reachable.
                    g.DrawLine(new Pen(pointLatLng.Signal>0?Color.Blue:Color.Red, 5), m_polygon[n - 1], m_polygon[n]);
                }
                n++;
              
            }
        }
    }
}
