/*
 * Opens a FileStream, retrying every 200 ms on IOException until the time limit passes. If every
 * attempt fails, Stream stays null, so callers must check it. A negative limit counts as zero,
 * which means a single attempt. Exceptions other than IOException leave the constructor at once.
 * The limit is checked after each failure, so the total time can run past it by one attempt and
 * one sleep.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GARSALIA.Core
{
    public class SafeFileStreamWithRetry : IDisposable
    {
        public FileStream Stream { get; private set; }

        private readonly int _retryIntervalMS = 200;

        public SafeFileStreamWithRetry(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, int timeLimitMS = 3000)
        {
            if (timeLimitMS < 0)
                timeLimitMS = 0;

            var sw = Stopwatch.StartNew();

            while (Stream == null)
            {
                try
                {
                    Stream = new FileStream(path, fileMode, fileAccess, fileShare);
                }
                catch (IOException)
                {
                    if (timeLimitMS == 0)
                        break;
                    if (sw.ElapsedMilliseconds > timeLimitMS)
                        break;
                    Thread.Sleep(_retryIntervalMS);
                }
            }
        }

        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Close();
                Stream.Dispose();
                // Setting Stream to null makes a second Dispose do nothing.
                Stream = null;
            }
        }
    }
}
