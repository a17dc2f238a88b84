/*
 * Describes one argument of a command by a section kind and an optional custom text, and turns it
 * into a short lower camel case name. ToString uses the custom text when it is set, otherwise the
 * localized description of the section, then splits it into words and joins them again. The flag
 * for undefined arguments is only stored here.
 */
using System;

namespace TalviMex.Manager {
public class ArgumentInfo {
	public string Text { get; set; }
	public ArgumentSections Section { get; set; }
	public bool IsUndefinedArgumentSupported { get; set; }

	/// <summary>
	/// Text starts empty, so ToString falls back to the section description, and undefined
	/// arguments are not supported.
	/// </summary>
	public ArgumentInfo(ArgumentSections section) {
		Text = string.Empty;
		Section = section;
		IsUndefinedArgumentSupported = false;
	}

	public ArgumentInfo(ArgumentSections section, bool isUndefinedArgumentSupported) {
		Text = string.Empty;
		Section = section;
		IsUndefinedArgumentSupported = isUndefinedArgumentSupported;
	}

	/// <summary>
	/// Looks up the localized description in the current language's GUI string table, using the
	/// enum's numeric value as the index; any section without a case here gets the
	/// no-associated-section text.
	/// </summary>
	private string GetSectionString(SessionProfile sessionProfile) {
		switch (Section) {
			case ArgumentSections.Action: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ActionDescription];
			case ArgumentSections.ColumnVector: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ColumnVectorDescription];
			case ArgumentSections.ComplexNumber: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ComplexNumberDescription];
			case ArgumentSections.Condition: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ConditionDescription];
			case ArgumentSections.Currency: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_CurrencyDescription];
			case ArgumentSections.Date: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_DateDescription];
			case ArgumentSections.Default: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_DefaultDescription];
			case ArgumentSections.Delimiter: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_DelimiterDescription];
			case ArgumentSections.Expression: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ExpressionDescription];
			case ArgumentSections.FileName: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_FileNameDescription];
			case ArgumentSections.Function: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_FunctionDescription];
			case ArgumentSections.ImaginaryNumber: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_NumberImaginaryNumberDescription];
			case ArgumentSections.Increment: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_IncrementDescription];
			case ArgumentSections.Matrix: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_MatrixDescription];
			case ArgumentSections.Name: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_NameDescription];
			case ArgumentSections.NumericExpression: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_NumericExpressionDescription];
			case ArgumentSections.RealNumber: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_NumberRealNumberDescription];
			case ArgumentSections.RowVector: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_RowVectorDescription];
			case ArgumentSections.String: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_StringDescription];
			case ArgumentSections.SymbolicExpression: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_ExpressionSymbolicDescription];
			case ArgumentSections.Unit: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_UnitDescription];
			case ArgumentSections.Variable: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_VariableDescription];
			default: return sessionProfile.CurrentLanguage.StringsGUI[(int)StringsGUIIndex.ArgHelp_NoAssociatedSection];
		}
	}

	public string ToString(SessionProfile sessionProfile) {
		// A null or empty Text means the name comes from the section description instead.
		string name = string.IsNullOrEmpty(Text) ? GetSectionString(sessionProfile) : Text;
		// Spaces, hyphens, underscores and tabs all act as word breaks; a run of them yields empty
		// pieces, which the loop skips.
		string[] split = name.Split(new char[] { ' ', '-', '_', '\t' });

		//convert to lower camel case
		name = string.Empty;
		// Each word gets an upper case first letter and a lower case rest, so "Column vector"
		// becomes "ColumnVector" and "XML data" becomes "XmlData".
		foreach (string word in split)
			if (!string.IsNullOrEmpty(word))
				name += word[0].ToString().ToUpper() + word.Substring(1).ToLower();
		// Lowering the first letter finishes the camel case and gives "columnVector"; text made
		// only of separators leaves nothing, so the fixed name "arg" is used.
		if (!string.IsNullOrEmpty(name))
			name = name[0].ToString().ToLower() + name.Substring(1);
		else
			name = "arg";
		return name;
	}
}
}
