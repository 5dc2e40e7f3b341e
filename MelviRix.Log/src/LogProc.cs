/*
 * Buffers timestamped log entries in memory and appends them to a text file per day. Callers go
 * through the lazily created LogWriter.Instance, whose writers wrap each message in a Log and
 * queue it under a lock on a shared static queue. A flush runs when the queue holds queueSize
 * entries or maxLogAge seconds have passed since the last time-based flush. FlushLog drains the
 * queue into files named from the directory, the optional software name, each entry's date and the
 * base file name. Instance must be read before any write, since it creates the queue the lock
 * uses.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace MelviRix.Log
{
    public enum EventLogEntryType
    {
        Error = 0,
        Information = 1,
        FailureAudit = 2,
        SuccessAudit = 3,
        Warning = 4
    }

    public class Log
    {
        private string message;
        private string logTime;
        private string logDate;
        private string type;

        private string fileName;
        private int lineNo;

        public string LogDate { get { return logDate; } }

        public Log(EventLogEntryType logType, string message)
        {
            this.message = message;
            // LogDate later picks the target file, so an entry goes to the file of the day it was
            // created, not the day it is flushed.
            logDate = DateTime.Now.ToString("yyyy-MM-dd");
            logTime = DateTime.Now.ToString("HH:mm:ss.fff");

            // Stays "I" for any value outside the five named members, such as a cast integer 7.
            type = "I";
            switch (logType)
            {
                case EventLogEntryType.Error: type = "E"; break;
                case EventLogEntryType.Information: type = "I"; break;
                case EventLogEntryType.FailureAudit: type = "F"; break;
                case EventLogEntryType.SuccessAudit: type = "S"; break;
                case EventLogEntryType.Warning: type = "W"; break;
            }

            // With fileName empty, GetMessage never adds the file and line suffix for entries
            // built here.
            this.fileName = "";
            this.lineNo = 0;
        }

        public string GetMessage()
        {
            // Produces date, a space, time with milliseconds, a tab, the one-letter type, a tab,
            // then the message.
            string msg = string.Format("{0} {1}\t{2}\t{3}", logDate, logTime, type, message);
            if (type == "E" && (this.fileName != ""))
            {
                msg += string.Format(" => File: {0}, line: {1}", fileName, lineNo);
            }
            return msg;
        }

        [Conditional("DEBUG")]
        private void GetCodeLineAndFileName(ref string fileName, ref int lineNo)
        {
            // Frame 0 is this method and each higher index is one caller further out; calls to
            // this method are dropped unless DEBUG is defined.
            StackTrace myTrace = new StackTrace(true);

            StackFrame sf = myTrace.GetFrame(3);
            fileName = sf.GetFileName();
            lineNo = sf.GetFileLineNumber();

        }
    }

    public delegate void LogAppendedHandler(Log appendedLog);

    public class LogWriter
    {
        private static LogWriter instance = null;

        /// <summary>
        /// SetPath values are concatenated straight onto the file name, so a directory needs a
        /// trailing separator.
        /// </summary>
        private static string logDir = @"tmp\";
        private static string logFile = "Log.txt";
        private static string softwareName = "";
        private static int maxLogAge = 60;
        /// <summary>
        /// The size threshold for a flush; no setter changes it.
        /// </summary>
        private static int queueSize = 30;

        private static Queue<Log> logQueue;
        /// <summary>
        /// Only DoPeriodicFlush resets this, so a size-triggered flush leaves the timer running.
        /// </summary>
        private static DateTime LastFlushed = DateTime.Now;
        private static bool debugMode = false;
        /// <summary>
        /// Handlers run while the queue lock is held, so a slow handler delays other writers; only
        /// the message overload raises it.
        /// </summary>
        public static LogAppendedHandler LogAppendedEvent = null;

        private LogWriter()
        {
        }
        ~LogWriter()
        {

        }
        /// <summary>
        /// Call before exit; entries below both thresholds otherwise stay in memory. It takes the
        /// same lock as the writers, since it may run beside them.
        /// </summary>
        public void FinalizeLog()
        {
            lock (logQueue)
            {
                FlushLog();
            }
        }
        public static LogWriter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogWriter();
                    // The queue exists only from here on, and the directory is created only once,
                    // so a later SetPath directory is not created and its writes fail in FlushLog.
                    logQueue = new Queue<Log>();
                    try
                    {
                        if (!Directory.Exists(logDir))
                        {
                            Directory.CreateDirectory(logDir);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                return instance;
            }
        }
        public static void SetPath(string path, string fileName)
        {
            logDir = path;
            logFile = fileName;
        }
        public static void SetSoftwareName(string name)
        {
            softwareName = name;
        }
        /// <summary>
        /// Measured in seconds; zero or a negative value makes every write flush.
        /// </summary>
        public static void SetFlushPeriod(int second)
        {
            maxLogAge = second;
        }
        public static void SetMode(Boolean debugModeOn = false)
        {
            debugMode = debugModeOn;
        }
        public void WriteToLog(EventLogEntryType logType, string message)
        {
            lock (logQueue)
            {
                var newLog = new Log(logType, message);
                logQueue.Enqueue(newLog);

                if (LogAppendedEvent != null)
                {
                    LogAppendedEvent(newLog);
                }

                // The || short-circuits: when the count reaches queueSize, DoPeriodicFlush is not
                // called and its timer is not reset.
                if (logQueue.Count >= queueSize || DoPeriodicFlush())
                {
                    FlushLog();
                }
            }
        }
        public void WriteDebugLog(EventLogEntryType logType, string message)
        {
            if (debugMode)
            {
                WriteToLog(logType, message);
            }
        }
        /// <summary>
        /// Records only ex.Message as an Error entry and does not raise LogAppendedEvent.
        /// </summary>
        public void WriteToLog(Exception ex)
        {
            lock (logQueue)
            {
                var newLog = new Log(EventLogEntryType.Error, ex.Message);
                logQueue.Enqueue(newLog);

                if (logQueue.Count >= queueSize || DoPeriodicFlush())
                {
                    FlushLog();
                }
            }
        }
        private Boolean DoPeriodicFlush()
        {
            TimeSpan logAge = DateTime.Now - LastFlushed;
            if (logAge.TotalSeconds >= maxLogAge)
            {
                LastFlushed = DateTime.Now;
                return true;
            }
            return false;
        }
        private void FlushLog()
        {
            // Each entry opens its own file, so entries from two days flushed together land in two
            // files.
            while (logQueue.Count > 0)
            {
                var queuedLog = logQueue.Dequeue();

                string logFilePath = logDir;
                if (softwareName.Length > 0)
                {
                    logFilePath += (softwareName + "_" + queuedLog.LogDate + "_" + logFile);
                }
                else
                { 
                    logFilePath += (queuedLog.LogDate + "_" + logFile);
                }

                try
                {
                    // Append mode creates the file if it is missing.
                    using (FileStream fstream = File.Open(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(fstream))
                        {
                            string msg = queuedLog.GetMessage();
                            writer.WriteLine(msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed entry is reported to the console and dropped, and the loop goes on
                    // with the next one.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
