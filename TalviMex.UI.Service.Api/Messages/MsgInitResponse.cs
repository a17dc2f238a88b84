/*
 * Reply to an init message, carrying the service process id and version as two text fields.
 */
using System;
using System.IO;

namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgInitResponse : ServiceMsg
	{
		public int ProcessId { get; set; }
		public Version Version { get; set; }

		public override string MsgTypeId => "init-complete";

		public override object Clone()
		{
			return new MsgInitResponse
			{
				ProcessId = this.ProcessId,
				Version = this.Version
			};
		}

		protected override void ReadBodyField(string name, string value)
		{
			switch (name)
			{
				case "ProcessId":
					// Int32.Parse throws on a missing or non-numeric value, so a bare ProcessId
					// field or text like abc is not accepted.
					ProcessId = Int32.Parse(value);
					break;
				case "Version":
					// A Version written as null goes out as a bare field name and reads back as
					// null; otherwise text such as 1.2.3 is parsed.
					Version = (value == null) ? null : new Version(value);
					break;
			}
		}

		protected internal override void WriteBody(TextWriter writer)
		{
			ServiceProtocol.WriteMessageField(writer, "ProcessId", ProcessId.ToString());
			ServiceProtocol.WriteMessageField(writer, "Version", Version?.ToString());
		}
	}
}
