/*
 * Converts expression terms between the neutral form and a session's display form, which covers
 * the decimal symbol, function naming and unit names. It also converts between postfix term arrays
 * and infix strings. EncodeText and DecodeText handle backslash-wrapped hex escapes, and
 * DecodeText also fills backslash-wrapped field names with page numbers, dates or document
 * properties taken from ContextVariables. The shared patternSpecChar regex is what DecodeText
 * expands and what SplitText keeps as one indivisible part, so the escape format must stay the
 * same across these methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TalviMex.Manager
{
	/// <summary>
	/// Utility class that implements different conversions from terms into strings and vice versa.
	/// </summary>
	/// <remarks>
	/// Some conversions are related to the current session profile.
	/// </remarks>
	public static class TermsConverter
	{

		/// <summary>
		/// Converts a sequence of terms into a sequence considered the current formatting of the session (<see cref="SessionProfile.DecimalSymbol"/>)
		/// </summary>
		public static Term[] ToUser(SessionProfile sessionProfile, IList<Term> input)
		{
			return ToUser(sessionProfile, input, -1);
		}

		/// <summary>
		/// Converts a sequence of terms into a sequence considered the current formatting of the session (<see cref="SessionProfile.DecimalSymbol"/>)
		/// </summary>
		public static Term[] ToUser(SessionProfile sessionProfile, IList<Term> input, int currentTermIdx)
		{
			var result = new Term[input.Count];
			for (int i = 0; i < input.Count; ++i) {
				Term t = result[i] = new Term(input[i]);
				// The term at currentTermIdx is copied unchanged; -1 matches no index, so every
				// term is converted.
				if (i != currentTermIdx) {
					if (GlobalProfile.namingWorld != sessionProfile.NamingType && t.Type == TermType.Function) {
						TermInfo.ChangeTermByNamingType(sessionProfile, t, sessionProfile.NamingType, true);
					} else if (TermType.Operand == t.Type && t.Text.StartsWith("'") && "ENG" != sessionProfile.CurrentUnitsLanguage) {
						// Operands starting with ' are taken as unit names and renamed unless the
						// units language is ENG.
						t.Text = UnitsManager.GetCurrentUnitName(sessionProfile, t.Text, true);
					}
					if (GlobalProfile.DecimalSymbolStandard != sessionProfile.DecimalSymbol) {
						// Texts starting with a double quote keep their characters as they are.
						if (!t.Text.StartsWith("\"")) {
							t.Text = t.Text.Replace(GlobalProfile.DecimalSymbolStandard, sessionProfile.DecimalSymbol);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Converts a sequence of terms into a sequence considered the neutral formatting, independent of the session profile.
		/// </summary>
		public static Term[] ToStandard(SessionProfile sessionProfile, IList<Term> input)
		{
			return ToStandard(sessionProfile, input, -1);
		}

		/// <summary>
		/// Converts a sequence of terms into a sequence considered the neutral formatting, independent of the session profile.
		/// </summary>
		public static Term[] ToStandard(SessionProfile sessionProfile, IList<Term> input, int currentTermIdx)
		{
			var result = new Term[input.Count];
			for (int i = 0; i < input.Count; ++i) {
				Term t = result[i] = new Term(input[i]);
				if (i != currentTermIdx) {
					// Decimal symbols are restored first and names afterwards, the reverse of
					// ToUser's order.
					if (GlobalProfile.DecimalSymbolStandard != sessionProfile.DecimalSymbol) {
						if (!t.Text.StartsWith("\"")) {
							t.Text = t.Text.Replace(sessionProfile.DecimalSymbol, GlobalProfile.DecimalSymbolStandard);
						}
					}
					if (GlobalProfile.namingWorld != sessionProfile.NamingType && t.Type == TermType.Function) {
						TermInfo.ChangeTermByNamingType(sessionProfile, t, GlobalProfile.namingWorld, false);
					} else if (TermType.Operand == t.Type && t.Text.StartsWith("'") && "ENG" != sessionProfile.CurrentUnitsLanguage) {
						t.Text = UnitsManager.GetCurrentUnitName(sessionProfile, t.Text, false);
					}
					// A function or operand not starting with a digit that ends in its only
					// decimal symbol loses that symbol: "x." becomes "x" when the standard symbol
					// is '.'. a == b means exactly one occurrence, and Length == b + 1 puts it
					// last.
					if (TermType.Function == t.Type || TermType.Operand == t.Type) {
						if (!MathMethods.IsNumber(t.Text[0].ToString())) {
							int a = t.Text.IndexOf(GlobalProfile.DecimalSymbolStandard);
							int b = t.Text.LastIndexOf(GlobalProfile.DecimalSymbolStandard);
							if (a == b && t.Text.Length == b + 1) {
								t.Text = t.Text.TrimEnd(GlobalProfile.DecimalSymbolStandard);
							}
						}
					}
				}
			}

			return result;
		}


		public static string ToString(IList<Term> value)
		{
			// Rebuilds infix text from postfix terms.
			return new ArrayOfTerm2String().Convert(value);
		}

		public static Term[] ToTerms(string value)
		{
			// Parses infix text into terms in postfix order.
			return String2ArrayOfTerm.Convert(value);
		}

		/// <summary>
		/// Matches \XXXX\ with four characters from 0-9 and A-H (group 2), or \[NAME]\ and
		/// \[NAME[FORMAT]]\, with the name in group 4 and the format in group 6. Group 1 is
		/// everything between the outer backslashes.
		/// </summary>
		static readonly Regex patternSpecChar = new Regex(@"\\(([0-9A-H]{4})|(\[([a-zA-Z0-9_\\]+)(\[([a-zA-Z0-9_\\]*)\])?\]))\\", RegexOptions.Compiled);

		/// <summary>
		/// True for empty text and for any text holding a character other than digits and the
		/// decimal symbol, such as "x.1". False for quoted text, for text starting with the decimal
		/// symbol and for plain numbers such as "12.5" when the symbol is '.'.
		/// </summary>
		private static bool IsIndexSupported(SessionProfile sessionProfile, string value)
		{
			if (string.IsNullOrEmpty(value)) {
				return true;
			}
			if ((value.StartsWith("\"") && value.EndsWith("\"")) || value.StartsWith(sessionProfile.DecimalSymbol.ToString())) {
				return false;
			}
			for (int i = 0; i < value.Length; i++) {
				if (!char.IsNumber(value[i]) && value[i] != sessionProfile.DecimalSymbol) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Escapes every character except letters, digits, backslash and square brackets as its
		/// UTF-16 code in four uppercase hex digits between backslashes, so a space becomes \0020\.
		/// DecodeText turns these back into characters.
		/// </summary>
		public static string EncodeText(string input)
		{
			string output = string.Empty;
			foreach (var ch in input) {
				if (!char.IsLetterOrDigit(ch) && ch != '\\' && ch != '[' && ch != ']') {
					output += string.Format("\\{0}\\", ((int)ch).ToString("X").PadLeft(4, '0'));
				} else {
					output += ch.ToString();
				}
			}

			return output;
		}

		public static string DecodeText(string text)
		{
			return DecodeText(text, ContextVariables.Empty);
		}

		public static string DecodeText(string text, ContextVariables vars)
		{
			bool dummy = false;
			return DecodeText(text, vars, ref dummy);
		}

		/// <summary>
		/// Replaces each escape match: hex escapes become their character and field names become
		/// values. containsFields is only ever set to true here, so callers must start it at false
		/// to learn whether any field was found.
		/// </summary>
		public static string DecodeText(string text, ContextVariables vars, ref bool containsFields)
		{
			bool fieldReplaced = false;
			var result = patternSpecChar.Replace(text, m => {
				string first = m.Groups[1].Value;
				if (first.StartsWith("[") && first.EndsWith("]")) {
					string name = m.Groups[4].Value;
					// The format may itself hold escapes, so it is decoded first with empty
					// variables.
					string format = DecodeText(m.Groups[6].Value);

					// Reassigning the captured parameter keeps the empty fallback for later
					// matches as well.
					if (null == vars) {
						vars = ContextVariables.Empty;
					}

					string output;
					switch (name) {
						// MMM is replaced before MM so that a three-letter token is not read as MM
						// plus M. Day 5 gives 05 for DD and 5 for d.
						case "DATE":
							if (string.IsNullOrEmpty(format)) {
								format = "YYYY-MM-DD";
							}
							var dt = DateTime.Now;
							format = format.Replace("YYYY", dt.Year.ToString());
							format = format.Replace("yyyy", dt.Year.ToString());
							format = format.Replace("MMM", dt.ToString("MMM"));
							format = format.Replace("MM", dt.Month.ToString().PadLeft(2, '0'));
							format = format.Replace("DD", dt.Day.ToString().PadLeft(2, '0'));
							format = format.Replace("d", dt.Day.ToString());
							output = format;
							break;
						case "TIME":
							if (string.IsNullOrEmpty(format)) {
								format = "HH:mm:ss";
							}
							var tm = DateTime.Now;
							// Hours use the 24-hour clock, and every part is padded to two digits.
							format = format.Replace("HH", tm.Hour.ToString().PadLeft(2, '0'));
							format = format.Replace("mm", tm.Minute.ToString().PadLeft(2, '0'));
							format = format.Replace("ss", tm.Second.ToString().PadLeft(2, '0'));
							output = format;
							break;
						// A numeric format shifts the number, and its length without minus signs
						// sets the zero padding. With CurrentPage 4, "000" gives 005, and "-01"
						// gives 1 - 1 + 4 = 4, padded to 04. A non-numeric format only pads.
						case "PAGENUM": {
								Int32 pageShift;
								if (!Int32.TryParse(format, out pageShift))
									pageShift = 0;
								output = 1 + pageShift + vars.CurrentPage + "";
								if (!string.IsNullOrEmpty(format)) {
									// The sign is taken off before padding and put back
									// afterwards, so -3 padded to width 3 gives -003.
									var minus = output.StartsWith("-");
									if (minus)
										output = output.Replace("-", string.Empty);
									output = output.PadLeft(format.Replace("-", string.Empty).Length, '0');
									if (minus)
										output = "-" + output;
								}
								break;
							}
						case "COUNT": {
								Int32 pageShift;
								if (!Int32.TryParse(format, out pageShift))
									pageShift = 0;
								// Unlike PAGENUM there is no added 1: the result is PagesCount
								// plus the shift.
								output = pageShift + vars.PagesCount + "";
								if (!string.IsNullOrEmpty(format)) {
									var minus = output.StartsWith("-");
									if (minus)
										output = output.Replace("-", string.Empty);
									output = output.PadLeft(format.Replace("-", string.Empty).Length, '0');
									if (minus)
										output = "-" + output;
								}
								break;
							}
						case "ID":
							if (string.IsNullOrEmpty(format)) {
								format = "D";
							}
							output = vars.Id.ToString(format);
							break;
						case "REVISION":
							output = vars.Revision + "";
							// Revision is zero-padded to the format's length; the format's
							// characters are otherwise not used.
							if (!string.IsNullOrEmpty(format)) {
								output = output.PadLeft(format.Length, '0');
							}
							break;
						case "FILENAME":
							output = vars.FileName;
							break;
						case "AUTHOR":
							output = vars.Author;
							break;
						case "COMPANY":
							output = vars.Company;
							break;
						case "KEYWORDS":
							output = vars.Keywords;
							break;
						case "TITLE":
							output = vars.Title;
							break;
						case "DESCRIPTION":
							output = vars.Description;
							break;
						case "TRANSLATOR":
							output = vars.Translator;
							break;
						default:
							// Unknown names give the bracketed text without its outer backslashes,
							// so \[FOO]\ gives [FOO].
							output = first;
							break;
					}
					// An empty value becomes the marker EMPTYFIELD rather than vanishing. Every
					// bracketed match, known or not, counts as a field.
					if (string.IsNullOrEmpty(output)) {
						output = "EMPTYFIELD";
					}
					fieldReplaced = true;
					return output;
				} else {
					int num;
					// The pattern also admits G and H, which fail to parse as hex and leave the
					// four characters without their backslashes.
					if (int.TryParse(first, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out num)) {
						var ch = (char)num;
						return ch.ToString();
					} else {
						return first;
					}
				}
			});

			if (fieldReplaced) {
				containsFields = fieldReplaced;
			}

			return result;
		}

		/// <summary>
		/// Text supports digits, letters and special characters.<br/>
		/// This methods returns false if position is out of range (0 &lt;= position &lt;= text.Count) and index = -1.
		/// </summary>        
		public static bool TryGetIndexOfPreviousChar(SessionProfile sessionProfile, string text, int position, out int index)
		{
			// position counts the parts from SplitText, where an escape is one part. The method
			// returns true only when the part before position is a single character, and index is
			// then that character's offset in text. For "a\0020\b" the parts are a, \0020\ and b,
			// and position 3 gives -1 + 1 + 6 + 1 = 7.
			index = -1;
			int indexPos;
			List<string> list = GetManager(sessionProfile, false).GetList(text, out indexPos);
			if (position > 0 && position - 1 < list.Count) {
				if (list[position - 1].Length == 1) {
					for (int i = 0; i < position; i++) {
						index += list[i].Length;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// TextEntryManager is a manager for handling text entries for correct displaying.
		/// </summary>
		/// <param name="isTerms">Exaggerates terms details. Creates list for text entry which contains indexes as well.</param>
		public static TextEntryManager GetManager(SessionProfile sessionProfile, bool isTerms)
		{
			return new TextEntryManager(sessionProfile, isTerms);
		}

		/// <summary>
		/// Turns postfix terms back into infix text, using finish as a stack of partial strings
		/// with finishNum as its height. Operands are pushed, and each operator, bracket or
		/// function combines its top ArgsCount entries into one.
		/// </summary>
		class ArrayOfTerm2String
		{
			private List<FinImage> finish;
			private int finishNum;

			/// <summary>
			/// Wraps composed results (inc &gt; 0) in braces; / uses this for both sides and ^ for
			/// its exponent. Plain operands, brackets and calls have inc 0 and stay unwrapped.
			/// </summary>
			private void InvisBrackets(StringBuilder tstr, FinImage value)
			{
				if (value.inc > 0) {
					tstr.Append("{");
					tstr.Append(value.equ);
					tstr.Append("}");
				} else {
					tstr.Append(value.equ);
				}
			}

			/// <summary>
			/// Adds parentheses only to results flagged scob, which come from additive-style and
			/// unary operators.
			/// </summary>
			private void VisBrackets(StringBuilder tstr, FinImage value)
			{
				if (value.scob == true) {
					tstr.Append("(");
					tstr.Append(value.equ);
					tstr.Append(")");
				} else {
					tstr.Append(value.equ);
				}
			}

			private void Splitter(Term value)
			{
				StringBuilder tstr = new StringBuilder();
				switch (value.Type) {
					case TermType.Operator:
						if (value.ArgsCount == 2) {
							switch (value.Text) {
								case "*":
								case "†":
								case "&":
								case "|":
								case "¤":
									// Operands that are scob results get parentheses, so postfix a
									// b + c * gives (a+b)*c.
									VisBrackets(tstr, finish[finishNum - 2]);
									tstr.Append(value.Text);
									VisBrackets(tstr, finish[finishNum - 1]);
									finish[finishNum - 2] = new FinImage(tstr, false, value.Text);
									break;
								case "/":
									// Postfix a b + c / gives {a+b}/c.
									InvisBrackets(tstr, finish[finishNum - 2]);
									tstr.Append(value.Text);
									InvisBrackets(tstr, finish[finishNum - 1]);
									finish[finishNum - 2] = new FinImage(tstr, false, value.Text);
									break;
								case "^":
									// A base that is any composed result (prev set), a function
									// call included, is put in parentheses, so a b * 2 ^ gives
									// (a*b)^2.
									if (!finish[finishNum - 2].scob && (finish[finishNum - 2].prev != null)) {
										finish[finishNum - 2].scob = true;
									}
									VisBrackets(tstr, finish[finishNum - 2]);
									tstr.Append(value.Text);
									InvisBrackets(tstr, finish[finishNum - 1]);
									finish[finishNum - 2] = new FinImage(tstr, false, value.Text);
									break;
								case("-"):
								case("±"):
								case("∓"):
									// Only the right side is bracketed, so a b c + - gives a-(b+c)
									// while a b + c - gives a+b-c.
									tstr.Append(finish[finishNum - 2].equ);
									tstr.Append(value.Text);
									VisBrackets(tstr, finish[finishNum - 1]);
									finish[finishNum - 2] = new FinImage(tstr, true, value.Text);
									break;
								default:
									// Other binary operators join both sides unbracketed and mark
									// the result scob for later bracketing.
									tstr.Append(finish[finishNum - 2].equ);
									tstr.Append(value.Text);
									tstr.Append(finish[finishNum - 1].equ);
									finish[finishNum - 2] = new FinImage(tstr, true, value.Text);
									break;
							}
						} else if (value.ArgsCount == 1) {
							// ! follows its operand, while other unary operators come before it; a
							// scob operand is bracketed, giving -(a+b).
							if(value.Text == "!"){
								VisBrackets(tstr, finish[finishNum - 1]);
								tstr.Append(value.Text);
								finish[finishNum - 1] = new FinImage(tstr, true, value.Text);
							}else{
								tstr.Append(value.Text);
								VisBrackets(tstr, finish[finishNum - 1]);
								finish[finishNum - 1] = new FinImage(tstr, true, value.Text);
							}
						}
						break;
					case TermType.Bracket:
						// Explicit brackets wrap the top entry. A null prev and inc reset to 0
						// keep ^ and / from wrapping it again.
						tstr.Append("(");
						tstr.Append(finish[finishNum - 1].equ);
						tstr.Append(")");
						finish[finishNum - 1] = new FinImage(tstr, false, null);
						finish[finishNum - value.ArgsCount].inc = 0;
						break;
					case TermType.Function:
						// A call takes its ArgsCount arguments from the top of the stack, joins
						// them with the standard argument separator and stores the result in the
						// lowest of their slots.
						tstr.Append(value.Text);
						tstr.Append("(");
						tstr.Append(finish[finishNum - value.ArgsCount].equ);
						for (int i = 1; i < value.ArgsCount; ++i) {
							tstr.Append(GlobalProfile.ArgumentsSeparatorStandard);
							tstr.Append(finish[finishNum - value.ArgsCount + i].equ);
						}
						tstr.Append(")");
						finish[finishNum - value.ArgsCount] = new FinImage(tstr, false, value.Text);
						finish[finishNum - value.ArgsCount].inc = 0;
						break;
				}
			}

			public string Convert(IList<Term> value)
			{
				finishNum = 0;

				finish = new List<FinImage>();
				foreach (Term t in value) {
					if (t.Type == TermType.Operand) {
						// Reuses a slot above the height when the list already has one; otherwise
						// the list grows. Slots above finishNum keep old entries until they are
						// overwritten.
						if (finishNum == finish.Count)
							finish.Add(null);

						finish[finishNum++] = new FinImage(t.Text);
					} else {
						Splitter(t);
						// A term with n arguments leaves one result for n inputs, so unary and
						// bracket terms keep the height.
						finishNum -= t.ArgsCount - 1;
					}
				}
				// The one remaining entry is the whole expression.
				return finish[0].equ;
			}

			/// <summary>
			/// equ is the text, scob asks VisBrackets for parentheses, and prev is the operator or
			/// function that produced the entry. inc is 0 for plain operands and 1 for composed
			/// results.
			/// </summary>
			class FinImage
			{
				public int inc;
				public bool scob;
				public string equ;
				public string prev;

				public FinImage(string equ)
				{
					this.equ = equ;
					this.scob = false;
					this.inc = 0;
				}

				public FinImage(StringBuilder equ, bool scob, string prev)
				{
					this.equ = equ.ToString();
					this.scob = scob;
					this.prev = prev;
					this.inc++;
				}
			}
		}

		/// <summary>
		/// Supplies Term factories to the Conversion&lt;Term&gt; base, whose ToPostfix returns the
		/// terms as a stack.
		/// </summary>
		class String2ArrayOfTerm : Conversion<Term>
		{
			protected override Term CreateOperand(string value)
			{
				return new Term(value, TermType.Operand, 0);
			}

			protected override Term CreateOperator(string value, int child)
			{
				return new Term(value, TermType.Operator, child);
			}

			protected override Term CreateFunction(string value)
			{
				// Functions start with one argument; CreateFunction(prev, argsCount) rebuilds them
				// with the given count.
				return new Term(value, TermType.Function, 1);
			}

			protected override Term CreateBracket(string value)
			{
				return new Term(value, TermType.Bracket, 1);
			}

			protected override void PushFromStack(Term last)
			{
				// Terms whose text is { are never pushed to the result.
				if (last.Text != "{") {
					result.Push(last);
				}
			}

			protected override Term CreateFunction(Term prev, int argsCount)
			{
				return new Term(prev.Text, prev.Type, argsCount);
			}

			public static Term[] Convert(string value)
			{
				System.Collections.Generic.Stack<Term> st = new String2ArrayOfTerm().ToPostfix(ref value);
				Term[] result = new Term[st.Count];
				// Filling from the last slot down puts the bottom of the stack first, so the array
				// keeps push order.
				for (int i = result.Length - 1; i >= 0; i--) {
					result[i] = st.Pop();
				}
				return result;
			}
		}

		/// <summary>
		/// TextEntryManager is a manager for handling text entries for correct displaying.
		/// </summary>
		public class TextEntryManager
		{
			private readonly bool isTerms;
			private readonly SessionProfile sessionProfile;

			internal TextEntryManager(SessionProfile sessionProfile, bool isTerms)
			{
				this.isTerms = isTerms;
				this.sessionProfile = sessionProfile;
			}

			public List<string> GetList(string text, out int indexPos)
			{
				return SplitText(sessionProfile, text, out indexPos);
			}

			public TextEntryState GetFor(string text)
			{
				return GetFor(text, -1);
			}

			public TextEntryState GetFor(IPrimitive term, int cursorPos = -1)
			{
				return GetFor(term.Text, cursorPos);
			}

			public TextEntryState GetFor(string text, int cursorPos = -1)
			{
				int dummy;
				return new TextEntryState(GetList(text, out dummy), cursorPos);
			}

			/// <summary>
			/// Each patternSpecChar match starting at a backslash becomes one part, and every other
			/// character its own part. When isTerms is set and the text passes IsIndexSupported,
			/// indexPos is the character offset of the first decimal symbol, one less when the text
			/// starts with ' or ~, and otherwise -1.
			/// </summary>
			private List<string> SplitText(SessionProfile sessionProfile, string text, out int indexPos)
			{
				indexPos = -1;
				List<string> list = new List<string>();
				bool isFormula = isTerms && IsIndexSupported(sessionProfile, text);
				for (int i = 0; i < text.Length; i++) {
					if (text[i] == '\\') {
						var match = patternSpecChar.Match(text, i);
						// The match must begin exactly at i, because Match(text, i) can also find
						// one further along.
						if (match.Success && match.Index == i) {
							i += match.Value.Length - 1;
							list.Add(match.Value);
							continue;
						}
					}

					if (isFormula) {
						if ((indexPos == -1) && (sessionProfile.DecimalSymbol == text[i])) {
							indexPos = i;
							if (text.StartsWith("'") || text.StartsWith("~")) {
								indexPos--;
							}
						}
					}

					list.Add(text[i].ToString());
				}
				return list;
			}

			/// <summary>
			/// Holds the split parts. Remove and Insert edit the same list in place and return the
			/// joined text, while RemoveOnly edits without joining.
			/// </summary>
			public class TextEntryState
			{
				public List<string> Parts { get; }
				public bool IsText { get; set; }
				public int Count { get { return Parts.Count; } }

				/// <summary>
				/// True when a cursor is given, it is not on the last part, and the parts begin and
				/// end with a double quote. For "ab" the parts are ", a, b, ", and cursor 1 gives
				/// true.
				/// </summary>
				private static bool IsTextName(List<string> text, int watch1)
				{
					if (0 == text.Count || -1 == watch1 || watch1 == text.Count - 1) {
						return false;
					}
					return "\"" == text[0] && "\"" == text[text.Count - 1];
				}

				internal TextEntryState(List<string> list, int cursorPos)
				{
					this.Parts = list;
					// IsText stays false when no cursor is given.
					if (-1 < cursorPos) {
						IsText = IsTextName(this.Parts, cursorPos);
					}
				}

				public bool IsLetterOrDigit(int pos)
				{
					// Escape parts span several characters and never count as a letter or digit.
					if (Parts[pos].Length > 1) {
						return false;
					}
					return char.IsLetterOrDigit(Parts[pos], 0);
				}

				public string Remove(int pos, int length)
				{
					Parts.RemoveRange(pos, length);
					return string.Join(string.Empty, Parts.ToArray());
				}

				public void RemoveOnly(int pos, int length)
				{
					Parts.RemoveRange(pos, length);
				}

				public string Insert(int pos, string text)
				{
					Parts.Insert(pos, text);
					return string.Join(string.Empty, Parts.ToArray());
				}
			}
		}
	}
}
