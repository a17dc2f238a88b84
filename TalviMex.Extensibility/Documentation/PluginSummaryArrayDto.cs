using System;

namespace TalviMex.Extensibility.Documentation
{
	/// <summary>
	/// Summaries of plug-ins: what each is and the terms it evaluates.
	/// </summary>
	public class PluginSummaryArrayDto
	{
		public PluginSummaryDto[] Plugins { get; set; }
	}

	public class PluginSummaryDto
	{
		public Guid Id { get; set; }
		public string Title { get; set; }
		public string Version { get; set; }
		public TermSummaryDto[] Terms { get; set; }
	}

	public class TermSummaryDto
	{
		public string Name { get; set; }
		public string Type { get; set; }
		public string Arguments { get; set; }
		public string Description { get; set; }
	}
}
