using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SharpCompress.Common;
using SharpCompress.Writers;
using SharpCompress.Writers.Zip;
using Utilities;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// Packs the logs of a flight into one zip in LogFolders.Reports, for sending to support:
    /// the program's debug logs (one per run), the tlogs (one per connection), the UDP server
    /// logs, the ULogs downloaded from the UAV, and on request the station's settings file.
    /// </summary>
    public static class LogReport
    {
        /// <summary>A log file and the span of time it holds data for.</summary>
        public class LogFile
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public long Size { get; set; }

            /// <summary>The folder of the zip the file goes into: Debug, Tlogs, UdpServer or ULogs.</summary>
            public string ZipFolder { get; set; }

            /// <summary>A debug log: one per run of the program.</summary>
            public bool IsRun => ZipFolder == "Debug";

            /// <summary>A tlog: one per connection to a UAV.</summary>
            public bool IsConnection => ZipFolder == "Tlogs";

            public bool Overlaps(DateTime from, DateTime to)
            {
                return Start <= to && End >= from;
            }
        }

        /// <summary>What was packed.</summary>
        public class Result
        {
            public string ZipPath { get; set; }
            public int Files { get; set; }

            /// <summary>Size of the packed files.</summary>
            public long Bytes { get; set; }

            /// <summary>Size of the zip.</summary>
            public long ZipBytes { get; set; }
        }

        public static List<LogFile> FindLogs()
        {
            var logs = new List<LogFile>();
            AddLogs(logs, LogFolders.Debug, "*.dbg", "Debug");
            AddLogs(logs, LogFolders.Tlogs, "*.tlog", "Tlogs");
            AddLogs(logs, LogFolders.UdpServer, "*", "UdpServer");
            string ulogs = Settings.Instance["uLogKeysDir"];
            if (!string.IsNullOrEmpty(ulogs))
                AddLogs(logs, System.IO.Path.Combine(Settings.GetUserDataDirectory(), ulogs), "*.ulg", "ULogs");
            return logs;
        }

        static void AddLogs(List<LogFile> logs, string folder, string pattern, string zipFolder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                var info = new FileInfo(file);
                // A log starts when its file was made and ends with its last write; a ULog is
                // taken as the moment it was downloaded.
                DateTime end = info.LastWriteTime;
                DateTime start = zipFolder == "ULogs" ? end : info.CreationTime;
                logs.Add(new LogFile
                {
                    Name = info.Name,
                    Path = file,
                    Start = start <= end ? start : end,
                    End = end,
                    Size = info.Length,
                    ZipFolder = zipFolder
                });
            }
        }

        /// <summary>
        /// The logs with data between from and to; ULogs only when asked for and when they start
        /// in the span.
        /// </summary>
        public static List<LogFile> Select(List<LogFile> logs, DateTime from, DateTime to, bool withULogs)
        {
            return logs.Where(l => l.ZipFolder == "ULogs"
                    ? withULogs && l.Start >= from && l.Start <= to
                    : l.Overlaps(from, to))
                .OrderBy(l => l.Start).ToList();
        }

        /// <summary>
        /// Writes the selected files whole into a new zip, each in its ZipFolder, with a
        /// report.txt naming the station, the span and the files. A cancel deletes the
        /// unfinished zip and throws OperationCanceledException.
        /// </summary>
        public static Result Pack(List<LogFile> selected, DateTime from, DateTime to, bool settings, string station,
            IProgress<int> progress, CancellationToken cancel)
        {
            var files = selected.Select(l => new { l.Path, Entry = l.ZipFolder + "/" + l.Name }).ToList();
            string settingsFile = System.IO.Path.Combine(Settings.GetUserDataDirectory(), Settings.FileName);
            if (settings && File.Exists(settingsFile))
                files.Add(new { Path = settingsFile, Entry = Settings.FileName });

            string zipPath = System.IO.Path.Combine(LogFolders.Reports,
                "logs_" + from.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + ".zip");
            for (int n = 2; File.Exists(zipPath); n++)
                zipPath = System.IO.Path.Combine(LogFolders.Reports,
                    "logs_" + from.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + "_" + n + ".zip");

            var report = new StringBuilder();
            report.AppendLine("Station: " + station);
            report.AppendLine("From: " + from.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            report.AppendLine("To: " + to.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            report.AppendLine("Packed: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            foreach (var file in files)
                report.AppendLine(file.Entry);

            long total = files.Sum(f => new FileInfo(f.Path).Length);
            long done = 0;
            try
            {
                using (Stream zip = File.Create(zipPath))
                using (IWriter writer = new ZipWriter(zip, new ZipWriterOptions(CompressionType.Deflate)))
                {
                    foreach (var file in files)
                    {
                        cancel.ThrowIfCancellationRequested();
                        // Logs still being written (this run's debug log, an open tlog) are read
                        // as they are now.
                        using (var source = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            writer.Write(file.Entry, source, File.GetLastWriteTime(file.Path));
                        done += new FileInfo(file.Path).Length;
                        progress?.Report(total == 0 ? 100 : (int)Math.Min(100, done * 100 / total));
                    }
                    using (var text = new MemoryStream(Encoding.UTF8.GetBytes(report.ToString())))
                        writer.Write("report.txt", text, DateTime.Now);
                }
            }
            catch
            {
                File.Delete(zipPath);
                throw;
            }

            progress?.Report(100);
            return new Result
            {
                ZipPath = zipPath,
                Files = files.Count,
                Bytes = total,
                ZipBytes = new FileInfo(zipPath).Length
            };
        }
    }
}
