/*
 * Base word of laid-out text. It holds the encoded and decoded forms, the word's type and kind,
 * and the measurements that subclasses fill in. The kind is derived from the decoded text unless
 * given, and line ends, paragraph ends and separators show visible marks in place of their
 * characters.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Drawing;

    public class TextWord
    {
        public string EncodedText { get; }

        public string DecodedText { get; }

        public WordKind Kind { get; }

        public WordType Type { get; }

        public SizeF Size { get; set; }

        public float BaseLine { get; protected set; }

        public float MiddleLine { get; protected set; }

        public FontMeta FontMeta { get; protected set; }

        /// <summary>
        /// Region words are always Inline; other words are classified from decodedText.
        /// </summary>
        public TextWord(WordType type, string encodedText, string decodedText)
            : this(type, encodedText, decodedText, type == WordType.Region ? WordKind.Inline : GetWordType(decodedText))
        {
        }

        public TextWord(WordType type, string encodedText, string decodedText, WordKind kind)
        {
            Type = type;
            EncodedText = encodedText;
            DecodedText = decodedText;
            Kind = kind;

            // Only DecodedText is replaced; EncodedText keeps the original character.
            switch(Kind)
            {
                case WordKind.LineEnd:
                    DecodedText = "⏎";
                    break;
                case WordKind.ParagraphEnd:
                    DecodedText = "¶";
                    break;
                case WordKind.WordsSeparator:
                    DecodedText = "·";
                    break;
            }
        }

        /// <summary>
        /// Expects non-empty text, and any text longer than one character is Inline. A single
        /// carriage return is LineEnd, a line feed is ParagraphEnd, and other whitespace is
        /// WordsSeparator. Letters, digits and the apostrophe are Inline and anything else is
        /// Punctuation, so a comma is Punctuation but an apostrophe stays Inline.
        /// </summary>
        private static WordKind GetWordType(string decodedText)
        {
            if (decodedText.Length > 1)
            {
                return WordKind.Inline;
            }

            char ch = decodedText[0];
            if (ch == '\r')
            {
                return WordKind.LineEnd;
            }
            if (ch == '\n')
            {
                return WordKind.ParagraphEnd;
            }
            if (char.IsWhiteSpace(ch))
            {
                return WordKind.WordsSeparator;
            }
            if (!char.IsLetterOrDigit(ch) && ch != '\'')
            {
                return WordKind.Punctuation;
            }

            return WordKind.Inline;
        }
    }
}
