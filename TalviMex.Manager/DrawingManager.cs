/*
 * Holds the text formats used to draw each kind of math term and loads them from an XML settings
 * stream. The constructor gives every format size 10, with its own color, style or font for units,
 * strings, special terms and operators, and makes each subscript format four fifths of its base
 * size. Load picks a named drawing and applies its generic entry to the default formats first,
 * then each math entry by type, so entries without their own values inherit the updated defaults.
 * ParseFormat resolves each attribute from the XML, else from a parent format, else from a
 * fallback format.
 */
using TalviMex.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
namespace TalviMex.Manager {
public class DrawingManager {
	public static string SettingsFileName = "settings.prop";
	/// <summary>
	/// Font loaded from a bundled file and used only for operator terms; Load keeps this family for
	/// operators.
	/// </summary>
	readonly IFontFamily EqFontFamily;
	readonly SessionProfile sessionProfile;

	public TermFormat DefaultTerm { get; set; }
	public TermFormat DefaultTermIndex { get; set; }

	public TermFormat Number { get; set; }
	public TermFormat BuiltInVariable { get; set; }
	public TermFormat BuiltInVariableIndex { get; set; }
	public TermFormat UserDefinedVariable { get; set; }
	public TermFormat UserDefinedVariableIndex { get; set; }
	public TermFormat BuiltInFunction { get; set; }
	public TermFormat BuiltInFunctionIndex { get; set; }
	public TermFormat UserDefinedFunction { get; set; }
	public TermFormat UserDefinedFunctionIndex { get; set; }
	public TermFormat Unit { get; set; }
	public TermFormat UnitIndex { get; set; }
	public TermFormat String { get; set; }
	public TermFormat Absolute { get; set; }
	public TermFormat Operator { get; set; }

	/// <summary>
	/// Base size that percentage sizes in the settings are scaled against; only the constructor and
	/// Load set it.
	/// </summary>
	public int FontSize { get; private set; }
	public IFontFamily FontFamily { get; set; }
	public Color TextColor { get; set; }
	public Color BackgroundColor { get; set; }

	public string Name { get; set; }

	public DrawingManager(SessionProfile sessionProfile) {
		this.sessionProfile = sessionProfile;
		Name = "Initial";
		EqFontFamily = Drawing.Graphics.Specifics.LoadFontFamily("TalviMexEquations.ttf");
		FontFamily = Drawing.Graphics.Specifics.GenericMonospace;
		TextColor = TalviMexColors.RegularText;
		BackgroundColor = TalviMexColors.Background;
		FontSize = 10;
		DefaultTerm = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		// Each index format copies its base format at four fifths of its size, so 10 * 4 / 5 gives
		// 8.
		DefaultTermIndex = new TermFormat(DefaultTerm.Size * 4 / 5, DefaultTerm.Family, DefaultTerm.FontStyle, DefaultTerm.TextColor, DefaultTerm.BackgroundColor);
		Number = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		BuiltInVariable = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		BuiltInVariableIndex = new TermFormat(BuiltInVariable.Size * 4 / 5, BuiltInVariable.Family, BuiltInVariable.FontStyle, BuiltInVariable.TextColor, BuiltInVariable.BackgroundColor);
		UserDefinedVariable = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		UserDefinedVariableIndex = new TermFormat(UserDefinedVariable.Size * 4 / 5, UserDefinedVariable.Family, UserDefinedVariable.FontStyle, UserDefinedVariable.TextColor, UserDefinedVariable.BackgroundColor);
		BuiltInFunction = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		BuiltInFunctionIndex = new TermFormat(BuiltInFunction.Size * 4 / 5, BuiltInFunction.Family, BuiltInFunction.FontStyle, BuiltInFunction.TextColor, BuiltInFunction.BackgroundColor);
		UserDefinedFunction = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
		UserDefinedFunctionIndex = new TermFormat(UserDefinedFunction.Size * 4 / 5, UserDefinedFunction.Family, UserDefinedFunction.FontStyle, UserDefinedFunction.TextColor, UserDefinedFunction.BackgroundColor);
		Unit = new TermFormat(FontSize, FontFamily, FontfaceStyle.Italic, TalviMexColors.UnitEntry, TalviMexColors.Background);
		UnitIndex = new TermFormat(Unit.Size * 4 / 5, Unit.Family, Unit.FontStyle, Unit.TextColor, Unit.BackgroundColor);
		String = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TalviMexColors.StringEntry, TalviMexColors.Background);
		Absolute = new TermFormat(FontSize, FontFamily, FontfaceStyle.Bold, TalviMexColors.RegularText, TalviMexColors.Background);
		Operator = new TermFormat(FontSize, EqFontFamily, FontfaceStyle.Regular, TalviMexColors.RegularText, TalviMexColors.Background);
	}

	/// <summary>
	/// Reads every drawing named under a representation element and picks the one whose name
	/// matches, or else the first. It applies that drawing only when it has a math element. A
	/// non-null size replaces FontSize before any parsing, so percentage sizes scale against it.
	/// The list of all names found goes to GlobalProfile even when nothing was applied.
	/// </summary>
	public void Load(Stream stream, string name, int? size) {
		if (size != null)
			FontSize = (int)size;

		var xml = new XmlDocument();
		xml.Load(stream);
		XmlNode drawingToLoad = null;
		List<string> representations = new List<string>();
		XmlNodeList nodes = xml.DocumentElement.SelectNodes("//representation/drawing[@name]");
		foreach (XmlNode node in nodes) {
			string Name = node.Attributes["name"] != null ? node.Attributes["name"].Value : null;
			if (!string.IsNullOrEmpty(Name)) {
				representations.Add(Name);
				if (Name == name)
					drawingToLoad = node;
			}
		}
		// When no drawing matches the requested name, the first one is used, and its name is what
		// Name will report.
		if (drawingToLoad == null && nodes.Count > 0 && nodes[0].Attributes["name"] != null) {
			drawingToLoad = nodes[0];
			name = drawingToLoad.Attributes["name"].Value;
		}

		if (drawingToLoad != null && drawingToLoad.SelectSingleNode("./math") != null) {
			// Built from the base size and colors rather than from DefaultTerm, so the generic
			// entry starts from FontSize and the manager colors.
			TermFormat defaultFormat = new TermFormat(FontSize, FontFamily, FontfaceStyle.Regular, TextColor, BackgroundColor);
			var generic = drawingToLoad.SelectSingleNode("./generic");
			// Runs before the math entries and passes no type, so it falls to the default case and
			// replaces DefaultTerm and DefaultTermIndex, which the later entries fall back to.
			// When there is no generic element, the base format above is used unchanged.
			LoadEntry(generic, null, null, defaultFormat);
			foreach (XmlNode node in drawingToLoad.SelectNodes("./math/entry")) {
				var type = node.Attributes["type"];
				var condition = node.Attributes["condition"];
				// These entries pass no default format, so their missing values come from
				// DefaultTerm as set by the generic step.
				LoadEntry(node, type.Value, condition != null ? condition.Value : null, null);
			}
			Name = name;
		}
		GlobalProfile.Representations = representations;
	}

	/// <summary>
	/// Parses the entry's font and its subscript font, with the subscript inheriting from the main
	/// format, and stores both in the properties for the given type. For variables and functions, a
	/// condition of built-in or user-defined sets only that kind, and no condition sets both. An
	/// unknown or null type sets the default formats.
	/// </summary>
	private void LoadEntry(XmlNode entry, string type, string condition, TermFormat defaultFormat) {
		TermFormat descriptor, subscriptForm;
		if (entry != null) {
			var font = entry.SelectSingleNode("./font");
			var subscriptFont = entry.SelectSingleNode("./subscript/font");

			descriptor = ParseFormat(font, null, defaultFormat ?? DefaultTerm);
			subscriptForm = ParseFormat(subscriptFont, descriptor, defaultFormat ?? DefaultTermIndex);
		} else {
			descriptor = defaultFormat;
			// Without an entry the subscript still derives from the default format, at four fifths
			// of its size.
			subscriptForm = ParseFormat(null, descriptor, defaultFormat ?? DefaultTermIndex);
		}

		switch (type) {
			case "number": Number = descriptor; break;
			case "string": String = descriptor; break;
			case "variable":
				if (string.IsNullOrEmpty(condition) || "built-in".Equals(condition)) { BuiltInVariable = descriptor; BuiltInVariableIndex = subscriptForm; }
				if (string.IsNullOrEmpty(condition) || "user-defined".Equals(condition)) { UserDefinedVariable = descriptor; UserDefinedVariableIndex = subscriptForm; }
				break;
			case "function":
				if (string.IsNullOrEmpty(condition) || "built-in".Equals(condition)) { BuiltInFunction = descriptor; BuiltInFunctionIndex = subscriptForm; }
				if (string.IsNullOrEmpty(condition) || "user-defined".Equals(condition)) { UserDefinedFunction = descriptor; UserDefinedFunctionIndex = subscriptForm; }
				break;
			case "unit": Unit = descriptor; UnitIndex = subscriptForm; break;
			case "special": Absolute = descriptor; break;
			// Only the size, style and colors are taken over here; the family stays the operator
			// font.
			case "operator": Operator = new TermFormat(descriptor.Size, Operator.Family, descriptor.FontStyle, descriptor.TextColor, descriptor.BackgroundColor); break;
			default:
				DefaultTerm = descriptor;
				DefaultTermIndex = subscriptForm;
				break;
		}
	}

	/// <summary>
	/// Each value comes from the font element's attribute if there is one, else from the parent
	/// format, else from the fallback format. Sizes are percentages of FontSize, so with FontSize
	/// 10 the value size="150%" gives 15. Without a size, a subscript gets four fifths of its
	/// parent, so a parent of 15 gives 12. Color strings go through the web color conversion, and a
	/// family name loads that font.
	/// </summary>
	private TermFormat ParseFormat(XmlNode font, TermFormat parent, TermFormat defaultFormat) {
		string size = null;
		string color = null;
		string bgcolor = null;
		string family = null;
		string bold = null;
		string italic = null;
		string underline = null;
		string strikeout = null;

		if (font != null) {
			size = font.Attributes["size"] != null ? font.Attributes["size"].Value : null;
			color = font.Attributes["color"] != null ? font.Attributes["color"].Value : null;
			bgcolor = font.Attributes["bgcolor"] != null ? font.Attributes["bgcolor"].Value : null;
			family = font.Attributes["family"] != null ? font.Attributes["family"].Value : null;
			bold = font.Attributes["bold"] != null ? font.Attributes["bold"].Value : null;
			italic = font.Attributes["italic"] != null ? font.Attributes["italic"].Value : null;
			underline = font.Attributes["underline"] != null ? font.Attributes["underline"].Value : null;
			strikeout = font.Attributes["strikeout"] != null ? font.Attributes["strikeout"].Value : null;
		}

		var fontSize = string.IsNullOrEmpty(size) ? (parent != null ? (parent.Size * 4 / 5) : defaultFormat.Size) : (FontSize * float.Parse(size.Replace("%", string.Empty)) / 100);
		var textColor = string.IsNullOrEmpty(color) ? (parent != null ? parent.TextColor : defaultFormat.TextColor) : Color.FromArgb(Drawing.Graphics.WebColorToColor(color));
		var backcolor = string.IsNullOrEmpty(bgcolor) ? (parent != null ? parent.BackgroundColor : defaultFormat.BackgroundColor) : Color.FromArgb(Drawing.Graphics.WebColorToColor(bgcolor));
		var fontFace = string.IsNullOrEmpty(family) ? (parent != null ? parent.Family : defaultFormat.Family) : Drawing.Graphics.Specifics.LoadFontFamily(family);
		// The style starts as regular, and bold, italic, underline and strikeout are each ORed in
		// separately.
		var fontStyle = FontfaceStyle.Regular;

		fontStyle |= string.IsNullOrEmpty(bold) ? (parent != null ? (parent.FontStyle & FontfaceStyle.Bold) : (defaultFormat.FontStyle & FontfaceStyle.Bold)) : (bool.Parse(bold) ? FontfaceStyle.Bold : (defaultFormat.FontStyle & FontfaceStyle.Bold));
		fontStyle |= string.IsNullOrEmpty(italic) ? (parent != null ? parent.FontStyle & FontfaceStyle.Italic : defaultFormat.FontStyle & FontfaceStyle.Italic) : (bool.Parse(italic) ? FontfaceStyle.Italic : (defaultFormat.FontStyle & FontfaceStyle.Italic));
		fontStyle |= string.IsNullOrEmpty(underline) ? (parent != null ? parent.FontStyle & FontfaceStyle.Underline : defaultFormat.FontStyle & FontfaceStyle.Underline) : (bool.Parse(underline) ? FontfaceStyle.Underline : (defaultFormat.FontStyle & FontfaceStyle.Underline));
		fontStyle |= string.IsNullOrEmpty(strikeout) ? (parent != null ? parent.FontStyle & FontfaceStyle.StrikeOut : defaultFormat.FontStyle & FontfaceStyle.StrikeOut) : (bool.Parse(strikeout) ? FontfaceStyle.StrikeOut : (defaultFormat.FontStyle & FontfaceStyle.StrikeOut));

		return new TermFormat(fontSize, fontFace, fontStyle, textColor, backcolor);
	}
}
}
