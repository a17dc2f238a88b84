/*
 * Builds a DTO listing for the enabled plug-ins in GlobalProfile, each with its handled terms
 * rendered through the session profile given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviMex.Manager;

namespace TalviMex.Extensibility.Documentation
{
	/// <summary>
	/// Collects the summaries of the session's enabled plug-ins.
	/// </summary>
	public class PluginDocumentationGenerator
	{
		private readonly SessionProfile sessionProfile;

		public PluginDocumentationGenerator(SessionProfile sessionProfile)
		{
			this.sessionProfile = sessionProfile;
		}

		/// <summary>
		/// An empty list of ids takes every enabled plug-in.
		/// </summary>
		public PluginSummaryArrayDto GenerateSummaries(ICollection<Guid> pluginIds)
		{
			var summaries = new List<PluginSummaryDto>();
			foreach (PluginInfo plugin in GlobalProfile.Plugins)
			{
				// && binds tighter than ||, so disabled plug-ins are always skipped. With a
				// non-empty id list, plug-ins whose public GUID is not in it are skipped too.
				if (!plugin.Enabled || pluginIds.Count > 0 && !pluginIds.Contains(plugin.Info.PublicGuid))
					continue;
				// A plug-in that does not implement IPluginHandleEvaluation gets an empty term
				// array, not null.
				var terms = plugin.Plugin is IPluginHandleEvaluation evaluation
					? evaluation.GetTermsHandled(sessionProfile).Select(ToDto).ToArray()
					: new TermSummaryDto[0];
				summaries.Add(new PluginSummaryDto
				{
					Id = plugin.Info.PublicGuid,
					Title = plugin.Info.Title,
					Version = plugin.Info.Version?.ToString(),
					Terms = terms
				});
			}
			return new PluginSummaryArrayDto { Plugins = summaries.ToArray() };
		}

		private TermSummaryDto ToDto(TermInfo term)
		{
			return new TermSummaryDto
			{
				Name = term.Text,
				Type = term.Type.ToString(),
				Arguments = string.Join(sessionProfile.ArgumentsSeparator.ToString(), term.Arguments.Select(a => a.ToString(sessionProfile))),
				Description = term.Description
			};
		}
	}
}
