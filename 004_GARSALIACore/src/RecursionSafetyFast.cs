using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	/// <summary>
	/// This class wraps a hashset in a class to avoid recursion.  Call .HaveBeenHereBefore(item) before recursing to item's children.
	/// It does not store the items in a path structure so it is faster than the basic recursion safety.
	/// </summary>
	public class RecursionSafetyFast
	{
		private readonly HashSet<object> _visitedItems = new HashSet<object>();

		public bool HaveBeenHereBefore(object item)
		{
			if (_visitedItems.Add(item))
				return false;
			return true;
		}

		public void Pop(object item) => _visitedItems.Remove(item);

		public bool AlreadyVisitedType<T>() => _visitedItems.Any(ob => ob is T);
	}
}
