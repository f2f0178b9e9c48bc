// Stand-in for the OxyPlot WinForms plot view, which no package registry here serves: only the members this program calls,
// built on WinForms over OxyPlot.Core (served). It updates its model, forwards the mouse to the plot controller
// (pan, zoom, tracker) and paints the model through a small GDI+ render context.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control, IPlotView
    {
        PlotModel model;
        readonly PlotController controller = new PlotController();
        OxyRect? zoomRectangle;
        TrackerHitResult tracker;

        public PlotView()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
        }

        public Cursor PanCursor { get; set; } = Cursors.Hand;
        public Cursor ZoomHorizontalCursor { get; set; } = Cursors.SizeWE;
        public Cursor ZoomRectangleCursor { get; set; } = Cursors.SizeNWSE;
        public Cursor ZoomVerticalCursor { get; set; } = Cursors.SizeNS;

        /// <summary>The plot shown; a model can be shown by one view at a time.</summary>
        public PlotModel Model
        {
            get => model;
            set
            {
                if (model == value) return;
                if (model != null) ((IPlotModel)model).AttachPlotView(null);
                model = value;
                if (model != null) ((IPlotModel)model).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;
        Model IView.ActualModel => model;
        public IController ActualController => controller;
        public OxyRect ClientArea => new OxyRect(0, 0, ClientSize.Width, ClientSize.Height);

        /// <summary>Updates the model (its data too when updateData) and repaints; callable from any thread.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (model != null)
                lock (model.SyncRoot)
                    ((IPlotModel)model).Update(updateData);
            if (!IsHandleCreated) return;
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Invalidate);
            else
                Invalidate();
        }

        public void SetCursorType(CursorType cursorType)
        {
            switch (cursorType)
            {
                case CursorType.Pan: Cursor = PanCursor; break;
                case CursorType.ZoomRectangle: Cursor = ZoomRectangleCursor; break;
                case CursorType.ZoomHorizontal: Cursor = ZoomHorizontalCursor; break;
                case CursorType.ZoomVertical: Cursor = ZoomVerticalCursor; break;
                default: Cursor = Cursors.Arrow; break;
            }
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
            zoomRectangle = rectangle;
            Invalidate();
        }

        public void HideZoomRectangle()
        {
            zoomRectangle = null;
            Invalidate();
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            tracker = trackerHitResult;
            Invalidate();
        }

        public void HideTracker()
        {
            tracker = null;
            Invalidate();
        }

        public void SetClipboardText(string text)
        {
            try { Clipboard.SetText(text); }
            catch (Exception) { } // no clipboard (for example without a display)
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (model == null) return;
            var rc = new GdiRenderContext(e.Graphics);
            lock (model.SyncRoot)
                ((IPlotModel)model).Render(rc, ClientArea);

            if (zoomRectangle.HasValue)
            {
                OxyRect r = zoomRectangle.Value;
                rc.DrawRectangle(r, OxyColor.FromAColor(40, OxyColors.SteelBlue), OxyColors.SteelBlue, 1, EdgeRenderingMode.Automatic);
            }
            if (tracker != null)
            {
                string text = tracker.ToString();
                OxySize size = rc.MeasureText(text, null, 12, FontWeights.Normal);
                var box = new OxyRect(tracker.Position.X + 8, tracker.Position.Y - size.Height - 12, size.Width + 8, size.Height + 6);
                rc.DrawRectangle(box, OxyColor.FromAColor(230, OxyColors.LightYellow), OxyColors.Black, 1, EdgeRenderingMode.Automatic);
                rc.DrawText(new ScreenPoint(box.Left + 4, box.Top + 3), text, OxyColors.Black, null, 12, FontWeights.Normal, 0, HorizontalAlignment.Left, VerticalAlignment.Top, null);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Capture = true;
            controller.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = Button(e.Button),
                ClickCount = e.Clicks,
                Position = new ScreenPoint(e.X, e.Y),
                ModifierKeys = Keys()
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            controller.HandleMouseMove(this, new OxyMouseEventArgs { Position = new ScreenPoint(e.X, e.Y), ModifierKeys = Keys() });
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Capture = false;
            controller.HandleMouseUp(this, new OxyMouseEventArgs { Position = new ScreenPoint(e.X, e.Y), ModifierKeys = Keys() });
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            controller.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = new ScreenPoint(e.X, e.Y), ModifierKeys = Keys() });
        }

        static OxyMouseButton Button(MouseButtons b) =>
            b == MouseButtons.Left ? OxyMouseButton.Left
            : b == MouseButtons.Middle ? OxyMouseButton.Middle
            : b == MouseButtons.Right ? OxyMouseButton.Right
            : OxyMouseButton.None;

        static OxyModifierKeys Keys()
        {
            var keys = OxyModifierKeys.None;
            if ((ModifierKeys & System.Windows.Forms.Keys.Shift) != 0) keys |= OxyModifierKeys.Shift;
            if ((ModifierKeys & System.Windows.Forms.Keys.Control) != 0) keys |= OxyModifierKeys.Control;
            if ((ModifierKeys & System.Windows.Forms.Keys.Alt) != 0) keys |= OxyModifierKeys.Alt;
            return keys;
        }
    }
}
