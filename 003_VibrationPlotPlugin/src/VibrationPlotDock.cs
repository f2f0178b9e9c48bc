/*
 * Draws a live chart of three vibration values inside a dockable tool window. The constructor
 * builds an OxyPlot model with two axes, a legend and one series per value, then subscribes to
 * host connection and colour-mode events; if a link is already open it attaches to packets at
 * once. Each received packet is run on the UI thread, where packets with message id 241 add one
 * sample per series at a shared x counter and trim every series to its latest 100 points.
 */
using DarkUI.Docking;
using torsaFen;
using MavLinkNet;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System;
using System.Linq;
using System.Windows.Forms;

namespace VibrationPlotPlugin
{
    public class VibrationPlotDock : DarkToolWindow
    {
        private PlotView LivePlotOxy;
        private AreaSeries vibrationX;
        private AreaSeries vibrationY;
        private AreaSeries vibrationZ;
        private PlotModel Plot;

        /// <summary>
        /// Shared x value for all three series; it grows by one per vibration packet and is not
        /// reset, so x keeps advancing after old points are trimmed.
        /// </summary>
        private int ticker = 0;
        /// <summary>
        /// Cap on points per series; with 105 points, RemoveRange(0, 5) drops the five oldest.
        /// </summary>
        private const int VALUES_LIMIT = 100;

        /// <summary>
        /// The window counts as docked whenever it has a parent control; packets are ignored
        /// otherwise.
        /// </summary>
        private bool IsOnDock => Parent != null;

        public VibrationPlotDock()
        {
            InitializeComponent();

            Plot = new PlotModel();

            // Zoom and pan are disabled on both axes, so the user cannot move the view away from
            // the streaming data.
            Plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = false,
                IsPanEnabled = false
            }
            );

            Plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                IsPanEnabled = false
            }
            );

            Plot.Legends.Add(new Legend
            {
                LegendTitle = "",
                LegendPosition = LegendPosition.LeftTop,
                LegendTextColor = OxyColors.Gray
            }
            );

            // Fill and the second line are transparent, so each AreaSeries draws only a coloured
            // line with circle markers.
            vibrationX = new AreaSeries
            {
                StrokeThickness = 2,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Green,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.Transparent,
                DataFieldX2 = "X",
                Title = "Vibration X",
                MarkerType = MarkerType.Circle

            };

            // In the tracker format, index 4 is the point's y value, shown with one decimal.
            vibrationX.TrackerFormatString = "Vibration X: {4:0.0}";

            Plot.Series.Add(vibrationX);

            vibrationY = new AreaSeries
            {
                StrokeThickness = 2,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Orange,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.Transparent,
                DataFieldX2 = "X",
                Title = "Vibration Y",
                MarkerType = MarkerType.Circle

            };

            vibrationY.TrackerFormatString = "Vibration Y: {4:0.0}";

            Plot.Series.Add(vibrationY);

            vibrationZ = new AreaSeries
            {
                StrokeThickness = 2,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Red,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.Transparent,
                DataFieldX2 = "X",
                Title = "Vibration Z",
                MarkerType = MarkerType.Circle
            };

            vibrationZ.TrackerFormatString = "Vibration Z: {4:0.0}";

            Plot.Series.Add(vibrationZ);

            LivePlotOxy.Model = Plot;

            // Starts with the light grey also used for day mode; ColorModeSwitched replaces it
            // later.
            ToggleColors(OxyColor.FromRgb(180, 180, 180));

            HookEvents();

            // Covers a link that is already open when the window is created, since otherwise the
            // packet handler is only attached from the Connected event.
            if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
            {
                OnConnectEventHandle();
            }
        }

        /// <summary>
        ///     Toggles theme
        /// </summary>
        private void ToggleColors(OxyColor color)
        {
            Plot.TextColor = color;
            Plot.PlotAreaBorderColor = color;

            // First() expects the legend added in the constructor, so this must run after that
            // Add.
            Plot.Legends.First().LegendTextColor = color;

            // The count checks guard the index access; the constructor adds the bottom axis at 0
            // and the left axis at 1.
            if (Plot.Axes.Count > 0)
            {
                Plot.Axes[0].TicklineColor = color;
            }

            if (Plot.Axes.Count > 1)
            {
                Plot.Axes[1].TicklineColor = color;
            }
        }

        private void HookEvents()
        {
            // Connection state drives the packet subscription: Connected attaches the packet
            // handler and Disconnected removes it.
            MainView.Connected += (sender, e) => OnConnectEventHandle();
            MainView.Disconnected += (sender, e) => OnDisconnectEventHandle();

            MainView.ColorModeSwitched += MainView_ColorModeSwitched;
        }

        private void MainView_ColorModeSwitched(object sender, EventArgs e)
        {
            // When not in day mode the text, border, legend and ticks turn dark grey (50,50,50);
            // day mode uses light grey (180,180,180).
            if (!MainView.isDayMode)
            {
                ToggleColors(OxyColor.FromRgb(50, 50, 50));
            }
            else
            {
                ToggleColors(OxyColor.FromRgb(180, 180, 180));
            }
        }

        private void OnConnectEventHandle()
        {
            if (MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived += MAV_OnPacketReceived;
            }
        }

        private void OnDisconnectEventHandle()
        {
            if (MainView.MavConnection != null)
            {
                // Removing a handler that is not attached has no effect in C#, so this runs fine
                // even without an earlier Connected.
                MainView.MavConnection.OnPacketReceived -= MAV_OnPacketReceived;
            }
        }

        private void MAV_OnPacketReceived(object sender, MavLinkNet.MavLinkPacketBase e)
        {
            if (!IsOnDock)
            {
                return;
            }

            // Invoke runs the update on the window's UI thread and blocks the caller until it
            // finishes, so series points and the view are changed only there.
            Invoke(new MethodInvoker(() =>
            {
                var uas = e.Message;

                if (uas.MessageId == 241)
                {
                    // Message id 241 is handled as a UasVibration; packets with other ids are
                    // ignored.
                    var vibration = uas as UasVibration;

                    // Post-increment: the first sample gets x = 0, the next x = 1, and all three
                    // series share that x.
                    int x = ticker++;

                    vibrationX.Points.Add(new DataPoint(x, vibration.VibrationX));
                    vibrationY.Points.Add(new DataPoint(x, vibration.VibrationY));
                    vibrationZ.Points.Add(new DataPoint(x, vibration.VibrationZ));

                    // Removal is from the front, so each series keeps its newest 100 points; for
                    // example, at 101 points the single oldest one is dropped.
                    if (vibrationX.Points.Count > VALUES_LIMIT)
                    {
                        vibrationX.Points.RemoveRange(0, (vibrationX.Points.Count - VALUES_LIMIT));
                    }

                    if (vibrationY.Points.Count > VALUES_LIMIT)
                    {
                        vibrationY.Points.RemoveRange(0, (vibrationY.Points.Count - VALUES_LIMIT));
                    }

                    if (vibrationZ.Points.Count > VALUES_LIMIT)
                    {
                        vibrationZ.Points.RemoveRange(0, (vibrationZ.Points.Count - VALUES_LIMIT));
                    }

                    // Samples are still stored while hidden, but the redraw is skipped; passing
                    // true also refreshes the series data and axis ranges.
                    if (this.Visible)
                    {
                        LivePlotOxy.InvalidatePlot(true);
                    }
                }
            }));
        }

        /// <summary>
        /// Creates the plot view to fill the window and sets the dock defaults: the bottom dock
        /// area and the dock title text.
        /// </summary>
        private void InitializeComponent()
        {
            LivePlotOxy = new PlotView();
            SuspendLayout();
            // 
            // LivePlotOxy
            // 
            LivePlotOxy.Dock = DockStyle.Fill;
            LivePlotOxy.Location = new System.Drawing.Point(0, 25);
            LivePlotOxy.Name = "LivePlotOxy";
            LivePlotOxy.PanCursor = Cursors.Hand;
            LivePlotOxy.Size = new System.Drawing.Size(659, 125);
            LivePlotOxy.TabIndex = 0;
            LivePlotOxy.Text = "plotView1";
            LivePlotOxy.ZoomHorizontalCursor = Cursors.SizeWE;
            LivePlotOxy.ZoomRectangleCursor = Cursors.SizeNWSE;
            LivePlotOxy.ZoomVerticalCursor = Cursors.SizeNS;
            Controls.Add(LivePlotOxy);
            DefaultDockArea = DarkDockArea.Bottom;
            DockText = "Vibration Plot";
            Name = "VibrationPlotDock";
            Size = new System.Drawing.Size(659, 150);
            ResumeLayout(false);
        }
    }
}
