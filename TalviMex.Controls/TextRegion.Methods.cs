/*
 * Editing, storage and formatting commands for the region. Input arrives as command strings (UP,
 * DOWN, SELECTALL, DELETE, BACK, CUT, LEFT, CLEFT, SLEFT, HOME, END and others) and is offered to
 * TryInsertSelectionChange, TryInsertCursorChangeWithSelection and TryInsertCursorChange in that
 * order, with anything left over typed through InsertManager. Each edit rewrites the XML through
 * iterators (DeleteRangeIterator, InsertIntoIterator, FormatIterator) followed by a
 * SimplificationIterator, then assigns Xml, which can record a history step, and rebuilds the
 * layout with PrePainter. ToXml and FromXml save and load the per-language XML, with FromXml also
 * turning older stored paragraphs and line settings into styled markup.
 */
using TalviMex.Drawing;
using TalviMex.Manager;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        /// <summary>
        /// Turns each newline form into an empty br element so legacy plain text becomes XML line
        /// breaks. Environment.NewLine is replaced first, so where it is "\r\n" the pair gives one
        /// br rather than two.
        /// </summary>
        private static
        string XmlModifier(string value)
        {
            var breakline = string.Format("<{0} />", "br");
            return value.Replace(System.Environment.NewLine, breakline).Replace("\n", breakline).Replace("\r", breakline);
        }

        public override RegionBase Clone()
        {
            return new TextRegion(this);
        }

        public override string ToString()
        {
            // Trailing '\n' characters of the plain text are not part of the string value.
            return this.text.TrimEnd('\n');
        }

        public override HistoryStepBase GetHistoryStep()
        {
            return new HistoryStepTextRegion(this);
        }

        /// <summary>
        /// Properties are written only when the storage allows it. The width is written only when
        /// positive, and the font family and size only for regions that are not integrated. The
        /// translation for the parsing language is then copied node by node into the writer under
        /// the worksheet's default namespace. When no translation exists, nothing is written before
        /// base.ToXml.
        /// </summary>
        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            if (storage.Properties.IsWritable)
            {
                if (this.CustomWidth > 0)
                    storage.Properties.SetInt32("width", this.CustomWidth);
                if (!this.IsIntegratedRegion)
                {
                    storage.Properties.SetString("fontFamily", this.initFontName);
                    storage.Properties.SetSingle("fontSize", this.initFontHeight);
                }
            }

            var writer = storage.GetXmlWriter();
            var nameTable = new NameTable();
            var namespaceManager = new XmlNamespaceManager(nameTable);
            namespaceManager.AddNamespace(string.Empty, "http://talvimex.info/schemas/worksheet/1.0");
            var parser = new XmlParserContext(nameTable, namespaceManager, writer.XmlLang, writer.XmlSpace);
            // Fragment conformance lets a value with several top-level nodes be copied, and
            // keeping whitespace preserves the spaces between words.
            var settings = new XmlReaderSettings { IgnoreWhitespace = false, ConformanceLevel = ConformanceLevel.Fragment };
            object value = null;
            ChildrenRegionsList children = null;
            if (this.GetTranslation(parsingContext.Language, out value, out children))
            {
                using (var strReader = new System.IO.StringReader(value.ToString()))
                using (var storageReader = XmlReader.Create(strReader, settings, parser))
                    writer.WriteNode(storageReader, false);
            }
            base.ToXml(storage, parsingContext);
        }

        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            // Content stored by versions below this one goes through the legacy paragraph
            // conversion further down.
            var LEGACY_MAX_CURSOR_OFFSET = new Version(0, 99, 7632, int.MaxValue);

            if (storage.Properties.ContainsKey("width"))
                CustomWidth = (int)storage.Properties.GetSingle("width");
            if (storage.Properties.ContainsKey("fontFamily"))
                this.initFontName = storage.Properties.GetString("fontFamily");
            if (storage.Properties.ContainsKey("backColor"))
                this.backColor = Graphics.GetColorByName(storage.Properties.GetString("backColor"));
            if (storage.Properties.ContainsKey("fontSize"))
                this.initFontHeight = storage.Properties.GetSingle("fontSize");
            if (storage.Properties.ContainsKey("readOnly"))
                this.readOnly = storage.Properties.GetBoolean("readOnly");
            if (storage.Properties.ContainsKey("styles"))
                this.styles = storage.Properties.GetString("styles");

            var interval = 0F;
            if (storage.Properties.ContainsKey("interval"))
                interval = storage.Properties.GetSingle("interval");

            var alignment = -1;
            if (storage.Properties.ContainsKey("alignment"))
                alignment = storage.Properties.GetInt32("alignment");

            // The language key defaults to the session's current language and is upper-cased
            // before use.
            var selectedLang = storage.Properties.GetString("lang", parsingContext.SessionProfile.CurrentLanguage.Abbr).ToUpper();

            string xml = storage.GetXmlString().Trim();

            string styleToAppend = string.Empty;

            // The stored interval is truncated to int and looked up in the table. Values missing
            // from the table add no line-height rule. For example, an interval of 3 adds
            // "line-height: 1.5em; ".
            if (interval != 0)
            {
                float val; //custom styles
                var lineHeights = new Dictionary<int, float>
                {
                    { 0, 1F    }, // single
                    { 1, 1.15F }, // user defined
                    { 2, 1.15F }, // space 1,15
                    { 3, 1.5F  }, // space 1,5
                    { 5, 1.5F  }, // double
                    { 10, 2F   }, // space 2
                    { 15, 2.5F }, // space 2,5
                    { 25, 3F   } // space 3
                };
                //styles
                if (lineHeights.TryGetValue((int)interval, out val))
                {

                    // Invariant culture keeps the decimal point as a dot, so 1.15 is never written
                    // with a comma.
                    styleToAppend += string.Format("{0}: {1}em; ", "line-height", val.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            if (alignment != -1)
            {
                string alignmentString = string.Empty;
                switch ((LineAlignment)alignment)
                {
                    case LineAlignment.Left:
                        alignmentString = "left";
                        break;
                    case LineAlignment.Right:
                        alignmentString = "right";
                        break;
                    case LineAlignment.Center:
                        alignmentString = "center";
                        break;
                    case LineAlignment.Justify:
                        alignmentString = "justify";
                        break;
                }

                styleToAppend += string.Format("{0}: {1}; ", "text-align", alignmentString);
            }
            // Removes the trailing space left by the last "; ".
            styleToAppend = styleToAppend.TrimEnd();
            if (!string.IsNullOrEmpty(styleToAppend))
            {
                // Replace changes every occurrence: if any paragraph already has a style
                // attribute, the new rules are put at the front of each such attribute. Otherwise
                // every "<p" gets a new style attribute.
                if (xml.IndexOf("<p style=\"") != -1)
                {
                    xml = xml.Replace("<p style=\"", string.Format("<p style=\"{0} ", styleToAppend));
                }
                else
                {
                    xml = xml.Replace("<p", string.Format("<p style=\"{0}\"", styleToAppend));
                }
            }

            // The legacy form is one p element whose attributes (bold, underline, italic,
            // font-name or fontName, href, build-in) carry the formatting and whose body is the
            // text.
            if (parsingContext.Version < LEGACY_MAX_CURSOR_OFFSET) //compatibility with old storage version (TextRegion), CursorPosition-1
            {
                using (var reader = new System.IO.StringReader(xml))
                using (var nreader = XmlReader.Create(reader, new XmlReaderSettings { IgnoreWhitespace = false }))
                {

                    if (nreader.Read() && nreader.NodeType == XmlNodeType.Element && nreader.Name == "p")
                    {
                        var href = string.Empty;
                        #region getting basic properties
                        var font_name = this.legacyFontName;
                        var boldv = false;
                        var underlinev = false;
                        var italicv = false;
                        var builIn = false;

                        if (!string.IsNullOrEmpty(nreader.GetAttribute("bold")))
                            boldv = Convert.ToBoolean(nreader.GetAttribute("bold"));
                        if (!string.IsNullOrEmpty(nreader.GetAttribute("underline")))
                            underlinev = Convert.ToBoolean(nreader.GetAttribute("underline"));
                        if (!string.IsNullOrEmpty(nreader.GetAttribute("italic")))
                            italicv = Convert.ToBoolean(nreader.GetAttribute("italic"));

                        if (!string.IsNullOrEmpty(nreader.GetAttribute("font-name")))
                        {
                            font_name = nreader.GetAttribute("font-name");
                        }
                        else if (!string.IsNullOrEmpty(nreader.GetAttribute("fontName")))
                        {
                            font_name = nreader.GetAttribute("fontName");
                        }
                        if (!string.IsNullOrEmpty(nreader.GetAttribute("href")))
                            href = nreader.GetAttribute("href");
                        if (!string.IsNullOrEmpty(nreader.GetAttribute("build-in")))
                            builIn = Convert.ToBoolean(nreader.GetAttribute("build-in"));
                        #endregion
                        // The body is cut out between the first '>' and the last '<'. For example,
                        // "<p bold=\"true\">x</p>" becomes "x". The tail is removed first, so
                        // index i still points into the unchanged head.
                        int i = xml.IndexOf(">");
                        int j = xml.LastIndexOf("<");
                        xml = xml.Remove(j);
                        xml = xml.Remove(0, i + 1);
                        // For build-in content the body is an integer index into the current
                        // language's StringsMathBookContent list; otherwise its newlines become br
                        // elements.
                        if (builIn)
                            xml = base.SessionProfile.CurrentLanguage.StringsMathBookContent[Convert.ToInt32(xml)];
                        else
                            xml = XmlModifier(xml);
                        #region styling
                        string styling = string.Empty;
                        // Region-level formatting is turned into styles only for regions that are
                        // not integrated. Font size is added only when it differs from the session
                        // default, and colors only when they are set and differ from the default
                        // text and background colors.
                        if (!this.IsIntegratedRegion)
                        {
                            if (boldv)
                                styling += string.Format("{0}: {1}; ", "font-weight", "bold");
                            if (italicv)
                                styling += string.Format("{0}: {1}; ", "font-style", "italic");
                            if (underlinev)
                                styling += string.Format("{0}: {1}; ", "text-decoration", "underline");
                            if (!string.IsNullOrEmpty(font_name))
                                styling += string.Format("{0}: {1}; ", "font-family", font_name);
                            if (this.initFontHeight != base.SessionProfile.Drawing.FontSize)
                                styling += string.Format("{0}: {1}px; ", "font-size", this.initFontHeight);
                            if (!this.TextColor.IsEmpty)
                                if (this.TextColor.ToArgb() != TalviMexColors.RegularText.ToArgb())
                                    styling += string.Format("{0}: {1}; ", "color", Graphics.ColorToWebColor(this.TextColor));
                            if (!this.BackColor.IsEmpty)
                                if (this.BackColor.ToArgb() != TalviMexColors.Background.ToArgb())
                                    styling += string.Format("{0}: {1}; ", "background-color", Graphics.ColorToWebColor(this.BackColor));
                        }
                        styling += styleToAppend;
                        // The href is escaped with SecurityElement.Escape so quotes and angle
                        // brackets cannot end the attribute, and the link wraps the text inside
                        // the paragraph.
                        if (!string.IsNullOrEmpty(href))
                            xml = string.Format("<{2} {3}=\"{0}\">{1}</{2}>", System.Security.SecurityElement.Escape(href), xml, "a", "href");
                        if (!string.IsNullOrEmpty(styling))
                            xml = string.Format("<{2} {3}=\"{0}\">{1}</{2}>", styling.Trim(), xml, "p", "style");
                        else
                            xml = string.Format("<{1}>{0}</{1}>", xml, "p");
                        #endregion
                    }
                }
            }

            // Stored content is always kept with a content root, the same shape the constructor
            // and LanguageChange use.
            if (!xml.StartsWith("<content"))
                xml = string.Format("<{0}>{1}</{0}>", "content", xml);
            // Stored for the selected language before base.FromXml runs.
            SetTranslationValue(xml, selectedLang);

            base.FromXml(storage, parsingContext);
        }

        /// <summary>
        /// Returns true when the input was used as a paragraph formatting change. Tab without shift
        /// adds 15 to left padding when there is a selection or the input is not from the keyboard
        /// and the cursor is not at a paragraph start, or adds 15 to the indent at a paragraph
        /// start. Otherwise it becomes a literal "\t" and returns false so it is typed. Shift-tab
        /// or BTAB takes 15 back off the same values and is consumed even when nothing changes.
        /// </summary>
        internal bool TryHandleTab(ref string ins, bool shiftPressed, bool keyboard)
        {
            if (!shiftPressed && (ins == "\t" || ins == "TAB"))
            {
                // Each of these property assignments calls FormatAtCursor, so the XML is rewritten
                // and laid out again.
                if (this.SelectionRange[0] != -1 || (!keyboard && !this.cursor.IsParagraphStart))
                    this.PaddingLeft += 15;
                else if (this.cursor.IsParagraphStart)
                    this.TextIndent += 15;
                else
                {
                    ins = "\t";
                    return false;
                }
            }
            else if (shiftPressed && (ins == "\t" || ins == "TAB") || ins == "BTAB")
            {
                // Left padding and indent are only lowered while above 0, so repeated shift-tabs
                // stop at 0.
                if (this.SelectionRange[0] != -1 || (!keyboard && !this.cursor.IsParagraphStart))
                    this.PaddingLeft -= this.PaddingLeft > 0 ? 15 : 0;
                else if (this.cursor.IsParagraphStart && this.TextIndent > 0)
                    this.TextIndent -= 15;
                else if (this.cursor.IsParagraphStart && this.PaddingLeft > 0)
                    this.PaddingLeft -= 15;
            }
            else if (this.cursor.IsParagraphStart && ins == "\u0008" && string.IsNullOrEmpty(this.cursor.ListItem) && this.SelectionRange[0] == -1)
            {
                // Backspace at a paragraph start without a list marker or selection undoes one
                // layout step per press, in this order: right padding, right alignment (also
                // clearing indent and left padding), indent, left padding, center alignment. Only
                // when none applies does it return false, so the character is deleted.
                if (this.PaddingRight > 0)
                    this.PaddingRight = 0;
                else if (this.TextAlignment == LineAlignment.Right)
                {
                    this.TextAlignment = LineAlignment.Left;
                    this.TextIndent = 0;
                    this.PaddingLeft = 0;
                }
                else if (this.TextIndent > 0)
                    this.TextIndent = 0;
                else if (this.PaddingLeft > 0)
                    this.PaddingLeft = 0;
                else if (this.TextAlignment == LineAlignment.Center)
                    this.TextAlignment = LineAlignment.Left;
                else
                    return false;
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Handles commands that change the selection or delete. Returns false for anything else so
        /// the caller tries cursor moves and then insertion; a tab to be typed comes back as "\t".
        /// </summary>
        private bool TryInsertSelectionChange(ref string ins)
        {
            if (ins == "\u001B")
            {
                // Escape only clears the selection.
                this.SelectionRange[0] = this.SelectionRange[1] = -1;
            }
            else if (ins == "UP")
            {
                // The CursorPosition setter ends in CursorInfo.Set, which overwrites previousX
                // with the new caret x. Restoring it keeps the original column, so repeated UP or
                // DOWN across a short line returns to that column on longer lines.
                var px = this.previousX;
                this.CursorPosition = this.MousePlaceByLine(this.previousX, this.cursor.LineIndex - 1);
                this.previousX = px;
                this.SelectionRange[0] = this.SelectionRange[1] = -1;
            }
            else if (ins == "DOWN")
            {
                var px = this.previousX;
                this.CursorPosition = this.MousePlaceByLine(this.previousX, this.cursor.LineIndex + 1);
                this.previousX = px;
                this.SelectionRange[0] = this.SelectionRange[1] = -1;
            }
            else if (ins == "SELECTALL")
            {
                // Selects every position from 0 to the end of the layout.
                this.SelectionRange = new int[] { 0, this.data.Count };
            }
            else if (TryHandleTab(ref ins, GlobalProfile.IsShiftKeyPressed, true))
            {
            }
            else if (ins == "DELETE" || ins == "\u0008" || ins == "BACK" || ins == "CUT")
            {
                // The position count is saved so backspace can move the cursor by the change. A
                // selection is removed first, and its start becomes the cursor. Without one,
                // backspace deletes the position before the cursor and DELETE the one at it. CUT
                // with nothing selected does nothing.
                var count = this.data.Count;
                var back = false;

                var iterator = DeleteRangeIterator.Proceed(this, this.Xml, this.SelectionRange[0], this.SelectionRange[1]);

                if (iterator.Success)
                {
                    this.CursorPosition = this.SelectionRange[0];
                    this.SelectionRange[0] = this.SelectionRange[1] = -1;
                }
                else if (ins == "\u0008" || ins == "BACK")
                {
                    iterator = DeleteRangeIterator.Proceed(this, this.Xml, this.CursorPosition - 1);
                    back = iterator.Success;
                }
                else if (ins == "DELETE")
                {
                    iterator = DeleteRangeIterator.Proceed(this, this.Xml, this.CursorPosition);
                }

                if (iterator.Success)
                {

                    ApplyIteratorResult(iterator, true);
                    // Runs after ApplyIteratorResult has rebuilt the layout, so data.Count is the
                    // new count. For example, 20 before and 19 after moves the cursor one position
                    // back.
                    if (back)
                        this.CursorPosition += this.data.Count - count;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ctrl+Shift+Left and Right extend the selection by words, using IsLetterOrDigit on the
        /// text state. For example, with text "ab cd", the cursor at 5 and no selection, SLEFT
        /// steps to 4, moves the start back over "c" to 3 and stops at the space. The end then
        /// scans forward from 4 to 5. The selection is [3,5] and the cursor goes to 3. SRIGHT works
        /// the same way forward and puts the cursor at the selection end.
        /// </summary>
        private bool TryInsertCursorChangeWithSelection(TermsConverter.TextEntryManager.TextEntryState value, string ins)
        {
            var count = this.data.Count;
            var currentCursorPosition = this.CursorPosition;

            if (ins == "SLEFT") //ctr + shift + left arrow
            {
                if (count > 0 && currentCursorPosition > 0)
                {
                    currentCursorPosition--;
                    this.SelectionRange[0] = currentCursorPosition;
                }
                if (this.SelectionRange[0] == -1)
                    this.SelectionRange[0] = currentCursorPosition;
                while (this.SelectionRange[0] > 0)
                {
                    if (!value.IsLetterOrDigit(this.SelectionRange[0] - 1))
                        break;
                    this.SelectionRange[0]--;
                }
                if (this.SelectionRange[1] == -1)
                {
                    this.SelectionRange[1] = currentCursorPosition;
                    while (this.SelectionRange[1] < count)
                    {
                        this.SelectionRange[1]++;
                        if (!value.IsLetterOrDigit(this.SelectionRange[1] - 1))
                            break;
                    }
                }
                currentCursorPosition = this.SelectionRange[0];
            }
            else if (ins == "SRIGHT") //ctr + shift + right arrow
            {
                // The end moves only while a position is left to the right, so the cursor never
                // passes count.
                if (count > currentCursorPosition)
                {
                    currentCursorPosition++;
                    this.SelectionRange[1] = currentCursorPosition;
                }
                if (this.SelectionRange[0] == -1)
                {
                    this.SelectionRange[0] = currentCursorPosition;
                    while (this.SelectionRange[0] > 0)
                    {
                        if (!value.IsLetterOrDigit(this.SelectionRange[0] - 1))
                            break;
                        this.SelectionRange[0]--;
                    }
                }
                if (this.SelectionRange[1] == -1)
                    this.SelectionRange[1] = this.SelectionRange[0];
                while (this.SelectionRange[1] < count)
                {
                    this.SelectionRange[1]++;
                    if (this.SelectionRange[1] > 0 && !value.IsLetterOrDigit(this.SelectionRange[1] - 1))
                        break;
                }
                currentCursorPosition = this.SelectionRange[1];
            }
            else
                return false;

            this.CursorPosition = currentCursorPosition;
            return true;
        }

        /// <summary>
        /// Plain moves that collapse any selection. LEFT and CLEFT start from the selection start,
        /// and RIGHT and CRIGHT from its end. CLEFT steps back one position and then over letters
        /// and digits to the word start. For example, in "ab cd", CRIGHT from 0 stops at 3, just
        /// past the first non-letter, which is the start of "cd". HOME and END go to 0 and count.
        /// </summary>
        private bool TryInsertCursorChange(TermsConverter.TextEntryManager.TextEntryState value, string ins)
        {
            var count = this.data.Count;
            var currentCursorPosition = this.CursorPosition;

            if (ins == "LEFT") //left arrow
            {
                if (this.SelectionRange[0] != -1)
                    currentCursorPosition = this.SelectionRange[0];
                if (count > 0 && currentCursorPosition > 0 && currentCursorPosition <= count)
                    currentCursorPosition--;
            }
            else if (ins == "RIGHT") //right arrow
            {
                if (this.SelectionRange[1] != -1)
                    currentCursorPosition = this.SelectionRange[1];
                if (currentCursorPosition < count)
                    currentCursorPosition++;
            }
            else if (ins == "CLEFT") //ctr + left arrow
            {
                if (this.SelectionRange[0] != -1)
                    currentCursorPosition = this.SelectionRange[0];
                if (count > 0 && currentCursorPosition > 0)
                {
                    currentCursorPosition--;
                    while (currentCursorPosition > 0)
                    {
                        if (!value.IsLetterOrDigit(currentCursorPosition - 1))
                            break;
                        currentCursorPosition--;
                    }
                }
            }
            else if (ins == "CRIGHT") //ctr + right arrow
            {
                if (this.SelectionRange[1] != -1)
                    currentCursorPosition = this.SelectionRange[1];
                if (count > currentCursorPosition)
                {
                    currentCursorPosition++;
                    while (currentCursorPosition < count)
                    {
                        currentCursorPosition++;
                        if (!value.IsLetterOrDigit(currentCursorPosition - 1))
                            break;
                    }
                }
            }
            else if (ins == "HOME")
            {
                currentCursorPosition = 0;
            }
            else if (ins == "END")
            {
                currentCursorPosition = count;
            }
            else
                return false;

            this.CursorPosition = currentCursorPosition;

            if (ins != "SLEFT" && ins != "SRIGHT")
                this.SelectionRange[0] = this.SelectionRange[1] = -1;

            return true;
        }

        private static
        string StringModifier(string value)
        {
            // All newline forms become "\r", the line-break marker in the text model;
            // GetSelectedText turns "\r" back into Environment.NewLine.
            var result = value.Replace(System.Environment.NewLine, "\r").Replace("\n", "\r");
            return result;
        }

        private void InsertManager(string ins)
        {
            // Tabs become four spaces, so the literal "\t" returned by TryHandleTab is typed as
            // spaces.
            ins = StringModifier(ins);
            ins = ins.Replace("\t", "    ");
            // A selection is deleted first. The iterator's Xml is the base for the insertion
            // either way.
            var iterator = DeleteRangeIterator.Proceed(this, this.Xml, this.SelectionRange[0], this.SelectionRange[1]);
            if (iterator.Success)
            {
                this.CursorPosition = this.SelectionRange[0];
                this.SelectionRange[0] = this.SelectionRange[1] = -1;
            }
            string txt;
            // When auto-equations turn the input into a child region, the text returned by
            // Children.Add is inserted in place of the typed text.
            if (TryInsertMath(ins, out txt))
                ins = txt;
            var iterator2 = new InsertIntoIterator(this, iterator.Xml, new InsertText(ins), GlobalProfile.IsShiftKeyPressed, this.CursorPosition);
            iterator2.Proceed();
            ApplyIteratorResult(iterator2, true);
            // The cursor advances by the inserted length reported by the iterator, which was run
            // at the current cursor position with the current shift state.
            this.CursorPosition += iterator2.Length;
        }

        private bool TryInsertMath(string value, out string txt)
        {
            RegionBase region = null;

            // A substitution is input whose only regex match starts at index 0: optional opening
            // brackets and signs, then an apostrophe and letters or digits.
            var matches = (new Regex(@"([(]?[-+]?)*['][\p{L}0-9]+")).Matches(value);
            var isSubstitution = (matches.Count == 1 && matches[0].Success && matches[0].Index == 0);

            if (this.AutoEquations && value != "(") // do not math the round bracket alone
            {
                // Input becomes an equation when it ends with "(" (ignoring trailing argument
                // separators), has the form Mat(...) or is a substitution. A math region made by
                // tag name is given the text and kept only for a substitution or when it parsed
                // into more than one term.
                if (((value.TrimEnd(SessionProfile.ArgumentsSeparator).EndsWith("(") || (value.StartsWith(Functions.Mat + "(") && value.EndsWith(")"))) || isSubstitution) &&
                    Worksheet.TryGetRegionByTagName(SessionProfile, "math", out region) && region is RegionEvaluable)
                {
                    region.Parent = this.Parent;
                    region.OnCommandSend(value);

                    if (isSubstitution || ((RegionEvaluable)region).Terms.Length > 1)
                    {
                        region.Focused = true;
                        txt = this.Children.Add(region);
                        return true;
                    }
                }
            }
            txt = null;
            return false;
        }

        private void FormatAtCursor(string ruleName, string ruleValue, params string[] tagNames)
        {
            // Builds a single "name: value" style rule. For example, ("font-weight", "bold") gives
            // "font-weight: bold".
            Format(string.Format("{0}: {1}", ruleName, ruleValue), "style", tagNames);
        }

        private void Format(string attrValue, string attrName, params string[] tagNames)
        {
            // Nothing is changed before activation or in integrated regions, where font settings
            // change the initial font instead.
            if (!IsActivated) return;

            if (this.IsIntegratedRegion)
                return;

            // An unfocused region drops its selection, so the change applies at the cursor's
            // enclosing tag only.
            if (!this.Focused)
                this.SelectionRange = new int[] { -1, -1 };

            // TagIndexFinder finds the enclosing tag of one of tagNames at the cursor.
            // FormatIterator then applies the attribute to the selection or to that tag, and
            // SimplificationIterator merges the result before it is assigned and laid out.
            var finder = new TagIndexFinder(this, this.Xml, this.CursorPosition, tagNames);
            finder.Proceed(this.SessionProfile, GetStyles());

            var firstIterator = new FormatIterator(this, finder.Xml, this.SelectionRange[0], this.SelectionRange[1], finder.CurrentEntryTag, attrName, attrValue);
            firstIterator.Proceed(this.SessionProfile, GetStyles());

            var secondIterator = new SimplificationIterator(firstIterator.Xml, false);
            secondIterator.Proceed();

            this.Xml = secondIterator.Xml;
            PrePainter();
            Invalidate();
        }

        private void ApplyIteratorResult(BaseIterator baseIterator, bool applyCursorX)
        {
            // Simplifies the edited XML and recomputes the plain text before Xml is assigned, so
            // text and XML change together, then rebuilds the layout. When applyCursorX is false,
            // the previousX saved before the assignment is restored.
            var iterator = new SimplificationIterator(baseIterator.Xml, false);
            iterator.Proceed();
            this.text = (new TextIterator(iterator.Xml)).Proceed(base.SessionProfile).Text;
            var previousX = this.previousX;
            this.Xml = iterator.Xml;
            if (!applyCursorX)
                this.previousX = previousX;
            PrePainter();
        }

        /// <summary>
        /// Gets the PageBreaks list. Is used for text layout only
        /// </summary>
        /// <returns>PageBreaks list</returns>
        ParallelList<int> IRegionsContainer.PageBreaks { get { return base.PageBreaks; } }
    }
}
