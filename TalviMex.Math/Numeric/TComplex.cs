/*
 * Represents a complex number as two TInfinity parts, with physical units held on the complex
 * value itself. Com, Sub, Mul, Div and Pow switch on the other operand's BaseEntryType and forward
 * to typed operators or to the Power overloads. The operators build a fresh TComplex and then let
 * the BaseEntry unit helpers set the result's units. Multiplication and division raise the static
 * TInfinity.multiZero flag around their arithmetic, so that flag is state shared with TInfinity.
 * Every power goes through one static Power that works in polar form on doubles; trigonometric and
 * hyperbolic functions are built from exponentials, and their inverses from Ln.
 */
using System;
using TalviMex.Manager;
using TalviMex.Math.Symbolic;

namespace TalviMex.Math.Numeric
{
	public sealed class TComplex : BaseEntry
	{
		#region Fields
		public readonly TInfinity Re;
		public readonly TInfinity Im;
		#endregion

		#region Properties
		public override bool IzZero
		{
			get { return Re.IzZero && Im.IzZero; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Casts the doubles directly and sets no units, so the value keeps whatever units the base
		/// constructor leaves.
		/// </summary>
		public TComplex(double re, double im) : base(BaseEntryType.Complex)
		{
			Re = (TInfinity)re;
			Im = (TInfinity)im;
		}

		/// <summary>
		/// Units come from whichever part is nonzero. For example, 0 + (5 m)i takes metres from the
		/// imaginary part. When both parts are nonzero their units must be MathEqual, otherwise
		/// IncompatibleUnits is thrown. The parts themselves are rebuilt from the raw doubles.
		/// </summary>
		public TComplex(TDouble re, TDouble im) : base(BaseEntryType.Complex)
		{
			if (re == 0)
				Units = im.Units;
			else if (im == 0)
				Units = re.Units;
			else if (!re.Units.MathEqual(im.Units))
				throw new GeneralException(Errors.IncompatibleUnits);
			Re = new TInfinity(new TFraction(re.D));
			Im = new TInfinity(new TFraction(im.D));
		}

		public TComplex(TInfinity re, TInfinity im) : base(BaseEntryType.Complex)
		{
			if (re == 0)
				Units = im.Units;
			else if (im == 0)
				Units = re.Units;
			else if (!re.Units.MathEqual(im.Units))
				throw new GeneralException(Errors.IncompatibleUnits);
			// The part values are copied into new TInfinity objects first; only after that are
			// their units reset to One.
			Re = new TInfinity(re);
			Im = new TInfinity(im);
			// Units live only on the complex value once set here, which keeps Re.Units and
			// Im.Units equal, as the check in Abs requires.
			Re.Units = TalviMex.Math.Symbolic.Constants.One;
			Im.Units = TalviMex.Math.Symbolic.Constants.One;
		}

		public TComplex(TComplex value) : base(BaseEntryType.Complex)
		{
			this.Re = new TInfinity(value.Re);
			this.Im = new TInfinity(value.Im);
			this.Units = value.Units;
		}
		#endregion

		#region Operators
		/// <summary>
		/// Every implicit conversion passes a zero imaginary part, so the constructor takes the
		/// units from the real argument.
		/// </summary>
		public static implicit operator TComplex(double value) { return new TComplex(value, 0); }
		public static implicit operator TComplex(TDouble value) { return new TComplex(value, (TDouble)0); }
		public static implicit operator TComplex(TFraction value) { return new TComplex((TInfinity)value, (TInfinity)0); }
		public static implicit operator TComplex(TInfinity value) { return new TComplex(value, (TInfinity)0); }
		/// <summary>
		/// Unwraps the number held by a TNumber according to its runtime type; any type other than
		/// the four numeric ones throws MathTypeCheckException.
		/// </summary>
		public static implicit operator TComplex(TNumber value)
		{
			switch (value.obj.Type)
			{
				case BaseEntryType.Double:   return (TDouble)value.obj;
				case BaseEntryType.Fraction: return (TFraction)value.obj;
				case BaseEntryType.Infinity: return (TInfinity)value.obj;
				case BaseEntryType.Complex:  return (TComplex)value.obj;
				default: throw new MathTypeCheckException(value.obj.Type, BaseEntryType.Complex);
			}
		}
		/// <summary>
		/// Addition dispatch. For a System operand this value is converted to TSystem first;
		/// unrecognised types fall back to BaseEntry.Com.
		/// </summary>
		public override BaseEntry Com(BaseEntry value)
		{
			switch (value.Type)
			{
				case BaseEntryType.Double:   return (this + (TDouble)value).obj;
				case BaseEntryType.Fraction: return (this + (TFraction)value).obj;
				case BaseEntryType.Infinity: return (this + (TInfinity)value).obj;
				case BaseEntryType.Complex:  return (this + (TComplex)value).obj;
				case BaseEntryType.Matrix:   return (this + (TMatrix)value).obj;
				case BaseEntryType.System:   return ((TSystem)this + (TSystem)value).obj;
				default: return base.Com(value);
			}
		}
		public override BaseEntry Sub(BaseEntry value)
		{
			switch (value.Type)
			{
				case BaseEntryType.Double:   return (this - (TDouble)value).obj;
				case BaseEntryType.Fraction: return (this - (TFraction)value).obj;
				case BaseEntryType.Infinity: return (this - (TInfinity)value).obj;
				case BaseEntryType.Complex:  return (this - (TComplex)value).obj;
				case BaseEntryType.Matrix:   return (this - (TMatrix)value).obj;
				case BaseEntryType.System:   return ((TSystem)this - (TSystem)value).obj;
				default: return base.Sub(value);
			}
		}
		public override BaseEntry Mul(BaseEntry value)
		{
			switch (value.Type)
			{
				case BaseEntryType.Double:   return (this * (TDouble)value).obj;
				case BaseEntryType.Fraction: return (this * (TFraction)value).obj;
				case BaseEntryType.Infinity: return (this * (TInfinity)value).obj;
				case BaseEntryType.Complex:  return (this * (TComplex)value).obj;
				case BaseEntryType.Matrix:   return (this * (TMatrix)value).obj;
				case BaseEntryType.System:   return ((TSystem)this * (TSystem)value).obj;
				default: return base.Mul(value);
			}
		}
		public override BaseEntry Div(BaseEntry value)
		{
			switch (value.Type)
			{
				case BaseEntryType.Double:   return (this / (TDouble)value).obj;
				case BaseEntryType.Fraction: return (this / (TFraction)value).obj;
				case BaseEntryType.Infinity: return (this / (TInfinity)value).obj;
				case BaseEntryType.Complex:  return (this / (TComplex)value).obj;
				case BaseEntryType.Matrix:   return (this / (TMatrix)value).obj;
				case BaseEntryType.System:   return ((TSystem)this / (TSystem)value).obj;
				default: return base.Div(value);
			}
		}
		/// <summary>
		/// An Infinity exponent is converted to a complex exponent. For Matrix and System exponents
		/// this value is converted into that type and its Power method is used.
		/// </summary>
		public override BaseEntry Pow(BaseEntry value)
		{
			switch (value.Type)
			{
				case BaseEntryType.Double:   return Power((TDouble)value).obj;
				case BaseEntryType.Fraction: return Power((TFraction)value).obj;
				case BaseEntryType.Infinity: return Power((TComplex)(TInfinity)value).obj;
				case BaseEntryType.Complex:  return Power((TComplex)value).obj;
				case BaseEntryType.Matrix:   return ((TMatrix)this).Power((TNumber)value).obj;
				case BaseEntryType.System:   return ((TSystem)this).Power((TSystem)value).obj;
				default: return base.Pow(value);
			}
		}

		public static TNumber operator +(TComplex c1, TComplex c2)
		{
			// Parts are added component by component, and ComUnits then decides the units of c
			// from both operands.
			TComplex c = new TComplex((TInfinity)(c1.Re + c2.Re), (TInfinity)(c1.Im + c2.Im));
			BaseEntry.ComUnits(c1, c2, c);
			return c;
		}
		public static TNumber operator -(TComplex c1, TComplex c2)
		{
			TComplex c = new TComplex((TInfinity)(c1.Re - c2.Re), (TInfinity)(c1.Im - c2.Im));
			BaseEntry.ComUnits(c1, c2, c);
			return c;
		}
		public static TNumber operator *(TComplex c1, TComplex c2)
		{
			// The flag must stay set while the TInfinity products below are evaluated, and it is
			// cleared only after the units are combined.
			TInfinity.multiZero = true;
			// (a+bi)(c+di) = (ac−bd) + (ad+bc)i; for example, (1+2i)(3+4i) gives 3−8 = −5 and 4+6
			// = 10, so −5+10i.
			TComplex c = new TComplex((TInfinity)(c1.Re * c2.Re - c1.Im * c2.Im), (TInfinity)(c1.Re * c2.Im + c2.Re * c1.Im));
			BaseEntry.MulUnits(c1, c2, c);
			TInfinity.multiZero = false;
			return c;
		}
		public static TNumber operator /(TComplex c1, TComplex c2)
		{
			TInfinity.multiZero = true;
			// Multiplies by the conjugate of the divisor: for (1+2i)/(3+4i) the real part is
			// (3+8)/25 = 0.44 and the imaginary part is (3·2 − 1·4)/25 = 0.08.
			TComplex c = new TComplex((TInfinity)((c1.Re * c2.Re + c1.Im * c2.Im) / (c2.Re * c2.Re + c2.Im * c2.Im)),
			                          (TInfinity)((c2.Re * c1.Im - c1.Re * c2.Im) / (c2.Re * c2.Re + c2.Im * c2.Im)));
			BaseEntry.DivUnits(c1, c2, c);
			TInfinity.multiZero = false;
			return c;
		}

		public static bool operator ==(TComplex c1, TComplex c2)
		{
			// Two null references compare equal, and a single null compares unequal; otherwise
			// both parts and the units must match.
			if (((object)c1 == null) || ((object)c2 == null))
				return ((object)c1 == null) == ((object)c2 == null);
			return c1.Re == c2.Re && c1.Im == c2.Im && c1.Units == c2.Units;
		}
		public static bool operator !=(TComplex c1, TComplex c2)
		{
			return !(c1 == c2);
		}
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Numerators and denominators let the code test for exact zeros and choose roots, while
		/// the double copies carry the actual computation. The base units are raised to the
		/// exponent, which is converted into a symbolic term.
		/// </summary>
		public static TNumber Power(MItem units, double valueAbs,
		                            double thisRenum, double thisReden,
		                            double thisImnum, double thisImden,
		                            double powerRenum, double powerReden, double powerImnum,
		                            BaseEntry valueobj,
		                            double thisRe, double thisIm,
		                            double powerRe, double powerIm)
		{
			// Zero raised to a negative real exponent throws. Zero raised to any other nonzero
			// exponent gives 0. Zero raised to zero falls through to the next check and gives 1.
			if (thisRenum == 0 && thisImnum == 0 && powerRenum < 0)
				throw new GeneralException(Errors.NegativePositiveException);
			else if (thisRenum == 0 && thisImnum == 0)
				if (powerRenum != 0 || powerImnum != 0)
					return 0;
			if (powerRenum == 0 && powerImnum == 0)
				return 1;

			double ln = System.Math.Log(valueAbs);
			MItem mi = Converter.ToMItem(valueobj.ToTerms());
			MItem unitsPower = units ^ mi;

			// For a real base and a real exponent whose modulus logarithm is infinite, the code
			// falls back to Math.Pow on the real parts.
			if (Double.IsInfinity(ln) && thisImnum == 0 && powerImnum == 0)
				return new TDouble(System.Math.Pow(thisRe, powerRe)) {Units = unitsPower} ;

			double x = thisRe;
			double y = thisIm;
			double a = powerRe;
			double b = powerIm;
			// The result modulus is r = |base|^a · e^(−b·w), where w is the base angle from Atan2
			// and a+bi is the exponent.
			double z = Abs(x, y);
			double w = System.Math.Atan2(y, x);
			double r = System.Math.Pow(z, a) * System.Math.Pow(System.Math.E, -b * w);
			double phi = Arg(thisRenum, thisReden, thisImnum, thisImden);
			
			// A real exponent whose denominator is below 100 makes k equal to that denominator,
			// one slot per root branch. Anything else gives a single branch, and the clamp keeps k
			// at 1 or more.
			int k = 1;
			if (b == 0 && powerReden < 100)
				k = Convert.ToInt32(powerReden);
			if (k < 1)
				k = 1;

			TComplex[] result = new TComplex[k];
			for (int j = 0; j < k; j++)
			{
				double twoPiJ = 2 * System.Math.PI * j;
				double theta = b * ln;
				// Branch j uses the angle phi + 2πj.
				double angle = phi + twoPiJ;
				if (angle != 0)
				{
					// This adds a·angle reduced by whole turns, since a/temp = a·angle/π and temp2
					// truncates a·angle/2π. For example, a = 1/2 and angle = π give temp = 1 and
					// temp2 = 0, so theta gains π/2.
					double temp = System.Math.PI / angle;
					int temp2 = (int)(a / (2 * temp));
					theta += (a / temp - 2 * temp2) * System.Math.PI;
				}

				// Rounding to 15 places turns values such as cos(π/2) ≈ 6e-17 into exactly 0, so
				// (−1)^(1/2) yields q = 0, v = 1 and the result i.
				double q = System.Math.Round(System.Math.Cos(theta), 15);
				double v = System.Math.Round(System.Math.Sin(theta), 15);

				// The first branch with no imaginary part is returned at once as a real double or
				// fraction that carries the powered units.
				if (r * v == 0)
				{
					TNumber res = TNumber.DoubleOrFraction(r * q);
					res.obj.Units = unitsPower;
					return res;
				}
				result[j] = new TComplex(r * q, r * v) {Units = unitsPower};
			}
			// Because k is at least 1, the j = 0 branch (i in the example above) is the value
			// returned; later branches fill result but are not used.
			if (k > 0)
				return result[0];
			else
				throw new GeneralException(Errors.ZeroPower);
		}

		/// <summary>
		/// Exponents with infinite parts are rejected, and the exponent is passed to
		/// FireExceptionIfUnits. Then both the fraction and double forms go to the static Power.
		/// </summary>
		public TNumber Power(TComplex value)
		{
			if (Re.inf != InfType.val || Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			FireExceptionIfUnits(value);
			return Power(Units, Abs().obj.ToDouble(),
			             Re.num.D, Re.den.D, Im.num.D, Im.den.D,
			             value.Re.num.D, value.Re.den.D, value.Im.num.D,
			             value,
			             Re.ToDouble(), Im.ToDouble(), value.Re.ToDouble(), value.Im.ToDouble());
		}

		public TNumber Power(TFraction value)
		{
			if (Re.inf != InfType.val || Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			FireExceptionIfUnits(value);
			return Power(Units, Abs().obj.ToDouble(),
			             Re.num.D, Re.den.D, Im.num.D, Im.den.D,
			             value.num.D, value.den.D, 0,
			             value,
			             Re.ToDouble(), Im.ToDouble(), value.ToDouble(), 0);
		}

		/// <summary>
		/// A double exponent is passed with denominator 1, so only one branch is computed.
		/// </summary>
		public TNumber Power(TDouble value)
		{
			if (Re.inf != InfType.val || Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			FireExceptionIfUnits(value);
			return Power(Units, Abs().obj.ToDouble(),
			             Re.num.D, Re.den.D, Im.num.D, Im.den.D,
			             value.D, 1, 0,
			             value,
			             Re.ToDouble(), Im.ToDouble(), value.D, 0);
		}

		public TNumber xy2pol()
		{
			// Treats Re as x and Im as y, each converted to a complex value with a zero imaginary
			// part.
			TComplex re = (TComplex)Re;
			TComplex im = (TComplex)Im;
			return re.xy2pol(im);
		}

		/// <summary>
		/// Both arguments must be real. Returns the pair [modulus, argument] of x + iy; for
		/// example, x = 3 and y = 4 give [5, atan(4/3) ≈ 0.927].
		/// </summary>
		public TNumber xy2pol(TComplex value)
		{
			if (Im.num.D != 0 || value.Im.num.D != 0)
				throw new GeneralException(Errors.IncorrectArg);
			TComplex cplx = new TComplex(this.Re, value.Re);
			return new TSystem(new TNumber[2] {cplx.Abs(), (TNumber)cplx.Arg()});
		}

		/// <summary>
		/// This value is the radius and value is the angle; the result is the pair [r·cos θ, r·sin
		/// θ].
		/// </summary>
		public TNumber pol2xy(TComplex value)
		{
			if (Im.num.D != 0 || value.Im.num.D != 0)
				throw new GeneralException(Errors.IncorrectArg);

			return new TSystem(new TNumber[2] {(TNumber)this * (TNumber)value.Cos(),
			                                   (TNumber)this * (TNumber)value.Sin()});
		}

		#region Trigonometric
		public override BaseEntry Sin()
		{
			if (Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			TComplex cplx = this;
			// With w = Constants.EI raised to this value, the sine is (w − 1/w)/(2i).
			TComplex exp = (TComplex)Constants.EI.Power(cplx);
			return ((exp - (TComplex)((TComplex)1 / exp)) / ((TComplex)2 * new TComplex(0, 1))).obj;
		}
		public override BaseEntry Cos()
		{
			if (Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			TComplex cplx = this;
			TComplex exp = (TComplex)Constants.EI.Power(cplx);
			// The cosine is (w + 1/w)/2, with the same w.
			return ((exp + (TComplex)((TComplex)1 / exp)) / (TNumber)2).obj;
		}
		public override BaseEntry Tan()
		{
			if (Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			TComplex cplx = this;
			TComplex exp = (TComplex)Constants.EI.Power(cplx);
			// The tangent is (w² − 1)/(i(w² + 1)).
			return ((exp * exp - (TNumber)1) / (new TComplex(0, 1) * (TComplex)((TComplex)(exp * exp) + (TComplex)1))).obj;
		}
		public override BaseEntry Cot()
		{
			if (Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			TComplex cplx = this;
			TComplex exp = (TComplex)Constants.EI.Power(cplx);
			// The cotangent is i(1 + 2/(w² − 1)), which equals i(w² + 1)/(w² − 1).
			return (new TComplex(0, 1) * (TComplex)((TNumber)1 + (TNumber)2 / (exp * exp - (TNumber)1))).obj;
		}
		public TNumber ASin()
		{
			// Real arguments strictly inside (−1, 1) use Math.Asin. Others, including ±1, take the
			// path −i·ln(iz + √(1−z²)).
			if (Im.num == 0 && System.Math.Abs(Re.ToDouble()) < 1.0)
				return System.Math.Asin(Re.ToDouble());
			TComplex sqrt = (TComplex)(new TComplex(0, 1) * this + new TComplex((TComplex)((TNumber)1 - this * this)).Power(new TFraction(1, 2)));
			return (TNumber)new TComplex(0, -1) * (TNumber)sqrt.Ln();
		}
		public TNumber ACos()
		{
			if (Im.num == 0 && System.Math.Abs(Re.ToDouble()) < 1.0)
				return System.Math.Acos(Re.ToDouble());
			// The inverse cosine is −i·ln(z + i√(1−z²)), used for any argument outside the real
			// range (−1, 1).
			TComplex sqrt = (TComplex)((TNumber)this + (TNumber)(new TComplex(0, 1)) * new TComplex((TComplex)((TNumber)1 - this * this)).Power(new TFraction(1, 2)));
			return (TNumber)new TComplex(0, -1) * (TNumber)sqrt.Ln();
		}
		public TNumber ATan()
		{
			if (Im.num == 0)
				return System.Math.Atan(Re.ToDouble());
			TNumber first = new TComplex(0, 1) * this;
			// Computes (1 + iz)/(1 − iz) and multiplies its logarithm by −i/2.
			TNumber f = new TDouble(1).Com(first.obj).Div(new TDouble(1).Sub(first.obj));
			return new TComplex((TInfinity)0, (TInfinity)new TFraction(-1, 2)).Mul(f.Ln().obj);
		}
		public TNumber ATan2(TComplex y)
		{
			if (Im.num == 0 && y.Im.num == 0)
				return System.Math.Atan2(Re.ToDouble(), y.Re.ToDouble());
			return (this / y).ATan();
		}
		public TNumber ACot()
		{
			// The inverse cotangent is taken as π/2 − atan(z).
			return new TDouble(System.Math.PI / 2).Sub(ATan().obj);
		}

		#region Hyperbolic

		public TNumber SinH()
		{
			// Real arguments use Math.Sinh and keep this value's units; complex ones use (e^z −
			// e^−z)/2.
			if (Im.num == 0)
				return new TDouble(System.Math.Sinh(Re.ToDouble())) {Units = Units};
			TComplex cplx = this;
			BaseEntry exp = (new TDouble(System.Math.E)).Pow(cplx);
			BaseEntry inv = (new TDouble(1)).Div(exp);
			return exp.Sub(inv).Div(new TDouble(2));
		}
		public TNumber CosH()
		{
			if (Im.num == 0)
				return new TDouble(System.Math.Cosh(Re.ToDouble())) {Units = Units};
			TComplex cplx = this;
			BaseEntry exp = (new TDouble(System.Math.E)).Pow(cplx);
			BaseEntry inv = (new TDouble(1)).Div(exp);
			return exp.Com(inv).Div(new TDouble(2));
		}
		public TNumber TanH()
		{
			if (Im.num == 0)
				return new TDouble(System.Math.Tanh(Re.ToDouble())) {Units = Units};
			TComplex cplx = this;
			BaseEntry exp = (new TDouble(System.Math.E)).Pow(cplx);
			BaseEntry inv = (new TDouble(1)).Div(exp);
			return exp.Sub(inv).Div(exp.Com(inv));
		}
		/// <summary>
		/// No real shortcut here: the hyperbolic cotangent is always (e^z + e^−z)/(e^z − e^−z).
		/// </summary>
		public TNumber CotH()
		{
			TComplex cplx = this;
			BaseEntry exp = (new TDouble(System.Math.E)).Pow(cplx);
			BaseEntry inv = (new TDouble(1)).Div(exp);
			return exp.Com(inv).Div(exp.Sub(inv));
		}
		public TNumber ASinH()
		{
			// Inverse hyperbolic sine as ln(z + √(z² + 1)).
			return ((TNumber)Com(Mul(this).Com(new TDouble(1)).Pow(new TFraction(1, 2)))).Ln().obj;
		}
		public TNumber ACosH()
		{
			// Inverse hyperbolic cosine as ln(z + √(z² − 1)).
			return ((TNumber)Com(new TComplex((TComplex)(this * this - (TNumber)1)).Power(new TFraction(1, 2)).obj)).Ln();
		}
		public TNumber ATanH()
		{
			// Uses ln(√(1 − z²)/(1 − z)), which equals ½·ln((1 + z)/(1 − z)).
			return (((TNumber)1 - this * this).obj.Pow(new TFraction(1, 2)) / ((TComplex)1 - this)).Ln();
		}
		public TNumber ACotH()
		{
			// Inverse hyperbolic cotangent as ½·ln((z + 1)/(z − 1)).
			TComplex cplx = (TComplex)((this + (TComplex)1) / (this - (TComplex)1));
			return new TFraction(1, 2).Mul(cplx.Ln());
		}
		#endregion	//Hyperbolic

		#endregion	//Trigonometric

		public TNumber Abs()
		{
			if (!Re.Units.MathEqual(Im.Units))
				throw new GeneralException(Errors.IncompatibleUnits);
			return new TDouble(Abs(Re.ToDouble(), Im.ToDouble())) {Units = Units};
		}
		/// <summary>
		/// Divides by the larger magnitude before squaring so that the squares cannot overflow. For
		/// 3 and 4, temp = 0.75 and the result is 4·√1.5625 = 5. Two zeros return 0 through the y1
		/// == 0 branch.
		/// </summary>
		private static double Abs(double re, double im)
		{
			double x1 = System.Math.Abs(re);
			double y1 = System.Math.Abs(im);
			double temp;
			if (x1 > y1)
			{
				temp = y1 / x1;
				return x1 * System.Math.Sqrt(1 + temp*temp);
			}
			if (y1 == 0)
				return x1;
			temp = x1 / y1;
			return y1 * System.Math.Sqrt(1 + temp*temp);
		}

		public double Arg()
		{
			return Arg(Re.num.D, Re.den.D, Im.num.D, Im.den.D);
		}
		/// <summary>
		/// Works from fraction parts: im/re equals imnum·reden/(imden·renum). Zero throws ArgNull,
		/// and a zero real part gives ±π/2. A negative real part shifts atan by ±π; for example, −1
		/// + i gives π − π/4 = 3π/4.
		/// </summary>
		public static double Arg(double thisRenum, double thisReden,
		                         double thisImnum, double thisImden)
		{
			if (thisRenum == 0 && thisImnum == 0)
				throw new GeneralException(Errors.ArgNull);
			if (thisRenum == 0)
				return System.Math.Sign(thisImnum) * System.Math.PI / 2;
			if (thisRenum > 0)
				return System.Math.Atan2(thisImnum * thisReden, thisImden * thisRenum);
			if (thisImnum >= 0)
				return System.Math.PI + System.Math.Atan(thisImnum * thisReden / (thisImden * thisRenum));
			return System.Math.Atan(thisImnum * thisReden / (thisImden * thisRenum)) - System.Math.PI;
		}

		public TComplex Ln()
		{
			if (this == (TComplex)0)
				throw new GeneralException(Errors.Logarithm);
			if (Im.inf != InfType.val)
				throw new GeneralException(Errors.ImaginaryComplex);
			// An infinite real part is handed to TInfinity.Ln; otherwise the result is ln|z| +
			// i·arg(z).
			if (Re.inf != InfType.val)
				return (TComplex)Re.Ln();
			return new TComplex(System.Math.Log(Abs().obj.ToDouble()), Arg());
		}

		public TComplex Log(TComplex Base)
		{
			if (this == (TComplex)0)
				throw new GeneralException(Errors.Logarithm);
			if (Base == (TComplex)0)
				throw new GeneralException(Errors.Log0Base);
			if (Base == (TComplex)1)
				throw new GeneralException(Errors.Log1Base);
			// Change of base: ln(this)/ln(Base), after ruling out zero arguments and the bases 0
			// and 1.
			return (TComplex)(TNumber)this.Ln().Div(Base.Ln());
		}

		#region BaseEntry Methods
		public override BaseEntry Clone()
		{
			return new TNumber(this).obj;
		}

		public override double ToDouble()
		{
			// A complex value with a nonzero imaginary part has no real equivalent, so it reports
			// NaN.
			if (Im.ToDouble() != 0.0)
				return Double.NaN;
			return Re.ToDouble();
		}
		
		#region ToString
		private string AppendUnits(string expression, string units)
		{
			if (string.IsNullOrEmpty(units))
				return expression;
			return "(" + expression + ")" + units;
		}
		public override string ToString(int decimalPlaces, int exponentialThreshold,
		                                FractionsType fractionType, bool trailingZeros,
		                                bool significantDigits, MidpointRounding rounding)
		{
			string re = Re.ToString(decimalPlaces, exponentialThreshold,
			                        fractionType, trailingZeros,
			                        significantDigits, rounding);
			string im = Im.ToString(decimalPlaces, exponentialThreshold,
			                        fractionType, trailingZeros,
			                        significantDigits, rounding);
			// The branches compare the formatted text, so a part that rounds to "0" counts as
			// absent. For example, re "2" and im "-3" give 2-3*i, and "1" or "-1" print as a bare
			// i. Only the two-part form is wrapped in parentheses before the units, and all-zero
			// output drops the units.
			if (re != "0" && im != "0")
			{
				if (im == "-1") return AppendUnits(re + "-i", GetUnitsAppender());
				if (im == "1")  return AppendUnits(re + "+i", GetUnitsAppender());
				else
				{
					if (im.StartsWith("-")) return AppendUnits(re + im + "*i", GetUnitsAppender());
					return AppendUnits(re + "+" + im + "*i", GetUnitsAppender());
				}
			}
			else if (re == "0" && im != "0")
			{
				if (im == "-1") return "-i" + GetUnitsAppender();
				if (im == "1")  return "i" + GetUnitsAppender();
				return im + "*i" + GetUnitsAppender();
			}
			else if (im == "0" && re != "0")
				return re + GetUnitsAppender();
			else return "0";
		}
		#endregion //ToString
		#endregion //BaseEntry methods
	}
}
