/*
 * Represents a set of alternative values, such as several roots, stored as a flat array of
 * numbers. Scalars and matrices are wrapped into one-element systems through constructors and
 * implicit conversions. Binary operations then combine every element of one system with every
 * element of the other, and each pair is dispatched through the BaseEntry methods of that element.
 * Unary functions map element by element and keep the length. Output wraps the element terms in a
 * Sys function call, and a single-element system prints as its plain value.
 */
using System;
using System.Collections.Generic;

using ErrorMess = TalviMex.Manager.Errors;
using TermType = TalviMex.Manager.TermType;
using TermsConverter = TalviMex.Manager.TermsConverter;

namespace TalviMex.Math.Numeric
{
    public sealed class TSystem : BaseEntry
    {
        /// <summary>
        /// readonly fixes only the array reference; the operators below create the array first and
        /// fill its slots afterwards.
        /// </summary>
        public readonly TNumber[] matrix;

        public override bool IzZero
        {
            get
            {
                // A system is never treated as zero, so the unit helpers always apply their full
                // rules to it.
                return false;
            }
        }

        public TSystem(TNumber[] matrix)
            : base(BaseEntryType.System)
        {
            this.matrix = matrix;
            return;
        }

        public TSystem(TFraction value)
            : this(new TNumber[] { value })
        {
            return;
        }

        public TSystem(TInfinity value)
            : this(new TNumber[] { value })
        {
            return;
        }

        public TSystem(TComplex value)
            : this(new TNumber[] { value })
        {
            return;
        }

        public TSystem(TMatrix value)
            : this(new TNumber[] { value })
        {
            return;
        }

        /// <summary>
        /// These conversions let Com, Sub, Mul and Div pass a scalar straight to the TSystem
        /// operators, where it becomes a one-element system.
        /// </summary>
        public static implicit operator TSystem(double value)
        {
            return new TSystem(new TNumber[] { value });
        }

        public static implicit operator TSystem(TDouble value)
        {
            return new TSystem(new TNumber[] { value });
        }

        public static implicit operator TSystem(TFraction value)
        {
            return new TSystem(value);
        }

        public static implicit operator TSystem(TInfinity value)
        {
            return new TSystem(value);
        }

        public static implicit operator TSystem(TComplex value)
        {
            return new TSystem(value);
        }

        /// <summary>
        /// Each supported operand type is turned into a system, so every case ends in the
        /// system-by-system operator. A matrix goes through the constructor because no implicit
        /// conversion exists for it. Other types fall back to the base type-check error.
        /// </summary>
        public override BaseEntry Com(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return (this + (TDouble)value).obj;
                case BaseEntryType.Fraction:
                    return (this + (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return (this + (TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return (this + (TComplex)value).obj;
                case BaseEntryType.Matrix:
                    return (this + new TSystem((TMatrix)value)).obj;
                case BaseEntryType.System:
                    return (this + (TSystem)value).obj;
                default:
                    return base.Com(value);
            }
        }

        public override BaseEntry Sub(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return (this - (TDouble)value).obj;
                case BaseEntryType.Fraction:
                    return (this - (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return (this - (TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return (this - (TComplex)value).obj;
                case BaseEntryType.Matrix:
                    return (this - new TSystem((TMatrix)value)).obj;
                case BaseEntryType.System:
                    return (this - (TSystem)value).obj;
                default:
                    return base.Sub(value);
            }
        }

        public override BaseEntry Mul(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return (this * (TDouble)value).obj;
                case BaseEntryType.Fraction:
                    return (this * (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return (this * (TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return (this * (TComplex)value).obj;
                case BaseEntryType.Matrix:
                    return (this * new TSystem((TMatrix)value)).obj;
                case BaseEntryType.System:
                    return (this * (TSystem)value).obj;
                default:
                    return base.Mul(value);
            }
        }

        public override BaseEntry Div(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return (this / (TDouble)value).obj;
                case BaseEntryType.Fraction:
                    return (this / (TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return (this / (TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return (this / (TComplex)value).obj;
                case BaseEntryType.Matrix:
                    return (this / new TSystem((TMatrix)value)).obj;
                case BaseEntryType.System:
                    return (this / (TSystem)value).obj;
                default:
                    return base.Div(value);
            }
        }

        public override BaseEntry Pow(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                    return Power((TDouble)value).obj;
                case BaseEntryType.Fraction:
                    return Power((TFraction)value).obj;
                case BaseEntryType.Infinity:
                    return Power((TInfinity)value).obj;
                case BaseEntryType.Complex:
                    return Power((TComplex)value).obj;
                case BaseEntryType.Matrix:
                    return Power(new TSystem((TMatrix)value)).obj;
                case BaseEntryType.System:
                    return Power((TSystem)value).obj;
                default:
                    return base.Pow(value);
            }
        }

        /// <summary>
        /// Forms every pairwise sum, so the result has c1.Length * c2.Length elements with c1's
        /// index varying fastest. For example, {a, b} + {x, y} gives {a+x, b+x, a+y, b+y}.
        /// </summary>
        public static TNumber operator + (TSystem c1, TSystem c2)
        {
            TSystem result = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
            int counter = 0;
            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                {
                    // Each pair goes through the element's own Com, so the numeric type and unit
                    // rules of that pair decide the result.
                    result.matrix[counter++] = (TNumber)(c1.matrix[i].obj.Com(c2.matrix[j].obj));
                }
            }
            return (TNumber)result;
        }

        /// <summary>
        /// Pairwise differences in the same order as addition: {a, b} - {x, y} gives {a-x, b-x,
        /// a-y, b-y}.
        /// </summary>
        public static TNumber operator - (TSystem c1, TSystem c2)
        {
            TSystem result = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
            int counter = 0;
            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                {
                    result.matrix[counter++] = (TNumber)(c1.matrix[i].obj.Sub(c2.matrix[j].obj));
                }
            }
            return (TNumber)result;
        }

        /// <summary>
        /// Pairwise products in the same order as addition, with the same result length.
        /// </summary>
        public static TNumber operator * (TSystem c1, TSystem c2)
        {
            TSystem result = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
            int counter = 0;
            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                {
                    result.matrix[counter++] = (TNumber)(c1.matrix[i].obj.Mul(c2.matrix[j].obj));
                }
            }
            return (TNumber)result;
        }

        /// <summary>
        /// Pairwise quotients in the same order as addition; an error from any element's Div stops
        /// the whole operation.
        /// </summary>
        public static TNumber operator / (TSystem c1, TSystem c2)
        {
            TSystem result = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
            int counter = 0;
            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                {
                    result.matrix[counter++] = (TNumber)(c1.matrix[i].obj.Div(c2.matrix[j].obj));
                }
            }
            return (TNumber)result;
        }

        /// <summary>
        /// Equality needs the same length and element-wise equality in the same order, so {1, 2}
        /// and {2, 1} compare unequal. Two null references are equal, and one null is never equal
        /// to a system.
        /// </summary>
        public static bool operator == (TSystem c1, TSystem c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return (object)c1 == null && (object)c2 == null;
            if (c1.matrix.Length != c2.matrix.Length)
                return false;
            for(int i = 0; i < c1.matrix.Length; i++)
                if (c1.matrix[i] != c2.matrix[i])
                    return false;
            return true;
        }

        public static bool operator != (TSystem c1, TSystem c2)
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

        /// <summary>
        /// Raises every element to every exponent, looping in the same order as the binary
        /// operators. If a single power yields a system, such as several roots, its elements are
        /// spliced in. The result can therefore be longer than the product of the two lengths.
        /// </summary>
        public TNumber Power(TSystem value)
        {
            List<TNumber> result = new List<TNumber>();
            for (int j = 0; j < value.matrix.Length; j++)
            {
            for (int i = 0; i < this.matrix.Length; i++)
                {
                    TNumber r = this.matrix[i];
                    TNumber v = value.matrix[j];
                    TNumber p = r.Power(v);
                    if (p.obj is TSystem)
                    {
                        TSystem sys = (TSystem)p.obj;
                        result.AddRange(sys.matrix);
                    }
                    else
                    {
                        result.Add(p);
                    }
                }
            }
            return (TNumber)new TSystem(result.ToArray());
        }

        /// <summary>
        /// Treats the system as a column with 1-based indices: the column must be 1 and the row
        /// from 1 to Length. El(2, 1) returns the second element, and El(0, 1) or El(1, 2) throws
        /// OutOfRange.
        /// </summary>
        public TNumber El(int row, int col)
        {
            if (matrix.Length < row || 1 != col || row < 1)
                throw new Manager.GeneralException(ErrorMess.OutOfRange);
            return matrix[row - 1];
        }

        /// <summary>
        /// Each unary function from here on applies the same function of TNumber to every element
        /// and keeps their order and count.
        /// </summary>
        public TNumber Sign()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Sign();
            return (TNumber)result;
        }

        public TNumber Factorial()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Factorial();
            return (TNumber)result;
        }
		
        public TNumber Transpose()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Transpose();
            return (TNumber)result;
        }
		
        public TNumber Trace()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Trace();
            return (TNumber)result;
        }

        public TNumber Rank()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Rank();
            return (TNumber)result;
        }
		
        public TNumber Determinant()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Determinant();
            return (TNumber)result;
        }

        public TNumber Arg()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Arg();
            return (TNumber)result;
        }

        public TNumber Abs()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Abs();
            return (TNumber)result;
        }

        public TNumber Re()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Re();
            return (TNumber)result;
        }

        public TNumber Im()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Im();
            return (TNumber)result;
        }

        public TNumber Max()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Max();
            return (TNumber)result;
        }

        public TNumber Min()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Min();
            return (TNumber)result;
        }

        /// <summary>
        /// The trigonometric overrides replace the double-based versions of BaseEntry with
        /// element-wise ones and return the system itself rather than a TNumber.
        /// </summary>
        public override BaseEntry Sin()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Sin();
            return result;
        }

        public override BaseEntry Cos()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Cos();
            return result;
        }

        public override BaseEntry Tan()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Tan();
            return result;
        }

        public override BaseEntry Cot()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Cot();
            return result;
        }

        public TNumber ASin()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ASin();
            return (TNumber)result;
        }

        public TNumber ACos()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ACos();
            return (TNumber)result;
        }

        public TNumber ATan()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ATan();
            return (TNumber)result;
        }

        /// <summary>
        /// Every element receives the whole Base system as its second argument, so the pairing is
        /// left to the ATan2 of each element.
        /// </summary>
        public TNumber ATan2(TSystem Base)
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ATan2(Base);
            return (TNumber)result;
        }

        public TNumber ACot()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ACot();
            return (TNumber)result;
        }

        public TNumber ASinH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ASinH();
            return (TNumber)result;
        }

        public TNumber ACosH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ACosH();
            return (TNumber)result;
        }

        public TNumber ATanH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ATanH();
            return (TNumber)result;
        }

        public TNumber ACotH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].ACotH();
            return (TNumber)result;
        }

        public TNumber SinH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].SinH();
            return (TNumber)result;
        }

        public TNumber CosH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].CosH();
            return (TNumber)result;
        }

        public TNumber TanH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].TanH();
            return (TNumber)result;
        }

        public TNumber CotH()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].CotH();
            return (TNumber)result;
        }

        public TNumber Ln()
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length]);
            for (int i = 0; i < this.matrix.Length; i++)
                result.matrix[i] = this.matrix[i].Ln();
            return (TNumber)result;
        }

        /// <summary>
        /// Unlike ATan2, this pairs every value with every base, in the same order as the binary
        /// operators, giving this.Length * Base.Length results.
        /// </summary>
        public TNumber Log(TSystem Base)
        {
            TSystem result = new TSystem(new TNumber[this.matrix.Length * Base.matrix.Length]);
            int counter = 0;
            for (int j = 0; j < Base.matrix.Length; j++)
            {
                for (int i = 0; i < this.matrix.Length; i++)
                {
                    result.matrix[counter++] = this.matrix[i].Log(Base.matrix[j].obj);
                }
            }
            return (TNumber)result;
        }

        /// <summary>
        /// True when the text form of any earlier element matches the element at inc. It compares
        /// strings, so values count as duplicates when they print the same.
        /// </summary>
        private bool Repeat(int inc)
        {
            for (int i = 0; i < inc; i++)
                if (matrix[i].obj.ToString() == matrix[inc].obj.ToString())
                    return true;
            return false;
        }

        public override BaseEntry Clone()
        {
            return this;
        }

        /// <summary>
        /// A system of one element converts to that element's double; any other length gives NaN.
        /// </summary>
        public override double ToDouble()
        {
            if (matrix.Length == 1)
            {
                return matrix[0].obj.ToDouble();
            }
            return Double.NaN;
        }

        /// <summary>
        /// Formats one element. A 1x1 matrix prints as its lone entry, and a larger matrix prints
        /// as a whole.
        /// </summary>
        private Manager.Term[] MatrixToEI(TMatrix value, 
            int decimalPlaces,
            int exponentialThreshold,
            Manager.FractionsType fractionType, 
            bool trailingZeros, 
            bool significantDigits,
            MidpointRounding rounding)
        {
            if (value.Length() == 1)
            {
                var ret = value[0, 0].obj.ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
                return ret;
            }
            else
            {
                var ret = value.ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
                return ret;
            }
        }

        public override Manager.Term[] ToTerms(int decimalPlaces, int exponentialThreshold, Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            // A single-element system prints as its bare value with no Sys wrapper, so wrapping a
            // scalar does not change how it appears.
            if (matrix.Length == 1)
            {
                return MatrixToEI((TMatrix)matrix[0], decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
            }
            else
            {
                int size = 0;
                List<Manager.Term> list = new List<Manager.Term>();
                for (int i = 0; i < matrix.Length; i++)
                {
                    // With the ExceptRepeated setting, elements whose text matches an earlier one
                    // are skipped, and size counts only those emitted.
                    if (!(Manager.GlobalProfile.SystemItemsType == Manager.SysSettings.ExceptRepeated && Repeat(i)))
                    {
                        Manager.Term[] te = MatrixToEI((TMatrix)matrix[i], decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
                        list.AddRange(te);
                        size++;
                    }
                }
                // Closes the list with size, then 1, then a Sys call of size + 2 arguments. Three
                // emitted values give their terms followed by "3", "1" and Sys with 5 arguments.
                list.Add(new Manager.Term(size.ToString(), TermType.Value));
                list.Add(new Manager.Term("1", TermType.Value));
                list.Add(new Manager.Term(Manager.Functions.Sys, TermType.FunctionInvoke, size + 2));
                return list.ToArray();
            }
        }

        public override string ToString(int decimalPlaces, int exponentialThreshold, Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            // Builds the terms first and then joins them into text, so printing and term output
            // always agree.
            Manager.Term[] termList = ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
            return TermsConverter.ToString(termList);
        }
    }
}
