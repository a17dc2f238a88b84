using System;
using Android.Graphics;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Wraps an Android Bitmap so shared drawing code can use it through IBitmap.
    /// </summary>
    public class AndroidBitmap : IBitmap, IDisposable
    {
        private Bitmap bmp;

        public int Width => bmp.Width;
        public int Height => bmp.Height;

        public void Dispose() 
        { 
            if (bmp != null ) bmp.Dispose();
        }

        public T Unwrap<T>() where T : class => bmp as T;

        /// <summary>
        /// A value that is not a Bitmap leaves the wrapper holding null.
        /// </summary>
        public void Wrap<T>(T bmp) where T : class => this.bmp = bmp as Bitmap;
    }
}
