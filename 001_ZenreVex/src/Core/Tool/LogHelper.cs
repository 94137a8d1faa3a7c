/*
 * Writes log lines to files under the application's base directory: Log/yyyy-MM-dd_<Level>.log,
 * one file per level and day. Each line carries the time, the thread id and the message; an
 * exception is written with its stack trace. Writers stay open (flushed per line) because the
 * panels trace every reading, and a lock keeps lines from several threads whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace ZenreVex.Core.Tool
{
    public static class LogHelper
    {
        private static readonly object lockobj = new object();
        private static readonly Dictionary<string, StreamWriter> writers = new Dictionary<string, StreamWriter>();
        private static string currentDay = string.Empty;

        public static string LogDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"); }
        }

        public static void Debug(string message) => Write("Debug", message);

        public static void Debug(Exception ex) => Write("Debug", ex?.ToString());

        public static void Info(string message) => Write("Info", message);

        public static void Info(Exception ex) => Write("Info", ex?.ToString());

        public static void Error(string message) => Write("Error", message);

        public static void Error(Exception ex) => Write("Error", ex?.ToString());

        public static void Trace(string message) => Write("Trace", message);

        public static void Trace(Exception ex) => Write("Trace", ex?.ToString());

        private static void Write(string level, string message)
        {
            DateTime now = DateTime.Now;
            string line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {message}";
            try
            {
                lock (lockobj)
                {
                    string day = now.ToString("yyyy-MM-dd");
                    if (day != currentDay)
                    {
                        // A new day starts new files.
                        foreach (var writer in writers.Values)
                        {
                            writer.Dispose();
                        }
                        writers.Clear();
                        currentDay = day;
                    }
                    if (!writers.TryGetValue(level, out StreamWriter target))
                    {
                        Directory.CreateDirectory(LogDirectory);
                        var stream = new FileStream(Path.Combine(LogDirectory, $"{day}_{level}.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        target = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                        writers[level] = target;
                    }
                    target.WriteLine(line);
                }
            }
            catch (Exception)
            {
                // Logging must never take the caller down (a full disk, a read-only folder).
            }
        }
    }
}
