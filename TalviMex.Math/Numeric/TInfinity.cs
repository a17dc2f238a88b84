/*
 * Represents an extended real number: either a finite fraction (num over den) or positive or
 * negative infinity, with inf telling which. The arithmetic entry points (Com, Sub, Mul, Div, Pow,
 * Gt, Lt) dispatch on the other operand's BaseEntryType. Real operands are converted to TInfinity
 * and go through the static operator tables, while complex, matrix and system operands promote
 * this value to those types instead. The tables handle the infinite cases themselves, throw
 * GeneralException(InfiniteNumber) for indeterminate forms, and hand finite pairs to TFraction,
 * then combine units on the result. The static multiZero flag is shared by all instances and
 * decides whether infinity times zero yields 0 or throws.
 */
using System;
using TalviMex.Manager;
using TalviMex.Math.Symbolic;

namespace TalviMex.Math.Numeric
{
	#region Class
	/// <summary>
	/// An instance is either finite, holding num and den with inf set to val, or an infinity with
	/// inf set to infPos or infNeg; the infinity constructor leaves num and den null, so code that
	/// reads them checks inf first.
	/// </summary>
	public sealed class TInfinity : BaseEntry
	{
		public readonly TDouble num;
		public readonly TDouble den;
		public readonly InfType inf;
		/// <summary>
		/// Process-wide switch read by the multiplication operator: when true, an infinity times a
		/// finite zero yields 0; when false the same product throws InfiniteNumber.
		/// </summary>
		public static bool multiZero;
		/// <summary>
		/// Infinities never count as zero; a finite value is zero when its numerator is.
		/// </summary>
		public override bool IzZero { get { return this.inf == InfType.val && this.num.IzZero; } }

		/// <summary>
		/// Builds a bare infinity with no numerator or denominator; Units are not set here.
		/// </summary>
		public TInfinity(InfType inf):base(BaseEntryType.Infinity)
		{
			this.num = null;
			this.den = null;
			this.inf = inf;
		}

		/// <summary>
		/// Wraps a finite fraction, taking its numerator, denominator and units.
		/// </summary>
		public TInfinity(TFraction d):base(BaseEntryType.Infinity)
		{
			this.num = d.num;
			this.den = d.den;
			this.inf = InfType.val;
			this.Units = d.Units;
		}

		public TInfinity(TInfinity d):base(BaseEntryType.Infinity)
		{
			this.num = d.num;
			this.den = d.den;
			this.inf = d.inf;
			this.Units = d.Units;
		}

		#region Conversions
		/// <summary>
		/// Real conversions always produce a finite entry: a double goes through TFraction's double
		/// constructor, and a TDouble becomes the fraction value over 1.
		/// </summary>
		public static implicit operator TInfinity(double value) { return new TInfinity(new TFraction(value)); }
		public static implicit operator TInfinity(TDouble value) { return new TInfinity(new TFraction(value, 1)); }
		public static implicit operator TInfinity(TFraction value) { return new TInfinity(value); }

		/// <summary>
		/// Unwraps a TNumber holding a double, fraction or infinity; any other payload, such as a
		/// complex value, throws MathTypeCheckException naming the actual and the expected type.
		/// </summary>
		public static implicit operator TInfinity(TNumber value) 
		{
			switch (value.obj.Type) 
			{
				case BaseEntryType.Double: 
					return (TInfinity)(TDouble)value.obj;
				case BaseEntryType.Fraction: 
					return (TInfinity)(TFraction)value.obj;
				case BaseEntryType.Infinity: 
					return (TInfinity)value.obj;
				default: 
					throw new MathTypeCheckException(value.obj.Type, BaseEntryType.Infinity);
			}
		}
		#endregion

		#region Operators
		#region General
		/// <summary>
		/// Addition dispatch: real operands are converted to TInfinity and use the + table below;
		/// complex, matrix and system operands promote this value to TComplex or TSystem and use
		/// those types' operators; unknown types fall back to BaseEntry.
		/// </summary>
		public override BaseEntry Com(BaseEntry value)
		{
			 switch (value.Type) 
			 {
				 case BaseEntryType.Double:
					 return (this + (TInfinity)(TDouble)value).obj;
				 case BaseEntryType.Fraction:
					 return (this + (TInfinity)(TFraction)value).obj;
				 case BaseEntryType.Infinity:
					 return (this + (TInfinity)value).obj;
				 case BaseEntryType.Complex:
					 return ((TComplex)this + (TComplex)value).obj;
				 case BaseEntryType.Matrix:
					 return ((TComplex)this + (TMatrix)value).obj;
				 case BaseEntryType.System:
					 return ((TSystem)this + (TSystem)value).obj;
				 default:
					 return base.Com(value);
			 }
		}

		/// <summary>
		/// Same dispatch as Com, routed to the - table.
		/// </summary>
		public override BaseEntry Sub(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return (this - (TInfinity)(TDouble)value).obj;
				case BaseEntryType.Fraction:
					return (this - (TInfinity)(TFraction)value).obj;
				case BaseEntryType.Infinity:
					return (this - (TInfinity)value).obj;
				case BaseEntryType.Complex:
					return ((TComplex)this - (TComplex)value).obj;
				case BaseEntryType.Matrix:
					return ((TComplex)this - (TMatrix)value).obj;
				case BaseEntryType.System:
					return ((TSystem)this - (TSystem)value).obj;
				default:
					return base.Sub(value);
			}
		}

		/// <summary>
		/// Same dispatch as Com, routed to the * table, where multiZero can apply.
		/// </summary>
		public override BaseEntry Mul(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return (this * (TInfinity)(TDouble)value).obj;
				case BaseEntryType.Fraction:
					return (this * (TInfinity)(TFraction)value).obj;
				case BaseEntryType.Infinity:
					return (this * (TInfinity)value).obj;
				case BaseEntryType.Complex:
					return ((TComplex)this * (TComplex)value).obj;
				case BaseEntryType.Matrix:
					return ((TComplex)this * (TMatrix)value).obj;
				case BaseEntryType.System:
					return ((TSystem)this * (TSystem)value).obj;
				default:
					return base.Mul(value);
			}
		}

		/// <summary>
		/// Same dispatch as Com, routed to the / table.
		/// </summary>
		public override BaseEntry Div(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return (this / (TInfinity)(TDouble)value).obj;
				case BaseEntryType.Fraction:
					return (this / (TInfinity)(TFraction)value).obj;
				case BaseEntryType.Infinity:
					return (this / (TInfinity)value).obj;
				case BaseEntryType.Complex:
					return ((TComplex)this / (TComplex)value).obj;
				case BaseEntryType.Matrix:
					return ((TComplex)this / (TMatrix)value).obj;
				case BaseEntryType.System:
					return ((TSystem)this / (TSystem)value).obj;
				default:
					return base.Div(value);
			}
		}

		/// <summary>
		/// Real exponents go to Power below; for complex, matrix and system exponents this value is
		/// cast to that type and that type's Power is used.
		/// </summary>
		public override BaseEntry Pow(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return this.Power((TDouble)value).obj;
				case BaseEntryType.Fraction:
					return this.Power((TFraction)value).obj;
				case BaseEntryType.Infinity:
					return this.Power((TInfinity)value).obj;
				case BaseEntryType.Complex:
					return ((TComplex)this).Power((TComplex)value).obj;
				case BaseEntryType.Matrix:
					return ((TMatrix)this).Power((TMatrix)value).obj;
				case BaseEntryType.System:
					return ((TSystem)this).Power((TSystem)value).obj;
				default:
					return base.Pow(value);
			}
		}

		/// <summary>
		/// Only real operands are ordered here; every other type falls back to BaseEntry.Gt.
		/// </summary>
		public override bool Gt(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return this > (TInfinity)(TDouble)value;
				case BaseEntryType.Fraction:
					return this > (TInfinity)(TFraction)value;
				case BaseEntryType.Infinity:
					return this > (TInfinity)value;
				default:
					return base.Gt(value);
			}
		}

		/// <summary>
		/// Same real-only dispatch as Gt, using the &lt; table.
		/// </summary>
		public override bool Lt(BaseEntry value)
		{
			switch (value.Type) 
			{
				case BaseEntryType.Double:
					return this < (TInfinity)(TDouble)value;
				case BaseEntryType.Fraction:
					return this < (TInfinity)(TFraction)value;
				case BaseEntryType.Infinity:
					return this < (TInfinity)value;
				default:
					return base.Lt(value);
			}
		}
		#endregion

		#region TInfinity
		#region Com
		/// <summary>
		/// Sum table: opposite infinities, in either order, are indeterminate and throw
		/// InfiniteNumber; an infinity absorbs any finite value; two finite values are added as
		/// fractions. Units are combined afterwards on the result's payload, so an infinite result
		/// carries units too.
		/// </summary>
		public static TNumber operator +(TInfinity c1, TInfinity c2)
		{
			TNumber ret = null;

			if (c1.inf == InfType.infPos)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TInfinity(InfType.infPos);
				}
				else if (c2.inf == InfType.infNeg)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TInfinity(InfType.infPos);
				}
			}
			else if (c1.inf == InfType.infNeg)
			{
				if (c2.inf == InfType.infPos)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TInfinity(InfType.infNeg);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TInfinity(InfType.infNeg);
				}
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TInfinity(InfType.infPos);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TInfinity(InfType.infNeg);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TFraction(c1.num, c1.den).Com(new TFraction(c2.num, c2.den));
				}
			}

			ComUnits(c1, c2, ret.obj);
			return ret;
		}
		#endregion

		#region Sub
		/// <summary>
		/// Difference table: like-signed infinities (∞ - ∞ and -∞ - -∞) throw; a finite value minus
		/// +∞ is -∞ and minus -∞ is +∞, so 5 - ∞ gives -∞.
		/// </summary>
		public static TNumber operator -(TInfinity c1, TInfinity c2)
		{
			TNumber ret = null;

			if (c1.inf == InfType.infPos)
			{
				if (c2.inf == InfType.infPos)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TNumber(InfType.infPos);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TNumber(InfType.infPos);
				}
			}
			else if (c1.inf == InfType.infNeg)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TNumber(InfType.infNeg);
				}
				else if (c2.inf == InfType.infNeg)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TNumber(InfType.infNeg);
				}
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TNumber(InfType.infNeg);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TNumber(InfType.infPos);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TFraction(c1.num, c1.den).Sub(new TFraction(c2.num, c2.den));
				}
			}

			ComUnits(c1, c2, ret.obj);
			return ret;
		}
		#endregion

		#region Mul
		/// <summary>
		/// Product table: the signs of two infinities multiply as usual. For an infinity times a
		/// finite value, the sign of the finite operand's numerator picks the result's sign, so -∞
		/// * -3 gives +∞. A finite zero factor yields 0 when multiZero is set and otherwise throws.
		/// Units go through MulUnits.
		/// </summary>
		public static TNumber operator *(TInfinity c1, TInfinity c2)
		{
			TNumber ret = null;

			if (c1.inf == InfType.infPos)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TNumber(InfType.infPos);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TNumber(InfType.infNeg);
				}
				else if (c2.inf == InfType.val)
				{
					if (c2.num.D == 0)
					{
						if (multiZero)
						{
							ret = (TDouble)0;
						}
						else
						{
							throw new GeneralException(Errors.InfiniteNumber);
						}
					}
					else
					{
						ret = new TNumber(c2.num.D > 0 ? InfType.infPos : InfType.infNeg);
					}
				}
			}
			else if (c1.inf == InfType.infNeg)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = new TNumber(InfType.infNeg);
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = new TNumber(InfType.infPos);
				}
				else if (c2.inf == InfType.val)
				{
					if (c2.num.D == 0)
					{
						if (multiZero)
						{
							ret = (TDouble)0;
						}
						else
						{
							throw new GeneralException(Errors.InfiniteNumber);
						}
					}
					else
					{
						ret = new TNumber(c2.num.D > 0 ? InfType.infNeg : InfType.infPos);
					}
				}
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					if (c1.num.D == 0)
					{
						if (multiZero)
						{
							ret = (TDouble)0;
						}
						else
						{
							throw new GeneralException(Errors.InfiniteNumber);
						}
					}
					else
					{
						ret = new TNumber(c1.num.D > 0 ? InfType.infPos : InfType.infNeg);
					}
				}
				else if (c2.inf == InfType.infNeg)
				{
					if (c1.num.D == 0)
					{
						if (multiZero)
						{
							ret = (TDouble)0;
						}
						else
						{
							throw new GeneralException(Errors.InfiniteNumber);
						}
					}
					else
					{
						ret = new TNumber(c1.num.D > 0 ? InfType.infNeg : InfType.infPos);
					}
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TFraction(c1.num, c1.den).Mul(new TFraction(c2.num, c2.den));
				}
			}

			MulUnits(c1, c2, ret.obj);
			return ret;
		}
		#endregion

		#region Div
		/// <summary>
		/// Quotient table: an infinity over an infinity throws whatever the signs, and a finite
		/// value over either infinity is 0. For an infinity over a finite value only the divisor's
		/// numerator is tested: +∞ over a zero or positive value gives +∞, while -∞ gives +∞ for
		/// any divisor that is not positive, so -∞ / 0 yields +∞.
		/// </summary>
		public static TNumber operator /(TInfinity c1, TInfinity c2) 
		{
			TNumber ret = null;

			if (c1.inf == InfType.infPos)
			{
				if (c2.inf == InfType.infPos)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.infNeg)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TNumber(c2.num.D >= 0 ? InfType.infPos : InfType.infNeg);
				}
			}
			else if (c1.inf == InfType.infNeg)
			{
				if (c2.inf == InfType.infPos)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.infNeg)
				{
					throw new GeneralException(Errors.InfiniteNumber);
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TNumber(c2.num.D > 0 ? InfType.infNeg : InfType.infPos);
				}
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					ret = (TDouble)0;
				}
				else if (c2.inf == InfType.infNeg)
				{
					ret = (TDouble)0;
				}
				else if (c2.inf == InfType.val)
				{
					ret = new TFraction(c1.num, c1.den).Div(new TFraction(c2.num, c2.den));
				}
			}

			DivUnits(c1, c2, ret.obj);
			return ret;
		}
		#endregion

		#region Comparation
		/// <summary>
		/// Units are checked first, so comparing values with different units throws
		/// UnitsIncompatibility even when one side is infinite. +∞ is greater than everything but
		/// +∞, -∞ is greater than nothing, and finite pairs compare as fractions.
		/// </summary>
		public static bool operator >(TInfinity c1, TInfinity c2)
		{
			if (!c1.Units.MathEqual(c2.Units))
			{
				throw new GeneralException(Errors.UnitsIncompatibility);
			}

			if (c1.inf == InfType.infPos)
			{
				if (c2.inf == InfType.infPos)
				{
					return false;
				}
				else if (c2.inf == InfType.infNeg)
				{
					return true;
				}
				else if (c2.inf == InfType.val)
				{
					return true;
				}
			}
			else if (c1.inf == InfType.infNeg)
			{
				return false;
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					return false;
				}
				else if (c2.inf == InfType.infNeg)
				{
					return true;
				}
				else if (c2.inf == InfType.val)
				{
					return new TFraction(c1.num, c1.den) > new TFraction(c2.num, c2.den);
				}
			}

			// Reached only when an inf value matches none of the branches above.
			throw new GeneralException(Errors.InfiniteNumber);
		}

		/// <summary>
		/// Mirror of &gt;: -∞ is less than everything except -∞, +∞ is less than nothing, and
		/// finite pairs compare as fractions.
		/// </summary>
		public static bool operator <(TInfinity c1, TInfinity c2)
		{
			if (!c1.Units.MathEqual(c2.Units))
			{
				throw new GeneralException(Errors.UnitsIncompatibility);
			}

			if (c1.inf == InfType.infPos)
			{
				return false;
			}
			else if (c1.inf == InfType.infNeg)
			{
				if (c2.inf == InfType.infPos)
				{
					return true;
				}
				else if (c2.inf == InfType.infNeg)
				{
					return false;
				}
				else if (c2.inf == InfType.val)
				{
					return true;
				}
			}
			else if (c1.inf == InfType.val)
			{
				if (c2.inf == InfType.infPos)
				{
					return true;
				}
				else if (c2.inf == InfType.infNeg)
				{
					return false;
				}
				else if (c2.inf == InfType.val)
				{
					return new TFraction(c1.num, c1.den) < new TFraction(c2.num, c2.den);
				}
			}

			throw new GeneralException(Errors.InfiniteNumber);
		}

		/// <summary>
		/// Casting to object makes the null tests compare references instead of recursing into this
		/// operator; two nulls are equal, and one null is unequal to any instance. Otherwise
		/// numerator, denominator, kind and units must all match.
		/// </summary>
		public static bool operator ==(TInfinity c1, TInfinity c2)
		{
			if ((c1 as object) == null || (c2 as object) == null)
			{
				return (c1 as object) == null && (c2 as object) == null;
			}

			return c1.num == c2.num &&
				c1.den == c2.den &&
				c1.inf == c2.inf && c1.Units == c2.Units;
		}

		public static bool operator !=(TInfinity c1, TInfinity c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Equals and GetHashCode defer to BaseEntry, not to the field comparison in the ==
		/// operator above.
		/// </summary>
		public override bool Equals(object obj) { return base.Equals(obj); }
		public override int GetHashCode() { return base.GetHashCode(); }
		#endregion
		#endregion
		#endregion
		
		#region Functions

		#region Generic
		#region Power
		/// <summary>
		/// Accepts only real exponents (TInfinity, TDouble or TFraction), converted to TInfinity
		/// through the TNumber conversion; any other exponent throws InfiniteNumber. Each kind of
		/// base then has its own table of limit values.
		/// </summary>
		public TNumber Power(TNumber value)
		{
			if (value.obj is TInfinity || value.obj is TDouble || value.obj is TFraction)
			{
				TInfinity e = (TInfinity)value;
				TNumber ret = null;

				#region this = ∞
				// For a +∞ base, a positive exponent (including +∞) gives +∞, a negative one
				// (including -∞) gives 0, and exponent zero throws.
				if (this.inf == InfType.infPos)
				{
					if (e.inf == InfType.infPos)
					{
						ret = new TNumber(InfType.infPos);
					}
					else if (e.inf == InfType.infNeg)
					{
						ret = (TDouble)0;
					}
					else if (e.inf == InfType.val)
					{
						if (e.num.D > 0)
						{
							ret = new TNumber(InfType.infPos);
						}
						else if (e.num.D < 0)
						{
							ret = (TDouble)0;
						}
						else // (e.num.D == 0)
						{
							throw new GeneralException(Errors.InfiniteNumber);
						}
					}
				}
				#endregion

				#region this = -∞
				else if (this.inf == InfType.infNeg)
				{
					if (e.inf == InfType.infPos)
					{
						ret = new TNumber(InfType.infPos);
					}
					else if (e.inf == InfType.infNeg)
					{
						ret = (TDouble)0;
					}
					else if (e.inf == InfType.val)
					{
						// (-∞)^0 returns 1 here, while ∞^0 in the branch above throws.
						if (e.num.D == 0)
						{
							ret = (TNumber)1;
						}
						else if (e.num.D > 0)
						{
							// An even exponent gives +∞; any other positive finite exponent gives
							// -∞.
							ret = new TNumber((e.num.D / e.den.D) % 2 == 0 ? InfType.infPos : InfType.infNeg);
						}
						else // (e.num.D < 0)
						{
							ret = (TDouble)0;
						}
					}
				}
				#endregion

				#region this = Finite
				else if (this.inf == InfType.val)
				{
					if (e.inf == InfType.infPos)
					{
						// Zero and any base between -1 and 1 give 0.
						if (System.Math.Abs(this.num.D) < System.Math.Abs(this.den.D))
						{
							ret = (TDouble)0;
						}
						else 
						{
							// 1^∞ is indeterminate and throws; any other base, including negative
							// ones, gives +∞.
							if (this.num.D != 1 || this.den.D != 1)
							{
								ret = new TNumber(InfType.infPos);
							}
							else
							{
								throw new GeneralException(Errors.InfiniteNumber);
							}
						}
					}
					else if (e.inf == InfType.infNeg)
					{
						if (System.Math.Abs(this.num.D) < System.Math.Abs(this.den.D))
						{
							// 0^(-∞), and any base between -1 and 1, tends to +∞; any other base
							// gives 0.
							ret = new TNumber(InfType.infPos);
						}
						else 
						{
							ret = (TDouble)0;
						}
					}
					else if (e.inf == InfType.val)
					{
						// Base and exponent both finite: they are rebuilt as fractions and go
						// through TNumber's general Power.
						ret = new TNumber(new TFraction(this.num, this.den)).Power(new TFraction(e.num, e.den));
					}
				}
				#endregion

				// After the value is chosen, the exponent is converted to an MItem through its
				// terms, this value's units are raised to it, and the result is stored on ret's
				// payload, including when ret is the constant 0 or 1.
				MItem exp = Converter.ToMItem(e.ToTerms());
				ret.obj.Units = this.Units ^ exp;
				return ret;
			}
			else
			{
				throw new GeneralException(Errors.InfiniteNumber);
			}
		}
		#endregion
		#region Miscelaneous
		/// <summary>
		/// Infinities give -1 or 1 directly; finite values are wrapped in a TNumber and use its
		/// Sign.
		/// </summary>
		public TNumber Sign()
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)(-1);
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)(1);
			}
			else
			{
				return new TNumber(this).Sign();
			}
		}

		/// <summary>
		/// -∞ has no factorial and throws; the factorial of +∞ is +∞; finite values use TNumber's
		/// Factorial.
		/// </summary>
		public TNumber Factorial()
		{
			if (this.inf == InfType.infNeg)
				throw new GeneralException(Errors.InfiniteNumber);
			else
			{
				if (this.inf == InfType.infPos) return new TInfinity(InfType.infPos);
				return new TNumber(this).Factorial();
			}
		}
		#endregion
		#region Trigonometric
		/// <summary>
		/// Sine and the other periodic functions below have no limit at either infinity, so both
		/// infinities throw; finite values use BaseEntry's implementation.
		/// </summary>
		public override BaseEntry Sin()
		{
			if (this.inf == InfType.infNeg || this.inf == InfType.infPos)
				throw new GeneralException(Errors.InfiniteNumber);
			return base.Sin();
		}

		public override BaseEntry Cos()
		{
			if (this.inf == InfType.infNeg || this.inf == InfType.infPos)
				throw new GeneralException(Errors.InfiniteNumber);
			return base.Cos();
		}

		public override BaseEntry Tan()
		{
			if (this.inf == InfType.infNeg || this.inf == InfType.infPos)
				throw new GeneralException(Errors.InfiniteNumber);
			return base.Tan();
		}

		public override BaseEntry Cot()
		{
			if (this.inf == InfType.infNeg || this.inf == InfType.infPos)
				throw new GeneralException(Errors.InfiniteNumber);
			return base.Cot();
		}

		/// <summary>
		/// Hyperbolic limits: sinh keeps the infinity's sign, cosh is +∞ at both ends, and tanh and
		/// coth approach -1 and 1; finite values go through TNumber.
		/// </summary>
		public TNumber SinH()
		{
			if (this.inf == InfType.infNeg)
			{
				return new TInfinity(InfType.infNeg);
			}
			else if (this.inf == InfType.infPos)
			{
				return new TInfinity(InfType.infPos);
			}
			else
			{
				return new TNumber(this).SinH();
			}
		}

		public TNumber CosH()
		{
			if (this.inf == InfType.infNeg)
			{
				return new TInfinity(InfType.infPos);
			}
			else if (this.inf == InfType.infPos)
			{
				return new TInfinity(InfType.infPos);
			}
			else
			{
				return new TNumber(this).CosH();
			}
		}

		public TNumber TanH()
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)(-1);
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)(1);
			}
			else
			{
				return new TNumber(this).TanH();
			}
		}

		public TNumber CotH()
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)(-1);
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)(1);
			}
			else
			{
				return new TNumber(this).CotH();
			}
		}

		/// <summary>
		/// Arctangent limits: -π/2 at -∞ and π/2 at +∞.
		/// </summary>
		public TNumber ATan()
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)(-System.Math.PI / 2);
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)(System.Math.PI / 2);
			}
			else
			{
				return new TNumber(this).ATan();
			}
		}

		/// <summary>
		/// This value is tested before y, so an infinite this returns -π/2 or π/2 whatever y is.
		/// When this is finite, y = +∞ gives 0 and y = -∞ gives π, or -π when this value's
		/// numerator is negative; two finite values go to TNumber.ATan2.
		/// </summary>
		public TNumber ATan2(TInfinity y)
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)(-System.Math.PI / 2);
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)(System.Math.PI / 2);
			}
			else if (y.inf == InfType.infPos)
			{
				return (TDouble)0;
			}
			else if (y.inf == InfType.infNeg)
			{
				return (TDouble)(this.num.D < 0 ? -System.Math.PI : System.Math.PI);
			}
			else
			{
				return new TNumber(this).ATan2(new TNumber(y).obj);
			}
		}

		/// <summary>
		/// Arccotangent limits: π at -∞ and 0 at +∞.
		/// </summary>
		public TNumber ACot()
		{
			if (this.inf == InfType.infNeg)
			{
				return (TDouble)System.Math.PI;
			}
			else if (this.inf == InfType.infPos)
			{
				return (TDouble)0;
			}
			else
			{
				return new TNumber(this).ACot();
			}
		}
		#endregion
		#region Logaritmic
		/// <summary>
		/// ln(-∞) is returned as the complex number +∞ + πi, the same form as ln|x| + iπ for
		/// negative x; ln(+∞) is +∞.
		/// </summary>
		public TNumber Ln()
		{
			if (this.inf == InfType.infNeg)
			{
				return new TComplex(new TInfinity(InfType.infPos), System.Math.PI);
			}
			else if (this.inf == InfType.infPos)
			{
				return new TInfinity(InfType.infPos);
			}
			else
			{
				return new TNumber(this).Ln();
			}
		}

		/// <summary>
		/// Change of base: Ln of this over Ln of Base, so infinite logarithms go through TNumber
		/// division; for example, log of +∞ in base 10 is +∞ divided by ln 10.
		/// </summary>
		public TNumber Log(TInfinity Base)
		{
			TNumber lny = this.Ln();
			TNumber lnbase = Base.Ln();

			return lny / lnbase;
		}
		#endregion
		#endregion
		#region Specific
		/// <summary>
		/// Cloning goes through a TNumber wrapper and returns its payload.
		/// </summary>
		public override BaseEntry Clone()
		{
			return new TNumber(this).obj;
		}
		#endregion
		#endregion

		#region ToString
		/// <summary>
		/// Only finite values convert, as num divided by den; infinities throw
		/// CannotConvertIrrToDec.
		/// </summary>
		public override double ToDouble()
		{
			if (this.inf == InfType.val)
				return this.num.D / this.den.D;
			else
				throw new GeneralException(Errors.CannotConvertIrrToDec);
		}

		/// <summary>
		/// Infinities print as ∞ or -∞, and finite values are formatted as a fraction with all the
		/// given options; units are appended in every case.
		/// </summary>
		public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
		{
			if (this.inf == InfType.infNeg)
			{
				return "-∞" + GetUnitsAppender();
			}
			else if (this.inf == InfType.infPos) 
			{
				return "∞" + GetUnitsAppender();
			}
			return new TFraction(this.num, this.den).ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding) + GetUnitsAppender();
		}
		#endregion
	}
	#endregion
}
