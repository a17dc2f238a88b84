using System;
namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines the layout options of a string.
	/// </summary>
	[Flags]
	public enum StringOptionsFlags
	{
		/// <summary>
		/// The values are powers of two, so flags can be combined with bitwise OR.
		/// </summary>
		DirectionRightToLeft = 1,
		DirectionVertical = 2,
		FitBlackBox = 4,
		DisplayFormatControl = 32,
		NoFontFallback = 1024,
		MeasureTrailingSpaces = 2048,
		NoWrap = 4096,
		LineLimit = 8192,
		NoClip = 16384
	}
}
