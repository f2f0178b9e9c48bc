/*
 * Keeps one JSON file per autopilot id under the user data directory, so a parameter set can be
 * reused instead of downloaded again. After a complete download, readAllParams builds a set with
 * FromList, saves it, and offers it to GdStore. On a later connection it loads the set and
 * compares Hash and ParamCount with what the vehicle reports. Only when both match does it call
 * CopyInto and then read the volatile values by name.
 */
using torsaFen.SeldaTra;
using torsaFen.ElbeLor;
using DarkUI.Controls;
using DarkUI.Forms;
using DarkUI.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using DarkUI.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaFen.IxvaRex;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// The vehicle’s parameter set, stored per autopilot id together with the hash of the list and the parameter
    /// count (<see cref="readAllParams"/>): with a stored set that is still current the values come from the store.
    /// </summary>
    public class StoredParameterSet
    {
        public string AutopilotId { get; set; }
        /// <summary>
        /// Compared by readAllParams with the value the vehicle returns for _HASH_CHECK; a mismatch
        /// means the set is out of date.
        /// </summary>
        public uint Hash { get; set; }
        public int ParamCount { get; set; }
        /// <summary>
        /// Local time from DateTime.Now, shown in the log and in the "unchanged since" message.
        /// </summary>
        public DateTime StoredAt { get; set; }
        public List<StoredParameter> Parameters { get; set; } = new List<StoredParameter>();

        public class StoredParameter
        {
            public string Name { get; set; }
            public ushort Index { get; set; }
            public MavLinkNet.MavParamType Type { get; set; }
            public double Value { get; set; }
        }

        private static string Folder
        {
            // Built again on every access from the user data directory, so it follows that
            // directory's current value.
            get { return Path.Combine(Utilities.Settings.GetUserDataDirectory(), "VehicleData", "ParameterSets"); }
        }

        private static string FileOf(string autopilotId)
        {
            // The id is used unchanged as the file name, so "abc" gives ParameterSets/abc.json.
            return Path.Combine(Folder, autopilotId + ".json");
        }

        public static StoredParameterSet Load(string autopilotId)
        {
            string fileName = FileOf(autopilotId);
            if (!File.Exists(fileName))
                return null;
            // A read or parse failure is logged and gives null, which readAllParams treats as
            // having no stored set, so it downloads the full list.
            try
            {
                return JsonConvert.DeserializeObject<StoredParameterSet>(File.ReadAllText(fileName));
            }
            catch (Exception ex)
            {
                MainView.log.Warning("Stored parameter set " + fileName + " cannot be read: " + ex.Message);
                return null;
            }
        }

        public static StoredParameterSet FromList(string autopilotId, uint hash, int paramCount, MAVLinkParamList list)
        {
            StoredParameterSet set = new StoredParameterSet
            {
                AutopilotId = autopilotId,
                Hash = hash,
                ParamCount = paramCount,
                StoredAt = DateTime.Now
            };
            foreach (MAVLinkParam param in list.ToArray())
            {
                // _HASH_CHECK carries the list hash rather than a parameter, so it is not stored.
                // Indexes at or beyond the count are also dropped: with a count of 900, only
                // indexes 0 to 899 are kept.
                if (param.Name == "_HASH_CHECK" || param.ParamIndex >= paramCount)
                    continue;
                set.Parameters.Add(new StoredParameter
                {
                    Name = param.Name,
                    Index = param.ParamIndex,
                    Type = param.Type,
                    Value = param.Value
                });
            }
            // ordered by parameter index
            set.Parameters = set.Parameters.OrderBy(p => p.Index).ToList();
            return set;
        }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            string fileName = FileOf(AutopilotId);
            // The new file is written beside the old one first, so a write that fails leaves the
            // previous file in place.
            string temporary = fileName + ".new";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.Move(temporary, fileName);
        }

        /// <summary>
        /// The stored values are put into the connection’s parameter set by name, each with its index.
        /// </summary>
        public void CopyInto(MAVLinkParamList list)
        {
            // Entries are set by name, replacing any value of that name, and each gets its stored
            // index. readAllParams calls this before it asks the volatile parameters again by
            // name.
            foreach (StoredParameter stored in Parameters)
                list[stored.Name] = new MAVLinkParam(stored.Name, stored.Value, stored.Type) { ParamIndex = stored.Index };
        }
    }
}
