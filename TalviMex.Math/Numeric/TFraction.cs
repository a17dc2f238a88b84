/*
 * A numeric value stored as a numerator and a denominator, each a TDouble, with optional units.
 * The checked constructors reject a zero denominator, store zero as 0/1 and run
 * MathMethods.FractionReduction on the pair. Arithmetic works on exact numerator and denominator
 * products and returns a TNumber wrapper. It falls back to plain double arithmetic when a product
 * overflows to infinity. The BaseEntry overrides pick the operation from the other operand's
 * runtime Type, and mixed cases go through the wider Infinity, Complex, Matrix or System types.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Math.Numeric
{
    public sealed class TFraction : BaseEntry
    {
        public readonly TDouble num;
        public readonly TDouble den;

        #region Constructors
        /// <summary>
        /// Fast path: stores both parts exactly as given, with no zero-denominator check, no zero
        /// normalisation and no reduction, so the caller must supply a valid pair.
        /// </summary>
        public TFraction(double num, double den, bool fast) : base(BaseEntryType.Fraction) { this.num = num; this.den = den; }
        public TFraction(double num, double den)
            : base(BaseEntryType.Fraction)
        {
            // The denominator is tested first, so 0/0 throws instead of becoming zero; a zero
            // numerator becomes 0/1 so that every zero has one stored form.
            if (den == 0) throw new GeneralException(Errors.DenominatorZero);
            else if (num == 0) { this.num = 0d; this.den = 1d; }
            else { MathMethods.FractionReduction(ref num, ref den); this.num = num; this.den = den; }
        }
        public TFraction(TDouble num, TDouble den)
            : this(num.D, den.D)
        {
            // Runs after the double constructor has validated and reduced the pair; units are
            // attached only for a non-zero value, so zero carries no units, and they are the
            // numerator's units divided by the denominator's.
            if (num.HasUnits || den.HasUnits)
                if (num.D != 0d)
                    this.Units = num.Units / den.Units;
        }
        public TFraction(double D)
            : base(BaseEntryType.Fraction)
        {
            double num, den;
            // The double is split into a numerator/denominator pair by the helper, and both
            // outputs are stored as returned, without the reduction step of the two-argument
            // constructor.
            MathMethods.DoubleToFraction(D, out num, out den);
            this.num = num;
            this.den = den;
        }
        #endregion

        #region ICalculable members
        public override bool IzZero
        {
            // A zero numerator alone makes the value zero, since the checked constructors never
            // allow a zero denominator.
            get { return this.num.IzZero; }
        }

        public override BaseEntry Com(BaseEntry value)
        {
            // Each case casts both operands to one shared type and unwraps the TNumber result with
            // .obj; the Matrix case lifts this value to TComplex and combines it with the matrix,
            // and unknown types fall back to BaseEntry.
            switch (value.Type)
            {
                case BaseEntryType.Double: return (this + (TDouble)value).obj;
                case BaseEntryType.Fraction: return (this + (TFraction)value).obj;
                case BaseEntryType.Infinity: return ((TInfinity)this + (TInfinity)value).obj;
                case BaseEntryType.Complex: return ((TComplex)this + (TComplex)value).obj;
                case BaseEntryType.Matrix: return ((TComplex)this + (TMatrix)value).obj;
                case BaseEntryType.System: return ((TSystem)this + (TSystem)value).obj;
                default: return base.Com(value);
            }
        }
        public override BaseEntry Sub(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double: return (this - (TDouble)value).obj;
                case BaseEntryType.Fraction: return (this - (TFraction)value).obj;
                case BaseEntryType.Infinity: return ((TInfinity)this - (TInfinity)value).obj;
                case BaseEntryType.Complex: return ((TComplex)this - (TComplex)value).obj;
                case BaseEntryType.Matrix: return ((TComplex)this - (TMatrix)value).obj;
                case BaseEntryType.System: return ((TSystem)this - (TSystem)value).obj;
                default: return base.Sub(value);
            }
        }
        public override BaseEntry Mul(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double: return (this * (TDouble)value).obj;
                case BaseEntryType.Fraction: return (this * (TFraction)value).obj;
                case BaseEntryType.Infinity: return ((TInfinity)this * (TInfinity)value).obj;
                case BaseEntryType.Complex: return ((TComplex)this * (TComplex)value).obj;
                case BaseEntryType.Matrix: return ((TComplex)this * (TMatrix)value).obj;
                case BaseEntryType.System: return ((TSystem)this * (TSystem)value).obj;
                default: return base.Mul(value);
            }
        }
        public override BaseEntry Div(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double: return (this / (TDouble)value).obj;
                case BaseEntryType.Fraction: return (this / (TFraction)value).obj;
                case BaseEntryType.Infinity: return ((TInfinity)this / (TInfinity)value).obj;
                case BaseEntryType.Complex: return ((TComplex)this / (TComplex)value).obj;
                case BaseEntryType.Matrix: return ((TComplex)this / (TMatrix)value).obj;
                case BaseEntryType.System: return ((TSystem)this / (TSystem)value).obj;
                default: return base.Div(value);
            }
        }
        public override BaseEntry Pow(BaseEntry value)
        {
            switch (value.Type)
            {
                // Unlike the arithmetic dispatchers, the Matrix case converts this value to
                // TMatrix and raises it to the matrix operand.
                case BaseEntryType.Double: return this.Power((TDouble)value).obj;
                case BaseEntryType.Fraction: return this.Power((TFraction)value).obj;
                case BaseEntryType.Infinity: return ((TInfinity)this).Power((TInfinity)value).obj;
                case BaseEntryType.Complex: return ((TComplex)this).Power((TComplex)value).obj;
                case BaseEntryType.Matrix: return ((TMatrix)this).Power((TMatrix)value).obj;
                case BaseEntryType.System: return ((TSystem)this).Power((TSystem)value).obj;
                default: return base.Pow(value);
            }
        }
        public override Boolean Gt(BaseEntry value)
        {
            // Only Double, Fraction and Infinity operands are ordered here; every other type is
            // handled by the base implementation.
            switch (value.Type)
            {
                case BaseEntryType.Double: return this > (TDouble)value;
                case BaseEntryType.Fraction: return this > (TFraction)value;
                case BaseEntryType.Infinity: return (TInfinity)this > (TInfinity)value;
                default: return base.Gt(value);
            }
        }
        public override Boolean Lt(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double: return this < (TDouble)value;
                case BaseEntryType.Fraction: return this < (TFraction)value;
                case BaseEntryType.Infinity: return (TInfinity)this < (TInfinity)value;
                default: return base.Lt(value);
            }
        }
        #endregion

        #region Calculus operators
        #region Add
        public static TNumber operator +(TDouble c1, TFraction c2)
        {
            // Works as a + n/d = (a·d + n)/d, so 2 + 3/4 gives (8 + 3)/4 = 11/4; if the product
            // overflows, the sum is redone in doubles.
            double num = c1.D * c2.den.D + c2.num.D;
            TNumber result;
            if (Double.IsInfinity(num))
                result = c1.ToDouble() + c2.ToDouble();
            else
                result = new TNumber(num, c2.den.D);
            // Units are merged into the wrapped result after either path, so the overflow fallback
            // keeps them as well.
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        public static TNumber operator +(TFraction c1, TDouble c2)
        {
            double num = c1.num.D + c2.D * c1.den.D;
            TNumber result;
            if (Double.IsInfinity(num))
                result = c1.ToDouble() + c2.ToDouble();
            else
                result = new TNumber(num, c1.den.D);
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        public static TNumber operator +(TFraction c1, TFraction c2)
        {
            // Cross-multiplies: 1/2 + 1/3 gives (1·3 + 1·2)/(2·3) = 5/6; if the numerator or the
            // denominator reaches infinity, both fractions are converted to doubles first.
            double num = c1.num.D * c2.den.D + c2.num.D * c1.den.D;
            double den = c1.den.D * c2.den.D;
            TNumber result;
            if (Double.IsInfinity(num) || Double.IsInfinity(den))
                result = c1.ToDouble() + c2.ToDouble();
            else
                result = new TNumber(num, den);
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        #endregion
        #region Sub
        public static TNumber operator -(TDouble c1, TFraction c2)
        {
            double num = c1.D * c2.den.D - c2.num.D;
            TNumber result;
            if (Double.IsInfinity(num))
                result = c1.ToDouble() - c2.ToDouble();
            else
                result = new TNumber(num, c2.den.D);
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        public static TNumber operator -(TFraction c1, TDouble c2)
        {
            double num = c1.num.D - c2.D * c1.den.D;
            TNumber result;
            if (Double.IsInfinity(num))
                result = c1.ToDouble() - c2.ToDouble();
            else
                result = new TNumber(num, c1.den.D);
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        public static TNumber operator -(TFraction c1, TFraction c2)
        {
            // Same cross-multiplication as addition with a minus sign: 1/2 − 1/3 gives (3 − 2)/6 =
            // 1/6.
            double num = c1.num.D * c2.den.D - c2.num.D * c1.den.D;
            double den = c1.den.D * c2.den.D;
            TNumber result;
            if (Double.IsInfinity(num) || Double.IsInfinity(den))
                result = c1.ToDouble() - c2.ToDouble();
            else
                result = new TNumber(num, den);
            BaseEntry.ComUnits(c1, c2, result.obj);
            return result;
        }
        #endregion
        #region Mul
        public static TNumber operator *(TDouble c1, TFraction c2)
        {
            // Pairs the scalar with the fraction's denominator through the checked constructor
            // before multiplying, so common factors are cancelled early and intermediate products
            // stay smaller. A zero scalar becomes 0/1 here.
            TFraction cf = new TFraction(c1.D, c2.den.D);
            TFraction result = new TFraction(cf.num.D * c2.num.D, cf.den.D);
            BaseEntry.MulUnits(c1, c2, result);
            return result;
        }
        public static TNumber operator *(TFraction c1, TDouble c2)
        {
            TFraction cf = new TFraction(c2.D, c1.den.D);
            TFraction result = new TFraction(c1.num.D * cf.num.D, cf.den.D);
            BaseEntry.MulUnits(c1, c2, result);
            return result;
        }
        public static TNumber operator *(TFraction c1, TFraction c2)
        {
            // Cross-pairs each numerator with the other fraction's denominator before multiplying:
            // for 2/3 × 9/4, cf1 comes from 2/4 and cf2 from 9/3, and the result is built from
            // their numerator and denominator products.
            TFraction cf1 = new TFraction(c1.num.D, c2.den.D);
            TFraction cf2 = new TFraction(c2.num.D, c1.den.D);
            TFraction result = new TFraction(cf1.num.D * cf2.num.D, cf1.den.D * cf2.den.D);
            BaseEntry.MulUnits(c1, c2, result);
            return result;
        }
        #endregion
        #region Div
        public static TNumber operator /(TDouble c1, TFraction c2)
        {
            // Dividing by n/d is multiplying by d/n, so the scalar is paired with the divisor's
            // numerator; a zero divisor numerator throws DenominatorZero from this constructor.
            TFraction cf = new TFraction(c1.D, c2.num.D);
            TFraction result = new TFraction(cf.num.D * c2.den.D, cf.den.D);
            BaseEntry.DivUnits(c1, c2, result);
            return result;
        }
        public static TNumber operator /(TFraction c1, TDouble c2)
        {
            // Pairs the numerator with the scalar divisor, so dividing by zero throws here; the
            // remaining factor goes into the denominator together with the original denominator.
            TFraction cf = new TFraction(c1.num.D, c2.D);
            TFraction result = new TFraction(cf.num.D, c1.den.D * cf.den.D);
            BaseEntry.DivUnits(c1, c2, result);
            return result;
        }
        public static TNumber operator /(TFraction c1, TFraction c2)
        {
            // Uses (a/b)/(c/d) = (a/c)·(d/b): cf1 pairs the two numerators and cf2 pairs the two
            // denominators in reverse. A zero divisor numerator throws DenominatorZero.
            TFraction cf1 = new TFraction(c1.num.D, c2.num.D);
            TFraction cf2 = new TFraction(c2.den.D, c1.den.D);
            TFraction result = new TFraction(cf1.num.D * cf2.num.D, cf2.den.D * cf1.den.D);
            BaseEntry.DivUnits(c1, c2, result);
            return result;
        }
        #endregion
        #region Gt
        public static bool operator >(TFraction c1, TFraction c2)
        {
            // Units are compared only when both values are non-zero, so a zero can be ordered
            // against a value with any units; the ordering itself uses the double values.
            if (c1.num.D != 0d && c2.num.D != 0d)
                if (c1.Units.MathEqual(c2.Units) == false)
                    throw new GeneralException(Errors.IncompatibleUnits);
            return c1.ToDouble() > c2.ToDouble();
        }
        #endregion
        #region Lt
        public static bool operator <(TFraction c1, TFraction c2)
        {
            if (c1.num.D != 0d && c2.num.D != 0d)
                if (c1.Units.MathEqual(c2.Units) == false)
                    throw new GeneralException(Errors.IncompatibleUnits);
            return c1.ToDouble() < c2.ToDouble();
        }
        #endregion
        #region Equality
        public static bool operator ==(TFraction c1, TFraction c2)
        {
            // The casts to Object avoid calling this overloaded operator again: two nulls are
            // equal, and a single null is unequal.
            if ((Object)c1 == null || (Object)c2 == null)
                return ((Object)c1 == null && (Object)c2 == null);
            // Equality holds when the quotients and the units match, so an unreduced 2/4 built
            // with the fast constructor equals 1/2.
            return c1.ToDouble() == c2.ToDouble() && c1.Units.MathEqual(c2.Units);
        }
        public static bool operator !=(TFraction c1, TFraction c2)
        {
            return !(c1 == c2);
        }
        public override bool Equals(object obj)
        {
            // Equals and GetHashCode defer to BaseEntry and do not use the value comparison in the
            // == operator.
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #endregion
        #region Power operators
        public TNumber Power(TDouble value)
        {
            // The exponent must have no units. Its double is converted into a
            // numerator/denominator pair so that TComplex.Power gets the exponent in fraction form
            // as well as its plain value.
            FireExceptionIfUnits(value);
            double bNum, bDen;
            TalviMex.Manager.MathMethods.DoubleToFraction(value.D, out bNum, out bDen);
            double aNum = this.ToDouble();
            // The base is passed as its magnitude, its signed value and its numerator/denominator,
            // and this value's units are handed on.
            return TComplex.Power(this.Units, System.Math.Abs(aNum), this.num.D, this.den.D, 0d, 1d, bNum, bDen, 0d,
                value, aNum, 0d, value.ToDouble(), 0d);
        }
        public TNumber Power(TFraction value)
        {
            FireExceptionIfUnits(value);
            double aNum = this.ToDouble();
            // The exponent is already a fraction, so its own numerator and denominator are passed
            // directly, without the DoubleToFraction step.
            return TComplex.Power(this.Units, System.Math.Abs(aNum), this.num.D, this.den.D, 0d, 1d, value.num.D, value.den.D, 0d,
                value, aNum, 0d, value.ToDouble(), 0d);
        }
        #endregion

        #region Clone
        public override BaseEntry Clone()
        {
            return new TNumber(this).obj;
        }
        #endregion

        #region Conversion operators
        public override double ToDouble()
        {
            // Computes the plain quotient, so 1/3 yields 0.333…; any units are not part of this
            // number.
            return this.num.D / this.den.D;
        }
        #endregion

        #region ToString methods
        public override string ToString(int decimalPlaces, int exponentialThreshold, TalviMex.Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            // Zero, or an integer numerator over 1, is printed as the bare numerator plus units,
            // with no braces.
            if (this.num.D == 0d || (System.Math.Round(this.num.D) == this.num.D && this.den.D == 1d))
                return this.num.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding)
                    + GetUnitsAppender();
            else
            {
                bool numeric = false;
                TFraction result, ret = null;
                if (fractionType != FractionsType.Decimal)
                {
                    // When both parts' default strings are shorter than decimalPlaces, the exact
                    // stored fraction is printed. The sign is moved outside the braces, so −3/4
                    // becomes "-{3}/{4}".
                    if (this.num.D.ToString().Length < decimalPlaces && this.den.D.ToString().Length < decimalPlaces)
                        return (this.num.D < 0d ? "-" : String.Empty) + "{" + this.num.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding).TrimStart('-') + "}/{"
                            + this.den.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding) + "}" + GetUnitsAppender();
                    // Otherwise the value is rounded to decimalPlaces + 2 digits, capped at 15
                    // (the limit Math.Round accepts), and turned back into a fraction. That
                    // fraction marks the number as displayable when either of its parts is short
                    // enough.
                    ret = new TFraction(System.Math.Round(this.ToDouble(), decimalPlaces <= 13 ? decimalPlaces + 2 : 15));
                    if (ret.num.D.ToString().Length < decimalPlaces || ret.den.D.ToString().Length < decimalPlaces)
                        numeric = true;
                }
                // The Decimal setting always lands here, because it never sets numeric, so ret is
                // not read when it is null; other non-Fraction settings also print a decimal when
                // the rounded fraction was too long.
                if (fractionType != FractionsType.Fraction && numeric == false)
                    return new TDouble(this.ToDouble()).ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding) + GetUnitsAppender();
                else
                {
                    // The Fraction setting prints the stored value itself, while any other setting
                    // prints the rounded approximation found above.
                    if (fractionType == FractionsType.Fraction)
                        result = this;
                    else
                        result = ret;
                    // A denominator of 1 prints only the numerator, which avoids output such as
                    // "{5}/{1}".
                    if (result.den == 1d)
                        return result.num.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding)
                            + GetUnitsAppender();
                    return (result.num.D < 0d ? "-" : String.Empty) + "{" + result.num.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding).TrimStart('-') + "}/{"
                        + result.den.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding) + "}" + GetUnitsAppender();
                }
            }
        }
        #endregion
    }
}
