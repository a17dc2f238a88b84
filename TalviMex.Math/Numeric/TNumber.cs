/*
 * Wraps one BaseEntry value (a double, fraction, complex, infinity, matrix or system) so the
 * expression evaluator can treat every math result as one type. The constructors normalise what
 * they are given: a fraction or finite infinity with denominator 1 becomes a plain double, and a
 * complex value with a zero imaginary part is rebuilt from its real part. Arithmetic and
 * comparison operators pass the work to the virtual methods of obj and wrap the result through the
 * BaseEntry conversion, which clones it. Most function members check for units, branch on
 * obj.Type, promote doubles and fractions to TComplex, TInfinity or TSystem, and throw
 * GeneralException with an Errors code when no case applies. Equality is a two-level switch over
 * both operand types, and Polyroots2 solves polynomials of degree one to four in closed form by
 * calling itself.
 */
using System;
using TalviMex.Math.Symbolic;
using TalviMex.Manager;

namespace TalviMex.Math.Numeric
{
	public sealed class TNumber
	{
		/// <summary>
		/// The wrapped value that every member reads through obj.Type. It is public and can be
		/// replaced at any time; while it is null, as the parameterless constructor leaves it, any
		/// member that reads obj.Type throws NullReferenceException.
		/// </summary>
		public BaseEntry obj;
		/// <summary>
		/// Leaves obj null. The BaseEntry conversion below relies on it with an object initializer
		/// that sets obj straight away.
		/// </summary>
		public TNumber()
		{
			obj = null;
		}

		public TNumber(double value)
		{
			obj = new TDouble(value);
		}

		/// <summary>
		/// A fraction whose denominator is exactly 1 is stored as its numerator alone, e.g. 6/1
		/// becomes the double 6. The fraction's Units are moved onto that numerator, because the
		/// numerator is now the value that carries them.
		/// </summary>
		public TNumber(TFraction D)
		{
			if (D.den.D == 1)
			{
				obj = D.num;
				obj.Units = D.Units;
			}
			else
				obj = D;
		}

		/// <summary>
		/// Picks the narrowest type: a denominator of exactly 1 gives a new TDouble from num, and
		/// anything else gives a TFraction, e.g. (6, 1) gives 6 and (1, 2) gives 1/2. Any reduction
		/// such as 4/2 to 2 is left to TFraction.
		/// </summary>
		public TNumber(TDouble num, TDouble den)
		{
			if (den.D == 1)
				obj = new TDouble(num);
			else
				obj = new TFraction(num, den);
		}

		/// <summary>
		/// Same choice as the TDouble overload, but from raw doubles.
		/// </summary>
		public TNumber(double num, double den)
		{
			if (den == 1)
				obj = new TDouble(num);
			else
				obj = new TFraction(num, den);
		}

		/// <summary>
		/// Builds an infinity of the given kind directly.
		/// </summary>
		public TNumber(InfType D)
		{
			obj = new TInfinity(D);
		}

		/// <summary>
		/// InfType.val marks an infinity that holds a finite num/den, so it is rebuilt as a double
		/// or fraction by the constructor above, and its Units are copied onto the result
		/// explicitly. Any other kind is stored as it is.
		/// </summary>
		public TNumber(TInfinity value)
		{
			if (value.inf == InfType.val)
			{
				TNumber tnum = new TNumber(value.num, value.den);
				obj = tnum.obj;
				obj.Units = value.Units;
			}
			else
				obj = value;
		}

		/// <summary>
		/// A complex value is collapsed when the imaginary part is finite with a zero numerator.
		/// For example, 3 + 0i is rebuilt from Re alone and stored as a real value, with the
		/// complex Units reattached. Any other complex value is kept unchanged.
		/// </summary>
		public TNumber(TComplex value)
		{
			if (value.Im.inf == InfType.val && value.Im.num.D == 0)
			{
				TNumber tnum = new TNumber(value.Re);
				obj = tnum.obj;
				obj.Units = value.Units;
			}
			else
				obj = value;
		}

		public static implicit operator TNumber(double value)
		{
			// The conversion routes through the BaseEntry operator below, so the new TDouble is
			// cloned once more.
			return (TNumber)new TDouble(value);
		}
		
		/// <summary>
		/// Stores value.Clone() rather than value itself, so a TNumber never shares its obj with
		/// the entry it came from. Every operator and method below that writes (TNumber) over a
		/// BaseEntry result goes through here. A null value fails at the Clone call.
		/// </summary>
		public static implicit operator TNumber(BaseEntry value)
		{
			return new TNumber{obj = value.Clone()};
		}

		/// <summary>
		/// Addition goes through obj.Com, and subtraction, multiplication and division below go
		/// through Sub, Mul and Div. The left operand's runtime type picks the implementation and
		/// handles any mixing of types and units. Each result is cloned by the BaseEntry
		/// conversion.
		/// </summary>
		public static TNumber operator +(TNumber c1, TNumber c2)
		{
			return (TNumber)c1.obj.Com(c2.obj);
		}

		public static TNumber operator -(TNumber c1, TNumber c2)
		{
			return (TNumber)c1.obj.Sub(c2.obj);
		}

		public static TNumber operator *(TNumber c1, TNumber c2)
		{
			return (TNumber)c1.obj.Mul(c2.obj);
		}

		public static TNumber operator /(TNumber c1, TNumber c2)
		{
			return (TNumber)c1.obj.Div(c2.obj);
		}

		/// <summary>
		/// Only the strict comparisons are defined, as Gt and Lt on the left operand; there is no
		/// &lt;= or &gt;=.
		/// </summary>
		public static bool operator >(TNumber c1, TNumber c2)
		{
			return c1.obj.Gt(c2.obj);
		}

		public static bool operator <(TNumber c1, TNumber c2)
		{
			return c1.obj.Lt(c2.obj);
		}

		/// <summary>
		/// Null is tested by reference first, because calling == here would recurse. Two nulls are
		/// equal, and one null against a non-null is unequal, before any obj is read.
		/// </summary>
		public static bool operator ==(TNumber c1, TNumber c2)
		{
			if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
				return ReferenceEquals(c1, null) && ReferenceEquals(c2, null);
			// A double flagged isText never equals a value of any other type. This check covers
			// the text value on the right; the Double case below covers it on the left.
			if (c1.obj.Type != BaseEntryType.Double && c2.obj.Type == BaseEntryType.Double && ((TDouble)c2.obj).isText)
				return false;
			// The outer switch is on the left type and the inner switch on the right type. The
			// narrower side is converted to the wider one before the typed == runs, e.g. a double
			// against a complex compares two TComplex values. A pair with no case breaks out of
			// the switch and ends at the MathTypeCheckException below.
			switch (c1.obj.Type)
			{
				case BaseEntryType.Double:
					if (c2.obj.Type == BaseEntryType.Double)
						return ((TDouble)c1.obj == (TDouble)c2.obj);
					// The right side is known to be non-double here, so a text double on the left
					// is unequal to it.
					if (((TDouble)c1.obj).isText)
						return false;
					switch (c2.obj.Type)
					{
						case BaseEntryType.Fraction:
							return (c1.obj.ToDouble() == c2.obj.ToDouble());
						case BaseEntryType.Complex:
							return ((TComplex)(TDouble)c1.obj == (TComplex)c2.obj);
						case BaseEntryType.Matrix:
							return ((TMatrix)(TDouble)c1.obj == (TMatrix)c2.obj);
						case BaseEntryType.System:
							return ((TSystem)(TDouble)c1.obj == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							return ((TInfinity)(TDouble)c1.obj == (TInfinity)c2.obj);
					}
					break;
				case BaseEntryType.Fraction:
					switch (c2.obj.Type)
					{
						case BaseEntryType.Double:
							return (c1.obj.ToDouble() == c2.obj.ToDouble());
						case BaseEntryType.Fraction:
							return ((TFraction)c1.obj == (TFraction)c2.obj);
						case BaseEntryType.Complex:
							return ((TComplex)(TFraction)c1.obj == (TComplex)c2.obj);
						case BaseEntryType.Matrix:
							return ((TMatrix)(TFraction)c1.obj == (TMatrix)c2.obj);
						case BaseEntryType.System:
							return ((TSystem)(TFraction)c1.obj == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							return ((TInfinity)(TFraction)c1.obj == (TInfinity)c2.obj);
					}
					break;
				case BaseEntryType.Complex:
					switch (c2.obj.Type)
					{
						case BaseEntryType.Double:
							return ((TComplex)c1.obj == (TComplex)(TDouble)c2.obj);
						case BaseEntryType.Fraction:
							return ((TComplex)c1.obj == (TComplex)(TFraction)c2.obj);
						case BaseEntryType.Complex:
							return ((TComplex)c1.obj == (TComplex)c2.obj);
						case BaseEntryType.Matrix:
							return ((TMatrix)(TComplex)c1.obj == (TMatrix)c2.obj);
						case BaseEntryType.System:
							return ((TSystem)(TComplex)c1.obj == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							// Complex against infinity is compared as two complex values, while
							// double or fraction against infinity is compared as two infinities.
							return ((TComplex)c1.obj == (TComplex)(TInfinity)c2.obj);
					}
					break;
				case BaseEntryType.Matrix:
					switch (c2.obj.Type)
					{
						case BaseEntryType.Double:
							return ((TMatrix)c1.obj == (TMatrix)(TDouble)c2.obj);
						case BaseEntryType.Fraction:
							return ((TMatrix)c1.obj == (TMatrix)(TFraction)c2.obj);
						case BaseEntryType.Complex:
							return ((TMatrix)c1.obj == (TMatrix)(TComplex)c2.obj);
						case BaseEntryType.Matrix:
							return ((TMatrix)c1.obj == (TMatrix)c2.obj);
						case BaseEntryType.System:
							// Matrix and system are compared by building a new TSystem from the
							// matrix, rather than by a conversion cast.
							return (new TSystem((TMatrix)c1.obj) == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							return ((TMatrix)c1.obj == (TMatrix)(TInfinity)c2.obj);
					}
					break;
				case BaseEntryType.System:
					switch (c2.obj.Type)
					{
						case BaseEntryType.Double:
							return ((TSystem)c1.obj == (TSystem)(TDouble)c2.obj);
						case BaseEntryType.Fraction:
							return ((TSystem)c1.obj == (TSystem)(TFraction)c2.obj);
						case BaseEntryType.Complex:
							return ((TSystem)c1.obj == (TSystem)(TComplex)c2.obj);
						case BaseEntryType.Matrix:
							// The mirror of the matrix-against-system case: the matrix on the
							// right is wrapped in a new TSystem.
							return ((TSystem)c1.obj == new TSystem((TMatrix)c2.obj));
						case BaseEntryType.System:
							return ((TSystem)c1.obj == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							return ((TSystem)c1.obj == (TSystem)(TInfinity)c2.obj);
					}
					break;
				case BaseEntryType.Infinity:
					switch (c2.obj.Type)
					{
						case BaseEntryType.Double:
							return ((TInfinity)c1.obj == (TInfinity)(TDouble)c2.obj);
						case BaseEntryType.Fraction:
							return ((TInfinity)c1.obj == (TInfinity)(TFraction)c2.obj);
						case BaseEntryType.Complex:
							return ((TComplex)(TInfinity)c1.obj == (TComplex)c2.obj);
						case BaseEntryType.Matrix:
							return ((TMatrix)(TInfinity)c1.obj == (TMatrix)c2.obj);
						case BaseEntryType.System:
							return ((TSystem)(TInfinity)c1.obj == (TSystem)c2.obj);
						case BaseEntryType.Infinity:
							return ((TInfinity)c1.obj == (TInfinity)c2.obj);
					}
					break;
			}
			// Reached only when the inner switch has no case for the right-hand type, or the outer
			// switch has none for the left-hand type. The "≡" symbol is passed to the exception.
			throw new MathTypeCheckException(c1.obj.Type, c2.obj.Type, "≡");
		}

		/// <summary>
		/// Defined as the negation of ==, so it has the same null and text rules.
		/// </summary>
		public static bool operator !=(TNumber c1, TNumber c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Falls back to object reference identity, so two TNumbers that are equal under == are not
		/// Equals and hash differently. Collections that compare by Equals or hash code will not
		/// find equal values.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// The one-argument form always turns on the 0^0 check.
		/// </summary>
		public TNumber Power(TNumber value)
		{
			return this.Power(value, true);
		}

		/// <summary>
		/// Units on the exponent are rejected, and units on the base are left to Pow. The 0^0 error
		/// is raised only when both sides are plain doubles with value 0; a zero fraction, complex
		/// or infinity goes on to Pow.
		/// </summary>
		public TNumber Power(TNumber value, bool check0p0)
		{
			BaseEntry.FireExceptionIfUnits(value.obj);
			if (check0p0 && obj.Type == BaseEntryType.Double && value.obj.Type == BaseEntryType.Double &&
				(obj as TDouble).D == 0 && (value.obj as TDouble).D == 0)
				throw new GeneralException(Errors.ErrExprUndefined0p0);
			else
				return (TNumber)obj.Pow(value.obj);
		}

		/// <summary>
		/// MathMethods.DoubleToFraction splits d into num/den. A denominator of 1 gives a double;
		/// any other gives a TFraction built with the extra true flag. For example, if it yields
		/// num 1 and den 2, the result is the fraction 1/2.
		/// </summary>
		public static TNumber DoubleOrFraction(double d)
		{
			double num, den;
			MathMethods.DoubleToFraction(d, out num, out den);
			if (den == 1)
				return (TNumber)new TDouble(num);
			else
				return (TNumber)new TFraction(num, den, true);
		}

		/// <summary>
		/// Both operands must be matrices, or ErrArgumentMustBeVector is thrown. Any check on their
		/// shape happens inside TMatrix.VMultiplication.
		/// </summary>
		public TNumber VMultiplication(TNumber value)
		{
			if (this.obj.Type == BaseEntryType.Matrix && value.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)obj).VMultiplication((TMatrix)value.obj);
			throw new GeneralException(Errors.ErrArgumentMustBeVector);
		}

		/// <summary>
		/// Expects a column vector of coefficients with the leading coefficient first; m[0] is the
		/// coefficient of the highest power, as the linear case −m[1]/m[0] shows. Each branch
		/// returns a column of roots computed in complex arithmetic, and the quartic branch reuses
		/// the cubic and quadratic branches by recursion.
		/// </summary>
		public TNumber Polyroots2()
		{
			// Coefficients with units are rejected before any case is chosen.
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Matrix)
			{
				TMatrix m = (TMatrix)obj;
				// Only a single column of 2 to 5 rows is accepted, which is degree 1 to 4;
				// anything else ends at ErrFeatLess6DegPolRoots. Two rows give the single root
				// −b/a, e.g. [2, −4] gives 2.
				if (m.GetLength(1) == 1 && m.GetLength(0) > 1 && m.GetLength(0) < 6)
				{
					// A leading coefficient whose real and imaginary numerators are both 0 is
					// dropped, and the shorter vector is solved again. For example, [0, 1, −2]
					// becomes [1, −2] with root 2. An all-zero vector shrinks to one row and then
					// fails the row-count test.
					if (((TComplex)m[0, 0]).Re.num.D == 0 && ((TComplex)m[0, 0]).Im.num.D == 0)
					{
						// Copies rows 1..n−1 into a new vector one row shorter.
						TMatrix mm = new TMatrix(new TNumber[m.GetLength(0) - 1, 1]);
						for (int i = 0; i < mm.GetLength(0); i++)
							mm[i, 0] = m[i + 1, 0];
						return ((TNumber)mm).Polyroots2();
					}
					else if (m.GetLength(0) == 2)
						return (TNumber)new TMatrix(new TNumber[1, 1]) { [0, 0] = 0 - m[1, 0] / m[0, 0] };
					else if (m.GetLength(0) == 3)
					{
						// Quadratic case. z is √(b² − 4ac) taken as a complex power of 1/2, so a
						// negative discriminant gives conjugate roots. For example, [1, 0, 1]
						// gives a discriminant of −4, z = 2i, and roots i and −i.
						TMatrix mx = new TMatrix(new TNumber[2, 1]);
						TComplex z = (TComplex)new TComplex((TComplex)(m[1, 0] * m[1, 0] - 4 * m[0, 0] * m[2, 0])).Power(new TFraction(1, 2));
						// The + and − branches of (−b ± z)/(2a) fill the two output rows.
						mx[0, 0] = (0 - m[1, 0] + (TNumber)z) / (2 * m[0, 0]);
						mx[1, 0] = (0 - m[1, 0] - (TNumber)z) / (2 * m[0, 0]);
						return (TNumber)mx;
					}
					else if (m.GetLength(0) == 4)
					{
						// Cubic case with coefficients a, b, c, d taken from m[0..3]. It finds one
						// root y in closed form, then solves the quadratic left after dividing out
						// (x − y).
						TMatrix mx = new TMatrix(new TNumber[3, 1]);

						// Q = 3(4ac³ − b²c² + ad(27ad − 18bc) + 4db³), held as a complex value so
						// that its square root in B exists for any sign.
						TComplex Q = new TComplex((TComplex)(3 * (4 * m[0, 0] * m[2, 0] * m[2, 0] * m[2, 0] - m[1, 0] * m[1, 0] * m[2, 0] * m[2, 0] +
							m[0, 0] * m[3, 0] * (27 * m[0, 0] * m[3, 0] - 18 * m[1, 0] * m[2, 0]) + 4 * m[3, 0] * m[1, 0] * m[1, 0] * m[1, 0])));
						// B is the complex cube root of 12a(3bc − 9ad + √Q) − 8b³.
						TComplex B = (TComplex)new TComplex((TComplex)(12 * m[0, 0] * (3 * m[1, 0] * m[2, 0] - 9 * m[0, 0] * m[3, 0] +
							Q.Power(new TFraction(1, 2))) - 8 * m[1, 0] * m[1, 0] * m[1, 0])).Power(new TFraction(1, 3));
						// y = (B/2 − 2(3ac − b²)/B − b)/(3a) is the root taken from Q and B. B is
						// also the divisor in the middle term.
						TComplex y = (TComplex)((B / (TComplex)2 - 2 * (3 * m[2, 0] * m[0, 0] - m[1, 0] * m[1, 0]) / (TNumber)B - m[1, 0]) / (3 * m[0, 0]));
						// Dividing the cubic by (x − y) leaves ax² + Rx − d/y with R = b + ay,
						// since ay³ + by² + cy + d = 0 makes the constant c + by + ay² equal −d/y.
						TComplex R = (TComplex)(m[1, 0] + m[0, 0] * (TNumber)y);
						// u is the square root of that quadratic's discriminant, R² + 4ad/y.
						TComplex u = (TComplex)new TComplex((TComplex)(R * R + 4 * m[0, 0] * m[3, 0] / (TNumber)y)).Power(new TFraction(1, 2));
						// Row 0 holds y, and rows 1 and 2 hold (−R ± u)/(2a), the roots of the
						// remaining quadratic.
						mx[0, 0] = y;
						mx[1, 0] = (0 - (TNumber)R + (TNumber)u) / (2 * m[0, 0]);
						mx[2, 0] = (0 - (TNumber)R - (TNumber)u) / (2 * m[0, 0]);
						return (TNumber)mx;
					}
					else if (m.GetLength(0) == 5) // Ferrari
					{
						// Quartic case. The coefficients are divided by the leading one to give x⁴
						// + px³ + qx² + rx + t.
						TComplex p = (TComplex)(m[1, 0] / m[0, 0]), q = (TComplex)(m[2, 0] / m[0, 0]), r = (TComplex)(m[3, 0] / m[0, 0]), t = (TComplex)(m[4, 0] / m[0, 0]);
						// With x = z − p/4 the quartic loses its cube term and becomes z⁴ = Pz² +
						// Qz + R. P, Q and R here are the negated coefficients of that reduced
						// quartic.
						TComplex P = (TComplex)(3 * (TNumber)p * (TNumber)p / 8 - (TNumber)q);
						TComplex Q = (TComplex)((TNumber)q * (TNumber)p / 2 - (TNumber)r - (TNumber)p * (TNumber)p * (TNumber)p / 8);
						TComplex R = (TComplex)(3 * (TNumber)p * (TNumber)p * (TNumber)p * (TNumber)p / 256 - (TNumber)t +
							(TNumber)r * (TNumber)p / 4 - (TNumber)q * (TNumber)p * (TNumber)p / 16);
						// The resolvent cubic 8y³ + 4Py² + 8Ry + (4PR − Q²) is solved by a
						// recursive call, which always takes the four-row cubic branch because the
						// leading 8 is not zero.
						TMatrix m1 = (TMatrix)((TNumber)new TMatrix(new TNumber[,] { { 8 }, { (TComplex)4 * P }, { (TComplex)8 * R },
							{ 4 * (TNumber)P * (TNumber)R - (TNumber)Q * (TNumber)Q } })).Polyroots2();
						TComplex y = null;
						// S below is √(P + 2y) and is used as a divisor, so y must not equal −P/2.
						// The loop takes the first resolvent root that differs from −P/2 in its real
						// or imaginary numerator or denominator.
						TComplex Py = (TComplex)((TNumber)0 - P / (TComplex)2);
						// The comparison uses the num and den fields exactly, so a root that
						// differs from −P/2 only by rounding is accepted as y.
						for (int i = 0; i < 3; i++)
							if (((TComplex)m1[i, 0]).Re.num.D != Py.Re.num.D || ((TComplex)m1[i, 0]).Re.den.D != Py.Re.den.D ||
								((TComplex)m1[i, 0]).Im.num.D != Py.Im.num.D || ((TComplex)m1[i, 0]).Im.den.D != Py.Im.den.D)
							{
								y = (TComplex)m1[i, 0];
								break;
							}
						// All three resolvent roots matched −P/2, so no usable divisor S exists.
						if (y == null)
							throw new GeneralException(Errors.ErrExpressionErrors);

						// The sum goes through the TNumber(TComplex) constructor, so a real result
						// comes back as a plain double or fraction before the square root is taken.
						TComplex S = (TComplex)new TNumber((TComplex)((TNumber)P + 2 * (TNumber)y)).Power((TNumber)new TFraction(1, 2));
						// Each factor is a monic quadratic in the reduced variable, built from S,
						// Q/(2S) and y, and solved by recursion. Its two roots then go through 0 −
						// (roots + p/4), which turns them back into roots of the original quartic.
						TMatrix p1 = (TMatrix)(0 - (((TNumber)new TMatrix(new TNumber[,] { { 1 }, { (TComplex)0 - S }, { (TNumber)Q / ((TComplex)2 * S) + (TNumber)y } })).Polyroots2() + p / (TComplex)4));
						TMatrix p2 = (TMatrix)(0 - (((TNumber)new TMatrix(new TNumber[,] { { 1 }, { (TNumber)S }, { (TNumber)y - (TNumber)Q / ((TComplex)2 * S) } })).Polyroots2() + p / (TComplex)4));
						// The two roots from each quadratic are stacked into a 4×1 column.
						return (TNumber)new TMatrix(new TNumber[,] { { p1[0, 0] }, { p1[1, 0] }, { p2[0, 0] }, { p2[1, 0] } });
					}
				}
			}
			throw new GeneralException(Errors.ErrFeatLess6DegPolRoots);
		}

		/// <summary>
		/// Only a column vector of more than one row, with a double as the argument, is accepted;
		/// anything else ends at ErrNotDefined. Units are rejected on both. The entries are read
		/// into a double array, and the argument is cast to int, which drops any fraction part,
		/// e.g. 8.9 becomes 8.
		/// </summary>
		public TNumber FFT(TNumber c1)
		{
			BaseEntry.FireExceptionIfUnits(obj, c1.obj);
			if (this.obj.Type == BaseEntryType.Matrix && c1.obj.Type == BaseEntryType.Double)
			{
				TMatrix m = (TMatrix)obj;
				if (m.GetLength(1) == 1 && m.GetLength(0) > 1)
				{
					double[] dc = new double[m.GetLength(0)];
					for (int i = dc.Length - 1; i >= 0; i--)
						dc[i] = m[i, 0].obj.ToDouble();
					return (TNumber)((TMatrix)obj).FFT(dc, (int)((TDouble)c1.obj).ToDouble(), 1);
				}
			}
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// Both vectors must be single columns of the same length greater than 1, and the point
		/// must be a double or fraction. Units on any of the three are rejected. This vector and c2
		/// are flattened to double arrays in the same order and passed with the point to
		/// TMatrix.Linterp.
		/// </summary>
		public TNumber Linterp(BaseEntry c2, BaseEntry pnt)
		{
			BaseEntry.FireExceptionIfUnits(obj, c2, pnt);
			if (pnt.Type != BaseEntryType.Fraction && pnt.Type != BaseEntryType.Double)
				throw new GeneralException(Errors.ErrMissingParam);
			if (this.obj.Type == BaseEntryType.Matrix && c2.Type == BaseEntryType.Matrix)
			{
				TMatrix m = (TMatrix)obj;
				TMatrix m2 = (TMatrix)c2;
				if (m.GetLength(1) == 1 && m2.GetLength(1) == 1 && m.GetLength(0) > 1 && m.GetLength(0) == m2.GetLength(0))
				{
					double[] dc1 = new double[m.GetLength(0)];
					double[] dc2 = new double[m2.GetLength(0)];
					for (int i = dc1.Length - 1; i >= 0; i--)
					{
						dc1[i] = m[i, 0].obj.ToDouble();
						dc2[i] = m2[i, 0].obj.ToDouble();
					}
					return ((TMatrix)obj).Linterp(dc1, dc2, pnt.ToDouble());
				}
			}
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// Same checks and conversion as Linterp, handed to TMatrix.Cinterp.
		/// </summary>
		public TNumber Cinterp(BaseEntry c2, BaseEntry pnt)
		{
			BaseEntry.FireExceptionIfUnits(obj, c2, pnt);
			if (pnt.Type != BaseEntryType.Fraction && pnt.Type != BaseEntryType.Double)
				throw new GeneralException(Errors.ErrMissingParam);
			if (this.obj.Type == BaseEntryType.Matrix && c2.Type == BaseEntryType.Matrix)
			{
				TMatrix m = (TMatrix)obj;
				TMatrix m2 = (TMatrix)c2;
				if (m.GetLength(1) == 1 && m2.GetLength(1) == 1 && m.GetLength(0) > 1 && m.GetLength(0) == m2.GetLength(0))
				{
					double[] dc1 = new double[m.GetLength(0)];
					double[] dc2 = new double[m2.GetLength(0)];
					for (int i = dc1.Length - 1; i >= 0; i--)
					{
						dc1[i] = m[i, 0].obj.ToDouble();
						dc2[i] = m2[i, 0].obj.ToDouble();
					}
					return ((TMatrix)obj).Cinterp(dc1, dc2, pnt.ToDouble());
				}
			}
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// Same checks and conversion as Linterp, handed to TMatrix.Ainterp.
		/// </summary>
		public TNumber Ainterp(BaseEntry c2, BaseEntry pnt)
		{
			BaseEntry.FireExceptionIfUnits(obj, c2, pnt);
			if (pnt.Type != BaseEntryType.Fraction && pnt.Type != BaseEntryType.Double)
				throw new GeneralException(Errors.ErrMissingParam);
			if (this.obj.Type == BaseEntryType.Matrix && c2.Type == BaseEntryType.Matrix)
			{
				TMatrix m = (TMatrix)obj;
				TMatrix m2 = (TMatrix)c2;
				if (m.GetLength(1) == 1 && m2.GetLength(1) == 1 && m.GetLength(0) > 1 && m.GetLength(0) == m2.GetLength(0))
				{
					double[] dc1 = new double[m.GetLength(0)];
					double[] dc2 = new double[m2.GetLength(0)];
					for (int i = dc1.Length - 1; i >= 0; i--)
					{
						dc1[i] = m[i, 0].obj.ToDouble();
						dc2[i] = m2[i, 0].obj.ToDouble();
					}
					return ((TMatrix)obj).Ainterp(dc1, dc2, pnt.ToDouble());
				}
			}
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// Matrix only; other types get ErrInvalidObjectFormat, while Sort below uses
		/// ErrNotDefined.
		/// </summary>
		public TNumber Reverse()
		{
			if (obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)obj).Reverse();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Sort()
		{
			if (obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)obj).Sort();
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// The index must be a double and is taken as 1-based: it is truncated by the int cast and
		/// lowered by 1 before RSort. For example, 2 selects index 1 and 2.7 also selects index 1.
		/// </summary>
		public TNumber RSort(TNumber ind)
		{
			if (obj.Type == BaseEntryType.Matrix)
			{
				if (ind.obj.Type != BaseEntryType.Double)
					throw new GeneralException(Errors.WrongIndex);
				return (TNumber)((TMatrix)obj).RSort((int)ind.obj.ToDouble() - 1);
			}
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// Same 1-based index rule as RSort, applied to CSort.
		/// </summary>
		public TNumber CSort(TNumber ind)
		{
			if (obj.Type == BaseEntryType.Matrix)
			{
				if (ind.obj.Type != BaseEntryType.Double)
					throw new GeneralException(Errors.WrongIndex);
				return (TNumber)((TMatrix)obj).CSort((int)ind.obj.ToDouble() - 1);
			}
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// The three norms below each reject units and accept only a matrix; a scalar gets
		/// ErrParamNotScalar.
		/// </summary>
		public TNumber NormI()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)obj).NormI();
			throw new GeneralException(Errors.ErrParamNotScalar);
		}

		public TNumber Norm1()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)obj).Norm1();
			throw new GeneralException(Errors.ErrParamNotScalar);
		}

		public TNumber NormE()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)obj).NormE();
			throw new GeneralException(Errors.ErrParamNotScalar);
		}

		/// <summary>
		/// A real value is promoted to a complex value with a zero imaginary part, so every
		/// accepted type uses TComplex.xy2pol.
		/// </summary>
		public TNumber xy2pol()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).xy2pol();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).xy2pol();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).xy2pol();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// The left side must be a double, fraction or complex, and so must the argument. The left
		/// side is promoted to a new TComplex and the argument is converted by a cast. Any other
		/// pair throws MathTypeCheckException naming both types.
		/// </summary>
		public TNumber xy2pol(TNumber value)
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
			}
			else if (obj.Type == BaseEntryType.Fraction)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TFraction)obj).xy2pol((TComplex)value);
			}
			else if (obj.Type == BaseEntryType.Complex)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)obj).xy2pol((TComplex)value);
			}
			throw new MathTypeCheckException(obj.Type, value.obj.Type, "xy2pol");
		}

		/// <summary>
		/// Mirrors xy2pol(value): the same accepted types and promotion, handed to TComplex.pol2xy.
		/// </summary>
		public TNumber pol2xy(TNumber value)
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
			}
			else if (obj.Type == BaseEntryType.Fraction)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TFraction)obj).pol2xy((TComplex)value);
			}
			else if (obj.Type == BaseEntryType.Complex)
			{
				if (value.obj.Type == BaseEntryType.Double || value.obj.Type == BaseEntryType.Fraction ||
				    value.obj.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)obj).pol2xy((TComplex)value);
			}
			throw new MathTypeCheckException(obj.Type, value.obj.Type, "pol2xy");
		}

		/// <summary>
		/// Sin, Cos, Tan and Cot pass straight to obj with no unit or type check, so each BaseEntry
		/// type decides what it accepts.
		/// </summary>
		public TNumber Sin()
		{
			return (TNumber)obj.Sin();
		}

		public TNumber Cos()
		{
			return (TNumber)obj.Cos();
		}

		public TNumber Tan()
		{
			return (TNumber)obj.Tan();
		}

		public TNumber Cot()
		{
			return (TNumber)obj.Cot();
		}

		/// <summary>
		/// Real inputs are turned into TComplex before the inverse function runs, so the complex
		/// routine handles them. Infinity is not accepted here; ATan and ACot below do accept it.
		/// </summary>
		public TNumber ASin()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return ((TComplex)(TDouble)obj).ASin();
			if (obj.Type == BaseEntryType.Fraction)
				return ((TComplex)(TFraction)obj).ASin();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ASin();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ASin();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ACos()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return ((TComplex)(TDouble)obj).ACos();
			if (obj.Type == BaseEntryType.Fraction)
				return ((TComplex)(TFraction)obj).ACos();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ACos();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ACos();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ATan()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return ((TComplex)(TDouble)obj).ATan();
			if (obj.Type == BaseEntryType.Fraction)
				return ((TComplex)(TFraction)obj).ATan();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).ATan();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ATan();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ATan();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// Two-level dispatch like ==. The pair is raised to a common type, such as TComplex,
		/// TInfinity or TSystem, before ATan2 runs. For example, a double with an infinity runs as
		/// TInfinity.ATan2, but a complex with an infinity runs as TComplex.ATan2. Matrices are not
		/// accepted on either side.
		/// </summary>
		public TNumber ATan2(BaseEntry Base)
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
			{
				if (Base.Type == BaseEntryType.Double)
					return ((TComplex)(TDouble)obj).ATan2((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return ((TComplex)(TDouble)obj).ATan2((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return ((TInfinity)(TDouble)obj).ATan2((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return ((TComplex)(TDouble)obj).ATan2((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return ((TSystem)(TDouble)obj).ATan2((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Fraction)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TComplex((TComplex)(TFraction)obj).ATan2((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TComplex((TComplex)(TFraction)obj).ATan2((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TInfinity((TFraction)obj).ATan2((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TFraction)obj).ATan2((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TFraction)obj).ATan2((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Infinity)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TInfinity((TInfinity)obj).ATan2((TInfinity)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TInfinity((TInfinity)obj).ATan2((TInfinity)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TInfinity((TInfinity)obj).ATan2((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TInfinity)obj).ATan2((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TInfinity)obj).ATan2((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Complex)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TComplex((TComplex)obj).ATan2((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TComplex((TComplex)obj).ATan2((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TComplex((TComplex)obj).ATan2((TComplex)(TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)obj).ATan2((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TComplex)obj).ATan2((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.System)
			{
				if (Base.Type == BaseEntryType.Double)
					return ((TSystem)obj).ATan2((TSystem)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return ((TSystem)obj).ATan2((TSystem)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return ((TSystem)obj).ATan2((TSystem)(TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return ((TSystem)obj).ATan2((TSystem)(TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return ((TSystem)obj).ATan2((TSystem)Base);
			}
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ACot()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return ((TComplex)(TDouble)obj).ACot();
			if (obj.Type == BaseEntryType.Fraction)
				return ((TComplex)(TFraction)obj).ACot();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).ACot();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ACot();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ACot();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// Computes ACos(1/x) in the promoted type, so a double or fraction is divided as a
		/// TComplex. Zero input is left to that type's division.
		/// </summary>
		public TNumber ASec()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
			{
				TComplex c = (TComplex)(TDouble)obj;
				return ((TComplex)1 / c).ACos();
			}
			if (obj.Type == BaseEntryType.Fraction)
			{
				TComplex c = (TComplex)(TFraction)obj;
				return ((TComplex)1 / c).ACos();
			}
			if (obj.Type == BaseEntryType.Infinity)
			{
				TInfinity c = (TInfinity)obj;
				return ((TInfinity)1 / c).ACos();
			}
			if (obj.Type == BaseEntryType.Complex)
			{
				TComplex c = (TComplex)obj;
				return ((TComplex)1 / c).ACos();
			}
			if (obj.Type == BaseEntryType.System)
			{
				TSystem c = (TSystem)obj;
				return ((TSystem)1 / c).ACos();
			}
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// Computes ASin(1/x) in the same way as ASec.
		/// </summary>
		public TNumber ACosec()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
			{
				TComplex c = (TComplex)(TDouble)obj;
				return ((TComplex)1 / c).ASin();
			}
			if (obj.Type == BaseEntryType.Fraction)
			{
				TComplex c = (TComplex)(TFraction)obj;
				return ((TComplex)1 / c).ASin();
			}
			if (obj.Type == BaseEntryType.Infinity)
			{
				TInfinity c = (TInfinity)obj;
				return ((TInfinity)1 / c).ASin();
			}
			if (obj.Type == BaseEntryType.Complex)
			{
				TComplex c = (TComplex)obj;
				return ((TComplex)1 / c).ASin();
			}
			if (obj.Type == BaseEntryType.System)
			{
				TSystem c = (TSystem)obj;
				return ((TSystem)1 / c).ASin();
			}
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// The four inverse hyperbolic functions promote a double or fraction to a complex value
		/// with a zero imaginary part. They accept complex and system values but not infinity.
		/// </summary>
		public TNumber ASinH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).ASinH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).ASinH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ASinH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ASinH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ACosH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).ACosH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).ACosH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ACosH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ACosH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ATanH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).ATanH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).ATanH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ATanH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ATanH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber ACotH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).ACotH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).ACotH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).ACotH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).ACotH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// The four hyperbolic functions also accept infinity, which goes to TInfinity's own
		/// method; real values are promoted to TComplex.
		/// </summary>
		public TNumber SinH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TComplex)(TDouble)obj).SinH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TComplex)(TFraction)obj).SinH();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).SinH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).SinH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).SinH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber CosH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TComplex)(TDouble)obj).CosH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TComplex)(TFraction)obj).CosH();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).CosH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).CosH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).CosH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber TanH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TComplex)(TDouble)obj).TanH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TComplex)(TFraction)obj).TanH();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).TanH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).TanH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).TanH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		public TNumber CotH()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TComplex)(TDouble)obj).CotH();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TComplex)(TFraction)obj).CotH();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).CotH();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).CotH();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).CotH();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// Abs has no unit check, so any units stay on the value that TComplex or TSystem receives.
		/// </summary>
		public TNumber Abs()
		{
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).Abs();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).Abs();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).Abs();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).Abs();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// The same dispatch as Abs, but an unsupported type throws MathTypeCheckException naming
		/// "Arg" instead of GeneralException.
		/// </summary>
		public TNumber Arg()
		{
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).Arg();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).Arg();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).Arg();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).Arg();
			throw new MathTypeCheckException(obj.Type, "Arg");
		}

		/// <summary>
		/// Unlike the inverse trigonometric functions, Ln accepts infinity and hands it to
		/// TInfinity.Ln.
		/// </summary>
		public TNumber Ln()
		{
			BaseEntry.FireExceptionIfUnits(obj);
			if (obj.Type == BaseEntryType.Double)
				return new TComplex((TDouble)obj, 0).Ln();
			if (obj.Type == BaseEntryType.Fraction)
				return new TComplex((TFraction)obj, 0).Ln();
			if (obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)obj).Ln();
			if (obj.Type == BaseEntryType.Complex)
				return ((TComplex)obj).Ln();
			if (obj.Type == BaseEntryType.System)
				return ((TSystem)obj).Ln();
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// The same pairwise dispatch as ATan2. Units on either the value or the base are rejected
		/// first.
		/// </summary>
		public TNumber Log(BaseEntry Base)
		{
			BaseEntry.FireExceptionIfUnits(obj, Base);
			if (obj.Type == BaseEntryType.Double)
			{
				if (Base.Type == BaseEntryType.Double)
					return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return ((TInfinity)(TDouble)obj).Log((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return ((TSystem)(TDouble)obj).Log((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Fraction)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TComplex((TComplex)(TFraction)obj).Log((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TComplex((TComplex)(TFraction)obj).Log((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TInfinity((TFraction)obj).Log((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TFraction)obj).Log((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TFraction)obj).Log((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Infinity)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TInfinity((TInfinity)obj).Log((TInfinity)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TInfinity((TInfinity)obj).Log((TInfinity)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TInfinity((TInfinity)obj).Log((TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)(TInfinity)obj).Log((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TInfinity)obj).Log((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.Complex)
			{
				if (Base.Type == BaseEntryType.Double)
					return new TComplex((TComplex)obj).Log((TComplex)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return new TComplex((TComplex)obj).Log((TComplex)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return new TComplex((TComplex)obj).Log((TComplex)(TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return new TComplex((TComplex)obj).Log((TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return new TSystem((TComplex)obj).Log((TSystem)Base);
			}
			else if (obj.Type == BaseEntryType.System)
			{
				if (Base.Type == BaseEntryType.Double)
					return ((TSystem)obj).Log((TSystem)(TDouble)Base);
				if (Base.Type == BaseEntryType.Fraction)
					return ((TSystem)obj).Log((TSystem)(TFraction)Base);
				if (Base.Type == BaseEntryType.Infinity)
					return ((TSystem)obj).Log((TSystem)(TInfinity)Base);
				if (Base.Type == BaseEntryType.Complex)
					return ((TSystem)obj).Log((TSystem)(TComplex)Base);
				if (Base.Type == BaseEntryType.System)
					return ((TSystem)obj).Log((TSystem)Base);
			}
			throw new GeneralException(Errors.ErrInvalidParameterType);
		}

		/// <summary>
		/// A scalar is its own maximum, and the same object is returned, not a copy. An infinity is
		/// not accepted and throws MathTypeCheckException.
		/// </summary>
		public TNumber Max()
		{
			if (this.obj.Type == BaseEntryType.Double)
				return this;
			if (this.obj.Type == BaseEntryType.Fraction)
				return this;
			if (this.obj.Type == BaseEntryType.Complex)
				return this;
			if (this.obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)this.obj).Max();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Max();
			throw new MathTypeCheckException(this.obj.Type, "Max");
		}

		/// <summary>
		/// Same as Max: scalars return this, and matrix and system go to their own Min.
		/// </summary>
		public TNumber Min()
		{
			if (this.obj.Type == BaseEntryType.Double)
				return this;
			if (this.obj.Type == BaseEntryType.Fraction)
				return this;
			if (this.obj.Type == BaseEntryType.Complex)
				return this;
			if (this.obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)this.obj).Min();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Min();
			throw new MathTypeCheckException(this.obj.Type, "Min");
		}

		/// <summary>
		/// A real value is wrapped in a complex value with a zero imaginary part and its Re read
		/// back, then the original Units are put on the result. Complex values keep their own Units
		/// the same way. The TComplex result is cloned by the BaseEntry conversion.
		/// </summary>
		public TNumber Re()
		{
			if (this.obj.Type == BaseEntryType.Double)
			{
				TDouble d = (TDouble)this.obj;
				TComplex retVal = (TComplex)new TComplex(d, 0).Re;
				retVal.Units = d.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Fraction)
			{
				TFraction f = (TFraction)this.obj;
				TComplex retVal = (TComplex)new TComplex(f, 0).Re;
				retVal.Units = f.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Complex)
			{
				TComplex c = (TComplex)this.obj;
				TComplex retVal = (TComplex)c.Re;
				retVal.Units = c.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Re();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Re();
			throw new MathTypeCheckException(this.obj.Type, "Re");
		}

		/// <summary>
		/// Built the same way as Re. For a double or fraction the imaginary part read back is the
		/// zero the wrapper was built with, and it keeps the original Units.
		/// </summary>
		public TNumber Im()
		{
			if (this.obj.Type == BaseEntryType.Double)
			{
				TDouble d = (TDouble)this.obj;
				TComplex retVal = (TComplex)new TComplex(d, 0).Im;
				retVal.Units = d.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Fraction)
			{
				TFraction f = (TFraction)this.obj;
				TComplex retVal = (TComplex)new TComplex(f, 0).Im;
				retVal.Units = f.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Complex)
			{
				TComplex c = (TComplex)this.obj;
				TComplex retVal = (TComplex)c.Im;
				retVal.Units = c.Units;
				return retVal;
			}
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Im();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Im();
			throw new MathTypeCheckException(this.obj.Type, "Im");
		}

		/// <summary>
		/// A fraction is reduced to a double before Sign. Complex and matrix values have no case
		/// and throw ErrMissingParam.
		/// </summary>
		public TNumber Sign()
		{
			switch (this.obj.Type)
			{
				case BaseEntryType.Double:
					return (TNumber)((TDouble)this.obj).Sign();
				case BaseEntryType.Fraction:
					return (TNumber)new TDouble(((TFraction)this.obj).ToDouble()).Sign();
				case BaseEntryType.Infinity:
					return ((TInfinity)this.obj).Sign();
				case BaseEntryType.System:
					return ((TSystem)this.obj).Sign();
				default:
					throw new GeneralException(Errors.ErrMissingParam);
			}
		}

		/// <summary>
		/// Only a unitless double is accepted; the dimension comes from it.
		/// </summary>
		public TNumber Identity()
		{
			BaseEntry.FireExceptionIfUnits(this.obj);
			if (this.obj.Type == BaseEntryType.Double)
				return (TNumber)((TDouble)this.obj).Identity();
			throw new GeneralException(Errors.ErrMissingParam);
		}

		/// <summary>
		/// Both arguments must be unitless doubles and are handed to TDouble.Matrix.
		/// </summary>
		public TNumber Matrix(TNumber value)
		{
			BaseEntry.FireExceptionIfUnits(this.obj, value.obj);
			if (this.obj.Type == BaseEntryType.Double && value.obj.Type == BaseEntryType.Double)
				return (TNumber)((TDouble)this.obj).Matrix((TDouble)value.obj);
			throw new GeneralException(Errors.ErrMissingParam);
		}

		/// <summary>
		/// Accepts double, infinity and system; a fraction or complex throws ErrScalarError.
		/// </summary>
		public TNumber Factorial()
		{
			BaseEntry.FireExceptionIfUnits(this.obj);
			if (this.obj.Type == BaseEntryType.Double)
				return (TNumber)((TDouble)this.obj).Factorial();
			if (this.obj.Type == BaseEntryType.Infinity)
				return ((TInfinity)this.obj).Factorial();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Factorial();
			throw new GeneralException(Errors.ErrScalarError);
		}

		public TNumber Transpose()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Transpose();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Transpose();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Trace()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Trace();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Trace();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Rank()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Rank();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Rank();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Determinant()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Determinant();
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).Determinant();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// The index is passed unchanged, unlike RSort, CSort and Submatrix, which subtract 1 here.
		/// Any index convention for Row and Col lives in TMatrix.
		/// </summary>
		public TNumber Row(int value)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Row(value);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Col(int value)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Col(value);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// The count from GetLength becomes a double through the double conversion, so a 3×2 matrix
		/// gives 3.
		/// </summary>
		public TNumber Rows()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).GetLength(0);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Cols()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).GetLength(1);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Length()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Length();
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber El(int row, int col)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)this.obj).El(row, col);
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).El(row, col);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// Only a single-column matrix is accepted, and its column argument is fixed at 1. A system
		/// is passed to El in the same way without the shape check.
		/// </summary>
		public TNumber El(int row)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
			{
				TMatrix m = (TMatrix)this.obj;
				if (m.GetLength(1) != 1)
					throw new GeneralException(Errors.ErrNotAVectorFormat);
				return m.El(row, 1);
			}
			if (this.obj.Type == BaseEntryType.System)
				return ((TSystem)this.obj).El(row, 1);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber VMinor(int row, int col)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).VMinor(row, col);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Minor(int row, int col)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)this.obj).Minor(row, col);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Alg(int row, int col)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return ((TMatrix)this.obj).Alg(row, col);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		public TNumber Diag()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Diag();
			throw new GeneralException(Errors.ErrNotDefined);
		}

		public TNumber PolyRoots()
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).PolyRoots();
			throw new GeneralException(Errors.ErrNotDefined);
		}

		/// <summary>
		/// Turns a scalar into a matrix with nCount cells so that it can join matrices. One cell
		/// gives 1×1; otherwise n = 0 gives an nCount×1 column and n = 1 gives a 1×nCount row. For
		/// example, 5 with n = 1 and nCount = 3 becomes [5 5 5]. Each cell receives its own clone
		/// through the BaseEntry conversion.
		/// </summary>
		private static TMatrix NomalizeItem(TNumber item, int n, int nCount)
		{
			if (nCount == 1)
				return new TMatrix(new TNumber[,] { { item } }); // we understand it's not Matrix so let it be 1x1 Matrix
			TNumber[,] res;
			if (n == 0)
			{
				res = new TNumber[nCount, 1];
				for (int i = 0; i < nCount; i++)
					res[i, 0] = (TNumber)item.obj;
			}
			else
			{
				res = new TNumber[1, nCount];
				for (int i = 0; i < nCount; i++)
					res[0, i] = (TNumber)item.obj;
			}
			return new TMatrix(res);
		}

		/// <summary>
		/// Prepares first and value for joining along dimension m, where every part must have the
		/// same size along dimension n. It returns the total size along m and fills res with first
		/// followed by each value as a matrix.
		/// </summary>
		private static int Compose(BaseEntry first, TNumber[] value, int m, int n, out TMatrix[] res)
		{
			int count = 1;
			int allCount = 1;
			TMatrix innerFirst = first as TMatrix;
			// When first is a scalar, its size along n is taken from the first matrix in value, or
			// stays 1 if there is none; allCount stays 1 because the scalar becomes a single row
			// or column. For example, stacking 5 onto a 1×3 matrix gives count 3, so the 5 becomes
			// [5 5 5].
			if (innerFirst == null)
			{
				for (int i = 0; i < value.Length; i++)
				{
					TMatrix matr = value[i].obj as TMatrix;
					if (matr != null)
					{
						count = matr.GetLength(n);
						break;
					}
				}
				innerFirst = NomalizeItem((TNumber)first, n, count);
			}
			else
			{
				allCount = innerFirst.GetLength(m);
				count = innerFirst.GetLength(n);
			}

			res = new TMatrix[value.Length + 1];
			res[0] = innerFirst;
			for (int i = 1; i < res.Length; i++)
			{
				res[i] = value[i - 1].obj as TMatrix;
				if (res[i] == null)
					res[i] = NomalizeItem(value[i - 1], n, count);
				// Any part whose size along n differs from count, scalars included, throws
				// ErrInvalidRangeOrDimensions.
				if (count != res[i].GetLength(n))
					throw new GeneralException(Errors.ErrInvalidRangeOrDimensions);
				allCount += res[i].GetLength(m);
			}
			return allCount;
		}

		/// <summary>
		/// Joins this and value top to bottom: m = 0 adds up rows, and n = 1 requires equal column
		/// counts. The rows of each matrix are copied in order, and mli is the next free output
		/// row. For example, a 2×3 and a 1×3 give a 3×3.
		/// </summary>
		public TMatrix Stack(TNumber[] value)
		{
			TMatrix[] mtrx;
			TNumber[,] res = new TNumber[Compose(obj, value, 0, 1, out mtrx), mtrx[0].GetLength(1)];
			int ri = 0;
			int mli = 0;
			while (ri < mtrx.Length)
			{
				for (int mri = 0; mri < mtrx[ri].GetLength(0); mri++)
				{
					for (int cli = 0; cli < mtrx[ri].GetLength(1); cli++)
						res[mli, cli] = mtrx[ri][mri, cli];
					mli++;
				}
				ri++;
			}
			return new TMatrix(res);
		}

		/// <summary>
		/// The column counterpart of Stack: m = 1 adds up columns, n = 0 requires equal row counts,
		/// and clh is the next free output column.
		/// </summary>
		public TMatrix Augment(TNumber[] value)
		{
			TMatrix[] mtrx;
			int colCount = Compose(obj, value, 1, 0, out mtrx);
			TNumber[,] res = new TNumber[mtrx[0].GetLength(0), colCount];
			int ri = 0;
			int clh = 0;
			while (ri < mtrx.Length)
			{
				for (int mci = 0; mci < mtrx[ri].GetLength(1); mci++)
				{
					for (int cli = 0; cli < mtrx[ri].GetLength(0); cli++)
						res[cli, clh] = mtrx[ri][cli, mci];
					clh++;
				}
				ri++;
			}
			return new TMatrix(res);
		}

		/// <summary>
		/// All four bounds are 1-based and are lowered by 1 before TMatrix.Submatrix.
		/// </summary>
		public TNumber Submatrix(int startRow, int endRow, int startCol, int endCol)
		{
			if (this.obj.Type == BaseEntryType.Matrix)
				return (TNumber)((TMatrix)this.obj).Submatrix(startRow - 1, endRow - 1, startCol - 1, endCol - 1);
			throw new GeneralException(Errors.ErrInvalidObjectFormat);
		}

		/// <summary>
		/// Only doubles and fractions are accepted, and a fraction is turned into a double before
		/// TDouble.Mod. For example, 7/2 mod 2 runs as 3.5 mod 2. Every other pair throws
		/// ErrMissingParam.
		/// </summary>
		public TNumber Mod(TNumber value)
		{
			if (this.obj.Type == BaseEntryType.Double)
			{
				TDouble d = (TDouble)this.obj;
				if (value.obj.Type == BaseEntryType.Double)
					return(TNumber)d.Mod((TDouble)value.obj);
				if (value.obj.Type == BaseEntryType.Fraction)
					return (TNumber)d.Mod(new TDouble(value.obj.ToDouble()));
			}
			else if (this.obj.Type == BaseEntryType.Fraction)
			{
				TFraction f = (TFraction)this.obj;
				if (value.obj.Type == BaseEntryType.Double)
					return (TNumber)new TDouble(f.ToDouble()).Mod((TDouble)value.obj);
				if (value.obj.Type == BaseEntryType.Fraction)
					return (TNumber)new TDouble(f.ToDouble()).Mod(new TDouble(value.obj.ToDouble()));
			}
			throw new GeneralException(Errors.ErrMissingParam);
		}

		/// <summary>
		/// Only a unitless double is accepted.
		/// </summary>
		public TNumber Random()
		{
			BaseEntry.FireExceptionIfUnits(this.obj);
			if (this.obj.Type == BaseEntryType.Double)
				return (TNumber)((TDouble)this.obj).Random();
			throw new GeneralException(Errors.ErrMissingParam);
		}

		public TNumber Trunc()
		{
			if (this.obj.Type == BaseEntryType.Double || this.obj.Type == BaseEntryType.Fraction)
				return (TNumber)this.obj.Trunc();
			throw new GeneralException(Errors.ErrMissingParam);
		}

		public TNumber Round(TNumber value)
		{
			return (TNumber)this.obj.Round(value.obj);
		}
		/// <summary>
		/// The rounding type must be a double or fraction, and a fraction is turned into a TDouble;
		/// complex or other types throw ErrTypeMismatch.
		/// </summary>
		public TNumber Round(TNumber value, TNumber type)
		{
			TDouble typeD;
			if (type.obj.Type == BaseEntryType.Double)
				typeD = (TDouble)type.obj;
			else if (type.obj.Type == BaseEntryType.Fraction)
				typeD = new TDouble(type.obj.ToDouble());
			else
				throw new GeneralException(Errors.ErrTypeMismatch);
			return (TNumber)this.obj.Round(value.obj, typeD);
		}

		/// <summary>
		/// Returns a 2×1 column of numerator over denominator. A double or complex value gives
		/// itself over 1, e.g. 3 gives [3; 1], while a fraction 3/4 gives [3; 4]. A matrix or
		/// system throws ErrInvalidParameterType.
		/// </summary>
		public TNumber Numden()
		{
			TMatrix mtr = new TMatrix(new TNumber[2,1]);
			if (this.obj.Type == BaseEntryType.Fraction)
			{
				mtr[0, 0] = (TNumber)((TFraction)this.obj).num;
				mtr[1, 0] = (TNumber)((TFraction)this.obj).den;
			}
			else if (this.obj.Type == BaseEntryType.Double)
			{
				mtr[0, 0] = (TNumber)(TDouble)this.obj;
				mtr[1, 0] = 1;
			}
			else if (this.obj.Type == BaseEntryType.Complex)
			{
				mtr[0, 0] = (TNumber)(TComplex)this.obj;
				mtr[1, 0] = 1;
			}
			else if (this.obj.Type == BaseEntryType.Matrix || this.obj.Type == BaseEntryType.System)
				throw new GeneralException(Errors.ErrInvalidParameterType);

			return (TNumber)mtr;
		}

		/// <summary>
		/// NaN is rejected first. Convert.ToInt32 then rounds to the nearest integer with halves
		/// going to the even one, so 2.5 gives 2 and 3.5 gives 4. A value outside the int range
		/// throws OverflowException.
		/// </summary>
		public int ToInt32()
		{
			double d = obj.ToDouble();
			if (double.IsNaN(d))
				throw new GeneralException(Errors.ErrTypeMismatch);
			return Convert.ToInt32(d);
		}
	}
}
