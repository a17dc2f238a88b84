using System.Text;

namespace TalviMex.Controls
{
    /// <summary>
    /// The HTML clipboard format: a header with the byte offsets of the document and of the
    /// fragment, then the HTML with the fragment between two comment markers.
    /// </summary>
    public static class ClipboardHelper
    {
        private const string StartFragment = "<!--StartFragment-->";
        private const string EndFragment = "<!--EndFragment-->";
        private const string Header =
            "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n";

        /// <summary>
        /// Wraps the HTML in a document with the format's header; null for null HTML.
        /// </summary>
        public static string CreateHtmlFragmet(string html)
        {
            if (html == null)
                return null;
            string prefix = "<html><body>" + StartFragment;
            string suffix = EndFragment + "</body></html>";
            // The header has a fixed length, because every offset is written with ten digits.
            int headerLength = string.Format(Header, 0, 0, 0, 0).Length;
            int startFragment = headerLength + Encoding.UTF8.GetByteCount(prefix);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(html);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(suffix);
            return string.Format(Header, headerLength, endHtml, startFragment, endFragment) + prefix + html + suffix;
        }

        /// <summary>
        /// Takes the fragment out of clipboard HTML: between the fragment markers, or all the text
        /// when it has no markers.
        /// </summary>
        public static bool TryExtractHtmlFragment(string htmlFragment, out string htmlSource)
        {
            htmlSource = null;
            if (string.IsNullOrEmpty(htmlFragment))
                return false;
            int start = htmlFragment.IndexOf(StartFragment);
            int end = htmlFragment.IndexOf(EndFragment);
            if (start == -1 || end == -1)
            {
                if (htmlFragment.StartsWith("Version:"))
                    return false;
                htmlSource = htmlFragment;
                return true;
            }
            start += StartFragment.Length;
            if (end < start)
                return false;
            htmlSource = htmlFragment.Substring(start, end - start);
            return true;
        }
    }
}
