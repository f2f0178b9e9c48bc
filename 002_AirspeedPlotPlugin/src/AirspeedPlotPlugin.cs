/*
 * Adds a docked panel that plots airspeed, groundspeed and windspeed from the live vehicle
 * connection over a sliding window of time. AirspeedPlot is the plugin entry point, and its Run
 * creates the AirspeedPlotDock window. The dock builds an OxyPlot model with three series and
 * starts a one-second timer. Each tick reads the current vehicle state, appends one point per
 * series and drops the oldest point past the limit. Day/night colour switches from MainView
 * re-theme the same model in place.
 */
using DarkUI.Docking;
using torsaFen;
using FenvaRa;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using Utilities;

namespace AirspeedPlotPlugin
{
    public class AirspeedPlot : IPlugin
    {
        public DarkToolWindow pluginUI { get; set; }
        public string Name => "Airspeed Plot";
        public string InsertAfter => "";
        public string MenuPath => "View/Airspeed Plot";
        public string gcsVersion => "1.8.11.0";
        public bool isWidget => true;
        public bool isLicenseValidated { get; set; }

        public void Run()
        {
            // The constructor has already set SerializationKey to "DockSpeedPlot", so assigning it
            // afterwards makes "AirspeedPlotPlugin" the key that takes effect.
            pluginUI = new AirspeedPlotDock();
            pluginUI.SerializationKey = "AirspeedPlotPlugin";
        }

        public void RunOnClose()
        {
            
        }

        public void RunOnStart()
        {
            
        }
    }
    public class AirspeedPlotDock : DarkToolWindow
    {
        AreaSeries Airspeed;
        AreaSeries Groundspeed;
        AreaSeries Windspeed;

        PlotModel Plot;

        /// <summary>
        /// Each series holds at most 120 points, which is about two minutes of history at one
        /// sample per one-second tick.
        /// </summary>
        const int PLOT_VALUES_LIMIT = 120;

        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private OxyPlot.WindowsForms.PlotView speedPlotOxy;

        /// <summary>
        /// The dock counts as active only while it has a parent container, and the timer does
        /// nothing until then.
        /// </summary>
        private bool IsOnDock
        {
            get
            {
                return this.Parent != null;
            }
        }
        private DateTime timeStart = DateTime.MinValue;

        public AirspeedPlotDock()
        {
            // This call must come first because it creates speedPlotOxy, which receives the model
            // further down.
            InitializeComponent();

            Plot = new PlotModel();

            Plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, IsZoomEnabled = false, IsPanEnabled = false });
            Plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, IsZoomEnabled = false, IsPanEnabled = false });
            // The right axis has its own key so the windspeed series can scale independently of
            // the left axis, which airspeed and groundspeed share.
            Plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Right, IsZoomEnabled = false, IsPanEnabled = false, Key = "Windspeed", Title = "Windspeed" });
            Plot.Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.LeftTop, LegendTextColor = OxyColors.Gray });

            // Unit labels are read once here. Plotted values are converted on every tick instead.
            Airspeed = new AreaSeries { StrokeThickness = 2, LineStyle = LineStyle.Solid, Color = OxyColors.Blue, Color2 = OxyColors.Transparent, Fill = OxyColors.Transparent, DataFieldX2 = "X", Title = "Airspeed (" + MainView.UnitsConverter.GetSpeedUnits + ")", MarkerType = MarkerType.None };
            Groundspeed = new AreaSeries { StrokeThickness = 2, LineStyle = LineStyle.Solid, Color = OxyColors.SandyBrown, Color2 = OxyColors.Transparent, Fill = OxyColors.Transparent, DataFieldX2 = "X", Title = "Groundspeed (" + MainView.UnitsConverter.GetSpeedUnits + ")", MarkerType = MarkerType.None };
            Windspeed = new AreaSeries { StrokeThickness = 2, LineStyle = LineStyle.Solid, Color = OxyColors.Red, Color2 = OxyColors.Transparent, Fill = OxyColors.Transparent, DataFieldX2 = "X", YAxisKey = "Windspeed", Title = "Windspeed (" + MainView.UnitsConverter.GetSpeedUnits + ")", MarkerType = MarkerType.None };

            Airspeed.TrackerFormatString = "Airspeed: {4:0.0} " + MainView.UnitsConverter.GetSpeedUnits;
            Groundspeed.TrackerFormatString = "Groundspeed: {4:0.0} " + MainView.UnitsConverter.GetSpeedUnits;
            Windspeed.TrackerFormatString = "Windspeed: {4:0.0} " + MainView.UnitsConverter.GetSpeedUnits;

            Plot.Series.Add(Airspeed);
            Plot.Series.Add(Groundspeed);
            Plot.Series.Add(Windspeed);

            speedPlotOxy.Model = Plot;

            timeStart = DateTime.Now;

            HookEvents();

            // This applies the day-mode colour at startup. Later changes arrive through the
            // ColorModeSwitched handler.
            ToggleColors(OxyColor.FromRgb(180, 180, 180));
        }

        private void ToggleColors(OxyColor color)
        {
            if (Plot != null)
            {
                Plot.TextColor = color;
                Plot.PlotAreaBorderColor = color;
                // First() relies on the single legend added in the constructor. Only axes 0 and 1
                // (bottom and left) are recoloured, so the right windspeed axis keeps its default
                // tick colour.
                Plot.Legends.First().LegendTextColor = color;
                if (Plot.Axes.Count > 0) { Plot.Axes[0].TicklineColor = color; }
                if (Plot.Axes.Count > 1) { Plot.Axes[1].TicklineColor = color; }
            }
        }

        private void HookEvents()
        {
            MainView.ColorModeSwitched += MainView_ColorModeSwitched;
        }

        private void MainView_ColorModeSwitched(object sender, System.EventArgs e)
        {
            if (!MainView.isDayMode)
            {
                ToggleColors(OxyColor.FromRgb(50, 50, 50));
            }
            else
            {
                ToggleColors(OxyColor.FromRgb(180, 180, 180));
            }
        }

        /// <summary>
        /// The timer is enabled here with a 1000 ms interval, so ticks start as soon as the control
        /// is built.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.speedPlotOxy = new OxyPlot.WindowsForms.PlotView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // speedPlotOxy
            // 
            this.speedPlotOxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.speedPlotOxy.Location = new System.Drawing.Point(0, 25);
            this.speedPlotOxy.Name = "speedPlotOxy";
            this.speedPlotOxy.PanCursor = System.Windows.Forms.Cursors.Hand;
            this.speedPlotOxy.Size = new System.Drawing.Size(653, 145);
            this.speedPlotOxy.TabIndex = 0;
            this.speedPlotOxy.Text = "plotView1";
            this.speedPlotOxy.ZoomHorizontalCursor = System.Windows.Forms.Cursors.SizeWE;
            this.speedPlotOxy.ZoomRectangleCursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.speedPlotOxy.ZoomVerticalCursor = System.Windows.Forms.Cursors.SizeNS;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // AirspeedPlotDock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.speedPlotOxy);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Bottom;
            this.DockText = "Air- Ground speed Plot";
            this.Name = "AirspeedPlotDock";
            this.SerializationKey = "DockSpeedPlot";
            this.Size = new System.Drawing.Size(653, 170);
            this.Load += new System.EventHandler(this.AirspeedPlotDock_Load);
            this.VisibleChanged += new System.EventHandler(this.AirspeedPlotDock_VisibleChanged);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The flag starts true. It is set again on Load and whenever the connection is down, so
        /// the next connected tick starts a fresh plot.
        /// </summary>
        bool doResetPlot = true;

        private void AirspeedPlotDock_Load(object sender, EventArgs e)
        {
            doResetPlot = true;
        }

        private void AirspeedPlotDock_VisibleChanged(object sender, EventArgs e)
        {
            
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // only do the following is active
            if (!IsOnDock)
                return;

            if (this.IsHandleCreated)
            {
                if (MainView.MavConnection != null && MainView.MavConnection.IsConnected)
                {
                    try
                    {
                        // The cast truncates, so a loss of 3.9 seconds still plots and only 4
                        // seconds or more skips the tick. Exceptions while reading the state are
                        // swallowed and plotting continues.
                        if ((int)MainView.MavConnection.CurrentState.telemetryLostSeconds > 3)
                        {
                            return;
                        }
                    }
                    catch { } // ignore null errors

                    if (doResetPlot)
                    {
                        // Clearing all three series and restarting timeStart together keeps the x
                        // axis counting from zero after each reconnect or reload.
                        doResetPlot = false;
                        Airspeed.Points.Clear();
                        Groundspeed.Points.Clear();
                        Windspeed.Points.Clear();
                        timeStart = DateTime.Now;
                    }

                    // The x value is whole seconds since timeStart, truncated.
                    int timenow = (int)(DateTime.Now - timeStart).TotalSeconds;

                    // A tick adds nothing when all three speeds are exactly zero.
                    if (MainView.MavConnection.CurrentState.VehicleAirSpeed != 0 || MainView.MavConnection.CurrentState.VehicleGroundSpeed != 0 || MainView.MavConnection.CurrentState.WindSpeed != 0)
                    {

                        // The raw airspeed is the fallback when altitude is zero, the density is
                        // not positive, or the correction throws.
                        double vrmsairspeed = MainView.MavConnection.CurrentState.VehicleAirSpeed;
                        // ias to eas conversion
                        try
                        {
                            if (MainView.MavConnection.CurrentState.VehicleAltitudeASL != 0)
                            {
                                double rawairspeed = MainView.MavConnection.CurrentState.VehicleAirSpeed;
                                double relativedensity = ISA.barometricDensity(MainView.MavConnection.CurrentState.VehicleAltitudeASL);
                                if (relativedensity > 0)
                                {
                                    // Correct for the change of density
                                    vrmsairspeed = rawairspeed / Math.Sqrt(relativedensity / 1.225);
                                }
                            }
                        }
                        catch { } // ignore div0 errors

                        Airspeed.Points.Add(new DataPoint(timenow, MainView.UnitsConverter.SpeedToDisplayUnits(vrmsairspeed)));
                        Groundspeed.Points.Add(new DataPoint(timenow, MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.VehicleGroundSpeed)));
                        Windspeed.Points.Add(new DataPoint(timenow, MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.WindSpeed)));

                        // All three series gain one point per tick, so their counts stay equal and
                        // at most one removal is needed each time.
                        if (Airspeed.Points.Count > PLOT_VALUES_LIMIT)
                        {
                            Airspeed.Points.RemoveAt(0);
                        }

                        if (Groundspeed.Points.Count > PLOT_VALUES_LIMIT)
                        {
                            Groundspeed.Points.RemoveAt(0);
                        }

                        if (Windspeed.Points.Count > PLOT_VALUES_LIMIT)
                        {
                            Windspeed.Points.RemoveAt(0);
                        }

                        // Adjust Y-Axis to always focus on vacant space
                        Plot.DefaultYAxis.Minimum = Math.Min(Airspeed.Points.Select(y => y.Y).Min(), Groundspeed.Points.Select(y => y.Y).Min()) * 0.95;

                        // The model is updated while hidden, but it is redrawn only when visible.
                        if (this.Visible)
                            Plot.InvalidatePlot(true);
                    }
                }
                else
                {
                    doResetPlot = true;
                }
            }
        }
    }
}
