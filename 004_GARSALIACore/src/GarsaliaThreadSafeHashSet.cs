/*
 * Wraps a HashSet so that every member takes a lock on this instance, which makes each single
 * operation atomic relative to the others. Enumeration and ToHashSet hand out copies made under
 * the lock, so callers iterate without holding it and never see later changes. Replace swaps in a
 * whole new set under the same lock. A sequence of calls, such as Contains followed by Add, is not
 * atomic as a whole. Callers can lock this instance themselves to group calls, since the monitor
 * is reentrant for the same thread.
 */
using System.Collections;
using System.Collections.Generic;

namespace GARSALIA.Core;

/// <summary>
/// A thread safe wrapper around HashSet.
/// </summary>
/// <typeparam name="T">The type of item this collection will hold.</typeparam>
public class GarsaliaThreadSafeHashSet<T> : IReadOnlyCollection<T>, ISet<T>
{
    /// <summary>
    /// internal HashSet that will hold all items of this collection.
    /// </summary>
    HashSet<T> internalHashSet = [];

    //================================================================================
    // Constructors
    //================================================================================

    /// <summary>
    /// Inializes an instance.
    /// </summary>
    public GarsaliaThreadSafeHashSet() {}

    /// <summary>
    /// Initializes a new instance of a Thread Safe HashSet with the items in the given 
    /// enumerable. 
    /// </summary>
    /// <param name="source"><see cref="IEnumerable"/> with items to add to the initial HashSet.
    /// </param>
    public GarsaliaThreadSafeHashSet(IEnumerable<T> source)
    {
        // Copies the source, collapsing duplicates, so later changes to the source are not
        // reflected. For example, [1, 1, 2] gives Count 2.
        internalHashSet = new HashSet<T>(source);
    }

    //================================================================================
    // Methods
    //================================================================================

    /// <summary>
    /// Replaces all existing elements in this collection with a the contents of the 
    /// provided HashSet.
    /// </summary>
    /// <param name="source">New HashSet to replace existing elements with.</param>
    public void Replace(IEnumerable<T> source)
    {
        lock(this)
        {
            // The source is enumerated while the lock is held. If the source is this same wrapper,
            // its GetEnumerator takes the lock again on the same thread, which succeeds because
            // Monitor is reentrant.
            internalHashSet = new HashSet<T>(source);
        }
    }

    /// <summary>
    /// Gets the number of elements currently in the set.
    /// </summary>
    public int Count
    {
        get
        {
            // The count is consistent at the moment it is read but may be stale by the time the
            // caller uses it.
            lock(this)
            {
                return internalHashSet.Count;
            }
        }
    }

    /// <summary>
    /// Returns this set as a HashSet.
    /// </summary>
    /// <returns>A HashSet that contains the items added to this collection.</returns>
    public HashSet<T> ToHashSet()
    {
        lock (this)
        {
            // The collection expression builds a new HashSet, so the caller owns a copy that later
            // calls on this wrapper don't change.
            return [.. internalHashSet];
        }
    }

    #region IReadOnlyCollection

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public IEnumerator<T> GetEnumerator()
    {
        lock (this)
        {
            // Enumerates a copy, not the live set. Adds or removes during a foreach therefore
            // neither throw nor appear. Each enumeration costs a full copy of the set.
            return new HashSet<T>(internalHashSet).GetEnumerator();
        }
    }
    int IReadOnlyCollection<T>.Count
    {
        get
        {
            lock (this)
            {
                return internalHashSet.Count;
            }
        }
    }

    #endregion

    #region ICollection

    /// <summary>
    /// The bool from HashSet.Add is discarded here. Calls made through ISet&lt;T&gt; get it from
    /// the explicit Add below.
    /// </summary>
    public void Add(T item)
    {
        lock (this)
        {
            internalHashSet.Add(item);
        }
    }

    public void Clear()
    {
        lock (this)
        {
            internalHashSet.Clear();
        }
    }

    public bool Contains(T item)
    {
        lock (this)
        {
            return internalHashSet.Contains(item);
        }
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (this)
        {
            // The lock keeps the element count fixed while copying. HashSet.CopyTo still throws if
            // the array is too short from arrayIndex.
            internalHashSet.CopyTo(array, arrayIndex);
        }
    }

    int ICollection<T>.Count
    {
        get
        {
            lock (this)
            {
                return internalHashSet.Count;
            }
        }
    }

    public bool IsReadOnly => false;

    public bool Remove(T item)
    {
        lock (this)
        {
            return internalHashSet.Remove(item);
        }
    }

    #endregion

    #region ISet

    bool ISet<T>.Add(T item)
    {
        lock (this)
        {
            return internalHashSet.Add(item);
        }
    }

    public void UnionWith(IEnumerable<T> other)
    {
        lock (this)
        {
            // The other sequence is enumerated under the lock, so a slow enumerable blocks every
            // other caller meanwhile. For example, {1, 2} union [2, 3] gives {1, 2, 3}.
            internalHashSet.UnionWith(other);
        }
    }

    public void IntersectWith(IEnumerable<T> other)
    {
        lock (this)
        {
            // For example, {1, 2, 3} intersected with [2, 4] leaves {2}.
            internalHashSet.IntersectWith(other);
        }
    }

    public void ExceptWith(IEnumerable<T> other)
    {
        lock (this)
        {
            internalHashSet.ExceptWith(other);
        }
    }

    public void SymmetricExceptWith(IEnumerable<T> other)
    {
        lock (this)
        {
            // Keeps the items found in exactly one of the two. For example, {1, 2} with [2, 3]
            // gives {1, 3}.
            internalHashSet.SymmetricExceptWith(other);
        }
    }

    public bool IsSubsetOf(IEnumerable<T> other)
    {
        lock (this)
        {
            // Like the other queries below, the answer reflects the set only at the moment the
            // lock was held.
            return internalHashSet.IsSubsetOf(other);
        }
    }

    public bool IsSupersetOf(IEnumerable<T> other)
    {
        lock (this)
        {
            return internalHashSet.IsSupersetOf(other);
        }
    }

    public bool IsProperSupersetOf(IEnumerable<T> other)
    {
        lock (this)
        {
            return internalHashSet.IsProperSupersetOf(other);
        }
    }

    public bool IsProperSubsetOf(IEnumerable<T> other)
    {
        lock (this)
        {
            return internalHashSet.IsProperSubsetOf(other);
        }
    }

    public bool Overlaps(IEnumerable<T> other)
    {
        lock (this)
        {
            return internalHashSet.Overlaps(other);
        }
    }

    public bool SetEquals(IEnumerable<T> other)
    {
        lock (this)
        {
            return internalHashSet.SetEquals(other);
        }
    }

    #endregion
}
