using System;

namespace TalviMex.UI.CLI.TextOutput
{
	/// <summary>
	/// Normal is Brief and Long combined, so such text appears in both modes.
	/// </summary>
	[Flags]
	public enum TextOutFlags
	{
		None = 0,
		Brief = 1 << 0,
		Long = 1 << 1,
		Normal = Brief | Long,
		Help = 1 << 2,
		Error = 1 << 3
	}

	public interface ITextOutSection
	{
		TextOutFlags Flags { get; }
		bool HasFlags(TextOutFlags flags);

		int Level { get; }
		/// <summary>Indentation size on first line.</summary>
		int Indent { get; }
		/// <summary>Indentation size on all lines, except first one of the current section.</summary>
		int HangingIndent { get; }
		/// <summary>Caption to print in the beginning of first line (in addition to the indentation).</summary>
		string Prefix { get; }
	}

	/// <summary>
	/// Section that prepares text for writing, splitting it into lines with the prefix for the
	/// first line and for the rest.
	/// </summary>
	public interface ITextOutSectionWrite : ITextOutSection
	{
		ITextOutLine CurrentLine { get; }

		string[] PrepareToWrite(string text, out string firstLinePrefix, out string furtherPrefix);
		void PrepareToWriteLine();
		string PrepareToRewrite(string text, out string prefix, out bool isLineEmpty);
	}
}
