using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Resources;
using TalviMex.Controls;
using TalviMex.Manager;

namespace TalviMex.Viewer
{
	/// <summary>
	/// Sets up the desktop session and the region and file plug-ins for the viewer, and keeps the
	/// starting assembly, whose "temp" resource set holds the embedded worksheet.
	/// </summary>
	public static class ViewerStarter
	{
		private const string ResourceSetName = "temp";

		/// <summary>
		/// The session profile the viewer's worksheet is created with.
		/// </summary>
		internal static SessionProfile Profile { get; private set; }

		private static Assembly startAssembly;
		private static bool compressedResources;

		public static void Init(Assembly assembly, bool compressed)
		{
			startAssembly = assembly;
			compressedResources = compressed;

			// The session manager is one per process; a host that has made it already keeps it.
			if (SessionsManager.Current == null)
				DesktopSessionsManager.Create();
			Profile = SessionsManager.Current.FetchProfile(new SessionOptions(CultureInfo.GetCultureInfo("en-US")));

			PluginsManager.LoadReferenced<TextImpl>();
			PluginsManager.LoadReferenced<MathImpl>();
			PluginsManager.LoadReferenced<AreaImpl>();
			PluginsManager.LoadReferenced<PictureImpl>();
			PluginsManager.LoadReferenced<PlotImpl>();
			PluginsManager.LoadReferenced<TalviMexFileType.TalviMexFileType>();
		}

		/// <summary>
		/// The worksheet embedded in the starting assembly: the entry of the resource set that is
		/// not a library, inflated when the resources are compressed. fileName is its key, whose
		/// extension chooses the file type.
		/// </summary>
		internal static Stream OpenEmbeddedWorksheet(out string fileName)
		{
			ResourceManager resourceManager = new ResourceManager(ResourceSetName, startAssembly);
			ResourceSet resources = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
			foreach (System.Collections.DictionaryEntry entry in resources)
			{
				fileName = (string)entry.Key;
				if (fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
					continue;
				byte[] data = (byte[])entry.Value;
				if (!compressedResources)
					return new MemoryStream(data);
				MemoryStream inflated = new MemoryStream();
				using (DeflateStream deflateStream = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
					deflateStream.CopyTo(inflated);
				inflated.Position = 0;
				return inflated;
			}
			throw new FileNotFoundException(string.Format("No worksheet found in '{0}'.", startAssembly.GetName().Name));
		}
	}
}
