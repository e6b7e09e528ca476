/*
 * List helpers for the point clouds and the geometry simulations, which fill lists in parallel by
 * index and move whole blocks of points around.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GARSALIA.Core.ExtensionMethods
{
    public static class ListExtensions
    {
        /// <summary>
        /// A list already holding size default values, so that parallel loops can assign
        /// list[i] directly. Called as ListExtensions.CreateListWithSize&lt;T&gt;(n) or
        /// n.CreateListWithSize&lt;T&gt;().
        /// </summary>
        public static List<T> CreateListWithSize<T>(this int size)
        {
            var list = new List<T>(size);
            CollectionsMarshal.SetCount(list, size);
            return list;
        }

        /// <summary>
        /// The items as an array.
        /// </summary>
        public static T[] GetInternalArray<T>(this List<T> list) => list.ToArray();

        /// <summary>
        /// Removes the item at index without shifting the rest: the item at lastIndex (the last
        /// one) moves into its place and the last slot is removed. The order of the list changes.
        /// </summary>
        public static void FastRemove<T>(this List<T> list, int index, int lastIndex)
        {
            list[index] = list[lastIndex];
            list.RemoveAt(lastIndex);
        }

        public static void FastRemove<T>(this List<T> list, int index) => list.FastRemove(index, list.Count - 1);
    }
}
