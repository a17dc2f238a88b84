using System;
using System.Collections;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
    /// <summary>
    /// Holds only static members; its static fields are the lazily filled constant cache near the
    /// end of the class.
    /// </summary>
    public class Expression
    {
        #region Deff
        /// <summary>
        /// Natural log rule: the derivative of ln u is u'/u, with u taken from the node's first
        /// child. DifferentiateFunction picks this helper by matching the node's Text.
        /// </summary>
        static MItem DiffLn(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / item[0];
        }

        /// <summary>
        /// Common log rule: d lg u = u' / (u · ln 10). Ln(10) is built symbolically, and since 10
        /// is not zero, 1, e, a product or a power, it stays as an Ln node.
        /// </summary>
        static MItem DiffLg(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (item[0] * Ln(new MItem(10.0)));
        }

        /// <summary>
        /// Arbitrary base rule: d log_b u = u' / (u · ln b), where b is the node's second child,
        /// wrapped in a new MItem before Ln is taken.
        /// </summary>
        static MItem DiffLog(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (item[0] * Ln(new MItem(item[1])));
        }

        /// <summary>
        /// Derivative of |u| written as u' · |u| / u, which is u' times the sign of u and has no
        /// value where u is zero.
        /// </summary>
        static MItem DiffAbs(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Abs(item[0]) / item[0];
        }

        /// <summary>
        /// Chain rule for sine: u' · cos u.
        /// </summary>
        static MItem DiffSin(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Cos(item[0]);
        }

        /// <summary>
        /// Cosine gives -u' · sin u; the unary minus is applied to the inner derivative before
        /// multiplying.
        /// </summary>
        static MItem DiffCos(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) * Sin(item[0]);
        }

        /// <summary>
        /// Square root: u' / (2√u). For u = x this yields 1/(2√x).
        /// </summary>
        static MItem DiffSqrt(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (2.0 * Sqrt(item[0]));
        }

        /// <summary>
        /// n-th root rule with n as the second child: d u^(1/n) = u' / (n · nthroot(u^(n-1), n)).
        /// For n = 3 the denominator is 3 · ∛(u²).
        /// </summary>
        static MItem DiffNthroot(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (item[1] * Nthroot(item[0] ^ (item[1] - 1.0), item[1]));
        }

        /// <summary>
        /// Tangent: u' / cos²u, with the square expressed as a power node with exponent 2.
        /// </summary>
        static MItem DiffTan(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (Cos(item[0]) ^ 2.0);
        }

        /// <summary>
        /// Cotangent: -u' / sin²u.
        /// </summary>
        static MItem DiffCotan(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) / (Sin(item[0]) ^ 2.0);
        }

        /// <summary>
        /// Secant: u' · tan u · sec u.
        /// </summary>
        static MItem DiffSec(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Tan(item[0]) * Sec(item[0]);
        }

        /// <summary>
        /// Cosecant: -u' · cot u · cosec u.
        /// </summary>
        static MItem DiffCosec(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) * Cot(item[0]) * Cosec(item[0]);
        }

        /// <summary>
        /// Hyperbolic sine: u' · cosh u.
        /// </summary>
        static MItem DiffSinh(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Cosh(item[0]);
        }

        /// <summary>
        /// Hyperbolic secant: -u' · sech u · tanh u.
        /// </summary>
        static MItem DiffSech(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) * Sech(item[0]) * Tanh(item[0]);
        }

        /// <summary>
        /// Hyperbolic cosecant: -u' · cosech u · coth u.
        /// </summary>
        static MItem DiffCosech(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) * Cosech(item[0]) * Coth(item[0]);
        }

        /// <summary>
        /// Hyperbolic cosine: u' · sinh u. Unlike the circular cosine, there is no sign change.
        /// </summary>
        static MItem DiffCosh(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Sinh(item[0]);
        }

        /// <summary>
        /// Hyperbolic tangent: u' · sech²u.
        /// </summary>
        static MItem DiffTanh(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * (Sech(item[0]) ^ 2.0);
        }

        /// <summary>
        /// Hyperbolic cotangent: -u' · cosech²u.
        /// </summary>
        static MItem DiffCotanh(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) * (Cosech(item[0]) ^ 2.0);
        }

        /// <summary>
        /// Arcsine: u' / √(1 - u²).
        /// </summary>
        static MItem DiffAsin(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / Sqrt(1.0 - (item[0] ^ 2.0));
        }

        /// <summary>
        /// Arccosine: the arcsine formula negated, -u' / √(1 - u²).
        /// </summary>
        static MItem DiffAcos(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) / Sqrt(1.0 - (item[0] ^ 2.0));
        }

        /// <summary>
        /// Arctangent: u' / (1 + u²).
        /// </summary>
        static MItem DiffAtan(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (1.0 + (item[0] ^ 2.0));
        }

        /// <summary>
        /// Arccotangent: -u' / (1 + u²).
        /// </summary>
        static MItem DiffAcot(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) / (1.0 + (item[0] ^ 2.0));
        }

        /// <summary>
        /// Arcsecant: u' / (|u| · √(u² - 1)). The absolute value gives the result the right sign
        /// for negative u.
        /// </summary>
        static MItem DiffAsec(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (Abs(item[0]) * Sqrt((item[0] ^ 2.0) - 1.0));
        }

        /// <summary>
        /// Arccosecant: the arcsecant formula negated.
        /// </summary>
        static MItem DiffAcsc(MItem item, MItem variable)
        {
            return -Differentiate(item[0], variable) / (Abs(item[0]) * Sqrt((item[0] ^ 2.0) - 1.0));
        }

        /// <summary>
        /// Inverse hyperbolic sine: u' / √(u² + 1).
        /// </summary>
        static MItem DiffArsh(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / Sqrt((item[0] ^ 2.0) + 1.0);
        }

        /// <summary>
        /// Inverse hyperbolic cosine: u' / √(u² - 1).
        /// </summary>
        static MItem DiffArch(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / Sqrt((item[0] ^ 2.0) - 1.0);
        }

        /// <summary>
        /// Inverse hyperbolic tangent: u' / (1 - u²).
        /// </summary>
        static MItem DiffArth(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (1.0 - (item[0] ^ 2.0));
        }

        /// <summary>
        /// The inverse hyperbolic cotangent has the same derivative formula as the inverse
        /// hyperbolic tangent, u' / (1 - u²). The two functions differ only in the domain on which
        /// each is defined.
        /// </summary>
        static MItem DiffArcth(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) / (1.0 - (item[0] ^ 2.0));
        }

        /// <summary>
        /// Exponential: u' · e^u, rebuilt as an Exp node.
        /// </summary>
        static MItem DiffExp(MItem item, MItem variable)
        {
            return Differentiate(item[0], variable) * Exp(item[0]);
        }

        /// <summary>
        /// Handles operator nodes by Text. '+' and '*' accept any number of operands, while '/' and
        /// '^' are accepted only with exactly two; anything else raises NotFunction. The node's own
        /// Negative flag is not read here, because Differentiate applies it afterwards.
        /// </summary>
        static MItem DifferentiateOperator(MItem item, MItem variable)
        {
            MItem result;
            if (item.Text == "+")
            {
                // Sum rule: starts from the first term's derivative and adds the others in order,
                // so a one-term sum gives just that term's derivative.
                result = Differentiate(item[0], variable);
                for (int i = 1, count = item.Items.Length; i < count; i++)
                {
                    result += Differentiate(item[i], variable);
                }
            }
            else if (item.Text == "*")
            {
                // Generalized product rule: for n factors the result is the sum of n products,
                // each with exactly one factor replaced by its derivative. For a·b·c this is a'bc
                // + ab'c + abc'. The sum starts at 0 and each product at 1 so the MItem operators
                // can fold them.
                result = (MItem)0.0;
                MItem tempRes;
                int i = 0, j, count = item.Items.Length;
                while (i < count)
                {
                    j = 0;
                    tempRes = (MItem)1.0;
                    while (j < count)
                    {
                        // Only the factor at position i is differentiated; every other factor is
                        // reused as it stands.
                        tempRes *= (j == i) ? Differentiate(item[j], variable) : item[j];

                        j++;
                    }
                    i++;
                    result += tempRes;
                }
            }
            else if (item.Text == "/" && item.Items.Length == 2)
            {
                // Quotient rule: (u'v - uv') / v².
                result = (Differentiate(item[0], variable) * item[1] - item[0] * Differentiate(item[1], variable)) / (item[1] ^ 2.0);
            }
            else if (item.Text == "^" && item.Items.Length == 2)
            {
                // General power rule for u^v, valid when both base and exponent depend on the
                // variable: u^v · (v' ln u + u' v / u). For x^3, where v' is 0, this reduces to
                // x^3 · 3/x. Ln throws NotPositive when u equals Constants.Zero.
                result = (item[0] ^ item[1]) * (Differentiate(item[1], variable) * Ln(item[0]) + Differentiate(item[0], variable) * item[1] / item[0]);
            }
            else
            {
                // Any other operator, or '/' or '^' with a different operand count, is rejected.
                throw new GeneralException(Errors.NotFunction);
            }
            return result;
        }

        /// <summary>
        /// Chooses a chain-rule helper by comparing Text with the Functions names in turn; the
        /// first match wins. Each helper reads the argument from the node's children, so the whole
        /// node is passed, not just its argument.
        /// </summary>
        static MItem DifferentiateFunction(MItem item, MItem variable)
        {
            MItem result;
            if (item.Text == Functions.Ln)
            {
                result = DiffLn(item, variable);
            }
            else if (item.Text == Functions.Lg)
            {
                result = DiffLg(item, variable);
            }
            else if (item.Text == Functions.Log)
            {
                result = DiffLog(item, variable);
            }
            else if (item.Text == Functions.Abs)
            {
                result = DiffAbs(item, variable);
            }
            else if (item.Text == Functions.Sin)
            {
                result = DiffSin(item, variable);
            }
            else if (item.Text == Functions.Cos)
            {
                result = DiffCos(item, variable);
            }
            else if (item.Text == Functions.Sqrt)
            {
                result = DiffSqrt(item, variable);
            }
            else if (item.Text == Functions.Nthroot)
            {
                result = DiffNthroot(item, variable);
            }
            else if (item.Text == Functions.Tg)
            {
                result = DiffTan(item, variable);
            }
            else if (item.Text == Functions.Ctg)
            {
                result = DiffCotan(item, variable);
            }
            else if (item.Text == Functions.Sec)
            {
                result = DiffSec(item, variable);
            }
            else if (item.Text == Functions.Cosec)
            {
                result = DiffCosec(item, variable);
            }
            else if (item.Text == Functions.Sh)
            {
                result = DiffSinh(item, variable);
            }
            else if (item.Text == Functions.Ch)
            {
                result = DiffCosh(item, variable);
            }
            else if (item.Text == Functions.Th)
            {
                result = DiffTanh(item, variable);
            }
            else if (item.Text == Functions.Cth)
            {
                result = DiffCotanh(item, variable);
            }
            else if (item.Text == Functions.Sech)
            {
                result = DiffSech(item, variable);
            }
            else if (item.Text == Functions.CosecH)
            {
                result = DiffCosech(item, variable);
            }
            else if (item.Text == Functions.Arcsin)
            {
                result = DiffAsin(item, variable);
            }
            else if (item.Text == Functions.Arccos)
            {
                result = DiffAcos(item, variable);
            }
            else if (item.Text == Functions.Arctg)
            {
                result = DiffAtan(item, variable);
            }
            else if (item.Text == Functions.Arcctg)
            {
                result = DiffAcot(item, variable);
            }
            else if (item.Text == Functions.Arcsec)
            {
                result = DiffAsec(item, variable);
            }
            else if (item.Text == Functions.Arccosec)
            {
                result = DiffAcsc(item, variable);
            }
            else if (item.Text == Functions.Arsh)
            {
                result = DiffArsh(item, variable);
            }
            else if (item.Text == Functions.Arch)
            {
                result = DiffArch(item, variable);
            }
            else if (item.Text == Functions.Arth)
            {
                result = DiffArth(item, variable);
            }
            else if (item.Text == Functions.Arcth)
            {
                result = DiffArcth(item, variable);
            }
            else if (item.Text == Functions.Exp)
            {
                result = DiffExp(item, variable);
            }
            else if (item.Text == Functions.El && item.Items.Length == 2 && item[1].IsDouble() &&
                     variable.Text == item.Text && variable.Items.Length == item.Items.Length && variable[1].IsDouble())
            {
                // Reached for a two-argument element reference with a numeric index when the
                // variable is also such a reference. The derivative is 1 if the element with its
                // sign removed equals the variable and 0 otherwise, so each vector component acts
                // as its own variable.
                result = (MItem)((variable == item.GetItemWithOptions(true, false)) ? 1 : 0);
            }
            else
            {
                // Unknown functions are not differentiated. They are wrapped together with the
                // variable in a Diff function node that keeps the original's sign, so the
                // derivative stays symbolic.
                result = new MItem(new MItem[] { item, variable }, Functions.Diff, null, TermType.Function, item.Negative, false);
            }
            return result;
        }

        /// <summary>
        /// Recursive core of differentiation. A node flagged Inverse stands for 1/t and uses -t'/t²
        /// on the copy from GetItemWithOptions(false, true). Other nodes dispatch on Type, and
        /// their Negative flag negates the result at the end.
        /// </summary>
        static MItem Differentiate(MItem item, MItem variable)
        {
            MItem result;
            if (item.Inverse)
            {
                MItem temp = item.GetItemWithOptions(false, true);
                result = -Differentiate(temp, variable) / (temp ^ 2.0);
            }
            else
            {
                if (item.Type == TermType.Operator)
                {
                    result = DifferentiateOperator(item, variable);
                }
                else if (item.Type == TermType.Function)
                {
                    result = DifferentiateFunction(item, variable);
                }
                else if (item.Type == TermType.Operand)
                {
                    // Compares names only: x by x gives 1, x by y gives 0, and a numeric literal
                    // gives 0 unless its text matches the variable's name.
                    result = (MItem)((variable.Type == TermType.Operand && variable.Text == item.Text) ? 1 : 0);
                }
                else
                {
                    throw new GeneralException(Errors.NotFunction);
                }
                // Applied after the derivative is built, since d(-u) = -du.
                if (item.Negative)
                {
                    result = -result;
                }
            }
            return result;
        }

        /// <summary>
        /// Public differentiation entry. The expression is first decomposed and simplified so the
        /// rules see a normalized tree, then differentiated with respect to variable and composed
        /// back. The derivative is not passed through Simplify again here; only what the MItem
        /// operators fold while it is built gets reduced.
        /// </summary>
        public static MItem DifferentiateEx(MItem value, MItem variable, ActionContext store)
        {
            // Set to 0 before Decompose, as SimplifyEx also does, so each run starts from the same
            // value.
            MMath.FactorizationInProgress = 0;
            value = BasicRules.Decompose(value);
            value = Expression.Simplify(value);
            value = Differentiate(value, variable);
            value = BasicRules.Compose(value);
            return value;
        }
        #endregion

        #region Simplify functions
        #region Mathematical
        /// <summary>
        /// Absolute value. A number returns its magnitude. A reciprocal with a stored value returns
        /// its GetItemWithOptions(true, false) copy, the same call the Negative branches of the
        /// trig helpers use for an unsigned argument. A product whose factors are all numeric
        /// operands is multiplied out and its magnitude returned; anything else becomes an Abs
        /// node.
        /// </summary>
        static MItem Abs(MItem item)
        {
            if (item.IsDouble())
                return new MItem(System.Math.Abs(item.ToDouble()));

            if (item.Inverse && item.Value.HasValue)
                return item.GetItemWithOptions(true, false);

            if (item.Type == TermType.Operator && item.Text == "*")
            {
                double val = 1.0;
                int i;
                // Walks the factors from last to first and stops at the first non-operand or
                // symbolic operand; reaching -1 means every factor was numeric. For 3 · (1/4), the
                // reciprocal factor contributes 0.25 and the result is 0.75.
                for (i = item.Items.Length - 1; i >= 0; i--)
                {
                    if (item[i].Type != TermType.Operand)
                        break;
                    if (!item[i].Value.HasValue)
                        break;

                    if (item[i].Inverse)
                        val *= 1.0 / item[i].ToDouble();
                    else
                        val *= item[i].ToDouble();
                }
                if (i == -1)
                {
                    return new MItem(System.Math.Abs(val));
                }
            }

            // Fallback keeps the argument unevaluated as Abs(item), with no sign or reciprocal of
            // its own.
            return MItem.Create(new MItem[] { item }, Functions.Abs, null, TermType.Function, false, false);
        }

        /// <summary>
        /// A numeric remainder uses the C# % operator, whose sign follows the dividend: Mod(-7, 3)
        /// gives -1 and Mod(7.5, 2) gives 1.5. Any symbolic argument leaves a Mod node.
        /// </summary>
        static MItem Mod(MItem c1, MItem c2)
        {
            if (c1.IsDouble() && c2.IsDouble())
                return new MItem(c1.ToDouble() % c2.ToDouble());

            return MItem.Create(new MItem[] { c1, c2 }, Functions.Mod, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Rounds to a number of decimals, which must be an integral value or NonIntegralValue is
        /// thrown. System.Math.Round rounds midpoints to even by default, so Round(2.5, 0) is 2. It
        /// throws ArgumentOutOfRangeException for digit counts outside 0 to 15.
        /// </summary>
        static MItem Round(MItem c1, MItem c2)
        {
            if (c1.IsDouble() && c2.IsDouble())
            {
                double decimals = c2.ToDouble();
                if ((int)decimals != decimals)
                    throw new GeneralException(Errors.NonIntegralValue);
                return new MItem(System.Math.Round(c1.ToDouble(), (int)c2.ToDouble()));
            }
            return MItem.Create(new MItem[] { c1, c2 }, Functions.Round, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Numeric truncation via System.Math.Floor on the stored Value, with the item's Negative
        /// flag copied onto the new item instead of being folded into the number. A reciprocal with
        /// a value floors 1/Value, and an all-numeric product is multiplied out as in Abs before
        /// flooring; otherwise a Trunc node is built.
        /// </summary>
        static MItem Trunc(MItem item)
        {
            if (item.IsDouble())
                return new MItem(System.Math.Floor((double)item.Value), item.Negative, false);

            if (item.Inverse && item.Value.HasValue)
                return new MItem(System.Math.Floor(1.0 / (double)item.Value), item.Negative, false);

            if (item.Type == TermType.Operator && item.Text == "*")
            {
                double val = 1.0;
                int i;
                for (i = item.Items.Length - 1; i >= 0; i--)
                {
                    if (item[i].Type != TermType.Operand)
                        break;
                    if (!item[i].Value.HasValue)
                        break;

                    if (item[i].Inverse)
                        val *= 1.0 / item[i].ToDouble();
                    else
                        val *= item[i].ToDouble();
                }
                if (i == -1)
                {
                    return new MItem(System.Math.Floor(val), item.Negative, false);
                }
            }

            return MItem.Create(new MItem[] { item }, Functions.Trunc, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Logarithm expansion. The literal zero throws NotPositive. A power becomes its exponent
        /// times the log of its base, and a product becomes a sum of the factors' logs. ln 1 is 0,
        /// ln e is 1, and everything else stays an Ln node. The rules recurse, so ln(x²·y) becomes
        /// 2 ln x + ln y.
        /// </summary>
        static MItem Ln(MItem item)
        {
            if (item == Constants.Zero)
                throw new GeneralException(Errors.NotPositive);

            if (item.Text == "^")
            {
                // The power node's own sign and reciprocal flags are moved onto the base before
                // the rule is applied, so 1/(a^b) becomes b · ln(1/a).
                MItem left = item[0];
                if (item.Negative)
                    left = -left;
                if (item.Inverse)
                    left = 1.0 / left;
                return item[1] * Ln(left);
            }
            else if (item.Text == "*")
            {
                MItem tempRes = Constants.Zero;
                bool invert;
                for (int i = 0; i < item.Items.Length; i++)
                {
                    // A factor counts as a divisor when exactly one of the product's Inverse flag
                    // and the factor's Inverse flag is set. Its logarithm is then subtracted,
                    // using the copy without its reciprocal flag. For x/y this gives ln x - ln y.
                    invert = item.Inverse;
                    if (item[i].Inverse)
                        invert = !invert;

                    if (invert)
                    {
                        tempRes -= Ln(item[i].GetItemWithOptions(false, true));
                    }
                    else
                    {
                        tempRes += Ln(item[i]);
                    }
                }
                return tempRes;
            }
            else
            {
                if (item == 1.0)
                    return Constants.Zero;
                // ln e is 1, and ln(1/e) yields -1 because Negative is set from the operand's
                // Inverse flag.
                if (item.Type == TermType.Operand && item.Text == "e")
                    return new MItem(1.0) { Negative = item.Inverse };
            }
            return MItem.Create(new MItem[] { item }, Functions.Ln, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Common logarithm with the same power, product and lg 1 rules as Ln, plus exact results
        /// for numeric powers of ten. A reciprocal argument is unwrapped first and the inversion
        /// recorded, since lg(1/x) = -lg x.
        /// </summary>
        static MItem Lg(MItem item)
        {
            if (item == Constants.Zero)
                throw new GeneralException(Errors.NotPositive);

            if (item.Text == "^")
            {
                MItem left = item[0];
                if (item.Negative)
                    left = -left;
                if (item.Inverse)
                    left = 1.0 / left;
                return item[1] * Lg(left);
            }
            else if (item.Text == "*")
            {
                MItem tempRes = Constants.Zero;
                bool invert;
                for (int i = 0; i < item.Items.Length; i++)
                {
                    invert = item.Inverse;
                    if (item[i].Inverse)
                        invert = !invert;
                    if (invert)
                    {
                        tempRes -= Lg(item[i].GetItemWithOptions(false, true));
                    }
                    else
                    {
                        tempRes += Lg(item[i]);
                    }
                }
                return tempRes;
            }
            if (item == 1.0)
                return Constants.Zero;

            bool inverted = false;

            if (item.Inverse)
            {
                item = item.GetItemWithOptions(false, true);
                inverted = true;
            }

            if (item.IsDouble())
            {
                // Divides by 10 until the value is at most 1, counting the steps; ending at
                // exactly 1 means the input was 10^rank. For 1000 the loop runs 3 times and
                // returns 3, negated if the argument was a reciprocal. For 500 the loop stops at
                // 0.5, and for values at or below 1 it never runs, so those cases fall through to
                // a symbolic Lg.
                double d = item.ToDouble();
                int rank = 0;
                while (d > 1.0)
                {
                    d /= 10.0;
                    rank++;
                }
                if (d == 1.0)
                {
                    return new MItem(rank){ Negative = inverted };
                }
            }

            // The recorded inversion becomes the node's Negative flag, so lg(1/x) is stored as
            // -lg(x).
            return MItem.Create(new MItem[] { item }, Functions.Lg, null, TermType.Function, inverted, false);
        }

        /// <summary>
        /// Change of base: log_b x = ln x / ln b. A zero argument and a zero base are rejected
        /// first, and so is base 1, whose logarithm would make the denominator 0.
        /// </summary>
        static MItem Log(MItem item, MItem Base)
        {
            if (item == Constants.Zero)
                throw new GeneralException(Errors.NotPositive);
            if (Base == Constants.Zero)
                throw new GeneralException(Errors.NotPositiveBase);
            if (Base == 1.0)
                throw new GeneralException(Errors.Base1);
            return Expression.Ln(item) / Expression.Ln(Base);
        }
        #endregion

        #region Trigonometric
        /// <summary>
        /// Builds an unevaluated exponential node; no simplification is attempted.
        /// </summary>
        static MItem Exp(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Exp, null, TermType.Function, false, false);
        }
        /// <summary>
        /// Sine is odd, so a negative argument loses its sign and the minus moves outside: sin(-x)
        /// becomes -sin(x).
        /// </summary>
        static MItem Sin(MItem item)
        {
            if (item.Negative)
                return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Sin, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Sin, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Cosine is even, so the argument's sign is dropped: cos(-x) is built as cos(x).
        /// </summary>
        static MItem Cos(MItem item)
        {
            return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Cos, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Square roots and n-th roots are kept as function nodes without evaluation.
        /// </summary>
        static MItem Sqrt(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Sqrt, null, TermType.Function, false, false);
        }

        static MItem Nthroot(MItem item1, MItem item2)
        {
            return MItem.Create(new MItem[] { item1, item2 }, Functions.Nthroot, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Tangent is odd; the sign of a negative argument moves onto the function node's own
        /// Negative flag.
        /// </summary>
        static MItem Tan(MItem item)
        {
            if (item.Negative)
                return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Tg, null, TermType.Function, true, false);
            return MItem.Create(new MItem[] { item }, Functions.Tg, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Cotangent is odd; a negative argument gives the negated node.
        /// </summary>
        static MItem Cot(MItem item)
        {
            if (item.Negative)
                return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Ctg, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Ctg, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Hyperbolic tangent and cotangent nodes keep the argument's sign inside.
        /// </summary>
        static MItem Tanh(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Th, null, TermType.Function, false, false);
        }

        static MItem Coth(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Cth, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Secant is even, so the argument's sign is dropped.
        /// </summary>
        static MItem Sec(MItem item)
        {
            return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Sec, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Cosecant is odd; the sign moves outside the node.
        /// </summary>
        static MItem Cosec(MItem item)
        {
            if (item.Negative)
                return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Cosec, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Cosec, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Hyperbolic sine is odd; the sign moves outside the node.
        /// </summary>
        static MItem Sinh(MItem item)
        {
            if (item.Negative)
                return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Sh, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Sh, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Hyperbolic cosine and secant are even; the argument's sign is dropped.
        /// </summary>
        static MItem Cosh(MItem item)
        {
            return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Ch, null, TermType.Function, false, false);
        }

        static MItem Sech(MItem item)
        {
            return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Sech, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Hyperbolic cosecant is odd; the sign moves outside the node.
        /// </summary>
        static MItem Cosech(MItem item)
        {
            if (item.Negative)
                return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.CosecH, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.CosecH, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Arcsine is odd; a negative argument produces an Arcsin node flagged Negative.
        /// </summary>
        static MItem ArcSin(MItem item)
        {
            if (item.Negative)
                return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Arcsin, null, TermType.Function, true, false);
            return MItem.Create(new MItem[] { item }, Functions.Arcsin, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Uses arccos(-x) = π/2 + arcsin(x) for a negative argument, so the result is a sum, not
        /// an Arccos node. SimplifyArcCos relies on this when it compares results by reference.
        /// </summary>
        static MItem ArcCos(MItem item)
        {
            if (item.Negative)
                return GetCorner180 / 2.0 + MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Arcsin, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Arccos, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Arcsecant and arccosecant nodes are built as given; their sign handling is done in the
        /// matching Simplify helpers.
        /// </summary>
        static MItem ArcSec(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Arcsec, null, TermType.Function, false, false);
        }

        static MItem ArcCosec(MItem item)
        {
            return MItem.Create(new MItem[] { item }, Functions.Arccosec, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Arctangent is odd; the sign goes onto the node's Negative flag.
        /// </summary>
        static MItem ArcTg(MItem item)
        {
            if (item.Negative)
                return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Arctg, null, TermType.Function, true, false);
            return MItem.Create(new MItem[] { item }, Functions.Arctg, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Uses arccot(-x) = π - arccot(x) for a negative argument, so the result is a difference
        /// node, not an Arcctg node.
        /// </summary>
        static MItem ArcCtg(MItem item)
        {
            if (item.Negative)
                return GetCorner180 - MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, Functions.Arcctg, null, TermType.Function, false, false);
            return MItem.Create(new MItem[] { item }, Functions.Arcctg, null, TermType.Function, false, false);
        }
        #endregion

        #region Matrix
        /// <summary>
        /// Element of a column vector by 1-based index. The index must be integral and between 1
        /// and Rows, and the matrix must have one column, or WrongIndex is thrown. A minus sign on
        /// the whole matrix flips the element's sign. El(v, 2) returns the entry at row 1, column
        /// 0.
        /// </summary>
        static MItem El(MItem item0, MItem item1)
        {
            if (item0 is MMatrix && item1.IsDouble())
            {
                double val = item1.ToDouble();
                if (val != (int)val)
                    throw new GeneralException(Errors.WrongIndex);
                int index = (int)val;
                MMatrix mat = (MMatrix)item0;
                if (index <= 0 || index > mat.Rows || mat.Cols != 1)
                    throw new GeneralException(Errors.WrongIndex);
                MItem res = mat[index - 1, 0];
                res.Negative = item0.Negative ? !res.Negative : res.Negative;
                return res;
            }
            // With a non-matrix target or a symbolic index, the reference stays an El node.
            return MItem.Create(new MItem[] { item0, item1 }, Functions.El, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Element of a matrix by 1-based row and column. Both must be integral and inside the
        /// matrix, or WrongIndex is thrown. El(M, 2, 3) reads mat[1, 2], with the matrix's sign
        /// folded into the element.
        /// </summary>
        static MItem El(MItem item0, MItem item1, MItem item2)
        {
            if (item0 is MMatrix && item1.IsDouble() && item2.IsDouble())
            {
                double val1 = item1.ToDouble();
                double val2 = item2.ToDouble();
                if (val1 != (int)val1 || val2 != (int)val2)
                    throw new GeneralException(Errors.WrongIndex);
                int index1 = (int)val1;
                int index2 = (int)val2;
                MMatrix mat = (MMatrix)item0;
                if (index1 <= 0 || index2 <= 0 || index1 > mat.Rows || index2 > mat.Cols)
                    throw new GeneralException(Errors.WrongIndex);
                MItem res = mat[index1 - 1, index2 - 1];
                res.Negative = item0.Negative ? !res.Negative : res.Negative;
                return res;
            }
            return MItem.Create(new MItem[] { item0, item1, item2 }, Functions.El, null, TermType.Function, false, false);
        }


        /// <summary>
        /// Row count of a matrix, or an unevaluated Rows node.
        /// </summary>
        static MItem Rows(MItem item)
        {
            if (item is MMatrix)
                return (MItem)((MMatrix)item).Rows;
            return MItem.Create(new MItem[] { item }, Functions.Rows, null, TermType.Function, false, false);
        }

        static MItem Cols(MItem item)
        {
            if (item is MMatrix)
                return (MItem)((MMatrix)item).Cols;
            return MItem.Create(new MItem[] { item }, Functions.Cols, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Extracts row index (1-based) as a 1×Cols matrix. A non-integral index throws a plain
        /// Exception and an out-of-range one a GeneralException. The bare catch swallows both, so
        /// either case falls through to a symbolic Row node. Only InterruptCalculationException is
        /// rethrown to the caller.
        /// </summary>
        static MItem Row(MItem item, MItem value)
        {
            if (item is MMatrix && value.IsDouble())
            {
                try
                {
                    double val = value.ToDouble();
                    if (val != (int)val)
                        throw new Exception();
                    int index = (int)val;
                    MMatrix mat = (MMatrix)item;
                    if (mat.Rows < index || index < 1)
                        throw new GeneralException(Errors.NonIntegralValue);
                    MMatrix res = new MMatrix(false, false, 1, mat.Cols);
                    for (int i = 0, count = mat.Cols; i < count; i++)
                        res[0, i] = mat[index - 1, i];
                    return res;
                }
                catch (InterruptCalculationException)
                {
                    throw;
                }
                catch { }
            }
            return MItem.Create(new MItem[] { item, value }, Functions.Row, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Column counterpart of Row: builds a Rows×1 matrix from the given 1-based column. The
        /// same error handling turns a bad index into a symbolic Col node.
        /// </summary>
        static MItem Col(MItem item, MItem value)
        {
            if (item is MMatrix && value.IsDouble())
            {
                try
                {
                    double val = value.ToDouble();
                    if (val != (int)val)
                        throw new Exception();
                    int index = (int)val;
                    MMatrix mat = (MMatrix)item;
                    if (mat.Cols < index || index < 1)
                        throw new GeneralException(Errors.NonIntegralValue);
                    MMatrix res = new MMatrix(false, false, mat.Rows, 1);
                    for (int i = 0, count = mat.Rows; i < count; i++)
                        res[i, 0] = mat[i, index - 1];
                    return res;
                }
                catch (InterruptCalculationException)
                {
                    throw;
                }
                catch { }
            }
            return MItem.Create(new MItem[] { item, value }, Functions.Col, null, TermType.Function, false, false);
        }

        /// <summary>
        /// A matrix's children are its entries followed by its row and column counts (see Matrix),
        /// so subtracting 2 gives the number of entries: 6 for a 2×3 matrix.
        /// </summary>
        static MItem Length(MItem item)
        {
            if (item is MMatrix)
                return (MItem)(item.Items.Length - 2);
            return MItem.Create(new MItem[] { item }, Functions.Length, null, TermType.Function, false, false);
        }

        static MItem Matrix(MItem item1, MItem item2)
        {
            int rows = 0;
            int cols = 0;
            try
            {
                double val1 = item1.ToDouble();
                double val2 = item2.ToDouble();
                if (val1 < 1 || val2 < 1 || val1 != (int)val1 || val2 != (int)val2)
                    throw new Exception();
                rows = (int)val1;
                cols = (int)val2;
            }
            catch (InterruptCalculationException)
            {
                throw;
            }
            catch
            {
                return MItem.Create(new MItem[] { item1, item2 }, Functions.Matrix, null, TermType.Function, false, false);
            }
            // Layout used by Mat nodes: entries row by row at index j + i·cols, then rows, then
            // cols. For 2×3 the array has 8 slots: 6 zeros, then 2 and 3.
            MItem[] items = new MItem[rows * cols + 2];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    items[j + i * cols] = Constants.ZeroCopy;
            items[rows * cols] = (MItem)rows;
            items[rows * cols + 1] = (MItem)cols;
            return MItem.Create(items, Functions.Mat, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Identity matrix of the given order, validated the same way as Matrix. For order 2 the
        /// children are 1, 0, 0, 1, 2, 2.
        /// </summary>
        static MItem Identity(MItem item)
        {
            int order;
            try
            {
                double val = item.ToDouble();
                if (val < 1 || val != (int)val)
                    throw new Exception();
                order = (int)val;
            }
            catch (InterruptCalculationException)
            {
                throw;
            }
            catch
            {
                return MItem.Create(new MItem[] { item }, Functions.Identity, null, TermType.Function, false, false);
            }

            MItem[] items = new MItem[order * order + 2];
            for (int i = 0; i < order; i++)
                for (int j = 0; j < order; j++)
                    if (i == j)
                        items[j + i * order] = Constants.OneCopy;
                    else
                        items[j + i * order] = Constants.ZeroCopy;
            items[order * order] = (MItem)order;
            items[order * order + 1] = (MItem)order;
            return MItem.Create(items, Functions.Mat, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Square diagonal matrix from a column vector; any other argument throws MatrixFormat. The
        /// vector's i-th child, with the vector's sign folded in, goes to position (i, i), and
        /// every other entry is zero.
        /// </summary>
        static MItem Diag(MItem item)
        {
            if (!(item is MMatrix) || ((MMatrix)item).Cols != 1)
                throw new GeneralException(Errors.MatrixFormat);
            int order = ((MMatrix)item).Rows;
            MItem[] items = new MItem[order * order + 2];
            for (int i = 0; i < order; i++)
                for (int j = 0; j < order; j++)
                    if (i == j)
                    {
                        // For a column vector the i-th child is row i, because entries are stored
                        // row by row.
                        items[j + i * order] = item[i];
                        if (item.Negative)
                            items[j + i * order].Negative = !items[j + i * order].Negative;
                    }
                    else
                        items[j + i * order] = Constants.ZeroCopy;
            items[order * order] = (MItem)order;
            items[order * order + 1] = (MItem)order;
            return MItem.Create(items, Functions.Mat, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Turns a scalar into a matrix so it can be stacked or augmented; items with symbolic
        /// entries return false. A count of 1 gives a 1×1 matrix. Otherwise the scalar is copied
        /// into an nCount×1 column when n is 0, or a 1×nCount row for any other n, so it spans the
        /// dimension that has to match.
        /// </summary>
        static bool NomalizeItem(MItem item, int n, int nCount, out MMatrix matrix)
        {
            if (item.ContainsSymbolicEntries())
            {
                matrix = null;
                return false;
            }

            if (nCount == 1)
            {
                matrix = new MMatrix(new MItem[] { item, 1, 1 }, false, false);
                return true;
            }

            if (n == 0)
            {
                matrix = new MMatrix(false, false, nCount, 1);
                for (int i = 0; i < nCount; i++)
                    matrix[i, 0] = MItem.Create(item);
            }
            else
            {
                matrix = new MMatrix(false, false, 1, nCount);
                for (int i = 0; i < nCount; i++)
                    matrix[0, i] = MItem.Create(item);
            }
            return true;
        }

        /// <summary>
        /// Converts every argument of Stack or Augment to a matrix. Dimension n (0 rows, 1 columns,
        /// as Stack uses GetLength) must agree across all items, and dimension m is summed into
        /// count. A scalar first item takes its size along n from the first later matrix and counts
        /// 1 along m. Any mismatch returns false with count -1. For Stack(5, 2×2 matrix), 5 becomes
        /// the row [5, 5] and count is 3.
        /// </summary>
        static bool Compose(MItem[] value, int m, int n, out MMatrix[] res, out int count)
        {
            MItem item = value[0];
            int cols = 1;
            int rows = 1;
            MMatrix mat = item as MMatrix;
            if (mat == null)
            {
                // Searches the later items for the first matrix. If none is found the size stays 1
                // and every scalar becomes 1×1, so Stack(1, 2, 3) gives a 3×1 column.
                for (int i = 1; i < value.Length; i++)
                {
                    MMatrix tempMat = value[i] as MMatrix;
                    if(tempMat != null)
                    {
                        cols = tempMat.GetLength(n);
                        break;
                    }
                }
                if(!NomalizeItem(item, n, cols, out mat))
                {
                    res = null;
                    count = -1;
                    return false;
                }
            }
            else
            {
                rows = mat.GetLength(m);
                cols = mat.GetLength(n);
            }
            res = new MMatrix[value.Length];
            res[0] = mat;
            for (int i = 1; i < res.Length; i++)
            {
                res[i] = value[i] as MMatrix;
                if(res[i] == null)
                {
                    MMatrix temp;
                    if(!NomalizeItem(value[i], n, cols, out temp))
                    {
                        count = -1;
                        return false;
                    }
                    res[i] = temp;
                }
                if (cols != res[i].GetLength(n))
                {
                    count = -1;
                    return false;
                }
                rows += res[i].GetLength(m);
            }
            count = rows;
            return true;
        }

        /// <summary>
        /// Vertical concatenation. Compose supplies matrices with the same column count plus the
        /// total row count. Rows are copied in argument order, flipping an entry's sign when its
        /// source matrix is negative. If Compose fails, the call stays a Stack node.
        /// </summary>
        static MItem Stack(MItem[] items)
        {
            MMatrix[] matrixes;
            int summaryRows;
            if (!Compose(items, 0, 1, out matrixes, out summaryRows))
                return MItem.Create(items, Functions.Stack, null, TermType.Function, false, false);
            int i, j;
            MMatrix res = new MMatrix(false, false, summaryRows, matrixes[0].GetLength(1));
            int k = 0;
            int row = 0;
            while (k < matrixes.Length)
            {
                for(i = 0; i < matrixes[k].Rows; i++)
                {
                    for(j = 0; j < matrixes[k].Cols; j++)
                    {
                        res[row, j] = matrixes[k][i, j];
                        if (matrixes[k].Negative)
                            res[row, j].Negative = !res[row, j].Negative;
                    }
                    row++;
                }
                k++;
            }
            return res;
        }

        /// <summary>
        /// Horizontal concatenation. The matrices must have the same row count, and their columns
        /// are copied left to right into a result whose width is the summed column count. Signs are
        /// folded in as in Stack.
        /// </summary>
        static MItem Augment(MItem[] items)
        {
            MMatrix[] matrixes;
            int summaryCols;
            if (!Compose(items, 1, 0, out matrixes, out summaryCols))
                return MItem.Create(items, Functions.Augment, null, TermType.Function, false, false);
            int i, j;
            MMatrix res = new MMatrix(false, false, matrixes[0].GetLength(0), summaryCols);
            int k = 0;
            int col = 0;
            while (k < matrixes.Length)
            {
                for (j = 0; j < matrixes[k].Cols; j++)
                {
                    for (i = 0; i < matrixes[k].Rows; i++)
                    {
                        res[i, col] = matrixes[k][i, j];
                        if (matrixes[k].Negative)
                            res[i, col].Negative = !res[i, col].Negative;
                    }
                    col++;
                }
                k++;
            }
            return res;
        }

        /// <summary>
        /// Inclusive, 1-based block extraction. Bounds are cast to int (2.7 truncates to 2) and
        /// converted to 0-based. Any bound outside the matrix, or a start after its end, throws
        /// NonIntegralValue. Submatrix(M, 2, 3, 1, 2) copies rows 1..2 and columns 0..1 into a 2×2
        /// result, folding in M's sign.
        /// </summary>
        static MItem Submatrix(MItem item, MItem startR, MItem endR, MItem startC, MItem endC)
        {
            if (item is MMatrix && startR.IsDouble() && endR.IsDouble() && startC.IsDouble() && endC.IsDouble())
            {
                int startIndexR = (int)startR.ToDouble() - 1;
                int endIndexR = (int)endR.ToDouble() - 1;
                int startIndexC = (int)startC.ToDouble() - 1;
                int endIndexC = (int)endC.ToDouble() - 1;
                MMatrix mat = (MMatrix)item;
                if ((mat.Rows <= startIndexR || startIndexR < 0) || (mat.Cols <= startIndexC || startIndexC < 0) ||
                    (mat.Rows <= endIndexR || endIndexR < 0) || (mat.Cols <= endIndexC || endIndexC < 0) ||
                    (startIndexR > endIndexR) || (startIndexC > endIndexC))
                    throw new GeneralException(Errors.NonIntegralValue);
                MMatrix res = new MMatrix(false, false, endIndexR - startIndexR + 1, endIndexC - startIndexC + 1);
                int row = startIndexR;
                for (int i = 0; i < res.Rows; i++)
                {
                    int col = startIndexC;
                    for (int j = 0; j < res.Cols; j++)
                    {
                        res[i, j] = mat[row, col];
                        if (mat.Negative)
                            res[i, j].Negative = !res[i, j].Negative;
                        col++;
                    }
                    row++;
                }
                return res;
            }
            return MItem.Create(new MItem[] { item, startR, endR, startC, endC }, Functions.Submatrix, null, TermType.Function, false, false);
        }

        /// <summary>
        /// Splits an expression into numerator and denominator, returned as a Mat node. An empty
        /// list becomes 1, a single item is used directly, and several items are joined in a Mul
        /// node. The expression's sign goes onto the numerator only.
        /// </summary>
        static MItem Numden(MItem item)
        {
            List<MItem> numList = item.GetNumeratorList();
            List<MItem> denList = item.GetDenominatorList();
            MItem num;
            MItem den;
            if(numList.Count == 0)
            {
                num = (MItem)1.0;
            }
            else if(numList.Count == 1)
            {
                num = numList[0];
            }
            else
            {
                num = new MItem(numList.ToArray(), Functions.Mul, null, TermType.Operator, false, false);
            }
            if(denList.Count == 0)
            {
                den = (MItem)1.0;
            }
            else if(denList.Count == 1)
            {
                den = denList[0];
            }
            else
            {
                den = new MItem(denList.ToArray(), Functions.Mul, null, TermType.Operator, false, false);
            }
            if (item.Negative)
            {
                num.Negative = !num.Negative;
            }
            // The trailing 2 and 1 are the row and column counts of the Mat layout, so the result
            // is a column with the numerator above the denominator.
            return MItem.Create(new MItem[] { num, den, 2.0, 1.0 }, Functions.Mat, null, TermType.Function, false, false);
        }

        #endregion

        /// <summary>
        /// Ordering predicate for sums: true when item1 should come after item2. Between two
        /// operands, a symbolic one goes after a numeric one; otherwise the larger TermType goes
        /// later.
        /// </summary>
        static bool IsMoreOperand(MItem item1, MItem item2)
        {
            if (item1.Type == item2.Type && item1.Type == TermType.Operand)
            {
                if (item1.Value == null && item2.Value != null)
                    return true;
                return false;
            }
            return item1.Type > item2.Type;
        }

        /// <summary>
        /// Ordering predicate for products, like IsMoreOperand. Two items both accepted by
        /// MMatrix.CheckForVar are never swapped, and neither is any pair involving a Mat function
        /// node, so matrix factors keep their relative order.
        /// </summary>
        static bool IsMoreOperandMultiplication(MItem item1, MItem item2)
        {
            //Matrices
            if (MMatrix.CheckForVar(item1) && MMatrix.CheckForVar(item2))
                return false;
            if (item1.Type == item2.Type && item1.Type == TermType.Operand)
            {
                if (item1.Value == null && item2.Value != null)
                    return true;
                return false;
            }
            if ((item1.Type == TermType.Function && item1.Text == Functions.Mat) ||
                (item2.Type == TermType.Function && item2.Text == Functions.Mat))
                return false;
            return item1.Type > item2.Type;
        }

        /// <summary>
        /// Bubble sort that swaps only when IsMoreOperand is true, so items the predicate treats as
        /// equal keep their order. The array is sorted in place.
        /// </summary>
        static void SortOperand(MItem[] items)
        {
            for (int j = items.Length - 1; j > 0; j--)
            {
                for (int i = 0; i < j; i++)
                {
                    if (IsMoreOperand(items[i], items[i + 1]))
                    {
                        MItem temp = items[i + 1];
                        items[i + 1] = items[i];
                        items[i] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// In-place bubble sort of a product's factors using IsMoreOperandMultiplication.
        /// </summary>
        static void SortOperandMultiplication(MItem[] items)
        {
            for (int j = items.Length - 1; j > 0; j--)
            {
                for (int i = 0; i < j; i++)
                {
                    if (IsMoreOperandMultiplication(items[i], items[i + 1]))
                    {
                        MItem temp = items[i + 1];
                        items[i + 1] = items[i];
                        items[i] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// List version of the same sort, used on the flattened factor list.
        /// </summary>
        static void SortOperandMultiplication(List<MItem> items)
        {
            for (int j = items.Count - 1; j > 0; j--)
            {
                for (int i = 0; i < j; i++)
                {
                    if (IsMoreOperandMultiplication(items[i], items[i + 1]))
                    {
                        MItem temp = items[i + 1];
                        items[i + 1] = items[i];
                        items[i] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Combines the terms of a sum. After sorting, each term is added to every later term in
        /// turn. When the addition gives something other than a Sum node, the two count as merged:
        /// the later term is removed and merging goes on with the combined value. Terms that cannot
        /// merge are chained with + at the end. With terms 2, x, 3 sorted as 2, 3, x, if 2 + 3
        /// yields 5 the result is 5 + x.
        /// </summary>
        static MItem SimplifyForOperatorPlus(MItem[] items)
        {
            SortOperand(items);
            MItem res = null;
            for (int i = 0; i < items.Length; i++)
            {
                MItem temp = items[i];
                MItem temp2;
                for (int j = i + 1; j < items.Length; )
                {
                    temp2 = temp + items[j];
                    if (temp2.Text != Functions.Sum)
                    {
                        temp = temp2;
                        // Removing the merged term shrinks items. j is not advanced because the
                        // next term has moved into slot j, and the outer loop sees the shorter
                        // array.
                        items = MItem.ItemsRemoveRange(items, j, 1);
                    }
                    else
                    {
                        j++;
                    }
                }
                if (res == null)
                    res = temp;
                else
                    res += temp;
            }
            return res;
        }

        /// <summary>
        /// Combines the factors of a product the same way SimplifyForOperatorPlus combines terms,
        /// after flattening one level of nested products.
        /// </summary>
        static MItem SimplifyForOperatorMultiplication(MItem[] items)
        {
            List<MItem> newItems = new List<MItem>();
            for (int i = 0; i < items.Length; i++)
            {
                MItem item = items[i];
                // A nested product's sign is pushed onto its first factor, and its reciprocal flag
                // is toggled on every factor, so a · 1/(b·c) flattens to a, 1/b, 1/c. The child
                // factors are changed in place.
                if (item.Text == Functions.Mul)
                {
                    item.Items[0].Negative = item.Negative ? !item.Items[0].Negative : item.Items[0].Negative;
                    for (int j = 0; j < item.Items.Length; j++)
                    {
                        item.Items[j].Inverse = item.Inverse ? !item.Items[j].Inverse : item.Items[j].Inverse;
                        newItems.Add(item.Items[j]);
                    }
                }
                else
                    newItems.Add(item);
            }


            SortOperandMultiplication(newItems);
            MItem res = null;
            for (int i = 0; i < newItems.Count; i++)
            {
                MItem temp = newItems[i];
                MItem temp2;
                for (int j = i + 1; j < newItems.Count; )
                {
                    temp2 = temp * newItems[j];
                    if (temp2.Text != Functions.Mul)
                    {
                        temp = temp2;
                        newItems.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
                if (res == null)
                    res = temp;
                else
                    res *= temp;
            }
            // Merging can change the order, so a product that remains is sorted again.
            if (res.Text == Functions.Mul)
                SortOperandMultiplication(res.Items);
            return res;
        }

        /// <summary>
        /// For a number, the value is truncated to a whole number, negatives throw
        /// NotNonNegativeInteger, and 2·3·…·n is accumulated in a double. So 5 gives 120, 3.7 gives
        /// 6, 0 and 1 give 1, and anything above 170 overflows to infinity. A non-numeric argument
        /// throws unless it contains a variable, in which case it stays a Factorial node.
        /// </summary>
        static MItem SimplifyFactorial(MItem[] items)
        {
            MItem item = items[0];
            if (item.IsDouble())
            {
                double tempRes = 1.0;
                double count = (long)item.ToDouble();
                if (count < 0.0)
                    throw new GeneralException(Errors.NotNonNegativeInteger);
                for (int i = 2; i <= count; i++)
                    tempRes *= i;
                return new MItem(tempRes);
            }
            else if (!item.ContainsVariable())
                throw new GeneralException(Errors.NotNonNegativeInteger);
            return new MItem(new MItem[] { item }, Functions.Factorial, null, TermType.Operator, false, false);
        }

        /// <summary>
        /// Simplifies every child into a new array, leaving the input array as it was.
        /// </summary>
        static MItem[] PrepareItem(MItem[] values)
        {
            MItem[] items = new MItem[values.Length];
            for (int i = 0; i < values.Length; i++)
                items[i] = Simplify(values[i]);
            return items;
        }

        /// <summary>
        /// Rebuilds a node around already simplified children, keeping its text, value, type and
        /// flags; a Mat function with more than two children becomes an MMatrix.
        /// </summary>
        static MItem PrepareItem(MItem value, MItem[] items)
        {
            if (value.Type == TermType.Function && value.Text == Functions.Mat && value.ArgsCount > 2)
                return new MMatrix(items, value.Negative, value.Inverse);
            return new MItem(items, value.Text, value.Value, value.Type, value.Negative, value.Inverse);
        }

        /// <summary>
        /// Simplifies the children first, then applies the rule for the operator's Text.
        /// Comparisons yield 1 or 0 when both sides are numbers, or, for = and ≠, quoted string
        /// operands compared by text. Otherwise they return the rebuilt node directly, which
        /// already carries the original sign and reciprocal.
        /// </summary>
        static MItem SimplifyOperator(MItem value)
        {
            MItem res;
            MItem[] items = PrepareItem(value.Items);
            switch (value.Text)
            {
                case Functions.Sum:
                    res = SimplifyForOperatorPlus(items);
                    break;
                case Functions.Mul:
                    res = SimplifyForOperatorMultiplication(items);
                    break;
                case Functions.Pow:
                    // A result that is still a Pow node is final; any other shape produced by ^ is
                    // simplified once more.
                    res = items[0] ^ items[1];
                    if (res.Type == TermType.Operator && res.Text == Functions.Pow)
                        break;
                    res = Simplify(res);
                    break;
                case Functions.Factorial:
                    res = SimplifyFactorial(items);
                    break;
                // The vector product is defined only for two matrices; other operands throw
                // CantSimplify.
                case Functions.VMul:
                    MItem left = items[0];
                    MItem right = items[1];
                    if (left is MMatrix && right is MMatrix)
                    {
                        res = ((MMatrix)left).VMultiplication((MMatrix)right);
                        break;
                    }
                    else
                        throw new GeneralException(Errors.CantSimplify);
                case Functions.Equal:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0] == items[1])
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    // String literals are operands whose text starts and ends with a quote;
                    // equality compares the whole text, quotes included.
                    if (items[0].Type == TermType.Operand && items[1].Type == TermType.Operand
                        && items[0].Text.StartsWith("\"") && items[0].Text.EndsWith("\"") && items[1].Text.StartsWith("\"") && items[1].Text.EndsWith("\""))
                    {
                        if (items[0].Text == items[1].Text)
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    // An undecided equality returns the rebuilt node at once, so the sign and
                    // reciprocal handling at the end of the method is not applied to it again.
                    return PrepareItem(value, items);
                case Functions.NotEqual:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0] == items[1])
                            res = Constants.ZeroCopy;
                        else
                            res = Constants.OneCopy;
                        break;
                    }
                    if (items[0].Type == TermType.Operand && items[1].Type == TermType.Operand
                        && items[0].Text.StartsWith("\"") && items[0].Text.EndsWith("\"") && items[1].Text.StartsWith("\"") && items[1].Text.EndsWith("\""))
                    {
                        if (items[0].Text == items[1].Text)
                            res = Constants.ZeroCopy;
                        else
                            res = Constants.OneCopy;
                        break;
                    }
                    return PrepareItem(value, items);
                case Functions.LE:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0].ToDouble() <= items[1].ToDouble())
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    return PrepareItem(value, items);
                case Functions.L:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0].ToDouble() < items[1].ToDouble())
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    return PrepareItem(value, items);
                case Functions.GE:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0].ToDouble() >= items[1].ToDouble())
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    return PrepareItem(value, items);
                case Functions.G:
                    if (items[0].IsDouble() && items[1].IsDouble())
                    {
                        if (items[0].ToDouble() > items[1].ToDouble())
                            res = Constants.OneCopy;
                        else
                            res = Constants.ZeroCopy;
                        break;
                    }
                    return PrepareItem(value, items);
                default:
                    res = PrepareItem(value, items);
                    break;
            }
            // The operator's reciprocal and sign are not part of its children, so they are applied
            // to the computed result, the reciprocal first.
            if (value.Inverse)
                res = (MItem)1.0 / res;
            if (value.Negative)
                res = -res;
            return res;
        }

        /// <summary>
        /// Dispatches on function name and argument count, mostly simplifying the arguments before
        /// calling the helper for that function. At the end, the result's Inverse flag is combined
        /// with the original's by exclusive or, and the original's sign is applied by negation.
        /// Unknown functions, or known ones with another argument count, just get their arguments
        /// simplified.
        /// </summary>
        static MItem SimplifyFunction(MItem item)
        {
            MItem res;
            if (item.Text == Functions.Ln && item.Items.Length == 1)
            {
                res = Ln(Simplify(item[0]));
            }
            else if (item.Text == Functions.Lg && item.Items.Length == 1)
            {
                res = Lg(Simplify(item[0]));
            }
            else if (item.Text == Functions.Log && item.Items.Length == 2)
            {
                res = Log(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Abs && item.Items.Length == 1)
            {
                res = Abs(Simplify(item[0]));
            }
            else if (item.Text == Functions.Mod && item.Items.Length == 2)
            {
                res = Mod(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Trunc && item.Items.Length == 1)
            {
                res = Trunc(Simplify(item[0]));
            }
            else if (item.Text == Functions.Round && item.Items.Length == 2)
            {
                res = Round(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Sin && item.Items.Length == 1)
            {
                res = SimplifySin(Simplify(item[0]));
            }
            else if (item.Text == Functions.Cos && item.Items.Length == 1)
            {
                res = SimplifyCos(Simplify(item[0]));
            }
            else if (item.Text == Functions.Sec && item.Items.Length == 1)
            {
                // Secant and cosecant are rewritten as the reciprocals of cosine and sine.
                res = 1.0 / Expression.Cos(Simplify(item[0]));
            }
            else if (item.Text == Functions.Cosec && item.Items.Length == 1)
            {
                res = 1.0 / Expression.Sin(Simplify(item[0]));
            }
            else if (item.Text == Functions.Tg && item.Items.Length == 1)
            {
                res = SimplifyTg(Simplify(item[0]));
            }
            else if (item.Text == Functions.Ctg && item.Items.Length == 1)
            {
                res = SimplifyCtg(Simplify(item[0]));
            }
            else if (item.Text == Functions.Arcsin && item.Items.Length == 1)
            {
                res = SimplifyArcSin(Simplify(item[0]));
            }
            else if (item.Text == Functions.Arccos && item.Items.Length == 1)
            {
                res = SimplifyArcCos(item[0]);
            }
            else if (item.Text == Functions.Arcsec && item.Items.Length == 1)
            {
                res = SimplifyArcSec(item[0]);
            }
            else if (item.Text == Functions.Arccosec && item.Items.Length == 1)
            {
                res = SimplifyArcCosec(item[0]);
            }
            else if (item.Text == Functions.Arctg && item.Items.Length == 1)
            {
                res = SimplifyArcTg(Simplify(item[0]));
            }
            else if (item.Text == Functions.Arcctg && item.Items.Length == 1)
            {
                res = SimplifyArcCtg(item[0]);
            }
            else if (item.Text == Functions.Diff && item.Items.Length == 2)
            {
                // Inline derivative: simplify the expression, differentiate it with respect to the
                // second argument, and simplify the result.
                res = Simplify(Differentiate(Simplify(item[0]), item[1]));
            }
            else if (item.Text == Functions.Numden && item.Items.Length == 1)
            {
                res = Numden(Simplify(item[0]));
            }
            else if (item.Text == Functions.El && item.Items.Length == 2)
            {
                // The index is simplified first. If the target is already a matrix and the index a
                // number, the element is extracted and then simplified. Otherwise the target is
                // simplified and El either extracts the element or rebuilds the reference.
                MItem index = Simplify(item[1]);
                if (item[0] is MMatrix && index.IsDouble())
                {
                    res = Simplify(Expression.El(item[0], index));
                }
                else
                {
                    res = Expression.El(Simplify(item[0]), index);
                }
            }
            else if (item.Text == Functions.El && item.Items.Length == 3)
            {
                MItem index1 = Simplify(item[1]);
                MItem index2 = Simplify(item[2]);
                if (item[0] is MMatrix && index1.IsDouble() && index2.IsDouble())
                {
                    res = Simplify(Expression.El(item[0], index1, index2));
                }
                else
                {
                    res = Expression.El(Simplify(item[0]), index1, index2);
                }
            }
            else if (item.Text == Functions.Matrix && item.Items.Length == 2)
            {
                res = Matrix(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Identity && item.Items.Length == 1)
            {
                res = Identity(Simplify(item[0]));
            }
            else if (item.Text == Functions.Diag && item.Items.Length == 1)
            {
                res = Diag(Simplify(item[0]));
            }
            else if (item.Text == Functions.Rows && item.Items.Length == 1)
            {
                // A matrix argument is answered directly, without simplifying it.
                if(item[0] is MMatrix)
                {
                    res = (MItem)((MMatrix)item[0]).Rows;
                }
                else
                {
                    res = Rows(Simplify(item[0]));
                }
            }
            else if (item.Text == Functions.Cols && item.Items.Length == 1)
            {
                if (item[0] is MMatrix)
                {
                    res = (MItem)((MMatrix)item[0]).Cols;
                }
                else
                {
                    res = Cols(Simplify(item[0]));
                }
            }
            else if (item.Text == Functions.Row && item.Items.Length == 2)
            {
                res = Row(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Col && item.Items.Length == 2)
            {
                res = Col(Simplify(item[0]), Simplify(item[1]));
            }
            else if (item.Text == Functions.Length && item.Items.Length == 1)
            {
                if (item[0] is MMatrix)
                {
                    res = (MItem)(item[0].Items.Length - 2);
                }
                else
                {
                    res = Length(Simplify(item[0]));
                }
            }
            else if (item.Text == Functions.Invert && item.Items.Length == 1)
            {
                // Invert is expressed as 1 divided by the simplified argument.
                res = Constants.One / Simplify(item[0]);
            }
            else if (item.Text == Functions.Submatrix && item.Items.Length == 5)
            {
                res = Submatrix(Simplify(item[0]), Simplify(item[1]), Simplify(item[2]), Simplify(item[3]), Simplify(item[4]));
            }
            else if (item.Text == Functions.Stack)
            {
                // Stack and Augment take any number of arguments, all simplified before
                // concatenation.
                res = Stack(PrepareItem(item.Items));
            }
            else if (item.Text == Functions.Augment)
            {
                res = Augment(PrepareItem(item.Items));
            }
            else if (item.Text == Functions.Det && item.Items.Length == 1)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    // Determinant, rank, trace, transpose and the minor helpers are computed by
                    // MMatrix only when the simplified argument is a matrix; otherwise the call is
                    // rebuilt as a function node.
                    res = ((MMatrix)items[0]).Determinant();
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Rank && item.Items.Length == 1)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    res = ((MMatrix)items[0]).Rank();
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Tr && item.Items.Length == 1)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    res = ((MMatrix)items[0]).Trace();
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Transpose && item.Items.Length == 1)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    res = ((MMatrix)items[0]).Transpose();
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Vminor && item.Items.Length == 3)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    // Row and column indices are passed as ints truncated from their numeric
                    // values.
                    res = ((MMatrix)items[0]).VMinor((int)items[1].ToDouble(), (int)items[2].ToDouble());
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Minor && item.Items.Length == 3)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    res = ((MMatrix)items[0]).Minor((int)items[1].ToDouble(), (int)items[2].ToDouble());
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Alg && item.Items.Length == 3)
            {
                MItem[] items = PrepareItem(item.Items);
                if (items[0] is MMatrix)
                {
                    res = ((MMatrix)items[0]).Alg((int)items[1].ToDouble(), (int)items[2].ToDouble());
                }
                else
                {
                    res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
                }
            }
            else if (item.Text == Functions.Mat && item.Items.Length >= 3)
            {
                // A literal matrix: every child, including the trailing size entries, is
                // simplified, and an MMatrix is built from them.
                MItem[] items = new MItem[item.Items.Length];
                for (int i = 0, count = items.Length; i < count; i++)
                    items[i] = Expression.Simplify(item[i]);
                res = new MMatrix(items, false, false);
            }
            else if (item.Text == Functions.If && item.Items.Length == 3)
            {
                // A condition that simplifies to 1 selects the second argument and 0 selects the
                // third; only the chosen branch is simplified. Any other condition keeps the If
                // node with all three arguments simplified.
                MItem condition = Expression.Simplify(item[0]);
                if (condition == Constants.One)
                    res = Expression.Simplify(item[1]);
                else if (condition == Constants.Zero)
                    res = Expression.Simplify(item[2]);
                else
                {
                    res = MItem.Create(new MItem[]
                    {
                        condition,
                        Expression.Simplify(item[1]),
                        Expression.Simplify(item[2])
                    }, item.Text, null, TermType.Function, false, false);
                }
            }
            else
            {
                // Fallback for any other function: the arguments are simplified and the node
                // rebuilt without sign or reciprocal, which the lines that follow restore.
                MItem[] items = new MItem[item.Items.Length];
                for (int i = 0, count = item.Items.Length; i < count; i++)
                    items[i] = Expression.Simplify(item[i]);
                res = MItem.Create(items, item.Text, null, TermType.Function, false, false);
            }
            // Exclusive or of the reciprocal flags. If the original was a reciprocal and the
            // result is not, the result becomes one; if both are, they cancel, since 1/(1/x) is x.
            res.Inverse = (item.Inverse == res.Inverse) ? false : true;
            if (item.Negative)
                res = -res;
            return res;
        }

        /// <summary>
        /// Central simplifier, dispatching on node type. Operands come back unchanged, except the
        /// placeholder '#', which throws EmptyPlaceholderException like the operator placeholder
        /// '$'. WorkingThread.Verify(true) is called before each operator and function node, so the
        /// recursion passes through it once per compound node.
        /// </summary>
        internal static MItem Simplify(MItem item)
        {
            MItem result = null;
            switch (item.Type)
            {
                case TermType.Operand:
                    // '#' marks an empty operand slot; simplifying an expression that still
                    // contains one throws.
                    if (item.Text == "#")
                        throw new EmptyPlaceholderException(item.Type);
                    result = item;
                    break;
                case TermType.Operator:
                    if(item.Text == "$")
                        throw new EmptyPlaceholderException(item.Type);
                    WorkingThread.Verify(true);
                    result = SimplifyOperator(item);
                    break;
                case TermType.Function:
                    WorkingThread.Verify(true);
                    result = SimplifyFunction(item);
                    break;
                default:
                    throw new GeneralException(Errors.NotFunction);
            }
            return result;
        }

        /// <summary>
        /// Convenience overloads convert terms or an entry to an MItem with Converter.ToMItem and
        /// continue in the MItem version.
        /// </summary>
        public static MItem SimplifyEx(Term[] value, ActionContext store)
        {
            return Expression.SimplifyEx(Converter.ToMItem(value), store);
        }
        
        public static MItem SimplifyEx(Entry value, ActionContext store)
        {
            return Expression.SimplifyEx(Converter.ToMItem(value), store);
        }

        /// <summary>
        /// Public simplification entry: reset the factorization value, decompose, simplify, then
        /// run MMath.RecurseSimplify. BasicRules.Compose is applied only when the context's Action
        /// is display; other actions get the decomposed form.
        /// </summary>
        public static MItem SimplifyEx(MItem value, ActionContext store)
        {
            MMath.FactorizationInProgress = 0;
            value = BasicRules.Decompose(value);
            value = Expression.Simplify(value);
            value = MMath.RecurseSimplify(value);
            if (store.Action == "display")
                value = BasicRules.Compose(value);
            return value;
        }

        /// <summary>
        /// Builds item^(1/root) by toggling root's Inverse flag, so ConvertToPower(x, 2.0) is √x.
        /// The root object itself is modified, so it must not be a shared instance; the calls here
        /// pass newly created values.
        /// </summary>
        static MItem ConvertToPower(MItem item, MItem root)
        {
            root.Inverse = !root.Inverse;
            return MItem.Create(new MItem[] { item, root }, Functions.Pow, null, TermType.Operator, false, false);
        }

        /// <summary>
        /// Sine of an inverse trig function becomes an algebraic form: sin(arcsin x) = x,
        /// sin(arccos x) = √(1 - x²), sin(arctan x) = x/√(1 + x²), sin(arccot x) = 1/√(1 + x²).
        /// Otherwise the unsigned argument is checked against 0, π/6, π/4, π/3, π/2, 2π/3, 3π/4,
        /// 5π/6 and π. If nothing matches, Sin builds the node. A matched result has its sign
        /// flipped for a negative argument, since sine is odd.
        /// </summary>
        static MItem SimplifySin(MItem item)
        {
            MItem result = null;
            if (item.Type == TermType.Function && item.Items.Length == 1)
            {
                if (item.Inverse == false)
                {
                    if (item.Text == Functions.Arcsin)
                    {
                        result = item[0];
                    }
                    else if (item.Text == Functions.Arccos)
                    {
                        result = ConvertToPower(1.0 - (item[0] ^ 2.0), 2.0);
                    }
                    else if (item.Text == Functions.Arctg)
                    {
                        result = item[0] / ConvertToPower(1.0 + (new MItem(item[0]) ^ 2.0), 2.0);
                    }
                    else if (item.Text == Functions.Arcctg)
                    {
                        result = 1.0 / ConvertToPower(1.0 + (item[0] ^ 2.0), 2.0);
                    }
                }
            }
            else
            {
                MItem temp = item.GetItemWithOptions(true, false);
                // A special angle is recognised when subtracting it from the argument gives
                // Constants.Zero. An argument of π/3 returns √3/2, built as 3^(1/2) / 2.
                if (temp == Constants.Zero)
                {
                    result = new MItem(0);
                }
                else if (temp - Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = new MItem(1.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = 1.0 / ConvertToPower(new MItem(2.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = ConvertToPower(new MItem(3.0), 2.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 / 2.0 == Constants.Zero)
                {
                    result = 1.0;
                }
                else if (temp - 2.0 * Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = ConvertToPower(new MItem(3.0), 2.0) / 2.0;
                }
                else if (temp - 3.0 * Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = 1.0 / ConvertToPower(new MItem(2.0), 2.0);
                }
                else if (temp - 5.0 * Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = new MItem(1.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 == Constants.Zero)
                {
                    result = new MItem(0.0);
                }
            }
            if (result == null)
            {
                result = Sin(item);
            }
            else
            {
                if (item.Negative)
                {
                    result.Negative = !result.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// Cosine counterpart of SimplifySin: cos(arccos x) = x, cos(arcsin x) = √(1 - x²),
        /// cos(arctan x) = 1/√(1 + x²), cos(arccot x) = x/√(1 + x²), plus exact values at the same
        /// nine angles. No sign adjustment follows, because cosine is even.
        /// </summary>
        static MItem SimplifyCos(MItem item)
        {
            MItem result = null;
            if (item.Type == TermType.Function && item.Items.Length == 1)
            {
                if (item.Inverse == false)
                {
                    if (item.Text == Functions.Arccos)
                    {
                        result = item[0];
                    }
                    else if (item.Text == Functions.Arcsin)
                    {
                        result = ConvertToPower(1.0 - (item[0] ^ 2.0), 2.0);
                    }
                    else if (item.Text == Functions.Arctg)
                    {
                        result = 1.0 / ConvertToPower(1.0 + (item[0] ^ 2.0), 2.0);
                    }
                    else if (item.Text == Functions.Arcctg)
                    {
                        result = item[0] / ConvertToPower(1.0 + (new MItem(item[0]) ^ 2.0), 2.0);
                    }
                }
            }
            else
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    result = new MItem(1.0);
                }
                else if (temp - Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = ConvertToPower(new MItem(3.0), 2.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = 1.0 / ConvertToPower(2.0, 2.0);
                }
                else if (temp - Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = new MItem(1.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 / 2.0 == Constants.Zero)
                {
                    result = 0.0;
                }
                else if (temp - 2.0 * Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = -new MItem(1.0) / 2.0;
                }
                else if (temp - 3.0 * Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = (-1.0) / ConvertToPower(new MItem(2.0), 2.0);
                }
                else if (temp - 5.0 * Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = -ConvertToPower(new MItem(3.0), 2.0) / 2.0;
                }
                else if (temp - Expression.GetCorner180 == Constants.Zero)
                {
                    result = -new MItem(1.0);
                }
            }
            if (result == null)
            {
                result = Cos(item);
            }
            return result;
        }

        /// <summary>
        /// Tangent counterpart: tan(arctan x) = x, tan(arccot x) = 1/x, tan(arcsin x) = x/√(1 -
        /// x²), tan(arccos x) = √(1 - x²)/x. At π/2 the tangent is undefined, so
        /// UndefinedCalculation is thrown. Matched values are negated for negative arguments.
        /// </summary>
        static MItem SimplifyTg(MItem item)
        {
            MItem result = null;
            if (item.Type == TermType.Function && item.Items.Length == 1)
            {
                if (item.Inverse == false)
                {
                    if (item.Text == Functions.Arctg)
                    {
                        result = item[0];
                    }
                    else if (item.Text == Functions.Arcctg)
                    {
                        result = 1.0 / item[0];
                    }
                    else if (item.Text == Functions.Arcsin)
                    {
                        result = item[0] / (ConvertToPower(1.0 - (new MItem(item[0]) ^ 2.0), 2.0));
                    }
                    else if (item.Text == Functions.Arccos)
                    {
                        result = (ConvertToPower(1.0 - (new MItem(item[0]) ^ 2.0), 2.0)) / item[0];
                    }
                }
            }
            else
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    result = new MItem(0);
                }
                else if (temp - Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = new MItem(1.0) / ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = new MItem(1.0);
                }
                else if (temp - Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 / 2.0 == Constants.Zero)
                {
                    throw new GeneralException(Errors.UndefinedCalculation);
                }
                else if (temp - 2.0 * Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = -ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - 3.0 * Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = -new MItem(1.0);
                }
                else if (temp - 5.0 * Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = -new MItem(1.0) / ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 == Constants.Zero)
                {
                    result = new MItem(0.0);
                }
            }
            if (result == null)
            {
                result = Tan(item);
            }
            else
            {
                if (item.Negative)
                {
                    result.Negative = !result.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// Cotangent counterpart, using the reciprocal of each tangent rule. The cotangent has
        /// poles at 0 and π, so those throw UndefinedCalculation, while π/2 gives 0.
        /// </summary>
        static MItem SimplifyCtg(MItem item)
        {
            MItem result = null;
            if (item.Type == TermType.Function && item.Items.Length == 1)
            {
                if (item.Inverse == false)
                {
                    if (item.Text == Functions.Arcctg)
                    {
                        result = item[0];
                    }
                    else if (item.Text == Functions.Arctg)
                    {
                        result = 1.0 / item[0];
                    }
                    else if (item.Text == Functions.Arcsin)
                    {
                        result = (ConvertToPower(1.0 - (new MItem(item[0]) ^ 2.0), 2.0)) / item[0];
                    }
                    else if (item.Text == Functions.Arccos)
                    {
                        result = item[0] / (ConvertToPower(1.0 - (new MItem(item[0]) ^ 2.0), 2.0));
                    }
                }
            }
            else
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    throw new GeneralException(Errors.UndefinedCalculation);
                }
                else if (temp - Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = new MItem(1.0);
                }
                else if (temp - Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = 1.0 / ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 / 2.0 == Constants.Zero)
                {
                    result = new MItem(0.0);
                }
                else if (temp - 2.0 * Expression.GetCorner180 / 3.0 == Constants.Zero)
                {
                    result = -new MItem(1.0) / ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - 3.0 * Expression.GetCorner180 / 4.0 == Constants.Zero)
                {
                    result = -new MItem(1.0);
                }
                else if (temp - 5.0 * Expression.GetCorner180 / 6.0 == Constants.Zero)
                {
                    result = -ConvertToPower(new MItem(3.0), 2.0);
                }
                else if (temp - Expression.GetCorner180 == Constants.Zero)
                {
                    throw new GeneralException(Errors.UndefinedCalculation);
                }
            }
            if (result == null)
            {
                result = Cot(item);
            }
            else
            {
                if (item.Negative)
                {
                    result.Negative = !result.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// Cached π operand, created on first use and shared by all the special-angle tables.
        /// </summary>
        static MItem getCorner180 = null;
        static MItem GetCorner180
        {
            get
            {
                if (getCorner180 == null)
                    getCorner180 = new MItem(new MItem[0], Constants.Pi, null, TermType.Operand, false, false);
                return getCorner180;
            }
        }

        /// <summary>
        /// Cached 1, used in the arcsine, arccosine, arcsecant, arccosecant, arctangent and
        /// arccotangent lookups.
        /// </summary>
        static MItem getOne = null;
        static MItem GetOne
        {
            get
            {
                if (getOne == null)
                    getOne = new MItem(1.0);
                return getOne;
            }
        }

        /// <summary>
        /// Cached 1/2, stored as 2 with its Inverse flag set.
        /// </summary>
        static MItem getOneToTwo = null;
        static MItem GetOneToTwo
        {
            get
            {
                if (getOneToTwo == null)
                    getOneToTwo = new MItem(2.0) { Inverse = true };
                return getOneToTwo;
            }
        }

        /// <summary>
        /// Cached √2/2, built as 2^(1/2) times the cached 1/2.
        /// </summary>
        static MItem getSquareTwoToTwo = null;
        static MItem GetSquareTwoToTwo
        {
            get
            {
                if (getSquareTwoToTwo == null)
                    getSquareTwoToTwo = ConvertToPower(new MItem(2.0), 2.0) * GetOneToTwo;
                return getSquareTwoToTwo;
            }
        }

        /// <summary>
        /// Cached √3/2, built as 3^(1/2) times the cached 1/2.
        /// </summary>
        static MItem getSquareThreeToTwo = null;
        static MItem GetSquareThreeToTwo
        {
            get
            {
                if (getSquareThreeToTwo == null)
                    getSquareThreeToTwo = ConvertToPower(new MItem(3.0), 2.0) * GetOneToTwo;
                return getSquareThreeToTwo;
            }
        }

        /// <summary>
        /// Cached √3, used by the arctangent and arccotangent tables.
        /// </summary>
        static MItem getSquareThree = null;
        static MItem GetSquareThree
        {
            get
            {
                if (getSquareThree == null)
                    getSquareThree = ConvertToPower(new MItem(3.0), 2.0);
                return getSquareThree;
            }
        }

        /// <summary>
        /// Cached 1/√3, used by the arctangent and arccotangent tables.
        /// </summary>
        static MItem getOneToSquareThree = null;
        static MItem GetOneToSquareThree
        {
            get
            {
                if (getOneToSquareThree == null)
                    getOneToSquareThree = (MItem)1.0 / ConvertToPower(new MItem(3.0), 2.0);
                return getOneToSquareThree;
            }
        }
        /// <summary>
        /// Arcsine simplifier, starting from the plain ArcSin node; arcsin(sin u) gives u with the
        /// sine's sign applied. For an operand, product or square root, the unsigned value is
        /// checked against 0, 1/2, √2/2, √3/2 and 1, giving 0, π/6, π/4, π/3 and π/2. A match is
        /// detected when the result is no longer an Arcsin node. The argument's sign is then
        /// copied, since arcsine is odd, so -1/2 gives -π/6.
        /// </summary>
        static MItem SimplifyArcSin(MItem item)
        {
            MItem result = ArcSin(item);
            if (item.Type == TermType.Function && item.Items.Length == 1 && item.Text != Functions.Sqrt)
            {
                if (item.Text == Functions.Sin && !item.Inverse)
                {
                    result = item[0];
                    if (item.Negative)
                        result.Negative = !result.Negative;
                }
            }
            else if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    result = new MItem(0.0);
                }
                else if (temp - GetOneToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (temp - GetSquareTwoToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (temp - GetSquareThreeToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (temp - GetOne == Constants.Zero)
                {
                    result = GetCorner180 / 2.0;
                }
                // If the result is still an Arcsin node, no table entry matched, so its sign is
                // left as ArcSin set it.
                if (result.Text != Functions.Arcsin)
                {
                    result.Negative = item.Negative;
                }

            }
            return result;
        }

        /// <summary>
        /// Arccosine simplifier: arccos(cos u) is u, or π - u when the cosine is negated. The
        /// values 0, 1/2, √2/2, √3/2 and 1 map to π/2, π/3, π/4, π/6 and 0. The initial result is
        /// kept in unmatched and compared by reference, because ArcCos returns a sum, not an Arccos
        /// node, for negative arguments. A matched negative argument returns π minus the value, so
        /// -1/2 gives 2π/3.
        /// </summary>
        static MItem SimplifyArcCos(MItem item)
        {
            MItem result = ArcCos(item), unmatched = result;
            if (item.Type == TermType.Function && item.Items.Length == 1 && item.Text != Functions.Sqrt)
            {
                if (item.Text == Functions.Cos && !item.Inverse)
                {
                    if (item.Negative)
                        result = GetCorner180 - item[0];
                    else
                        result = item[0];
                }
            }
            else if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    result = GetCorner180 / 2.0;
                }
                else if (temp - GetOneToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (temp - GetSquareTwoToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (temp - GetSquareThreeToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (temp - GetOne == Constants.Zero)
                {
                    result = 0.0;
                }
                if (!ReferenceEquals(result, unmatched) && item.Negative)
                {
                    result = GetCorner180 - result;
                }
            }
            return result;
        }

        /// <summary>
        /// Arcsecant simplifier that works through the reciprocal: infinity gives π/2, and a 1/x of
        /// 1/2, √2/2, √3/2 or 1 gives π/3, π/4, π/6 or 0. A matched negative argument returns π
        /// minus the value, so arcsec(-2) gives 2π/3. Function arguments other than square roots
        /// stay an Arcsec node.
        /// </summary>
        static MItem SimplifyArcSec(MItem item)
        {
            MItem result = ArcSec(item);
            if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                // Infinity is recognised by the argument's string form matching
                // Constants.Infinity.
                if (temp.ToString() == Constants.Infinity)
                {
                    result = GetCorner180 / 2.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetOneToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetSquareTwoToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetSquareThreeToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetOne == Constants.Zero)
                {
                    result = 0.0;
                }
                if (result.Text != Functions.Arcsec && item.Negative)
                {
                    result = GetCorner180 - result;
                }
            }
            return result;
        }

        /// <summary>
        /// Arccosecant simplifier: infinity gives 0, and a 1/x of 1/2, √2/2, √3/2 or 1 gives π/6,
        /// π/4, π/3 or π/2. A match copies the argument's sign, because arccosecant is odd.
        /// </summary>
        static MItem SimplifyArcCosec(MItem item)
        {
            MItem result = ArcCosec(item);
            if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp.ToString() == Constants.Infinity)
                {
                    result = 0.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetOneToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetSquareTwoToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetSquareThreeToTwo == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (Expression.Simplify(new MItem(1.0) / temp) - GetOne == Constants.Zero)
                {
                    result = GetCorner180 / 2.0;
                }
                if (result.Text != Functions.Arccosec)
                {
                    result.Negative = item.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// Arctangent simplifier: arctan(tan u) is u with the tangent's sign. The values 0, 1/√3,
        /// 1, √3 and infinity give 0, π/6, π/4, π/3 and π/2.
        /// </summary>
        static MItem SimplifyArcTg(MItem item)
        {
            MItem result = ArcTg(item);
            if (item.Type == TermType.Function && item.Items.Length == 1 && item.Text != Functions.Sqrt)
            {
                if (item.Text == Functions.Tg && !item.Inverse)
                {
                    result = item[0];
                    if (item.Negative)
                        result.Negative = !result.Negative;
                }
            }
            else if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp == Constants.Zero)
                {
                    result = new MItem(0.0);
                }
                else if (temp - GetOneToSquareThree == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (temp - GetOne == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (temp - GetSquareThree == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (temp.Text == Constants.Infinity)
                {
                    result = GetCorner180 / 2.0;
                }
                // Copies the argument's sign onto the result, since arctangent is odd: -1 gives
                // -π/4.
                if (item.Text != Functions.Arctg)
                {
                    result.Negative = item.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// Arccotangent simplifier: arccot(cot u) is u, or π - u for a negated cotangent. Infinity,
        /// √3, 1, 1/√3 and 0 give 0, π/6, π/4, π/3 and π/2. As in SimplifyArcCos, the unmatched
        /// result is compared by reference, because ArcCtg returns a difference node for negatives.
        /// A matched negative argument yields π minus the value, so -1 gives 3π/4.
        /// </summary>
        static MItem SimplifyArcCtg(MItem item)
        {
            MItem result = ArcCtg(item), unmatched = result;
            if (item.Type == TermType.Function && item.Items.Length == 1 && item.Text != Functions.Sqrt)
            {
                if (item.Text == Functions.Ctg && !item.Inverse)
                {
                    if (item.Negative)
                        result = GetCorner180 - item[0];
                    else
                        result = item[0];
                }
            }
            else if (item.Type == TermType.Operand || (item.Type == TermType.Operator && item.Text == Functions.Mul) ||
                (item.Text == Functions.Sqrt && item.Items.Length == 1))
            {
                MItem temp = item.GetItemWithOptions(true, false);
                if (temp.Text == Constants.Infinity)
                {
                    result = 0.0;
                }
                else if (temp - GetSquareThree == Constants.Zero)
                {
                    result = GetCorner180 / 6.0;
                }
                else if (temp - GetOne == Constants.Zero)
                {
                    result = GetCorner180 / 4.0;
                }
                else if (temp - GetOneToSquareThree == Constants.Zero)
                {
                    result = GetCorner180 / 3.0;
                }
                else if (temp == Constants.Zero)
                {
                    result = GetCorner180 / 2.0;
                }
                if (!ReferenceEquals(result, unmatched) && item.Negative)
                {
                    result = GetCorner180 - result;
                }
            }
            return result;
        }
        #endregion
    }
}
