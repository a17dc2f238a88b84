/*
 * Horizontal alignment of running titles; Left is the default value 0.
 */
namespace TalviMex.Manager
{
	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}
}
