/*
 * Registers the text region with the host as a plugin. It supplies the region's tag name and type,
 * a menu button that creates an empty region, the clipboard formats the region accepts and a
 * handler for dropped .txt files. Initialize picks the clipboard formats from the static
 * IsHtmlSupported flag, so that flag has to be set before initialization.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Drawing;
    using TalviMex.Manager;

    public class TextImpl : IPluginCustomRegion, IPlugin, IDisposable
    {
        private DragAndDropFileType[] dragAndDropFileTypes;
        private string[] supportedClipboardFormats;

        /// <summary>
        /// Read only in Initialize; changing it afterwards leaves the formats already chosen.
        /// </summary>
        internal static bool IsHtmlSupported;

        string IPluginCustomRegion.TagName
        {
            get { return "text"; }
        }

        Type IPluginCustomRegion.RegionType
        {
            get { return typeof(TextRegion); }
        }

        MenuButton[] IPluginCustomRegion.GetMenuItems(SessionProfile sessionProfile)
        {
            const string TEXT = "TextRegion.Resources.text.png";
            MenuButton item1 = new MenuButton(sessionProfile.CurrentLanguage.StringsGUI[75], InsertNewText);
            item1.ShortcutKeyDisplayString = "\"";
            item1.Behavior = MenuButtonBehavior.IsActiveOnChange;
            item1.Icon = SessionsManager.Current.Specifics.BitmapFromResources(GlobalProfile.GetAssembly<TextImpl>(), TEXT);
            item1.Index = 0x40000063;
            return new MenuButton[] { item1 };
        }

        string[] IPluginCustomRegion.SupportedClipboardFormats
        {
            get { return supportedClipboardFormats; }
        }

        RegionBase IPluginCustomRegion.CreateNew(SessionProfile sessionProfile)
        {
            return new TextRegion(sessionProfile);
        }

        /// <summary>
        /// The new region is handed back through args.CurrentRegion rather than returned.
        /// </summary>
        private void InsertNewText(MenuButtonArgs args)
        {
            TextRegion region = new TextRegion(args.SessionProfile);
            args.CurrentRegion = region;
        }

        /// <summary>
        /// Reads the dropped file as UTF-8 and passes the text to the region through OnCommandSend.
        /// On any exception, the message is shown in an alert and the region is still returned as
        /// it stands.
        /// </summary>
        private RegionBase InsertTextFromFile(SessionProfile sessionProfile, string args)
        {
            TextRegion region = new TextRegion(sessionProfile);
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(args, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] buffer = new byte[stream.Length];
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding(true);
                    string text = string.Empty;
                    while (stream.Read(buffer, 0, buffer.Length) > 0)
                    {
                        text += encoding.GetString(buffer, 0, buffer.Length);
                    }

                    region.OnCommandSend(text);
                }
            }
            catch (Exception ex)
            {
                AlertBox.Show(ex.Message);
            }

            return region;
        }

        void IPlugin.Initialize()
        {
            if (IsHtmlSupported)
            {
                supportedClipboardFormats = new string[] { ContentFormats.UnicodeText, ContentFormats.Html };
            }
            else
            {
                supportedClipboardFormats = new string[] { ContentFormats.UnicodeText };
            }

            dragAndDropFileTypes = new DragAndDropFileType[] { new DragAndDropFileType(new string[] { ".txt" }, InsertTextFromFile) };
        }

        void IDisposable.Dispose()
        {
        }
    }
}
