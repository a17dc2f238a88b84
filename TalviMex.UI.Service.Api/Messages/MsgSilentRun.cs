/*
 * Request message carrying a command line and optional initial data as two text fields.
 */
using System.IO;

namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgSilentRun : ServiceMsg
	{
		public string CommandLine { get; set; } = string.Empty;

		/// <summary>
		/// Null by default. WriteBody then sends only the field name, which ReadBodyField turns
		/// back into null, so null survives a round trip.
		/// </summary>
		public string InitialData { get; set; }
		
		public override string MsgTypeId => "silent-run";

		public override object Clone()
		{
			return new MsgSilentRun
			{
				CommandLine = this.CommandLine,
				InitialData = this.InitialData
			};
		}

		protected override void ReadBodyField(string name, string value)
		{
			switch (name)
			{
				case "CommandLine":
					CommandLine = value;
					break;
				case "InitialData":
					InitialData = value;
					break;
			}
		}

		protected internal override void WriteBody(TextWriter writer)
		{
			ServiceProtocol.WriteMessageField(writer, "CommandLine", CommandLine);
			ServiceProtocol.WriteMessageField(writer, "InitialData", InitialData);
		}
	}
}
