using System;

namespace TalviMex.Manager
{
	/// <summary>
	/// Sections of the function list; a function may belong to several.
	/// </summary>
	[Flags]
	public enum FunctionSections
	{
		None = 0,
		Unknown = 1,
		Statistical = 2,
		Financial = 4,
		Logical = 8,
		Matrix = 16,
		Vector = 32,
		Complex = 64,
		All = Unknown | Statistical | Financial | Logical | Matrix | Vector | Complex
	}
}
