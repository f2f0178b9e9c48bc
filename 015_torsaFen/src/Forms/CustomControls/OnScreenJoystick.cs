/*
 * Draws a round on-screen joystick that turns the mouse position into two axis values and overlays
 * a camera heading and a field-of-view wedge. The mouse enter, move and leave handlers update the
 * shared mousePoint, mouseIn and JoystickMovX/Y state, call Refresh, and then raise the matching
 * parameterless events, so listeners read the new values off the public fields. OnPaint reads that
 * same state and records oldMousePoint, which lets repeated moves to an unchanged pixel be
 * ignored. Resizing keeps the control square and recomputes the center and the pixel-per-unit
 * scaling from the width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DarkUI.Config;

namespace torsaFen.Forms.CustomControls
{
    class OnScreenJoystick : UserControl
	{
		// Events
		public delegate void MouseMoving();
		/// <summary>
		/// Raised after JoystickMovX/Y are updated for a new mouse position; it carries no data, so
		/// handlers read the public fields.
		/// </summary>
		public event MouseMoving MouseMovingEvent;

		public delegate void MouseNowInside();
		public event MouseNowInside MouseEnterEvent;

		public delegate void MouseNowOutside();
		public event MouseNowOutside MouseLeaveEvent;

		// Private Vars
		private Point mousePoint;
		/// <summary>
		/// Last position actually painted with the knob; onMouseMoving compares against it to skip
		/// events at the same pixel.
		/// </summary>
		private Point oldMousePoint;
		private Point centerPt;
		private System.ComponentModel.Container components = null;
		private Color lineColor;
		private float rayWidth;
		private LineCap rayCap;
		private bool mouseIn;
		/// <summary>
		/// Pixels per joystick unit, width / 30, so the distance from center to edge maps to about
		/// 15 units.
		/// </summary>
		public double movementSizeScaling;
		private bool isEnabled = true;

		// Public vars
		public double JoystickMovX;
		public double JoystickMovY;
		private float camPitch;
		private float camRoll;
		private float camFOV;
		
		[System.ComponentModel.Description("Enabled")]
		[System.ComponentModel.DefaultValue(true)]
		public new bool Enabled
		{
			// Only stored, with no repaint; the new value shows on the next paint, where a
			// disabled control draws the crosshair and nothing after it.
			set
			{
				if (value != isEnabled)
				{
					this.isEnabled = value;
				}
			}
			get
			{
				return this.isEnabled;
			}
		}

		private Bitmap PlaneIcon = new Bitmap(Properties.Resources.planetracker);

		public OnScreenJoystick() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// InitializeComponent has already set 200x200, so the center starts at (100,100).
			centerPt = new Point((this.Width / 2), (this.Height / 2));

			mousePoint = new Point(0, 0);
			oldMousePoint = new Point(0, 0);
			mouseIn = false;

			this.BackColor = Color.Black;

			lineColor = Color.Lime;

			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			rayCap = LineCap.ArrowAnchor;
			rayWidth = 5f;

			// With the 200-pixel default this is about 6.67, so a mouse 60 pixels right of center
			// gives JoystickMovX = 9.
			movementSizeScaling = (this.Width / 30d);

			this.Resize += new EventHandler(this.resizeAdjustScaling);

			camPitch = 0;
			camRoll = 0;
			camFOV = 0;
			camInfoEnabled = true;
		}

		private void InitializeComponent()
		{
			this.Name = "JoyStickControl";
			this.Size = new System.Drawing.Size(200, 200);

			this.Resize += new System.EventHandler(this.resizeAdjustScaling);
			this.ParentChanged += new System.EventHandler(this.resizeAdjustScaling);
			this.MouseEnter += new System.EventHandler(this.MouseInside);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onMouseMoving);
			this.MouseLeave += new System.EventHandler(this.MouseOutside);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics graph = e.Graphics;

			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddEllipse(this.ClientRectangle);

				// Clips the control to the circle, so the corners outside the ellipse are neither
				// painted nor receive mouse input.
				this.Region = new Region(path);

				graph.DrawLine(new Pen(Colors.LightBackground, 1),
							   0, this.ClientRectangle.Height / 2,
							   this.ClientRectangle.Width, this.ClientRectangle.Height / 2);
				graph.DrawLine(new Pen(Colors.LightBackground, 1),
							   this.ClientRectangle.Width / 2, 0,
							   this.ClientRectangle.Width / 2, this.ClientRectangle.Height);

				// A disabled joystick keeps only the crosshair; the knob, the camera overlay and
				// the outer ring are all skipped.
				if (!isEnabled) return;

				if (mouseIn)
				{
					graph.DrawLine(new Pen(Colors.LightBackground, 2), centerPt, mousePoint);
					graph.DrawEllipse(new Pen(Colors.LightBackground, 3), mousePoint.X - 10, mousePoint.Y - 10, 20, 20);
					// Remembers what was drawn so onMouseMoving can skip repeated events at this
					// pixel.
					oldMousePoint = mousePoint;
				}
				else
				{
					graph.DrawEllipse(new Pen(Colors.LightBackground, 3), centerPt.X - 10, centerPt.Y - 10, 20, 20);
				}

				//draw cam info
				if (camInfoEnabled)
				{
					// Subtracting 90 degrees makes roll 0 point straight up, because screen Y
					// grows downward.
					float rad_cos = (float)Math.Cos((camRoll - 90) * Math.PI / 180f);
					float rad_sin = (float)Math.Sin((camRoll - 90) * Math.PI / 180f);
					// The heading line shortens with pitch: full radius at 0 degrees, half at 60
					// degrees, none at 90 degrees.
					float pitchlenght = (float)Math.Cos(camPitch * Math.PI / 180f) * this.Width / 2f;

					rad_cos *= pitchlenght;
					rad_sin *= pitchlenght;

					// GDI+ pie angles run clockwise from +X, so 270 is up; starting FOV/2 before
					// it centers the wedge on the heading. For example, roll 0 and FOV 60 sweep
					// from 240 to 300.
					float camRollAl = camRoll + 270f - (camFOV * 0.5f);

					//draw plane
					graph.DrawImage(PlaneIcon, centerPt.X - PlaneIcon.Width / 2, centerPt.Y - PlaneIcon.Height / 2);
					//draw cam FOV
					graph.FillPie(new SolidBrush(Color.FromArgb(70, Color.Green)), 0, 0, Width, Height, (int)camRollAl, (int)camFOV);
					//draw cam heading
					graph.DrawLine(new Pen(Color.Yellow, 2f), (float)centerPt.X, (float)centerPt.Y, centerPt.X + rad_cos, centerPt.Y + rad_sin);
				}

				// Drawn last so the outer ring lies on top of the FOV wedge.
				graph.DrawEllipse(new Pen(Colors.LightBackground, 3), this.ClientRectangle);
			}
		}

		private void MouseInside(object sender, EventArgs e)
		{
			mouseIn = true;

			if (MouseEnterEvent != null)
			{
				MouseEnterEvent();
			}
		}

		private void MouseOutside(object sender, EventArgs e)
		{
			mouseIn = false;
			JoystickMovX = 0;
			JoystickMovY = 0;

			if (MouseLeaveEvent != null)
			{
				MouseLeaveEvent();
			}

			// Repaints so the knob snaps back to the center.
			this.Refresh();
		}

		private void onMouseMoving(object sender, MouseEventArgs e)
		{

			if (e.X != oldMousePoint.X || e.Y != oldMousePoint.Y)
			{
				mousePoint = new Point(e.X, e.Y);

				// Refresh paints synchronously, which also stores this point as oldMousePoint.
				this.Refresh();

				JoystickMovX = (mousePoint.X - centerPt.X) / movementSizeScaling;
				JoystickMovY = (mousePoint.Y - centerPt.X) / movementSizeScaling;

				if (MouseMovingEvent != null)
				{
					MouseMovingEvent();
				}
			}
		}

		/// <summary>
		/// Forces a square by shrinking the longer side; each Width/Height assignment raises Resize
		/// again and re-enters here, and the second pass finds the sides equal. For example,
		/// 300x200 becomes 200x200, with center (100,100) and scaling about 6.67.
		/// </summary>
		private void resizeAdjustScaling(Object sender, System.EventArgs e)
		{
			if (this.Width > this.Height)
			{
				this.Width = this.Height;
			}

			if (this.Width < this.Height)
			{
				this.Height = this.Width;
			}

			if (centerPt.X != this.Width / 2)
			{
				centerPt = new Point((this.Width / 2), (this.Height / 2));
			}

			movementSizeScaling = (this.Width / 30d);
		}
		#region PUBLIC_PROPERTIES

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Color of joystick ray")]

		public System.Drawing.Color RayColor
		{
			get
			{
				return this.lineColor;
			}
			set
			{
				this.lineColor = value;
			}
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Width of joystick ray")]
		public float RayWidth
		{
			get
			{
				return this.rayWidth;
			}
			set
			{
				this.rayWidth = value;
			}
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("LineCap at end of joystick ray")]
		public LineCap RayCap
		{
			get
			{
				return this.rayCap;
			}
			set
			{
				this.rayCap = value;
			}
		}

		[System.ComponentModel.Description("Camera Pitch")]
		public float CamPitch
		{
			get
			{
				return camPitch;
			}
			set
			{
				camPitch = value;
			}
		}

		[System.ComponentModel.Description("Camera Roll")]
		public float CamRoll
		{
			get
			{
				return camRoll;
			}
			set
			{
				camRoll = value;
			}
		}

		[System.ComponentModel.Description("Camera FOV")]
		public float CamFOV
		{
			get
			{
				return camFOV;
			}
			set
			{
				camFOV = value;
			}
		}

		[System.ComponentModel.Description("Display Camera Info")]
		public bool camInfoEnabled { get; set; }
		#endregion PUBLIC_PROPERTIES

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

	}
}
