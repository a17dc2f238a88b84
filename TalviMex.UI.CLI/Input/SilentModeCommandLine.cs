using System;
using System.Collections.Generic;
using System.Linq;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.Controls;
using System.Security.AccessControl;
using System.Runtime.CompilerServices;
using TalviMex.UI.CLI.IO;

namespace TalviMex.UI.CLI.Input
{
    /// <summary>
    /// Silent mode command line arguments.
    /// </summary>
    public class SilentModeCommandLine : ProgramCommandLine, ISilentModeCommandLine
    {
        /// <summary>
        /// Returns <c>true</c> if help information should be displayed as output.
        /// </summary>
        public virtual bool ShowHelp
        {
            get
            {
                // Help is shown when asked for, or when no paths resolved and no path-free action
                // (info, account, plug-in summaries) was requested. For example, "-s" alone shows
                // help.
                return
                    Parsed.Exists(CLIArgs.Help) ||
                    (Parsed.NumResolvedPaths == 0 && !Parsed.Exists(SilentModeArgs.Info) && !Parsed.Exists(ProgramArgs.Account) && !Parsed.Exists(SilentModeArgs.PluginSummaries));
            }
        }

        /// <summary>
        /// Returns list of files from <see cref="Parsed"/>.
        /// </summary>
        /// <param name="supportedExtensions">Extensions of files which are accepted.</param>
        /// <param name="outflow">Output flow.</param>
        public virtual SortedDictionary<string, ICmdPath> FilterAndSortFiles(IEnumerable<string> supportedExtensions, ITextOutFlow outflow)
        {
            return DocumentCommandLineUtility.FilterAndSortFiles(Parsed, supportedExtensions, outflow);
        }

        /// <summary>
        /// Returns a value which shows whether the application is executing in silent mode.
        /// </summary>
        public virtual bool IsSilentMode
        {
            // Help alone also counts as silent mode, so help is written as text instead of opening
            // worksheets in the GUI.
            get { return Parsed.Exists(SilentModeArgs.Silent) || Parsed.Exists(CLIArgs.Help); }
        }

        /// <summary>
        /// Gets value which shows whether output must be small in quantity.
        /// </summary>
        public virtual bool IsBriefOutput
        {
            get { return Parsed.Exists(SilentModeArgs.Brief); }
        }

        /// <summary>
        /// Maximum time given to calculate a single worksheet.
        /// </summary>
        private TimeSpan? worksheetTimeLimit = null;

        /// <summary>
        /// Return maximum amount of time the app is allowed to spend working with
        /// a single worksheet. After this time expires, worksheet processing is
        /// aborted.
        /// </summary>
        public virtual TimeSpan WorksheetTimeLimit
        {
            get
            {
                // Computed on first read and cached, so later reads never re-parse MaxTime.
                if (worksheetTimeLimit == null)
                {
                    int msCount;
                    // A missing, non-numeric or outside-int value falls back to one hour. Zero and
                    // negative numbers parse and are kept as given.
                    if (Parsed.Exists(SilentModeArgs.MaxTime) && int.TryParse(Parsed.ValueOf(SilentModeArgs.MaxTime), out msCount))
                    {
                        worksheetTimeLimit = TimeSpan.FromMilliseconds(msCount);
                    }
                    else
                    {
                        // 60 * 60 * 1000 = 3,600,000 ms, which is one hour, matching the -w help
                        // text.
                        worksheetTimeLimit = TimeSpan.FromMilliseconds(60 * 60 * 1000);
                    }
                }
                return worksheetTimeLimit.Value;
            }
        }

        /// <summary>
        /// Returns <c>true</c> if test routine must be performed for the opened worksheets.
        /// </summary>
        public virtual bool IsTestMode
        {
            get { return Parsed.Exists(SilentModeArgs.Test); }
        }

        /// <summary>
        /// Checks whether printing must be done, and read printing settings from the command line if possible.
        /// </summary>
        public virtual bool IsPrinting(out PrintingSettings settings)
        {
            return this.TryGetSettings(SilentModeArgs.Print, () => new PrintingSettings(this), out settings);
        }

        /// <summary>
        /// Checks whether export must be done, and read export settings from the command line if possible.
        /// </summary>
        public virtual bool IsExporting(out ExportSettings settings)
        {
            return this.TryGetSettings(SilentModeArgs.Export, () => new ExportSettings(this), out settings);
        }

        /// <summary>
        /// Checks whether export of plug-in summaries must be done, and read its settings from the command line if possible.
        /// </summary>
        public virtual bool IsExportingPluginSummaries(out PluginSummariesSettings settings)
        {
            return this.TryGetSettings(SilentModeArgs.PluginSummaries, () => new PluginSummariesSettings(this), out settings);
        }

        public virtual IInitialDataSource GetDataSource()
        {
            if (Parsed.Exists(SilentModeArgs.DataIn))
            {
                // The path is taken as given; nothing here checks that the file exists.
                return new FileInitialData(Parsed.ValueOf(SilentModeArgs.DataIn));
            }
            // Null means no -di argument; the plug-in lookup is separate and still runs.
            return null;
        }

        public virtual IPluginDataInputOutput GetDataSourcePlugin()
        {
            // Resolved whether or not -di is present.
            return GetRequestedPlugin<IPluginDataInputOutput>(SilentModeArgs.DataInOptions.PluginId, DataFiles.HandleDataInputOutputPlugins);
        }

        public virtual IResultDataTarget GetDataTarget()
        {
            if (Parsed.Exists(SilentModeArgs.DataOut))
            {
                return new FileResultData(Parsed.ValueOf(SilentModeArgs.DataOut));
            }
            return null;
        }

        public virtual IPluginDataInputOutput GetDataTargetPlugin()
        {
            return GetRequestedPlugin<IPluginDataInputOutput>(SilentModeArgs.DataOutOptions.PluginId, DataFiles.HandleDataInputOutputPlugins);
        }

        /// <summary>
        /// Receives files to process from this command-line arguments.
        /// Returns a value which shows that the app must stop if no supported files are found
        /// by the given paths.
        /// </summary>
        public virtual bool PrepareAndCheckFiles(ITextOutFlow outflow, out CmdExitCode exitCode, out SortedDictionary<string, ICmdPath> filePaths)
        {
            // filePaths is always assigned, even when false is returned.
            filePaths = FilterAndSortFiles(DataFiles.GetOpenFileTypesExtensions(), outflow);
            // A failure only when paths were given but none had a supported extension. No paths at
            // all succeeds, which lets path-free actions such as -info run.
            if (Parsed.Paths.Count > 0 && filePaths.Count == 0)
            {
                string message = "No supported files are found by the given path(s).";
                outflow.WriteLine(message);

                // NoInput tells the caller to stop with this exit code.
                exitCode = CmdExitCode.NoInput;
                return false;
            }
            exitCode = CmdExitCode.Success;
            return true;
        }

        public SilentModeCommandLine(ICmdLine parsed) : base(parsed)
        {
        }
    }
}
