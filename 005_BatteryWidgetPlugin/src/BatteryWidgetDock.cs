/*
 * Feeds BatteryDisplayControl from MAVLink battery status packets inside a dockable tool window.
 * The host's Connected and Disconnected events attach and detach one packet handler, and
 * isSubscribed guards against adding it twice. Each UasBatteryStatus packet is stored by Id, with
 * 0 as the vehicle pack and 1 as the payload pack. UpdateUI then turns raw millivolt readings into
 * volts, marks 65535 slots as NaN, sets the control's properties and invalidates it. Disconnecting
 * clears the second-pack flag and resets the display to six empty cells.
 */
using System.Windows.Forms;
using torsaFen;
using Utilities;
using MavLinkNet;
using System.Drawing;
using System.Threading.Tasks;

namespace BatteryWidgetPlugin
{
    public class BatteryWidgetDock : DarkUI.Docking.DarkToolWindow
    {
        bool isSubscribed = false;
        bool isSecondBatteryPresent = false;
        BatteryDisplayControl batteryDisplay;
        Panel panel1;

        public BatteryWidgetDock()
        {
            InitializeComponent();
            HookEvents();
        }

        #region EVENTS
        private void HookEvents()
        {
            MainView.Connected += (sender, e) => OnConnectEventHandle();
            MainView.Disconnected += (sender, e) => OnDisconnectEventHandle();

            // Connected only covers connections made from here on, so an existing connection is
            // subscribed directly.
            if (MainView.GetInstance().IsConnected)
                SubscribeToMessage();

            // Resizing reruns UpdateUI, which also repaints the control.
            Resize += (sender, e) => UpdateUI();

            // Day mode uses white values with light captions, night mode black values with dim
            // captions; frames stay DimGray in both.
            MainView.ColorModeSwitched += (sender, e) =>
            {
                if (MainView.isDayMode)
                {
                    batteryDisplay.ValueColor = Color.White;
                    batteryDisplay.FrameColor = Color.DimGray;
                    batteryDisplay.CaptionColor = Color.LightGray;
                }
                else
                {
                    batteryDisplay.ValueColor = Color.Black;
                    batteryDisplay.FrameColor = Color.DimGray;
                    batteryDisplay.CaptionColor = Color.DimGray;
                }
            };
        }

        private void OnConnectEventHandle()
        {
            SubscribeToMessage();
        }

        private void OnDisconnectEventHandle()
        {
            UnSubscribeToMessage();
        }

        private void SubscribeToMessage()
        {
            // Skipped while MavConnection is null, so a later Connected event can still subscribe.
            if (!isSubscribed && MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived += MAV_OnPacketReceived;
                isSubscribed = true;
            }
        }

        private void UnSubscribeToMessage()
        {
            if (isSubscribed && MainView.MavConnection != null)
            {
                MainView.MavConnection.OnPacketReceived -= MAV_OnPacketReceived;
                isSubscribed = false;
                // Clearing the flag and resetting the display means a new connection starts with
                // no payload bars left over.
                isSecondBatteryPresent = false;
                ResetUI();
            }
        }

        /// <summary>
        /// Starts with six 0 mV cells and four 65535 slots, so an UpdateUI run before any packet
        /// arrives, e.g. on Resize, counts 6 cells and labels them 0.00V.
        /// </summary>
        UasBatteryStatus _battery_status_vehicle = new UasBatteryStatus() { Voltages = new ushort[10] { 0, 0, 0, 0, 0, 0, 65535, 65535, 65535, 65535 } };
        UasBatteryStatus _battery_status_payload;

        private void MAV_OnPacketReceived(object sender, MavLinkPacketBase packet)
        {
            var msg = packet.Message;
            // Processing is marshalled to the UI thread, so UpdateUI and Invalidate run there and
            // the fields it writes are only touched on that thread.
            if (!IsHandleCreated || IsDisposed)
                return;
            // BeginInvoke needs a window handle, so the check above drops packets that arrive
            // before the handle exists or after disposal.
            BeginInvoke((MethodInvoker)(() =>
            {
                if (msg is UasBatteryStatus)
                {
                    var msgBattery = msg as UasBatteryStatus;
                    // Only Ids 0 and 1 are stored; a packet with any other Id still triggers
                    // UpdateUI with the stored data unchanged.
                    if(msgBattery.Id == 0)
                        _battery_status_vehicle = msgBattery;
                    else if (msgBattery.Id == 1)
                    {
                        _battery_status_payload = msgBattery;
                        isSecondBatteryPresent = true;
                    }

                    UpdateUI();
                }
            }));
        }
        #endregion

        #region HELPERS
        private void UpdateUI()
        {
            if(MainView.MavConnection != null)
            {
                // Charge percentage comes from the connection's current state, not from the
                // packet; temperature comes from the vehicle pack only.
                batteryDisplay.BatteryPercentage = MainView.MavConnection.CurrentState.VehicleBatteryRemaining;
                batteryDisplay.BatteryTemperature = _battery_status_vehicle.Temperature;

                int cell_count = 0;
                double[] cell_voltages = new double[10];
                for (int i = 0; i < 10; i++)
                {
                    // Readings are millivolts, so 3850 becomes 3.85 V; a 65535 slot becomes NaN
                    // and is not counted, and the display draws cell_count cells starting at index
                    // 0.
                    cell_voltages[i] = _battery_status_vehicle.Voltages[i] == 65535 ? double.NaN : _battery_status_vehicle.Voltages[i] / 1000.0;
                    if (!double.IsNaN(cell_voltages[i]))
                        cell_count++;
                }
                batteryDisplay.BatteryCellsCount = cell_count;
                batteryDisplay.CellsVoltages = cell_voltages;

                // Payload voltages are pushed only after an Id 1 packet has arrived; until then
                // CellsVoltages_2 keeps its last value, which is all NaN after construction or
                // ResetUI.
                if (isSecondBatteryPresent)
                {
                    double[] cell_voltages2 = new double[10];
                    for (int i = 0; i < 10; i++)
                    {
                        cell_voltages2[i] = _battery_status_payload.Voltages[i] == 65535 ? double.NaN : _battery_status_payload.Voltages[i] / 1000.0;
                    }
                    batteryDisplay.CellsVoltages_2 = cell_voltages2;
                }
            }
            // Invalidate runs even without a connection, so a resize still repaints.
            batteryDisplay.Invalidate();
        }

        private void ResetUI()
        {
            batteryDisplay.BatteryPercentage = 0;
            // NaN voltages draw bare frames with 0.00V labels; the temperature text is left as it
            // was.
            batteryDisplay.BatteryCellsCount = 6;
            batteryDisplay.CellsVoltages = new double[10] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
            batteryDisplay.CellsVoltages_2 = new double[10] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
            batteryDisplay.Invalidate();
        }
        #endregion

        #region GENERATED INITIALISATION OF CONTROLS
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.batteryDisplay = new BatteryDisplayControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.batteryDisplay);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.panel1.Size = new System.Drawing.Size(348, 293);
            this.panel1.TabIndex = 1;
            // 
            // batteryDisplay
            // 
            this.batteryDisplay.BatteryPercentage = 100;
            this.batteryDisplay.CellsVoltages = new double[] {
        3D,
        3D,
        3D,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN};
            this.batteryDisplay.CellsVoltages_2 = new double[] {
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN,
        double.NaN};
            this.batteryDisplay.Dock = System.Windows.Forms.DockStyle.Top;
            this.batteryDisplay.FrameColor = System.Drawing.Color.DimGray;
            this.batteryDisplay.Location = new System.Drawing.Point(3, 10);
            this.batteryDisplay.Name = "batteryDisplay";
            this.batteryDisplay.Size = new System.Drawing.Size(342, 110);
            this.batteryDisplay.TabIndex = 0;
            this.batteryDisplay.CaptionColor = System.Drawing.Color.LightGray;
            this.batteryDisplay.ValueColor = System.Drawing.Color.White;
            // 
            // BatteryWidgetDock
            // 
            this.Controls.Add(this.panel1);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Left;
            this.DockText = "Battery Widget";
            this.Name = "BatteryWidgetDock";
            this.Size = new System.Drawing.Size(348, 318);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
