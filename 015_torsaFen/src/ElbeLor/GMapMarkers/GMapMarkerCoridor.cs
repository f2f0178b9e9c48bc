/*
 * Draws an outlined polyline through a list of boundary points, plus a loiter pattern for each
 * calibration location. When editable, it lets the user select, drag, delete and insert points by
 * screen position. OnRender rebuilds m_points (the screen position of each bound) and m_midPoints
 * (halfway between neighbours) on every pass, and the pickers hit-test against those lists, so
 * they act on the last rendered layout. The bounds list is the caller's own list object, so edits
 * made here appear there. BoundsPicker sets m_selectedIndex, which MoveSelectedBound then reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerCoridor : GMapMarker
    {
        private readonly int m_wprad = 16;
        /// <summary>
        /// Index into m_bounds chosen by BoundsPicker, or -1 when nothing is selected;
        /// MoveSelectedBound does nothing while it is negative.
        /// </summary>
        public int m_selectedIndex = -1;
        public bool m_editable = false;

        private List<Utilities.PointLatLngAlt> m_bounds = new List<Utilities.PointLatLngAlt>();
        private List<Utilities.Locationwp> m_calibrationLocations = new List<Utilities.Locationwp>();
        /// <summary>
        /// Screen positions from the last render, in the same order as m_bounds, so a hit on entry
        /// i refers to m_bounds[i].
        /// </summary>
        private List<GPoint> m_points = new List<GPoint>();
        /// <summary>
        /// Entry i lies halfway between m_points[i] and m_points[i+1], so there is one fewer
        /// midpoint than points.
        /// </summary>
        private List<GPoint> m_midPoints = new List<GPoint>();

        public GMapMarkerCoridor(List<PointLatLngAlt> bounds, List<Locationwp> calibrationLocations, PointLatLng p, string tag, bool editable) : base(p)
        {
            m_bounds.Clear();
            // Keeps the caller's list reference, so later inserts and removals change that list;
            // the Clear above only empties the field's initial list.
            m_bounds = bounds;

            m_calibrationLocations = calibrationLocations;

            m_editable = editable;
        }

        /// <summary>
        ///     check if the point is near a bounds point and select it (or delete it)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="picker_offset"></param>
        /// <param name="doDeletePt"></param>
        /// <returns></returns>
        public bool BoundsPicker(int x, int y, int picker_offset = 15, bool doDeletePt = false)
        {
            // Read-only markers never select or delete. The selection is reset before testing, so
            // a miss leaves nothing selected.
            if (!m_editable) return false;
            m_selectedIndex = -1;

            var i = 0;
            foreach (var gpoint in m_points)
            {
                // The first point whose x and y distances are both strictly under picker_offset
                // wins; e.g. with 15, a click at (110,108) picks a point at (100,100).
                if (Math.Abs(x - gpoint.X) < picker_offset && Math.Abs(y - gpoint.Y) < picker_offset)
                {
                    // Deletion keeps at least three points: with three or fewer, the hit point is
                    // selected instead of removed.
                    if (doDeletePt && m_bounds.Count > 3)
                    {
                        m_bounds.RemoveAt(i);
                        m_selectedIndex = -1;
                        return true;
                    }
                    m_selectedIndex = i;
                    return true;
                }
                i++;
            }

            return false;
        }

        /// <summary>
        ///     adds a boundspoint inbetween 2 bounds points when a midpoint marker is picked
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="cusorX"></param>
        /// <param name="cursorY"></param>
        /// <param name="picker_offset"></param>
        /// <returns></returns>
        public bool MidpointsPicker(int x, int y, int cusorX, int cursorY, int picker_offset = 15)
        {
            var i = 0;
            foreach (var gpoint in m_midPoints)
            {
                if (Math.Abs(x - gpoint.X) < picker_offset && Math.Abs(y - gpoint.Y) < picker_offset)
                {
                    // The new point is placed at the cursor, not at the midpoint, with altitude 0.
                    // It goes in at index i+1, between bounds i and i+1.
                    var mouseLatLng = Overlay.Control.FromLocalToLatLng(cusorX, cursorY);
                    var p3 = new PointLatLngAlt(mouseLatLng.Lat, mouseLatLng.Lng, 0);
                    m_bounds.Insert(i+1, p3);
                    return true;
                }
                i++;
            }

            return false;
        }



        /// <summary>
        /// Changes only the latitude and longitude of the selected point, in place; altitude is
        /// kept.
        /// </summary>
        public void MoveSelectedBound(PointLatLng pnew)
        {
            if (m_selectedIndex < 0) return;

            m_bounds[m_selectedIndex].Lat = pnew.Lat;
            m_bounds[m_selectedIndex].Lng = pnew.Lng;
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            int halfRad = (int)(m_wprad * 0.5);

            // Both lists are rebuilt each frame, which keeps the pickers in step with panning and
            // zooming.
            m_points.Clear();
            m_midPoints.Clear();

            // maptoparam
            PointF[] arr = new PointF[m_bounds.Count];
            int i = 0;
            foreach (var p in m_bounds)
            {
                var p2 = (PointLatLng)p;
                // Each bound's screen offset from Position is added to LocalPosition, placing it
                // relative to the marker's own drawn location.
                var p3 = new GPoint((int)(LocalPosition.X - (Overlay.Control.FromLatLngToLocal(Position).X - Overlay.Control.FromLatLngToLocal(p2).X)),
                   (int)(LocalPosition.Y - (Overlay.Control.FromLatLngToLocal(Position).Y - Overlay.Control.FromLatLngToLocal(p2).Y)));

                // line
                arr[i++] = new PointF((float)p3.X, (float)p3.Y);
                m_points.Add(p3);

                if (i > 1)
                {
                    // Midpoint of the last two points; e.g. (100,100) and (200,150) give
                    // (150,125).
                    m_midPoints.Add(m_points[i - 2] +
                        new GPoint((int)((m_points[i - 1].X - m_points[i - 2].X) * 0.5),
                        (int)((m_points[i - 1].Y - m_points[i - 2].Y) * 0.5)));
                }
            }

            // reach circles
            m_calibrationLocations.ForEach(l =>
            {
                // Metres across the control width; pixellat2 is pixels per metre, recomputed for
                // each location.
                var rad2 = Overlay.Control.MapProvider.Projection.GetDistance(
                    Overlay.Control.FromLocalToLatLng(0, 0),
                    Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0)) * 1000;

                var pixellat2 = Overlay.Control.Width / rad2;

                var p2 = (PointLatLng)l.toLatLonAlt();
                var p3 = new GPoint((int)(LocalPosition.X - (Overlay.Control.FromLatLngToLocal(Position).X - Overlay.Control.FromLatLngToLocal(p2).X)),
                   (int)(LocalPosition.Y -
                         (Overlay.Control.FromLatLngToLocal(Position).Y - Overlay.Control.FromLatLngToLocal(p2).Y)));

                // The field p3 is the loiter radius in metres; Math.Abs below drops its sign, so
                // ddd / 2 is the radius in pixels. For example, 200 m at 0.25 px/m gives ddd 100
                // and a 50 px circle.
                var loiterRadius = l.p3;
                var pntend = new GPoint((int)(p3.X - pixellat2 * loiterRadius * 2), p3.Y);

                var ddd = (int)Math.Abs(pntend.X - p3.X);

                // p4 is yaw, if p4 is specifyed (i.e. not NaN) then show direction of camera and
                // avoidance box (size defined by p3) infront of camera
                if (!float.IsNaN(l.p4) && l.p3 >= 150)
                    Draw8ShapePattern(g, p3, ddd / 2, l.p4);
                else
                    DrawCirclePattern(g, p3, ddd / 2);
                // Small red dot at the location's centre.
                g.DrawEllipse(new Pen(Color.Red, 2), (float)p3.X - 2, (float)p3.Y - 2, 4, 4);
            });

            // The wide light line is drawn first and the narrower dark line on top, giving an
            // outlined look; DrawLines needs at least two bounds.
            g.DrawLines(new Pen(Color.WhiteSmoke, 3), arr);
            g.DrawLines(new Pen(Color.DarkGray, 2), arr);

            // Handles are drawn only when editable, matching BoundsPicker, which ignores input
            // otherwise.
            if (!m_editable)
            {
                return;
            }

            // draw points
            foreach (var p in m_points)
            {
                g.FillEllipse(new SolidBrush(Color.White), (float)p.X - halfRad, (float)p.Y - halfRad, m_wprad, m_wprad);
                g.DrawEllipse(new Pen(Color.Black, 2), (float)p.X - halfRad, (float)p.Y - halfRad, m_wprad, m_wprad);
            }

            // draw midpoints
            foreach (var p in m_midPoints)
            {
                g.FillEllipse(new SolidBrush(Color.White), (float)p.X - halfRad, (float)p.Y - halfRad, m_wprad, m_wprad);
                g.DrawEllipse(new Pen(Color.Black, 2), (float)p.X - halfRad, (float)p.Y - halfRad, m_wprad, m_wprad);

                // Two short lines form a plus sign, marking midpoints as insert handles.
                g.DrawLine(new Pen(Color.Black, 2),
                    (float)p.X - halfRad + 3, (float)p.Y,
                    (float)p.X + halfRad - 3, (float)p.Y);

                g.DrawLine(new Pen(Color.Black, 2),
                    (float)p.X, (float)p.Y - halfRad + 3,
                    (float)p.X, (float)p.Y + halfRad - 3);
            }
        }

        /// <summary>
        /// Draws a 350° arc so the 10° gap shows the arrow cap. A negative radius moves the arrow
        /// to the start cap, reversing the direction shown.
        /// </summary>
        void DrawCirclePattern(Graphics g, GPoint location, int loiterRadius)
        {
            // Draw the circle
            Pen drawing_pen2 = new Pen(Color.FromArgb(150, 200, 200, 200), 8);
            if (loiterRadius < 0)
            {
                drawing_pen2.StartCap = LineCap.ArrowAnchor;
            }
            else
            {
                drawing_pen2.EndCap = LineCap.ArrowAnchor;
            }
            g.DrawArc(drawing_pen2, (float)location.X - loiterRadius, (float)location.Y - loiterRadius, loiterRadius * 2, loiterRadius * 2, 0, 350);
        }

        /*
         * Draws a "Figure of 8" pattern orientated around the yaw direction (camera yaw), camera triangle and avoidance box for survey cameras
         */
        void Draw8ShapePattern(Graphics g, GPoint location, int loiterRadius, float loiterYaw)
        {
            // define pen and brush
            Pen circlePen = new Pen(Color.FromArgb(150, 200, 200, 200), 8);
            SolidBrush triangleBrush = new SolidBrush(Color.FromArgb(150, 200, 200, 200));
            // Control points reach 1.35 × radius along each diagonal, so each lobe extends past
            // the loiter circle; e.g. radius 100 gives 135 px.
            int triangle_length = (int)(loiterRadius * 1.35f); // determines the height of the triangle, it protrudes outside of the circle by X% for better visibility

            // draw the two overlapping circles
            Point point = new Point((int)location.X, (int)location.Y);
            // Each array is one cubic Bézier that starts and ends at the centre, with controls to
            // the left (r1) or right (r2), making the two lobes of the figure of 8.
            Point[] points_r1 = {
                point, new Point(point.X - triangle_length, point.Y + triangle_length),
                new Point(point.X - triangle_length, point.Y - triangle_length), point
            };
            Point[] points_r2 = {
                point, new Point(point.X + triangle_length, point.Y + triangle_length),
                new Point(point.X + triangle_length, point.Y - triangle_length), point
            };

            float angle = loiterYaw;

            // Yaw is in degrees and converted to radians for each point; the centre point maps to
            // itself.
            for (int i = 0; i < 4; i++)
            {
                points_r1[i] = rotatePoint(points_r1[i], new Point(point.X, point.Y), angle * ((float)Math.PI / 180));
                points_r2[i] = rotatePoint(points_r2[i], new Point(point.X, point.Y), angle * ((float)Math.PI / 180));
            }

            // Draw the polygon
            g.DrawBeziers(circlePen, points_r1);
            g.DrawBeziers(circlePen, points_r2);

            // Camera triangles sit at the left and right loiter edges with the tip 5 px above
            // centre and a 20 px base 10 px below, and are then rotated with the lobes.
            int size = 10; // dist ; half the width
            Point[] cameraPoints = {
                new Point(point.X - loiterRadius, point.Y - 5),
                new Point(point.X - loiterRadius - size, point.Y + size),
                new Point(point.X - loiterRadius + size, point.Y + size)
            };
            Point[] cameraPoints2 = {
                new Point(point.X + loiterRadius, point.Y - 5),
                new Point(point.X + loiterRadius - size, point.Y + size),
                new Point(point.X + loiterRadius + size, point.Y + size)
            };

            for (int i = 0; i < 3; i++)
            {
                cameraPoints[i] = rotatePoint(cameraPoints[i], new Point(point.X, point.Y), angle * (float)(Math.PI / 180));
                cameraPoints2[i] = rotatePoint(cameraPoints2[i], new Point(point.X, point.Y), angle * (float)(Math.PI / 180));
            }

            // Draw the tiny triangle displaying yaw
            g.FillPolygon(triangleBrush, cameraPoints);
            g.FillPolygon(triangleBrush, cameraPoints2);
        }

        /// <summary>
        /// Rotates pt about anchor by an angle in radians. With screen y pointing down, positive
        /// angles turn clockwise: (10,0) relative to the anchor at π/2 becomes (0,10). The result
        /// is truncated to int.
        /// </summary>
        Point rotatePoint(Point pt, Point anchor, float angle)
        {
            double cosTheta = Math.Cos(angle);
            double sinTheta = Math.Sin(angle);
            float x = (float)(anchor.X + (pt.X - anchor.X) * cosTheta - (pt.Y - anchor.Y) * sinTheta);
            float y = (float)(anchor.Y + (pt.X - anchor.X) * sinTheta + (pt.Y - anchor.Y) * cosTheta);
            return new Point((int)x, (int)y);
        }
    }
}
