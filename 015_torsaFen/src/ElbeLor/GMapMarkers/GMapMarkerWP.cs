using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.ElbeLor.GMapMarkers
{
    /// <summary>
    /// Class that holds an image as overlay, represting a waypoint on the map
    /// </summary>
    class GMapMarkerWP : GMapMarker
    {
        // wp no
        readonly int m_waypointId = -1;         // unique waypoint identifier. Used for distinguishing waypoints, especially within external applications.
        /// <summary>
        /// Also used as the key into m_fontBitmaps, so a caption rendered in the constructor is
        /// always found.
        /// </summary>
        readonly string m_caption = "";
        public string Caption { get { return m_caption; } }
        readonly int m_wprad = 24;
        readonly Color m_wpcolor = Color.LimeGreen;
        readonly bool m_isActive = false;
        // draws the return line from the vehicle to this (home) marker
        readonly bool m_drawRcLine = false;

        // this stores the pre-rendered font bitmap for the caption
        Dictionary<string, Bitmap> m_fontBitmaps = new Dictionary<string, Bitmap>();

        SizeF m_TxtSize;
        GPoint increaseBtn;
        GPoint decreaseBtn;
        public bool drawButtons = false; 
        public int buttonPressed = -1;

        public GMapMarkerWP(PointLatLng p, int waypointId, string caption, Color? color = null, bool isActive = false, bool drawRcLine = false) : base(p)
        {
            m_waypointId = waypointId;
            this.m_caption = caption;
            this.m_wpcolor = color ?? Color.LimeGreen;
            this.m_isActive = isActive;
            this.m_drawRcLine = drawRcLine;
            // pre render the string to a bitmap and store in dictionary
            m_fontBitmaps[caption] = MakeCaption(caption, m_wprad, out m_TxtSize);
        }

        /// <summary>
        /// The hit box lies right of and below each button point, spanning 0 to twice
        /// picker_offset; e.g. with offset 7, x from 1 to 13 pixels past the button.
        /// </summary>
        public bool ButtonPicker(int x, int y, int picker_offset = 7)
        {
            // increase button
            if (Math.Abs(picker_offset - (x - this.increaseBtn.X)) < picker_offset && Math.Abs(picker_offset - (y - this.increaseBtn.Y)) < picker_offset)
            {
                // 0 means increase, 1 decrease, -1 none; the increase button wins when both
                // overlap.
                buttonPressed = 0;
                return true;
            }
            // decrease button
            else if (Math.Abs(picker_offset - (x - this.decreaseBtn.X)) < picker_offset && Math.Abs(picker_offset - (y - this.decreaseBtn.Y)) < picker_offset)
            {
                buttonPressed = 1;
                return true;
            }

            this.buttonPressed = -1;

            return false;
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);

            // A zero radius or a marker not yet attached to a control draws nothing beyond the
            // base marker.
            if (m_wprad == 0 || Overlay.Control == null) return;

            // render mission waypoint
            int seperation = m_wprad / 2;
            // NextWaypoint is treated as one-based and the ids here as zero-based, hence the minus
            // one; without a connection waypoint 0 is highlighted.
            int _nextwp = (MainView.MavConnection == null) ? 0 : MainView.MavConnection.CurrentState.NextWaypoint-1;
            var wpbrush = (m_waypointId == _nextwp) ? Brushes.DarkGreen : Brushes.Black;

            // The home marker, captioned "H", is highlighted when flagged active, whatever the
            // next waypoint is.
            if (m_caption.Equals("H") && this.m_isActive) {
                wpbrush = Brushes.DarkGreen;
            }

            if (m_waypointId == _nextwp || (m_caption.Equals("H") && this.m_isActive))
            {   
                // draw an indicator here for the current WP
                g.DrawArc(new Pen(Color.Orange, 2), LocalPosition.X - 15, LocalPosition.Y - 15, 30, 30, 0, 360);
            }
            
            if (m_drawRcLine && MainView.MavConnection != null)
            {
                // The vehicle is placed by its screen distance from this marker, as the fence vertices are.
                GPoint home = Overlay.Control.FromLatLngToLocal(Position);
                GPoint uav = Overlay.Control.FromLatLngToLocal(MainView.MavConnection.CurrentState.VehiclePosition);
                using (Pen rcPen = new Pen(Color.Orange, 2) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawLine(rcPen, LocalPosition.X, LocalPosition.Y, LocalPosition.X + (uav.X - home.X), LocalPosition.Y + (uav.Y - home.Y));
            }

            g.FillEllipse(wpbrush, LocalPosition.X - seperation, LocalPosition.Y - seperation, m_wprad, m_wprad);
            g.DrawArc(new Pen(m_wpcolor, 2), LocalPosition.X - seperation, LocalPosition.Y - seperation, m_wprad, m_wprad, 0, 360);
            
            g.DrawImageUnscaled(m_fontBitmaps[m_caption], (int)(LocalPosition.X - (m_TxtSize.Width * 0.5)), (int)(LocalPosition.Y - (m_TxtSize.Height * 0.5)));
        }
    }
}
