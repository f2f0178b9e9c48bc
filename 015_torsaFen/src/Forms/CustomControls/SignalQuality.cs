/*
 * A toolbar button that paints a four-bar signal meter from an RSSI percentage, with the Rx and Tx
 * rates as two text lines to its right and a red marker when the uplink is lost. SetValues and
 * UplinkLost only store state and invalidate; OnPaint does all the drawing from the stored fields.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    public class SignalQuality : ToolStripButton
	{
		private int _RSSI_percent;
		private float _RxValue;
		private float _TxValue;
		/// <summary>
		/// Set or show primary telemetry link as lost
		/// </summary>
		private bool uplinkLost;

		/// <summary>
		/// Integer rates are widened to float and displayed the same way as in the float overload.
		/// </summary>
		public void SetValues(int RSSI_percent, int RxValue, int TxValue)
		{
			this._RSSI_percent = RSSI_percent;
			this._RxValue = RxValue;
			this._TxValue = TxValue;
			this.Invalidate();
		}

		public void SetValues(int RSSI_percent, float RxValue, float TxValue)
		{
			this._RSSI_percent = RSSI_percent;
			this._RxValue = RxValue;
			this._TxValue = TxValue;
			this.Invalidate();
		}

		public SignalQuality() : base()
		{
			_RSSI_percent = 0;
			_RxValue = 0f;
			_TxValue = 0f;
		}

		private void DrawIndicator(Graphics g, int treshold)
		{
			// The meter fills a square as tall as the button, leaving the rest of the width for
			// text.
			Rectangle prect = new Rectangle(0, 0, Size.Height - 1, Size.Height - 2);

			// Integer division: a 24-pixel button gives width 23, and 23/4 = 5, so the bars are 3
			// pixels wide.
			float lwidth = (prect.Width / 4) - 2;

			Pen redP = new Pen(Color.Gray, lwidth);
			Pen greenP = new Pen(Color.LimeGreen, lwidth);

			for (int i = 0; i < 4; i++)
			{
				int posX = (int)Math.Round(prect.Width * 0.25f * i) + 2;

				// Bars below the threshold are green and the rest gray, so threshold 2 lights bars
				// 0 and 1.
				if (i < treshold)
				{
					// Each bar rises a quarter of the height more than the previous one, plus
					// lwidth, so bar 0 is a short stub.
					g.DrawLine(greenP, posX + prect.X, prect.Height,
										posX + prect.X, prect.Height - (int)Math.Round(prect.Height * 0.25f * i) - lwidth + prect.Y);

				}
				else
				{
					g.DrawLine(redP, posX + prect.X, prect.Height,
										posX + prect.X, prect.Height - (int)Math.Round(prect.Height * 0.25f * i) - lwidth + prect.Y);
				}
			}

			// When no bars are lit, a red cross is also drawn over the meter.
			if (treshold <= 0)
			{
				int s = 4;
				g.DrawLine(new Pen(Color.Red, 2), prect.X + s, prect.Y + s, prect.Width - s, prect.Height - s);
				g.DrawLine(new Pen(Color.Red, 2), prect.Width - s, prect.Y + s, prect.X + s, prect.Height - s);
			}
		}

		private void DrawTextInfo(Graphics g, String textLine1, String textLine2)
		{
			Font fnt = new Font("Consolas", 7.5f);

			// Text starts at x = Height, just right of the square meter, with lines at y 2 and at
			// half the height.
			g.DrawString(textLine1, fnt, new SolidBrush(this.ForeColor), (float)Size.Height, 2);
			g.DrawString(textLine2, fnt, new SolidBrush(this.ForeColor), (float)Size.Height, (float)(Size.Height / 2));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics gOBJ = e.Graphics;

			// RSSI 60 gives 2.4, rounded to 2 bars; 100 gives 4; anything from 0 to 12 rounds to
			// 0, which draws the cross.
			int t = (int)Math.Round((this._RSSI_percent / 25.0f));
			DrawIndicator(gOBJ, t);

			// Draws a small red up arrow in the meter's left corner, struck through by a diagonal
			// line.
			if (uplinkLost)
			{
				using (Pen pen = new Pen(Color.Red, 2))
				{
					int r = 3;
					int c = 2;
					int a = Size.Height / 2;
					gOBJ.DrawLine(pen, r, a, r, c); // main stick
					gOBJ.DrawLine(pen, r, c, r - 3, c + 4); // left 
					gOBJ.DrawLine(pen, r, c, r + 3, c + 4); // right
					gOBJ.DrawLine(pen, r - 3, (c + a) / 2 - 3, r + 3, (c + a) / 2 + 3); // center cross line
				}
			}

			DrawTextInfo(gOBJ, "Rx:" + this._RxValue.ToString("0.00") + "KBps", "Tx:" + this._TxValue.ToString("0.00") + "KBps");
		}
		/// <summary>
		/// Set signal or not
		/// </summary>
		public bool UplinkLost
		{
			get { return uplinkLost; }
			set
			{
				if (uplinkLost != value)
				{
					uplinkLost = value;
					this.Invalidate();
				}
			}
		}
	}
}
