/*
 * Gives each argument-help text a fixed number from 700 to 722, one per argument kind, in order of
 * name. The numbers are explicit, so reordering members changes nothing. Changing a number,
 * however, points that member at another text.
 */
namespace TalviMex.Manager
{
	/// <summary>
	/// Indexes of named texts in the GUI block of the language file.
	/// </summary>
	public enum StringsGUIIndex
	{
		ArgHelp_ActionDescription = 700,
		ArgHelp_ColumnVectorDescription = 701,
		ArgHelp_ComplexNumberDescription = 702,
		ArgHelp_ConditionDescription = 703,
		ArgHelp_CurrencyDescription = 704,
		ArgHelp_DateDescription = 705,
		ArgHelp_DefaultDescription = 706,
		ArgHelp_DelimiterDescription = 707,
		ArgHelp_ExpressionDescription = 708,
		ArgHelp_ExpressionSymbolicDescription = 709,
		ArgHelp_FileNameDescription = 710,
		ArgHelp_FunctionDescription = 711,
		ArgHelp_IncrementDescription = 712,
		ArgHelp_MatrixDescription = 713,
		ArgHelp_NameDescription = 714,
		ArgHelp_NoAssociatedSection = 715,
		ArgHelp_NumberImaginaryNumberDescription = 716,
		ArgHelp_NumberRealNumberDescription = 717,
		ArgHelp_NumericExpressionDescription = 718,
		ArgHelp_RowVectorDescription = 719,
		ArgHelp_StringDescription = 720,
		ArgHelp_UnitDescription = 721,
		ArgHelp_VariableDescription = 722
	}
}
