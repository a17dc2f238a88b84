namespace TalviMex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using TalviMex.Manager;
    using TalviMex.Drawing;
    using TalviMex.Math;
    using System.Text.RegularExpressions;

    internal partial class InsertIntoIterator : XmlDocIterator
    {
        /// <summary>
        /// Turns a typed trigger into an embedded region: the word before the cursor is checked
        /// against each rule in order, and the first rule whose trigger and pattern both match
        /// wins.
        /// </summary>
        private IInsertValue PerformAutoReplacement(XmlTag tag, int index, IInsertValue ins)
        {
            // Text blocks nested in a container and pasted markup are never auto-replaced; the
            // insert is returned unchanged.
            if (textRegion.Container != null || ins.IsHtml) return ins;

            string match = string.Empty;
            // Offset of the cursor inside this text tag, so parts before it form the word being
            // typed.
            int endPos = this.cursorPosition - index;
            string[] p = tag.GetTextParts();

            MatchResult result = null;
            // Walks back from the cursor and stops at the first whitespace part, so only the last
            // word is matched; an empty word still reaches the rules below.
            for (int i = endPos - 1; i >= 0; --i)
            {
                if (Regex.IsMatch(p[i], "[ \t\r\n]"))
                    break;
                match = p[i] + match;
            }
            foreach (MatchInput input in replacements)
            {
                // Each rule group is skipped while its option is off in the text region; names
                // without a case always apply.
                switch (input.Name)
                {
                    case "AutoEquations":
                        if (!textRegion.AutoEquations) continue;
                        break;
                    case "AutoHorizontalRule":
                        if (!textRegion.AutoHorizontalRule) continue;
                        break;
                }
                Match m = Regex.Match(ins.Value, input.Insert);
                // Both the inserted value and the typed word must match at position 0, so a
                // pattern found later in the string does not trigger a replacement.
                if (m.Success && m.Index == 0)
                {
                    Match m2 = Regex.Match(match, input.Pattern);
                    if (m2.Success && m2.Index == 0)
                    {
                        // The region receives the typed word plus the inserted character, and
                        // Index holds the word length to delete from the text.
                        result = new MatchResult(match.Length, input.IsMath, match + ins.Value, input.CheckDefinitions);
                        break;
                    }
                }
            }

            if (result != null)
            {
                // A null id means no region was created or a definition check failed, so the plain
                // insert is kept.
                string id = CreateRegion(tag, index, result);
                if (id != null)
                    ins = new InsertText(id);
            }

            return ins;
        }

        /// <summary>
        /// Builds a math region or a separator region for the match, removes the typed word from
        /// the text tag and returns the id of the new child, or null.
        /// </summary>
        private string CreateRegion(XmlTag tag, int index, MatchResult result)
        {
            RegionBase region = null;
            if (result.IsMath)
            {
                if (Worksheet.TryGetRegionByTagName(this.textRegion.GetSessionProfile(), "math", out region) && region is RegionEvaluable)
                {
                    region.Focused = true;
                    region.PrePainter();
                    // Feeds the text to the math region one character at a time, as if typed, so
                    // it parses it the same way as keyboard input.
                    foreach (char c in result.Text)
                        region.OnCommandSend(c.ToString());
                    // With definition checks on, any variable or function not defined in the
                    // current store cancels the replacement, so plain words followed by "(" or an
                    // operator stay text.
                    if (result.CheckDefinitions)
                    {
                        Store store = textRegion.Children.GetCurrentStore();
                        foreach (var term in (region as RegionEvaluable).Terms)
                        {
                            if (term.Type == TermType.Variable || term.Type == TermType.Function)
                            {
                                // Terms with the text "#" are not checked.
                                if (term.Text == "#")
                                    continue;
                                if (!store.IsDefined(term, true))
                                    return null;
                            }
                        }
                    }
                }
            }
            else if (Worksheet.TryGetRegionByTagName(this.textRegion.GetSessionProfile(), "area", out region) && region is ISeparatorObject)
            {
                (region as ISeparatorObject).Single = false;
                (region as ISeparatorObject).Top = false;
            }
            // Reached when no region could be created for the tag name or it had the wrong type.
            if (region == null)
                return null;

            // Length turns negative by the word length and the cursor moves back by the same
            // amount; the word is then cut from the tag at the new cursor offset.
            this.Length = -result.Index;
            this.cursorPosition += this.Length;
            tag.RemoveText(this.cursorPosition - index, result.Index);
            return textRegion.Children.Add(region);
        }

        protected override void ProceedXmlDoc(XmlDoc xmlDoc)
        {
            foreach (KeyValuePair<int, XmlTag> entry in this.LookUp)
            {
                // LookUp is walked in order of position, so once an entry starts past the cursor
                // no later entry can hold it.
                if (cursorPosition < entry.Key) break;

                XmlTag tag;
                switch (entry.Value.Type)
                {
                    case XmlType.Tag:
                        // Only an element whose start covers the cursor is used; a fresh empty
                        // text tag is added so the insert has a text node to go into.
                        if (cursorPosition >= entry.Key + entry.Value.TypeLength) continue;
                        tag = new XmlTag(this.manager.GetFor(string.Empty));
                        // if now in <BR> (BR is single then only inserting several Length-means text to be inserted
                        if (entry.Value.Parent != null && entry.Value.Name == "br")
                        {
                            // A br cannot hold children, so the new text goes in front of it in
                            // its parent.
                            int parentIndex = entry.Value.Parent.ChildIndexOf(entry.Value);
                            entry.Value.Parent.InsertChild(parentIndex, tag);
                        }
                        else
                        {
                            entry.Value.AddChild(tag);
                        }
                        break;
                    case XmlType.Text:
                        // Uses ">" so a cursor right at the end of a text tag still inserts into
                        // it.
                        if (cursorPosition > entry.Key + entry.Value.TypeLength) continue;
                        tag = entry.Value;
                        break;
                    default: continue;
                }

                // <p>TEXT</p> first try to insert text fragment
                if (this.InsertText(entry.Key, tag)) return;

                // <p>TEXT</p> try to insert new tag fragments
                if (InsertTag(entry.Key, tag)) return;
            }
        }

        /// <summary>
        /// Splits the text tag at the cursor into left text, inserted content and right text;
        /// returns false to leave Enter or a list trigger to InsertTag.
        /// </summary>
        private bool InsertText(int index, XmlTag xmlTag)
        {
            IInsertValue replacement = this.PerformAutoReplacement(xmlTag, index, insert);
            // A plain Enter with no replacement splits the paragraph in InsertTag, so it is not
            // inserted here as text.
            if (!modPressed && replacement.Value == "\r" && insert.Value == "\r")
            {
                return false;
            }

            string[] parts = xmlTag.GetTextParts();  // get text parts of a tag and insert new character

            // A list marker is left to InsertTag, which turns the paragraph into a list.
            if (ListTagFor(xmlTag, parts) != null)
                return false;

            int localized = this.cursorPosition - index;    // position of a cursor in current char value
            // Concatenates parts from i up to the cursor offset and returns where it stopped; the
            // second call adds nothing, so k starts at the cursor offset and the right part gets
            // the rest.
            int appendParts(int i, ref string d) { for (; i < localized; ++i) d += parts[i]; return i; }
            string partL = "";
            appendParts(0, ref partL);
            string partR = "";
            int k = appendParts(localized, ref partR);
            for (; k < parts.Length; ++k) partR += parts[k];

            // localized parts
            XmlTag parentTag = xmlTag.Parent;
            // The old tag is replaced in place by up to three siblings, with parentIndex advanced
            // after each so they keep their order.
            int parentIndex = parentTag.ChildIndexOf(xmlTag);
            parentTag.RemoveChild(xmlTag);

            // insert going in front
            parentTag.InsertChild(parentIndex++, new XmlTag(this.manager.GetFor(partL)));

            int l;
            if (replacement.IsHtml)
                l = this.HandleHtml((InsertHtml)replacement, xmlTag.Parent, ref parentIndex);
            else
                l = this.HandleText(replacement.Value, parentTag, ref parentIndex);
            parentTag.InsertChild(parentIndex++, new XmlTag(this.manager.GetFor(partR)));

            // Length and cursor grow by the inserted length, so the cursor ends after the new
            // content.
            this.Length += l;
            this.cursorPosition += l;

            return true;
        }

        /// <summary>
        /// Each carriage return becomes a br tag and the text between them becomes text tags; empty
        /// pieces are not added. The returned length is that of the whole input text.
        /// </summary>
        private int HandleText(string text, XmlTag parent, ref int idx)
        {
            string value = string.Empty;
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] == '\r')
                {
                    // first we encountered a <enter> so we should add a string before it
                    if (!string.IsNullOrEmpty(value))
                    {
                        parent.InsertChild(idx++, new XmlTag(this.manager.GetFor(value)));
                        value = string.Empty;
                    }
                    parent.InsertChild(idx++, new XmlTag("br", string.Empty, string.Empty));
                }
                else
                    value += text[i];
            }

            // add remaining text
            if (!string.IsNullOrEmpty(value))
                parent.InsertChild(idx++, new XmlTag(this.manager.GetFor(value)));

            return this.manager.GetFor(text).Count;
        }

        /// <summary>
        /// Handle HTML insert.
        /// </summary>
        /// <param name="html">To iterate.</param>
        /// <param name="parent">Root element of an <see cref="XmlDoc"/>.</param>
        /// <param name="idx">Position iterator.</param>
        private int HandleHtml(InsertHtml html, XmlTag parent, ref int idx)
        {
            // Returns the added length, counting only tags placed as whole siblings; the first tag
            // merged into the clone is not counted.
            int output = 0;

            XmlTag doc = html.Document;
            if (doc == null) return output;

            // in case of return so we'll be in empty tag      <p><b>...</b>|</p>
            XmlTag decreasedParent = parent;

            // if we already have something in document, skip index insert
            // (<nl> is the first appearance of a tag so the document is not empty at the time)
            if (doc.Count > 0 && FormatIterator.IsFirstLevelTag(doc[0].Name))
            {
                // Climbs to the enclosing first-level tag, such as a paragraph, because pasted
                // first-level tags cannot nest inside it.
                while (!FormatIterator.IsFirstLevelTag(decreasedParent.Name))
                    decreasedParent = decreasedParent.Parent;

                XmlTag parentParent = decreasedParent.Parent;
                int parentParentIdx = parentParent.ChildIndexOf(decreasedParent);
                parentParent.RemoveChild(decreasedParent);


                // <parentParent> <clone <i> text </i>
                XmlTag clone = new XmlTag(decreasedParent.Name, decreasedParent.GetStyleAttr(), decreasedParent.Href);
                // The children before the insert point stay with a copy of the enclosing tag, and
                // the first pasted tag is appended after them.
                for (int i = 0; i < idx; ++i)
                    clone.AddChild(decreasedParent[i]);
                clone.AddChild(doc[0]);
                parentParent.InsertChild(parentParentIdx++, clone);

                // downside of an tree
                for (int i = 1; i < doc.Count; ++i)
                {
                    XmlTag insert = doc[i];
                    parentParent.InsertChild(parentParentIdx++, insert);
                    output += insert.TypeLength;
                }

                // increase the last added tag so the <i> part will remain in the root tag
                XmlTag last = doc[doc.Count - 1];
                // The children after the insert point move into the last pasted tag, so text after
                // the cursor ends up after the pasted content.
                for (int i = idx; i < decreasedParent.Count; ++i)
                    last.AddChild(decreasedParent[i]);  // </span>|</i></p>
            }
            else  // insert into some initial document
            {
                for (int i = 0; i < doc.Count; ++i)
                {
                    XmlTag insert = doc[i];
                    decreasedParent.InsertChild(idx++, insert);
                    output += insert.TypeLength;
                }
            }

            return output;
        }

        /// <summary>
        /// Replaces previously parsed <paramref name="xmlTag"/>,
        /// so the structure becomes:
        /// <code>
        /// parent.parent begin tag {ignore=10}
        /// begin li {ignore=4}
        /// xmlTag count defined by listTag[r,R,1,a,A].Length {style=xmlTag.Parent.style}
        /// finish li {ignore=5}
        /// parent.parent finish tag {ignore=11}
        /// </code>
        /// <c>r,R,1,a,A --{ListTypes.ListItem}--> (ul, ol(lower-roman, upper-roman, 1, lower-latin, upper-latin)</c><br/>
        /// </summary>
        /// <param name="xmlTag">Text containing markup of a format text</param>
        /// <param name="listTag">Markup type which we found in <c>htmlLines</c></param>
        /// <param name="count">Length of a given markup</param>
        private void ReplaceByList(XmlTag xmlTag, string listTag, int count)
        {
            // Swaps the whole paragraph for a list with one empty item, which drops the typed
            // marker; the style is copied with padding-left raised by 30.
            XmlTag parentXmlTag = xmlTag.Parent;
            XmlTag doc = parentXmlTag.Parent;
            int docIdx = doc.ChildIndexOf(parentXmlTag);
            doc.RemoveChild(parentXmlTag);

            string style = string.Empty;
            foreach (var entry in parentXmlTag.Styles)
            {
                string value = entry.Value;
                if ("padding-left".Equals(entry.Key))
                {
                    // "10px" or "10" becomes "40px".
                    value = (float.Parse(value.EndsWith("px") ? value.Remove(value.Length - 2) : value, NumberFormatInfo.InvariantInfo) + 30)
                        .ToString(NumberFormatInfo.InvariantInfo) + "px";
                }

                style += string.Format("{0}: {1}; ", entry.Key, value);
            }

            XmlTag list = new XmlTag(listTag, style.Trim(), parentXmlTag.Href);
            XmlTag listItem = new XmlTag("li", string.Empty, string.Empty);
            list.AddChild(listItem);

            doc.InsertChild(docIdx, list);

            // Moves the cursor back by the marker length, as the marker text is gone.
            this.Length = -count;
            this.cursorPosition += this.Length;
        }

        /// <summary>
        /// The list tag for the marker text in parts, or null. A list starts only from a space
        /// typed after a paragraph holding just the marker text, with auto lists on.
        /// </summary>
        private string ListTagFor(XmlTag xmlTag, string[] parts)
        {
            if (this.textRegion.AutoLists && xmlTag.Parent.Name == "p" && xmlTag.Parent.Count == 1
                && insert.Value == " " && parts.Length > 0)
            {
                foreach (var entry in listTypes)
                {
                    if (entry.Key.Length == parts.Length)
                    {
                        bool match = true;
                        for (int i = 0; i < entry.Key.Length; ++i)
                        {
                            if (entry.Key[i].ToString() != parts[i])
                            {
                                match = false;
                                break;
                            }
                        }
                        if (match) return entry.Value;
                    }
                }
            }
            return null;
        }

        private bool InsertTag(int index, XmlTag xmlTag)
        {
            string[] parts = xmlTag.GetTextParts();

            string listTag = ListTagFor(xmlTag, parts);
            if (listTag != null)
            {
                this.ReplaceByList(xmlTag, listTag, parts.Length);
                return true;
            }

            // Enter in the last, empty list item leaves the list: the item becomes a new paragraph
            // after the list, and an empty list is removed.
            if (!modPressed && insert.Value == "\r")
            {
                // splits by <br> tag
                if (xmlTag.Type == XmlType.Text && xmlTag.Length == 0 && xmlTag.Parent.Name == "li"
                    && xmlTag.Parent.Count == 1 && xmlTag.Parent.Next == null)
                {
                    // if we now in empty list item -> split it
                    XmlTag p = xmlTag.Parent;
                    XmlTag parentList = p.Parent;
                    int parentListIdx = parentList.Parent.ChildIndexOf(parentList);
                    parentList.Parent.InsertChild(parentListIdx + 1, new XmlTag("p", p.GetStyleAttr(), p.Href));
                    parentList.RemoveChild(p);
                    if (parentList.Count == 0)
                        parentList.Parent.RemoveChild(parentList);
                }
                else
                {
                    this.SplitParagraph(this.cursorPosition - index, xmlTag);
                }

                // paragraph broken in half
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits every tag from the text up to the first-level tag at the given offset, and
        /// replaces that tag by a left and a right copy with the same style and link.
        /// </summary>
        private void SplitParagraph(int separator, XmlTag xmlTag)
        {
            List<XmlTag> arr = new List<XmlTag>();
            XmlTag oldD = xmlTag;
            arr.Add(oldD);
            while (!FormatIterator.IsFirstLevelTag(oldD.Name))
            {
                oldD = oldD.Parent;
                arr.Add(oldD);
            }

            // the most parent decreased XmlTag - it should be split, for instance <p>...</p>
            string style = oldD.GetStyleAttr();
            XmlTag pLeft = new XmlTag(oldD.Name, style, oldD.Href);
            XmlTag pRight = new XmlTag(oldD.Name, style, oldD.Href);

            // Only a single chain starting at a first-level tag needs no recursive split; both
            // halves then stay empty.
            if (arr.Count > 1)
                this.RecurseSplit(arr, arr.Count - 2, pLeft, pRight, separator);

            XmlTag root = oldD.Parent;
            int idx = root.ChildIndexOf(oldD);
            root.RemoveChild(oldD);
            root.InsertChild(idx, pLeft);
            root.InsertChild(idx + 1, pRight);

            // The new paragraph break counts as one position, so the cursor moves one step
            // forward.
            this.Length = 1;
            this.cursorPosition += this.Length;
        }

        /// <summary>
        /// <c>r1q2si2ti3t</c>-><br/>
        /// <c>r1q2</c>
        /// <c>si2ti3t</c> split initial tag only on the <paramref name="separator"/><br/>
        /// <c>q2</c>-><c>[i3[0]+b[0]+i3[1]+b[1]+i3[2]+b[2]+d[0],[1]]=[i3,b,i3,b,i3,b,d]</c>
        /// <c>i2=[i3,d,i3]</c><br/>
        /// <c>r=[l,e,f,t,[0]]</c>
        /// <c>t=[i2[0]+r[0]+i2[1]+r[1]+i2[2],[1]+r[2]+i2[3]]=[i2,l,e,f,t,i2,null]</c>
        /// <h2>Result snippet</h2>
        /// <code>
        /// [t=[i2[0]+r[0]+i2[1]+r[1]+i2[2],[1]+r[2]+i2[3]]=[i2,l,e,f,t,i2,null]
        /// r=[l,e,f,t,[0]]
        /// i2=[i3,d,i3]
        /// q2=[i3[0]+b[0]+i3[1]+b[1]+i3[2]+b[2]+d[0],[1]]=[i3,b,i3,b,i3,b,d]]
        /// </code>
        /// </summary>
        /// <param name="arr">contains the tags list {$,r,i,q}</param>
        /// <param name="i">current iterator state for arr</param>
        /// <param name="left">everything in front of a separator</param>
        /// <param name="right">after a separator</param>
        /// <param name="separator">offset where tag is splitted</param>
        private void RecurseSplit(List<XmlTag> arr, int i, XmlTag left, XmlTag right, int separator)
        {
            XmlTag root = arr[i].Parent;
            int j = root.ChildIndexOf(arr[i]);

            XmlTag newDL, newDR;
            if (arr[i].Type == XmlType.Text)
            {
                string[] parts = arr[i].GetTextParts();

                int k = 0;
                string valueL = string.Empty;
                // Parts before the offset go left and the rest go right; the offset is read only
                // when splitting the text tag.
                for (; k < separator; ++k)
                    valueL += parts[k];  // split parts in two
                string valueR = string.Empty;
                for (; k < parts.Length; ++k)
                    valueR += parts[k];

                newDL = new XmlTag(this.manager.GetFor(valueL));
                newDR = new XmlTag(this.manager.GetFor(valueR));
            }
            else
            {
                string style = arr[i].GetStyleAttr();
                newDL = new XmlTag(arr[i].Name, style, arr[i].Href);
                newDR = new XmlTag(arr[i].Name, style, arr[i].Href);
            }

            // add all previous tags to the left and to the right; AddChild takes each tag out of
            // root, so arr[i] moves to the front and the tags after it follow
            for (int k = 0; k < j; ++k) left.AddChild(root[0]);
            left.AddChild(newDL);
            right.AddChild(newDR);
            while (root.Count > 1) right.AddChild(root[1]);

            // ->left=t.left[0]+t.right[0]+t.left[1]+t.right[1]+t.left[2]
            // ->right=[t.left[2]+t.right[2],t.left[3]+t.right[3]]
            if (i > 0) RecurseSplit(arr, i - 1, newDL, newDR, separator);
        }


        private partial class MatchInput
        {
            public MatchInput(string pattern, bool isMath, string insert, bool checkDefinitions, string name)
            {
                this.Pattern = pattern;
                this.IsMath = isMath;
                this.Insert = insert;
                this.CheckDefinitions = checkDefinitions;
                this.Name = name;
            }
        }

        private partial class MatchResult
        {
            public MatchResult(int index, bool isMath, string text, bool checkDefinitions)
            {
                this.Index = index;
                this.IsMath = isMath;
                this.Text = text;
                this.CheckDefinitions = checkDefinitions;
            }
        }

        static InsertIntoIterator()
        {
            replacements = new List<MatchInput>()
            {
                new MatchInput("[-]{3,}", false, "\\r", false, "AutoHorizontalRule"),
                new MatchInput("([(]?[-+]?)*[\\p{L}0-9]+([,.][\\p{L}0-9]+)?", true, "(=|==)", false, "AutoEquations"),
                new MatchInput("([(]?[-+]?)*[\\p{L}0-9]+([,.][\\p{L}0-9]+)?[(]", true, "[^ \\t\\r]", true, "AutoEquations"),
                new MatchInput("([(]?[-+]?)*[']", true, "[\\p{L}]", false, "AutoEquations"),
                new MatchInput("([(]?[-+]?)*[\\p{L}0-9]+([,.][\\p{L}0-9]+)?[-+*/^≡≡<≤>≥¬≠|¤:∓±†]", true, "[^ \\t\\r]", true, "AutoEquations"),
            };
        }
    }
}
