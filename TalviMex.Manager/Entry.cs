/*
 * Builds and manipulates expression trees. Create and CreateMeta turn a postfix sequence of terms
 * into a tree of Entry nodes by popping each term's arguments off a stack, and ToTermsList and
 * ToTagsList walk the tree back into postfix order. TryFixStructure builds a tree that keeps
 * bracket terms as nodes, then has TryCorrectParenthesis insert extra "(" bracket nodes where
 * operator and function rules call for them, and reports whether the tree changed.
 * GetRevertedEnumerator supplies the depth-first walk that TryCorrectParenthesis and Contains
 * share. Equality compares trees structurally by text, type and children, ignoring tags.
 */
using System.Collections.Generic;

namespace TalviMex.Manager
{
    public class Entry : IPrimitive
    {
        public string Text { get; }
        public TermType Type { get; }
        /// <summary>
        /// Arity comes from the child array. A node built by Entry(IPrimitive) therefore reports
        /// the source's arity even while its slots are still null.
        /// </summary>
        public int ArgsCount => this.Items.Length;
        /// <summary>
        /// Operands in left-to-right order; a leaf has an empty array, never null, in every
        /// constructor shown.
        /// </summary>
        public Entry[] Items { get; }
        /// <summary>
        /// Set by CreateMeta to the term the node was built from, and read back by ToTagsList; the
        /// other builders leave it null.
        /// </summary>
        public Term Tag { get; set; }
        public Term TagSubst { get; set; }

        public Entry(string text)
        {
            this.Text = text;
            this.Type = TermType.Operand;
            this.Items = new Entry[0];
        }

        /// <summary>
        /// The items array is stored as given, not copied, so a caller that passes its own array
        /// and later changes it changes this node's children.
        /// </summary>
        public Entry(string text, TermType type, params Entry[] items)
        {
            this.Text = text;
            this.Type = type;
            this.Items = items;
        }

        /// <summary>
        /// Copies only text, type and arity: Items gets ArgsCount null slots that the caller must
        /// fill. GetRevertedEnumerator skips null slots, but ToTermsList and the equality operators
        /// read children without a null check.
        /// </summary>
        public Entry(IPrimitive value)
        {
            this.Text = value.Text;
            this.Type = value.Type;
            this.Items = new Entry[value.ArgsCount];
        }

        /// <summary>
        /// Deep copy: every child is copied recursively, while Tag and TagSubst are assigned from
        /// the source node.
        /// </summary>
        public Entry(Entry value)
        {
            this.Text = value.Text;
            this.Type = value.Type;
            this.Tag = value.Tag;
            this.TagSubst = value.TagSubst;
            this.Items = new Entry[value.Items.Length];
            for (int i = 0; i < value.Items.Length; i++)
            {
                this.Items[i] = new Entry(value.Items[i]);
            }
        }

        public static Entry Create(params Term[] value)
        {
            // The cast selects the IEnumerable overload; without it, a Term[] argument would bind
            // to this params overload again and recurse without end.
            return Create((IEnumerable<Term>)value);
        }

        /// <summary>
        /// Reads terms in postfix order. Each term pops ArgsCount entries, filling parameters from
        /// the last slot back so operands keep their left-to-right order. For a, b, +, "(" with one
        /// argument, c, *, the bracket passes +(a, b) through unchanged and the result is *(+(a,
        /// b), c), so brackets never become nodes. Returns null for an empty sequence, and the last
        /// tree built if the terms leave several. Too few operands for a term make Stack.Pop throw
        /// InvalidOperationException.
        /// </summary>
        public static Entry Create(IEnumerable<Term> value)
        {
            var stack = new Stack<Entry>();
            foreach (Term term in value)
            {
                Entry[] parameters = new Entry[term.ArgsCount];
                for (int i = parameters.Length - 1; i >= 0; i--)
                {
                    parameters[i] = stack.Pop();
                }
                if (term.Type == TermType.Bracket)
                {
                    stack.Push(parameters[0]);
                }
                else
                {
                    stack.Push(new Entry(term.Text, term.Type, parameters));
                }
            }
            if (stack.Count == 0)
            {
                return null;
            }
            else
            {
                return stack.Pop();
            }
        }

        /// <summary>
        /// Same postfix build as Create, but each non-bracket node keeps its source term in Tag so
        /// ToTagsList can return the original terms. Bracket terms are still collapsed and leave no
        /// tag.
        /// </summary>
        public static Entry CreateMeta(IEnumerable<Term> value)
        {
            var stack = new Stack<Entry>();
            foreach (Term term in value)
            {
                Entry[] parameters = new Entry[term.ArgsCount];
                for (int i = parameters.Length - 1; i >= 0; i--)
                {
                    parameters[i] = stack.Pop();
                }
                if (term.Type == TermType.Bracket)
                {
                    stack.Push(parameters[0]);
                }
                else
                {
                    stack.Push(new Entry(term.Text, term.Type, parameters) { Tag = term });
                }
            }
            if (stack.Count == 0)
            {
                return null;
            }
            else
            {
                return stack.Pop();
            }
        }

        /// <summary>
        /// Unlike Create, bracket terms become real nodes here, so existing parentheses stay in the
        /// tree. cnt counts the input terms, and TryCorrectParenthesis counts the nodes of the
        /// finished tree after inserting brackets. Returns true when brackets were added or the
        /// counts differ, for example when the terms formed several trees and only the top one was
        /// popped. An empty sequence makes the final Pop throw.
        /// </summary>
        public static bool TryFixStructure(IEnumerable<Term> terms, out Entry entry)
        {
            var stack = new Stack<Entry>();
            int cnt = 0;
            foreach (Term term in terms)
            {
                cnt++;
                Entry[] parameters = new Entry[term.ArgsCount];
                for (int i = parameters.Length - 1; i >= 0; i--)
                {
                    parameters[i] = stack.Pop();
                }
                stack.Push(new Entry(term.Text, term.Type, parameters));
            }
            entry = stack.Pop();
            int localCnt;
            if (entry.TryCorrectParenthesis(out localCnt) || localCnt != cnt)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Visits every node through GetRevertedEnumerator and wraps qualifying children in new "("
        /// bracket nodes in place, returning whether any were added. The enumerator yields a node
        /// before pushing its children, so a wrapper inserted here is itself visited and counted in
        /// cnt. Being a bracket, the wrapper is left alone, while its inner child is still checked.
        /// </summary>
        private bool TryCorrectParenthesis(out int cnt)
        {
            cnt = 0;
            var ret = false;
            foreach (Entry entry in GetRevertedEnumerator())
            {
                cnt++;
                if (entry.Type == TermType.Operator)
                {
                    if (entry.ArgsCount == 1)
                    {
                        // A unary operator whose operand is another operator gets brackets unless
                        // that operand is /, ^, * or †; a unary "-" over +(a, b) becomes -(a + b).
                        if (entry.Items[0].Type == TermType.Operator &&
                            entry.Items[0].Text != "/" && entry.Items[0].Text != "^" &&
                            entry.Items[0].Text != "*" && entry.Items[0].Text != "†")
                        {
                            entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                            ret = true;
                        }
                    }
                    else if (entry.ArgsCount == 2)
                    {
                        // Any binary operator other than @ and = brackets a ":" operand on either
                        // side.
                        if ((entry.Type == TermType.Operator && entry.Text != "@" && entry.Text != "=") && 
                            entry.Items[0].Type == TermType.Operator && 
                            entry.Items[0].Text == ":")
                        {
                            entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                            ret = true;
                        }
                        if ((entry.Type == TermType.Operator && entry.Text != "@" && entry.Text != "=") && 
                            entry.Items[1].Type == TermType.Operator && 
                            entry.Items[1].Text == ":")
                        {
                            entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                            ret = true;
                        }
                        // The base of ^ is bracketed whenever it is an operator, so +(a, b) ^ 2
                        // keeps its brackets; the exponent is not checked here.
                        if (entry.Text == "^")
                        {
                            if (entry.Items[0].Type == TermType.Operator)
                            {
                                entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                ret = true;
                            }
                        }
                        else if (entry.Text == "*" || entry.Text == "†" || entry.Text == "&" || entry.Text == "|" || entry.Text == "¤")
                        {
                            // For *, †, &, | and ¤, an operand built with +, -, ± or ∓ is
                            // bracketed on either side.
                            if (entry.Items[0].Type == TermType.Operator && 
                                (entry.Items[0].Text == "+" || entry.Items[0].Text == "-" || 
                                entry.Items[0].Text == "±" || entry.Items[0].Text == "∓"))
                            {
                                entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                ret = true;
                            }
                            if (entry.Items[1].Type == TermType.Operator && 
                                (entry.Items[1].Text == "+" || entry.Items[1].Text == "-" ||
                                entry.Items[1].Text == "±" || entry.Items[1].Text == "∓"))
                            {
                                entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                                ret = true;
                            }
                        }
                        else if (entry.Text == "-")
                        {
                            // The right side of binary "-" is bracketed when it is an operator
                            // other than /, ^, * or †, so a - (b + c) keeps its meaning while a -
                            // b * c is left unbracketed.
                            if (entry.Items[1].Type == TermType.Operator && 
                                entry.Items[1].Text != "/" && entry.Items[1].Text != "^" &&
                                entry.Items[1].Text != "*" && entry.Items[1].Text != "†")
                            {
                                entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                                ret = true;
                            }
                        }
                        // For every binary operator except /, : and =, a one-argument Sum or Diff
                        // operand is bracketed; under ^ only the left side is checked.
                        if (entry.Text != "/" && entry.Text != ":" && entry.Text != "=")
                        {
                            if (entry.Items[0].Type == TermType.Function && entry.Items[0].ArgsCount == 1)
                            {
                                if (entry.Items[0].Text == Functions.Sum || entry.Items[0].Text == Functions.Diff)
                                {
                                    entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                    ret = true;
                                }
                            }
                            if (entry.Text != "^")
                            {
                                if (entry.Items[1].Type == TermType.Function && entry.Items[1].ArgsCount == 1)
                                {
                                    if (entry.Items[1].Text == Functions.Sum || entry.Items[1].Text == Functions.Diff)
                                    {
                                        entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                                        ret = true;
                                    }
                                }
                            }
                            // Comparison and logical operators bracket an operand that is itself
                            // one of these operators, so <(a, b) nested under ≡ becomes (a < b) ≡
                            // c.
                            if (entry.Text == "≡" || entry.Text == "≠" || entry.Text == "<" || entry.Text == "≤" || entry.Text == ">" || entry.Text == "≥" ||
                                entry.Text == "&" || entry.Text == "|" || entry.Text == "¤")
                            {
                                if (entry.Items[0].Type == TermType.Operator &&
                                    (entry.Items[0].Text == "≡" || entry.Items[0].Text == "≠" || entry.Items[0].Text == "<" || entry.Items[0].Text == "≤" ||
                                    entry.Items[0].Text == ">" || entry.Items[0].Text == "≥" ||
                                    entry.Items[0].Text == "&" || entry.Items[0].Text == "|" || entry.Items[0].Text == "¤"))
                                {
                                    entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                    ret = true;
                                }
                                if (entry.Items[1].Type == TermType.Operator &&
                                    (entry.Items[1].Text == "≡" || entry.Items[1].Text == "≠" || entry.Items[1].Text == "<" || entry.Items[1].Text == "≤" ||
                                    entry.Items[1].Text == ">" || entry.Items[1].Text == "≥" ||
                                    entry.Items[1].Text == "&" || entry.Items[1].Text == "|" || entry.Items[1].Text == "¤"))
                                {
                                    entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                                    ret = true;
                                }
                            }
                        }
                    }
                }
                else if (entry.Type == TermType.Function)
                {
                    // A one-argument Diff or Sum whose argument is not a leaf gets brackets unless
                    // that argument is already a "(" bracket, a function or a unary "-".
                    if (entry.ArgsCount == 1 && entry.Items[0].ArgsCount > 0)
                    {
                        if (entry.Text == Functions.Diff || entry.Text == Functions.Sum)
                        {
                            if (entry.Items[0].Type != TermType.Bracket || entry.Items[0].Text != "(")
                            {
                                if (entry.Items[0].Type != TermType.Function)
                                {
                                    if (!(entry.Items[0].ArgsCount == 1 && entry.Items[0].Type == TermType.Operator && entry.Items[0].Text == "-"))
                                    {
                                        entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                        ret = true;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    // For Range and El with two or three arguments, a non-leaf first argument is
                    // bracketed unless it is already a "(" bracket, a function, a unary operator,
                    // or a / or ^ operator. Range applies the same rule to its second argument; El
                    // does not.
                    if (entry.ArgsCount == 2 || entry.ArgsCount == 3)
                    {
                        if (entry.Text == Functions.Range || entry.Text == Functions.El)
                        {
                            if (entry.Items[0].ArgsCount > 0)
                            {
                                if (entry.Items[0].Type != TermType.Bracket || entry.Items[0].Text != "(")
                                {
                                    if (entry.Items[0].Type != TermType.Operator || (entry.Items[0].Text != "/" && entry.Items[0].Text != "^" && entry.Items[0].ArgsCount != 1))
                                    {
                                        if (entry.Items[0].Type != TermType.Function)
                                        {
                                            entry.Items[0] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[0] });
                                            ret = true;
                                        }
                                    }
                                }
                            }
                            if (entry.Text != Functions.El)
                            {
                                if (entry.Items[1].ArgsCount > 0)
                                {
                                    if (entry.Items[1].Type != TermType.Bracket || entry.Items[1].Text != "(")
                                    {
                                        if (entry.Items[1].Type != TermType.Operator || (entry.Items[1].Text != "/" && entry.Items[1].Text != "^" && entry.Items[1].ArgsCount != 1))
                                        {
                                            if (entry.Items[1].Type != TermType.Function)
                                            {
                                                entry.Items[1] = new Entry("(", TermType.Bracket, new Entry[] { entry.Items[1] });
                                                ret = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Follows the first child down to the leftmost leaf; a leaf returns itself.
        /// </summary>
        public Entry GetVeryFirstLeast()
        {
            if (this.Items.Length == 0)
            {
                return this;
            }
            else
            {
                return this.Items[0].GetVeryFirstLeast();
            }
        }

        /// <summary>
        /// Returns a copy of value in which the first leaf child found depth-first, left to right,
        /// is replaced by a deep copy of least. The shared done flag ensures only one leaf is
        /// replaced. Copies use the three-argument constructor, so Tag and TagSubst are not carried
        /// over. If value has no children, it is copied unchanged and least is unused.
        /// </summary>
        public static Entry CopyWithVeryFirstLeast(Entry value, Entry least)
        {
            bool done = false;
            return CopyWithVeryFirstLeast(value, least, ref done);
        }

        private static Entry CopyWithVeryFirstLeast(Entry value, Entry least, ref bool done)
        {
            var items = new Entry[value.Items.Length];
            for (int i = 0; i < value.Items.Length; i++)
            {
                // A leaf child is replaced only while done is false. Later leaf children go
                // through the recursive call, which rebuilds them as fresh childless copies.
                if (!done && value.Items[i].Items.Length == 0)
                {
                    items[i] = new Entry(least);
                    done = true;
                }
                else
                {
                    items[i] = CopyWithVeryFirstLeast(value.Items[i], least, ref done);
                }
            }
            return new Entry(value.Text, value.Type, items);
        }

        /// <summary>
        /// Matches any node, the root included, by text, type and arity only; the matched node's
        /// children are not compared.
        /// </summary>
        public bool Contains(IPrimitive value)
        {
            foreach (Entry c in GetRevertedEnumerator())
            {
                if (c.Text == value.Text && c.Type == value.Type && c.Items.Length == value.ArgsCount)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A single term for this node alone, carrying its arity but not its children.
        /// </summary>
        public Term ToTerm()
        {
            return new Term(this.Text, this.Type, this.Items.Length);
        }

        public List<Term> ToTermsList()
        {
            var terms = new List<Term>();
            ToTerms(terms);
            return terms;
        }

        /// <summary>
        /// Post-order, children first and then this node, which is the postfix order Create and
        /// CreateMeta read.
        /// </summary>
        private void ToTerms(List<Term> terms)
        {
            foreach (Entry c in Items)
            {
                c.ToTerms(terms);
            }
            terms.Add(new Term(this));
        }

        public List<Term> ToTagsList()
        {
            List<Term> terms = new List<Term>();
            ToTags(terms);
            return terms;
        }

        private void ToTags(List<Term> terms)
        {
            foreach (Entry c in Items)
            {
                c.ToTags(terms);
            }
            // Prefers the term stored by CreateMeta and otherwise builds one from the node, giving
            // one term per node in the same postfix order as ToTermsList.
            terms.Add(Tag ?? new Term(this));
        }

        public List<Entry> ToRevertedList()
        {
            var res = new List<Entry>();
            foreach (Entry e in GetRevertedEnumerator())
            {
                res.Add(e);
            }
            return res;
        }

        /// <summary>
        /// Depth-first pre-order walk with an explicit stack. Each node is yielded before its
        /// children are pushed, and children are pushed first to last, so the last child is visited
        /// first: for *(a, b) the order is *, b, a. Null slots are skipped. Changes a caller makes
        /// to a node's Items before resuming the loop decide which children get pushed.
        /// </summary>
        public IEnumerable<Entry> GetRevertedEnumerator()
        {
            var stack = new Stack<Entry>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e != null)
                {
                    yield return e;
                    for (int i = 0; i < e.Items.Length; i++)
                    {
                        stack.Push(e.Items[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the postfix term list produced by ToTermsList.
        /// </summary>
        public override string ToString()
        {
            return TermsConverter.ToString(ToTermsList());
        }

        /// <summary>
        /// Structural equality: text, type, arity and all children are compared recursively, and
        /// Tag and TagSubst are ignored. The casts to object test for null by reference instead of
        /// re-entering this operator.
        /// </summary>
        public static bool operator ==(Entry c1, Entry c2)
        {
            if ((object)c1 == null || (object)c2 == null)
            {
                return (object)c1 == null && (object)c2 == null;
            }

            if (c1.Text != c2.Text || c1.Type != c2.Type || c1.Items.Length != c2.Items.Length)
            {
                return false;
            }

            for (int i = 0; i < c1.Items.Length; i++)
            {
                if (c1.Items[i] != c2.Items[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool operator !=(Entry c1, Entry c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object obj)
        {
            // Because of the GetType comparison, an instance of a derived type never equals a
            // plain Entry.
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            Entry a = (Entry)obj;
            return this == a;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
