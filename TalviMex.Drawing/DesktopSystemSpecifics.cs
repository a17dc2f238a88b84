using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SysDrawing = System.Drawing;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Desktop services: bitmaps through GDI+, alerts as message boxes, links in the browser.
    /// </summary>
    public class DesktopSystemSpecifics : ISystemSpecifics
    {
        public int ScrollbarWidth => SystemInformation.VerticalScrollBarWidth;

        /// <summary>
        /// Letter paper, in hundredths of an inch.
        /// </summary>
        public int PaperId => 1;

        public SysDrawing.Size PaperSize => new SysDrawing.Size(850, 1100);

        public PlatformType Platform => PlatformType.Desktop;

        public double DoubleClickTime => SystemInformation.DoubleClickTime;

        public IBitmap FileToBitmap(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return StreamToBitmap(stream);
        }

        public IBitmap StreamToBitmap(Stream memstream)
        {
            var bmp = new DesktopBitmap();
            bmp.FromStream(memstream);
            return bmp;
        }

        /// <summary>
        /// The flag is not used on the desktop.
        /// </summary>
        public IBitmap StreamToBitmap(Stream memstream, bool arg)
        {
            return StreamToBitmap(memstream);
        }

        public void BitmapToStream(IBitmap bmp, Stream ms, BitmapFormat format)
        {
            using (var stream = ((DesktopBitmap)bmp).ToStream(format))
                stream.CopyTo(ms);
        }

        /// <summary>
        /// Null when the assembly has no such resource.
        /// </summary>
        public IBitmap BitmapFromResources(Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
                return stream == null ? null : StreamToBitmap(stream);
        }

        public void ShowAlert(string message, string title)
        {
            MessageBox.Show(message, title);
        }

        public void OpenUrl(string url)
        {
            Process.Start(url);
        }
    }
}
