/*
 * Draws the ground station bitmap next to the marker's position. The graphics transform is saved
 * before the draw and restored after it.
 */
using System.Drawing;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    public class GMapMarkerGCS : GMapMarker
    {
        private readonly Bitmap m_icon = Resources.gcs_position; // the GCS icon
        public GMapMarkerGCS(PointLatLng p)
            : base(p)
        {
            Size = m_icon.Size;
        } 

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            var prt = g.Transform;
            g.TranslateTransform(LocalPosition.X, (float)LocalPosition.Y);           
            // Offsets (-2, -Height+2) put the image above and right of the point, so its
            // lower-left corner sits on the position.
            g.DrawImageUnscaled(m_icon, -2, -m_icon.Height + 2);

            // Restoring the transform keeps later drawing on this Graphics from being shifted.
            g.Transform = prt;           
        }
    }
}
