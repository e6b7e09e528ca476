/*
 * Scopes a monitor lock: construction enters it, disposal exits it.
 */
using System;
using System.Threading;

namespace GARSALIA.Core
{
    public class AutoReleaseLock : IDisposable
    {
        private readonly object _lockObject;

        public AutoReleaseLock(object lockObject)
        {
            _lockObject = lockObject;
            Monitor.Enter(lockObject);
        }

        /// <summary>
        /// Must run on the thread that constructed it, because Monitor.Exit throws otherwise.
        /// </summary>
        public void Dispose() => Monitor.Exit(_lockObject);
    }
}
