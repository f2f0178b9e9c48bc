/*
 * Draws a loiter waypoint: a centre disc with a caption, highlighted when it is the vehicle's next
 * waypoint, and a loiter path sized from a radius in metres. The sign of m_loiterRadius gives the
 * direction of travel. A figure-eight with arrowheads is drawn when a yaw is set and the radius is
 * over 150, and otherwise a circle with an arrow cap. In edit mode the render saves a radius
 * handle, RadiusPicker tests clicks against it, and DragRadius sets the size while keeping the
 * sign. Caption bitmaps live in a static dictionary keyed by text and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerLoiter : GMapMarker
    {
        /// <summary>
        /// Signed radius in metres; positive means clockwise and negative reverses the arrow, while
        /// 0 draws only the centre disc.
        /// </summary>
        public int m_loiterRadius;
        public float m_loiterYaw;
        /// <summary>
        /// Lobe radius of the figure-eight, capped at half the major radius when drawn.
        /// </summary>
        private double m_minorRadius;
        private bool m_isEditable;
        private readonly int m_waypointId;
        private readonly string m_caption = "";
        private SizeF m_TxtSize;
        private GPoint m_radiusScroller;

        /// <summary>
        /// Shared by every loiter; a later marker with the same caption replaces the entry with its
        /// own bitmap.
        /// </summary>
        private static Dictionary<string, Bitmap> m_fontBitmaps = new Dictionary<string, Bitmap>();

        public GMapMarkerLoiter(PointLatLng p, double loiterRadius, int waypointId, string caption, float loiterYaw, bool isEditable = true, double minorRadius = 60)
            : base(p)
        {
            m_loiterRadius = (int)loiterRadius;
            m_minorRadius = minorRadius;
            m_waypointId = waypointId;           // index of this loiter in our plan; is key to CurrentState.NextWaypoint
            m_caption = caption;
            m_loiterYaw = loiterYaw;
            m_isEditable = isEditable;
            // m_TxtSize receives the caption size, which the render uses to centre the bitmap.
            m_fontBitmaps[caption] = MakeCaption(caption, 40, out m_TxtSize);
        }

        public bool RadiusPicker(int x, int y, int picker_offset = 15)
        {
            // The handle point is only refreshed by renders in edit mode, and is (0,0) before the
            // first one.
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

            // Sets the size from the drag and keeps the sign: -80 dragged to 123.7 gives -123. A
            // radius of 0 stays 0, because Math.Sign(0) is 0.
            m_loiterRadius = (int)Math.Floor(dist) * Math.Sign(m_loiterRadius);
        }

        /// <summary>
        /// Measures the scale at the marker's own latitude: it projects a point 1000 east and
        /// divides the screen distance by 1000, so 250 px gives 0.25.
        /// </summary>
        private double PixelsPerMeter()
        {
            PointLatLngAlt near = new PointLatLngAlt(Position.Lat, Position.Lng, 0).newpos(90, 1000);
            GPoint a = Overlay.Control.FromLatLngToLocal(Position);
            GPoint b = Overlay.Control.FromLatLngToLocal(new PointLatLng(near.Lat, near.Lng));
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy) / 1000.0;
        }

        // Two mirrored lobes meeting at the centre.
        private void DrawFigureEight(Graphics g, Pen pen, Brush brush, double pxPerM, double majorM, double minorM, double axisBearingDeg, bool clockwise)
        {
            // Capping minorM at majorM/2 keeps major ≥ minorM, so the Asin argument stays within
            // 1.
            minorM = Math.Min(minorM, majorM / 2);
            double major = majorM - minorM;                      // distance from tangency point to either hub
            // For majorM 300 and minorM 60: major is 240 and asin(0.25) ≈ 0.253, so halfSpan ≈
            // 1.82 rad, about 104.5°. The arc's ends (≈225, ±58) are the tangent points of lines
            // from the centre.
            double halfSpan = 0.5 * Math.PI + Math.Asin(minorM / major);    //just the arc the aircraft flies, so the bank
                                                                            //angle stays constant end to end

            List<PointF> right = new List<PointF>(37);
            for (int i = 0; i <= 36; i++)
            {
                // the arc starts atop and sweeps clockwise to the bottom, for either sense.
                double ang = halfSpan - 2 * halfSpan * i / 36;
                // The middle sample (i = 18, ang 0) is (major+minorM, 0), equal to majorM, so the
                // outer tip of the lobe lies at majorM.
                right.Add(new PointF((float)(major + minorM * Math.Cos(ang)), (float)(minorM * Math.Sin(ang))));
            }
            // The path runs centre, right lobe, centre, then the right lobe mirrored through the
            // centre; DrawPolygon closes it back to the centre.
            List<PointF> local = new List<PointF> { PointF.Empty };      // tangency point
            local.AddRange(right);
            local.Add(PointF.Empty);                              // back through the tangency
            for (int i = right.Count - 1; i >= 0; i--)               // mirrored half, reversed
                local.Add(new PointF(-right[i].X, -right[i].Y));

            // local: +y is the transition direction, +x is to its right.
            double axis = axisBearingDeg * Math.PI / 180;
            double sinB = Math.Sin(axis), cosB = Math.Cos(axis);
            PointF toScreen(double x, double y)
            {
                // Turns local axes by the axis bearing; at 0°, local x points north, and at 90°,
                // it points east.
                double north = x * cosB - y * sinB;
                double east = x * sinB + y * cosB;
                // y up on screen is north
                return new PointF((float)(LocalPosition.X + east * pxPerM),
                                  (float)(LocalPosition.Y - north * pxPerM));
            }

            PointF[] screen = new PointF[local.Count];
            for (int i = 0; i < local.Count; i++) screen[i] = toScreen(local[i].X, local[i].Y);
            g.DrawPolygon(pen, screen);

            // Both arrowheads point along local +y for clockwise and -y otherwise, each placed at
            // a lobe tip ±majorM.
            double travel = clockwise ? 1 : -1;
            foreach (double tip in new double[] {majorM, -majorM})
            {
                PointF at = toScreen(tip, 0);
                PointF ahead = toScreen(tip, travel);
                DrawArrowHead(g, brush, at, ahead.X - at.X, ahead.Y - at.Y, 12);
            }
        }

        private static void DrawArrowHead(Graphics g, Brush brush, PointF at, double dx, double dy, float size = 12)
        {
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length direction cannot be normalised, so no head is drawn.
            if (len < 1e-6) return;
            float nx = (float)(dx / len), ny = (float)(dy / len);
            // With size 12, the tip is 12 px ahead, and the two base corners are 6 px behind and
            // 8.4 px to each side.
            PointF[] head = {
                new PointF(at.X + nx * size, at.Y + ny * size),                         // tip
                new PointF(at.X - nx * size * 0.5f - ny * size * 0.7f, at.Y - ny * size * 0.5f + nx * size * 0.7f),
                new PointF(at.X - nx * size * 0.5f + ny * size * 0.7f, at.Y - ny * size * 0.5f - nx * size * 0.7f)
            };
            g.FillPolygon(brush, head);
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            try
            {
                // when the markers are made they are not added to a overlay, so no point doing this till later
                if (Overlay.Control == null)
                    return;
            }
            catch
            {
                return;
            }

            Brush b = Brushes.Black;
            // mark in dark green the loiter we are currently flying, NextWaypoint
            // is 1-based and includes Home, so it is shifted to match our 0-based list
            if (MainView.MavConnection != null)
            {
                int current = MainView.MavConnection.CurrentState.NextWaypoint - 1;   // the loiter we are going to
                b = (m_waypointId == current) ? Brushes.DarkGreen : Brushes.Black;
                if (m_waypointId == current)
                    g.DrawArc(new Pen(Color.Orange, 2), LocalPosition.X - 15, LocalPosition.Y - 15, 30, 30, 0, 360);
            }

            // radius of circle
            if (m_loiterRadius != 0)
            {
                double pxPerM = PixelsPerMeter();
                // The pixel radius is rounded from |radius| × px/m.
                int rad = (int)Math.Round(Math.Abs(m_loiterRadius) * pxPerM);
                int width = 2 * rad;

                // Yaw + 90 is passed as the axis bearing, and a positive radius selects clockwise.
                if (!float.IsNaN(m_loiterYaw) && Math.Abs(m_loiterRadius) > 150)
                {
                    using (Pen p = new Pen(Color.FromArgb(150, 200, 200, 200), 8) { LineJoin = LineJoin.Round })
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(150, 200, 200, 200)))
                        DrawFigureEight(g, p, sb, pxPerM, Math.Abs(m_loiterRadius), m_minorRadius,
                                        m_loiterYaw + 90, m_loiterRadius > 0);
                }
                else if (rad != 0)
                {
                    using (Pen p = new Pen(Color.FromArgb(150, 200, 200, 200), 8))
                    {   // arrow flips to follow the loiter's sign
                        // The 350° arc leaves a gap for the arrow; the cap goes at the start for
                        // negative radii, so the arrow faces the other way.
                        if (m_loiterRadius < 0) p.StartCap = LineCap.ArrowAnchor;
                        else p.EndCap = LineCap.ArrowAnchor;
                        g.DrawArc(p, LocalPosition.X - rad, LocalPosition.Y - rad, width, width, 0, 350);
                    }
                }

                if (m_isEditable)
                {
                    // handle on the radius drawn while editing
                    m_radiusScroller = new GPoint(LocalPosition.X + rad, LocalPosition.Y);
                    g.FillEllipse(new SolidBrush(Color.White),
                            (int)(m_radiusScroller.X - 8),
                            (int)(m_radiusScroller.Y - 8),
                            16,
                            16
                            );
                    g.DrawEllipse(new Pen(Color.Black, 2), (int)(m_radiusScroller.X - 8), (int)(m_radiusScroller.Y - 8), 16, 16);
                }
            }

            // centre marker
            g.FillEllipse(b, LocalPosition.X - 12, LocalPosition.Y - 12, 24, 24);
            g.DrawArc(new Pen(Color.Orange, 2), LocalPosition.X - 12, LocalPosition.Y - 12, 24, 24, 0, 360);
            // The caption is looked up by its text in the shared cache and centred using
            // m_TxtSize.
            g.DrawImageUnscaled(m_fontBitmaps[m_caption],
                (int)(LocalPosition.X - m_TxtSize.Width * 0.5),
                (int)(LocalPosition.Y - m_TxtSize.Height * 0.5)
                );
        }
    }
}
