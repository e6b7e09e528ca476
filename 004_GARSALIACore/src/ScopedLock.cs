/*
 * Three readonly structs that take a lock in their constructor and release it in Dispose:
 * ScopedLock uses Monitor, ScopedReadLock takes a ReaderWriterLockSlim read lock, and
 * ScopedWriteLock takes its write lock. Because both Monitor and ReaderWriterLockSlim require the
 * releasing thread to own the lock, Dispose must run on the thread that created the value.
 */
using System;
using System.Threading;

namespace GARSALIA.Core
{
    // Thread Safe code needs to look like this to work properly.
    /*
     * public void DoSomethingWithLock()
     * {
     *     var scopedLock = new ScopedLock(locker);
     *     using (scopedLock)
     *     {
     *         // your code here!
     *     }
     * }
     *
     */
    public readonly struct ScopedLock : IDisposable
    {
        private readonly object _lockObject;

        public ScopedLock(object lockObject)
        {
            _lockObject = lockObject;
            // If Enter throws, the constructor never completes, so no value exists and Dispose is
            // never called.
            Monitor.Enter(lockObject);
        }

        public void Dispose()
        {
            Monitor.Exit(_lockObject);
        }
    }

    public readonly struct ScopedReadLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lockOb;

        public ScopedReadLock(ReaderWriterLockSlim lockOb)
        {
            _lockOb = lockOb;
            lockOb.EnterReadLock();
        }

        public void Dispose()
        {
            _lockOb.ExitReadLock();
        }
    }

    public readonly struct ScopedWriteLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lockOb;

        public ScopedWriteLock(ReaderWriterLockSlim lockOb)
        {
            _lockOb = lockOb;
            // The write lock is exclusive, so this blocks until all readers and any other writer
            // have left.
            lockOb.EnterWriteLock();
        }

        public void Dispose()
        {
            _lockOb.ExitWriteLock();
        }
    }
}
