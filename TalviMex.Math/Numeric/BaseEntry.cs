using System;

namespace TalviMex.Math.Numeric
{
    public abstract class BaseEntry
    {
        /// <summary>
        /// The unit helpers below use this to decide when an operand or result is zero, so a zero
        /// can skip unit matching and stays without units.
        /// </summary>
        public abstract bool IzZero { get; }
        /// <summary>
        /// Set once by the subclass constructor; subclasses switch on it to pick a conversion, and
        /// type-check errors report it.
        /// </summary>
        public BaseEntryType Type { get; }
        /// <summary>
        /// Kept in step by the Units setter, so it is false exactly when the units equal the plain
        /// value one.
        /// </summary>
        public bool HasUnits { get; private set; }
        private Symbolic.MItem units;
        public Symbolic.MItem Units
        {
            get
            {
                return units;
            }
            set
            {
                // Only a unit with value 1 that is neither negated nor inverted counts as "no
                // units"; any other unit, including a negated one, sets the flag.
                if (value.Value == 1 && value.Negative == false && value.Inverse == false)
                {
                    HasUnits = false;
                }
                else
                {
                    HasUnits = true;
                }
                units = value;
                return;
            }
        }

        /// <summary>
        /// Every entry starts with the unit One and no units flag; callers assign Units afterwards
        /// when needed.
        /// </summary>
        public BaseEntry(BaseEntryType type)
        {
            Type = type;

            units = Symbolic.Constants.One;
            HasUnits = false;

            return;
        }

        public abstract BaseEntry Clone();

        public abstract double ToDouble();

        public abstract string ToString(int decimalPlaces, int exponentialThreshold, Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding);

        /// <summary>
        /// Gives an empty suffix for values without units, otherwise "*" followed by the unit's
        /// text, so subclasses can append it to their formatted number.
        /// </summary>
        protected string GetUnitsAppender()
        {
            if (!HasUnits)
            {
                return String.Empty;
            }

            return ("*" + units.ToString());
        }

        /// <summary>
        /// Unit rule for addition and subtraction. If neither side has units, nothing is set. A
        /// zero operand takes on the other side's units, so 0 + 5 gives the units of the 5.
        /// Matching units carry over. Any other mismatch throws IncomparableUnits. A zero result is
        /// left without units in every case.
        /// </summary>
        protected static void ComUnits(BaseEntry c1, BaseEntry c2, BaseEntry result)
        {
            if (!c1.HasUnits && !c2.HasUnits)
            {
                return;
            }

            if (c1.IzZero)
            {
                if (!result.IzZero)
                {
                    result.Units = c2.Units;
                }
                return;
            }

            if (c2.IzZero)
            {
                if (!result.IzZero)
                {
                    result.Units = c1.Units;
                }
                return;
            }

            if (c1.Units.MathEqual(c2.Units))
            {
                if (!result.IzZero)
                {
                    result.Units = c1.Units;
                }
                return;
            }

            // Reached only when both operands are non-zero and their units differ mathematically.
            throw new Manager.GeneralException(Manager.Errors.IncomparableUnits);
        }

        /// <summary>
        /// Multiplies the two units, so a value in m times a value in m gives m*m; a zero result
        /// stays unitless, and plain numbers are left alone.
        /// </summary>
        protected static void MulUnits(BaseEntry c1, BaseEntry c2, BaseEntry result)
        {
            if (result.IzZero)
            {
                return;
            }

            if (!c1.HasUnits && !c2.HasUnits)
            {
                return;
            }

            result.Units = c1.Units * c2.Units;

            return;
        }

        /// <summary>
        /// Same rule as multiplication, with the units divided: m divided by s gives m/s; a
        /// unitless first operand gives One divided by the second unit.
        /// </summary>
        protected static void DivUnits(BaseEntry c1, BaseEntry c2, BaseEntry result)
        {
            if (result.IzZero)
            {
                return;
            }

            if (!c1.HasUnits && !c2.HasUnits)
            {
                return;
            }

            result.Units = c1.Units / c2.Units;
            
            return;
        }

        /// <summary>
        /// The default for each binary operation throws a type-check error that names both types
        /// and the operator symbol. Subclasses override only the type pairs they support and fall
        /// back here for the rest.
        /// </summary>
        public virtual BaseEntry Com(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "+");
        }

        public virtual BaseEntry Sub(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "-");
        }

        public virtual BaseEntry Mul(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "*");
        }

        public virtual BaseEntry Div(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "/");
        }
        
        public virtual BaseEntry Pow(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "^");
        }

        public virtual bool Gt(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, ">");
        }
        
        public virtual bool Lt(BaseEntry value)
        {
            throw new MathTypeCheckException(Type, value.Type, "<");
        }

        /// <summary>
        /// Rejects units, then works on the double value. Above 1e18 in magnitude the spacing
        /// between doubles exceeds a full period, so the call fails with TooLarge. An exact ±PI
        /// gives a true 0 instead of the small residual that Math.Sin returns.
        /// </summary>
        public virtual BaseEntry Sin()
        {
            FireExceptionIfUnits(this);
            double d = ToDouble();
            double da = System.Math.Abs(d);
            if (da > 1.0e+18)
                throw new Manager.GeneralException(Manager.Errors.TooLarge);
            if (da == System.Math.PI)
                return new TDouble(0);
            return new TDouble(System.Math.Sin(d));
        }

        /// <summary>
        /// Same checks as Sin. Here ±PI/2 is the point mapped to an exact 0.
        /// </summary>
        public virtual BaseEntry Cos()
        {
            FireExceptionIfUnits(this);
            double d = ToDouble();
            double da = System.Math.Abs(d);
            if (da > 1.0e+18)
                throw new Manager.GeneralException(Manager.Errors.TooLarge);
            if (da == System.Math.PI / 2.0)
                return new TDouble(0);
            return new TDouble(System.Math.Cos(d));
        }

        /// <summary>
        /// Exact ±PI is mapped to 0; other inputs, including ones near PI/2, go straight to
        /// Math.Tan.
        /// </summary>
        public virtual BaseEntry Tan()
        {
            FireExceptionIfUnits(this);
            double d = ToDouble();
            double da = System.Math.Abs(d);
            if (da > 1.0e+18)
                throw new Manager.GeneralException(Manager.Errors.TooLarge);
            if (da == System.Math.PI)
                return new TDouble(0);
            return new TDouble(System.Math.Tan(d));
        }

        /// <summary>
        /// Computed as 1 / Math.Tan, with ±PI/2 forced to an exact 0 rather than the tiny value
        /// that division would give.
        /// </summary>
        public virtual BaseEntry Cot()
        {
            FireExceptionIfUnits(this);
            double d = ToDouble();
            double da = System.Math.Abs(d);
            if (da > 1.0e+18)
                throw new Manager.GeneralException(Manager.Errors.TooLarge);
            if (da == System.Math.PI / 2.0)
                return new TDouble(0);
            return new TDouble(1 / System.Math.Tan(d));
        }

        /// <summary>
        /// Truncates toward zero by using Floor for non-negative values and Ceiling for negative
        /// ones, so -2.7 gives -2 and 2.7 gives 2.
        /// </summary>
        public BaseEntry Trunc()
        {
            FireExceptionIfUnits(this);
            double d = ToDouble();
            TDouble td;
            if (d >= 0.0)
                td = (TDouble)System.Math.Floor(d);
            else
                td = (TDouble) System.Math.Ceiling(d);
            td.Units = Units;
            return td;
        }

        /// <summary>
        /// The digits argument must be a unitless whole number from 0 to 15, the range Math.Round
        /// accepts for doubles; 2.5 or 16 throws IntegerNumber. Midpoints round to even, so 2.5
        /// with 0 digits gives 2. The units of this value are copied to the result.
        /// </summary>
        public BaseEntry Round(BaseEntry value)
        {
            FireExceptionIfUnits(value);
            double dr = value.ToDouble();
            if ((int)(dr) == dr && dr >= 0 && dr <= 15)
                return new TDouble(System.Math.Round(this.ToDouble(), (int)(dr), MidpointRounding.ToEven)) { Units = Units};
            throw new Manager.GeneralException(Manager.Errors.IntegerNumber);
        }

        /// <summary>
        /// Like the one-argument Round, but the second argument picks the midpoint mode. The number
        /// 0 means to-even and 1 means away-from-zero, and any other number throws
        /// MethodNotSupported. Text is compared with its quotes included.
        /// </summary>
        public BaseEntry Round(BaseEntry value, TDouble type)
        {
            FireExceptionIfUnits(value);
            double dr = value.ToDouble();
            if ((int)(dr) == dr && dr >= 0 && dr <= 15)
            {
                MidpointRounding mr;
                if (!type.isText)
                {
                    if (type.D == 0)
                        mr = MidpointRounding.ToEven;
                    else if (type.D == 1)
                        mr = MidpointRounding.AwayFromZero;
                    else
                    {
                        throw new Manager.GeneralException(Manager.Errors.MethodNotSupported);
                    }
                }
                else
                {
                    // The short forms "te" and "afz" match case-insensitively. The long phrases
                    // are first passed through EncodeText and then compared case-sensitively.
                    if (type.Text.Equals("\"te\"", StringComparison.InvariantCultureIgnoreCase) ||
                        type.Text.Equals("\"" + Manager.TermsConverter.EncodeText("to even") + "\""))
                        mr = MidpointRounding.ToEven;
                    else if (type.Text.Equals("\"afz\"", StringComparison.InvariantCultureIgnoreCase) ||
                        type.Text.Equals("\"" + Manager.TermsConverter.EncodeText("away from zero") + "\""))
                        mr = MidpointRounding.AwayFromZero;
                    else
                    {
                        throw new Manager.GeneralException(Manager.Errors.MethodNotSupported);
                    }
                }

                // With "afz", 2.5 rounded to 0 digits gives 3 instead of 2.
                return new TDouble(System.Math.Round(this.ToDouble(), (int)(dr), mr)) { Units = Units };
            }
            throw new Manager.GeneralException(Manager.Errors.IntegerNumber);
        }

        /// <summary>
        /// Compares the double values, with d2 holding the left operand. The unit check is skipped
        /// when either side is zero, so 0 &gt; 5 m is allowed, while 3 s &gt; 5 m throws
        /// IncomparableUnits.
        /// </summary>
        public static bool operator > (BaseEntry c1, BaseEntry c2)
        {
            double d2 = c1.ToDouble();
            double d1 = c2.ToDouble();
            if ((d1 != 0) && (d2 != 0) && !c1.Units.MathEqual(c2.Units))
                throw new Manager.GeneralException(Manager.Errors.IncomparableUnits);
            return (d2 > d1);
        }

        public static bool operator <(BaseEntry c1, BaseEntry c2)
        {
            double d2 = c1.ToDouble();
            double d1 = c2.ToDouble();
            if ((d1 != 0) && (d2 != 0) && !c1.Units.MathEqual(c2.Units))
                throw new Manager.GeneralException(Manager.Errors.IncomparableUnits);
            return (d2 < d1);
        }

        /// <summary>
        /// Uses 15 decimal places, an exponential threshold of 15, proper fractions, no trailing
        /// zeros and to-even rounding; ToString below uses the same defaults.
        /// </summary>
        public virtual Manager.Term[] ToTerms()
        {
            return ToTerms(15, 15, Manager.FractionsType.Proper, false, false, MidpointRounding.ToEven);
        }

        public virtual Manager.Term[] ToTerms(int decimalPlaces, 
            int exponentialThreshold,
            Manager.FractionsType fractionType, 
            bool trailingZeros, 
            bool significantDigits,
            MidpointRounding rounding)
        {
            // Builds terms by formatting to text first and parsing that text back.
            return Manager.TermsConverter.ToTerms(ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding));                
        }

        public override string ToString()
        {
            return ToString(15, 15, Manager.FractionsType.Proper, false, false, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Throws as soon as any argument's units differ from One. The loop checks from the last
        /// argument down to the first.
        /// </summary>
        public static void FireExceptionIfUnits(params BaseEntry[] args)
        {
            for (int i = args.Length - 1; i >= 0; i--)
            {
                if (!args[i].Units.MathEqual(Symbolic.Constants.One))
                    throw new Manager.GeneralException(Manager.Errors.UntilindedOperationsForArgumentsWithUnits);
            }
        }

    }
}
