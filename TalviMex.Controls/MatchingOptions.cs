/*
 * Case and whole-word options plus a matcher returning the start index of every literal occurrence
 * of a string in a text.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TalviMex.Controls
{
    public class MatchingOptions {
        public bool CaseSensitive { get; set; }

        public bool WholeWord { get; set; }

        /// <summary>
        /// A null value makes Regex.Escape throw; an empty value matches at every position, so text
        /// "ab" gives 0, 1 and 2.
        /// </summary>
        public List<int> ApplyRegex(string text, string value) {
            List<int> list = new List<int>();
            // Escaping makes the value literal: "a.b" matches only a, dot, b, never "axb".
            string pattern = Regex.Escape(value);
            RegexOptions regexOptions = RegexOptions.None;
            if (!CaseSensitive) {
                regexOptions |= RegexOptions.IgnoreCase;
            }

            if (WholeWord) {
                // With word boundaries "cat" matches in "a cat." at index 2 but not inside
                // "concatenate"; a value ending in punctuation needs a word character after it.
                pattern = string.Format("\\b{0}\\b", pattern);
            }

            // Regex matches never overlap: "aa" in "aaa" yields only index 0.
            foreach (Match item in Regex.Matches(text, pattern, regexOptions)) {
                list.Add(item.Index);
            }

            return list;
        }
    }
}
