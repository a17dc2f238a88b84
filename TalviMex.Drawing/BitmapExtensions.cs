/*
 * Extension helpers for IBitmap: cloning is handed to Graphics.Specifics, while the size a bitmap
 * needs after rotation is computed here.
 */
using System;
using System.Drawing;

namespace TalviMex.Drawing {

    public static class BitmapExtensions {
        public static IBitmap Clone(this IBitmap bmp) {
            return Graphics.Specifics.CloneBitmap(bmp);
        }

        internal static Size GetRotatedSize(this IBitmap bmp, int degrees) {
            double angleRad = (degrees * System.Math.PI) / 180.0;
            var coeffCos = (float)System.Math.Abs(System.Math.Sin(angleRad));
            var coeffSin = (float)System.Math.Abs(System.Math.Cos(angleRad));
            int w = bmp.Width;
            int h = bmp.Height;

            // Width is |cos|·w + |sin|·h; for example, 90 degrees on 100×50 gives 50×100, and the
            // int casts drop any fraction.
            return new Size((int)(coeffSin * w + coeffCos * h), (int)(coeffSin * h + coeffCos * w));
        }       
    }
}
