// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls.
// What a map overlay holds: markers, routes and polygons, drawn by the control in its own projection.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Text;
using GMap.NET.ObjectModel;

namespace GMap.NET.WindowsForms
{
    public enum MarkerTooltipMode
    {
        OnMouseOver,
        Never,
        Always
    }

    /// <summary>One layer of the map. The control draws its overlays in the order of its Overlays list.</summary>
    public class GMapOverlay
    {
        public GMapOverlay(string id)
        {
            Id = id;
            Markers.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (GMapMarker m in e.NewItems)
                    {
                        m.Overlay = this;
                        Control?.UpdateLocalPosition(m);
                    }
                Control?.InvalidateOverlays();
            };
            NotifyCollectionChangedEventHandler refresh = (s, e) => Control?.InvalidateOverlays();
            Routes.CollectionChanged += refresh;
            Polygons.CollectionChanged += refresh;
        }

        public string Id { get; }

        /// <summary>The map this overlay belongs to; null until it is added to a control's Overlays.</summary>
        public GMapControl Control { get; internal set; }

        public ObservableCollectionThreadSafe<GMapMarker> Markers { get; } = new ObservableCollectionThreadSafe<GMapMarker>();
        public ObservableCollectionThreadSafe<GMapRoute> Routes { get; } = new ObservableCollectionThreadSafe<GMapRoute>();
        public ObservableCollectionThreadSafe<GMapPolygon> Polygons { get; } = new ObservableCollectionThreadSafe<GMapPolygon>();

        public void Clear()
        {
            Markers.Clear();
            Routes.Clear();
            Polygons.Clear();
        }
    }

    /// <summary>
    /// A thing drawn at a map position. Before each OnRender the control sets LocalPosition to the
    /// position in pixels from the control's centre plus Offset; the rectangle LocalPosition/Size is
    /// the hit area.
    /// </summary>
    public abstract class GMapMarker
    {
        PointLatLng position;

        protected GMapMarker(PointLatLng pos)
        {
            position = pos;
        }

        public GMapOverlay Overlay { get; internal set; }

        public PointLatLng Position
        {
            get => position;
            set
            {
                position = value;
                GMapControl map = Overlay?.Control;
                if (map != null)
                {
                    map.UpdateLocalPosition(this);
                    map.InvalidateOverlays();
                }
            }
        }

        public Point LocalPosition { get; set; }
        public Size Size { get; set; }
        public Point Offset { get; set; }
        public string ToolTipText { get; set; }
        public MarkerTooltipMode ToolTipMode = MarkerTooltipMode.OnMouseOver;
        public bool IsHitTestVisible = true;
        public object Tag;

        internal bool IsMouseOver;
        internal Rectangle HitArea => new Rectangle(LocalPosition, Size);

        public virtual void OnRender(Graphics g)
        {
        }

        /// <summary>
        /// Renders a caption in white bold text, shrunk until it fits a circle of diameter wprad,
        /// into a bitmap of the text's size, which callers centre on the marker.
        /// </summary>
        protected Bitmap MakeCaption(string caption, int wprad, out SizeF size)
        {
            using (var measure = new Bitmap(1, 1))
            using (Graphics mg = Graphics.FromImage(measure))
            {
                float em = 9f;
                Font font = new Font(FontFamily.GenericSansSerif, em, FontStyle.Bold);
                size = mg.MeasureString(caption, font);
                while (size.Width > wprad - 4 && em > 5f)
                {
                    font.Dispose();
                    em -= 0.5f;
                    font = new Font(FontFamily.GenericSansSerif, em, FontStyle.Bold);
                    size = mg.MeasureString(caption, font);
                }
                var bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height)));
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    g.DrawString(caption, font, Brushes.White, 0, 0);
                }
                font.Dispose();
                return bitmap;
            }
        }
    }

    /// <summary>A line through points, drawn with Stroke.</summary>
    public class GMapRoute
    {
        public GMapRoute(string name)
        {
            Name = name;
        }

        public GMapRoute(IEnumerable<PointLatLng> points, string name) : this(name)
        {
            Points.AddRange(points);
        }

        public string Name { get; set; }
        public List<PointLatLng> Points { get; } = new List<PointLatLng>();
        public Pen Stroke { get; set; } = new Pen(Color.FromArgb(144, Color.MidnightBlue), 5);
        public bool RenderAsSpline { get; set; }
        /// <summary>Label each drawn leg with its length.</summary>
        public bool RenderDistances { get; set; }
        /// <summary>Units of the leg labels: 0 metric (m, km), otherwise imperial (ft, mi).</summary>
        public int DistanceDisplayUnits { get; set; }
        /// <summary>Index of the leg (Points[i] to Points[i+1]) not to draw; -1 draws all.</summary>
        public int RouteNoDrawIndex { get; set; } = -1;

        /// <summary>Length along the points in kilometres (great-circle legs).</summary>
        public double Distance
        {
            get
            {
                var projection = new PureProjection();
                double km = 0;
                for (int i = 1; i < Points.Count; i++)
                    km += projection.GetDistance(Points[i - 1], Points[i]);
                return km;
            }
        }

        internal void Render(Graphics g, GMapControl map)
        {
            if (Points.Count < 2) return;
            PointF[] pts = map.ToLocal(Points);
            if (RenderAsSpline && pts.Length > 2)
            {
                g.DrawCurve(Stroke, pts);
                return;
            }
            var projection = new PureProjection();
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                if (i == RouteNoDrawIndex) continue;
                g.DrawLine(Stroke, pts[i], pts[i + 1]);
                if (RenderDistances)
                    DrawLegLabel(g, projection.GetDistance(Points[i], Points[i + 1]) * 1000,
                        new PointF((pts[i].X + pts[i + 1].X) / 2, (pts[i].Y + pts[i + 1].Y) / 2));
            }
        }

        void DrawLegLabel(Graphics g, double meters, PointF at)
        {
            string text;
            if (DistanceDisplayUnits == 0)
                text = meters < 1000 ? $"{meters:0} m" : $"{meters / 1000:0.00} km";
            else
            {
                double feet = meters * 3.28084;
                text = feet < 5280 ? $"{feet:0} ft" : $"{feet / 5280:0.00} mi";
            }
            using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
            using (var back = new SolidBrush(Color.FromArgb(160, Color.Black)))
            {
                SizeF size = g.MeasureString(text, font);
                var box = new RectangleF(at.X - size.Width / 2, at.Y - size.Height / 2, size.Width, size.Height);
                g.FillRectangle(back, box);
                g.DrawString(text, font, Brushes.White, box.Location);
            }
        }
    }

    /// <summary>A closed area, filled with Fill and outlined with Stroke.</summary>
    public class GMapPolygon
    {
        public GMapPolygon(List<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
            Name = name;
        }

        public string Name { get; set; }
        public List<PointLatLng> Points { get; }
        public Brush Fill { get; set; } = new SolidBrush(Color.FromArgb(155, Color.MidnightBlue));
        public Pen Stroke { get; set; } = new Pen(Color.MidnightBlue, 5);

        internal void Render(Graphics g, GMapControl map)
        {
            if (Points.Count < 3) return;
            PointF[] pts = map.ToLocal(Points);
            g.FillPolygon(Fill, pts);
            g.DrawPolygon(Stroke, pts);
        }
    }
}

namespace GMap.NET.WindowsForms.Markers
{
    /// <summary>A small cross at the position.</summary>
    public class GMarkerCross : GMapMarker
    {
        public GMarkerCross(PointLatLng p) : base(p)
        {
            IsHitTestVisible = false;
        }

        public override void OnRender(Graphics g)
        {
            using (var pen = new Pen(Color.Red, 1))
            {
                g.DrawLine(pen, LocalPosition.X - 5, LocalPosition.Y, LocalPosition.X + 5, LocalPosition.Y);
                g.DrawLine(pen, LocalPosition.X, LocalPosition.Y - 5, LocalPosition.X, LocalPosition.Y + 5);
            }
        }
    }
}
