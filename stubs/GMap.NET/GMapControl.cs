// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls, built on WinForms.
// The control projects with Web Mercator at its fractional zoom around Position, paints its overlays (polygons,
// routes, markers through their OnRender, tooltips), the warning lines, a wind compass and a scale bar, and raises
// the marker events. Tiles are a server's and a renderer's work: it paints a plain background and fetches nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using GMap.NET.MapProviders;
using GMap.NET.ObjectModel;

namespace GMap.NET.WindowsForms
{
    /// <summary>
    /// Changes to Position, MapProvider, the overlays, their markers and the warning lines, and any
    /// Zoom change that actually moves the level, go through InvalidateOverlays, which queues a
    /// repaint on the UI thread unless HoldInvalidation is set or the window handle is not yet
    /// created. OnPaint clears HoldInvalidation, then works in layers: each overlay's polygons,
    /// then its routes, then its markers, and only after every overlay come the tooltips, the
    /// warnings, the compass and the scale. Before each marker is drawn or hit-tested, its
    /// LocalPosition is recomputed from the current view. Mouse moves compare the markers under the
    /// cursor with each marker's IsMouseOver flag to raise enter and leave. A click goes only to
    /// the topmost marker. A wheel step rounds the zoom to a whole level, moves one level up or
    /// down, and re-centres so the place under the cursor stays put. CacheLocation is not held per
    /// control but in the shared GMaps singleton.
    /// </summary>
    public delegate void MarkerClick(GMapMarker item, MouseEventArgs e);
    public delegate void MarkerEnter(GMapMarker item);
    public delegate void MarkerLeave(GMapMarker item);
    public delegate void ZoomChange(int zoom);

    public enum HelperLineOptions
    {
        DontShow
    }

    public enum ScaleModes
    {
        Fractional
    }

    public class GMapControl : UserControl
    {
        PointLatLng position;
        double zoom;
        GMapProvider mapProvider = EmptyProvider.Instance;
        readonly List<KeyValuePair<string, Color>> warnings = new List<KeyValuePair<string, Color>>();

        public GMapControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            Overlays.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (GMapOverlay o in e.NewItems)
                        o.Control = this;
                InvalidateOverlays();
            };
        }

        public event MarkerClick OnMarkerClick;
        public event MarkerEnter OnMarkerEnter;
        public event MarkerLeave OnMarkerLeave;
        /// <summary>Raised with the new zoom (whole part) whenever Zoom changes.</summary>
        public event ZoomChange onZoomChange;

        public ObservableCollectionThreadSafe<GMapOverlay> Overlays { get; } = new ObservableCollectionThreadSafe<GMapOverlay>();

        /// <summary>While true, changes of the view and of overlays do not repaint the map until the next paint (Invalidate, Refresh).</summary>
        public bool HoldInvalidation;

        public PointLatLng Position
        {
            get => position;
            set
            {
                position = new PointLatLng(Math.Max(-85.05112878, Math.Min(85.05112878, value.Lat)), value.Lng);
                InvalidateOverlays();
            }
        }

        /// <summary>Fractional zoom level, kept between MinZoom and MaxZoom.</summary>
        public double Zoom
        {
            get => zoom;
            set
            {
                double z = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (z == zoom) return;
                zoom = z;
                IsZoomChanged = true;
                onZoomChange?.Invoke((int)z);
                InvalidateOverlays();
            }
        }

        public int MinZoom { get; set; }
        public int MaxZoom { get; set; } = 24;
        /// <summary>Set by the control whenever the zoom changes; callers clear it.</summary>
        public bool IsZoomChanged { get; set; }

        public GMapProvider MapProvider
        {
            get => mapProvider;
            set
            {
                mapProvider = value ?? EmptyProvider.Instance;
                InvalidateOverlays();
            }
        }

        /// <summary>The folder of the tile cache (shared by all maps, as GMaps.Instance.PrimaryCache).</summary>
        public string CacheLocation
        {
            get => GMaps.Instance.PrimaryCache.CacheLocation;
            set => GMaps.Instance.PrimaryCache.CacheLocation = value;
        }

        public bool ForceDoubleBuffer
        {
            get => DoubleBuffered;
            set => DoubleBuffered = value;
        }

        public Color EmptyTileColor { get; set; } = Color.Navy;
        public bool MarkersEnabled { get; set; } = true;
        public bool PolygonsEnabled { get; set; } = true;
        public bool RoutesEnabled { get; set; } = true;
        public bool MouseWheelZoomEnabled { get; set; } = true;
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public bool MapScaleInfoEnabled { get; set; }
        /// <summary>When false the control takes the focus as the mouse enters it.</summary>
        public bool DisableFocusOnMouseEnter { get; set; }
        /// <summary>Map rotation in degrees; markers turn their icons by it. The projection itself is north-up.</summary>
        public float Bearing { get; set; }
        // Settings of tile loading and tile drawing, kept for the designer; this control loads no tiles and the
        // program pans the map itself (DockMap's mouse handlers), so they change nothing here.
        public bool CanDragMap { get; set; } = true;
        public bool ShowTileGridLines { get; set; }
        public bool GrayScaleMode { get; set; }
        public bool NegativeMode { get; set; }
        public int LevelsKeepInMemory { get; set; }
        public int RetryLoadTile { get; set; }
        public HelperLineOptions HelperLineOption { get; set; }
        public ScaleModes ScaleMode { get; set; }
        public Color SelectedAreaFillColor { get; set; }

        public bool ShowWarningOverlay { get; set; }
        public int WindDirection { get; set; }
        public float WindSpeedTelemetry { get; set; }
        public string WindSpeedUnits { get; set; }

        public int GetWarningMessagesCount
        {
            get { lock (warnings) return warnings.Count; }
        }

        /// <summary>Adds a line to the warnings drawn over the map while ShowWarningOverlay is set.</summary>
        public void PushWarningMessage(string text, Color? color = null)
        {
            lock (warnings) warnings.Add(new KeyValuePair<string, Color>(text, color ?? Color.Orange));
            InvalidateOverlays();
        }

        public void CleanWarningMessages()
        {
            lock (warnings) warnings.Clear();
            InvalidateOverlays();
        }

        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            PureProjection.ToPixel(point, zoom, out double x, out double y);
            PureProjection.ToPixel(position, zoom, out double cx, out double cy);
            return new GPoint((long)Math.Round(x - cx + Width / 2.0), (long)Math.Round(y - cy + Height / 2.0));
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            PureProjection.ToPixel(position, zoom, out double cx, out double cy);
            return PureProjection.FromPixel(cx + x - Width / 2.0, cy + y - Height / 2.0, zoom);
        }

        /// <summary>
        /// Moves the map to the place named. No geocoding service is reachable, so only keywords that are
        /// coordinates ("lat, lng" in degrees) are found; returns false when the place was not found.
        /// </summary>
        public bool SetPositionByKeywords(string keys)
        {
            string[] parts = (keys ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng)
                && Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180)
            {
                Position = new PointLatLng(lat, lng);
                return true;
            }
            return false;
        }

        /// <summary>Centres the markers of the overlay on the map at the largest zoom that shows them all.</summary>
        public bool ZoomAndCenterMarkers(string overlayId)
        {
            double minLat = double.MaxValue, maxLat = double.MinValue, minLng = double.MaxValue, maxLng = double.MinValue;
            foreach (GMapOverlay o in Overlays.Snapshot())
            {
                if (overlayId != null && o.Id != overlayId) continue;
                foreach (GMapMarker m in o.Markers.Snapshot())
                {
                    minLat = Math.Min(minLat, m.Position.Lat);
                    maxLat = Math.Max(maxLat, m.Position.Lat);
                    minLng = Math.Min(minLng, m.Position.Lng);
                    maxLng = Math.Max(maxLng, m.Position.Lng);
                }
            }
            if (minLat > maxLat) return false;

            Position = new PointLatLng((minLat + maxLat) / 2, (minLng + maxLng) / 2);
            int z = MaxZoom;
            for (; z > MinZoom; z--)
            {
                PureProjection.ToPixel(new PointLatLng(maxLat, minLng), z, out double x1, out double y1);
                PureProjection.ToPixel(new PointLatLng(minLat, maxLng), z, out double x2, out double y2);
                if (x2 - x1 <= Width && y2 - y1 <= Height) break;
            }
            Zoom = z;
            return true;
        }

        /// <summary>Drops what the map holds of the current provider and repaints.</summary>
        public void ReloadMap()
        {
            // MemoryCache.Clear has an empty body in this stub, so ReloadMap here only repaints;
            // in the library the memory cache holds loaded tiles and Clear empties it.
            GMaps.Instance.MemoryCache.Clear();
            InvalidateOverlays();
        }

        internal void InvalidateOverlays()
        {
            if (HoldInvalidation || !IsHandleCreated) return;
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Invalidate);
            else
                Invalidate();
        }

        /// <summary>A marker's LocalPosition is measured from the centre of the control; markers are drawn with the origin moved there.</summary>
        internal void UpdateLocalPosition(GMapMarker m)
        {
            GPoint p = FromLatLngToLocal(m.Position);
            m.LocalPosition = new Point((int)p.X - Width / 2 + m.Offset.X, (int)p.Y - Height / 2 + m.Offset.Y);
        }

        internal PointF[] ToLocal(List<PointLatLng> points)
        {
            var pts = new PointF[points.Count];
            for (int i = 0; i < pts.Length; i++)
            {
                GPoint p = FromLatLngToLocal(points[i]);
                pts[i] = new PointF(p.X, p.Y);
            }
            return pts;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            HoldInvalidation = false;
            Graphics g = e.Graphics;
            g.Clear(EmptyTileColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            GMapOverlay[] overlays = Overlays.Snapshot();
            foreach (GMapOverlay o in overlays)
            {
                if (PolygonsEnabled)
                    foreach (GMapPolygon polygon in o.Polygons.Snapshot())
                        polygon.Render(g, this);
                if (RoutesEnabled)
                    lock (o.Routes)
                        foreach (GMapRoute route in o.Routes)
                            route.Render(g, this);
                if (MarkersEnabled)
                    foreach (GMapMarker m in o.Markers.Snapshot())
                    {
                        UpdateLocalPosition(m);
                        GraphicsState state = g.Save();
                        g.TranslateTransform(Width / 2, Height / 2);
                        try { m.OnRender(g); }
                        finally { g.Restore(state); }
                    }
            }
            if (MarkersEnabled)
                foreach (GMapOverlay o in overlays)
                    foreach (GMapMarker m in o.Markers.Snapshot())
                        if (!string.IsNullOrEmpty(m.ToolTipText)
                            && (m.ToolTipMode == MarkerTooltipMode.Always || (m.ToolTipMode == MarkerTooltipMode.OnMouseOver && m.IsMouseOver)))
                            DrawToolTip(g, m);

            if (ShowWarningOverlay) DrawWarnings(g);
            DrawWindCompass(g);
            if (MapScaleInfoEnabled) DrawScale(g);
            base.OnPaint(e);
        }

        void DrawToolTip(Graphics g, GMapMarker m)
        {
            GPoint anchor = FromLatLngToLocal(m.Position);
            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            {
                SizeF size = g.MeasureString(m.ToolTipText, font);
                var box = new RectangleF(anchor.X + 14, anchor.Y - 14 - size.Height - 6, size.Width + 8, size.Height + 6);
                using (var back = new SolidBrush(Color.FromArgb(225, Color.White)))
                    g.FillRectangle(back, box);
                g.DrawRectangle(Pens.DimGray, box.X, box.Y, box.Width, box.Height);
                g.DrawString(m.ToolTipText, font, Brushes.Black, box.X + 4, box.Y + 3);
            }
        }

        void DrawWarnings(Graphics g)
        {
            KeyValuePair<string, Color>[] lines;
            lock (warnings) lines = warnings.ToArray();
            float y = 40;
            using (var font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold))
            using (var back = new SolidBrush(Color.FromArgb(150, Color.Black)))
                foreach (KeyValuePair<string, Color> line in lines)
                {
                    SizeF size = g.MeasureString(line.Key, font);
                    float x = (Width - size.Width) / 2;
                    g.FillRectangle(back, x - 6, y - 2, size.Width + 12, size.Height + 4);
                    using (var brush = new SolidBrush(line.Value))
                        g.DrawString(line.Key, font, brush, x, y);
                    y += size.Height + 8;
                }
        }

        void DrawWindCompass(Graphics g)
        {
            const float r = 30;
            float cx = Width - 50, cy = 50;
            using (var pen = new Pen(Color.White, 2))
            using (var back = new SolidBrush(Color.FromArgb(120, Color.Black)))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
            {
                g.FillEllipse(back, cx - r, cy - r, 2 * r, 2 * r);
                g.DrawEllipse(pen, cx - r, cy - r, 2 * r, 2 * r);
                SizeF n = g.MeasureString("N", font);
                g.DrawString("N", font, Brushes.White, cx - n.Width / 2, cy - r + 1);

                // The arrow flies with the wind: towards WindDirection, where the wind blows to.
                double a = (WindDirection - Bearing) * Math.PI / 180;
                float dx = (float)Math.Sin(a), dy = (float)-Math.Cos(a);
                pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                g.DrawLine(pen, cx - dx * (r - 8), cy - dy * (r - 8), cx + dx * (r - 8), cy + dy * (r - 8));

                string speed = WindSpeedTelemetry.ToString("0.0", CultureInfo.InvariantCulture) + " " + WindSpeedUnits;
                SizeF s = g.MeasureString(speed, font);
                g.FillRectangle(back, cx - s.Width / 2, cy + r + 2, s.Width, s.Height);
                g.DrawString(speed, font, Brushes.White, cx - s.Width / 2, cy + r + 2);
            }
        }

        void DrawScale(Graphics g)
        {
            double mpp = PureProjection.MetersPerPixel(position.Lat, zoom);
            double meters = Math.Pow(10, Math.Floor(Math.Log10(mpp * 120)));
            foreach (double step in new[] { 5.0, 2.0 })
                if (meters * step / mpp <= 120) { meters *= step; break; }
            float len = (float)(meters / mpp), x = 10, y = Height - 15;
            string text = meters >= 1000 ? (meters / 1000) + " km" : meters + " m";
            using (var pen = new Pen(Color.White, 2))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.DrawLine(pen, x, y, x + len, y);
                g.DrawLine(pen, x, y - 5, x, y);
                g.DrawLine(pen, x + len, y - 5, x + len, y);
                g.DrawString(text, font, Brushes.White, x + 2, y - 17);
            }
        }

        /// <summary>Markers under the point, in drawing order (the last is the top one).</summary>
        List<GMapMarker> MarkersAt(Point p)
        {
            var hits = new List<GMapMarker>();
            if (!MarkersEnabled) return hits;
            foreach (GMapOverlay o in Overlays.Snapshot())
                foreach (GMapMarker m in o.Markers.Snapshot())
                {
                    UpdateLocalPosition(m);
                    if (m.IsHitTestVisible && m.HitArea.Contains(p.X - Width / 2, p.Y - Height / 2)) hits.Add(m);
                }
            return hits;
        }

        void UpdateMouseOver(Point? p)
        {
            var over = p.HasValue ? MarkersAt(p.Value) : new List<GMapMarker>();
            bool changed = false;
            foreach (GMapOverlay o in Overlays.Snapshot())
                foreach (GMapMarker m in o.Markers.Snapshot())
                {
                    bool isOver = over.Contains(m);
                    if (isOver == m.IsMouseOver) continue;
                    m.IsMouseOver = isOver;
                    changed = true;
                    if (isOver) OnMarkerEnter?.Invoke(m);
                    else OnMarkerLeave?.Invoke(m);
                }
            if (changed) Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            UpdateMouseOver(e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            UpdateMouseOver(null);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!DisableFocusOnMouseEnter) Focus();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            List<GMapMarker> hits = MarkersAt(e.Location);
            if (hits.Count > 0) OnMarkerClick?.Invoke(hits[hits.Count - 1], e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!MouseWheelZoomEnabled || e.Delta == 0) return;
            // The place under the mouse stays under it.
            PointLatLng under = FromLocalToLatLng(e.X, e.Y);
            double before = zoom;
            Zoom = Math.Round(zoom) + Math.Sign(e.Delta);
            if (zoom == before) return;
            PureProjection.ToPixel(under, zoom, out double x, out double y);
            Position = PureProjection.FromPixel(x - (e.X - Width / 2.0), y - (e.Y - Height / 2.0), zoom);
        }
    }
}
