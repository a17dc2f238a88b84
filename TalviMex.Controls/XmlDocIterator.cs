/*
 * Builds an in-memory tree of XmlTag nodes from the input markup, lets a subclass rewrite that
 * tree, and then writes it to the output writer. During the base reading pass, the content,
 * tag-start and tag-end overrides feed each node into the XmlDoc. They also record each node in a
 * sorted lookup keyed by its start position in a running index. ProceedXmlDoc then receives the
 * finished tree, with LookUp or ReversedLookUp at hand, before WriteTag serializes it recursively.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TalviMex.Manager;

namespace TalviMex.Controls {
    internal abstract class XmlDocIterator : BaseIterator {
        class SortComparer : IComparer<int> {
            #region IComparer Members

            public int Compare(int x, int y) {
                return x.CompareTo(y);
            }

            #endregion
        }

        class ReverseComparer : IComparer<int> {
            #region IComparer Members

            public int Compare(int x, int y) {
                return y.CompareTo(x);
            }

            #endregion
        }

        readonly SortedDictionary<int, XmlTag> lookup;
        XmlDoc xmlDoc;
        int index;

        protected SortedDictionary<int, XmlTag> LookUp { get { return this.lookup; } }
        protected SortedDictionary<int, XmlTag> ReversedLookUp {
            // Each access copies lookup into a new dictionary ordered from the highest position
            // down. Adding or removing keys in the copy leaves lookup unchanged, though the XmlTag
            // objects are shared.
            get { return new SortedDictionary<int, XmlTag>(this.lookup, new ReverseComparer()); }
        }

        protected abstract void ProceedXmlDoc(XmlDoc xmlDoc);

        public XmlDocIterator(SessionProfile sessionProfile, string xmlStr)
            : base(xmlStr) {
            this.index = 0;
            this.xmlDoc = new XmlDoc(sessionProfile);
            this.lookup = new SortedDictionary<int, XmlTag>(new SortComparer());
        }

        /// <summary>
        /// A tag writes its style and href attributes only when they are present, then its children
        /// in order. Zero- and first-level tags always get a full end element, so an empty one is
        /// written as an open/close pair rather than self-closing.
        /// </summary>
        void WriteTag(XmlTag xmlTag, XmlWriter xmlStr) {
            switch (xmlTag.Type) {
                case XmlType.Tag:
                    xmlStr.WriteStartElement(xmlTag.Name);
                    if (xmlTag.Styles.Count > 0) {
                        xmlStr.WriteAttributeString("style", xmlTag.GetStyleAttr());
                    }
                    if (!string.IsNullOrEmpty(xmlTag.Href)) {
                        xmlStr.WriteAttributeString("href", xmlTag.Href);
                    }
                    for (int i = 0; i < xmlTag.Count; i++) {
                        WriteTag(xmlTag[i], xmlStr);
                    }
                    if (FormatIterator.IsZeroLevelTag(xmlTag.Name) || FormatIterator.IsFirstLevelTag(xmlTag.Name)) {
                        xmlStr.WriteFullEndElement();
                    }
                    else {
                        xmlStr.WriteEndElement();
                    }
                    break;
                case XmlType.Text:
                    xmlStr.WriteString(xmlTag.GetTextValue());
                    break;
            }
        }

        protected override void Proceed(XmlWriter xmlStr) {
            // The overrides below ignore the writer, so null is passed. The tree must be complete
            // before ProceedXmlDoc sees it.
            base.Proceed(null);
            ProceedXmlDoc(this.xmlDoc);
            WriteTag(this.xmlDoc.Document, xmlStr);
            this.xmlDoc = null;
        }

        protected override void ProceedContent(string text, XmlWriter xmlStr) {
            if (string.IsNullOrEmpty(text)) {
                return;
            }

            var xmlTag = xmlDoc.AddChild(text);
            UpdateLookUp(xmlTag, false);
        }

        protected override void ProceedTagStart(XmlReader reader, XmlWriter xmlStr) {
            string style = string.Empty;
            string href = string.Empty;

            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "style")
                    style = reader.Value;
                else if (reader.Name == "href")
                    href = reader.Value;
            }
            // Returns the reader to the element, so reader.Name and IsEmptyElement refer to the
            // element again rather than the last attribute.
            reader.MoveToElement();

            var xmlTag = xmlDoc.AddChild(reader.Name, style, href, reader.IsEmptyElement);
            UpdateLookUp(xmlTag, false);
        }

        protected override void ProceedTagEnd(XmlReader reader, XmlWriter xmlStr) {
            var xmlTag = xmlDoc.FinishTag();
            // Only end tags with a nonzero TypeLength, such as one given SetFakeLength, take a
            // lookup slot and advance the index.
            if (xmlTag.TypeLength == 0)
                return;

            UpdateLookUp(xmlTag, true);
        }

        /// <summary>
        /// Keys each node by the index value before it, then advances by its TypeLength. Zero-width
        /// nodes share a key with whatever follows, and the later node overwrites the earlier one.
        /// For "&lt;p&gt;&lt;b&gt;abc&lt;/b&gt;&lt;/p&gt;", p and b both land at 0; a text node
        /// with Count 3 then replaces them at 0, and the index becomes 3.
        /// </summary>
        void UpdateLookUp(XmlTag xmlTag, bool endTag) {
            var start = this.index;
            if (this.lookup.ContainsKey(start)) {
                this.lookup[start] = xmlTag;
            }
            else {
                this.lookup.Add(start, xmlTag);
            }

            this.index += xmlTag.TypeLength;
        }
    }
}
