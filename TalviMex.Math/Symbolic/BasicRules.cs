/*
 * Rewrites symbolic expression trees with pattern rules written as expression strings and parsed
 * lazily into MItem trees. Proceed tries each rule once, in list order, on the running result.
 * Composing matches RuleIn and emits RuleOut, and decomposing does the reverse. TryApplyRule,
 * HandleReplacement and ApplyRuleIn share a dictionary that binds pattern variable names to
 * subtrees, and ApplyRuleOut builds the replacement from it. A rewrite below the root changes the
 * children array of the tree passed in.
 */
using TalviMex.Manager;
using System;
using System.Collections.Generic;

namespace TalviMex.Math.Symbolic
{
	public class BasicRules
	{
		static List<RuleParams> rules = null;
		/// <summary>
		/// Order matters: x^{1/2} comes before x^{1/b}, so sqrt is preferred over nthroot, and
		/// later rules see what earlier ones produced.
		/// </summary>
		static IEnumerable<RuleParams> Rules => rules ?? (rules = new List<RuleParams> {
			new RuleParams("x^{1/2}", "sqrt(x)", RuleType.Both, true),
			new RuleParams("x^{1/b}", "nthroot(x,b)", RuleType.Both, true),
			new RuleParams("x^{a/b}", "nthroot(x,b)^a", RuleType.Both, true),
			new RuleParams("sys(x+y,x-y,2,1)", "x±y", RuleType.Decompose, true),
			new RuleParams("sys(x-y,x+y,2,1)", "x∓y", RuleType.Decompose, true),
			new RuleParams("sin(x)/cos(x)", "tan(x)", RuleType.Compose, true),
			new RuleParams("cos(x)/sin(x)", "cot(x)", RuleType.Compose, true),
			new RuleParams("sin(x)*cot(x)", "cos(x)", RuleType.Compose, true),
			new RuleParams("cos(x)*tan(x)", "sin(x)", RuleType.Compose, true),
			new RuleParams("tan(x)*cot(x)", "1", RuleType.Compose, true),
			new RuleParams("sin(x)^2+cos(x)^2", "1", RuleType.Compose, true),
			new RuleParams("asin(x)+acos(x)", "π/2", RuleType.Compose, true),
			new RuleParams("atan(x)+acot(x)", "π/2", RuleType.Compose, true),
		});
		static List<RuleParams> rulesExp = null;
		/// <summary>
		/// These rules are not recursive, so they are tried only at the root of the item given to
		/// ComposeExp.
		/// </summary>
		static IEnumerable<RuleParams> RulesExp => rulesExp ?? (rulesExp = new List<RuleParams> {
			new RuleParams("a^{u*ln(b)/ln(a)}", "b^u", RuleType.Compose, false),
			new RuleParams("a^{ln(b)/ln(a)}", "b", RuleType.Compose, false),
			new RuleParams("e^{u*ln(b)}", "b^u", RuleType.Compose, false),
			new RuleParams("e^{ln(b)}", "b", RuleType.Compose, false),
			new RuleParams("10^{u*log10(b)}", "b^u", RuleType.Compose, false),
			new RuleParams("10^{log10(b)}", "b", RuleType.Compose, false),
		});

		static bool IsVariable(MItem value)
		{
			if (value.Type == TermType.Number)
			{
				if (value.Type == TermType.Number)
				{
					// Pattern variables are number-kind nodes with no numeric value, other than
					// the constants e, π and i, so x, a or u in a rule can bind to any subtree.
					return value.Value == null && value.Text != "e" && value.Text != "π" && value.Text != "i";
				}
				else
					return true;
			}
			else
				return false;
		}

		static bool ApplyRuleIn(MItem item, MItem rule, ref Dictionary<string, MItem> args, ref string extText, ref MItem extVar)
		{
			if (IsVariable(rule))
			{
				// A rule variable's sign or reciprocal flags must also be on the item. They are
				// stripped before binding, so the rule -x against -5 binds x to 5.
				if (rule.Inverse && !item.Inverse)
				{
					return false;
				}
				if (rule.Negative && !item.Negative)
				{
					return false;
				}
				var newNeg = !rule.Negative && item.Negative;
				var newInv = !rule.Inverse && item.Inverse;
				if (item.Negative != newNeg || item.Inverse != newInv)
				{
					item = new MItem(item.Items, item.Text, item.Value, item.Type, newNeg, newInv);
				}
				MItem val;
				// A variable seen again must equal its earlier binding, which stops
				// sin(x)^2+cos(x)^2 from matching two different arguments.
				if (args.TryGetValue(rule.Text, out val))
				{
					if (!MItem.Equal(item, val, true, false))
						return false;
				}
				else
				{
					if (rule != item)
					{
						args.Add(rule.Text, item);
						if (!rule.Inverse)
						{
							extText = rule.Text;
							extVar = item;
						}
					}
				}
				return true;
			}
			else
			{
				MItem[] items;
				// A non-variable node must agree in type, text and both flags. A product pattern
				// may also match a lone item, treated as a one-factor product.
				if (item.Type == rule.Type && item.Text == rule.Text && item.Inverse == rule.Inverse && item.Negative == rule.Negative)
				{
					items = item.Items;
				}
				else if (rule.Text == "*")
				{
					items = new MItem[] { item };
				}
				else
				{
					return false;
				}
				return HandleReplacement(items, rule, args);
			}
		}
		static bool HandleReplacement(MItem[] items, MItem rule, Dictionary<string, MItem> args)
		{
			string extText = null;
			MItem extVar = null;
			// Sums and products match regardless of order: each rule operand, last to first,
			// claims the first unclaimed item from the end that matches it.
			if (rule.Type == TermType.Operator && (rule.Text == "+" || rule.Text == "*"))
			{
				var ruleIx = new List<int>(rule.Items.Length);
				var valIx = new List<int>(rule.Items.Length);
				for (int i = rule.Items.Length - 1; i >= 0; i--)
				{
					int j;
					for (j = items.Length - 1; j >= 0; j--)
					{
						if (!ruleIx.Contains(j))
						{
							if (ApplyRuleIn(items[j], rule.Items[i], ref args, ref extText, ref extVar))
							{
								ruleIx.Add(j);
								valIx.Add(i);
								break;
							}
						}
					}
					if (j >= items.Length)
					{
						return false;
					}
				}
				// A rule operand that found no item leaves valIx short, which rejects the match.
				if (rule.Items.Length != valIx.Count)
				{
					return false;
				}
				// An unclaimed item also rejects the match, so both sides need the same operand
				// count.
				if (items.Length > ruleIx.Count)
				{
					if (extVar == null)
					{
						return false;
					}
					for (int k = items.Length - 1; k >= 0; k--)
					{
						if (!ruleIx.Contains(k))
						{
							return false;
						}
					}
				}
			}
			else
			{
				if (items.Length != rule.Items.Length)
				{
					return false;
				}
				for (int i = items.Length - 1; i >= 0; i--)
				{
					if (!ApplyRuleIn(items[i], rule.Items[i], ref args, ref extText, ref extVar))
					{
						return false;
					}
				}
			}
			return true;
		}
		static MItem ApplyRuleOut(Dictionary<string, MItem> args, MItem rule, bool negative, bool inverse)
		{
			// Number-kind template nodes become their bound subtree, or a copy of themselves when
			// unbound, such as the constant 1.
			if (rule.Type == TermType.Number)
			{
				MItem val;
				if (args.TryGetValue(rule.Text, out val))
				{
					return new MItem(val, negative, inverse);
				}
				else
				{
					return new MItem(rule.Items, rule.Text, rule.Value, rule.Type, negative, inverse);
				}
			}
			var items = new MItem[rule.Items.Length];
			for (int i = rule.Items.Length - 1; i >= 0; i--)
			{
				// Children keep the template's own flags. Only the root takes the matched value's
				// flags, so a negated sin(x)/cos(x) becomes a negated tan(x).
				items[i] = ApplyRuleOut(args, rule.Items[i], rule.Items[i].Negative, rule.Items[i].Inverse);
			}
			return new MItem(items, rule.Text, rule.Value, rule.Type, negative, inverse);
		}

		public static bool TryApplyRule(MItem value, MItem ruleIn, MItem ruleOut, bool recursive, out MItem result)
		{
			// The root is tried first, and a match there replaces the whole item without searching
			// its children.
			if (value.Type == ruleIn.Type && value.Text == ruleIn.Text)
			{
				var args = new Dictionary<string, MItem>();
				if (HandleReplacement(value.Items, ruleIn, args))
				{
					result = ApplyRuleOut(args, ruleOut, value.Negative, value.Inverse);
					return true;
				}
				else
				{
					args.Clear();
				}
			}
			// Otherwise each child is rewritten in place and the same, now changed, item is
			// returned. The result is null when nothing matched.
			if (recursive && value.Type != TermType.Number)
			{
				bool applied = false;
				for (int i = value.Items.Length - 1; i >= 0; i--)
				{
					MItem f;
					if (TryApplyRule(value.Items[i], ruleIn, ruleOut, recursive, out f))
					{
						value.Items[i] = f;
						applied = true;
					}
				}
				if (applied)
				{
					result = value;
					return true;
				}
			}
			result = null;
			return false;
		}

		private class RuleParams
		{
			public MItem RuleIn { get; }
			public MItem RuleOut { get; }
			public bool Recursive { get; }
			public RuleType Type { get; }

			public RuleParams(MItem ruleIn, MItem ruleOut, RuleType type, bool recursive)
			{
				RuleIn = ruleIn;
				RuleOut = ruleOut;
				Type = type;
				Recursive = recursive;
			}

			public RuleParams(string ruleInText, string ruleOutText, RuleType type, bool recursive) :
				this(Converter.ToMItem(ruleInText), Converter.ToMItem(ruleOutText), type, recursive) { }
		}
		[Flags]
		enum RuleType
		{
			Compose = 1,
			Decompose = 2,
			Both = Compose | Decompose
		}

		static MItem Proceed(MItem item, RuleType type, IEnumerable<RuleParams> rules)
		{
			var result = item;
			foreach (var rule in rules)
			{
				// Decomposing runs a rule backwards, matching RuleOut and emitting RuleIn. A Both
				// rule takes this branch when decomposing and the other one when composing.
				if ((rule.Type & type & RuleType.Decompose) == RuleType.Decompose)
				{
					MItem r;
					if (TryApplyRule(result, rule.RuleOut, rule.RuleIn, rule.Recursive, out r))
					{
						result = r;
					}
				}
				else if ((rule.Type & type & RuleType.Compose) == RuleType.Compose)
				{
					MItem r;
					if (TryApplyRule(result, rule.RuleIn, rule.RuleOut, rule.Recursive, out r))
					{
						result = r;
					}
				}
			}
			return result;
		}
		public static MItem Decompose(MItem item) => Proceed(item, RuleType.Decompose, Rules);
		public static MItem Compose(MItem item) => Proceed(item, RuleType.Compose, Rules);
		internal static MItem ComposeExp(MItem item) => Proceed(item, RuleType.Compose, RulesExp);
	}
}
