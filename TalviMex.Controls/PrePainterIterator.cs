/*
 * Lays out the text of a text region as lines ahead of painting. The base iterator walks the XML
 * string: each start tag pushes its formatting into the lines manager, and each text run is split
 * into words that are placed left to right, wrapping to a new line when a word would pass the
 * right edge. Xcur is the position on the current line and Xmax the widest line seen so far, which
 * Proceed turns into the region width once the walk ends. The fields correction reported by the
 * words iterator carries over from one text run to the next.
 */
namespace TalviMex.Controls
{
    using System;

    using TalviMex.Drawing;
    using TalviMex.Manager;
    using System.Xml;
    using static TalviMex.Manager.TermsConverter;

    internal partial class PrePainterIterator : XmlIterator
    {
        public PrePainterIterator(TextRegion textRegion, IGraphics g, LinesManager data, string xmlStr)
            : base(xmlStr)
        {
            this.textRegion = textRegion;
            this.graphics = g;
            this.data = data;
            this.Xmax = 0f;
            this.Xcur = 0f;
            this.fieldsCorrection = 0;
        }

        public override void Proceed(SessionProfile sessionProfile, StylesManager styles)
        {
            base.Proceed(sessionProfile, styles);

            // Measured width is the widest line plus fixed margins of 4, 2 and 8; an empty layout
            // (Xmax 0) counts as 1, giving 15, and Xmax 100 gives 114.
            this.Width = (this.Xmax == 0f ? 1f : this.Xmax) + 4f + 2f + 8f;
            // A fixed layout or a region that cannot resize ignores both the measured and the
            // custom width and takes the width limit.
            if (this.textRegion.FixedLayout || !this.textRegion.IsResizingSupported)
            {
                this.Width = this.textRegion.GetWidthLimit();
                return;
            }

            // A custom width can only widen the measured width, never narrow it.
            if (this.textRegion.CustomWidth > this.Width)
                this.Width = this.textRegion.CustomWidth;
        }

        protected override void HandleTagEnd(IteratorContext ctx) { return; }

        protected override void HandleTagStart(IteratorContext ctx, ref string tagName, ref string style, ref string href)
        {
            this.data.PushFormatting(ctx, tagName);
        }

        protected override bool HandleText(TextEntryManager.TextEntryState value, IteratorContext ctx)
        {
            WordsIterator wordsIterator = new WordsIterator(this.textRegion, this.graphics, ctx.FontMeta, value.Parts, this.fieldsCorrection);
            PreparedWord prev = null;   // hold state of a previous added word
            int fieldsCorrection0 = 0;

            // The wrap limit grows to the widest line so far, so a line already past the region
            // limit sets the width later lines may use.
            int availableWidth = this.textRegion.GetWidthLimit();
            if (Xmax > availableWidth)
                availableWidth = (int)Xmax;

            // Words are placed one step behind: prev is handled only once next is known, because a
            // following punctuation mark, or an inline after punctuation, adds to the width
            // checked for wrapping; the prev != null test keeps the loop going to place the last
            // word.
            while (wordsIterator.MoveNext() || prev != null)    // always added last word
            {
                // just start going now
                if (prev == null)
                {
                    prev = wordsIterator.Current;
                    fieldsCorrection0 = wordsIterator.FieldsCorrection;
                }
                else
                {
                    PreparedWord next = wordsIterator.Current;
                    int fieldsCorrection = wordsIterator.FieldsCorrection;

                    // padding-left if in the beginning
                    const int padding_left = 4;

                    // Left padding is applied only at the start of a line, and text indent while
                    // the lines manager reports a paragraph start.
                    if (Xcur == 0f)
                        Xcur += prev.FontMeta.PaddingLeft;
                    if (this.data.IsParagraphStart)
                        Xcur += prev.FontMeta.TextIndent;
                    
                    // A line or paragraph end is recorded at the current position, the line is
                    // closed, and Xmax is updated before Xcur resets to 0.
                    if (prev.Kind == WordKind.LineEnd || prev.Kind == WordKind.ParagraphEnd)
                    { // it is a line break
                        data.AddWordEntry(ctx, prev, fieldsCorrection0, Xcur);
                        data.AddLine(ctx, false, prev.Kind == WordKind.ParagraphEnd);
                        if (Xcur > Xmax)
                            Xmax = Xcur;
                        Xcur = 0f;  // any new fragment will be placed in a new line
                    }
                    else
                    {   // else add new things
                        // Right edge available to words; e.g. width 220, padding 4 and right
                        // padding 16 give 200.
                        int paddingOffsetRight = availableWidth - padding_left - (int)prev.FontMeta.PaddingRight;
                        float wordWidth = prev.Size.Width;
                        if (next != null)
                        {
                            // if next in the row we have to add something
                            if (next.Kind == WordKind.Punctuation)
                                wordWidth += next.Size.Width;

                            // if prev in the row we have to add something to prev
                            if (prev.Kind == WordKind.Punctuation && next.Kind == WordKind.Inline)
                                wordWidth += next.Size.Width;
                        }

                        // we should split the text if necessary
                        if (paddingOffsetRight > 0 &&   // is possible at all
                            wordWidth <= paddingOffsetRight &&   // the word fits into an empty line
                            Xcur + wordWidth > paddingOffsetRight &&   // but not into the current one
                            prev.Kind != WordKind.WordsSeparator)
                        {
                            // Wrap example: with edge 200, Xcur 150 and a 60-wide word, 210 passes
                            // 200 while 60 fits an empty line, so the word starts a new line at
                            // the left padding. A word wider than the whole line stays put, and
                            // separators never wrap.
                            Xcur = prev.FontMeta.PaddingLeft;  // padding_left

                            data.AddLine(ctx, true, false);

                            if (this.textRegion.IsActivated && this.textRegion.IsResizingSupported && availableWidth == 0)
                            {
                                // resize textRegion
                                textRegion.CustomWidth = availableWidth;
                            }
                        }

                        data.AddWordEntry(ctx, prev, fieldsCorrection0, Xcur);
                        Xcur += prev.Size.Width;
                        if (Xcur > Xmax)
                            Xmax = Xcur;
                    }
                    // Advancing the context index by each placed word's length keeps word entries
                    // aligned with text offsets.
                    ctx.Index += prev.Length;
                    prev = next;
                    fieldsCorrection0 = fieldsCorrection;
                }
            }

            // set field correction
            this.fieldsCorrection = wordsIterator.FieldsCorrection;
            return false;
        }

        protected override bool HandleXml(TextEntryManager.TextEntryState value, XmlWriter xmlStr, IteratorContext ctx)
        {
            return false;
        }
    }
}
