using System.Collections.Generic;

namespace TalviMex.Manager
{
	/// <summary>
	/// List that several threads may add to at once.
	/// </summary>
	public class ParallelList<T>
	{
		private readonly List<T> items = new List<T>();

		public void Add(T item)
		{
			lock (items)
				items.Add(item);
		}

		public T[] ToArray()
		{
			lock (items)
				return items.ToArray();
		}
	}
}
