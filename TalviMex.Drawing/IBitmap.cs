using System;
using System.IO;
namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines the different types of bitmap format supported.
	/// </summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public enum BitmapFormat
	{
		/// <summary>Bitmap format. (not compressed)</summary>
		Bmp = 3,
		/// <summary>Graphics interchange format.</summary>
		Gif = 2,
		/// <summary>Jpeg format.</summary>
		Jpeg = 1,
		/// <summary>Portable network graphics format.</summary>
		Png = 0,
		/// <summary>Web format.</summary>
		Webp = 4,
		/// <summary>Svg format.</summary>
		Svg = 5,
		/// <summary>unknown format or no bitmap</summary>
		Unknown = -1
	}
	
	/// <summary>
	/// Defines a wrapper for a bitmap.
	/// </summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public interface IBitmap : IDisposable
	{
		/// <summary>Gets format of the bitmap.</summary>
		BitmapFormat Format { get; }
		/// <summary>Gets width of the bitmap.</summary>
		int Width { get; }
		/// <summary>Gets height of the bitmap.</summary>
		int Height { get; }
		
		/// <summary>Wraps a native bitmap.</summary>
		void Wrap<T>(T bmp) where T : class;
		/// <summary>Unwraps a native bitmap.</summary>
		T Unwrap<T>() where T : class;
		
		/// <summary>
		/// The implementation defines which rotation angles are supported.
		/// </summary>
		void Rotate(int degrees);
		/// <summary>
		/// The caller owns the returned stream and must dispose of it.
		/// </summary>
		Stream ToStream(BitmapFormat format);
		void FromStream(Stream memstream);
	}
}
