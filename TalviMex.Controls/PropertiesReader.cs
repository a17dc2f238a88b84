using System;
using System.Collections.Generic;
using TalviMex.Manager;
using System.Xml;

namespace TalviMex.Controls
{
    /// <summary>
    /// Properties reader.
    /// </summary>
    public class PropertiesReader : Dictionary<string, string>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reader">XML reader from which read properties.</param>
        public PropertiesReader(XmlReader reader)
        {
            // Reads every attribute of the current element; duplicate names cannot occur in
            // well-formed XML, so Add does not throw on valid input.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Keys are the attribute names as written, including any prefix, and lookups
                    // are case-sensitive.
                    Add(reader.Name, reader.Value);
                }
                while (reader.MoveToNextAttribute());
            }
        }
        /// <summary>
        /// Gets string value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns></returns>
        public string GetString(string name)
        {
            return GetString(name, null);
        }
        /// <summary>
        /// Get string value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="defaultValue">Default value for undefined property.</param>
        /// <returns></returns>
        public string GetString(string name, string defaultValue)
        {
            string value;
            // A missing property returns the default, while a property present with an empty value
            // returns that empty string.
            if (this.TryGetValue(name, out value)) return value;
            return defaultValue;
        }
        /// <summary>
        /// Get integer value. If property is not defined, returns 0.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns></returns>
        public int GetInt32(string name)
        {
            return GetInt32(name, 0);
        }
        /// <summary>
        /// Get integer value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="defaultValue">Default value for undefined property.</param>
        /// <returns></returns>
        public int GetInt32(string name, int defaultValue)
        {
            string s;
            int value;
            // A value that is present but not a valid integer, or one outside the Int32 range,
            // also falls back to the default.
            if (this.TryGetValue(name, out s) && int.TryParse(s, out value)) return value;
            return defaultValue;
        }
        /// <summary>
        /// Get double value. If property is not defined, returns 0.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns></returns>
        public double GetDouble(string name)
        {
            return GetDouble(name, 0.0);
        }
        /// <summary>
        /// Get double value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="defaultValue">Default value for undefined property.</param>
        /// <returns></returns>
        public double GetDouble(string name, double defaultValue)
        {
            string s;
            if (this.TryGetValue(name, out s))
            {
                // Both comma and the standard decimal symbol are mapped to the system symbol
                // before parsing with the current culture. For example "1,5" and "1.5" both become
                // 1.5.
                s = s.Replace(',', GlobalProfile.DecimalSymbolSystem).Replace(GlobalProfile.DecimalSymbolStandard, GlobalProfile.DecimalSymbolSystem);
                double value;
                if (double.TryParse(s, out value)) return value;
            }
            return defaultValue;
        }
        /// <summary>
        /// Get single value. If property is not defined, returns 0.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns></returns>
        public float GetSingle(string name)
        {
            return GetSingle(name, 0.0f);
        }
        /// <summary>
        /// Get single value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="defaultValue">Default value for undefined property.</param>
        /// <returns></returns>
        public float GetSingle(string name, Single defaultValue)
        {
            string s;
            if (this.TryGetValue(name, out s))
            {
                // Same normalisation as GetDouble, so files using either comma or point as the
                // separator parse alike.
                s = s.Replace(',', GlobalProfile.DecimalSymbolSystem).Replace(GlobalProfile.DecimalSymbolStandard, GlobalProfile.DecimalSymbolSystem);
                Single value;
                if (Single.TryParse(s, out value)) return value;
            }
            return defaultValue;
        }
        /// <summary>
        /// Get Boolean value. If property is not defined, returns false.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns></returns>
        public bool GetBoolean(string name)
        {
            return GetBoolean(name, false);
        }
        /// <summary>
        /// Get Boolean value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="defaultValue">Default value for undefined property.</param>
        /// <returns></returns>
        public bool GetBoolean(string name, bool defaultValue)
        {
            string s;
            bool value;
            // bool.TryParse accepts only "true" or "false", ignoring case; values such as "1" fall
            // back to the default.
            if (this.TryGetValue(name, out s) && bool.TryParse(s, out value)) return value;
            return defaultValue;
        }
    }
}
