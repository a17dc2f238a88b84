/*
 * Handler for a plug-ins request, given only the action context.
 */
namespace TalviMex.Manager
{
	public delegate void PluginsRequestEventHandler(ActionContext context);
}
