/*
 * Turns markup and item lists into the pieces the text region lays out. WordsIterator walks a list
 * of single characters and multi-character encoded entries. It groups characters into measured
 * words and expands entries that decode to text through a nested iterator, tracking how far
 * positions shift as it goes. BaseIterator reads an XML fragment and dispatches text, start and
 * end nodes to its subclasses. SimplificationIterator records those nodes as actions, reshapes
 * them and writes simplified markup, while TextIterator flattens the same walk into plain text
 * with line and paragraph breaks. IteratorContext extends the tag stack with a font held across a
 * closing tag.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using TalviMex.Manager;

    public partial class WordsIterator : IEnumerator<PreparedWord>
    {
        /// <summary>
        /// Each entry is either one character or a longer encoded entry; MoveNext splits on length
        /// 1 versus any other length.
        /// </summary>
        private readonly List<string> items;
        private readonly FontMeta fontMeta;
        /// <summary>
        /// Position of the last consumed entry, starting at -1 so the first ++index reads entry 0;
        /// stepping it back makes the next call reread an entry.
        /// </summary>
        private int index;
        /// <summary>
        /// Characters gathered for the word being built; cleared at the start of each scan.
        /// </summary>
        private string text;
        /// <summary>
        /// Measured once in the constructor; whitespace words are clones of it carrying the current
        /// font, so the space is not measured again.
        /// </summary>
        private readonly PreparedWord space;
        /// <summary>
        /// Set while an entry that decoded to text is being replayed; its words are returned before
        /// scanning resumes after that entry.
        /// </summary>
        private WordsIterator subIterator;

        /// <summary>
        /// Running offset between entry positions and character positions, started from the
        /// caller's value and handed to nested iterators.
        /// </summary>
        public int FieldsCorrection { get; private set; }

        public PreparedWord Current { get; private set; }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public WordsIterator(TextRegion textRegion, TalviMex.Drawing.IGraphics g, FontMeta fontMeta, List<string> items, int fieldsCorrection)
        {
            this.textRegion = textRegion;
            this.g = g;
            this.fontMeta = fontMeta;
            this.items = items;

            this.space = new PreparedWord(g, this.fontMeta, " ");
            this.FieldsCorrection = fieldsCorrection;

            Reset();
        }

        /// <summary>
        /// Returns the next word: a run of characters ended by whitespace, an encoded entry, or the
        /// end of the list. A pending run is always returned first, and the entry that ended it is
        /// reread on the next call.
        /// </summary>
        public bool MoveNext()
        {
            if (subIterator != null)
            {
                // A nested iterator has no Current until its first word, so this marks that first
                // step. Example: an entry that expands to words of lengths 3 and 2 adds -1+3 and
                // then +2, a net +4, because one entry stood for five characters.
                bool wasCurrentNull = subIterator.Current == null;
                bool result = subIterator.MoveNext();
                if (result)
                {
                    if (wasCurrentNull)
                    {
                        FieldsCorrection--;
                    }

                    FieldsCorrection += subIterator.Current.Length;
                    Current = subIterator.Current;
                    return result;
                }
                // Nested words are exhausted; fall through and scan the entries after the expanded
                // one.
                subIterator = null;
            }

            text = string.Empty;
            while (++index < items.Count)
            {
                string ch = items[index];
                // Any entry that is not a single character is an encoded entry and becomes a word
                // on its own.
                if (ch.Length != 1)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Step back so this encoded entry is seen again once the pending
                        // characters have been returned.
                        index--;
                        Current = new PreparedWord(g, fontMeta, text);
                        return true;
                    }
                    else
                    {
                        text += ch;
                        Size foundSize = default(Size);
                        float foundMiddle = 0;
                        // An entry that names a resolved reference becomes a region word with the
                        // size and middle line the lookup supplies.
                        if (textRegion.Children.TryResolveRef(text, ref foundSize, ref foundMiddle))
                        {
                            Current = new PreparedWord(g, fontMeta, text, foundSize, foundMiddle);
                        }
                        else
                        {
                            bool needPrepaintOnPaint = false;
                            // Decoding may ask for the region to be prepainted on paint; this
                            // method only ever sets that flag, never clears it.
                            string decoded = TermsConverter.DecodeText(text, textRegion.CurrentMetaContext, ref needPrepaintOnPaint);
                            if (needPrepaintOnPaint)
                            {
                                textRegion.PrepaintOnPaint = true;
                            }

                            if (!string.IsNullOrEmpty(decoded))
                            {
                                // Non-empty decoded text is split into parts and replayed through
                                // a nested iterator that starts from this iterator's correction.
                                // The recursive call enters the nested branch above and returns
                                // its first word; if the nested iterator yields nothing, scanning
                                // continues after this entry.
                                var manager = TermsConverter.GetManager(textRegion.GetSessionProfile(), false);
                                subIterator = new WordsIterator(textRegion, g, fontMeta, manager.GetFor(decoded).Parts, FieldsCorrection);
                                return MoveNext();
                            }
                            else
                            {
                                // Decoding gave nothing, so the entry stays a single field word
                                // counted as one position.
                                Current = new PreparedWord(g, fontMeta, text, decoded, true);
                            }
                        }

                        return true;
                    }
                }

                // Whitespace other than carriage return and line feed ends a word; those two fall
                // through and are appended to the run like ordinary characters.
                if (char.IsWhiteSpace(ch[0]) && (ch != "\r") && (ch != "\n"))
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Return the pending run first; the whitespace entry is reread on the next
                        // call and then yields the space word.
                        index--;
                        Current = new PreparedWord(g, fontMeta, text);
                    }
                    else
                    {
                        text += '\u00A0';
                        Current = space.Clone(fontMeta);
                    }

                    return true;
                }

                text += ch;
            }

            // The list ended with a pending run. The step back leaves index at the last entry, so
            // the next call's ++index reaches Count again and returns false.
            if (!string.IsNullOrEmpty(text))
            {
                index--;
                Current = new PreparedWord(g, fontMeta, text);
                return true;
            }

            // Exhausted: Current is cleared, matching the state right after Reset.
            Current = null;
            return false;
        }

        /// <summary>
        /// Rewinds to before the first entry; FieldsCorrection keeps its value.
        /// </summary>
        public void Reset()
        {
            Current = null;
            index = -1;
            text = string.Empty;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Drives a single forward pass over an XML fragment and hands each relevant node to the three
    /// abstract handlers in document order.
    /// </summary>
    internal abstract class BaseIterator
    {
        private readonly string srcXml;

        protected abstract void ProceedContent(string text, XmlWriter xmlStr);
        protected abstract void ProceedTagStart(XmlReader reader, XmlWriter xmlStr);
        protected abstract void ProceedTagEnd(XmlReader reader, XmlWriter xmlStr);

        public BaseIterator(string xmlStr)
        {
            this.srcXml = xmlStr;
        }

        /// <summary>
        /// Output of the last Proceed(); it stays empty unless a subclass writes to the XmlWriter
        /// it is given.
        /// </summary>
        public virtual string Xml { get; private set; }

        /// <summary>
        /// Output goes to a fragment-level writer without a declaration, so several top-level nodes
        /// may be written. Xml is read only after the using block disposes the writer, which
        /// flushes it into the builder.
        /// </summary>
        public void Proceed()
        {
            var sb = new System.Text.StringBuilder();
            using (var xmlStr = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                Proceed(xmlStr);
            }

            Xml = sb.ToString();
        }

        protected virtual void Proceed(XmlWriter xmlStr)
        {
            using (TextReader t = new StringReader(srcXml))
            using (XmlReader r = XmlReader.Create(t, new XmlReaderSettings() { IgnoreWhitespace = false }))
            {
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.Whitespace)
                    {
                        // Only text nested inside at least two elements is passed on. For
                        // <root><p>x</p></root>, x at depth 2 is handled, while text directly
                        // under root, at depth 1, is skipped.
                        if (r.Depth > 1)
                        {
                            string s = r.Value;
                            // A multi-character value that starts with a line break loses the
                            // leading breaks and then the spaces and tabs after them, so a break
                            // followed by indentation and Hello becomes Hello. A lone line break
                            // is kept.
                            if (s.Length > 1)
                            {
                                if (s.StartsWith("\n") || s.StartsWith("\r"))
                                {
                                    s = s.TrimStart(new char[] { '\n', '\r' }).TrimStart(new char[] { ' ', '\t' });
                                }
                            }

                            ProceedContent(s, xmlStr);
                        }
                    }
                    else if (r.NodeType == XmlNodeType.Element)
                    {
                        // An empty element such as <br/> arrives only here, because XmlReader
                        // reports no EndElement for it; handlers check IsEmptyElement for that
                        // case.
                        ProceedTagStart(r, xmlStr);
                    }
                    else if (r.NodeType == XmlNodeType.EndElement)
                    {
                        ProceedTagEnd(r, xmlStr);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One recorded step of the simplified output: text, a start tag with styles and href, an end
    /// tag, or an empty tag.
    /// </summary>
    internal class SimplificationAction
    {
        public SimpleAction Action { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Set on start tags only; text and end actions leave it null.
        /// </summary>
        public Dictionary<string, string> Styles { get; set; }

        public string Href { get; set; }

        /// <summary>
        /// Joins the entries as "name: value;" pairs separated by spaces, and Trim drops the final
        /// space. For example, color red and font-size 12pt give "color: red; font-size: 12pt;".
        /// </summary>
        public string GetStyleAttr()
        {
            string s = string.Empty;
            foreach(var r in Styles)
            {
                s += $"{r.Key}: {r.Value}; ";
            }

            return s.Trim();
        }
    }

    /// <summary>
    /// Rewrites markup in two passes. The reader pass records actions and edits earlier ones as
    /// later nodes arrive, and then the recorded list is written out.
    /// </summary>
    internal class SimplificationIterator : BaseIterator
    {
        private List<SimplificationAction> actions;
        private readonly bool removeNotSupported;

        public SimplificationIterator(string xmlStr, bool removeNotSupported) : base(xmlStr)
        {
            this.removeNotSupported = removeNotSupported;
        }

        protected override void Proceed(XmlWriter xmlStr)
        {
            // Actions are buffered because a later start or end tag can still change or remove an
            // earlier one; nothing is written until the read pass ends.
            actions = new List<SimplificationAction>();
            base.Proceed(xmlStr);
            foreach (var action in actions)
            {
                switch(action.Action)
                {
                    case SimpleAction.Text:
                        if (!string.IsNullOrEmpty(action.Value))
                        {
                            xmlStr.WriteString(action.Value);
                        }
                        break;

                    case SimpleAction.TagStart:
                        xmlStr.WriteStartElement(action.Value);
                        if (action.Styles.Count > 0)
                        {
                            xmlStr.WriteAttributeString("style", action.GetStyleAttr());
                        }
                        if (!string.IsNullOrEmpty(action.Href))
                        {
                            xmlStr.WriteAttributeString("href", action.Href);
                        }
                        break;

                    case SimpleAction.TagEnd:
                        // Zero- and first-level tags always get an explicit end tag even when
                        // empty, while the writer may close an empty inline tag in self-closed
                        // form.
                        if (FormatIterator.IsFirstLevelTag(action.Value) || FormatIterator.IsZeroLevelTag(action.Value))
                            xmlStr.WriteFullEndElement();
                        else
                            xmlStr.WriteEndElement();
                        break;

                    case SimpleAction.EmptyTag:
                        xmlStr.WriteStartElement(action.Value);
                        xmlStr.WriteEndElement();
                        break;
                }
            }
        }

        protected override void ProceedContent(string text, XmlWriter xmlStr)
        {
            actions.Add(new SimplificationAction() { Action = SimpleAction.Text, Value = text });
        }

        protected override void ProceedTagStart(XmlReader reader, XmlWriter xmlStr)
        {
            // Empty elements keep only their name; their attributes are not recorded.
            if (reader.IsEmptyElement)
            {
                actions.Add(new SimplificationAction() { Action = SimpleAction.EmptyTag, Value = reader.Name });
                return;
            }

            string styles = string.Empty;
            string href = string.Empty;

            // Only style and href are kept; every other attribute is dropped.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "style")
                {
                    styles = reader.Value;
                }
                else if (reader.Name == "href")
                {
                    href = reader.Value;
                }
            }

            // Return the reader from the last attribute to the element so that Name is the tag
            // name again.
            reader.MoveToElement();
            string tagStyle = string.Empty;
            // GetTagFormat may map the tag to another name and supply the style implied by the
            // original name; that style is appended to the explicit one only when the name
            // changed.
            string tagName = FormatIterator.GetTagFormat(reader.Name, ref tagStyle);

            if (reader.Name != tagName)
            {
                styles += ";" + tagStyle;
            }

            var definedStyles = FormatIterator.ParseStyle(styles, removeNotSupported);

            // Inline tags cannot hold paragraph layout. Line-height, padding, margins, alignment
            // and indent found on them are moved onto the most recently recorded first-level start
            // tag. If no such start has been recorded yet, they stay on the inline tag.
            if (!FormatIterator.IsZeroLevelTag(reader.Name) && !FormatIterator.IsFirstLevelTag(reader.Name))
            {
                definedStyles.TryGetValue("line-height", out string lineHeight);
                definedStyles.TryGetValue("padding-left", out string paddingLeft);
                definedStyles.TryGetValue("padding-right", out string paddingRight);
                definedStyles.TryGetValue("margin-top", out string marginTop);
                definedStyles.TryGetValue("margin-bottom", out string marginBottom);
                definedStyles.TryGetValue("text-align", out string textAlignment);
                definedStyles.TryGetValue("text-indent", out string textIndent);

                if (lineHeight != null || paddingLeft != null || paddingRight != null || marginTop != null || marginBottom != null || textAlignment != null || textIndent != null)
                {
                    for (int i = actions.Count - 1; i >= 0; i--)
                    {
                        if (actions[i].Action == SimpleAction.TagStart && FormatIterator.IsFirstLevelTag(actions[i].Value))
                        {
                            // line-height
                            PutOnParagraph("line-height", lineHeight, i, definedStyles);
                            PutOnParagraph("padding-left", paddingLeft, i, definedStyles);
                            PutOnParagraph("padding-right", paddingRight, i, definedStyles);
                            PutOnParagraph("margin-top", marginTop, i, definedStyles);
                            PutOnParagraph("margin-bottom", marginBottom, i, definedStyles);
                            PutOnParagraph("text-align", textAlignment, i, definedStyles);
                            PutOnParagraph("text-indent", textIndent, i, definedStyles);
                            break;
                        }
                    }
                }
            }

            SimplificationAction action = new SimplificationAction()
            {
                Action = SimpleAction.TagStart,
                Value = tagName,
                Styles = definedStyles,
                Href = href
            };

            actions.Add(action);
        }

        /// <summary>
        /// Copies one property onto the paragraph action at index i, replacing any value it already
        /// had, and removes it from the inline tag's own styles. A null rule means the inline tag
        /// did not set that property.
        /// </summary>
        private void PutOnParagraph(string name, string rule, int i, Dictionary<string, string> styles)
        {
            if (rule == null)
            {
                return;
            }

            if (actions[i].Styles.ContainsKey(name))
            {
                actions[i].Styles[name] = rule;
            }
            else
            {
                actions[i].Styles.Add(name, rule);
            }

            styles.Remove(name);
        }

        protected override void ProceedTagEnd(XmlReader reader, XmlWriter xmlStr)
        {
            // Closing an inline tag right after its own start drops the empty pair. Closing right
            // after a nested end merges the inner start's styles into the start just before it and
            // removes the inner start, flattening patterns like <b><u>x</u></b>; a link is never
            // merged, so it keeps its href.
            if (!FormatIterator.IsZeroLevelTag(reader.Name) && actions.Count > 2)
            {
                int last = actions.Count - 1;
                if (!FormatIterator.IsZeroLevelTag(actions[last].Value) &&
                    !FormatIterator.IsFirstLevelTag(actions[last].Value) &&
                    actions[last].Value != "br" && 
                    actions[last].Action == SimpleAction.TagStart)
                {
                    // remove empty tag
                    // <u></u>
                    actions.RemoveAt(last);
                    return;
                }
                else if (actions[last].Action == SimpleAction.TagEnd)
                {
                    // Walks back to the start that matches the end just recorded: starts decrement
                    // the counter, ends increment it, and text leaves it alone. For
                    // <b><u>x</u></b>, the walk passes text x and stops at the u start, whose
                    // predecessor is the b start.
                    int removeMe = 1;
                    for (int i = last - 1; i >= 0; i--)
                    {
                        if (actions[i].Action == SimpleAction.TagStart)
                        {
                            removeMe--;
                        }
                        else if (actions[i].Action == SimpleAction.TagEnd)
                        {
                            removeMe++;
                        }

                        if (removeMe <= 0)
                        {
                            // Merging needs the inner start to come directly after the outer
                            // start. For <b>y<u>x</u></b>, the predecessor is text y, so nothing
                            // merges and the b end is recorded.
                            var newAction = actions[i - 1];
                            if (!FormatIterator.IsZeroLevelTag(actions[i].Value) &&
                                 newAction.Value != "a" && actions[i].Value != "a" &&
                                 actions[i].Action == SimpleAction.TagStart &&
                                 newAction.Action == SimpleAction.TagStart)
                            {
                                // merge tags
                                foreach (var kvp in actions[i].Styles)
                                {
                                    // On a clash, the inner tag's value replaces the outer one.
                                    if (newAction.Styles.ContainsKey(kvp.Key))
                                    {
                                        newAction.Styles[kvp.Key] = kvp.Value;
                                    }
                                    else
                                    {
                                        newAction.Styles.Add(kvp.Key, kvp.Value);
                                    }
                                }

                                // The inner start is removed and no end is recorded for the outer
                                // tag. The inner end already stored then closes the merged
                                // element, so starts and ends stay balanced.
                                actions.RemoveAt(i);
                                return;
                            }
                            break;
                        }
                    }
                }
            }

            actions.Add(new SimplificationAction() { Action = SimpleAction.TagEnd, Value = reader.Name });
        }
    }

    /// <summary>
    /// Tag stack used while walking content; it can keep reporting the font of a tag that has just
    /// closed.
    /// </summary>
    internal class IteratorContext : TagMetaManager
    {
        /// <summary>
        /// Font captured by EndTag; while it is set, it overrides the font derived from the stack.
        /// </summary>
        private FontMeta previousFontMeta;

        public int Index { get; set; }

        public override FontMeta FontMeta
        {
            get
            {
                if (previousFontMeta != null)
                {
                    return previousFontMeta;
                }

                return base.FontMeta;
            }
        }

        public IteratorContext(StylesManager styles, int position) : base(styles)
        {
            Index = position;
        }

        /// <summary>
        /// The style is passed by ref so GetTagFormat can adjust it before the push; the tag is
        /// pushed under the name it arrived with.
        /// </summary>
        public void StartTag(string tagName, string style, string href)
        {
            FormatIterator.GetTagFormat(tagName, ref style);
            Push(tagName, style, href);
        }

        /// <summary>
        /// The font is captured before Pop. The call order EndTag, then reads of FontMeta, then
        /// AfterEndTag keeps the closed tag's font available in between.
        /// </summary>
        public void EndTag()
        {
            previousFontMeta = FontMeta;
            Pop();
        }

        public void AfterEndTag()
        {
            previousFontMeta = null;
        }
    }

    /// <summary>
    /// Flattens markup into plain text with exactly one character per content part.
    /// </summary>
    internal class TextIterator : BaseIterator
    {
        private System.Text.StringBuilder textStrBuilder;

        private TermsConverter.TextEntryManager Manager { get; set; }

        public string Text { get; private set; }

        public TextIterator(string xmlStr) : base(xmlStr)
        {
        }

        /// <summary>
        /// Creates the builder and manager that the handlers rely on, so the walk starts through
        /// this overload. Returns itself for chaining.
        /// </summary>
        public virtual TextIterator Proceed(SessionProfile sessionProfile)
        {
            this.textStrBuilder = new System.Text.StringBuilder();
            this.Manager = TermsConverter.GetManager(sessionProfile, false);
            Proceed();
            this.Text = this.textStrBuilder.ToString();
            return this;
        }

        protected override void ProceedContent(string text, XmlWriter xmlStr)
        {
            var list = this.Manager.GetFor(text);
            foreach (var part in list.Parts)
            {
                // Single-character parts are copied, and each longer part becomes one placeholder
                // character, so every part counts as one position.
                if (part.Length == 1)
                {
                    textStrBuilder.Append(part);
                }
                else
                {
                    textStrBuilder.Append("�");
                }
            }
        }

        protected override void ProceedTagStart(XmlReader reader, XmlWriter xmlStr)
        {
            if (reader.IsEmptyElement)
            {
                // A br becomes a carriage return; other empty elements add nothing.
                if (reader.Name == "br")
                {
                    textStrBuilder.Append('\r');
                }
            }
        }

        protected override void ProceedTagEnd(XmlReader reader, XmlWriter xmlStr)
        {
            // Closing a first-level tag adds a line feed. TextWord classifies carriage return as
            // LineEnd and line feed as ParagraphEnd.
            if (FormatIterator.IsFirstLevelTag(reader.Name))
            {
                textStrBuilder.Append('\n');
            }
        }
    }
}
