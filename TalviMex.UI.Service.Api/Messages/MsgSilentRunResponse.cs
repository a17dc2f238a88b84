/*
 * Reply to a silent-run request, carrying a numeric exit code and result text, plus a readable
 * form of the code for display.
 */
using System;
using System.IO;
using TalviMex.UI.CLI;

namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgSilentRunResponse : ServiceMsg
	{
		public CmdExitCode ExitCode { get; set; }

		public string ExitCodeDetails
		{
			get
			{
				// Formats the code as its number and appends the enum member name when one
				// matches. A value with no named member, such as 999, yields only the number.
				string textCode = String.Format("{0:D}", ExitCode);
				string name = Enum.GetName(typeof(CmdExitCode), ExitCode);
				if (name != null)
				{
					textCode += String.Format(" ({0})", name);
				}
				return textCode;
			}
		}

		public string ResultData { get; set; } = string.Empty;

		public override string MsgTypeId => "silent-run-complete";

		public override object Clone()
		{
			// Returns a copy carrying ExitCode and ResultData.
			return new MsgSilentRunResponse { ExitCode = ExitCode, ResultData = ResultData };
		}

		protected override void ReadBodyField(string name, string value)
		{
			switch (name)
			{
				case "ExitCode":
					ExitCode = (CmdExitCode)Int32.Parse(value);
					break;
				case "ResultData":
					ResultData = value;
					break;
			}
		}

		protected internal override void WriteBody(TextWriter writer)
		{
			// The exit code travels as its decimal number, not its name, so the Int32.Parse in
			// ReadBodyField can read it back.
			ServiceProtocol.WriteMessageField(writer, "ExitCode", ExitCode.ToString("D"));
			ServiceProtocol.WriteMessageField(writer, "ResultData", ResultData);
		}
	}
}
