// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Controls
{
    public class DarkListItem
    {
        string text;

        public DarkListItem(string text)
        {
            this.text = text;
            TextColor = Colors.LightText;
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Setting it does not repaint the list; the caller invalidates it.</summary>
        public Color TextColor { get; set; }

        public object Tag { get; set; }

        internal event EventHandler TextChanged;
    }

    /// <summary>
    /// A scrolling list of text rows with single or multiple selection. Points given to IndexFromPoint are in content
    /// coordinates: a client point plus the Viewport offset.
    /// </summary>
    public class DarkListView : Control
    {
        readonly VScrollBar scrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
        List<int> selected = new List<int>();
        int anchor = -1;

        public DarkListView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
            Items = new ObservableCollection<DarkListItem>();
            Items.CollectionChanged += Items_CollectionChanged;
            scrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(scrollBar);
        }

        public event EventHandler SelectedIndicesChanged;

        public ObservableCollection<DarkListItem> Items { get; }

        /// <summary>Ascending indices of the selected rows. A new list is made on every change, so a list a caller holds stays as it was.</summary>
        public List<int> SelectedIndices { get { return selected; } }

        public bool MultiSelect { get; set; }

        public Rectangle Viewport
        {
            get { return new Rectangle(0, scrollBar.Visible ? scrollBar.Value : 0, ContentWidth, ClientSize.Height); }
        }

        /// <summary>The mouse position in content coordinates.</summary>
        public Point OffsetMousePosition
        {
            get
            {
                Point p = PointToClient(Cursor.Position);
                Rectangle view = Viewport;
                return new Point(p.X + view.Left, p.Y + view.Top);
            }
        }

        /// <summary>
        /// This stub derives the row height from the font, with a floor of 20 pixels, and it cannot
        /// be set; in DarkUI, ItemHeight is a settable property that starts at 20.
        /// </summary>
        int ItemHeight { get { return Math.Max(20, Font.Height + 6); } }

        int ContentWidth { get { return ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0); } }

        public int IndexFromPoint(Point point)
        {
            int y = point.Y - Padding.Top;
            if (y < 0 || point.X < 0 || point.X >= ContentWidth)
                return -1;
            int index = y / ItemHeight;
            return index < Items.Count ? index : -1;
        }

        /// <summary>Selects only this row and scrolls it into view; an index outside the list is ignored.</summary>
        public void SelectItem(int index)
        {
            if (index < 0 || index >= Items.Count)
                return;
            anchor = index;
            SetSelection(new List<int> { index });
            EnsureVisible(index);
        }

        public void VScrollTo(int value)
        {
            if (!scrollBar.Visible)
                return;
            scrollBar.Value = Math.Max(scrollBar.Minimum, Math.Min(value, MaxScroll));
        }

        int MaxScroll { get { return Math.Max(0, scrollBar.Maximum - scrollBar.LargeChange + 1); } }

        void EnsureVisible(int index)
        {
            int top = Padding.Top + index * ItemHeight;
            Rectangle view = Viewport;
            if (top < view.Top)
                VScrollTo(top);
            else if (top + ItemHeight > view.Bottom)
                VScrollTo(top + ItemHeight - view.Height);
        }

        void SetSelection(List<int> indices)
        {
            indices = indices.Distinct().OrderBy(i => i).ToList();
            bool changed = !indices.SequenceEqual(selected);
            selected = indices;
            Invalidate();
            if (changed)
                SelectedIndicesChanged?.Invoke(this, EventArgs.Empty);
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (DarkListItem item in e.OldItems)
                    item.TextChanged -= Item_TextChanged;
            if (e.NewItems != null)
                foreach (DarkListItem item in e.NewItems)
                    item.TextChanged += Item_TextChanged;

            // Keep the selection on the same rows as they move.
            List<int> next = selected;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    next = selected.Select(i => i >= e.NewStartingIndex ? i + e.NewItems.Count : i).ToList();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    next = selected.Where(i => i < e.OldStartingIndex || i >= e.OldStartingIndex + e.OldItems.Count)
                        .Select(i => i > e.OldStartingIndex ? i - e.OldItems.Count : i).ToList();
                    break;
                case NotifyCollectionChangedAction.Reset:
                    next = new List<int>();
                    anchor = -1;
                    break;
            }
            UpdateScrollBar();
            if (next != selected)
                SetSelection(next);
            else
                Invalidate();
        }

        void Item_TextChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        void UpdateScrollBar()
        {
            int contentHeight = Padding.Vertical + Items.Count * ItemHeight;
            int viewHeight = Math.Max(1, ClientSize.Height);
            scrollBar.Visible = contentHeight > viewHeight;
            scrollBar.Minimum = 0;
            scrollBar.Maximum = Math.Max(0, contentHeight - 1);
            scrollBar.LargeChange = viewHeight;
            scrollBar.SmallChange = ItemHeight;
            if (scrollBar.Value > MaxScroll)
                scrollBar.Value = MaxScroll;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateScrollBar();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateScrollBar();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The selection changes before MouseDown handlers run, so they see the clicked row selected.
            Focus();
            Rectangle view = Viewport;
            int index = IndexFromPoint(new Point(e.X + view.Left, e.Y + view.Top));
            if (index >= 0)
            {
                if (e.Button == MouseButtons.Left && MultiSelect && (ModifierKeys & Keys.Shift) != 0 && anchor >= 0)
                {
                    int from = Math.Min(anchor, index), to = Math.Max(anchor, index);
                    SetSelection(Enumerable.Range(from, to - from + 1).ToList());
                }
                else if (e.Button == MouseButtons.Left && MultiSelect && (ModifierKeys & Keys.Control) != 0)
                {
                    anchor = index;
                    SetSelection(selected.Contains(index) ? selected.Where(i => i != index).ToList() : selected.Concat(new[] { index }).ToList());
                }
                else if (e.Button == MouseButtons.Left || !selected.Contains(index))
                {
                    anchor = index;
                    SetSelection(new List<int> { index });
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            VScrollTo(Viewport.Top - e.Delta / 120 * ItemHeight * 3);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (Items.Count == 0 || (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down))
                return;
            int current = selected.Count > 0 ? (e.KeyCode == Keys.Up ? selected.First() : selected.Last()) : -1;
            SelectItem(Math.Max(0, Math.Min(Items.Count - 1, e.KeyCode == Keys.Up ? current - 1 : current + 1)));
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            using (var back = new SolidBrush(BackColor))
                g.FillRectangle(back, ClientRectangle);

            Rectangle view = Viewport;
            int height = ItemHeight;
            int first = Math.Max(0, (view.Top - Padding.Top) / height);
            int last = Math.Min(Items.Count - 1, (view.Bottom - Padding.Top) / height);
            Color selection = Focused ? Colors.BlueSelection : Colors.GreySelection;
            for (int i = first; i <= last; i++)
            {
                var row = new Rectangle(0, Padding.Top + i * height - view.Top, view.Width, height);
                if (selected.Contains(i))
                    using (var brush = new SolidBrush(selection))
                        g.FillRectangle(brush, row);
                var textRect = new Rectangle(row.X + Padding.Left + 2, row.Y, row.Width - Padding.Horizontal - 4, row.Height);
                TextRenderer.DrawText(g, Items[i].Text ?? "", Font, textRect, Enabled ? Items[i].TextColor : Colors.DisabledText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.ExpandTabs | TextFormatFlags.NoPrefix);
            }
        }
    }
}
