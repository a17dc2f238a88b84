/*
 * Builds MItem expression trees from infix strings, postfix term arrays or Entry trees, and passes
 * each result through Expansion.Prepare. StringToMItem supplies node factories to the Conversion
 * parser. CreateOperand turns numeric text into an exact fraction shape.
 */
using TalviMex.Manager;
using System;
using System.Collections.Generic;

namespace TalviMex.Math.Symbolic
{
	public class Converter
	{
		private class StringToMItem : Conversion<MItem>
		{
			protected override MItem CreateOperand(string text) => Converter.CreateOperand(text);
			protected override MItem CreateOperator(string value, int child) =>
				new MItem(new MItem[child], value, null, TermType.Operator, false, false);
			protected override MItem CreateFunction(string value) =>
				new MItem(new MItem[0], value, null, TermType.Function, false, false);
			protected override MItem CreateBracket(string value) =>
				new MItem(new MItem[1], value, null, TermType.Bracket, false, false);
			protected override void PushFromStack(MItem last)
			{
				// When a function or operator leaves the parser stack, its placeholder's length
				// gives how many operands to pop. Filling from the end keeps the first operand at
				// index 0.
				if (last.Type == TermType.Function || last.Type == TermType.Operator)
				{
					var items = new MItem[last.Items.Length];
					for (int j = items.Length - 1; j >= 0; j--)
					{
						items[j] = result.Pop();
					}
					result.Push(new MItem(items, last.Text, last.Value, last.Type, false, false));
				}
			}
			protected override MItem CreateFunction(MItem prev, int argsCount)
			{
				return new MItem(new MItem[argsCount], prev.Text, prev.Value, prev.Type, prev.Negative, prev.Inverse);
			}
			public static MItem Parse(string value) =>
				Expansion.Prepare(new StringToMItem().ToPostfix(ref value).Pop());
		}
		public static MItem ToMItem(string value) => StringToMItem.Parse(value);
		static MItem CreateOperand(string text)
		{
			text = MathMethods.SetSystemSeparator(text);
			double num;
			if (double.TryParse(text, out num) && !double.IsInfinity(num))
			{
				double numerator;
				double denominator;
				MathMethods.DoubleToFraction(num, out numerator, out denominator);
				// Numbers become a whole value, a reciprocal flagged inverse, or a product. For
				// example, if DoubleToFraction gives 3 and 4 for 0.75, the result is 3 times
				// inverse 4.
				if (denominator == 1.0)
				{
					return new MItem(numerator);
				}
				if (numerator == 1.0)
				{
					return new MItem(denominator, false, true);
				}
				return new MItem(
					items: new MItem[] { new MItem(numerator), new MItem(denominator, false, true) },
					text: "*",
					type: TermType.Operator
				);
			}
			else
			{
				// Non-numeric text becomes a symbol whose leading minus turns into the Negative
				// flag. The text must not be empty here.
				var negative = text[0] == '-';
				if (negative)
					text = text.Substring(1);
				return new MItem(new MItem[0], text, null, TermType.Number, negative, false);
			}
		}

		private static MItem GetMItem(IPrimitive item, MItem[] items)
		{
			switch (item.Type)
			{
				case TermType.Number: return CreateOperand(item.Text);
				case TermType.Operator: return new MItem(items, item.Text, null, TermType.Operator, false, false);
				case TermType.Function: return MItem.Create(items, item.Text, null, TermType.Function, false, false);
				// A bracket disappears, leaving its single child.
				case TermType.Bracket: return items[0];
				default: throw new NotImplementedException();
			}
		}
		public static MItem ToMItem(Term[] value)
		{
			var stack = new Stack<MItem>();
			foreach (var item in value)
			{
				// Each term pops its ArgsCount operands, last one first, so the children array
				// keeps postfix order. The final stack top is the root.
				var items = new MItem[item.ArgsCount];
				for (int j = items.Length - 1; j >= 0; j--)
				{
					items[j] = stack.Pop();
				}
				stack.Push(GetMItem(item, items));
			}
			return Expansion.Prepare(stack.Pop());
		}
		public static MItem ToMItem(Entry value)
		{
			// Children are converted first, so GetMItem receives finished subtrees.
			var items = new MItem[value.Items.Length];
			for (int i = items.Length - 1; i >= 0; i--)
			{
				items[i] = ToMItem(value.Items[i]);
			}
			return Expansion.Prepare(GetMItem(value, items));
		}
	}
}
