// Stands in for the vehicle: the program's jobs need a PX4 VTOL autopilot, a device these machines lack. VehicleSim
// is one on UDP on 127.0.0.1, speaking MAVLink 2 through the MavLinkNet stand-in as system 1, component 1: it flies a
// simple model of itself and answers what the program asks.
using System;
using System.Globalization;
using System.IO;

namespace VehicleSim
{
    /// <summary>The command line: ports, home position and the folders behind MAVLink FTP and the log list.</summary>
    class Options
    {
        /// <summary>The port VehicleSim listens on: the "port" of sim.uav.</summary>
        public int ListenPort = 18570;
        /// <summary>The port the program listens on: the "listeningport" of sim.uav.</summary>
        public int GcsPort = 14550;
        public double HomeLat = 60.2546, HomeLon = 25.0428, HomeAlt = 17;
        /// <summary>The folder that stands for the vehicle's file system root over MAVLink FTP; null serves no files.</summary>
        public string FtpRoot;
        /// <summary>The folder whose files are the vehicle's logs; null lists none.</summary>
        public string LogFolder;

        public const string Usage =
            "usage: VehicleSim [--port N] [--gcs-port N] [--home LAT,LON,ALT] [--ftp DIR] [--logs DIR]\n" +
            "  --port      UDP port VehicleSim listens on (default 18570, the port of sim.uav)\n" +
            "  --gcs-port  UDP port the program listens on (default 14550, the listeningport of sim.uav)\n" +
            "  --home      home position in degrees and metres above sea level (default 60.2546,25.0428,17)\n" +
            "  --ftp       folder served over MAVLink FTP as the vehicle's root, e.g. DIR/etc/extras/parameters.json.xz\n" +
            "  --logs      folder whose files are the vehicle's logs (LOG_ERASE deletes them)";

        /// <summary>The options of <paramref name="args"/>; null when they cannot be read.</summary>
        public static Options Parse(string[] args)
        {
            var o = new Options();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string value = i + 1 < args.Length ? args[i + 1] : null;
                    switch (args[i])
                    {
                        case "--port": o.ListenPort = int.Parse(value); i++; break;
                        case "--gcs-port": o.GcsPort = int.Parse(value); i++; break;
                        case "--home":
                            string[] parts = value.Split(',');
                            o.HomeLat = double.Parse(parts[0], CultureInfo.InvariantCulture);
                            o.HomeLon = double.Parse(parts[1], CultureInfo.InvariantCulture);
                            if (parts.Length > 2) o.HomeAlt = double.Parse(parts[2], CultureInfo.InvariantCulture);
                            i++;
                            break;
                        case "--ftp": o.FtpRoot = Path.GetFullPath(value); i++; break;
                        case "--logs": o.LogFolder = Path.GetFullPath(value); i++; break;
                        default: return null;
                    }
                }
            }
            catch (Exception) { return null; }
            return o;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            Options options = Options.Parse(args);
            if (options == null)
            {
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
            new Vehicle(options).Run();
            return 0;
        }
    }
}
