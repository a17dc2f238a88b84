/*
 * Keeps function and operator names as constants and builds the list of built-in functions with
 * their argument kinds. PrepareBuiltInFunctions gives each function the description at its
 * position in the language's description array. The order of the Add calls must therefore match
 * that array, and moving one call shifts the description of every later function.
 */
using System.Collections.Generic;

namespace TalviMex.Manager
{
	/// <summary>
	/// Names of the built-in functions and of the operators the engine treats as functions, in
	/// the world naming.
	/// </summary>
	public static class Functions
	{
		// operators
		public const string Sum = "+";
		public const string Mul = "*";
		public const string Pow = "^";
		public const string Factorial = "!";
		/// <summary>
		/// The comparison and special operators are single Unicode characters, so code matching
		/// them by text must use these characters, not "==" or "&gt;=". PrepareBuiltInFunctions
		/// does not add the operators.
		/// </summary>
		public const string VMul = "†";
		public const string Equal = "≡";
		public const string NotEqual = "≠";
		public const string G = ">";
		public const string L = "<";
		public const string GE = "≥";
		public const string LE = "≤";

		// elementary
		public const string Sqrt = "sqrt";
		public const string Nthroot = "nthroot";
		public const string Abs = "abs";
		public const string Exp = "exp";
		public const string Ln = "ln";
		public const string Lg = "lg";
		public const string Log = "log";
		public const string Mod = "mod";
		public const string Round = "round";
		public const string Trunc = "trunc";
		public const string Numden = "numden";

		// trigonometric and hyperbolic
		public const string Sin = "sin";
		public const string Cos = "cos";
		/// <summary>
		/// Here and below the member name and its text differ, for example Tg holds "tan" and Sh
		/// holds "sinh"; the text, not the name, is the value.
		/// </summary>
		public const string Tg = "tan";
		public const string Ctg = "cot";
		public const string Sec = "sec";
		public const string Cosec = "csc";
		public const string Arcsin = "asin";
		public const string Arccos = "acos";
		public const string Arctg = "atan";
		public const string Arcctg = "acot";
		public const string Arcsec = "asec";
		public const string Arccosec = "acsc";
		public const string Sh = "sinh";
		public const string Ch = "cosh";
		public const string Th = "tanh";
		public const string Cth = "coth";
		public const string Sech = "sech";
		public const string CosecH = "csch";
		public const string Arsh = "asinh";
		public const string Arch = "acosh";
		public const string Arth = "atanh";
		public const string Arcth = "acoth";

		// matrices
		public const string Mat = "mat";
		public const string Sys = "sys";
		public const string El = "el";
		public const string Range = "range";
		public const string Matrix = "matrix";
		public const string Identity = "identity";
		public const string Det = "det";
		public const string Rank = "rank";
		public const string Tr = "tr";
		public const string Transpose = "transpose";
		public const string Invert = "invert";
		public const string Minor = "minor";
		public const string Alg = "alg";
		public const string Vminor = "vminor";
		public const string Length = "length";
		public const string Rows = "rows";
		public const string Cols = "cols";
		public const string Row = "row";
		public const string Col = "col";
		public const string Submatrix = "submatrix";
		public const string Augment = "augment";
		public const string Stack = "stack";
		public const string Diag = "diag";

		// calculus and programming
		public const string Diff = "diff";
		public const string Line = "line";
		public const string If = "if";
		public const string For = "for";
		public const string While = "while";

		/// <summary>
		/// Builds the built-in function list with descriptions in the profile's language; the
		/// n-th function takes the n-th function description. ArgsCount -1 marks a function that
		/// takes any number of arguments.
		/// </summary>
		public static List<TermInfo> PrepareBuiltInFunctions(SessionProfile sessionProfile)
		{
			ArgumentInfo real = new ArgumentInfo(ArgumentSections.RealNumber);
			ArgumentInfo expr = new ArgumentInfo(ArgumentSections.Expression);
			ArgumentInfo matrix = new ArgumentInfo(ArgumentSections.Matrix);
			ArgumentInfo condition = new ArgumentInfo(ArgumentSections.Condition);
			ArgumentInfo variable = new ArgumentInfo(ArgumentSections.Variable, true);

			var list = new List<TermInfo>();
			// The array must hold at least 61 entries, one for each function added below, or the
			// index throws IndexOutOfRangeException.
			string[] descriptions = sessionProfile.CurrentLanguage.StringsFunctionsDescription;
			void Add(string name, FunctionSections section, params ArgumentInfo[] args)
			{
				// list.Count before the add is the new function's index: Sqrt takes
				// descriptions[0], Nthroot takes descriptions[29] and Line takes descriptions[60].
				list.Add(new TermInfo(name, TermType.Function, descriptions[list.Count], section, true, args));
			}
			void AddVariadic(string name, FunctionSections section, TermInfoBehavior behavior, params ArgumentInfo[] args)
			{
				// ArgsCount and Behavior are set through the object initializer, after the
				// constructor runs.
				list.Add(new TermInfo(name, TermType.Function, descriptions[list.Count], section, true, args) { ArgsCount = -1, Behavior = behavior });
			}

			// These 29 functions take one real number each and fill indexes 0 to 28.
			foreach (string name in new[] { Sqrt, Abs, Exp, Ln, Lg, Trunc, Numden,
				Sin, Cos, Tg, Ctg, Sec, Cosec, Arcsin, Arccos, Arctg, Arcctg, Arcsec, Arccosec,
				Sh, Ch, Th, Cth, Sech, CosecH, Arsh, Arch, Arth, Arcth })
				Add(name, FunctionSections.Unknown, real);
			// These fill indexes 29 to 32, each taking two real numbers.
			foreach (string name in new[] { Nthroot, Log, Mod, Round })
				Add(name, FunctionSections.Unknown, real, real);

			// These fill indexes 33 to 41, each taking one matrix.
			foreach (string name in new[] { Det, Rank, Tr, Transpose, Invert, Length, Rows, Cols, Diag })
				Add(name, FunctionSections.Matrix, matrix);
			foreach (string name in new[] { Row, Col })
				Add(name, FunctionSections.Matrix, matrix, real);
			foreach (string name in new[] { Minor, Alg })
				Add(name, FunctionSections.Matrix, matrix, real, real);
			// From here each call takes the next index, from 46 for Matrix to 56 for Diff.
			Add(Matrix, FunctionSections.Matrix, real, real);
			Add(Identity, FunctionSections.Matrix, real);
			Add(Vminor, FunctionSections.Vector, matrix, real, real);
			Add(Submatrix, FunctionSections.Matrix, matrix, real, real, real, real);
			Add(El, FunctionSections.Matrix, matrix, real);
			Add(Range, FunctionSections.Vector, real, real);
			// Augment, Stack, Mat and Sys take any number of arguments and keep the default
			// behaviour.
			AddVariadic(Augment, FunctionSections.Matrix, TermInfoBehavior.None, matrix);
			AddVariadic(Stack, FunctionSections.Matrix, TermInfoBehavior.None, matrix);
			AddVariadic(Mat, FunctionSections.Matrix, TermInfoBehavior.None, expr);
			AddVariadic(Sys, FunctionSections.Matrix, TermInfoBehavior.None, expr);

			Add(Diff, FunctionSections.Unknown, expr, variable);
			Add(If, FunctionSections.Logical, condition, expr, expr);
			Add(While, FunctionSections.Logical, condition, expr);
			Add(For, FunctionSections.Logical, variable, expr, expr);
			// Line is the only function that supports undefined variables, and as the last call it
			// takes index 60.
			AddVariadic(Line, FunctionSections.Logical, TermInfoBehavior.SupportUndefinedVariables, expr);
			return list;
		}
	}
}
