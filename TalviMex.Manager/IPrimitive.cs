namespace TalviMex.Manager
{
	/// <summary>
	/// The smallest piece of an expression: its text, kind and number of arguments.
	/// </summary>
	public interface IPrimitive
	{
		string Text { get; }

		TermType Type { get; }

		int ArgsCount { get; }
	}
}
