/*
 * Builds and adapts tag trees for text regions. XmlDoc grows an XmlTag tree through a cursor:
 * AddChild with a name opens a tag and moves the cursor into it, AddChild with text attaches
 * content at the cursor, and FinishTag moves the cursor back to the parent. InsertText and
 * InsertHtml wrap values for insertion; InsertHtml parses its markup into such a tree and renames
 * block tags to p or span.
 */
namespace TalviMex.Controls
{
    using System.Drawing.Drawing2D;
    using TalviMex.Manager;

    internal class XmlDoc
    {
        /// <summary>
        /// Cursor pointing at the innermost tag that is still open.
        /// </summary>
        private XmlTag Current;
        private readonly TalviMex.Manager.TermsConverter.TextEntryManager manager;

        public XmlTag Document { get; set; }

        public XmlDoc(SessionProfile sessionProfile)
        {
            this.Document = null;
            this.manager = TalviMex.Manager.TermsConverter.GetManager(sessionProfile, false);
        }

        /// <summary>
        /// The text is converted into parts and attached under the open tag. The cursor does not
        /// move, so an element must already be open.
        /// </summary>
        public XmlTag AddChild(string text)
        {
            var newTag = new XmlTag(this.manager.GetFor(text));
            this.Current.AddChild(newTag);
            return newTag;
        }

        public XmlTag AddChild(string name, string style, string href, bool isEmptyElement)
        {
            var newTag = new XmlTag(name, style, href);

            // A br is given a fake length, as first-level tags are in FinishTag.
            if (isEmptyElement && name == "br")
            {
                newTag.SetFakeLength();
            }

            // The first tag opened becomes the root; every later tag is attached under the cursor.
            if (this.Document == null)
            {
                this.Document = newTag;
            }
            else
            {
                this.Current.AddChild(newTag);
            }

            this.Current = newTag;

            // Empty elements never receive an end call, so they are closed here straight away.
            if (isEmptyElement)
            {
                this.FinishTag();
            }

            return newTag;
        }

        public XmlTag FinishTag()
        {
            if (FormatIterator.IsFirstLevelTag(this.Current.Name))
            {
                // One paragraph caret position handled as end of paragraph.
                this.Current.SetFakeLength();
            }

            var finishedTag = this.Current;
            this.Current = this.Current.Parent;
            return finishedTag;
        }
    }

    internal interface IInsertValue
    {
        bool IsHtml { get; }

        string Value { get; }
    }

    internal class InsertText : IInsertValue
    {
        public bool IsHtml { get; }

        public string Value { get; }

        public InsertText(string value)
        {
            this.Value = value;
            this.IsHtml = false;
        }
    }

    internal class InsertHtml : IInsertValue
    {
        public bool IsHtml { get; }

        public string Value { get; }

        public XmlTag Document { get; }

        /// <summary>
        /// If parsing throws, the exception is swallowed and Document stays null.
        /// </summary>
        public InsertHtml(string value, SessionProfile sessionProfile)
        {
            this.Value = value;
            this.IsHtml = true;
            try
            {
                var i = ParseIterator.Proceed(sessionProfile, this.Value);
                this.Document = i.Document;
                this.AdoptDocument(this.Document, true);
            }
            catch
            {
                // Ignore.
            }
        }

        /// <summary>
        /// Keeps a, b, br, i, span, strong and u, and renames every other tag: to p for direct
        /// children of the root and to span at any deeper level. For
        /// &lt;div&gt;&lt;em&gt;x&lt;/em&gt;&lt;/div&gt; under the root, div becomes p and em
        /// becomes span.
        /// </summary>
        private void AdoptDocument(XmlTag parent, bool isFirstLevelTag)
        {
            if (parent.Count == 0)
            {
                return;
            }

            for (int i = 0; i < parent.Count; i++)
            {
                var child = parent[i];
                switch (child.Name)
                {
                    case "a":
                    case "b":
                    case "br":
                    case "i":
                    case "span":
                    case "strong":
                    case "u":
                        break;

                    default:
                        if (isFirstLevelTag)
                        {
                            child.Rename("p");
                        }
                        else
                        {
                            child.Rename("span");
                        }
                        break;
                }

                this.AdoptDocument(child, false);
            }
        }
    }
}
