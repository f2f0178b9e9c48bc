/*
 * Writes the vehicle state as ';'-separated CSV rows. OpenLogSession starts a file whose first row
 * is "Time" followed by the LogMessage property names. Each WriteLogMessage appends a timestamp
 * and the property values in that same order. CloseLogSession ends the session, and
 * WriteLogMessage throws unless a session is open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Utilities;

namespace CSVLogger
{
    /// <summary>One row of the background flight log: the vehicle state at one moment.</summary>
    public class LogMessage
    {
        public float VehicleLattitude { get; set; }
        public float VehicleLongitude { get; set; }
        public float VehicleAltitudeASL { get; set; }
        public float VehicleAltitudeAGL { get; set; }
        public float VehicleBatteryVoltage { get; set; }
        public float VehicleBatteryCurrent { get; set; }
        public float VehicleAirSpeed { get; set; }
        public float VehicleGroundSpeed { get; set; }
        public float VehicleRoll { get; set; }
        public float VehiclePitch { get; set; }
        public float VehicleYaw { get; set; }
        public string VehicleVTOL_Status { get; set; }
        public string VehicleFlightMode { get; set; }
        public string VehicleMessage { get; set; }
    }

    /// <summary>
    /// Writes LogMessages as ';'-separated rows with a time stamp, one file per session: a new
    /// file in the given folder, named after the time the session opened.
    /// </summary>
    public class CsvLogger
    {
        /// <summary>
        /// The header and every row read this one array, so each value stays under its own column
        /// name.
        /// </summary>
        static readonly PropertyInfo[] Columns = typeof(LogMessage).GetProperties();

        StreamWriter writer;

        public void OpenLogSession(string path)
        {
            // Closing any previous writer first means a second OpenLogSession starts a new file
            // and leaves no open handle behind.
            CloseLogSession();
            Directory.CreateDirectory(path);
            string file = Path.Combine(path, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture) + ".csv");
            writer = new StreamWriter(LogFileWriter.Open(new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read)));
            writer.WriteLine(string.Join(";", new[] { "Time" }.Concat(Columns.Select(c => c.Name))));
            writer.Flush();
        }

        public void WriteLogMessage(LogMessage message)
        {
            if (writer == null)
                throw new InvalidOperationException("No log session is open.");
            // A null value becomes an empty field, and ';' becomes ',' so free text cannot split
            // the row ("a;b" is written as "a,b"). The invariant culture writes 1.5 rather than
            // "1,5".
            var values = Columns.Select(c => Convert.ToString(c.GetValue(message), CultureInfo.InvariantCulture)?.Replace(";", ",") ?? "");
            writer.WriteLine(string.Join(";", new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) }.Concat(values)));
            // Flushing after each row puts it into the stream at once, not only when the session
            // closes.
            writer.Flush();
        }

        public void CloseLogSession()
        {
            // Calling this with no open session does nothing.
            writer?.Dispose();
            writer = null;
        }
    }
}
