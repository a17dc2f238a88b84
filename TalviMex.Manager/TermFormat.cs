/*
 * Describes how to draw one kind of term and builds its brush once at construction, along with its
 * font when a family is given.
 */
using System.Drawing;

using TalviMex.Drawing;

namespace TalviMex.Manager {
public partial class TermFormat {
	FontInfo Font {
		get;
		set;
	}
	internal float Size {
		get;
		private set;
	}
	internal IFontFamily Family {
		get;
		private set;
	}
	public FontfaceStyle FontStyle {
		get;
		private set;
	}
	internal Color TextColor {
		get;
		private set;
	}
	internal Color BackgroundColor {
		get;
		private set;
	}

	public TermFormat(float fontSize, IFontFamily family, FontfaceStyle style, Color textColor, Color backgroundColor) {
		Size = fontSize;
		Family = family;
		FontStyle = style;
		TextColor = textColor;
		BackgroundColor = backgroundColor;

		CreateObjects();
	}

	private void CreateObjects() {
		Brush = new ColorBrush(TextColor);
		if (Family != null)
			Font = new FontInfo(Family, Size, FontStyle);
	}

	/// <summary>
	/// Scales the requested size by this format's share of the session base size, so Size 8 with
	/// base 10 and a request of 15 gives 12. An unchanged size reuses the cached font, and a
	/// missing family gives null.
	/// </summary>
	public FontInfo PrepareFont(SessionProfile sessionProfile, float fontSize) {
		fontSize = fontSize * Size / sessionProfile.Drawing.FontSize;
		if (fontSize == Size)
			return Font;
		if (Family == null)
			return null;

		return new FontInfo(Font.FontFamily, fontSize, Font.Style);
	}
}
}
