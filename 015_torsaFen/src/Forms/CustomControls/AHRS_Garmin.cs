/*
 * The display is redrawn entirely with GDI+ from the public properties each time OnPaint runs.
 * OnPaint draws layers in a fixed order, each painting over the ones before it: the horizon and
 * pitch ladder, the roll arc and pointer, the fixed aircraft symbol, the heading strip, the two
 * speed and altitude tapes, the status texts and the surface bars. The horizon and the tapes save
 * and restore the Graphics state, so their rotation, translation and clipping do not carry over to
 * later layers. A control smaller than 50 pixels on either side draws only its background.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Primary flight display: the horizon turned by roll and moved by pitch, the heading on top,
    /// airspeed on the left and altitude on the right with their targets, the vertical speed, the
    /// bearing to home and the control surface deflections. It shows the values it was last given;
    /// the owner calls Invalidate to redraw.
    /// </summary>
    public class AHRS_Garmin : UserControl
    {
        /// <summary>Roll in degrees, right wing down positive.</summary>
        public float Roll { get; set; }
        /// <summary>Pitch in degrees, nose up positive.</summary>
        public float Pitch { get; set; }
        /// <summary>Heading in degrees, 0 to 360.</summary>
        public float Heading { get; set; }
        public float Airspeed { get; set; }
        /// <summary>
        /// NaN hides the target bug and the target number on the airspeed tape.
        /// </summary>
        public float TargetAirspeed { get; set; }
        /// <summary>Altitude above ground.</summary>
        public float Altitude { get; set; }
        /// <summary>True when the ground height under the vehicle is only estimated; the altitude is then marked with ≈.</summary>
        public bool AltitudeIsEstimate { get; set; }
        /// <summary>
        /// NaN hides the target bug and the target number on the altitude tape.
        /// </summary>
        public float TargetAltitude { get; set; }
        /// <summary>
        /// NaN is shown as "-".
        /// </summary>
        public float VerticalSpeed { get; set; }
        /// <summary>Distance sensor reading; shown when above zero.</summary>
        public float LidarAltitude { get; set; }
        /// <summary>Control surface deflections in display steps, -7 to 7.</summary>
        public int AileronLeft { get; set; }
        /// <summary>
        /// DrawSurface clamps out-of-range deflections to ±7 rather than rejecting them.
        /// </summary>
        public int AileronRight { get; set; }
        public int VtailLeft { get; set; }
        public int VtailRight { get; set; }
        /// <summary>Bearing to the home position in degrees.</summary>
        public float HomeBearing { get; set; }
        /// <summary>
        /// These strings are only printed next to values; nothing is converted. AltitudeUnits is
        /// also used for the vertical speed ("m/s") and the lidar line.
        /// </summary>
        public string AirspeedUnits { get; set; } = "m/s";
        public string AltitudeUnits { get; set; } = "m";
        /// <summary>Kept for the designer code of the OpenGL display this control replaces; GDI+ drawing has no vertical sync.</summary>
        public bool VSync { get; set; }

        /// <summary>
        /// Start and end colours are equal by default, so the gradients look flat until one of them
        /// is changed.
        /// </summary>
        public Color SkyStartColor { get; set; } = Color.FromArgb(85, 142, 187);
        public Color SkyEndColor { get; set; } = Color.FromArgb(85, 142, 187);
        public Color GroundStartColor { get; set; } = Color.FromArgb(80, 55, 35);
        public Color GroundEndColor { get; set; } = Color.FromArgb(80, 55, 35);

        /// <summary>
        /// Pitch offset and ladder spacing: 10 degrees of pitch moves the horizon 40 pixels.
        /// </summary>
        private const float PixelsPerDegree = 4f;
        /// <summary>
        /// Both tapes use this width, and the roll scale radius leaves room for both of them.
        /// </summary>
        private const int TapeWidth = 60;
        /// <summary>
        /// Height of the heading strip; the tapes start below it.
        /// </summary>
        private const int HeadingHeight = 30;

        public AHRS_Garmin()
        {
            // Double buffering avoids flicker on each full redraw, and ResizeRedraw repaints the
            // whole control after every resize.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            ForeColor = Color.White;
            Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width < 50 || Height < 50)
                return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            DrawHorizon(g);
            DrawRollScale(g);
            DrawAircraft(g);
            DrawHeadingTape(g);
            // With step 10 the airspeed tape labels every 10 and ticks every 2 over ±30 around the
            // value. The altitude tape's step of 50 gives ticks every 10 over ±150.
            DrawTape(g, new Rectangle(0, HeadingHeight, TapeWidth, Height - HeadingHeight), Airspeed, TargetAirspeed, 10, AirspeedUnits, "", false);
            DrawTape(g, new Rectangle(Width - TapeWidth, HeadingHeight, TapeWidth, Height - HeadingHeight), Altitude, TargetAltitude, 50,
                AltitudeUnits, AltitudeIsEstimate ? "≈" : "", true);
            DrawStatusTexts(g);
            DrawSurfaces(g);
        }

        private void DrawHorizon(Graphics g)
        {
            var center = new PointF(Width / 2f, Height / 2f);
            // Twice the diagonal, so the rotated sky and ground rectangles still cover the control
            // at any roll angle.
            float size = (float)Math.Sqrt(Width * Width + Height * Height) * 2;
            GraphicsState state = g.Save();
            g.TranslateTransform(center.X, center.Y);
            // GDI+ rotates clockwise for positive angles, so -Roll turns the horizon the opposite
            // way to the bank.
            g.RotateTransform(-Roll);
            // Applied after the rotation, so the pitch shift runs along the tilted vertical; 10
            // degrees nose up moves the horizon 40 pixels down along it.
            g.TranslateTransform(0, Pitch * PixelsPerDegree);

            // The horizon line lies at y = 0 in this frame, with the sky above it and the ground
            // below.
            var sky = new RectangleF(-size / 2, -size, size, size);
            var ground = new RectangleF(-size / 2, 0, size, size);
            using (var skyBrush = new LinearGradientBrush(sky, SkyStartColor, SkyEndColor, LinearGradientMode.Vertical))
                g.FillRectangle(skyBrush, sky);
            using (var groundBrush = new LinearGradientBrush(ground, GroundStartColor, GroundEndColor, LinearGradientMode.Vertical))
                g.FillRectangle(groundBrush, ground);

            using (var pen = new Pen(Color.White, 2))
            {
                g.DrawLine(pen, -size / 2, 0, size / 2, 0);
                pen.Width = 1;
                // Pitch ladder every 5 degrees, labelled every 10.
                for (int deg = -90; deg <= 90; deg += 5)
                {
                    if (deg == 0)
                        continue;
                    // Screen y grows downward, so the +10 rung is drawn 40 pixels above the
                    // horizon.
                    float y = -deg * PixelsPerDegree;
                    // Labelled rungs are 80 pixels long; the 5-degree rungs in between are 40.
                    float half = deg % 10 == 0 ? 40 : 20;
                    g.DrawLine(pen, -half, y, half, y);
                    if (deg % 10 == 0)
                    {
                        string text = Math.Abs(deg).ToString(CultureInfo.InvariantCulture);
                        SizeF textSize = g.MeasureString(text, Font);
                        g.DrawString(text, Font, Brushes.White, half + 4, y - textSize.Height / 2);
                        g.DrawString(text, Font, Brushes.White, -half - 4 - textSize.Width, y - textSize.Height / 2);
                    }
                }
            }
            // Undoes the rotation and translation before the next layer is drawn.
            g.Restore(state);
        }

        private void DrawRollScale(Graphics g)
        {
            var center = new PointF(Width / 2f, Height / 2f);
            // For a 400×300 control the radius is min(280, 270)/2 - 10 = 125; below 20 the scale
            // is left out.
            float radius = Math.Min(Width - 2 * TapeWidth, Height - HeadingHeight) / 2f - 10;
            if (radius < 20)
                return;
            using (var pen = new Pen(Color.White, 2))
            {
                // GDI+ measures angles clockwise from the +x axis, so -90 is straight up and this
                // arc spans 60 degrees on each side of the top.
                g.DrawArc(pen, center.X - radius, center.Y - radius, radius * 2, radius * 2, -150, 120);
                foreach (int mark in new[] { -60, -45, -30, -20, -10, 0, 10, 20, 30, 45, 60 })
                {
                    // Converts a roll mark to a GDI+ angle: mark 0 gives -90 (straight up) and
                    // mark 30 gives -60.
                    double a = (mark - 90) * Math.PI / 180;
                    // Marks at 0, ±30 and ±60 get 12-pixel ticks; the others (±10, ±20, ±45) get
                    // 7.
                    float inner = radius - (mark % 30 == 0 ? 12 : 7);
                    g.DrawLine(pen, center.X + (float)Math.Cos(a) * inner, center.Y + (float)Math.Sin(a) * inner,
                        center.X + (float)Math.Cos(a) * radius, center.Y + (float)Math.Sin(a) * radius);
                }
            }
            // The pointer turns with the horizon.
            double r = (-Roll - 90) * Math.PI / 180;
            // A roll of 30 puts the pointer at -120 degrees, on the -30 mark.
            var tip = new PointF(center.X + (float)Math.Cos(r) * (radius - 2), center.Y + (float)Math.Sin(r) * (radius - 2));
            // Perpendicular to the pointer, giving a triangle 12 pixels long and 14 pixels wide at
            // its base.
            double side = r + Math.PI / 2;
            var back = new PointF(center.X + (float)Math.Cos(r) * (radius - 14), center.Y + (float)Math.Sin(r) * (radius - 14));
            var left = new PointF(back.X + (float)Math.Cos(side) * 7, back.Y + (float)Math.Sin(side) * 7);
            var right = new PointF(back.X - (float)Math.Cos(side) * 7, back.Y - (float)Math.Sin(side) * 7);
            g.FillPolygon(Brushes.Yellow, new[] { tip, left, right });
        }

        private void DrawAircraft(Graphics g)
        {
            // The symbol stays fixed at the centre while the horizon moves behind it.
            float cx = Width / 2f, cy = Height / 2f;
            using (var pen = new Pen(Color.Yellow, 4))
            {
                g.DrawLine(pen, cx - 60, cy, cx - 20, cy);
                g.DrawLine(pen, cx - 20, cy, cx - 10, cy + 8);
                g.DrawLine(pen, cx + 20, cy, cx + 60, cy);
                g.DrawLine(pen, cx + 20, cy, cx + 10, cy + 8);
            }
            g.FillEllipse(Brushes.Yellow, cx - 3, cy - 3, 6, 6);
        }

        private void DrawHeadingTape(Graphics g)
        {
            var area = new Rectangle(0, 0, Width, HeadingHeight);
            using (var back = new SolidBrush(Color.FromArgb(160, 0, 0, 0)))
                g.FillRectangle(back, area);
            float cx = Width / 2f;
            const float pixelsPerHeadingDegree = 3f;
            // The property itself is overwritten, so a bad heading stays 0 until the owner sets a
            // new one.
            if (float.IsNaN(Heading) || float.IsInfinity(Heading))
                Heading = 0;
            // Degrees visible on each side, plus a margin: for a width of 400, 200/3 = 66 (integer
            // division), plus 10 gives 76.
            int span = (int)(Width / 2 / pixelsPerHeadingDegree) + 10;
            using (var pen = new Pen(Color.White, 1))
            {
                for (int deg = (int)Heading - span; deg <= (int)Heading + span; deg++)
                {
                    // The loop can run below 0 and above 360; every 5 degrees gets a tick, and
                    // multiples of 10 get a longer one.
                    if (deg % 5 != 0)
                        continue;
                    float x = cx + (deg - Heading) * pixelsPerHeadingDegree;
                    g.DrawLine(pen, x, HeadingHeight - (deg % 10 == 0 ? 10 : 5), x, HeadingHeight);
                    if (deg % 30 == 0)
                    {
                        // Wraps the degree into 0 to 359, so -30 is labelled as 330, which shows
                        // as "33".
                        string text = HeadingText((deg % 360 + 360) % 360);
                        SizeF size = g.MeasureString(text, Font);
                        g.DrawString(text, Font, Brushes.White, x - size.Width / 2, 0);
                    }
                }
            }

            // Home is a green triangle on the heading tape, clamped to its ends.
            float homeOffset = ((HomeBearing - Heading) % 360 + 540) % 360 - 180;
            // Kept 5 pixels inside the edges, so home still shows at the end of the strip when it
            // lies outside the visible span.
            float hx = Math.Max(5, Math.Min(Width - 5, cx + homeOffset * pixelsPerHeadingDegree));
            g.FillPolygon(Brushes.LimeGreen, new[] { new PointF(hx, HeadingHeight - 2), new PointF(hx - 5, HeadingHeight - 10), new PointF(hx + 5, HeadingHeight - 10) });

            // Rounding happens before the modulo, so 359.6 reads "000" rather than "360".
            string heading = ((int)Math.Round(Heading) % 360).ToString("000", CultureInfo.InvariantCulture);
            SizeF headingSize = g.MeasureString(heading, Font);
            // The readout box hangs just below the heading strip, over the horizon.
            var box = new RectangleF(cx - headingSize.Width / 2 - 3, HeadingHeight, headingSize.Width + 6, headingSize.Height + 2);
            g.FillRectangle(Brushes.Black, box);
            g.DrawRectangle(Pens.White, box.X, box.Y, box.Width, box.Height);
            g.DrawString(heading, Font, Brushes.White, box.X + 3, box.Y + 1);
        }

        private static string HeadingText(int deg)
        {
            switch (deg)
            {
                case 0: return "N";
                case 90: return "E";
                case 180: return "S";
                case 270: return "W";
                // Other multiples of 30 show tens of degrees: 120 becomes "12".
                default: return (deg / 10).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A vertical tape centred on value with ticks every step/5, labels every step and a cyan
        /// bug at the target; the value box sits in the middle.
        /// </summary>
        private void DrawTape(Graphics g, Rectangle area, float value, float target, float step, string units, string prefix, bool rightSide)
        {
            // Only this local copy is reset; the property keeps its value.
            if (float.IsNaN(value) || float.IsInfinity(value))
                value = 0;
            using (var back = new SolidBrush(Color.FromArgb(120, 0, 0, 0)))
                g.FillRectangle(back, area);
            float cy = area.Top + area.Height / 2f;
            // The tape shows six steps: a height of 270 with step 10 gives 4.5 pixels per unit.
            float pixelsPerUnit = area.Height / (step * 6);
            float tick = step / 5;
            GraphicsState state = g.Save();
            // Clipping keeps the ticks and the bug inside the tape; it is lifted again before the
            // value box is drawn.
            g.SetClip(area);
            using (var pen = new Pen(Color.White, 1))
            {
                // The first tick is aligned to a multiple of the tick size at least three steps
                // below the value: 123.4 with step 10 gives floor(93.4/2)·2 = 92. Thirty-one ticks
                // then reach 152.
                float first = (float)Math.Floor((value - step * 3) / tick) * tick;
                for (int i = 0; i <= 30; i++)
                {
                    float v = first + i * tick;
                    float y = cy - (v - value) * pixelsPerUnit;
                    // A small tolerance makes floating-point multiples of step count as major
                    // ticks.
                    bool major = Math.Abs(v / step - Math.Round(v / step)) < 0.001;
                    float len = major ? 10 : 5;
                    // The ticks sit on the tape edge that faces the horizon: the right edge of the
                    // left tape and the left edge of the right tape.
                    float x0 = rightSide ? area.Left : area.Right - len;
                    g.DrawLine(pen, x0, y, x0 + len, y);
                    if (major)
                    {
                        string text = Math.Round(v).ToString(CultureInfo.InvariantCulture);
                        SizeF size = g.MeasureString(text, Font);
                        float tx = rightSide ? area.Left + 12 : area.Right - 12 - size.Width;
                        g.DrawString(text, Font, Brushes.White, tx, y - size.Height / 2);
                    }
                }
            }
            if (!float.IsNaN(target))
            {
                float ty = cy - (target - value) * pixelsPerUnit;
                // A target outside the visible range is pinned to the nearer end of the tape.
                ty = Math.Max(area.Top, Math.Min(area.Bottom, ty));
                float bx = rightSide ? area.Left : area.Right - 8;
                g.FillRectangle(Brushes.Cyan, bx, ty - 6, 8, 12);
            }
            g.Restore(state);

            // The prefix is "≈" when the altitude is only an estimate.
            string valueText = prefix + value.ToString("0.0", CultureInfo.InvariantCulture);
            SizeF valueSize = g.MeasureString(valueText, Font);
            var box = new RectangleF(area.Left + 2, cy - valueSize.Height / 2 - 2, area.Width - 4, valueSize.Height + 4);
            g.FillRectangle(Brushes.Black, box);
            g.DrawRectangle(Pens.White, box.X, box.Y, box.Width, box.Height);
            g.DrawString(valueText, Font, Brushes.White, box.X + (box.Width - valueSize.Width) / 2, box.Y + 2);

            // The bottom line shows the rounded target followed by the units, or only the units
            // when the target is NaN.
            string bottom = units ?? "";
            if (!float.IsNaN(target))
                bottom = target.ToString("0", CultureInfo.InvariantCulture) + " " + bottom;
            g.DrawString(bottom, Font, Brushes.Cyan, area.Left + 2, area.Bottom - valueSize.Height - 2);
        }

        private void DrawStatusTexts(Graphics g)
        {
            float x = TapeWidth + 6;
            // Leaves room for two text lines above the bottom edge, next to the left tape.
            float y = Height - Font.Height * 2 - 6;
            string vs = "VS " + (float.IsNaN(VerticalSpeed) ? "-" : VerticalSpeed.ToString("0.0", CultureInfo.InvariantCulture)) + " " + AltitudeUnits + "/s";
            g.DrawString(vs, Font, Brushes.White, x, y);
            // NaN > 0 is false, so a NaN reading hides the line just as zero does.
            if (LidarAltitude > 0)
                g.DrawString("Lidar " + LidarAltitude.ToString("0.0", CultureInfo.InvariantCulture) + " " + AltitudeUnits, Font, Brushes.White, x, y + Font.Height + 2);
        }

        /// <summary>
        /// Ailerons and tail surfaces as small bars below the aircraft symbol, each moved up or
        /// down by its deflection.
        /// </summary>
        private void DrawSurfaces(Graphics g)
        {
            float cx = Width / 2f;
            float baseY = Height - 20;
            // Each bar is 20 pixels wide; the left edges sit at -70, -30, +10 and +50 from the
            // centre.
            DrawSurface(g, cx - 70, baseY, AileronLeft);
            DrawSurface(g, cx + 50, baseY, AileronRight);
            DrawSurface(g, cx - 30, baseY, VtailLeft);
            DrawSurface(g, cx + 10, baseY, VtailRight);
        }

        private static void DrawSurface(Graphics g, float x, float y, int deflection)
        {
            // Each step moves the bar 1.5 pixels, up to 10.5 pixels; positive values move it up.
            int d = Math.Max(-7, Math.Min(7, deflection));
            using (var pen = new Pen(Color.Gray, 1))
                g.DrawLine(pen, x, y, x + 20, y);
            using (var pen = new Pen(Color.Orange, 3))
                g.DrawLine(pen, x, y - d * 1.5f, x + 20, y - d * 1.5f);
        }
    }
}
