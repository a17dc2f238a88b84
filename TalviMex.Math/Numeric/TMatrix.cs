using System;
using System.Collections.Generic;

using ErrorMess = TalviMex.Manager.Errors;
using TermType = TalviMex.Manager.TermType;
using TermsConverter = TalviMex.Manager.TermsConverter;

namespace TalviMex.Math.Numeric
{
    /// <summary>
    /// A matrix of numbers. The indexer is 0-based, while El, Row, Col, Minor, Alg and VMinor take
    /// the 1-based numbers typed in the worksheet. A scalar operand applies to every element; the
    /// product of two matrices is the matrix product, and dividing by a matrix multiplies by its
    /// inverse. The elements carry the units; the matrix itself has none.
    /// </summary>
    public sealed class TMatrix : BaseEntry
    {
        /// <summary>
        /// This array is shared with the caller, as in TSystem; Clone copies it.
        /// </summary>
        public readonly TNumber[,] matrix;

        /// <summary>
        /// A matrix is zero when every element is zero.
        /// </summary>
        public override bool IzZero
        {
            get
            {
                foreach (TNumber item in matrix)
                    if (!item.obj.IzZero)
                        return false;
                return true;
            }
        }

        public TMatrix(TNumber[,] matrix)
            : base(BaseEntryType.Matrix)
        {
            this.matrix = matrix;
            return;
        }

        public TNumber this[int row, int col]
        {
            get
            {
                return matrix[row, col];
            }
            set
            {
                matrix[row, col] = value;
            }
        }

        public int GetLength(int dimension)
        {
            return matrix.GetLength(dimension);
        }

        /// <summary>
        /// The number of elements, rows times columns.
        /// </summary>
        public int Length()
        {
            return matrix.Length;
        }

        private int Rows
        {
            get { return matrix.GetLength(0); }
        }

        private int Cols
        {
            get { return matrix.GetLength(1); }
        }

        /// <summary>
        /// A scalar becomes a 1x1 matrix.
        /// </summary>
        public static implicit operator TMatrix(TDouble value)
        {
            return Single(value);
        }

        public static implicit operator TMatrix(TFraction value)
        {
            return Single(value);
        }

        public static implicit operator TMatrix(TInfinity value)
        {
            return Single(value);
        }

        public static implicit operator TMatrix(TComplex value)
        {
            return Single(value);
        }

        /// <summary>
        /// A wrapped matrix is returned as it is and a scalar becomes a 1x1 matrix. A system has no
        /// matrix form and throws a type-check error.
        /// </summary>
        public static explicit operator TMatrix(TNumber value)
        {
            switch (value.obj.Type)
            {
                case BaseEntryType.Matrix:
                    return (TMatrix)value.obj;
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                    return Single(value.obj);
                default:
                    throw new MathTypeCheckException(value.obj.Type, BaseEntryType.Matrix);
            }
        }

        private static TMatrix Single(BaseEntry value)
        {
            return new TMatrix(new TNumber[,] { { (TNumber)value } });
        }

        public override BaseEntry Com(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                    return WithScalar(value, (e, s) => e + s);
                case BaseEntryType.Matrix:
                    return (this + (TMatrix)value).obj;
                case BaseEntryType.System:
                    return (new TSystem(this) + (TSystem)value).obj;
                default:
                    return base.Com(value);
            }
        }

        public override BaseEntry Sub(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                    return WithScalar(value, (e, s) => e - s);
                case BaseEntryType.Matrix:
                    return (this - (TMatrix)value).obj;
                case BaseEntryType.System:
                    return (new TSystem(this) - (TSystem)value).obj;
                default:
                    return base.Sub(value);
            }
        }

        public override BaseEntry Mul(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                    return WithScalar(value, (e, s) => e * s);
                case BaseEntryType.Matrix:
                    return (this * (TMatrix)value).obj;
                case BaseEntryType.System:
                    return (new TSystem(this) * (TSystem)value).obj;
                default:
                    return base.Mul(value);
            }
        }

        public override BaseEntry Div(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                    return WithScalar(value, (e, s) => e / s);
                case BaseEntryType.Matrix:
                    return (this / (TMatrix)value).obj;
                case BaseEntryType.System:
                    return (new TSystem(this) / (TSystem)value).obj;
                default:
                    return base.Div(value);
            }
        }

        public override BaseEntry Pow(BaseEntry value)
        {
            switch (value.Type)
            {
                case BaseEntryType.Double:
                case BaseEntryType.Fraction:
                case BaseEntryType.Infinity:
                case BaseEntryType.Complex:
                case BaseEntryType.Matrix:
                    return Power((TNumber)value).obj;
                case BaseEntryType.System:
                    return new TSystem(this).Power((TSystem)value).obj;
                default:
                    return base.Pow(value);
            }
        }

        private TMatrix WithScalar(BaseEntry value, Func<TNumber, TNumber, TNumber> operation)
        {
            TNumber scalar = value;
            return EachElement(this, e => operation(e, scalar));
        }

        private static TMatrix EachElement(TMatrix value, Func<TNumber, TNumber> operation)
        {
            TNumber[,] result = new TNumber[value.Rows, value.Cols];
            for (int i = 0; i < value.Rows; i++)
                for (int j = 0; j < value.Cols; j++)
                    result[i, j] = operation(value.matrix[i, j]);
            return new TMatrix(result);
        }

        private static TMatrix EachPair(TMatrix c1, TMatrix c2, Func<TNumber, TNumber, TNumber> operation)
        {
            if (c1.Rows != c2.Rows || c1.Cols != c2.Cols)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            TNumber[,] result = new TNumber[c1.Rows, c1.Cols];
            for (int i = 0; i < c1.Rows; i++)
                for (int j = 0; j < c1.Cols; j++)
                    result[i, j] = operation(c1.matrix[i, j], c2.matrix[i, j]);
            return new TMatrix(result);
        }

        /// <summary>
        /// The columns of c1 must match the rows of c2.
        /// </summary>
        private static TMatrix Product(TMatrix c1, TMatrix c2)
        {
            if (c1.Cols != c2.Rows)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            TNumber[,] result = new TNumber[c1.Rows, c2.Cols];
            for (int i = 0; i < c1.Rows; i++)
            {
                for (int j = 0; j < c2.Cols; j++)
                {
                    TNumber sum = c1.matrix[i, 0] * c2.matrix[0, j];
                    for (int k = 1; k < c1.Cols; k++)
                        sum = sum + c1.matrix[i, k] * c2.matrix[k, j];
                    result[i, j] = sum;
                }
            }
            return new TMatrix(result);
        }

        public static TNumber operator + (TComplex c1, TMatrix c2)
        {
            TNumber scalar = c1;
            return new TNumber { obj = EachElement(c2, e => scalar + e) };
        }

        public static TNumber operator - (TComplex c1, TMatrix c2)
        {
            TNumber scalar = c1;
            return new TNumber { obj = EachElement(c2, e => scalar - e) };
        }

        public static TNumber operator * (TComplex c1, TMatrix c2)
        {
            TNumber scalar = c1;
            return new TNumber { obj = EachElement(c2, e => scalar * e) };
        }

        /// <summary>
        /// A scalar over a matrix multiplies the scalar by the inverse.
        /// </summary>
        public static TNumber operator / (TComplex c1, TMatrix c2)
        {
            TNumber scalar = c1;
            return new TNumber { obj = EachElement(c2.Inverse(), e => scalar * e) };
        }

        public static TNumber operator + (TMatrix c1, TMatrix c2)
        {
            return new TNumber { obj = EachPair(c1, c2, (a, b) => a + b) };
        }

        public static TNumber operator - (TMatrix c1, TMatrix c2)
        {
            return new TNumber { obj = EachPair(c1, c2, (a, b) => a - b) };
        }

        public static TNumber operator * (TMatrix c1, TMatrix c2)
        {
            return new TNumber { obj = Product(c1, c2) };
        }

        public static TNumber operator / (TMatrix c1, TMatrix c2)
        {
            return new TNumber { obj = Product(c1, c2.Inverse()) };
        }

        /// <summary>
        /// Equal sizes and equal elements in the same places; two null references count as equal.
        /// </summary>
        public static bool operator == (TMatrix c1, TMatrix c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return (object)c1 == null && (object)c2 == null;
            if (c1.Rows != c2.Rows || c1.Cols != c2.Cols)
                return false;
            for (int i = 0; i < c1.Rows; i++)
                for (int j = 0; j < c1.Cols; j++)
                    if (c1.matrix[i, j] != c2.matrix[i, j])
                        return false;
            return true;
        }

        public static bool operator != (TMatrix c1, TMatrix c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Equals and GetHashCode keep reference semantics and ignore the value-based == operator.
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
        /// Integer powers of a square matrix: 0 gives the identity and a negative power is the
        /// power of the inverse, so M^-1 is the inverse. The exponent may be a 1x1 matrix. A 1x1
        /// matrix takes any exponent its element takes.
        /// </summary>
        public TNumber Power(TNumber value)
        {
            BaseEntry exponent = value.obj;
            if (exponent.Type == BaseEntryType.Matrix)
            {
                TMatrix m = (TMatrix)exponent;
                if (m.Length() != 1)
                    throw new Manager.GeneralException(ErrorMess.ErrParamNotScalar);
                exponent = m.matrix[0, 0].obj;
            }
            FireExceptionIfUnits(exponent);
            if (Length() == 1)
                return new TNumber { obj = Single(matrix[0, 0].Power((TNumber)exponent).obj) };
            CheckSquare();
            double d = exponent.Type == BaseEntryType.Double ? exponent.ToDouble() : Double.NaN;
            if (d != System.Math.Floor(d))
                throw new Manager.GeneralException(ErrorMess.NonIntegralValue);
            if (d == 0)
                return (TNumber)new TDouble(Rows).Identity();

            // Square-and-multiply over the bits of the exponent.
            TMatrix factor = d < 0 ? Inverse() : this;
            TMatrix result = null;
            for (long n = (long)System.Math.Abs(d); n > 0; n >>= 1)
            {
                if ((n & 1) == 1)
                    result = result == null ? factor : Product(result, factor);
                if (n > 1)
                    factor = Product(factor, factor);
            }
            return (TNumber)result;
        }

        private void CheckSquare()
        {
            if (Rows != Cols)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
        }

        private TNumber[,] CopyItems()
        {
            return (TNumber[,])matrix.Clone();
        }

        private static void SwapRows(TNumber[,] items, int row1, int row2)
        {
            if (row1 == row2)
                return;
            for (int j = 0; j < items.GetLength(1); j++)
            {
                TNumber temp = items[row1, j];
                items[row1, j] = items[row2, j];
                items[row2, j] = temp;
            }
        }

        /// <summary>
        /// The row, from the given one down, whose element in the column is the largest nonzero
        /// one in absolute value; -1 when the rest of the column is zero.
        /// </summary>
        private static int FindPivot(TNumber[,] items, int col, int fromRow)
        {
            int best = -1;
            double bestSize = 0;
            for (int i = fromRow; i < items.GetLength(0); i++)
            {
                BaseEntry item = items[i, col].obj;
                if (item.IzZero)
                    continue;
                double size = item.Type == BaseEntryType.Complex ?
                    ((TComplex)item).Abs().obj.ToDouble() : System.Math.Abs(item.ToDouble());
                if (best < 0 || size > bestSize)
                {
                    best = i;
                    bestSize = size;
                }
            }
            return best;
        }

        /// <summary>
        /// Gauss-Jordan elimination on exact fractions where the elements allow it. A singular
        /// matrix throws DivisionByZero.
        /// </summary>
        private TMatrix Inverse()
        {
            CheckSquare();
            int n = Rows;
            TNumber[,] a = CopyItems();
            TNumber[,] inverse = new TDouble(n).Identity().matrix;
            for (int col = 0; col < n; col++)
            {
                int pivot = FindPivot(a, col, col);
                if (pivot < 0)
                    throw new Manager.GeneralException(ErrorMess.DivisionByZero);
                SwapRows(a, pivot, col);
                SwapRows(inverse, pivot, col);
                TNumber p = a[col, col];
                for (int j = 0; j < n; j++)
                {
                    a[col, j] = a[col, j] / p;
                    inverse[col, j] = inverse[col, j] / p;
                }
                for (int i = 0; i < n; i++)
                {
                    if (i == col || a[i, col].obj.IzZero)
                        continue;
                    TNumber f = a[i, col];
                    for (int j = 0; j < n; j++)
                    {
                        a[i, j] = a[i, j] - f * a[col, j];
                        inverse[i, j] = inverse[i, j] - f * inverse[col, j];
                    }
                }
            }
            return new TMatrix(inverse);
        }

        /// <summary>
        /// The product of the pivots of Gaussian elimination, with the sign of the row swaps.
        /// </summary>
        public BaseEntry Determinant()
        {
            CheckSquare();
            int n = Rows;
            TNumber[,] a = CopyItems();
            TNumber det = null;
            bool negative = false;
            for (int col = 0; col < n; col++)
            {
                int pivot = FindPivot(a, col, col);
                if (pivot < 0)
                    return new TDouble(0);
                if (pivot != col)
                {
                    SwapRows(a, pivot, col);
                    negative = !negative;
                }
                // Only the columns to the right are read again, so the eliminated column is not
                // updated.
                for (int i = col + 1; i < n; i++)
                {
                    if (a[i, col].obj.IzZero)
                        continue;
                    TNumber f = a[i, col] / a[col, col];
                    for (int j = col + 1; j < n; j++)
                        a[i, j] = a[i, j] - f * a[col, j];
                }
                det = det == null ? a[col, col] : det * a[col, col];
            }
            return (negative ? 0 - det : det).obj;
        }

        /// <summary>
        /// The number of nonzero pivots left by Gaussian elimination.
        /// </summary>
        public BaseEntry Rank()
        {
            TNumber[,] a = CopyItems();
            int rank = 0;
            for (int col = 0; col < Cols && rank < Rows; col++)
            {
                int pivot = FindPivot(a, col, rank);
                if (pivot < 0)
                    continue;
                SwapRows(a, pivot, rank);
                for (int i = rank + 1; i < Rows; i++)
                {
                    if (a[i, col].obj.IzZero)
                        continue;
                    TNumber f = a[i, col] / a[rank, col];
                    for (int j = col + 1; j < Cols; j++)
                        a[i, j] = a[i, j] - f * a[rank, j];
                }
                rank++;
            }
            return new TDouble(rank);
        }

        public BaseEntry Trace()
        {
            CheckSquare();
            TNumber sum = matrix[0, 0];
            for (int i = 1; i < Rows; i++)
                sum = sum + matrix[i, i];
            return sum.obj;
        }

        public TMatrix Transpose()
        {
            TNumber[,] result = new TNumber[Cols, Rows];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    result[j, i] = matrix[i, j];
            return new TMatrix(result);
        }

        private void CheckRow(int row)
        {
            if (row < 1 || row > Rows)
                throw new Manager.GeneralException(ErrorMess.WrongIndex);
        }

        private void CheckCol(int col)
        {
            if (col < 1 || col > Cols)
                throw new Manager.GeneralException(ErrorMess.WrongIndex);
        }

        public TNumber El(int row, int col)
        {
            CheckRow(row);
            CheckCol(col);
            return matrix[row - 1, col - 1];
        }

        public TMatrix Row(int row)
        {
            CheckRow(row);
            return Submatrix(row - 1, row - 1, 0, Cols - 1);
        }

        public TMatrix Col(int col)
        {
            CheckCol(col);
            return Submatrix(0, Rows - 1, col - 1, col - 1);
        }

        /// <summary>
        /// Rows and columns from start to end, 0-based and inclusive.
        /// </summary>
        public TMatrix Submatrix(int startRow, int endRow, int startCol, int endCol)
        {
            if (startRow < 0 || startRow > endRow || endRow >= Rows ||
                startCol < 0 || startCol > endCol || endCol >= Cols)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            TNumber[,] result = new TNumber[endRow - startRow + 1, endCol - startCol + 1];
            for (int i = startRow; i <= endRow; i++)
                for (int j = startCol; j <= endCol; j++)
                    result[i - startRow, j - startCol] = matrix[i, j];
            return new TMatrix(result);
        }

        /// <summary>
        /// The matrix without the given row and column.
        /// </summary>
        public TMatrix VMinor(int row, int col)
        {
            CheckRow(row);
            CheckCol(col);
            if (Rows < 2 || Cols < 2)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            TNumber[,] result = new TNumber[Rows - 1, Cols - 1];
            for (int i = 0, ri = 0; i < Rows; i++)
            {
                if (i == row - 1)
                    continue;
                for (int j = 0, rj = 0; j < Cols; j++)
                {
                    if (j == col - 1)
                        continue;
                    result[ri, rj++] = matrix[i, j];
                }
                ri++;
            }
            return new TMatrix(result);
        }

        /// <summary>
        /// The determinant of VMinor.
        /// </summary>
        public TNumber Minor(int row, int col)
        {
            CheckSquare();
            return (TNumber)VMinor(row, col).Determinant();
        }

        /// <summary>
        /// The cofactor: the minor with the sign (-1)^(row + col).
        /// </summary>
        public TNumber Alg(int row, int col)
        {
            TNumber minor = Minor(row, col);
            return (row + col) % 2 == 0 ? minor : 0 - minor;
        }

        /// <summary>
        /// A column vector becomes the square matrix with the vector on its diagonal.
        /// </summary>
        public TMatrix Diag()
        {
            if (Cols != 1)
                throw new Manager.GeneralException(ErrorMess.ErrNotAVectorFormat);
            TNumber[,] result = new TNumber[Rows, Rows];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Rows; j++)
                    result[i, j] = i == j ? matrix[i, 0] : 0.0;
            return new TMatrix(result);
        }

        /// <summary>
        /// The element at a row-major position; for a vector, the position in the vector.
        /// </summary>
        private TNumber At(int index)
        {
            return matrix[index / Cols, index % Cols];
        }

        /// <summary>
        /// The cross product of two vectors of three elements. The result has the shape of this.
        /// </summary>
        public TMatrix VMultiplication(TMatrix value)
        {
            if ((Rows != 1 && Cols != 1) || (value.Rows != 1 && value.Cols != 1))
                throw new Manager.GeneralException(ErrorMess.ErrArgumentMustBeVector);
            if (Length() != 3 || value.Length() != 3)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            TNumber[,] result = new TNumber[Rows, Cols];
            for (int i = 0; i < 3; i++)
            {
                int i1 = (i + 1) % 3;
                int i2 = (i + 2) % 3;
                TNumber item = At(i1) * value.At(i2) - At(i2) * value.At(i1);
                result[i / Cols, i % Cols] = item;
            }
            return new TMatrix(result);
        }

        public TMatrix Re()
        {
            return EachElement(this, e => e.Re());
        }

        public TMatrix Im()
        {
            return EachElement(this, e => e.Im());
        }

        /// <summary>
        /// The largest element; elements must be real.
        /// </summary>
        public TNumber Max()
        {
            TNumber result = matrix[0, 0];
            foreach (TNumber item in matrix)
                if (item > result)
                    result = item;
            return result;
        }

        public TNumber Min()
        {
            TNumber result = matrix[0, 0];
            foreach (TNumber item in matrix)
                if (item < result)
                    result = item;
            return result;
        }

        /// <summary>
        /// The largest sum of the absolute values along one row (rows is true) or one column.
        /// </summary>
        private TNumber MaxAbsSum(bool rows)
        {
            int outer = rows ? Rows : Cols;
            int inner = rows ? Cols : Rows;
            TNumber result = null;
            for (int i = 0; i < outer; i++)
            {
                TNumber sum = (rows ? matrix[i, 0] : matrix[0, i]).Abs();
                for (int j = 1; j < inner; j++)
                    sum = sum + (rows ? matrix[i, j] : matrix[j, i]).Abs();
                if (result == null || sum > result)
                    result = sum;
            }
            return result;
        }

        /// <summary>
        /// The infinity norm, the largest absolute row sum.
        /// </summary>
        public TNumber NormI()
        {
            return MaxAbsSum(true);
        }

        /// <summary>
        /// The 1-norm, the largest absolute column sum.
        /// </summary>
        public TNumber Norm1()
        {
            return MaxAbsSum(false);
        }

        /// <summary>
        /// The Euclidean (Frobenius) norm, the square root of the sum of the squared absolute
        /// values.
        /// </summary>
        public TNumber NormE()
        {
            TNumber sum = null;
            foreach (TNumber item in matrix)
            {
                TNumber abs = item.Abs();
                sum = sum == null ? abs * abs : sum + abs * abs;
            }
            return sum.Power(new TNumber(1, 2));
        }

        /// <summary>
        /// The rows in reverse order; a single row has its elements reversed.
        /// </summary>
        public TMatrix Reverse()
        {
            TNumber[,] result = new TNumber[Rows, Cols];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    result[i, j] = Rows == 1 ? matrix[0, Cols - 1 - j] : matrix[Rows - 1 - i, j];
            return new TMatrix(result);
        }

        /// <summary>
        /// A vector sorted in ascending order.
        /// </summary>
        public TMatrix Sort()
        {
            if (Rows != 1 && Cols != 1)
                throw new Manager.GeneralException(ErrorMess.ErrNotAVectorFormat);
            TNumber[,] result = CopyItems();
            MatrixSort.Sort(ref result, MatrixSort.TypeSort.VectorSort, 0);
            return new TMatrix(result);
        }

        /// <summary>
        /// The columns reordered so that the given row, 0-based, is ascending.
        /// </summary>
        public TMatrix RSort(int row)
        {
            CheckRow(row + 1);
            TNumber[,] result = CopyItems();
            MatrixSort.Sort(ref result, MatrixSort.TypeSort.RowSort, row);
            return new TMatrix(result);
        }

        /// <summary>
        /// The rows reordered so that the given column, 0-based, is ascending.
        /// </summary>
        public TMatrix CSort(int col)
        {
            CheckCol(col + 1);
            TNumber[,] result = CopyItems();
            MatrixSort.Sort(ref result, MatrixSort.TypeSort.ColSort, col);
            return new TMatrix(result);
        }

        /// <summary>
        /// The roots of the polynomial whose coefficients, highest degree first, form this column
        /// (the order Polyroots2 uses), found together by the Durand-Kerner iteration. Leading
        /// zeros are dropped. A root whose imaginary part is below 1e-12 of its size (or of 1) is
        /// returned as real.
        /// </summary>
        public TMatrix PolyRoots()
        {
            if (Cols != 1)
                throw new Manager.GeneralException(ErrorMess.ErrNotAVectorFormat);
            int first = 0;
            while (first < Rows && matrix[first, 0].obj.IzZero)
                first++;
            int degree = Rows - 1 - first;
            if (degree < 1)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);

            // Monic coefficients cr + i*ci, highest degree first.
            double[] cr = new double[degree + 1];
            double[] ci = new double[degree + 1];
            for (int k = 0; k <= degree; k++)
                PartsOf(matrix[first + k, 0].obj, out cr[k], out ci[k]);
            double lr = cr[0], li = ci[0];
            for (int k = 0; k <= degree; k++)
                Divide(cr[k], ci[k], lr, li, out cr[k], out ci[k]);

            // Distinct starting points on powers of 0.4 + 0.9i.
            double[] zr = new double[degree];
            double[] zi = new double[degree];
            double sr = 1, si = 0;
            for (int k = 0; k < degree; k++)
            {
                zr[k] = sr;
                zi[k] = si;
                double tr = sr * 0.4 - si * 0.9;
                si = sr * 0.9 + si * 0.4;
                sr = tr;
            }

            for (int iteration = 0; iteration < 1000; iteration++)
            {
                double change = 0;
                for (int k = 0; k < degree; k++)
                {
                    // The value of the polynomial at z by Horner's rule.
                    double pr = 1, pi = 0;
                    for (int c = 1; c <= degree; c++)
                    {
                        double tr = pr * zr[k] - pi * zi[k] + cr[c];
                        pi = pr * zi[k] + pi * zr[k] + ci[c];
                        pr = tr;
                    }
                    // Divided by the product of the differences to the other roots.
                    double qr = 1, qi = 0;
                    for (int j = 0; j < degree; j++)
                    {
                        if (j == k)
                            continue;
                        double dr = zr[k] - zr[j], di = zi[k] - zi[j];
                        double tr = qr * dr - qi * di;
                        qi = qr * di + qi * dr;
                        qr = tr;
                    }
                    double wr, wi;
                    Divide(pr, pi, qr, qi, out wr, out wi);
                    zr[k] -= wr;
                    zi[k] -= wi;
                    change = System.Math.Max(change, Hypot(wr, wi) / System.Math.Max(1, Hypot(zr[k], zi[k])));
                }
                if (change < 1e-15)
                    break;
            }

            TNumber[,] result = new TNumber[degree, 1];
            for (int k = 0; k < degree; k++)
            {
                if (System.Math.Abs(zi[k]) <= 1e-12 * System.Math.Max(1, Hypot(zr[k], zi[k])))
                    result[k, 0] = zr[k];
                else
                    result[k, 0] = new TComplex(zr[k], zi[k]);
            }
            return new TMatrix(result);
        }

        private static void PartsOf(BaseEntry value, out double re, out double im)
        {
            if (value.Type == BaseEntryType.Complex)
            {
                re = ((TComplex)value).Re.ToDouble();
                im = ((TComplex)value).Im.ToDouble();
            }
            else
            {
                re = value.ToDouble();
                im = 0;
            }
        }

        private static void Divide(double ar, double ai, double br, double bi, out double re, out double im)
        {
            double d = br * br + bi * bi;
            re = (ar * br + ai * bi) / d;
            im = (ai * br - ar * bi) / d;
        }

        private static double Hypot(double re, double im)
        {
            return System.Math.Sqrt(re * re + im * im);
        }

        /// <summary>
        /// The discrete Fourier transform X(k) = sum of x(j)*e^(-2*pi*i*j*k/count) of count values
        /// of data taken step apart, as a column. Missing values past the end count as 0, so a
        /// count above the data length pads with zeros and a smaller count truncates.
        /// </summary>
        public TMatrix FFT(double[] data, int count, int step)
        {
            if (count < 1)
                throw new Manager.GeneralException(ErrorMess.ErrInvalidRangeOrDimensions);
            double[] re = new double[count];
            double[] im = new double[count];
            Transform(data, 0, count, step, re, im, 0);
            TNumber[,] result = new TNumber[count, 1];
            for (int k = 0; k < count; k++)
            {
                if (im[k] == 0)
                    result[k, 0] = re[k];
                else
                    result[k, 0] = new TComplex(re[k], im[k]);
            }
            return new TMatrix(result);
        }

        /// <summary>
        /// Radix-2 splitting into even and odd values while count is even; an odd count is
        /// transformed directly. Writes count results into re and im from position at.
        /// </summary>
        private static void Transform(double[] data, int offset, int count, int step, double[] re, double[] im, int at)
        {
            if (count % 2 == 1)
            {
                for (int k = 0; k < count; k++)
                {
                    double sr = 0, si = 0;
                    for (int j = 0; j < count; j++)
                    {
                        int index = offset + j * step;
                        double x = index < data.Length ? data[index] : 0;
                        double angle = -2 * System.Math.PI * ((long)j * k % count) / count;
                        sr += x * System.Math.Cos(angle);
                        si += x * System.Math.Sin(angle);
                    }
                    re[at + k] = sr;
                    im[at + k] = si;
                }
                return;
            }
            int half = count / 2;
            Transform(data, offset, half, step * 2, re, im, at);
            Transform(data, offset + step, half, step * 2, re, im, at + half);
            for (int k = 0; k < half; k++)
            {
                double angle = -2 * System.Math.PI * k / count;
                double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
                double er = re[at + k], ei = im[at + k];
                double odr = re[at + half + k], odi = im[at + half + k];
                double tr = c * odr - s * odi;
                double ti = c * odi + s * odr;
                re[at + k] = er + tr;
                im[at + k] = ei + ti;
                re[at + half + k] = er - tr;
                im[at + half + k] = ei - ti;
            }
        }

        /// <summary>
        /// The index i of the interval x[i]..x[i + 1] that holds point, x ascending; a point
        /// outside takes the first or last interval.
        /// </summary>
        private static int Interval(double[] x, double point)
        {
            int i = 0;
            while (i < x.Length - 2 && point >= x[i + 1])
                i++;
            return i;
        }

        /// <summary>
        /// Linear interpolation of the points (x, y) at point, x ascending. Outside the range the
        /// end line continues.
        /// </summary>
        public TNumber Linterp(double[] x, double[] y, double point)
        {
            int i = Interval(x, point);
            return y[i] + (y[i + 1] - y[i]) * (point - x[i]) / (x[i + 1] - x[i]);
        }

        /// <summary>
        /// Natural cubic spline interpolation (zero second derivative at both ends). Outside the
        /// range the end cubic continues.
        /// </summary>
        public TNumber Cinterp(double[] x, double[] y, double point)
        {
            int n = x.Length;
            // Second derivatives m from the tridiagonal system, by forward elimination and back
            // substitution.
            double[] m = new double[n];
            double[] c = new double[n];
            double[] r = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = x[i] - x[i - 1];
                double h1 = x[i + 1] - x[i];
                double diag = 2 * (h0 + h1) - h0 * c[i - 1];
                c[i] = h1 / diag;
                r[i] = (6 * ((y[i + 1] - y[i]) / h1 - (y[i] - y[i - 1]) / h0) - h0 * r[i - 1]) / diag;
            }
            for (int i = n - 2; i > 0; i--)
                m[i] = r[i] - c[i] * m[i + 1];

            int k = Interval(x, point);
            double h = x[k + 1] - x[k];
            double a = (x[k + 1] - point) / h;
            double b = (point - x[k]) / h;
            return a * y[k] + b * y[k + 1] + ((a * a * a - a) * m[k] + (b * b * b - b) * m[k + 1]) * h * h / 6;
        }

        /// <summary>
        /// Akima spline interpolation: a cubic on each interval with slopes that follow the local
        /// trend, so single outliers do not make it swing. Two points give a line. Outside the
        /// range the end cubic continues.
        /// </summary>
        public TNumber Ainterp(double[] x, double[] y, double point)
        {
            int n = x.Length;
            if (n == 2)
                return Linterp(x, y, point);
            // Slopes of the intervals at s[i + 2], with two more at each end continued linearly.
            double[] s = new double[n + 3];
            for (int i = 0; i < n - 1; i++)
                s[i + 2] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]);
            s[1] = 2 * s[2] - s[3];
            s[0] = 2 * s[1] - s[2];
            s[n + 1] = 2 * s[n] - s[n - 1];
            s[n + 2] = 2 * s[n + 1] - s[n];
            // The slope at point i weighs the slopes on its two sides.
            double[] t = new double[n];
            for (int i = 0; i < n; i++)
            {
                double w1 = System.Math.Abs(s[i + 3] - s[i + 2]);
                double w2 = System.Math.Abs(s[i + 1] - s[i]);
                if (w1 + w2 == 0)
                    t[i] = (s[i + 1] + s[i + 2]) / 2;
                else
                    t[i] = (w1 * s[i + 1] + w2 * s[i + 2]) / (w1 + w2);
            }

            int k = Interval(x, point);
            double h = x[k + 1] - x[k];
            double u = (point - x[k]) / h;
            return (2 * u * u * u - 3 * u * u + 1) * y[k] + (u * u * u - 2 * u * u + u) * h * t[k] +
                (-2 * u * u * u + 3 * u * u) * y[k + 1] + (u * u * u - u * u) * h * t[k + 1];
        }

        /// <summary>
        /// The copy has its own array; the elements are shared.
        /// </summary>
        public override BaseEntry Clone()
        {
            return new TMatrix(CopyItems()) { Units = Units };
        }

        /// <summary>
        /// Only a 1x1 matrix has a scalar value; any other size gives NaN, as in TSystem.
        /// </summary>
        public override double ToDouble()
        {
            if (matrix.Length == 1)
                return matrix[0, 0].obj.ToDouble();
            return Double.NaN;
        }

        /// <summary>
        /// mat(a11, …, amn, m, n): the elements row by row, then the number of rows and of columns,
        /// and a Mat call with m*n + 2 arguments.
        /// </summary>
        public override Manager.Term[] ToTerms(int decimalPlaces, int exponentialThreshold, Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            List<Manager.Term> list = new List<Manager.Term>();
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    list.AddRange(matrix[i, j].obj.ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding));
            list.Add(new Manager.Term(Rows.ToString(), TermType.Value, 0));
            list.Add(new Manager.Term(Cols.ToString(), TermType.Value, 0));
            list.Add(new Manager.Term(Manager.Functions.Mat, TermType.Function, Length() + 2));
            return list.ToArray();
        }

        public override string ToString(int decimalPlaces, int exponentialThreshold, Manager.FractionsType fractionType, bool trailingZeros, bool significantDigits, MidpointRounding rounding)
        {
            Manager.Term[] termList = ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros, significantDigits, rounding);
            return TermsConverter.ToString(termList);
        }
    }
}
