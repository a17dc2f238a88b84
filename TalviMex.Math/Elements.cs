/*
 * Reads and writes matrix elements addressed by one-based indices, as in el(matrix, i) or
 * el(matrix, row, col). A matrix is a structure entry whose items hold the elements row by row,
 * followed by two text items giving the row and column counts. For reading, the public
 * TryGetElementByIndex evaluates the matrix argument and hands it to the private overload, which
 * picks one item or builds a submatrix. For writing, TrySetElementsByIndex gets zero-based indices
 * from CalculateIndeces, resizes the layout with GetPreparedValue and returns a new definition.
 * TryArraysHandling and TryMultiHandling instead turn one assignment into many Store.AddDefinition
 * calls.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Math
{
    using Controls;
    using Manager;
    using Numeric;
    using Symbolic;

    public static class Elements
    {
        /// <summary>
        /// Converts one-based index values into zero-based ints in list. A capacity of 1 reads
        /// source as a single number; any other capacity treats source as a TMatrix and reads its
        /// cells row by row. Returns false at the first value below 1, fractional, or past length,
        /// which can leave list partly filled. For example, 3 with length 5 gives 2, but 6 gives
        /// false.
        /// </summary>
        private static bool FillInElements(int capacity, int length, BaseEntry source, out int[] list)
        {
            double val;
            int id = 0;
            list = new int[capacity];
            if (capacity == 1)
            {
                val = source.ToDouble() - 1;
                // Because 1 is subtracted first, an index of 0 fails the val < 0 test.
                if (val < 0.0d || val != (int)val || val >= length)
                {
                    return false;
                }
                else
                {
                    list[id] = (int)val;
                }
            }
            else
            {
                TMatrix temp = source as TMatrix;
                int tRows = temp.GetLength(0);
                int tCols = temp.GetLength(1);

                for (int row = 0; row < tRows; row++)
                {
                    for (int col = 0; col < tCols; col++)
                    {
                        val = temp[row, col].obj.ToDouble() - 1;
                        if (val < 0.0d || val != (int)val || val >= length)
                        {
                            return false;
                        }
                        else
                        {
                            list[id++] = (int)val;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads from entry, an evaluated mat or sys structure: children[0] is the indexed
        /// expression, and children[1] and the optional children[2] are the indices. Returns false
        /// for any index that is out of range or not a positive integer.
        /// </summary>
        private static bool TryGetElementByIndex(Entry entry, Entry[] children, Store context, out Entry result)
        {
            result = null;
            BaseEntry baseX = Computation.NumericCalculation(children[1], context).obj;
            // With a single index, the second index defaults to 1 (zero-based 0), so the flat
            // formulas below reduce to the first index.
            BaseEntry baseY = children.Length == 2 ? new TDouble(1) : Computation.NumericCalculation(children[2], context).obj;

            // The last two items carry the row and column counts as text; the elements come before
            // them.
            int oldRows = System.Convert.ToInt32(entry.Items[entry.Items.Length - 2].Text);
            int oldCols = System.Convert.ToInt32(entry.Items[entry.Items.Length - 1].Text);

            if (oldCols < 0 || oldRows < 0)
            {
                return false;
            }

            // Any matrix-valued index yields a capX by capY submatrix, taken in the order of the
            // index values. For example, rows [1,2] and column 3 of a 3x3 matrix give a 2x1 result
            // made of zero-based items 0*3+2 = 2 and 1*3+2 = 5.
            if (baseX is TMatrix || baseY is TMatrix)
            {
                int capX = baseX is TMatrix ? ((TMatrix)baseX).Length() : 1;
                int capY = baseY is TMatrix ? ((TMatrix)baseY).Length() : 1;

                // With a single index the first index may reach rows*cols, since it counts through
                // the whole flat item list; with two it is a row and stays below rows.
                if (!FillInElements(capX, children.Length == 2 ? oldRows * oldCols : oldRows, baseX, out int[] indeciesX))
                {
                    return false;
                }
                if (!FillInElements(capY, oldCols, baseY, out int[] indeciesY))
                {
                    return false;
                }

                // A sys result must stay a single column, so its column index may only be the
                // scalar 1. The exception raised otherwise is caught by the public overload, which
                // then returns false.
                if (entry.Text == Functions.Sys)
                {
                    if (capY != 1 || indeciesY[0] != 0)
                    {
                        throw new MathException(Errors.LidsMustBeOneDimensionalVector, entry);
                    }
                }

                Entry[] items = new Entry[capX * capY + 2];
                items[items.Length - 2] = new Entry((capX).ToString());
                items[items.Length - 1] = new Entry((capY).ToString());
                int id = 0;
                if (children.Length == 2)
                {
                    foreach (int x in indeciesX)
                    {
                        foreach (int y in indeciesY)
                        {
                            // With one index, y is always 0, so this is flat position x in the
                            // item list.
                            items[id++] = entry.Items[y * oldCols + x];
                        }
                    }
                }
                else
                    if (children.Length == 3)
                {
                    foreach (int x in indeciesX)
                    {
                        foreach (int y in indeciesY)
                        {
                            // Row-major position of row x, column y.
                            items[id++] = entry.Items[x * oldCols + y];
                        }
                    }
                }

                result = new Entry(entry.Text, TermType.Structure, items);
                return true;
            }
            double valX = baseX.ToDouble() - 1;
            double valY = baseY.ToDouble() - 1;

            if (valY < 0.0d || valX < 0.0d || valY != (int)valY || valX != (int)valX)
            {
                return false;
            }

            // A value of -1 marks that neither index form was in range.
            int id2 = -1;
            // Example for a 2x3 matrix: el(m,5) gives valX 4 and item 4, while el(m,2,3) gives
            // 1*3+2 = 5, the last element.
            if (children.Length == 2 && valX < oldRows * oldCols)
            {
                id2 = (int)(valY * oldCols + valX);
            }
            else
                if (children.Length == 3 && valX < oldRows && valY < oldCols)
            {
                id2 = (int)(valX * oldCols + valY);
            }

            if (id2 != -1)
            {
                result = entry.Items[id2];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles only el calls with two or three arguments. If preprocessing already gives a mat
        /// or sys with more than two items, that value is indexed as is. Otherwise the argument is
        /// computed numerically, or simplified symbolically when that throws NotDefinedException.
        /// Every other exception, index errors included, is swallowed and yields false.
        /// </summary>
        public static bool TryGetElementByIndex(Entry value, Store context, out Entry result)
        {
            if (value.Text == Functions.El)
            {
                if (value.ArgsCount == 2 || value.ArgsCount == 3)
                {
                    try
                    {
                        Entry entryX = Computation.Preprocessing(value.Items[0], context);
                        if (entryX.ArgsCount > 2 && (entryX.Text == Functions.Mat || entryX.Text == Functions.Sys))
                        {
                            if (TryGetElementByIndex(entryX, value.Items, context, out result))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            try
                            {
                                entryX = Entry.Create(Numeric.Expression.Calculate(entryX, context).obj.ToTerms());
                                if (entryX.ArgsCount > 2 && (entryX.Text == Functions.Mat || entryX.Text == Functions.Sys))
                                {
                                    if (TryGetElementByIndex(entryX, value.Items, context, out result))
                                    {
                                        return true;
                                    }
                                }
                            }
                            catch (NotDefinedException)
                            {
                                entryX = Symbolic.Expression.SimplifyEx(entryX, context).ToEntry();
                                if (entryX.ArgsCount > 2 && (entryX.Text == Functions.Mat || entryX.Text == Functions.Sys))
                                {
                                    if (TryGetElementByIndex(entryX, value.Items, context, out result))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Handles assignments such as el(m, k) := expr, where an index is the name of a defined
        /// variable holding a mat with more than two items. The assignment is repeated once per
        /// value of that variable (or per pair when both indices qualify), and the indexed
        /// variable's final value is returned. Returns false when neither index qualifies.
        /// </summary>
        public static bool TryArraysHandling(Store store, Entry leftPart, Entry rightPart, out Entry result)
        {
            if (leftPart.Text == Functions.El && (leftPart.ArgsCount == 2 || leftPart.ArgsCount == 3))
            {
                Definition defIndicesY = null;
                // Checked only for three-argument calls; otherwise defIndicesY stays null.
                bool indY = leftPart.ArgsCount == 3 && store.Contains(leftPart.Items[2], out defIndicesY)
                    && defIndicesY.Result.Text == Functions.Mat && defIndicesY.Result.ArgsCount > 2;
                Definition defIndicesX;
                bool indX = store.Contains(leftPart.Items[1], out defIndicesX) && defIndicesX.Result.Text == Functions.Mat && defIndicesX.Result.ArgsCount > 2;
                if (indX && indY)
                {
                    // The second index's definition is passed first, so inside HandleArray the
                    // first index's values drive the outer loop and the second index's values the
                    // inner one.
                    if (HandleArray(store, defIndicesY, defIndicesX, leftPart, rightPart, out result))
                    {
                        return true;
                    }
                }
                else
                    if (indX)
                {
                    if (HandleArray(store, defIndicesX, leftPart, rightPart, out result))
                    {
                        return true;
                    }
                }
                else
                        if (indY)
                {
                    if (HandleArray(store, defIndicesY, leftPart, rightPart, out result))
                    {
                        return true;
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Adds a temporary definition under the index variable's name. For each element of the
        /// index matrix, it sets that element as the temporary's result and reruns the assignment
        /// through store.AddDefinition. The finally block removes the temporary even when an
        /// assignment throws.
        /// </summary>
        private static bool HandleArray(Store store, Definition defIndY, Entry leftPart, Entry rightPart, out Entry result)
        {
            Entry[] tempY = defIndY.Result.Items;
            // Element count is rows*cols from the two trailing dimension items, so a 1x3 index
            // vector loops three times.
            int idY = int.Parse(tempY[tempY.Length - 2].Text) * int.Parse(tempY[tempY.Length - 1].Text);
            int temp = store.AppendDefinition(defIndY.Name, System.Array.Empty<Term>(), null);
            try
            {
                for (int y = 0; y < idY; y++)
                {
                    store.Shared[temp].Result = tempY[y];
                    store.AddDefinition(leftPart, rightPart);
                }
            }
            finally
            {
                store.RemoveAt(temp);
            }
            // The assignments have updated the indexed variable, so its current definition is the
            // result.
            if (store.Contains(leftPart.Items[0], out Definition resultDef))
            {
                result = resultDef.Result;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Works like the single-index overload, but nested: for every value of defIndY the loop
        /// runs through every value of defIndX. A 2-element and a 3-element index vector therefore
        /// give 6 assignments.
        /// </summary>
        private static bool HandleArray(Store store, Definition defIndX, Definition defIndY, Entry leftPart, Entry rightPart, out Entry result)
        {
            Entry[] tempX = defIndX.Result.Items;
            int idX = int.Parse(tempX[tempX.Length - 2].Text) * int.Parse(tempX[tempX.Length - 1].Text);
            int tempIdX = store.AppendDefinition(defIndX.Name, System.Array.Empty<Term>(), null);

            Entry[] tempY = defIndY.Result.Items;
            int idY = int.Parse(tempY[tempY.Length - 2].Text) * int.Parse(tempY[tempY.Length - 1].Text);
            int tempIdY = store.AppendDefinition(defIndY.Name, System.Array.Empty<Term>(), null);
            try
            {
                for (int y = 0; y < idY; y++)
                {
                    store.Shared[tempIdY].Result = tempY[y];
                    for (int x = 0; x < idX; x++)
                    {
                        store.Shared[tempIdX].Result = tempX[x];
                        store.AddDefinition(leftPart, rightPart);
                    }
                }
            }
            finally
            {
                // Drops both temporaries with one call, removing two entries starting at the lower
                // of their indices.
                store.RemoveRange(System.Math.Min(tempIdX, tempIdY), 2);
            }
            if (store.Contains(leftPart.Items[0], out Definition resultDef))
            {
                result = resultDef.Result;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Builds the new definition for el(var, i) := rightPart or el(var, i, j) := rightPart,
        /// taking the indices from arguments. An existing resizable matrix keeps its function name
        /// and elements and grows to fit the largest index. An undefined name becomes a new mat of
        /// zeros. A defined non-matrix value that passes IsPreprocessedSymbolic becomes the first
        /// element of a new mat. Any other definition is cleared from the store and raises
        /// IncorrectDefinition.
        /// </summary>
        public static bool TrySetElementsByIndex(Store store, Entry leftPart, Entry rightPart, Entry[] arguments, List<string> subst, ref bool resultCalculated, out Definition result)
        {
            result = null;

            if (leftPart.Text != Functions.El || (leftPart.ArgsCount != 2 && leftPart.ArgsCount != 3))
            {
                return false;
            }
            bool defined = false;
            bool isMatrix = false;
            int tempID;
            // -1 stands for no existing matrix, so the Math.Max calls below pick the sizes the
            // indices need.
            int oldRows = -1;
            int oldCols = -1;
            Entry value = null;
            Entry varName = leftPart.GetVeryFirstLeast();
            string defName = Functions.Mat;
            string resultName = varName.Text;
            if (store.Contains(varName, out tempID))
            {
                value = store[tempID].Result;
                if (!store[tempID].IsCalculated)
                {
                    // Passes back through the ref parameter that the existing value is not yet
                    // calculated.
                    resultCalculated = false;
                }
                defined = true;
                // Counts as a matrix only if it is a structure with at least one item besides the
                // two dimension items, and its function name is listed as resizable by the
                // profile.
                isMatrix = value.Type == TermType.Structure && value.ArgsCount > 2 && GlobalProfile.IsResizableFunction(value.Text);
                if (isMatrix == false)
                {
                    if (!store.IsPreprocessedSymbolic(value, subst))
                    {
                        store.Clear(store[tempID].ToTerm());
                        throw new MathException(Errors.IncorrectDefinition, varName);
                    }
                }
            }
            if (defined && isMatrix)
            {
                try
                {
                    defName = value.Text;
                    oldRows = System.Convert.ToInt32(value.Items[value.ArgsCount - 2].Text);
                    oldCols = System.Convert.ToInt32(value.Items[value.ArgsCount - 1].Text);
                }
                catch
                {
                    throw new GeneralException(Errors.ErrorGeneratingResulting);
                }
            }
            List<int> indeciesX = new List<int>();
            List<int> indeciesY = new List<int>();
            int rows, cols;
            try
            {
                // rows and cols first receive the largest zero-based index; they become counts
                // only further down.
                indeciesX = CalculateIndeces(arguments[1], store, out rows);
                if (arguments.Length == 3)
                {
                    indeciesY = CalculateIndeces(arguments[2], store, out cols);
                }
                else
                    if (defined && isMatrix)
                {
                    // A single index into an existing matrix counts through its items row by row,
                    // so the column count stays and the row count grows to hold the largest index.
                    // Example: a 2x3 matrix with index 8 (zero-based 7) needs ceil(8/3) = 3 rows.
                    // Here rows becomes 2 and cols 2, and both become 3 after the +1 below.
                    cols = oldCols - 1;
                    rows = System.Math.Max(oldRows, (int)System.Math.Ceiling(((double)rows + 1) / oldCols)) - 1;
                }
                else
                {
                    // A single index into anything else builds a one-column vector that uses
                    // column 0 only.
                    cols = 0;
                    indeciesY.Add(0);
                }
            }
            catch (GeneralException)
            {
                throw;
            }
            catch
            {
                throw new GeneralException(Errors.ErrorGeneratingResulting);
            }
            // Turns the largest indices into counts without ever shrinking an existing matrix. For
            // example, an undefined v with el(v,3) gives rows 3 and cols 1.
            rows = System.Math.Max(oldRows, rows + 1);
            cols = System.Math.Max(oldCols, cols + 1);
            // setCurrent is true only for a defined non-matrix value, which then becomes the first
            // element.
            Entry[] children = GetPreparedValue(rows, cols, oldRows, oldCols, value, defined && isMatrix == false, out Entry[] items);

            if (arguments.Length == 2 && defined && isMatrix)
            {
                foreach (int x in indeciesX)
                {
                    // Flat positions, matching how the row count was derived above.
                    children[x] = rightPart;
                }
            }
            else
            {
                foreach (int x in indeciesX)
                {
                    foreach (int y in indeciesY)
                    {
                        // Row-major position; for a one-column vector cols is 1 and y is 0, so
                        // this is x.
                        children[x * cols + y] = rightPart;
                    }
                }
            }

            // Example: an undefined v with el(v,3) := a yields items 0, 0, a, 3, 1 under mat.
            Entry resultEntry = new Entry(defName, TermType.Structure, children);

            result = new Definition(resultName, System.Array.Empty<Term>(), resultEntry);
            return true;
        }

        /// <summary>
        /// Evaluates entry numerically and returns its one-based index values as zero-based ints,
        /// cell by cell for a matrix; max receives the largest of them. NaN raises
        /// ErrorGeneratingResulting, and a value below 1 or a fractional value raises
        /// IncorrectIndex. For example, a matrix of 2 and 5 gives [1, 4] with max 4.
        /// </summary>
        private static List<int> CalculateIndeces(Entry entry, Store store, out int max)
        {
            max = 0;
            double val;
            List<int> result = new List<int>();
            BaseEntry base_ = Computation.NumericCalculation(entry, store).obj;
            if (base_.Type == BaseEntryType.Matrix)
            {
                TMatrix temp = base_ as TMatrix;
                for (int row = 0; row < temp.GetLength(0); row++)
                {
                    for (int col = 0; col < temp.GetLength(1); col++)
                    {
                        val = temp[row, col].obj.ToDouble() - 1;
                        if (double.IsNaN(val))
                        {
                            throw new GeneralException(Errors.ErrorGeneratingResulting);
                        }
                        int ind = (int)val;
                        if (val < 0 || val != ind)
                        {
                            throw new GeneralException(Errors.IncorrectIndex);
                        }

                        result.Add(ind);
                        if (ind > max)
                        {
                            max = ind;
                        }
                    }
                }
            }
            else
            {
                val = base_.ToDouble() - 1;
                if (double.IsNaN(val))
                {
                    throw new GeneralException(Errors.ErrorGeneratingResulting);
                }
                int ind = (int)val;
                if (val < 0 || val != ind)
                {
                    throw new GeneralException(Errors.IncorrectIndex);
                }

                result.Add(ind);
                if (ind > max)
                {
                    max = ind;
                }
            }
            return result;
        }

        /// <summary>
        /// Allocates rows*cols element slots plus two dimension items and returns that array, also
        /// through children. Existing elements keep their row and column, and new slots get the
        /// shared zero entry.
        /// </summary>
        private static Entry[] GetPreparedValue(int rows, int cols, int rowsSource, int colsSource, Entry current, bool setCurrent, out Entry[] children)
        {
            children = new Entry[rows * cols + 2];
            // Fast path when the column count is unchanged and either the rows also match or the
            // matrix is a single column. The old row-major layout is then a prefix of the new one,
            // so the items, dimension items included, can be copied as they are.
            if ((rows == rowsSource || cols == 1) && cols == colsSource)
            {
                current.Items.CopyTo(children, 0);
                // A single column grew, so the copied old dimension items now sit in element
                // slots. Slots from the old row count up to the second-to-last element are zeroed.
                // The last element slot is left alone because the caller always writes it: rows
                // exceeds the old count only when the largest index is rows-1. Example: [a, b, 2,
                // 1] grown to 4 rows becomes [a, b, 0, 1, 4, 1] before slot 3 is set.
                if (rows != rowsSource)
                {
                    int id = children.Length - 2;
                    // id equals rows*cols, which is the row count because cols is 1.
                    children[id] = new Entry((id).ToString());
                    children[children.Length - 1] = current.Items[current.Items.Length - 1];
                    for (int i = current.Items.Length - 2; i < id - 1; i++)
                    {
                        children[i] = zero;
                    }
                }

                return children;
            }

            children[children.Length - 2] = new Entry((rows).ToString());
            children[children.Length - 1] = new Entry((cols).ToString());
            int id2 = 0;

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Copies from the old row-major position; with rowsSource at -1 nothing is
                    // copied.
                    if (rowsSource > row && colsSource > col)
                    {
                        children[id2++] = current.Items[row * colsSource + col];
                    }
                    else
                        if (row == 0 && col == 0 && setCurrent)
                    {
                        children[id2++] = current;
                    }
                    else
                    {
                        children[id2++] = zero;
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Handles mat(a, b, ..., r, c) := rightPart by assigning each left item to the right item
        /// at the same position through store.AddDefinition, then returns rightPart. Both sides
        /// must carry parseable and equal row and column counts, or IncorrectIndex is thrown. A
        /// left side that is not a mat with more than two items gives false.
        /// </summary>
        public static bool TryMultiHandling(Store store, Entry leftPart, Entry rightPart, out Entry result)
        {
            if (leftPart.Text == Functions.Mat && leftPart.ArgsCount > 2)
            {
                if (
                    !int.TryParse(leftPart.Items[leftPart.ArgsCount - 2].Text, out int leftRows) ||
                    !int.TryParse(rightPart.Items[rightPart.ArgsCount - 2].Text, out int rightRows) || leftRows != rightRows)
                {
                    throw new GeneralException(Errors.IncorrectIndex);
                }
                if (
                    !int.TryParse(leftPart.Items[leftPart.ArgsCount - 1].Text, out int leftCols) ||
                    !int.TryParse(rightPart.Items[rightPart.ArgsCount - 1].Text, out int rightCols) || leftCols != rightCols)
                {
                    throw new GeneralException(Errors.IncorrectIndex);
                }

                // Stops before the two dimension items.
                for (int i = 0; i < leftPart.ArgsCount - 2; i++)
                {
                    store.AddDefinition(leftPart.Items[i], rightPart.Items[i]);
                }
                result = rightPart;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// One shared instance is placed in every zero-filled slot.
        /// </summary>
        static readonly Entry zero = new Entry("0");
    }
}
