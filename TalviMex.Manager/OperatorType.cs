/*
 * Says whether an operator takes two operands, one operand, or either.
 */
namespace TalviMex.Manager
{
	public enum OperatorType
	{
		Binary,
		Unary,
		Both
	}
}
