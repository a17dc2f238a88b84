namespace TalviMex.Manager
{
	/// <summary>
	/// Kinds of program files, each kept in its own folder with its own extension.
	/// </summary>
	public enum FileTypes
	{
		Examples,
		Snippets,
		Entries,
		Presentations,
		Languages
	}
}
