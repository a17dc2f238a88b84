using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	#region Support classes
	public class FileContext : ActionContext
	{
		public Dictionary<string, WorksheetInfo> MetaData { get; set; }
		public string Extension { get; private set; }
		public Size WorksheetSize { get; set; }
		public string SaveFileName
		{
			// With temp saving on, the write goes to "<FileName>.tmp", e.g. "a.xml" becomes
			// "a.xml.tmp". FileName itself is left unchanged.
			get { return SaveInTempFile ? FileName + ".tmp" : FileName; }
		}
		public event IOActionCompletedEventHandler OnActionCompleted;

		public DocumentStatusValue worksheetStatus;
		/// <summary>
		/// True if Async, false if Sync.
		/// </summary>
		public bool Async { get; set; }
		public bool LockedSource { get; set; }
		public bool SaveInTempFile { get; set; }
		public bool ReadOnlySource
		{
			get { return this.readOnlySource; }
		}
		public Rectangle RegionsBounds { get; set; }
		public FileRequestType RequestType { get; set; }
		public PresentationMode Mode { get; set; }
		public PageModel PageModel { get; set; }
		public PagesOptions PagesOptions { get; set; }
		/// <summary>
		/// homeFile and backFile start as null, while Shortcut starts as an empty string.
		/// </summary>
		public string homeFile = null;
		public string backFile = null;
		public string Shortcut = "";

		private bool readOnlySource = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileContext"/> class.
		/// </summary>
		/// <param name="sessionProfile"></param>
		/// <param name="fullName"></param>
		public FileContext(SessionProfile sessionProfile, string fullName)  : base(sessionProfile)
		{
			FileName  = fullName;
			// Path.GetExtension keeps the dot, e.g. "Sheet.XML" gives ".XML", lowered here to
			// ".xml". With no extension it is empty, so lowering is skipped.
			Extension = Path.GetExtension(fullName);
			if(!String.IsNullOrEmpty(Extension))
				Extension = Extension.ToLower();

			Mode				= PresentationMode.Worksheet;
			MetaData			= new Dictionary<string, WorksheetInfo>();
			PageModel			= new PageModel(sessionProfile.PageModel);
			PagesOptions		= new PagesOptions();
			// Default worksheet size is 1000 by 1000 until a caller sets it.
			WorksheetSize		= new Size(1000, 1000);
			Async				= false;
			LockedSource		= false;
			RequestType			= FileRequestType.Document;
		}

		/// <summary>
		/// Copies the settings of another context for a new file name; its event handlers are not
		/// copied.
		/// </summary>
		/// <param name="context">The context to copy.</param>
		/// <param name="fullName">The full name of the new file.</param>
		public FileContext(FileContext context, string fullName) : this(context.SessionProfile, fullName)
		{
			Id					= context.Id;
			Revision			= context.Revision;
			GeneratorVersion	= context.GeneratorVersion;
			FractionsTypeNumeric = context.FractionsTypeNumeric;
			SuppressUI			= context.SuppressUI;
			AddDependency(context.Dependencies);
			Mode				= context.Mode;
			MetaData			= new Dictionary<string, WorksheetInfo>(context.MetaData);
			PageModel			= new PageModel(context.PageModel);
			PagesOptions		= context.PagesOptions;
			WorksheetSize		= context.WorksheetSize;
			worksheetStatus		= context.worksheetStatus;
			Async				= context.Async;
			LockedSource		= context.LockedSource;
			SaveInTempFile		= context.SaveInTempFile;
			RegionsBounds		= context.RegionsBounds;
			RequestType			= context.RequestType;
			homeFile			= context.homeFile;
			backFile			= context.backFile;
			Shortcut			= context.Shortcut;
		}

		/// <summary>
		/// Updates the name of the file.
		/// </summary>
		/// <param name="fullName">The full name of file.</param>
		public void UpdateFileName(string fullName)
		{
			FileName = fullName;
			// Unlike the constructor, this does not lower-case the extension, so ".XML" stays as
			// is.
			Extension = Path.GetExtension(fullName);
		}

		/// <summary>
		/// Updates the status.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="success">if set to <c>true</c> [success].</param>
		public void UpdateStatus(Worksheet sheet, bool success)
		{
			// The handler is invoked on the calling thread, and nothing happens when no handler is
			// attached.
			if (OnActionCompleted != null)
				OnActionCompleted(sheet, success);
		}

		/// <summary>
		/// Generates the meta context for the worksheet.
		/// </summary>
		/// <param name="sessionProfile">The session profile.</param>
		/// <param name="docParams">The document params.</param>
		/// <param name="metaData">The current document parameters.</param>
		/// <returns></returns>
		public static MetaContext GenerateMetaContext(SessionProfile sessionProfile, DocumentParams docParams, Dictionary<string, WorksheetInfo> metaData)
		{
			// Lookup order: the session's current language, then "ENG", then any entry. If
			// metaData is null or empty, an "ENG" entry with all fields empty is used, so the
			// result always has a WorksheetInfo.
			WorksheetInfo wi = null;
			if (metaData != null)
			{
				// load info corresponding to the current language if any
				if (!metaData.TryGetValue(sessionProfile.CurrentLanguage.Abbr, out wi))
				{
					// otherwise load english info if any
					if (!metaData.TryGetValue("ENG", out wi))
					{
						// at last load waht we have available
						foreach (KeyValuePair<string, WorksheetInfo> kp in metaData)
						{
							// Dictionary enumeration order is unspecified, so which entry is
							// picked here is not deterministic.
							wi = kp.Value;
							break;
						}
					}
				}
			}
			

			// Use empty
			if (wi == null)
			{
				wi = new WorksheetInfo("ENG", "", "", "", "", "", "");
			}

			return new MetaContext(docParams, wi);
		}
	}


	/// <summary>
	/// Store file meta-data of constructed files (and used by opening dialogs).
	/// </summary>
	public class DataFile : IComparable
	{
		public DataFile(string text, string fileName, WorksheetInfo metaInfo, string shortcut, int revision, Guid guid)
		{
			Text = text;
			FileName = fileName;
			this.MetaInfo = metaInfo;
			this.Shortcut = shortcut;
			this.Revision = revision;
			Guid = guid;
		}
		public string Text { get; set; }
		public string FileName { get; set; }
		public WorksheetInfo MetaInfo { get; set; }
		/// <summary>
		/// Shortcut, Revision and Guid are write-only. Their values are stored in private fields
		/// and are not read by any code in this class.
		/// </summary>
		public string Shortcut { set { this.Sh = value; } }
		public int Revision { set { revisionValue = value; } }
		public Guid Guid  { set { ID = value; } }

		public override string ToString()
		{
			return Text;
		}
		private string Sh;
		private int revisionValue;
		private Guid ID;

		#region IComparable Members

		/// <summary>
		/// Orders by MetaInfo.Title, ignoring case. Any object that is not a DataFile compares as
		/// equal (0). MetaInfo must be non-null on both sides, or this throws.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (obj is DataFile)
				return String.Compare(MetaInfo.Title, ((DataFile)obj).MetaInfo.Title, true);

			return 0;
		}

		#endregion
	}


	/// <summary>
	/// Represents functional definition of an external file type.
	/// </summary>
	public class FileType
	{
		#region Properties
		private string description;
		private string Description
		{
			set { this.description = value; }
		}
		/// <summary>
		/// Gets the extensions used in definition the file type.
		/// </summary>
		/// <value>The extensions.</value>
		public string[] Extensions { get; private set; }
		/// <summary>
		/// Gets how external application should interact with the file type.
		/// </summary>
		/// <value>The behavior.</value>
		public FileBehavior Behavior { get; private set; }
		#endregion
		
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="FileType"/> class.
		/// </summary>
		/// <param name="description">The description.</param>
		/// <param name="extensions">The extensions.</param>
		/// <param name="behavior">The behavior.</param>
		public FileType(string description, string[] extensions, FileBehavior behavior)
		{
			this.Description = description;
			Extensions = extensions;
			Behavior = behavior;
		}
		#endregion
	}
	#endregion

	#region Files reader/writer
	/// <summary>
	/// Used to write document properties (meta data) along with document data.
	/// </summary>
	/// <seealso cref="StorageReader" />
	public class StorageWriter
	{
		private readonly XmlWriter writer;
		private readonly PropertiesWriter properties;

		private bool dataOpened = false;

		/// <summary>
		/// The properties writer. After requesting the data writer via <see cref="GetXmlWriter"/>, 
		/// it is illegal to access the properties writer.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Data writer is already created.</exception>
		public PropertiesWriter Properties
		{
			get
			{
				// Properties must all be written before the data section. Once GetXmlWriter has
				// been called, this getter throws.
				if (dataOpened)
					throw new InvalidOperationException("Data writer is already created.");
				return this.properties;
			}
		}

		public StorageWriter(PropertiesWriter properties, XmlWriter writer)
		{
			this.properties = properties;
			this.writer = writer;
		}

		/// <summary>
		/// Opens the data writer. From this time, <see cref="Properties"/> is illegal.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Data writer is already created.</exception>
		public XmlWriter GetXmlWriter()
		{
			if (dataOpened)
				throw new InvalidOperationException("Data writer is already created.");
			this.dataOpened = true;

			// The returned writer wraps the shared underlying writer. Only one may be handed out,
			// which is why the flag is set before creating it.
			return XmlWriter.Create(this.writer);
		}
	}

	/// <summary>
	/// Used representation to read document properties (meta data) along with document data.
	/// </summary>
	/// <seealso cref="StorageWriter" />
	public class StorageReader
	{
		/// <summary>
		/// Gets the name of the data storage line.
		/// </summary>
		public string Name { get; }
		/// <summary>
		/// Gets the properties reader.
		/// </summary>
		public PropertiesReader Properties { get; }

		private StringBuilder rawXml { get; }

		public StorageReader(PropertiesReader properties, string name, StringBuilder rawXml)
		{
			this.Properties = properties;
			this.Name = name;
			this.rawXml = rawXml;
		}

		/// <summary>
		/// Gets the storage data in the form of string.
		/// </summary>
		/// <returns></returns>
		public string GetXmlString()
		{
			return this.rawXml.ToString();
		}

		/// <summary>
		/// Gets the storage data in the form of XmlReader.
		/// </summary>
		/// <returns></returns>
		public XmlReader GetXmlReader()
		{
			// Wraps the fragment in an element named Name so that several top-level nodes still
			// form one well-formed document. Read() then leaves the reader on that wrapper
			// element, so callers start inside it.
			var reader = XmlReader.Create(new StringReader(String.Format("<{0}>{1}</{0}>", this.Name, this.GetXmlString())));
			reader.Read();
			return reader;
		}
	}
	#endregion
}
