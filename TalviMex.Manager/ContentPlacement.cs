namespace TalviMex.Manager
{
	/// <summary>
	/// Part of a document that regions belong to or that is being edited.
	/// </summary>
	public enum ContentPlacement
	{
		None,
		Content,
		Header,
		Footer,
		Embedded,
		TopBaseline
	}
}
