// Stand-in for the outside SpecialFunctions plug-in (see SpecialFunctions.csproj): the gamma and
// beta functions, evaluated numerically.
using System;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math.Numeric;

namespace SpecialFunctions
{
	/// <summary>
	/// gamma(x) and beta(x, y) for real arguments, through the numeric evaluator.
	/// </summary>
	public class SpecialFunctions : IPluginMathNumericEvaluation
	{
		public const string Gamma = "gamma";
		public const string Beta = "beta";

		public void Initialize() { }

		public void Dispose() { }

		public IEnumerable<TermInfo> GetTermsHandled(SessionProfile sessionProfile)
		{
			yield return new TermInfo(Gamma, TermType.Function, "Gamma function", FunctionSections.Unknown, true, new[] { new ArgumentInfo(ArgumentSections.RealNumber) });
			yield return new TermInfo(Beta, TermType.Function, "Beta function", FunctionSections.Unknown, true, new[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
		}

		public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			if (value.Type != TermType.Function)
				return false;
			if (value.Text == Gamma && args.Length == 1)
				result = new TNumber(GammaOf(args[0].obj.ToDouble()));
			else if (value.Text == Beta && args.Length == 2)
			{
				double x = args[0].obj.ToDouble(), y = args[1].obj.ToDouble();
				result = new TNumber(System.Math.Exp(LogGamma(x) + LogGamma(y) - LogGamma(x + y)) * GammaSign(x) * GammaSign(y) * GammaSign(x + y));
			}
			else
				return false;
			return true;
		}

		static readonly double[] lanczos =
		{
			0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
			-176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6, 1.5056327351493116e-7
		};

		/// <summary>Lanczos approximation (g = 7), with the reflection formula below 1/2.</summary>
		public static double GammaOf(double x)
		{
			if (x < 0.5)
				return System.Math.PI / (System.Math.Sin(System.Math.PI * x) * GammaOf(1 - x));
			x -= 1;
			double a = lanczos[0], t = x + 7.5;
			for (int i = 1; i < lanczos.Length; i++)
				a += lanczos[i] / (x + i);
			return System.Math.Sqrt(2 * System.Math.PI) * System.Math.Pow(t, x + 0.5) * System.Math.Exp(-t) * a;
		}

		static double LogGamma(double x) => System.Math.Log(System.Math.Abs(GammaOf(x)));

		static double GammaSign(double x) => GammaOf(x) < 0 ? -1 : 1;
	}
}
