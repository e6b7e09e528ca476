using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GARSALIA.Core
{
    /// <summary>
    /// Before each batch, keeps only the newest item of each latest-only type and, if distinct,
    /// only one of equal items.
    /// </summary>
    public sealed class NQueueAdvanced<T> : NQueue<T> where T : class 
    {
        private readonly HashSet<Type> _latestOnlyTypes;
        private readonly HashSet<Type> _foundTypes;
        private readonly HashSet<T> _instances;

        //Use a HashSet of types is OK if the number of times the packet is sent is relatively low AND the time between is relatively high
        public NQueueAdvanced(PacketHandler handler, string threadName, HashSet<Type> latestOnlyTypes, bool distinct,
            ThreadPriority threadPriority = ThreadPriority.Normal)
            : base(handler, threadName, threadPriority)
        {
            _latestOnlyTypes = latestOnlyTypes;
            if (latestOnlyTypes != null)
            { 
                _foundTypes = new HashSet<Type>();
            }
            if (distinct)
            {
                _instances = new HashSet<T>();
            }
        }

        protected override void Dequeue()
        {
            lock (_queueLock)
            {
                WaitUntilItsTimeToProcessQueue();

                if (_queue.Count > 1) // No need for smarts here if there's nothing to iterate over.
                {
                    // Scans from newest to oldest, so the first item kept for a type is its
                    // latest.
                    for (var i = _queue.Count - 1; i >= 0; i--)
                    {
                        var p = _queue[i];
                        if (_latestOnlyTypes != null)
                        {
                            var pType = p.GetType();
                            if (_latestOnlyTypes.Contains(pType) && !_foundTypes.Add(pType))
                                continue;
                        }

                        // Equality for the distinct check comes from T's own Equals and
                        // GetHashCode.
                        if (_instances == null || _instances.Add(p))
                        {
                            _packetList.Add(p);
                        }
                    }

                    // copy the kept packets back into _queue in their original order
                    var j = 0;
                    // _packetList holds kept items newest first, so reading it backwards restores
                    // the original order. Example: A1 B A2, with A latest-only, gives kept A2 B
                    // and then queue B A2.
                    for (var i = _packetList.Count - 1; i >= 0; i--)
                    {
                        _queue[j++] = _packetList[i];
                    }

                    _queue.RemoveRange(j, _queue.Count - j);

                    // The sets are per batch and must be empty before the next scan.
                    _foundTypes?.Clear();
                    _instances?.Clear();
                    _packetList.Clear();
                }

                // As in the base class, nothing is swapped while paused, so a paused queue keeps
                // its items until Resume.
                if (!_paused)
                    (_queue, _packetList) = (_packetList, _queue);

                _waiters.Enqueue(null);
            } 
        }
    }
}
