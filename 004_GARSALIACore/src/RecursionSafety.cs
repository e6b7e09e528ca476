using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	/// <summary>
	/// This class wraps a stack in a class to avoid recursion.  Call .Push() when starting on an items children.
	/// </summary>
	public class RecursionSafety
	{
		private readonly Stack<object> walkedPath = new Stack<object>();

		public void Push(object item) => walkedPath.Push(item);

		public void Pop() => walkedPath.Pop();

		public bool HaveBeenHereBefore(object item) => walkedPath.Contains(item);

		public bool PathContainsType<T>() => walkedPath.OfType<T>().Any();
	}
}
