/*
 * Defines numeric entry kinds and a value's finiteness: negative infinity, finite, positive
 * infinity.
 */
namespace TalviMex.Math.Numeric
{
	public enum BaseEntryType
	{
		Undefined,
		Double,
		Fraction,
		Complex,
		Infinity,
		Matrix,
		System
	}

	public enum InfType
	{
		infNeg,
		val,
		infPos
	}
}
