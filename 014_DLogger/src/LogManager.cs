/*
 * Writes timestamped, severity-tagged log lines to one file through a single shared LogManager
 * that callers get from GetLogger. The constructor picks a per-second file name under the user's
 * Personal folder and creates the file. Start can later move logging to another folder. Each Info,
 * Warning and Error call formats its line with GetFormatedString, which also raises that
 * severity's counter, then hands it to AppendLog, which writes and flushes under a lock. If the
 * file could not be opened, isReadonly makes each write return false, while the counters still
 * rise.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DLogger
{
    public interface ILogger
    {
        // Methods
        void Info(string message);
        void Error(string message);
        void Warning(string message);
        void Info(string message, Exception e);
        void Error(string message, Exception e);
        void Warning(string message, Exception e);
        void ClearLog();

        int GetErrorCount();
        int GetWarningCount();
        int GetInfoCount();

    }

    /// <summary>
    /// Member order fixes INFO=0, WARNING=1 and ERROR=2. GetFormatedString compares the int casts
    /// against these, so reordering them changes which tag a caller gets.
    /// </summary>
    internal enum MESSAGE_TYPE
    {
        INFO,
        WARNING,
        ERROR
    }

    public class LogManager : ILogger
    {
        /// <summary>
        /// Single instance shared by all callers, set on the first GetLogger call.
        /// </summary>
        static LogManager _logger;

        private FileStream fs;
        private int _errorCount = 0;
        private int _infoCount = 0;
        private int _warningCount = 0;

        /// <summary>
        /// Starts true so writes are refused until a stream has actually been opened.
        /// </summary>
        private bool isReadonly = true;
        private string fullPath = "";


        private LogManager()
        {

            // This directory creation sits outside the try, so a failure here escapes the
            // constructor instead of setting isReadonly.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "debug_logs");
            Directory.CreateDirectory(dir);

            // The name resolves only to the second, so two loggers created in the same second get
            // the same name.
            var path = string.Format("debug_log_{0:yyyy_MM_dd_HH_mm_ss}.dbg", DateTime.Now);
            fullPath = Path.Combine(dir, path);

            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // An existing file of that name is not reopened: fs stays null and isReadonly
                // stays true.
                if (!File.Exists(fullPath))
                {
                    fs = File.Create(fullPath);
                }

                if (fs != null)
                {
                    isReadonly = false;
                }
            }
            catch
            {
                isReadonly = true;
            }
        }

        private bool AppendLog(string message, Exception e = null)
        {
            if (isReadonly)
                return false;
            // Each entry is the message and a newline, then the exception's ToString on its own
            // line when one is given.
            byte[] bytes = Encoding.UTF8.GetBytes(message + Environment.NewLine + (e == null ? "" : e + Environment.NewLine));
            try
            {
                // Locking on this serializes writes with Start, which swaps fs under the same
                // lock. Flushing after each write puts the entry on disk right away.
                lock (this)
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }
                return true;
            }
            catch
            {
                // Any write failure is swallowed and shows up only as the false result, which the
                // callers here ignore.
                return false;
            }
        }

        /// <summary>
        /// Moves logging into the given folder, under the same file name. The file the constructor
        /// made is removed when nothing was written to it.
        /// </summary>
        public void Start(string folder)
        {
            string path = Path.Combine(folder, Path.GetFileName(fullPath));
            try
            {
                Directory.CreateDirectory(folder);
                lock (this)
                {
                    if (fs != null)
                    {
                        fs.Close();
                        // The old file is deleted only when it is empty and the path differs, so a
                        // file that already holds entries stays where it was.
                        if (File.Exists(fullPath) && new FileInfo(fullPath).Length == 0 && path != fullPath)
                            File.Delete(fullPath);
                    }
                    fullPath = path;
                    // Append mode continues an existing file of that name in the new folder
                    // instead of truncating it.
                    fs = Utilities.LogFileWriter.Open(new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.Read));
                    isReadonly = false;
                }
            }
            catch
            {
                // Any failure, including one while opening the new stream, leaves logging off
                // until a later Start succeeds.
                isReadonly = true;
            }
        }

        /// <summary>An exception nothing caught, just before the process ends.</summary>
        public void Crash(string message, Exception e)
        {
            Error(message, e);
        }

        private string GetFormatedString(string message, int warningType = 0)
        {
            StringBuilder builder = new StringBuilder();
            // The resulting line looks like "**[time]**[ERROR]**message", where DateTime.Now uses
            // the current culture's default format.
            builder.Append(string.Format("**[{0}]**", DateTime.Now));

            // The counter rises here, before the write, so the counts include entries that
            // AppendLog failed to write.
            switch (warningType)
            {
                case (int)MESSAGE_TYPE.ERROR:
                    builder.Append("[ERROR]");
                    _errorCount++;
                    break;

                case (int)MESSAGE_TYPE.WARNING:
                    builder.Append("[WARNING]");
                    _warningCount++;
                    break;

                case (int)MESSAGE_TYPE.INFO:
                // A warningType of 0 and any unknown value both count as INFO.
                default:
                    builder.Append("[INFO]");
                    _infoCount++;
                    break;
            }

            builder.Append("**" + message);

            return builder.ToString();
        }

        public static LogManager GetLogger()
        {
            // The first call runs the constructor, which creates the file; later calls reuse that
            // instance.
            if (_logger == null)
            {
                _logger = new LogManager();
            }

            return _logger;
        }

        public void ClearLog()
        {
            try
            {
                // Closes and deletes the file but leaves fs and isReadonly unchanged, so later
                // writes hit the closed stream and AppendLog returns false until Start opens a new
                // one. The counters are not reset.
                if (fs != null)
                {
                    fs.Close();

                    if (File.Exists(fullPath))
                    {
                        File.Delete(fullPath);
                    }
                }
            }
            catch { }
        }

        public void Error(string message)
        {
            // Passing null makes AppendLog add no exception line.
            Error(message, null);
        }

        public void Error(string message, Exception e)
        {
            
            AppendLog(GetFormatedString(message, (int)MESSAGE_TYPE.ERROR), e);
        }

        public void Info(string message)
        {
            Info(message, null);
        }

        public void Info(string message, Exception e)
        {
            
            AppendLog(GetFormatedString(message), e);
        }

        public void Warning(string message)
        {
            Warning(message, null);
        }

        public void Warning(string message, Exception e)
        {
            
            AppendLog(GetFormatedString(message, (int)MESSAGE_TYPE.WARNING), e);
        }

        public int GetErrorCount()
        {
            return _errorCount;
        }

        public int GetWarningCount()
        {
            return _warningCount;
        }

        public int GetInfoCount()
        {
            return _infoCount;
        }
    }
}
