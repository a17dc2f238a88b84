/*
 * Operating systems the program tells apart; NotDefined is the default value 0.
 */
namespace TalviMex.Manager
{
	public enum OSType
	{
		NotDefined,
		Windows,
		Linux
	}
}
