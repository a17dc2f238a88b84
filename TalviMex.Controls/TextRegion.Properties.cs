/*
 * Public state of the region. Formatting properties (FontName, Link, Bold, Italic, Underline,
 * FontHeight, colors, indents, alignment) store the value and then rewrite the XML at the cursor
 * or selection through FormatAtCursor or Format, so setting one edits the document and can add a
 * history step. CursorInfo.Set writes the same backing fields directly, so moving the caret
 * updates them without any edit. CursorPosition and Focused reposition the caret, and the Xml
 * setter stores the translation and records history.
 */
using TalviMex.Manager;
using System.Drawing;
using Graphics = TalviMex.Drawing.Graphics;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        public int CursorPosition
        {
            get { return this.cursorPosition; }
            // Assignments are ignored while unfocused, when the value is unchanged or when it is
            // negative. Otherwise SetCursor recomputes the caret geometry.
            set
            {
                if (!this.Focused)
                    return;
                if (this.cursorPosition == value)
                    return;
                if (value < 0)
                    return;
                this.cursorPosition = value;
                SetCursor(this.cursorPosition);
            }
        }

        public override bool Focused
        {
            get
            {
                return base.Focused;
            }
            set
            {
                // Gaining focus recomputes the caret, because position changes made while
                // unfocused were ignored.
                base.Focused = value;
                if (value)
                {
                    SetCursor(this.cursorPosition);
                }
            }
        }

        public bool IsBreakable
        {
            get { return this.isBreakable; }
            set { if (this.isBreakable != value) { this.isBreakable = value; Invalidate(); } }
        }

        public bool ShowAllCharacters
        {
            get { return this.showAllCharacters; }
            set { if (this.showAllCharacters != value) { this.showAllCharacters = value; Invalidate(); } }
        }

        public bool AutoLists { get { return this.autoLists; } }

        public bool AutoEquations { get { return this.autoEquations; } }

        public bool AutoHorizontalRule { get { return this.autoHorizontalRule; } }

        public bool AutoPaste { get { return this.autoPaste; } }

        public string FontName
        {
            get { return this.fontName; }
            set
            {
                this.fontName = value;
                // In an integrated region the value becomes the initial font name and no text is
                // reformatted; FontHeight does the same with the initial size.
                if (this.IsIntegratedRegion)
                {
                    this.initFontName = value;
                    return;
                }
                FormatAtCursor("font-family", this.fontName);
            }
        }

        public override string Link
        {
            get { return this.href; }
            set { this.href = value;
                // Links are stored as an href attribute on "a" tags.
                Format(this.href, "href", "a");
            }
        }

        public bool Bold
        {
            get { return this.bold; }
            set
            {
                this.bold = value;

                FormatAtCursor("font-weight", value ? "bold" : "normal");
            }
        }

        public bool Italic
        {
            get { return this.italic; }
            set
            {
                this.italic = value;
                FormatAtCursor("font-style", value ? "italic" : "normal");
            }
        }

        public bool Underline
        {
            get { return this.underline; }
            set
            {
                this.underline = value;
                FormatAtCursor("text-decoration", value ? "underline" : "none");
            }
        }

        public override float FontHeight
        {
            get { return this.fontHeight; }
            set
            {
                this.fontHeight = value;
                if (this.IsIntegratedRegion)
                {
                    this.initFontHeight = value;
                    return;
                }
                FormatAtCursor("font-size", string.Format("{0}px", this.fontHeight.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        public override Color TextColor
        {
            get { return this.textColor; }
            set
            {
                this.textColor = value;
                FormatAtCursor("color", Graphics.ColorToWebColor(this.textColor));
            }
        }

        public override Color BackColor
        {
            get { return this.backColor; }
            set
            {
                this.backColor = value;
                FormatAtCursor("background-color", Graphics.ColorToWebColor(this.backColor));
            }
        }
        
        public float TextIndent
        {
            get { return this.textIndent; }
            set
            {
                this.textIndent = value;
                // Indent, both paddings and alignment target only p and li tags, written in px
                // with invariant culture. For example, 15 gives "text-indent: 15px".
                FormatAtCursor("text-indent", string.Format("{0}px", this.textIndent.ToString(System.Globalization.CultureInfo.InvariantCulture)), "p", "li");
            }
        }

        public float PaddingLeft
        {
            get { return this.paddingLeft; }
            set
            {
                this.paddingLeft = value;
                FormatAtCursor("padding-left", string.Format("{0}px", this.paddingLeft.ToString(System.Globalization.CultureInfo.InvariantCulture)), "p", "li");
            }
        }

        public float PaddingRight
        {
            get { return this.paddingRight; }
            set
            {
                this.paddingRight = value;
                FormatAtCursor("padding-right", string.Format("{0}px", this.paddingRight.ToString(System.Globalization.CultureInfo.InvariantCulture)), "p", "li");
            }
        }

        public LineAlignment TextAlignment
        {
            get { return this.textAlignment; }
            set
            {
                this.textAlignment = value;
                string alignment = string.Empty;
                switch (value)
                {
                    case LineAlignment.Left:
                        alignment = "left";
                        break;
                    case LineAlignment.Right:
                        alignment = "right";
                        break;
                    case LineAlignment.Center:
                        alignment = "center";
                        break;
                    case LineAlignment.Justify:
                        alignment = "justify";
                        break;
                }
                FormatAtCursor("text-align", alignment, "p", "li");
            }
        }

        public string Text { get { return this.text; } }

        private string Xml
        {
            get { return this.xml; }
            set
            {
                // Assigning the same XML is a no-op, so no duplicate history step is made. A new
                // value is stored for the current translation before the "xml" history step.
                if (this.xml == value) return;
                this.xml = value;
                SetTranslationValue(this.xml);
                CreateHistoryStep("xml");
            }
        }

        /// <summary>
        /// A null or empty value becomes a single empty paragraph. The field is written directly
        /// rather than through Xml, so no history step is recorded. Init resets cursor and
        /// selection only once activated.
        /// </summary>
        protected override void LanguageChange(object value)
        {
            var str = (string)value;
            if (string.IsNullOrEmpty(str))
                this.xml = string.Format("<{0}><{1}></{1}></{0}>", "content", "p");
            else
                this.xml = str;
            this.text = (new TextIterator(this.xml)).Proceed(base.SessionProfile).Text;
            if (IsActivated)
                Init();
        }

        public override float MiddleLine { get { return this.middleLine; } }

        /// <summary>
        /// Resizing is off only for a region placed directly on a worksheet in Note mode; any
        /// region inside a container can be resized.
        /// </summary>
        internal bool IsResizingSupported { get { return this.Parent == null || this.Parent.Mode != PresentationMode.Note || this.Container != null; } }

        public override bool TabStop
        {
            get
            {
                // A region whose whole text is "●" is skipped by tab navigation.
                if (this.text == "●")
                    return false;
                return base.TabStop;
            }
        }

        public override Rectangle CurrentCursorLocation { get { return this.currentCursorBounds; } }

        /// <summary>
        /// A region that cannot be resized never counts as empty, nor does one whose caret is on a
        /// list item. Otherwise it is empty when the text, without trailing newlines, is empty.
        /// </summary>
        public override bool IsEmpty()
        {
            if (!IsResizingSupported)
                return false;
            if (this.cursor != null && !string.IsNullOrEmpty(this.cursor.ListItem))
                return false;
            return string.IsNullOrEmpty(this.ToString());
        }
    }
}
