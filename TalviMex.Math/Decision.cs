/*
 * Rewrites an expression tree (Entry) against a Store, then optionally evaluates it. Rewriting
 * replaces user-defined variables and function calls with their bodies, expands unit operands,
 * records ":" definitions and handles a few built-in symbolic functions. Nodes left over are
 * offered to plugin collections, and the node's children are then processed recursively. Decision
 * is the Term[] facade: it builds an Entry, calls Computation's Entry overloads and flattens the
 * result back to terms, while Computation's Term[] overloads simply forward to Decision. Recursion
 * shares the Scope.StackDepth and Scope.Depth counters, and substitutions push temporary
 * definitions onto the store that are removed again in finally blocks.
 */
namespace TalviMex.Math
{
    using System;
    using System.Collections.Generic;
    using TalviMex.Manager;
    using TalviMex.Math.Numeric;

    /// <summary>
    /// Provides methods to execute expressions on a high level.
    /// </summary>
    public static class Decision
    {
        /// <summary>
        /// Preprocesses <paramref name="root"/>, replaces (preprocesses) variables and functions calls.
        /// </summary>
        /// <param name="root">
        /// Terms of expression (root node).
        /// </param>
        /// <param name="context">
        /// Params, variables, functions and stuff.
        /// </param>
        /// <returns>
        /// Expression consists of numbers, operators and basic functions only
        /// (and parenthesis, which are not presents obviously).
        /// </returns>
        public static Term[] Preprocessing(Term[] root, ref Store context)
        {
            // Entry.Create turns the flat term array into a tree, and Computation.Preprocessing
            // does the substitution work on that tree.
            var preprocessedValue = Computation.Preprocessing(Entry.Create(root), context);

            // A null rewrite result is turned into an empty array, so callers get an array back
            // instead of null.
            if (preprocessedValue == null)
                return new Term[0];

            // Flattens the rewritten tree back into a term sequence for array-based callers.
            return preprocessedValue.ToTermsList().ToArray();
        }

        /// <summary>
        /// Evaluates an expression (<paramref name="root"/>) without making of any kind of variables or functions substitutions.
        /// </summary>
        /// <param name="root">
        /// Expression to evaluate.
        /// </param>
        /// <param name="context">
        /// Params, variables, functions and stuff.
        /// </param>
        /// <returns>
        /// <see cref="Numeric.TNumber"/>
        /// </returns>
        public static TNumber NumericCalculation(Term[] root, ref Store context)
        {
            // Builds the tree and delegates; the Entry overload preprocesses before it evaluates
            // numerically.
            return Computation.NumericCalculation(Entry.Create(root), context);
        }

        /// <summary>
        /// Evaluates an expression (<paramref name="root"/>) without making of any kind of variables or functions substitutions.
        /// </summary>
        /// <param name="root">
        /// Expression to evaluate.
        /// </param>
        /// <param name="context">
        /// Params, variables, functions and stuff.
        /// </param>
        public static Term[] SymbolicCalculation(Term[] root, ref Store context)
        {
            // The simplified MItem is converted straight back to terms.
            return Computation.SymbolicCalculation(Entry.Create(root), context).ToTerms();
        }
    }

    /// <summary>
    /// Provides methods to execute expressions on a high level.
    /// </summary>
    public static class Computation
    {
        /// <summary>
        /// Both plugin collections are loaded once, when the type is initialized.
        /// PreprocessingInternal asks dataFast first and consults dataLegacy only when the fast
        /// collection did not claim the node.
        /// </summary>
        public static PrimitivesCollection dataLegacy = PrimitivesManager.Load<IPluginLowLevelEvaluation>();
        public static PrimitivesCollection dataFast = PrimitivesManager.Load<IPluginLowLevelEvaluationFast>();

        /// <summary>
        /// Evaluates an expression (<paramref name="value"/>) without making of any kind of variables or functions substitutions.
        /// </summary>
        /// <param name="value">Expression to evaluate.</param>
        /// <param name="store">Params, variables, functions and stuff.</param>
        /// <returns><see cref="Numeric.TNumber"/></returns>
        /// <exception cref="MathException">If the expression cannot be preprocessed.</exception>
        public static TNumber NumericCalculation(Entry value, Store store)
        {
            // Numeric evaluation always works on the rewritten tree, never on the raw input.
            var preprocessedValue = Preprocessing(value, store);

            // A null rewrite is reported against the original, unrewritten entry.
            if (preprocessedValue == null)
                throw new MathException(Errors.ExprIsNotPreprocessible, value);

            // The first attempt evaluates the rewritten tree directly.
            try
            { return Numeric.Expression.Calculate(preprocessedValue, store); }
            catch (NotDefinedException ex)
            {
                // Only the "display" action gets the symbolic fallback below; for every other
                // action the undefined-value error propagates unchanged.
                if (store.Action != "display")
                    throw ex;

                // The fallback simplifies the tree symbolically and evaluates the simplified form
                // numerically. If that also fails, the original NotDefinedException is thrown
                // instead of the fallback's error.
                try
                {
                    var symbolicCalculationResult = Symbolic.Expression.SimplifyEx(preprocessedValue, store);
                    var entry = symbolicCalculationResult.ToEntry();

                    return Numeric.Expression.Calculate(entry, store);
                }
                catch { throw ex; }
            }
        }

        /// <summary>
        /// Simplifies expression of symbolic variables.
        /// </summary>
        /// <param name="value">Expression to evaluate.</param>
        /// <param name="context">Params, variables, functions and stuff.</param>
        /// <returns>Returns a result of the simplification. The format is revealed in<see cref="Symbolic.MItem"/> class.</returns>
        /// <exception cref="MathException">If the expression cannot be preprocessed.</exception>
        public static Symbolic.MItem? SymbolicCalculation(Entry value, Store context)
        {
            // Null input yields null rather than an exception.
            if (value == null)
                return null;

            var preprocessedValue = Preprocessing(value, context);

            if (preprocessedValue is null)
                throw new MathException(Errors.ExprIsNotPreprocessible, value);

            // Simplification always receives the rewritten tree, so user definitions are already
            // substituted.
            return Symbolic.Expression.SimplifyEx(preprocessedValue, context);
        }

        /// <summary>
        /// Preprocesses <paramref name="value"/>, replaces (preprocesses) variables and functions calls.
        /// </summary>
        /// <param name="value"><see cref="Entry"/> to preprocess.</param>
        /// <param name="context">Params, variables, functions and stuff.</param>
        /// <returns>Expression consists of numbers, operators and basic functions only (and parenthesis, which are not presents obviously).</returns>
        public static Entry? Preprocessing(Entry value, Store context)
        {
            // Public entry point; the iteration counter starts at 0 and grows with each chained
            // rewrite.
            return Preprocessing(value, context, 0);
        }

        /// <summary>
        /// Handles a function node. Element indexing is tried first, unless the store is under
        /// vectorization, and a user-defined function is tried second. Returning false lets the
        /// caller try other handlers. substOnly selects, further down, between substitution-only
        /// rewriting and full preprocessing of the function body.
        /// </summary>
        private static bool PreprocessFunction(Entry value, Store context, out Entry? result, bool substOnly)
        {
            // "#" marks an empty placeholder, which cannot be rewritten at all.
            if (value.Text == "#")
                throw new EmptyPlaceholderException(value);

            if (!context.IsUnderVectorization && Elements.TryGetElementByIndex(value, context, out result))
                return true;

            // idx is the position of the matching definition, used to fetch it from the store.
            if (context.Contains(value, out int idx))
            {
                SubstitutionFun(value.Items, context[idx], context, out result, substOnly);

                // A defined function that yields no body is reported as an evaluation error
                // instead of being left unsubstituted.
                if (result == null)
                    throw new MathException(Errors.ErrorWhileEvaluation, value);

                // TagSubst on the replacement keeps the tag of the call it replaced.
                result.TagSubst = value.Tag;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Rewrites a leaf operand in this order: placeholder check, literal text or number kept as
        /// is, user variable substituted, unit name converted. It returns false for anything else,
        /// such as an unknown name, so the caller falls through to the plugins.
        /// </summary>
        private static bool PreprocessOperand(Entry value, Store context, out Entry? result, bool substOnly)
        {
            if (value.Text == "#")
                throw new EmptyPlaceholderException(value);

            if (MathMethods.IsTextOrNumber(value))
            {
                result = value;
                return true;
            }

            if (context.Contains(value, out int idx))
            {
                // Variable substitution pushes a self-terminator first, so a variable defined in
                // terms of itself cannot expand forever.
                SubstitutionVar(context[idx], ref context, out result, substOnly);

                if (result == null)
                    throw new MathException(Errors.ErrorWhileEvaluation, value);

                result.TagSubst = value.Tag;
                return true;
            }

            // A leading apostrophe marks a unit name. With IgnoreUnits every unit becomes 1, so
            // 5*'m is preprocessed as 5*1.
            if (value.Text.StartsWith("'"))
            {
                if (context.IgnoreUnits)
                {
                    result = new Entry("1");
                    return true;
                }

                // A linear built-in unit is replaced by its relation in the scope's output unit
                // system, or is kept unchanged when no relation is returned. A unit missing from
                // the table falls through to return false.
                if (UnitsManager.BuiltInUnitsLinear.TryGetValue(value.Text, out var ui))
                {
                    var relation = ui.GetRelationByUnitSystem(context.Scope.OutputUnitsSystem, true);
                    result = relation ?? value;
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Two separate guards apply. iter counts chained rewrites of one node and is limited to
        /// 500; Scope.StackDepth counts nested calls across the whole scope and is limited to 200.
        /// Either limit raises InfiniteLoopError.
        /// </summary>
        internal static Entry? Preprocessing(Entry value, Store context, int iter)
        {
            if (value == null)
                return value;

            // Infinite loop protection
            if ((iter > 500))
                throw new MathException(Errors.InfiniteLoopError, value);  // Error64

            // StackOverFlow protection
            if (context.Scope.StackDepth > 200)
                throw new MathException(Errors.InfiniteLoopError, value);  // Error64

            try
            {
                // The increment is paired with the decrement in finally, so the depth stays
                // balanced when rewriting throws.
                context.Scope.StackDepth++;
                return PreprocessingInternal(value, context, iter);
            }
            finally
            {
                context.Scope.StackDepth--;
            }
        }

        /// <summary>
        /// Recognises three built-ins by name and argument count: Expand and Explicit with one
        /// argument, equrep with three. Expand works on its argument unpreprocessed. equrep
        /// preprocesses only the expression to rewrite, and uses the other two arguments raw as the
        /// rule's sides.
        /// </summary>
        private static bool TryExperimentFunctions(Entry value, Store context, out Entry? result)
        {
            if (value.Type == TermType.Function)
            {
                if (value.ArgsCount == 1)
                {
                    /* Функция Expand */
                    if (value.Text == "Expand")
                    {
                        var arg = Symbolic.Converter.ToMItem(value.Items[0]);

                        // Expand takes the converted argument by ref, and the expanded item is
                        // converted back to an Entry.
                        result = Symbolic.Expansion.Expand(ref arg).ToEntry();
                        return true;
                    }

                    /* Функция Explicit */
                    if (value.Text == "Explicit")
                    {
                        // Explicit replaces names only: Substitution never calls the plugins, so
                        // the result keeps its structure.
                        result = Substitution(value.Items[0], context);
                        return true;
                    }
                }
                else if (value.ArgsCount == 3)
                {
                    if (value.Text == "equrep")
                    {
                        var toRewrite = Symbolic.Converter.ToMItem(Preprocessing(value.Items[0], context));
                        var left = Symbolic.Converter.ToMItem(value.Items[1]);
                        var right = Symbolic.Converter.ToMItem(value.Items[2]);

                        // When the rule does not match, the preprocessed first argument is
                        // returned unchanged, so equrep never fails because a pattern was missing.
                        if (Symbolic.BasicRules.TryApplyRule(toRewrite, left, right, true, out var test))
                            result = test.ToEntry();
                        else
                            result = toRewrite.ToEntry();

                        return true;
                    }
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Exception related to the rules (<see cref="string"/>).
        /// </summary>
        public class RuleException : Exception
        {
            /// <summary>
            /// Message attached to exception.
            /// </summary>
            public string Message;

            /// <summary>
            /// Inits <see cref="RuleException"/> class with the message <paramref name="message"/>.
            /// </summary>
            /// <param name="message">Message attached to exception.</param>
            public RuleException(string message) => Message = message;
        }

        /// <summary>
        /// Works in three stages: a type-specific rewrite, then the plugin collections, then
        /// recursion into the children. Any stage that produces a result returns early.
        /// </summary>
        private static Entry? PreprocessingInternal(Entry value, Store context, int iter)
        {
            // The breakpoint check runs on every node visited, together with its iteration count.
            context.Scope.CheckBreakpoint(context, value, iter);

            // _ is tri-state: null while no plugin evaluation has run, otherwise that plugin's
            // success flag.
            bool? _;
            PluginInfo ri;

            Entry? result;
            switch (value.Type)
            {
                case TermType.Function:
                    // User functions and element access take priority over the built-in
                    // experimental functions.
                    if (PreprocessFunction(value, context, out result, false))
                        return result;

                    if (TryExperimentFunctions(value, context, out result))
                        return result;

                    break;
                case TermType.Operand:
                    // break and continue leave preprocessing as a RuleException that carries the
                    // keyword as its message, so an enclosing loop construct can catch it.
                    if (value.Text == "break" || value.Text == "continue")
                        throw new RuleException(value.Text);

                    if (PreprocessOperand(value, context, out result, false))
                        return result;

                    break;
                case TermType.Operator:
                    // "$" is another empty-placeholder marker.
                    if (value.Text == "$")
                        throw new EmptyPlaceholderException(value);

                    if (value.ArgsCount == 2)
                    {
                        // A two-argument "=" is rejected while preprocessing.
                        if (value.Text == "=")
                            throw new MathException(Errors.Error68, value);
                        else if (value.Text == ":")
                        {
                            // ":" stores a definition. When AddDefinition returns null, the node
                            // falls through to the plugins. Under "display" the definition is
                            // preprocessed for showing; if that throws, the failure is swallowed
                            // and the raw definition is returned.
                            if (context.AddDefinition(value.Items[0], value.Items[1]) is var definition && definition != null)
                            {
                                try
                                {
                                    if (context.Action == "display")
                                        return Preprocessing(definition, context, iter + 1);
                                }
                                catch { }
                                return definition;
                            }
                        }
                        else if (value.Text == "*"
                            && value.Items[1] is var unitEntry && unitEntry.Type == TermType.Operand
                            && unitEntry.Text.StartsWith("'"))
                        {
                            // Multiplication by a unit: with IgnoreUnits the unit is replaced by 1
                            // and the new node is preprocessed as the next iteration.
                            if (context.IgnoreUnits)
                                return Preprocessing(new Entry(value.Text, value.Type, new Entry[] { value.Items[0], new Entry("1") }), context, iter + 1);

                            // A non-linear built-in unit that the user has not redefined is
                            // combined with the left operand through its output-system relation.
                            // The combined result is returned without any further preprocessing.
                            if (!context.Contains(unitEntry)
                                && UnitsManager.BuiltInUnitsNonLinear.TryGetValue(unitEntry.Text, out var bp))
                            {
                                return Entry.CopyWithVeryFirstLeast(
                                    bp.GetRelationByUnitSystem(context.Scope.OutputUnitsSystem, true),
                                    value.Items[0]);
                            }
                        }
                        else if (value.Text == "/" && value.Items[1] is var unitEntry2 &&
                            unitEntry2.Type == TermType.Operand && unitEntry2.Text.StartsWith("'"))
                        {
                            // Division by a unit mirrors the multiplication case, but needs the
                            // unit's backward relation.
                            if (context.IgnoreUnits)
                                return Preprocessing(new Entry(value.Text, value.Type, new Entry[] { value.Items[0], new Entry("1") }), context, iter + 1);

                            if (!context.Contains(unitEntry2)
                                && UnitsManager.BuiltInUnitsNonLinear.TryGetValue(unitEntry2.Text, out var p)
                                && p.BackwardRelation != null)
                            {
                                // Concatenates the left operand's terms with the backward
                                // relation's terms into one flat array and rebuilds a tree from
                                // it. For example, 2 left terms and a 3-term relation give 5
                                // terms.
                                var leftTerms = value.Items[0].ToTermsList();
                                var desc = new Term[leftTerms.Count + p.BackwardRelation.Length];

                                // j is declared outside the first loop so the second loop
                                // continues where the left part ended.
                                int j = 0;
                                for (; j < leftTerms.Count; j++)
                                    desc[j] = leftTerms[j];

                                for (int i = 0; i < p.BackwardRelation.Length; i++)
                                    desc[j++] = p.BackwardRelation[i];

                                return Preprocessing(Entry.Create(desc), context, iter + 1);
                            }
                        }
                    }
                    break;
            }

            _ = null;
            // The fast plugins are tried first. IsHandled always assigns ri, and the legacy branch
            // below depends on that value.
            if (Computation.dataFast.IsHandled(context.SessionProfile, value, out ri, context, false, true))
            {
                _ = ((IPluginLowLevelEvaluationFast)ri.Plugin).TryEvaluateExpression(value, context, out var out_value);

                // A fast plugin that declines the node leaves _ false, which later sends the node
                // to child processing.
                if (_.Value)
                {
                    context.AddDependency(ri.Info);
                    return out_value;
                }
            }
            else if (ri is null
                && Computation.dataLegacy.IsHandled(context.SessionProfile, value, out ri, context, true, true))
            {
                // Each argument is flattened into its own term array, the form the legacy
                // interface expects.
                var fixArgs = new Term[value.ArgsCount][];
                for (int i = 0; i < value.ArgsCount; i++)
                    fixArgs[i] = value.Items[i].ToTermsList().ToArray();

                Term[]? out_value = null;
                _ = ((IPluginLowLevelEvaluation)ri.Plugin).ExpressionEvaluation(value.ToTerm(), fixArgs, ref context, ref out_value);

                if (_.Value)
                {
                    context.AddDependency(ri.Info);

                    // A legacy plugin that reports success without output falls through to child
                    // processing.
                    if (out_value != null)
                    {
                        var result_entry = Entry.Create(out_value);

                        // A changed result is preprocessed again as the next iteration, so the
                        // 500-iteration limit caps repeated plugin rewrites. An unchanged result
                        // is returned as is, which avoids an endless loop.
                        if (value != result_entry)
                            return Preprocessing(result_entry, context, iter + 1);

                        return result_entry;
                    }
                }
            }

            // Children are processed when no plugin matched, or when a plugin ran but produced no
            // result. If IsHandled reports no match but still sets ri, _ stays null and the node
            // is returned with its children untouched.
            if (ri == null || _.HasValue)
                if (value.ArgsCount > 0)
                    return PreprocessChildren(value, context, iter, false);

            // Leaves and unmatched nodes are returned as they are.
            return value;
        }

        /// <summary>
        /// The substitution-only counterpart of PreprocessingInternal. It replaces variables and
        /// functions and still converts units, but calls no plugins and handles no definitions or
        /// operators. It does not itself update the iter or StackDepth counters that Preprocessing
        /// checks.
        /// </summary>
        private static Entry? Substitution(Entry value, Store context)
        {
            if (value == null)
                return value;

            Entry result;
            switch (value.Type)
            {
                case TermType.Operand:
                    if (PreprocessOperand(value, context, out result, true))
                        return result;
                    break;

                case TermType.Function:
                    if (PreprocessFunction(value, context, out result, true))
                        return result;
                    break;
            }

            // For other node types, or names that did not match, substitution recurses into the
            // children.
            return PreprocessChildren(value, context, 1, true);
        }

        /// <summary>
        /// Builds a copy of the node that keeps both tags, then replaces each argument with its
        /// rewritten form, in order. A null argument aborts with ExprIsNotPreprocessible.
        /// </summary>
        private static Entry? PreprocessChildren(Entry value, Store context, int iter, bool substOnly)
        {
            var result = new Entry(value) { Tag = value.Tag, TagSubst = value.TagSubst};

            for (int i = 0; i < value.ArgsCount; i++)
            {
                Entry? argValue;
                if (substOnly)
                    argValue = Substitution(value.Items[i], context);
                else
                    argValue = Preprocessing(value.Items[i], context, iter + 1);

                if (argValue == null)
                    throw new MathException(Errors.ExprIsNotPreprocessible, value);

                result.Items[i] = argValue;
            }

            return result;
        }

        /// <summary>
        /// Binds each call argument to the matching parameter as a temporary definition in
        /// store.Shared, then evaluates the body through PrepareForSubst, which removes those
        /// temporaries again. For program definitions, variables passed by plain name are written
        /// back to the caller afterwards.
        /// </summary>
        private static void SubstitutionFun(Entry[] args, Definition value, Store store, out Entry? result, bool substOnly)
        {
            // запоминаем размер хранилища переменных до входа в подстановку
            var count = store.Count;

            // Maps the caller's argument name to its parameter term; only program definitions use
            // it, for the write-back at the end.
            var localVariables = new System.Collections.Generic.Dictionary<string, Term>(args.Length);
            for (int i = 0, len = value.Variables.Length; i < len; i++)
            {
                // Null parameter slots are skipped, so their arguments are never bound.
                if (value.Variables[i] == null)
                    continue;

                Term[] variables;
                // A function-typed parameter needs a call with the same number of arguments. Each
                // of those arguments must preprocess to a childless name that does not start with
                // a digit. For example, parameter g(x,y) with argument h(a,b) defines g with
                // variables [a,b] and the preprocessed h(a,b) as its body.
                if (value.Variables[i].Type == TermType.Function)
                {
                    if (value.Variables[i].ArgsCount != args[i].Items.Length)
                        throw new MathException(Errors.NumberOfArgsMismatch, args[i]);

                    variables = new Term[value.Variables[i].ArgsCount];

                    var result_items = new Entry[args[i].Items.Length];
                    for (int j = result_items.Length - 1; j >= 0; j--)
                    {
                        result_items[j] = Preprocessing(args[i].Items[j], store);

                        if (char.IsDigit(result_items[j].GetVeryFirstLeast().Text[0]))
                            throw new MathException(Errors.Error55, args[i].Items[j]);

                        if (result_items[j].Items.Length != 0)
                            throw new MathException(Errors.NumberOfArgsMismatch, args[i].Items[j]);

                        variables[j] = result_items[j].ToTerm();
                    }
                }
                else
                {
                    variables = new Term[0];
                }

                var valueName = args[i].GetVeryFirstLeast().Text;
                // Only plain, non-literal names are recorded, and the first occurrence of a
                // repeated name wins.
                if ((args[i].Items.Length == 0) 
                    && !MathMethods.IsTextOrNumber(valueName) 
                    && !localVariables.ContainsKey(valueName))
                {
                    localVariables.Add(valueName, value.Variables[i]);
                }

                var preproc = Preprocessing(args[i], store, 1);
                // The temporary definition takes the parameter's name and sits one scope level
                // deeper. It stays in use while the remaining arguments are bound and is released
                // below, before the body is evaluated.
                var defObj = new Definition(value.Variables[i].Text, variables, preproc) 
                {
                    IsInUse = true,
                    Depth = store.Scope.Depth + 1
                };

                // The loop after this one treats store indices from count upward as these new
                // definitions.
                store.Shared.Add(defObj);
            }
            
            for (int i = count; i < store.Count; i++)
                store[i].IsInUse = false;

            // Passing store.Count - count makes PrepareForSubst remove exactly the definitions
            // added above.
            var substStore = PrepareForSubst(value, store, count, store.Count - count, out result, substOnly);

            // Only program definitions return local variables and dependencies to the caller.
            if (!value.IsProgram)
                return;

            // inherit local variables
            foreach (var eachLocalVariable in localVariables)
            {
                // Searches the body's store from the end for a released local definition that has
                // the parameter's name and the same function-ness. The most recent match is
                // redefined in the caller's store under the caller's argument name.
                for (int i = substStore.Count - 1; i >= 0; --i)
                {
                    if (substStore[i].IsInUse == false
                        && substStore[i].IsLocal
                        && substStore[i].Name == eachLocalVariable.Value.Text
                        && (eachLocalVariable.Value.Type == TermType.Function) == substStore[i].IsFunction)
                    {
                        store.AddDefinition(eachLocalVariable.Key, substStore[i].Variables, substStore[i].Result);
                        break;
                    }
                }
            }

            // Dependencies gathered while running the program body are passed on to the caller's
            // store.
            store.AddDependency(substStore.Dependencies);
        }

        private static void SubstitutionVar(Definition value, ref Store store, out Entry? result, bool substOnly)
        {
            // запоминаем размер хранилища переменных до входа в подстановку
            var count = store.Count;

            // запрещаем подставлять саму себя (защита от бесконечного цикла)
            store.AddTerminator(new Term(value.Name, TermType.Operand, 0));

            // A count of 1 pairs with the single AddTerminator call above, so only that entry is
            // removed afterwards.
            var substStore = PrepareForSubst(value, store, count, 1, out result, substOnly);

            if (!value.IsProgram)
                return;

            store.AddDependency(substStore.Dependencies);
        }

        /// <summary>
        /// Evaluates a definition's body while the definition is marked in use and Scope.Depth is
        /// raised by one. Programs run on a shared clone of the store, and other definitions run on
        /// the store itself. The finally block always restores the depth, removes cnt entries
        /// starting at storeCount and clears the in-use flag, even when evaluation throws.
        /// </summary>
        private static Store PrepareForSubst(Definition value, Store store, int storeCount, int cnt, out Entry? result, bool substOnly)
        {
            value.IsInUse = true;
            try
            {
                (store.Scope.Depth)++;

                var filteredStore = value.IsProgram ? store.CloneShare() : store;
                // When RequiresPreprocessing reports false, the stored body is returned without
                // being rewritten.
                if (filteredStore.RequiresPreprocessing(value))
                {
                    if (substOnly)
                        result = Substitution(value.Result, filteredStore);
                    else
                        result = Preprocessing(value.Result, filteredStore);
                }
                else
                {
                    result = value.Result;
                }
                // The returned store lets callers read a program's local definitions and
                // dependencies after the temporaries are gone.
                return filteredStore;
            }
            finally
            {
                (store.Scope.Depth)--; // восстанавливаем глубину переменной

                store.RemoveRange(storeCount, cnt); // удаляем все временные переменные, включая сам себя
                value.IsInUse = false; // снимаем защиту от бесконечного цикла
            }
        }

        /// <summary>
        /// Preprocesses <paramref name="root"/>, replaces (preprocesses) variables and functions calls.
        /// </summary>
        /// <param name="root">Terms of expression (root node).</param>
        /// <param name="store">Params, variables, functions and stuff.</param>
        /// <returns>Preprocessed terms.</returns>
        public static Term[] Preprocessing(Term[] root, ref Store store)
        {
            // The Term[] overloads forward to Decision, which rebuilds an Entry and calls back
            // into the Entry overloads of this class.
            return Decision.Preprocessing(root, ref store);
        }

        /// <summary>
        /// Evaluates an expression (<paramref name="root"/>) numerically.
        /// </summary>
        /// <param name="root">Expression to evaluate.</param>
        /// <param name="store">Params, variables, functions and stuff.</param>
        /// <returns><see cref="Numeric.TNumber"/></returns>
        public static TNumber NumericCalculation(Term[] root, ref Store store)
        {
            // Same forwarding path as Preprocessing, ending in Numeric.Expression.Calculate.
            return Decision.NumericCalculation(root, ref store);
        }

        /// <summary>
        /// Simplifies an expression (<paramref name="root"/>) symbolically.
        /// </summary>
        /// <param name="root">Expression to evaluate.</param>
        /// <param name="store">Params, variables, functions and stuff.</param>
        /// <returns>Simplified terms.</returns>
        public static Term[] SymbolicCalculation(Term[] root, ref Store store)
        {
            // Same forwarding path, ending in Symbolic.Expression.SimplifyEx and conversion back
            // to terms.
            return Decision.SymbolicCalculation(root, ref store);
        }
    }
}
