/*
 * Serves session files from the app's packaged assets. Create must run first. It installs the new
 * instance as the shared current manager with Android system specifics, sets the Android drawing
 * specifics, then reloads languages. Both file lookups go through the stored asset manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;
using TalviMex.Manager;
using TalviMex.Drawing;

namespace TalviMex.Environment
{
    public class SessionsManagerAssets : SessionsManager
    {
        public AssetManager Assets
        {
            get;
            private set;
        }

        private SessionsManagerAssets(AssetManager assets) : base(new AndroidSystemSpecifics())
        {
            Assets = assets;
        }

        public static void Create(AssetManager assets)
        {
            Current = new SessionsManagerAssets(assets);
            Graphics.Specifics = new AndroidDrawingSpecifics();
            ReloadLanguages();
        }

        protected override List<string> GetFilesByType(string type, string extension, FileOrigins fileOrigins)
        {
            var list = new List<string>();
            // Lists only the asset root and keeps names ending in the extension, ignoring type and
            // origin.
            foreach (string f in Assets.List(string.Empty))
            {
                if (f.EndsWith(extension))
                    list.Add(f);
            }
            return list;
        }

        public override Stream GetFileByName(string fileName)
        {
            // The caller owns the returned asset stream and must dispose it.
            return Assets.Open(fileName);
        }
    }
}
