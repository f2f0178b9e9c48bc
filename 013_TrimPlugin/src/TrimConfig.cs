/*
 * Shows a docked panel that reads four trim parameters from a connected vehicle (two ailerons, two
 * V-tail surfaces), nudges them with UP/DOWN buttons and writes them back over the MAVLink
 * connection held by MainView. When the control's handle is created it resolves the parameter
 * names, requests their current values and starts the telemetry timer. Replies arrive through
 * MAV_OnParameterReceived, which updates the fields and labels. Each click goes through a property
 * setter that clamps and rounds the value, then SetParam disables the buttons until
 * MavInterface_OnParameterSet sees the awaited name. The timer also disables the buttons whenever
 * live roll or pitch exceeds its limit, and the per-click step is kept in Settings.
 */
using DarkUI.Forms;
using torsaFen;
using torsaFen.IxvaRex;
using torsaFen.Modules;
using MavLinkNet;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Utilities;

namespace TrimPlugin
{
	/// <summary>
	/// DarkDocument-based trim panel used by the host application.
	/// </summary>
	internal class TrimConfig : DarkUI.Docking.DarkDocument
	{
		/// <summary>
		/// Last known trim value of each surface. Parameter replies write these directly, while the
		/// property setters keep their own writes within ±MAX_TRIM and rounded to two decimals.
		/// </summary>
		private float aileronLeft = 0;
		private float aileronRight = 0;
		private float vtailLeft = 0;
		private float vtailRight = 0;

		/// <summary>
		/// Colour for the roll and pitch values while they are within limits. ToggleColorMode
		/// changes it, and the telemetry tick applies it.
		/// </summary>
		private Color textForeColor = Color.White;

		/// <summary>
		/// Parameter names read and written for each surface. TakeTrimParametersOfPx4Version may
		/// replace them before the first request, and MAV_OnParameterReceived matches replies
		/// against whatever names are current.
		/// </summary>
		string aileronLeftTrimParam = "PWM_AUX_TRIM1";
		string aileronRightTrimParam = "PWM_AUX_TRIM2";
		string vtailLeftTrimParam = "PWM_AUX_TRIM3";
		string vtailRightTrimParam = "PWM_AUX_TRIM4";

		/// <summary>
		/// Absolute roll or pitch above which the telemetry tick colours the value red and disables
		/// trimming.
		/// </summary>
		private const float MIN_ALLOWED_ROLL = 2.0f;
		private const float MIN_ALLOWED_PITCH = 2.0f;
		private const float MAX_TRIM = 0.2f;
		/// <summary>
		/// Settings key under which the per-click step is stored as an invariant-culture decimal
		/// string.
		/// </summary>
		private const string TRIM_STEP_SETTING = "TrimStepPerClick";
		private static readonly decimal DEFAULT_TRIM_STEP = 0.01M;

		/// <summary>
		/// Multipliers applied to each click so UP moves each side's value in its own direction.
		/// Left is -1 and right +1 unless the resolved left aileron name starts with CA_SV_CS, in
		/// which case both are +1.
		/// </summary>
		private float leftSurfaceUpSign = -1.0f;
		private float rightSurfaceUpSign = 1.0f;
		private float trimStep = (float)DEFAULT_TRIM_STEP;
		/// <summary>
		/// Name of the parameter whose write confirmation is pending, or empty when nothing is
		/// awaited.
		/// </summary>
		private string AWAIT_CURRENT_PARAM = "";

		private System.Windows.Forms.Panel BottomControls;
		private DarkUI.Controls.DarkButton BTN_Reboot;
		private DarkUI.Controls.DarkButton BTN_Close;
		private System.Windows.Forms.Panel PanelContainer;
		private System.Windows.Forms.Panel MainPanel;
		private System.Windows.Forms.Panel InfoPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DarkUI.Controls.DarkLabel LBL_PitchValue;
		private DarkUI.Controls.DarkLabel LBL_PitchTitle;
		private DarkUI.Controls.DarkLabel LBL_RollValue;
		private DarkUI.Controls.DarkLabel LBL_RollTitle;
		private DarkUI.Controls.DarkLabel LBL_TrimStepTitle;
		private System.Windows.Forms.NumericUpDown NUD_TrimStep;
		private System.Windows.Forms.Timer TelemetryUpdateTimer;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel ImageContainer;
		private System.Windows.Forms.PictureBox SB_Image;
		private System.Windows.Forms.Panel ContentPanel;
		private DarkUI.Controls.DarkLabel LB_AileronRightValue;
		private DarkUI.Controls.DarkLabel LB_VtailLeftValue;
		private DarkUI.Controls.DarkLabel LB_VtailRightValue;
		private DarkUI.Controls.DarkLabel LB_AileronLeftValue;
		private DarkUI.Controls.DarkButton BTN_AileronLeftUp;
		private DarkUI.Controls.DarkButton BTN_AileronLeftDown;
		private DarkUI.Controls.DarkButton BTN_AileronRightDown;
		private DarkUI.Controls.DarkButton BTN_AileronRightUp;
		private DarkUI.Controls.DarkButton BTN_VtailLeftDown;
		private DarkUI.Controls.DarkButton BTN_VtailLeftUp;
		private DarkUI.Controls.DarkButton BTN_VtailRightDown;
		private DarkUI.Controls.DarkButton BTN_VtailRightUp;

		/// <summary>
		/// InitializeComponent must run first because every later call touches its controls.
		/// LoadTrimStep runs before HookEvents so that assigning NUD_TrimStep.Value does not yet
		/// trigger the handler that saves the setting.
		/// </summary>
		public TrimConfig()
		{
			this.InitializeComponent();
			this.LoadTrimStep();
			this.HookEvents();
			this.HookTrimButtonsEvents();
		}

		/// <summary>
		/// Fixes the container at 500x250 and centres it in ContentPanel. For example, a 783x340
		/// panel gives Left = Math.Round(391.5 - 250) = 142 and Top = Math.Round(170 - 125) = 45.
		/// </summary>
		private void CenterImageContainer()
		{
			this.ImageContainer.Width = 500;
			this.ImageContainer.Height = 250;

			var cWidth = this.ImageContainer.Width;
			var cHeight = this.ImageContainer.Height;
			var pWidth = this.ContentPanel.Width;
			var pHeight = this.ContentPanel.Height;

			this.ImageContainer.Left = (int)Math.Round((pWidth * 0.5f - cWidth * 0.5f));
			this.ImageContainer.Top = (int)Math.Round((pHeight * 0.5f - cHeight * 0.5f));
		}

		/// <summary>
		/// Runs through Invoke so it can be called from connection callbacks as well as the UI
		/// thread. It needs the control's handle to exist.
		/// </summary>
		private void ToggleTrimButtons(bool enabled)
		{
			this.Invoke((MethodInvoker)(() =>
			{
				this.BTN_AileronLeftUp.Enabled = enabled;
				this.BTN_AileronLeftDown.Enabled = enabled;
				this.BTN_AileronRightUp.Enabled = enabled;
				this.BTN_AileronRightDown.Enabled = enabled;
				this.BTN_VtailLeftUp.Enabled = enabled;
				this.BTN_VtailLeftDown.Enabled = enabled;
				this.BTN_VtailRightUp.Enabled = enabled;
				this.BTN_VtailRightDown.Enabled = enabled;
			}));
		}

		/// <summary>
		/// Each click moves the value by sign times step. With the default left sign of -1 and a
		/// step of 0.01, left UP turns AileronLeft 0.05 into 0.04, while right UP turns
		/// AileronRight 0.05 into 0.06.
		/// </summary>
		private void HookTrimButtonsEvents()
		{
			this.BTN_AileronLeftUp.Click += (s, e) => { this.AileronLeft += this.leftSurfaceUpSign * this.trimStep; };
			this.BTN_AileronLeftDown.Click += (s, e) => { this.AileronLeft -= this.leftSurfaceUpSign * this.trimStep; };
			this.BTN_AileronRightUp.Click += (s, e) => { this.AileronRight += this.rightSurfaceUpSign * this.trimStep; };
			this.BTN_AileronRightDown.Click += (s, e) => { this.AileronRight -= this.rightSurfaceUpSign * this.trimStep; };
			this.BTN_VtailLeftUp.Click += (s, e) => { this.VtailLeft += this.leftSurfaceUpSign * this.trimStep; };
			this.BTN_VtailLeftDown.Click += (s, e) => { this.VtailLeft -= this.leftSurfaceUpSign * this.trimStep; };
			this.BTN_VtailRightUp.Click += (s, e) => { this.VtailRight += this.rightSurfaceUpSign * this.trimStep; };
			this.BTN_VtailRightDown.Click += (s, e) => { this.VtailRight -= this.rightSurfaceUpSign * this.trimStep; };
		}

		/// <summary>
		/// Falls back to DEFAULT_TRIM_STEP when the setting is missing or unparsable. It then
		/// clamps the step into the NumericUpDown's Minimum..Maximum, because assigning an
		/// out-of-range Value throws.
		/// </summary>
		private void LoadTrimStep()
		{
			var step = DEFAULT_TRIM_STEP;
			var value = Utilities.Settings.Instance[TRIM_STEP_SETTING];
			// A failed TryParse leaves step at zero, so the default is restored explicitly below.
			if (value == null || !decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out step))
			{
				step = DEFAULT_TRIM_STEP;
			}

			step = Math.Max(this.NUD_TrimStep.Minimum, Math.Min(this.NUD_TrimStep.Maximum, step));
			this.NUD_TrimStep.Value = step;
			this.trimStep = (float)step;
		}

		/// <summary>
		/// Keeps trimStep in line with the control and saves at once, so the chosen step survives
		/// restarts.
		/// </summary>
		private void NUD_TrimStep_ValueChanged(object sender, EventArgs e)
		{
			this.trimStep = (float)this.NUD_TrimStep.Value;
			Utilities.Settings.Instance[TRIM_STEP_SETTING] = this.NUD_TrimStep.Value.ToString(CultureInfo.InvariantCulture);
			Utilities.Settings.Instance.Save();
		}

		/// <summary>
		/// The parameter events are subscribed only if a connection exists when the panel is
		/// constructed, and BTN_Close_Click removes them under the same check. Without that
		/// connection, replies and write confirmations never reach this panel.
		/// </summary>
		private void HookEvents()
		{
			this.BTN_Close.Click += BTN_Close_Click;
			this.BTN_Reboot.Click += BTN_Reboot_Click;
			this.NUD_TrimStep.ValueChanged += NUD_TrimStep_ValueChanged;
			this.HandleCreated += TrimUI_HandleCreated;

			this.TelemetryUpdateTimer.Tick += TelemetryUpdateTimer_Tick;

			this.Resize += (object sender, EventArgs e) =>
			{
				this.CenterImageContainer();
			};

			MainView.ColorModeSwitched += (object sender, System.EventArgs e) =>
			{
				this.ToggleColorMode();
			};

			// If we are already connect we can attach some events
			if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
			{
				// We need this event to recieve the params from the UAV
				MainView.MavConnection.OnParameterReceived += MAV_OnParameterReceived;

				// We need this event when we set a param
				MainView.MavConnection.OnParameterSet += MavInterface_OnParameterSet;
			}
		}

		/// <summary>
		/// Writes the backing field instead of the property, so an incoming value is displayed
		/// without being clamped or sent back to the vehicle. Names other than the four current
		/// trim names are ignored.
		/// </summary>
		private void MAV_OnParameterReceived(object sender, MAVLinkParam e)
		{
			if (e.Name == this.aileronLeftTrimParam)
			{
				this.aileronLeft = (float)e.GetValue();
				this.Invoke((MethodInvoker)(() =>
				{
					this.LB_AileronLeftValue.Text = this.aileronLeft.ToString("0.00");
				}));
				return;
			}

			if (e.Name == this.aileronRightTrimParam)
			{
				this.aileronRight = (float)e.GetValue();
				this.Invoke((MethodInvoker)(() =>
				{
					this.LB_AileronRightValue.Text = this.aileronRight.ToString("0.00");
				}));
				return;
			}

			if (e.Name == this.vtailLeftTrimParam)
			{
				this.vtailLeft = (float)e.GetValue();
				this.Invoke((MethodInvoker)(() =>
				{
					this.LB_VtailLeftValue.Text = this.vtailLeft.ToString("0.00");
				}));
				return;
			}

			if (e.Name == this.vtailRightTrimParam)
			{
				this.vtailRight = (float)e.GetValue();
				this.Invoke((MethodInvoker)(() =>
				{
					this.LB_VtailRightValue.Text = this.vtailRight.ToString("0.00");
				}));
				return;
			}
		}

		/// <summary>
		/// Sends the reboot command and closes the panel only when the vehicle is disarmed. While
		/// armed, the click has no effect.
		/// </summary>
		private void BTN_Reboot_Click(object sender, System.EventArgs e)
		{
			if (MainView.MavConnection == null)
			{
				DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error");
				return;
			}

			if (MainView.MavConnection.CurrentState.IsVehicleArmed == false)
			{
				MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_PREFLIGHT_REBOOT_SHUTDOWN, 1, 0, 0, 0, 0, 0, 0, 3);
				this.Close();
			}
		}

		/// <summary>
		/// Picks the text colour and outline image to match MainView.isDayMode. The new colour
		/// reaches the roll and pitch labels at the next telemetry tick.
		/// </summary>
		private void ToggleColorMode()
		{
			if (MainView.isDayMode)
			{
				this.textForeColor = System.Drawing.Color.White;
				this.SB_Image.BackgroundImage = Properties.Resources.Songbird_outline_white;
			}
			else
			{
				this.textForeColor = System.Drawing.Color.Black;
				this.SB_Image.BackgroundImage = Properties.Resources.Songbird_outline_black;
			}
		}

		/// <summary>
		/// Example: roll -2.5 gives Abs 2.5 &gt; 2.0, so roll turns red and all trim buttons are
		/// disabled. Roll 1.9 with pitch 0.3 uses textForeColor for both and enables the buttons,
		/// even while a write confirmation is still awaited.
		/// </summary>
		void TelemetryUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
			{
				// Telemetry information
				float realVehicleRoll = MainView.MavConnection.CurrentState.VehicleRoll;
				float realVehiclePitch = MainView.MavConnection.CurrentState.VehiclePitch;

				this.LBL_RollValue.Text = realVehicleRoll.ToString("0.00");
				this.LBL_PitchValue.Text = realVehiclePitch.ToString("0.00");

				this.LBL_RollValue.ForeColor = Math.Abs(realVehicleRoll) > MIN_ALLOWED_ROLL ? System.Drawing.Color.Red : textForeColor;
				this.LBL_PitchValue.ForeColor = Math.Abs(realVehiclePitch) > MIN_ALLOWED_PITCH ? System.Drawing.Color.Red : textForeColor;

				if (Math.Abs(realVehicleRoll) > MIN_ALLOWED_ROLL || Math.Abs(realVehiclePitch) > MIN_ALLOWED_PITCH)
				{
					this.ToggleTrimButtons(false);
				}
				else
				{
					this.ToggleTrimButtons(true);
				}
			}
		}

		/// <summary>
		/// GetParameters runs first so it can warn and disable the buttons when disconnected or
		/// armed. The timer starts last, and from then on each connected tick sets button state
		/// from attitude alone.
		/// </summary>
		private void TrimUI_HandleCreated(object sender, System.EventArgs e)
		{
			this.GetParameters();
			this.CenterImageContainer();
			this.ToggleColorMode();
			this.TelemetryUpdateTimer.Enabled = true;
		}

		/// <summary>
		/// Detaches the timer handler and, if still connected, the parameter handlers, so callbacks
		/// stop reaching this panel once it is closed.
		/// </summary>
		private void BTN_Close_Click(object sender, System.EventArgs e)
		{
			// Cleanup our events
			this.TelemetryUpdateTimer.Tick -= TelemetryUpdateTimer_Tick;
			if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
			{
				MainView.MavConnection.OnParameterReceived -= MAV_OnParameterReceived;
				MainView.MavConnection.OnParameterSet -= MavInterface_OnParameterSet;
			}
			this.Close();
		}

		/// <summary>
		/// Clamps to ±MAX_TRIM, then rounds to two decimals. Example: 0.234 becomes 0.2, and -0.057
		/// becomes -0.06.
		/// </summary>
		private static float RoundAndLimitTrim(float value)
		{
			return (float)Math.Round(Math.Max(-MAX_TRIM, Math.Min(MAX_TRIM, value)), 2);
		}

		/// <summary>
		/// Clamps and rounds the value, and acts only when the result differs from the stored one.
		/// It then stores it and calls SetParam, refreshing the label only if SetParam returns
		/// true. At 0.20, a further +0.01 clamps back to 0.20, so nothing is sent.
		/// </summary>
		public float AileronLeft
		{
			get
			{
				return this.aileronLeft;
			}
			set
			{
				value = RoundAndLimitTrim(value);

				if (this.aileronLeft != value)
				{
					this.aileronLeft = value;

					if (this.SetParam(this.aileronLeftTrimParam, this.aileronLeft))
					{
						this.Invoke((MethodInvoker)(() =>
						{
							this.LB_AileronLeftValue.Text = this.aileronLeft.ToString("0.00");
						}));
					}
				}
			}
		}

		/// <summary>
		/// Same clamp, compare, send and label flow as AileronLeft, for the right aileron
		/// parameter.
		/// </summary>
		public float AileronRight
		{
			get
			{
				return this.aileronRight;
			}
			set
			{
				value = RoundAndLimitTrim(value);

				if (this.aileronRight != value)
				{
					this.aileronRight = value;

					if (this.SetParam(this.aileronRightTrimParam, this.aileronRight))
					{
						this.Invoke((MethodInvoker)(() =>
						{
							this.LB_AileronRightValue.Text = this.aileronRight.ToString("0.00");
						}));
					}
				}
			}
		}

		/// <summary>
		/// Same flow as AileronLeft, for the left V-tail parameter.
		/// </summary>
		public float VtailLeft
		{
			get
			{
				return this.vtailLeft;
			}
			set
			{
				value = RoundAndLimitTrim(value);

				if (this.vtailLeft != value)
				{
					this.vtailLeft = value;

					if (this.SetParam(this.vtailLeftTrimParam, this.vtailLeft))
					{
						this.Invoke((MethodInvoker)(() =>
						{
							this.LB_VtailLeftValue.Text = this.vtailLeft.ToString("0.00");
						}));
					}
				}
			}
		}

		/// <summary>
		/// Same flow as AileronLeft, for the right V-tail parameter.
		/// </summary>
		public float VtailRight
		{
			get
			{
				return this.vtailRight;
			}
			set
			{
				value = RoundAndLimitTrim(value);

				if (this.vtailRight != value)
				{
					this.vtailRight = value;

					if (this.SetParam(this.vtailRightTrimParam, this.vtailRight))
					{
						this.Invoke((MethodInvoker)(() =>
						{
							this.LB_VtailRightValue.Text = this.vtailRight.ToString("0.00");
						}));
					}
				}
			}
		}

		/// <summary>
		/// Refuses and disables trimming when disconnected or armed. Otherwise it requests each of
		/// the four parameters, and their values return through MAV_OnParameterReceived.
		/// </summary>
		private void GetParameters()
		{
			if (MainView.GetInstance().IsConnected == false)
			{
				DarkMessageBox.ShowWarning("GCS is not connected to UAV. Please connect first.", "Please connect first.");
				this.ToggleTrimButtons(false);
				return;
			}

			if (MainView.MavConnection.CurrentState.IsVehicleArmed == true)
			{
				DarkMessageBox.ShowWarning("UAV is armed. Trimming not allowed. Please land and disarm.", "Please land and disarm.");
				this.ToggleTrimButtons(false);
				return;
			}

			// Resolves the names before requesting, so the requests, the reply matching and later
			// writes all use the same names.
			this.TakeTrimParametersOfPx4Version();

			// Use our custom built GetParams, don't overlap with other Parameter requests
			MainView.MavConnection.GetParam(this.aileronLeftTrimParam, 1, 1500);
			MainView.MavConnection.GetParam(this.aileronRightTrimParam, 1, 1500);
			MainView.MavConnection.GetParam(this.vtailLeftTrimParam, 1, 1500);
			MainView.MavConnection.GetParam(this.vtailRightTrimParam, 1, 1500);
		}

		/// <summary>
		/// Leaves the current names and signs untouched when anyPx4 is null. Otherwise it maps each
		/// default name through GetParamName and chooses the click signs from the left aileron
		/// name.
		/// </summary>
		private void TakeTrimParametersOfPx4Version()
		{
			var anyPx4 = MainView.GetInstance().anyPx4;
			if (anyPx4 == null)
			{
				return;
			}

			this.aileronLeftTrimParam  = anyPx4.GetParamName("PWM_AUX_TRIM1");
			this.aileronRightTrimParam = anyPx4.GetParamName("PWM_AUX_TRIM2");
			this.vtailLeftTrimParam    = anyPx4.GetParamName("PWM_AUX_TRIM3");
			this.vtailRightTrimParam   = anyPx4.GetParamName("PWM_AUX_TRIM4");

			if (this.aileronLeftTrimParam.StartsWith("CA_SV_CS"))
			{
				this.leftSurfaceUpSign = 1.0f;
				this.rightSurfaceUpSign = 1.0f;
			}
			else
			{
				this.leftSurfaceUpSign = -1.0f;
				this.rightSurfaceUpSign = 1.0f;
			}
		}

		/// <summary>
		/// Returns false without sending when disconnected or armed. Otherwise it disables the
		/// buttons and records name as awaited before the write, so a confirmation cannot arrive
		/// before the name is set.
		/// </summary>
		private bool SetParam(string name, float value)
		{
			if (MainView.GetInstance().IsConnected == false)
			{
				DarkMessageBox.ShowWarning("GCS is not connected to UAV. Please connect first.", "Please connect first.");
				return false;
			}

			if (MainView.MavConnection.CurrentState.IsVehicleArmed == true)
			{
				DarkMessageBox.ShowWarning("UAV is armed. Trimming not allowed. Please land and disarm.", "Please land and disarm.");
				return false;
			}

			this.ToggleTrimButtons(false);
			this.AWAIT_CURRENT_PARAM = name;

			return MainView.MavConnection.SetParam(name, value);
		}

		/// <summary>
		/// Re-enables trimming only when the confirmation matches the awaited name, then clears it
		/// so a repeated confirmation changes nothing.
		/// </summary>
		private void MavInterface_OnParameterSet(object sender, MAVLinkParam e)
		{
			if (e.Name.Equals(this.AWAIT_CURRENT_PARAM))
			{
				this.AWAIT_CURRENT_PARAM = "";
				this.ToggleTrimButtons(true);
			}
		}

		/// <summary>
		/// Builds the control tree and layout and gives the timer its interval. The timer is
		/// enabled only in TrimUI_HandleCreated, and all event handlers are attached by HookEvents
		/// and HookTrimButtonsEvents.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PanelContainer = new System.Windows.Forms.Panel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.ContentPanel = new System.Windows.Forms.Panel();
            this.ImageContainer = new System.Windows.Forms.Panel();
            this.BTN_VtailLeftDown = new DarkUI.Controls.DarkButton();
            this.BTN_VtailLeftUp = new DarkUI.Controls.DarkButton();
            this.BTN_VtailRightDown = new DarkUI.Controls.DarkButton();
            this.BTN_VtailRightUp = new DarkUI.Controls.DarkButton();
            this.BTN_AileronRightDown = new DarkUI.Controls.DarkButton();
            this.BTN_AileronRightUp = new DarkUI.Controls.DarkButton();
            this.BTN_AileronLeftDown = new DarkUI.Controls.DarkButton();
            this.BTN_AileronLeftUp = new DarkUI.Controls.DarkButton();
            this.LB_VtailLeftValue = new DarkUI.Controls.DarkLabel();
            this.LB_VtailRightValue = new DarkUI.Controls.DarkLabel();
            this.LB_AileronLeftValue = new DarkUI.Controls.DarkLabel();
            this.LB_AileronRightValue = new DarkUI.Controls.DarkLabel();
            this.SB_Image = new System.Windows.Forms.PictureBox();
            this.InfoPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.LBL_PitchValue = new DarkUI.Controls.DarkLabel();
            this.LBL_PitchTitle = new DarkUI.Controls.DarkLabel();
            this.LBL_RollValue = new DarkUI.Controls.DarkLabel();
            this.LBL_RollTitle = new DarkUI.Controls.DarkLabel();
			this.LBL_TrimStepTitle = new DarkUI.Controls.DarkLabel();
			this.NUD_TrimStep = new System.Windows.Forms.NumericUpDown();
			this.BottomControls = new System.Windows.Forms.Panel();
            this.BTN_Reboot = new DarkUI.Controls.DarkButton();
            this.BTN_Close = new DarkUI.Controls.DarkButton();
            this.TelemetryUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.PanelContainer.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.ContentPanel.SuspendLayout();
            this.ImageContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SB_Image)).BeginInit();
            this.InfoPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.BottomControls.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelContainer
			// 
			this.PanelContainer.Controls.Add(this.MainPanel);
            this.PanelContainer.Controls.Add(this.BottomControls);
            this.PanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelContainer.Location = new System.Drawing.Point(5, 5);
			this.PanelContainer.Name = "PanelContainer";
			this.PanelContainer.Padding = new System.Windows.Forms.Padding(10);
			this.PanelContainer.Size = new System.Drawing.Size(803, 437);
			this.PanelContainer.TabIndex = 0;
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.ContentPanel);
            this.MainPanel.Controls.Add(this.InfoPanel);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(10, 10);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(783, 385);
			this.MainPanel.TabIndex = 2;
			// 
			// ContentPanel
			// 
			this.ContentPanel.Controls.Add(this.ImageContainer);
            this.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ContentPanel.Location = new System.Drawing.Point(0, 45);
			this.ContentPanel.Name = "ContentPanel";
            this.ContentPanel.Size = new System.Drawing.Size(783, 340);
			this.ContentPanel.TabIndex = 1;
			// 
			// ImageContainer
			// 
            this.ImageContainer.Controls.Add(this.BTN_VtailLeftDown);
            this.ImageContainer.Controls.Add(this.BTN_VtailLeftUp);
            this.ImageContainer.Controls.Add(this.BTN_VtailRightDown);
            this.ImageContainer.Controls.Add(this.BTN_VtailRightUp);
            this.ImageContainer.Controls.Add(this.BTN_AileronRightDown);
            this.ImageContainer.Controls.Add(this.BTN_AileronRightUp);
            this.ImageContainer.Controls.Add(this.BTN_AileronLeftDown);
            this.ImageContainer.Controls.Add(this.BTN_AileronLeftUp);
            this.ImageContainer.Controls.Add(this.LB_VtailLeftValue);
            this.ImageContainer.Controls.Add(this.LB_VtailRightValue);
            this.ImageContainer.Controls.Add(this.LB_AileronLeftValue);
            this.ImageContainer.Controls.Add(this.LB_AileronRightValue);
            this.ImageContainer.Controls.Add(this.SB_Image);
			this.ImageContainer.Location = new System.Drawing.Point(141, 38);
			this.ImageContainer.Name = "ImageContainer";
			this.ImageContainer.Padding = new System.Windows.Forms.Padding(10);
			this.ImageContainer.Size = new System.Drawing.Size(500, 250);
			this.ImageContainer.TabIndex = 2;
			// 
			// BTN_VtailLeftDown
			// 
			this.BTN_VtailLeftDown.Location = new System.Drawing.Point(143, 213);
			this.BTN_VtailLeftDown.Name = "BTN_VtailLeftDown";
			this.BTN_VtailLeftDown.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_VtailLeftDown.Size = new System.Drawing.Size(53, 21);
			this.BTN_VtailLeftDown.TabIndex = 13;
			this.BTN_VtailLeftDown.Text = "DOWN";
			// 
			// BTN_VtailLeftUp
			// 
			this.BTN_VtailLeftUp.Location = new System.Drawing.Point(143, 188);
			this.BTN_VtailLeftUp.Name = "BTN_VtailLeftUp";
			this.BTN_VtailLeftUp.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_VtailLeftUp.Size = new System.Drawing.Size(53, 21);
			this.BTN_VtailLeftUp.TabIndex = 12;
			this.BTN_VtailLeftUp.Text = "UP";
			// 
			// BTN_VtailRightDown
			// 
			this.BTN_VtailRightDown.Location = new System.Drawing.Point(303, 213);
			this.BTN_VtailRightDown.Name = "BTN_VtailRightDown";
			this.BTN_VtailRightDown.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_VtailRightDown.Size = new System.Drawing.Size(53, 21);
			this.BTN_VtailRightDown.TabIndex = 11;
			this.BTN_VtailRightDown.Text = "DOWN";
			// 
			// BTN_VtailRightUp
			// 
			this.BTN_VtailRightUp.Location = new System.Drawing.Point(303, 188);
			this.BTN_VtailRightUp.Name = "BTN_VtailRightUp";
			this.BTN_VtailRightUp.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_VtailRightUp.Size = new System.Drawing.Size(53, 21);
			this.BTN_VtailRightUp.TabIndex = 10;
			this.BTN_VtailRightUp.Text = "UP";
			// 
			// BTN_AileronRightDown
			// 
			this.BTN_AileronRightDown.Location = new System.Drawing.Point(382, 132);
			this.BTN_AileronRightDown.Name = "BTN_AileronRightDown";
			this.BTN_AileronRightDown.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_AileronRightDown.Size = new System.Drawing.Size(53, 21);
			this.BTN_AileronRightDown.TabIndex = 9;
			this.BTN_AileronRightDown.Text = "DOWN";
			// 
			// BTN_AileronRightUp
			// 
			this.BTN_AileronRightUp.Location = new System.Drawing.Point(382, 58);
			this.BTN_AileronRightUp.Name = "BTN_AileronRightUp";
			this.BTN_AileronRightUp.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_AileronRightUp.Size = new System.Drawing.Size(53, 21);
			this.BTN_AileronRightUp.TabIndex = 8;
			this.BTN_AileronRightUp.Text = "UP";
			// 
			// BTN_AileronLeftDown
			// 
			this.BTN_AileronLeftDown.Location = new System.Drawing.Point(61, 132);
			this.BTN_AileronLeftDown.Name = "BTN_AileronLeftDown";
			this.BTN_AileronLeftDown.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_AileronLeftDown.Size = new System.Drawing.Size(53, 21);
			this.BTN_AileronLeftDown.TabIndex = 7;
			this.BTN_AileronLeftDown.Text = "DOWN";
			// 
			// BTN_AileronLeftUp
			// 
			this.BTN_AileronLeftUp.Location = new System.Drawing.Point(61, 58);
			this.BTN_AileronLeftUp.Name = "BTN_AileronLeftUp";
			this.BTN_AileronLeftUp.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_AileronLeftUp.Size = new System.Drawing.Size(53, 21);
			this.BTN_AileronLeftUp.TabIndex = 6;
			this.BTN_AileronLeftUp.Text = "UP";
			// 
			// LB_VtailLeftValue
			// 
			this.LB_VtailLeftValue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LB_VtailLeftValue.AutoSize = true;
			this.LB_VtailLeftValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LB_VtailLeftValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
			this.LB_VtailLeftValue.Location = new System.Drawing.Point(213, 220);
			this.LB_VtailLeftValue.Name = "LB_VtailLeftValue";
			this.LB_VtailLeftValue.Size = new System.Drawing.Size(32, 13);
			this.LB_VtailLeftValue.TabIndex = 5;
			this.LB_VtailLeftValue.Text = "0.00";
			// 
			// LB_VtailRightValue
			// 
			this.LB_VtailRightValue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LB_VtailRightValue.AutoSize = true;
			this.LB_VtailRightValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LB_VtailRightValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
			this.LB_VtailRightValue.Location = new System.Drawing.Point(255, 220);
			this.LB_VtailRightValue.Name = "LB_VtailRightValue";
			this.LB_VtailRightValue.Size = new System.Drawing.Size(32, 13);
			this.LB_VtailRightValue.TabIndex = 4;
			this.LB_VtailRightValue.Text = "0.00";
			// 
			// LB_AileronLeftValue
			// 
			this.LB_AileronLeftValue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LB_AileronLeftValue.AutoSize = true;
			this.LB_AileronLeftValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LB_AileronLeftValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
			this.LB_AileronLeftValue.Location = new System.Drawing.Point(82, 99);
			this.LB_AileronLeftValue.Name = "LB_AileronLeftValue";
			this.LB_AileronLeftValue.Size = new System.Drawing.Size(32, 13);
			this.LB_AileronLeftValue.TabIndex = 3;
			this.LB_AileronLeftValue.Text = "0.00";
			// 
			// LB_AileronRightValue
			// 
			this.LB_AileronRightValue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LB_AileronRightValue.AutoSize = true;
			this.LB_AileronRightValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LB_AileronRightValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
			this.LB_AileronRightValue.Location = new System.Drawing.Point(379, 99);
			this.LB_AileronRightValue.Name = "LB_AileronRightValue";
			this.LB_AileronRightValue.Size = new System.Drawing.Size(32, 13);
			this.LB_AileronRightValue.TabIndex = 2;
			this.LB_AileronRightValue.Text = "0.00";
			// 
			// SB_Image
			// 
			this.SB_Image.BackgroundImage = Properties.Resources.Songbird_outline_white;
			this.SB_Image.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.SB_Image.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SB_Image.Location = new System.Drawing.Point(10, 10);
			this.SB_Image.Name = "SB_Image";
			this.SB_Image.Size = new System.Drawing.Size(480, 230);
			this.SB_Image.TabIndex = 0;
			this.SB_Image.TabStop = false;
			// 
			// InfoPanel
			// 
			this.InfoPanel.Controls.Add(this.NUD_TrimStep);
			this.InfoPanel.Controls.Add(this.LBL_TrimStepTitle);
			this.InfoPanel.Controls.Add(this.tableLayoutPanel1);
			this.InfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.InfoPanel.Location = new System.Drawing.Point(0, 0);
			this.InfoPanel.Name = "InfoPanel";
			this.InfoPanel.Size = new System.Drawing.Size(783, 45);
			this.InfoPanel.TabIndex = 0;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.LBL_PitchValue, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.LBL_PitchTitle, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.LBL_RollValue, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.LBL_RollTitle, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(177, 45);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // LBL_PitchValue
            // 
            this.LBL_PitchValue.AutoSize = true;
            this.LBL_PitchValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PitchValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LBL_PitchValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_PitchValue.Location = new System.Drawing.Point(93, 27);
            this.LBL_PitchValue.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_PitchValue.Name = "LBL_PitchValue";
            this.LBL_PitchValue.Size = new System.Drawing.Size(79, 13);
            this.LBL_PitchValue.TabIndex = 3;
            this.LBL_PitchValue.Text = "0.00";
            this.LBL_PitchValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_PitchTitle
            // 
            this.LBL_PitchTitle.AutoSize = true;
            this.LBL_PitchTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PitchTitle.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_PitchTitle.Location = new System.Drawing.Point(5, 27);
            this.LBL_PitchTitle.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_PitchTitle.Name = "LBL_PitchTitle";
            this.LBL_PitchTitle.Size = new System.Drawing.Size(78, 13);
            this.LBL_PitchTitle.TabIndex = 2;
            this.LBL_PitchTitle.Text = "Pitch:";
            this.LBL_PitchTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_RollValue
            // 
            this.LBL_RollValue.AutoSize = true;
            this.LBL_RollValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_RollValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LBL_RollValue.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_RollValue.Location = new System.Drawing.Point(93, 5);
            this.LBL_RollValue.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_RollValue.Name = "LBL_RollValue";
            this.LBL_RollValue.Size = new System.Drawing.Size(79, 12);
            this.LBL_RollValue.TabIndex = 1;
            this.LBL_RollValue.Text = "0.00";
            this.LBL_RollValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_RollTitle
            // 
            this.LBL_RollTitle.AutoSize = true;
            this.LBL_RollTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_RollTitle.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_RollTitle.Location = new System.Drawing.Point(5, 5);
            this.LBL_RollTitle.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_RollTitle.Name = "LBL_RollTitle";
            this.LBL_RollTitle.Size = new System.Drawing.Size(78, 12);
            this.LBL_RollTitle.TabIndex = 0;
            this.LBL_RollTitle.Text = "Roll:";
            this.LBL_RollTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LBL_TrimStepTitle
			// 
			this.LBL_TrimStepTitle.AutoSize = true;
			this.LBL_TrimStepTitle.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
			this.LBL_TrimStepTitle.Location = new System.Drawing.Point(200, 16);
			this.LBL_TrimStepTitle.Name = "LBL_TrimStepTitle";
			this.LBL_TrimStepTitle.Size = new System.Drawing.Size(80, 13);
			this.LBL_TrimStepTitle.TabIndex = 1;
			this.LBL_TrimStepTitle.Text = "Step per click:";
			// 
			// NUD_TrimStep
			// 
			this.NUD_TrimStep.DecimalPlaces = 2;
			this.NUD_TrimStep.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
			this.NUD_TrimStep.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
			this.NUD_TrimStep.Maximum = new decimal(new int[] { 10, 0, 0, 131072 });
			this.NUD_TrimStep.Value = new decimal(new int[] { 1, 0, 0, 131072 });
			this.NUD_TrimStep.Location = new System.Drawing.Point(285, 13);
			this.NUD_TrimStep.Name = "NUD_TrimStep";
			this.NUD_TrimStep.Size = new System.Drawing.Size(55, 20);
			this.NUD_TrimStep.TabIndex = 2;
			// 
			// BottomControls
			// 
			this.BottomControls.Controls.Add(this.BTN_Reboot);
            this.BottomControls.Controls.Add(this.BTN_Close);
            this.BottomControls.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomControls.Location = new System.Drawing.Point(10, 395);
			this.BottomControls.Name = "BottomControls";
			this.BottomControls.Size = new System.Drawing.Size(783, 32);
			this.BottomControls.TabIndex = 1;
			// 
			// BTN_Reboot
			// 
			this.BTN_Reboot.Location = new System.Drawing.Point(89, 4);
			this.BTN_Reboot.Name = "BTN_Reboot";
			this.BTN_Reboot.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_Reboot.Size = new System.Drawing.Size(83, 23);
			this.BTN_Reboot.TabIndex = 1;
			this.BTN_Reboot.Text = "Reboot";
			// 
			// BTN_Close
			// 
			this.BTN_Close.Location = new System.Drawing.Point(5, 4);
			this.BTN_Close.Name = "BTN_Close";
			this.BTN_Close.Padding = new System.Windows.Forms.Padding(5);
			this.BTN_Close.Size = new System.Drawing.Size(78, 23);
			this.BTN_Close.TabIndex = 0;
			this.BTN_Close.Text = "Close";
			// 
			// TelemetryUpdateTimer
			// 
			this.TelemetryUpdateTimer.Interval = 1000;
			// 
			// TrimConfig
			// 
			this.Controls.Add(this.PanelContainer);
			this.Name = "TrimConfig";
			this.Padding = new System.Windows.Forms.Padding(5);
			this.Size = new System.Drawing.Size(813, 447);
            this.PanelContainer.ResumeLayout(false);
			this.MainPanel.ResumeLayout(false);
			this.ContentPanel.ResumeLayout(false);
			this.ImageContainer.ResumeLayout(false);
			this.ImageContainer.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.SB_Image)).EndInit();
			this.InfoPanel.ResumeLayout(false);
			this.InfoPanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.BottomControls.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
