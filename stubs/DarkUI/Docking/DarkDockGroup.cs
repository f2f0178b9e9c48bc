// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Docking
{
    /// <summary>
    /// Holds contents as its child controls and shows one at a time. With more than one it draws a strip of tabs: at the
    /// top in the document region, at the bottom elsewhere (tool windows draw their own header at the top).
    /// </summary>
    public class DarkDockGroup : Panel
    {
        const int TabHeight = 24;
        const int CloseSize = 14;
        readonly List<DarkDockContent> contents = new List<DarkDockContent>();

        internal DarkDockGroup(DarkDockRegion region)
        {
            DockRegion = region;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        internal DarkDockRegion DockRegion { get; }

        internal List<DarkDockContent> Contents { get { return contents; } }

        internal DarkDockContent VisibleContent { get; private set; }

        bool TabsAtTop { get { return DockRegion.DockArea == DarkDockArea.Document; } }

        internal void AddContent(DarkDockContent content)
        {
            contents.Add(content);
            content.DockGroup = this;
            content.Dock = DockStyle.Fill;
            content.Visible = false;
            Controls.Add(content);
            SetVisibleContent(content);
            UpdateTabStrip();
        }

        internal void RemoveContent(DarkDockContent content)
        {
            int index = contents.IndexOf(content);
            if (index < 0)
                return;
            contents.RemoveAt(index);
            Controls.Remove(content);
            content.DockGroup = null;
            content.Visible = true;
            if (VisibleContent == content)
                SetVisibleContent(contents.Count > 0 ? contents[System.Math.Min(index, contents.Count - 1)] : null);
            UpdateTabStrip();
        }

        internal void SetVisibleContent(DarkDockContent content)
        {
            VisibleContent = content;
            foreach (var c in contents)
                c.Visible = c == content;
            Invalidate();
        }

        void UpdateTabStrip()
        {
            if (contents.Count < 2)
                Padding = Padding.Empty;
            else
                Padding = TabsAtTop ? new Padding(0, TabHeight, 0, 0) : new Padding(0, 0, 0, TabHeight);
            Invalidate();
        }

        List<Rectangle> TabRects()
        {
            var rects = new List<Rectangle>();
            int x = 0;
            int y = TabsAtTop ? 0 : Height - TabHeight;
            foreach (var c in contents)
            {
                int width = TextRenderer.MeasureText(c.Title ?? "", Font).Width + 16 + (TabsAtTop ? CloseSize + 4 : 0);
                rects.Add(new Rectangle(x, y, width, TabHeight));
                x += width;
            }
            return rects;
        }

        static Rectangle CloseRect(Rectangle tab)
        {
            return new Rectangle(tab.Right - CloseSize - 6, tab.Top + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (contents.Count < 2)
                return;
            var g = e.Graphics;
            var strip = new Rectangle(0, TabsAtTop ? 0 : Height - TabHeight, Width, TabHeight);
            using (var brush = new SolidBrush(Colors.MediumBackground))
                g.FillRectangle(brush, strip);
            List<Rectangle> rects = TabRects();
            for (int i = 0; i < contents.Count; i++)
            {
                var content = contents[i];
                Rectangle tab = rects[i];
                Color back = content == VisibleContent ? (content.IsActive ? Colors.BlueBackground : Colors.GreyBackground) : Colors.DarkBackground;
                using (var brush = new SolidBrush(back))
                    g.FillRectangle(brush, tab);
                using (var pen = new Pen(Colors.DarkBorder))
                    g.DrawLine(pen, tab.Right - 1, tab.Top, tab.Right - 1, tab.Bottom);
                var textRect = new Rectangle(tab.X + 8, tab.Y, tab.Width - 16 - (TabsAtTop ? CloseSize + 4 : 0), tab.Height);
                TextRenderer.DrawText(g, content.Title ?? "", Font, textRect, content == VisibleContent ? Colors.LightText : Colors.DisabledText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (TabsAtTop)
                {
                    Rectangle x = CloseRect(tab);
                    x.Inflate(-3, -3);
                    using (var pen = new Pen(Colors.LightText, 1.4f))
                    {
                        g.DrawLine(pen, x.Left, x.Top, x.Right, x.Bottom);
                        g.DrawLine(pen, x.Left, x.Bottom, x.Right, x.Top);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || contents.Count < 2)
                return;
            List<Rectangle> rects = TabRects();
            for (int i = 0; i < rects.Count; i++)
            {
                if (!rects[i].Contains(e.Location))
                    continue;
                var content = contents[i];
                if (TabsAtTop && CloseRect(rects[i]).Contains(e.Location))
                    content.Close();
                else
                    content.Select();
                return;
            }
        }
    }
}
