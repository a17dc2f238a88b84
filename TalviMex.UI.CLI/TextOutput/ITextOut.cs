/*
 * Output state: brief-mode flag, current and latest sections, and the writing flow.
 */
namespace TalviMex.UI.CLI.TextOutput
{
	public interface ITextOut
	{
		bool IsBrief { get; set; }

		ITextOutSection CurrentSection { get; }
		ITextOutSection LatestSection { get; }

		ITextOutFlow Flow { get; }
	}
}
