/*
 * Forward-only helpers that let the evidence parsers walk a strict XML layout. ReadUntilElement
 * advances to an expected start element, skipping comments, processing instructions and
 * whitespace, and fails on anything else. ReadInnerText collects an element's text content up to
 * its end tag.
 */
using System.Xml;
using System.Text;

namespace TalviMex.Manager.Licensing.Verification
{
    internal static class XmlReaderExtensions
    {
        internal static bool ReadUntilElement(this XmlReader reader, string parentName, params string[] names)
        {
            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.Comment:
                        // In a do-while, continue jumps to the loop condition, so the reader moves
                        // past the skipped node.
                        continue;
                    default:
                        {
                            // Reaching the parent's end tag ends a loop over children; with a null
                            // parent, no end tag stops the search.
                            if (parentName != null && reader.NodeType == XmlNodeType.EndElement && reader.Name == parentName)
                            {
                                return false;
                            }
                            // IsStartElement calls MoveToContent, so it also moves past an XML
                            // declaration or the reader's initial state before testing.
                            if (names.Length == 0 && reader.IsStartElement())
                            {
                                return true;
                            }
                            foreach (string name in names)
                            {
                                if (reader.IsStartElement(name))
                                {
                                    return true;
                                }
                            }
                            // Any other node, such as text or an element with a different name, is
                            // an error rather than skipped.
                            throw new XmlException();
                        }
                }
            }
            while (reader.Read());
            throw new XmlException();
        }

        /// <summary>
        /// Leaves the reader on the end element, so callers follow with ReadEndElement.
        /// Whitespace-only content is dropped, so &lt;claim type="x"&gt;   &lt;/claim&gt; gives an
        /// empty string, and a child element throws.
        /// </summary>
        internal static string ReadInnerText(this XmlReader reader)
        {
            var result = new StringBuilder();
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.CDATA:
                        result.Append(reader.Value);
                        break;
                    case XmlNodeType.EntityReference:
                        if (reader.CanResolveEntity)
                        {
                            reader.ResolveEntity();
                        }
                        else
                        {
                            throw new XmlException();
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return result.ToString();
                    default:
                        throw new XmlException();
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndEntity:
                        break;
                }
            }
            throw new XmlException();
        }
    }
}
