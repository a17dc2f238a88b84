/*
 * Streams input markup to the output writer while a TextEntryManager turns each piece of text into
 * entries that subclass hooks may rewrite. The public Proceed sets up the context, manager and
 * text buffer before the base reading pass runs, so it is the required entry point. The reading
 * pass then calls the content, tag-start and tag-end overrides, and each of them routes text
 * through Append. Append advances the shared ctx.Index by each entry count and collects the plain
 * result into the text field.
 */
using System;
using System.Text;
using System.Xml;
using TalviMex.Manager;
using static TalviMex.Manager.TermsConverter;
using static TalviMex.Manager.TermsConverter.TextEntryManager;

namespace TalviMex.Controls {
    enum SimpleAction {
        Text,
        TagStart,
        TagEnd,
        EmptyTag
    }

    internal abstract class XmlIterator : BaseIterator {
        IteratorContext ctx;
        StringBuilder textStrBuilder;

        protected abstract void HandleTagStart(IteratorContext ctx, ref string tagName, ref string style, ref string href);
        protected abstract void HandleTagEnd(IteratorContext ctx);
        protected abstract bool HandleText(TextEntryState value, IteratorContext ctx);
        protected abstract bool HandleXml(TextEntryState value, XmlWriter xmlStr, IteratorContext ctx);

        protected TextEntryManager Manager { get; private set; }

        string text;
        string Text {set{this.text = value;}}

        public XmlIterator(string xmlStr)
            : base(xmlStr) {
            
        }

        /// <summary>
        /// When HandleText accepts the entry, the text is replaced by the entry's joined parts.
        /// Output is written here only when HandleXml declines it. Returns true only when
        /// WriteXmlString closed the current element.
        /// </summary>
        private bool Append(TextEntryManager manager, string text, XmlWriter xmlStr, StringBuilder textStr, IteratorContext ctx) {
            var key = manager.GetFor(text);
            string newText;
            if (this.HandleText(key, ctx))
                newText = string.Join(string.Empty, key.Parts.ToArray());
            else
                newText = text;

            var br = false;
            if (!this.HandleXml(key, xmlStr, ctx))
                br = WriteXmlString(newText, xmlStr);

            textStr.Append(newText);
            ctx.Index += key.Count;
            return br;
        }

        /// <summary>
        /// Exactly "\n" closes the open element and returns true, while "\r" becomes an empty br
        /// element. Mixed text is split at each '\r', so "a\rb" writes "a", then br, then "b".
        /// </summary>
        protected bool WriteXmlString(string txt, XmlWriter xmlStr) {
            if (txt == "\n") {
                xmlStr.WriteFullEndElement();
                return true;
            }
            if (txt == "\r") {
                xmlStr.WriteStartElement("br");
                xmlStr.WriteEndElement();
            }
            else if (txt.IndexOf('\r') == -1) {
                xmlStr.WriteString(txt);
            }
            else {
                var parts = txt.Split('\r');
                for (int i = 0; i < parts.Length; i++) {
                    if (i > 0) {
                        xmlStr.WriteStartElement("br");
                        xmlStr.WriteEndElement();
                    }
                    xmlStr.WriteString(parts[i]);
                }
                
            }
            return false;
        }

        public virtual void Proceed(SessionProfile sessionProfile, StylesManager styles) {
            ctx = new IteratorContext(styles, 0);
            this.Manager = TalviMex.Manager.TermsConverter.GetManager(sessionProfile, false);
            this.textStrBuilder = new StringBuilder();
            // Runs the reading pass; the buffered plain text is stored only after the pass
            // finishes.
            Proceed();
            Text = textStrBuilder.ToString();
        }

        protected override void ProceedContent(string text, XmlWriter xmlStr) {
            Append(this.Manager, text, xmlStr, this.textStrBuilder, ctx);
        }

        protected override void ProceedTagStart(XmlReader reader, XmlWriter xmlStr) {
            // An empty br becomes a "\r" entry, which WriteXmlString turns back into br unless a
            // handler takes it. Other empty elements are neither written nor counted.
            if (reader.IsEmptyElement && reader.Name == "br") {
                Append(this.Manager, "\r", xmlStr, this.textStrBuilder, ctx);
                return;
            }

            if (!reader.IsEmptyElement) {
                string style = string.Empty;
                string href = string.Empty;

                for (int i = 0; i < reader.AttributeCount; i++) {
                    reader.MoveToAttribute(i);
                    if (reader.Name == "style")
                        style = reader.Value;
                    else if (reader.Name == "href")
                        href = reader.Value;
                }

                reader.MoveToElement();
                // The context records the name and attributes as read, before HandleTagStart may
                // change them by ref for the output element.
                ctx.StartTag(reader.Name, style, href);

                var elName = reader.Name;

                if (!FormatIterator.IsZeroLevelTag(elName)) {
                    HandleTagStart(ctx, ref elName, ref style, ref href);
                }

                xmlStr.WriteStartElement(elName);
                if (!string.IsNullOrEmpty(style)) {
                    xmlStr.WriteAttributeString("style", style);
                }
                if (!string.IsNullOrEmpty(href)) {
                    xmlStr.WriteAttributeString("href", href);
                }

                if (!FormatIterator.IsZeroLevelTag(elName)) {
                    // An empty-string Append at each non-zero-level start lets the manager and
                    // handlers place content at the element's opening. Any entries it yields are
                    // written and counted like text.
                    Append(this.Manager, string.Empty, xmlStr, this.textStrBuilder, ctx);
                }
                
            }
        }

        protected override void ProceedTagEnd(XmlReader reader, XmlWriter xmlStr) {
            ctx.EndTag();

            // For a first-level tag, Append with "\n" may close the element itself through
            // WriteXmlString; otherwise it is closed here. Either way exactly one full end element
            // is written.
            if (FormatIterator.IsFirstLevelTag(reader.Name)) {
                var newLine = Append(this.Manager, "\n", xmlStr, this.textStrBuilder, ctx);

                if (!newLine)
                    xmlStr.WriteFullEndElement();
            }
            else
                xmlStr.WriteEndElement();

            // HandleTagEnd runs after the element is closed and before AfterEndTag, with the same
            // zero-level exclusion as on start.
            if (!FormatIterator.IsZeroLevelTag(reader.Name)) {
                HandleTagEnd(ctx);
            }

            ctx.AfterEndTag();
        }
    }
}
