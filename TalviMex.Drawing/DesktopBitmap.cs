using System;
using System.Linq;
using System.IO;
using SysDrawing = System.Drawing;
using SysDrawing2D = System.Drawing.Drawing2D;
using SysDrawingImaging = System.Drawing.Imaging;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Bitmap abstraction
    /// </summary>
    public class DesktopBitmap : IBitmap
    {
        /// <summary>
        /// This instance owns the bitmap: Wrap and Dispose dispose the previous one before
        /// replacing it.
        /// </summary>
        SysDrawing.Bitmap bmp;

        /// <summary>
        /// Gets a width of the bitmap
        /// </summary>
        public int Width
        {
            get { return this.bmp.Width; }
        }

        /// <summary>
        /// Gets a height of the bitmap
        /// </summary>
        public int Height
        {
            get { return this.bmp.Height; }
        }

        /// <summary>
        /// Determines bitmap format of the image from the reference to System.Drawing.Imaging.ImageFormat.
        /// </summary>
        private BitmapFormat GetFormat(SysDrawingImaging.ImageFormat rawFormat)
        {
            if (rawFormat == null) return BitmapFormat.Unknown;

            if (rawFormat.Equals(SysDrawingImaging.ImageFormat.Png)) return BitmapFormat.Png;
            if (rawFormat.Equals(SysDrawingImaging.ImageFormat.Jpeg)) return BitmapFormat.Jpeg;
            if (rawFormat.Equals(SysDrawingImaging.ImageFormat.Bmp)) return BitmapFormat.Bmp;
            if (rawFormat.Equals(SysDrawingImaging.ImageFormat.Gif)) return BitmapFormat.Gif;

            return BitmapFormat.Unknown;
        }

        // <inheritdoc />
        public void Dispose()
        {
            if (this.bmp != null) this.bmp.Dispose();
            this.bmp = null;
            this.Format = BitmapFormat.Unknown;
        }

        /// <summary>
        /// Returns an underlying instance of type System.Drawing.Bitmap or null if it's different type
        /// </summary>
        public T Unwrap<T>() where T : class
        {
            return this.bmp as T;
        }
        
        /// <summary>
        /// Sets bitmap to be contained in this instance.
        /// </summary>
        /// <param name="bmp">shared reference to a valid instance of System.Drawing.Bitmap</param>
        public void Wrap<T>(T bmp) where T : class
        {
            if (this.bmp != null) this.bmp.Dispose();
            this.bmp = bmp as SysDrawing.Bitmap;
            // Format is set before the null check. If the cast fails, bmp is null, Format is
            // Unknown and the previous bitmap is already disposed.
            this.Format = this.GetFormat(this.bmp?.RawFormat);

            if (this.bmp == null) throw new InvalidOperationException(
                $"Image has incorrect format. Use {typeof(SysDrawing.Bitmap).FullName}");
        }

        /// <summary>
        /// A bitmap built with new Bitmap(image) reports a memory raw format, so callers pass the
        /// format they read from the source instead.
        /// </summary>
        private void Wrap<T>(T bmp, BitmapFormat format) where T : class
        {
            if (this.bmp != null) this.bmp.Dispose();
            this.bmp = bmp as SysDrawing.Bitmap;
            this.Format = format;

            if (this.bmp == null) throw new InvalidOperationException(
                $"Image has incorrect format. Use {typeof(SysDrawing.Bitmap).FullName}");
        }

        /// <summary>
        /// Rotates bitmap
        /// </summary>
        /// <param name="degrees">rotation angle in degrees</param>
        public void Rotate(int degrees)
        {
            // This maps any angle, negative ones included, into 0..359. For example, -90 gives
            // (360 + -90) % 360 = 270, and 450 gives 90.
            switch ((360 + degrees % 360)%360)
            {
                case 0: 
                    return;
                // Multiples of 90 rotate in place without resampling. Width and height swap for 90
                // and 270.
                case 90:
                    this.bmp.RotateFlip(SysDrawing.RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                    this.bmp.RotateFlip(SysDrawing.RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    this.bmp.RotateFlip(SysDrawing.RotateFlipType.Rotate270FlipNone);
                    break;
                default:
                    int oldW = this.Width;
                    int oldH = this.Height;
                    SysDrawing.Size rot = this.GetRotatedSize(degrees);
                    using (var rotated = new SysDrawing.Bitmap(rot.Width, rot.Height))
                    {
                        using (var g = SysDrawing.Graphics.FromImage(rotated))
                        {
                            g.InterpolationMode = SysDrawing2D.InterpolationMode.HighQualityBicubic;
                            // The transforms apply to points in reverse order: the old image is
                            // centred on the origin, rotated, then moved to the centre of the new
                            // canvas.
                            g.TranslateTransform(rot.Width / 2f, rot.Height / 2f);
                            g.RotateTransform(degrees);
                            g.TranslateTransform(-oldW / 2f, -oldH / 2f);
                            g.DrawImage(this.bmp, default(SysDrawing.Point));
                        }
                        // rotated uses GDI+ internal format which does not work with every viewer
                        var keptFormat = this.Format;
                        this.CloneToSafeBitmap(rotated);
                        this.Format = keptFormat;
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies underlying bitmap into a managed stream
        /// </summary>
        /// <param name="format">image format to be used</param>
        /// <returns>stream instance where the image is stored</returns>
        public Stream ToStream(BitmapFormat format)
        {
            SysDrawingImaging.ImageFormat imageFormat;

            switch (format)
            {
                case BitmapFormat.Png:
                    imageFormat = SysDrawingImaging.ImageFormat.Png;
                    break;
                case BitmapFormat.Jpeg:
                    imageFormat = SysDrawingImaging.ImageFormat.Jpeg;
                    break;
                case BitmapFormat.Gif:
                    imageFormat = SysDrawingImaging.ImageFormat.Gif;
                    break;
                case BitmapFormat.Bmp:
                    imageFormat = SysDrawingImaging.ImageFormat.Bmp;
                    break;
                default: throw new ArgumentException(
                    $"Requested format is not supported: {format}",
                    nameof(format));
            }

            // The caller owns the returned stream and must dispose it. On any failure it is
            // disposed here before rethrowing.
            var stream = new MemoryStream();
            try
            {
                (this.Unwrap<SysDrawing.Bitmap>() ?? throw new InvalidOperationException("Cannot write an empty bitmap")).Save(stream, imageFormat);
                // Rewound so readers start at the first byte.
                stream.Position = 0;
                return stream;
            }
            catch (Exception)
            {
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Replacement for the Clone() function because the GDI+ objects cannot be cloned
        /// </summary>
        /// <param name="bmp">bitmap to clone</param>
        private void CloneToSafeBitmap(SysDrawing.Bitmap bmp)
        {
            // The format comes from the source, because the copy only reports a memory format.
            var safeFormat = this.GetFormat(bmp.RawFormat);
            this.Wrap(new SysDrawing.Bitmap(bmp), safeFormat);
        }

        // <inheritdoc />
        public void FromStream(Stream memstream)
        {
            var monoRuntimeType = Type.GetType("Mono.Runtime");
            if(monoRuntimeType != null) // Mono bitmap cannot be cloned either
            {
                var bmp = SysDrawing.Image.FromStream(memstream, false);
                // Wrap throws if the decoded image is not a Bitmap.
                this.Wrap(bmp);
            }
            else
            {
                // GDI+ needs the source stream open for a bitmap's lifetime. Copying detaches the
                // result, so memstream is not needed afterwards.
                using (var bmp = new SysDrawing.Bitmap(memstream))
                {
                    this.CloneToSafeBitmap(bmp);
                }
            }
        }

        /// <inheritdoc />
        public BitmapFormat Format { get; private set; } = BitmapFormat.Unknown;
    }
}
