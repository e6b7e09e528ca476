using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// False for null as well as for an empty sequence (or string).
        /// </summary>
        public static bool HasElements<T>(this IEnumerable<T> source) => source != null && source.Any();

        /// <summary>
        /// The one item as a sequence.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static bool HasIndex<T>(this IList<T> list, int index) => index >= 0 && index < list.Count;

        /// <summary>
        /// Removes the first occurrence of the item; returns the index it had, or -1.
        /// </summary>
        public static int RemoveAndGetIndex<T>(this IList<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index >= 0)
                list.RemoveAt(index);
            return index;
        }

        /// <summary>
        /// Index of the last occurrence of the item, or -1.
        /// </summary>
        public static int ReverseIndexOf<T>(this List<T> list, T item) => list.LastIndexOf(item);

        /// <summary>
        /// Swaps the item with the one at desiredIndex; false when the item is not in the list or
        /// the index is outside it.
        /// </summary>
        public static bool SwapItemToIndex<T>(this IList<T> list, T item, int desiredIndex)
        {
            var index = list.IndexOf(item);
            if (index < 0 || !list.HasIndex(desiredIndex))
                return false;
            list[index] = list[desiredIndex];
            list[desiredIndex] = item;
            return true;
        }

        /// <summary>
        /// Adds under the list's lock; the source is read before the lock is taken, without a lock
        /// of its own.
        /// </summary>
        public static void AddRangeHalfThreadSafe<T>(this IThreadSafeList<T> list, IEnumerable<T> source)
        {
            var items = source.ToList();
            lock (list.GetLockObject())
            {
                list.GetInternalUnSafeList().AddRange(items);
            }
        }

        public static void InsertRangeHalfThreadSafe<T>(this IThreadSafeList<T> list, int destIndex, IEnumerable<T> source)
        {
            var items = source.ToList();
            lock (list.GetLockObject())
            {
                list.GetInternalUnSafeList().InsertRange(destIndex, items);
            }
        }
    }
}
