using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Reflection;


namespace GARSALIA.Logging
{
	class LogEntry
	{
		public int ThreadID;
		public string Text;

		public override string ToString()
		{
			return "[" + ThreadID.ToString("D4") +"] "  + Text;
		}
	}

	public class NoLockLogger
	{
		ConcurrentQueue<LogEntry> _logEntries	= new ConcurrentQueue<LogEntry>();
		const int _logWorkerLoopDelayMS			= 100; // milliseconds

		public bool		LogToDebug		{get;set;}
		public bool		LogToTrace		{get;set;}
		public bool		LogToFile		{get;set;}
		public string	LogFileSuffix	{get;set;}

        public NoLockLogger()
        {
            LogToDebug      = true;           
            LogToTrace      = false;
            LogToFile       = false;
            LogFileSuffix   = "log";

            // The worker thread is created and started only after
            // all other members are fully initialized, to avoid a race condition.
            Init();
        }

        void Init()
        {
            var thread = new Thread(LogWorker);
            thread.IsBackground = true;
            thread.Start();
        }



		public void WriteLine(string s)
		{
			var logEntry = new LogEntry
			                                	{
			                                		ThreadID = Thread.CurrentThread.ManagedThreadId,
			                                		Text = s
			                                	};
            _logEntries.Enqueue(logEntry);
		}


		void LogWorker()
		{
			// Lines taken from the queue, waiting to be written
			var wipList = new List<LogEntry>();
			ulong counter = 0;

			while (true)
			{
				// Add to wip
				while (_logEntries.TryDequeue(out var lineData))
					wipList.Add(lineData);

				// Write all items in the list
				StreamWriter textFile = null;
                foreach (var lineData in wipList)
				{
					var line = lineData.ToString();

					// Increment the line counter
					line = counter.ToString("D8") + " " + line;
					counter ++;

                    if (LogToDebug)
                    {
						System.Diagnostics.Debug.WriteLine(line);
					}

                    if (LogToTrace)
                    {
						System.Diagnostics.Trace.WriteLine(line);
					}

                   
					if (LogToFile)
					{
						// Write to the file
						try
						{
							if (textFile == null)
								textFile = File.AppendText(Assembly.GetEntryAssembly().Location + "." + LogFileSuffix + ".txt");

							textFile.WriteLine(line);
						}
						catch (Exception)
						{
						}
					}
				}

				// Close the text file
				if (textFile != null)
				{
					try
					{
						textFile.Flush();
						textFile.Close();
					}
					catch (Exception)
					{
						// e.g. a full disk: Dispose still releases the file, and the worker goes on
						try { textFile.Dispose(); } catch (Exception) { }
					}
				}

				// Clear the list
				wipList.Clear();

				// Sleep
				Thread.Sleep(_logWorkerLoopDelayMS);
			}
		}
	}
}
