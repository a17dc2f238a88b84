/*
 * Loads the program's dependent libraries from resources embedded in its own executable and then
 * starts the viewer window. Main registers Resolver on the AppDomain's AssemblyResolve event
 * before anything touches the viewer types, so each library the runtime cannot find is looked up
 * in the resource set "temp" and inflated with Deflate when compressAssemblies is set. Resolver
 * keeps the result in a dictionary keyed by file name, so a library is loaded from bytes only
 * once. All of its work happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Resources;

class Program
{
    /// <summary>
    /// Serializes Resolver, because resolve events can arrive from several threads and they share
    /// the dictionary.
    /// </summary>
    static readonly object locker = new object();

    // compile with compression
    static readonly bool compressAssemblies = Boolean.Parse("True");
    /// <summary>
    /// Maps "Name.dll" to its loaded assembly; a null value marks a name whose load is in progress
    /// or did not produce an assembly.
    /// </summary>
    static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

	[STAThread]
    static void Main(string[] args)
    {
        AppDomain currentDomain = AppDomain.CurrentDomain;
        // Must be registered before StartViewer runs, since the viewer types live in embedded
        // libraries.
        currentDomain.AssemblyResolve += new ResolveEventHandler(Resolver);

		Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        StartViewer();
	}

    // Handles AssemblyResolve event of the CurrentDomain.
    // Returns resolved assemblies. 
    static Assembly Resolver(Object sender, ResolveEventArgs e)
    {
        lock (locker)
        {
            AssemblyName assemblyName = new AssemblyName(e.Name);
            string dllName = assemblyName.Name + ".dll";
            // Satellite resource assemblies are never embedded; returning null lets the runtime
            // handle them itself.
            if (dllName.ToLower().EndsWith(".resources.dll"))
                return null;

            try
            {
                // avoid loading again, if previously loaded
                if (assemblies.ContainsKey(dllName))
                    return assemblies[dllName];

                // The null placeholder goes in first, so a nested request for the same name while
                // loading, or any later request after a failure, returns null at once instead of
                // retrying.
                assemblies.Add(dllName, null);

                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                ResourceManager resourceManager = 
                    new ResourceManager("temp", currentAssembly);

                if (resourceManager == null)
                    MessageBox.Show(String.Format("No Resources found in '{0}'.", currentAssembly.GetName().Name));

                object resourceObject = resourceManager.GetObject(dllName);

                // A library that is not embedded is left to the runtime, which reports it or, for
                // an optional one such as Mono's UI automation bridge, goes on without it.
                if (resourceObject == null)
                    return null;
                
                byte[] assemblyData = (byte[])resourceObject;

                // if assemblies are compressed, decompress them when loading
                if (compressAssemblies)
                {
                    // decompress and load
                    using (MemoryStream decompressed = new MemoryStream())
                    using (MemoryStream compressed = new MemoryStream(assemblyData))
                    using (System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(compressed, System.IO.Compression.CompressionMode.Decompress, true))
                    {
                        int read;
                        byte[] buffer = new byte[1024];
                        // Copies in 1 KB chunks until Read returns 0, since the inflated size is
                        // not stored.
                        while ((read = deflateStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            decompressed.Write(buffer, 0, read);
                        }
                        // Rewinds the stream; reading from the end would copy no bytes.
                        decompressed.Position = 0;

                        assemblyData = new byte[decompressed.Length];
                        decompressed.Read(assemblyData, 0, assemblyData.Length);
                    }
                }

                // Replaces the placeholder so later requests reuse this instance.
                Assembly loadedAssembly = Assembly.Load(assemblyData);
                assemblies[dllName] = loadedAssembly;
                return loadedAssembly;

            }
            catch (Exception)
            {
                // Any failure in lookup, cast, inflation or load is shown to the user and the
                // event gets null.
                MessageBox.Show(String.Format("Unhandled exception while loading: '{0}'.", dllName));
            }

            return null;
        }
    }

    static void StartViewer()
    {
        // Receives the same assembly and compression flag that Resolver uses.
        TalviMex.Viewer.ViewerStarter.Init(Assembly.GetExecutingAssembly(), compressAssemblies);
        Application.Run(new TalviMex.Viewer.Viewer(
			string.Empty, 
			Boolean.Parse("True"),
			Boolean.Parse("True"),
			Boolean.Parse("False"),
			"",
			null));
    }
}
