// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls.
// The importer copies the tiles of a UA map database into the tile cache folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GMap.NET.CacheProviders
{
    [Flags]
    public enum UAMapImportLayers
    {
        None = 0,
        Satellite = 1,
        Labels = 2,
        Osm = 4,
        Genshtab = 8
    }

    public class UAMapCacheImportResult
    {
        /// <summary>The tile store the tiles were copied into.</summary>
        public string CacheFile { get; internal set; }
        public int ImportedLayers { get; internal set; }
        public int ImportedTiles { get; internal set; }
        public List<UAMapLayerImportResult> LayerResults { get; } = new List<UAMapLayerImportResult>();
        public List<string> Warnings { get; } = new List<string>();
    }

    public class UAMapLayerImportResult
    {
        public string LayerName { get; internal set; }
        public string ProviderName { get; internal set; }
        public int ImportedTiles { get; internal set; }
        public int TotalEntries { get; internal set; }
        public int MinZoom { get; internal set; }
        public int MaxZoom { get; internal set; }
    }

    /// <summary>Progress of an import: layer LayerIndex (1-based) of LayerCount, tiles done of TotalTiles.</summary>
    public class UAMapImportProgress
    {
        public int LayerIndex { get; internal set; }
        public int LayerCount { get; internal set; }
        public string LayerName { get; internal set; }
        public int ImportedTiles { get; internal set; }
        public int TotalTiles { get; internal set; }
    }

    public static class UAMapCacheImporter
    {
        // Layer, its cache name, and the folder names (any case) it may have under the database root.
        static readonly (UAMapImportLayers Layer, string Provider, string[] Folders)[] Layers =
        {
            (UAMapImportLayers.Satellite, "UA_SAT", new[] { "UA_SAT", "Satellite", "Супутник" }),
            (UAMapImportLayers.Labels, "UA_SAT_LABELS", new[] { "UA_SAT_labels", "Labels", "Написи" }),
            (UAMapImportLayers.Osm, "UA_OSM", new[] { "UA_OSM", "OSM" }),
            (UAMapImportLayers.Genshtab, "UA_Genshtab", new[] { "UA_Genshtab", "Genshtab", "Генштаб" }),
        };

        /// <summary>
        /// Copies the tiles of the chosen layers from sourceRoot/&lt;layer folder&gt;/z/x/y.&lt;ext&gt; into
        /// cacheDirectory/TileDBv5/&lt;layer&gt;/z/x/y.&lt;ext&gt;. Tiles already in the cache are replaced
        /// only when overwrite is set. Files that are not z/x/y tiles are skipped with a warning.
        /// </summary>
        public static UAMapCacheImportResult Import(string sourceRoot, string cacheDirectory, bool overwrite,
            UAMapImportLayers layers, Action<UAMapImportProgress> progress)
        {
            if (!Directory.Exists(sourceRoot))
                throw new DirectoryNotFoundException("UA map database not found: " + sourceRoot);

            var result = new UAMapCacheImportResult { CacheFile = PureImageCache.TileRoot(cacheDirectory) };
            var chosen = Layers.Where(l => (layers & l.Layer) != 0).ToArray();
            for (int i = 0; i < chosen.Length; i++)
            {
                var layer = chosen[i];
                string folder = layer.Folders.Select(f => FindFolder(sourceRoot, f)).FirstOrDefault(f => f != null);
                if (folder == null)
                {
                    result.Warnings.Add($"{layer.Layer}: no folder {string.Join(" / ", layer.Folders)} in {sourceRoot}");
                    continue;
                }

                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                var layerResult = new UAMapLayerImportResult
                {
                    LayerName = layer.Layer.ToString(),
                    ProviderName = layer.Provider,
                    TotalEntries = files.Length,
                    MinZoom = int.MaxValue
                };
                var state = new UAMapImportProgress { LayerIndex = i + 1, LayerCount = chosen.Length, LayerName = layerResult.LayerName, TotalTiles = files.Length };
                progress?.Invoke(state);

                int skipped = 0, kept = 0;
                foreach (string file in files)
                {
                    string[] parts = file.Substring(folder.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 3 || !int.TryParse(parts[0], out int z) || !long.TryParse(parts[1], out _)
                        || !long.TryParse(Path.GetFileNameWithoutExtension(parts[2]), out _))
                    {
                        skipped++;
                        continue;
                    }
                    string target = Path.Combine(result.CacheFile, layer.Provider, parts[0], parts[1], parts[2]);
                    if (!overwrite && File.Exists(target))
                    {
                        kept++;
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                    layerResult.ImportedTiles++;
                    layerResult.MinZoom = Math.Min(layerResult.MinZoom, z);
                    layerResult.MaxZoom = Math.Max(layerResult.MaxZoom, z);
                    if (layerResult.ImportedTiles % 200 == 0)
                    {
                        state.ImportedTiles = layerResult.ImportedTiles;
                        progress?.Invoke(state);
                    }
                }
                if (layerResult.ImportedTiles == 0) layerResult.MinZoom = 0;
                state.ImportedTiles = layerResult.ImportedTiles;
                progress?.Invoke(state);

                if (skipped > 0) result.Warnings.Add($"{layerResult.LayerName}: {skipped} files are not z/x/y tiles and were skipped");
                if (kept > 0) result.Warnings.Add($"{layerResult.LayerName}: {kept} tiles already in the cache were kept");
                result.LayerResults.Add(layerResult);
                result.ImportedTiles += layerResult.ImportedTiles;
                if (layerResult.ImportedTiles > 0) result.ImportedLayers++;
            }
            return result;
        }

        static string FindFolder(string root, string name) =>
            Directory.GetDirectories(root).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
    }
}
