/*
 * Renders an aircraft arrow icon turned by its heading and against the map's bearing, with an
 * optional ring, horizontal-accuracy circle and text label, and lets callers test whether a screen
 * point lies near it. Both constructors copy their arguments into read-only fields; the shorter
 * one leaves accuracy NaN, gray off and label empty. OnRender first draws the gray disc in the
 * plain screen frame. It then draws the rotated icon inside a saved transform and restores that
 * transform before the accuracy ring and label, so those two are never rotated.
 */
using GMap.NET;
using GMap.NET.WindowsForms;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Utilities;
using torsaFen.Properties;


namespace torsaFen.ElbeLor.GMapMarkers
{
    [Serializable]
    public class GMapMarkerArrow : GMapMarker
    {
        readonly Bitmap m_icon = Resources.planetrackerArrow;

        readonly float m_heading;
        readonly float m_takeoffMinDistance;
        readonly bool m_isActive = true;
        readonly string m_planeName = "";
        readonly bool m_drawSafetyRadius = true;
        readonly float m_pos_hor_accuracy = float.NaN;

        // Flugzeugname wird unter dem Marker angezeigt.
        // Steht hier bewusst auf White:
        // - im Dark-Theme gut sichtbar
        // - im Light-Theme laut aktuellem Feedback akzeptabel
        readonly string m_label = "";

        // "Grauer Marker": Icon, Ring und Ungenauigkeitsscheibe werden grau gezeichnet.
        readonly bool m_grayed;
        /// <summary>
        /// Built on the first grayed render and reused by every instance after that; it is derived
        /// from m_icon, which is the same resource for all arrows.
        /// </summary>
        static Bitmap s_grayedIcon;

        /// <summary>
        /// Legacy-Konstruktor ohne pos_hor_accuracy (bleibt NaN).
        /// </summary>
        public GMapMarkerArrow(
            PointLatLng p,
            float heading,
            float takeoff_min_distance = 0,
            bool isActive = true,
            string planeName = "") : base(p)
        {
            m_heading = heading;

            IsHitTestVisible = false;
            ToolTipMode = MarkerTooltipMode.OnMouseOver;

            m_takeoffMinDistance = takeoff_min_distance;
            // Any distance above zero turns the safety-radius flag on.
            m_drawSafetyRadius = takeoff_min_distance > 0;

            m_isActive = isActive;
            m_planeName = planeName;
            ToolTipText = planeName;

            // Inactive markers never show a tooltip, which overrides the hover mode set a few
            // lines above.
            ToolTipMode = isActive ? MarkerTooltipMode.OnMouseOver : MarkerTooltipMode.Never;

            // Marker size equals the icon bitmap, not the larger 90 px ring drawn around active
            // markers.
            Size = m_icon.Size;
        }


        /// <summary>
        /// Konstruktor mit Position-Accuracy (Meter, Radius, orange).
        /// </summary>
        public GMapMarkerArrow(
            PointLatLng p,
            float heading,
            float takeoff_min_distance = 0,
            bool isActive = true,
            string planeName = "",
            float pos_hor_accuracy = float.NaN,
            bool grayed = false,
            string label = "") : base(p)
        {
            m_grayed = grayed;
            m_label = label;
            m_heading = heading;

            IsHitTestVisible = false;
            ToolTipMode = MarkerTooltipMode.OnMouseOver;

            m_takeoffMinDistance = takeoff_min_distance;
            m_drawSafetyRadius = takeoff_min_distance > 0;

            m_isActive = isActive;
            m_planeName = planeName;

            m_pos_hor_accuracy = pos_hor_accuracy;

            ToolTipText = planeName;

            ToolTipMode = isActive ? MarkerTooltipMode.OnMouseOver : MarkerTooltipMode.Never;

            Size = m_icon.Size;
        }

        /// <summary>
        /// Copies this marker's plane name into plane_name whether or not it is hit. It reports a
        /// hit when both axis distances are strictly under picker_offset: with the default 60, a
        /// click 59 px right and 10 px up hits, and one 60 px right misses.
        /// </summary>
        public bool PickMarker(int x, int y, ref string plane_name, int picker_offset = 60)
        {
            plane_name = m_planeName;

            if (Math.Abs(x - LocalPosition.X) < picker_offset)
            {
                if (Math.Abs(y - LocalPosition.Y) < picker_offset)
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnRender(Graphics g)
        {
            if (Overlay == null)
                return;

            // Metres across the control's width; pixellat below is pixels per metre and converts
            // every metre radius drawn in this method.
            double rad = Overlay.Control.MapProvider.Projection.GetDistance(Overlay.Control.FromLocalToLatLng(0, 0),
                                                                            Overlay.Control.FromLocalToLatLng(Overlay.Control.Width, 0)) *
                         1000;

            var pixellat = Overlay.Control.Width / rad;

            var pntend = new GPoint((int)(LocalPosition.X - (pixellat * m_takeoffMinDistance) * 2), LocalPosition.Y);
            var ddd = (int)Math.Abs(pntend.X - LocalPosition.X);
            var off = ddd / 2;

            // Ungenauigkeits-Kreis: VOR rotatem Dreher, damit der Kreis im statischen
            // Screen-Frame bleibt und an der Positions-Screenkoordinate sitzt.
            // Einheitlich grau, sobald Position und Craft-Icon grau sind.
            if (m_grayed)
                MarkerDrawing.GrayedDisc(
                    g,
                    LocalPosition.X,
                    LocalPosition.Y,
                    pixellat * Math.Abs(m_pos_hor_accuracy));

            var save = g.Transform;
            // Moving the origin to the marker lets the icon rotate about its own centre. The first
            // rotation cancels the map bearing, and the second adds the heading in degrees, which
            // is skipped when the heading is NaN.
            g.TranslateTransform(LocalPosition.X, LocalPosition.Y);

            var rotationAngle = -Overlay.Control.Bearing;

            g.RotateTransform(rotationAngle);
            try
            {
                if (!float.IsNaN(m_heading))
                    g.RotateTransform(m_heading);
            }
            catch { }

            Bitmap iconToDraw = m_icon;
            if (m_grayed)
                iconToDraw = s_grayedIcon ?? (s_grayedIcon = MarkerDrawing.Grayed(m_icon));

            Color drawingColor = m_grayed ? MarkerDrawing.GrayedColor : Color.Green;
            if (m_isActive)
            {
                // Ring of radius 45 px around the origin, which after the translate is the marker
                // position.
                g.DrawEllipse(new Pen(new SolidBrush(drawingColor), 2), -45, -45, 90, 90);
                g.DrawImage(iconToDraw, (iconToDraw.Width / -2), (iconToDraw.Height / -2), iconToDraw.Width, iconToDraw.Height);
            }
            else
            {
                g.DrawImage(iconToDraw, (iconToDraw.Width / -2), (iconToDraw.Height / -2), iconToDraw.Width, iconToDraw.Height);
            }

            // Restoring the saved transform keeps the accuracy ring and label in plain, unrotated
            // screen coordinates.
            g.Transform = save;

            // Ungenauigkeits-Ring: NUR noch auf m_pos_hor_accuracy basierend, orange.
            if (!float.IsNaN(m_pos_hor_accuracy))
            {
                float accRadius = System.Math.Abs(m_pos_hor_accuracy);
                // An accuracy of 5 m or less draws no ring; the sign is dropped, so -12 and 12
                // give the same ring.
                if (accRadius > 5.0f)
                {
                    // The diameter in pixels is accuracy × pixels-per-metre × 2; e.g. 20 m at 0.5
                    // px/m gives ddd 20 and off 10, so the arc's box reaches 10 px on each side of
                    // the position.
                    pntend = new GPoint((int)(LocalPosition.X - (pixellat * accRadius) * 2), LocalPosition.Y);
                    ddd = (int)Math.Abs(pntend.X - LocalPosition.X);
                    off = ddd / 2;
                    g.DrawArc(
                        new Pen(m_grayed ? MarkerDrawing.GrayedColor : Color.Orange, 3),
                        LocalPosition.X - off,
                        LocalPosition.Y - off,
                        ddd,
                        ddd,
                        0,
                        359);
                }
            }

            // Flugzeugname direkt unter dem Marker.
            if (!string.IsNullOrEmpty(m_label))
            {
                // Marker please stay white
                MarkerDrawing.Label(g, m_label, LocalPosition.X, LocalPosition.Y + 58, Color.White);
            }
        }
    }

}
