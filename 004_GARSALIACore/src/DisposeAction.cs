using System;
using System.Threading;

namespace GARSALIA.Core
{
    /// <summary>
    /// Runs the given action when disposed, once only.
    /// </summary>
    public class DisposeAction : IDisposable
    {
        private Action _action;

        public DisposeAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _action, null)?.Invoke();
        }
    }
}
