/*
 * Treats primitives as equal on matching text and type when argument counts match or either is -1.
 */
using System.Collections.Generic;

namespace TalviMex.Manager
{
	public class TermsFuzzyComparer : IEqualityComparer<IPrimitive>
	{
		public bool Equals(IPrimitive x, IPrimitive y)
		{
			if (x == null || y == null)
			{
				return x == null && y == null;
			}
			return x.Text == y.Text && x.Type == y.Type && (x.ArgsCount == y.ArgsCount || x.ArgsCount == -1 || y.ArgsCount == -1);
		}

		public int GetHashCode(IPrimitive obj)
		{
			// The hash omits ArgsCount so fuzzy-equal primitives share a hash.
			return obj.Text.GetHashCode() + obj.Type.GetHashCode();
		}
	}
}
