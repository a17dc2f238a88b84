/*
 * Supplies Android platform values plus image, alert and URL helpers to the shared code. Decoded
 * bitmaps are wrapped in AndroidBitmap, and saving unwraps the native bitmap again and compresses
 * it into a stream. Double-click time and scroll bar width are fixed values. Platform is set once
 * in the constructor, while PaperId and PaperSize are never assigned and keep their defaults.
 */
using System;
using TalviMex.Drawing;

namespace TalviMex.Environment
{
    public class AndroidSystemSpecifics : ISystemSpecifics
    {
        public double DoubleClickTime { get { return 500d; } }
        /// <summary>
        /// Touch screens show no scroll bars that take room.
        /// </summary>
        public int ScrollbarWidth { get { return 0; } }
        /// <summary>
        /// With no setter or assignment, this stays 0, and PaperSize stays an empty Size.
        /// </summary>
        public int PaperId { get; }
        public System.Drawing.Size PaperSize { get; }
        public PlatformType Platform { get; }

        public AndroidSystemSpecifics()
        {
            Platform = PlatformType.Android;
        }

        public IBitmap FileToBitmap(string fileName)
        {
            var w = new AndroidBitmap();
            w.Wrap(Android.Graphics.BitmapFactory.DecodeFile(fileName));

            return w;
        }

        public IBitmap StreamToBitmap(System.IO.Stream memstream)
        {
            // Passes false to the two-argument overload, which does not read the flag.
            return StreamToBitmap(memstream, false);
        }

        public IBitmap StreamToBitmap(System.IO.Stream memstream, bool arg)
        {
            var w = new AndroidBitmap();
            // Decodes with default options, and the result is wrapped as returned.
            w.Wrap(Android.Graphics.BitmapFactory.DecodeStream(memstream, null, new Android.Graphics.BitmapFactory.Options()));
            return w;
        }

        public void BitmapToStream(IBitmap bmp, System.IO.Stream ms, BitmapFormat format)
        {
            Android.Graphics.Bitmap.CompressFormat f;
            // Maps the shared enum to Android's compress format, and any other value throws
            // ArgumentException naming it before the stream is touched.
            switch (format)
            {
                case BitmapFormat.Jpeg:
                    f = Android.Graphics.Bitmap.CompressFormat.Jpeg;
                    break;
                case BitmapFormat.Png:
                    f = Android.Graphics.Bitmap.CompressFormat.Png;
                    break;
                case BitmapFormat.Webp:
                    f = Android.Graphics.Bitmap.CompressFormat.Webp;
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} - not supported.", format));
            }
            // Uses a fixed quality of 90, written straight into the caller's stream.
            bmp.Unwrap<Android.Graphics.Bitmap>().Compress(f, 90, ms);
        }

        public IBitmap BitmapFromResources(System.Reflection.Assembly assembly, string resourceName)
        {
            return null;
        }

        public void ShowAlert(string message, string title)
        {
            // The title is not shown, and the message appears as a long toast.
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, Android.Widget.ToastLength.Long).Show();
        }

        public void OpenUrl(string url)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            // NewTask is required because the activity is started from the application context,
            // not an activity.
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
