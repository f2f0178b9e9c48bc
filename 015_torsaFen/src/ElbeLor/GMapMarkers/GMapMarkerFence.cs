/*
 * Draws a polygon fence on a map overlay and lets mouse handlers select, move, delete or insert
 * its corners while it is editable. The corner list is the caller's own list, held by reference,
 * so every edit made here changes that list directly. Each render rebuilds the screen corners, the
 * edge midpoints and the polygon array from the list. The pickers test against those cached screen
 * points, so they work from where the fence was last drawn. BoundsPicker sets the selection that
 * MoveSelectedBound then writes to, and MidpointsPicker adds a corner; each change appears on the
 * next redraw.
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
    public class GMapMarkerFence : GMapMarker
    {
        /// <summary>
        /// Diameter in pixels of the corner and midpoint handles; rendering uses half of it (8) to
        /// centre each circle on its point.
        /// </summary>
        private readonly int m_wprad = 16;//pixel
        private readonly int m_fenceType;
        public bool m_editable;
        /// <summary>
        /// Index into m_bounds of the corner being dragged, or -1 when none is selected.
        /// </summary>
        public int m_selectedIndex = -1;
        private PointF[] m_polygon;

        /// <summary>
        /// Screen points of the corners from the last render, in the same order as m_bounds.
        /// </summary>
        private List<GPoint> m_points = new List<GPoint>();
        /// <summary>
        /// Midpoint k lies between corner k and corner k+1; the last entry closes the ring between
        /// the last corner and the first.
        /// </summary>
        private List<GPoint> m_midPoints = new List<GPoint>();
        private List<PointLatLngAlt> m_bounds = new List<PointLatLngAlt>();

        /// <summary>
        /// The base position is the first corner, so an empty list throws here.
        /// </summary>
        public GMapMarkerFence(List<PointLatLngAlt> bounds, string tag, int gf_type, bool editable)
            : base(bounds[0])
        {
            m_bounds.Clear();
            m_bounds = bounds;
            m_fenceType = gf_type;
            m_editable = editable;
        }

        /// <summary>
        /// Needs at least one corner, because the closing midpoint reads m_points[0].
        /// </summary>
        private void ReGenerateBoundPoints()
        {
            m_points.Clear();
            m_midPoints.Clear();
            m_polygon = new PointF[m_bounds.Count];

            int i = 0;


            foreach (PointLatLngAlt bound in m_bounds)
            {
                var latlng = (PointLatLng)bound;
                // Each corner is placed at its pixel offset from Position (the first corner),
                // measured from LocalPosition. For example, Position at (100,100), a corner at
                // (130,90) and LocalPosition at (20,20) give a screen point of (50,10).
                var pnt = new GPoint(this.LocalPosition.X - (Overlay.Control.FromLatLngToLocal(Position).X - Overlay.Control.FromLatLngToLocal(latlng).X),
                    this.LocalPosition.Y - (Overlay.Control.FromLatLngToLocal(Position).Y - Overlay.Control.FromLatLngToLocal(latlng).Y));

                m_polygon[i++] = new PointF((float)pnt.X, (float)pnt.Y);
                m_points.Add(pnt);


                // From the second corner on, adds the midpoint of the edge just finished; (0,0) to
                // (10,5) gives (5,2), because 2.5 is cut to 2.
                if (i > 1)
                {
                    m_midPoints.Add(m_points[i - 2] + new GPoint((int)((m_points[i - 1].X - m_points[i - 2].X) * 0.5), (int)((m_points[i - 1].Y - m_points[i - 2].Y) * 0.5)));
                }
            }

            // The closing midpoint, between the last corner and the first; with a single corner it
            // is that corner itself.
            m_midPoints.Add(m_points[0] + new GPoint((int)((m_points[m_points.Count - 1].X - m_points[0].X) * 0.5), (int)((m_points[m_points.Count - 1].Y - m_points[0].Y) * 0.5)));
        }

        /// <summary>
        /// Returns true only when a corner was deleted; a plain selection returns false, with
        /// m_selectedIndex set.
        /// </summary>
        public bool BoundsPicker(int x, int y, int picker_offset = 15, bool doDeletePt = false)
        {
            if (!m_editable)
            {
                return false;
            }
            m_selectedIndex = -1;
            int i = 0;
            foreach (var boundPt in m_points)
            {
                // The hit area is a square of side 2 × picker_offset around the corner, with
                // strict bounds on each axis.
                if (Math.Abs(x - boundPt.X) < picker_offset && Math.Abs(y - boundPt.Y) < picker_offset)
                {
                    // A delete is done only while more than 3 corners remain, so the polygon keeps
                    // at least three; otherwise the hit falls through to a selection.
                    if (doDeletePt && m_bounds.Count > 3)
                    {
                        // Index i matches m_bounds only as the list stood at the last render.
                        m_bounds.RemoveAt(i);
                        m_selectedIndex = -1;
                        return true;
                    }
                    else
                    {
                        m_selectedIndex = i;
                        return false;
                    }
                }
                i++;
            }
            return false;
        }

        // inserting new point in middle of bounds
        public bool MidpointsPicker(int x, int y, int cusorX, int cursorY, int picker_offset = 15)
        {
            if (!m_editable)
            {
                return false;
            }
            int i = 0;
            foreach (var midpoint in m_midPoints)
            {
                if (Math.Abs(x - midpoint.X) < picker_offset && Math.Abs(y - midpoint.Y) < picker_offset)
                {
                    var pnew = Overlay.Control.FromLocalToLatLng(cusorX, cursorY);
                    var newgp = new PointLatLngAlt(pnew.Lat, pnew.Lng);
                    // The midpoint at index i follows corner i, so the new corner goes in at i+1;
                    // the closing midpoint appends at the end, which lies between the last corner
                    // and the first. The new corner sits at the cursor, not at the midpoint.
                    m_bounds.Insert(i + 1, newgp);
                    return true;
                }
                i++;
            }
            return false;
        }

        public void MoveSelectedBound(PointLatLng pnew)
        {
            if (m_selectedIndex < 0)
            {
                return;
            }
            // Changes the stored point object itself, so the caller's list sees the new position.
            m_bounds[m_selectedIndex].Lat = pnew.Lat;
            m_bounds[m_selectedIndex].Lng = pnew.Lng;
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            var rad = (int)(m_wprad * 0.5);
            // Rebuilt on every frame so that the handles and the pickers follow pans and zooms.
            ReGenerateBoundPoints();

            Color m_polyFillColor = Color.Yellow;
            // Bit 0x2 of the fence type turns the colour from yellow to red; bit 0x1 turns on a
            // fill at alpha 50 of 255.
            if ((m_fenceType & 0x2) == 0x2) m_polyFillColor = Color.Red;

            if ((m_fenceType & 0x1) == 0x1) {
                g.FillPolygon(new SolidBrush(Color.FromArgb(50, m_polyFillColor)), m_polygon);
            }

            // Garis batas poligon
            g.DrawPolygon(new Pen(m_polyFillColor, (m_editable ? 2 : 1)), m_polygon);

				if (m_editable)
            {
                // Gambar titik-titik simpul biasa
                foreach (GPoint pt in m_points)
                {
                    g.FillEllipse(
                        new SolidBrush(Color.White),
                        (int)(pt.X - rad),
                        (int)(pt.Y - rad),
                        m_wprad,
                        m_wprad
                        );
                    g.DrawEllipse(new Pen(Color.Black, 2), (int)(pt.X - rad), (int)(pt.Y - rad), m_wprad, m_wprad);
                }

                // Titik tengah untuk memposisikan titik yg baru
                foreach (GPoint pt in m_midPoints)
                {
                    g.FillEllipse(
                        new SolidBrush(Color.White),
                        (int)(pt.X - rad),
                        (int)(pt.Y - rad),
                        m_wprad,
                        m_wprad
                        );
                    g.DrawEllipse(new Pen(Color.Black, 2), (int)(pt.X - rad), (int)(pt.Y - rad), m_wprad, m_wprad);

                    // simbol '+' di lingkaran
                    g.DrawLine(new Pen(Color.Black, 2), (int)(pt.X - rad + 3), (int)(pt.Y), (int)(pt.X + rad - 3), (int)(pt.Y));
                    // Each arm of the plus reaches rad-3 = 5 px from the centre, inside the 8 px
                    // handle.
                    g.DrawLine(new Pen(Color.Black, 2), (int)(pt.X), (int)(pt.Y - rad + 3), (int)(pt.X), (int)(pt.Y + rad - 3));
                }
            }
        }
    }
}
