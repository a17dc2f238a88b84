using System;

namespace TalviMex.Manager
{
	/// <summary>
	/// Where program files are looked for: shipped with the program, or added by the user.
	/// </summary>
	[Flags]
	public enum FileOrigins
	{
		BuiltIn = 1,
		Custom = 2
	}
}
