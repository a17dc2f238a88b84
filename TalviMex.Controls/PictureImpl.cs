/*
 * Registers the "picture" tag as a custom region type backed by PictureRegion, and builds the menu
 * entry that inserts a picture. A picture can come from base64 content handed back with the menu
 * callback, from a path picked in the file dialog, or from a dropped image file. Initialize fills
 * the clipboard-format and drag-and-drop tables, so SupportedClipboardFormats returns null until
 * it has run. Dispose releases nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.Drawing;

namespace TalviMex.Controls
{
    public class PictureImpl: IPluginCustomRegion, TalviMex.Manager.IPlugin, IDisposable
    {

        #region IPluginCustomRegion Members

        string[] TalviMex.Controls.IPluginCustomRegion.SupportedClipboardFormats {
            get {
                return supportedClipboardFormats;
            }
        }

        string IPluginCustomRegion.TagName {
            get {
                return "picture";
            }
        }

        Type IPluginCustomRegion.RegionType {
            get {
                return typeof(PictureRegion);
            }
        }

        /// <summary>
        /// Returns one top-level image button with a single child; the child opens a file dialog
        /// limited to image extensions and reports the choice to BrowseAndInsertPictureFromFile.
        /// </summary>
        MenuButton[] IPluginCustomRegion.GetMenuItems(SessionProfile sessionProfile) {
            MenuButton imageButton = new MenuButton(sessionProfile.CurrentLanguage.StringsGUI[81]);

            MenuButton fromFile = new MenuButton(sessionProfile.CurrentLanguage.StringsGUI[83] + "...",
                this.BrowseAndInsertPictureFromFile) {
                Behavior = MenuButtonBehavior.DialogButton,
                OpenFileFilter = "All image files|*.bmp;*.gif;*.jpeg;*.jpg;*.jpe;*.png;*.ico|" +
                                    "Bitmap files|*.bmp|GIF files|*.gif|JPEG files|*.jpeg;*.jpg;*.jpe|PNG files|*.png|Icon files|*.ico",
                Icon = SessionsManager.Current.Specifics.BitmapFromResources(GlobalProfile.GetAssembly<PictureImpl>(), "PictureRegion.Resources.inline_image.png")
            };

            imageButton.AppendChild(fromFile);

            return new MenuButton[] { imageButton };
        }

        RegionBase TalviMex.Controls.IPluginCustomRegion.CreateNew(SessionProfile sessionProfile) {
            return new PictureRegion(sessionProfile);
        }

        /// <summary>
        /// Base64 content takes precedence over a dialog path. If neither is usable, for example an
        /// empty path or a file that no longer exists, args.CurrentRegion is left as it was.
        /// </summary>
        void BrowseAndInsertPictureFromFile(MenuButtonArgs args) {
            if (!string.IsNullOrEmpty(args.Content)) {

                // Malformed base64 makes FromBase64String throw here; this method does not catch
                // it.
                byte[] arr = Convert.FromBase64String(args.Content);
                using (MemoryStream fileStream = new MemoryStream(arr, 0, arr.Length)) {
                    // The stream already wraps the array; the write leaves the position at the end,
                    // so the stream is rewound before decoding.
                    fileStream.Write(arr, 0, arr.Length);
                    fileStream.Position = 0;

                    IBitmap image = SessionsManager.Current.Specifics.StreamToBitmap(fileStream, true);

                    PictureRegion result = new PictureRegion(args.SessionProfile);
                    // Passing true sizes the region to the bitmap plus 8 pixels, so a 100x50 image
                    // gives a 108x58 region.
                    result.LoadImageBitmap(image, true);

                    args.CurrentRegion = result;
                }
            }
            else if (!string.IsNullOrEmpty(args.DialogPath) && File.Exists(args.DialogPath)) {
                args.CurrentRegion = this.InsertPictureFromFile(args.SessionProfile, args.DialogPath);
            }
        }

        /// <summary>
        /// Also serves as the drag-and-drop action. A failed load is not rethrown: the caller still
        /// gets a region holding the blank white picture its constructor made, and the error text
        /// is shown only outside web applications.
        /// </summary>
        PictureRegion InsertPictureFromFile(SessionProfile sessionProfile, string args) {
            PictureRegion pr = new PictureRegion(sessionProfile);
            try {
                pr.LoadImage(args);
            }
            catch (Exception ex) {
                if (!GlobalProfile.IsWebApplication) {
                    AlertBox.Show(ex.Message);
                }
            }
            return pr;
        }

        private string[] supportedClipboardFormats;
        private DragAndDropFileType[] dragAndDropFileTypes;

        #endregion

        #region IPlugin Members

        void TalviMex.Manager.IPlugin.Initialize() {
            this.supportedClipboardFormats = new string[] { ContentFormats.Bitmap };
            
            // Any of the listed extensions on a dropped file routes to InsertPictureFromFile, the
            // same loader the dialog path uses.
            this.dragAndDropFileTypes = new DragAndDropFileType[] { 
                new DragAndDropFileType(
                    new string[] { ".png", ".bmp", ".gif", ".jpg", ".jpeg", ".jpe", ".ico" },
                    new DragAndDropAction(InsertPictureFromFile)
                )
            };
        }

        #endregion

        #region IDisposable Members

        void IDisposable.Dispose() {
        }

        #endregion
    }
}
