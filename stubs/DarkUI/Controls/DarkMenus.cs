// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Controls
{
    public class DarkContextMenu : ContextMenuStrip
    {
        public DarkContextMenu()
        {
            Renderer = new DarkMenuRenderer();
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }
    }

    public class DarkToolStrip : ToolStrip
    {
        public DarkToolStrip()
        {
            Renderer = new DarkMenuRenderer();
            GripStyle = ToolStripGripStyle.Hidden;
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }
    }

    /// <summary>
    /// Paints tool strips and their drop-downs. Drop-downs take the palette as it is at paint time (they are outside the
    /// control tree that the program recolours); the strip itself keeps its own BackColor and ForeColor.
    /// </summary>
    class DarkMenuRenderer : ToolStripRenderer
    {
        static Color Back(ToolStrip strip)
        {
            return strip is ToolStripDropDown ? Colors.GreyBackground : strip.BackColor;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (var brush = new SolidBrush(Back(e.ToolStrip)))
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (!(e.ToolStrip is ToolStripDropDown))
                return;
            using (var pen = new Pen(Colors.LightBorder))
                e.Graphics.DrawRectangle(pen, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            using (var brush = new SolidBrush(Back(e.ToolStrip)))
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            FillItem(e, e.Item.Selected && e.Item.Enabled || e.Item.Pressed);
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            bool isChecked = e.Item is ToolStripButton button && button.Checked;
            FillItem(e, e.Item.Selected || e.Item.Pressed || isChecked);
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            FillItem(e, e.Item.Selected || e.Item.Pressed);
        }

        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
        {
            FillItem(e, e.Item.Selected || e.Item.Pressed);
        }

        static void FillItem(ToolStripItemRenderEventArgs e, bool highlighted)
        {
            if (!highlighted)
                return;
            var bounds = new Rectangle(Point.Empty, e.Item.Size);
            if (e.ToolStrip is ToolStripDropDown)
                bounds.Inflate(-2, 0);
            using (var brush = new SolidBrush(Colors.GreySelection))
                e.Graphics.FillRectangle(brush, bounds);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // An item coloured on purpose (ForeColor differing from its strip's) keeps its colour.
            if (!e.Item.Enabled)
                e.TextColor = Colors.DisabledText;
            else if (e.Item.ForeColor == e.ToolStrip.ForeColor)
                e.TextColor = e.ToolStrip is ToolStripDropDown ? Colors.LightText : e.ToolStrip.ForeColor;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = e.Item != null && !e.Item.Enabled ? Colors.DisabledText : Colors.LightText;
            base.OnRenderArrow(e);
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            var box = new Rectangle(e.ImageRectangle.X - 2, e.ImageRectangle.Y - 2, e.ImageRectangle.Width + 3, e.ImageRectangle.Height + 3);
            using (var brush = new SolidBrush(Colors.BlueSelection))
                e.Graphics.FillRectangle(brush, box);
            if (e.Image != null)
            {
                base.OnRenderItemCheck(e);
                return;
            }
            // No check image: draw the tick.
            using (var pen = new Pen(Colors.LightText, 2))
            {
                int x = box.X + 3, y = box.Y + box.Height / 2;
                e.Graphics.DrawLines(pen, new[] { new Point(x, y), new Point(x + 3, y + 3), new Point(box.Right - 3, box.Y + 4) });
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            using (var pen = new Pen(Colors.LightBorder))
            {
                if (e.Vertical)
                {
                    int x = e.Item.Width / 2;
                    e.Graphics.DrawLine(pen, x, 3, x, e.Item.Height - 3);
                }
                else
                {
                    int y = e.Item.Height / 2;
                    e.Graphics.DrawLine(pen, 25, y, e.Item.Width - 3, y);
                }
            }
        }
    }
}
