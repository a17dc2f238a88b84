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
		None = 0,
		Desktop = 1,
		PPC = 2,
		Smartphone = 3,
		Android = 4,
		iOS = 5,
		UWP = 6,
		WindowsPhone = 7,
		OpenPDA = 8,
		Silverlight = 9,
		MonoTouch = 10,
		WindowsFormsTouch = 11
	}
}
