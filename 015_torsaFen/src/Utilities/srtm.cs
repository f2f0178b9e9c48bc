using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Utilities
{
    /// <summary>
    /// Terrain heights from SRTM tiles (1x1 degree .hgt files of 1201x1201 or 3601x3601
    /// big-endian 16-bit heights in metres, named like N50E030.hgt) in the user data folder's
    /// "srtm" folder, interpolated bilinearly. Missing tiles for an area can be fetched from the
    /// tile server named by the setting "SrtmServer" as &lt;server&gt;/&lt;tile&gt;.hgt.
    /// </summary>
    public static class srtm
    {
        public enum tiletype
        {
            valid,
            invalid,
            ocean,
        }

        /// <summary>A terrain height in metres and whether it is known.</summary>
        public class altresponce
        {
            /// <summary>Returned where no tile covers the point.</summary>
            public static readonly altresponce Invalid = new altresponce { currenttype = tiletype.invalid };

            /// <summary>Returned where the tile server has no tile: sea.</summary>
            public static readonly altresponce Ocean = new altresponce { currenttype = tiletype.ocean };

            public double alt;
            public tiletype currenttype = tiletype.valid;
        }

        const short Void = -32768;
        const int MaxCachedTiles = 16;

        /// <summary>
        /// Set by the caller before a download; ends with true when every tile was fetched or the
        /// server has none for it (sea), false when a fetch failed or the download was stopped.
        /// </summary>
        public static TaskCompletionSource<bool> Completion = new TaskCompletionSource<bool>();

        /// <summary>Tiles queued by the last download, and once it ends the tiles it fetched.</summary>
        public static int num_files;

        static readonly Dictionary<string, short[]> tiles = new Dictionary<string, short[]>();
        static readonly HashSet<string> oceanTiles = new HashSet<string>();
        static CancellationTokenSource runner;

        static string Folder => Path.Combine(Settings.GetUserDataDirectory(), "srtm");

        static string TileName(int lat, int lng)
        {
            return string.Format("{0}{1:00}{2}{3:000}", lat >= 0 ? 'N' : 'S', Math.Abs(lat), lng >= 0 ? 'E' : 'W', Math.Abs(lng));
        }

        /// <summary>
        /// Terrain height at the point. The zoom of the caller's map does not change the answer:
        /// the data is always read at the resolution of its tile.
        /// </summary>
        public static altresponce getAltitude(double lat, double lng, double zoom = 16)
        {
            if (double.IsNaN(lat) || double.IsNaN(lng) || Math.Abs(lat) >= 90 || Math.Abs(lng) > 180)
                return altresponce.Invalid;

            int tileLat = (int)Math.Floor(lat), tileLng = (int)Math.Floor(lng);
            if (tileLng == 180)
                tileLng = 179;
            string name = TileName(tileLat, tileLng);
            short[] data = LoadTile(name);
            if (data == null)
            {
                lock (tiles)
                    return oceanTiles.Contains(name) ? altresponce.Ocean : altresponce.Invalid;
            }

            int size = (int)Math.Sqrt(data.Length);
            double x = (lng - tileLng) * (size - 1);      // columns run west to east
            double y = (tileLat + 1 - lat) * (size - 1);  // rows run north to south
            int col = Math.Min((int)x, size - 2), row = Math.Min((int)y, size - 2);
            double fx = x - col, fy = y - row;

            double sum = 0, weights = 0;
            void Add(int r, int c, double weight)
            {
                short height = data[r * size + c];
                if (height == Void || weight == 0)
                    return;
                sum += height * weight;
                weights += weight;
            }
            Add(row, col, (1 - fx) * (1 - fy));
            Add(row, col + 1, fx * (1 - fy));
            Add(row + 1, col, (1 - fx) * fy);
            Add(row + 1, col + 1, fx * fy);

            if (weights == 0)
                return altresponce.Invalid;
            return new altresponce { alt = sum / weights };
        }

        static short[] LoadTile(string name)
        {
            lock (tiles)
            {
                if (tiles.TryGetValue(name, out short[] cached))
                    return cached;
            }

            string file = Path.Combine(Folder, name + ".hgt");
            short[] data = null;
            if (File.Exists(file))
            {
                byte[] bytes = File.ReadAllBytes(file);
                int size = (int)Math.Sqrt(bytes.Length / 2);
                if (size > 1 && size * size * 2 == bytes.Length)
                {
                    data = new short[size * size];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = (short)((bytes[2 * i] << 8) | bytes[2 * i + 1]);
                }
            }

            lock (tiles)
            {
                if (tiles.Count >= MaxCachedTiles)
                    tiles.Clear();
                tiles[name] = data;
            }
            return data;
        }

        /// <summary>
        /// Fetches the tiles missing from the srtm folder that the polygon in
        /// &lt;userdata&gt;/srtm/&lt;name&gt;.geojson covers. Returns once they are queued (num_files);
        /// a background runner fetches them and then ends Completion. Without a tile server in the
        /// settings nothing is fetched and Completion ends with false.
        /// </summary>
        public static void DownloadSrtmByPolygonFile(string name)
        {
            TaskCompletionSource<bool> completion = Completion;
            List<List<double[]>> rings = ReadOuterRings(Path.Combine(Folder, name + ".geojson"));
            List<string> missing = TilesCovering(rings).Where(tile => !File.Exists(Path.Combine(Folder, tile + ".hgt"))).ToList();

            string server = Settings.Instance["SrtmServer"];
            if (string.IsNullOrWhiteSpace(server) || missing.Count == 0)
            {
                num_files = 0;
                completion.TrySetResult(missing.Count == 0);
                return;
            }

            StopRunner();
            var cancel = new CancellationTokenSource();
            runner = cancel;
            num_files = missing.Count;
            Task.Run(() => Fetch(server.TrimEnd('/'), missing, completion, cancel.Token));
        }

        static async Task Fetch(string server, List<string> names, TaskCompletionSource<bool> completion, CancellationToken cancel)
        {
            int fetched = 0, failed = 0;
            try
            {
                Directory.CreateDirectory(Folder);
                using (var http = new HttpClient())
                {
                    foreach (string name in names)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        try
                        {
                            using (var response = await http.GetAsync(server + "/" + name + ".hgt", cancel))
                            {
                                if (response.StatusCode == HttpStatusCode.NotFound)
                                {
                                    lock (tiles)
                                        oceanTiles.Add(name);
                                    continue;
                                }
                                response.EnsureSuccessStatusCode();
                                byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                                string file = Path.Combine(Folder, name + ".hgt");
                                File.WriteAllBytes(file + ".part", bytes);
                                File.Delete(file);
                                File.Move(file + ".part", file);
                                lock (tiles)
                                    tiles.Remove(name);
                                fetched++;
                            }
                        }
                        catch (Exception) when (!cancel.IsCancellationRequested)
                        {
                            // A tile that fails stays missing; the others are still fetched.
                            failed++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Cancelled or the folder cannot be written: what was fetched so far counts.
                failed++;
            }
            num_files = fetched;
            completion.TrySetResult(failed == 0 && !cancel.IsCancellationRequested);
        }

        /// <summary>Stops a running download; its Completion ends with false.</summary>
        public static void StopRunner()
        {
            runner?.Cancel();
            runner = null;
        }

        /// <summary>The outer rings ([lng, lat] pairs) of every Polygon and MultiPolygon in a GeoJSON file.</summary>
        static List<List<double[]>> ReadOuterRings(string file)
        {
            var rings = new List<List<double[]>>();
            void Visit(JToken token)
            {
                if (!(token is JObject obj))
                    return;
                switch ((string)obj["type"])
                {
                    case "FeatureCollection":
                        foreach (JToken feature in obj["features"] ?? new JArray())
                            Visit(feature);
                        break;
                    case "Feature":
                        Visit(obj["geometry"]);
                        break;
                    case "GeometryCollection":
                        foreach (JToken geometry in obj["geometries"] ?? new JArray())
                            Visit(geometry);
                        break;
                    case "Polygon":
                        rings.Add(obj["coordinates"][0].Select(p => new[] { (double)p[0], (double)p[1] }).ToList());
                        break;
                    case "MultiPolygon":
                        foreach (JToken polygon in obj["coordinates"])
                            rings.Add(polygon[0].Select(p => new[] { (double)p[0], (double)p[1] }).ToList());
                        break;
                }
            }
            Visit(JToken.Parse(File.ReadAllText(file)));
            return rings;
        }

        /// <summary>Names of the 1x1 degree tiles that the rings touch.</summary>
        static IEnumerable<string> TilesCovering(List<List<double[]>> rings)
        {
            var names = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var ring in rings.Where(r => r.Count > 2))
            {
                int west = (int)Math.Floor(ring.Min(p => p[0])), east = (int)Math.Floor(ring.Max(p => p[0]));
                int south = (int)Math.Floor(ring.Min(p => p[1])), north = (int)Math.Floor(ring.Max(p => p[1]));
                for (int lat = south; lat <= north; lat++)
                    for (int lng = west; lng <= east; lng++)
                        if (CellTouches(ring, lat, lng))
                            names.Add(TileName(lat, Math.Min(lng, 179)));
            }
            return names;
        }

        static bool CellTouches(List<double[]> ring, int lat, int lng)
        {
            // A vertex inside the cell, a cell corner inside the ring, or an edge crossing a cell side.
            if (ring.Any(p => p[0] >= lng && p[0] <= lng + 1 && p[1] >= lat && p[1] <= lat + 1))
                return true;
            var corners = new[] { new double[] { lng, lat }, new double[] { lng + 1, lat }, new double[] { lng + 1, lat + 1 }, new double[] { lng, lat + 1 } };
            if (corners.Any(c => Inside(ring, c[0], c[1])))
                return true;
            for (int i = 0; i < ring.Count; i++)
            {
                double[] a = ring[i], b = ring[(i + 1) % ring.Count];
                for (int k = 0; k < 4; k++)
                    if (Cross(a, b, corners[k], corners[(k + 1) % 4]))
                        return true;
            }
            return false;
        }

        static bool Inside(List<double[]> ring, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double[] a = ring[i], b = ring[j];
                if ((a[1] > y) != (b[1] > y) && x < (b[0] - a[0]) * (y - a[1]) / (b[1] - a[1]) + a[0])
                    inside = !inside;
            }
            return inside;
        }

        static bool Cross(double[] a, double[] b, double[] c, double[] d)
        {
            double Side(double[] p, double[] q, double[] r) => Math.Sign((q[0] - p[0]) * (r[1] - p[1]) - (q[1] - p[1]) * (r[0] - p[0]));
            return Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;
        }
    }
}
