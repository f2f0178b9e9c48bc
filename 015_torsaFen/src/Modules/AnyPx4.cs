/*
 * Loads version records from GDAnyPx4/anypx4.json at construction, then waits for the static
 * VersionSource event to publish a flight software version. Each published version is decoded to a
 * dotted string and raises the 1.11 flag on the shared MAVCurrentState when it matches. The
 * parameter maps of all records up to that version are then merged into CurrentRecord, which
 * GetParamName reads. Dispose detaches the handler from the static event.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace torsaFen.Modules
{
    /// <summary>
    /// One JSON entry: a dotted version string and the parameter name mappings that apply from that
    /// version on.
    /// </summary>
    public class VersionRecord
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("parameters")]
        public Dictionary<string, string> Parameters { get; set; }
    }

    public static class VersionDataLoader
    {
        /// <summary>
        /// Read or parse errors propagate, so a missing file makes the constructor throw.
        /// </summary>
        public static List<VersionRecord> Load(string filePath)
        {
            string json = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<List<VersionRecord>>(json);
        }
    }

    public class CurrentVersionEventArgs : EventArgs
    {
        public uint FlightSwVersion { get; }
        public CurrentVersionEventArgs(uint version) => FlightSwVersion = version;
    }

    public static class VersionSource
    {
        /// <summary>
        /// Static, so every subscriber stays referenced until it unsubscribes; Publish passes a
        /// null sender.
        /// </summary>
        public static event EventHandler<CurrentVersionEventArgs> CurrentVersion;

        public static void Publish(uint flightSwVersion)
        {
            CurrentVersion?.Invoke(null, new CurrentVersionEventArgs(flightSwVersion));
        }
    }

    public class AnyPx4 : IDisposable
    {
        private List<VersionRecord> versionRecords;
        private bool disposed;

        public uint currentVersionInt = 0;
        public string currentVersionString;
        public string GcsVersionString;
        public torsaFen.IxvaRex.MAVCurrentState CurrentState;

        public VersionRecord CurrentRecord { get; private set; }
        private readonly string configPath = Path.Combine("GDAnyPx4", "anypx4.json");

        public AnyPx4(torsaFen.IxvaRex.MAVCurrentState currentState)
        {
            //Load version record even if no px4 version received for gcs use
            LoadVersionData();
            VersionSource.CurrentVersion += OnCurrentVersion;
            CurrentState = currentState;
        }

        private void LoadVersionData()
        {
            versionRecords = VersionDataLoader.Load(configPath);
        }

        private void OnCurrentVersion(object sender, CurrentVersionEventArgs e)
        {
            currentVersionInt = e.FlightSwVersion;
            currentVersionString = DecodeVersionString(currentVersionInt);



            // A match only sets the flag; nothing here clears it if a later version differs.
            if (currentVersionString.StartsWith("1.11"))
            {
                CurrentState.isV1_11 = true;
            }
            Console.WriteLine($"[AnyPx4] Received PX4 version {currentVersionString} (0x{currentVersionInt:X8})");

            if (versionRecords == null || versionRecords.Count == 0)
                return;

            // The first record is the base whatever its version; its map is copied so the overlays
            // below leave versionRecords untouched.
            CurrentRecord = new VersionRecord
            {
                Version = currentVersionString,
                Parameters = new Dictionary<string, string>(versionRecords[0].Parameters)
            };

            GcsVersionString = versionRecords[0].Version;

            // Records must be ascending, since the loop stops at the first one newer than the
            // flight version: records 1.11.0, 1.12.0 and 1.14.0 with flight version 1.13.2 give
            // the 1.11.0 base, the 1.12.0 overlay, and GcsVersionString 1.12.0.
            foreach (var record in versionRecords.Skip(1))
            {
                if (CompareVersions(EncodeVersionString(record.Version), currentVersionInt) > 0)
                    break;

                GcsVersionString = record.Version;
                foreach (var kvp in record.Parameters)
                {
                    CurrentRecord.Parameters[kvp.Key] = kvp.Value;
                }
            }

            Console.WriteLine("[AnyPx4] Merged data up to version " + currentVersionString);
        }


        public static int CompareVersions(uint v1, uint v2)
        {
            if (v1 == v2) return 0;
            if (v1 < v2) return -1;
            return 1;
        }

        /// <summary>
        /// Missing parts count as zero, so 1.2 equals 1.2.0; a non-numeric part makes int.Parse
        /// throw.
        /// </summary>
        public static int CompareVersions(string v1, string v2)
        {
            var parts1 = v1.Split('.').Select(int.Parse).ToArray();
            var parts2 = v2.Split('.').Select(int.Parse).ToArray();

            int len = Math.Max(parts1.Length, parts2.Length);
            for (int i = 0; i < len; i++)
            {
                int a = i < parts1.Length ? parts1[i] : 0;
                int b = i < parts2.Length ? parts2[i] : 0;
                if (a != b) return a.CompareTo(b);
            }
            return 0;
        }

        /// <summary>
        /// Takes one byte each for major, minor, patch and a fourth part, top byte first; the
        /// fourth part is shown only when nonzero. Example: 0x010E0300 gives 1.14.3.
        /// </summary>
        public string DecodeVersionString(uint v)
        {
            int maj = (int)((v >> 24) & 0xFF);
            int minor = (int)((v >> 16) & 0xFF);
            int patch = (int)((v >> 8) & 0xFF);
            int devSeq = (byte)(v & 0xFF);

            if (devSeq > 0)
                return $"{maj}.{minor}.{patch}.{devSeq}";
            return $"{maj}.{minor}.{patch}";
            
        }

        /// <summary>
        /// Inverse of DecodeVersionString: unparsable parts become 0 and each part is cut to its
        /// low byte, so 256 packs as 0. Example: 1.12.0 gives 0x010C0000.
        /// </summary>
        private uint EncodeVersionString(string version)
        {
            int[] parts = version.Split('.')
                                 .Select(s => int.TryParse(s, out var n) ? n : 0)
                                 .ToArray();

            byte maj = (byte)(parts.Length > 0 ? parts[0] : 0);
            byte minor = (byte)(parts.Length > 1 ? parts[1] : 0);
            byte patch = (byte)(parts.Length > 2 ? parts[2] : 0);
            byte devSeq = (byte)(parts.Length > 3 ? parts[3] : 0);

            return (uint)(maj << 24 | minor << 16 | patch << 8 | devSeq);
        }

        public bool ParamsAvailable()
        {
            if (CurrentRecord == null)
                return false;
            return true;
        }


        /// <summary>
        /// Maps a parameter name through the merged record. A missing or blank mapping falls back
        /// to the input name, or to an empty string when strong is true.
        /// </summary>
        public string GetParamName(string name, bool strong = false)
        {
            if (CurrentRecord == null || CurrentRecord.Parameters == null)
                return strong ? string.Empty : name;

            if (CurrentRecord.Parameters.TryGetValue(name, out var renamed))
            {
                return string.IsNullOrWhiteSpace(renamed) ? (strong ? string.Empty : name) : renamed;
            }

            return strong ? string.Empty : name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing; only the disposing path detaches from
        /// the static event.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    VersionSource.CurrentVersion -= OnCurrentVersion;
                }
                disposed = true;
            }
        }
    }
}
