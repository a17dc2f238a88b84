using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager
{
    /// <summary>
    /// Loads a program's plug-ins into GlobalProfile.Plugins and removes them again: first the
    /// plug-in classes built into the program assembly, then the plug-in assemblies of the
    /// extensions folder. Each class or assembly raises one event, and the load ends with
    /// AllPluginsLoaded.
    /// </summary>
    internal class ProgramPlugins
    {
        private static readonly ILogger log = new Logger(typeof(ProgramPlugins).FullName);

        /// <summary>
        /// The plug-in classes built into the program, in load order.
        /// </summary>
        private static readonly string[] BuiltInClassNames =
        {
            "TalviMex.Controls.TextImpl",
            "TalviMex.Controls.MathImpl",
            "TalviMex.Controls.AreaImpl",
            "TalviMex.Controls.PictureImpl",
            "TalviMex.Controls.PlotImpl",
            "TalviMexFileType.TalviMexFileType",
        };

        private readonly IRuntimeAppEnv appEnv;
        private readonly List<PluginInfo> loaded = new List<PluginInfo>();
        private int numLoaded, numFailed, numSkipped;

        public ProgramPlugins(IRuntimeAppEnv appEnv)
        {
            this.appEnv = appEnv;
        }

        public void Load(PluginLoadBehavior behavior)
        {
            var watch = Stopwatch.StartNew();
            Assembly program = typeof(ProgramPlugins).Assembly;
            foreach (string className in BuiltInClassNames)
                LoadBuiltIn(program, className);

            if (Directory.Exists(appEnv.ExtensionsDirectory))
            {
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                try
                {
                    foreach (string file in Directory.GetFiles(appEnv.ExtensionsDirectory, "*.dll"))
                    {
                        if ((behavior & PluginLoadBehavior.Standard) != 0)
                        {
                            numSkipped++;
                            appEnv.PluginLoadEvents.RaisePluginSkipped(new PluginEventArgs(true, ReadMeta(file)));
                        }
                        else
                        {
                            LoadExtension(file);
                        }
                    }
                }
                finally
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
                }
            }

            appEnv.PluginLoadEvents.RaiseAllPluginsLoaded(new AllPluginsLoadedEventArgs(numLoaded, numFailed, numSkipped, 0, watch.Elapsed));
        }

        /// <summary>
        /// Registers the class the way PluginsManager.LoadReferenced does. A class missing from
        /// the program, or one that fails to initialize, counts as failed.
        /// </summary>
        private void LoadBuiltIn(Assembly program, string className)
        {
            var meta = new PluginMeta(className.Substring(className.LastIndexOf('.') + 1), program.GetName().Version);
            var watch = Stopwatch.StartNew();
            Type type = program.GetType(className);
            if (type == null)
            {
                Fail(false, meta, new[] { "Class " + className + " is not found in " + program.GetName().Name });
                return;
            }
            try
            {
                typeof(PluginsManager).GetMethod("LoadReferenced").MakeGenericMethod(type).Invoke(null, null);
            }
            catch (Exception ex)
            {
                Fail(false, meta, new[] { (ex.InnerException ?? ex).Message });
                return;
            }
            PluginInfo info = GlobalProfile.Plugins[0];
            loaded.Add(info);
            numLoaded++;
            // All built-in classes share the program assembly, so each is shown by its class name.
            appEnv.PluginLoadEvents.RaisePluginLoaded(new PluginLoadedEventArgs(false, meta,
                new AssemblyInfo(meta.FileNameWithoutExtension, info.Info.Version, info.Info.PublicGuid), watch.Elapsed));
        }

        /// <summary>
        /// Creates and registers every public IPlugin class of the assembly that has a constructor
        /// without parameters. An assembly without such a class is not a plug-in and raises no
        /// event.
        /// </summary>
        private void LoadExtension(string file)
        {
            PluginMeta meta = ReadMeta(file);
            var watch = Stopwatch.StartNew();
            var infos = new List<PluginInfo>();
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(file);
                var types = assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract
                    && typeof(IPlugin).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
                foreach (Type type in types)
                {
                    var plugin = (IPlugin)Activator.CreateInstance(type);
                    plugin.Initialize();
                    infos.Add(new PluginInfo(plugin, new AssemblyInfo(assembly), file, new List<string>()));
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                Fail(true, meta, ex.LoaderExceptions.Select(e => e.Message));
                return;
            }
            catch (Exception ex)
            {
                Fail(true, meta, new[] { (ex.InnerException ?? ex).Message });
                return;
            }
            if (infos.Count == 0)
                return;
            GlobalProfile.Plugins.AddRange(infos);
            loaded.AddRange(infos);
            numLoaded++;
            appEnv.PluginLoadEvents.RaisePluginLoaded(new PluginLoadedEventArgs(true, meta, new AssemblyInfo(assembly), watch.Elapsed));
        }

        private void Fail(bool isUser, PluginMeta meta, IEnumerable<string> errors)
        {
            numFailed++;
            var componentInfo = new ComponentInfo(errors);
            log.ErrorFormat("Plug-in {0} failed to load: {1}", meta.FileNameWithoutExtension, componentInfo.GetErrors());
            appEnv.PluginLoadEvents.RaisePluginLoadFailed(new PluginLoadFailedEventArgs(isUser, meta, componentInfo));
        }

        /// <summary>
        /// A file that is not an assembly gets version 0.0.
        /// </summary>
        private static PluginMeta ReadMeta(string file)
        {
            Version version;
            try
            {
                version = AssemblyName.GetAssemblyName(file).Version;
            }
            catch (Exception)
            {
                version = new Version(0, 0);
            }
            return new PluginMeta(Path.GetFileNameWithoutExtension(file), version);
        }

        /// <summary>
        /// A dependency the runtime did not find beside the plug-in is looked for in the
        /// extensions folder by its simple name.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            string path = Path.Combine(appEnv.ExtensionsDirectory, name.Name + ".dll");
            Assembly assembly = File.Exists(path) ? Assembly.LoadFrom(path) : null;
            appEnv.PluginLoadEvents.RaiseAssemblyResolved(new AssemblyResolvedEventArgs(name, new AssemblyResolveResult(assembly)));
            return assembly;
        }

        /// <summary>
        /// Takes the loaded plug-ins out of GlobalProfile.Plugins and disposes those that are
        /// disposable.
        /// </summary>
        public void Unload()
        {
            foreach (PluginInfo info in loaded)
            {
                GlobalProfile.Plugins.Remove(info);
                (info.Plugin as IDisposable)?.Dispose();
            }
            loaded.Clear();
        }
    }
}
