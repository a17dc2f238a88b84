/*
 * Describes a stroke by color, width, dash style and a hairline flag, and supplies a catalog of
 * ready-made pens for the System.Drawing named colors. ColorPen only holds settings, which drawing
 * code elsewhere reads. Every ColorPens field is one shared instance built during type
 * initialization, so changing Width, Color, DashStyle or HairlineMode on a preset changes it for
 * every caller that uses the same field.
 */
using System;
using System.Drawing;

namespace TalviMex.Drawing {
    /// <summary>
    /// Plain settings holder; two pens with equal settings are still unequal under == because
    /// Equals is not overridden.
    /// </summary>
    public class ColorPen : IDisposable {
        public Color Color { get; set; }
        /// <summary>
        /// No range check is done, so zero, negative or NaN widths are stored as given.
        /// </summary>
        public float Width { get; set; }
        /// <summary>
        /// No constructor sets it, so it starts at the default value of StrokeStyle until a caller
        /// assigns it.
        /// </summary>
        public StrokeStyle DashStyle { get; set; }
        /// <summary>
        /// Starts false, since no constructor sets it.
        /// </summary>
        public bool HairlineMode { get; set; }

        /// <summary>
        /// Sets Width to 1, so a pen built from a color alone is one unit wide; new
        /// ColorPen(Color.Red) gives Width 1 and HairlineMode false.
        /// </summary>
        public ColorPen(Color color) {
            Color = color;
            Width = 1f;
        }

        /// <summary>
        /// Runs the color constructor first, which sets Width to 1, then overwrites Width, so new
        /// ColorPen(Color.Red, 2.5f) ends with Width 2.5.
        /// </summary>
        public ColorPen(Color color, float width)
            : this(color) {
            Width = width;
        }

        /// <summary>
        /// Empty, because ColorPen holds only managed values; there is nothing to release, and
        /// calling it any number of times has no effect, so a disposed pen stays usable.
        /// </summary>
        public void Dispose() {
        }
    }

    /// <summary>
    /// Named presets, each built with the one-argument constructor, so every one starts with Width
    /// 1, the default DashStyle and HairlineMode false. They are created together, in the order
    /// written rather than alphabetically, when the type initializes, and the listing order has no
    /// other effect.
    /// </summary>
    public class ColorPens {
        /// <summary>
        /// Shared object: code that needs a thicker MediumBlue stroke should use new
        /// ColorPen(Color.MediumBlue, 3f) rather than set Width here, or every later user of this
        /// field draws 3 units wide.
        /// </summary>
        public static ColorPen MediumBlue = new ColorPen(Color.MediumBlue);
        public static ColorPen MediumOrchid = new ColorPen(Color.MediumOrchid);
        public static ColorPen MediumPurple = new ColorPen(Color.MediumPurple);
        public static ColorPen MediumSeaGreen = new ColorPen(Color.MediumSeaGreen);
        public static ColorPen MediumSlateBlue = new ColorPen(Color.MediumSlateBlue);
        public static ColorPen MediumSpringGreen = new ColorPen(Color.MediumSpringGreen);
        public static ColorPen MediumTurquoise = new ColorPen(Color.MediumTurquoise);
        public static ColorPen MediumAquamarine = new ColorPen(Color.MediumAquamarine);
        public static ColorPen MediumVioletRed = new ColorPen(Color.MediumVioletRed);
        public static ColorPen MintCream = new ColorPen(Color.MintCream);
        public static ColorPen MistyRose = new ColorPen(Color.MistyRose);
        public static ColorPen Moccasin = new ColorPen(Color.Moccasin);
        public static ColorPen NavajoWhite = new ColorPen(Color.NavajoWhite);
        /// <summary>
        /// Navy is (0,0,128), a little darker than DarkBlue at (0,0,139).
        /// </summary>
        public static ColorPen Navy = new ColorPen(Color.Navy);
        public static ColorPen OldLace = new ColorPen(Color.OldLace);
        public static ColorPen Olive = new ColorPen(Color.Olive);
        public static ColorPen MidnightBlue = new ColorPen(Color.MidnightBlue);
        public static ColorPen OliveDrab = new ColorPen(Color.OliveDrab);
        public static ColorPen Maroon = new ColorPen(Color.Maroon);
        public static ColorPen Linen = new ColorPen(Color.Linen);
        public static ColorPen LemonChiffon = new ColorPen(Color.LemonChiffon);
        public static ColorPen LightBlue = new ColorPen(Color.LightBlue);
        public static ColorPen LightCoral = new ColorPen(Color.LightCoral);
        public static ColorPen LightCyan = new ColorPen(Color.LightCyan);
        public static ColorPen LightGoldenrodYellow = new ColorPen(Color.LightGoldenrodYellow);
        /// <summary>
        /// LightGray is 211 per channel, lighter than Silver (192), DarkGray (169) and Gray (128).
        /// </summary>
        public static ColorPen LightGray = new ColorPen(Color.LightGray);
        public static ColorPen LightGreen = new ColorPen(Color.LightGreen);
        /// <summary>
        /// Magenta and Fuchsia share ARGB 255,0,255 but are two pen objects, so settings changed on
        /// one are not seen through the other.
        /// </summary>
        public static ColorPen Magenta = new ColorPen(Color.Magenta);
        public static ColorPen LightPink = new ColorPen(Color.LightPink);
        public static ColorPen LightSeaGreen = new ColorPen(Color.LightSeaGreen);
        public static ColorPen LightSkyBlue = new ColorPen(Color.LightSkyBlue);
        public static ColorPen LightSlateGray = new ColorPen(Color.LightSlateGray);
        public static ColorPen LightSteelBlue = new ColorPen(Color.LightSteelBlue);
        public static ColorPen LightYellow = new ColorPen(Color.LightYellow);
        /// <summary>
        /// Lime is full green (0,255,0), whereas Green is (0,128,0).
        /// </summary>
        public static ColorPen Lime = new ColorPen(Color.Lime);
        public static ColorPen LimeGreen = new ColorPen(Color.LimeGreen);
        public static ColorPen LightSalmon = new ColorPen(Color.LightSalmon);
        public static ColorPen Orange = new ColorPen(Color.Orange);
        public static ColorPen OrangeRed = new ColorPen(Color.OrangeRed);
        public static ColorPen Orchid = new ColorPen(Color.Orchid);
        public static ColorPen SkyBlue = new ColorPen(Color.SkyBlue);
        public static ColorPen SlateBlue = new ColorPen(Color.SlateBlue);
        public static ColorPen SlateGray = new ColorPen(Color.SlateGray);
        public static ColorPen Snow = new ColorPen(Color.Snow);
        public static ColorPen SpringGreen = new ColorPen(Color.SpringGreen);
        public static ColorPen SteelBlue = new ColorPen(Color.SteelBlue);
        public static ColorPen Tan = new ColorPen(Color.Tan);
        public static ColorPen Silver = new ColorPen(Color.Silver);
        public static ColorPen Teal = new ColorPen(Color.Teal);
        public static ColorPen Tomato = new ColorPen(Color.Tomato);
        /// <summary>
        /// Color.Transparent has alpha zero, so what a stroke with it shows depends on how the
        /// renderer applies alpha.
        /// </summary>
        public static ColorPen Transparent = new ColorPen(Color.Transparent);
        public static ColorPen Turquoise = new ColorPen(Color.Turquoise);
        public static ColorPen Violet = new ColorPen(Color.Violet);
        public static ColorPen Wheat = new ColorPen(Color.Wheat);
        /// <summary>
        /// White is 255 per channel; WhiteSmoke is 245 and Snow is (255,250,250).
        /// </summary>
        public static ColorPen White = new ColorPen(Color.White);
        public static ColorPen WhiteSmoke = new ColorPen(Color.WhiteSmoke);
        public static ColorPen Thistle = new ColorPen(Color.Thistle);
        public static ColorPen Sienna = new ColorPen(Color.Sienna);
        public static ColorPen SeaShell = new ColorPen(Color.SeaShell);
        public static ColorPen SeaGreen = new ColorPen(Color.SeaGreen);
        public static ColorPen PaleGoldenrod = new ColorPen(Color.PaleGoldenrod);
        public static ColorPen PaleGreen = new ColorPen(Color.PaleGreen);
        public static ColorPen PaleTurquoise = new ColorPen(Color.PaleTurquoise);
        public static ColorPen PaleVioletRed = new ColorPen(Color.PaleVioletRed);
        public static ColorPen PapayaWhip = new ColorPen(Color.PapayaWhip);
        public static ColorPen PeachPuff = new ColorPen(Color.PeachPuff);
        public static ColorPen Peru = new ColorPen(Color.Peru);
        public static ColorPen Pink = new ColorPen(Color.Pink);
        public static ColorPen Plum = new ColorPen(Color.Plum);
        public static ColorPen PowderBlue = new ColorPen(Color.PowderBlue);
        /// <summary>
        /// Purple is (128,0,128); DarkMagenta is (139,0,139) and so slightly brighter.
        /// </summary>
        public static ColorPen Purple = new ColorPen(Color.Purple);
        public static ColorPen Red = new ColorPen(Color.Red);
        public static ColorPen RosyBrown = new ColorPen(Color.RosyBrown);
        public static ColorPen RoyalBlue = new ColorPen(Color.RoyalBlue);
        public static ColorPen SaddleBrown = new ColorPen(Color.SaddleBrown);
        public static ColorPen Salmon = new ColorPen(Color.Salmon);
        public static ColorPen SandyBrown = new ColorPen(Color.SandyBrown);
        public static ColorPen Yellow = new ColorPen(Color.Yellow);
        public static ColorPen LavenderBlush = new ColorPen(Color.LavenderBlush);
        public static ColorPen LawnGreen = new ColorPen(Color.LawnGreen);
        public static ColorPen Khaki = new ColorPen(Color.Khaki);
        public static ColorPen DarkMagenta = new ColorPen(Color.DarkMagenta);
        public static ColorPen DarkKhaki = new ColorPen(Color.DarkKhaki);
        public static ColorPen DarkGreen = new ColorPen(Color.DarkGreen);
        /// <summary>
        /// DarkGray, at 169 per channel, is lighter than Gray at 128, as the named-color table
        /// defines them.
        /// </summary>
        public static ColorPen DarkGray = new ColorPen(Color.DarkGray);
        public static ColorPen DarkGoldenrod = new ColorPen(Color.DarkGoldenrod);
        public static ColorPen Lavender = new ColorPen(Color.Lavender);
        public static ColorPen DarkBlue = new ColorPen(Color.DarkBlue);
        /// <summary>
        /// Shares ARGB 0,255,255 with Aqua but is a separate pen whose settings can be changed
        /// independently.
        /// </summary>
        public static ColorPen Cyan = new ColorPen(Color.Cyan);
        public static ColorPen Crimson = new ColorPen(Color.Crimson);
        public static ColorPen Cornsilk = new ColorPen(Color.Cornsilk);
        public static ColorPen CornflowerBlue = new ColorPen(Color.CornflowerBlue);
        public static ColorPen Coral = new ColorPen(Color.Coral);
        public static ColorPen Chocolate = new ColorPen(Color.Chocolate);
        public static ColorPen DarkOliveGreen = new ColorPen(Color.DarkOliveGreen);
        public static ColorPen Chartreuse = new ColorPen(Color.Chartreuse);
        public static ColorPen BurlyWood = new ColorPen(Color.BurlyWood);
        public static ColorPen Brown = new ColorPen(Color.Brown);
        public static ColorPen BlueViolet = new ColorPen(Color.BlueViolet);
        public static ColorPen Blue = new ColorPen(Color.Blue);
        public static ColorPen BlanchedAlmond = new ColorPen(Color.BlanchedAlmond);
        /// <summary>
        /// Black strokes at full alpha with (0,0,0); changing this shared pen's Width affects every
        /// caller drawing with ColorPens.Black.
        /// </summary>
        public static ColorPen Black = new ColorPen(Color.Black);
        public static ColorPen Bisque = new ColorPen(Color.Bisque);
        public static ColorPen Beige = new ColorPen(Color.Beige);
        public static ColorPen Azure = new ColorPen(Color.Azure);
        public static ColorPen Aquamarine = new ColorPen(Color.Aquamarine);
        /// <summary>
        /// Same ARGB as Cyan, yet a distinct pen object.
        /// </summary>
        public static ColorPen Aqua = new ColorPen(Color.Aqua);
        public static ColorPen AntiqueWhite = new ColorPen(Color.AntiqueWhite);
        public static ColorPen AliceBlue = new ColorPen(Color.AliceBlue);
        public static ColorPen CadetBlue = new ColorPen(Color.CadetBlue);
        public static ColorPen DarkOrange = new ColorPen(Color.DarkOrange);
        public static ColorPen DarkCyan = new ColorPen(Color.DarkCyan);
        /// <summary>
        /// DarkRed (139,0,0) is slightly brighter than Maroon (128,0,0).
        /// </summary>
        public static ColorPen DarkRed = new ColorPen(Color.DarkRed);
        public static ColorPen Ivory = new ColorPen(Color.Ivory);
        public static ColorPen Indigo = new ColorPen(Color.Indigo);
        public static ColorPen IndianRed = new ColorPen(Color.IndianRed);
        public static ColorPen HotPink = new ColorPen(Color.HotPink);
        public static ColorPen Honeydew = new ColorPen(Color.Honeydew);
        public static ColorPen DarkOrchid = new ColorPen(Color.DarkOrchid);
        /// <summary>
        /// Green is (0,128,0); DarkGreen is darker still at (0,100,0).
        /// </summary>
        public static ColorPen Green = new ColorPen(Color.Green);
        public static ColorPen Gray = new ColorPen(Color.Gray);
        public static ColorPen Goldenrod = new ColorPen(Color.Goldenrod);
        public static ColorPen Gold = new ColorPen(Color.Gold);
        public static ColorPen GhostWhite = new ColorPen(Color.GhostWhite);
        /// <summary>
        /// Gainsboro is 220 per channel, between LightGray (211) and WhiteSmoke (245).
        /// </summary>
        public static ColorPen Gainsboro = new ColorPen(Color.Gainsboro);
        public static ColorPen Fuchsia = new ColorPen(Color.Fuchsia);
        public static ColorPen GreenYellow = new ColorPen(Color.GreenYellow);
        public static ColorPen FloralWhite = new ColorPen(Color.FloralWhite);
        public static ColorPen ForestGreen = new ColorPen(Color.ForestGreen);
        public static ColorPen DarkSalmon = new ColorPen(Color.DarkSalmon);
        public static ColorPen DarkSeaGreen = new ColorPen(Color.DarkSeaGreen);
        public static ColorPen DarkSlateBlue = new ColorPen(Color.DarkSlateBlue);
        public static ColorPen DarkSlateGray = new ColorPen(Color.DarkSlateGray);
        public static ColorPen DarkTurquoise = new ColorPen(Color.DarkTurquoise);
        public static ColorPen DarkViolet = new ColorPen(Color.DarkViolet);
        public static ColorPen YellowGreen = new ColorPen(Color.YellowGreen);
        public static ColorPen DeepSkyBlue = new ColorPen(Color.DeepSkyBlue);
        /// <summary>
        /// DimGray, at 105 per channel, is darker than Gray at 128.
        /// </summary>
        public static ColorPen DimGray = new ColorPen(Color.DimGray);
        public static ColorPen DeepPink = new ColorPen(Color.DeepPink);
        public static ColorPen DodgerBlue = new ColorPen(Color.DodgerBlue);
        /// <summary>
        /// Last preset; like the others, it is created at type initialization with Width 1.
        /// </summary>
        public static ColorPen Firebrick = new ColorPen(Color.Firebrick);
    }
}
