/*
 * Holds a tag's name, its inline style parsed into StyleProperties, and an optional link target,
 * with flags telling whether a style or a link is present.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Controls {
    internal class TagMeta {
        public string TagName { get; private set; }

        public StyleProperties Style { get; private set; }
        public bool HasStyle => !Style.IsEmpty;

        public string Href { get; private set; }
        public bool HasHref => !String.IsNullOrEmpty(Href);

        public TagMeta(string tagName, string style, string href) {
            TagName = tagName;
            Style = new StyleProperties(style);
            Href = href;
        }

        /// <summary>
        /// Returns the parsed dictionary object itself, so any changes the caller makes show up in
        /// Style.
        /// </summary>
        public Dictionary<string, string> GetParsedStyle() {
            return Style.properties;
        }
    }
}
