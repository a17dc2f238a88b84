namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines extended drawing functions that may vary among different OSs.
	/// </summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public interface IDrawingSpecifics
	{
		/// <summary>Returns the native DPI of the screen.</summary>
		float DpiScreen { get; }
		/// <summary>Gets a generic monospace family.</summary>
		IFontFamily GenericMonospace { get; }
		/// <summary>Gets a generic serif family.</summary>
		IFontFamily GenericSerif { get; }
		/// <summary>Gets a generic SansSerif family.</summary>
		IFontFamily GenericSansSerif { get; }

		/// <summary>Creates a bitmap of the given dimensions, compatible with the current screen.</summary>
		IBitmap CreateBitmap(int width, int height);
		/// <summary>Retrieves a safe clone of a bitmap.</summary>
		IBitmap CloneBitmap(IBitmap bmp);
		/// <summary>Gets the graphics associated with the bitmap.</summary>
		IGraphics GraphicsFromBitmap(IBitmap bmp);

		/// <summary>Wraps a native image into an IBitmap</summary>
		IBitmap BitmapFromNativeImage<T>(T image) where T : class;
		/// <summary>Wraps a native canvas into an IGraphics</summary>
		IGraphics GraphicsFromNativeCanvas<T>(T graphics) where T : class;

		/// <summary>Returns a IFontFamily object loaded from a font (.ttf) file.</summary>
		IFontFamily LoadFontFamily(string fileName);
	}
}
