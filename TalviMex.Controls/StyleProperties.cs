/*
 * Parses a semicolon-separated list of name: value pairs into a dictionary of trimmed strings and
 * answers lookups against it. The constructor keeps the raw text, which ToString returns, while
 * Clone and Append work on the dictionary alone. GetSingle handles typed reads and trims unit
 * suffixes before parsing. Append merges another style in, and its values win over existing ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalviMex.Controls {
    internal class StyleProperties {
        private readonly string source;
        internal readonly Dictionary<string, string> properties;

        /// <summary>
        /// Shared instance, also returned by StylesManager.GetStyles for unknown selectors.
        /// </summary>
        public static StyleProperties Empty = new StyleProperties(String.Empty);
        public bool IsEmpty => properties.Count == 0;

        /// <summary>
        /// Used by Clone, which fills the dictionary directly.
        /// </summary>
        private StyleProperties() {
            properties = new Dictionary<string, string>();
            source = String.Empty;
        }

        public StyleProperties(string properties) {
            this.properties = ParseProperties(properties);
            source = properties;
        }

        public StyleProperties Clone() {
            // The clone gets an empty source, so its ToString returns an empty string even when it
            // holds properties.
            StyleProperties style = new StyleProperties();
            foreach (KeyValuePair<string, string> pair in properties) {
                style.properties.Add(pair.Key, pair.Value);
            }
            return style;
        }

        private Dictionary<string, string> ParseProperties(string properties) {
            // Keys use the default ordinal comparer, so names that differ only in case stay
            // separate.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Empty parts are dropped, and any part without exactly one colon is ignored. A
            // repeated property keeps its last value.
            foreach (string part in properties.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] propVal = part.Split(':');
                if (propVal.Length == 2) {
                    string prop = propVal[0].Trim();
                    string val = propVal[1].Trim();
                    if (dict.ContainsKey(prop)) {
                        dict[prop] = val;
                    }
                    else {
                        dict.Add(prop, val);
                    }
                }
            }
            return dict;
        }

        public string GetString(string name, string defaultValue) {
            if (properties.TryGetValue(name, out string val))
                return val;
            return defaultValue;
        }

        public float GetSingle(string name, float defaultValue) {
            if (properties.TryGetValue(name, out string val)) {
                // Trailing letters and percent signs are cut before parsing, so "12px" reads as 12
                // and "50%" as 50. A value made only of letters, such as "auto", leaves an empty
                // string, and float.Parse throws.
                int end = val.Length;
                while (end > 0 && (char.IsLetter(val[end - 1]) || val[end - 1] == '%'))
                    end--;
                // Invariant culture makes '.' the decimal point on any system locale, so "1.5em"
                // gives 1.5.
                return float.Parse(val.Substring(0, end).Trim(), CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        /// Incoming values override existing keys.
        /// </summary>
        public void Append(StyleProperties dict) {
            // The source text is not updated, so ToString still returns the original string after
            // a merge.
            foreach (KeyValuePair<string, string> pair in dict.properties) {
                if (properties.ContainsKey(pair.Key)) {
                    properties[pair.Key] = pair.Value;
                }
                else {
                    properties.Add(pair.Key, pair.Value);
                }
            }
        }

        public override string ToString() {
            return source;
        }
    }
}
