/*
 * A tile showing one telemetry value in a large, auto-sized label above a caption, colored by
 * threshold checks. After InitializeComponent sets the defaults, the constructor looks up an
 * optional named entry in TelemetryModuleConfig and copies each key onto the matching public
 * property by reflection. Setting Number updates the label, refits the font when the text grows,
 * and re-runs CheckTresholds when the text parses as a number. CheckTresholds either defers to a
 * function stored under "CheckTresholds" or applies the four limits itself, any of which is
 * disabled when NaN. Refresh, invalidate and paint calls do nothing while the control is hidden.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using DarkUI.Config;
using DarkUI.Forms;
using DarkUI.Controls;
using MavLinkNet;
using System.Reflection;
using System.Windows.Forms;
using torsaFen.Properties;

namespace torsaFen.Forms.CustomControls
{
	class TelemetryModule : UserControl
	{
		public Label Value;
		public Label Caption;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Without a name or a matching config entry, the control keeps its designer defaults and
		/// no Tag.
		/// </summary>
		public TelemetryModule(string ModuleName = "") : base()
		{
			InitializeComponent();

			if (String.IsNullOrEmpty(ModuleName))
			{
				return; // we quite - no config name defined
			}

			if (!TelemetryModuleConfig.telemetryModuleConfigs.ContainsKey(ModuleName))
			{
				return; // cofig for this instance don't exist
			}

			Tag = ModuleName;

			// we get single configs
			foreach (var fieldConfig in (Dictionary<string, object>)TelemetryModuleConfig.telemetryModuleConfigs[ModuleName])
			{
				// Keys must name public writable properties; anything else is skipped.
				PropertyInfo targetProperty = this.GetType().GetProperty(fieldConfig.Key);

				// quit if we don't have property or not able to write - maybe it's only getter
				if (targetProperty == null || !targetProperty.CanWrite)
				{
					continue;
				}

				// we set the property
				targetProperty.SetValue(this, Convert.ChangeType(fieldConfig.Value, targetProperty.PropertyType));
			}
		}
		/// <summary>
		/// Object refresh
		/// </summary>
		public override void Refresh()
		{
			// Hidden tiles skip refresh, invalidate and paint work.
			if (this.Visible)
			{
				base.Refresh();
			}
		}
		/// <summary>
		/// On invalidate
		/// </summary>
		/// <param name="e">args</param>
		/// 
		protected override void OnInvalidated(InvalidateEventArgs e)
		{
			if (this.Visible)
			{
				base.OnInvalidated(e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.Visible)
			{
				base.OnPaint(e);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// ResizeRedraw makes later resizes repaint the whole control.
			this.ResizeRedraw = true;

			Caption.Size = new System.Drawing.Size(Width, Caption.Size.Height);
			// Caption keeps its height and Value takes the remaining height; the font is then
			// refitted to that space.
			Value.Size = new System.Drawing.Size(Width, Height - Caption.Size.Height);

			GetFontSize();
		}
		/// <summary>
		/// Telemetry value - number
		/// </summary>
		private string _number = "0.00";
		/// <summary>
		/// gets decimal value from string number
		/// </summary>
		/// <returns></returns>
		public double GetDecimalValue()
		{
			// Parsing uses the invariant culture with NumberStyles.Any, so "1,234.5" reads as
			// 1234.5 regardless of locale; text that fails to parse yields NaN.
			if (double.TryParse(Value.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var val))
			{
				return val;

			}
			return double.NaN;
		}

		/// <summary>
		/// Property for accessing the value of displayed parameter.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public string Number
		{
			get
			{
				return Value.Text;
			}
			set
			{
				// _number short-circuits repeated sets of the same string, while the getter reads
				// the label instead.
				if (_number == value) return;
				_number = value;

				// update value
				var p = value;
				if (Value.Text == p) return;
				var oldText = Value.Text;
				Value.Text = p;
				// The font is refitted only when the text gets longer, so a shrinking value keeps
				// the smaller font.
				if (oldText.Length < p.Length)
				{
					GetFontSize();
					Invalidate();
				}
				// Non-numeric text leaves the colors from the last check in place.
				if (!double.IsNaN(GetDecimalValue()))
				{
					CheckTresholds();
				}
			}
		}
		/// <summary>
		/// Property this control is bound to
		/// </summary>
		public PropertyInfo BoundProperty { set; get; }
		/// <summary>
		/// Returns number value from telemetry
		/// </summary>
		public Func<Object, Object> ValueGetter { set; get; }
		/// <summary>
		/// Data type
		/// </summary>
		public TypeCode BoundTypeCode { set; get; }
		/// <summary>
		/// Measurement type
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Utilities.MeasurementType MeasurementType { set; get; }

		/// <summary>
		/// Tresholds from config
		/// </summary>
		public Dictionary<string, object> Tresholds;

		// these are accecible from config
		[System.ComponentModel.Browsable(true)]
		public float TresholdMin { set; get; }
		[System.ComponentModel.Browsable(true)]
		public float TresholdWarningMin { set; get; }
		[System.ComponentModel.Browsable(true)]
		public float TresholdMax { set; get; }
		[System.ComponentModel.Browsable(true)]
		public float TresholdWarningMax { set; get; }

		[System.ComponentModel.Browsable(true)]
		public float Decimals { set; get; }

		[System.ComponentModel.Browsable(true)]
		public string Description
		{
			set
			{
				if (Caption.Text == value)
				{
					return;
				}
				Caption.Text = value;
			}
			get
			{
				return Caption.Text;
			}
		}

		/// <summary>
		/// Checks run in order and the first match wins: alert min, alert max, warning min, warning
		/// max, with a NaN limit switched off. With Altitude's limits of 10 and 5000, a value of 8
		/// gets white on red and returns ("TresholdMin", 10), while 50 falls through to the normal
		/// colors and ("", NaN).
		/// </summary>
		private (string, float) CheckTresholds()
		{
			// static values
			Color cAlertForeColor = Color.Red;
			Color cWarningForeColor = Color.White;
			Color cNormalBackColor = Color.Green;
			Color cPlaneWarningForeColor = Color.Black;

			// check config func - if present, use it - func must return same type as this one
			if (Tresholds != null)
			{
				if (Tresholds.ContainsKey("CheckTresholds"))
				{
					var vr = Tresholds["CheckTresholds"] as Func<TelemetryModule, (string, float)>;
					if (vr != null)
					{
						// A config function replaces all the built-in checks, including setting
						// the colors, and its result is returned as is.
						return vr(this);
					}
				}
			}
			
			// check MIN treshold
			if (!float.IsNaN(TresholdMin) && GetDecimalValue() <= TresholdMin)
			{
				Value.ForeColor = cWarningForeColor;
				Value.BackColor = cAlertForeColor;

				return ("TresholdMin", TresholdMin);
			}
			// check MAX treshold
			if (!float.IsNaN(TresholdMax) && GetDecimalValue() >= TresholdMax)
			{
				Value.ForeColor = cWarningForeColor;
				Value.BackColor = cAlertForeColor;

				return ("TresholdMax", TresholdMax);
			}

			// check MIN warning treshold
			if (!float.IsNaN(TresholdWarningMin) && GetDecimalValue() <= TresholdWarningMin)
			{
				Value.ForeColor = cPlaneWarningForeColor;
				Value.BackColor = cNormalBackColor;

				return ("TresholdWarningMin", TresholdWarningMin);
			}
			// check MAX warning treshold
			if (!float.IsNaN(TresholdWarningMax) && GetDecimalValue() >= TresholdWarningMax)
			{
				Value.ForeColor = cPlaneWarningForeColor;
				Value.BackColor = cNormalBackColor;

				return ("TresholdWarningMax", TresholdWarningMax);
			}

			this.Value.ForeColor = Colors.LightText;
			this.Value.BackColor = Colors.LightBackground;

			return ("", float.NaN);
		}

		/// <summary>
		/// Scales the control's Font by the smaller of the height and width fit ratios, clamps the
		/// result to 8 to 14.5 and then subtracts 2, so Value's font ends between 6 and 12.5
		/// points. For example, a 10-point font measuring 40x15 in a 75x46 label gives ratios 3.07
		/// and 1.88, so size 18.8, clamped to 14.5, and 12.5 is set.
		/// </summary>
		public void GetFontSize()
		{
			Size temp = TextRenderer.MeasureText(Value.Text, Font);
			float height_ratio = (float)Value.Height / (float)temp.Height;
			float width_ratio = (float)Width / (float)temp.Width;
			float scale_ratio = (height_ratio < width_ratio) ? height_ratio : width_ratio;
			float new_font_size = Font.Size * scale_ratio;

			if (new_font_size < 8.0f)
			{
				new_font_size = 8.0f;
			}
			if (new_font_size > 14.5f)
			{
				new_font_size = 14.5f;
			}
			Value.Font = new Font(Value.Font.FontFamily, new_font_size - 2, Value.Font.Style);
		}

		/// <summary>
		/// Builds the two docked labels, then sets defaults the config may override: all four
		/// thresholds NaN so none fire, no custom threshold dictionary, and Number "0.00". Because
		/// "0.00" equals the cached _number, that setter returns at once.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Value = new System.Windows.Forms.Label();
			this.Caption = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// Value
			// 
			this.Value.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Value.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Value.Font = new System.Drawing.Font("Consolas", 11F, System.Drawing.FontStyle.Bold);
			this.Value.Location = new System.Drawing.Point(0, 0);
			this.Value.Name = "Value";
			this.Value.Size = new System.Drawing.Size(75, 46);
			this.Value.TabIndex = 0;
			this.Value.Text = "0.00";
			this.Value.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Caption
			// 
			this.Caption.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Caption.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Caption.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold);
			this.Caption.Location = new System.Drawing.Point(0, 46);
			this.Caption.Name = "Caption";
			this.Caption.Size = new System.Drawing.Size(75, 29);
			this.Caption.TabIndex = 1;
			this.Caption.Text = "Caption LongCaption";
			this.Caption.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// toolTip
			// 
			this.toolTip.AutomaticDelay = 32767;
			// 
			// TelemetryModule
			// 
			this.Controls.Add(this.Value);
			this.Controls.Add(this.Caption);
			this.Margin = new System.Windows.Forms.Padding(1);
			this.Name = "TelemetryModule";
			this.Size = new System.Drawing.Size(75, 75);
			this.ResumeLayout(false);

			this.Number = "0.00";
			this.Description = "Unnamed";
			this.Decimals = 2f;
			this.MeasurementType = default(Utilities.MeasurementType);
			this.Tresholds = null;
			this.TresholdMin = float.NaN;
			this.TresholdMax = float.NaN;
			this.TresholdWarningMin = float.NaN;
			this.TresholdWarningMax = float.NaN;
			this.toolTip.SetToolTip(this.Value, "Double click to change value.\nRight click to config rows/columns count.");
			this.toolTip.SetToolTip(this.Caption, "Double click to change value.\nRight click to config rows/columns count.");
		}

	}
}
