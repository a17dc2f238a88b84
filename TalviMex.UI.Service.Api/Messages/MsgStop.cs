/*
 * Request with no fields asking the service to stop; it serializes as its type id alone.
 */
namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgStop : ServiceMsg
	{
		public override string MsgTypeId => "stop";

		public override object Clone()
		{
			return new MsgStop();
		}
	}
}
