/*
 * Evaluates postfix term sequences exactly as fractions, and turns numbers back into terms.
 * Calculate passes every term of every array through HandleSingleEntry. That method uses a list as
 * an operand stack, while the caller keeps the index just above the top. Fractions are never
 * reduced along the way. The ToTerms overloads go the other way: they produce either a single
 * number term or a postfix numerator, denominator and "/" triple.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Manager
{
	public static class FractionsSolver
	{
		public static Fraction Calculate(params Term[][] value)
		{
			var operands = new List<Fraction>();
			int operandsNum = 0;
			foreach (var item in value)
			{
				for (int i = 0; i < item.Length; i++)
				{
					HandleSingleEntry(item[i], operands, ref operandsNum);
					// A number (zero arguments) grows the stack by one, a unary operator leaves it
					// unchanged, and a binary one shrinks it by one. For example, in 1 2 / slots 0
					// and 1 get 1/1 and 2/1, then "/" writes 1/2 into slot 0 and the count falls
					// to 1.
					operandsNum -= item[i].ArgsCount - 1;
				}
			}
			return operands[0];
		}

		private static void HandleSingleEntry(IPrimitive entry, IList<Fraction> finish, ref int finishNum)
		{
			// The list grows only when the next free slot is past its end. Operators take this
			// path too, which leaves an extra null slot above their result.
			if (finishNum == finish.Count)
			{
				finish.Add(null);
			}
			switch (entry.Type)
			{
				case TermType.Number:
					var n = entry.Text[0] == '-';
					string s;
					if (n)
						s = entry.Text.Substring(1);
					else
						s = entry.Text;
					if (n)
						s = "-" + s;
					var d = MathMethods.ParseString(s);
					finish[finishNum] = new Fraction { Num = d, Den = 1 };
					break;
				case TermType.Operator:
					var num2 = finish[finishNum - 1].Num;
					var den2 = finish[finishNum - 1].Den;
					if (entry.ArgsCount == 1)
					{
						switch (entry.Text)
						{
							case "+":
								finish[finishNum - 1] = new Fraction { Num = num2, Den = den2 };
								break;
							case "-":
								finish[finishNum - 1] = new Fraction { Num = -num2, Den = den2 };
								break;
							default: throw new GeneralException(Errors.Structure);
						}
					}
					else
					{
						// A binary result overwrites the lower operand, and denominators are
						// multiplied without reduction, so 1/2 + 1/3 gives 5/6 and 1/2 * 2/1 gives
						// 2/2.
						var num1 = finish[finishNum - 2].Num;
						var den1 = finish[finishNum - 2].Den;
						switch (entry.Text)
						{
							case "+":
								finish[finishNum - 2] = new Fraction { Num = num1 * den2 + num2 * den1, Den = den1 * den2 };
								break;
							case "-":
								finish[finishNum - 2] = new Fraction { Num = num1 * den2 - num2 * den1, Den = den1 * den2 };
								break;
							case "*":
								finish[finishNum - 2] = new Fraction { Num = num1 * num2, Den = den1 * den2 };
								break;
							case "/":
								// Division multiplies by the reciprocal, swapping the right
								// operand's numerator and denominator.
								finish[finishNum - 2] = new Fraction { Num = num1 * den2, Den = den1 * num2 };
								break;
							default: throw new GeneralException(Errors.Structure);
						}
					}
					break;
				case TermType.Function:
					throw new GeneralException(Errors.Structure);
			}
		}
		public static Term[] ToTerms(double value, bool integerOnly)
		{
			double num, den;
			MathMethods.DoubleToFraction(value, -1, out num, out den);
			// With integerOnly set, a fraction is kept only when reduction turns it into one
			// whole-number term. Otherwise the value falls through to its decimal text, with the
			// system decimal symbol swapped for the standard one.
			if (den != 1)
			{
				var terms = ToTerms(num, den);
				if (!integerOnly || terms.Length == 1)
				{
					return terms;
				}
			}
			var text = MathMethods.LongNumberSystem(value);
			return new Term[] { new Term(text.Replace(GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard), TermType.Number, 0) };
		}
		public static Term[] ToTerms(double num, double den)
		{
			MathMethods.FractionReduction(ref num, ref den);
			// A denominator of -1 is folded into the sign by the multiplication, so 3 over -1
			// becomes the single term -3.
			if (den == 1 || den == -1)
			{
				return new Term[] { new Term(MathMethods.LongNumberSystem(num * den), TermType.Number, 0) };
			}
			return new Term[]
			{
				new Term(MathMethods.LongNumberSystem(num), TermType.Number, 0),
				new Term(MathMethods.LongNumberSystem(den), TermType.Number, 0),
				new Term("/", TermType.Operator, 2)
			};
		}

		public class Fraction
		{
			public double Num { get; set; }
			public double Den { get; set; }

			public Term[] ToTerms() => FractionsSolver.ToTerms(Num, Den);
		}
	}
}
