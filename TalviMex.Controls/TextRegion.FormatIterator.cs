/*
 * Rewrites rich-text XML to apply a style or another attribute, as an XmlIterator subclass that
 * reacts to tag starts and text runs. With no selection, HandleTagStart edits the style of the one
 * tag at currentTagIndex and toggles off properties that already have the requested value. With a
 * selection, HandleXml splits each overlapping text run. Unselected parts are written as they
 * were. Selected parts are wrapped either in a new span or in reopened copies of the enclosing
 * tags with merged style. Static helpers classify block tags, turn b, strong, i and u into styled
 * spans, and parse CSS-like style strings.
 */
namespace TalviMex.Controls
{
    using TalviMex.Drawing;
    using static TalviMex.Manager.TermsConverter;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Xml;
    using Graphics = TalviMex.Drawing.Graphics;

    internal class FormatIterator : XmlIterator
    {
        // Selection bounds in plain-text positions; -1 when there is no selection.
        private int SelectionStart { get; }
        private int SelectionEnd { get; }
        // Position of the tag that is restyled when there is no selection.
        private readonly int currentTagIndex;
        /// <summary>
        /// Name of the attribute to set and its value; when the name is style, the value is a
        /// semicolon-separated declaration list.
        /// </summary>
        private readonly string attrName;
        private readonly string attrValue;

        public FormatIterator(TextRegion textRegion, string xmlStr, int selectionStart, int selectionEnd, int currentTagIndex, string attrName, string attrValue)
            : base(xmlStr)
        {
            this.SelectionStart = textRegion.GetCorrectedCursorPosition(selectionStart);
            this.SelectionEnd = textRegion.GetCorrectedCursorPosition(selectionEnd);
            this.currentTagIndex = currentTagIndex;
            this.attrName = attrName;
            this.attrValue = attrValue;
        }

        /// <summary>
        /// Containers that hold blocks (content, ul, ol), matched ignoring case; IsFirstLevelTag
        /// below matches the blocks themselves, p and li.
        /// </summary>
        public static bool IsZeroLevelTag(string tagName)
        {
            return "content".Equals(tagName, StringComparison.InvariantCultureIgnoreCase)
                    || "ul".Equals(tagName, StringComparison.InvariantCultureIgnoreCase)
                    || "ol".Equals(tagName, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsFirstLevelTag(string tagName)
        {
            return "p".Equals(tagName, StringComparison.InvariantCultureIgnoreCase) || "li".Equals(tagName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Maps b and strong, i and u to a span and prepends the matching CSS declaration to style.
        /// Any other name is returned unchanged with style untouched, including upper-case forms,
        /// because this switch is case-sensitive.
        /// </summary>
        public static string GetTagFormat(string tagName, ref string style)
        {
            switch (tagName)
            {
                case "b":
                case "strong":
                    style = string.Format("{0}: bold;", "font-weight") + style;
                    return "span";

                case "i":
                    style = string.Format("{0}: italic;", "font-style") + style;
                    return "span";

                case "u":
                    style = string.Format("{0}: underline;", "text-decoration") + style;
                    return "span";

                default:
                    return tagName;
            }
        }

        /// <summary>
        /// Copies known properties into the ref outputs and leaves every other output unchanged;
        /// unknown keys and unlisted text-align values are ignored. Sizes, indents, paddings and
        /// margins are read only with a px suffix, and line-height only with em, parsed in the
        /// invariant culture: 12px gives 12 while 12pt is skipped. A non-numeric prefix makes
        /// float.Parse throw a FormatException.
        /// </summary>
        public static void ParseStyle(StyleProperties props, ref bool bold, ref bool italic, ref bool underlined,
            ref string face, ref float size, ref Color color, ref Color bgColor,
            ref float lineHeight,
            ref LineAlignment textAlignment,
            ref float textIndent, ref float paddingLeft, ref float paddingRight, ref float marginTop, ref float marginBottom,
            ref bool isSizeDefined, ref bool isColorDefined, ref bool isBackgroundColorDefined, ref string listStyleType)
        {
            foreach (KeyValuePair<string, string> kvp in props.properties)
            {
                string key = kvp.Key;
                string value = kvp.Value;
                switch (key)
                {
                    case "font-weight":
                        bold = value == "bold";
                        continue;

                    case "font-style":
                        italic = value == "italic";
                        continue;

                    case "text-decoration":
                        underlined = value == "underline";
                        continue;

                    case "text-align":
                        switch (value)
                        {
                            case "left":
                                textAlignment = LineAlignment.Left;
                                break;

                            case "right":
                                textAlignment = LineAlignment.Right;
                                break;

                            case "center":
                                textAlignment = LineAlignment.Center;
                                break;

                            case "justify":
                                textAlignment = LineAlignment.Justify;
                                break;
                        }
                        continue;

                    case "font-family":
                        face = value;
                        continue;

                    case "font-size":
                        if (value.EndsWith("px"))
                        {
                            size = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                            isSizeDefined = true;
                        }
                        continue;

                    case "line-height":
                        if (value.EndsWith("em"))
                        {
                            lineHeight = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    case "text-indent":
                        if (value.EndsWith("px"))
                        {
                            textIndent = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    case "padding-left":
                        if (value.EndsWith("px"))
                        {
                            paddingLeft = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    case "padding-right":
                        if (value.EndsWith("px"))
                        {
                            paddingRight = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    case "margin-top":
                        if (value.EndsWith("px"))
                        {
                            marginTop = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    case "margin-bottom":
                        if (value.EndsWith("px"))
                        {
                            marginBottom = float.Parse(value.Remove(value.Length - 2), CultureInfo.InvariantCulture);
                        }
                        continue;

                    // Values ending in ) such as rgb(...) are not resolved. In that case color
                    // stays undefined, but background-color is marked defined either way.
                    case "color":
                        if (!value.EndsWith(")"))
                        {
                            color = Graphics.GetColorByName(value);
                            isColorDefined = true;
                        }
                        continue;

                    case "background-color":
                        if (!value.EndsWith(")"))
                        {
                            bgColor = Graphics.GetColorByName(value);
                        }
                        isBackgroundColorDefined = true;
                        continue;

                    case "list-style-type":
                        listStyleType = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Splits on ; and then on :, keeping only pieces with exactly one colon, so a value that
        /// contains a colon is dropped. Keys and values are trimmed, and a later duplicate
        /// overrides an earlier one: color: red; font-size: 12px; color: blue gives color blue and
        /// font-size 12px. With removeNotSupported only the keys the other ParseStyle overload
        /// understands are kept.
        /// </summary>
        public static Dictionary<string, string> ParseStyle(string style, bool removeNotSupported)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(style))
            {
                return res;
            }
            string[] properties = style.Split(new char[] { ';' });
            foreach (string prop in properties)
            {
                string[] pair = prop.Split(new char[] { ':' });
                if (pair.Length == 2)
                {
                    string key = pair[0].Trim();
                    if (removeNotSupported)
                    {
                        switch (key)
                        {
                            case "font-weight":
                            case "font-style":
                            case "text-decoration":
                            case "text-align":
                            case "font-family":
                            case "font-size":
                            case "line-height":
                            case "text-indent":
                            case "padding-left":
                            case "padding-right":
                            case "margin-top":
                            case "margin-bottom":
                            case "color":
                            case "background-color":
                            case "list-style-type":
                                break;

                            default:
                                continue;
                        }
                    }
                    string val = pair[1].Trim();
                    if (!res.ContainsKey(key))
                    {
                        res.Add(key, val);
                    }
                    else
                    {
                        res[key] = val;
                    }
                }
            }
            return res;
        }

        protected override void HandleTagEnd(IteratorContext ctx)
        {
        }

        /// <summary>
        /// Acts only on the tag at currentTagIndex, and only when at least one selection bound is
        /// -1.
        /// </summary>
        protected override void HandleTagStart(IteratorContext ctx, ref string tagName, ref string style, ref string href)
        {
            if (currentTagIndex != ctx.Index)
            {
                return;
            }
            if (SelectionStart != -1 && SelectionEnd != -1)
            {
                return;
            }
            string className = string.Empty;
            string newTagName = GetTagFormat(tagName, ref className);
            // className receives the declaration from GetTagFormat, so a b tag becomes a span
            // whose style carries font-weight: bold. Joining with ; lets both parse as one list;
            // an empty piece has no colon and is skipped.
            Dictionary<string, string> parsedStyle = ParseStyle(style + ';' + className, false);
            Dictionary<string, string> parsedAttr = ParseStyle(attrValue, false);
            // Keys are copied to an array because parsedAttr is changed inside the loop. A
            // requested property equal to the existing one is removed from both dictionaries,
            // while a different value replaces the old one. For example, requesting font-weight:
            // bold on a b tag yields a span with an empty style, which toggles bold off.
            string[] keys = new string[parsedAttr.Count];
            parsedAttr.Keys.CopyTo(keys, 0);
            foreach (string attrKey in keys)
            {
                if (parsedStyle.ContainsKey(attrKey))
                {
                    if (parsedStyle[attrKey] == parsedAttr[attrKey])
                    {
                        parsedAttr.Remove(attrKey);
                    }
                    parsedStyle.Remove(attrKey);
                }
            }
            foreach (KeyValuePair<string, string> kvp in parsedAttr)
            {
                parsedStyle.Add(kvp.Key, kvp.Value);
            }
            tagName = newTagName;
            style = string.Empty;
            // Rebuilt as key: value; pairs separated by spaces and trimmed at the end; when no
            // properties remain the style is empty.
            foreach (KeyValuePair<string, string> kvp in parsedStyle)
            {
                style = style + string.Format("{0}: {1}; ", kvp.Key, kvp.Value);
            }
            style = style.Trim();
        }

        /// <summary>
        /// Text runs are reworked only in HandleXml; this always returns false.
        /// </summary>
        protected override bool HandleText(TextEntryManager.TextEntryState value, IteratorContext ctx)
        {
            return false;
        }

        protected override bool HandleXml(TextEntryManager.TextEntryState value, XmlWriter xmlStr, IteratorContext ctx)
        {
            // Skips runs that lie wholly outside the selection, as well as runs that are empty or
            // consist of a single line break.
            if (ctx.Index + value.Count < SelectionStart || ctx.Index > SelectionEnd)
            {
                return false;
            }

            if (value.Count == 0 || (value.Count == 1 && (value.Parts[0] == "\n" || value.Parts[0] == "\r")))
            {
                return false;
            }

            // Index 0 is the innermost open tag: the close loops below run from 0 outward, it is
            // the copy that receives the merged style, and reopening runs from
            // likeFirstParentIndex down to 0.
            List<TagMeta> parents = ctx.GetTagsReversed();
            List<string> existingStyles = new List<string>();
            // Index of the nearest enclosing tag that is neither a block nor a container. It stays
            // -1 when attrName is not style or when no such tag encloses the run.
            int likeFirstParentIndex = -1;

            Dictionary<string, string> toInsert = null;
            if (attrName == "style")
            {
                toInsert = ParseStyle(attrValue, false);
                for (int i = 0; i < parents.Count; i++)
                {
                    Dictionary<string, string> parentStyle = (parents[i]).GetParsedStyle();
                    if (likeFirstParentIndex == -1 && !IsFirstLevelTag(parents[i].TagName) && !IsZeroLevelTag(parents[i].TagName))
                    {
                        likeFirstParentIndex = i;
                    }
                    foreach (KeyValuePair<string, string> kvp in parentStyle)
                    {
                        // Each parent contributes at most its first key that is requested and not
                        // yet seen, so the nearest tag that sets a property decides. If that tag's
                        // value already matches, the property is dropped from toInsert.
                        if (toInsert.ContainsKey(kvp.Key) && !existingStyles.Contains(kvp.Key))
                        {
                            existingStyles.Add(kvp.Key);
                            if (parentStyle[kvp.Key] == toInsert[kvp.Key])
                            {
                                toInsert.Remove(kvp.Key);
                            }
                            break;
                        }
                    }
                }
                if (toInsert.Count == 0)
                {
                    return false; //nothing to insert
                }
            }

            // Both values are part indexes within this run, and selectionLength is an exclusive
            // end rather than a length. Example: a run at 10 with 8 parts and selection 12..15
            // gives 2 and 5, so parts 0–1 stay plain, parts 2–4 are styled and parts 5–7 stay
            // plain.
            int selectionStart = Math.Max(SelectionStart - ctx.Index, 0);
            int selectionLength = Math.Min(SelectionEnd - ctx.Index, value.Count);
            int i2 = 0;

            for (; i2 < selectionStart; i2++)
            {
                WriteXmlString(value.Parts[i2], xmlStr);
            }

            // With no inline parent, the selected parts are wrapped in a new span that carries
            // attrName with the raw attrValue.
            if (likeFirstParentIndex == -1)
            {
                xmlStr.WriteStartElement("span");
                xmlStr.WriteAttributeString(attrName, attrValue);
                for (; i2 < selectionLength; i2++)
                {
                    WriteXmlString(value.Parts[i2], xmlStr);
                }
                xmlStr.WriteEndElement();//span
            }
            else
            {
                // Closes the open tags from the innermost one through the inline parent, then
                // reopens them from outer to inner. Only the selected parts get the innermost
                // tag's style merged with toInsert; the outer copies keep their own style and
                // href.
                for (int i = 0; i <= likeFirstParentIndex; i++)
                {
                    xmlStr.WriteEndElement();//parent
                }
                for (int i = likeFirstParentIndex; i >= 0; i--)
                {
                    xmlStr.WriteStartElement(parents[i].TagName);
                    string styleString;
                    if (i == 0)
                    {
                        // A copy: the tag's own style stays as it was for its later text.
                        Dictionary<string, string> style = new Dictionary<string, string>(parents[i].GetParsedStyle());
                        foreach (KeyValuePair<string, string> kvp in toInsert)
                        {
                            if (!style.ContainsKey(kvp.Key))
                            {
                                style.Add(kvp.Key, kvp.Value);
                            }
                            else
                            {
                                style[kvp.Key] = kvp.Value;
                            }
                        }
                        styleString = string.Empty;
                        foreach (KeyValuePair<string, string> kvp in style)
                        {
                            styleString += string.Format("{0}: {1}; ", kvp.Key, kvp.Value);
                        }
                        styleString = styleString.TrimEnd();
                    }
                    else
                    {
                        // Outer copies reuse the tag's style text as it is; an empty style is not
                        // written.
                        styleString = parents[i].Style.ToString();
                    }
                    if (!string.IsNullOrEmpty(styleString))
                    {
                        xmlStr.WriteAttributeString("style", styleString);
                    }
                    if (parents[i].HasHref)
                    {
                        xmlStr.WriteAttributeString("href", parents[i].Href);
                    }
                }
                for (; i2 < selectionLength; i2++)
                {
                    WriteXmlString(value.Parts[i2], xmlStr);
                }
                // Closes the styled copies and reopens the tags with their original attributes, so
                // the tags left open match those that were open before the split.
                for (int i = 0; i <= likeFirstParentIndex; i++)
                {
                    xmlStr.WriteEndElement();//parent
                }
                for (int i = likeFirstParentIndex; i >= 0; i--)
                {
                    xmlStr.WriteStartElement(parents[i].TagName);
                    if (parents[i].HasStyle)
                    {
                        xmlStr.WriteAttributeString("style", parents[i].Style.ToString());
                    }
                    if (parents[i].HasHref)
                    {
                        xmlStr.WriteAttributeString("href", parents[i].Href);
                    }
                }
            }
            // Parts after the selection are written inside the reopened tags, in their original
            // style.
            for (; i2 < value.Count; i2++)
            {
                WriteXmlString(value.Parts[i2], xmlStr);
            }
            return true;
        }

    }
}
