/*
 * Static helpers shared by map markers. They convert meters to pixels at the current map scale,
 * draw accuracy discs and circles, draw dark-backed text labels, make a gray copy of an icon and
 * format distances for display. The font and brushes are static fields that every call reuses.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.ElbeLor.GMapMarkers
{
    public static class MarkerDrawing
    {
        public static readonly Color GnssColor = Color.FromArgb(80, 160, 255);
        public static readonly Color GrayedColor = Color.FromArgb(170, 170, 170);
        /// <summary>
        /// LabelSize and Label use the same font, so a measured size matches the drawn label.
        /// </summary>
        private static readonly Font labelFont = new Font("Segoe UI", 9, FontStyle.Bold);
        private static readonly Brush labelBackground = new SolidBrush(Color.FromArgb(170, 0, 0, 0));

        // Renders a disc at a map marker position, showing the accuracy of some measurement.
        private static readonly Brush grayedDisc = new SolidBrush(Color.FromArgb(120, 120, 120, 120));
        private const float GrayedDiscMinRadius = 40f; // make it easier to see, but don't look flakey

        public static void GrayedDisc(Graphics g, float x, float y, double accuracyPixels)
        {
            // A NaN accuracy falls back to the minimum, and any accuracy below 40 px is raised to
            // it. Example: 25 px draws a 40 px radius, and 90 px draws 90.
            float radius = double.IsNaN(accuracyPixels) ? GrayedDiscMinRadius : Math.Max(GrayedDiscMinRadius, (float)accuracyPixels);
            g.FillEllipse(grayedDisc, x - radius, y - radius, 2f * radius, 2f * radius);
        }

        // How many pixels equals 1 meter
        public static double PixelsPerMeter(GMapControl map)
        {
            // the total size of the control/map
            double width = map.MapProvider.Projection.GetDistance(map.FromLocalToLatLng(0, 0), 
                map.FromLocalToLatLng(map.Width, 0)) * 1000.0;

            // GetDistance returns kilometres, hence the factor 1000 above. Example: a 1200 px
            // control spanning 600 m gives 2 px per meter.
            return map.Width / width;
        }

        // Icon for a position unknown to the UAV
        public static Bitmap Grayed(Bitmap icon)
        {
            // In a GDI+ ColorMatrix, rows weight the input red, green, blue and alpha, and the
            // last row adds a constant. Here every output colour channel gets the same weighted
            // sum plus the same constant, so the icon turns gray while alpha is kept.
            ColorMatrix edge = new ColorMatrix(new[]
            {
                new[] { 0.135f, 0.135f, 0.135f, 0, 0 },
                new[] { 0.265f, 0.265f, 0.265f, 0, 0 },
                new[] { 0.050f, 0.050f, 0.050f, 0, 0 },
                new[] { 0f, 0f, 0f, 1f, 0f },
                new[] { 0.35f, 0.35f, 0.35f, 0f, 1f },
            });
            // The shadow matrix ignores the input colour, giving every pixel one fixed gray, and
            // scales alpha by 0.6.
            ColorMatrix shadow = new ColorMatrix(new[]
            {
                new float[5],
                new float[5],
                new float[5],
                new[] { 0f, 0f, 0f, 0.6f, 0f },
                new[] { 0.16f, 0.16f, 0.16f, 0f, 1f },
            });

            Bitmap output = new Bitmap(icon.Width, icon.Height);
            Rectangle rect = new Rectangle(0, 0, icon.Width, icon.Height);
            using (ImageAttributes shadowAttributes = new ImageAttributes())
            using (ImageAttributes edgeAttributes = new ImageAttributes())
            using (Graphics graphics = Graphics.FromImage(output))
            {
                shadowAttributes.SetColorMatrix(shadow);
                edgeAttributes.SetColorMatrix(edge);

                // Four shadow copies shifted one pixel left, right, up and down form an outline
                // around the icon's opaque shape. The gray icon drawn last covers their centre,
                // and the result is a new bitmap.
                foreach ((int dx, int dy) in new[]
                {
                    (-1, 0), (1, 0), (0, -1), (0, 1),
                })
                {
                    graphics.DrawImage(
                        icon, new Rectangle(dx, dy, icon.Width, icon.Height), 
                        0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, shadowAttributes);
                }

                graphics.DrawImage(
                    icon, rect, 
                    0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, edgeAttributes);
            }

            return output;
        }

        // Size of a map label holding the given text.
        public static SizeF LabelSize(Graphics g, string text)
        {
            SizeF textSize = g.MeasureString(text, labelFont);
            // Adds the same padding as Label's background: 3 px left and right, 1 px top and
            // bottom.
            return new SizeF(textSize.Width + 6, textSize.Height + 2);
        }
        
        // Map label, like 'UAV 3                            61 m'.
        public static void Label(Graphics g, string text, float x, float y, Color color)
        {
            SizeF textSize = g.MeasureString(text, labelFont);

            // The background box is centred on x and y, and the text is drawn at the box's padded
            // top-left corner.
            var textBackgroundRect = new RectangleF(
                x - textSize.Width / 2 - 3, y - textSize.Height / 2 - 1,
                textSize.Width + 6, textSize.Height + 2);
            g.FillRectangle(labelBackground, textBackgroundRect);

            using (var brush = new SolidBrush(color))
            {
                g.DrawString(
                    text,
                    labelFont,
                    brush,
                    textBackgroundRect.X + 3, textBackgroundRect.Y + 1);
            }
        }

        // Circle representing a radius (e.g. GPS accuracy)
        public static void AccuracyCircle(Graphics g, GMapControl map, float x, float y, 
                double radiusM, Color color, DashStyle dash, float minPixels)
        {
            // A NaN radius draws nothing, a negative radius is used by its magnitude, and circles
            // under minPixels in radius are skipped. Example: 5 m at 2 px per meter is 10 px, so
            // with minPixels 12 nothing is drawn.
            if (double.IsNaN(radiusM)) return;

            float radiusPx = (float)(Math.Abs(radiusM) * PixelsPerMeter(map));
            if (radiusPx < minPixels) return;

            using (var pen = new Pen(color, 2f)
            { 
                DashStyle = dash 
            })
            {
                g.DrawEllipse(pen, x - radiusPx, y - radiusPx, 2 * radiusPx, 2 * radiusPx);
            }
        }

        // Returns a human readable distance like '42 m' or '3.5 km'
        public static string Distance(double meters)
        {
            var converter = MainView.UnitsConverter;

            // Without a converter, or with metric units, the metric branch below is used; other
            // unit systems go through the converter with two decimals.
            if (converter != null && converter.GetUnitsType != UNITS_TYPE.UNIT_TYPE_METRIC)
                return $"{converter.DistanceToDisplayUnits(meters):F2} {converter.GetDistanceUnits}";

            // Under 1000 m shows whole meters, otherwise kilometres with two decimals. Example:
            // 999.6 shows as '1000 m' after rounding, and 1500 shows as '1.50 km'.
            return meters < 1000.0 ? $"{meters:F0} m" : $"{meters / 1000.0:F2} km";
        }
    }
}
