// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Docking
{
    /// <summary>
    /// One area of a DarkDockPanel: the middle (Dock Fill) or a side (Dock Left, Right or Bottom). Its child controls are
    /// its DarkDockGroups, stacked top to bottom at the sides and left to right at the bottom; every group but the last
    /// keeps its own height (width at the bottom), the last takes the rest. The inner edge and the gaps between groups
    /// are grips: dragging them resizes the region or the group before the gap. Side regions hide while empty.
    /// </summary>
    class DarkDockRegion : Panel
    {
        const int Grip = 4;
        const int MinSize = 40;
        readonly List<DarkDockGroup> groups = new List<DarkDockGroup>();
        bool layingOut;
        int dragGroup = -2; // -2: no drag, -1: the region's edge, n: the group before gap n
        Point dragStart;
        int dragStartSize;

        public DarkDockRegion(DarkDockArea area)
        {
            DockArea = area;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            switch (area)
            {
                case DarkDockArea.Left:
                    Dock = DockStyle.Left;
                    Width = 300;
                    Padding = new Padding(0, 0, Grip, 0);
                    break;
                case DarkDockArea.Right:
                    Dock = DockStyle.Right;
                    Width = 300;
                    Padding = new Padding(Grip, 0, 0, 0);
                    break;
                case DarkDockArea.Bottom:
                    Dock = DockStyle.Bottom;
                    Height = 200;
                    Padding = new Padding(0, Grip, 0, 0);
                    break;
                default:
                    Dock = DockStyle.Fill;
                    break;
            }
            Visible = area == DarkDockArea.Document;
        }

        internal DarkDockArea DockArea { get; }

        internal List<DarkDockGroup> Groups { get { return groups; } }

        bool Horizontal { get { return DockArea == DarkDockArea.Bottom; } }

        internal DarkDockGroup AddGroup()
        {
            var group = new DarkDockGroup(this);
            groups.Add(group);
            Controls.Add(group);
            Visible = true;
            PerformLayout();
            return group;
        }

        internal void RemoveGroup(DarkDockGroup group)
        {
            groups.Remove(group);
            Controls.Remove(group);
            group.Dispose();
            if (groups.Count == 0 && DockArea != DarkDockArea.Document)
                Visible = false;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (layingOut)
                return;
            layingOut = true;
            try
            {
                Rectangle area = DisplayRectangle;
                int start = Horizontal ? area.Left : area.Top;
                int end = Horizontal ? area.Right : area.Bottom;
                int pos = start;
                for (int i = 0; i < groups.Count; i++)
                {
                    int after = groups.Count - 1 - i;
                    int size;
                    if (after == 0)
                        size = end - pos;
                    else
                    {
                        int wanted = Horizontal ? groups[i].Width : groups[i].Height;
                        int room = end - pos - after * (MinSize + Grip);
                        size = Math.Min(Math.Max(wanted, MinSize), room);
                    }
                    size = Math.Max(1, size);
                    groups[i].Bounds = Horizontal ? new Rectangle(pos, area.Top, size, area.Height) : new Rectangle(area.Left, pos, area.Width, size);
                    pos += size + Grip;
                }
            }
            finally
            {
                layingOut = false;
            }
        }

        /// <summary>-1 for the region's edge, n for the gap after group n, -2 for neither.</summary>
        int HitGrip(Point p)
        {
            Rectangle area = DisplayRectangle;
            if (DockArea != DarkDockArea.Document && !area.Contains(p))
                return -1;
            for (int i = 0; i < groups.Count - 1; i++)
            {
                Rectangle b = groups[i].Bounds;
                if (Horizontal ? p.X >= b.Right && p.X < b.Right + Grip : p.Y >= b.Bottom && p.Y < b.Bottom + Grip)
                    return i;
            }
            return -2;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            dragGroup = HitGrip(e.Location);
            dragStart = PointToScreen(e.Location);
            if (dragGroup == -1)
                dragStartSize = DockArea == DarkDockArea.Bottom ? Height : Width;
            else if (dragGroup >= 0)
                dragStartSize = Horizontal ? groups[dragGroup].Width : groups[dragGroup].Height;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragGroup == -2)
            {
                int hit = HitGrip(e.Location);
                bool vertical = hit == -1 ? DockArea != DarkDockArea.Bottom : Horizontal;
                Cursor = hit == -2 ? Cursors.Default : vertical ? Cursors.SizeWE : Cursors.SizeNS;
                return;
            }
            Point now = PointToScreen(e.Location);
            int dx = now.X - dragStart.X, dy = now.Y - dragStart.Y;
            if (dragGroup == -1)
            {
                Size limit = Parent != null ? Parent.ClientSize : Size;
                switch (DockArea)
                {
                    case DarkDockArea.Left:
                        Width = Clamp(dragStartSize + dx, limit.Width);
                        break;
                    case DarkDockArea.Right:
                        Width = Clamp(dragStartSize - dx, limit.Width);
                        break;
                    case DarkDockArea.Bottom:
                        Height = Clamp(dragStartSize - dy, limit.Height);
                        break;
                }
            }
            else if (dragGroup < groups.Count)
            {
                if (Horizontal)
                    groups[dragGroup].Width = Math.Max(MinSize, dragStartSize + dx);
                else
                    groups[dragGroup].Height = Math.Max(MinSize, dragStartSize + dy);
            }
        }

        static int Clamp(int size, int limit)
        {
            return Math.Max(MinSize, Math.Min(size, limit - MinSize));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragGroup = -2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DockArea == DarkDockArea.Document)
                return;
            using (var brush = new SolidBrush(Colors.DarkBorder))
            {
                Rectangle area = DisplayRectangle;
                if (DockArea == DarkDockArea.Left)
                    e.Graphics.FillRectangle(brush, area.Right, 0, Grip, Height);
                else if (DockArea == DarkDockArea.Right)
                    e.Graphics.FillRectangle(brush, 0, 0, Grip, Height);
                else
                    e.Graphics.FillRectangle(brush, 0, 0, Width, Grip);
            }
        }
    }
}
