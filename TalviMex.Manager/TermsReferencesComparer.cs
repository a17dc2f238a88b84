/*
 * Compares terms by identity, hashing text and type so one reference always yields one hash.
 */
using System.Collections.Generic;

namespace TalviMex.Manager
{
	public class TermsReferencesComparer : IEqualityComparer<Term>
	{
		public bool Equals(Term x, Term y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(Term obj)
		{
			return obj.Text.GetHashCode() + obj.Type.GetHashCode();
		}
	}
}
