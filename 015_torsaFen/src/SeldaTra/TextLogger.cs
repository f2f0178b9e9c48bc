/*
 * Writes vehicle telemetry as CSV rows about once per second on a background thread while a log
 * session is open. StartBackgroundLogger checks the path, subscribes to message-added events,
 * opens the session and starts the loop. StopBackgroundLogger clears the run flag, waits, ends the
 * thread, closes the session and unsubscribes. The event handler keeps the latest message text,
 * and the loop puts it in a row only while it differs from the text last stored.
 */
namespace torsaFen.SeldaTra
{
    using System;
    using System.Threading;

    using CSVLogger;

    using torsaFen.IxvaRex;

    using MavLinkNet;

    using Translate;

    public class TextLogger
    {
        // THREADS
        private Thread LoggerThread;
        /// <summary>
        /// Raised by the loop thread once it runs, and cleared by StopBackgroundLogger or by a
        /// failed write.
        /// </summary>
        private bool LoggerThreadRun;
        private CsvLogger Logger;
        private int msgPointer;

        /// <summary>
        /// Latest message text, written on the event's thread and read by the loop thread.
        /// </summary>
        private string lastDockMessage;
        /// <summary>
        /// The message text at the last write attempt, used to keep the same text from filling
        /// every row.
        /// </summary>
        private string lastStoredMessage;

        public TextLogger()
        {
            this.msgPointer = 0;
            this.lastDockMessage = "";
            this.lastStoredMessage = "";
            this.LoggerThreadRun = false;
            this.Logger = new CsvLogger();
        }

        private void HandleMessageAdd(object sender, MessageColorManager.MessageAdd e)
        {
            this.lastDockMessage = e.Message.Text;
        }

        public void StartBackgroundLogger(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException();
            }

            // Null was already rejected above, so this rejects the empty string.
            if (string.IsNullOrEmpty(path) || path.Length <= 0)
            {
                throw new ArgumentException();
            }

            // A running loop is left alone, so a repeat call neither subscribes again nor reopens
            // the session.
            if (LoggerThreadRun)
            {
                return;
            }

            MessageColorManager.OnMessageAdd += new System.EventHandler<MessageColorManager.MessageAdd>(this.HandleMessageAdd);

            this.Logger.OpenLogSession(path);

            this.msgPointer = 0;
            this.LoggerThread = new Thread(this.LoggerThreadLoop)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "CSV Log Thread",
            };
            this.LoggerThread.Start();
        }

        public void StopBackgroundLogger()
        {
            this.LoggerThreadRun = false;
            // Gives the loop one sleep interval to see the cleared flag and leave on its own.
            Thread.Sleep(1000);

            if (this.LoggerThread != null)
            {
                this.LoggerThread.Abort();
            }

            this.Logger.CloseLogSession();
            this.msgPointer = 0;

            MessageColorManager.OnMessageAdd -= new System.EventHandler<MessageColorManager.MessageAdd>(this.HandleMessageAdd);
        }

        private void LoggerThreadLoop()
        {
            this.LoggerThreadRun = true;

            while (this.LoggerThreadRun)
            {
                MAVCurrentState vehicleInfo = MainView.MavConnection.CurrentState;
                // This pause sets the rate of about one row per second.
                Thread.Sleep(1000);

                // Rows are skipped while telemetry is stale: with 4 lost seconds nothing is
                // written, with 3 a row is.
                if (vehicleInfo.telemetryLostSeconds > 3)
                {
                    continue;
                }

                LogMessage logMessage = new LogMessage()
                {
                    VehicleLattitude = (float)vehicleInfo.VehicleLatitude,
                    VehicleLongitude = (float)vehicleInfo.VehicleLongitude,
                    VehicleAltitudeASL = (float)vehicleInfo.VehicleAltitudeASL,
                    VehicleAltitudeAGL = (float)vehicleInfo.VehicleAltitudeAGL,

                    VehicleBatteryVoltage = (float)vehicleInfo.VehicleBateryVoltage,
                    VehicleBatteryCurrent = (float)vehicleInfo.VehicleBatteryCurrent,

                    VehicleAirSpeed = vehicleInfo.VehicleAirSpeed,
                    VehicleGroundSpeed = vehicleInfo.VehicleGroundSpeed,

                    VehicleRoll = vehicleInfo.VehicleRoll,
                    VehiclePitch = vehicleInfo.VehiclePitch,
                    VehicleYaw = vehicleInfo.VehicleYaw,

                    VehicleVTOL_Status = Enum.GetName(typeof(MavVtolState), vehicleInfo.VehicleVTOL_Status),
                    VehicleFlightMode = vehicleInfo.VehicleFlightMode,

                    VehicleMessage = this.lastDockMessage == this.lastStoredMessage ? "" : this.lastDockMessage
                };

                try
                {
                    // Marked as stored before writing, so the text goes into this row and later
                    // rows are blank. For example, "Armed" goes into one row, then "" follows
                    // until new text arrives.
                    this.lastStoredMessage = this.lastDockMessage;
                    this.Logger.WriteLogMessage(logMessage);
                }
                catch
                {
                    // On any write error, the loop warns the user and stops.
                    DarkUI.Forms.DarkMessageBox.ShowWarning(
                        "Background logger unable to write into file. Logger deactivated.",
                        "CSV logger disabled.",
                        DarkUI.Forms.DarkDialogButton.Close);
                    LoggerThreadRun = false;
                    break;
                }
            }
        }
    }
}
