/*
 * Keeps the stack of open tags and works out the font and paragraph format in effect at its top.
 * Push and Pop change the stack and drop the cached FontMeta. The getter then rebuilds it,
 * starting from defaults read from the * style and applying each open tag from outermost to
 * innermost. A parallel stack of open ol and ul lists counts li items so that IsListItem can
 * produce the marker for the current item.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal class TagMetaManager
    {
        /// <summary>
        /// Cache of the computed format; null means it is rebuilt on the next read.
        /// </summary>
        private FontMeta fontMeta;
        private readonly StylesManager styles;
        private readonly List<TagMeta> tags;
        /// <summary>
        /// Open ol and ul tags with the count of li items pushed under each, innermost last.
        /// </summary>
        private readonly List<KeyValuePair<string, int>> lists;

        private readonly float defSize;
        private readonly bool defBold;
        private readonly bool defItalic;
        private readonly bool defUnderlined;
        private readonly string defFace = string.Empty;
        private readonly string defHref = string.Empty;
        private readonly System.Drawing.Color defColor = Color.Empty;
        private readonly System.Drawing.Color defBgColor = Color.Empty;
        private readonly float defLineHeight;
        private readonly float defTextIndent;
        private readonly float defPaddingLeft;
        private readonly float defPaddingRight;
        private readonly float defMarginTop;
        private readonly float defMarginBottom;
        private readonly string defListStyleType = string.Empty;
        private readonly string defDisplay = string.Empty;
        /// <summary>
        /// Alignment, right padding and the margins are never assigned here and keep their default
        /// values.
        /// </summary>
        private readonly LineAlignment defAlignment;

        public virtual FontMeta FontMeta
        {
            get
            {
                if (fontMeta == null)
                {
                    float size = defSize;
                    bool bold = defBold;
                    bool italic = defItalic;
                    bool underline = defUnderlined;
                    string face = defFace;
                    Color color = defColor;
                    Color bgColor = defBgColor;
                    LineAlignment alignment = defAlignment;
                    float lineHeight = defLineHeight;
                    float textIndent = defTextIndent;
                    float paddingLeft = defPaddingLeft;
                    float paddingRight = defPaddingRight;
                    float marginTop = defMarginTop;
                    float marginBottom = defMarginBottom;
                    string listStyleType = defListStyleType; 
                    string href = defHref;

                    // Flags
                    bool isSizeDefined = false;
                    bool isColorDefined = false;
                    bool isBackgroundColorDefined = false;

                    // Tags are applied outermost first, so an inner tag's styles are parsed after
                    // its ancestors'. For each tag, the stylesheet rules for its name are parsed
                    // before its own style attribute.
                    foreach(TagMeta meta in tags)
                    {
                        // For a link, underline, dark blue and the href are set before this tag's
                        // styles are parsed.
                        if (!string.IsNullOrEmpty(meta.Href))
                        {
                            underline = true;
                            color = Color.DarkBlue;
                            href = meta.Href;
                        }

                        FormatIterator.ParseStyle(styles.GetStyles(meta.TagName),
                            ref bold, ref italic, ref underline, ref face, ref size, ref color, ref bgColor,
                            ref lineHeight, ref alignment, ref textIndent, ref paddingLeft, ref paddingRight, ref marginTop, ref marginBottom,
                            ref isSizeDefined, ref isColorDefined, ref isBackgroundColorDefined, ref listStyleType);

                        if (meta.HasStyle)
                        {
                            FormatIterator.ParseStyle(meta.Style,
                                ref bold, ref italic, ref underline, ref face, ref size, ref color, ref bgColor,
                                ref lineHeight, ref alignment, ref textIndent, ref paddingLeft, ref paddingRight, ref marginTop, ref marginBottom,
                                ref isSizeDefined, ref isColorDefined, ref isBackgroundColorDefined, ref listStyleType);
                        }
                    }

                    // Each flag that is true adds its style bit; with none set the value is 0.
                    var fontStyle = (bold ? TalviMex.Drawing.FontfaceStyle.Bold : 0) | (italic ? TalviMex.Drawing.FontfaceStyle.Italic : 0) | (underline ? TalviMex.Drawing.FontfaceStyle.Underline : 0);
                    fontMeta = new FontMeta(face, size, fontStyle, color, bgColor, lineHeight, alignment, textIndent, paddingLeft, paddingRight, marginTop, marginBottom, href);
                    fontMeta.IsSizeDefined = isSizeDefined;
                    fontMeta.IsColorDefined = isColorDefined;
                    fontMeta.IsBackgroundColorDefined = isBackgroundColorDefined;
                }

                return fontMeta;
            }
        }

        public TagMetaManager(StylesManager styles)
        {
            this.lists = new List<KeyValuePair<string, int>>();
            this.tags = new List<TagMeta>();
            this.styles = styles;
            this.fontMeta = null;

            var tag = styles.GetStyles("*");
            // Defaults come from the * rule. A missing font-family falls back to the platform's
            // generic monospace face, and a missing size falls back to 10.
            defFace = tag.GetString("font-family", TalviMex.Drawing.Graphics.Specifics.GenericMonospace.Name);
            defHref = string.Empty;
            defSize = tag.GetSingle("font-size", 10);
            // Bold, italic and underline are on only for the exact values bold, italic and
            // underline.
            defBold = tag.GetString("font-weight", "normal") == "bold";
            defItalic = tag.GetString("font-style", "regular") == "italic";
            defUnderlined = tag.GetString("text-decoration", "none") == "underline";
            defColor = TalviMex.Drawing.Graphics.GetColorByName(tag.GetString("color", "#000000"));
            defBgColor = TalviMex.Drawing.Graphics.GetColorByName(tag.GetString("background-color", "#ffffff"));
            defLineHeight = 1.0f;
            defTextIndent = 0;
            defPaddingLeft = 0;
            defListStyleType = string.Empty;
            defDisplay = string.Empty;
        }

        public void Push(string tagName, string style, string href)
        {
            this.tags.Add(new TagMeta(tagName, style, href));
            // Any push changes the inherited format, so the cached font is discarded.
            this.fontMeta = null;

            if ("ol".Equals(tagName, StringComparison.InvariantCultureIgnoreCase) ||
                "ul".Equals(tagName, StringComparison.InvariantCultureIgnoreCase))
            {
                lists.Add(new KeyValuePair<string, int>(tagName, 0));
            }
            else if ("li".Equals(tagName, StringComparison.InvariantCultureIgnoreCase))
            {
                // An li increments the item count of the innermost open list, so an ol or ul must
                // have been pushed before it.
                lists[lists.Count - 1] = new KeyValuePair<string, int>(lists[lists.Count - 1].Key, lists[lists.Count - 1].Value + 1);
            }
        }

        public TagMeta Pop()
        {
            var meta = this.Peek();

            // Closing a list drops its counter. Closing an li leaves the counts alone, so
            // numbering continues with the next item.
            if ("ol".Equals(meta.TagName, StringComparison.InvariantCultureIgnoreCase) ||
                "ul".Equals(meta.TagName, StringComparison.InvariantCultureIgnoreCase))
            {
                lists.RemoveAt(lists.Count - 1);
            }

            tags.RemoveAt(tags.Count - 1);
            fontMeta = null;
            return meta;
        }

        /// <summary>
        /// Expects at least one pushed tag.
        /// </summary>
        public TagMeta Peek()
        {
            return tags[tags.Count - 1];
        }

        /// <summary>
        /// Returns a copy ordered innermost first; changing the copy leaves the stack as it is.
        /// </summary>
        public List<TagMeta> GetTagsReversed()
        {
            List<TagMeta> revert = new List<TagMeta>(tags);
            revert.Reverse();
            return revert;
        }

        /// <summary>
        /// Markers come from the innermost list only. In an ol after its third li, listItem is "3."
        /// and listType "1."; a ul gives a bullet with listType "*".
        /// </summary>
        public bool IsListItem(out string listType, out string listItem)
        {
            if (lists.Count == 0)
            {
                listItem = null;
                listType = null;
                return false;
            }

            var list = lists[lists.Count - 1];
            if ("ol".Equals(list.Key, StringComparison.InvariantCultureIgnoreCase))
            {
                listItem = $"{lists[lists.Count - 1].Value}{"."}";
                listType = "1.";
            }
            else
            {
                listItem = "●";
                listType = "*";
            }

            return true;
        }
    }
}
