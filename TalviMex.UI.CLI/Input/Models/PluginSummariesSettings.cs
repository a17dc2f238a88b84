/*
 * Parses a comma-separated list of plugin ids, each through the Guid constructor, which throws on
 * malformed text, and a semicolon-separated list of output files. Empty entries are dropped, so a
 * trailing separator adds nothing.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.UI.CLI.Input.Models
{
	public class PluginSummariesSettings
	{
		public ICollection<Guid> PluginIds { get; }
		public IEnumerable<string> OutputFiles { get; }


		public PluginSummariesSettings(ISilentModeCommandLine commandLine)
		{
			string[] pluginIds = commandLine.GetOption(SilentModeArgs.PluginSummariesOptions.PluginIds).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			Guid[] guidIds = new Guid[pluginIds.Length];
			for (int i = 0; i < pluginIds.Length; ++i)
			{
				guidIds[i] = new Guid(pluginIds[i]);
			}
			PluginIds = guidIds;

			OutputFiles = commandLine.Parsed.ValueOf(SilentModeArgs.PluginSummaries).Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
