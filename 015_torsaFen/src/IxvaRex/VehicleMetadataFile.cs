using Newtonsoft.Json;
using SharpCompress.Compressors.Xz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Utilities;

namespace torsaFen.IxvaRex
{
    // One .json file that comes inside the UAV's firmware: its sockets configuration, or
    // its parameter descriptions. The file is named by its CRC, and this class finds
    // which file it is: in the cache on disk, among the files shipped with torsaFen, on the
    // package server, and reads it from the UAV when no one has it.
    public class VehicleMetadataFile
    {
        public VehicleMetadataFile(string kind, string pathOnVehicle, Func<string> shippedFolder = null)
        {
            Kind = kind;
            PathOnVehicle = pathOnVehicle;
            this.shippedFolder = shippedFolder;
        }


        // What it is: "sockets_config" or "parameters", the word in the file's name.
        public readonly string Kind;

        // The file's name is who it belongs to: the kind, and the CRC32 of the file on
        // the UAV.
        public string FileName => string.Format("{0}_{1}.json", Kind, Crc);

        // The file on the UAV: compressed with xz.
        public readonly string PathOnVehicle;
        
        // Its place in the cache: under the Documents folder.
        public string CachePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "VehicleData", "Metadata", Kind, FileName);

        // Where it is now: looked for, worked out where to look for it.
        public State Status { get; private set; } = State.NotLooked;

        // Which one, by its CRC and the text torsaFen will use.
        public uint Crc { get; private set; }
        public string Text { get; private set; }

        // Where the text came from, and where it is kept on disk.
        public string Source { get; private set; } = "";
        public string LocalPath { get; private set; }

        // The package server: configs/v<firmware>/<kind>/<FileName>, the version of
        // this UAV's own firmware.
        private static string PackageServer => Utilities.Settings.Instance["PackageServer"] ?? "https://pub.fabrikam.example/px4/configs";
        private const int ServerTimeoutS = 3;

        private readonly object sync = new object();
        private Task looking;
        private int connectionNumber; // gets bigger on each Forget, so that a search of an earlier
                                      // connection does not write over the current one.
        private readonly Func<string> shippedFolder; // where the files shipped with torsaFen are.

        // The connection was closed: what was looked for belongs to the UAV of that
        // connection, and starts again with the next one.
        public void Forget()
        {
            lock (sync)
            {
                Status = State.NotLooked;
                Crc = 0;
                Text = null;
                LocalPath = null;
                Source = "";
                looking = null;
                connectionNumber++;
            }
        }
        
        // Looked for, in this order: the CRC of its own file in the UAV's firmware, its
        // cache, the files shipped with torsaFen, the package server, the vehicle.
        // Only one search is made at a time, and that one is the one given back to
        // whoever asked again, unless it failed.
        //
        // The firmware does not give back the file, only its CRC32, the MAVLink FTP
        // calc_file_crc32 asks for it. The CRC32 of the file says which file to use,
        // so that a file's change gets used, and no firmware's one is ever used with
        // another one of the same version.
        public Task LookForIt()
        {
            lock (sync)
            {
                // A Failed search is started again. Any other finished one, NoFtpAnswer among
                // them, is given back as it is, which is why LookAgainAfterNoAnswer first clears
                // looking.
                if (looking == null || Status == State.Failed)
                {
                    // Looking is set under the lock before the task starts, so a caller that reads
                    // Status straight away never sees the state from before.
                    Status = State.Looking;
                    // The number is taken inside the lock, so finish can leave out a result that
                    // belongs to a connection Forget has already ended.
                    var connection = connectionNumber;
                    looking = Task.Run(() => lookForIt(connection));
                }
                return looking;
            }
        }

        // After no MAVLink FTP answer, a new search is allowed; otherwise the last one is
        // given back.
        public Task LookAgainAfterNoAnswer()
        {
            lock (sync)
            {
                if (Status == State.NoFtpAnswer)
                {
                    looking = null;
                }
            }
            return LookForIt();
        }

        private async Task lookForIt(int connection)
        {
            try
            {
                bool linkHasFtp = true;
                uint crc;
                try
                {
                    // A CRC that comes back over FTP is saved for this build before the search
                    // goes on, so a later link without FTP can name the same file even if this
                    // search ends in a failure.
                    crc = await MavFtp.CalcFileCrc32(PathOnVehicle);
                    FirmwareBuilds.Remember(Kind, crc);
                }
                catch (MavFtp.NakException e)
                {
                    // The file is not in this firmware: remembered for this build, so
                    // that links without MAVLink FTP know it too.
                    FirmwareBuilds.Remember(Kind, 0);
                    // NotInFirmware keeps the CRC at 0, and FileName then reads "<kind>_0.json", a
                    // name that is never looked up.
                    finish(connection, State.NotInFirmware, 0, null, string.Format("not in the firmware (NAK {0})", e.Error));
                    return;
                }
                catch (TimeoutException)
                {
                    // No MAVLink FTP over this link. The build's CRC is used then,
                    // whenever it was seen with FTP: the firmware is the same
                    // over any link.
                    uint? saved = FirmwareBuilds.CrcOf(Kind);
                    // Null means this build never answered over FTP, or the vehicle sent no custom
                    // version, so there is no build to look it up by.
                    if (saved == null)
                    {
                        finish(connection, State.NoFtpAnswer, 0, null, "no MAVLink FTP on this link, firmware build not seen with FTP");
                        return;
                    }
                    // A saved 0 is the remembered NAK, never a CRC that was computed, so it ends
                    // the search and no file named with a 0 CRC is looked for.
                    if (saved == FirmwareBuilds.NotInFirmware)
                    {
                        finish(connection, State.NotInFirmware, 0, null, "not in the firmware (firmware build seen with FTP)");
                        return;
                    }
                    crc = saved.Value;
                    linkHasFtp = false;
                }

                // The name is built from the local crc, not from FileName: Crc is only set by
                // finish, and up to that point it still holds 0.
                var fileName = string.Format("{0}_{1}.json", Kind, crc);
                var byBuild = linkHasFtp ? "" : " (by firmware build, no MAVLink FTP on this link)";

                // The cache: its own earlier read, is used and does not need the radio link.
                var cached = Path.Combine(Path.GetDirectoryName(CachePath), fileName);
                if (File.Exists(cached))
                {
                    finish(connection, State.Ready, crc, cached, "cache, " + fileName + byBuild);
                    return;
                }

                // The files shipped with torsaFen: the CRC already says which build this
                // firmware is, so a build that changed does not get a file of another
                // one.
                string shipped = shippedFolder != null ? Path.Combine(shippedFolder(), fileName) : null;
                if (shipped != null && File.Exists(shipped))
                {
                    finish(connection, State.Ready, crc, shipped, "shipped with torsaFen, " + fileName + byBuild);
                    return;
                }

                // The package server, as configs/v<firmware>/<kind>/<FileName>: torsaFen
                // knows the firmware and the CRC already, so there is nothing to ask.
                string text = await fromPackageServer(fileName);
                if (text != null)
                {
                    // Only server text gets written into the cache; shipped files are read where
                    // they are, and the cache copy means the server is not asked again for this
                    // CRC.
                    Directory.CreateDirectory(Path.GetDirectoryName(cached));
                    File.WriteAllText(cached, text);
                    finish(connection, State.Ready, crc, cached, "package server, " + fileName + byBuild);
                    return;
                }

                // Without MAVLink FTP the file cannot be read from the vehicle, and this
                // CRC is not kept, so a later search asks again over FTP.
                if (!linkHasFtp)
                {
                    // The CRC passed on is 0 and the status is NoFtpAnswer, so
                    // LookAgainAfterNoAnswer will allow a new search. ReadFromVehicle will not run
                    // for this status, as it would need FTP.
                    finish(connection, State.NoFtpAnswer, 0, null,
                           "only on the vehicle, " + fileName + ", no MAVLink FTP on this link");
                    return;
                }

                // Crc is kept here because ReadFromVehicle writes to CachePath, and CachePath
                // takes its name from Crc.
                finish(connection, State.OnVehicleOnly, crc, null, "only on the vehicle, " + fileName);
            }
            catch (Exception e)
            {
                // Failed lets the next LookForIt start a new search in place of giving back this
                // one.
                finish(connection, State.Failed, 0, null, e.Message);
            }
        }


        // Read it from the UAV's own filesystem, for a file nothing on this side had:
        // xz-compressed on the UAV, decompressed here, and kept in the cache. Later
        // readings are from the cache, the UAV is asked only the CRC, not the whole file
        // again.
        public async Task ReadFromVehicle(Action<long, long> progress = null)
        {
            int connection;
            uint crc;
            string cachePath;
            lock (sync)
            {
                if (Status != State.OnVehicleOnly)
                {
                    return;
                }
                // The connection is read together with the status check, so a Forget during the
                // long read keeps finish from marking the next UAV's file as Ready.
                connection = connectionNumber;
                crc = Crc;
                cachePath = CachePath;
            }

            var packed = await MavFtp.ReadFile(PathOnVehicle, progress,
                                               () => MainView.MavConnection?.CurrentState.IsVehicleArmed ?? true);
            var text = unpackXz(packed);

            Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
            // This is the same place the cache lookup uses for this CRC, so a later connection to
            // the same firmware finds the file there and only the CRC is asked over FTP.
            File.WriteAllText(cachePath, text);

            finish(connection, State.Ready, crc, cachePath, "vehicle, " + Path.GetFileName(cachePath));
        }


        // Ends a search: keeps what was found, logs it and tells about it.
        private void finish(int connection, State state, uint crc, string localPath, string source)
        {
            lock (sync)
            {
                // A search of an earlier connection: not written over the current one.
                if (connection != connectionNumber) return;

                Crc = crc;
                LocalPath = localPath;
                // The file is read while holding the lock, so Text, LocalPath and Status always
                // change together. An error from this read goes up to the caller, and in lookForIt
                // that makes the state Failed.
                Text = localPath != null ? File.ReadAllText(localPath) : null;
                Source = source;
                Status = state;
            }
            // Logging and the Changed event are done outside the lock, so that handlers reading
            // Status do not run while it is held.
            MainView.log.Info(string.Format("Vehicle metadata {0}: {1}, {2}", Kind, state, source));
            VehicleMetadata.TellChanged();
        }


        // The package server, by the firmware version the vehicle reported; null when the
        // version is not known or the file is not there.
        private async Task<string> fromPackageServer(string fileName)
        {
            var version = MainView.MavConnection?.uasAutoPilotVersion?.FlightSwVersion ?? 0;
            if (version == 0) return null;

            // These are the top three bytes of FlightSwVersion, as major.minor.patch, and the
            // lowest byte is left out. For example 0x010E0300 gives "v1.14.3".
            var site = string.Format("v{0}.{1}.{2}", (version >> 24) & 0xFF, (version >> 16) & 0xFF, (version >> 8) & 0xFF);
            var url = PackageServer + "/" + site + "/" + Kind + "/" + fileName;
            try
            {
                // The OR adds TLS 1.2 to the protocols already allowed in the process and leaves
                // the rest as they were.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(ServerTimeoutS) })
                using (var response = await client.GetAsync(url))
                {
                    // A status other than success, and every exception, gives back null, so the
                    // search moves on to the vehicle and is not counted as a Failed search.
                    if (!response.IsSuccessStatusCode)
                    {
                        MainView.log.Info(string.Format("Vehicle metadata {0}: {1}: {2}", Kind, url, (int)response.StatusCode));
                        return null;
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                MainView.log.Info("Vehicle metadata " + Kind + ": " + url + ": " + e.Message);
                return null;
            }
        }


        // Decompresses the xz file read from the UAV.
        private static string unpackXz(byte[] packed)
        {
            using (var unxz = new XZStream(new MemoryStream(packed)))
            using (var output = new MemoryStream())
            {
                unxz.CopyTo(output);
                // The text inside the xz stream is taken to be UTF-8.
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        public enum State
        {
            NotLooked = 0,
            Looking = 1,
            Ready = 2,
            OnVehicleOnly = 3,
            NotInFirmware = 4,
            NoFtpAnswer = 5,
            Failed = 6,
        }
    }
}
