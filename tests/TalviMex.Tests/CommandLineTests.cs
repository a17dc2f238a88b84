/*
 * Checks ServiceCommandLine's parsing of the service options (known options, values, unknown and
 * repeated ones, missing or out-of-range ports), CmdLine's quoting round trip, and the help text
 * that ServiceArgs formats.
 */
using System;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.UI.Service.Api;
using Xunit;

namespace TalviMex.Tests
{
	public class CommandLineTests
	{
		[Fact]
		public void ParsesKnownOptionsAndValues()
		{
			// Both a single and a double dash are accepted before an option name.
			var cmd = new ServiceCommandLine(new[] { "-port", "5000", "--stop" });
			Assert.Equal(5000, cmd.TcpPort);
			Assert.True(cmd.IsStopRequested);
			Assert.False(cmd.ShowHelp);
			Assert.Equal(0, cmd.Parsed.Paths.Count);
		}

		[Fact]
		public void UnknownOptionBecomesAnUnresolvedPath()
		{
			// An option that is not known is kept as a path and counted as unresolved.
			var cmd = new ServiceCommandLine(new[] { "-port", "5000", "-bogus" });
			Assert.Equal(1, cmd.Parsed.NumUnresolvedPaths);
			Assert.Equal("-bogus", cmd.Parsed.Paths[0].Value);
		}

		[Fact]
		public void RepeatedOptionThrows()
		{
			// "-port" and "--port" name the same option, so giving it twice throws.
			Assert.Throws<InvalidOperationException>(() => new ServiceCommandLine("-port 1 --port 2"));
		}

		[Fact]
		public void MissingOrInvalidValueGivesNoPort()
		{
			var missing = new ServiceCommandLine(new[] { "-port" });
			Assert.False(missing.Parsed.Exists(ServiceArgs.Port));
			Assert.Null(missing.TcpPort);
			// 70000 lies above the highest TCP port, 65535, so no port is set.
			Assert.Null(new ServiceCommandLine(new[] { "-port", "70000" }).TcpPort);
		}

		[Fact]
		public void ParseStringAndBuildStringRoundTripQuotedArguments()
		{
			// An empty argument, an embedded quote and a trailing backslash are each cases that
			// quoting must keep intact on the way back.
			var args = new[] { "a b", "", "c\"d", "e\\" };
			var text = CmdLine.BuildString(args);
			Assert.Equal(args, CmdLine.ParseString(text));
		}

		[Fact]
		public void HelpTextListsEachOption()
		{
			var output = new TextOutToString();
			ServiceArgs.All().FormatHelpText(new TextOut(output).Flow);
			var text = output.Result;
			Assert.Contains("-port <port number>", text);
			Assert.Contains("-stop", text);
			Assert.Contains("TCP port the service must start or stop listening on.", text);
		}
	}
}
