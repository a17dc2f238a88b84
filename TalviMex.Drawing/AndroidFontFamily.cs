/*
 * Gives text drawing a font family. One bundled equation font is loaded from the app assets, and
 * any other name gets the platform's default typeface. The em height and cell metrics are fixed
 * numbers that ignore the style.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace TalviMex.Drawing
{
    public class AndroidFontFamily : IFontFamily
    {
        private Typeface typeface;

        public string Name { get; }

        public AndroidFontFamily(string family)
        {
            if ("TalviMexEquations.ttf" == family)
            {
                // Drops the extension, so this family is named "TalviMexEquations".
                Name = System.IO.Path.GetFileNameWithoutExtension(family);

                AssetManager assets = Application.Context.Assets;

                typeface = Typeface.CreateFromAsset(assets, family);
            }
            else
            {
                Name = family;
                // The requested name is kept for lookups, but the glyphs come from the default
                // typeface.
                typeface = Typeface.Default;
            }
        }

        /// <summary>
        /// Fixed metrics for every style: ascent 8 plus descent 2 equals the em height of 10.
        /// </summary>
        int IFontFamily.GetEmHeight(FontfaceStyle style) => 10;

        int IFontFamily.GetCellAscent(FontfaceStyle style) => 8;

        int IFontFamily.GetCellDescent(FontfaceStyle style) => 2;

        public T Unwrap<T>() where T : class => typeface as T;

        /// <summary>
        /// A value that is not a Typeface leaves the family holding null.
        /// </summary>
        public void Wrap<T>(T fontFamily) where T : class => typeface = fontFamily as Typeface;
    }
}
