/*
 * Splits a command line into recognized arguments and path tokens, and converts between token
 * arrays and a single command-line string. The constructor walks the tokens once. A token that
 * matches a supported argument stores a value under that argument's name, taking the next token as
 * the value when the argument is parameterized. Every other token becomes a path resolved against
 * the current directory. ParseString and ParseEscapeSequence split a string using backslash and
 * quote escaping, BuildString and EscapeArgument quote tokens back into a string, and
 * ToString(ICmdArgSet) rebuilds a string that keeps the given set's arguments and drops this
 * line's own.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public class CmdLine : ICmdLine
	{
		/// <summary>
		/// The raw tokens, which ToString() requotes as they are.
		/// </summary>
		private readonly string[] args;
		/// <summary>
		/// Values of recognized arguments keyed by argument name; a non-parameterized argument
		/// stores its own token as its value.
		/// </summary>
		private readonly Dictionary<string, string> data = new Dictionary<string, string>();


		public ICmdLineList<string> Args { get; }
		public ICmdArgSet SupportedArgs { get; }
		public ICmdLineList<ICmdPath> Paths { get; }
		public int NumResolvedPaths { get; }
		/// <summary>
		/// Counts paths whose IsFile is null, meaning neither an existing file nor an existing
		/// directory was found.
		/// </summary>
		public int NumUnresolvedPaths => Paths.Count - NumResolvedPaths;
		public IDictionary<string, string> Data => data;


		public CmdLine(string[] args, ICmdArgSet supportedArgs)
		{
			this.args = args ?? throw (new ArgumentNullException(nameof(args)));
			SupportedArgs = supportedArgs;
			Args = CmdLineArray<string>.Wrap(this.args);

			// Read once, so every relative path in this line resolves against the same directory.
			string currentDirectory = Environment.CurrentDirectory;
			List<ICmdPath> tempPaths = new List<ICmdPath>();
			int numResolvedPaths = 0;

			using (IEnumerator<string> enumerator = Args.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string arg = enumerator.Current;
					ICmdArg argInfo;
					if (SupportedArgs.TryGetByToken(arg, out argInfo))
					{
						if (argInfo.IsParameterized)
						{
							// A parameterized argument given as the last token stores nothing, so
							// Exists reports it missing; otherwise the next token is taken as its
							// value and is never treated as a path.
							if (enumerator.MoveNext())
							{
								AddData(argInfo, enumerator.Current);
							}
						}
						else
						{
							AddData(argInfo, arg);
						}
					}
					else
					{
						// Unrecognized tokens, including unknown switches, always become paths;
						// resolution only affects NumResolvedPaths, not whether the token is kept.
						AddPath(tempPaths, new CmdPath(currentDirectory, arg), ref numResolvedPaths);
					}
				}
			}

			Paths = CmdLineArray<ICmdPath>.Wrap(tempPaths.ToArray());
			NumResolvedPaths = numResolvedPaths;
		}
		/// <summary>
		/// The string is split with ParseString first and then parsed like a token array.
		/// </summary>
		public CmdLine(string args, ICmdArgSet supportedArgs) : this(ParseString(args), supportedArgs)
		{
		}


		public bool Exists(ICmdArg cmd) => data.ContainsKey(cmd.Name);
		/// <summary>
		/// Yields an empty string both for an absent argument and for a trailing parameterized one.
		/// </summary>
		public string ValueOf(ICmdArg cmd) => data.TryGetValue(cmd.Name, out string value) ? value : string.Empty;
		/// <summary>
		/// The given set is checked first, so its tokens are kept along with their parameter.
		/// Tokens known only to this line's own set are dropped along with their parameter, and all
		/// other tokens are kept. E.g. with "-x" in the given set, "--print" in the own set and
		/// both parameterized, "-x v --print P a.txt" becomes "-x v a.txt".
		/// </summary>
		public string ToString(ICmdArgSet supportedArgs)
		{
			List<string> args = new List<string>();
			using (IEnumerator<string> enumerator = Args.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string arg = enumerator.Current;
					ICmdArg argInfo;
					if (supportedArgs.TryGetByToken(arg, out argInfo))
					{
						args.Add(arg);
						if (argInfo.IsParameterized && enumerator.MoveNext())
						{
							args.Add(enumerator.Current);
						}
						continue;
					}
					ICmdArg ownArgInfo;
					if (SupportedArgs.TryGetByToken(arg, out ownArgInfo))
					{
						if (ownArgInfo.IsParameterized)
						{
							enumerator.MoveNext();
						}
						continue;
					}
					args.Add(arg);
				}
			}
			return BuildString(args.ToArray());
		}


		// Backslash is additionally required if it is last char in an argument.
		// This is important for CommandLineToArgv and Node.JS.
		private static readonly char[] CharsThatRequireEscaping = new[] { '\\', '"' };

		/// <summary>Parses a command-line string to extract the args value.</summary>
		public static string[] ParseString(string input)
		{
			// Quotes and backslashes are only counted as they arrive; ParseEscapeSequence turns
			// each pending run into text once another character or the end of input is reached.
			// E.g. a\\"b c" yields the single token a\b c.
			bool inQuotes = false;
			bool anyChars = false;
			int numBackslashes = 0;
			int numQuotes = 0;
			var sb = new StringBuilder();
			var result = new List<string>();
			for (int i = 0; i < input.Length; i++)
			{
				char c = input[i];
				if (c == '"')
				{
					numQuotes++;
					anyChars = true;
					continue;
				}
				if (c == '\\')
				{
					// A backslash after a run of quotes starts a new run, so the pending quotes
					// are flushed first; backslashes that come before quotes stay pending together
					// with them.
					if (numQuotes > 0)
					{
						ParseEscapeSequence(sb, ref inQuotes, ref numBackslashes, ref numQuotes);
					}
					numBackslashes++;
					anyChars = true;
					continue;
				}
				// Any other character ends the pending run, and a quote run may switch inQuotes on
				// or off before this character is handled.
				ParseEscapeSequence(sb, ref inQuotes, ref numBackslashes, ref numQuotes);

				// Whitespace outside quotes ends a token; anyChars lets "" produce an empty token
				// while repeated spaces produce none.
				if (!inQuotes && char.IsWhiteSpace(c))
				{
					if (anyChars)
					{
						result.Add(sb.ToString());
					}
					sb.Length = 0;
					anyChars = false;
				}
				else
				{
					sb.Append(c);
					anyChars = true;
				}
			}
			// Flushes a trailing run; an unclosed quote simply ends the last token.
			ParseEscapeSequence(sb, ref inQuotes, ref numBackslashes, ref numQuotes);
			if (anyChars)
			{
				result.Add(sb.ToString());
			}

			return result.ToArray();
		}
		private static void ParseEscapeSequence(StringBuilder sb, ref bool inQuotes, ref int numBackslashes, ref int numQuotes)
		{
			if (numBackslashes == 0 && numQuotes == 0)
			{
				// Not an escape sequence.
				return;
			}
			// Backslashes not followed by a quote are literal, e.g. a\\b keeps both backslashes.
			if (numQuotes == 0)
			{
				sb.Append(new string('\\', numBackslashes));
				numBackslashes = 0;
				return;
			}

			// Before quotes, each pair of backslashes yields one backslash, and an odd one left
			// over escapes the first quote.
			if (numBackslashes > 0)
			{
				sb.Append(new string('\\', numBackslashes >> 1));
			}
			if (numQuotes > 0)
			{
				// Inside quotes the run counts as one longer: a lone closing quote gives 2, which
				// means no literal quote and inQuotes false, while a lone quote outside quotes
				// gives 1, which turns inQuotes on.
				if (inQuotes)
				{
					numQuotes++;
				}
				// Every three quotes emit one literal quote, and a remainder of 1 leaves quoting
				// on; e.g. three quotes outside quotes give one quote with quoting off.
				if ((numBackslashes & 1) == 0)
				{
					sb.Append(new string('"', numQuotes / 3));
					inQuotes = numQuotes % 3 == 1;
				}
				else
				{
					// The escaped quote always emits one quote and the rest follow the same rule;
					// e.g. \" alone keeps the quoting state unchanged both inside and outside
					// quotes.
					sb.Append(new string('"', (numQuotes - 1) / 3 + 1));
					inQuotes = (numQuotes - 1) % 3 == 1;
				}
				numQuotes = 0;
			}
			numBackslashes = 0;
		}


		/// <summary>Builds a command-line string from given args.</summary>
		/// <param name="args">Arguments to include in the string.</param>
		/// <param name="alwaysQuote">Specifies whether all arguments should be surrounded by the quotations anyway.</param>
		/// <exception cref="ArgumentNullException"><paramref name="args"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">One of the <paramref name="args"/> is <c>null</c>.</exception>
		/// <returns>Command-line string built from given <paramref name="args"/>.</returns>
		public static string BuildString(string[] args, bool alwaysQuote)
		{
			if (args == null)
			{
				throw new ArgumentNullException(nameof(args));
			}

			// No arguments give an empty string, not a pair of quotes.
			if (args.Length == 0)
			{
				return string.Empty;
			}

			// Every entry is checked before any text is built, so a null is reported with its
			// index.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null)
				{
					throw new ArgumentException($"{nameof(args)}[{i}] is null", nameof(args));
				}
			}

			var sb = new StringBuilder();

			EscapeArgument(sb, args[0], alwaysQuote);
			for (int i = 1; i < args.Length; i++)
			{
				sb.Append(' ');
				EscapeArgument(sb, args[i], alwaysQuote);
			}

			return sb.ToString();
		}
		/// <summary>Builds a command-line string from given args.</summary>
		/// <param name="args">Arguments to include in the string.</param>
 		/// <exception cref="ArgumentNullException"><paramref name="args"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">One of the <paramref name="args"/> is <c>null</c>.</exception>
		/// <returns>Command-line string built from given <paramref name="args"/>.</returns>
		public static string BuildString(params string[] args) => BuildString(args, false);

		private static bool IsContainingWhitespaceOrQuote(string literalValue)
		{
			foreach (char c in literalValue)
			{
				if (char.IsWhiteSpace(c) || c == '\"')
				{
					return true;
				}
			}
			return false;
		}
		private static void EscapeArgument(StringBuilder sb, string literalValue, bool alwaysQuote)
		{
			// Empty values become a quote pair, which ParseString reads back as an empty token.
			if (string.IsNullOrEmpty(literalValue))
			{
				sb.Append("\"\"");
				return;
			}

			// Values without whitespace or quotes are written bare, or just wrapped in quotes when
			// alwaysQuote is set. If such a value ends in a backslash under alwaysQuote, it takes
			// the escaping path below so that the closing quote is not escaped.
			if (!IsContainingWhitespaceOrQuote(literalValue))
			{
				if (!alwaysQuote)
				{
					sb.Append(literalValue);
					return;
				}
				if (literalValue[literalValue.Length - 1] != '\\')
				{
					sb.Append('"').Append(literalValue).Append('"');
					return;
				}
			}

			sb.Append('"');
			int appendFrom = 0;
			while (true)
			{
				int nextPosition = literalValue.IndexOfAny(CharsThatRequireEscaping, appendFrom);
				if (nextPosition == -1)
				{
					break;
				}

				sb.Append(literalValue, appendFrom, nextPosition - appendFrom);
				appendFrom = nextPosition + 1;

				if (literalValue[nextPosition] == '\"')
				{
					sb.Append("\\\"");
				}
				else
				{
					// Backslashes are doubled only before a quote or the end of the value, where
					// the closing quote follows; e.g. C:\dir\ becomes "C:\dir\\" and a\"b becomes
					// "a\\\"b".
					int numBackslashes = 1;
					for (; appendFrom < literalValue.Length && literalValue[appendFrom] == '\\'; appendFrom++)
					{
						numBackslashes++;
					}
					if (appendFrom != literalValue.Length && literalValue[appendFrom] != '\"')
					{
						while (numBackslashes != 0)
						{
							sb.Append('\\');
							numBackslashes--;
						}
					}
					else
					{
						while (numBackslashes != 0)
						{
							sb.Append('\\');
							sb.Append('\\');
							numBackslashes--;
						}
					}
				}
			}
			sb.Append(literalValue, appendFrom, literalValue.Length - appendFrom);
			sb.Append('"');
		}


		private void AddData(ICmdArg info, string value)
		{
			// Keyed by Name, so any two tokens that resolve to the same argument name throw out of
			// the constructor.
			if (data.ContainsKey(info.Name))
			{
				throw new InvalidOperationException($"Command line argument is already specified: {info.Name}");
			}
			data.Add(info.Name, value);
		}
		private static void AddPath(List<ICmdPath> list, ICmdPath path, ref int numResolvedPaths)
		{
			list.Add(path);
			// Only paths found as an existing file or directory count as resolved.
			if (path.IsFile != null)
			{
				numResolvedPaths++;
			}
		}


		/// <summary>
		/// Requotes the stored tokens, so the result may differ in quoting from the string
		/// originally parsed.
		/// </summary>
		public override string ToString() => BuildString(args);
	}
}
