/*
 * Draws a battery panel by hand in OnPaint: a ring on the left whose coloured arc follows the
 * charge percentage, with the temperature text inside, and to its right a row of framed cell bars
 * with a voltage label under each. All data comes from public auto-properties set by the owner,
 * and setting them does not repaint, so the owner calls Invalidate afterwards. OnPaint derives the
 * layout from Height and Width and passes each area to the draw helpers, which create their own
 * pens, brushes and fonts on every call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Utilities;

namespace BatteryWidgetPlugin
{
    public class BatteryDisplayControl : UserControl
    {
        /// <summary>
        /// Input range handed to MathHelper.map when a cell voltage is turned into a bar height;
        /// the output range is 0 to the frame's inner height.
        /// </summary>
        const double minCellVoltage = 3;
        const float maxCellVoltage = 4.2f;

        /// <summary>
        /// Last formatted temperature text, kept between paints so a reading of 0x7FFF leaves the
        /// previous text on screen, or N/A before any reading.
        /// </summary>
        string batTemperature = "N/A";
        public BatteryDisplayControl()
        {
            InitializeComponent();
            // Drawing into an off-screen buffer keeps the frequent Invalidate-driven repaints from
            // flickering.
            this.DoubleBuffered = true;

            // Ten NaN slots give OnPaint something to index before any data arrives; a NaN cell
            // draws an empty frame with a 0.00V label.
            CellsVoltages = new double[10] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
            CellsVoltages_2 = new double[10] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BatteryDisplayControl
            // 
            this.Name = "BatteryDisplayControl";
            this.Size = new System.Drawing.Size(198, 140);
            this.ResumeLayout(false);
        }

        #region Properties
        [Browsable(true), Category("Values"), Description("Battery percentage 0-100"), DefaultValue(0)]
        public int BatteryPercentage { get; set; }

        [Browsable(true), Category("Values"), Description("Battery temperature 0-100"), DefaultValue(0)]
        public int BatteryTemperature { get; set; }

        [Browsable(true), Category("Values"), Description("Cells count to be displayed.")]
        public int BatteryCellsCount { get; set; }

        /// <summary>
        /// Voltages in volts, indexed by cell; OnPaint reads the first BatteryCellsCount entries of
        /// both arrays, so each must be at least that long, and NaN in CellsVoltages_2 means no
        /// second bar for that cell.
        /// </summary>
        public double[] CellsVoltages { get; set; }
        public double[] CellsVoltages_2 { get; set; }

        [Browsable(true), Category("Appearance"), DefaultValue(typeof(Color), "LightGray")]
        public Color CaptionColor { get; set; }

        [Browsable(true), Category("Appearance"), DefaultValue(typeof(Color), "White")]
        public Color ValueColor { get; set; }

        [Browsable(true), Category("Appearance"), DefaultValue(typeof(Color), "DimGray")]
        public Color FrameColor { get; set; }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The gauge takes a square of side Height-20 at the left, inset a further 5 px by
            // padding; the cells start at x = Height.
            DrawPercentage(g, 5, 10, this.Height - 20, this.Height - 20, 5);

            if (BatteryCellsCount > 0)
            {
                // The width left after the square is shared among the cells and capped at 50 px;
                // e.g. Width 342, Height 110 and 3 cells give (342-110)/3 = 77, clamped to 50.
                var cellWidth = (this.Width - this.Height) / BatteryCellsCount;

                if (cellWidth > 50)
                    cellWidth = 50;

                DrawTextInRectTop(g, new Rectangle(this.Height, 15, this.Width - this.Height, this.Height), "Cells Voltage".ToUpper(), 8, "Consolas", FontStyle.Regular, new SolidBrush(CaptionColor));

                for (int i = 0; i < BatteryCellsCount; i++)
                    DrawCellVoltage(g, this.Height + i * cellWidth - 5, 5, cellWidth, this.Height - 20, 10, 3, CellsVoltages[i], CellsVoltages_2[i]);
            }

            g.DrawLine(new Pen(this.FrameColor, 1), 20, this.Height - 1, this.Width - 20, this.Height - 1);
        }

        private void DrawPercentage(Graphics g, int locationX, int locationY, int width, int height, int padding)
        {
            var rect = new Rectangle(locationX + padding, locationY + padding, width - padding * 2, height - padding * 2);
            // Sweep angle maps 0-100 percent onto 0-360 degrees; the arc starts at 0 degrees, the
            // 3 o'clock position, and GDI+ draws positive sweeps clockwise.
            var angle = MathHelper.map(BatteryPercentage, 0, 100, 0, 360);

            g.DrawArc(new Pen(this.FrameColor, 1), rect, 0, 360);

            // Green from 30 percent up, orange from 15 to 29, red below 15.
            var color = Color.LimeGreen;
            if (BatteryPercentage >= 15 && BatteryPercentage < 30)
                color = Color.Orange;
            if (BatteryPercentage < 15)
                color = Color.Red;

            g.DrawArc(new Pen(color, 4), rect, 0, angle);

            if (BatteryTemperature != 0x7FFF)
            {
                // The raw value is scaled by 0.01: 2534 becomes 25.34 and prints as "25.3C"; the
                // comma replace keeps a dot in cultures whose decimal separator is a comma.
                var temperature = BatteryTemperature * 0.01f;
                batTemperature = temperature.ToString("0.0").Replace(',', '.') + "C";
            }
            DrawTextInRectMiddle(g, rect, batTemperature, 12, "Consolas", FontStyle.Bold, new SolidBrush(this.ValueColor));
            DrawTextInRectTop(g, rect, "Temperature".ToUpper(), 8, "Consolas", FontStyle.Regular, new SolidBrush(this.CaptionColor));
        }

        private void DrawCellVoltage(Graphics g, int locationX, int locationY, int width, int height, int paddingTop, int paddingLeft, double value, double value2 = double.NaN)
        {
            var rect = new Rectangle(locationX + paddingLeft, locationY + paddingTop, width - paddingLeft * 2, height - paddingTop * 2);

            g.DrawRectangle(new Pen(this.FrameColor, 1), rect);

            int barWidth = rect.Width - 4;

            // With a second reading the inner width is halved: the primary bar takes the left half
            // and value2 the right half, drawn with a darker set of brushes.
            if (!double.IsNaN(value2))
            {
                barWidth /= 2;

                // Height is rounded and capped at rect.Height - 2 so a cell above 4.2 V stays
                // inside the frame; the bar is anchored to the frame's bottom edge.
                var barHeight = (int)Math.Round(MathHelper.map(value2, minCellVoltage, maxCellVoltage, 0, rect.Height - 2));
                if (barHeight > rect.Height - 2)
                    barHeight = rect.Height - 2;

                var color = Brushes.LimeGreen;
                // Below 3.5 V is red, 3.5 up to 3.7 V orange, otherwise green; e.g. 3.6 V draws
                // orange.
                if (value2 >= 3.5 && value2 < 3.7f)
                    color = Brushes.DarkOrange;
                if (value2 < 3.5)
                    color = Brushes.Red;

                g.FillRectangle(color, rect.X + 2 + barWidth, rect.Y + rect.Height - barHeight, barWidth, barHeight - 2);
            }

            if (!double.IsNaN(value))
            {
                var barHeight = (int)Math.Round(MathHelper.map(value, minCellVoltage, maxCellVoltage, 0, rect.Height - 2));
                if (barHeight > rect.Height - 2)
                    barHeight = rect.Height - 2;

                var color = Brushes.Lime;
                if (value >= 3.5 && value < 3.7f)
                    color = Brushes.Orange;
                if (value < 3.5)
                    color = Brushes.OrangeRed;

                g.FillRectangle(color, rect.X + 2, rect.Y + rect.Height - barHeight, barWidth, barHeight - 2);
            }

            // Only the primary value gets a label; a missing reading shows as 0.00V.
            if (double.IsNaN(value))
                value = 0;
            DrawTextInRectBottom(g, rect, value.ToString("0.00") + "V", 6, "Consolas", FontStyle.Regular, new SolidBrush(this.ValueColor));
        }

        #region PAINT HELPERS
        /// <summary>
        /// All three text helpers centre the text horizontally on bounds plus 2 px and differ only
        /// vertically: Bottom starts one text height below the bottom edge, Top ends 5 px above the
        /// top edge, and Middle is centred.
        /// </summary>
        private void DrawTextInRectBottom(Graphics g, Rectangle bounds, string text, int fontSize, string fontFamily, FontStyle fontStyle, Brush textColor)
        {
            Font font = new Font(fontFamily, fontSize, fontStyle);
            Size textSize = TextRenderer.MeasureText(text, font);
            g.DrawString(text, font, textColor, (bounds.X + (bounds.Width - textSize.Width) * 0.5f) + 2, bounds.Y + bounds.Height + textSize.Height);
        }

        private void DrawTextInRectTop(Graphics g, Rectangle bounds, string text, int fontSize, string fontFamily, FontStyle fontStyle, Brush textColor)
        {
            Font font = new Font(fontFamily, fontSize, fontStyle);
            Size textSize = TextRenderer.MeasureText(text, font);
            g.DrawString(text, font, textColor, (bounds.X + (bounds.Width - textSize.Width) * 0.5f) + 2, bounds.Y - textSize.Height - 5);
        }

        private void DrawTextInRectMiddle(Graphics g, Rectangle bounds, string text, int fontSize, string fontFamily, FontStyle fontStyle, Brush textColor)
        {
            Font font = new Font(fontFamily, fontSize, fontStyle);
            Size textSize = TextRenderer.MeasureText(text, font);
            g.DrawString(text, font, textColor, (bounds.X + (bounds.Width - textSize.Width) * 0.5f) + 2, bounds.Y + (bounds.Height - textSize.Height) * 0.5f);
        }
        #endregion
    }
}
