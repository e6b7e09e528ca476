/*
 * WriteLine only queues an entry tagged with the calling thread. A background thread drains the
 * queue roughly every 100 ms, numbers each entry, and writes it to the debugger, the trace
 * listeners and/or a file depending on the flags. Callers never wait on output, and the worker
 * reads the flags for each entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace GARSALIA.Logging
{
    class LogEntry
    {
        public int ThreadID;
        public string? Text;

        public override string ToString()
        {
            // The thread id is zero-padded to four digits; for example, 7 becomes "[0007] text".
            return "[" + ThreadID.ToString("D4") + "] " + Text;
        }
    }
    public class NoLockLogger
    {
        private ConcurrentQueue<LogEntry> _logEntries; // use a lock free queue

        /// <summary>
        /// The worker pauses this long between drains, so output can trail WriteLine by about this
        /// much.
        /// </summary>
        private const int _logWorkerLoopDelayMS = 100;

        #region Properties
        public bool LogToDebug { get; set; }
        public bool LogToTrace { get; set; }
        public bool LogToFile { get; set; }
        public string LogFileSuffix { get; set; }

        #endregion

        #region Internal Functions
        /// <summary>
        /// The worker thread starts at the end of this constructor, so the flags can change while
        /// it is already running.
        /// </summary>
        public NoLockLogger()
        {
            this.LogToDebug = true;
            this.LogToTrace = false;
            this.LogToFile = false;
            this.LogFileSuffix = "log";

            _logEntries = new ConcurrentQueue<LogEntry>();
            this.Init();
        }

        private void Init()
        {
            // As a background thread it does not keep the process alive, so entries still queued
            // at exit may never be written.
            Thread nlThrd = new Thread(new ThreadStart(LogWorker))
            {
                IsBackground = true
            };
            nlThrd.Start();
        }
        #endregion

        #region Functions
        public void WriteLine(string s)
        {
            LogEntry le = new LogEntry();
            // Captured on the caller's thread, because the worker runs on its own thread.
            le.ThreadID = Thread.CurrentThread.ManagedThreadId;
            le.Text = s;
            _logEntries.Enqueue(le);
        }
        #endregion

        #region Log Worker Thread
        private void LogWorker()
        {
            List<LogEntry> logEntries = new List<LogEntry>();
            // The count keeps running across batches; the first line reads, for example, "00000000
            // [0007] text".
            ulong entryCount = 0;
            do
            {
                LogEntry? le;
                while (_logEntries.TryDequeue(out le))
                {
                    logEntries.Add(le);
                }

                // Opened only when file output is on and the batch has entries.
                StreamWriter? oStreamWriter = null; // almost never open it afterall
                foreach (LogEntry oLogEntry in logEntries)
                {
                    string txt = oLogEntry.ToString();

                    txt = entryCount.ToString("D8") + " " + txt;
                    entryCount = entryCount + 1;

                    if (this.LogToDebug)
                    {
                        Debug.WriteLine(txt);
                    }

                    if (this.LogToTrace)
                    {
                        Trace.WriteLine(txt);
                    }

                    if (this.LogToFile)
                    {
                        try
                        {
                            if (oStreamWriter == null)
                            {
                                // The file sits next to the entry assembly: "C:\App\App.dll" with
                                // suffix "log" gives "C:\App\App.dll.log.txt". Any failure is
                                // caught per entry and loses only that entry's file output.
                                oStreamWriter = File.AppendText(Assembly.GetEntryAssembly()!.Location + "." + LogFileSuffix+".txt");
                            }
                            oStreamWriter.WriteLine(txt);
                        }
                        catch (Exception)
                        {
                            // ignore anything; do not affect lockless nature
                        }
                    }
                }

                // Closed after each batch, so the file is not held open between drains.
                if (oStreamWriter != null)
                {
                    try
                    {
                        oStreamWriter.Flush();
                        oStreamWriter.Close();
                    }
                    catch (Exception)
                    {
                        // e.g. a full disk: Dispose still releases the file, and the worker goes on
                        try { oStreamWriter.Dispose(); } catch (Exception) { }
                    }
                }

                logEntries.Clear();
                Thread.Sleep(_logWorkerLoopDelayMS);
            } while (true);
        }
        #endregion
    }
}
