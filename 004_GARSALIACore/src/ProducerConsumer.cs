using System.Collections.Generic;
using System.Threading;

namespace GARSALIA.Core
{
	/// <summary>
	/// Implementation of the producer/consumer pattern.
	/// </summary>
	/// <typeparam name="T">The type of the items to process.</typeparam>
	public class ProducerConsumer<T> where T : class
	{
		private readonly Queue<T> _queue;
		private readonly object _lock; // for synchronising access to the queue

		public ProducerConsumer()
		{
			_queue = new Queue<T>();
			_lock = new object();
		}

		// Indicate the end of sending data to PC to stop the thread processing it.
		public void Finish() => Enqueue(null);

		public void Enqueue(T data)
		{
			lock (_lock)
			{	// get the lock on that queue
				_queue.Enqueue(data); // insert the data at the end of the queue
				Monitor.Pulse(_lock); // notify thread, which might be asleep
			}
		}

		public T[] Dequeue()
		{
			T[] data;

			lock (_lock)
			{	// lock the queue
				if (_queue.Count == 0)
					Monitor.Wait(_lock); // no data, then wait :-)
				data = _queue.ToArray();
				_queue.Clear();
			}
			return data;
		}

		public void RemovePacketsOfType(System.Type packetTypeToRemove)
		{
			lock (_lock)
			{
				T[] contents = _queue.ToArray();
				_queue.Clear();
				foreach (var item in contents)
				{
					if (item != null && item.GetType() == packetTypeToRemove)
						continue;
					_queue.Enqueue(item);
				}
			}
		}
	}
}
