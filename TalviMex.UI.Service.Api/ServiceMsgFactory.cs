/*
 * Maps message type ids to prototype instances, built once by reflection, and hands out fresh
 * copies of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalviMex.UI.Service.Api
{
	public sealed class ServiceMsgFactory
	{
		private readonly Dictionary<string, ServiceMsg> samples = new Dictionary<string, ServiceMsg>(StringComparer.OrdinalIgnoreCase);

		public ServiceMsgFactory()
		{
			var baseMsgType = typeof(ServiceMsg);
			// Each concrete ServiceMsg type in the assembly needs a public parameterless
			// constructor, and two types sharing one id make Dictionary.Add throw.
			foreach (Type t in baseMsgType.Assembly.GetTypes())
			{
				if (!t.IsAbstract && baseMsgType.IsAssignableFrom(t))
				{
					var msg = (ServiceMsg)Activator.CreateInstance(t);
					samples.Add(msg.MsgTypeId, msg);
				}
			}
		}

		public ServiceMsg Create(string msgTypeId)
		{
			// Lookup ignores case, so INIT yields a MsgInit; an unknown id throws
			// NotSupportedException.
			if (samples.TryGetValue(msgTypeId, out ServiceMsg sample))
			{
				return (ServiceMsg)sample.Clone();
			}

			throw new NotSupportedException(String.Format("Message type is not supported: {0}", msgTypeId));
		}
	}
}
