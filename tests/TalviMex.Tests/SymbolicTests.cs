/*
 * Checks the symbolic engine directly on text parsed by Converter.ToMItem. It covers
 * simplification, differentiation, expansion, a symbolic determinant, inverse trigonometric
 * identities and errors at poles. Simplify runs SimplifyEx in the display action and compares the
 * printed form, so each expected string is the exact output text.
 */
using TalviMex.Manager;
using TalviMex.Math.Symbolic;
using Xunit;
using Expression = TalviMex.Math.Symbolic.Expression;

namespace TalviMex.Tests
{
	public class SymbolicTests
	{
		private static string Simplify(string text)
		{
			// The ActionContext is built with null rather than a session profile, so these checks
			// run without the shared session.
			return Expression.SimplifyEx(Converter.ToMItem(text), new ActionContext(null) { Action = "display" }).ToString();
		}

		[Fact]
		public void LikeTermsAreAdded()
		{
			Assert.Equal("2*x", Simplify("x+x"));
			Assert.Equal("1", Simplify("sin(x)^2+cos(x)^2"));
		}

		[Fact]
		public void ReciprocalOfInfinityAddsNothing()
		{
			Assert.Equal("x", Simplify("x+1/∞"));
		}

		[Fact]
		public void OddPowerOfMinusIKeepsTheBaseSign()
		{
			// (-i)^2 = -1, and -1*(-i) = i.
			Assert.Equal("i", Simplify("(-i)^3"));
		}

		[Fact]
		public void DerivativeOfASquare()
		{
			var derivative = Expression.DifferentiateEx(Converter.ToMItem("x^2"), Converter.ToMItem("x"), new ActionContext(null));
			Assert.Equal("2*x", derivative.ToString());
		}

		[Fact]
		public void DeterminantOfASymbolicMatrix()
		{
			// The trailing 2,2 make a 2 by 2 matrix from a, b, c and d.
			Assert.Equal("a*d-b*c", Simplify("det(mat(a,b,c,d,2,2))"));
		}

		[Fact]
		public void ExpandMultipliesOutAPowerOfASum()
		{
			var item = Converter.ToMItem("(a+b)^2");
			Assert.Equal("a^2+2*a*b+b^2", Expansion.Expand(ref item).ToString());
		}

		[Fact]
		public void InverseCosineAndCotangentOfANegativeArgument()
		{
			// arccos(-u) = π/2 + arcsin(u) and arcctg(-u) = π - arcctg(u).
			Assert.Equal("{π+2*asin(ln(y))}/2", Simplify("acos(-ln(y))"));
			// The braces group the numerator in the printed form: π/2 + asin(x) is written over
			// the common denominator 2.
			Assert.Equal("{π+2*asin(x)}/2", Simplify("acos(-x)"));
			Assert.Equal("π-acot(x)", Simplify("acot(-x)"));
		}

		[Theory]
		[InlineData("tan(π/2)")]
		[InlineData("cot(0)")]
		[InlineData("cot(π)")]
		public void TangentAndCotangentAtTheirPolesAreUndefined(string text)
		{
			// Each pole must throw GeneralException carrying UndefinedCalculation rather than
			// return a value.
			Assert.Equal(Errors.UndefinedCalculation, Assert.Throws<GeneralException>(() => Simplify(text)).ErrorId);
		}
	}
}
