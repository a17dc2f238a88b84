/*
 * Runs the XmlDocIterator pass over markup and keeps the XmlDoc handed to ProceedXmlDoc, which the
 * static Proceed returns; the private constructor makes that static method the only entry point.
 */
namespace TalviMex.Controls
{
    using TalviMex.Manager;

    internal class ParseIterator : XmlDocIterator
    {
        private XmlDoc document;
        
        private ParseIterator(SessionProfile sessionProfile, string xmlStr) : base(sessionProfile, xmlStr)
        {
        }

        public static XmlDoc Proceed(SessionProfile sessionProfile, string xmlStr)
        {
            var iterator = new ParseIterator(sessionProfile, xmlStr);
            iterator.Proceed();
            return iterator.document;
        }

        protected override void ProceedXmlDoc(XmlDoc xmlDoc)
        {
            this.document = xmlDoc;
        }
    }
}
