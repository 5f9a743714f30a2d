/*
 * A process-wide static logger that writes through System.Diagnostics.Trace into a file named from
 * a path, a prefix, an equipment name and the current day. Initialize must run first: it stores
 * those parts, sets the level switch, wraps the file in a SECsStreamWithBackup and registers a
 * TextWriterTraceListener named SecsToHostLogger. Every public write method first calls
 * UpdateLogFile, which switches to a new file when the day stamp changes, and then writes through
 * Trace, so any other registered listener receives the same lines. Dispose unregisters and closes
 * the listener.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace Torrozo.Semi.Common
{
    public class SECsTracer
    {
        #region private members
        private static TraceSwitch appTraceSwitch = new TraceSwitch("Application", "General");
        private static string strFormatData = "dd/MM/yyyy HH:mm:ss.fff";
        /// <summary>
        /// Defaults to 10,000,000, but Initialize overwrites it with its argument.
        /// </summary>
        private static long maxFileLength = 1000000 * 10;

        private static TextWriterTraceListener listener;
  
        /// <summary>
        /// Holds the ddMMyyyy stamp of the file currently in use; UpdateLogFile compares it with
        /// today's stamp to decide when to roll over.
        /// </summary>
        private static string postFix;
        private static string equipmentName;
        private static string logfilePrefix;

        private static string logPath;

        private static bool TraceSml;
        private static bool TraceSecs;

        #endregion

        #region public methods
        public static void Initialize(string logPath, string logfilePrefix, string equipmentName, long maxFileLength, string logLevel)
        {
            SECsTracer.logPath = logPath;
            SECsTracer.equipmentName = equipmentName;
            SECsTracer.logfilePrefix = logfilePrefix;
            SECsTracer.postFix = DateTime.Now.ToString("ddMMyyyy");
            SECsTracer.maxFileLength = maxFileLength;
            // For example, path logs, prefix secs and equipment E1 give
            // logs\secs-E1-<ddMMyyyy>.log, one file per day.
            string fileName = logPath + @"\" + logfilePrefix + "-" + equipmentName + "-" + postFix + ".log";
            // AutoFlush makes each Trace.WriteLine reach the file at once instead of waiting in
            // the writer's buffer.
            Trace.AutoFlush = true;

            SECsStreamWithBackup outputFile = new SECsStreamWithBackup(fileName, maxFileLength, 1000, FileMode.Append);
            outputFile.CanSplitData = false;

            // Only the four exact, case-sensitive names change the switch. Null or any other text
            // leaves the level the switch already had.
            if (logLevel != null)
            {
                switch (logLevel)
                {
                    case "Error":
                        appTraceSwitch.Level = TraceLevel.Error;
                        break;
                    case "Warning":
                        appTraceSwitch.Level = TraceLevel.Warning;
                        break;
                    case "Info":
                        appTraceSwitch.Level = TraceLevel.Info;
                        break;
                    case "Verbose":
                        appTraceSwitch.Level = TraceLevel.Verbose;
                        break;
                }
            }


            listener = new TextWriterTraceListener(outputFile);
            listener.Name = "SecsToHostLogger";
            // A second call to Initialize registers another listener under the same name without
            // removing the first.
            Trace.Listeners.Add(listener);
        }

        /// <summary>
        /// Must follow Initialize: with no listener assigned, listener.Close throws a
        /// NullReferenceException.
        /// </summary>
        public static void Dispose()
        {
            Trace.Listeners.Remove(listener);

            listener.Close();
            listener.Dispose();
        }

        private static string GetStrTimeNow()
        {
            return DateTime.Now.ToString(strFormatData);
        }

        /// <summary>
        /// For example, Error("disk full") produces "&lt;dd/MM/yyyy HH:mm:ss.fff&gt; [ERR] disk
        /// full".
        /// </summary>
        private static string GetMessageWithInfo(string strLevel, string message)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(GetStrTimeNow());
            strBuilder.Append(" ");
            strBuilder.Append("[" + strLevel + "]");
            strBuilder.Append(" ");
            strBuilder.Append(message);
            return strBuilder.ToString();
        }

        private static void UpdateLogFile()
        {
            string newPostFix = DateTime.Now.ToString("ddMMyyyy");

            bool dayChanged = newPostFix != postFix;

            // Trace.Listeners normally holds the default listener, so a count above 1 means at
            // least one more listener is registered. With only the default listener present,
            // nothing is rolled over or created.
            if (Trace.Listeners.Count > 1)
            {
                string newFileName = logPath + "\\" + logfilePrefix + "-" + equipmentName + "-" + newPostFix + ".log";

                if (dayChanged)
                {
                    postFix = newPostFix;

                    if (listener != null)
                    {
                        // The old listener is closed before the new file is opened and before the
                        // old listener is removed by name.
                        listener.Close();
                    }

                    SECsStreamWithBackup outputFile = new SECsStreamWithBackup(newFileName, maxFileLength, 1000, FileMode.Append);
                    outputFile.CanSplitData = false;

                    Trace.Listeners.Remove("SecsToHostLogger");

                    listener = new TextWriterTraceListener(outputFile);
                    listener.Name = "SecsToHostLogger";
                    Trace.Listeners.Add(listener);

                    Trace.AutoFlush = true;
                }

                // This branch runs only when no listener exists, because the day-change branch
                // above always leaves one assigned. It builds a listener for the current day's
                // file.
                if (listener == null)
                {
                    SECsStreamWithBackup outputFile = new SECsStreamWithBackup(newFileName, maxFileLength, 1000, FileMode.Append);
                    outputFile.CanSplitData = false;

                    Trace.Listeners.Remove("SecsToHostLogger");

                    listener = new TextWriterTraceListener(outputFile);
                    listener.Name = "SecsToHostLogger";
                    Trace.Listeners.Add(listener);

                    Trace.AutoFlush = true;
                }
            }
        }
        public static void Error(string message)
        {
            // The rollover check runs even when the switch filters the message out, so a day
            // change rolls the file whatever the level.
            UpdateLogFile();

            if (appTraceSwitch.TraceError)
                Trace.WriteLine(GetMessageWithInfo("ERR", message));
        }

        public static void Warning(string message)
        {
            UpdateLogFile();

            if (appTraceSwitch.TraceWarning)
                Trace.WriteLine(GetMessageWithInfo("WARN", message));
        }

        public static void Info(string message)
        {
            UpdateLogFile();

            if (appTraceSwitch.TraceInfo)
                Trace.WriteLine(GetMessageWithInfo("INFO", message));
        }

        public static void Verbose(string message)
        {
            UpdateLogFile();

            if (appTraceSwitch.TraceVerbose)
                Trace.WriteLine(GetMessageWithInfo("VERB", message));
        }

        /// <summary>
        /// Writes with no level prefix or time stamp, regardless of the switch.
        /// </summary>
        public static void WriteLine(string message)
        {
            UpdateLogFile();
            Trace.WriteLine(message);
        }

        /// <summary>
        /// Gated by the private TraceSml flag rather than the level switch, and written with no
        /// time stamp; WriteSecs follows the same pattern with TraceSecs.
        /// </summary>
        public static void WriteSml(string message)
        {
            UpdateLogFile();
            if (TraceSml)
                Trace.WriteLine(message);
        }

        public static void WriteSecs(string message)
        {
            UpdateLogFile();
            if (TraceSecs)
                Trace.WriteLine(message);
        }
        #endregion
    }
}
