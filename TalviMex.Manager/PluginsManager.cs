/*
 * Registers plugins in GlobalProfile.Plugins and looks them up by public guid.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalviMex.Manager
{
    public sealed class PluginsManager
    {
        /// <summary>
        /// Creates and initializes the plugin, then inserts it at the front of the list.
        /// IsPluginInstalled returns the first match in list order, so it finds this plugin ahead
        /// of any entry with the same guid added earlier.
        /// </summary>
        public static void LoadReferenced<T>() where T : IPlugin, new()
        {
            IPlugin plugin = new T();
            plugin.Initialize();

            PluginInfo item = new PluginInfo(plugin, new AssemblyInfo(Assembly.GetAssembly(typeof(T))), string.Empty, new List<string>());
            GlobalProfile.Plugins.Insert(0, item);
        }

        public static bool IsPluginInstalled(Guid guid, out PluginInfo info)
        {
            foreach (PluginInfo lib in GlobalProfile.Plugins)
            {
                if (guid == lib.Info.PublicGuid)
                {
                    info = lib;
                    return true;
                }
            }

            info = null;
            return false;
        }
    }
}
