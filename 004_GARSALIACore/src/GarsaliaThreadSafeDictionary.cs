/*
 * Wraps a Dictionary behind IDictionary, with every member locking the wrapper instance.
 * GetLockObject exposes that same object so callers can hold the lock across several calls.
 * Members that hand out collections (enumeration, Keys, Values) return copies made under the lock,
 * so a caller can walk them while other threads keep writing. Plain Add and AddRange keep
 * Dictionary's throwing on duplicate keys, while the Safe variants skip keys already present, and
 * SafeAdd, SafeRemove and SafeRemoveRange also skip null keys. A static class adds extension
 * methods that build a new wrapper from any IDictionary, optionally converting keys and values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace GARSALIA.Core
{
	public class GarsaliaThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		public GarsaliaThreadSafeDictionary()
		{
			internalDictionary = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// The given dictionary is used as is, not copied, so changes made through the caller's own
		/// reference bypass the lock.
		/// </summary>
		public GarsaliaThreadSafeDictionary (Dictionary<TKey, TValue> dictionary)
		{
			internalDictionary = dictionary;
		}

		public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			// Dictionary.Add throws on a duplicate key, and any items added before the duplicate
			// stay in the dictionary.
			lock (this)
			{
				foreach (var item in items)
					internalDictionary.Add(item.Key, item.Value);
			}
		}

		public void SafeAddRange(IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			lock (this)
			{
				foreach (var item in items)
				{
					// A key already present keeps its existing value and the incoming one is
					// dropped. Within items, the first occurrence of a key wins.
					if (internalDictionary.ContainsKey(item.Key) == false)
						internalDictionary.Add(item.Key, item.Value);
				}
			}
		}

		public void AddRange (Dictionary<TKey, TValue> otherDictionary)
		{
			lock (this)
			{
				foreach (var item in otherDictionary)
					internalDictionary.Add(item.Key, item.Value);
			}
		}

		public void SafeAddRange (Dictionary<TKey, TValue> otherDictionary)
		{
			lock (this)
			{
				foreach (var item in otherDictionary)
				{
					if (internalDictionary.ContainsKey (item.Key) == false)
						internalDictionary.Add(item.Key, item.Value);
				}
			}
		}

		public void Replace (IDictionary<TKey, TValue> source)
		{
			lock (this)
			{
				// Swaps in a new copy of source instead of refilling the old dictionary, so later
				// changes to source are not seen here.
				internalDictionary = new Dictionary<TKey, TValue>(source);
			}
		}

		public bool SafeAdd(TKey key, TValue value)
		{
			// A null key would make Dictionary throw, so false is returned instead.
			if (key == null)
				return false;

			lock (this)
			{
				if (internalDictionary.ContainsKey(key))
					return false;

				internalDictionary.Add(key, value);
				return true;
			}
		}

		public bool SafeRemove(TKey key)
		{
			if (key == null)
				return false;

			lock (this)
			{
				return internalDictionary.Remove(key);
			}
		}

		public void RemoveRange(IEnumerable<TKey> keys)
		{
			lock (this)
			{
				foreach (var key in keys)
					internalDictionary.Remove(key);
			}
		}

		public void SafeRemoveRange(IEnumerable<TKey> keys)
		{
			lock (this)
			{
				foreach (var key in keys)
				{
					if (key == null)
						continue;
					internalDictionary.Remove(key);
				}
			}
		}

		/// <summary>
		/// Lookup and removal happen under one lock, so two threads asking for the same key cannot
		/// both receive it.
		/// </summary>
		public bool TryGetValueAndRemoveKey(TKey key, out TValue value)
		{
			lock (this)
			{
				if (internalDictionary.TryGetValue(key, out value))
				{
					internalDictionary.Remove(key);
					return true;
				}
			}

			return false;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator () 
		{
			lock (this)
			{
				// Enumerates a snapshot. Changes made while the caller iterates neither show up
				// nor throw.
				return new Dictionary<TKey, TValue> (internalDictionary).GetEnumerator (); 
			}
		}

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public void Add (KeyValuePair<TKey, TValue> item)
		{
			lock (this)
			{
				internalDictionary.Add(item.Key, item.Value);
			}
		}

		public void Clear ()
		{
			lock (this)
			{
				internalDictionary.Clear ();
			}
		}

		public bool Contains (KeyValuePair<TKey, TValue> item)
		{
			lock (this)
			{
				// Goes through the collection interface, so this is true only when the key is
				// present with an equal value.
				return internalDictionary.Contains (item);
			}
		}

		public void CopyTo (KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			lock (this)
			{
				((ICollection)internalDictionary).CopyTo (array, arrayIndex);
			}
		}

		public bool Remove (KeyValuePair<TKey, TValue> item)
		{
			lock (this)
			{
				// Through ICollection, the key is removed only when its stored value equals
				// item.Value.
				return ((ICollection<KeyValuePair<TKey, TValue>>)internalDictionary).Remove (item);
			}
		}

		public int Count
		{
			get
			{
				lock (this)
				{
					return internalDictionary.Count;
				}
			}
		}

		public bool IsReadOnly => false;


		public bool ContainsKey (TKey key)
		{
			lock (this)
			{
				return internalDictionary.ContainsKey (key);
			}
		}

		public void Add (TKey key, TValue value)
		{
			lock (this)
			{
				internalDictionary.Add (key, value);
			}
		}

		public bool Remove (TKey key)
		{
			lock (this)
			{
				return internalDictionary.Remove (key);
			}
		}

		public virtual bool TryGetValue (TKey key, out TValue value)
		{
			lock (this)
			{
				return internalDictionary.TryGetValue (key, out value);
			}
		}

		public virtual TValue this [TKey key]
		{
			get
			{
				lock (this)
				{
					// A missing key throws KeyNotFoundException. The setter adds a new key or
					// overwrites an existing one.
					return internalDictionary [key];
				}
			}
			set
			{
				lock (this)
				{
					internalDictionary [key] = value;
				}
			}
		}

		public ICollection<TKey> Keys
		{
			get
			{
				lock (this)
				{
					// This is a snapshot list, so later changes to the dictionary do not show in
					// it.
					return internalDictionary.Keys.ToList();
				}
			}
		}

		public ICollection<TValue> Values
		{
			get
			{
				lock (this)
				{
					return internalDictionary.Values.ToList();
				}
			}
		}

		private Dictionary<TKey, TValue> internalDictionary;

		/// <summary>
		/// Returns the instance itself, which every member locks, so lock(GetLockObject()) blocks
		/// all other members for its duration.
		/// </summary>
		public object GetLockObject ()
		{
			return this;
		}
	}

    public static class GarsaliaThreadSafeDictionary
    {
        /// <summary>
        /// Copies each pair into a fresh wrapper, where a null key makes Add throw.
        /// </summary>
        public static GarsaliaThreadSafeDictionary<TKey, TValue> ToGarsaliaThreadSafeDictionary<TKey, TValue> (this IDictionary<TKey, TValue> dictionary)
        {
            var newNTSD = new GarsaliaThreadSafeDictionary<TKey, TValue> ();

            foreach (var kvp in dictionary)
                newNTSD.Add (kvp);
            
            return newNTSD;
        }

        /// <summary>
        /// Converted keys that collide make Add throw, just as a duplicate would in AddRange.
        /// </summary>
        public static GarsaliaThreadSafeDictionary<TNewKey, TNewValue> ToGarsaliaThreadSafeDictionary<TNewKey, TNewValue, TOriginalKey, TOriginalValue> (this IDictionary<TOriginalKey, TOriginalValue> dictionary, Func<TOriginalKey, TNewKey> convertKey, Func<TOriginalValue, TNewValue> convertValue)
        {
            var newNTSD = new GarsaliaThreadSafeDictionary<TNewKey, TNewValue> ();

            foreach (var kvp in dictionary)
            {
                try
                {
                    var oldKey = kvp.Key;
                    newNTSD.Add (convertKey (oldKey), convertValue (kvp.Value));
                }
                catch (Exception e)
                {
                    // e is never null here, so in debug builds the assert fails on every
                    // conversion or Add error before the exception is rethrown unchanged.
                    Debug.Assert (e == null);                    
                    throw;
                }
            }

            return newNTSD;
        }
    }
}
