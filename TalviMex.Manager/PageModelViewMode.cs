namespace TalviMex.Manager
{
	/// <summary>
	/// How the worksheet shows its page model. The number is stored in worksheet files.
	/// </summary>
	public enum PageModelViewMode
	{
		None = 0,
		WorksheetOnly = 1,
		WorksheetAndPageModel = 2,
		Normal = 3,
		Page = 4,
		Pages = 5,
		Continuous = 6,
		SingleCanvas = 7
	}
}
