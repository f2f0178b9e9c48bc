/*
 * Searches the serial ports for one that carries MAVLink traffic. Scan shows a themed progress
 * dialog and runs ProgressScan as its background work. ProgressScan tries every port name with
 * each baud rate in a fixed order and stops at the first success. CheckPort opens a MAVLink serial
 * transport and polls for about three seconds for a valid packet. A hit leaves the port and baud
 * rate in the static portName and portBaudrate and sets foundport, so callers read the result from
 * these statics.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MavLinkNet;
using torsaFen.SeldaTra;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;

namespace torsaFen
{
    class SerialScan
    {
        /// <summary>
        /// Rates are tried in this order for each port, so 57600 is tested first; each attempt can
        /// take about three seconds plus a 100 ms pause.
        /// </summary>
        static int[] bauds = new int[5] { 57600, 115200, 38400, 19200, 9600 };

        public static string portName;

        public static int portBaudrate;

        public static bool foundport = false;

        public static void Scan(bool connect = false)
        {
            // Resetting here keeps a success from an earlier scan from being reported for this
            // one.
            foundport = false;
            torsaFen.Forms.Dialogs.ProgressReporterDialog frmprogress =
                        new torsaFen.Forms.Dialogs.ProgressReporterDialog(false)
                        {
                            StartPosition = FormStartPosition.CenterScreen,
                            Text = "Connecting...",
                            TopMost = false
                        };
            torsaFen.SeldaTra.ColorTheme theme = new ColorTheme() { Theme = MainView.isDayMode ? ColorTheme.ColorScheme.LightMode : ColorTheme.ColorScheme.DarkMode };
            theme.ApplyTheme(frmprogress.Controls);

            frmprogress.DoWork += new Utilities.DoWorkEventHandler(ProgressScan);
            frmprogress.UpdateStatus("Searching for COM ports...");
            frmprogress.RunBackgroundOperation();
            frmprogress.Dispose();
        }

        private static void ProgressScan(Utilities.IProgressReporterDialog progress_sender)
        {
            Thread.Sleep(1000);
            // available serialports
            var allports = SerialPort.GetPortNames().Select(p => p.TrimEnd()).ToArray();

            if (allports.Length == 0)
            {
                progress_sender.UpdateStatus("No serial ports found");
                Thread.Sleep(3000);
                return;
            }

            // loop available ports
            foreach (var port in allports)
            {
                // The try surrounds the whole baud loop, so an exception at one rate skips that
                // port's remaining rates and moves on to the next port.
                try
                {
                    // loop baudrates
                    foreach (var baud in bauds)
                    {
                        progress_sender.UpdateStatus("Trying port " + port + ":" + baud.ToString());
                        Thread.Sleep(100);
                        if (CheckPort(port, baud))
                        {
                            foundport = true;
                            // portName and portBaudrate were just set by CheckPort's packet
                            // handler.
                            progress_sender.UpdateStatus("Found port " + portName + ":" + portBaudrate.ToString());
                            Thread.Sleep(3000);
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    progress_sender.UpdateStatus(port + " Error:" + ex.Message);
                    Thread.Sleep(1000);
                }
            }

            progress_sender.UpdateStatus("No active serial ports found");
            Thread.Sleep(3000);
        }

        private static bool CheckPort(string portname, int baudrate)
        {
            var found = false;
            var mine = new MavLinkSerialPortTransport
            {
                SerialPortName = portname,
                BaudRate = baudrate,
                MavlinkSystemId = 255,
                MavlinkComponentId = 1
            };
            // The transport is set to speak MAVLink wire version 1.0.
            mine.wireProtocolVersion = WireProtocolVersion.v10;
            using (var link = mine)
            {
                if (link != null)
                {
                    link.Initialize();
                    link.BeginHeartBeatLoop();

                    var start = DateTime.Now;
                    var elapsed = 0;

                    // The handler records the port and rate and sets found, which the loop below
                    // checks every 100 ms.
                    link.OnPacketReceived += (s, packet) =>
                    {
                        if (packet.IsValid)
                        {
                            found = true;
                            portName = portname;
                            portBaudrate = baudrate;
                            elapsed = 10;
                        }
                    };
                    // Elapsed time is truncated to whole seconds, so at 2.9 s it is still 2 and
                    // polling goes on; the loop ends once 3 full seconds have passed without a
                    // valid packet.
                    while (elapsed < 3)
                    {
                        Thread.Sleep(100);
                        // Returning from inside the using block still disposes the link.
                        if (found)
                            return true;
                        elapsed = (int)(DateTime.Now - start).TotalSeconds;
                    }
                }
            }
            return false;
        }
    }
}
