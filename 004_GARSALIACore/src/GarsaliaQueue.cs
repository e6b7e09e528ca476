using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GARSALIA.Core
{
    public class GarsaliaQueue
    {
        public string Name { get; }
        public ManualResetEventSlim Waiter { get; set; }
        public ManualResetEventSlim PauseWaiter { get; set; } //optional..
        public readonly object PauseLock = new object();
        public readonly object QueueLock = new object();

        protected List<object> _queue = new List<object>();
        private readonly object _shieldLock = new object();
        private bool _shieldActive = false;

        public GarsaliaQueue(string name)
        {
            this.Name = name;
        }

        public void Enqueue(object task)
        {
            if (task == null)
                return;

            if (ShieldActive)
            {
                ProcessQueueMarker(task);
            }
            else
            {
                lock (QueueLock)
                {
                    _queue.Add(task);
                    Waiter?.Set();
                }
            }
        }

        public void Enqueue(IEnumerable<object> tasks)
        {
            if (tasks == null)
                return;

            if (ShieldActive)
            {
                ProcessQueueMarkers(tasks);
            }
            else
            {
                lock (QueueLock)
                {
                    _queue.AddRange(tasks);
                    Waiter?.Set();
                }
            }
        }

        public virtual List<object> DequeueAll()
        {
            lock (QueueLock)
            {
                List<object> q = _queue;
                _queue = new List<object>();
                Waiter?.Reset();
                return q;
            }
        }

        public int GetCountOfQueueData()
        {
            lock (QueueLock)
            {
                return _queue.Count;
            }
        }

        public bool CheckQueueForType<T>()
            //note: this could take a very long time (depending on queue size and depending on locking model)
            //if the queue is very long this call should NOT be used to find a type
        {
            lock (QueueLock)
            {
                for (int i = 0; i < _queue.Count; i++)
                {
                    if (_queue[i] is T)
                        return true;
                }
            }
            return false;
        }

        public int WaitCount { get; private set; }

        public bool MarkQueueAndWaitForMarkerToBeProcessed(bool overridePause = false)
        {
            if (Paused && !overridePause)
                return false;

            //note: if the queue is open when this method is called the waitHandle may be reset by another call of this method.
            //That is the other call may end early because the queue may have been closed!

            using var waitPkt = new QueueMarker();

            lock (PauseLock)
            {
                WaitCount++;
            }
            Enqueue(waitPkt);
            ResumeQueue(false);
            waitPkt.WaitOnMarkerToBeProcessed();
            lock (PauseLock)
            {
                WaitCount--;
            }
            return true;
        }

        //just sets the event in the packet
        public static void ProcessQueueMarkers(IEnumerable<object> packets)
        {
            var markers = packets.OfType<QueueMarker>().Where(m => !m.Processed);
            foreach (var marker in markers)
            {
                marker.ProcessMarkerPacket();
            }
        }

        public static void ProcessQueueMarker(object packet) => ProcessQueueMarkers(packet.Yield());

        public void ActivateShield()
        {
            lock (_shieldLock)
            {
                if (!_shieldActive)
                {
                    _shieldActive = true;
                    ProcessQueueMarkers(DequeueAll());
                }
            }
        }
        public void DeactivateShield()
        {
            lock (_shieldLock)
            {
                _shieldActive = false;
            }
        }
        //this call can be changed to just read the status of the manaul reset event.
        //but might as well keep this so the external users don't have to know anything about it..
        public bool Paused => !PauseWaiter?.IsSet ?? false;
        public void PauseQueue()
        {
            if (Paused)
                return;
            lock (PauseLock)
            {
                PauseWaiter?.Reset();
            }
        }
        public void ResumeQueue(bool emptyFirst)
        {
            if (!Paused)
                return;
            if (emptyFirst)
                ProcessQueueMarkers(DequeueAll());

            PauseWaiter?.Set();
        }

        public bool ShieldActive
        {
            get
            {
                lock (_shieldLock)
                {
                    return _shieldActive;
                }
            }
        }
    }
}
