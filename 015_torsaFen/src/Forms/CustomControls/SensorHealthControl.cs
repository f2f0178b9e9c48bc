/*
 * A toolbar button that paints four sensor icons side by side (gyro, accel, compass and baro),
 * each colored from its enabled, health and warning flags. The health setters and SetPiece
 * invalidate only when a value changes, so repeated updates with the same state don't repaint.
 * Per-piece tooltips replace the button's own ToolTipText: once SetPiece stores a tip, the
 * built-in tip is blanked and a separate ToolTip is shown under the piece the mouse is over, until
 * ClearPieces restores the general text. The Piece value doubles as the index into the warning and
 * pieceTips arrays and as the result of pieceAt.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
	public class SensorHealthControl : ToolStripButton
	{
		/// <summary>
		/// Which segment of the indicator a hover refers to.
		/// </summary>
		public enum Piece
		{
			/// <summary>
			/// Ordinals 0 to 3 index warning and pieceTips and match the pieceAt ranges, so this
			/// order must stay in step with both.
			/// </summary>
			Gyro,
			Accel,
			Compass,
			Baro
		}

		/// <summary>
		/// The enabled flags don't invalidate, so a change appears on the next repaint; a disabled
		/// sensor draws gray whatever its health.
		/// </summary>
		public bool GyroEnabled { get; set; }

		private bool gyroHealth;
		public bool GyroHealth
		{
			get { return gyroHealth; }
			set
			{
				if (gyroHealth != value)
				{
					gyroHealth = value;
					this.Invalidate();
				}
			}
		}

		public bool AccelEnabled { get; set; }

		private bool accelHealth;
		public bool AccelHealth
		{
			get { return accelHealth; }
			set
			{
				if (accelHealth != value)
				{
					accelHealth = value;
					this.Invalidate();
				}
			}
		}

		public bool CompassEnabled { get; set; }

		private bool compassHealth;
		public bool CompassHealth
		{
			get { return compassHealth; }
			set
			{
				if (compassHealth != value)
				{
					compassHealth = value;
					this.Invalidate();
				}
			}
		}

		public bool BaroEnabled { get; set; }

		private bool baroHealth;
		public bool BaroHealth
		{
			get { return baroHealth; }
			set
			{
				if (baroHealth != value)
				{
					baroHealth = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// General tooltip text shown over the widget as a whole.
		/// Not shown directly while per-sensor piece tips are present.
		/// </summary>
		public void SetToolTipText(string toolTipText)
		{
			generalTip = toolTipText;
			// While piece tips exist, the built-in tip stays empty so it can't pop up over the
			// custom ToolTip; the text is still kept for ClearPieces and appended below each piece
			// tip.
			ToolTipText = HasPieceTips ? "" : toolTipText;
		}
		/// <summary>
		/// Used for showing warning or error with a
		/// different color
		/// </summary>
		private readonly bool[] warning = new bool[4];

		private readonly string[] pieceTips = new string[4];
		private string generalTip = "Sensors health indicator";
		/// <summary>
		/// -1 means no piece tip is showing, so the first hover always shows one.
		/// </summary>
		private int tipShownFor = -1;

		/// <summary>
		/// A separate ToolTip lets each piece have its own text; it stays up for 20 seconds.
		/// </summary>
		private readonly ToolTip pieceTooltip = new ToolTip
		{
			AutoPopDelay = 20000,
			InitialDelay = 300,
			ReshowDelay = 100
		};

		public bool HasPieceTips { get; private set; }

		/// <summary>
		/// Sets the icon for given piece with a warning flag
		/// </summary>
		/// <param name="piece">weich indicator piece</param>
		/// <param name="isWarning">display warning or not</param>
		public void SetPiece(Piece piece, bool isWarning, string tip)
		{
			// The tip is stored and the built-in tip is cleared even when the warning flag is
			// unchanged.
			int index = (int)piece;
			bool changed = warning[index] != isWarning;
			if (changed)
			{
				warning[index] = isWarning;
				this.Invalidate();
			}
			pieceTips[index] = tip;
			HasPieceTips = true;
			ToolTipText = "";
		}

		public void ClearPieces()
		{
			// Resets all four pieces to no warning and no tip; unlike the setters, this always
			// repaints.
			for (int i = 0; i < 4; i++)
			{
				warning[i] = false;
				pieceTips[i] = null;
			}
			HasPieceTips = false;
			ToolTipText = generalTip;
			this.Invalidate();
		}

		// gyro below x 30, accel [30,55), compass [55,75), baro from 75 on.
		private static int pieceAt(int x)
		{
			// These boundaries sit near where OnPaint places the icons, at x 5, 32, 57 and 77.
			if (x < 30) return 0;
			if (x < 55) return 1;
			if (x < 75) return 2;
			return 3;
		}

		protected override void OnMouseMove(MouseEventArgs mea)
		{
			base.OnMouseMove(mea);
			if (!HasPieceTips || Parent == null) return;
			int piece = pieceAt(mea.X);
			// Only a move into a different piece re-shows the tip, so small moves within one icon
			// don't make it flicker.
			if (piece == tipShownFor) return;
			tipShownFor = piece;
			// A piece never given a tip contributes nothing, because concatenating a null string
			// yields just the rest.
			string text = pieceTips[piece] + (string.IsNullOrEmpty(generalTip) ? "" : "\n\n" + generalTip);
			// Coordinates are in the parent ToolStrip's space: the item's left edge plus the mouse
			// X plus 12 pixels, and 4 pixels below the item.
			pieceTooltip.Show(text, Parent, Bounds.Left + mea.X + 12, Bounds.Bottom + 4, 20000);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Forgetting the shown piece makes re-entering the same icon show its tip again.
			tipShownFor = -1;
			if (Parent != null) pieceTooltip.Hide(Parent);
		}

		private Color pieceColor(Piece piece, bool healthy)
		{
			// A warning wins: gold whenever the warning flag is set, lime green if healthy, orange
			// red otherwise.
			if (healthy || warning[(int)piece])
			{
				return (warning[(int)piece]) ? Color.Gold : Color.LimeGreen;
			}
			else
			{
				return Color.OrangeRed;
			}
		}

		public SensorHealthControl() : base()
		{

		}

		private void DrawGyroIndicator(Graphics g, Color color, int x = 0, int y = 0)
		{
			// Each draw helper translates to its slot, draws in local coordinates and then resets
			// to identity, so slots don't accumulate offsets, but any transform set before the
			// call is also discarded.
			g.TranslateTransform(x + 4, y + 3);
			g.RotateTransform(45);
			// Two 23x7 ellipses rotated by 45 and 135 degrees cross as rings, with a small dot
			// near their center.
			g.DrawEllipse(new Pen(color, 2), 0, 0, 23, 7);
			g.ResetTransform();
			g.TranslateTransform(x + 20, y + 8);
			g.RotateTransform(135);
			g.DrawEllipse(new Pen(color, 2), 0, 0, 23, 7);
			g.ResetTransform();
			g.FillEllipse(new SolidBrush(color), x + 8, y + 12, 3, 3);
		}

		private void DrawAccelIndicator(Graphics g, Color color, int x = 0, int y = 0)
		{
			g.TranslateTransform(x + 10, y + 3);
			g.DrawLine(new Pen(color, 2), 0, 0, 0, 10);
			g.DrawLine(new Pen(color, 2), 0, 10, -10, 20);
			g.DrawLine(new Pen(color, 2), 0, 10, 10, 20);

			g.DrawLine(new Pen(color, 1), 0, 0, 3, 4);
			g.DrawLine(new Pen(color, 1), 0, 0, -3, 4);
			g.DrawLine(new Pen(color, 1), -11, 20, -9, 15);
			g.DrawLine(new Pen(color, 1), -11, 20, -6, 20);
			g.DrawLine(new Pen(color, 1), 11, 20, 9, 15);
			g.DrawLine(new Pen(color, 1), 11, 20, 6, 20);

			g.ResetTransform();
		}

		private void DrawCompassIndicator(Graphics g, Color color, int x = 0, int y = 0)
		{
			g.TranslateTransform(x + 5, y + 3);

			g.DrawLines(new Pen(color, 2),
				new PointF[] {
					new Point(0, 20),
					new Point(0, 9),
					new Point(1, 9),
					new Point(7, 19),
					new Point(8, 19),
					new Point(8, 8)
			});
			g.FillPolygon(new SolidBrush(color),
				new PointF[]
				{
					new Point(-2, 6),
					new Point(10, 6),
					new Point(4, -1)
				});

			g.ResetTransform();
		}

		private void DrawBaroIndicator(Graphics g, Color color, int x = 0, int y = 0)
		{
			g.TranslateTransform(x + 5, y + 3);

			g.DrawArc(new Pen(color, 2), 0, 10, 10, 10, -55, 290);
			g.DrawLine(new Pen(color, 2), 3, 12, 3, 3);
			g.DrawLine(new Pen(color, 2), 7, 12, 7, 3);
			g.DrawArc(new Pen(color, 2), 3, 2, 4, 4, 180, 180);
			g.FillEllipse(new SolidBrush(color), 2, 12, 6, 6);
			g.ResetTransform();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics graph = e.Graphics;

			graph.SmoothingMode = SmoothingMode.AntiAlias;

			// The x offsets 5, 32, 57 and 77 lay the icons out left to right in Piece order.
			if (GyroEnabled)
			{
				DrawGyroIndicator(graph, pieceColor(Piece.Gyro, GyroHealth), 5, 0);
			}
			else
			{
				DrawGyroIndicator(graph, Color.Gray, 5, 0);
			}

			if (AccelEnabled)
			{
				DrawAccelIndicator(graph, pieceColor(Piece.Accel, AccelHealth), 5 + 27, 0);
			}
			else
			{
				DrawAccelIndicator(graph, Color.Gray, 5 + 27, 0);
			}

			if (CompassEnabled)
			{
				DrawCompassIndicator(graph, pieceColor(Piece.Compass, CompassHealth), 5 + 52, 0);
			}
			else
			{
				DrawCompassIndicator(graph, Color.Gray, 5 + 52, 0);
			}

			if (BaroEnabled)
			{
				DrawBaroIndicator(graph, pieceColor(Piece.Baro, BaroHealth), 5 + 72, 0);
			}
			else
			{
				DrawBaroIndicator(graph, Color.Gray, 5 + 72, 0);
			}
		}
	}
}
