/*
 * Draws a survey area as a translucent polygon of geographic bounds, with calibration patterns at
 * given locations, and lets the map UI edit those bounds through screen handles. OnRender first
 * rebuilds the screen-space vertex and edge-midpoint lists from the bound list. BoundsPicker,
 * MidpointsPicker and MoveSelectedBound then work from the lists left by the last render, so a
 * render must come before picking. Vertex handle i and bound i share an index, and midpoint handle
 * i sits on the edge from bound i to the next one; that is how a picked handle maps back to the
 * bound list. The bound list passed in is stored as the same object, so every edit made here also
 * changes the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using PointF = System.Drawing.PointF;
using TextRenderer = System.Windows.Forms.TextRenderer;


namespace torsaFen.ElbeLor.GMapMarkers
{
    /// <summary>
    /// Marker that draws an editable survey polygon and its calibration patterns on the map
    /// </summary>
    [Serializable]
    public class GMapMarkerSurvey : GMapMarker
    {
        /// <summary>
        /// Degrees-to-radians factor (about pi/180), used to turn the figure-8 yaw into the angle
        /// rotatePoint takes.
        /// </summary>
        private const float deg2rad = 0.017453292f;

        /// <summary>
        /// Diameter in pixels of the vertex and midpoint handles; OnRender shifts each handle by
        /// half of it (8) so the circle is centred on its point.
        /// </summary>
        private readonly int m_wprad = 16;
        public bool m_editable;
        /// <summary>
        /// Index into m_bounds of the vertex picked by BoundsPicker, or -1 when none is selected;
        /// MoveSelectedBound does nothing while it is -1.
        /// </summary>
        public int m_selectedIndex = -1;
        private string m_textInfo = "";

        /// <summary>
        /// Screen positions of the bound vertices from the last render, in the same order as
        /// m_bounds.
        /// </summary>
        private System.Collections.Generic.List<GPoint> m_points = new System.Collections.Generic.List<GPoint>();

        /// <summary>
        /// Screen positions of the edge midpoints from the last render; entry i lies on the edge
        /// from vertex i to vertex i+1, and the last one lies on the closing edge back to vertex 0.
        /// </summary>
        private System.Collections.Generic.List<GPoint> m_midPoints = new System.Collections.Generic.List<GPoint>();
        /// <summary>
        /// The same vertices as m_points in float form, as FillPolygon and DrawPolygon take them.
        /// </summary>
        private PointF[] m_polygon;

        private System.Collections.Generic.List<PointLatLngAlt> m_bounds = new System.Collections.Generic.List<PointLatLngAlt>();
        private System.Collections.Generic.List<Locationwp> m_calibrationLocations = new System.Collections.Generic.List<Locationwp>();


        public GMapMarkerSurvey(System.Collections.Generic.List<PointLatLngAlt> bounds, System.Collections.Generic.List<Locationwp> calibrationLocations,
                PointLatLng p,  string textInfo, 
                    bool editable):base(p)
        {
            // Empties the field's initial list, which the next line then replaces with the
            // caller's list.
            this.m_bounds.Clear();
            this.m_bounds = bounds;
            this.m_calibrationLocations = calibrationLocations;
            this.m_textInfo = textInfo;

            
            this.m_editable = editable;
        }


        public bool BoundsPicker(int x, int y, int picker_offset = 15, bool doDeletePt = false)
        {
            // A non-editable survey ignores clicks and leaves the current selection as it is.
            if (!m_editable)
            {
                return false;
            }

            // Every editable pick starts by clearing the selection, so a click that misses all
            // vertices leaves nothing selected.
            m_selectedIndex = -1;
            int i = 0;
            // The hit area is a square of half-width picker_offset around each vertex, tested with
            // a strict comparison, so with the default of 15 a click 14 pixels off on both axes
            // hits and one 15 pixels off misses; when areas overlap, the first vertex in list
            // order wins.
            foreach (var p in this.m_points)
            {
                // mouse on bound point
                if (Math.Abs(x - (int)p.X) < picker_offset && Math.Abs(y - (int)p.Y) < picker_offset)
                {
                    // Deletion only happens while more than three bounds exist, so the polygon
                    // never drops below a triangle; with three or fewer bounds, a delete click
                    // falls through and just selects the vertex.
                    if (doDeletePt && this.m_bounds.Count > 3) // Ensure at least 3 points remain
                    {
                        // Remove the point from bounds
                        m_bounds.RemoveAt(i);
                        // m_points still holds the removed vertex until the next render rebuilds
                        // the lists.
                        m_selectedIndex = -1; // Reset selection after deletion
                        
                        return true;
                    }

                    // i indexes both m_points and m_bounds, because ReGenerateBoundPoints fills
                    // m_points in bound order.
                    m_selectedIndex = i;
                    
                    return true;
                }
                i++;
            }

            return false;
        }

        // Detects if you click and hold one of the midpoints
        public bool MidpointsPicker(int x, int y, int cusorX, int cursorY, int picker_offset = 15)
        {
            // Hitting midpoint handle i inserts a new bound at index i+1, between bound i and
            // bound i+1. For the last handle, which sits on the closing edge, i+1 equals the bound
            // count, so the point is appended and lands between the last bound and the first.
            // Example: with 4 bounds, hitting handle 1 inserts at index 2, and hitting handle 3
            // appends at index 4.
            int i = 0;
            foreach (var p in this.m_midPoints)
            {
                // mouse on bound point
                if (Math.Abs(x - (int)p.X) < picker_offset && Math.Abs(y - (int)p.Y) < picker_offset)
                {
                    // The new bound goes to the cursor position converted to latitude and
                    // longitude, not to the handle's midpoint; x and y only decide which handle
                    // was hit.
                    PointLatLng latLng = Overlay.Control.FromLocalToLatLng(cusorX, cursorY);

                    // Create a new point
                    PointLatLngAlt newPoint = new PointLatLngAlt(latLng.Lat, latLng.Lng, 0); // Set Alt to 0 or desired value

                    // Insert the new point between the two bounds
                    m_bounds.Insert(i + 1, newPoint); // Insert at midpoint index

                    // Returns after the first hit, so one click adds at most one bound; the
                    // handles are not updated until the next render.
                    return true;
                }
                i++;
            }

            return false;
        }

        public void MoveSelectedBound(PointLatLng pnew)
        {
            // With no selection the move is ignored. Otherwise the stored bound object is changed
            // in place, keeping its altitude, and its handle follows on the next render.
            if (m_selectedIndex < 0) return; // Ensure a bound is selected

            // Update the latitude and longitude of the selected bound
            m_bounds[m_selectedIndex].Lat = pnew.Lat;
            m_bounds[m_selectedIndex].Lng = pnew.Lng;
        }

        private void ReGenerateBoundPoints()
        {
            // Both handle lists and the polygon array are rebuilt from scratch on each call, so
            // they always match the current bound count.
            this.m_points.Clear();
            this.m_midPoints.Clear();

            this.m_polygon = new PointF[m_bounds.Count];

            int i = 0;
            foreach (PointLatLngAlt currentGeoPoint in this.m_bounds)
            {
                PointLatLng a = (PointLatLng)currentGeoPoint;

                // the marker position
                PointLatLng ploc = Position;

                // need to convert from point alt to screen pos
                var a1 = Overlay.Control.FromLatLngToLocal(ploc);
                // Each bound is drawn at the marker's own screen position plus the bound's pixel
                // offset from the marker in control coordinates, LocalPosition - (a1 - a2).
                // Example: marker at control (400,300), bound at (450,260) and LocalPosition
                // (400,300) give (450,260).
                var a2 = Overlay.Control.FromLatLngToLocal(a);

                // offset to the point from the marker location
                GPoint tooltip = new GPoint(LocalPosition.X - (a1.X - a2.X), LocalPosition.Y - (a1.Y - a2.Y));

                this.m_polygon[i] = new PointF(tooltip.X, tooltip.Y);

                this.m_points.Add(tooltip);

                // create mid points for additional bounds
                if (i >= 1)
                {
                    // The midpoint is the previous vertex plus half the difference, with each half
                    // truncated toward zero. Example: (10,20) and (31,41) give (10+10, 20+10) =
                    // (20,30).
                    this.m_midPoints.Add(m_points[i-1] +
                            new GPoint((int)((m_points[i].X - m_points[i - 1].X) * 0.5f), (int)((m_points[i].Y - m_points[i - 1].Y) * 0.5f)));
                }

                i++;

            }

            // connect last point with first point
            if (this.m_points.Count > 0)
            {
                // The midpoint of the closing edge between the first and last vertex is added
                // last, so n bounds give n midpoints.
                this.m_midPoints.Add(m_points[0] +
                            new GPoint((int)((m_points[m_points.Count-1].X - m_points[0].X) * 0.5f), (int)((m_points[m_points.Count - 1].Y - m_points[0].Y) * 0.5f)));
            }

        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            // Half the handle diameter, 8 pixels, used to centre each handle circle on its point.
            int length = (int)(m_wprad * 0.5f);
            // re calc points
            ReGenerateBoundPoints();

            // Calibration Locations
            m_calibrationLocations.ForEach(l =>
            {
                // the total size of the control/map
                double width = Overlay.Control.MapProvider.Projection.GetDistance(Overlay.Control.FromLocalToLatLng(0, 0), 
                        Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0)) * 1000.0;

                // how many pixels per meter  
                width = Overlay.Control.Width / width;

                // the marker position
                PointLatLng ploc = Position;

                // need to convert from the calibration location to screen pos
                var a1 = Overlay.Control.FromLatLngToLocal(ploc);
                
                PointLatLng b = (PointLatLng)l.toLatLonAlt(); // always a relative location for wps
                var a2 = Overlay.Control.FromLatLngToLocal(b);

                GPoint tooltip = new GPoint(LocalPosition.X - (a1.X - a2.X), LocalPosition.Y - (a1.Y - a2.Y));

                // The scale computed above is pixels per meter: control width over the distance
                // across the control's top edge, converted from kilometres. p3 is then taken as a
                // radius in meters; stepping left by twice that and halving the absolute gap gives
                // a pixel radius of scale*p3. Example: 1000 px spanning 500 m gives 2 px/m, so p3
                // = 150 gives a 600 px offset and a 300 px radius.
                float roiInRange = l.p3;
                GPoint tooltip2 = new GPoint((long)(tooltip.X - width * roiInRange*2f), tooltip.Y);
                int roiradius = (int)Math.Abs(tooltip2.X - tooltip.X) / 2;

                // A figure-8 is drawn only when p4 holds a yaw (not NaN) and p3 is at least 150;
                // in every other case a circle is drawn.
                if (!float.IsNaN(l.p4) && l.p3 >= 150  )
                {
                    Draw8ShapePattern(g, tooltip, roiradius, l.p4);
                }
                else
                {
                    DrawCirclePattern(g, tooltip, roiradius);
                }

                // A red ring of 4 px diameter marks the exact calibration location on top of the
                // pattern.
                g.DrawEllipse(new Pen(Color.Red, 2), tooltip.X - 2, tooltip.Y - 2, 4, 4);
            });

            // Calibration Polygon
            g.FillPolygon(new SolidBrush(Color.FromArgb(50, Color.LightBlue)), m_polygon);
            // The 3 px white outline is overdrawn by a 2 px dark gray one, leaving a thin white
            // edge on either side; the fill and outlines are drawn whether or not the survey is
            // editable.
            g.DrawPolygon(new Pen(Color.WhiteSmoke, 3), m_polygon);
            // Draw an outline around the selected shape
            g.DrawPolygon(new Pen(Color.DarkGray, 2), m_polygon);


            // Handles and the info text appear only on editable surveys.
            if (!m_editable) return;

            
            // Bounds
            if (this.m_points.Count > 0)
            {
                // Step 1: Calculate the bounding box of points
                long minX, maxX, minY, maxY;
                // The bounding box is seeded from the first vertex and widened by every vertex; it
                // is used only to centre the info text.
                minX = maxX = this.m_points[0].X;
                minY = maxY = this.m_points[0].Y;

                foreach (var point in this.m_points)
                {
                    if (point.X > maxX) maxX = point.X;
                    if (point.X < minX) minX = point.X;

                    if (point.Y > maxY) maxY = point.Y;
                    if (point.Y < minY) minY = point.Y;
                }

                // boundary markers
                foreach (var point in this.m_points)
                {
                    g.FillEllipse(new SolidBrush(Color.White), point.X - length, point.Y - length, m_wprad, m_wprad);
                    g.DrawEllipse(new Pen(Color.Black, 2), point.X - length, point.Y - length, m_wprad, m_wprad);
                }

                // The info text is drawn only when there is some and the main map's zoom is above
                // 14.
                int texSize = 11;

                // Draw the min/max/size text in the center of the bounding box
                if (!string.IsNullOrEmpty(this.m_textInfo) && (MainView._dockMap.MainMap.Zoom > 14))
                {
                    // Calculate the center of the bounding box
                    Font font = new Font(FontFamily.GenericSansSerif, texSize, FontStyle.Regular);

                    Size textSize = TextRenderer.MeasureText(m_textInfo, font);

                    // Top-left corner that centres the measured text box on the bounding box.
                    // Example: minX 100, maxX 300 and 60 px wide text give 100 + 100 - 30 = 170.
                    // The text is then drawn black, shifted one pixel up and left, and white on
                    // top, so it has a dark edge.
                    long centerX = minX + (int)Math.Round((float)(maxX - minX) / 2) - (int)Math.Round(textSize.Width / 2f);
                    long centerY = minY + (int)Math.Round((float)(maxY - minY) / 2) - (int)Math.Round(textSize.Height / 2f);


                    // Draw the text at the center
                    g.DrawString(m_textInfo, font, Brushes.Black, 
                        new PointF((float)centerX - 1, (float)centerY - 1));

                    // Draw the text at the center
                    g.DrawString(m_textInfo, font, Brushes.White,
                        new PointF((float)centerX, (float)centerY));
                }
            }

            // mid markers
            foreach (var point in this.m_midPoints)
            {
                // Midpoint handles are white circles like the vertex handles, plus a black plus
                // sign inset 3 px from the circle edge.
                g.FillEllipse(new SolidBrush(Color.White), point.X - length, point.Y - length, m_wprad, m_wprad);
                g.DrawEllipse(new Pen(Color.Black, 2), point.X - length, point.Y - length, m_wprad, m_wprad);

                g.DrawLine(new Pen(Color.Black, 2), point.X - length + 3, point.Y, point.X + length - 3, point.Y);
                g.DrawLine(new Pen(Color.Black, 2), point.X, point.Y - length + 3, point.X, point.Y + length - 3);
            }
        }

        // Calibration ROI Icon
        private void DrawCirclePattern(Graphics g, GPoint location, int loiterRadius)
        {
            // Semi-transparent gray 8 px pen; a negative radius puts the arrowhead at the arc's
            // start instead of its end.
            Pen myPen = new Pen(Color.FromArgb(150, 200, 200, 200), 8);
            if (loiterRadius < 0)
                myPen.StartCap = LineCap.ArrowAnchor;
            else
                myPen.EndCap = LineCap.ArrowAnchor;

            // The arc sweeps 350 of 360 degrees from the 0-degree point, leaving a 10-degree gap
            // where the arrowhead shows the sweep direction; with screen y pointing down, the
            // sweep runs clockwise.
            g.DrawArc(myPen, (float)(location.X - loiterRadius), (float)(location.Y - loiterRadius), (float)(loiterRadius * 2), (float)(loiterRadius * 2), 0F, 350);
        }

        // 8 Pattern for the Calibration ROI, used when a yaw is set and the radius is at least 150
        private void Draw8ShapePattern(Graphics g, GPoint location, int loiterRadius, float loiterYaw)
        {
            Pen myPen = new Pen(Color.FromArgb(150, 200, 200, 200), 8);
            SolidBrush brushObj = new SolidBrush(Color.FromArgb(150, 200, 200, 200));

            // Each lobe is one cubic Bezier that starts and ends at the centre with both control
            // points at calc on the lobe's side. Such a curve reaches 0.75*calc from the centre
            // halfway along, so the factor 1.35 puts the lobe tip at about 1.01 times the radius.
            // Example: radius 100 gives calc 135 and a tip about 101 px away, on the horizontal
            // axis before rotation.
            int calc = (int)(loiterRadius * 1.35f);

            Point centerPt = new Point((int)(location.X), (int)(location.Y));

            Point p1 = new Point(centerPt.X, centerPt.Y);
            Point p2 = new Point(centerPt.X - calc, centerPt.Y + calc);
            Point p3 = new Point(centerPt.X - calc, centerPt.Y - calc);
            Point p4 = new Point(centerPt.X, centerPt.Y);

            Point[] list1 = { p1, p2, p3, p4 };

            Point p5 = new Point(centerPt.X, centerPt.Y);
            Point p6 = new Point(centerPt.X + calc, centerPt.Y + calc);
            Point p7 = new Point(centerPt.X + calc, centerPt.Y - calc);
            Point p8 = new Point(centerPt.X, centerPt.Y);

            // The right lobe mirrors the left one across the vertical line through the centre.
            Point[] list2 = { p5, p6, p7, p8 };

            float heading = loiterYaw;

            // rotate the 8s points
            for (int a = 0; a < 4; a++)
            {
                // Both lobes turn by the yaw about the centre, and the arrowheads below turn by
                // the same angle so they stay on the lobe tips.
                list1[a] = rotatePoint(list1[a], new Point(centerPt.X, centerPt.Y), heading * deg2rad);
                list2[a] = rotatePoint(list2[a], new Point(centerPt.X, centerPt.Y), heading * deg2rad);
            }

            g.DrawBeziers(myPen, list1);
            g.DrawBeziers(myPen, list2);

            // arrow heads
            int triangleOffset = 10;
            
            // Each arrowhead is a triangle with its apex 5 px above a lobe tip at plus or minus
            // radius and its 20 px base 10 px below the centre line, so before rotation both point
            // up.
            Point[] packman1 = { new Point(centerPt.X - loiterRadius, centerPt.Y - 5), new Point(centerPt.X - loiterRadius - triangleOffset, 
                    centerPt.Y + triangleOffset), new Point(centerPt.X - loiterRadius + triangleOffset, centerPt.Y + triangleOffset) };
            
            Point[] packman2 = { new Point(centerPt.X + loiterRadius, centerPt.Y - 5), new Point(centerPt.X + loiterRadius - triangleOffset, 
                    centerPt.Y + triangleOffset), new Point(centerPt.X + loiterRadius + triangleOffset, centerPt.Y + triangleOffset) };

            // rotate  the arrow heads points
            for (int a = 0; a < 3; a++)
            {
                packman1[a] = rotatePoint(packman1[a], new Point(centerPt.X, centerPt.Y), heading * deg2rad);
                packman2[a] = rotatePoint(packman2[a], new Point(centerPt.X, centerPt.Y), heading * deg2rad);
            }

            g.FillPolygon(brushObj, packman1);
            g.FillPolygon(brushObj, packman2);
        }

        private Point rotatePoint(Point pt, Point anchor, float angle)
        {
            // 2D rotation about the anchor; with screen y pointing down, a positive angle turns
            // points clockwise. Results are truncated to whole pixels.
            float xnew = (float)(anchor.X + (((pt.X - anchor.X) * Math.Cos((double)angle)) - ((pt.Y - anchor.Y) * Math.Sin((double)angle))));
            float ynew = (float)(anchor.Y + (((pt.X - anchor.X) * Math.Sin((double)angle)) + ((pt.Y - anchor.Y) * Math.Cos((double)angle))));

            return new Point((int)xnew, (int)ynew);
        }
    }
}
