/*
 * Connects the app's clipboard abstraction to the Android system clipboard, handling only plain
 * text. Contains and GetData read the primary clip through the activity given to the constructor.
 * SetData writes through the application context and uses the older text clipboard on API levels
 * below 11. SetData takes the first element of the object array as a string, and GetData returns
 * the first clip item's text or null.
 */
using System;
using TalviMex.Controls;
using TalviMex.Manager;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.App;

namespace TalviMex.Environment
{
    public class AndroidClipboard : TalviMex.Controls.ClipboardManager
    {
        private readonly Android.App.Activity sheet;

        public AndroidClipboard(Activity sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// Returns true only if the formats include the unicode text format and the current clip is
        /// described as text/plain, so an empty format list gives false.
        /// </summary>
        public override bool Contains(params string[] formats)
        {
            var supportUnicode = false;

            foreach (string f in formats)
            {
                if (f == ContentFormats.UnicodeText)
                {
                    supportUnicode = true;
                }
            }

            if (!supportUnicode)
            {
                return false;
            }

            var clipboard = (Android.Content.ClipboardManager)sheet.GetSystemService(Context.ClipboardService);
            return (clipboard.HasPrimaryClip && clipboard.PrimaryClipDescription.HasMimeType("text/plain"));
        }

        public override void SetData(object[] obj, string[] format)
        {
            // API levels below 11 use the older text clipboard's Text property.
            if ((int)Build.VERSION.SdkInt < 11)
            { 
                var clipboard = (Android.Text.ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
                // Only obj[0] is written and must cast to string, and the format array is not
                // read.
                clipboard.Text = (string)obj[0];
            }
            else
            {
                var clipboard = (Android.Content.ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
                clipboard.PrimaryClip = ClipData.NewPlainText(string.Empty, (string)obj[0]);
            }
        }

        public override object GetData(string format)
        {
            object data = null;
            if (format == ContentFormats.UnicodeText)
            {
                var clipboard = (Android.Content.ClipboardManager)sheet.GetSystemService(Context.ClipboardService);
                if (clipboard.HasPrimaryClip && clipboard.PrimaryClipDescription.HasMimeType("text/plain"))
                {
                    // Only the first clip item is read, and other formats return null.
                    data = clipboard.PrimaryClip.GetItemAt(0).Text;
                }
            }

            return data;
        }
    }
}
