/*
 * Two user actions each replace one list, photos via LoadPhotos or captures via LoadTlog, and both
 * then call ShowPairs, which rebuilds the list view from scratch. Pairing is purely by position:
 * the i-th photo in name order gets the i-th capture in image-index order, with no time or name
 * matching. ShowPairs enables writing once both lists are non-empty. WriteCsv then writes the
 * shorter list's count of rows, so with 5 photos and 3 captures the last 2 photos get no position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Controls;
using MavLinkNet;

namespace GeotaggingPlugin
{
    /// <summary>
    /// Geo tagging tool: pairs the photos of a folder, in file-name order, with the successful
    /// CAMERA_IMAGE_CAPTURED records of a telemetry log, in image-index order, and writes each
    /// photo's position into geotags.csv beside the photos.
    /// </summary>
    internal class GeotaggingUI : DarkUI.Docking.DarkDocument
    {
        internal const string CsvName = "geotags.csv";

        private readonly DarkButton BTN_Photos = new DarkButton { Text = "Photos folder...", Width = 130, Dock = DockStyle.Left };
        private readonly DarkButton BTN_Tlog = new DarkButton { Text = "Telemetry log...", Width = 130, Dock = DockStyle.Left };
        /// <summary>
        /// Starts disabled; ShowPairs enables it once both photos and captures exist.
        /// </summary>
        private readonly DarkButton BTN_Write = new DarkButton { Text = "Write CSV", Width = 100, Dock = DockStyle.Right, Enabled = false };
        private readonly DarkButton BTN_Close = new DarkButton { Text = "Close", Width = 100, Dock = DockStyle.Right };
        private readonly DarkLabel LBL_Status = new DarkLabel { Text = "Pick the folder of the photos and the telemetry log of their flight.", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly ListView LV_Photos = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        /// <summary>
        /// Only LoadPhotos fills photos, and it sets this first, so by the time the Write button
        /// can be enabled a folder is known.
        /// </summary>
        private string photoFolder;
        /// <summary>
        /// Both lists start empty rather than null so ShowPairs and WriteCsv can run before either
        /// load.
        /// </summary>
        private List<string> photos = new List<string>();
        private List<UasCameraImageCaptured> captures = new List<UasCameraImageCaptured>();

        public GeotaggingUI()
        {
            DockText = "Geo tagging tool";
            // The Fill label is added before the Left-docked buttons so the buttons claim their
            // width first and the label takes what remains.
            var top = new Panel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(5) };
            top.Controls.Add(LBL_Status);
            top.Controls.Add(BTN_Tlog);
            top.Controls.Add(BTN_Photos);
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(5) };
            bottom.Controls.Add(BTN_Write);
            bottom.Controls.Add(BTN_Close);
            foreach (var column in new[] { "Photo", "Image index", "Lat", "Lon", "Alt AMSL (m)", "Alt above home (m)" })
                LV_Photos.Columns.Add(column, 120);
            // The list view fills the space left after the top and bottom panels dock.
            Controls.Add(LV_Photos);
            Controls.Add(top);
            Controls.Add(bottom);

            BTN_Photos.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { Description = "Folder of the photos" })
                {
                    // Cancelling leaves the current photos and list view unchanged.
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    LoadPhotos(dialog.SelectedPath);
                }
            };
            BTN_Tlog.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Filter = "tLog file |*.tlog", InitialDirectory = Utilities.LogFolders.Tlogs })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    LoadTlog(dialog.FileName);
                }
            };
            BTN_Write.Click += (s, e) =>
            {
                // Works on the lists as last loaded; the returned count is the smaller of the two
                // list sizes.
                int rows = WriteCsv(photoFolder, photos, captures);
                LBL_Status.Text = rows + " positions written to " + Path.Combine(photoFolder, CsvName);
            };
            BTN_Close.Click += (s, e) => Close();
        }

        internal void LoadPhotos(string folder)
        {
            photoFolder = folder;
            // Only the folder's top level is read; the extension test ignores case, so ".JPG" is
            // kept. Ordinal sorting puts "IMG_10.jpg" before "IMG_9.jpg", which changes the
            // pairing if names are not zero-padded.
            photos = Directory.GetFiles(folder)
                .Where(f => new[] { ".jpg", ".jpeg" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase).ToList();
            ShowPairs();
        }

        internal void LoadTlog(string tlogPath)
        {
            // Replaces any captures from an earlier log; nothing is merged.
            captures = ReadCaptures(tlogPath);
            ShowPairs();
        }

        private void ShowPairs()
        {
            LV_Photos.Items.Clear();
            for (int i = 0; i < photos.Count; i++)
            {
                var item = new ListViewItem(Path.GetFileName(photos[i]));
                // Photos beyond the last capture are listed with their name only.
                if (i < captures.Count) item.SubItems.AddRange(Fields(captures[i]));
                LV_Photos.Items.Add(item);
            }
            LBL_Status.Text = photos.Count + " photos, " + captures.Count + " captures in the log"
                + (photos.Count > 0 && captures.Count > 0 && photos.Count != captures.Count ? ": the counts differ, photos are paired in order" : "");
            BTN_Write.Enabled = photos.Count > 0 && captures.Count > 0;
        }

        /// <summary>Image index, lat, lon (degrees), AMSL and relative altitude (metres) of a capture.</summary>
        private static string[] Fields(UasCameraImageCaptured c)
        {
            // MAVLink stores lat and lon as degrees times 10^7 and altitudes in millimetres, so
            // 473977418 becomes 47.3977418 and 12345 becomes 12.345; the invariant culture keeps a
            // dot decimal separator so it cannot clash with the semicolons.
            return new[]
            {
                c.ImageIndex.ToString(CultureInfo.InvariantCulture),
                (c.Lat * 1e-7).ToString("0.0000000", CultureInfo.InvariantCulture),
                (c.Lon * 1e-7).ToString("0.0000000", CultureInfo.InvariantCulture),
                (c.Alt * 1e-3).ToString("0.000", CultureInfo.InvariantCulture),
                (c.RelativeAlt * 1e-3).ToString("0.000", CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// The successful CAMERA_IMAGE_CAPTURED records of a tlog, one per image index, in index order.
        /// The time stamps between the frames are skipped by trying each MAVLink start byte in turn.
        /// </summary>
        internal static List<UasCameraImageCaptured> ReadCaptures(string tlogPath)
        {
            // The whole log is held in memory for the byte-by-byte scan.
            byte[] log = File.ReadAllBytes(tlogPath);
            var found = new List<UasCameraImageCaptured>();
            for (int i = 0; i < log.Length; i++)
            {
                // Only bytes equal to a MAVLink v2 (0xFD) or v1 (0xFE) start marker are tried; any
                // other byte is skipped.
                if (log[i] != 0xFD && log[i] != 0xFE) continue;
                try
                {
                    // The stream starts just after the marker byte, so Deserialize reads the frame
                    // body.
                    using (var reader = new BinaryReader(new MemoryStream(log, i + 1, log.Length - i - 1)))
                    {
                        var packet = log[i] == 0xFD ? MavLinkPacketV20.Deserialize(reader, 0) : MavLinkPacketV10.Deserialize(reader, 0);
                        // A marker byte that occurs inside payload data gives an invalid packet,
                        // and the scan moves on by one byte.
                        if (!packet.IsValid) continue;
                        if (packet.Message is UasCameraImageCaptured capture && capture.CaptureResult == 1) found.Add(capture);
                        // Jumps past the frame just read: the body began at i+1 and Position bytes
                        // were consumed, so after the loop's i++ the next byte examined is the
                        // first one after the frame.
                        i += (int)reader.BaseStream.Position;
                    }
                }
                catch (EndOfStreamException) { }
            }
            // If an image index appears more than once, the first record in file order is kept;
            // the survivors are then sorted by ascending index.
            return found.GroupBy(c => c.ImageIndex).Select(g => g.First()).OrderBy(c => c.ImageIndex).ToList();
        }

        /// <summary>Writes one line per photo that has a capture; returns the number of lines.</summary>
        internal static int WriteCsv(string folder, List<string> photos, List<UasCameraImageCaptured> captures)
        {
            // With 5 photos and 3 captures this is 3, so the last 2 photos are left out.
            int rows = Math.Min(photos.Count, captures.Count);
            // An existing geotags.csv in the folder is overwritten.
            using (var csv = new StreamWriter(Path.Combine(folder, CsvName)))
            {
                // The header's column order matches the values Fields returns.
                csv.WriteLine("Photo;Image index;Lat;Lon;Alt AMSL (m);Alt above home (m)");
                for (int i = 0; i < rows; i++)
                    csv.WriteLine(Path.GetFileName(photos[i]) + ";" + string.Join(";", Fields(captures[i])));
            }
            return rows;
        }
    }
}
