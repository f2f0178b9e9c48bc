/*
 * Shows an elevation profile of the current mission in a docked tool window: a line series of
 * waypoint altitudes and an area series of terrain heights, both plotted against distance along
 * the route. When a flight route is generated, or the window's handle is created,
 * OnFlightRouteGenerated waits off the UI thread until no rebuild is flagged as running, then
 * starts UpdatePlotAsync on a worker task. That task fetches the mission, rebuilds both series and
 * the waypoint labels under the model's lock, and rescales the axes. All control changes are
 * posted to the UI thread with BeginInvoke. The zoom buttons step-zoom around the plot's centre,
 * and color-mode switches swap the button images and the text and tick colors.
 */
using DarkUI.Docking;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.Docking
{
    internal partial class DockElevationPlot : DarkToolWindow
    {
        /// <summary>
        /// Line series with one point per valid navigation waypoint: X is the accumulated route
        /// distance and Y is the waypoint's absolute altitude, or -1 when its frame gives none.
        /// </summary>
        LineSeries areaSeriesWP;
        /// <summary>
        /// Terrain heights sampled every 50 distance units along each leg, plus one point at each
        /// waypoint; ocean or invalid lookups are plotted at 0.
        /// </summary>
        AreaSeries areaSeriesSRTM;

        /// <summary>
        /// Model shared by the UI thread and the worker task; UpdatePlot runs with its SyncRoot
        /// held.
        /// </summary>
        PlotModel Plot;

        const float PLOT_PADDING = 0.025f;

        /// <summary>
        /// Set by UpdatePlotAsync for its whole run; OnFlightRouteGenerated polls it before
        /// starting another rebuild.
        /// </summary>
        private bool plotIsUpdating = false;
        /// <summary>
        /// Counts one-second polls of plotIsUpdating; it is reset to 0 before each rebuild starts.
        /// </summary>
        private int lockCounter = 0;

        public DockElevationPlot()
        {
            InitializeComponent();

            Plot = new PlotModel();
            Plot.PlotType = PlotType.Cartesian;

            // The model starts as XY; ZoomReset flips it between XY and Cartesian on each click.
            Plot.PlotType = PlotType.XY;
            // The legend must be added before ToggleColors runs, because ToggleColors reads
            // Legends.First(), which throws on an empty collection.
            Plot.Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.LeftTop });

            this.areaSeriesWP = new LineSeries
            {
                StrokeThickness = 2,                
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Lime
            };
            this.areaSeriesWP.Title = "Planned route(AMSL)";
            this.areaSeriesWP.MarkerType = MarkerType.Circle;
            this.areaSeriesWP.MarkerSize = 3;
            this.areaSeriesWP.MarkerFill = OxyColors.Lime;

            this.areaSeriesSRTM = new AreaSeries
            {
                StrokeThickness = 2,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Red,
                Color2 = OxyColors.Transparent,
                Fill = OxyColor.FromArgb(50, 255, 0, 0),
                DataFieldX2 = "X"                
            };
            this.areaSeriesSRTM.Title = "Terrain profile(SRTM)";
            this.areaSeriesSRTM.MarkerType = MarkerType.None;            

            // In these tracker strings, {4} is the tracked point's Y value, its altitude, shown
            // with one decimal.
            this.areaSeriesWP.TrackerFormatString = "AMSL: {4:0.0} m";
            this.areaSeriesSRTM.TrackerFormatString = "SRTM: {4:0.0} m";

            Plot.Series.Add(this.areaSeriesWP);            
            Plot.Series.Add(this.areaSeriesSRTM);

            ElevationPlotOxy.Model = this.Plot;

            // Axes[0] is the left altitude axis and Axes[1] the bottom distance axis; ToggleColors
            // addresses them by these indexes.
            Plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, TicklineColor = OxyColor.FromRgb(180, 180, 180) });
            Plot.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, TicklineColor = OxyColor.FromRgb(180, 180, 180) });

            // Starts with the same gray that the day-mode branch of MainView_ColorModeSwitched
            // uses.
            ToggleColors(OxyColor.FromRgb(180, 180, 180));
            HookEvents();
        }

        /// <summary>
        /// Recolors text, border, legend text and the tick lines of the first two axes; the count
        /// checks keep it from failing before the axes are added.
        /// </summary>
        void ToggleColors(OxyColor color)
        {
            this.Plot.TextColor = color;
            this.Plot.PlotAreaBorderColor = color;
            this.Plot.Legends.First().LegendTextColor = color;
            if (this.Plot.Axes.Count > 0)
            {
                this.Plot.Axes[0].TicklineColor = color;
            }
            if (this.Plot.Axes.Count > 1)
            {
                this.Plot.Axes[1].TicklineColor = color;
            }
        }

        /// <summary>
        /// Centres the progress picture over the plot view. For a 624x157 view and a 45x45 picture,
        /// Left = Math.Round(289.5) = 290 (rounding to even) and Top = 56.
        /// </summary>
        void ResizeProgressLoop()
        {
            this.ProgressLoop.Left = (int)Math.Round(this.ElevationPlotOxy.Width * 0.5f - this.ProgressLoop.Width * 0.5f);
            this.ProgressLoop.Top = (int)Math.Round(this.ElevationPlotOxy.Height * 0.5f - this.ProgressLoop.Height * 0.5f);
        }

        /// <summary>
        /// Needs MainView._dockMap to be set before the constructor runs, since it subscribes to an
        /// event on it. Dock and visibility changes rescale the axes, and resizing re-centres the
        /// progress picture.
        /// </summary>
        void HookEvents()
        {
            MainView._dockMap.OnFlightRouteGenerated += OnFlightRouteGenerated;
            MainView.ColorModeSwitched += MainView_ColorModeSwitched;
            this.DockChanged += (s, e) =>
            {
                UpdatePlotAxisScale();
            };
            this.VisibleChanged += (s, e) =>
            {
                UpdatePlotAxisScale();
            };
            this.Resize += (s, e) =>
            {
                ResizeProgressLoop();
            };
            // BeginInvoke needs a window handle, so the first redraw is posted only when one
            // already exists.
            if (this.IsHandleCreated)
                BeginInvoke((MethodInvoker)delegate {
                    Plot.InvalidatePlot(true);
                    ResizeProgressLoop();
                });

            // OnFlightRouteGenerated does nothing without a handle, so reusing it here runs the
            // first rebuild as soon as a handle appears.
            HandleCreated += OnFlightRouteGenerated;

            BTN_PlotZoomIn.Click += (s, e) =>
            {
                ZoomPlot();
            };
            // -50 gives a zoom step of -0.05 in ZoomPlot; the zoom-in button's default of 50 gives
            // +0.05.
            BTN_PlotZoomOut.Click += (s, e) =>
            {
                ZoomPlot(-50);
            };
            BTN_FitPlotReset.Click += (s, e) =>
            {
                ZoomReset();
            };
        }

        /// <summary>
        /// Reads MainView.isDayMode when the event fires. Day mode uses the default images and gray
        /// 180, while the other mode uses the _b images and gray 50.
        /// </summary>
        private void MainView_ColorModeSwitched(object sender, EventArgs e)
        {
            if (MainView.isDayMode)
            {
                BTN_PlotZoomIn.Image = Properties.Resources.zoom_in;
                BTN_PlotZoomOut.Image = Properties.Resources.zoom_out;
                BTN_FitPlotReset.Image = Properties.Resources.zoom_reset;
                ToggleColors(OxyColor.FromRgb(180, 180, 180));
            }
            else
            {
                BTN_PlotZoomIn.Image = Properties.Resources.zoom_in_b;
                BTN_PlotZoomOut.Image = Properties.Resources.zoom_out_b;
                BTN_FitPlotReset.Image = Properties.Resources.zoom_reset_b;
                ToggleColors(OxyColor.FromRgb(50, 50, 50));
            }
            
        }

        /// <summary>
        /// Imitates one mouse-wheel step at the view's centre: Step = delta * 0.001 * zoomFactor,
        /// so 50 gives 0.05. FineControl comes from IsControlDown on a newly made args object,
        /// which has not been set. Started applies the zoom once.
        /// </summary>
        private void ZoomPlot(int zoomDelta = 50)
        {
            var zoomFactor = 1;
            var oxyMouseWeelEventArgs = new OxyMouseWheelEventArgs { Delta = zoomDelta };
            oxyMouseWeelEventArgs.Position = new ScreenPoint(ElevationPlotOxy.Width / 2, ElevationPlotOxy.Height / 2);
            var zoomManipulator = new ZoomStepManipulator(ElevationPlotOxy);
            zoomManipulator.Step = oxyMouseWeelEventArgs.Delta * 0.001 * zoomFactor;
            zoomManipulator.FineControl = oxyMouseWeelEventArgs.IsControlDown;
            zoomManipulator.Started(oxyMouseWeelEventArgs);            
        }

        /// <summary>
        /// Each click flips PlotType before resetting all axes, so successive resets alternate
        /// between OxyPlot's equal-scaled Cartesian layout and the independent XY layout.
        /// InvalidatePlot(false) redraws without updating the series data.
        /// </summary>
        private void ZoomReset()
        {
            if (this.Plot.PlotType == PlotType.Cartesian)
            {
                this.Plot.PlotType = PlotType.XY;
            }
            else
            {
                this.Plot.PlotType = PlotType.Cartesian;
            }

            ElevationPlotOxy.ActualModel.ResetAllAxes();
            ElevationPlotOxy.InvalidatePlot(false);
        }

        void OnFlightRouteGenerated(object sender, EventArgs e)
        {
            if (this.IsHandleCreated)
            {
                // Created unstarted, so the update runs only after the waiting task below sees the
                // flag clear.
                var taskUpdatePlot = new Task(() => UpdatePlotAsync());
                // This waits, off the UI thread, while a previous update has the flag set. After more
                // than 10 checks a second apart the flag is forced clear, so a stuck update cannot
                // block new ones indefinitely.
                Task.Run(() =>
                {
                    while (this.plotIsUpdating)
                    {
                        // The counter starts at 0, so the test first succeeds on the twelfth
                        // check, when the value read is 11; the loop then exits after one more
                        // sleep.
                        if (this.lockCounter++ > 10)
                        {
                            plotIsUpdating = false;
                        }
                        Thread.Sleep(1000);
                    }
                    // Reset whether or not any waiting happened, so each route event gets its own
                    // allowance of checks.
                    this.lockCounter = 0;
                    taskUpdatePlot.Start();
                });
            }
        }

        /// <summary>
        /// This runs on a worker task. Every control change is marshalled through BeginInvoke, the
        /// plot's data is rebuilt under the model's lock, which drawing also takes, and
        /// plotIsUpdating stays true for the whole rebuild.
        /// </summary>
        private void UpdatePlotAsync()
        {
            this.plotIsUpdating = true;
            BeginInvoke((MethodInvoker)delegate {
                ProgressLoop.Visible = true;
            });
            // Fetched on the worker thread, before the model lock is taken.
            var wps = MainView.Mission.GeneratePlainMission();
            lock (Plot.SyncRoot)
            {
                UpdatePlot(wps);
            }
            // Called after the lock is released; the rescale itself is posted to the UI thread.
            UpdatePlotAxisScale();
            BeginInvoke((MethodInvoker)delegate {
                ProgressLoop.Visible = false;
            });
            this.plotIsUpdating = false;
        }

        /// <summary>
        /// GLOBAL altitudes are returned unchanged. GLOBAL_RELATIVE_ALT adds the terrain height at
        /// the home position: for example, home terrain 120 plus a waypoint alt of 50 gives 170.
        /// Every other frame gives -1, which is plotted and used for the label as it stands.
        /// </summary>
        public double GetWaypointAbsoluteAltitude(Locationwp waypoint)
        {
            switch (waypoint.frame)
            {
                case (int)MAVLink.MAV_FRAME.GLOBAL:
                    return waypoint.alt;
                case (int)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT:
                    return srtm.getAltitude(MainView.Mission.HomePosition.lat, MainView.Mission.HomePosition.lng).alt + waypoint.alt;
                default:
                    // Not an absolute altitude
                    return -1;
            }
        }


        /// <summary>
        /// Clears the series and annotations, then walks every waypoint, using only navigation
        /// commands with valid positions. The first list entry is plotted at X = 0. Every later one
        /// is joined to the nearest earlier entry that Common.isValidPosition accepts; if the
        /// search reaches the start of the list first, the last entry it read is used. The method
        /// returns 0 in every case.
        /// </summary>
        int UpdatePlot(List<Locationwp> wps)
        {
            areaSeriesWP.Points.Clear();
            areaSeriesSRTM.Points.Clear();
            Plot.Annotations.Clear();
            Plot.InvalidatePlot(true);
            PointLatLngAlt start;
            PointLatLngAlt prevPoint;
            float dist = 0;
            int pointsList = 0;
            for (var a = 0; a < wps.Count; a++)
            {
                if (Common.isNavigationCommand(wps[a]))
                {
                    if (wps[a].toLatLonAlt().isValid())
                    {
                        if (a > 0)
                        {
                            start = wps[a].toLatLonAlt();
                            var b = 1;
                            var prevWP = wps[a - b];
                            while (!Common.isValidPosition(prevWP))
                            {
                                if (a - b < 0)
                                {
                                    break;
                                }
                                prevWP = wps[a - b];
                                b++;
                            }
                            prevPoint = prevWP.toLatLonAlt();
                            // The sample count is the leg length divided by 50, truncated, with a
                            // minimum of 1. A 230 leg gives 4 samples, at dist+0, +50, +100 and
                            // +150, and the waypoint itself then adds a point at dist+230.
                            var count = (int)(prevPoint.GetDistance(start) / 50);
                            if (count == 0)
                                count = 1;

                            // The per-sample latitude and longitude steps are cast to float before
                            // being added to the previous point's coordinates.
                            var latdif = (float)(start.Lat - prevPoint.Lat) / count;
                            var lngdif = (float)(start.Lng - prevPoint.Lng) / count;

                            for (var jj = 0; jj < count; jj++)
                            {
                                var altresponce = srtm.getAltitude(prevPoint.Lat + jj * latdif, prevPoint.Lng + jj * lngdif);

                                if (altresponce != srtm.altresponce.Ocean && altresponce != srtm.altresponce.Invalid)
                                {
                                    this.areaSeriesSRTM.Points.Add(new DataPoint(dist + jj * 50, altresponce.alt));
                                }
                                else
                                {
                                    this.areaSeriesSRTM.Points.Add(new DataPoint(dist + jj * 50, 0));
                                }
                            }

                            dist += (float)prevPoint.GetDistance(start);
                            // If the distance comes out NaN, the route continues one unit past the
                            // last waypoint's X, or restarts at 0 when no waypoint has been
                            // plotted yet.
                            if (float.IsNaN(dist))
                            {
                                if (areaSeriesWP.Points.Count > 0)
                                {
                                    dist = (float)(this.areaSeriesWP.Points[this.areaSeriesWP.Points.Count - 1].X + 1);
                                }
                                else
                                {
                                    dist = 0;
                                }
                            }

                            var waypointAlt = GetWaypointAbsoluteAltitude(wps[a]);
                            this.areaSeriesWP.Points.Add(new DataPoint(dist, waypointAlt));

                            var altitude = srtm.getAltitude(wps[a].lat, wps[a].lng);
                            if (altitude != srtm.altresponce.Ocean && altitude != srtm.altresponce.Invalid)
                            {
                                this.areaSeriesSRTM.Points.Add(new DataPoint(dist, altitude.alt));
                            }
                            else
                            {
                                this.areaSeriesSRTM.Points.Add(new DataPoint(dist, 0));
                            }

                            // Counts consecutive waypoints at the same position as their
                            // predecessor. Each one lifts its label 15 px higher through Offset
                            // (-5 - 15n) so stacked labels stay readable; the second repeat gets
                            // -35.
                            if (prevPoint.Lat == start.Lat && prevPoint.Lng == start.Lng)
                            {
                                pointsList++;
                            }
                            else
                            {
                                pointsList = 0;
                            }
                        }
                        else
                        {
                            // The first entry sets neither dist nor pointsList, so both keep their
                            // starting value of 0.
                            var waypointAlt = GetWaypointAbsoluteAltitude(wps[a]);
                            this.areaSeriesWP.Points.Add(new DataPoint(0, waypointAlt));

                            var alt = srtm.getAltitude(wps[a].lat, wps[a].lng);
                            if (alt != srtm.altresponce.Ocean && alt != srtm.altresponce.Invalid)
                            {
                                this.areaSeriesSRTM.Points.Add(new DataPoint(0, alt.alt));
                            }
                            else
                            {
                                this.areaSeriesSRTM.Points.Add(new DataPoint(0, 0));
                            }
                        }

                        // The label is the waypoint's 1-based index in the full list, which counts
                        // non-navigation entries too, so the numbers can skip.
                        var p = "";
                        Plot.Annotations.Add(new TextAnnotation
                        {
                            TextPosition = new DataPoint(dist, GetWaypointAbsoluteAltitude(wps[a])),
                            Text = (a + 1).ToString() + p,
                            TextColor = OxyColors.Gray,
                            Stroke = OxyColors.Transparent,
                            Offset = new OxyPlot.ScreenVector(0, -5 - pointsList * 15)
                        });
                    }
                }
            }

            // Posted because this method runs on the worker task and redrawing belongs to the UI
            // thread.
            BeginInvoke((MethodInvoker)delegate {
                Plot.InvalidatePlot(true);
            });            
            return 0;
        }

        /// <summary>
        /// Empties both series and the annotations on the UI thread. The catch logs failures raised
        /// while posting, such as BeginInvoke being called before a handle exists.
        /// </summary>
        private void CleanPlot()
        {
            try
            {
                this.BeginInvoke((MethodInvoker)delegate
                {
                    this.areaSeriesWP.Points.Clear();
                    this.areaSeriesSRTM.Points.Clear();
                    this.Plot.Annotations.Clear();
                    this.Plot.InvalidatePlot(true);
                });                
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockElevationPlot: CleanPlot.", ex);                
            }
        }

        /// <summary>
        /// Queues a UI-thread pass that scans the first series for the highest Y and the second for
        /// the lowest Y, each starting from its first point or 0 when it is empty. It then resets
        /// all axes so they fit the current data and redraws.
        /// </summary>
        private void UpdatePlotAxisScale()
        {
            try
            {
                // Without a handle nothing is queued. The catch logs exceptions thrown while
                // posting, not those thrown inside the posted delegate.
                if (this.IsHandleCreated)
                {
                    BeginInvoke((MethodInvoker)delegate
                    {
                        double yMin = 0;
                        double yMax = 0;
                        if (areaSeriesWP.Points.Count > 0)
                        {
                            yMax = areaSeriesWP.Points[0].Y;
                        }
                        if (areaSeriesSRTM.Points.Count > 0)
                        {
                            yMin = areaSeriesSRTM.Points[0].Y;
                        }
                        areaSeriesWP.Points.ForEach(pt =>
                        {
                            if (pt.Y > yMax) yMax = pt.Y;
                        });
                        areaSeriesSRTM.Points.ForEach(pt =>
                        {
                            if (pt.Y < yMin) yMin = pt.Y;
                        });

                        ElevationPlotOxy.ActualModel.ResetAllAxes();
                        ElevationPlotOxy.InvalidatePlot(false);
                    });
                }                
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockElevationPlot: Update plot axis scale.", ex);
            }
        }
    }
}
