/*
 * Page orientation; Portrait is the default value 0.
 */
namespace TalviMex.Manager
{
	public enum PageOrientation
	{
		Portrait,
		Landscape
	}
}
