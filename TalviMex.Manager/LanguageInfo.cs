/*
 * Describes one interface language: header data plus five string tables read from a line-based
 * text stream. LoadLanguage reads seven header lines in a fixed order: abbreviation, name, a
 * numeric check line, a base64 flag image, translators, version and a GUID. It then fills the
 * tables from blocks that each begin with a "//N" line giving the block's size. A header-only load
 * stops after a validity check, so the tables stay null and IsLoaded is false. ActivateLanguage
 * later reopens FileName through the SessionsManager with a full load and copies the tables and
 * naming type into this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalviMex.Drawing;

namespace TalviMex.Manager
{
	public class LanguageInfo : IComparable
	{
		#region Properties
		public string Abbr {get; set;}
		public string Name {get; set;}
		public IBitmap Flag { set {flag = value;} }
		public string Translators { set {translators = value;} }
		public string Version { set {version = value;} }
		public string FileName {get; set;}
		public Guid Guid { set {guid = value;} }
		public string[] StringsGUI {get; private set;}
		public string[] StringsErrors {get; private set;}
		public string[] StringsFunctionsDescription {get; private set;}
		public string[] StringsMathBookContent {get; private set;}
		public string[] StringsToolTip {get; private set;}
		Dictionary<string, string> StringsCustom { set { stringsCustom = value; } }

		/// <summary>
		/// A header-only load leaves StringsGUI null, so this is false until ActivateLanguage has
		/// run on a file with a non-empty GUI block.
		/// </summary>
		public bool IsLoaded { get { return StringsGUI != null && StringsGUI.Length != 0; } }

		public Guid NamingType { get; set; }
		#endregion

		IBitmap flag;
		string translators;
		string version;
		Guid guid;
		Dictionary<string, string> stringsCustom;

		public LanguageInfo(string abbr, string name, IBitmap flag, string translators, string version, string fileName, Guid guid)
		{
			this.Abbr = abbr;
			this.Name = name;
			this.Flag = flag;
			this.Translators = translators;
			this.Version = version;
			this.FileName = fileName;
			this.Guid = guid;
			this.StringsCustom = new Dictionary<string, string>();
		}

		public override string ToString()
		{
			return String.Format("{0} ({1})", Abbr, Name);
		}
		
		/// <summary>
		/// Sorts by the "Abbr (Name)" text from ToString; null sorts before any instance, and an
		/// argument of another type throws.
		/// </summary>
		int IComparable.CompareTo(Object obj)
		{
			if (obj == null)
				return 1;
			else
			{
				LanguageInfo temp = obj as LanguageInfo;
				if (temp != null)
					return this.ToString().CompareTo(temp.ToString());
				else
					throw new ArgumentException("Incorrect object type.");
			}
		}

		/// <summary>
		/// Only the string tables and NamingType are copied from the freshly parsed instance; this
		/// object's header properties keep their current values.
		/// </summary>
		public void ActivateLanguage(SessionsManager manager)
		{
			Guid namingType;
			LanguageInfo newLang;
			using (Stream resource = manager.GetFileByName(FileName))
				newLang = LoadLanguage(resource, FileName, true, out namingType);
			
			StringsErrors = newLang.StringsErrors;
			StringsFunctionsDescription = newLang.StringsFunctionsDescription;
			StringsGUI = newLang.StringsGUI;
			StringsMathBookContent = newLang.StringsMathBookContent;
			StringsToolTip = newLang.StringsToolTip;
			this.NamingType = namingType;
		}

		public static LanguageInfo LoadLanguage(Stream stream, string fileName, bool fullLoad, out Guid NamingType)
		{
			LanguageInfo result = null;
			NamingType = Guid.Empty;
			int block = -1;
			int count = 0;
			if (stream != null)
			{
				long size;
				// A length of -1 marks a non-seekable stream, which skips the validity check below
				// and always goes on to parse every block.
				if (stream.CanSeek)
					size = stream.Length;
				else
					size = -1;

				using (StreamReader sr = new StreamReader(stream))
				{
					string abbr = sr.ReadLine();
					string name = sr.ReadLine();
					string capacity = sr.ReadLine();

					IBitmap flag = null;
					// The flag line must be valid base64; its bytes are written to a memory stream
					// that the platform specifics convert to a bitmap.
					byte[] bytes = Convert.FromBase64String(sr.ReadLine());
					using (var ms = new MemoryStream())
					{
						ms.Write(bytes, 0, bytes.Length);
						flag = SessionsManager.Current.Specifics.StreamToBitmap(ms);
					}

					string translators = sr.ReadLine();
					string version = sr.ReadLine();

					result = new LanguageInfo(abbr, name, flag, translators, version, fileName, new Guid(sr.ReadLine()));

					// The check line must parse as Int64 and be at least 11 characters long. Its
					// digit at index 10 is scaled by 100000000 and added; for example,
					// "12345678901" gives 12345678901 + 1 * 100000000 = 12445678901.
					long capacityTemp = Convert.ToInt64(capacity);
					char namingtype = capacity[10];
					long capacity_ = capacityTemp + Convert.ToInt64(namingtype.ToString()) * 100000000L;
					if (size >= 0)
					{
						// Drops the first three digits of the adjusted value, divides by 10 and
						// adds the stream length, and the result must equal the fixed constant. An
						// invalid file throws even on a header-only load, and a valid header-only
						// load returns here.
						bool valid = (Convert.ToInt64(capacity_.ToString().Remove(0, 3)) / 10) + size == 6543210;
						if (!fullLoad && valid)
							return result;
						else if (!valid)
							throw new Exception();
					}

					while (sr.Peek() >= 0)
					{
						string curValue = sr.ReadLine();

						// A "//N" line opens the next block and allocates an array of N entries;
						// for example, "//250" sizes it to 250. The index is reset so the
						// following lines fill it from slot 0.
						if (curValue.StartsWith("//"))
						{
							block++;
							if (block == 0)
								result.StringsGUI = new String[Convert.ToInt16(curValue.Remove(0, 2))];
							else if (block == 1)
								result.StringsFunctionsDescription = new String[Convert.ToInt16(curValue.Remove(0, 2))];
							else if (block == 2)
								result.StringsErrors = new String[Convert.ToInt16(curValue.Remove(0, 2))];
							else if (block == 3)
								result.StringsMathBookContent = new String[Convert.ToInt16(curValue.Remove(0, 2))];
							else if (block == 4)
								result.StringsToolTip = new String[Convert.ToInt16(curValue.Remove(0, 2))];
							count = 0;
						}
						else if (curValue != "")
						{
							// Empty lines are skipped, and lines before the first "//" header fall
							// through with no effect. A block with more lines than its declared N
							// throws on the array index, and a non-empty line in a sixth block
							// ends parsing.
							if (block == 0)
								result.StringsGUI[count++] = curValue;
							else if (block == 1)
								result.StringsFunctionsDescription[count++] = curValue;
							else if (block == 2)
								result.StringsErrors[count++] = curValue;
							else if (block == 3)
								result.StringsMathBookContent[count++] = curValue;
							else if (block == 4)
								result.StringsToolTip[count++] = curValue;
							else if (block == 5)
								break;
						}
					}

					// The second digit of the adjusted check value picks the naming type: '7'
					// selects namingWorld and any other digit selects namingEuro.
					NamingType = (capacity_.ToString()[1] == '7' ? GlobalProfile.namingWorld : GlobalProfile.namingEuro);
				}
			}

			return result;
		}
	}
}
