/*
 * Wraps an array as a read-only command-line list. Wrap turns null into an empty array, and there
 * is one shared Empty per element type.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalviMex.UI.CLI.Input.Syntax
{
	/// <summary>
	/// Read-only list over an array of command-line parts.
	/// </summary>
	public class CmdLineArray<T> : ICmdLineList<T>
	{
		private readonly T[] items;

		public static readonly CmdLineArray<T> Empty = new CmdLineArray<T>(new T[0]);


		public int Count => items.Length;

		public T this[int index] => items[index];


		private CmdLineArray(T[] items)
		{
			this.items = items;
		}

		public static CmdLineArray<T> Wrap(params T[] items) => new CmdLineArray<T>(items ?? new T[0]);

		/// <summary>
		/// Returns the wrapped array itself, so writing to it changes the list.
		/// </summary>
		public T[] Unwrap() => items;

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
	}
}
