/*
 * Runs a callback on a background task each time MarkChanged signals, and folds signals that
 * arrive during a run into one more run. An optional sleep after each run throttles how often it
 * repeats. Dispose stops the loop, wakes it and waits for it to finish before freeing the event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GARSALIA.Logging;
namespace GARSALIA.Core;
public class ChangeListener : IDisposable {
    private readonly ManualResetEventSlim _waiter;
    private readonly Task _task;
    private bool _exit = false;
    public ChangeListener(Action callback, uint optionalDelayInMilliseconds = 0) {
        _waiter = new ManualResetEventSlim(false);
        _task = Task.Run(() => {
            while (true) {
                _waiter.Wait();
                _waiter.Reset();
                if (_exit) return;
                callback();

                if (optionalDelayInMilliseconds > 0 && !_exit)
                    Thread.Sleep((int)optionalDelayInMilliseconds);
            }
        });
    }

    public void MarkChanged() => _waiter.Set();
    public void Dispose() {
        _exit = true;
        _waiter.Set();
        _task.Wait();
        _waiter.Dispose();
    }
}
