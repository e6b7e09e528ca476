/*
 * Pairs a one-shot marker with a consumer that runs an endless loop over a shared queue, started
 * on a long-running task. The consumer installs its own wait handles on the queue and blocks on
 * them. It then takes everything queued at once and hands each non-empty batch to the processor,
 * first applying any culture change recorded since the last batch. Disposing the consumer cancels
 * the loop, which records the exception, detaches its handles from the queue under the queue's
 * locks and disposes them. A marker is set by the consumer side and waited on by the producer.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
    public class QueueMarker : IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// Starts unset, so waits block until ProcessMarkerPacket is called; once set it stays set,
        /// so later waits return at once.
        /// </summary>
        private readonly ManualResetEventSlim _setWhenProcessed = new ManualResetEventSlim(false);

        public bool Processed => _setWhenProcessed.IsSet;

        /// <summary>
        /// Called from the Queue consumer, to signal that it has been processed
        /// and the producer thread can continue.
        /// </summary>
        public void ProcessMarkerPacket()
        {
            _setWhenProcessed.Set();
        }

        /// <summary>
        /// Called from the Producer thread, to see if the Queue consumer
        /// has been processed
        /// </summary>
        public virtual void WaitOnMarkerToBeProcessed()
        {
            // There is no timeout or cancellation here: this returns only after
            // ProcessMarkerPacket has been called.
            _setWhenProcessed.Wait();
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;

            // When called with false, only the flag is set; the event is disposed only on the
            // Dispose() path.
            if (!disposing) return;

            _setWhenProcessed.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class GarsaliaQueueConsumer : IDisposable
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("GarsaliaQueueConsumer");
        /// <summary>
        /// Written by the worker when the loop starts, so IsQueueConsumerThreadTheCurrentThread can
        /// tell whether a caller is running on the consumer's own thread.
        /// </summary>
        private int _taskThreadId;
        private readonly GarsaliaQueue _queue;
        private readonly IGarsaliaQueueProcessor _processor;
        private readonly IDisposable _cultureChangedToken;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool _disposed;
        private System.Globalization.CultureInfo _newCulture = null;
        public GarsaliaQueueConsumer(GarsaliaQueue queue, IGarsaliaQueueProcessor processor, System.Threading.ThreadPriority priority)
        {
            _queue = queue;
            _processor = processor;
            StartThread(priority);
            _cultureChangedToken = Globals.CultureChangedEvent.Register(
                CultureEvents.CultureChanged, newCultureAsObject =>
                {
                    NewCulture = (System.Globalization.CultureInfo)newCultureAsObject;
                });
        }

        /// <summary>
        /// For thread sync purposes, we want to know if we are waiting on the current thread which is
        /// also executing the queue
        /// </summary>
        /// <returns></returns>
        public bool IsQueueConsumerThreadTheCurrentThread() => _taskThreadId == Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// The setter runs on whatever thread raises the culture event, so it uses
        /// Interlocked.Exchange; the worker reads the value at the start of each batch.
        /// </summary>
        private System.Globalization.CultureInfo NewCulture { get => _newCulture; set => Interlocked.Exchange(ref _newCulture, value);}
        /// <summary>
        /// Use a task and run within an infinite loop. Use the queue to process
        /// batches of work instead of processing one at a time.
        /// </summary>
        /// <param name="priority"></param>
        private void StartThread(ThreadPriority priority)
        {
            try
            {
                // The try only covers scheduling the task; failures inside the loop are stored in
                // ThreadException instead of reaching this catch.
                Task.Factory.StartNew(() =>
                {
                    ProcessQueueThread(priority, _cancellationTokenSource.Token);
                }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception e)
            {
                logger.Warn($"EXCEPTION while Starting Thread {_queue?.Name}  {e}");
                throw;
            }

        }

        private void ProcessQueueThread(ThreadPriority priority, CancellationToken cancelToken)
        {
            _taskThreadId = Thread.CurrentThread.ManagedThreadId;
            Thread.CurrentThread.Name = _queue.Name;
            Thread.CurrentThread.Priority = priority;
            // On cancellation, the queue's ActivateShield runs on the cancelling thread; the
            // registration is removed in finally.
            var monitorCancelToken = cancelToken.Register(_queue.ActivateShield);
            // Both handles start set, so the first pass goes straight through to DequeueAll.
            var waiter = _queue.Waiter = new ManualResetEventSlim(true);
            var pauseWaiter = _queue.PauseWaiter = new ManualResetEventSlim(true);
            try
            {
                while (true)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // A wait with the token throws OperationCanceledException once cancelled,
                    // which ends the loop through the catch below.
                    waiter.Wait(cancelToken);
                    var shouldPause = false;
                    lock (_queue.PauseLock)
                    {
                        // The worker pauses only when the queue is paused and WaitCount is below
                        // 1. The check runs under PauseLock, but the wait runs outside it so the
                        // lock is not held while blocked.
                        if (_queue.Paused && _queue.WaitCount < 1)
                            shouldPause = true;
                    }

                    if (shouldPause)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        pauseWaiter.Wait(cancelToken);
                    }

                    // Everything queued is taken as one batch; an empty batch skips the processor
                    // and loops back to the waiter.
                    var q = _queue.DequeueAll();
                    if (q.Any())
                    {
                        // The new culture is applied before processing, so the whole batch runs in
                        // it; clearing it afterwards means it is applied only once.
                        if (NewCulture != null)
                        {
                            Thread.CurrentThread.CurrentCulture = NewCulture;
                            Thread.CurrentThread.CurrentUICulture = NewCulture;
                            NewCulture = null;
                        }

                        // waited for here, so the loop stays on this thread (its id, name, priority
                        // and culture) instead of going on on a pool thread after an await
                        _processor.ProcessData(q, cancelToken).GetAwaiter().GetResult();
                    }
                }
            }
            catch (TaskCanceledException tce)
            {
                ThreadException = tce;
            }
            catch (OperationCanceledException oce)
            {
                ThreadException = oce;
            }
            catch (ObjectDisposedException ode)
            {
                ThreadException = ode;
                logger.Warn($"EXCEPTION: ObjectDisposedException: {_queue.Name}.  This QueueConsumer was not properly shutdown!");
                throw;
            }
            catch (Exception e)
            {
                ThreadException = e;
                logger.Warn($"EXCEPTION: ProcessQueueThread for Q: {_queue.Name}  {e}");
                throw;
            }
            finally
            {
                monitorCancelToken.Dispose();

                // The handles are cleared from the queue under its locks before they are disposed
                // below.
                lock (_queue.QueueLock)
                {
                    _queue.Waiter = null;
                }

                lock (_queue.PauseLock)
                {
                    _queue.PauseWaiter = null;
                }

                waiter.Dispose();
                pauseWaiter.Dispose();
            }
        }

        /// <summary>
        /// Stays null while the loop is running; set only once the loop has ended through one of
        /// the catches.
        /// </summary>
        public Exception ThreadException { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(_disposed) return;
            _disposed = true;
            if (!disposing) return;
            // Cancelling first wakes the worker out of its waits; the culture registration is then
            // removed so no more culture updates arrive.
            _cancellationTokenSource.Cancel();
            _cultureChangedToken.Dispose();
            _cancellationTokenSource.Dispose();
        }
    }
}
