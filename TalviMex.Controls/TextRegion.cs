/*
 * The editable text region. The XML in xml is the source of truth: text is its plain text from
 * TextIterator, and data is the line layout built from it by PrePainter. Input goes through
 * OnCommandSend, which routes command strings to the cursor and selection handlers and types
 * anything else. SelectionRange uses -1, -1 for no selection. Copy and Paste move selections
 * through the clipboard as plain text and HTML, and TrySearch maps regex matches in the plain text
 * to rectangles in the layout.
 */
using TalviMex.Drawing;
using TalviMex.Manager;
using System;
using System.Collections.Generic;
using System.Drawing;
using Graphics = TalviMex.Drawing.Graphics;

namespace TalviMex.Controls
{
    public partial class TextRegion : RegionTranslatable, IRegionFormatable, IRegionWithEditableText, IRegionWithLineBreaks, IRegionsContainer, IRegionWithExtendedSearch, IRegionFormatableExtended
    {
        ColorPen blackPen = new ColorPen(Color.Black);
        /// <summary>
        /// Starts as one empty paragraph. Display options come from the session profile with the
        /// given defaults, and the initial font from the session's font settings.
        /// </summary>
        public TextRegion(SessionProfile sessionProfile) : base(sessionProfile)
        {
            this.lockObj = new object();

            this.text = string.Empty;
            this.xml = string.Format("<{0}><{1}></{1}></{0}>", "content", "p");

            this.bold = false;
            this.underline = false;
            this.italic = false;
            this.href = string.Empty;
            this.legacyFontName = Graphics.Specifics.GenericMonospace.Name;
            this.fontName = sessionProfile.FontName;
            this.lineHeight = 1;
            this.textAlignment = LineAlignment.Left;
            this.isBreakable = true;
            this.showAllCharacters = base.SessionProfile.GetBoolean("ShowAllCharacters", false);
            this.autoLists = base.SessionProfile.GetBoolean("AutoLists", true);
            this.autoEquations = base.SessionProfile.GetBoolean("AutoEquations", true);
            this.autoHorizontalRule = base.SessionProfile.GetBoolean("AutoHorizontalRule", true);
            this.autoPaste = base.SessionProfile.GetBoolean("AutoPaste", true);
            this.backColor = TalviMexColors.Background;
            this.textColor = TalviMexColors.RegularText;
            this.readOnly = false;
            this.initFontName = sessionProfile.FontName;
            this.initFontHeight = sessionProfile.Drawing.FontSize;

            Init();
        }

        /// <summary>
        /// Copies text, XML and formatting from value, but not its layout, so the copy is laid out
        /// on first paint. Init then puts the cursor at 0 with no selection.
        /// </summary>
        public TextRegion(TextRegion value) : base(value)
        {
            this.lockObj = new object();

            this.text = value.text;
            this.xml = value.xml;

            this.bold = value.Bold;
            this.underline = value.Underline;
            this.italic = value.Italic;
            this.href = value.href;
            this.legacyFontName = value.legacyFontName;
            this.fontName = value.FontName;
            this.CustomWidth = value.CustomWidth;
            this.lineHeight = value.lineHeight;
            this.textAlignment = value.textAlignment;
            this.isBreakable = value.isBreakable;
            this.showAllCharacters = value.showAllCharacters;
            this.autoLists = value.autoLists;
            this.autoEquations = value.autoEquations;
            this.autoHorizontalRule = value.autoHorizontalRule;
            this.autoPaste = value.autoPaste;
            this.backColor = value.backColor;
            this.textColor = value.textColor;
            this.readOnly = value.readOnly;
            this.initFontName = value.initFontName;
            this.initFontHeight = value.initFontHeight;

            Init();
        }

        private void Init()
        {
            // The initial font style combines the bold, italic and underline flags, so a copied
            // region keeps the source's style in its default stylesheet.
            this.initFontStyle = (bold ? FontfaceStyle.Bold : FontfaceStyle.Regular) | (italic ? FontfaceStyle.Italic : FontfaceStyle.Regular) | (underline ? FontfaceStyle.Underline : FontfaceStyle.Regular);
            this.cursor = new CursorInfo(this);
            this.isclicked = false;
            this.cursorPosition = 0;
            this.SelectionRange = new int[] { -1, -1 };
        }

        internal SessionProfile GetSessionProfile()
        {
            return SessionProfile;
        }
        
        public override void OnCommandSend(string value)
        {
            // Null or empty input does nothing.
            if (string.IsNullOrEmpty(value))
                return;
            try
            {
                if (this.data != null)
                {
                    // Before any layout exists these handlers are skipped and all input is
                    // inserted as text. Value is passed by ref because a tab can come back as "\t"
                    // to be typed.
                    if (TryInsertSelectionChange(ref value))
                        return;

                    var textManager = TermsConverter.GetManager(SessionProfile, false);

                    // Word moves test characters on a text state made from the current plain text.
                    var currentState = textManager.GetFor(Text);

                    if (TryInsertCursorChangeWithSelection(currentState, value))
                        return;

                    if (TryInsertCursorChange(currentState, value))
                        return;
                }
                InsertManager(value);
            }
            finally
            {
                // The drag anchor is reset to the caret and a repaint queued even when a handler
                // throws.
                this.tw = this.CursorPosition;
                Invalidate();
            }
        }

        /// <summary>
        /// Returns null when there is no selection. Every entry that overlaps the selection is
        /// added as a whole, as encoded text, so a selection starting inside an entry includes all
        /// of it. Region entries are left out when excludeRegions is set.
        /// </summary>
        private string GetSelectedText(bool excludeRegions)
        {
            if (this.SelectionRange[0] == -1 && this.SelectionRange[1] == -1)
                return null;
            var result = string.Empty;
            foreach (LineEntry line in GetLines())
            {
                var enumerator = line.GetXmlEnumerator();
                while (enumerator.MoveNext())
                {
                    WordEntry entry = enumerator.Current;
                    if (excludeRegions && entry.Type == WordType.Region)
                        continue;
                    if ((enumerator.CursorPosition + entry.Length <= this.SelectionRange[0]) || (enumerator.CursorPosition >= this.SelectionRange[1]))
                        continue;
                    result += entry.EncodedText;
                }
            }

            // prevent redundant carriage return symbols in target selection
            result = result.Replace("\r", System.Environment.NewLine);
            return result;
        }

        private string GetSelectedHtml()
        {
            if (this.SelectionRange[0] == -1 && this.SelectionRange[1] == -1)
                return null;
            // cut off the parts outside the selection
            var countOfSelectedText = this.data.Count;

            // The tail is cut before the head, so the selection start still refers to the same XML
            // position. For example, with 20 positions and selection [5,9], [9,20] is removed
            // first and then [0,5], leaving 4 positions. The content root tags are stripped from
            // the result.
            var tailCutter = DeleteRangeIterator.Proceed(this, this.Xml, this.SelectionRange[1], countOfSelectedText);
            var headCutter = DeleteRangeIterator.Proceed(this, tailCutter.Xml, 0, this.SelectionRange[0]);
            var htmlSimplifier = new SimplificationIterator(headCutter.Xml, false);
            htmlSimplifier.Proceed();

            return htmlSimplifier.Xml.Replace(string.Format("<{0}>", "content"), string.Empty).Replace(string.Format("</{0}>", "content"), string.Empty);
        }

        private List<LineEntry> GetLines()
        {
            // An empty list before the first layout makes every loop over lines a no-op.
            if (this.data == null)
                return new List<LineEntry>();
            return this.data.Lines;
        }

        /// <summary>
        /// Copies selected text into clipboard manager
        /// </summary>
        /// <param name="clipboard">The <see cref="IClipboardManager"/></param>
        /// <returns>True if copied otherwise false</returns>
        public override bool Copy(IClipboardManager clipboard)
        {
            if (this.SelectionRange[0] == -1)
                return false;

            // The plain text leaves region entries out, while the HTML keeps the full selected
            // markup.
            var selectedText = GetSelectedText(true);
            var htmlFragment = ClipboardHelper.CreateHtmlFragmet(GetSelectedHtml());

            clipboard.SetData(new object[] { selectedText, htmlFragment }, new string[] { ContentFormats.UnicodeText, ContentFormats.Html });

            return true;
        }

        /// <summary>
        /// Pastes selected text from clipboard manager
        /// </summary>
        /// <param name="clipboard">The <see cref="IClipboardManager"/></param>
        /// <returns>True if pasted otherwise false</returns>
        public override bool Paste(IClipboardManager clipboard)
        {
            // Paste tries, in order, HTML from the clipboard when supported, then a math region
            // when AutoPaste is on and the pasted expression has more than one term, then plain
            // text.
            if (TextImpl.IsHtmlSupported)
            {
                string htmlSource;
                var htmlFragment = (string)clipboard.GetData(ContentFormats.Html);
                if (!string.IsNullOrEmpty(htmlFragment) && ClipboardHelper.TryExtractHtmlFragment(htmlFragment, out htmlSource))
                {
                    // Pasted HTML gets a content root and is simplified before being inserted at
                    // the cursor.
                    var simplification = new SimplificationIterator(string.Format("<{0}>{1}</{0}>", "content", htmlSource), true);
                    simplification.Proceed();
                    var htmlInsertionIterator = new InsertHtml(simplification.Xml, base.SessionProfile);
                    var insertIterator = new InsertIntoIterator(this, this.Xml, htmlInsertionIterator, false, this.CursorPosition);
                    insertIterator.Proceed();
                    ApplyIteratorResult(insertIterator, false);
                    return true;
                }
            }

            RegionBase region = null;

            if (this.AutoPaste && Worksheet.TryGetRegionByTagName(base.SessionProfile, "math", out region) && region is RegionEvaluable)
            {
                region.Parent = this.Parent;
                if (region.Paste(clipboard) && ((RegionEvaluable)region).Terms.Length > 1)
                {
                    region.Focused = true;
                    var newValue = base.Children.Add(region);
                    // The placeholder text for the new child region is fed through OnCommandSend
                    // so it is inserted at the cursor.
                    this.OnCommandSend(newValue);
                    return true;
                }
            }

            var textData = (string)clipboard.GetData(ContentFormats.UnicodeText);

            if (string.IsNullOrEmpty(textData))
                return false;

            // Plain text goes through command dispatch and then insertion like typed input.
            OnCommandSend(textData);
            return true;
        }

        public override RegionSelectionStatus GetSelectionStatus()
        {
            // Region entries count here, so a selection holding only a region still reports a
            // fragment.
            if (!string.IsNullOrEmpty(this.GetSelectedText(false)))
                return RegionSelectionStatus.Fragment;
            return RegionSelectionStatus.None;
        }

        string IRegionWithEditableText.SerializedValue { get { return this.ToString(); } }

        /// <summary>
        /// Gets the LineBreaks list. Is used for text layout only
        /// </summary>
        /// <returns>LineBreaks list</returns>
        public ParallelList<int> LineBreaks { get { return this.data != null ? this.data.linesVerticalLocation : new ParallelList<int>(); } }

        /// <summary>
        /// Gets the previous symbol. Is used for Auto-list recognition
        /// </summary>
        /// <param name="letter">the symbol</param>
        /// <returns>True if the symbol found otherwise false</returns>
        bool IRegionWithEditableText.TryGetPreviousChar(out char letter)
        {
            int index;
            // Text has no field codes, so the layout position is corrected before it is used as an
            // index into Text.
            if (TermsConverter.TryGetIndexOfPreviousChar(SessionProfile, Text, GetCorrectedCursorPosition(CursorPosition), out index))
            {
                letter = Text[index];
                return true;
            }
            letter = default(char);
            return false;
        }

        /// <summary>
        /// Sets the previous symbol. Is used for Auto-list recognition
        /// </summary>
        /// <param name="letter">the symbol</param>
        /// <returns>True if the specified symbol was setted otherwise false</returns>
        bool IRegionWithEditableText.SetPreviousChar(char letter)
        {
            int index;
            if (TermsConverter.TryGetIndexOfPreviousChar(SessionProfile, Text, CursorPosition, out index))
            {
                // Replaces the one position before the cursor with letter. The length is
                // unchanged, so the cursor stays after the new character.
                var iterator = DeleteRangeIterator.Proceed(this, this.Xml, this.CursorPosition - 1, this.CursorPosition);
                var iterator2 = new InsertIntoIterator(this, iterator.Xml, new InsertText(letter.ToString()), false, this.CursorPosition - 1);
                iterator2.Proceed();
                ApplyIteratorResult(iterator2, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds occurrences of the specified string and provides extended information about the matches
        /// </summary>
        /// <param name="value">Information</param>
        /// <param name="options">How the Search operation is performed</param>
        /// <param name="entries">Bounds of occurrenced values</param>
        /// <returns>True if found otherwise false</returns>
        public bool TrySearch(string value, MatchingOptions options, out List<ExtendedSearchEntry> entries)
        {
            if (this.data == null)
            {
                entries = null;
                return false;
            }

            var g = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));

            // Matches are searched in plain text built fresh from xml, so offsets are plain-text
            // offsets.
            var text = (new TextIterator(this.xml)).Proceed(base.SessionProfile).Text;
            var indxs = options.ApplyRegex(text, value);
            entries = new List<ExtendedSearchEntry>();

            var i = 0;
            var count = indxs.Count;
            lock (this.lockObj)
            {
                foreach (var line in GetLines())
                {
                    var enumerator = line.GetXmlEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var entry = enumerator.Current;
                        // Subtracting the field correction turns the entry start into a plain-text
                        // offset comparable with the match indices.
                        var correctCP = enumerator.CursorPosition - entry.FieldsCorrection;
                        // Skips matches that end at or before this entry's start. i is never
                        // reset, so matches are consumed in list order across all entries and
                        // lines.
                        for (; i < indxs.Count && correctCP >= indxs[i] + value.Length; i++)
                        { }
                        for (int j = i; j < count; j++)
                        {
                            // s and t are the match start and end relative to the entry, then
                            // clamped to its decoded text. For example, an entry at 10 holding
                            // "hello" with a match at 12 of length 2 gives s = 2 and t = 4. "hell"
                            // and "ll" are measured, and the box starts at X + width - textWidth +
                            // 2.
                            var s = indxs[j] - correctCP;
                            var t = indxs[j] + value.Length - correctCP;
                            // A match lying wholly before or after this entry ends the scan for
                            // this entry; later matches lie further right.
                            if (t < 0 || s >= entry.Length)
                                break;

                            var decoded = enumerator.Current.DecodedText;
                            if (s < 0)
                                s = 0;
                            if (t > decoded.Length)
                                t = decoded.Length;

                            float width, textWidth;
                            if (s == 0 && t == decoded.Length)
                                width = textWidth = enumerator.Width;
                            else
                            {
                                var substr = decoded.Substring(0, t);
                                width = g.MeasureString(substr, enumerator.Current.FontMeta.Font, int.MaxValue, StringOptions.GenericTypographic).Width;
                                substr = decoded.Substring(s, t - s);
                                textWidth = g.MeasureString(substr, enumerator.Current.FontMeta.Font, int.MaxValue, StringOptions.GenericTypographic).Width;
                            }
                            var location = new RectangleF(enumerator.Location.X + width - textWidth + 2, enumerator.Location.Y, textWidth, entry.Size.Height);
                            entries.Add(new ExtendedSearchEntry(indxs[j], location));
                        }
                    }
                }
            }

            // True when the text had any match, even if none fell on a laid-out entry.
            return count > 0;
        }
    }
}
