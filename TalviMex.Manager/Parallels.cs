using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalviMex.Manager
{
	public static class Parallels
	{
		/// <summary>
		/// Runs the action for every item, in parallel, and returns when all are done.
		/// </summary>
		public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
		{
			Parallel.ForEach(items, action);
		}
	}
}
