/*
 * A fixed-capacity ring buffer used as a stack: Push writes at top and advances it modulo
 * capacity, overwriting the oldest slot once full, while Pop steps top back and clears that slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	// drops the oldest items, once the capacity is reached
	public class DropOutStack<T>
	{
		private T[] items;
		private int top = 0;
		public int Count { get; private set; } = 0;
		public DropOutStack(int capacity)
		{
			items = new T[capacity];
		}

		public void Push(T item)
		{
			items[top] = item;
			top = (top + 1) % items.Length;
			if (Count < items.Length) Count++;
		}

		public T Pop()
		{
			if (Count > 0)
			{
				Count--;
				// Adding items.Length keeps the index non-negative when top is 0.
				top = (items.Length + top - 1) % items.Length;

				var ret_val = items[top];
				items[top] = default(T);
				return ret_val;
			}
			else
				throw new InvalidOperationException("No Items to Pop");

		}

		public IList<T> GetAllItems()
		{
			return items.ToList();
		}
	}


}
