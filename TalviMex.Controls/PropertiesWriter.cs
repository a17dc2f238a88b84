using System;
using TalviMex.Manager;
using System.Xml;

namespace TalviMex.Controls
{
    /// <summary>
    /// Properties writer: writes properties as attributes of the element the XML writer is in,
    /// in the form <see cref="PropertiesReader"/> reads them back.
    /// </summary>
    public class PropertiesWriter
    {
        private readonly XmlWriter writer;

        /// <summary>
        /// Constructor of a writer that is bound to no element and writes nothing.
        /// </summary>
        public PropertiesWriter()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="writer">XML writer positioned inside the start tag of the element.</param>
        public PropertiesWriter(XmlWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// True when the properties are really written.
        /// </summary>
        public bool IsWritable
        {
            get { return writer != null; }
        }

        /// <summary>
        /// Sets string value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Value.</param>
        public void SetString(string name, string value)
        {
            if (writer != null)
                writer.WriteAttributeString(name, value);
        }

        /// <summary>
        /// Sets integer value.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Value.</param>
        public void SetInt32(string name, int value)
        {
            SetString(name, value.ToString());
        }

        /// <summary>
        /// Sets single value, written with the standard decimal symbol.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Value.</param>
        public void SetSingle(string name, Single value)
        {
            SetString(name, value.ToString().Replace(GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard));
        }

        /// <summary>
        /// Sets Boolean value, written as "true" or "false".
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Value.</param>
        public void SetBoolean(string name, bool value)
        {
            SetString(name, value.ToString().ToLower());
        }
    }
}
