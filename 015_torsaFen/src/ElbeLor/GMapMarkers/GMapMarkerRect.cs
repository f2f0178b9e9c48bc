/*
 * Draws a circle outline with a public, settable Pen, such as a highlight near another marker,
 * whose reference is kept in InnerMarker. The Color property writes to that Pen and remembers the
 * first colour ever assigned, and ResetColor returns to it.
 */
using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerRect : GMapMarker
    {
        Color? initcolor = null;

        public GMapMarker InnerMarker;

        public Color Color
        {
            get { return Pen.Color; }
            set
            {
                // Only the first assignment is recorded. If ResetColor runs before any colour is
                // set, it records white as the initial colour.
                if (initcolor.HasValue == false)
                {
                    initcolor = value;
                }
                Pen.Color = value;
            }
        }

        public void ResetColor()
        {
            if (initcolor.HasValue)
            {
                Color = initcolor.Value;
            }
            else
            {
                Color = Color.White;
            }
        }

        public Pen Pen = new Pen(Brushes.White, 2);
        /// <summary>
        /// Diameter in pixels of the drawn circle; 0 turns the drawing off.
        /// </summary>
        public int wprad = 24;

        public bool IsSelected = false;

        public GMapMarkerRect(PointLatLng p)
            : base(p)
        {
            Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            if (wprad == 0 || Overlay.Control == null)
                return;

            // Size and Offset are reset on every render, to a 28 px area centred on the position.
            Size = new Size(28, 28);
            Offset = new Point(-Size.Width / 2, -Size.Height / 2);

            // The circle's bounding box starts at LocalPosition, which the -14,-14 Offset moves up
            // and left of the position.
            g.DrawArc(Pen, LocalPosition.X, LocalPosition.Y, wprad, wprad, 0, 360);
        }
    }
}
