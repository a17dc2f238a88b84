/*
 * Writes service messages to an in-memory writer and reads them back through ServiceProtocol. It
 * also checks which exception each kind of malformed input raises.
 */
using System.IO;
using TalviMex.UI.Service.Api;
using TalviMex.UI.Service.Api.Messages;
using Xunit;

namespace TalviMex.Tests
{
	public class ServiceProtocolTests
	{
		[Fact]
		public void MessageWrittenIsReadBack()
		{
			var sent = new MsgSilentRun { CommandLine = "a.sm -c", InitialData = "x=1" };
			var writer = new StringWriter();
			ServiceProtocol.WriteServiceMsg(writer, sent);
			// Messages written back to back are read back in order. Once the input is exhausted,
			// ReadServiceMsg returns null.
			ServiceProtocol.WriteServiceMsg(writer, new MsgStop());

			var reader = new StringReader(writer.ToString());
			var got = ServiceProtocol.ReadServiceMsgOfType<MsgSilentRun>(reader);
			Assert.Equal(sent.CommandLine, got.CommandLine);
			Assert.Equal(sent.InitialData, got.InitialData);
			Assert.IsType<MsgStop>(ServiceProtocol.ReadServiceMsg(reader));
			Assert.Null(ServiceProtocol.ReadServiceMsg(reader));
		}

		[Fact]
		public void MalformedInputThrows()
		{
			// Input not opened by \x1C raises IOException. A message with no closing \x1C hits the
			// end of input. An unknown type name raises NotSupportedException.
			Assert.Throws<IOException>(() => ServiceProtocol.ReadServiceMsg(new StringReader("init:")));
			Assert.Throws<EndOfStreamException>(() => ServiceProtocol.ReadServiceMsg(new StringReader("\x1Cinit:ProcessId=1")));
			Assert.Throws<System.NotSupportedException>(() => ServiceProtocol.ReadServiceMsg(new StringReader("\x1Cnope:\x1C")));
			// A well-formed message of a type other than the one asked for also raises
			// IOException.
			Assert.Throws<IOException>(() => ServiceProtocol.ReadServiceMsgOfType<MsgStop>(new StringReader(new MsgInit().ToString())));
		}
	}
}
