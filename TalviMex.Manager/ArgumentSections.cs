namespace TalviMex.Manager
{
	/// <summary>
	/// What a function argument stands for; each section has its own name in the argument hints.
	/// </summary>
	public enum ArgumentSections
	{
		Action,
		ColumnVector,
		ComplexNumber,
		Condition,
		Currency,
		Date,
		Default,
		Delimiter,
		Expression,
		FileName,
		Function,
		ImaginaryNumber,
		Increment,
		Matrix,
		Name,
		NumericExpression,
		RealNumber,
		RowVector,
		String,
		SymbolicExpression,
		Unit,
		Variable
	}
}
