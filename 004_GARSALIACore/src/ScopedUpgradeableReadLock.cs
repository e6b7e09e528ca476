using System;
using System.Threading;

namespace GARSALIA.Core
{
	// Add higher scope to outer loops of read locks to prevent ExceptionS when transitioning to a write lock.
	// Useful in outer loop to scan over results in, for example, a similarity measure.
	// NOT intended for scenarios where:
	// 1) A write lock is expected to be required nested within the upgradeable read lock (will cause deadlocks),
	// 2) The lock crosses interface boundaries (will make these deadlocks).
	public readonly struct ScopedUpgradeableReadLock : IDisposable
	{
		// We need to keep a reference to our lock.
		private readonly ReaderWriterLockSlim _lockOb;

		/// <summary>
		/// Enter and Exit must happen on the same thread; ReaderWriterLockSlim throws
		/// SynchronizationLockException if Dispose runs on another thread.
		/// </summary>
		public ScopedUpgradeableReadLock(ReaderWriterLockSlim lockOb)
		{
			_lockOb = lockOb;
			lockOb.EnterUpgradeableReadLock();
		}

		// Implement Dispose and you can use this struct with 'using' keyword.
		public void Dispose()
		{
			// A default-constructed instance has a null lock, so disposing it throws instead of
			// releasing anything.
			_lockOb.ExitUpgradeableReadLock();
		}
	}
}
