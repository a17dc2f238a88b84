using System;
using System.Collections.Generic;
using System.IO;
using TalviMex.Drawing;

namespace TalviMex.Manager
{
    /// <summary>
    /// Sessions of the desktop programs. Built-in files are read from the data folder next to the
    /// application, custom ones from the settings folder, each kind in its own sub-folder.
    /// </summary>
    public class DesktopSessionsManager : SessionsManager
    {
        public const string DataFolder = "data";

        private DesktopSessionsManager() : base(new DesktopSystemSpecifics())
        {
        }

        public static void Create()
        {
            // Current must be assigned before languages are reloaded, since the reload runs
            // through the current manager.
            Current = new DesktopSessionsManager();
            ReloadLanguages();
        }

        protected override List<string> GetFilesByType(string type, string extension, FileOrigins fileOrigins)
        {
            var list = new List<string>();
            if ((fileOrigins & FileOrigins.BuiltIn) != 0)
                AddFiles(list, Path.Combine(GlobalProfile.ApplicationPath, DataFolder, type), extension);
            if ((fileOrigins & FileOrigins.Custom) != 0)
                AddFiles(list, Path.Combine(GlobalProfile.SettingsDirectory, type), extension);
            return list;
        }

        private static void AddFiles(List<string> list, string folder, string extension)
        {
            if (Directory.Exists(folder))
                list.AddRange(Directory.GetFiles(folder, "*" + extension));
        }

        public override Stream GetFileByName(string fileName)
        {
            return File.OpenRead(fileName);
        }
    }
}
