/*
 * Base class for protocol messages. Each message names its type id, copies itself, writes its body
 * fields, and reads them back one at a time through ServiceProtocol.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalviMex.UI.Service.Api
{
	public abstract class ServiceMsg : ICloneable
	{
		public abstract string MsgTypeId { get; }

		public abstract object Clone();

		protected internal virtual void WriteBody(TextWriter writer)
		{
		}

		/// <summary>
		/// Passes fields in arrival order, so a repeated field overwrites the earlier value in
		/// subclasses that assign fields.
		/// </summary>
		internal void ReadBody(IEnumerable<KeyValuePair<string, string>> fields)
		{
			foreach (var field in fields)
			{
				ReadBodyField(field.Key, field.Value);
			}
		}

		protected virtual void ReadBodyField(string name, string value)
		{
		}

		public override string ToString()
		{
			// Produces the full wire form with separators included; for example, an empty-bodied
			// message becomes separator, id, colon, separator.
			using (var writer = new StringWriter())
			{
				ServiceProtocol.WriteServiceMsg(writer, this);

				return writer.ToString();
			}
		}
	}
}
