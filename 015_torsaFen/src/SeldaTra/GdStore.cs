using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using torsaFen.IxvaRex;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// The shared store of parameter sets: a folder named by the setting "GdStore" (for example a network share)
    /// holding one <see cref="StoredParameterSet"/> file per autopilot id, as StoredParameterSet writes them.
    /// At start-up the sets are copied into a local cache, so a vehicle whose set another ground station stored
    /// reads only the changed values even when the share cannot be reached. Without the setting the store is off.
    /// </summary>
    public static class GdStore
    {
        private static readonly object sync = new object();

        private static string StoreFolder
        {
            get { return Utilities.Settings.Instance["GdStore"]; }
        }

        private static string CacheFolder
        {
            get { return Path.Combine(Utilities.Settings.GetUserDataDirectory(), "VehicleData", "GdStore"); }
        }

        private static string FileOf(string folder, string autopilotId)
        {
            return Path.Combine(folder, autopilotId + ".json");
        }

        /// <summary>
        /// Copies the store's sets that are newer than the cached ones into the local cache, in the background.
        /// </summary>
        public static void UpdateLocalCache()
        {
            string store = StoreFolder;
            if (string.IsNullOrWhiteSpace(store))
                return;
            Task.Run(() =>
            {
                try
                {
                    if (!Directory.Exists(store))
                    {
                        MainView.log.Info("GdStore: " + store + " cannot be reached, the local cache stays as it is.");
                        return;
                    }
                    lock (sync)
                    {
                        Directory.CreateDirectory(CacheFolder);
                        int copied = 0;
                        foreach (string file in Directory.GetFiles(store, "*.json", SearchOption.TopDirectoryOnly))
                        {
                            string cached = Path.Combine(CacheFolder, Path.GetFileName(file));
                            if (!File.Exists(cached) || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(cached))
                            {
                                File.Copy(file, cached, true);
                                copied++;
                            }
                        }
                        MainView.log.Info("GdStore: " + copied + " parameter sets updated in the local cache.");
                    }
                }
                catch (Exception ex)
                {
                    MainView.log.Warning("GdStore: updating the local cache failed: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// The cached set of this autopilot, or null when there is none or it cannot be read.
        /// </summary>
        public static StoredParameterSet TryGetParameterSet(string autopilotId)
        {
            string file = FileOf(CacheFolder, autopilotId);
            try
            {
                lock (sync)
                {
                    if (!File.Exists(file))
                        return null;
                    return JsonConvert.DeserializeObject<StoredParameterSet>(File.ReadAllText(file));
                }
            }
            catch (Exception ex)
            {
                MainView.log.Warning("GdStore: " + file + " cannot be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Puts a freshly read set into the local cache and, when the store can be reached, into the store, unless
        /// the store holds a newer one for the same autopilot.
        /// </summary>
        public static void OfferParameterSet(StoredParameterSet set)
        {
            string json = JsonConvert.SerializeObject(set, Formatting.Indented);
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllText(FileOf(CacheFolder, set.AutopilotId), json);

                    string store = StoreFolder;
                    if (string.IsNullOrWhiteSpace(store) || !Directory.Exists(store))
                        return;
                    string file = FileOf(store, set.AutopilotId);
                    if (File.Exists(file))
                    {
                        StoredParameterSet there = JsonConvert.DeserializeObject<StoredParameterSet>(File.ReadAllText(file));
                        if (there != null && there.StoredAt >= set.StoredAt)
                            return;
                    }
                    File.WriteAllText(file, json);
                    MainView.log.Info("GdStore: parameter set of autopilot " + set.AutopilotId + " offered to " + store + ".");
                }
            }
            catch (Exception ex)
            {
                MainView.log.Warning("GdStore: offering the parameter set failed: " + ex.Message);
            }
        }
    }
}
