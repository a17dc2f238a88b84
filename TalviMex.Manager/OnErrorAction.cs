namespace TalviMex.Manager
{
	/// <summary>
	/// What evaluation does when a region fails.
	/// </summary>
	public enum OnErrorAction
	{
		Continue,
		Stop
	}
}
