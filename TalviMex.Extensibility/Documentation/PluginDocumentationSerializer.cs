using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TalviMex.Extensibility.Documentation
{
	/// <summary>
	/// Writes plug-in summaries as XML, the same document to each file.
	/// </summary>
	public class PluginDocumentationSerializer
	{
		public void WriteToFiles(PluginSummaryArrayDto summaries, IEnumerable<string> files)
		{
			var serializer = new XmlSerializer(typeof(PluginSummaryArrayDto));
			foreach (string file in files)
			{
				using (var stream = File.Create(file))
					serializer.Serialize(stream, summaries);
			}
		}
	}
}
