/*
 * Wraps a List<T> behind a lock on the wrapper instance and exposes list operations plus atomic
 * combinations such as add-if-absent, remove-and-copy and take-from-ends. Bulk reads, enumeration
 * included, work on copies made under the lock. GetLockObject and GetInternalUnSafeList let
 * outside code hold the lock and touch the live list, which is how the transfer and FullySafe
 * methods read another IThreadSafeList. ReplaceWith and ExtractElements swap the internal list
 * reference, so a list fetched earlier through GetInternalUnSafeList stops reflecting this
 * instance afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Numerics;

namespace GARSALIA.Core
{
    [DebuggerDisplay("Count = {Count}")]
    [Serializable()]
    public class GarsaliaThreadSafeList<T> : IThreadSafeList<T>
    {
        /// <summary>
        /// Subclasses that reach this list directly must take lock(this) the same way the members
        /// here do.
        /// </summary>
        protected List<T> internalList;

        public GarsaliaThreadSafeList()
        {
            internalList = new List<T>();
        }

        public GarsaliaThreadSafeList(int capacity)
        {
            internalList = new List<T>(capacity);
        }

        [DebuggerStepThrough]
        public GarsaliaThreadSafeList(IEnumerable<T> source)
        {
            // Copies source, so later changes to it are not seen here.
            internalList = source.ToList(); ;
        }

        public List<T> GetCopy()
        {
            lock (this)
            {
                return internalList.ToList();
            }
        }

        public List<T> ToList ()
        {
            return GetCopy ();
        }

        public IEnumerator<T> GetEnumerator ()
        {
            // Enumerates a copy taken under the lock. The caller may iterate while other threads
            // write, but sees none of their later changes.
            return GetCopy().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator ()
        {
            return GetEnumerator ();
        }


        public void Add(T item)
        {
            lock (this)
            {
                internalList.Add(item);
            }
        }

        public bool AddIfNew(T item)
        {
            lock (this)
            {
                // The check and the add share one lock, so two threads adding the same item cannot
                // both succeed.
                if (internalList.Contains(item))
                    return false;

                internalList.Add(item);
                return true;
            }
        }

        public int AddAndGetIndex(T item)
        {
            lock (this)
            {
                // Count takes the same lock again, which does not block because Monitor locks are
                // reentrant. The count read before Add is the new item's index.
                var index = Count;
                internalList.Add(item);
                return index;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                internalList.Clear();
            }
        }

        public void ReplaceWith(IEnumerable<T> items)
        {
            lock (this)
            {
                // Installs a copy of items as a new list.
                internalList = items.ToList();
            }
        }

        public bool Contains(T item)
        {
            lock (this)
            {
                return internalList.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (this)
            {
                internalList.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item)
        {
            lock (this)
            {
                return internalList.Remove(item);
            }
        }

        public List<T> RemoveAndGetCopy(T item)
        {
            lock (this)
            {
                internalList.Remove(item);
                // The copy reflects the state right after the removal, before any other thread can
                // change it.
                return internalList.ToList();
            }
        }

        public int Remove (IEnumerable<T> items)
        {
            lock (this)
            {
                // Count runs the lambda once per item, and each call removes the first equal
                // element. Example: list [a, a, b] with items [a, a, c] returns 2 and leaves [b].
                return items.Count (item => internalList.Remove (item));
            }
        }

        public int ReplaceAll (T existingItem, T newItem)
        {
            lock (this)
            {
                int count = 0;
                for (int i = 0; i < internalList.Count; i++)
                {
                    // Checking for null first lets a null existingItem match null slots without
                    // calling Equals on null.
                    if ((internalList [i] == null && existingItem == null) || 
                        (internalList [i] != null && internalList [i].Equals (existingItem)))
                    {
                        internalList [i] = newItem;
                        count++;
                    }
                }

                return count;
            }
        }



        public int RemoveAndGetIndex (T item)
        {
            lock (this)
            {
                return internalList.RemoveAndGetIndex (item);
            }
        }

        public int Count
        {
            get
            {
                lock (this)
                {
                    return internalList.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                lock(this)
                {
                    return ((IList<T>)internalList).IsReadOnly;
                }
            }
        }

        public int IndexOf(T item)
        {
            lock (this)
            {
                return internalList.IndexOf(item);
            }
        }

        public int ReverseIndexOf (T item)
        {
            lock (this)
            {
                return internalList.ReverseIndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (this)
            {
                // An index past the end appends instead of throwing. For example, Insert(10, x) on
                // three items puts x at index 3.
                if (index == 0 || index <= internalList.Count)
                    internalList.Insert (index, item);
				else
					internalList.Insert (internalList.Count, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (this)
            {
                internalList.RemoveAt(index);
            }
        }

        public T this[int index]
        {
            get
            {
                lock (this)
                {
                    return internalList[index];
                }
            }
            set
            {
                lock (this)
                {
                    internalList[index] = value;
                }
            }
        }

        public bool TryGet (int index, out T item)
        {
            lock (this)
            {
                // A failed check sets item to default and returns false, instead of the indexer
                // throwing.
                if (!internalList.HasIndex (index))
                {
                    item = default(T);
                    return false;
                }

                item = internalList[index];
                return true;
            }
        }



        public void AddRange(IEnumerable<T> source)
        {
			this.AddRangeHalfThreadSafe (source);
		}

		public void InsertRange (int destIndex, IEnumerable<T> source)
		{
			this.InsertRangeHalfThreadSafe (destIndex, source);
		}

        public void RemoveAll (T item)
        {
            lock (this)
            {
                // Remove drops one occurrence per call, so the loop repeats until none remain.
                while (internalList.Remove(item))
				{
				}
            }
        }

        // The lists' locks are taken one after the other, never one inside the other, so two
        // threads working on the same two lists in opposite directions cannot deadlock.
        public void TransferElements(IThreadSafeList<T> source)
        {
            List<T> sourceElements;
            // The copy and the clear share one hold of the source lock, so each element is moved
            // exactly once.
            lock (source.GetLockObject ())
            {
                sourceElements = source.GetInternalUnSafeList ().ToList ();
                source.GetInternalUnSafeList ().Clear ();
            }
            lock (this)
            {
                internalList.AddRange (sourceElements);
            }
        }

        public List<T> ExtractElements()
        {
            lock (this)
            {
                // Hands the live list to the caller and starts over empty. No copy is made, and
                // the caller owns the returned list.
                var copy = internalList;
                internalList = new List<T>();
                return copy;
            }
        }

        public T FirstOrDefault ()
        {
            lock (this)
            {
                return internalList.Count < 1 ? default (T) : internalList [0];
            }
        }

        public T FirstAndOnly ()
        {
            lock (this)
            {
                // Gives default unless there is exactly one element, so zero elements and two
                // elements both give default.
                return internalList.Count == 1 ? internalList [0] : default (T);
            }
        }

        public bool Any ()
        {
            lock (this)
            {
                return internalList.Count > 0;
            }
        }

        public bool Any (Func<T, bool> checker)
        {
            lock (this)
            {
                return internalList.Any (checker);
            }
        }

        public T First()
        {
            lock (this)
            {
                // First and Last throw InvalidOperationException on an empty list.
                return internalList.First();
            }
        }

        public T Last()
        {
            lock (this)
            {
                return internalList.Last();
            }
        }

		public bool SwapItemToIndex (T item, int desiredIndex)
		{
			lock (this)
			{
				return internalList.SwapItemToIndex (item, desiredIndex);
			}
		}

		public void Sort()
		{
			lock (this)
			{
				internalList.Sort();
			}
		}

        public object GetLockObject ()
        {
            return this;
        }

        /// <summary>
        /// Returns the live list without locking. Callers must hold lock(GetLockObject()) while
        /// they use it.
        /// </summary>
        public List<T> GetInternalUnSafeList ()
        {
            return internalList;
        }

        // As in TransferElements, the source is copied under its own lock before this one is taken.
        public void AddRangeFullySafe (IThreadSafeList<T> source)
        {
            List<T> sourceElements;
            lock (source.GetLockObject ())
            {
                sourceElements = source.GetInternalUnSafeList ().ToList ();
            }
            lock (this)
            {
                internalList.AddRange (sourceElements);
            }
        }

		public void InsertRangeFullySafe (int destIndex, IThreadSafeList<T> source)
		{
			List<T> sourceElements;
			lock (source.GetLockObject ())
			{
				sourceElements = source.GetInternalUnSafeList ().ToList ();
			}
			lock (this)
			{
				// The source was copied under its own lock first. Unlike Insert, InsertRange
				// throws for a destIndex outside 0..Count.
				internalList.InsertRange (destIndex, sourceElements);
			}
		}

		public List<T> Take (int numToTake = 1, bool fromStart = true)
		{
			lock (this)
			{
				// With too few elements it returns null and removes nothing, so the take is all or
				// nothing.
				if (internalList.Count < numToTake)
					return null;

				var list = new List<T> ();

				for (int i = 0; i < numToTake; i++)
				{
					// Taking from the end lists elements last first. Example: [1, 2, 3] with
					// Take(2, false) returns [3, 2] and leaves [1].
					var indexToTake = fromStart ? 0 : internalList.Count - 1;
					list.Add(internalList[indexToTake]);
					internalList.RemoveAt (indexToTake);
				}

				return list;
			}
		}
    }
}
