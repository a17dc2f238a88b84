/*
 * A header or footer text with its colour and alignment, which can be copied and is compared by
 * value.
 */
using System.Drawing;

namespace TalviMex.Manager
{
    /// <summary>
    /// Header or footer text of the pages; equal when text, colour and alignment are equal.
    /// </summary>
    public class RunningTitle
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public TextAlignment Alignment { get; set; }

        public RunningTitle(string text, Color color, TextAlignment alignment)
        {
            this.Text = text;
            this.Color = color;
            this.Alignment = alignment;
        }

        public RunningTitle(RunningTitle title) : this(title.Text, title.Color, title.Alignment)
        {
        }

        public override bool Equals(object obj)
        {
            RunningTitle title = obj as RunningTitle;
            // Color == compares the ARGB value and also the known-colour state, so Color.Red
            // differs from Color.FromArgb(255, 0, 0).
            return title != null && title.Text == Text && title.Color == Color && title.Alignment == Alignment;
        }

        public override int GetHashCode()
        {
            // A null Text hashes like an empty one, which agrees with Equals, where two null texts
            // are equal.
            return (Text ?? string.Empty).GetHashCode() ^ Color.GetHashCode() ^ Alignment.GetHashCode();
        }
    }
}
