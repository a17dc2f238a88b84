namespace TalviMex.UI.CLI.TextOutput
{
	/// <summary>
	/// Output target; text reaches it only from sections it accepts, and Rewrite overwrites the line
	/// only when DoesRewrite is true, otherwise it appends.
	/// </summary>
	public interface ITextOutDestination
	{
		bool IsTextAcceptedFrom(ITextOutSection section);

		void Append(ITextOutSection section, string prefix, string text);
		void AppendLine(ITextOutSection section, string prefix, string text);
		void CompleteLine(ITextOutSection section);

		bool DoesRewrite { get; }
		bool Rewrite(ITextOutSection section, bool isLineEmpty, string prefix, string text);
	}
}
