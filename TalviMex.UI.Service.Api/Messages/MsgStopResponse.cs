/*
 * Empty-bodied reply to a stop request, sent as the type id alone.
 */
namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgStopResponse : ServiceMsg
	{
		public override string MsgTypeId => "stopping";

		public override object Clone()
		{
			return new MsgStopResponse();
		}
	}
}
