/*
 * Wraps a string-to-string dictionary of named options, giving lookups by name that never throw
 * for missing names, plus typed reads with fallback defaults. A missing name yields null from the
 * indexer, or the caller's default from GetString and GetBoolean; enumeration passes straight
 * through to the dictionary.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalviMex.Manager
{
    public class OptionsCollection : IEnumerable<KeyValuePair<string, string>>
    {
        protected Dictionary<string, string> data;
        /// <summary>
        /// Reading a missing name returns null rather than throwing; writing adds the entry or
        /// overwrites an existing one.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (!data.ContainsKey(name))
                    return null;
                else
                    return data[name];
            }
            set
            {
                data[name] = value;
            }
        }

        public OptionsCollection()
        {
            data = new Dictionary<string, string>();
        }

        public bool GetBoolean(string name, bool defaultValue = false)
        {
            if (!data.ContainsKey(name))
                return defaultValue;
            else
                return TryParseBoolean(data[name], defaultValue);
        }

        /// <summary>
        /// The name parameter receives the stored option text; text that bool.TryParse rejects,
        /// such as "yes", yields defaultValue.
        /// </summary>
        protected static bool TryParseBoolean(string name, bool defaultValue = false)
        {
            bool value;
            if (bool.TryParse(name, out value))
                return value;
            else
                return defaultValue;
        }

        public string GetString(string name, string defaultValue = null)
        {
            if (!data.ContainsKey(name))
                return defaultValue;
            else
                return data[name];
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
