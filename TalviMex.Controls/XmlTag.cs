/*
 * Holds one node of a mutable document tree: either a text node wrapping a TextEntryState, or a
 * named tag with parsed styles and an optional href. Each node's parent and previous and next
 * sibling links are rewired on every add, insert and remove. Length is the entry count of the
 * node's whole subtree, and ChangeLength pushes each change up through every ancestor. TypeLength
 * is the node's own width: the entry count for text, and 0 for tags unless SetFakeLength makes it
 * 1.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;
using static TalviMex.Manager.TermsConverter.TextEntryManager;

namespace TalviMex.Controls {
    internal enum XmlType {
        Tag,
        Text
    }

    internal class XmlTag {
        readonly TextEntryState text;
        readonly List<XmlTag> children;

        public XmlTag this[int index] { get { return this.children[index]; } }
        public int Count { get { return this.children.Count; } }

        public XmlTag Parent { get; private set; }
        public XmlTag Next { get; private set; }
        public XmlTag Prevoius { get; private set; }

        public int TypeLength { get; private set; }
        public int Length { get; private set; }

        public XmlType Type { get; private set; }
        public string Href { get; private set; }
        public Dictionary<string, string> Styles { get; private set; }
        public string Name { get; private set; }

        public XmlTag(TextEntryState text) {
            this.text = text;
            this.Length = text.Count;
            this.TypeLength = this.Length;
            this.Type = XmlType.Text;
            this.children = new List<XmlTag>();
        }

        public XmlTag(string name, string style, string href) {
            this.Name = name;
            this.Length = 0;
            this.TypeLength = this.Length;
            this.Type = XmlType.Tag;
            this.Styles = FormatIterator.ParseStyle(style, false);
            this.Href = href;
            this.children = new List<XmlTag>();
        }

        public void SetFakeLength() {
            this.TypeLength = 1;
        }

        public void Rename(string name) {
            this.Name = name;
        }

        public int ChildIndexOf(XmlTag xmlTag) {
            return this.children.IndexOf(xmlTag);
        }

        /// <summary>
        /// A node that still has a parent is first detached, which also subtracts its length from
        /// the old ancestors. Links are set before the list changes, so children[position] is the
        /// node that will follow; inserting X at 1 into [A, B] links A to X to B.
        /// </summary>
        void PrepareChildBeforeAdd(XmlTag xmlTag, int position) {
            if (xmlTag.Parent != null)
                xmlTag.Parent.RemoveChild(xmlTag);

            if (position > 0) {
                xmlTag.Prevoius = this.children[position - 1];
                xmlTag.Prevoius.Next = xmlTag;
            }

            if (Count > position) {
                xmlTag.Next = this.children[position];
                xmlTag.Next.Prevoius = xmlTag;
            }

            xmlTag.Parent = this;
            ChangeLength(xmlTag.Length);
        }

        public void AddChild(XmlTag xmlTag) {
            // Removing first shortens the list, so Count gives the right last position when an
            // existing child is moved to the end.
            if (xmlTag.Parent == this)
                RemoveChild(xmlTag);
            PrepareChildBeforeAdd(xmlTag, Count);
            this.children.Add(xmlTag);
        }

        public void InsertChild(int position, XmlTag xmlTag) {
            if (xmlTag.Parent == this) {
                // Corrects the target for the removal. Moving A to 3 in [A, B, C] becomes position
                // 2 in [B, C], giving [B, C, A].
                if (ChildIndexOf(xmlTag) < position)
                    position--;
                RemoveChild(xmlTag);
            }
            PrepareChildBeforeAdd(xmlTag, position);
            this.children.Insert(position, xmlTag);
        }

        /// <summary>
        /// Unlinks the nodes just outside the range and joins them to each other; removing B and C
        /// from [A, B, C, D] links A to D.
        /// </summary>
        void PrepareChildBeforeRemove(int start, int count) {
            XmlTag prev = null;
            XmlTag next = null;

            if (start > 0) {
                prev = this.children[start - 1];
                prev.Next = null;
            }

            if (start + count < this.children.Count) {
                next = this.children[start + count];
                next.Prevoius = null;
            }

            if (next != null && prev != null) {
                prev.Next = next;
                next.Prevoius = prev;
            }
        }

        public void RemoveChild(XmlTag xmlTag) {
            // xmlTag must be a direct child; otherwise IndexOf gives -1 and the indexer in
            // RemoveRangeChild throws ArgumentOutOfRangeException.
            int index = this.children.IndexOf(xmlTag);
            RemoveRangeChild(index, 1);
        }

        public void RemoveRangeChild(int start, int count) {
            PrepareChildBeforeRemove(start, count);
            for (int i = start; i < start + count; i++) {
                this.children[i].Parent = null;
                this.children[i].Next = null;
                this.children[i].Prevoius = null;

                ChangeLength(-this.children[i].Length);
            }

            this.children.RemoveRange(start, count);
        }

        public void RemoveText(int start, int count) {
            // Meant for text nodes, since only they hold a text state. The removed count is also
            // taken off every ancestor's Length.
            this.text.RemoveOnly(start, count);
            ChangeLength(-count);
        }

        void ChangeLength(int len) {
            this.Length += len;
            if (this.Parent != null)
                this.Parent.ChangeLength(len);
        }

        public string GetStyleAttr() {
            string style = string.Empty;
            foreach (var kvp in Styles)
                style += $"{kvp.Key}: {kvp.Value}; ";
            return style.Trim();
        }

        public string GetTextValue() {
            return string.Join(string.Empty, this.text.Parts.ToArray());
        }

        public string[] GetTextParts() {
            return this.text.Parts.ToArray();
        }

        public override string ToString() {
            if (!string.IsNullOrEmpty(Name))
                return $"<{Name}>";
            if (this.text != null && this.text.Count > 0) {
                return GetTextValue();
            }
            return base.ToString();
        }
    }
}
