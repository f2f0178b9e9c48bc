// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Docking
{
    /// <summary>Anything a DarkDockPanel can hold. Its Parent, while docked, is the DarkDockGroup that shows it.</summary>
    public class DarkDockContent : UserControl
    {
        string dockText;

        public DarkDockContent()
        {
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }

        /// <summary>The title shown in headers and tabs.</summary>
        public string DockText
        {
            get { return dockText; }
            set
            {
                dockText = value;
                Invalidate();
                DockGroup?.Invalidate();
            }
        }

        public DarkDockArea DefaultDockArea { get; set; }

        /// <summary>The key a saved layout names this content by.</summary>
        public string SerializationKey { get; set; }

        /// <summary>The panel this content is docked in; null when it is not docked.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DarkDockPanel DockPanel { get; internal set; }

        internal DarkDockGroup DockGroup { get; set; }

        internal bool IsActive { get { return DockPanel != null && DockPanel.ActiveContent == this; } }

        internal string Title { get { return string.IsNullOrEmpty(DockText) ? Name : DockText; } }

        /// <summary>Raised when Close takes the content out of its panel.</summary>
        public event EventHandler WindowClosed;

        /// <summary>Takes the content out of its panel.</summary>
        public virtual void Close()
        {
            if (DockPanel == null)
                return;
            DockPanel.RemoveContent(this);
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Brings the content to the front of its group, makes it the active content and focuses it.</summary>
        public new void Select()
        {
            if (DockPanel != null)
                DockPanel.ActiveContent = this;
            base.Select();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (DockPanel != null)
                DockPanel.ActiveContent = this;
        }
    }

    /// <summary>A document: docked in the middle as a tab.</summary>
    public class DarkDocument : DarkDockContent
    {
        public DarkDocument()
        {
            DefaultDockArea = DarkDockArea.Document;
        }
    }

    /// <summary>A tool window: docked at a side, with a 25-pixel header showing DockText and a close button at the right.</summary>
    public class DarkToolWindow : DarkDockContent
    {
        const int HeaderHeight = 25;

        public DarkToolWindow()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            DefaultDockArea = DarkDockArea.Left;
            Padding = new Padding(0, HeaderHeight, 0, 0);
        }

        Rectangle CloseButtonRect { get { return new Rectangle(Width - 22, (HeaderHeight - 15) / 2, 15, 15); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var header = new Rectangle(0, 0, Width, HeaderHeight);
            using (var brush = new SolidBrush(IsActive ? Colors.BlueBackground : Colors.HeaderBackground))
                g.FillRectangle(brush, header);
            using (var pen = new Pen(Colors.DarkBorder))
                g.DrawLine(pen, 0, HeaderHeight - 1, Width, HeaderHeight - 1);
            TextRenderer.DrawText(g, DockText ?? "", Font, new Rectangle(5, 0, Width - 35, HeaderHeight), Colors.LightText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            if (DockPanel != null)
            {
                Rectangle x = CloseButtonRect;
                x.Inflate(-4, -4);
                using (var pen = new Pen(Colors.LightText, 1.6f))
                {
                    g.DrawLine(pen, x.Left, x.Top, x.Right, x.Bottom);
                    g.DrawLine(pen, x.Left, x.Bottom, x.Right, x.Top);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && DockPanel != null && e.Y < HeaderHeight)
            {
                if (CloseButtonRect.Contains(e.Location))
                {
                    Close();
                    return;
                }
                Select();
            }
            base.OnMouseDown(e);
        }
    }
}
