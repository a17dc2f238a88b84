/*
 * Builds the program's unit catalogue from XML. One master Units.xml supplies prefixes, dimensions
 * and units, and other files extend or override those units before the result is published.
 * Parsing fills private static working state (masterSet, prefixes, dimensions, units) through
 * GetPrefixes, GetDimensions and GetUnits, and extension files reuse that same state, so Init must
 * run before any Extend. Apply then turns each unit and its prefixed variants into UnitInfo
 * entries: once in ENG for the static built-in catalogues, once in the session's units language
 * for the session's UnitsSet. It then clears the working state, and TryGetUnit and
 * GetCurrentUnitName answer lookups against the session's UnitsSet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;

namespace TalviMex.Manager {
	/// <summary>
	/// Instances only wrap one parsed XML document; every other piece of state here is static and
	/// shared across loads.
	/// </summary>
	public class UnitsManager {

		#region structures

		/// <summary>
		/// A prefix read from a prefixes/add element; GetPrefixes creates one per language and keys
		/// it by the ENG prefix name at the same position.
		/// </summary>
		private class UnitPrefix {
			public string Name { get; set; }
			public string Lang { set { cm = value; } } private string cm;

			public string Factor { get; set; }
			public int Exp { get; set; }
			public string DefaultName { get; set; }

			/// <summary>
			/// Renders "Name=factor". For example, Factor "1" with Exp 3 gives "Name=10^3", and
			/// Factor "2" with Exp 0 gives "Name=2". It throws when both parts are default, because
			/// such a prefix would change nothing.
			/// </summary>
			public override string ToString() {
				String factor = string.Empty;
				if (Factor != "1")
					factor += Factor;

				if (Exp != 0)
					factor += "*10^" + Exp.ToString();
				// Removes the leading "*" left behind when Factor was "1" and only the exponent
				// part was appended.
				factor = factor.TrimStart('*');
				if (string.IsNullOrEmpty(factor)) throw new Exception("Prefix cannot be useless. At least factor or exp should be non-default.");
				return Name + "=" + factor;
			}
		}

		/// <summary>
		/// Pairs a dimension with an optional translated title. A Unit collects one of these for
		/// each property element it appears under, and ApplyInternal passes the titles on as the
		/// unit's properties.
		/// </summary>
		private class UnitProperty {
			public string Title { get; private set; }
			public UnitDimension Dimension { get; private set; }

			public UnitProperty(string title, UnitDimension dimension) {
				Title = title;
				Dimension = dimension;
			}

			public override string ToString() {
				return Dimension.ToString() + (string.IsNullOrEmpty(Title) ? string.Empty : " (" + Title + ")");
			}
		}


		/// <summary>
		/// BaseUnit names the dimension's base unit, and Connection, when given, holds the
		/// dimension expressed through other units as parsed terms.
		/// </summary>
		private class UnitDimension : DescriptionContainer {
			public string BaseUnit { get; private set; }
			public Term[] Connection { get; private set; }

			public UnitDimension(SessionProfile sessionProfile, int id) : this(sessionProfile, id, string.Empty, string.Empty, string.Empty) { }
			/// <summary>
			/// Id 0 takes GUI string 614 as its description; other ids use the given description or
			/// fall back to the GUI string with the same index. The resolved text is non-empty, so
			/// the base constructor keeps it.
			/// </summary>
			public UnitDimension(SessionProfile sessionProfile, int id, string baseUnit, string connection, string defaultDescription)
				: base(sessionProfile, id, id == 0 ? sessionProfile.CurrentLanguage.StringsGUI[614] : string.IsNullOrEmpty(defaultDescription) ? sessionProfile.CurrentLanguage.StringsGUI[id] : defaultDescription) {
				if (!string.IsNullOrEmpty(connection))
					Connection = TermsConverter.ToTerms(connection);
				// An empty base unit becomes "1", so BaseUnit is never empty after construction;
				// FillGlobals uses it as the fallback connection term.
				if (!string.IsNullOrEmpty(baseUnit)) {
					BaseUnit = baseUnit;
				}
				else BaseUnit = "1";
			}

			/// <summary>
			/// Shows "Description (connection)" when Connection exists, otherwise "Description
			/// (BaseUnit)".
			/// </summary>
			public override string ToString() {
				string headCaption = string.Empty;
				if (Connection != null)
					headCaption = TermsConverter.ToString(Connection);
				else if (!string.IsNullOrEmpty(BaseUnit))
					headCaption = BaseUnit;
				else return Description;
				return string.Format("{0} ({1})", Description, headCaption);
			}
		}

		/// <summary>
		/// One prefix that an extension element allows on a unit: DefaultName is the prefix's ENG
		/// name, and Id and Description label the resulting prefixed unit.
		/// </summary>
		private class UnitExtension {
			public int Id { get; set; }
			public string DefaultName { get; set; }
			public string Description { get; set; }

			public override string ToString() {
				return string.Format("{0} ({1})", DefaultName, Id);
			}
		}

		/// <summary>
		/// The given description wins when it is non-empty or when Id is 0; otherwise the GUI
		/// string at index Id is used.
		/// </summary>
		private class DescriptionContainer {
			public int Id { get; protected set; }
			public string Description { get; protected set; }
			protected SessionProfile sessionProfile { get; set; }

			public DescriptionContainer(SessionProfile sessionProfile, int id, string defaultDesctiption) {
				this.sessionProfile = sessionProfile;
				Id = id;
				if (Id == 0 || !string.IsNullOrEmpty(defaultDesctiption))
					Description = defaultDesctiption;
				else Description = sessionProfile.CurrentLanguage.StringsGUI[Id];
			}
		}

		/// <summary>
		/// A unit expressed relative to its dimension's base as Factor and optional Offset terms,
		/// with per-language synonym lists. Prefixed units are plain DerivedUnit objects, while
		/// top-level units are Unit. The Init* properties keep the raw factor, offset and exponent
		/// from XML so that an override can rebuild the unit.
		/// </summary>
		private class DerivedUnit : DescriptionContainer, ICloneable {
			public UnitDimension Dimension { get; private set; }
			public string Name { get; protected set; }
			public string InitialName { get; private set; }
			public Term[] Factor { get; protected set; }
			public Term[] Offset { get; protected set; }
			public Dictionary<string, List<string>> Synonyms { get; protected set; }
			public string InitFactor { get; protected set; }
			public string InitOffset { get; protected set; }
			public int InitExp { get; protected set; }

			/// <summary>
			/// Combines the unit's factor and exponent with an optional prefix into one factor
			/// expression, then parses it and the offset into terms.
			/// </summary>
			public DerivedUnit(SessionProfile sessionProfile, int id, string defaultDescription, string name, string factor, int exp, string offset, UnitDimension dimension, UnitPrefix prefix, string mainUnitDescription) : base(sessionProfile, id, defaultDescription) {
				InitFactor = factor;
				InitOffset = offset;
				InitExp = exp;

				Dimension = dimension;
				Name = name;
				InitialName = Name; //it is guaranteed to be non-translated

				// Examples: factor "1", exp 0 and a prefix with Factor "1", Exp 3 give "{10^3}";
				// factor "2.54", exp -2 and no prefix give "2.54*{10^-2}". A total exponent of
				// exactly 1 is written as plain "10".
				string rel = string.Empty;
				if (factor != "1")
					rel += factor;
				int Exp = exp;
				if (prefix != null)
					Exp += prefix.Exp;
				if ((prefix != null) && (prefix.Factor != "1"))
					rel = rel + "*" + prefix.Factor;
				if (Exp != 0)
					rel = rel + "*" + (Exp == 1 ? "10" : "{10^" + Exp.ToString() + "}");
				// Strips the leading "*" left when factor was "1"; an all-default result becomes
				// "1".
				rel = rel.TrimStart('*');
				if (string.IsNullOrEmpty(rel))
					rel = "1";

				// A unit whose relation text equals its own name, as with value-only entries,
				// keeps a null Factor, which ToString and FillGlobals treat as self-defined.
				if (rel != name)
					Factor = TermsConverter.ToTerms(rel);
				// The offset is kept only when it is non-empty, not "0" and not the name. A
				// non-null Offset later sends the unit to the non-linear catalogues.
				if (!string.IsNullOrEmpty(offset) && offset != "0" && offset != name) {
					Offset = TermsConverter.ToTerms(offset);
				}
				Synonyms = new Dictionary<String, List<String>>();
			}

			/// <summary>
			/// Factor, Offset and Synonyms are reference copies, so this unit shares its synonym
			/// dictionary with the source until one of them replaces it.
			/// </summary>
			public DerivedUnit(SessionProfile sessionProfile, DerivedUnit derivedUnit) : base(sessionProfile, derivedUnit.Id, derivedUnit.Description) {
				Dimension = derivedUnit.Dimension;
				Factor = derivedUnit.Factor;
				Id = derivedUnit.Id;
				InitialName = derivedUnit.InitialName;
				Name = derivedUnit.Name;
				Offset = derivedUnit.Offset;
				Synonyms = derivedUnit.Synonyms;
				InitFactor = derivedUnit.InitFactor;
				InitOffset = derivedUnit.InitOffset;
				InitExp = derivedUnit.InitExp;
			}

			/// <summary>
			/// Adds the name to the language's list only once, creating the list on first use. It
			/// also records the language in the static AvailableUnitsLanguages, which Apply
			/// consults when choosing the units language.
			/// </summary>
			public void AddSynonym(string name, string lang) {
				List<string> synonyms;

				if (!Synonyms.ContainsKey(lang)) {
					synonyms = new List<string>();
					Synonyms.Add(lang, synonyms);
				} else {
					synonyms = Synonyms[lang];
				}

				if (!synonyms.Contains(name))
					synonyms.Add(name);

				if (!AvailableUnitsLanguages.Contains(lang))
					AvailableUnitsLanguages.Add(lang);
			}

			/// <summary>
			/// Renders "Name=factor+(offset)*base (description)". For example, Factor "1000" on a
			/// dimension whose base unit is "m" gives "Name=1000*m". A missing factor, or one equal
			/// to the name, yields just the name, and the description suffix appears only for
			/// positive ids.
			/// </summary>
			public override string ToString() {
				String defUnit = Id > 0 ? " (" + this.Description + ")" : String.Empty;

				if (Factor == null) return Name + defUnit;
				if (Factor.Length == 1 && Name == Factor[0].Text) return Name + defUnit;

				string rel = string.Empty;
				if ((Factor != null) && (Factor.Length != 1 || Factor[0].Text != "1")) {
					rel += TermsConverter.ToString(Factor);
				}
				if ((Offset != null) && (Offset.Length != 1 || Offset[0].Text != "0")) {
					rel = rel + "+(" + TermsConverter.ToString(Offset) + ")";
				}
				rel = rel.TrimStart('+');
				if (Dimension.Connection != null)
					rel = rel + "*" + TermsConverter.ToString(Dimension.Connection);
				else if (!string.IsNullOrEmpty(Dimension.BaseUnit))
					rel = rel + "*" + Dimension.BaseUnit;
				rel = rel.TrimStart('*');
				return Name + "=" + rel + defUnit;
			}

			/// <summary>
			/// Runs the main constructor with a neutral factor, exponent and offset, then
			/// overwrites Factor, Offset and Synonyms with this unit's shared values. The clone's
			/// Init* values stay at "1", 0 and "0".
			/// </summary>
			public object Clone() {
				return new DerivedUnit(sessionProfile, Id, Description, Name, "1", 0, "0", Dimension, null, string.Empty) {
					Factor = Factor,
					Offset = Offset,
					Synonyms = Synonyms
				};
			}
		}

		/// <summary>
		/// A top-level unit that owns its prefixed units, the properties it is listed under, and
		/// its system; CompareTo orders units by Name for units.Sort.
		/// </summary>
		private class Unit : DerivedUnit, IComparable<Unit> {
			/// <summary>
			/// Holds the extension file that last prepared this unit for override;
			/// PrepareToBeOverriden compares against it.
			/// </summary>
			public String ExtendedBy { get; set; }

			public string System { get; private set; }
			public List<UnitProperty> Properties { get; private set; }
			public List<DerivedUnit> PrefixedUnits { get; private set; }

			public Unit(SessionProfile sessionProfile, UnitProperty property, int id, string defaultDescription, string name, string system, string factor, int exp, string offset) : base(sessionProfile, id, defaultDescription, name, factor, exp, offset, property.Dimension, null, string.Empty) {
				Properties = new List<UnitProperty>();
				Properties.Add(property);
				this.System = system;
				PrefixedUnits = new List<DerivedUnit>();
			}

			/// <summary>
			/// Wraps an existing derived unit as a top-level Unit; used when an override targets a
			/// prefixed unit, so properties start empty.
			/// </summary>
			public Unit(SessionProfile sessionProfile, DerivedUnit derivedUnit, string system) : base(sessionProfile, derivedUnit) {
				Properties = new List<UnitProperty>();
				this.System = system;
				PrefixedUnits = new List<DerivedUnit>();
			}

			public void AddProperty(UnitProperty property) {
				Properties.Add(property);
			}

			/// <summary>
			/// Linear search of PrefixedUnits by exact Name; returns null when nothing matches.
			/// </summary>
			public DerivedUnit GetDerivedUnitByName(string name) {
				DerivedUnit res = null;
				foreach (DerivedUnit prefixedUnit in PrefixedUnits) {
					if (prefixedUnit.Name != name) continue;
					res = prefixedUnit;
					break;
				}
				return res;
			}

			/// <summary>
			/// Swaps roles with the prefixed unit called name: the current identity moves into
			/// PrefixedUnits, and this object takes over the prefixed unit's id, names, relations
			/// and synonyms. Dimension, InitialName, properties and system stay, so later prefix
			/// lookups built on InitialName still find the original stem. The name must exist in
			/// PrefixedUnits; StartHandlingUnit checks this before calling.
			/// </summary>
			internal void SwitchUnitToDerived(SessionProfile sessionProfile, string name) {
				var derivedUnit = GetDerivedUnitByName(name);
				// The clone is taken before any field is overwritten, so it captures the old
				// identity.
				var cloned = (DerivedUnit)this.Clone();
				PrefixedUnits.Remove(derivedUnit);
				PrefixedUnits.Add(cloned);
				Id = derivedUnit.Id;
				Description = derivedUnit.Description;
				Name = derivedUnit.Name;
				Factor = derivedUnit.Factor;
				Offset = derivedUnit.Offset;
				Synonyms = derivedUnit.Synonyms;
				InitFactor = derivedUnit.InitFactor;
				InitOffset = derivedUnit.InitOffset;
				InitExp = derivedUnit.InitExp;
			}

			public override string ToString() {
				return base.ToString();
			}

			/// <summary>
			/// Culture-sensitive comparison of names, used when GetUnits sorts the list.
			/// </summary>
			public int CompareTo(Unit other) {
				return String.Compare(Name, other.Name);
			}

			/// <summary>
			/// Clears properties, prefixed units and synonyms so that an override entry can refill
			/// them; a second call from the same extension file leaves the unit untouched. Synonyms
			/// gets a new dictionary, so a dictionary shared with a copy source is not cleared.
			/// </summary>
			internal void PrepareToBeOverriden(string extendedBy) {
				if (ExtendedBy == extendedBy) return;
				ExtendedBy = extendedBy;
				Properties = new List<UnitProperty>();
				PrefixedUnits = new List<DerivedUnit>();
				Synonyms = new Dictionary<string, List<string>>();
			}
		}

		#endregion structures

		#region results
		/// <summary>
		/// These catalogues are filled from ENG names only on the first Apply and kept for later
		/// loads.
		/// </summary>
		public static Dictionary<string, UnitInfo> BuiltInUnitsNonLinear { get; set; }
		public static Dictionary<string, UnitInfo> BuiltInUnitsLinear { get; set; }
		public static Dictionary<int, DimensionInfo> BuiltInDimensions { get; set; }
		public static List<string> BuiltInUnitsSystems { get; set; }

		/// <summary>
		/// Lists the files behind the current catalogue: the master first, then extensions in
		/// processing order.
		/// </summary>
		public static List<string> CurrentUnitsFileNames { get; set; }
		#endregion results
		/// <summary>
		/// Collects every language seen in any synonym; AddSynonym fills it.
		/// </summary>
		public static List<string> AvailableUnitsLanguages = new List<string>();

		private readonly XmlDocument xmlDoc = new XmlDocument();
		private readonly XmlNamespaceManager nsManager;

		/// <summary>
		/// When false, NormName spells out the degree, micro and delta symbols in ASCII.
		/// </summary>
		public static bool UseSpecialSymbols = true;
		public static string DefaultUnitsSystemName = "Metric";

		private UnitsManager(Stream stream) {
			// With no resolver, DTDs and external entities referenced by the file are not fetched.
			// The "ns" prefix registered next is the one every XPath query in this class uses.
			xmlDoc.XmlResolver = null;
			nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
			nsManager.AddNamespace("ns", "http://talvimex.info/schemas/entries/1.0");
			// The whole document is read as UTF-8 here; afterwards the instance only serves XPath
			// queries.
			using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
				xmlDoc.Load(sr);
		}

		#region the main parts
		/// <summary>
		/// Splits paths into the master file, matched by the file name Units.xml ignoring case, and
		/// extensions. Extensions always run after the master, whatever their position in paths. A
		/// second Units.xml would replace the first one's parsed state.
		/// </summary>
		internal static void Load(SessionsManager manager, SessionProfile sessionProfile, List<string> paths) {
			List<string> extensionFiles = new List<string>();
			foreach (string filePath in paths) {
				if (Path.GetFileName(filePath).Equals("Units.xml", StringComparison.InvariantCultureIgnoreCase)) {
					Init(manager, sessionProfile, filePath);
				} else {
					extensionFiles.Add(filePath);
				}
			}
			Finish(manager, extensionFiles, sessionProfile);
		}

		/// <summary>
		/// Extensions run in list order, so a later file can override units from an earlier one;
		/// Apply runs last and publishes the result.
		/// </summary>
		private static void Finish(SessionsManager manager, List<string> extensionFiles, SessionProfile sessionProfile) {
			foreach (string extensionFile in extensionFiles) {
				Extend(manager, sessionProfile, extensionFile);
			}
			Apply(sessionProfile);
		}

		/// <summary>
		/// A read error is shown to the user and rethrown, which stops loading. The parse steps
		/// then run in dependency order, because units need the prefixes and dimensions.
		/// </summary>
		private static void Init(SessionsManager manager, SessionProfile sessionProfile, string fileName) {
			using (Stream stream = manager.GetFileByName(fileName)) {
				try {
					masterSet = new UnitsManager(stream);
				} catch (Exception ex) {
					SessionsManager.Current.Specifics.ShowAlert(string.Format("Critical error reading file {0}: {1}", fileName, ex.Message), GlobalProfile.Info.PrettyTitle);
					throw;
				}
			}
			prefixes = masterSet.GetPrefixes();
			dimensions = masterSet.GetDimensions(sessionProfile);
			units = masterSet.GetUnits(sessionProfile, prefixes, dimensions);
			CurrentUnitsFileNames = new List<string> { fileName };
		}

		private static void Extend(SessionsManager manager, SessionProfile sessionProfile, string fileName) {
			using (Stream stream = manager.GetFileByName(fileName)) {
				Extend(sessionProfile, stream, fileName);
			}
		}

		/// <summary>
		/// extensionFileName is set first because override handling in IterateThroughItems stamps
		/// it on overridden units. Passing the existing units list makes GetUnits extend the master
		/// list in place.
		/// </summary>
		private static void Extend(SessionProfile sessionProfile, Stream extensionStream, string fileName) {
			extensionFileName = fileName;
			UnitsManager extendingManager = new UnitsManager(extensionStream);
			extendingManager.GetUnits(sessionProfile, prefixes, dimensions, units);
			CurrentUnitsFileNames.Add(fileName);
		}

		/// <summary>
		/// Holds the parsed master document; Apply clears it.
		/// </summary>
		private static UnitsManager masterSet;

		#region master part
		/// <summary>
		/// Working state during loading: prefixes by language and then ENG prefix name, dimensions
		/// by id, and top-level units. Apply sets all of them to null once the results are
		/// published.
		/// </summary>
		private static Dictionary<string, Dictionary<string, UnitPrefix>> prefixes;
		private static SortedDictionary<int, UnitDimension> dimensions;
		private static List<Unit> units;
		private static string extensionFileName;

		/// <summary>
		/// Turns one unit or prefixed unit into UnitInfo entries, one per synonym in the chosen
		/// language (ENG when that language has none), and registers them in set. Current-language
		/// maps are keyed by the normalized synonym, standard maps by normalized ENG names. In each
		/// map the first entry for a key wins and later ones are dropped. Units with an Offset go
		/// to the non-linear maps, the others to the linear ones.
		/// </summary>
		private static void FillGlobals(SessionProfile sessionProfile, UnitsSet set, string CurrentUnitsLanguage, DerivedUnit unit, Dictionary<string, DerivedUnit> map, string system, string[] properties) {
			// Synonym keys are uppercase, because GetTranslations uppercases them, so the language
			// code is uppercased to match.
			CurrentUnitsLanguage = CurrentUnitsLanguage.ToUpper();
			List<string> cultureSynonyms = unit.Synonyms.ContainsKey(CurrentUnitsLanguage) ? unit.Synonyms[CurrentUnitsLanguage] : unit.Synonyms["ENG"];
			List<string> engSynonyms = unit.Synonyms["ENG"];
			bool isBaseUnit = false;
			// The unit counts as a base unit when any of its ENG names equals its dimension's
			// BaseUnit.
			foreach (string name in engSynonyms) {
				if (name != unit.Dimension.BaseUnit) continue;
				isBaseUnit = true;
				break;
			}
			Term[] factor = NormTerms(sessionProfile, CurrentUnitsLanguage, unit.Factor, map);
			Term[] offset = NormTerms(sessionProfile, CurrentUnitsLanguage, unit.Offset, map);
			// When the dimension has no Connection, its base unit name alone serves as the
			// connection term, so connection is never null here.
			Term[] connection = NormTerms(sessionProfile, CurrentUnitsLanguage, unit.Dimension.Connection ?? new[] {
				new Term(unit.Dimension.BaseUnit, TermType.Operand, 0) //second base val if empty
			}, map);
			// The first synonym's item later represents the unit in the dimension catalogue.
			UnitInfo mainUnitDefinition = null;
			foreach (string name in cultureSynonyms) {
				Term[] connect = connection;
				Term[] resrel = factor;
				Term[] offsetrel = offset;
				if ((connect == null) && (unit is Unit) && cultureSynonyms[0] != name) {
					connect = new[] { new Term(NormName(cultureSynonyms[0]), TermType.Operand, 0) };
				}
				// When the unit is itself the connection target, its first synonym gets no factor,
				// offset or connection, so it is stored as self-defined.
				if ((connect != null && connect.Length == 1) && (connect[0].Text == NormName(name)) &&
					(cultureSynonyms[0] == name)) {
					connect = null;
					resrel = null;
					offsetrel = null;
				}
				// Later synonyms receive the normalized first synonym as the last argument when
				// that name is a key of map, pointing back to the main spelling; the first synonym
				// receives an empty string.
				UnitInfo item = new UnitInfo(NormName(name), resrel, offsetrel,
					connect,
					string.IsNullOrEmpty(unit.Description) ? name : unit.Description,
					unit.Dimension.Description, unit.Dimension.Id, isBaseUnit,
					system, properties, name != cultureSynonyms[0] && map.ContainsKey(cultureSynonyms[0]) ? NormName(cultureSynonyms[0]) : string.Empty);
				// For non-ENG languages the item keeps all normalized ENG names, and these also
				// become its keys in the standard maps.
				if (CurrentUnitsLanguage != "ENG") {
					item.DefaultNames = new string[unit.Synonyms["ENG"].Count];
					for (int i = 0; i < item.DefaultNames.Length; i++)
						item.DefaultNames[i] = NormName(unit.Synonyms["ENG"][i]);
				}
				//заполняем каталоги
				if (set.NonLinearUnitsCurrent != null && unit.Offset != null && !set.NonLinearUnitsCurrent.ContainsKey(item.Text))
					set.NonLinearUnitsCurrent.Add(item.Text, item);
				else if (set.LinearUnitsCurrent != null && unit.Offset == null && !set.LinearUnitsCurrent.ContainsKey(item.Text))
					set.LinearUnitsCurrent.Add(item.Text, item);

				// When DefaultNames is empty, the item's own text is its key in the standard maps.
				var std_names = item.DefaultNames.Length > 0 ? item.DefaultNames : new[] { item.Text };
				foreach (string std_name in std_names) {
					if (unit.Offset != null && !set.NonLinearUnitsStandard.ContainsKey(std_name))
						set.NonLinearUnitsStandard.Add(std_name, item);
					else if (unit.Offset == null && !set.LinearUnitsStandard.ContainsKey(std_name))
						set.LinearUnitsStandard.Add(std_name, item);
				}

				//подготовка к заполнению каталога размерностей
				if (mainUnitDefinition == null) mainUnitDefinition = item;
			}

			//заполняем каталог размерностей
			if (unit is Unit) {
				// Only top-level units reach this point and feed the dimension catalogue and the
				// systems list.
				DimensionInfo mainUnit;
				if (set.UnitsDimensions.ContainsKey(unit.Dimension.Id))
					mainUnit = set.UnitsDimensions[unit.Dimension.Id];
				else {
					mainUnit = new DimensionInfo(unit.Dimension.Description);
					set.UnitsDimensions.Add(unit.Dimension.Id, mainUnit);
				}
				
				// The main item is offered to the dimension from the current maps and again from
				// the standard maps; the built-in pass has no current maps, so only the standard
				// lookup applies there.
				string unitText = mainUnitDefinition.Text;
				if (set.NonLinearUnitsCurrent != null && set.NonLinearUnitsCurrent.ContainsKey(unitText))
					mainUnit.TryInsertBaseUnit(set.NonLinearUnitsCurrent[unitText]);
				else if (set.LinearUnitsCurrent != null && set.LinearUnitsCurrent.ContainsKey(unitText))
					mainUnit.TryInsertBaseUnit(set.LinearUnitsCurrent[unitText]);
				if (set.NonLinearUnitsStandard.ContainsKey(unitText))
					mainUnit.TryInsertBaseUnit(set.NonLinearUnitsStandard[unitText]);
				else if (set.LinearUnitsStandard.ContainsKey(unitText))
					mainUnit.TryInsertBaseUnit(set.LinearUnitsStandard[unitText]);
				if (!set.UnitsSystems.Contains(((Unit)unit).System))
					set.UnitsSystems.Add(((Unit)unit).System);
			}
		}

		/// <summary>
		/// Does nothing when no units were parsed.
		/// </summary>
		private static void Apply(SessionProfile sessionProfile) {
			if (units == null) return;

			// Maps each unit name and prefixed-unit name to its definition; NormTerms uses it to
			// translate operands of factors and connections.
			Dictionary<string, DerivedUnit> mapToPrefixedUnits = new Dictionary<string, DerivedUnit>();
			foreach (Unit unit in units) {
				// Top-level names are added once each, while prefixed names use Add, so a prefixed
				// name equal to an earlier key throws ArgumentException.
				if (!mapToPrefixedUnits.ContainsKey(unit.Name))
					mapToPrefixedUnits.Add(unit.Name, unit);
				foreach (DerivedUnit prefixed in unit.PrefixedUnits)
					mapToPrefixedUnits.Add(prefixed.Name, prefixed);
			}

			// The built-in catalogues are built only on the first Apply, from ENG names and
			// without current maps, so only standard entries are filled. CalculateSystemsRelations
			// then runs over them; later loads leave them unchanged.
			if (BuiltInUnitsLinear == null) {
				BuiltInUnitsLinear = new Dictionary<string, UnitInfo>(300);
				BuiltInUnitsNonLinear = new Dictionary<string, UnitInfo>(5);
				BuiltInDimensions = new Dictionary<int, DimensionInfo>(40);
				BuiltInUnitsSystems = new List<string>(3);
				var unitsSet = new UnitsSet {
					LinearUnitsStandard = BuiltInUnitsLinear,
					NonLinearUnitsStandard = BuiltInUnitsNonLinear,
					UnitsDimensions = BuiltInDimensions,
					UnitsSystems = BuiltInUnitsSystems
				};
				ApplyInternal(sessionProfile, "ENG", mapToPrefixedUnits, unitsSet);
				//особые операции по построению отношений
				CalculateSystemsRelations();
			}
			// Picks the units language: an explicit session setting wins; otherwise the UI
			// language is used when some synonym uses it, else ENG.
			string CurrentUnitsLanguage = sessionProfile.CurrentUnitsLanguage;
			if (string.IsNullOrEmpty(CurrentUnitsLanguage)) { // Автоматически определяем систему единиц измерений
				if (AvailableUnitsLanguages.Contains(sessionProfile.CurrentLanguage.Abbr)) {
					CurrentUnitsLanguage = sessionProfile.CurrentLanguage.Abbr;
				}
				else
					CurrentUnitsLanguage = "ENG";
			}
			// Fills both the current and the standard maps of the session's UnitsSet in the chosen
			// language.
			ApplyInternal(sessionProfile, CurrentUnitsLanguage, mapToPrefixedUnits, sessionProfile.CurrentUnits);
			// Clears the working state, so a later Extend needs a fresh Init first.
			masterSet = null;
			prefixes = null;
			dimensions = null;
			units = null;
		}

		/// <summary>
		/// Each top-level unit is processed before its prefixed units, which take its system and
		/// property titles.
		/// </summary>
		private static void ApplyInternal(SessionProfile sessionProfile, string CurrentUnitsLanguage, Dictionary<string, DerivedUnit> map, UnitsSet set) { //child limit of 1
			foreach (Unit unit in units) {
				var props = new string[unit.Properties.Count];
				for (int i = 0; i < unit.Properties.Count; i++)
					props[i] = unit.Properties[i].Title;
				FillGlobals(sessionProfile, set, CurrentUnitsLanguage, unit, map, unit.System, props);
				foreach (DerivedUnit prefixed in unit.PrefixedUnits) {
					FillGlobals(sessionProfile, set, CurrentUnitsLanguage, prefixed, map, unit.System, props);
				}
			}
		}

		/// <summary>
		/// Приравнивает все основные единицы системы и размерности всем другим единицам размерности метрической системы
		/// Приравниваем в соответствии с предпочтительной для данной размерности системой
		/// </summary>
		private static void CalculateSystemsRelations() {
			// For each dimension and each system other than All and Metric, relates every other
			// linear built-in unit of that dimension to the system's best unit. The result is
			// stored in the unit's Relations under the system name.
			foreach (KeyValuePair<int, DimensionInfo> dimInfo in BuiltInDimensions) {
				foreach (string system in BuiltInUnitsSystems) {
					if (system.Equals("All") || system.Equals("Metric")) continue;
					UnitInfo headUnit = dimInfo.Value.FindBestUnitBySystem(system);
					if (headUnit == null) continue;
					foreach (KeyValuePair<string, UnitInfo> unitInfo in BuiltInUnitsLinear) {
						// Skips units of other dimensions, units with an offset, and the head unit
						// itself.
						if (unitInfo.Value.DimensionId != dimInfo.Key || unitInfo.Value.Offset != null || headUnit.Text == unitInfo.Value.Text) continue;
						Term[] terms = unitInfo.Value.Factor;
						if (terms == null) terms = new [] { new Term("1", TermType.Operand, 0) };

						// The array holds the unit's factor terms, then the head's factor terms
						// plus "/" when the head has a factor, then the head operand and "*".
						Term[] res = new Term[terms.Length + ((headUnit.Factor == null) ? 0 : headUnit.Factor.Length + 1) + 2];
						if (res.Length == 0) continue;
						// Terms are laid out operand-then-operator as unit factor, head factor,
						// "/", head, "*", meaning (unit factor / head factor) * head. Example:
						// unit factor 12 and head factor 3 give 12 3 / head *, that is 4 head
						// units; a head without a factor gives 12 head *.
						int j = 0;
						for (; j < terms.Length; j++) res[j] = terms[j];
						if (headUnit.Factor != null) {
							for (int k = 0; k < headUnit.Factor.Length; j++, k++)
								res[j] = headUnit.Factor[k];
							res[j++] = new Term("/", TermType.Operator, 2);
						}
						res[j++] = new Term(headUnit.Text, TermType.Operand, 0);
						res[j] = new Term("*", TermType.Operator, 2);
						unitInfo.Value.Relations.Add(system, Entry.Create(res));
					}
				}
			}
		}

		#endregion master part
		#endregion the main parts

		/// <summary>
		/// Marks a unit name with a leading apostrophe, so "m" becomes "'m"; with UseSpecialSymbols
		/// off, "°C" becomes "'degC".
		/// </summary>
		private static string NormName(string unitName) {
			if (!UseSpecialSymbols)
				unitName = unitName.Replace("°", "deg").Replace("μ", "mu").Replace("Δ", "delta");
			return "'" + unitName;
		}

		/// <summary>
		/// Returns a cloned term array in which each unit operand is replaced by the normalized
		/// first synonym of the referenced unit in the given language, falling back to ENG.
		/// Operands whose first character MathMethods.IsNumber accepts, and built-in variables, are
		/// left as they are. A null input gives null, and an operand missing from map throws
		/// KeyNotFoundException.
		/// </summary>
		private static Term[] NormTerms(SessionProfile sessionProfile, string CurrentUnitsLanguage, Term[] initRel, Dictionary<string, DerivedUnit> map) {
			if (initRel != null) {
				Term[] rel = new Term[initRel.Length];
				for (int i = 0; i < rel.Length; i++) {
					rel[i] = initRel[i].Clone();
					if (rel[i].Type == TermType.Operand) {
						if (!(MathMethods.IsNumber(rel[i].Text[0].ToString()) || GlobalProfile.IsBuiltInVariable(rel[i]))) {
							DerivedUnit derivedUnit = map[rel[i].Text];
							List<string> cultureSynonyms = derivedUnit.Synonyms.ContainsKey(CurrentUnitsLanguage) ? derivedUnit.Synonyms[CurrentUnitsLanguage] : derivedUnit.Synonyms["ENG"];
							rel[i].Text = NormName(cultureSynonyms[0]);
						}
					}
				}
				return rel;
			}
			return null;
		}

		/// <summary>
		/// Get default name for unit if translation exists, or the same value
		/// </summary>
		/// <param name="name">Standard name of unit</param>
		/// <param name="standard">Get unit in terms of standard name</param>
		/// <returns>Default name</returns>
		public static string GetCurrentUnitName(SessionProfile sessionProfile, string name, bool standard) {
			// With standard set, looks the name up among ENG names and returns the unit's text
			// with the standard decimal symbol swapped for the session's; otherwise it looks in
			// the current-language maps and returns the default name. Unknown names come back
			// unchanged.
			UnitInfo unit;
			if (TryGetUnit(sessionProfile, name, out unit, standard))
				return standard ? unit.Text.Replace(GlobalProfile.DecimalSymbolStandard, sessionProfile.DecimalSymbol) : unit.GetDefaultName();
			return name;
		}

		/// <summary>
		/// Checks the linear map first and the non-linear one second; unitDef holds the result of
		/// the last lookup, which is null when both miss.
		/// </summary>
		public static bool TryGetUnit(SessionProfile sessionProfile, string name, out UnitInfo unitDef, bool standard) {
			var set = sessionProfile.CurrentUnits;
			if (standard)
				return set.LinearUnitsStandard.TryGetValue(name, out unitDef) || set.NonLinearUnitsStandard.TryGetValue(name, out unitDef);
			return set.LinearUnitsCurrent.TryGetValue(name, out unitDef) || set.NonLinearUnitsCurrent.TryGetValue(name, out unitDef);
		}

		#region xml parsing operations
		/// <summary>
		/// Receives the value, its language key, the first ENG name, and the ENG name at the same
		/// index.
		/// </summary>
		private delegate void HandleTranslationDelegate(TranslationValue transValue, string lang, string defaultName, string defaultNameIndexed);

		/// <summary>
		/// With splitting on, each word becomes its own value and "_" stands for a space inside a
		/// name; Index is the word's position, which pairs translations with ENG names. A missing
		/// attribute yields an empty array, and empty words from repeated spaces are skipped later.
		/// </summary>
		private TranslationValue[] GetTranslationValues(XmlAttribute arg, bool doSplitBySpaces) {
			if (arg == null) return new TranslationValue[0];
			string[] args;

			if (doSplitBySpaces) {
				args = arg.Value.Split(' ');
			} else args = new string[] { arg.Value };

			TranslationValue[] result = new TranslationValue[args.Length];
			for (int i = 0; i < args.Length; i++) {
				string name = args[i];
				if (doSplitBySpaces)
					name = name.Replace('_', ' ');
				// TranslationValue is a struct, so the fields are set directly on the array
				// element.
				result[i].Name = name;
				result[i].Index = i;
			}
			return result;
		}

		/// <summary>
		/// ENG comes from the plain attribute, then one entry per attribute whose qualified name
		/// starts with "lang", keyed by its uppercased local name. A language key that appears
		/// twice, such as ENG from both the plain attribute and a lang-prefixed one, makes Add
		/// throw.
		/// </summary>
		private Dictionary<string, TranslationValue[]> GetTranslations(XmlAttributeCollection attrs, string attrName) {
			bool doSplitBySpaces = attrName != "title"; // titles are kept whole
			Dictionary<string, TranslationValue[]> dict = new Dictionary<string, TranslationValue[]>();
			dict.Add("ENG", GetTranslationValues(attrs[attrName], doSplitBySpaces));
			foreach (XmlAttribute attr in attrs) {
				if (!attr.Name.StartsWith("lang")) continue;
				dict.Add(attr.LocalName.ToUpper(), GetTranslationValues(attr, doSplitBySpaces));
			}
			return dict;
		}

		/// <summary>
		/// Calls action for each non-empty name in every language. The first non-empty value must
		/// be ENG, otherwise this throws, and it becomes defName. Example: name "m metre" plus a
		/// lang attribute X listing "a b" calls (m, ENG, m, m), (metre, ENG, m, metre), (a, X, m,
		/// m), (b, X, m, metre). A translation with no ENG name at its index gets an empty string.
		/// </summary>
		private void InterateThroughTranslations(XmlAttributeCollection attrs, string attrName, HandleTranslationDelegate action) {
			var trans = GetTranslations(attrs, attrName);

			string defName = string.Empty;
			Dictionary<int, string> indexedDefaultNames = new Dictionary<int, string>();
			foreach (var pair in trans) {
				foreach (var value in pair.Value) {
					if (String.IsNullOrEmpty(value.Name)) continue;
					if (String.IsNullOrEmpty(defName)) {
						if (pair.Key != "ENG") throw new Exception("No default unit specified.");
						defName = value.Name;
					}
					if (pair.Key == "ENG") {
						indexedDefaultNames.Add(value.Index, value.Name);
					}
					action(value, pair.Key, defName, indexedDefaultNames.ContainsKey(value.Index) ? indexedDefaultNames[value.Index] : string.Empty);
				}
			}
		}

		/// <summary>
		/// Called from StartHandlingUnit once per synonym name with the unit, the name and its
		/// language.
		/// </summary>
		private delegate void MyDelegateType(Unit unit, string name, string lang);

		private struct TranslationValue {
			public string Name { get; set; }
			public Int32 Index { get; set; }
		}

		/// <summary>
		/// Returns the existing unit named defName when its dimension Connection is the same array
		/// reference as the property's, adding the property to it; two null connections also match.
		/// Otherwise it appends initialUnit (an override target) or a new Unit, so a same-named
		/// unit with a different connection ends up alongside a second unit of that name.
		/// </summary>
		private Unit TryAddToUnits(SessionProfile sessionProfile, List<Unit> units, Unit initialUnit, string defName, UnitProperty property, int id, string defaultDescription, string name, string system, string factor = "1", int exp = 0, string offset = "0") {
			Unit createdUnit = null;
			foreach (Unit unit in units) {
				if (unit.Name != defName) continue;
				createdUnit = unit;
				break;
			}
			if (createdUnit != null && createdUnit.Dimension.Connection == property.Dimension.Connection) {
				createdUnit.AddProperty(property);
			} else {
				if (initialUnit != null) {
					createdUnit = initialUnit;
					createdUnit.AddProperty(property);
				} else {
					createdUnit = new Unit(sessionProfile, property, id, defaultDescription, name, system, factor, exp, offset);
				}
				units.Add(createdUnit);
			}
			return createdUnit;
		}

		/// <summary>
		/// Synonym elements that have a prefix attribute are ignored here; the prefix callback in
		/// IterateThroughItems consumes them. For the others, the first ENG name creates or finds
		/// the unit, each translated name becomes a synonym, and action runs for each name.
		/// </summary>
		private void StartHandlingUnit(SessionProfile sessionProfile, List<Unit> units, Unit initialUnit, XmlAttributeCollection attrs, string prefix, string factor, string id, string defaultDescription, int exp, string offset, UnitProperty unitProperty, string system, MyDelegateType action) {
			Unit defaultUnitDefinition = null;
			InterateThroughTranslations(attrs, "name", (transValue, lang, defaultName, defaultNameIndexed) => {
				if (string.IsNullOrEmpty(prefix)) {
					if (defaultUnitDefinition == null) {
						if (lang != "ENG") throw new Exception("No default unit specified.");

						defaultUnitDefinition = TryAddToUnits(sessionProfile, units, initialUnit, transValue.Name, unitProperty,
									int.Parse(id), defaultDescription, transValue.Name, system, factor, exp, offset);
					}
					defaultUnitDefinition.AddSynonym(transValue.Name, lang);

					action(defaultUnitDefinition, transValue.Name, lang);

				}
			});

			// When the dimension's base unit turned out to be one of this unit's prefixed units,
			// the roles are swapped so that the base unit becomes the top-level one.
			if (defaultUnitDefinition != null &&
			    defaultUnitDefinition.GetDerivedUnitByName(defaultUnitDefinition.Dimension.BaseUnit) != null)
				defaultUnitDefinition.SwitchUnitToDerived(sessionProfile, defaultUnitDefinition.Dimension.BaseUnit);
		}

		/// <summary>
		/// Reads prefixes/add elements, where factor is required and exp defaults to 0. Each
		/// language gets a map keyed by the ENG prefix name at the same index, so a translation
		/// without a matching ENG name throws, and a repeated key within one language makes Add
		/// throw.
		/// </summary>
		private Dictionary<string, Dictionary<string, UnitPrefix>> GetPrefixes() {
			Dictionary<string, Dictionary<string, UnitPrefix>> prefixes = new Dictionary<string, Dictionary<string, UnitPrefix>>();
			XmlNodeList allprefixes = xmlDoc.DocumentElement.SelectNodes("//ns:entries/ns:prefixes/ns:add", nsManager);
			foreach (XmlNode prefix in allprefixes) {
				string s_factor = prefix.Attributes["factor"].Value,
					s_exp = prefix.Attributes["exp"] != null ? prefix.Attributes["exp"].Value : "0";
				InterateThroughTranslations(prefix.Attributes, "name", (transValue, lang, defaultName, defaultNameIndexed) => {
					//Все переводы префиксов должны иметь одинаковое количество по отношению к дефолтному языку
					if (String.IsNullOrEmpty(defaultNameIndexed)) throw new Exception("Quantity of prefixes translations should match quantity of prefixes in default language.");
					if (!prefixes.ContainsKey(lang))
						prefixes.Add(lang, new Dictionary<string, UnitPrefix>());
					prefixes[lang].Add(defaultNameIndexed, new UnitPrefix {
						DefaultName = defaultName,
						Factor = s_factor,
						Exp = int.Parse(s_exp),
						Name = transValue.Name,
						Lang = lang
					});
				});
			}
			return prefixes;
		}

		/// <summary>
		/// Id 0 is added up front as the dimension for units without one; an XML dimension without
		/// an id also gets 0, collides with it, and makes Add throw.
		/// </summary>
		private SortedDictionary<int, UnitDimension> GetDimensions(SessionProfile sessionProfile) {
			SortedDictionary<int, UnitDimension> dims = new SortedDictionary<int, UnitDimension>();
			dims.Add(0, new UnitDimension(sessionProfile, 0)); // the empty one. Impossible to read from file.
			XmlNodeList alldims = xmlDoc.DocumentElement.SelectNodes("//ns:entries/ns:dimensions/ns:add", nsManager);
			foreach (XmlNode node in alldims) {
				string title = GetCurrentTranslation(sessionProfile, node.Attributes);
				UnitDimension dimension = new UnitDimension(sessionProfile, int.Parse(node.Attributes["id"] != null ? node.Attributes["id"].Value : "0"),
					node.Attributes["baseunit"] != null ? node.Attributes["baseunit"].Value : string.Empty,
					node.Attributes["connection"] != null ? node.Attributes["connection"].Value : string.Empty,
					title);
				dims.Add(dimension.Id, dimension);
			}
			return dims;
		}

		/// <summary>
		/// Extends the given list (extension files) or starts a new one (master) in three passes.
		/// First come entries under property elements of units or constants, using that property's
		/// dimension; then entries directly under units, each building its own dimension; then
		/// entries directly under constants, using a fresh id-0 dimension. The list ends sorted by
		/// name.
		/// </summary>
		private List<Unit> GetUnits(SessionProfile sessionProfile, Dictionary<string, Dictionary<string, UnitPrefix>> prefixes,
				SortedDictionary<int, UnitDimension> dimensions, List<Unit> units = null) {

			XmlNodeList allunits, alldefunits, allconsts;

			// A root lang:default attribute with any value other than ENG is rejected.
			if (xmlDoc.DocumentElement.Attributes["lang:default"] != null && "ENG" != xmlDoc.DocumentElement.Attributes["lang:default"].Value.ToUpper()) {
				throw new Exception("ENG default units supported only in the Units source file.");
			}
			if (units == null) {
				units = new List<Unit>();
			}
			allunits = xmlDoc.DocumentElement.SelectNodes("//ns:entries/*[self::ns:units or self::ns:constants]/ns:property", nsManager);
			foreach (XmlNode node in allunits) {
				// A property without a dimension attribute uses 0; an unknown dimension id throws
				// KeyNotFoundException.
				UnitProperty unitProperties = new UnitProperty(GetCurrentTranslation(sessionProfile, node.Attributes),
					dimensions[int.Parse(node.Attributes["dimension"] != null ? node.Attributes["dimension"].Value : "0")]);
				IterateThroughItems(sessionProfile, node, units, prefixes, unitProperties);
			}

			// Property elements inside units are skipped in this pass, because IterateThroughItems
			// handles only add and override.
			alldefunits = xmlDoc.DocumentElement.SelectNodes("//ns:entries/ns:units", nsManager);
			foreach (XmlNode node in alldefunits) {
				IterateThroughItems(sessionProfile, node, units, prefixes);
			}

			allconsts = xmlDoc.DocumentElement.SelectNodes("//ns:entries/ns:constants", nsManager);
			foreach (XmlNode node in allconsts) {
				// Each constants node gets its own id-0 dimension whose Connection is null, so
				// TryAddToUnits still merges same-named constants across nodes.
				UnitProperty unitProperties = new UnitProperty(string.Empty, new UnitDimension(sessionProfile, 0));
				IterateThroughItems(sessionProfile, node, units, prefixes, unitProperties);
			}
			units.Sort();
			return units;
		}

		/// <summary>
		/// Returns the last title reported in either the UI language or ENG, falling back to the
		/// last title seen; the result is empty when the element has no title.
		/// </summary>
		private string GetCurrentTranslation(SessionProfile sessionProfile, XmlAttributeCollection attr) {
			string defaultDescription = string.Empty;
			string availableDescription = string.Empty;
			InterateThroughTranslations(attr, "title", (transValue, lang, defaultName, defaultNameIndexed) => {
				availableDescription = transValue.Name;
				if (sessionProfile.CurrentLanguage.Abbr.Equals(lang, StringComparison.InvariantCultureIgnoreCase) ||
					lang.Equals("ENG", StringComparison.InvariantCultureIgnoreCase))
					defaultDescription = transValue.Name;
			});
			if (!string.IsNullOrEmpty(availableDescription) && string.IsNullOrEmpty(defaultDescription))
				defaultDescription = availableDescription;
			return defaultDescription;
		}

		/// <summary>
		/// For each add or override element, gathers the prefix extensions, resolves the unit's
		/// base data from the attributes or from the overridden unit, then runs its synonym
		/// elements through StartHandlingUnit to create the unit and its prefixed units.
		/// </summary>
		private void IterateThroughItems(SessionProfile sessionProfile, XmlNode entries, List<Unit> units,
				Dictionary<string, Dictionary<string, UnitPrefix>> prefixes, UnitProperty unitProperties = null) {

			foreach (XmlNode entry in entries) {
				if (entry.NodeType != XmlNodeType.Element) continue;
				if (entry.Name != "add" && entry.Name != "override") continue;
				// Maps language, then translated unit name, to the prefixes allowed on that name.
				// Each translated name in an extension's for attribute gets its own list built
				// from the same prefix elements, and a name repeated within one language makes Add
				// throw.
				Dictionary<string, Dictionary<string, List<UnitExtension>>> exts = new Dictionary<string, Dictionary<string, List<UnitExtension>>>();
				foreach (XmlNode extension in entry.SelectNodes("ns:extension", nsManager)) {
					InterateThroughTranslations(extension.Attributes, "for", (transValue, lang, defaultName, defaultNameIndexed) => {
						Dictionary<string, List<UnitExtension>> ext;
						if (exts.ContainsKey(lang)) {
							ext = exts[lang];
						} else {
							ext = new Dictionary<string, List<UnitExtension>>();
							exts.Add(lang, ext);
						}
						List<UnitExtension> pref = new List<UnitExtension>();
						ext.Add(transValue.Name, pref);
						foreach (XmlNode prefix in extension.SelectNodes("ns:prefix", nsManager)) {
							if (prefix.NodeType != XmlNodeType.Element) continue;
							string s_id = prefix.Attributes["id"] != null ? prefix.Attributes["id"].Value : "0";
							string pref_name = prefix.Attributes["name"].Value;
							string s_desc = GetCurrentTranslation(sessionProfile, prefix.Attributes);
							pref.Add(new UnitExtension { Id = int.Parse(s_id), DefaultName = pref_name, Description = s_desc });
						}
					});
				}

				var initrel = string.Empty;
				var factor = (string)null;
				var id = (string)null;
				var exp = 0;
				var offset = (string)null;
				var system = (string)null;

				string defaultDescription = GetCurrentTranslation(sessionProfile, entry.Attributes);
				Unit mainUnit = null;
				UnitProperty entryProperties = unitProperties;

				// Defaults for add are id 0, factor 1, offset 0, exp 0 and system All.
				if (entry.Name == "add") {
					id = entry.Attributes["id"] != null ? entry.Attributes["id"].Value : "0";
					factor = entry.Attributes["factor"] != null ? entry.Attributes["factor"].Value : "1";
					offset = entry.Attributes["offset"] != null ? entry.Attributes["offset"].Value : "0";
					exp = int.Parse(entry.Attributes["exp"] != null ? entry.Attributes["exp"].Value : "0");
					system = entry.Attributes["system"] != null ? entry.Attributes["system"].Value : "All";
					string baseUnit = entry.Attributes["baseunit"] != null ? entry.Attributes["baseunit"].Value : string.Empty;
					string connection = entry.Attributes["connection"] != null ? entry.Attributes["connection"].Value : string.Empty;

					// An entry outside a property, or one declaring its own connection or base
					// unit, gets a private id-0 dimension carrying them.
					if (unitProperties == null || !string.IsNullOrEmpty(connection) || !string.IsNullOrEmpty(baseUnit)) {
						entryProperties = new UnitProperty(string.Empty, new UnitDimension(sessionProfile, 0, baseUnit, connection, string.Empty));
					}

					if (entry.Attributes["value"] != null) {
						initrel = entry.Attributes["value"].Value;
						// An entry with a value attribute becomes a self-defined unit named by its
						// value, with that as its only (ENG) name, and skips synonyms and prefixes.
						TryAddToUnits(sessionProfile, units, null, initrel, entryProperties, int.Parse(id), defaultDescription, initrel, system, initrel).AddSynonym(initrel, "ENG");
						continue;
					}
				} else if (entry.Name == "override") {
					// Scans top-level units from the end, checking each unit's name and then its
					// prefixed units before moving to the previous unit. A top-level match is
					// removed here and re-added through TryAddToUnits as initialUnit, keeping its
					// raw factor, offset and exponent.
					string overrideName = entry.Attributes["name"].Value;
					for (int i = units.Count - 1; i >= 0; i--) {
						if (units[i].Name == overrideName) {
							mainUnit = units[i];
							id = mainUnit.Id.ToString();
							factor = mainUnit.InitFactor;
							offset = mainUnit.InitOffset;
							exp = mainUnit.InitExp;
							units[i].PrepareToBeOverriden(extensionFileName);
							units.RemoveAt(i);
							break;
						}
						for (int j = 0; j < units[i].PrefixedUnits.Count; j++) {
							if (units[i].PrefixedUnits[j].Name != overrideName) continue;
							// A prefixed match is lifted into a new top-level Unit and removed
							// from its owner; factor, offset and exponent come from the owner's
							// raw values.
							mainUnit = new Unit(sessionProfile, units[i].PrefixedUnits[j], units[i].System);
							id = mainUnit.Id.ToString();
							factor = units[i].InitFactor;
							offset = units[i].InitOffset;
							exp = units[i].InitExp;
							mainUnit.PrepareToBeOverriden(extensionFileName);
							units[i].PrefixedUnits.RemoveAt(j);
							break;
						}
						if (mainUnit != null)
							break;
					}
					// An override name that matches nothing throws; without an outer property, the
					// unit keeps its old dimension.
					if (mainUnit == null) throw new Exception("No unit found to override.");
					if (entryProperties == null)
						entryProperties = new UnitProperty(string.Empty, mainUnit.Dimension);
				}


				foreach (XmlNode synonym in entry.SelectNodes("ns:synonym", nsManager)) {
					var prefix = synonym.Attributes["prefix"] != null ? synonym.Attributes["prefix"].Value : string.Empty;
					// For each name of a synonym, the callback builds prefixed units from the
					// extensions declared for that name in that language.
					StartHandlingUnit(sessionProfile, units, mainUnit, synonym.Attributes, prefix, factor, id, defaultDescription,
							exp, offset, entryProperties, system, (defaultUnitDefinition, name, lang) => {
								if (exts.ContainsKey(lang)) {
									if (exts[lang].ContainsKey(name)) {
										foreach (UnitExtension ext in exts[lang][name]) {
											// Uses the prefix's translation for the language when
											// one exists, otherwise the ENG prefix;
											// pref.DefaultName is the ENG prefix name either way.
											UnitPrefix pref = (prefixes.ContainsKey(lang) && prefixes[lang].ContainsKey(ext.DefaultName)) ?
												prefixes[lang][ext.DefaultName] :
												prefixes["ENG"][ext.DefaultName];
											string DefaultPrefixName = pref.DefaultName;

											// The prefixed unit is found by ENG prefix name plus
											// InitialName: an existing prefixed unit, or the unit
											// itself once SwitchUnitToDerived gave it that name;
											// otherwise a new one is created. Only ENG may create
											// it. Example: ENG prefix k with Factor "1" and Exp 3
											// on unit m with factor "1" creates km with factor
											// {10^3}.
											DerivedUnit derivedUnit = null;
											if (defaultUnitDefinition.GetDerivedUnitByName(DefaultPrefixName + defaultUnitDefinition.InitialName) != null)
												derivedUnit = defaultUnitDefinition.GetDerivedUnitByName(DefaultPrefixName + defaultUnitDefinition.InitialName);
											else if (defaultUnitDefinition.Name == DefaultPrefixName + defaultUnitDefinition.InitialName)
												derivedUnit = defaultUnitDefinition;
											else {
												if (lang != "ENG")
													throw new Exception("No default unit with prefix specified.");
												derivedUnit = new DerivedUnit(sessionProfile, ext.Id, ext.Description, ext.DefaultName + name, factor, exp, "0",
									entryProperties.Dimension, prefixes[lang][ext.DefaultName], defaultUnitDefinition.Description);
												defaultUnitDefinition.PrefixedUnits.Add(derivedUnit);
											}
											// Adds the translated prefix joined to the translated
											// unit name as a synonym in this language.
											derivedUnit.AddSynonym(pref.Name + name, lang);

											// Synonym elements whose prefix attribute equals this
											// prefix's translated name add their name attribute as
											// further synonyms of the prefixed unit in this
											// language.
											foreach (XmlNode pr_synonym in entry.SelectNodes("ns:synonym", nsManager)) {
												string pr_name = pr_synonym.Attributes["name"].Value;
												var pr_prefix = pr_synonym.Attributes["prefix"] != null ? pr_synonym.Attributes["prefix"].Value : string.Empty;
												if (pr_prefix == pref.Name) derivedUnit.AddSynonym(pr_name, lang);
											}
										}
									}
								}
							});
				}
			}
		}
		#endregion xml parsing operations
	}
}
