using MavLinkNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace torsaFen.IxvaRex
{
    // The files in the firmware's /etc/extras have the same CRC32 over any MAVLink link,
    // the firmware is the same, only the receiving side is different, and not every link
    // can do MAVLink FTP. So what is learned once with FTP is used afterwards over links
    // that have none, remembered per build, on disk, so the next connection too can use
    // it without asking.
    //
    // A file that is not in the firmware is remembered as NotInFirmware.
    public static class FirmwareBuilds
    {
        /// <summary>
        /// A real file whose CRC32 comes out as 0 cannot be told apart from a NAK. Such a file is
        /// stored as NotInFirmware.
        /// </summary>
        public const uint NotInFirmware = 0; // the CRC remembered for a file that is not in
                                             // the firmware (a NAK).

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                         "torsaFen", "VehicleData", "Metadata", "firmware_builds.json");

        // The build: the firmware's custom version (8 bytes of AutoPilotVersion) and the
        // board version; null when the vehicle did not send them.
        private static string currentBuild()
        {
            var av = MainView.MavConnection?.uasAutoPilotVersion;
            var tag = av?.FlightCustomVersion;
            // A custom version that is all zeros is treated as missing, so builds without a tag do
            // not share one record.
            if (tag == null || tag.Length < 8 || tag.All(b => b == 0)) return null;

            var buildTag = new StringBuilder();
            // The bytes are written from index 7 down to 0, so the stored key reads as a hex
            // number with the highest byte first. For example bytes 01..08 become
            // "0807060504030201".
            for (int i = 7; i >= 0; i--) buildTag.Append(tag[i].ToString("x2")); // MSB first

            // The key is the build tag plus the board version as 8 hex digits, so the same
            // firmware on another board is kept apart.
            return string.Format("{0}_{1:x8}", buildTag, av.BoardVersion);
        }


        // Returns the CRC saved for this build and file ("no file" is 0), or null when nothing
        // is saved.
        private static readonly object sync = new object();
        public static uint? CrcOf(string kind)
        {
            var build = currentBuild();
            if (build == null) return null;
            lock (sync)
            {
                // The whole file is read from disk on every call, so what another Remember has
                // written is always seen.
                return read().TryGetValue(build, out var files) && files.TryGetValue(kind, out var crc)
                    ? crc : (uint?)null;
            }
        }


        // Re-writing the same thing is not written: it is already on disk.
        public static void Remember(string kind, uint crc)
        {
            var build = currentBuild();
            if (build == null) return;

            lock (sync)
            {
                try
                {
                    var all = read();
                    if (!all.TryGetValue(build, out var files)) all[build] = files = new Dictionary<string, uint>();
                    // When the same value is already there, it returns before anything is written,
                    // so on an unchanged build each connection leaves the file alone.
                    if (files.TryGetValue(kind, out var was) && was == crc) return;
                    files[kind] = crc;

                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    var temporary = FilePath + ".tmp";
                    // The data is written to a temporary file first and then put in place, so a
                    // write cut off midway cannot leave a half-written firmware_builds.json.
                    File.WriteAllText(temporary, JsonConvert.SerializeObject(all, Formatting.Indented));
                    if (File.Exists(FilePath)) File.Replace(temporary, FilePath, null);
                    else File.Move(temporary, FilePath);
                }
                catch (Exception e)
                {
                    MainView.log.Error("firmware_builds.json not written", e);
                }
            }
        }


        // A broken file is no record at all, and is written again by the next Remember.
        // One that cannot be read at all (a permissions problem) is still no record, and
        // is logged.
        private static Dictionary<string, Dictionary<string, uint>> read()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file holding the JSON null is read as empty too, not as a null the callers
                    // would trip on.
                    return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, uint>>>(File.ReadAllText(FilePath))
                           ?? new Dictionary<string, Dictionary<string, uint>>();
                }
            }
            catch (Exception e)
            {
                MainView.log.Error("firmware_builds.json not readable", e);
            }
            return new Dictionary<string, Dictionary<string, uint>>();
        }
    }
}
