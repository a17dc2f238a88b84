/*
 * Evaluates a preprocessed expression tree (Entry) to a TNumber by recursive descent. The
 * Calculate overloads build the Entry and default options, then Evaluate dispatches on the term
 * type to the operand, operator or function handler, each of which evaluates its children through
 * Evaluate again. Function calls try the control forms first (if, line, while, for, diff), which
 * choose what to evaluate, then evaluate every argument and try built-in functions and then
 * enabled numeric plug-ins. Loops share state through the Store: for writes its variable there
 * with AddDefinition, and loop bodies are preprocessed again against the store on each pass.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Numeric
{
    /// <summary>
    /// Numeric evaluator of a preprocessed expression: numbers with their units, operators,
    /// built-in functions, matrices and systems, the line/if/for/while forms and the functions
    /// of numeric plug-ins. Errors are thrown as MathException for the term that failed.
    /// </summary>
    public static class Expression
    {
        /// <summary>
        /// The raw terms are built into an Entry tree before evaluation.
        /// </summary>
        public static TNumber Calculate(Term[] value, Store store)
        {
            return Calculate(Entry.Create(value), store);
        }

        public static TNumber Calculate(Entry value, Store store)
        {
            // Callers without options get CalculationOptions.Empty.
            return Calculate(value, store, CalculationOptions.Empty);
        }

        public static TNumber Calculate(Entry value, Store store, CalculationOptions options)
        {
            if (value == null)
                throw new MathException(Errors.EmptyOperand);

            return Evaluate(value, store, options);
        }

        private static TNumber Evaluate(Entry value, Store store, CalculationOptions options)
        {
            try
            {
                switch (value.Type)
                {
                    case TermType.Operand:
                        return EvaluateOperand(value, store, options);
                    case TermType.Bracket:
                        // A bracket entry holds its content as its first item, so only that item
                        // is evaluated.
                        return Evaluate(value.Items[0], store, options);
                    case TermType.Operator:
                        return EvaluateOperator(value, store, options);
                    case TermType.Function:
                        return EvaluateFunction(value, store, options);
                    default:
                        throw new MathException(Errors.InvalidInput, value);
                }
            }
            catch (MathException)
            {
                // A MathException passes through unchanged, so an error keeps the term it was
                // raised for rather than being reported against an enclosing term.
                throw;
            }
            catch (GeneralException ex)
            {
                // Number types report errors without the term; the term that failed is added.
                throw new MathException(ex.ErrorId, value);
            }
        }

        private static TNumber EvaluateOperand(Entry value, Store store, CalculationOptions options)
        {
            // The checks run in order: placeholder, infinity, imaginary unit, numeric literal,
            // quoted text, then built-in constants. Any other name ends in NotDefinedException.
            string text = value.Text;
            if (text == "#")
                throw new EmptyPlaceholderException(value);
            if (text == "∞")
                return new TNumber(InfType.infPos);
            if (text == "i")
                return new TNumber(new TComplex(0, 1));
            if (MathMethods.IsNumber(text))
            {
                double number;
                // Invariant culture makes "2.5" parse the same in every locale; text that IsNumber
                // accepts but TryParse rejects gives InvalidInput.
                if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                    throw new MathException(Errors.InvalidInput, value);
                return new TNumber(number);
            }
            // A unit is one of itself; quoted text is a text value.
            if (text.StartsWith("'") || text.StartsWith("\""))
                return new TNumber { obj = new TDouble(text) };
            // Built-in constants that no definition shadows, unless the definition keeps them
            // symbolic.
            if (!options.Substitutions.Contains(text))
            {
                // The first built-in with a matching name and a non-null value wins. Its value is
                // itself an Entry and is evaluated recursively with the same options.
                foreach (SessionProfile.BuiltInVarInfo builtIn in store.SessionProfile.BuiltInVariables)
                {
                    if (builtIn.Name == text && builtIn.Value != null)
                        return Evaluate(builtIn.Value, store, options);
                }
            }
            throw new NotDefinedException(value);
        }

        private static TNumber[] EvaluateItems(Entry value, Store store, CalculationOptions options)
        {
            // Items are evaluated left to right, and all of them before the caller sees any
            // result.
            var args = new TNumber[value.Items.Length];
            for (int i = 0; i < args.Length; i++)
                args[i] = Evaluate(value.Items[i], store, options);
            return args;
        }

        private static TNumber Bool(bool value)
        {
            // Truth values are the numbers 1 and 0.
            return new TNumber(value ? 1.0 : 0.0);
        }

        private static bool IsTrue(TNumber value)
        {
            return value.obj.ToDouble() != 0;
        }

        private static TNumber EvaluateOperator(Entry value, Store store, CalculationOptions options)
        {
            // Both operands are evaluated before the switch, so & and | do not short-circuit:
            // errors on either side always surface.
            TNumber[] args = EvaluateItems(value, store, options);
            if (args.Length == 1)
            {
                switch (value.Text)
                {
                    // Negation is multiplication by -1, so it follows TNumber's multiplication
                    // rules.
                    case "-": return new TNumber(-1) * args[0];
                    case "+": return args[0];
                    case Functions.Factorial: return args[0].Factorial();
                    case "¬": return Bool(!IsTrue(args[0]));
                    // Unary ± gives a two-element system, e.g. ±3 gives (3, -3); ∓ gives the same
                    // pair in reverse order.
                    case "±": return new TNumber { obj = new TSystem(new[] { args[0], new TNumber(-1) * args[0] }) };
                    case "∓": return new TNumber { obj = new TSystem(new[] { new TNumber(-1) * args[0], args[0] }) };
                }
            }
            else if (args.Length == 2)
            {
                TNumber a = args[0], b = args[1];
                switch (value.Text)
                {
                    case Functions.Sum: return a + b;
                    case "-": return a - b;
                    case Functions.Mul: return a * b;
                    case "/": return a / b;
                    // The flag passed to Power is true unless the options ask to ignore the 0⁰
                    // error.
                    case Functions.Pow: return a.Power(b, !options.IgnoreZeroPowerZeroException);
                    case Functions.VMul: return a.VMultiplication(b);
                    // Only = and ≠ are approximate; <, >, ≤ and ≥ use exact comparison. Two values
                    // that differ in the last digits can therefore be = while ≤ and ≥ are both
                    // false.
                    case Functions.Equal: return Bool(ApproximatelyEqual(a, b, options));
                    case Functions.NotEqual: return Bool(!ApproximatelyEqual(a, b, options));
                    case Functions.L: return Bool(a < b);
                    case Functions.G: return Bool(a > b);
                    case Functions.LE: return Bool(a < b || a == b);
                    case Functions.GE: return Bool(a > b || a == b);
                    case "&": return Bool(IsTrue(a) && IsTrue(b));
                    case "|": return Bool(IsTrue(a) || IsTrue(b));
                    // ¤ is exclusive or of the two truth values.
                    case "¤": return Bool(IsTrue(a) != IsTrue(b));
                    // Binary ± gives (a+b, a−b), e.g. 5±2 gives (7, 3); ∓ gives (a−b, a+b).
                    case "±": return new TNumber { obj = new TSystem(new[] { a + b, a - b }) };
                    case "∓": return new TNumber { obj = new TSystem(new[] { a - b, a + b }) };
                }
            }
            // Reached for unknown operator text, for arity other than 1 or 2, and for a known
            // operator used with the wrong arity, e.g. ¬ with two operands.
            throw new MathException(Errors.InvalidOperationStructure, value);
        }

        /// <summary>
        /// Equal when the values agree to the options' number of significant digits.
        /// </summary>
        private static bool ApproximatelyEqual(TNumber a, TNumber b, CalculationOptions options)
        {
            // Only doubles and fractions are compared approximately; complex, matrix, infinite and
            // other values fall back to exact ==.
            if (a.obj.Type != BaseEntryType.Double && a.obj.Type != BaseEntryType.Fraction
                || b.obj.Type != BaseEntryType.Double && b.obj.Type != BaseEntryType.Fraction)
                return a == b;
            double x = a.obj.ToDouble(), y = b.obj.ToDouble();
            // The tolerance is relative to the larger magnitude. With accuracy 6, 1000000 and
            // 1000000.5 give a tolerance of about 1.0000005 and a difference of 0.5, so they are
            // equal. Against an exact 0, any nonzero y gives a tolerance below |y|, so it is never
            // equal.
            double scale = System.Math.Max(System.Math.Abs(x), System.Math.Abs(y));
            // The x == y test also catches equal infinite doubles, where x − y is NaN and the
            // tolerance test would fail.
            return x == y || System.Math.Abs(x - y) <= scale * System.Math.Pow(10, -options.ApproximateEqualAccuracy);
        }

        private static int ToIndex(TNumber value)
        {
            // No range check is made here; bounds are left to the matrix methods that receive the
            // index.
            return value.ToInt32();
        }

        private static TNumber EvaluateFunction(Entry value, Store store, CalculationOptions options)
        {
            // The control forms are matched before any argument is evaluated, so only the chosen
            // branch or the loop's passes actually run.
            switch (value.Text)
            {
                case Functions.If:
                    // With three items, the condition picks item 1 or item 2. With two items, a
                    // false condition gives 0.
                    if (value.Items.Length == 3)
                        return Evaluate(value.Items[IsTrue(Evaluate(value.Items[0], store, options)) ? 1 : 2], store, options);
                    if (value.Items.Length == 2)
                        return IsTrue(Evaluate(value.Items[0], store, options)) ? Evaluate(value.Items[1], store, options) : new TNumber(0.0);
                    throw new MathException(Errors.NumberOfArgsMismatch, value);
                case Functions.Line:
                    return EvaluateLine(value, store, options);
                case Functions.While:
                    return EvaluateWhile(value, store, options);
                case Functions.For:
                    return EvaluateFor(value, store, options);
                // diff is simplified symbolically against the store, turned back into an Entry,
                // and then evaluated numerically.
                case Functions.Diff:
                    // Derivatives are taken symbolically, then evaluated.
                    return Evaluate(Symbolic.Expression.SimplifyEx(value, store).ToEntry(), store, options);
            }

            TNumber[] args = EvaluateItems(value, store, options);
            // Built-ins are tried before plug-ins, so a plug-in only sees a name and arity that no
            // built-in matched.
            if (TryBuiltInFunction(value, args, out var result))
                return result;
            if (TryPlugins(value, args, out result))
                return result;
            throw new NotDefinedException(value);
        }

        private static TNumber EvaluateLine(Entry value, Store store, CalculationOptions options)
        {
            // An empty line gives 0. Otherwise every item runs in order and the last value is
            // returned.
            TNumber result = new TNumber(0.0);
            foreach (Entry item in value.Items)
                result = Evaluate(item, store, options);
            return result;
        }

        /// <summary>
        /// The condition and the body are preprocessed again on each pass, so definitions made in
        /// the body are seen by the next pass. The loop stops at the store's iteration limit.
        /// </summary>
        private static TNumber EvaluateWhile(Entry value, Store store, CalculationOptions options)
        {
            if (value.Items.Length != 2)
                throw new MathException(Errors.NumberOfArgsMismatch, value);
            TNumber result = new TNumber(0.0);
            // The limit is the class constant, not a store setting. Because the test is "greater
            // than", passes 0 through 1000000 run, so the body can run 1000001 times before
            // InfiniteLoopError.
            for (int iteration = 0; ; iteration++)
            {
                if (iteration > MaxIterations)
                    throw new MathException(Errors.InfiniteLoopError, value);
                // The condition is preprocessed afresh against the store on each pass.
                if (!IsTrue(Evaluate(Computation.Preprocessing(value.Items[0], store), store, options)))
                    return result;
                // On break the loop returns the last completed body value, or 0 if no pass
                // finished.
                if (!TryRunBody(value.Items[1], store, options, ref result))
                    return result;
            }
        }

        /// <summary>
        /// for(variable; values; body): the body runs once for each element of the values, with
        /// the variable defined as that element.
        /// </summary>
        private static TNumber EvaluateFor(Entry value, Store store, CalculationOptions options)
        {
            if (value.Items.Length != 3)
                throw new MathException(Errors.NumberOfArgsMismatch, value);
            Entry variable = value.Items[0];
            // The values are evaluated once, before the first pass. A non-matrix value runs the
            // body once with the variable set to that value.
            TNumber values = Evaluate(value.Items[1], store, options);
            TNumber result = new TNumber(0.0);
            int rows = values.obj is TMatrix ? ToIndex(values.Rows()) : 1;
            int cols = values.obj is TMatrix ? ToIndex(values.Cols()) : 1;
            for (int i = 1; i <= rows; i++)
            {
                for (int j = 1; j <= cols; j++)
                {
                    // Elements are visited row by row with 1-based indices, e.g. a 2×2 matrix
                    // gives (1,1), (1,2), (2,1), (2,2). The pass count is bounded by the matrix
                    // size, not by MaxIterations.
                    TNumber element = values.obj is TMatrix ? values.El(i, j) : values;
                    // The element is stored as terms, so the preprocessed body reads it as an
                    // ordinary definition.
                    store.AddDefinition(variable.Text, Entry.Create(element.obj.ToTerms()));
                    if (!TryRunBody(value.Items[2], store, options, ref result))
                        return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Only while checks this limit.
        /// </summary>
        private const int MaxIterations = 1000000;

        /// <summary>
        /// False when the body asks to leave the loop.
        /// </summary>
        private static bool TryRunBody(Entry body, Store store, CalculationOptions options, ref TNumber result)
        {
            try
            {
                result = Evaluate(Computation.Preprocessing(body, store), store, options);
            }
            catch (Computation.RuleException ex)
            {
                // A RuleException whose message is "break" stops the loop. Any other RuleException
                // is absorbed, and the loop goes on with result left as it was.
                return ex.Message != "break";
            }
            return true;
        }

        private static bool TryPlugins(Entry value, TNumber[] args, out TNumber result)
        {
            result = null;
            // The term is built once and shared by all plug-ins. They are tried in
            // GlobalProfile.Plugins order, and the first enabled numeric evaluator that returns
            // true supplies the result.
            Term term = value.ToTerm();
            foreach (PluginInfo plugin in GlobalProfile.Plugins)
            {
                if (plugin.Enabled && plugin.Plugin is IPluginMathNumericEvaluation evaluation && evaluation.NumericEvaluation(term, args, ref result))
                    return true;
            }
            return false;
        }

        private static bool TryBuiltInFunction(Entry value, TNumber[] args, out TNumber result)
        {
            result = null;
            // x is null only with no arguments; such calls skip the arity switch and reach the
            // second switch below.
            TNumber x = args.Length > 0 ? args[0] : null;
            switch (args.Length)
            {
                case 1:
                    switch (value.Text)
                    {
                        // sqrt is x raised to TNumber(1, 2), and inversion is x raised to -1, so
                        // both follow the Power rules.
                        case Functions.Sqrt: result = x.Power(new TNumber(1, 2)); break;
                        case Functions.Abs: result = x.Abs(); break;
                        // exp is computed as e raised to x.
                        case Functions.Exp: result = new TNumber(System.Math.E).Power(x); break;
                        case Functions.Ln: result = x.Ln(); break;
                        case Functions.Lg: result = x.Log(new TDouble(10)); break;
                        case Functions.Trunc: result = x.Trunc(); break;
                        case Functions.Numden: result = x.Numden(); break;
                        case Functions.Sin: result = x.Sin(); break;
                        case Functions.Cos: result = x.Cos(); break;
                        case Functions.Tg: result = x.Tan(); break;
                        case Functions.Ctg: result = x.Cot(); break;
                        // sec, cosec, sech and cosech are reciprocals, so zero denominators follow
                        // the division rules.
                        case Functions.Sec: result = new TNumber(1) / x.Cos(); break;
                        case Functions.Cosec: result = new TNumber(1) / x.Sin(); break;
                        case Functions.Arcsin: result = x.ASin(); break;
                        case Functions.Arccos: result = x.ACos(); break;
                        case Functions.Arctg: result = x.ATan(); break;
                        case Functions.Arcctg: result = x.ACot(); break;
                        case Functions.Arcsec: result = x.ASec(); break;
                        case Functions.Arccosec: result = x.ACosec(); break;
                        case Functions.Sh: result = x.SinH(); break;
                        case Functions.Ch: result = x.CosH(); break;
                        case Functions.Th: result = x.TanH(); break;
                        case Functions.Cth: result = x.CotH(); break;
                        case Functions.Sech: result = new TNumber(1) / x.CosH(); break;
                        case Functions.CosecH: result = new TNumber(1) / x.SinH(); break;
                        case Functions.Arsh: result = x.ASinH(); break;
                        case Functions.Arch: result = x.ACosH(); break;
                        case Functions.Arth: result = x.ATanH(); break;
                        case Functions.Arcth: result = x.ACotH(); break;
                        case Functions.Det: result = x.Determinant(); break;
                        case Functions.Rank: result = x.Rank(); break;
                        case Functions.Tr: result = x.Trace(); break;
                        case Functions.Transpose: result = x.Transpose(); break;
                        case Functions.Invert: result = x.Power(new TNumber(-1)); break;
                        case Functions.Length: result = x.Length(); break;
                        case Functions.Rows: result = x.Rows(); break;
                        case Functions.Cols: result = x.Cols(); break;
                        case Functions.Diag: result = x.Diag(); break;
                        case Functions.Identity: result = x.Identity(); break;
                    }
                    break;
                case 2:
                    switch (value.Text)
                    {
                        // nthroot(x; n) is x^(1/n), e.g. nthroot(8; 3) is 8^(1/3).
                        case Functions.Nthroot: result = x.Power(new TNumber(1) / args[1]); break;
                        case Functions.Log: result = x.Log(args[1].obj); break;
                        case Functions.Mod: result = x.Mod(args[1]); break;
                        case Functions.Round: result = x.Round(args[1]); break;
                        case Functions.Row: result = x.Row(ToIndex(args[1])); break;
                        case Functions.Col: result = x.Col(ToIndex(args[1])); break;
                        // el with one index addresses a vector element; the three-argument form
                        // below takes a row and a column.
                        case Functions.El: result = x.El(ToIndex(args[1])); break;
                        case Functions.Matrix: result = x.Matrix(args[1]); break;
                        case Functions.Range: result = Range(x, args[1]); break;
                    }
                    break;
                case 3:
                    switch (value.Text)
                    {
                        case Functions.El: result = x.El(ToIndex(args[1]), ToIndex(args[2])); break;
                        case Functions.Minor: result = x.Minor(ToIndex(args[1]), ToIndex(args[2])); break;
                        case Functions.Alg: result = x.Alg(ToIndex(args[1]), ToIndex(args[2])); break;
                        case Functions.Vminor: result = x.VMinor(ToIndex(args[1]), ToIndex(args[2])); break;
                    }
                    break;
                case 5:
                    if (value.Text == Functions.Submatrix)
                        result = x.Submatrix(ToIndex(args[1]), ToIndex(args[2]), ToIndex(args[3]), ToIndex(args[4]));
                    break;
            }
            // A null result means no arity-specific function matched.
            if (result != null)
                return true;

            // These functions take any number of arguments, so they are matched by name alone.
            switch (value.Text)
            {
                case Functions.Mat:
                case Functions.Sys:
                    result = Compose(value, args);
                    return true;
                case Functions.Augment:
                case Functions.Stack:
                    // The first argument is the base and the rest are appended in order, e.g.
                    // augment(A; B; C) calls A.Augment with B and C.
                    if (args.Length < 2)
                        throw new MathException(Errors.ErrMissingParam, value);
                    var rest = new TNumber[args.Length - 1];
                    Array.Copy(args, 1, rest, 0, rest.Length);
                    result = new TNumber { obj = value.Text == Functions.Augment ? x.Augment(rest) : x.Stack(rest) };
                    return true;
            }
            return false;
        }

        /// <summary>
        /// mat(a11; …; amn; m; n) and sys(a1; …; am; m; 1): the elements row by row, then the
        /// number of rows and of columns.
        /// </summary>
        private static TNumber Compose(Entry value, TNumber[] args)
        {
            if (args.Length < 3)
                throw new MathException(Errors.ErrMissingParam, value);
            int rows = ToIndex(args[args.Length - 2]);
            int cols = ToIndex(args[args.Length - 1]);
            // For example, mat(1; 2; 3; 4; 2; 2) has 6 arguments with rows = 2 and cols = 2, and
            // 2·2 = 6 − 2, so it is accepted. Index i·cols + j then lays the elements out as [[1,
            // 2], [3, 4]].
            if (rows < 1 || cols < 1 || rows * cols != args.Length - 2)
                throw new MathException(Errors.ErrInvalidRangeOrDimensions, value);
            // A system only checks the element count, so sys(a; b; 2; 1) and sys(a; b; 1; 2) give
            // the same flat system.
            if (value.Text == Functions.Sys)
            {
                var items = new TNumber[rows * cols];
                Array.Copy(args, items, items.Length);
                return new TNumber { obj = new TSystem(items) };
            }
            var matrix = new TNumber[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    matrix[i, j] = args[i * cols + j];
            return new TNumber { obj = new TMatrix(matrix) };
        }

        /// <summary>
        /// range(a; b): the column vector a, a+1, …, b.
        /// </summary>
        private static TNumber Range(TNumber from, TNumber to)
        {
            double a = from.obj.ToDouble(), b = to.obj.ToDouble();
            // This GeneralException is rewrapped by Evaluate with the range term.
            if (b < a)
                throw new GeneralException(Errors.ErrInvalidRangeOrDimensions);
            // The count is floor(b − a) + 1, e.g. range(1; 3.7) gives 3 elements: 1, 2, 3. A
            // non-integer gap never reaches b.
            int count = (int)System.Math.Floor(b - a) + 1;
            var matrix = new TNumber[count, 1];
            for (int i = 0; i < count; i++)
                matrix[i, 0] = from + new TNumber(i);
            return new TNumber { obj = new TMatrix(matrix) };
        }
    }
}
