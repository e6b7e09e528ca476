/*
 * Single-consumer batching queue: producers add items under _queueLock, and one dedicated
 * background thread waits on that monitor, swaps the filled list for the empty one, and passes the
 * batch to the handler outside the lock. WaitForQueueToCatchUp and Pause use _waiters with a null
 * marker so that a caller is released only after a pass that began after it registered. A culture
 * change is recorded under the lock and applied on the worker thread at its next wake, because
 * thread culture is per-thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
    public class NQueue<T> : IDisposable where T : class
    {
        protected readonly object _queueLock;
        protected bool _die;
        protected List<T> _queue;
        protected List<T> _packetList;
        protected readonly Queue<ManualResetEventSlim> _waiters;
        private PacketHandler _delegateHandler;
        private Thread _executionThread;
        protected bool _paused;
        private readonly IDisposable _cultureChangedToken;
        private static readonly ILogIt _logger = LogItFactory.Instance.GetLogger(nameof(NQueue<T>));
        private CultureInfo _cultureToSwitchTo;

        public NQueue(PacketHandler handler, string threadName, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            _queueLock = new object();
            _die = false;
            _packetList = new List<T>();
            _queue = new List<T>();
            _waiters = new Queue<ManualResetEventSlim>();

            _delegateHandler = handler;
            // A null handler starts the queue paused, so no batch reaches an unset delegate until
            // Resume.
            if (handler == null)
                _paused = true;

            _executionThread = new Thread(ProcessQueue)
            {
                Name = threadName,
                Priority = threadPriority,
                IsBackground = true,
            };
            _cultureChangedToken = Globals.CultureChangedEvent.Register(CultureEvents.CultureChanged, OnCultureChanged);
            _executionThread.Start();
        }

        public void Dispose()
        {
            // Clearing _paused and pulsing wakes the worker so it can process whatever is queued
            // in one last pass and then leave its loop; Join waits for that, so Dispose must not
            // be called from the handler.
            if (_executionThread != null)
            {
                _cultureChangedToken.Dispose();
                lock (_queueLock)
                {
                    _die = true;
                    _paused = false;
                    Monitor.Pulse(_queueLock);
                }
                _executionThread.Join();
                _executionThread = null;
            }
        }

        public void SetHandler(PacketHandler handler)
        {
            // Draining and pausing first means the worker is idle when the delegate changes;
            // Resume is needed to restart delivery.
            if (_delegateHandler != null)
                Pause();
            _delegateHandler = handler;
        }

        public bool HasQueuedItems()
        {
            lock (_queueLock) { return _queue.Any(); }
        }

        public void Enqueue(IEnumerable<T> packets)
        {
            if (packets == null)
                return;
            lock (_queueLock)
            {
                _queue.AddRange(packets.Where(pkt => pkt != null));
                // While paused, no pulse is sent; the items wait for Resume's pulse.
                if (!_paused)
                    Monitor.Pulse(_queueLock);
            }
        }

        public void Enqueue(T packet)
        {
            if (packet == null)
                return;
            lock (_queueLock)
            {
                _queue.Add(packet);
                if (!_paused)
                    Monitor.Pulse(_queueLock);
            }
        }

        public void WaitForQueueToCatchUp()
        {
            var waitEvent = new ManualResetEventSlim(false);
            lock (_queueLock)
            {
                _waiters.Enqueue(waitEvent);
                // The pulse wakes the worker even when the queue is empty or paused, because its
                // wait condition also checks _waiters. Calling this from inside the handler would
                // block the only thread that sets the event.
                Monitor.Pulse(_queueLock);
            }
            waitEvent.Wait();
            waitEvent.Dispose();
        }

        public void KillProcessingThread()
        {
            _die = true;
        }

        public void Pause()
        {
            WaitForQueueToCatchUp();
            lock (_queueLock)
            {
                _paused = true;
            }
        }

        public void Resume()
        {
            lock (_queueLock)
            {
                _paused = false;
                Monitor.Pulse(_queueLock);
            }
        }
        
        /// <summary>
        /// Matches the exact runtime type, so subclasses stay, and compacts in place, keeping the
        /// order of the kept items. Items already swapped into the current batch are not affected.
        /// </summary>
        public void RemovePacketsOfType(Type typeToRemove)
        {
            lock (_queueLock)
            {
                var j = 0;
                for (var i = 0; i < _queue.Count; i++)
                {
                    var p = _queue[i];
                    if (p.GetType() != typeToRemove)
                        _queue[j++] = p;
                }
                _queue.RemoveRange(j, _queue.Count - j);
            }
        }

        public bool IsExecutingOnThread(int threadId)
        {
            return _executionThread.ManagedThreadId == threadId;
        }

        /// <summary>
        /// Caller must hold _queueLock, since Monitor.Wait needs it. The loop rechecks its
        /// condition after every wake, so a pulse while paused with no waiters puts the thread back
        /// to sleep.
        /// </summary>
        protected void WaitUntilItsTimeToProcessQueue()
        {
            while ((!_queue.Any() || _paused) && !_waiters.Any() && !_die)
                Monitor.Wait(_queueLock);
            if (_cultureToSwitchTo != null)
            {
                Thread.CurrentThread.CurrentCulture = _cultureToSwitchTo;
                Thread.CurrentThread.CurrentUICulture = _cultureToSwitchTo;

                _cultureToSwitchTo = null;
            }
        }

        protected virtual void Dequeue()
        {
            lock (_queueLock) 
            {
                WaitUntilItsTimeToProcessQueue();
                // _packetList is always empty here, so the swap hands the batch to the worker and
                // gives producers an empty list without copying. Nothing is swapped while paused.
                if (!_paused)
                {
                    (_queue, _packetList) = (_packetList, _queue);
                }
                // Marks the end of the waiters registered before this pass; ones added later stay
                // queued for the next pass.
                _waiters.Enqueue(null);
            } 
        }

        protected void OnCultureChanged(object newCulture)
        {
            lock (_queueLock)
            {
                _cultureToSwitchTo = (CultureInfo)newCulture;
            }            
        }

        private void ProcessQueue()
        {
            do
            {
                Dequeue();
                if (_packetList.Any())
                {
                    try
                    {
                        // Runs outside the lock so producers can keep enqueuing. The list is
                        // cleared and reused afterwards, so the handler must not keep a reference
                        // to it.
                        _delegateHandler(_packetList);
                    }
                    catch (OutOfMemoryException e)
                    {
                        Environment.FailFast("Out of Memory: " + e.Message + " from queue " + _executionThread.Name);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Caught exception {ex.GetType().Name} on NQueue thread {_executionThread.Name}. Execution will continue.");
                        if (Debugger.IsAttached)
                            Debugger.Break();
                    }
                    _packetList.Clear();
                }
                lock (_queueLock)
                {
                    // Example: with waiters [A, null, B], A is set, the null marker is removed and
                    // the loop stops, so B waits for the following pass.
                    while (_waiters.Any())
                    {
                        var waiter = _waiters.Dequeue();
                        if (waiter == null)
                            break;
                        waiter.Set();
                    }
                }
            } while (!_die);
        }

        public delegate void PacketHandler(List<T> packets);
    }
}
