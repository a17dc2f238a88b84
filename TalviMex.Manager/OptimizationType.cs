namespace TalviMex.Manager
{
	/// <summary>
	/// How an expression is evaluated: as written, symbolically or numerically.
	/// </summary>
	public enum OptimizationType
	{
		None,
		Symbolic,
		Numeric,
		Unoptimized
	}
}
