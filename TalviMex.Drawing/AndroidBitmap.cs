/*
 * Wraps an Android Bitmap behind IBitmap and owns it until Dispose. FromStream decodes a stream
 * and records which of five MIME types the decoder reported. ToStream encodes to JPEG, PNG or WebP
 * in a new memory stream. Rotate swaps the held bitmap for a rotated copy. Wrap and Unwrap replace
 * or read the underlying Bitmap directly.
 */
using System;
using System.IO;
using Android.Graphics;

namespace TalviMex.Drawing
{
    public class AndroidBitmap : IBitmap, IDisposable
    {
        private Bitmap bmp;

        public int Width => bmp.Width;
        public int Height => bmp.Height;

        /// <summary>
        /// Known only for a bitmap read by FromStream; Unknown otherwise.
        /// </summary>
        public BitmapFormat Format { get; private set; } = BitmapFormat.Unknown;

        public void Dispose() 
        { 
            // The null check covers a bitmap never set and a Wrap call given something that is not
            // a Bitmap.
            if (bmp != null ) bmp.Dispose();
        }

        public T Unwrap<T>() where T : class => bmp as T;

        /// <summary>
        /// A value that is not a Bitmap stores null. The bitmap being replaced is not disposed
        /// here, so whoever holds it stays responsible for it.
        /// </summary>
        public void Wrap<T>(T bmp) where T : class => this.bmp = bmp as Bitmap;

        /// <summary>
        /// Any angle: the bitmap is replaced by a rotated copy large enough for the turned image.
        /// </summary>
        public void Rotate(int degrees)
        {
            // C# remainder keeps the sign, so 0, 360, -720 and every other multiple of 360 give 0
            // and skip the copy entirely.
            if (degrees % 360 == 0)
                return;
            var matrix = new Matrix();
            matrix.PostRotate(degrees);
            // The last argument turns on filtering, which smooths pixels resampled at non-right
            // angles.
            var rotated = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, matrix, true);
            // The old bitmap is the source of the copy, so it can only be disposed after
            // CreateBitmap returns.
            bmp.Dispose();
            bmp = rotated;
        }

        /// <summary>
        /// The stream is positioned at its start. Only JPEG, PNG and WebP can be written.
        /// </summary>
        public Stream ToStream(BitmapFormat format)
        {
            Bitmap.CompressFormat f;
            switch (format)
            {
                case BitmapFormat.Jpeg: f = Bitmap.CompressFormat.Jpeg; break;
                case BitmapFormat.Png: f = Bitmap.CompressFormat.Png; break;
                case BitmapFormat.Webp: f = Bitmap.CompressFormat.Webp; break;
                default: throw new ArgumentException(string.Format("{0} - not supported.", format));
            }
            var stream = new MemoryStream();
            // Quality 90 affects JPEG and WebP only, because PNG is lossless and ignores it.
            bmp.Compress(f, 90, stream);
            stream.Position = 0;
            return stream;
        }

        public void FromStream(Stream memstream)
        {
            // The options object is passed so the decoder fills in OutMimeType alongside the
            // pixels.
            var options = new BitmapFactory.Options();
            Wrap(BitmapFactory.DecodeStream(memstream, null, options));
            // A missing or unlisted MIME type falls to Unknown, and a null string in a C# switch
            // takes the default branch too.
            switch (options.OutMimeType)
            {
                case "image/png": Format = BitmapFormat.Png; break;
                case "image/jpeg": Format = BitmapFormat.Jpeg; break;
                case "image/webp": Format = BitmapFormat.Webp; break;
                case "image/gif": Format = BitmapFormat.Gif; break;
                case "image/bmp": Format = BitmapFormat.Bmp; break;
                default: Format = BitmapFormat.Unknown; break;
            }
        }
    }
}
