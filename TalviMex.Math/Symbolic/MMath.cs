/*
 * Rewrites symbolic MItem trees in four ways: it factors a sum of two like powers, pulls common
 * factors out of a sum, merges equal bases in a product by adding their exponents, and folds the
 * numeric factors of a product into one numerator number and one denominator number.
 * RecurseSimplify walks a tree bottom-up and passes each function-typed product to
 * NumberSimplifierAfter, which PowerSimp also uses for its final product. Factorization collects
 * candidate common factors with FactorEqual, divides them out of every term with
 * SmartFactorizationPart, and multiplies the simplified sum by their product. The static
 * FactorizationInProgress counter is shared by every caller and bounds how deeply Factorization
 * may re-enter itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
    /// <summary>
    /// Helper class for better working with Item that are mathematical expression.
    /// </summary>
    internal class MMath
    {
        #region Factorization

        /// <summary>
        /// Nesting depth of Factorization. Entries are refused once it exceeds 2, and it is
        /// decremented on the normal exit path only.
        /// </summary>
        public static int FactorizationInProgress = 0;

        /// <summary>
        /// Factor two items. Perform a1-b1 => (a+b) x (a-b) or a1+b1 =>(a+b) x (a^2-a x b +b^2).
        /// Factoring limited only for exponentiations and only and both items must have same exponentiation [exponent=2k].
        /// </summary>
        /// <param name="c1">First item</param>
        /// <param name="c2">Second item</param>
        /// <returns>Factorized item or ordinary addition</returns>
		public static MItem Factor(MItem c1, MItem c2)
        {
            // Every branch that cannot factor falls back to a plain two-term "+" item built from
            // c1 and c2 unchanged.
            MItem result;
            // Both items must be powers with equal exponents, and that exponent must be a number
            // of at least 2. Otherwise no rewrite is tried.
            if (c1.Text == "^" && c2.Text == "^" &&
                c1[1] == c2[1] &&
                c1[1].IsDouble() && c1[1].GetItemWithOptions(true, false).ToDouble() >= 2)
            {
                // a and b are the bases, ordered so that a is the positive term. change is true
                // when the signs differ, which makes the input a difference a^k - b^k. When the
                // signs are the same, it is treated as the sum a^k + b^k.
                MItem a, b; bool change;
                if (!c1.Negative && c2.Negative)
                {
                    a = c1[0]; b = c2[0]; change = true;
                }
                else
                {
                    if (c1.Negative && !c2.Negative)
                    {
                        b = c1[0]; a = c2[0]; change = true;
                    }
                    else
                    {
                        a = c1[0]; b = c2[0]; change = false;
                    }
                }
                // The exponent is truncated to an integer, so any fractional part is dropped
                // before the divisibility tests.
                int k = (int)c1[1].ToDouble();
                // Difference of squares on a^(k/2) and b^(k/2). For example, x^4 - y^4 becomes
                // (x^2 - y^2)(x^2 + y^2). Even sums skip this branch and go on to the
                // divisibility-by-3 test.
                if (k % 2 == 0 & change)
                {
                    int k2 = k / 2;
                    a ^= k2; b ^= k2;
                    result = (a - b) * (a + b);
                }
                else if (k % 3 == 0)
                {
                    // Sum or difference of cubes on a^(k/3) and b^(k/3). For example, x^6 + y^6
                    // gives k3 = 2 and becomes (x^2 + y^2)(x^4 - x^2*y^2 + y^4).
                    int k3 = k / 3;
                    a ^= k3; b ^= k3;
                    if (change)
                    {
                        result = (a - b) * ((a ^ Constants.Two) + a * b + (b ^ Constants.Two));
                    }
                    else
                    {
                        result = (a + b) * ((a ^ Constants.Two) - a * b + (b ^ Constants.Two));
                    }
                }
                else if (k % 2 != 0)
                {
                    // Reached only for odd k that is not a multiple of 3, such as 5 or 7. It
                    // builds the k-term cofactor of a^k ± b^k.
                    MItem[] factor = new MItem[] { };
                    bool negative = change;

                    // Term i is a^(k-i) * b^(i-1), because the subtraction binds tighter than ^.
                    // For k = 5, the terms are a^4, a^3*b, a^2*b^2, a*b^3 and b^4.
                    for (int i = 1; i < k + 1; i++)
                    {
                        // ItemsAddRange returns a new array each time, so factor is reassigned on
                        // every iteration.
                        factor = MItem.ItemsAddRange(factor, new MItem[] { (a ^ (k - i)) * (b ^ i - Constants.One) });
                        // For a sum, the signs alternate starting positive (+ - + - +). For a
                        // difference, every term stays positive.
                        if (change == false)
                        {
                            factor[i - 1].Negative = negative;
                            negative = !negative;
                        }
                    }
                    // The linear factor is a - b for a difference and a + b for a sum. It
                    // multiplies the "+" item of the collected cofactor terms.
                    result = (change ? a - b : a + b) * MItem.Create(factor, "+", null, TermType.Operator, false, false);
                }
                else
                {
                    // Even exponents that are not multiples of 3 on a sum, such as x^2 + y^2 or
                    // x^4 + y^4, stay unfactored.
                    result = MItem.Create(new MItem[] { c1, c2 }, "+", null, TermType.Operator, false, false);
                }
            }
            else
            {
                result = MItem.Create(new MItem[] { c1, c2 }, "+", null, TermType.Operator, false, false);
            }
            return result;
        }

        /// <summary>
        /// Every Items no mather the TermType.
        /// </summary>
        /// <param name="item">Thermcalculator Item</param>
        /// <returns>Simplified Item</returns>
        public static MItem RecurseSimplify(MItem item)
        {
            // Called once for every node visited, before that node's children are simplified.
            WorkingThread.Verify(true);

            // simplify child items first
            for (int i = 0; i < item.Items.Length; i++)
                item.Items[i] = RecurseSimplify(item.Items[i]);

            // Children are replaced in place first, so NumberSimplifierAfter sees
            // already-simplified factors. Only items that are both function-typed and "*" are
            // passed on.
            if (item.Type == TermType.Function && item.Text == "*")
            {
                return NumberSimplifierAfter(item);
            }

            return item;
        }

        /// <summary>
        /// Called only from "RecurseSimplify".
        /// </summary>
        /// <param name="item">Thermcalculator Item</param>
        /// <returns>Simplified Item</returns>
        public static MItem NumberSimplifierAfter(MItem item)
        {
            // The numerator and denominator factors of the product are split into two lists, and
            // their numeric entries are then removed from these lists.
            List<MItem> nominators = item.GetNumeratorList(), denominators = item.GetDenominatorList();

            // number_pre and number_post accumulate the numeric numerators and denominators. A
            // number whose multiplication would reach infinity is left as a separate factor
            // instead. The loops run backwards so that RemoveAt does not shift indices not yet
            // visited.
            double number_pre = 1, number_post = 1, current;

            // pre simp
            for (int i = nominators.Count - 1; i >= 0; i--)
                if (nominators[i].IsDouble() && !Double.IsInfinity((current = nominators[i].ToDouble()) * number_pre))
                {
                    number_pre *= current;
                    nominators.RemoveAt(i);
                }
            for (int i = denominators.Count - 1; i >= 0; i--)
                if (denominators[i].IsDouble() && !Double.IsInfinity((current = denominators[i].ToDouble()) * number_post))
                {
                    number_post *= current;
                    denominators.RemoveAt(i);
                }

            // Both products are passed by reference, so the values used below are whatever the
            // reduction leaves.
            MathMethods.FractionReduction(ref number_pre, ref number_post);

            MItem result;
            if (nominators.Count > 0 || denominators.Count > 0)
            {
                // The list is sized exactly: one slot for each number that is not 1, plus each
                // remaining symbolic factor. For example, numerators [2, x, 3] with no
                // denominators give 6 and 1 (if the reduction leaves them), so the list is [6, x].
                List<MItem> final = new List<MItem>(new MItem[(number_pre == 1 ? 0 : 1) + (number_post == 1 ? 0 : 1) + nominators.Count + denominators.Count]);
                int fill = 0;

                if (number_pre != 1)
                    final[fill++] = new MItem(number_pre);
                // The denominator number is built with the constructor's third argument set. This
                // matches the symbolic denominators below, which are marked by flipping Inverse.
                if (number_post != 1)
                    final[fill++] = new MItem(number_post, false, true);

                for (int i = 0; i < nominators.Count; i++)
                    final[fill++] = nominators[i];
                for (int i = 0; i < denominators.Count; i++)
                {
                    // This changes the Inverse flag on the denominator item objects themselves, so
                    // the factor reads as a divisor inside the flat product.
                    denominators[i].Inverse = !denominators[i].Inverse;
                    final[fill++] = denominators[i];
                }

                // A single remaining factor is returned bare rather than wrapped in a one-element
                // product.
                if (final.Count == 1)
                    result = final[0];
                else
                    result = new MItem(final.ToArray(), "*");
            }
            else
            {
                // Purely numeric case. With no denominator left, the result is just the numerator
                // number.
                if (number_post == 1)
                    result = new MItem(number_pre);
                else
                {
                    MItem nom = new MItem(number_pre);
                    MItem den = new MItem(number_post, false, true);
                    // A side that compares equal to One is omitted. If both sides are kept, they
                    // form a two-factor product.
                    bool nomfirst = nom != Constants.One;
                    bool denfirst = den != Constants.One;
                    if (nomfirst && denfirst)
                        result = new MItem(new MItem[] { nom, den }, "*");
                    else if (nomfirst)
                        result = nom;
                    else
                        result = den;
                }
            }

            // The product's own sign is carried over last, on top of any sign the rebuilt result
            // already has.
            if (item.Negative)
                result.Negative = !result.Negative;

            return result;
        }

        /// <summary>
        /// Returns the common factor of two factors, or null when none is found. Each factor is
        /// split into a base and an exponent, and a non-power gets exponent One.
        /// </summary>
        private static MItem FactorEqual(MItem c1, MItem c2)
        {
            MItem c1a, c1b, c2a, c2b;
            if (c1.Text == "^")
            { c1a = c1[0]; c1b = c1[1]; }
            else
            { c1a = c1; c1b = Constants.One; }
            if (c2.Text == "^")
            { c2a = c2[0]; c2b = c2[1]; }
            else
            { c2a = c2; c2b = Constants.One; }

            // Same base: the power with the smaller numeric exponent is shared. For example, x^2
            // and x^3 give x^2. If either exponent is not numeric, c1 is returned.
            if (c1a == c2a)
            {
                // The comparison is made with <=, so equal exponents return c1.
                if (c1b.IsDouble() == true && c2b.IsDouble() == true)
                {
                    if (c1b.ToDouble() <= c2b.ToDouble())
                        return c1;
                    else
                        return c2;
                }
                else
                    return c1;
            }
            else
            {
                // Different bases: a common factor is sought only between two plain numbers with
                // exponent One whose second value is not zero.
                if (c1a.IsDouble() && c2a.IsDouble() && c1b == Constants.One && c1b == c2b && c2a != Constants.Zero)
                {
                    double double1 = c1a.ToDouble(), double2 = c2a.ToDouble(), lcf = double1;
                    if (double1 == (int)double1 && double2 == (int)double2)
                    {
                        MathMethods.FractionReduction(ref double1, ref double2);
                        // lcf is the first number divided by its reduced value. For example, if 6
                        // and 4 reduce to 3 and 2, then lcf = 6 / 3 = 2. A factor of 1 counts as
                        // no common factor.
                        lcf /= double1;
                        if (lcf != 1)
                            return (MItem)lcf;
                    }
                }
            }

            // Null tells Factorization that this candidate does not divide the term.
            return null;
        }

        /// <summary>
        /// Factor an expression into expression with sum of factors.
        /// Works for example items in text the factor. Also under lying.
        /// </summary>
        /// <param name="value">Factor If possible</param>
        /// <returns>Factor Item</returns>
		public static MItem Factorization(MItem value)
        {
            // Only sums are factored. Any other item is returned as it is, before the counter is
            // touched.
            if (value.Text != "+") return value;
            // Refused when the counter is above 2. This check comes before the increment, so the
            // early return needs no matching decrement.
            if (FactorizationInProgress > 2) return value;
            FactorizationInProgress++;

            // Terms that cancel each other exactly (t and -t) are marked and left out of the
            // rebuilt sum.
            bool[] remove = new bool[value.Items.Length];
            int removecount = 0;

            for (int i = 0; i < value.Items.Length; i++)
            {
                for (int j = 0; j < value.Items.Length; j++)
                {
                    if (i != j && !remove[i] && !remove[j])
                        if (value[i].MathEqual(-value[j]))
                            remove[i] = remove[j] = true;
                }
                // removecount sums +1 for each positive term and -1 for each negative term,
                // counting every term, including cancelled ones.
                removecount += (value[i].Negative ? -1 : 1);
            }

            List<MItem> nominators = new List<MItem>(value.Items.Length);
            for (int i = 0, j = 0; i < value.Items.Length; i++)
                if (remove[i] == false)
                {
                    nominators.Add(value[i]);
                    // When negative terms outnumber positive ones, each kept term's sign is
                    // flipped, and the sum's sign is flipped below to match. For example, -x - y +
                    // z gives -1, so the sum is rebuilt as -(x + y - z). The Negative flag is
                    // changed on the original term objects.
                    nominators[j].Negative = removecount >= 0 ? nominators[j].Negative : !nominators[j].Negative;
                    j++;
                }

            MItem result;
            if (nominators.Count == 0)
            {
                // If every term cancelled, the result is the shared Zero instance itself, not a
                // copy.
                result = Constants.Zero;
            }
            else if (nominators.Count == 1)
            {
                // A single surviving term is rebuilt on its own. Its sign is flipped when the
                // adjusted sign of the whole sum is negative.
                result = MItem.Create(nominators[0].Items, nominators[0].Text, nominators[0].Value, nominators[0].Type, (removecount >= 0 ? value.Negative : !value.Negative) ? !nominators[0].Negative : nominators[0].Negative, nominators[0].Inverse);
            }
            else
            {
                // The candidate factors start as the factors of the first term, or the whole term
                // if it is not a product. Each later term narrows the list.
                List<MItem> FIRST = new List<MItem>();
                if(nominators[0].Text == "*")
                {
                    for (int x = 0; x < nominators[0].Items.Length; x++)
                    {
                        FIRST.Add(nominators[0][x].GetItemWithOptions(true, false));
                    }
                }
                else
                {
                    FIRST.Add(nominators[0].GetItemWithOptions(true, false));
                }
                List<MItem> COMPLETE;
                // For a product term, each candidate keeps only its first match among the term's
                // factors. For a non-product term, every candidate that shares something with the
                // whole term is kept. For example, with x*y + x^2, [x, y] narrows to [x], since
                // FactorEqual(x^2, x) gives x and FactorEqual(x^2, y) gives null.
                for (int y = 1; y < nominators.Count; y++)
                {
                    COMPLETE = new List<MItem>();
                    // This if governs the whole for loop that follows, and the else below pairs
                    // with it.
                    if(nominators[y].Text == "*")
                    for (int x = 0; x < FIRST.Count; x++)
                    {
                        for (int c = 0; c < nominators[y].Items.Length; c++)
                        {
                            MItem res = FactorEqual(nominators[y][c].GetItemWithOptions(true, false), FIRST[x]);
                            if (res != null)
                            {
                                COMPLETE.Add(res);
                                break;
                            }
                        }
                    }
                    else
                        for (int x = 0; x < FIRST.Count; x++)
                        {
                            MItem res = FactorEqual(nominators[y].GetItemWithOptions(true, false), FIRST[x]);
                            if (res != null)
                            {
                                COMPLETE.Add(res);
                            }
                        }

                    // Once no candidate survives, the remaining terms are not examined.
                    FIRST = COMPLETE;
                    if (FIRST.Count == 0) break;
                }

                if (FIRST.Count > 0)
                {
                    // The shared factor is the product of all surviving candidates, simplified
                    // once as a wrapped item.
                    MItem multiplier = FIRST[0];
                    for (int x = 1; x < FIRST.Count; x++)
                        multiplier *= FIRST[x];
                    multiplier = Expression.Simplify(new MItem(multiplier));

                    // Each candidate is divided out of each term in turn. In the x*y + x^2
                    // example, x*y becomes y and x^2 becomes x^2 / x.
                    for (int x = 0; x < FIRST.Count; x++)
                    {
                        for (int y = 0; y < nominators.Count; y++)
                        {
                            nominators[y] = SmartFactorizationPart(FIRST[x], nominators[y]);
                        }
                    }

                    // The reduced sum gets the same sign adjustment as above and keeps the
                    // original Inverse. It is then simplified and multiplied by the shared factor.
                    result = MItem.Create(nominators.ToArray(), "+", null, TermType.Operator, removecount >= 0 ? value.Negative : !value.Negative, value.Inverse);

                    result = multiplier * Expression.Simplify(result);
                }
                else
                {
                    result = MItem.Create(nominators.ToArray(), "+", null, TermType.Operator, removecount >= 0 ? value.Negative : !value.Negative, value.Inverse);
                }
            }

            // The counter is restored so that later top-level calls get the full nesting allowance
            // again.
            FactorizationInProgress--;
            return result;
        }

        /// <summary>
        /// Used only from handlers for every item. 
        /// This method use item that was changed in some way using option 
        /// arguments as definition how to change item. 
        /// It change "item" to "smartest" way.
        /// </summary>
        /// <param name="multiplier">What multiplier item is used.</param>
        /// <param name="item">What item is changed [result].</param>
        /// <returns>Base item / multiplier</returns>
        private static MItem SmartFactorizationPart(MItem multiplier, MItem item)
        {
            // The term's sign is recorded up front because the rewrites below replace item.
            bool negative = item.Negative;

            // If the term equals the factor, a fresh One carrying the term's sign is returned.
            // OneCopy is used here so that flipping its sign cannot alter the shared One.
            if (item.GetItemWithOptions(true, false).MathEqual(multiplier))
            {
                item = Constants.OneCopy;
                if (negative)
                    item.Negative = !item.Negative;

                return item;
            }
            else if (item.Text == "*" && !multiplier.IsDouble())
            {
                // For a product and a non-numeric factor, the first matching factor is dropped.
                // Numeric factors always take the division path instead.
                bool ok = false;
                for (int a = 0; a < item.Items.Length; a++)
                {
                    bool negit = item[a].Negative;
                    if (item[a].GetItemWithOptions(true, false).MathEqual(multiplier))
                    {
                        // The remaining factors are copied in their original order, with each one
                        // simplified.
                        MItem[] newsub = new MItem[item.Items.Length - 1];
                        int at = 0, index = 0;
                        while (at < item.Items.Length)
                        {
                            if (at != a)
                                newsub[index++] = Expression.Simplify(item[at]);
                            at++;
                        }
                        if (newsub.Length == 1)
                        {
                            item = MItem.Create(newsub[0]);
                            if (negative) item.Negative = !item.Negative;
                        }
                        else

                            item = MItem.Create(newsub, item.Text, item.Value, item.Type, item.Negative, item.Inverse);
                        // The dropped factor's own sign is moved onto what remains, so the overall
                        // sign of the term is kept.
                        if (negit)
                            item.Negative = !item.Negative;
                        // Only the first matching factor is removed, even if the factor appears
                        // more than once.
                        ok = true;
                        break;
                    }
                }
                if (ok)
                    return Expression.Simplify(item);
                else
                    return item / multiplier;
            }
            else
                return item / multiplier;
        }
        #endregion

        /// <summary>
        /// PowerSimp simplify mathematical expression where are product of more operand with same basis which all including power.
        /// Example x^2 * x, result is x ^ 3.
        /// </summary>
        /// <param name="item">Thermcalculator Item</param>
        /// <returns>Simplified Item</returns>
        public static MItem PowerSimp(MItem item)
        {
            // Only products are merged. Any other item is returned unchanged.
            if (item.Text != "*")
                return item;
            else
            {
                bool stop;
                bool simp = false;
                bool negate = false;
                // Each entry is a [base, accumulated exponent] pair, in the order each base first
                // appears.
                List<MItem[]> elem = new List<MItem[]>(item.Items.Length);
                foreach (var term in item.Items)
                {
                    MItem
                    il, el;
                    if (term.Text == "^")
                    {
                        // A base that has Inverse set is stored without it. The inversion is
                        // folded into the exponent's sign instead.
                        if (term[0].Inverse == true)
                            il = term[0].GetItemWithOptions(false, true);
                        else
                            il = term[0];

                        el = term[1];
                        // A negated power keeps its sign apart from the base, so the exponent cannot absorb it.
                        if (term.Negative) negate = !negate;

                        // Exactly one inversion, either on the base or on the whole power, negates
                        // the exponent. For example, (1/x)^2 is recorded as base x with exponent
                        // -2.
                        if (term[0].Inverse ^ term.Inverse)
                            el = -el;
                    }
                    else
                    {
                        // A plain factor counts as its base with exponent 1, or -1 when it is
                        // inverted. For example, x * (1/x) gives x with exponent 1 + -1.
                        if (term.Inverse == true)
                            il = term.GetItemWithOptions(false, true);
                        else
                            il = term;
                        el = Constants.OneCopy;
                        if (term.Inverse == true) el = -el;
                    }

                    stop = false;

                    // A base that is MathEqual to an earlier one adds its exponent to that entry.
                    // simp records that at least one merge happened.
                    for (int i = 0; i < elem.Count; i++)
                        if (elem[i][0].MathEqual(il))
                        {
                            elem[i][1] = elem[i][1] + el;
                            stop = true;
                            break;
                        }
                    if (!stop)
                        elem.Add(new MItem[] { il, el });
                    else if (!simp) simp = true;
                }

                // Without any merge, the original item is returned untouched, and the collected
                // sign from negated powers is not applied.
                if (!simp)
                    return item;
                else
                {
                    // Entries whose summed exponent is zero cancel out entirely. For example, x *
                    // (1/x) leaves no entries at all.
                    List<MItem> final = new List<MItem>(elem.Count);
                    foreach (MItem[] term in elem)
                        if (!term[1].MathEqual(Constants.Zero))
                            final.Add(term[0] ^ term[1]);
                    MItem value;
                    // With nothing left, the product is 1, carrying the combined sign and the
                    // item's Inverse.
                    if (final.Count == 0)
                    {
                        value = Constants.OneCopy;
                        if (item.Negative ^ negate) value = -value;
                        if (item.Inverse) value = Constants.One / value;
                        return value;
                    }
                    else if (final.Count == 1)
                    {
                        value = final[0];
                        if (item.Negative ^ negate) value = -value;
                        if (item.Inverse) value = Constants.One / value;
                        return value;
                    }
                    else
                    {
                        // Several merged powers form a new product with the combined sign.
                        // NumberSimplifierAfter then folds its numeric factors.
                        value = MItem.Create(final.ToArray(), item.Text, item.Value, item.Type, item.Negative ^ negate, item.Inverse);
                        value = NumberSimplifierAfter(value);
                        return value;
                    }
                }
            }
        }

    }
}
