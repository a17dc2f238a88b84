/*
 * Handler for a reported error, given the action context and the message text.
 */
namespace TalviMex.Manager
{
	public delegate void ErrorOccuredEventHandler(ActionContext context, string message);
}
