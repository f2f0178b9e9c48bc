using System.Collections.Generic;
using System.IO;

namespace Utilities
{
    /// <summary>
    /// Keeps the log files the program holds open, so that they are all flushed and closed when
    /// it ends or restarts.
    /// </summary>
    public static class LogFileWriter
    {
        static readonly List<Stream> open = new List<Stream>();

        public static T Open<T>(T stream) where T : Stream
        {
            lock (open)
                open.Add(stream);
            return stream;
        }

        public static void CloseAll()
        {
            lock (open)
            {
                foreach (var stream in open)
                {
                    try { stream.Flush(); } catch { }
                    stream.Dispose();
                }
                open.Clear();
            }
        }
    }
}
