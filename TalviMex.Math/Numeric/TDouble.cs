/*
 * TDouble holds a real number that carries units, or a piece of raw text that is not a number. Its
 * arithmetic and comparison overrides look at the type of the right operand. For a plain number or
 * fraction it does the work itself. Otherwise it converts itself to the richer type (infinity,
 * complex, matrix or system) and calls that type's operator. Numeric results go through the double
 * constructor, so any NaN or infinite result raises Value2. Output goes ToTerms → FinalPrepare →
 * NumberToTerms, which builds an operand-first list of terms that ToString turns into text.
 */
using TalviMex.Math.Symbolic;
using System;
using TalviMex.Manager;
using System.Collections.Generic;
namespace TalviMex.Math.Numeric
{
    // Token: 0x020000AD RID: 173
    public sealed class TDouble : BaseEntry
    {
        // Token: 0x170000F7 RID: 247
        // (get) Token: 0x06000947 RID: 2375 RVA: 0x00005BCB File Offset: 0x00003DCB
        public double D
        {
            // A text entry has no numeric value, so every operator, comparison or formatting path
            // that reads D fails with Value22 rather than computing with the unset field.
            get
            {
                if (isText)
                {
                    throw new GeneralException(Errors.Value22);
                }
                return d;
            }
        }

        // Token: 0x170000F8 RID: 248
        // (get) Token: 0x06000948 RID: 2376 RVA: 0x00005BE5 File Offset: 0x00003DE5
        public override bool IzZero
        {
            // Reads the field d directly, not D, so this check never throws. A text entry reports
            // the default field value.
            get
            {
                return d == 0.0;
            }
        }

        // Token: 0x06000949 RID: 2377 RVA: 0x00045E8C File Offset: 0x0004408C
        public TDouble(string text) : base(BaseEntryType.Double)
        {
            // A leading apostrophe marks a unit-only literal: it becomes the value 1 with that
            // text as its units. Any other string, including an empty one, is kept verbatim as a
            // text entry.
            if (text.Length > 0 && text[0].Equals('\''))
            {
                Units = new MItem(new MItem[0], text, null, TermType.Value, false, false);
                d = 1.0;
                return;
            }
            // In text mode d is never assigned and Units stays as the base class leaves it.
            Text = text;
            isText = true;
        }

        // Token: 0x0600094A RID: 2378 RVA: 0x00005BFA File Offset: 0x00003DFA
        public TDouble(double D) : base(BaseEntryType.Double)
        {
            // Blocks NaN and infinity at construction. Every arithmetic result built through this
            // constructor or the implicit conversion is therefore finite.
            if (double.IsNaN(D) || double.IsInfinity(D))
            {
                throw new GeneralException(Errors.Value2);
            }
            d = D;
        }

        // Token: 0x0600094B RID: 2379 RVA: 0x00045F04 File Offset: 0x00004104
        public TDouble(TDouble D) : base(BaseEntryType.Double)
        {
            // Copying a text entry copies only the flag and the string.
            if (D.isText)
            {
                isText = D.isText;
                Text = D.Text;
                return;
            }
            if (double.IsNaN(D.d) || double.IsInfinity(D.d))
            {
                throw new GeneralException(Errors.Value2);
            }
            d = D.d;
            // Units are copied only for a non-zero value, so a copy of zero is unitless.
            if (D.d != 0.0)
            {
                Units = D.Units;
            }
        }

        // Token: 0x0600094C RID: 2380 RVA: 0x00045FF8 File Offset: 0x000441F8
        public static implicit operator TDouble(double value)
        {
            // This lets methods return a bare double, as Sign, Factorial and Random do. Such
            // results carry no units, and NaN or infinity throws here.
            return new TDouble(value);
        }

        // Token: 0x0600094D RID: 2381 RVA: 0x00045697 File Offset: 0x00043897
        public override BaseEntry Com(BaseEntry value)
        {
            // Picks the case by the right operand's type and promotes this value to match, e.g.
            // double + complex runs as complex + complex. Unhandled types fall back to BaseEntry.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this + (TDouble)value;
                case BaseEntryType.Fraction:
                    return (this + (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return ((TInfinity)this + (TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return ((TComplex)this + (TComplex)value).obj;
                case BaseEntryType.Matrix:
                    // A matrix operand is combined with this value as a complex scalar, not as a
                    // matrix.
                    return ((TComplex)this + (TMatrix)value).obj;
                case BaseEntryType.System:
                    return ((TSystem)this + (TSystem)value).obj;
                default:
                    return base.Com(value);
            }
        }

        // Token: 0x0600094E RID: 2382 RVA: 0x000456C8 File Offset: 0x000438C8
        public override BaseEntry Sub(BaseEntry value)
        {
            // Uses the same promotion rules as Com, with subtraction.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this - (TDouble)value;
                case BaseEntryType.Fraction:
                    return (this - (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return ((TInfinity)this - (TInfinity)value).obj;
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

        // Token: 0x0600094F RID: 2383 RVA: 0x000456F9 File Offset: 0x000438F9
        public override BaseEntry Mul(BaseEntry value)
        {
            // Uses the same promotion rules as Com, with multiplication.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this * (TDouble)value;
                case BaseEntryType.Fraction:
                    return (this * (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return ((TInfinity)this * (TInfinity)value).obj;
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

        // Token: 0x06000950 RID: 2384 RVA: 0x0004572A File Offset: 0x0004392A
        public override BaseEntry Div(BaseEntry value)
        {
            // Uses the same promotion rules as Com. Double by double goes through the operator
            // below and yields a fraction.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this / (TDouble)value;
                case BaseEntryType.Fraction:
                    return (this / (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return ((TInfinity)this / (TInfinity)value).obj;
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

        // Token: 0x06000951 RID: 2385 RVA: 0x0004575B File Offset: 0x0004395B
        public override BaseEntry Pow(BaseEntry value)
        {
            // Double and fraction exponents stay in this class's Power overloads. Other exponent
            // types promote the base to the exponent's type and call that type's Power.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return Power((TDouble)value);
                case BaseEntryType.Fraction:
                    return Power((TFraction)value);
                case BaseEntryType.Infinity:
                    return ((TInfinity)this).Power((TNumber)(TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return ((TComplex)this).Power((TComplex)value).obj;
                case BaseEntryType.Matrix:
                    // For a matrix exponent the base itself is converted to a matrix before
                    // raising.
                    return ((TMatrix)this).Power((TNumber)(TMatrix)value).obj;
                case BaseEntryType.System:
                    return ((TSystem)this).Power((TSystem)value).obj;
                default:
                    return base.Pow(value);
            }
        }

        // Token: 0x06000952 RID: 2386 RVA: 0x00045799 File Offset: 0x00043999
        public override bool Gt(BaseEntry value)
        {
            // Only double, fraction and infinity are compared here; complex, matrix and system
            // operands go to BaseEntry.
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this > (TDouble)value;
                case BaseEntryType.Fraction:
                    return this > (TFraction)value;
                case BaseEntryType.Infinity:
                    return (TInfinity)this > (TInfinity)value;
                default:
                    return base.Gt(value);
            }
        }

        // Token: 0x06000953 RID: 2387 RVA: 0x000457CE File Offset: 0x000439CE
        public override bool Lt(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return this < (TDouble)value;
                case BaseEntryType.Fraction:
                    return this < (TFraction)value;
                case BaseEntryType.Infinity:
                    return (TInfinity)this < (TInfinity)value;
                default:
                    return base.Lt(value);
            }
        }

        // Token: 0x06000954 RID: 2388 RVA: 0x0004600A File Offset: 0x0004420A
        public static TDouble operator +(TDouble c1, TDouble c2)
        {
            // Adds the raw values, then ComUnits works out the result's units from both operands.
            // Reading D makes a text operand throw.
            TDouble tdouble = new TDouble(c1.D + c2.D);
            BaseEntry.ComUnits(c1, c2, tdouble);
            return tdouble;
        }

        // Token: 0x06000955 RID: 2389 RVA: 0x00046038 File Offset: 0x00044238
        public static TDouble operator -(TDouble c1, TDouble c2)
        {
            TDouble tdouble = new TDouble(c1.D - c2.D);
            BaseEntry.ComUnits(c1, c2, tdouble);
            return tdouble;
        }

        // Token: 0x06000956 RID: 2390 RVA: 0x000462E0 File Offset: 0x000444E0
        public static TDouble operator *(TDouble c1, TDouble c2)
        {
            // MulUnits combines the operand units into the product.
            TDouble tdouble = new TDouble(c1.D * c2.D);
            BaseEntry.MulUnits(c1, c2, tdouble);
            return tdouble;
        }

        // Token: 0x06000957 RID: 2391 RVA: 0x00046108 File Offset: 0x00044308
        public static TFraction operator /(TDouble c1, TDouble c2)
        {
            // Division returns a fraction built from both raw values rather than a quotient
            // double. Division by zero is left to TFraction.
            TFraction tfraction = new TFraction(c1.D, c2.D);
            BaseEntry.DivUnits(c1, c2, tfraction);
            return tfraction;
        }

        // Token: 0x06000958 RID: 2392 RVA: 0x00046130 File Offset: 0x00044330
        public static bool operator ==(TDouble c1, TDouble c2)
        {
            // Two nulls are equal and one null is not. The casts to object keep this check from
            // calling the operator again.
            if ((object)c1 == null || (object)c2 == null)
            {
                return (object)c1 == null && (object)c2 == null;
            }
            // A text entry never equals a number, even if the number's digits match its text.
            if (c1.isText != c2.isText)
            {
                return false;
            }
            // Two text entries match on text and units together.
            if (c1.isText && c2.isText)
            {
                return c1.Text == c2.Text && c1.Units == c2.Units;
            }
            // Two numbers need the same value and units. 2 m and 2 s differ, provided MItem
            // equality tells them apart.
            return c1.D == c2.D && c1.Units == c2.Units;
        }

        public static bool operator !=(TDouble c1, TDouble c2)
        {
            return !(c1 == c2);
        }

        // Token: 0x06000959 RID: 2393 RVA: 0x00004EFA File Offset: 0x000030FA
        public override bool Equals(object obj)
        {
            // Equals and GetHashCode defer to BaseEntry and do not follow the rules of the ==
            // operator above.
            return base.Equals(obj);
        }

        // Token: 0x0600095A RID: 2394 RVA: 0x00003045 File Offset: 0x00001245
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Token: 0x0600095B RID: 2395 RVA: 0x000461E0 File Offset: 0x000443E0
        public TDouble Sign()
        {
            // Returns -1, 0 or 1 as a new unitless value; the units of this value are dropped.
            if (D == 0.0)
            {
                return 0.0;
            }
            if (D < 0.0)
            {
                return -1.0;
            }
            return 1.0;
        }

        // Token: 0x0600095C RID: 2396 RVA: 0x00046230 File Offset: 0x00044430
        public TMatrix Identity()
        {
            // The value must be a whole number: 3 gives a 3×3 matrix with ones on the diagonal,
            // while 2.5 throws Value12.
            int count = (int)D;
            if (count != D)
            {
                throw new GeneralException(Errors.Value12);
            }
            TNumber[,] array = new TNumber[count, count];
            for (int j = 0; j < count; j++)
            {
                for (int k = 0; k < count; k++)
                {
                    array[k, j] = ((k == j) ? 1.0 : 0.0);
                }
            }
            return new TMatrix(array);
        }

        // Token: 0x0600095D RID: 2397 RVA: 0x00046298 File Offset: 0x00044498
        public TMatrix Matrix(TDouble value)
        {
            // Both dimensions must be whole numbers. This value gives the rows and the argument
            // the columns, so 2 and 3 give a 2×3 zero matrix.
            int num = (int)D;
            int num2 = (int)value.D;
            if (num != D || num2 != value.D)
            {
                throw new GeneralException(Errors.Value12);
            }
            // The loops fill column by column, which for all zeros gives the same result as row by
            // row.
            TNumber[,] array = new TNumber[num, num2];
            for (int j = 0; j < num2; j++)
            {
                for (int k = 0; k < num; k++)
                {
                    array[k, j] = 0.0;
                }
            }
            return new TMatrix(array);
        }

        // Token: 0x0600095E RID: 2398 RVA: 0x00046338 File Offset: 0x00044538
        public TDouble Factorial()
        {
            // Only non-negative whole numbers are accepted, e.g. 5 gives 1·2·3·4·5 = 120, and 0
            // skips the loop and gives 1.
            if ((int)D == D && D >= 0.0)
            {
                double num = 1.0;
                for (double num2 = 1.0; num2 <= D; num2 += 1.0)
                {
                    num *= num2;
                }
                // From 171 upward the product exceeds the double range and becomes infinite, so
                // this constructor throws Value2.
                return new TDouble(num);
            }
            throw new GeneralException(Errors.ValueGreaterNegativeIntNumber);
        }

        // Token: 0x0600095F RID: 2399 RVA: 0x00004F8D File Offset: 0x0000318D
        public BaseEntry Mod(TDouble value)
        {
            // A zero divisor is rejected before the remainder is taken.
            if (value.D == 0.0)
            {
                throw new GeneralException(Errors.DivisionByZero);
            }
            // The C# remainder keeps the sign of the dividend, so -7 mod 3 gives -1. Units are not
            // carried over.
            return new TDouble(D % value.D);
        }

        // Token: 0x06000960 RID: 2400 RVA: 0x000463D4 File Offset: 0x000445D4
        public TDouble Random()
        {
            // The value is truncated to an integer before it is passed as the bound, and the
            // result is unitless.
            return Constants.random.Next((int)D);
        }

        // Token: 0x06000961 RID: 2401 RVA: 0x00046494 File Offset: 0x00044694
        public BaseEntry Power(TDouble value)
        {
            // The exponent must be unitless; a unit-bearing exponent throws here.
            BaseEntry.FireExceptionIfUnits(new BaseEntry[]
            {
                value
            });
            double a;
            double b;
            // Splits the exponent into the pair a and b, which TComplex.Power receives along with
            // the exponent's plain value.
            MathMethods.DoubleToFraction(value.D, out a, out b);

            // TComplex.Power gets the base's units, its absolute value, its signed value and the
            // exponent. The remaining slots are fixed constants, so a real base and a real
            // exponent share the complex power routine.
            return TComplex.Power(Units, System.Math.Abs(D), D, 1.0, 0.0, 1.0, a, b, 0.0, value, D, 0.0, value.D, 0.0).obj;
        }

        // Token: 0x06000962 RID: 2402 RVA: 0x00046588 File Offset: 0x00044788
        public BaseEntry Power(TFraction value)
        {
            BaseEntry.FireExceptionIfUnits(new BaseEntry[]
            {
                value
            });

            // Same as the double overload, except the fraction's own numerator and denominator
            // replace the pair from DoubleToFraction.
            return TComplex.Power(Units, System.Math.Abs(D), D, 1.0, 0.0, 1.0, value.num.D, value.den.D, 0.0, value, D, 0.0, value.ToDouble(), 0.0).obj;
        }

        // Token: 0x06000963 RID: 2403 RVA: 0x00004FBF File Offset: 0x000031BF
        public override BaseEntry Clone()
        {
            // The copy goes through the copy constructor, so a cloned zero loses its units.
            return new TDouble(this);
        }

        // Token: 0x06000964 RID: 2404 RVA: 0x00005BE5 File Offset: 0x00003DE5
        public override double ToDouble()
        {
            // Throws Value22 for a text entry, like every other reader of D.
            return D;
        }

        // Token: 0x06000966 RID: 2406 RVA: 0x0004671C File Offset: 0x0004491C
        private static Term[] FinalPrepare(double d, int? pow, MItem units, int decimalPlaces, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            string number;

            // Significant-digit mode takes priority over trailing zeros.
            if (significantDigits)
            {
                number = ToSignificantDigits(d, decimalPlaces, trailingZeros, rounding);
            }
            else if (trailingZeros)
            {
                // Fixed-point formatting pads to exactly decimalPlaces digits, e.g. 2.5 with 3
                // gives 2.500. This path does not use the rounding argument.
                number = MathMethods.SetUserSeparator(d.ToString("f" + decimalPlaces.ToString()));
            }
            else
            {
                // Rounds with the chosen midpoint rule, so any trailing zeros come out only as
                // LongNumber15 produces them.
                number = MathMethods.LongNumber15(System.Math.Round(d, decimalPlaces, rounding));
            }

            return NumberToTerms(number, pow, units);
        }

        // Token: 0x06000967 RID: 2407 RVA: 0x000467BC File Offset: 0x000449BC
        private static Term[] NumberToTerms(string value, int? pow, MItem units)
        {
            bool isNegative;

            // Only a bare, positive unit literally equal to 1 counts as no units.
            bool unitless = units.ArgsCount == 0 && !units.Negative && units.Text == "1";

            // The sign is stripped from the digits so that it can be re-applied as a unary minus
            // term.
            if (value[0].Equals('-'))
            {
                isNegative = true;
                value = value.Substring(1);
            }
            else
            {
                isNegative = false;
            }

            // For unitless numbers, in case of a negative number, we need to manually locally negate it.
            if (isNegative & unitless)
            {
                // Thanks to local negation, we need the number multiplied by 10^pow to be wrapped in brackets
                if (!pow.HasValue)
                {
                    return new Term[]
                    {
                        new Term(value, TermType.Value, 0),
                        new Term("-", TermType.Operator, 1)
                    };
                }
                else if (pow.Value < 0)
                {
                    // For value 2.5 with pow -3 this yields 2.5 10 3 - ^ * -, operands first,
                    // which reads as -(2.5·10^(-3)).
                    return new Term[]
                    {
                        new Term(value, TermType.Value, 0),
                        new Term("10", TermType.Value, 0),
                        new Term((-pow.Value).ToString(), TermType.Value, 0),
                        new Term("-", TermType.Operator, 1),
                        new Term("^", TermType.Operator, 2),
                        new Term("*", TermType.Operator, 2),
                        new Term("-", TermType.Operator, 1)
                    };
                }
                else
                {
                    return new Term[]
                    {
                        new Term(value, TermType.Value, 0),
                        new Term("10", TermType.Value, 0),
                        new Term(pow.Value.ToString(), TermType.Value, 0),
                        new Term("^", TermType.Operator, 2),
                        new Term("*", TermType.Operator, 2),
                        new Term("-", TermType.Operator, 1)
                    };
                }
            }

            Term[] first;

            // If no power is given, return as though it is ^0
            if (!pow.HasValue)
            {
                // Without a power the mantissa is the only term.
                first = new Term[]
                {
                    new Term(value, TermType.Value, 0)
                };
            }
            else if (pow.Value < 0)
            {
                // If negative, use ^(-pow) instead of an explicit -pow as the latter is ambiguous.
                first = new Term[]
                {
                    new Term(value, TermType.Value, 0),
                    new Term("10", TermType.Value, 0),
                    new Term((-pow.Value).ToString(), TermType.Value, 0),
                    new Term("-", TermType.Operator, 1),
                    new Term("^", TermType.Operator, 2),
                    new Term("*", TermType.Operator, 2)
                };
            }
            else
            {
                first = new Term[]
                {
                    new Term(value, TermType.Value, 0),
                    new Term("10", TermType.Value, 0),
                    new Term(pow.Value.ToString(), TermType.Value, 0),
                    new Term("^", TermType.Operator, 2),
                    new Term("*", TermType.Operator, 2)
                };
            }

            // A unitless non-negative number needs nothing beyond the mantissa and power terms.
            if (unitless)
            {
                return first;
            }

            // The remaining code handles negative numbers by globally negating.
            // This also means that the code below will not generate local negations.

            List<Term> second = units.ToTermsList();

            // The units' own terms come next, then a multiplication joining them to the number.
            second.Add(new Term("*", TermType.Operator, 2));

            // For a value like -3 with units m, the minus is applied last, giving -(3·m).
            if (isNegative)
            {
                second.Add(new Term("-", TermType.Operator, 1));
            }

            // The number's terms go in front so that they are the left operand of the
            // multiplication.
            second.InsertRange(0, first);

            return second.ToArray();
        }

        // Token: 0x06000969 RID: 2409 RVA: 0x000469E4 File Offset: 0x00044BE4
        public static string ToSignificantDigits(double value, int significantDigits, bool trailingZeros, MidpointRounding rounding)
        {
            // Returns the value with exactly significantDigits digits, scaling by ten until the
            // rounded integer has that many digits.
            if (significantDigits <= 0)
            {
                throw new ArgumentOutOfRangeException("Significant digits must be positive.");
            }
            string text;
            bool flag = value < 0.0;
            double num = System.Math.Abs(value);
            int num2 = 0;
            // Zero cannot be scaled into range. With trailing zeros and 3 digits it becomes 0
            // followed by the separator and two zeros.
            if (value == 0.0)
            {
                if (trailingZeros && significantDigits > 1)
                {
                    text = ("0" + GlobalProfile.DecimalSymbolStandard).PadRight(significantDigits + 1, '0');
                }
                else
                {
                    text = "0";
                }
            }
            else
            {
                // num2 counts the decimal shifts: up by one each time num is multiplied by ten,
                // down by one each time it is divided.
                while (true)
                {
                    // Rounding uses the caller's midpoint rule, so 12.5 shows as 12 or 13
                    // depending on rounding.
                    long num3 = (long)System.Math.Round(num, rounding);
                    string text2 = num3.ToString();
                    // The loop stops only when the rounded integer is positive and has exactly the
                    // requested number of digits.
                    if (num3 > 0L && text2.Length == significantDigits)
                    {
                        text = text2;
                        // A positive shift means the digits include decimal places that must be
                        // marked with the separator.
                        if (num2 >= 1)
                        {
                            int startIndex = text.Length - num2;
                            if (num2 >= significantDigits)
                            {
                                // Example: 0.001234 with 3 digits ends at 123 with num2 = 5.
                                // Padding 0 and the separator to 4 characters gives 0.00, then
                                // appending 123 gives 0.00123.
                                text = ("0" + GlobalProfile.DecimalSymbolStandard).PadRight(num2 - significantDigits + 2, '0') + text2;
                            }
                            else
                            {
                                // Example: 12.345 with 3 digits ends at 123 with num2 = 1, so the
                                // separator goes one place from the right: 12.3.
                                text = text2.Substring(0, startIndex) + GlobalProfile.DecimalSymbolStandard + text2.Substring(startIndex);
                            }
                            if (trailingZeros)
                            {
                                break;
                            }
                            // Without trailing zeros, trailing zeros and then a bare separator are
                            // removed, so 1.20 becomes 1.2 and 1.00 becomes 1.
                            text = text.TrimEnd(new char[]
                            {
                                '0'
                            });
                            text = text.TrimEnd(new char[]
                            {
                                GlobalProfile.DecimalSymbolStandard
                            });
                            break;
                        }
                        else
                        {
                            // With no shift the digits are already the whole number.
                            if (!trailingZeros && num2 >= 0)
                            {
                                break;
                            }
                            // A negative shift means the value was scaled down, and the dropped
                            // places come back as zeros even when trailingZeros is off. Example:
                            // 12345 with 3 digits ends at 123 with num2 = -2, giving 12300.
                            text = text.PadRight(-num2 + significantDigits, '0');
                            break;
                        }
                    }
                    else
                    {
                        // Too many digits means dividing by ten; too few, or a rounded zero, means
                        // multiplying by ten.
                        if (text2.Length > significantDigits)
                        {
                            num *= 0.1;
                            num2--;
                        }
                        else
                        {
                            num *= 10.0;
                            num2++;
                        }
                    }
                }
            }
            // The digits were worked out from the absolute value, so a negative input gets its
            // minus sign added back here.
            if (flag)
            {
                return "-" + text;
            }
            return text;
        }

        // Token: 0x0600096A RID: 2410 RVA: 0x00046BE4 File Offset: 0x00044DE4
        public override Term[] ToTerms(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            // Text entries are emitted verbatim as a single value term, with no formatting
            // applied.
            if (isText)
            {
                return new Term[]
                {
                    new Term(Text, TermType.Value, 0)
                };
            }
            // Zero takes the plain path with unit One, so its units are not shown and the E
            // formatting below is skipped.
            if (D == 0.0)
            {
                return FinalPrepare(0.0, null, TalviMex.Math.Symbolic.Constants.One, decimalPlaces, trailingZeros, significantDigits, rounding);
            }
            // E-format gives a mantissa and exponent, e.g. 12345.678 with 2 decimals gives
            // 1.23E+004, which splits into 1.23 and +004.
            string[] array = D.ToString("E" + decimalPlaces.ToString()).Split(new char[]
            {
                'E'
            });
            int num = Convert.ToInt32(array[1]);
            // Exponents whose absolute value is below the threshold print in plain form. With
            // threshold 3, 1.23E+004 uses powers of ten and 12.3 does not.
            if (System.Math.Abs(num) < exponentialThreshold)
            {
                return FinalPrepare(D, null, Units, decimalPlaces, trailingZeros, significantDigits, rounding);
            }
            // Only the mantissa is rounded and printed, and the exponent becomes the power. Such
            // values keep their units.
            return FinalPrepare(MathMethods.ParseString(MathMethods.SetUserSeparator(array[0])), new int?(num), Units, decimalPlaces, trailingZeros, significantDigits, rounding);
        }

        // Token: 0x0600096B RID: 2411 RVA: 0x00046CC4 File Offset: 0x00044EC4
        public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            // The string is produced from the same terms as ToTerms, so both always agree.
            return TermsConverter.ToString(this.ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding));
        }

        // Token: 0x040002D5 RID: 725
        public readonly string Text;

        // Token: 0x040002D6 RID: 726
        public readonly bool isText;

        // Token: 0x040002D7 RID: 727
        private readonly double d;
    }
}
