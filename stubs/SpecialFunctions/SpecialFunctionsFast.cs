// Stand-in for the outside SpecialFunctions plug-in (see SpecialFunctions.csproj): the error
// functions, computed while an expression is preprocessed.
using System;
using System.Collections.Generic;
using System.Globalization;
using TalviMex.Manager;
using TalviMex.Math;

namespace SpecialFunctions
{
	/// <summary>
	/// erf(x) and erfc(x): a call whose argument is a number becomes that number's value; other
	/// calls are left to the engine.
	/// </summary>
	public class SpecialFunctionsFast : IPluginLowLevelEvaluationFast
	{
		public const string Erf = "erf";
		public const string Erfc = "erfc";

		public void Initialize() { }

		public void Dispose() { }

		public IEnumerable<TermInfo> GetTermsHandled(SessionProfile sessionProfile)
		{
			yield return new TermInfo(Erf, TermType.Function, "Error function", FunctionSections.Statistical, true, new[] { new ArgumentInfo(ArgumentSections.RealNumber) });
			yield return new TermInfo(Erfc, TermType.Function, "Complementary error function", FunctionSections.Statistical, true, new[] { new ArgumentInfo(ArgumentSections.RealNumber) });
		}

		public bool TryEvaluateExpression(Entry value, Store context, out Entry result)
		{
			result = null;
			if (value.Type != TermType.Function || value.ArgsCount != 1 || (value.Text != Erf && value.Text != Erfc))
				return false;
			if (!TryGetNumber(value.Items[0], out double x))
				return false;
			double y = value.Text == Erf ? ErfOf(x) : 1 - ErfOf(x);
			var number = new Entry(System.Math.Abs(y).ToString("R", CultureInfo.InvariantCulture), TermType.Operand);
			result = y < 0 ? new Entry("-", TermType.Operator, number) : number;
			return true;
		}

		/// <summary>A number operand, or a negated one.</summary>
		static bool TryGetNumber(Entry arg, out double x)
		{
			if (arg.Type == TermType.Operator && arg.Text == "-" && arg.ArgsCount == 1 && TryGetNumber(arg.Items[0], out x))
			{
				x = -x;
				return true;
			}
			x = 0;
			return arg.Type == TermType.Operand && double.TryParse(arg.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x);
		}

		/// <summary>The Maclaurin series for |x| below 3, the continued fraction of erfc above.</summary>
		public static double ErfOf(double x)
		{
			double ax = System.Math.Abs(x);
			if (ax < 3)
			{
				double sum = 0, term = ax;
				for (int n = 0; n < 200 && System.Math.Abs(term) > 1e-17 * System.Math.Abs(sum + term); n++)
				{
					sum += term / (2 * n + 1);
					term *= -ax * ax / (n + 1);
				}
				return System.Math.Sign(x) * 2 / System.Math.Sqrt(System.Math.PI) * sum;
			}
			double f = ax;
			for (int k = 60; k >= 1; k--)
				f = ax + k / 2.0 / f;
			double erfc = System.Math.Exp(-ax * ax) / System.Math.Sqrt(System.Math.PI) / f;
			return System.Math.Sign(x) * (1 - erfc);
		}
	}
}
