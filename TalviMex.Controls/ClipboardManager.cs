using System;
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
using System.IO;
using System.Linq;

namespace TalviMex.Controls
{
    /// <summary>
    /// ClipboardManager.
    /// </summary>
    public abstract class ClipboardManager : IClipboardManager
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether it contains one or more formats of regions.
        /// </summary>
        /// <returns>True if the current contents of the clipboard is an object;
        /// otherwise, false.</returns>
        public abstract bool Contains(params string[] formats);

        /// <summary>
        /// Gets a clipboard object.
        /// </summary>
        /// <returns>Clipboard object.</returns>
        public abstract object GetData(string format);

        protected string[] SupportedClipboardFormats {
            get {
                // The two built-in formats come first; formats from enabled plugins are added
                // after them, without duplicates, and a plugin that returns null adds nothing.
                var slist = new List<string> { "ByteArray", "MemoryStream" };
                foreach (var custPlug in Worksheet.CustomRegionPlugins) {
                    if (!custPlug.Enabled)
                        continue;
                    var formats = ((IPluginCustomRegion)custPlug.Plugin).SupportedClipboardFormats;
                    if (formats == null)
                        continue;
                    foreach (var format in formats) {
                        if (!slist.Contains(format))
                            slist.Add(format);
                    }
                }
                return slist.ToArray();
            }
            
        }

        /// <summary>
        /// Gets a value indicating whether the clipboard contains any of the supported formats.
        /// </summary>
        public bool ContainsAny {
            get {
                return Contains(SupportedClipboardFormats);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets regions from the clipboard.
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        public void GetRegions(Worksheet worksheet)
        {
            var context = new FileContext(worksheet.SessionProfile, "*.sm") {
                RequestType = FileRequestType.SandboxedObjects };
            MemoryStream ms;
            // Raw bytes are preferred; otherwise the data is taken to be a memory stream, and the
            // cast fails on any other type.
            if (Contains("ByteArray")) {
                ms = new MemoryStream((byte[])GetData("ByteArray"));
            }
            else {
                ms = (MemoryStream)GetData("MemoryStream");
            }
            // The stream is disposed after loading whichever format it came from.
            using (ms) {
                DataFiles.OpenFileType(ms, worksheet, context);
            }
        }
        private IBitmap GenerateBitmap(Worksheet worksheet)
        {
            var bb = worksheet.GetRegionsBounds(true, Consts.MaxRegionHeight);
            // The preview is drawn at twice the worksheet size, and two extra pixels leave room
            // for the one-pixel offset on each side.
            int dpiScale = 2;
            var bmp = TalviMex.Drawing.Graphics.Specifics.CreateBitmap(bb.Width * dpiScale + 2, bb.Height * dpiScale + 2);
            var g = TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(bmp);
            try {
                g.Scale(dpiScale);
                g.Clear(Color.White);
                using (var regs = worksheet.RegionsManager.GetEnumerator()) {
                    regs.FilterInvisible = true;
                    while (regs.MoveNext()) {
                        if (regs.Selected || regs.Current.Focused) {
                            int l = regs.Current.Location.X - bb.Left;
                            // Offsets are relative to the selection bounds; the collapsed height
                            // is subtracted so the region is drawn where it sits on the sheet.
                            int t = regs.Current.Location.Y - regs.CollapsedHeight - bb.Top;
                            // Once a region starts to the right of the bounds no later one is
                            // drawn, so the loop stops.
                            if (l > bb.Width)
                                break;
                            // A region below the bounds is skipped without drawing, but the loop
                            // goes on because later regions may still fall inside.
                            if (t > bb.Height)
                                // we must still continue to skip heavy regions
                                continue;
                            // The one-pixel shift matches the extra border added to the bitmap
                            // size.
                            regs.Current.DrawToBitmap(g, new Point(l + 1, t + 1));
                        }
                    }
                }
                return bmp;
            } finally {
                if (g != null)
                    g.Dispose();
            }
        }

        /// <summary>
        /// Sets regions to the clipboard.
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        public void SetRegions(Worksheet worksheet)
        {
            var context = new FileContext(worksheet.SessionProfile, "*.sm") {
                RequestType = FileRequestType.SandboxedObjects, LockedSource = true };
            using (var ms = new MemoryStream()) {
                DataFiles.SaveFileType(ms, worksheet, context);
                // The stream is rewound after saving, and the serialized bytes go out with a
                // bitmap preview.
                ms.Position = 0;
                var objects = new object[] { ms.ToArray(), GenerateBitmap(worksheet) };
                // Formats must line up by index with the objects array.
                var formats = new[] { "ByteArray", ContentFormats.Bitmap };
                SetData(objects, formats);
            }
        }

        /// <summary>
        /// Sets data to the clipboard.
        /// </summary>
        /// <param name="obj">Data.</param>
        /// <param name="format">Format.</param>
        public void SetData(object obj, string format)
        {
            // Wraps a single item so it goes through the same array path.
            SetData(new [] { obj }, new [] { format });
        }

        /// <summary>
        /// Sets data to the clipboard.
        /// </summary>
        /// <param name="obj">Data.</param>
        /// <param name="format">Format.</param>
        public abstract void SetData(object[] obj, string[] format);
        
        #endregion
    }
}
