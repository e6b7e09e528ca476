/*
 * Watches for low system memory and reports free physical memory on Windows. Any first use of this
 * type runs the static constructor, which, outside unit tests, opens a low-memory resource
 * notification handle and starts a background thread that blocks on it and raises
 * OnLowSystemMemory. The event is raised on that thread with a null sender and at most once per 20
 * seconds. GetFreeMemoryInMegaBytes is separate and asks GlobalMemoryStatusEx for available
 * physical memory.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace GARSALIA.Core
{
	public static class MemoryUtilities
	{
		public static event EventHandler OnLowSystemMemory;

		static MemoryUtilities()
		{
			if (!Globals.InUnitTest)
				StartMonitoringForLowSystemMemory();
		}
		
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr CreateMemoryResourceNotification(int notificationType);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool QueryMemoryResourceNotification(IntPtr resourceNotificationHandle, out bool lowResources);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

		private const int LowMemoryResourceNotification = 0;
		private static Thread _lowSystemMemoryMonitoringThread;
		private static IntPtr _lowMemoryHandle = IntPtr.Zero;
		private static DateTime LastFiredLowMemoryEvent = DateTime.Now;

		private static void StartMonitoringForLowSystemMemory()
		{
			_lowMemoryHandle = CreateMemoryResourceNotification(LowMemoryResourceNotification);
			// If the handle cannot be created, no thread starts and OnLowSystemMemory is never
			// raised.
			if (_lowMemoryHandle == IntPtr.Zero)
				return;

			_lowSystemMemoryMonitoringThread = new Thread(WaitForLowMemorySignal)
			{
				Name = "Global Low OS Memory Monitoring Thread",
				IsBackground = true,
			};

			_lowSystemMemoryMonitoringThread.Start();
		}

		private static void WaitForLowMemorySignal()
		{
			while (true)
			{
				// UInt32.MaxValue is the infinite timeout, and a result of 0 means the handle is
				// signalled; any other result just goes round the loop again.
				var waitResult = WaitForSingleObject(_lowMemoryHandle, UInt32.MaxValue);
				if (waitResult == 0)
				{
					bool lowMemoryResourcesAvailable;
					// The query confirms the low state is still current before anything is raised.
					if (QueryMemoryResourceNotification(_lowMemoryHandle, out lowMemoryResourcesAvailable) && lowMemoryResourcesAvailable)
					{
						var timeNow = DateTime.Now;
						// Within 20 seconds of the last event (or of load) the signal is skipped. It
						// stays set while memory is low, so the thread looks again a second later.
						if ((timeNow - LastFiredLowMemoryEvent).TotalSeconds < 20) // If it's been recently, don't spam them
						{
							Thread.Sleep(1000);
							continue;
						}
						LastFiredLowMemoryEvent = timeNow;
						// Handlers run on the monitoring thread, so a slow handler delays the next
						// check.
						OnLowSystemMemory?.Invoke(null, EventArgs.Empty);						
					}
				}
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct MEMORYSTATUSEX
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
			/// <summary>
			/// GlobalMemoryStatusEx requires dwLength to hold the structure size before the call,
			/// which is why Init must run first.
			/// </summary>
			public void Init() { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)); }
		}

		public static double GetFreeMemoryInMegaBytes()
		{
			MEMORYSTATUSEX memStatus = new MEMORYSTATUSEX();
			memStatus.Init();

			if (GlobalMemoryStatusEx(ref memStatus))
			{
				const double MegaByte = 1024 * 1024;
				// Converts bytes to megabytes: 4294967296 available bytes / 1048576 = 4096.0.
				return memStatus.ullAvailPhys / MegaByte;
			}
			else
			{
				// SetLastError on the import lets GetLastWin32Error return the failing call's
				// error code.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
	}
}
