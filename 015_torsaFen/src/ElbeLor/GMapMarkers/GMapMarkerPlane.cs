/*
 * Draws a vehicle: its icon turned to the heading relative to the map bearing, a green ring when
 * active, an orange GPS error circle, and an optional label. A grayed mode swaps in a desaturated
 * icon and colours and adds a disc sized from the accuracy. The metres-to-pixels ratio is measured
 * across the control's top edge. Built-in hit testing is off, and PickMarker is used to find the
 * vehicle under a click instead. Inactive vehicles always show their name as a tooltip.
 */
using System;
using System.Drawing;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerPlane : GMapMarker
    {
        private readonly bool m_isActive = true;
        private readonly Bitmap m_icon = (Resources.planetracker); // the uav icon = planetracker
        private readonly string m_planeName = "";

        private readonly float m_takeoffMinDistance = 0f;
        private readonly bool m_drawSafetyRadius = true;
        private readonly float m_heading;

        // GPS_RAW_INT eph, raw GPS error radius in metres, where present
        private readonly float m_pos_hor_accuracy = float.NaN;

        // label under the marker
        private readonly string m_label = "";
        private readonly bool m_grayed = false;
        /// <summary>
        /// Shared by every instance; it is built once, from the icon of the first marker rendered
        /// grayed.
        /// </summary>
        private static Bitmap s_grayedIcon;
        public GMapMarkerPlane(PointLatLng p, float heading, float takeoff_min_distance = 0.0f, bool isActive = true, string planeName ="", float pos_hor_accuracy = float.NaN, bool grayed = false, string label="")
            : base(p)
        {
            m_grayed = grayed;
            m_label = label;
            m_heading = heading;
            IsHitTestVisible = false;
            m_takeoffMinDistance = takeoff_min_distance;
            // True only for a positive takeoff distance.
            m_drawSafetyRadius = takeoff_min_distance > 0;
            m_isActive = isActive;
            m_planeName = planeName;
            m_pos_hor_accuracy = pos_hor_accuracy;
            ToolTipText = planeName;
            ToolTipMode = isActive ? MarkerTooltipMode.Never : MarkerTooltipMode.Always;
            Size = m_icon.Size;
        }

        /// <summary>
        /// plane_name receives this marker's name even on a miss. The hit area is a square of
        /// half-width picker_offset, default 60 px.
        /// </summary>
        public bool PickMarker(int x, int y, ref string plane_name, int picker_offset = 60)
        {
            plane_name = this.m_planeName;
            if (Math.Abs(x - this.LocalPosition.X) < picker_offset)
            {
                if (Math.Abs(y - this.LocalPosition.Y) < picker_offset)
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnRender(Graphics g)
        {
            var mapProjection = Overlay.Control.MapProvider.Projection;
            // Kilometres from the projection, ×1000 gives metres across the control; pixelRatio is
            // then pixels per metre.
            var distance = mapProjection.GetDistance(
                Overlay.Control.FromLocalToLatLng(0, 0),
                Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0)) * 1000.0;

            double pixelRatio = Overlay.Control.Width / distance;

            var p2 = new GPoint((int)(LocalPosition.X - pixelRatio * m_takeoffMinDistance * 2), (int)LocalPosition.Y);
            int width = (int)Math.Abs(p2.X - LocalPosition.X); ;
            int rad = width / 2;

            if (m_grayed) MarkerDrawing.GrayedDisc(g, LocalPosition.X, LocalPosition.Y, pixelRatio * Math.Abs(m_pos_hor_accuracy));

            System.Drawing.Drawing2D.Matrix prt = g.Transform;
            g.TranslateTransform(LocalPosition.X, (float)LocalPosition.Y);
            // Cancels the map bearing, then applies the heading, unless the heading is NaN.
            g.RotateTransform(-Overlay.Control.Bearing);
            try
            {
                if (!float.IsNaN(m_heading))
                    g.RotateTransform(m_heading);
            }
            catch { /*May happen on startup, or vehicle not connected - don't rotate */ }

                Bitmap icon = m_grayed ? (s_grayedIcon ?? (s_grayedIcon = MarkerDrawing.Grayed(m_icon))) : m_icon;
                Color drawColor = m_grayed ? MarkerDrawing.GrayedColor : Color.Green;
                // radius of circle
                if (m_isActive)
                {
                    // A 90 px ring centred on the vehicle.
                    g.DrawEllipse(new Pen(new SolidBrush(drawColor), 2), -45, -45, 90, 90);
                    g.DrawImage(icon, icon.Width / -2, icon.Height / -2, icon.Width, icon.Height);
                }
                else
                {
                    g.DrawImage(icon, icon.Width / -2, icon.Height / -2, icon.Width, icon.Height);
                }

            g.Transform = prt;

            // EPH circle from the aircraft's GPS_RAW_INT
            if (!float.IsNaN(m_pos_hor_accuracy))
            {
                float eph = Math.Abs(m_pos_hor_accuracy);
                // Drawn only when the error exceeds 5 m. For example, 20 m at 0.5 px/m gives width
                // 20 and a 10 px radius.
                if (eph > 5) //5m accuracy or less is irrelevant
                {
                    // frame around the position
                    p2 = new GPoint((int)(LocalPosition.X - pixelRatio * eph * 2), (int)LocalPosition.Y);
                    width = (int)Math.Abs(p2.X - LocalPosition.X);
                    rad = width / 2;
                    g.DrawArc(new Pen(m_grayed ? MarkerDrawing.GrayedColor : Color.Orange, 3), LocalPosition.X - rad, LocalPosition.Y - rad, width, width, 0, 359);
                }
            }

            // Placed 58 px below the vehicle's centre.
            if (!string.IsNullOrEmpty(m_label))
                MarkerDrawing.Label(g, m_label, LocalPosition.X, LocalPosition.Y + 58, Color.White);
            }
    }
}
