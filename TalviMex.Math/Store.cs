/*
 * Keeps an ordered list of definitions (name, parameter terms, result) that is searched from the
 * end, so later entries shadow earlier ones. Entries added by AddTerminator hide earlier
 * definitions of the same name and arity: lookups stop at them and report them as not defined.
 * AddDefinition(Entry, Entry) validates the left side, tries procedure, array, multi and
 * element-indexed forms, then stores the right side after PrepareRightPart has preprocessed and
 * optionally optimized it. While preprocessing, argument terminators are pushed so that parameters
 * shadow outer definitions, and they are removed afterwards. Visibility also depends on depth:
 * only definitions at or below StartDepth, or at the current scope depth, are found.
 */
using System.Collections;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math.Numeric;
using TalviMex.Math.Symbolic;

namespace TalviMex.Math
{
    /// <summary>
    /// Items come from Shared, and the indexer, Count and enumerators all expose it directly.
    /// </summary>
    public class Store : ActionContext, IEvaluationActionContext, IEnumerable<Definition>, IEnumerable, System.IDisposable
    {
        public EvaluationContext Scope { get; private set;}
        public Definition this[int index]
        {
            get { return Shared[index]; }
        }

        public int Count
        {
            get { return Shared.Count; }
        }

        /// <summary>
        /// Holds definitions in insertion order. An index returned by AddDefinition stays valid
        /// only until RemoveAt or RemoveRange shifts later entries.
        /// </summary>
        internal List<Definition> Shared { get; private set; }
        /// <summary>
        /// Each primitive cleared by Clear is recorded here once per name and argument count.
        /// </summary>
        internal List<IPrimitive> Deleted { get; private set; }

        public OptimizationType Optimization { get; set; }
        public bool IgnoreUnits { get; set; }
        public bool IsUnderVectorization { get; set; }
        public bool ActionAborted { get; set; }
        public bool IsDefProcessing { get; set; }
        public bool SkipClearOnError {get; set;}
        /// <summary>
        /// Set from the scope depth at construction. It marks the deepest level whose definitions
        /// stay visible from nested scopes.
        /// </summary>
        public int StartDepth { get; internal set; }

        #region Public API

        #region Constructors
        public Store(EvaluationContext scope) : base(scope.SessionProfile)
        {
            this.Scope = scope;
            Shared = new List<Definition>();
            Deleted = new List<IPrimitive>();
            Optimization = GlobalProfile.DefinitionOptimization;
            IgnoreUnits = false;
            IsUnderVectorization = false;
            SkipClearOnError = false;
            ActionAborted = false;
            StartDepth = Scope.Depth;
        }

        /// <summary>
        /// Definitions flagged IsDeleted are dropped. The others are added through the Definition
        /// copy constructor.
        /// </summary>
        internal Store(EvaluationContext scope, IEnumerable<Definition> array) : this(scope)
        {
            foreach (Definition definition in array)
            {
                if (!definition.IsDeleted)
                    Shared.Add(new Definition(definition));
            }
        }
        #endregion

        public void TraceData(string message)
        {
            Scope.TraceData(message, this);
        }

        public Store CloneShare()
        {
            // The clone gets copies of the non-deleted definitions, keeps the optimization mode,
            // and has StartDepth reset to the current scope depth.
            return new Store(this.Scope, Shared) { Optimization = this.Optimization, StartDepth = this.Scope.Depth };
        }

        /// <summary>
        /// Every entry with the same name and arity is renamed "#", so later name lookups no longer
        /// match it. For example, clearing f with one argument renames all one-argument f entries,
        /// and the primitive is recorded in Deleted only the first time.
        /// </summary>
        public void Clear(IPrimitive definition)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (definition.Text == this[i].Name && definition.ArgsCount == this[i].Variables.Length)
                    this[i].Name = "#";
            }

            for (int i = Deleted.Count - 1; i >= 0; i--)
            {
                if (definition.Text == Deleted[i].Text && definition.ArgsCount == Deleted[i].ArgsCount)
                    return;
            }

            Deleted.Add(definition);
        }
        #region AddDefinitions

        public int AddDefinition(Definition definition, bool isCalculated)
        {
            return AddDefinition(definition.Name, definition.Variables, definition.Result, isCalculated);
        }

        public int AddDefinition(string name, Term[] variables, Entry answer)
        {
            return AddDefinition(name, variables, answer, false);
        }

        public int AddDefinition(string name, Entry answer)
        {
            return AddDefinition(name, new Term[0], answer, false);
        }

        /// <summary>
        /// Scans from the end for a matching name and arity. If the first match is a terminator,
        /// the scan stops and a new entry is appended behind it. Otherwise the match is overwritten
        /// in place and its index is returned. For example, with [f/1, x terminator], adding x/0
        /// appends at index 2.
        /// </summary>
        private int AddDefinition(string name, Term[] variables, Entry answer, bool isCalculated)
        {
            for (int i = Count - 1; i >= 0; i--)
                if (name == this[i].Name  && variables.Length == this[i].Variables.Length)
                {
                    if (this[i].IsTerminator)
                        break;

                    this[i].Result = answer;
                    this[i].Variables = variables;
                    this[i].IsLocal = true;
                    this[i].IsCalculated = isCalculated;
                    return i;
                }

            return AppendDefinition(name, variables, answer, isCalculated);
        }

        public int AppendDefinition(string name, Term[] variables, Entry result)
        {
            return AppendDefinition(name, variables, result, false);
        }

        private int AppendDefinition(string name, Term[] variables, Entry result, bool isCalculated)
        {
            // The new entry is tagged with the current scope depth, which drives the visibility
            // rule in Contains.
            var def = new Definition(name, variables, result)
            {
                IsLocal = true,
                Depth = Scope.Depth,
                IsCalculated = isCalculated
            };
            Shared.Add(def);

            return Count - 1;
        }

        /// <summary>Handle if leftPart is function and rightPart is procedure. For example: 'f(x) := (1; 2; 3)'</summary>
        /// <param name="leftPart">Left part for parsing</param>
        /// <param name="rightPart">Right part for parsing</param>
        /// <param name="variables">Variables (parameters) for definition</param>
        /// <param name="result">Evaluated result</param>
        /// <returns>True if procedure is detected</returns>
        private bool TryProcedureHandling(Entry leftPart, Entry rightPart, Term[] variables, out Entry result)
        {
            // A right side that is the Line function is a procedure. It is stored as is, without
            // preprocessing or optimization.
            if (rightPart.Text == Functions.Line && rightPart.Type == TermType.Function)
            {
                AddDefinition(leftPart.Text, variables, rightPart);
                result = leftPart;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Returns the processed right side. Through out parameters it reports the built-in
        /// variable names used as parameters, whether the result was fully evaluated, and whether
        /// indirect recursion was detected.
        /// </summary>
        private Entry PrepareRightPart(Entry leftPart, Entry rightPart, Term[] variables, out List<string> subst, out bool resultCalculated, out bool errorOccured)
        {
            errorOccured = false;
            resultCalculated = false;
            // The list length before the argument terminators are pushed. The finally block
            // removes that many parameters starting from here.
            int count = Count;

            subst = new List<string>();
            foreach (Term term in variables)
            {
                // Each parameter gets a terminator, so any outer definition with the same name is
                // invisible while the right side is preprocessed.
                AddTerminator(term, true);
                if (GlobalProfile.IsBuiltInVariable(term))
                    subst.Add(term.Text);
            }

            Entry result = new Entry(rightPart.Text, rightPart.Type, rightPart.Items) { Tag = rightPart.Tag };

            try
            {
                // The previous flag is restored in finally, so nested definition processing does
                // not leave it set.
                var tem = IsDefProcessing;
                try
                {
                    IsDefProcessing = true;
                    result = Computation.Preprocessing(result, this, 1);
                }
                finally
                {
                    IsDefProcessing = tem;
                }

                // A null result raises a MathException, which the handler below turns into a
                // general exception because result is then null.
                if (result == null)
                    throw new MathException(Errors.InvalidInput, rightPart);

                // The result is only optimized when every node is a constant, text, number or
                // built-in primitive, and none is a parameter that shadows a built-in variable.
                if (IsPreprocessed(result, subst))
                {
                    resultCalculated = true;
                    Term tag = result.Tag;
                    switch (Optimization)
                    {
                        case OptimizationType.None:
                            break;

                        case OptimizationType.Symbolic:
                            try
                            {
                                result = Symbolic.Expression.SimplifyEx(result, this).ToEntry();
                            }
                            catch (GeneralException ex)
                            {
                                throw new MathException(ex.ErrorId, rightPart);
                            }
                            break;

                        case OptimizationType.Numeric:
                            CalculationOptions options = new CalculationOptions { Substitutions = subst };

                            try
                            {
                                // If the numeric pass throws NotDefinedException, the expression
                                // is simplified symbolically first and then calculated again.
                                result = Entry.Create(Numeric.Expression.Calculate(result, this, options).obj.ToTerms());
                            }
                            catch (NotDefinedException)
                            {
                                result = Entry.Create(Numeric.Expression.Calculate(Symbolic.Expression.SimplifyEx(result, this).ToEntry(), this, options).obj.ToTerms());
                            }
                            break;
                    }
                    // The original tag is put back because the optimized entry is newly created.
                    result.Tag = tag;
                }
            }
            catch (NotDefinedException) // value not defined
            {
                // The operator && binds tighter than ||, so this covers any variable, and any
                // function except El called with 2 or 3 arguments. An error is flagged only when
                // the processed right side contains the left side.
                if (leftPart.Type == TermType.Variable ||
                    leftPart.Type == TermType.Function && (leftPart.Text != Functions.El || (leftPart.ArgsCount != 2 && leftPart.ArgsCount != 3)))
                    if (result.Contains(leftPart.ToTerm())) // indirect recursion detected
                        errorOccured = true;

                // Under the "display" action, an unresolved name without recursion is rethrown.
                // Otherwise processing continues with the current result.
                if (!errorOccured && Action=="display")
                    throw;
            }
            catch (MathException ex) // all other...
            {
                if (result != null)
                {
                    // Only errors about an element outside the left side clear the left side's
                    // definitions and are rethrown with that element.
                    if (ex.Element != null && !leftPart.Contains(ex.Element))
                    {
                        if(!SkipClearOnError)
                            this.Clear(leftPart);
                        throw new MathException(ex.ErrorId, ex.Element);
                    }
                }
                else
                {
                    if(!SkipClearOnError)
                        this.Clear(leftPart);
                    throw new System.Exception(ex.GetErrorText(this.SessionProfile), ex);
                }
            }
            catch
            {
                if(!SkipClearOnError)
                    this.Clear(leftPart);
                throw;
            }
            finally
            {
                // Argument terminators are removed here, except when defining El.
                if (variables.Length != 0 && leftPart.Text != Functions.El)
                    RemoveRange(count, variables.Length);
           }
            return result;
        }

        /// <summary>
        /// Returns the stored result, or the result chosen by a procedure, array or multi handler,
        /// whichever applies first.
        /// </summary>
        public Entry AddDefinition(Entry leftPart, Entry rightPart)
        {
            Entry result;
            int error;
            Term[] variables;
            Entry[] args;
            if (leftPart.Type != TermType.Function && leftPart.Type != TermType.Variable)
                throw new MathException(Errors.InvalidInput, leftPart);

            if (MathMethods.IsTextOrNumber(leftPart))
                throw new MathException(Errors.Reserved, leftPart);

            if (leftPart.Text == "#")
                throw new EmptyPlaceholderException(leftPart);

            // Any index from -1 up to but not including ArgsCount points to the argument that was
            // reported as invalid.
            error = TalviMex.Manager.Expression.CheckDefinition(leftPart, out args, out variables);

            if (error > -1 && error < leftPart.ArgsCount)
                throw new MathException(Errors.InvalidInput, args[error]);

            if (TryProcedureHandling(leftPart, rightPart, variables, out result))
                return result;

            if (Elements.TryArraysHandling(this, leftPart, rightPart, out result))
                return result;
            
            bool deletionOfradent;
            bool errorOccured;
            List<string> subst;
            Entry rightResult = PrepareRightPart(leftPart, rightPart, variables, out subst, out deletionOfradent, out errorOccured);

            if (Elements.TryMultiHandling(this, leftPart, rightResult, out result))
                return result;

            Definition definition;
            // The element-index handler may return its own definition and change the calculated
            // flag. Otherwise a plain definition is built, with no parameters for a variable.
            if (!Elements.TrySetElementsByIndex(this, leftPart, rightResult, args, subst, ref deletionOfradent, out definition))
                definition = new Definition(leftPart.Text, leftPart.ArgsCount > 0 ? variables : new Term[] { }, rightResult);

            AddDefinition(definition, deletionOfradent);

            // The terminator is appended after the definition, so lookups from the end reach it
            // first and treat the recursive definition as undefined.
            if (errorOccured)
                AddTerminator(definition.ToTerm());
            return definition.Result;
        }
        #endregion

        #region Terminators

        public void AddTerminator(Term term)
        {
            // The terminator takes the term's name and an argument array sized to the term's
            // argument count.
            Shared.Add(new Definition(term.Text, null, new Term[term.ArgsCount]));
        }

        private void AddTerminator(Term term, bool isArgument)
        {
            Shared.Add(new Definition(term.Text, null, new Term[term.ArgsCount]) { IsArgument = isArgument });
        }
        #endregion
        #region Removal

        public void RemoveAt(int index)
        {
            Shared.RemoveAt(index); 
        }

        public void RemoveRange(int index, int count)
        {
            Shared.RemoveRange(index, count);
        }
        #endregion

        #region Updations

        /// <summary>
        /// Replaces only the result; the name, parameters and flags stay as they are.
        /// </summary>
        public void UpdateAt(int index, Entry result)
        {
            this[index].Result = result;
        }
        #endregion

        #region Contains

        public bool Contains(IPrimitive value, out int index)
        {
            Definition def;
            return Contains(value, out index, out def);
        }

        public bool Contains(IPrimitive value, out Definition def)
        {
            int index;
            return Contains(value, out index, out def);
        }

        /// <summary>Returns true if value is in the declaration section or neither equal to any standard identifier.</summary>
        /// <param name="value">Type of value</param>
        /// <param name="index">Returning index</param>
        /// <returns>True if value is a declaration.</returns>
        private bool Contains(IPrimitive value, out int index, out Definition def)
        {
            // Searches from the newest entry and skips entries that are in use or deleted. When
            // nothing matches, index ends at -1. When a match is found but hidden, index stays at
            // that match.
            for (index = Count - 1; index >= 0; index--)
            {
                def = this[index];
                // check declaration over all section, but not local
                if (!def.IsInUse && !def.IsDeleted && def.Name == value.Text && def.Variables.Length == value.ArgsCount)
                    if (def.Depth <= StartDepth || Scope.Depth == def.Depth)
                    {
                        // Return only not deleted declaration
                        return !def.IsTerminator && 
                            (!IsUnderVectorization || !this[index].IsProgram);
                    }
            }

            def = null;
            return false;
        }

        public bool Contains(params IPrimitive[] values)
        {
            int index;

            foreach (IPrimitive value in values)
                if (Contains(value, out index))
                    return true;

            return false;
        }

        /// <summary>Check term's preprocessing on declared symbols.</summary>
        /// <param name="entry">Term all arguments must confirm inner rules.</param>
        private bool IsPreprocessed(Entry entry, List<string> subst)
        {
            TermInfo nativeTermInfo;
            PluginInfo nativePluginInfo;

            foreach (Entry current in entry.GetRevertedEnumerator())
            {
                // A parameter that shadows a built-in variable blocks early evaluation, even
                // though it would be found as a built-in.
                if (subst.Contains(current.Text))
                    return false;

                if (current.Type != TermType.Constant && current.Type != TermType.Text  && !MathMethods.IsTextOrNumber(current) &&
                    !SessionProfile.PrimitivesBuiltIn.Contains(SessionProfile, current, out nativePluginInfo, out nativeTermInfo, true))
                    return false;
            }
            return true;
        }

        internal bool IsPreprocessedSymbolic(Entry entry, List<string> subst)
        {
            foreach (Entry current in entry.GetRevertedEnumerator())
            {
                if (subst.Contains(current.Text))
                    return false;

                // Beyond constants, text and numbers, only the Mat, Sys, Sqrt and Nthroot
                // functions are accepted.
                if (current.Type != TermType.Constant && current.Type != TermType.Text && !MathMethods.IsTextOrNumber(current))
                {
                    if (current.Type != TermType.Function || 
                        (current.Text != Functions.Mat && 
                         current.Text != Functions.Sys && current.Text != Functions.Sqrt && current.Text != Functions.Nthroot))
                        return false;
                }
            }
            return true;
        }

        internal bool RequiresPreprocessing(Definition value)
        {
            // Results that are already calculated are never preprocessed again.
            if (value.IsCalculated)
                return false;

            int index;
            TermInfo nativeTermInfo;
            PluginInfo nativePluginInfo;

            foreach (Entry entry in value.Result.GetRevertedEnumerator())
            {
                if (entry.Type != TermType.Constant && entry.Type != TermType.Text && !MathMethods.IsTextOrNumber(entry))
                {
                    // Any variable whose name starts with an apostrophe forces preprocessing.
                    if (entry.Type == TermType.Variable && entry.Text.StartsWith("'"))
                        return true;

                    if (Contains(entry, out index))
                        return true;

                    // This catches a match that Contains found but reported as hidden (a
                    // terminator or a program entry), since index then still points to it instead
                    // of -1.
                    if (index > -1 && index < Shared.Count)
                        return true;

                    // Terms known to either computation table also force preprocessing.
                    if (Computation.dataFast.Contains(SessionProfile, entry, out nativePluginInfo, out nativeTermInfo, true))
                        return true;

                    if (Computation.dataLegacy.Contains(SessionProfile, entry, out nativePluginInfo, out nativeTermInfo, true))
                        return true;
                }
            }
            return false;
        }

        /// <summary>Check if elements are defined.</summary>
        /// <param name="values">Primitives to check.</param>
        public bool IsDefined(IPrimitive[] values, bool recursiveCheck)
        {
            return IsDefined(recursiveCheck, false, true, values);
        }

        /// <summary>Check if elements are defined.</summary>
        /// <param name="value">Primitive to check.</param>
        public bool IsDefined(IPrimitive value, bool recursiveCheck)
        {
            return IsDefined(recursiveCheck, false, true, value);
        }

        public bool IsDefined(IPrimitive value, bool recursiveCheck, bool builtInOnly, bool isStandard)
        {
            return IsDefined(recursiveCheck, builtInOnly, isStandard, value);
        }

        /// <summary>Check if elements are defined.</summary>
        /// <param name="values">Primitives to check.</param>
        private bool IsDefined(bool recursiveCheck, bool builtInOnly, bool isStandard, params IPrimitive[] values)
        {
            int index;
            TermInfo nativeTermInfo;
            PluginInfo nativePluginInfo;

            // Constants, text and numbers always count as defined. Other values are looked up
            // first in this store, then among built-in and external primitives.
            foreach (IPrimitive value in values)
            {
                if (value.Type != TermType.Constant && value.Type != TermType.Text && !MathMethods.IsTextOrNumber(value))
                {
                    if (!builtInOnly && Contains(value, out index))
                    {
                        // When the check is not recursive, or the stored result is already
                        // calculated, the stored definition alone counts as defined.
                        if (!recursiveCheck || this[index].IsCalculated)
                            continue;

                        bool inUse = this[index].IsInUse;
                        bool isDefined = false;
                        try
                        {
                            // The definition is marked as in use while its result is checked.
                            // Contains skips entries in use, so a self-reference falls through to
                            // the built-in check instead of recursing without end.
                            this[index].IsInUse = true;
                            foreach (Entry current in this[index].Result.GetRevertedEnumerator())
                                if (!IsDefined(recursiveCheck, builtInOnly, isStandard, current))
                                {
                                    // This flag is set when a node of the result fails the check.
                                    // The value then falls through to the primitive lookup below.
                                    isDefined = true;
                                    break;
                                }

                            if (!isDefined)
                                continue;
                        }
                        finally
                        {
                            // The earlier in-use state is restored even if the recursive check
                            // throws.
                            this[index].IsInUse = inUse;
                        }
                    }

                    if (!SessionProfile.PrimitivesBuiltIn.Contains(SessionProfile, value, out nativePluginInfo, out nativeTermInfo, isStandard) &&
                        !SessionProfile.PrimitivesExternal.Contains(SessionProfile, value, out nativePluginInfo, out nativeTermInfo, isStandard))
                        return false;
                }
            }
            return true;
        }
        #endregion
        #endregion

        void System.IDisposable.Dispose()
        {
            // Dropping both lists means any later access through the indexer, Count or enumeration
            // will fail.
            Shared = null;
            Deleted = null;
        }

        /// <summary>
        /// Only the count and each entry's deleted flag, arity and name are compared. Results are
        /// not compared, so a changed value at the same position does not count as a change.
        /// </summary>
        public bool IsGraphChanged(Store lastStore)
        {
            if (lastStore == null || Count != lastStore.Count)
                return true;

            for (int i = 0; i < Count; i++)
            {
                if (Shared[i].IsDeleted != lastStore.Shared[i].IsDeleted)
                    return true;

                if (Shared[i].Variables.Length != lastStore.Shared[i].Variables.Length)
                    return true;

                if (Shared[i].Name != lastStore.Shared[i].Name)
                    return true;
            }
            return false;
        }

        public IEnumerator<Definition> GetEnumerator()
        {
            return Shared.GetEnumerator();
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Shared.GetEnumerator();
        }
    }
}
