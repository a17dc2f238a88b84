namespace TalviMex.Manager
{
	/// <summary>
	/// Kind of a term. Some kinds stand under more than one name: a number, value, variable or
	/// numeric term is an operand; a structure (line, if, for, while, mat, sys) or a function
	/// call is a function; a binary operator is an operator. The order is used when factors are
	/// sorted.
	/// </summary>
	public enum TermType
	{
		Operand = 0,
		Number = Operand,
		Value = Operand,
		Variable = Operand,
		Numeric = Operand,
		Operator = 1,
		BinaryOperator = Operator,
		Function = 2,
		Structure = Function,
		FunctionInvoke = Function,
		FunctionWithArgs = Function,
		Bracket = 3,
		Constant = 4,
		Text = 5,
		Comment = 6
	}
}
