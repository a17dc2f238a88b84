/*
 * Represents a term as text, type and argument count with value equality: ==, Equals and
 * GetHashCode all use these three fields. Empty is a shared zero-argument variable with empty
 * text.
 */
using System;

namespace TalviMex.Manager
{
	public class Term : IPrimitive, IEquatable<Term>
	{
		public static readonly Term Empty = new Term(String.Empty, TermType.Variable, 0);

		public Term(string text, TermType type, int childCount = 0)
		{
			Text = text;
			Type = type;
			ArgsCount = childCount;
		}

		public Term(IPrimitive value) : this(value.Text, value.Type, value.ArgsCount)
		{
		}

		public Term(Term value) : this(value.Text, value.Type, value.ArgsCount)
		{
		}

		public string Text { get; set; }

		public TermType Type { get; set; }

		public int ArgsCount { get; private set; }

		/// <summary>
		/// MemberwiseClone gives a shallow copy, which here holds a string, an enum and an int.
		/// </summary>
		public Term Clone()
		{
			return (Term) MemberwiseClone();
		}

		public static bool operator ==(Term c1, Term c2)
		{
			// Casting to object avoids recursing into this operator; two nulls are equal, one null
			// is not.
			if ((object) c1 == null || (object) c2 == null)
			{
				return (object) c1 == null && (object) c2 == null;
			}

			return c1.Text == c2.Text && c1.Type == c2.Type && c1.ArgsCount == c2.ArgsCount;
		}

		public static bool operator !=(Term c1, Term c2)
		{
			return !(c1 == c2);
		}

		public override bool Equals(object obj)
		{
			// The exact runtime type must match, so a Term never equals a subclass instance.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			Term c1 = (Term) obj;

			return this == c1;
		}

		bool IEquatable<Term>.Equals(Term other)
		{
			return this == other;
		}

		/// <summary>
		/// The hash is computed from Text, Type and ArgsCount, matching value equality.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = Text == null ? 0 : Text.GetHashCode();
				hash = (hash * 397) ^ Type.GetHashCode();
				hash = (hash * 397) ^ ArgsCount;
				return hash;
			}
		}

		public override string ToString()
		{
			var text = Text;
			if (Type == TermType.Function || Type == TermType.Operator)
			{
				// Functions and operators show their arity; "sin" with one argument prints
				// "sin(1)".
				text += $"({ArgsCount})";
			}
			return text;
		}
	}
}
