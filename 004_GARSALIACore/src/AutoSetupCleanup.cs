/*
 * Runs setup on construction and cleanup once on disposal, so paired actions can be scoped with
 * using.
 */
using System;

namespace GARSALIA.Core
{
    public class AutoSetupCleanup : IDisposable
    {
        private bool _isDisposed;
        private Action _setupAction;
        private Action _cleanupAction;

        public AutoSetupCleanup(Action setupAction, Action cleanupAction)
        {
            _isDisposed = false;
            _setupAction = setupAction;
            _cleanupAction = cleanupAction;
            _setupAction.Invoke();
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _cleanupAction.Invoke();
            // Set only after cleanup returns, so a cleanup that throws runs again on a later
            // Dispose.
            _isDisposed = true;
        }
    }
}
