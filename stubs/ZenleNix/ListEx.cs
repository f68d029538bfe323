// Stand-in for ZenleNix.Core.ListEx<T> (the library's pooled list; library not in this repository).
using System.Collections.Generic;

namespace ZenleNix.Core
{
	public class ListEx<T> : List<T>
	{
		// Lists handed back by Release, reused by Obtain.
		private static readonly Stack<ListEx<T>> s_Pool = new Stack<ListEx<T>>();

		public static ListEx<T> Obtain()
		{
			lock (s_Pool)
			{
				if (s_Pool.Count > 0)
				{
					return s_Pool.Pop();
				}
			}
			return new ListEx<T>();
		}

		// Empties the list and hands it back to the pool; the caller must not use it afterwards.
		public void Release()
		{
			Clear();
			lock (s_Pool)
			{
				s_Pool.Push(this);
			}
		}

		// Removes and returns the last item.
		public T Pop()
		{
			int last = Count - 1;
			T item = this[last];
			RemoveAt(last);
			return item;
		}
	}
}
