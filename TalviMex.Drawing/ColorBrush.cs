/*
 * Describes a solid fill that carries only a Color, plus a catalog of ready-made brushes for the
 * System.Drawing named colors. ColorBrush does no drawing itself; other drawing code reads its
 * Color. ColorBrushes holds one shared instance per listed name, all built together when the type
 * is first initialized, so every caller using a given field gets the same object and sees any
 * change made to its Color.
 */
using System.Drawing;

namespace TalviMex.Drawing {
    /// <summary>
    /// Holds nothing but Color and does not override Equals, so two brushes built from the same
    /// color are unequal under ==; compare their Color values instead.
    /// </summary>
    public class ColorBrush {
        /// <summary>
        /// Settable after construction; the ColorBrushes presets are shared objects, so setting
        /// Color on one of them changes it for every other user of that field.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Accepts any Color without checks, including Color.Empty, whose alpha is zero.
        /// </summary>
        public ColorBrush(Color color) {
            Color = color;
        }
    }

    /// <summary>
    /// Named presets, each wrapping the System.Drawing color of the same name. The fields are not
    /// in alphabetical order, which makes no difference because each is reached by name; their
    /// initializers run in the order written, during type initialization.
    /// </summary>
    public class ColorBrushes {
        /// <summary>
        /// A caller that needs a brush it can change without affecting others should build new
        /// ColorBrush(Color.MediumBlue) rather than modify this field.
        /// </summary>
        public static ColorBrush MediumBlue = new ColorBrush(Color.MediumBlue);
        public static ColorBrush MediumOrchid = new ColorBrush(Color.MediumOrchid);
        public static ColorBrush MediumPurple = new ColorBrush(Color.MediumPurple);
        public static ColorBrush MediumSeaGreen = new ColorBrush(Color.MediumSeaGreen);
        public static ColorBrush MediumSlateBlue = new ColorBrush(Color.MediumSlateBlue);
        public static ColorBrush MediumSpringGreen = new ColorBrush(Color.MediumSpringGreen);
        public static ColorBrush MediumTurquoise = new ColorBrush(Color.MediumTurquoise);
        public static ColorBrush MediumAquamarine = new ColorBrush(Color.MediumAquamarine);
        public static ColorBrush MediumVioletRed = new ColorBrush(Color.MediumVioletRed);
        public static ColorBrush MintCream = new ColorBrush(Color.MintCream);
        public static ColorBrush MistyRose = new ColorBrush(Color.MistyRose);
        public static ColorBrush Moccasin = new ColorBrush(Color.Moccasin);
        public static ColorBrush NavajoWhite = new ColorBrush(Color.NavajoWhite);
        /// <summary>
        /// Navy is (0,0,128), a little darker than DarkBlue at (0,0,139).
        /// </summary>
        public static ColorBrush Navy = new ColorBrush(Color.Navy);
        public static ColorBrush OldLace = new ColorBrush(Color.OldLace);
        public static ColorBrush Olive = new ColorBrush(Color.Olive);
        public static ColorBrush MidnightBlue = new ColorBrush(Color.MidnightBlue);
        public static ColorBrush OliveDrab = new ColorBrush(Color.OliveDrab);
        public static ColorBrush Maroon = new ColorBrush(Color.Maroon);
        public static ColorBrush Linen = new ColorBrush(Color.Linen);
        public static ColorBrush LemonChiffon = new ColorBrush(Color.LemonChiffon);
        public static ColorBrush LightBlue = new ColorBrush(Color.LightBlue);
        public static ColorBrush LightCoral = new ColorBrush(Color.LightCoral);
        public static ColorBrush LightCyan = new ColorBrush(Color.LightCyan);
        public static ColorBrush LightGoldenrodYellow = new ColorBrush(Color.LightGoldenrodYellow);
        /// <summary>
        /// LightGray is 211 per RGB channel, lighter than Silver (192), DarkGray (169) and Gray
        /// (128).
        /// </summary>
        public static ColorBrush LightGray = new ColorBrush(Color.LightGray);
        public static ColorBrush LightGreen = new ColorBrush(Color.LightGreen);
        /// <summary>
        /// Color.Magenta and Color.Fuchsia share the ARGB value 255,0,255, yet these are two
        /// separate brush objects, so ColorBrushes.Magenta == ColorBrushes.Fuchsia is false.
        /// </summary>
        public static ColorBrush Magenta = new ColorBrush(Color.Magenta);
        public static ColorBrush LightPink = new ColorBrush(Color.LightPink);
        public static ColorBrush LightSeaGreen = new ColorBrush(Color.LightSeaGreen);
        public static ColorBrush LightSkyBlue = new ColorBrush(Color.LightSkyBlue);
        public static ColorBrush LightSlateGray = new ColorBrush(Color.LightSlateGray);
        public static ColorBrush LightSteelBlue = new ColorBrush(Color.LightSteelBlue);
        public static ColorBrush LightYellow = new ColorBrush(Color.LightYellow);
        /// <summary>
        /// Lime is full green (0,255,0); the field named Green is only half intensity, (0,128,0).
        /// </summary>
        public static ColorBrush Lime = new ColorBrush(Color.Lime);
        public static ColorBrush LimeGreen = new ColorBrush(Color.LimeGreen);
        public static ColorBrush LightSalmon = new ColorBrush(Color.LightSalmon);
        public static ColorBrush Orange = new ColorBrush(Color.Orange);
        public static ColorBrush OrangeRed = new ColorBrush(Color.OrangeRed);
        public static ColorBrush Orchid = new ColorBrush(Color.Orchid);
        public static ColorBrush SkyBlue = new ColorBrush(Color.SkyBlue);
        public static ColorBrush SlateBlue = new ColorBrush(Color.SlateBlue);
        public static ColorBrush SlateGray = new ColorBrush(Color.SlateGray);
        public static ColorBrush Snow = new ColorBrush(Color.Snow);
        public static ColorBrush SpringGreen = new ColorBrush(Color.SpringGreen);
        public static ColorBrush SteelBlue = new ColorBrush(Color.SteelBlue);
        public static ColorBrush Tan = new ColorBrush(Color.Tan);
        /// <summary>
        /// Silver is 192 per channel, between LightGray and DarkGray.
        /// </summary>
        public static ColorBrush Silver = new ColorBrush(Color.Silver);
        public static ColorBrush Teal = new ColorBrush(Color.Teal);
        public static ColorBrush Tomato = new ColorBrush(Color.Tomato);
        /// <summary>
        /// Color.Transparent has alpha 0 over white RGB, so how a fill with this brush looks
        /// depends on how the renderer handles alpha.
        /// </summary>
        public static ColorBrush Transparent = new ColorBrush(Color.Transparent);
        public static ColorBrush Turquoise = new ColorBrush(Color.Turquoise);
        public static ColorBrush Violet = new ColorBrush(Color.Violet);
        public static ColorBrush Wheat = new ColorBrush(Color.Wheat);
        /// <summary>
        /// White is 255 per channel; Snow is (255,250,250) and WhiteSmoke is 245 per channel, so
        /// they differ from it only slightly.
        /// </summary>
        public static ColorBrush White = new ColorBrush(Color.White);
        public static ColorBrush WhiteSmoke = new ColorBrush(Color.WhiteSmoke);
        public static ColorBrush Thistle = new ColorBrush(Color.Thistle);
        public static ColorBrush Sienna = new ColorBrush(Color.Sienna);
        public static ColorBrush SeaShell = new ColorBrush(Color.SeaShell);
        public static ColorBrush SeaGreen = new ColorBrush(Color.SeaGreen);
        public static ColorBrush PaleGoldenrod = new ColorBrush(Color.PaleGoldenrod);
        public static ColorBrush PaleGreen = new ColorBrush(Color.PaleGreen);
        public static ColorBrush PaleTurquoise = new ColorBrush(Color.PaleTurquoise);
        public static ColorBrush PaleVioletRed = new ColorBrush(Color.PaleVioletRed);
        public static ColorBrush PapayaWhip = new ColorBrush(Color.PapayaWhip);
        public static ColorBrush PeachPuff = new ColorBrush(Color.PeachPuff);
        public static ColorBrush Peru = new ColorBrush(Color.Peru);
        public static ColorBrush Pink = new ColorBrush(Color.Pink);
        public static ColorBrush Plum = new ColorBrush(Color.Plum);
        public static ColorBrush PowderBlue = new ColorBrush(Color.PowderBlue);
        /// <summary>
        /// Purple is (128,0,128), while DarkMagenta is (139,0,139) and so slightly brighter than
        /// Purple.
        /// </summary>
        public static ColorBrush Purple = new ColorBrush(Color.Purple);
        public static ColorBrush Red = new ColorBrush(Color.Red);
        public static ColorBrush RosyBrown = new ColorBrush(Color.RosyBrown);
        public static ColorBrush RoyalBlue = new ColorBrush(Color.RoyalBlue);
        public static ColorBrush SaddleBrown = new ColorBrush(Color.SaddleBrown);
        public static ColorBrush Salmon = new ColorBrush(Color.Salmon);
        public static ColorBrush SandyBrown = new ColorBrush(Color.SandyBrown);
        public static ColorBrush Yellow = new ColorBrush(Color.Yellow);
        public static ColorBrush LavenderBlush = new ColorBrush(Color.LavenderBlush);
        public static ColorBrush LawnGreen = new ColorBrush(Color.LawnGreen);
        public static ColorBrush Khaki = new ColorBrush(Color.Khaki);
        public static ColorBrush DarkMagenta = new ColorBrush(Color.DarkMagenta);
        public static ColorBrush DarkKhaki = new ColorBrush(Color.DarkKhaki);
        public static ColorBrush DarkGreen = new ColorBrush(Color.DarkGreen);
        /// <summary>
        /// DarkGray, at 169 per channel, is lighter than Gray at 128, as the named-color table
        /// defines them.
        /// </summary>
        public static ColorBrush DarkGray = new ColorBrush(Color.DarkGray);
        public static ColorBrush DarkGoldenrod = new ColorBrush(Color.DarkGoldenrod);
        public static ColorBrush Lavender = new ColorBrush(Color.Lavender);
        public static ColorBrush DarkBlue = new ColorBrush(Color.DarkBlue);
        /// <summary>
        /// Cyan and Aqua share the ARGB value 0,255,255 but are distinct brush objects.
        /// </summary>
        public static ColorBrush Cyan = new ColorBrush(Color.Cyan);
        public static ColorBrush Crimson = new ColorBrush(Color.Crimson);
        public static ColorBrush Cornsilk = new ColorBrush(Color.Cornsilk);
        public static ColorBrush CornflowerBlue = new ColorBrush(Color.CornflowerBlue);
        public static ColorBrush Coral = new ColorBrush(Color.Coral);
        public static ColorBrush Chocolate = new ColorBrush(Color.Chocolate);
        public static ColorBrush DarkOliveGreen = new ColorBrush(Color.DarkOliveGreen);
        public static ColorBrush Chartreuse = new ColorBrush(Color.Chartreuse);
        public static ColorBrush BurlyWood = new ColorBrush(Color.BurlyWood);
        public static ColorBrush Brown = new ColorBrush(Color.Brown);
        public static ColorBrush BlueViolet = new ColorBrush(Color.BlueViolet);
        public static ColorBrush Blue = new ColorBrush(Color.Blue);
        public static ColorBrush BlanchedAlmond = new ColorBrush(Color.BlanchedAlmond);
        /// <summary>
        /// Black is (0,0,0) with full alpha, unlike Transparent, whose alpha is zero.
        /// </summary>
        public static ColorBrush Black = new ColorBrush(Color.Black);
        public static ColorBrush Bisque = new ColorBrush(Color.Bisque);
        public static ColorBrush Beige = new ColorBrush(Color.Beige);
        public static ColorBrush Azure = new ColorBrush(Color.Azure);
        public static ColorBrush Aquamarine = new ColorBrush(Color.Aquamarine);
        /// <summary>
        /// Same ARGB as Cyan, yet a separate brush object.
        /// </summary>
        public static ColorBrush Aqua = new ColorBrush(Color.Aqua);
        public static ColorBrush AntiqueWhite = new ColorBrush(Color.AntiqueWhite);
        public static ColorBrush AliceBlue = new ColorBrush(Color.AliceBlue);
        public static ColorBrush CadetBlue = new ColorBrush(Color.CadetBlue);
        public static ColorBrush DarkOrange = new ColorBrush(Color.DarkOrange);
        public static ColorBrush DarkCyan = new ColorBrush(Color.DarkCyan);
        /// <summary>
        /// DarkRed (139,0,0) is a little brighter than Maroon (128,0,0).
        /// </summary>
        public static ColorBrush DarkRed = new ColorBrush(Color.DarkRed);
        public static ColorBrush Ivory = new ColorBrush(Color.Ivory);
        public static ColorBrush Indigo = new ColorBrush(Color.Indigo);
        public static ColorBrush IndianRed = new ColorBrush(Color.IndianRed);
        public static ColorBrush HotPink = new ColorBrush(Color.HotPink);
        public static ColorBrush Honeydew = new ColorBrush(Color.Honeydew);
        public static ColorBrush DarkOrchid = new ColorBrush(Color.DarkOrchid);
        /// <summary>
        /// Green is (0,128,0), half the intensity of Lime; DarkGreen is darker still at (0,100,0).
        /// </summary>
        public static ColorBrush Green = new ColorBrush(Color.Green);
        /// <summary>
        /// Gray is 128 per channel, darker than DarkGray (169) and lighter than DimGray (105).
        /// </summary>
        public static ColorBrush Gray = new ColorBrush(Color.Gray);
        public static ColorBrush Goldenrod = new ColorBrush(Color.Goldenrod);
        public static ColorBrush Gold = new ColorBrush(Color.Gold);
        public static ColorBrush GhostWhite = new ColorBrush(Color.GhostWhite);
        /// <summary>
        /// Gainsboro is 220 per channel, between LightGray (211) and WhiteSmoke (245).
        /// </summary>
        public static ColorBrush Gainsboro = new ColorBrush(Color.Gainsboro);
        public static ColorBrush Fuchsia = new ColorBrush(Color.Fuchsia);
        public static ColorBrush GreenYellow = new ColorBrush(Color.GreenYellow);
        public static ColorBrush FloralWhite = new ColorBrush(Color.FloralWhite);
        public static ColorBrush ForestGreen = new ColorBrush(Color.ForestGreen);
        public static ColorBrush DarkSalmon = new ColorBrush(Color.DarkSalmon);
        public static ColorBrush DarkSeaGreen = new ColorBrush(Color.DarkSeaGreen);
        public static ColorBrush DarkSlateBlue = new ColorBrush(Color.DarkSlateBlue);
        public static ColorBrush DarkSlateGray = new ColorBrush(Color.DarkSlateGray);
        public static ColorBrush DarkTurquoise = new ColorBrush(Color.DarkTurquoise);
        public static ColorBrush DarkViolet = new ColorBrush(Color.DarkViolet);
        public static ColorBrush YellowGreen = new ColorBrush(Color.YellowGreen);
        public static ColorBrush DeepSkyBlue = new ColorBrush(Color.DeepSkyBlue);
        /// <summary>
        /// DimGray, at 105 per channel, is darker than Gray at 128.
        /// </summary>
        public static ColorBrush DimGray = new ColorBrush(Color.DimGray);
        public static ColorBrush DeepPink = new ColorBrush(Color.DeepPink);
        public static ColorBrush DodgerBlue = new ColorBrush(Color.DodgerBlue);
        /// <summary>
        /// Last preset; a new named color goes in as one more field in this same pattern and is
        /// created at type initialization along with the rest.
        /// </summary>
        public static ColorBrush Firebrick = new ColorBrush(Color.Firebrick);
    }
}
