/*
 * Ways to size a background image; Fit is the default value 0.
 */
namespace TalviMex.Manager
{
	public enum BackgroundImageSize
	{
		Fit,
		Stretch,
		Fill
	}
}
