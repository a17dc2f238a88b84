/*
 * Splits a string into lines no wider than a pixel limit, using the Paint's own text measurements,
 * and then draws them. Prepare must run before Draw. It fills fixed arrays with the start and end
 * index of each line and adds up the height. Draw replays those ranges at spacings of ascent,
 * descent and leading. It ends the last line with "..." when lines were dropped, and it lowers the
 * stored line count, so each Draw needs a fresh Prepare.
 */
using System;
using Android.Graphics;

namespace TalviMex.Drawing
{
    internal class TextRect
    {
        /// <summary>
        /// Lines beyond this count are not stored, and the text is marked as cut.
        /// </summary>
        private static readonly int MAX_LINES = 256;
        private int[] starts = new int[MAX_LINES];
        private int[] stops = new int[MAX_LINES];
        private int lines = 0;
        private int textHeight = 0;
        private string text;
        private Android.Graphics.Rect bounds = new Android.Graphics.Rect();
        private Paint.FontMetricsInt metrics = null;
        private Paint paint;
        private bool wasCut = false;

        public TextRect(Paint paint)
        {
            // The metrics are read once, so the paint's size and typeface must already be set when
            // the object is built.
            metrics = paint.GetFontMetricsInt();
            this.paint = paint;
        }

        public int Prepare(String text, int maxWidth, int maxHeight)
        {
            this.lines = 0;
            this.textHeight = 0;
            this.text = text;
            this.wasCut = false;

            paint.GetTextBounds("i", 0, 1, bounds);
            // The width of "i" gives a first guess at the characters per line. For example, a 200
            // px limit with "i" 4 px wide starts by trying 50 characters.
            int max = maxWidth / bounds.Width();

            int len = text.Length;
            if (len > 0)
            {
                // Ascent is negative, so an ascent of -16 and a descent of 4 give a line height of
                // 20.
                int h = -(int)metrics.Ascent + (int)metrics.Descent;
                int istart = 0;
                int istop = max > len ? len : max;
                bool again = true;
                while (again)
                {
                    again = false;
                    // Whitespace at the start of each line is skipped, including the break
                    // character left over from the previous line.
                    for (; istart < len; istart++)
                    {
                        char ch = text[istart];
                        if (ch != '\n' && ch != '\r' && ch != '\t' && ch != ' ') break;
                    }
                    int over = istop + 1;
                    // Each pass drops the last character and then backs up to a break point. The
                    // over guard ends the loop once istop stops getting smaller.
                    while (istop < over && istop > istart)
                    {
                        over = istop;
                        int i = text.IndexOf("\n", istart);
                        paint.GetTextBounds(text, istart, istop, bounds);
                        // A candidate is accepted only if it fits and contains no newline, so a
                        // newline always forces a break before anything after it.
                        if ((i < istart || i >= istop) && bounds.Width() <= maxWidth)
                        {
                            // this substring will fit on the line
                            break;
                        }
                        istop--;
                        // A newline inside the range takes priority. Otherwise the later of the
                        // last space and the last hyphen after istart is used, with a space
                        // winning a tie.
                        if (i < istart || i > istop)
                        {
                            int lsi = text.LastIndexOf(" ", istop);
                            int lhy = text.LastIndexOf("-", istop);
                            if (lsi > istart && (lhy < istart || lsi > lhy))
                            {
                                i = lsi;
                            }
                            else if (lhy > istart)
                            {
                                i = lhy;
                            }
                        }
                        // Once a break point is found, the line ends just after it, or at it when
                        // the character at istop is a space or newline. Without a break point, a
                        // word is split one character short of the last try.
                        if (i >= istart && i <= istop)
                        {
                            switch (text[istop])
                            {
                                case '\n':
                                case ' ':
                                    break;
                                default:
                                    i++;
                                    break;
                            }
                            istop = i;
                        }
                    }
                    if (istart < istop)
                    {
                        int adj = 0;
                        if (istop < len)
                        {
                            char endc = text[istop - 1];
                            // A trailing space or newline is excluded from the stored end, but the
                            // next line still starts at istop.
                            if (endc == '\n' || endc == ' ') adj = 1;
                        }

                        // check if we are gone beyond height and don't add then
                        if (textHeight + h > maxHeight || this.lines >= MAX_LINES)
                        {
                            wasCut = true;
                        }
                        else
                        {
                            starts[lines] = istart;
                            stops[lines] = istop - adj;
                            if (++this.lines > MAX_LINES)
                            {
                                wasCut = true;
                            }
                            else
                            {
                                // Leading is added only between lines: two 20 px lines with 2 px
                                // of leading give 42.
                                if (textHeight > 0)
                                {
                                    textHeight += metrics.Leading;
                                }
                                textHeight += h;

                                // The next line starts where this one stopped, and its first guess
                                // is the whole remaining text.
                                if (istop < len)
                                {
                                    istart = istop;
                                    istop = len;
                                    again = true;
                                }
                            }
                        }
                    }
                }
            }

            // This is 0 for empty text, and Draw then draws nothing.
            return (int)textHeight;
        }

        public void Draw(Canvas canvas, float left, float top)
        {
            if (textHeight == 0) return;

            int a = -(int)metrics.Ascent;
            int d = (int)metrics.Descent + (int)metrics.Leading;

            // Starting at top minus the ascent puts the first baseline exactly at top, so callers
            // pass a baseline position.
            float y = top - a;

            lines--;
            for (int i = 0; i <= lines; i++)
            {
                String sub;
                // The last stored line of cut text loses its last three characters to "...", so
                // "abcdefg" becomes "abcd...". Lines of three characters or fewer are left as they
                // are.
                if (wasCut && i == lines && (stops[i] - starts[i]) > 3)
                {
                    // line is too long (cut) - cut it better
                    sub = text.Substring(starts[i], stops[i] - starts[i] - 3) + "...";
                }
                else
                {
                    sub = text.Substring(starts[i], stops[i] - starts[i]);
                }
                y += a;
                canvas.DrawText(sub, left, y, paint);
                // Consecutive baselines are ascent plus descent plus leading apart, the same
                // spacing Prepare used for the height.
                y += d;
            }
        }
    }
}
