namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines the platforms the application can run on.
	/// </summary>
	public enum PlatformType
	{
		/// <summary>
		/// These values are explicit numbers and must remain stable.
		/// </summary>
		NotDefined = 0,
		PC = 1,
		PPC = 2,
		Smartphone = 3,
		Android = 4,
		IOS = 5,
		UniversalWindows = 6
	}
}
