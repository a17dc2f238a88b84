using System;
using System.Linq;

namespace TalviMex.Manager
{
	/// <summary>
	/// Describes a built-in or plug-in term: name, kind, description, list section and
	/// arguments. ArgsCount is the number of arguments, or -1 for any number.
	/// </summary>
	public class TermInfo : IPrimitive, IDetailedTerm
	{
		public string Text { get; }
		public TermType Type { get; }
		public int ArgsCount { get; set; }
		public string Description { get; }
		public FunctionSections Section { get; }
		public bool Visible { get; }
		public ArgumentInfo[] Arguments { get; }
		public TermInfoBehavior Behavior { get; set; }
		public bool SupportedUnderVectorization { get; set; }

		public string Title => Text;

		public TermInfo(string text, TermType type, string description, FunctionSections section, bool visible, ArgumentInfo[] arguments)
		{
			this.Text = text;
			this.Type = type;
			this.Description = description;
			this.Section = section;
			this.Visible = visible;
			this.Arguments = arguments ?? new ArgumentInfo[0];
			this.ArgsCount = this.Arguments.Length;
		}

		public override string ToString()
		{
			return this.Text;
		}

		public Term ToTerm(SessionProfile sessionProfile)
		{
			return new Term(this.Text, this.Type, this.ArgsCount);
		}

		/// <summary>
		/// The call form with argument names, then the description. For example,
		/// "nthroot(realNumber;realNumber)".
		/// </summary>
		public string GetDetails(SessionProfile sessionProfile)
		{
			if (this.Type != TermType.Function)
				return this.Description;
			string args = string.Join(sessionProfile.ArgumentsSeparator.ToString(), this.Arguments.Select(a => a.ToString(sessionProfile)));
			return this.Text + "(" + args + (this.ArgsCount == -1 ? sessionProfile.ArgumentsSeparator + "…" : string.Empty) + ")" + System.Environment.NewLine + this.Description;
		}

		/// <summary>
		/// Renames a function term for the given naming type. Built-in functions carry one name,
		/// the world naming, in every language the program ships, so their names stay as they are.
		/// </summary>
		public static void ChangeTermByNamingType(SessionProfile sessionProfile, Term term, Guid namingType, bool toUser)
		{
		}
	}
}
