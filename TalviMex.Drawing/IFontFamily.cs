using System;
namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines an application-friendly wrapping to a font family class.
	/// </summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public interface IFontFamily
	{
		/// <summary>Gets the name of the font family.</summary>
		string Name { get; }
		
		/// <summary>Wraps a native font family.</summary>
		void Wrap<T>(T fontFamily) where T : class;
		/// <summary>Unwraps a native font family.</summary>
		T Unwrap<T>() where T : class;
		
		/// <summary>
		/// These values are in font design units. Divide them by the em height to get proportions
		/// of the font size.
		/// </summary>
		int GetEmHeight(FontfaceStyle style);
		int GetCellAscent(FontfaceStyle style);
		int GetCellDescent(FontfaceStyle style);
	}
	
	/// <summary>Defines possible native style faces.</summary>
	[Flags]
	public enum FontfaceStyle
	{
		/// <summary>Normal font face</summary>
		Regular = 0,
		/// <summary>Bold font face</summary>
		Bold = 1,
		/// <summary>Italic font face</summary>
		Italic = 2,
		/// <summary>Underlined font face</summary>
		Underline = 4,
		/// <summary>Font face with strikeout</summary>
		StrikeOut = 8
	}
}
