/*
 * Holds command-line argument definitions in insertion order, with a token lookup keyed by every
 * prefix joined to the name and to each alias, and renders help text. The help has two parts. A
 * Usage part gives this set and each related set its own block: a line with the executable name
 * and paths title, then required arguments, then optional ones, in brief form. A Commands part
 * merges all arguments by name into one sorted, detailed list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
    public class CmdArgSet : ICmdArgSet
    {
        /// <summary>
        /// Keeps insertion order for the indexer, enumeration and the brief usage listing.
        /// </summary>
        private readonly List<ICmdArg> items = new List<ICmdArg>();
        /// <summary>
        /// Each token is a prefix concatenated with a name or alias. For example, prefixes "-" and
        /// "/" with name "x" and alias "y" yield "-x", "-y", "/x" and "/y".
        /// </summary>
        private readonly Dictionary<string, ICmdArg> itemsByToken = new Dictionary<string, ICmdArg>();
        private string executableName;
        private readonly ICmdArgSet[] relatedArgSets;

        public CmdArgSet(string executableName = null, string pathsTitle = null, params ICmdArgSet[] relatedArgSets)
        {
            this.executableName = executableName;
            this.PathsTitle = pathsTitle;
            // Passing an explicit null array throws. Omitting the params gives an empty array.
            this.relatedArgSets = relatedArgSets ?? throw new ArgumentNullException("relatedArgSets");
        }

        public ICmdArg this[int index]
        {
            get { return this.items[index]; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public IEnumerator<ICmdArg> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public string ExecutableName
        {
            get
            {
                // Only a null name triggers the lookup, and the result is cached. A name given to
                // the constructor, even an empty one, is kept as is.
                if(this.executableName == null)
                {
                    using (Process proc = Process.GetCurrentProcess())
                    {
                        this.executableName = Path.GetFileName(proc.MainModule.FileName);
                    }
                }
                return this.executableName;
            }
        }

        public string PathsTitle { get; }

        public bool TryGetByToken(string token, out ICmdArg item)
        {
            // Lookup needs an exact token match, prefix included, using the dictionary's default
            // string comparison.
            return this.itemsByToken.TryGetValue(token, out item);
        }

        public void FormatHelpText(TalviMex.UI.CLI.TextOutput.ITextOutFlow outflow)
        {
            outflow.BeginSection(TalviMex.UI.CLI.TextOutput.TextOutFlags.Help);
            outflow.BeginSection().WriteLine("Usage:").EndSection();

            this.FormatHelpCommandsBrief(outflow);

            outflow.WriteLine("");
            outflow.BeginSection().WriteLine("Commands:").EndSection();
            outflow.BeginSection();
            this.FormatHelpCommandsDetailed(outflow);
            outflow.EndSection();

            outflow.EndSection();
        }

        private void FormatHelpCommandsBrief(ITextOutFlow outflow)
        {
            // This set's block comes first, followed by one block per related set in array order.
            FormatHelpCommandsBrief(this, outflow);
            foreach (var argSet in this.relatedArgSets)
            {
                FormatHelpCommandsBrief(argSet, outflow);
            }
        }

        private static void FormatHelpCommandsBrief(ICmdArgSet argSet, ITextOutFlow outflow)
        {
            outflow.WriteLine("");
            outflow.BeginSection(TalviMex.UI.CLI.TextOutput.TextOutFlags.None, TalviMex.UI.CLI.TextOutput.TextOutFlags.None, 4, 4);

            FormatExecutableNameAndPaths(argSet, outflow);
            // Required arguments are written before optional ones, each group in insertion order.
            FormatHelpCommandsBrief(argSet, outflow, true);
            FormatHelpCommandsBrief(argSet, outflow, false);

            outflow.EndSection();
        }

        private static void FormatExecutableNameAndPaths(ICmdArgSet argSet, ITextOutFlow outflow)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string executableName = argSet.ExecutableName;
            if (!String.IsNullOrEmpty(executableName))
            {
                sb.Append(executableName);
            }

            if (!String.IsNullOrEmpty(argSet.PathsTitle))
            {
                // A single space separates the two parts. When both are empty, no line is written.
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(argSet.PathsTitle);
            }

            if (sb.Length > 0)
                outflow.WriteLine(sb.ToString());
        }

        private static void FormatHelpCommandsBrief(ICmdArgSet argSet, ITextOutFlow outflow, bool isRequired)
        {
            foreach (ICmdArg item in argSet)
            {
                if (item.IsRequired == isRequired)
                {
                    outflow.BeginSection(TalviMex.UI.CLI.TextOutput.TextOutFlags.None, TalviMex.UI.CLI.TextOutput.TextOutFlags.None, 4, 4);
                    item.FormatHelpText(outflow, false);
                    outflow.EndSection();
                }
            }
        }

        private void FormatHelpCommandsDetailed(ITextOutFlow outflow)
        {
            SortedDictionary<string, ICmdArg> argsByName = new SortedDictionary<string, ICmdArg>();
            foreach (ICmdArg arg in this)
            {
                // Dictionary Add throws if two arguments in this set share a Name.
                argsByName.Add(arg.Name, arg);
            }

            foreach (ICmdArgSet argSet in this.relatedArgSets)
            {
                foreach (ICmdArg arg in argSet)
                {
                    // This set's arguments take precedence by name, and an earlier related set
                    // wins over a later one.
                    if (!argsByName.ContainsKey(arg.Name))
                    {
                        argsByName.Add(arg.Name, arg);
                    }
                }
            }

            // SortedDictionary values come out ordered by name under the default string comparer.
            foreach (ICmdArg item in argsByName.Values)
            {
                outflow.WriteLine("");
                outflow.BeginSection(TalviMex.UI.CLI.TextOutput.TextOutFlags.None, TalviMex.UI.CLI.TextOutput.TextOutFlags.None, 4, 4);
                item.FormatHelpText(outflow, true);
                outflow.EndSection();
            }
        }

        public void Add(ICmdArg item)
        {
            // The item is listed before its tokens are registered. If a duplicate token makes
            // Dictionary.Add throw, the item stays in the list with only the tokens registered so
            // far.
            this.items.Add(item);
            // An item with no prefixes gets no tokens, so TryGetByToken cannot find it, though it
            // still appears in help.
            foreach (string prefix in item.Prefixes)
            {
                this.itemsByToken.Add(prefix + item.Name, item);
                foreach (string alias in item.Aliases)
                {
                    this.itemsByToken.Add(prefix + alias, item);
                }
            }
        }

        public void AddRange(IEnumerable<ICmdArg> items)
        {
            foreach(ICmdArg item in items)
            {
                this.Add(item);
            }
        }
    }
}
