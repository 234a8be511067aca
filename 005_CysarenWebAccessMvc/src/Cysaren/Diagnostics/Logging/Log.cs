/*
 * A small level-filtered log. Log keeps one static list of appenders; each write takes, under a
 * lock on that list, a snapshot of the appenders whose threshold is at or below the entry's level
 * and then calls them. EventLogAppender maps levels onto event log entry types, and FileAppender
 * appends one timestamped line per entry under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cysaren.Diagnostics.Logging
{
    public enum LogLevel
    {
        /// <summary>
        /// Filtering compares these numeric values, so the order from Debug up to Error matters.
        /// </summary>
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }

    /// <summary>
    /// A target of the log; it receives the entries at or above its level.
    /// </summary>
    public abstract class LogAppender
    {
        /// <summary>
        /// The lowest level this appender receives; with the default Debug it receives every entry.
        /// </summary>
        public LogLevel LogLevel { get; set; }

        public abstract void Append(LogLevel pLevel, string pMessage);
    }

    /// <summary>
    /// Writes entries to the application event log.
    /// </summary>
    public class EventLogAppender : LogAppender
    {
        public bool UseApplicationLog { get; set; }

        public override void Append(LogLevel pLevel, string pMessage)
        {
            // Debug and Info both become Information entries.
            SimpleWindowsEventLog.Write(pMessage, pLevel == LogLevel.Error ? EventLogEntryType.Error : pLevel == LogLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information);
        }
    }

    /// <summary>
    /// Appends entries, one line each with its time and level, to a text file.
    /// </summary>
    public class FileAppender : LogAppender
    {
        /// <summary>
        /// Serializes appends from different threads of this process, so lines don't interleave.
        /// </summary>
        private readonly object m_Lock = new object();

        public FileAppender(string pFilePath)
        {
            FilePath = pFilePath;
        }

        public string FilePath { get; }

        public override void Append(LogLevel pLevel, string pMessage)
        {
            lock (m_Lock)
            {
                // Creates the folder on each write; CreateDirectory does nothing when it already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The level is padded to seven characters, the length of "Warning", so messages
                // start in the same column; the time is local and formatted with the invariant
                // culture.
                File.AppendAllText(FilePath, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} {2}{3}", DateTime.Now, pLevel, pMessage, Environment.NewLine));
            }
        }
    }

    public static class Log
    {
        private static readonly List<LogAppender> m_Appenders = new List<LogAppender>();

        /// <summary>
        /// Returns the live list itself; Write locks on this same list while it reads it.
        /// </summary>
        public static ICollection<LogAppender> Appenders
        {
            get { return m_Appenders; }
        }

        public static void LogDebug(string pMessage)
        {
            Write(LogLevel.Debug, pMessage);
        }

        public static void LogError(string pMessage)
        {
            Write(LogLevel.Error, pMessage);
        }

        private static void Write(LogLevel pLevel, string pMessage)
        {
            LogAppender[] lAppenders;
            lock (m_Appenders)
            {
                // Example: an Info entry (1) goes to appenders set to Debug or Info but not to
                // those set to Warning or Error.
                lAppenders = m_Appenders.Where(a => pLevel >= a.LogLevel).ToArray();
            }

            // Appenders run on the snapshot after the lock is released, so changes to the list
            // during this loop don't affect this entry.
            foreach (LogAppender lAppender in lAppenders)
            {
                lAppender.Append(pLevel, pMessage);
            }
        }
    }
}
