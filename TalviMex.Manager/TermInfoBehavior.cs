/*
 * Extra behaviour of a term; Functions sets SupportUndefinedVariables only on Line.
 */
namespace TalviMex.Manager
{
	public enum TermInfoBehavior
	{
		None,
		SupportUndefinedVariables
	}
}
