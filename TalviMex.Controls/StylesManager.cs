/*
 * Parses stylesheet text into property sets keyed by selector. The default styles are placed
 * before the given styles, and each "selector{properties}" block is matched. Comma-separated
 * selectors are split and trimmed, and each one gets its own clone of the properties. A repeated
 * selector has the later properties appended to its existing set, so the defaults come first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TalviMex.Controls {
    internal class StylesManager {
        private readonly Dictionary<string, StyleProperties> rules;
        public StylesManager(string styles, string defaultStyles) {
            rules = new Dictionary<string, StyleProperties>();

            styles = (String.IsNullOrEmpty(defaultStyles) ? String.Empty : defaultStyles) + (!String.IsNullOrEmpty(styles) ? styles : String.Empty);
            // The lazy body ends at the first closing brace, and Singleline lets it span several
            // lines. Selectors may contain letters, digits, '*', '-', '_', '.', commas and
            // whitespace.
            foreach (Match m in Regex.Matches(styles, @"(?<selector>[*a-zA-Z0-9-_ \t,.]+)\{(?<properties>.*?)\}", RegexOptions.Singleline)) {
                string selector = m.Groups["selector"].Value;
                StyleProperties properties = new StyleProperties(m.Groups["properties"].Value);
                foreach (string s in selector.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                    string selItem = s.Trim();
                    StyleProperties properties2 = properties.Clone();
                    if (rules.TryGetValue(selItem, out StyleProperties value)) {
                        value.Append(properties2);
                    }
                    else {
                        rules.Add(selItem, properties2);
                    }
                }
            }
        }

        public StyleProperties GetStyles(string selector) {
            if (rules.TryGetValue(selector, out StyleProperties val))
                return val;
            // An unknown selector yields StyleProperties.Empty rather than null.
            return StyleProperties.Empty;
        }
    }
}
