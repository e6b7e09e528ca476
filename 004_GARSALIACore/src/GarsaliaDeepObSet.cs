/*
 * An order-insensitive set whose equality and hash depend only on which distinct values it holds:
 * the constructor collapses duplicates into dictionary keys, GetHashCode sums the element hashes,
 * and Equals compares counts and then checks membership in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	public class GarsaliaDeepObSet<T> : IEquatable<GarsaliaDeepObSet<T>>
	{
		public IEnumerable<T> Values
		{
			get { return _values.Keys; }
		}
		private Dictionary<T, bool> _values = new Dictionary<T, bool>();

		public GarsaliaDeepObSet(IEnumerable<T> values)
		{
			foreach (var value in values)
			{
				_values[value] = true;
			}
		}

		public override int GetHashCode()
		{
			int hash = 0;
			foreach (var value in this.Values)
			{
				// Addition ignores order, so {1, 2} and {2, 1} get the same hash.
				hash += value.GetHashCode();
			}
			return hash;
		}

		public bool Equals(GarsaliaDeepObSet<T> rhs)
		{
			if (rhs == null)
				return false;

			//ref https://stackoverflow.com/questions/3804367/testing-a-collection-for-equality-disregarding-the-order-of-items
			//Use the Count and _values.Keys() to verify that they contain the same number of items.         
			IEnumerable<T> left = this.Values;
			IEnumerable<T> right = rhs.Values;
			if (left.Count() != right.Count())
				return false;

			foreach (T key in left)
			{
				if (!rhs._values.ContainsKey(key))
					return false;
			}
			foreach (T key in right)
			{
				if (!this._values.ContainsKey(key))
					return false;
			}

			return true;
		}

		public override bool Equals(object o)
		{
			// The as cast yields null for any other type, which the typed Equals treats as
			// unequal.
			return Equals(o as GarsaliaDeepObSet<T>);
		}
	}
}
