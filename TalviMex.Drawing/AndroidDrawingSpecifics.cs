/*
 * Implements IDrawingSpecifics for Android by wrapping native Bitmap and Canvas objects in
 * AndroidBitmap and AndroidGraphics. Bitmaps that are created or cloned natively all pass through
 * BitmapFromNativeImage. GraphicsFromBitmap unwraps the native bitmap again, so drawing changes
 * the pixels that the IBitmap holds.
 */
using System;
using Android.Graphics;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Drawing functions on Android: bitmaps, canvases and typefaces.
    /// </summary>
    public class AndroidDrawingSpecifics : IDrawingSpecifics
    {
        /// <summary>
        /// The same resolution as the content, matching AndroidGraphics.Dpi.
        /// </summary>
        public float DpiScreen => Graphics.ContentDpi;

        public IFontFamily GenericMonospace { get; } = new AndroidFontFamily("monospace");
        public IFontFamily GenericSerif { get; } = new AndroidFontFamily("serif");
        public IFontFamily GenericSansSerif { get; } = new AndroidFontFamily("sans-serif");

        public IBitmap CreateBitmap(int width, int height)
        {
            // Argb8888 gives each pixel four bytes, including an alpha channel.
            return BitmapFromNativeImage(Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888));
        }

        public IBitmap CloneBitmap(IBitmap bmp)
        {
            return BitmapFromNativeImage(Bitmap.CreateBitmap(bmp.Unwrap<Bitmap>()));
        }

        /// <summary>
        /// Draws onto the bitmap itself.
        /// </summary>
        public IGraphics GraphicsFromBitmap(IBitmap bmp)
        {
            return new AndroidGraphics(new Canvas(bmp.Unwrap<Bitmap>()));
        }

        public IBitmap BitmapFromNativeImage<T>(T image) where T : class
        {
            var bmp = new AndroidBitmap();
            bmp.Wrap(image);
            return bmp;
        }

        public IGraphics GraphicsFromNativeCanvas<T>(T graphics) where T : class
        {
            // The as cast yields null for a native object that is not a Canvas, and that null is
            // wrapped as it is.
            return new AndroidGraphics(graphics as Canvas);
        }

        public IFontFamily LoadFontFamily(string fileName)
        {
            // The file name is handed to AndroidFontFamily as given, in the same way the generic
            // families pass a family name.
            return new AndroidFontFamily(fileName);
        }
    }
}
