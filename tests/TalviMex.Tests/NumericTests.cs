/*
 * Exercises the numeric types directly, without a worksheet: matrix determinant, inverse, rank and
 * size errors, polynomial roots, TInfinity operations with infinite values, and fraction printing.
 */
using System;
using System.Linq;
using TalviMex.Manager;
using TalviMex.Math.Numeric;
using Xunit;

namespace TalviMex.Tests
{
	public class NumericTests
	{
		private static TNumber Matrix(int rows, int cols, params double[] items)
		{
			var array = new TNumber[rows, cols];
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					array[i, j] = items[i * cols + j];
			return new TNumber { obj = new TMatrix(array) };
		}

		private static readonly TNumber A = Matrix(3, 3, 2, 1, 1, 1, 3, 2, 1, 0, 0);

		[Fact]
		public void DeterminantOfAMatrix()
		{
			// Expanding along A's last row gives 1*(1*2 - 1*3) = -1.
			Assert.Equal(-1.0, A.Determinant().obj.ToDouble());
		}

		[Fact]
		public void InverseTimesTheMatrixIsTheIdentity()
		{
			// Power -1 gives the inverse; Identity on 3 builds the 3 by 3 identity.
			Assert.True(A.Power(new TNumber(-1)) * A == new TNumber(3).Identity());
		}

		[Fact]
		public void RankOfASingularMatrix()
		{
			// The third row equals twice the second minus the first, so the rank is 2.
			Assert.Equal(2.0, Matrix(3, 3, 1, 2, 3, 4, 5, 6, 7, 8, 9).Rank().obj.ToDouble());
		}

		[Fact]
		public void MatricesOfDifferentSizesDoNotAdd()
		{
			var ex = Assert.Throws<GeneralException>(() => A + Matrix(2, 2, 1, 2, 3, 4));
			Assert.Equal(Errors.ErrInvalidRangeOrDimensions, ex.ErrorId);
		}

		[Fact]
		public void QuarticWithRealResolventRootIsSolved()
		{
			// Coefficients run from the highest power: x^4 - 5x^2 + 4 = (x^2-1)(x^2-4), roots ±1
			// and ±2, sorted since order is not relied on.
			var roots = (TMatrix)Matrix(5, 1, 1, 0, -5, 0, 4).Polyroots2();
			Assert.Equal(new[] { -2.0, -1, 1, 2 }, Enumerable.Range(0, 4).Select(i => roots[i, 0].obj.ToDouble()).OrderBy(d => d));
			// (x-1)(x-2)(x-3)(x-4): P + 2y of the resolvent root is complex.
			roots = (TMatrix)Matrix(5, 1, 1, -10, 35, -50, 24).Polyroots2();
			Assert.Equal(new[] { 1.0, 2, 3, 4 }, Enumerable.Range(0, 4).Select(i => System.Math.Round(roots[i, 0].obj.ToDouble(), 9)).OrderBy(d => d));
		}

		[Fact]
		public void ArcCotangentOfAFiniteValue()
		{
			Assert.Equal(System.Math.Atan(0.5), new TInfinity(new TFraction(2, 1)).ACot().obj.ToDouble(), 12);
		}

		[Fact]
		public void PowersOfInfinityFollowTheirLimits()
		{
			var half = new TInfinity(new TFraction(1, 2));
			// (1/2)^+inf tends to 0, (1/2)^-inf to +inf, and (-inf)^n keeps its sign only for odd
			// n.
			Assert.Equal(0.0, half.Power(new TNumber(InfType.infPos)).obj.ToDouble());
			Assert.Equal(InfType.infPos, ((TInfinity)half.Power(new TNumber(InfType.infNeg)).obj).inf);
			var minusInfinity = new TInfinity(InfType.infNeg);
			Assert.Equal(InfType.infPos, ((TInfinity)minusInfinity.Power(new TNumber(2)).obj).inf);
			Assert.Equal(InfType.infNeg, ((TInfinity)minusInfinity.Power(new TNumber(3)).obj).inf);
		}

		[Fact]
		public void ArcTangentOfTwoUsesBothValues()
		{
			// With 1 as y and -1 as x the point is in the second quadrant, giving 3π/4; with x at
			// -inf the angle tends to π.
			Assert.Equal(3 * System.Math.PI / 4, new TInfinity(new TFraction(1, 1)).ATan2(new TInfinity(new TFraction(-1, 1))).obj.ToDouble(), 12);
			Assert.Equal(System.Math.PI, new TNumber(1).ATan2(new TInfinity(InfType.infNeg)).obj.ToDouble());
		}

		[Fact]
		public void SortByARowWithAFractionalIndexIsAWrongIndex()
		{
			var ex = Assert.Throws<GeneralException>(() => A.RSort(new TNumber(1, 2)));
			Assert.Equal(Errors.WrongIndex, ex.ErrorId);
		}

		[Fact]
		public void DecimalModePrintsADecimal()
		{
			// Decimal mode rounds 1/3 to 4 places; Auto keeps it as a fraction in braces.
			Assert.Equal("0.3333", new TFraction(1, 3).ToString(4, 15, FractionsType.Decimal, false, false, MidpointRounding.ToEven));
			Assert.Equal("{1}/{3}", new TFraction(1, 3).ToString(4, 15, FractionsType.Auto, false, false, MidpointRounding.ToEven));
		}
	}
}
