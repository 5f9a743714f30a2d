/*
 * Writes indented text lines to a size-limited, rolling log file and echoes each written line to
 * LogMonitorNotification subscribers. WriteLine, WriteSmlHeader and WriteSeparator all go through
 * the private Write. Under one lock, Write drops the line when the logger is closed or inactive,
 * opens the SECsStreamWithBackup on first use and appends the line. The event fires after the lock
 * is released. Close is final, because later lines are ignored.
 */
using System;
using System.IO;

namespace Torrozo.Semi.Common
{
    /// <summary>
    /// Writes text lines to fileName + ".log" (opened on the first line while Active) and
    /// raises LogMonitorNotification for each line written.
    /// </summary>
    public class SECsLogger
    {
        public delegate void LogMonitorHandler(string data);
        public event LogMonitorHandler LogMonitorNotification;

        /// <summary>
        /// 10,000,000 bytes per file before the stream rolls to a numbered backup.
        /// </summary>
        private static long maxFileLength = 1000000 * 10;
        private string fileName;
        private bool active;
        private bool closed;
        private int indentLevel;
        private int padRight;
        private string dateTimeFormat = "dd/MM/yyyy HH:mm:ss.fff";
        private StreamWriter writer;
        private object sync = new object();

        public SECsLogger(string fileName, bool active)
        {
            this.fileName = fileName + ".log";
            this.active = active;
        }

        public int PadRight
        {
            get { return padRight; }
            set { padRight = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public string DateTimeFormat
        {
            get { return dateTimeFormat; }
            set { dateTimeFormat = value; }
        }

        public void WriteLine(string s)
        {
            // Three spaces per level: at level 2 the line gets six leading spaces.
            Write(new string(' ', 3 * indentLevel) + s);
        }

        public void Indent()
        {
            lock (sync) indentLevel++;
        }

        public void Unindent()
        {
            // The level never goes below zero, so an extra Unindent does nothing.
            lock (sync) if (indentLevel > 0) indentLevel--;
        }

        /// <summary>Writes the already timestamped header of a message as it is.</summary>
        public void WriteSmlHeader(string s)
        {
            Write(s);
        }

        public void WriteSeparator()
        {
            Write(new string('-', 80));
        }

        public void Close()
        {
            lock (sync)
            {
                // Set before the writer is closed so that Write, which checks it under the same
                // lock, never reopens the file.
                closed = true;
                if (writer != null)
                    writer.Close();
                writer = null;
            }
        }

        private void Write(string line)
        {
            lock (sync)
            {
                if (closed || !active)
                    return;
                if (writer == null)
                {
                    SECsStreamWithBackup stream = new SECsStreamWithBackup(fileName, maxFileLength, 10, FileMode.Append);
                    // CanSplitData is off so a single write to the stream is never cut across two
                    // files, and AutoFlush pushes every line to the stream at once.
                    stream.CanSplitData = false;
                    writer = new StreamWriter(stream) { AutoFlush = true };
                }
                writer.WriteLine(line);
            }
            // Copied to a local and raised outside the lock, so handlers never run while holding
            // it. Lines skipped while inactive or closed are not raised.
            LogMonitorHandler handler = LogMonitorNotification;
            if (handler != null)
                handler(line);
        }
    }
}
