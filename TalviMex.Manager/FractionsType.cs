namespace TalviMex.Manager
{
	/// <summary>
	/// How rational results are shown: as decimals, as fractions, as proper (mixed) fractions,
	/// or as fractions only where exact.
	/// </summary>
	public enum FractionsType
	{
		Decimal,
		Fraction,
		Proper,
		Auto
	}
}
