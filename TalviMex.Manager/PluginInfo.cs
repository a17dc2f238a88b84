using System;
using System.Collections.Generic;
using System.Linq;

namespace TalviMex.Manager
{
	/// <summary>
	/// One plugin description.
	/// </summary>
	public sealed class PluginInfo : System.IComparable
	{
		/// <summary>
		/// Plugin object.
		/// </summary>
		public IPlugin Plugin { get; private set; }

		/// <summary>
		/// Plugin <see cref="AssemblyInfo"/>.
		/// </summary>
		public AssemblyInfo Info { get; private set; }

		private string location;
		/// <summary>
		/// Plugin path.
		/// </summary>
		private string Location
		{
			set { location = value; }
		}

		private List<string> references;
		/// <summary>
		/// Plugin references.
		/// </summary>
		private List<string> References
		{
			set { references = value; }
		}

		/// <summary>
		/// If <value>true</value> then plugin functions are enabled.
		/// </summary>
		public bool Enabled { get; set; }
		
		/// <summary>
		/// Creation of plugin description.
		/// </summary>
		/// <param name="plugin">An object that is created from this plugin class.</param>
		/// <param name="info">Assembly information.</param>
		/// <param name="location">File with an assembly.</param>
		/// <param name="references">File of an assembly with referenced DLLs.</param>
		public PluginInfo(IPlugin plugin, AssemblyInfo info, string location, List<string> references)
		{
			this.Plugin = plugin;
			this.Info = info;
			this.Location = location;
			this.References = references;
			
			// A new description starts enabled, so its functions are available until switched off.
			this.Enabled = true;
		}

		/// <summary>
		/// String representation.
		/// </summary>
		public override string ToString()
		{
			// This text is also the sort key. Example: title "Solver" and version "1.2" give
			// "Solver (1.2)".
			return string.Format("{0} ({1})", this.Info.Title, this.Info.Version);
		}

		/// <summary>
		/// Orders by display text, so by title, then version text; null sorts first and any other
		/// type throws.
		/// </summary>
		int IComparable.CompareTo(object obj) 
		{
			if (obj == null) 
				return 1;

			PluginInfo otherPluginInfo = obj as PluginInfo;

			if (otherPluginInfo  != null)
			{
				// This string comparison follows the current culture.
				return this.ToString().CompareTo(otherPluginInfo .ToString());
			}
			else
				throw new ArgumentException("Incorrect object type.");
		}
	}
}
