using System;
using System.Linq;
using SysDrawing = System.Drawing;
using SysDrawing2D = System.Drawing.Drawing2D;
using SysDrawingText = System.Drawing.Text;
using System.Windows.Forms;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Class that provides access to desktop specific runtime features
    /// </summary>
    public class DrawingSpecifics : IDrawingSpecifics
    {
        /// <summary>
        /// Zero means not measured yet. The value is read once and then cached.
        /// </summary>
        private float dpiScreen;

        /// <summary>
        /// Gets DPI of the screen
        /// </summary>
        public float DpiScreen
        {
            get
            {
                if (this.dpiScreen == 0)
                {
                    // A temporary control supplies a screen Graphics. Only the vertical DPI is
                    // taken and used as the single screen DPI.
                    var c = new Control();
                    using (var g = c.CreateGraphics())
                    {
                        dpiScreen = g.DpiY;
                    }
                }

                return this.dpiScreen;
            }
        }

        /// <summary>
        /// Gets installed monospace font family
        /// </summary>
        public IFontFamily GenericMonospace
        {
            get;
        }

        /// <summary>
        /// Gets installed serif font family
        /// </summary>
        public IFontFamily GenericSerif
        {
            get;
        }

        /// <summary>
        /// Gets installed sans serif font family
        /// </summary>
        public IFontFamily GenericSansSerif
        {
            get;
        }

        /// <summary>
        /// Creates an empty bitmap
        /// </summary>
        /// <param name="width">width of bitmap</param>
        /// <param name="height">height of bitmap</param>
        /// <returns>instance of a bitmap with the specified dimensions</returns>
        public IBitmap CreateBitmap(int width, int height)
        {
            IBitmap bmp = new DesktopBitmap();
            // A new blank bitmap has a memory raw format, so the wrapper's Format stays Unknown.
            bmp.Wrap(new SysDrawing.Bitmap(width, height));
            return bmp;
        }

        /// <summary>
        /// Creates the bitmap from a native image instance
        /// </summary>
        /// <param name="image">bitmap to wrap</param>
        /// <returns>instance of a bitmap containing the native image provided</returns>
        public IBitmap BitmapFromNativeImage<T>(T image) where T : class
        {
            IBitmap bmp = new DesktopBitmap();
            // Wrap throws InvalidOperationException unless image is a System.Drawing.Bitmap.
            bmp.Wrap(image);
            return bmp;
        }

        /// <summary>
        /// Creates managed Graphics object wrapping System.Drawing.Graphics
        /// </summary>
        /// <param name="graphics">native graphics object</param>
        /// <returns>managed graphics object</returns>
        public IGraphics GraphicsFromNativeCanvas<T>(T graphics) where T : class
        {
            // A non-Graphics argument becomes null here rather than throwing.
            return new Graphics(graphics as SysDrawing.Graphics);
        }

        /// <summary>
        /// Creates copy of a bitmap
        /// </summary>
        /// <param name="image">bitmap to ckone</param>
        /// <returns>cloned bitmap instance</returns>
        /// <exception cref="System.InvalidCastException"> when the image does not belong to this assembly</exception>
        public IBitmap CloneBitmap(IBitmap image)
        {
            IBitmap bmp = new DesktopBitmap();
            // Mono's drawing library does not support Clone
            var monoRuntimeType = Type.GetType("Mono.Runtime");
            if(monoRuntimeType != null)
            {
                // The new wrapper owns its own bitmap, and image keeps its own.
                bmp.Wrap(new SysDrawing.Bitmap(image.Unwrap<SysDrawing.Bitmap>()));
            } else
            {
                bmp.Wrap(image.Unwrap<SysDrawing.Bitmap>().Clone());
            }
            return bmp;
        }

        /// <summary>
        /// Creates managed Graphics object to render on System.Drawing.Bitmap
        /// </summary>
        /// <param name="bmp">native bitmap object to render on</param>
        /// <returns>managed graphics object</returns>
        public IGraphics GraphicsFromBitmap(IBitmap bmp)
        {
            // The Graphics draws directly onto the wrapped bitmap. Disposing it, or rotating by a
            // non-multiple of 90, replaces that bitmap and leaves this Graphics targeting the old
            // one.
            return new Graphics(SysDrawing.Graphics.FromImage(bmp.Unwrap<SysDrawing.Bitmap>()));
        }

        /// <summary>
        /// Loads font family of a specific name
        /// </summary>
        /// <param name="fontName">font family name</param>
        /// <returns>instance of IFont.</returns>
        public IFontFamily LoadFontFamily(string fontName)
        {
            return new DesktopFontFamily(fontName);
        }

        public DrawingSpecifics()
        {
            // The generic families go through LoadFontFamily, so they get the same name matching
            // and serif fallback.
            this.GenericMonospace = this.LoadFontFamily(SysDrawing.FontFamily.GenericMonospace.Name);
            this.GenericSerif = this.LoadFontFamily(SysDrawing.FontFamily.GenericSerif.Name);
            // This prefers Arial and falls back to the generic sans serif name.
            this.GenericSansSerif = this.LoadFontFamily(string.Format("Arial,{0}", SysDrawing.FontFamily.GenericSansSerif.Name));

            // This overwrites the static defaults process-wide on every construction. Brushes in
            // SystemColorBrushes that were already created keep their earlier colours.
            SystemSpecificColors.ControlText = SysDrawing.SystemColors.ControlText;
            SystemSpecificColors.ButtonShadow = SysDrawing.SystemColors.ButtonShadow;
            SystemSpecificColors.Control = SysDrawing.SystemColors.Control;
            SystemSpecificColors.ControlLight = SysDrawing.SystemColors.ControlLight;
            SystemSpecificColors.ControlLightLight = SysDrawing.SystemColors.ControlLightLight;
            SystemSpecificColors.Highlight = SysDrawing.SystemColors.Highlight;
            SystemSpecificColors.HighlightText = SysDrawing.SystemColors.HighlightText;
            SystemSpecificColors.InactiveCaption = SysDrawing.SystemColors.InactiveCaption;
            SystemSpecificColors.Info = SysDrawing.SystemColors.Info;
            SystemSpecificColors.InfoText = SysDrawing.SystemColors.InfoText;
            SystemSpecificColors.Window = SysDrawing.SystemColors.Window;
            SystemSpecificColors.WindowText = SysDrawing.SystemColors.WindowText;
        }
    }
}
