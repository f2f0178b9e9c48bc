/*
 * Shows a dockable camera report panel that listens to MAVLink packets, lists the fields of each
 * camera-image-captured message in a two-column table, and puts a small map marker at each capture
 * position. PhotoCamera.Run creates the PhotoCameraDock. The dock's constructor builds its
 * controls, subscribes to connection, resize, map and mission events, then fills the field list
 * and builds the grid from it. ReportFields is the shared state: UpdateValue writes new text into
 * it and into the matching value label, and CreateGrid rebuilds the labels from it. A one-second
 * timer adds a heartbeat-age row once a heartbeat from component 100 has arrived, and refreshes
 * that row on every tick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using DarkUI.Docking;
using FenvaRa;
using torsaFen;
using torsaFen.SeldaTra;
using MavLinkNet;
using GMap.NET.WindowsForms;
using GMap.NET;

namespace PhotoCameraPlugin
{
    public class GMapMarkerFootprint : GMapMarker
    {
        /// <summary>
        /// Dot diameter in pixels; half of it is used as the offset so the dot is centred on
        /// LocalPosition, and zero turns drawing off.
        /// </summary>
        readonly int m_wprad = 12;

        public GMapMarkerFootprint(PointLatLng p) : base(p)
        {

        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            {
                // Draws only while the marker's overlay is attached to a map control.
                if (m_wprad != 0 && Overlay.Control != null)
                {
                    var rad = m_wprad / 2;
                    // With 12 the radius is 6, so the 12x12 dot spans from LocalPosition minus 6
                    // to LocalPosition plus 6 on both axes.
                    g.FillEllipse(Brushes.DarkGray, LocalPosition.X - rad, LocalPosition.Y - rad, m_wprad, m_wprad);
                    g.DrawArc(new Pen(Color.Brown, 1), LocalPosition.X - rad, LocalPosition.Y - rad, m_wprad, m_wprad, 0, 360);
                }
            }
        }
    }

    

    public class PhotoCamera : IPlugin
    {
        public string Name => "Camera Reporter";
        public string InsertAfter => "";
        public string MenuPath => "View/PhotoCamera";

        public DarkToolWindow pluginUI { get; set; }

        public string gcsVersion => "1.5.0.x";

        public bool isWidget => true;

        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// This key replaces the "PhotoCameraDock" key set in InitializeComponent.
        /// </summary>
        public void Run()
        {
            pluginUI = new PhotoCameraDock();
            pluginUI.SerializationKey = "PhotoCameraPlugin";
        }

        public void RunOnClose()
        {

        }

        public void RunOnStart()
        {
        }

    }

    internal class PhotoCameraDock : DarkToolWindow
    {
        GMapOverlay photoFootprintOverlay = new GMapOverlay("photoFootprintOverlay");
        Panel MiddlePanelSpacer;
        Panel TopPanelDivider;
        TableLayoutPanel ReporterTable;
        List<Tuple<int, string, string>> ReportFields;
        System.Windows.Forms.Timer timer1;
        IContainer components;
        /// <summary>
        /// MinValue means no heartbeat has been seen yet; timer1_Tick shows nothing until this
        /// changes.
        /// </summary>
        DateTime lastAltumHeartbeat = DateTime.MinValue;        

        public PhotoCameraDock()
        {
            // InitializeComponent must run first because CreateGrid uses ReporterTable. The list
            // must exist before HookEvents, because a subscribed packet handler may call
            // UpdateValue. InitFields must run before CreateGrid, or the grid has no rows.
            InitializeComponent();
            ReportFields = new List<Tuple<int, string, string>>();
            HookEvents();
            InitFields();
            CreateGrid();
        }

        private void HookEvents()
        {
            MainView.Connected += (sender, e) => { OnConnectEventHandle(); };
            MainView.Disconnected += (sender, e) => { OnDisconnectEventHandle(); };
            // If the link is already up when the dock is created, the Connected event will not
            // fire for it, so the dock subscribes here directly.
            if(MainView.MavConnection != null && MainView.MavConnection.IsConnected)
            {
                ConnectToMavlink();
            }
            // Any resize rebuilds every label from ReportFields.
            Resize += (sender, e) => { CreateGrid(); };
            MainView._dockMap.MainMap.HandleCreated += (s, e) =>
            {
                // The Contains check stops the overlay from being added twice when the map handle
                // is created again; inserting at index 0 puts it first in the overlay list.
                if (!MainView._dockMap.MapHelper.MapControl.Overlays.Contains(photoFootprintOverlay))
                {
                    MainView._dockMap.MapHelper.MapControl.Overlays.Insert(0, photoFootprintOverlay);
                }
            };

            MainView.Mission.CollectionChanged += Mission_CollectionChanged;
        }

        private void Mission_CollectionChanged(object sender, torsaFen.MissionStorage.Mission.CollectionChangedEventArguments e)
        {
            // Only a mission Clear removes the footprints; other mission edits leave them in
            // place.
            if(e.Action == torsaFen.MissionStorage.Mission.Action.Clear)
            {
                photoFootprintOverlay.Clear();
            }
        }

        private void OnConnectEventHandle()
        {
            ConnectToMavlink();
            // Any change in arming state clears the footprints, and the clearing is marshalled
            // onto the map control's thread.
            MainView.MavConnection.OnArmingStateChanged += (s, e) =>
            {
                MainView._dockMap.MapHelper.MapControl.BeginInvokeIfRequired(() =>
                {
                    if (photoFootprintOverlay != null)
                    {
                        photoFootprintOverlay.Markers.Clear();
                    }
                });
            };
        }
        private void OnDisconnectEventHandle()
        {
            DisconnectFromMavlink();
            // After unsubscribing, every value is set back to "0" through the int overload.
            ResetFields();
        }

        private void ConnectToMavlink()
        {
            if (MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived += MavConnection_OnPacketReceived;
            }
        }

        private void DisconnectFromMavlink()
        {
            if (MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived -= MavConnection_OnPacketReceived;
            }
        }

        private void MavConnection_OnPacketReceived(object sender, MavLinkNet.MavLinkPacketBase e)
        {
            var message = e.Message;

            // 0 is the MAVLink HEARTBEAT message id and 263 is CAMERA_IMAGE_CAPTURED; every other
            // message is ignored.
            switch (message.MessageId)
            {
                case 0: //heartbeat
                    // Only heartbeats from component 100, MAVLink's first camera component id,
                    // update the timestamp.
                    if (e.ComponentId == 100)
                    {
                        lastAltumHeartbeat = System.DateTime.Now;
                    }
                    break;
                case 263: //camera image captured
                    var im = message as UasCameraImageCaptured;
                    UpdateValue(0, im.CameraId);
                    // Latitude and longitude arrive in degrees times 1e7, and altitudes in
                    // millimetres. For example, Lat 473977418 becomes 47.3977418 and is shown as
                    // "47.398", and Alt 12500 becomes "12.500" metres.
                    UpdateValue(1, (im.Lat * 1e-7).ToString("0.000"));
                    UpdateValue(2, (im.Lon * 1e-7).ToString("0.000"));
                    UpdateValue(3, (im.Alt * 1e-3).ToString("0.000"));
                    UpdateValue(4, (im.RelativeAlt * 1e-3).ToString("0.000"));
                    UpdateValue(5, GetRoll(im.Q).ToString("0.00"));
                    UpdateValue(6, GetPitch(im.Q).ToString("0.00"));
                    UpdateValue(7, GetYaw(im.Q).ToString("0.00"));
                    UpdateValue(8, im.ImageIndex);
                    UpdateValue(9, (int)im.CaptureResult);

                    // The marker list is changed only through the map control's
                    // BeginInvokeIfRequired.
                    MainView._dockMap.MapHelper.MapControl.BeginInvokeIfRequired(() =>
                    {
                        if (photoFootprintOverlay != null)
                        {
                            photoFootprintOverlay.Markers.Add(new GMapMarkerFootprint(new PointLatLng(im.Lat * 1e-7, im.Lon * 1e-7)));

                            // Keeps the 50 newest markers by removing the oldest from index 0.
                            // With 51 markers, one is removed.
                            while(photoFootprintOverlay.Markers.Count - 50 > 0)
                            {
                                photoFootprintOverlay.Markers.RemoveAt(0);
                            }
                        }
                    });
                    break;
                default:
                    break;
            }
        }

        private double GetRoll(float[] q)
        {
            if (q != null)
            {
                // Converts the (w, x, y, z) quaternion to roll in degrees, with 57.3 as the
                // degrees-per-radian factor. A null array gives NaN, which is shown as text.
                return Math.Atan2(2 * (q[0] * q[1] + q[2] * q[3]), 1 - 2 * (q[1] * q[1] + q[2] * q[2])) * 57.3;
            }
            else
            {
                return double.NaN;
            }
        }
        private double GetPitch(float[] q)
        {
            if (q != null)
            {
                // The Asin argument must lie in [-1, 1]; outside that range Math.Asin returns NaN.
                return Math.Asin(2 * (q[0] * q[2] - q[3] * q[1])) * 57.3;
            }
            else
            {
                return double.NaN;
            }
        }
        private double GetYaw(float[] q)
        {
            if (q != null)
            {
                return Math.Atan2(2 * (q[0] * q[3] + q[1] * q[2]), 1 - 2 * (q[2] * q[2] + q[3] * q[3])) * 57.3;
            }
            else
            {
                return double.NaN;
            }
        }

        private void InitFields() 
        { 
            // Item1 is the id used for lookups and for the label names "name{id}" and "value{id}".
            // Item2 is the caption, and Item3 is the current value text.
            ReportFields.Add(new Tuple<int, string, string>(0, "Camera ID:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(1, "Latitude:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(2, "Longitude:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(3, "Altitude(m):", "0"));
            ReportFields.Add(new Tuple<int, string, string>(4, "Relative Altitude(m):", "0"));
            ReportFields.Add(new Tuple<int, string, string>(5, "Cam Roll:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(6, "Cam Pitch:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(7, "Cam Yaw:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(8, "Capture ID:", "0"));
            ReportFields.Add(new Tuple<int, string, string>(9, "Capture Result:", "0"));
        }
        private void CreateGrid()
        {
            // The controls are copied to a list before Clear so that each removed label can still
            // be disposed afterwards.
            var oldLabels = ReporterTable.Controls.Cast<Control>().ToList();
            ReporterTable.Controls.Clear();
            oldLabels.ForEach(c => c.Dispose());
            ReporterTable.RowCount = 0;
            ReporterTable.ColumnCount = 2;

            ReporterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70f));
            ReporterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            
            for (int i = 0; i < ReportFields.Count; i++)
            {
                var item = ReportFields[i];
                
                ReporterTable.RowCount++;
                ReporterTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));

                Label label = new Label() { Text = item.Item2, Name = string.Format("name{0}", item.Item1), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
                // RowCount - 1 is the row that was just added, so each field gets its own row.
                ReporterTable.Controls.Add(label, 0, ReporterTable.RowCount - 1);
                label = new Label() { Text = item.Item3, Name = string.Format("value{0}", item.Item1), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                ReporterTable.Controls.Add(label, 1, ReporterTable.RowCount - 1);

            }
            // Each row is 20 pixels high, so 10 fields give 200 pixels and 11 give 220.
            ReporterTable.Height = (int)(ReporterTable.RowCount * 20f);
        }

        private void ResetFields()
        {
            for (int i = 0; i < ReportFields.Count; i++)
            {
                UpdateValue(ReportFields[i].Item1, 0);
            }
        }

        /// <summary>
        /// "{0:F}" gives two decimals, and a comma decimal separator is changed to a dot, so 3.5
        /// becomes "3.50" in any culture.
        /// </summary>
        private bool UpdateValue(int id, float value) { return UpdateValue(id, string.Format("{0:F}", value).Replace(',', '.')); }
        private bool UpdateValue(int id, int value) { return UpdateValue(id, value.ToString()); }
        private bool UpdateValue(int id, string value)
        {
            // The && short-circuits, so an id missing from ReportFields never touches the table.
            // The list is updated even when the label update fails, and a later CreateGrid then
            // shows the stored value.
            return ChangeValueByID(id, value) && ChangeTableValueByID(id, value);
        }

        private bool ChangeTableValueByID(int id, string value)
        {
            // Without a window handle Invoke cannot be used, so the method reports failure.
            if (!IsHandleCreated) return false;

            var has_table_item_value = ReporterTable.Controls.Find(string.Format("value{0}", id), false);
            // Only direct children of the table are searched, and exactly one matching label
            // counts as success; zero or several matches return false.
            if (has_table_item_value.Length == 1)
            {
                // Invoke is synchronous, so the caller waits until the UI thread has set the label
                // text.
                Invoke((MethodInvoker)(() =>
                {
                    var table_cell_value = (has_table_item_value[0] as Label);
                    table_cell_value.Text = value;

                }));
            }
            else if (has_table_item_value.Length > 1)
            {
                return false;
            }
            else return false;

            return true;
        }

        private bool ChangeValueByID(int id, string value)
        {
            int index = -1;
            index = ReportFields.FindIndex(s => s.Item1 == id);
            if (index >= 0)
            {
                string name = ReportFields[index].Item2;
                // Tuples are immutable, so the entry is replaced by a new one that keeps its id
                // and caption.
                ReportFields[index] = Tuple.Create(id, name, value);
            }
            else return false;

            return true;
        }        

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TopPanelDivider = new System.Windows.Forms.Panel();
            this.ReporterTable = new System.Windows.Forms.TableLayoutPanel();
            this.MiddlePanelSpacer = new System.Windows.Forms.Panel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // TopPanelDivider
            // 
            this.TopPanelDivider.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanelDivider.Location = new System.Drawing.Point(0, 25);
            this.TopPanelDivider.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.TopPanelDivider.Name = "TopPanelDivider";
            this.TopPanelDivider.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.TopPanelDivider.Size = new System.Drawing.Size(225, 10);
            this.TopPanelDivider.TabIndex = 4;
            // 
            // ReporterTable
            // 
            this.ReporterTable.ColumnCount = 2;
            this.ReporterTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ReporterTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ReporterTable.Dock = System.Windows.Forms.DockStyle.Top;
            this.ReporterTable.Location = new System.Drawing.Point(0, 35);
            this.ReporterTable.Name = "ReporterTable";
            this.ReporterTable.RowCount = 2;
            this.ReporterTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.ReporterTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.ReporterTable.Size = new System.Drawing.Size(225, 189);
            this.ReporterTable.TabIndex = 5;
            // 
            // MiddlePanelSpacer
            // 
            this.MiddlePanelSpacer.Dock = System.Windows.Forms.DockStyle.Top;
            this.MiddlePanelSpacer.Location = new System.Drawing.Point(0, 224);
            this.MiddlePanelSpacer.Name = "MiddlePanelSpacer";
            this.MiddlePanelSpacer.Size = new System.Drawing.Size(225, 15);
            this.MiddlePanelSpacer.TabIndex = 6;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // PhotoCameraDock
            // 
            this.Controls.Add(this.MiddlePanelSpacer);
            this.Controls.Add(this.ReporterTable);
            this.Controls.Add(this.TopPanelDivider);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Right;
            this.DockText = "Photo Camera";
            this.Name = "PhotoCameraDock";
            this.SerializationKey = "PhotoCameraDock";
            this.Size = new System.Drawing.Size(225, 351);
            this.ResumeLayout(false);

        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if(lastAltumHeartbeat != DateTime.MinValue)
            {
                // The list starts with 10 entries, so this adds the heartbeat row with id 10 only
                // once, then rebuilds the grid to show it.
                if(ReportFields.Count < 11)
                {
                    ReportFields.Add(new Tuple<int, string, string>(10, "Camera Heartbeat age:", "0.0"));
                    CreateGrid();
                }

                // The "s" in the format is copied literally, so an age of 2.34 seconds is shown as
                // "2.3s".
                UpdateValue(10, (System.DateTime.Now - lastAltumHeartbeat).TotalSeconds.ToString("0.0s"));
            }
        }
    }
}
