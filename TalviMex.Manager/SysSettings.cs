namespace TalviMex.Manager
{
	/// <summary>
	/// Which items of a system of solutions are shown.
	/// </summary>
	public enum SysSettings
	{
		None,
		ExceptRepeated
	}
}
