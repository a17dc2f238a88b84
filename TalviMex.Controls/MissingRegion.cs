/*
 * Holds a worksheet region read from an element the program reports as an unregistered object, so
 * it can be shown as an error and written back as it was read. Each FromXml call stores one raw
 * XML fragment with its properties in data and raises SaveCount, and the first call also fixes
 * TagName and a copy of the file's dependencies. ToXml writes back the entry picked by SaveIdx, so
 * a caller sets SaveIdx between 0 and SaveCount - 1 before each save. Evaluation only reports an
 * error, and painting draws a red crossed box.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TalviMex.Manager;
using TalviMex.Drawing;
using System.IO;
using TalviMex.Math;
using TalviMex.Math.Numeric;

namespace TalviMex.Controls
{
    /// <summary>
    /// Represents region which contents is missing because of specific reason.
    /// </summary>
    public class MissingRegion : RegionEvaluable
    {
        /// <summary>
        /// One entry per FromXml call, in read order; SaveIdx indexes into this list.
        /// </summary>
        private List<MissingData> data;
        /// <summary>
        /// Stays null until the first FromXml call fills it.
        /// </summary>
        private List<AssemblyInfo> dependences;
        private string message;
        /// <summary>
        /// Index of currently saved inside missing region data item.
        /// </summary>
        public int SaveIdx = 0;
        /// <summary>
        /// Number of all missing region data items.
        /// </summary>
        public int SaveCount = 0;

        /// <summary>
        /// Missing region message.
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// Missing region XML tag name.
        /// </summary>
        public string TagName
        {
            get;
            private set;
        }

        /// <summary>
        /// Missing region attributes.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns the dependencies captured on the first read; the empty setter discards any
        /// assigned value.
        /// </summary>
        public override List<AssemblyInfo> Dependences
        {
            get
            {
                return dependences;
            }
            set { }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sessionProfile">Session profile will be used to create sheet.</param>
        public MissingRegion(SessionProfile sessionProfile)
            : base(sessionProfile)
        {
            // A single placeholder comment term "#" stands in as the region's terms.
            Terms = new Term[] { new Term("#", TermType.Comment, 0) };
            SaveIdx = 0;
            SaveCount = 0;
            this.data = new List<MissingData>();
            this.Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Copy constructor: the copy carries the saved XML, properties, tag name and
        /// dependencies of value.
        /// </summary>
        /// <param name="value">Region to copy.</param>
        public MissingRegion(MissingRegion value)
            : base(value)
        {
            // The list is new, but its MissingData entries are the same objects as in value.
            this.data = new List<MissingData>(value.data);
            this.dependences = value.dependences == null ? null : new List<AssemblyInfo>(value.dependences);
            this.message = value.message;
            this.TagName = value.TagName;
            this.Attributes = new Dictionary<string, string>(value.Attributes);
            SaveIdx = value.SaveIdx;
            SaveCount = value.SaveCount;
        }

        /// <summary>
        /// Clones current region.
        /// </summary>
        /// <returns>Cloned region.</returns>
        public override RegionBase Clone()
        {
            return new MissingRegion(this);
        }

        /// <summary>
        /// On evaluation event.
        /// </summary>
        /// <param name="store">Evaluation store.</param>
        public override void OnEvaluation(Store store)
        {
            // A non-empty message wins; otherwise the error text starts with the tag name, e.g.
            // "foo: " followed by the localized unregistered-object text.
            if (!string.IsNullOrEmpty(this.Message))
                ShowError(new Exception(this.Message), Term.Empty);
            else
                ShowError(new Exception(string.Format("{0}: {1}", TagName, GeneralException.GetErrorText(SessionProfile, Errors.UnregisteredObject))), Term.Empty);
        }

        /// <summary>
        /// On paint event.
        /// </summary>
        /// <param name="e">Paint event options.</param>
        public override void OnPaint(PaintEventOptions e)
        {
            base.OnPaint(e);
            // Width and height are the region size less one character cell and one unit, so the
            // white fill, the red frame and the two diagonals drawn next cover the same rectangle
            // and form a cross.
            e.Graphics.FillRectangle(ColorBrushes.White, e.ClipRectangle.X, e.ClipRectangle.Y, this.Size.Width - MathExpression.CharWidth - 1, this.Size.Height - MathExpression.CharHeight - 1);
            e.Graphics.DrawRectangle(ColorPens.Red, e.ClipRectangle.X, e.ClipRectangle.Y, this.Size.Width - MathExpression.CharWidth - 1, this.Size.Height - MathExpression.CharHeight - 1);
            e.Graphics.DrawLine(ColorPens.Red, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.X + this.Size.Width - (MathExpression.CharWidth + 1.0f), e.ClipRectangle.Y + this.Size.Height - (MathExpression.CharHeight + 1.0f));
            e.Graphics.DrawLine(ColorPens.Red, e.ClipRectangle.X + this.Size.Width - (MathExpression.CharWidth + 1.0f), e.ClipRectangle.Y, e.ClipRectangle.X, e.ClipRectangle.Y + this.Size.Height - (MathExpression.CharHeight + 1.0f));
        }
        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            // SaveIdx must be below data.Count, or the list indexer throws
            // ArgumentOutOfRangeException.
            MissingData missingData = this.data[SaveIdx];
            foreach (var property in missingData.properties)
                storage.Properties.SetString(property.Key, property.Value);
            XmlWriter writer = storage.GetXmlWriter();
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            // Binding the empty prefix to the worksheet namespace lets the stored fragment parse
            // as if it sat inside the worksheet element.
            nsmgr.AddNamespace(string.Empty, "http://talvimex.info/schemas/worksheet/1.0");
            XmlParserContext pc = new XmlParserContext(nt, nsmgr, writer.XmlLang, writer.XmlSpace);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = false;
            // Fragment level accepts stored XML that has no single document root, and whitespace
            // is kept so the output matches what was read.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // WriteNode copies the fragment to the writer, and false keeps it from adding schema
            // default attributes.
            using (StringReader sr = new StringReader(missingData.xml))
            using (XmlReader rd = XmlReader.Create(sr, settings, pc))
                writer.WriteNode(rd, false);
        }

        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            string xmlLang = storage.Properties.GetString("lang", parsingContext.SessionProfile.CurrentLanguage.Abbr).ToUpper();
            MissingData missingData = new MissingData()
            {
                xml = storage.GetXmlString(),
                properties = new Dictionary<string, string>(storage.Properties),
            };
            // Only the first read sets the tag name and dependency list; later reads only append
            // data.
            if (string.IsNullOrEmpty(this.TagName))
            {
                this.TagName = storage.Name;
                this.dependences = new List<AssemblyInfo>();
                foreach (AssemblyInfo info in parsingContext.Dependencies)
                    this.dependences.Add(info);
            }
            // SaveCount matches data.Count as long as entries are added only here or copied
            // together with it.
            this.data.Add(missingData);
            SaveCount++;
        }

        /// <summary>
        /// The raw element XML and its properties as read, kept so ToXml can reproduce them.
        /// </summary>
        private class MissingData
        {
            public string xml;
            public Dictionary<string, string> properties;
        }
    }
}
