using System;
namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines the textual formats a color can be parsed from.
	/// </summary>
	[Flags]
	public enum ColorFormats
	{
		None = 0,
		RGB = 1,
		RGBA = 2,
		ARGB = 4,
		/// <summary>
		/// Despite the Flags attribute, TalviMexHex (5) and CSSHex (3) overlap bit-wise with RGB, RGBA
		/// and ARGB, so they must be compared by equality, not tested as separate flags.
		/// </summary>
		TalviMexHex = 5,
		CSSHex = 3
	}
}
