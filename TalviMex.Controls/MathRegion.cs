using System.Collections.Generic;
using System.Drawing;

using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
	/// <summary>
	/// Formula region: one line of typed text in the form TermsConverter reads ("x:3", "x^2="),
	/// turned into terms for evaluation and storage. A trailing "=" asks for the result, numeric or,
	/// with Optimization Symbolic, symbolic; the result or the error text follows the line.
	/// </summary>
	public class MathRegion : RegionEvaluable, IRegionWithMath, IRegionWithEditableText, IRegionWithExtendedSearch
	{
		private string text = string.Empty;
		private int cursor;
		// The selection is this many characters before the caret.
		private int selectionLength;
		private Term[] result;
		private Term[] contract;
		private bool specCharsMode;
		private readonly ColorBrush errorBrush = new ColorBrush(TalviMexColors.ErrorEntry);
		private readonly ColorBrush selectionBrush = new ColorBrush(Color.FromArgb(100, TalviMexColors.Selection));

		// Measured by PrePainter: the widths of the typed text and of the result, the caret and
		// selection start offsets and the line height.
		private float textWidth;
		private float resultWidth;
		private float cursorX;
		private float selectionX;
		private float lineHeight;

		public MathRegion(SessionProfile sessionProfile) : base(sessionProfile)
		{
			PrePainter();
		}

		public MathRegion(MathRegion value) : base(value)
		{
			text = value.text;
			cursor = value.cursor;
			result = value.result;
			contract = value.contract;
			PrePainter();
		}

		public override RegionBase Clone()
		{
			return new MathRegion(this);
		}

		public override bool IsEmpty()
		{
			return text.Length == 0;
		}

		private bool AsksResult
		{
			get { return text.EndsWith("="); }
		}

		#region Terms

		/// <summary>
		/// Postfix terms: the input, then, when a result is asked for, the result (or the "#"
		/// placeholder) and "=", then any unit contract and "@", the form ReadMath builds.
		/// </summary>
		public override Term[] Terms
		{
			get
			{
				Term[] input;
				TryGetInput(out input);
				List<Term> terms = new List<Term>(input);
				if (AsksResult)
				{
					terms.AddRange(result ?? new Term[] { new Term("#", TermType.Operand, 0) });
					terms.Add(new Term("=", TermType.Operator, 2));
					if (contract != null)
					{
						terms.AddRange(contract);
						terms.Add(new Term("@", TermType.Operator, 2));
					}
				}
				return terms.ToArray();
			}
			set
			{
				Term[] input = value;
				bool asksResult = false;
				contract = null;
				result = null;
				if (input.Length > 2 && input[input.Length - 1] == new Term("@", TermType.Operator, 2))
				{
					Term[][] parts = Expression.Split(input, input.Length - 1);
					input = parts[0];
					if (!IsPlaceholder(parts[1]))
						contract = parts[1];
				}
				if (input.Length > 2 && input[input.Length - 1] == new Term("=", TermType.Operator, 2))
				{
					Term[][] parts = Expression.Split(input, input.Length - 1);
					input = parts[0];
					asksResult = true;
					if (!IsPlaceholder(parts[1]))
						result = parts[1];
				}
				text = (IsPlaceholder(input) ? string.Empty : TermsConverter.ToString(input)) + (asksResult ? "=" : string.Empty);
				cursor = text.Length;
				selectionLength = 0;
				PrePainter();
			}
		}

		private static bool IsPlaceholder(Term[] terms)
		{
			return terms.Length == 1 && terms[0].Text == "#";
		}

		/// <summary>
		/// The terms of the typed text without its trailing "="; false when the text is not one
		/// whole expression, and the text is then kept whole as a single operand.
		/// </summary>
		private bool TryGetInput(out Term[] input)
		{
			string value = AsksResult ? text.Substring(0, text.Length - 1) : text;
			if (value.Length == 0)
			{
				input = new Term[] { new Term("#", TermType.Operand, 0) };
				return true;
			}
			try
			{
				input = TermsConverter.ToTerms(value);
				// Every operator, function and bracket needs its arguments before it, and one
				// value must remain at the end.
				int depth = 0;
				foreach (Term term in input)
				{
					if (depth < term.ArgsCount)
					{
						depth = -1;
						break;
					}
					depth += 1 - term.ArgsCount;
				}
				if (depth == 1)
					return true;
			}
			catch
			{
			}
			input = new Term[] { new Term(value, TermType.Operand, 0) };
			return false;
		}

		#endregion Terms

		#region Evaluation

		/// <summary>
		/// Without "=" the input is preprocessed, so its ":" definitions enter the store, with this
		/// region's Optimization; with "=" its value is calculated for display. The definitions
		/// the store gained or changed, and the names it deleted, become Values and DeletedValues.
		/// </summary>
		public override void OnEvaluation(Store store)
		{
			result = null;
			Values.Clear();
			DeletedValues.Clear();
			Dictionary<Definition, Entry> before = new Dictionary<Definition, Entry>();
			foreach (Definition definition in store)
				before[definition] = definition.Result;
			int deleted = store.Deleted.Count;
			try
			{
				Term[] input;
				if (!TryGetInput(out input))
					throw new GeneralException(Errors.Syntax);
				if (!AsksResult)
				{
					OptimizationType optimization = store.Optimization;
					store.Optimization = Optimization;
					try
					{
						Decision.Preprocessing(input, ref store);
					}
					finally
					{
						store.Optimization = optimization;
					}
				}
				else
				{
					string action = store.Action;
					store.Action = "display";
					try
					{
						result = Optimization == OptimizationType.Symbolic
							? Decision.SymbolicCalculation(input, ref store)
							: Decision.NumericCalculation(input, ref store).obj.ToTerms();
					}
					finally
					{
						store.Action = action;
					}
				}
			}
			catch (GeneralException e)
			{
				ErrorId = e.ErrorId;
				throw;
			}
			finally
			{
				foreach (Definition definition in store)
				{
					Entry old;
					if (!before.TryGetValue(definition, out old) || !ReferenceEquals(old, definition.Result))
						Values.Add(new Definition(definition));
				}
				for (int i = deleted; i < store.Deleted.Count; i++)
					DeletedValues.Add(store.Deleted[i]);
				PrePainter();
			}
		}

		public override string ErrorText
		{
			get { return base.ErrorText; }
			set
			{
				base.ErrorText = value;
				PrePainter();
			}
		}

		#endregion Evaluation

		#region Input

		/// <summary>
		/// Text is inserted at the caret, in place of the selection; "=" asks for the numeric
		/// result and "==" for the symbolic one. SELECTALL selects the whole text, which any other
		/// input unselects. BACK and DELETE delete the selection or one character; LEFT, RIGHT,
		/// HOME and END move; other command words, spaces and control characters are ignored.
		/// </summary>
		public override void OnCommandSend(string value)
		{
			if (Description != null && Description.Focused)
			{
				base.OnCommandSend(value);
				return;
			}
			int selected = selectionLength;
			selectionLength = 0;
			switch (value)
			{
				case "SELECTALL":
					cursor = text.Length;
					selectionLength = text.Length;
					break;
				case "LEFT":
					if (cursor > 0)
						cursor--;
					break;
				case "RIGHT":
					if (cursor < text.Length)
						cursor++;
					break;
				case "HOME":
					cursor = 0;
					break;
				case "END":
					cursor = text.Length;
					break;
				case "\b":
				case "BACK":
					if (selected > 0)
						Edit(cursor - selected, selected, string.Empty);
					else if (cursor > 0)
						Edit(cursor - 1, 1, string.Empty);
					break;
				case "DELETE":
					if (selected > 0)
						Edit(cursor - selected, selected, string.Empty);
					else if (cursor < text.Length)
						Edit(cursor, 1, string.Empty);
					break;
				case "=":
				case "==":
					Optimization = value == "=" ? OptimizationType.Unoptimized : OptimizationType.Symbolic;
					Edit(cursor - selected, selected, "=");
					break;
				default:
					if (IsCommandOrSpace(value))
						break;
					if (specCharsMode && value.Length == 1)
						value = Worksheet.ToGreek(value[0]).ToString();
					Edit(cursor - selected, selected, value);
					break;
			}
			PrePainter();
			Invalidate();
		}

		private static bool IsCommandOrSpace(string value)
		{
			if (value.Trim().Length == 0)
				return true;
			if (value.Length < 2)
				return char.IsControl(value[0]);
			foreach (char c in value)
			{
				if (c < 'A' || c > 'Z')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces length characters at start; the old result no longer holds. A trailing "="
		/// asks for evaluation at once.
		/// </summary>
		private void Edit(int start, int length, string value)
		{
			text = text.Remove(start, length).Insert(start, value);
			cursor = start + value.Length;
			result = null;
			CreateHistoryStep("text");
			RequestEvaluation(AsksResult);
		}

		/// <summary>
		/// The selected text goes to the clipboard as Unicode text; without a selection, or while
		/// the description is focused, the base copies.
		/// </summary>
		public override bool Copy(IClipboardManager clipboard)
		{
			if (selectionLength == 0 || (Description != null && Description.Focused))
				return base.Copy(clipboard);
			clipboard.SetData(text.Substring(cursor - selectionLength, selectionLength), ContentFormats.UnicodeText);
			return true;
		}

		/// <summary>
		/// The clipboard's Unicode text, without line breaks, replaces the selection or goes in at
		/// the caret; false when the clipboard holds no text.
		/// </summary>
		public override bool Paste(IClipboardManager clipboard)
		{
			if (Description != null && Description.Focused)
				return base.Paste(clipboard);
			string value = clipboard.GetData(ContentFormats.UnicodeText) as string;
			if (string.IsNullOrEmpty(value))
				return false;
			int selected = selectionLength;
			selectionLength = 0;
			Edit(cursor - selected, selected, value.Replace("\r", string.Empty).Replace("\n", string.Empty));
			return true;
		}

		public override Rectangle CurrentCursorLocation
		{
			get
			{
				if (ShowDescription && Description.Focused)
					return base.CurrentCursorLocation;
				Rectangle inner = InnerBounds;
				return new Rectangle(
					inner.X - Location.X + RegionConstants.HorizontalMargin + (int)cursorX,
					inner.Y - Location.Y + RegionConstants.VerticalMargin,
					1,
					(int)lineHeight);
			}
		}

		#endregion Input

		#region Layout and painting

		private string ResultText
		{
			get { return AsksResult && result != null ? TermsConverter.ToString(result) : string.Empty; }
		}

		private FontInfo GetFont(TermFormat format)
		{
			return format.PrepareFont(SessionProfile, FontHeight);
		}

		private static IGraphics CreateMeasuringGraphics()
		{
			return TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(TalviMex.Drawing.Graphics.Specifics.CreateBitmap(1, 1));
		}

		private float Measure(IGraphics g, string value, TermFormat format)
		{
			if (value.Length == 0)
				return 0;
			return g.MeasureString(value, GetFont(format), int.MaxValue, StringOptions.GenericTypographic).Width;
		}

		/// <summary>
		/// The region is one line: the typed text, the result, and the error text after a gap,
		/// inside the margins.
		/// </summary>
		public override void PrePainter()
		{
			base.PrePainter();
			TermFormat format = SessionProfile.Drawing.DefaultTerm;
			using (IGraphics g = CreateMeasuringGraphics())
			{
				lineHeight = g.MeasureString("I", GetFont(format), int.MaxValue, StringOptions.GenericTypographic).Height;
				textWidth = Measure(g, text.Length > 0 ? text : "#", format);
				resultWidth = Measure(g, ResultText, SessionProfile.Drawing.Number);
				cursorX = Measure(g, text.Substring(0, cursor), format);
				selectionX = Measure(g, text.Substring(0, cursor - selectionLength), format);
				float width = textWidth + resultWidth;
				if (!string.IsNullOrEmpty(ErrorText))
					width += lineHeight + Measure(g, ErrorText, format);
				Size = new Size(
					(int)System.Math.Ceiling(width) + 2 * RegionConstants.HorizontalMargin,
					(int)System.Math.Ceiling(lineHeight) + 2 * RegionConstants.VerticalMargin);
			}
		}

		public override void OnPaint(PaintEventOptions e)
		{
			base.OnPaint(e);
			Rectangle inner = InnerBounds;
			float x = e.ClipRectangle.X + inner.X - Location.X;
			float y = e.ClipRectangle.Y + inner.Y - Location.Y;
			TermFormat format = SessionProfile.Drawing.DefaultTerm;
			bool editing = Focused && (Description == null || !Description.Focused);
			if (editing && selectionLength > 0)
				e.Graphics.FillRectangle(selectionBrush, x + selectionX, y, cursorX - selectionX, lineHeight);
			e.Graphics.DrawString(text, GetFont(format), format.Brush, x, y, int.MaxValue, StringOptions.GenericTypographic);
			e.Graphics.DrawString(ResultText, GetFont(SessionProfile.Drawing.Number), SessionProfile.Drawing.Number.Brush,
				x + textWidth, y, int.MaxValue, StringOptions.GenericTypographic);
			if (!string.IsNullOrEmpty(ErrorText))
				e.Graphics.DrawString(ErrorText, GetFont(format), errorBrush,
					x + textWidth + resultWidth + lineHeight, y, int.MaxValue, StringOptions.GenericTypographic);
			if (editing)
				e.Graphics.DrawLine(pen[0], x + cursorX, y, x + cursorX, y + lineHeight);
		}

		#endregion Layout and painting

		#region IRegionWithMath Members

		/// <summary>
		/// This region has no rename mode.
		/// </summary>
		public bool Rename
		{
			get { return false; }
		}

		public void StartRename()
		{
		}

		public void StopRename()
		{
		}

		public Store LastStore { get; set; }

		/// <summary>
		/// While on, typed Latin letters become the Greek letters on the same keys.
		/// </summary>
		public bool IsSpecCharsMode
		{
			get { return specCharsMode; }
		}

		public void SetSpecCharsMode(bool value)
		{
			specCharsMode = value;
		}

		/// <summary>
		/// A space after a plain word starts a text region with that word in this one's place.
		/// </summary>
		public bool TryConvertToText(ref string value, out RegionBase newRegion)
		{
			newRegion = null;
			if (text.Length == 0 || result != null || !IsWord(text)
				|| !Worksheet.TryGetRegionByTagName(SessionProfile, "text", out newRegion))
				return false;
			newRegion.Location = Location;
			value = text + value;
			return true;
		}

		private static bool IsWord(string value)
		{
			foreach (char c in value)
			{
				if (!char.IsLetter(c))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The name at the caret when the caret touches one, else the same as GetSideElements;
		/// null when the text is not an expression.
		/// </summary>
		public Term[] GetSelectedItems()
		{
			int start = cursor, end = cursor;
			while (start > 0 && char.IsLetterOrDigit(text[start - 1]))
				start--;
			while (end < text.Length && char.IsLetterOrDigit(text[end]))
				end++;
			if (end > start && char.IsLetter(text[start]))
				return new Term[] { new Term(text.Substring(start, end - start), TermType.Operand, 0) };
			return GetSideElements();
		}

		/// <summary>
		/// The input expression, or the right side of a definition; null when the text is not an
		/// expression.
		/// </summary>
		public Term[] GetSideElements()
		{
			Term[] input;
			if (!TryGetInput(out input))
				return null;
			if (input[input.Length - 1] == new Term(":", TermType.Operator, 2))
				return Expression.Split(input, input.Length - 1)[1];
			return input;
		}

		#endregion IRegionWithMath Members

		#region IRegionWithEditableText Members

		/// <summary>
		/// The typed text followed by the result.
		/// </summary>
		public string SerializedValue
		{
			get { return text + ResultText; }
		}

		public bool TryGetPreviousChar(out char letter)
		{
			letter = cursor > 0 ? text[cursor - 1] : '\0';
			return cursor > 0;
		}

		public bool SetPreviousChar(char letter)
		{
			if (cursor == 0)
				return false;
			Edit(cursor - 1, 1, letter.ToString());
			PrePainter();
			return true;
		}

		#endregion IRegionWithEditableText Members

		#region IRegionWithExtendedSearch Members

		/// <summary>
		/// Each match in SerializedValue, with its bounds on the line.
		/// </summary>
		public bool TrySearch(string value, MatchingOptions options, out List<ExtendedSearchEntry> entries)
		{
			entries = new List<ExtendedSearchEntry>();
			string line = SerializedValue;
			TermFormat format = SessionProfile.Drawing.DefaultTerm;
			using (IGraphics g = CreateMeasuringGraphics())
			{
				foreach (int index in options.ApplyRegex(line, value))
				{
					float x = Measure(g, line.Substring(0, index), format);
					entries.Add(new ExtendedSearchEntry(index, new RectangleF(x, 0, Measure(g, value, format), lineHeight)));
				}
			}
			return entries.Count > 0;
		}

		#endregion IRegionWithExtendedSearch Members
	}
}
