/*
 * Frames messages as text: a message separator, the type id, a colon, body fields each ending in a
 * field separator, and a closing message separator. WriteServiceMsg writes this frame using each
 * message's WriteBody. ReadServiceMsg reads the leading separator and the id up to the colon, asks
 * the shared factory for a fresh instance, then feeds it the parsed fields. For example, a
 * MsgInitResponse with ProcessId 42 and Version 1.2 goes out as separator,
 * init-complete:ProcessId=42, field separator, Version=1.2, field separator, separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TalviMex.UI.Service.Api
{
	public static class ServiceProtocol
	{
		public static readonly Encoding UTF8NoBOM = new UTF8Encoding(false);

		public static class Chars
		{
			public const char BodySeparator = ':';  // between message ID and body
			public const char MessageSeparator = '\x1C'; // at the start and at the end of each message
			public const char FieldSeparator = '\x1D'; // between each key-value pair within body
			public const char FieldNameSeparator = '='; // between field name and field value
		}

		/// <summary>
		/// Consumes the separator without returning it; reaching the end of the stream before it
		/// raises EndOfStreamException.
		/// </summary>
		private static string ReadUntil(TextReader reader, char separator)
		{
			var sb = new StringBuilder();

			while (true)
			{
				int r = reader.Read();
				if (r == -1) throw new EndOfStreamException();

				var c = (char)r;
				if (c == separator) break;

				sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns false only on a clean end of stream between messages. Any other first character
		/// means the stream is out of step and throws IOException.
		/// </summary>
		private static bool ReadMessageLeadingChar(TextReader reader)
		{
			const char mc = Chars.MessageSeparator;

			int r = reader.Read();
			if (r == -1)
			{
				return false;
			}

			if (r != mc)
			{
				throw new IOException(String.Format("Unexpected character in input stream: 0x{0:x4}", r));
			}

			return true;
		}

		/// <summary>
		/// Lazily yields fields until the closing message separator. Only the first equals sign
		/// splits name from value, so a=b=c gives name a and value b=c. A field with no equals sign
		/// yields a null value, and empty text between separators yields nothing. Nothing escapes
		/// the separators, so values must not contain them.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, string>> ReadMessageBody(TextReader reader)
		{
			const char fsep = Chars.FieldSeparator;
			const char nsep = Chars.FieldNameSeparator;
			const char msep = Chars.MessageSeparator;

			string name = null;
			var sb = new StringBuilder();

			while (true)
			{
				int r = reader.Read();
				if (r == -1) throw new EndOfStreamException();

				var next = (char)r;

				if (next == fsep || next == msep)
				{
					if (name == null)
					{
						if (sb.Length > 0)
						{
							yield return new KeyValuePair<string, string>(sb.ToString(), null);
						}
					}
					else
					{
						yield return new KeyValuePair<string, string>(name, sb.ToString());
					}

					name = null;
					sb.Length = 0;
				}
				else if (next == nsep && name == null)
				{
					name = sb.ToString();
					sb.Length = 0;
				}
				else
				{
					sb.Append(next);
				}

				if (next == msep)
				{
					yield break;
				}
			}
		}

		/// <summary>
		/// A null value writes the bare name, which reads back as null. An empty string instead
		/// writes name= and reads back as empty.
		/// </summary>
		internal static void WriteMessageField(TextWriter writer, string name, string value)
		{
			writer.Write(name);

			if (value != null)
			{
				writer.Write(Chars.FieldNameSeparator);
				writer.Write(value);
			}

			writer.Write(Chars.FieldSeparator);
		}

		public static ServiceMsg ReadServiceMsg(TextReader reader)
		{
			const char bsep = Chars.BodySeparator;

			// Returns null when the stream ends between messages. ReadBody enumerates the whole
			// body, so the reader ends just past the closing separator.
			if (ReadMessageLeadingChar(reader))
			{
				var msg = factory.Create(ReadUntil(reader, bsep));
				msg.ReadBody(ReadMessageBody(reader));
				return msg;
			}

			return null;
		}

		/// <summary>
		/// Turns a clean end of stream into EndOfStreamException and a message of another class
		/// into IOException.
		/// </summary>
		public static T ReadServiceMsgOfType<T>(TextReader reader) where T : ServiceMsg
		{
			ServiceMsg msg = ReadServiceMsg(reader);
			if (msg == null)
			{
				throw new EndOfStreamException(String.Format(
					"End of transmission when message class is expected: {0}", typeof(T).FullName));
			}

			if (msg is T)
			{
				return (T)msg;
			}

			throw new IOException(String.Format(
				"Wrong message class: expected {0}, got {1}", typeof(T).FullName, msg.GetType().FullName));
		}

		public static void WriteServiceMsg(TextWriter writer, ServiceMsg message)
		{
			const char bsep = Chars.BodySeparator;
			const char msep = Chars.MessageSeparator;

			writer.Write(msep);
			writer.Write(message.MsgTypeId);
			writer.Write(bsep);

			message.WriteBody(writer);

			writer.Write(msep);
			// Flushes so the whole message reaches the underlying stream before the call returns.
			writer.Flush();
		}

		/// <summary>
		/// Built once, on first use of ServiceProtocol, and shared by every read.
		/// </summary>
		private static readonly ServiceMsgFactory factory = new ServiceMsgFactory();
	}
}
