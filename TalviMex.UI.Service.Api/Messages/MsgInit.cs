/*
 * Carries no fields, so its body is empty and it serializes as the type id alone.
 */
namespace TalviMex.UI.Service.Api.Messages
{
	public sealed class MsgInit : ServiceMsg
	{
		public override string MsgTypeId => "init";

		public override object Clone()
		{
			return new MsgInit();
		}
	}
}
