using TalviMex.Manager;
using System.Collections.Generic;

namespace TalviMex.Math.Symbolic
{
	public static class Expansion
	{
		/// <summary>
		/// Brings a parsed tree into the form the simplifier works on, where sign and reciprocal
		/// are flags: a - b becomes a + (-b), -a sets the sign, a / b becomes a * (1/b) and 1 / b
		/// the reciprocal of b. Nested sums and products are merged into one node, and a mat
		/// function with more than two arguments becomes an MMatrix. Every node is rebuilt, so the
		/// result shares nothing with value and applying it twice changes nothing.
		/// </summary>
		public static MItem Prepare(MItem value)
		{
			var items = new MItem[value.Items.Length];
			for (int i = 0; i < items.Length; i++)
				items[i] = Prepare(value.Items[i]);

			if (value.Type != TermType.Operator)
				return Rebuild(value, items);

			MItem result;
			switch (value.Text)
			{
				case "-":
					if (items.Length == 1)
						result = Flip(items[0], true, false);
					else
						result = Sum(new MItem[] { items[0], Flip(items[1], true, false) });
					break;
				case "+":
					result = items.Length == 1 ? items[0] : Sum(items);
					break;
				case "/":
					// 1 / b is kept as the reciprocal of b, the form MItem.ToTerms writes it in.
					if (items[0].Value == 1.0 && !items[0].Inverse && items[0].Items.Length == 0)
						result = Flip(items[1], items[0].Negative, true);
					else
						result = Product(new MItem[] { items[0], Flip(items[1], false, true) });
					break;
				case "*":
					result = Product(items);
					break;
				default:
					return Rebuild(value, items);
			}
			return Flip(result, value.Negative, value.Inverse);
		}

		/// <summary>
		/// Multiplies out products and whole positive powers of sums at every level of value, and
		/// gathers like terms, e.g. (a+b)^2 gives a^2+2*a*b+b^2. Sums under a reciprocal stay as
		/// they are. value is set to the result, which is also returned.
		/// </summary>
		public static MItem Expand(ref MItem value)
		{
			value = ExpandItem(value);
			return value;
		}

		static MItem ExpandItem(MItem value)
		{
			if (value.Items.Length == 0)
				return value;

			var items = new MItem[value.Items.Length];
			for (int i = 0; i < items.Length; i++)
				items[i] = ExpandItem(value.Items[i]);
			MItem item = Rebuild(value, items);
			if (item.Type != TermType.Operator)
				return item;

			List<MItem> terms;
			if (item.Text == "+")
			{
				terms = new List<MItem>();
				foreach (var child in items)
					terms.AddRange(Terms(child));
			}
			else if (item.Text == "*")
			{
				terms = new List<MItem> { Constants.OneCopy };
				foreach (var child in items)
					terms = Multiply(terms, Terms(child));
			}
			else if (item.Text == "^" && IsSum(items[0]) && items[1].IsDouble()
				&& items[1].ToDouble() >= 2 && items[1].ToDouble() == (int)items[1].ToDouble())
			{
				var baseTerms = Terms(items[0]);
				terms = baseTerms;
				for (int i = (int)items[1].ToDouble(); i > 1; i--)
					terms = Multiply(terms, baseTerms);
			}
			else
				return item;

			if (item.Negative)
				for (int i = 0; i < terms.Count; i++)
					terms[i] = -terms[i];

			MItem result = Collect(terms);
			if (item.Inverse)
				result = Constants.One / result;
			return result;
		}

		static bool IsSum(MItem item)
		{
			return item.Text == "+" && !item.Inverse && item.Items.Length > 1;
		}

		/// <summary>
		/// The terms of a sum with the sum's sign applied, or the item itself.
		/// </summary>
		static List<MItem> Terms(MItem item)
		{
			var terms = new List<MItem>();
			if (IsSum(item))
			{
				foreach (var term in item.Items)
					terms.Add(item.Negative ? -term : term);
			}
			else
				terms.Add(item);
			return terms;
		}

		static List<MItem> Multiply(List<MItem> terms1, List<MItem> terms2)
		{
			var result = new List<MItem>(terms1.Count * terms2.Count);
			foreach (var a in terms1)
			{
				WorkingThread.Verify(true);
				foreach (var b in terms2)
					result.Add(a * b);
			}
			return result;
		}

		/// <summary>
		/// Adds up terms that differ only in their numeric factor, e.g. a*b and 3*b*a give 4*a*b,
		/// and drops those that cancel.
		/// </summary>
		static MItem Collect(List<MItem> terms)
		{
			var coefficients = new List<MItem>();
			var rests = new List<MItem>();
			foreach (var term in terms)
			{
				MItem coefficient, rest;
				Split(term, out coefficient, out rest);
				int k = rests.FindIndex(r => r == null ? rest == null : rest != null && r.MathEqual(rest));
				if (k < 0)
				{
					coefficients.Add(coefficient);
					rests.Add(rest);
				}
				else
					coefficients[k] = coefficients[k] + coefficient;
			}

			var result = new List<MItem>();
			for (int i = 0; i < rests.Count; i++)
			{
				if (coefficients[i] == Constants.Zero)
					continue;
				result.Add(rests[i] == null ? coefficients[i] : coefficients[i] * rests[i]);
			}

			if (result.Count == 0)
				return Constants.ZeroCopy;
			if (result.Count == 1)
				return result[0];
			return new MItem(result.ToArray(), "+", null, TermType.Operator, false, false);
		}

		/// <summary>
		/// Splits a term into its signed numeric factor and the unsigned rest, which is null for a
		/// number.
		/// </summary>
		static void Split(MItem term, out MItem coefficient, out MItem rest)
		{
			if (term.Value.HasValue)
			{
				coefficient = term;
				rest = null;
				return;
			}
			if (term.Text != "*" || term.Inverse)
			{
				coefficient = new MItem(1.0) { Negative = term.Negative };
				rest = term.GetItemWithOptions(true, false);
				return;
			}

			coefficient = new MItem(1.0) { Negative = term.Negative };
			var factors = new List<MItem>();
			foreach (var factor in term.Items)
			{
				if (factor.Value.HasValue)
					coefficient = coefficient * factor;
				else
				{
					if (factor.Negative)
						coefficient = -coefficient;
					factors.Add(factor.GetItemWithOptions(true, false));
				}
			}
			if (factors.Count == 0)
				rest = null;
			else if (factors.Count == 1)
				rest = factors[0];
			else
				rest = new MItem(factors.ToArray(), "*", null, TermType.Operator, false, false);
		}

		static MItem Rebuild(MItem value, MItem[] items)
		{
			if (value is MMatrix || (value.Type == TermType.Function && value.Text == Functions.Mat && items.Length > 2))
				return new MMatrix(items, value.Negative, value.Inverse);
			return new MItem(items, value.Text, value.Value, value.Type, value.Negative, value.Inverse);
		}

		/// <summary>
		/// Flips the flags of a node that Prepare has just built, in place.
		/// </summary>
		static MItem Flip(MItem item, bool negative, bool inverse)
		{
			if (negative)
				item.Negative = !item.Negative;
			if (inverse)
				item.Inverse = !item.Inverse;
			return item;
		}

		/// <summary>
		/// A sum node with the terms of unflagged inner sums taken in; a negated inner sum passes
		/// its sign to each of its terms.
		/// </summary>
		static MItem Sum(MItem[] items)
		{
			var terms = new List<MItem>();
			foreach (var item in items)
			{
				if (item.Text == "+" && item.Type == TermType.Operator && !item.Inverse)
				{
					foreach (var term in item.Items)
						terms.Add(Flip(term, item.Negative, false));
				}
				else
					terms.Add(item);
			}
			return new MItem(terms.ToArray(), "+", null, TermType.Operator, false, false);
		}

		/// <summary>
		/// A product node with the factors of inner products taken in: an inner sign moves to the
		/// product, and an inner reciprocal to each of its factors.
		/// </summary>
		static MItem Product(MItem[] items)
		{
			var factors = new List<MItem>();
			bool negative = false;
			foreach (var item in items)
			{
				if (item.Text == "*" && item.Type == TermType.Operator)
				{
					negative ^= item.Negative;
					foreach (var factor in item.Items)
						factors.Add(Flip(factor, false, item.Inverse));
				}
				else
					factors.Add(item);
			}
			return new MItem(factors.ToArray(), "*", null, TermType.Operator, negative, false);
		}
	}
}
