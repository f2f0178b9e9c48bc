using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Where the program keeps its logs: one root folder (setting "LogRoot") with a folder for
    /// each kind of log. Logs older than "LogKeepDays" days are deleted at start.
    /// </summary>
    public static class LogFolders
    {
        public static string Root => Settings.Instance["LogRoot"];
        public static string Debug => Folder("Debug");
        public static string Tlogs => Folder("Tlogs");
        public static string UdpServer => Folder("UdpServer");
        public static string Reports => Folder("Reports");
        public static bool UdpServerLogOn => bool.TryParse(Settings.Instance["UdpServerLogOn"], out bool on) && on;

        static string Folder(string name)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Gives every log setting that is not set yet its default.</summary>
        public static void SetDefaultSettings()
        {
            if (string.IsNullOrEmpty(Settings.Instance["LogRoot"]))
                Settings.Instance["LogRoot"] = Path.Combine(Settings.GetUserDataDirectory(), "Logs");
            if (Settings.Instance.GetInt32("LogKeepDays") <= 0)
                Settings.Instance["LogKeepDays"] = "90";
            if (!Settings.Instance.ContainsKey("UdpServerLogOn"))
                Settings.Instance["UdpServerLogOn"] = bool.FalseString;
        }

        /// <summary>
        /// Moves the logs that earlier versions left in the user data folder (debug_logs\*.dbg and
        /// *.tlog) into their folders under Root. Returns what was moved, or null when nothing was.
        /// </summary>
        public static string MoveOldLogs(string userDataDirectory)
        {
            var moves = new List<(string from, string to)>();
            string oldDebug = Path.Combine(userDataDirectory, "debug_logs");
            if (Directory.Exists(oldDebug))
                moves.AddRange(Directory.GetFiles(oldDebug, "*.dbg").Select(file => (file, Debug)));
            if (Directory.Exists(userDataDirectory))
                moves.AddRange(Directory.GetFiles(userDataDirectory, "*.tlog").Select(file => (file, Tlogs)));

            int moved = 0;
            foreach (var (from, to) in moves)
            {
                string target = Path.Combine(to, Path.GetFileName(from));
                if (File.Exists(target))
                    continue;
                try
                {
                    File.Move(from, target);
                    moved++;
                }
                catch (IOException)
                {
                    // A log still open in another program stays where it is.
                }
            }
            return moved == 0 ? null : string.Format("Moved {0} old log(s) to {1}", moved, Root);
        }

        /// <summary>
        /// Deletes the files under Root last written more than LogKeepDays days ago. Returns the
        /// names of the removed logs.
        /// </summary>
        public static string DeleteOldLogs()
        {
            int keepDays = Settings.Instance.GetInt32("LogKeepDays", 90);
            DateTime limit = DateTime.Now.AddDays(-keepDays);
            var removed = new List<string>();
            if (Directory.Exists(Root))
            {
                foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                {
                    if (File.GetLastWriteTime(file) >= limit)
                        continue;
                    File.Delete(file);
                    removed.Add(file.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar));
                }
            }
            return removed.Count == 0
                ? string.Format("No logs older than {0} days", keepDays)
                : string.Format("Removed {0} log(s) older than {1} days: {2}", removed.Count, keepDays, string.Join(", ", removed));
        }
    }
}
