using System;
using System.Linq;
using SysDrawing = System.Drawing;
using SysDrawingText = System.Drawing.Text;
using System.Runtime.InteropServices;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Font family abstraction
    /// </summary>
    public class DesktopFontFamily : IFontFamily
    {
        SysDrawing.FontFamily family;

        // Memory fonts must stay allocated while the collection that uses them is alive: the
        // collection is kept for the process and its font memory is never freed.
        static readonly object equationFontsLock = new object();
        static SysDrawingText.PrivateFontCollection equationFonts;

        /// <inheritdoc />
        public string Name { get; }

        /// <summary>
        /// Constructs new instance of the font family from a list of font family names.
        /// </summary>
        /// <param name="family">Contains names of the font supported</param>
        /// <remarks>
        /// Font family names may come like this:
        /// 'Times New Roman', serif;
        /// This is quite complicated to support because CSS3 is weird.
        /// So the following code will basically take these names and match them against installed fonts
        /// until it finds the proper one. 
        /// </remarks>
        public DesktopFontFamily(string family)
        {
            // This family is built from bytes returned by Graphics.GetCustomFont and added to a
            // private collection, not looked up among installed fonts.
            if ("TalviMex Equations" == family)
            {
                // load font from memory
                lock (equationFontsLock)
                {
                    if (equationFonts == null)
                    {
                        var privateFonts = new SysDrawingText.PrivateFontCollection();
                        var data = Graphics.GetCustomFont(family);
                        IntPtr ptr = Marshal.AllocCoTaskMem(data.Length);
                        Marshal.Copy(data, 0, ptr, data.Length);
                        privateFonts.AddMemoryFont(ptr, data.Length);
                        equationFonts = privateFonts;
                    }
                    this.family = equationFonts.Families[0];
                }
            }
            else
            {
                // Names are tried left to right and the first installed one wins. Spaces and
                // quotes are trimmed, so "'Times New Roman', serif" tries Times New Roman first. A
                // null family throws here.
                foreach (string privateFamily in family.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    try
                    {
                        this.family = new SysDrawing.FontFamily(privateFamily.Trim(new[] { ' ', '\'', '"' }));
                        // This will generate ArgumentException if family is not installed
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }

                    break;
                }

                // This is reached when no name was installed, or when the list held only commas or
                // nothing.
                if (this.family == null)
                    this.family = new SysDrawing.FontFamily(SysDrawingText.GenericFontFamilies.Serif);
            }
            // Name is the resolved family's name, which may differ from the requested list.
            this.Name = this.family.Name;
        }

        int IFontFamily.GetEmHeight(FontfaceStyle style)
        {
            // FontfaceStyle is cast straight to FontStyle, so both enums must share numeric
            // values.
            return this.family.GetEmHeight((SysDrawing.FontStyle)style);
        }

        int IFontFamily.GetCellAscent(FontfaceStyle style)
        {
            return this.family.GetCellAscent((SysDrawing.FontStyle)style);
        }

        int IFontFamily.GetCellDescent(FontfaceStyle style)
        {
            return this.family.GetCellDescent((SysDrawing.FontStyle)style);
        }

        /// <summary>
        /// Returns an underlying instance of type SysDrawing.FontFamily
        /// </summary>
        public T Unwrap<T>() where T : class
        {
            return this.family as T;
        }

        /// <summary>
        /// Sets font to be contained in this instance.
        /// </summary>
        public void Wrap<T>(T fontFamily) where T : class
        {
            this.family = fontFamily as SysDrawing.FontFamily;
        }
    }
}
