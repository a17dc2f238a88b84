/*
 * Declares the silent-mode arguments as shared static definitions and gathers them, with the
 * common program arguments, into one set that drives both parsing and help output. Each argument
 * has a short name, optional aliases, an optional parameter title and help text. Sub-options are
 * attached through Options arrays. Their names are the keys given after -o, and
 * SilentModeCommandLine reads them through GetRequestedPlugin.
 */
using System.Linq;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.Controls;
using TalviMex.Manager;

namespace TalviMex.UI.CLI.Input
{
    /// <summary>
    /// Silent mode command line arguments.
    /// </summary>
    public static class SilentModeArgs
    {
        /// <summary>
        /// Has no ParameterTitle, so it is a flag and help prints no parameter after its names.
        /// IsSilentMode is true when this or Help is present.
        /// </summary>
        public static readonly ICmdArg Silent = new CmdArg("s", "silent")
        {
            Description =
@"Start the application in command line mode and perform
the requested action(s).

If neither -silent nor -help commands are found
then the specified worksheet(s) are opened in GUI mode.

This argument is ignored by GUI mode executables.",
        };

        /// <summary>
        /// Its presence stops ShowHelp from being forced when no worksheet paths are given, as do
        /// Account and PluginSummaries.
        /// </summary>
        public static readonly ICmdArg Info = new CmdArg("i", "info")
        {
            Description = "Show detailed information about this installation of TalviMex Studio.",
        };

        /// <summary>
        /// The parameter title makes IsParameterized true, so help prints "-e|-export &lt;export
        /// file extension&gt;".
        /// </summary>
        public static readonly ICmdArg Export = new CmdArg("e", "export")
        {
            ParameterTitle = "<export file extension>",
            Description =
@"Perform export of worksheet file(s) to the specified format.

Before export, worksheet(s) are opened and recalculated
in order to update their regions.

Exported file(s) will be saved next to the worksheet file(s).",
        };

        /// <summary>
        /// The value is one string of semicolon-separated name=value pairs.
        /// </summary>
        public static readonly ICmdArg ExportOptions = new CmdArg("eo", "exportoptions")
        {
            ParameterTitle = "<option1=value1;...;optionN=valueN>",
            Description =
@"Provide additional plug-in specific options for -e command.

Syntax for a single option is <name>=<value>,
multiple options are separated by semicolon.",
        };

        /// <summary>
        /// Options is set after ParameterTitle, so ContainsOptions stays false and help lists
        /// PluginIds under "Options are accepted via -o command:", each line prefixed with "-o ".
        /// </summary>
        public static readonly ICmdArg PluginSummaries = new CmdArg("ps", "pluginsummaries")
        {
            ParameterTitle = "<output file(s) separated by semicolon>",
            Options = new[] { PluginSummariesOptions.PluginIds },
            Description = "Perform export of plug-in summaries.",
        };

        /// <summary>
        /// Nested holder so the option object exists before the Options array of PluginSummaries
        /// refers to it.
        /// </summary>
        public static class PluginSummariesOptions
        {
            /// <summary>
            /// The value is a comma-separated GUID list, and the option name is the key written
            /// after -o.
            /// </summary>
            public static readonly ICmdArgOption PluginIds = new CmdArgOption("PluginIds")
            {
                Title = "<plug-in GUID 1>,...,<plug-in GUID N>",
                Description =
@"GUIDs of active plug-ins which summaries are exported.
Unless this option is specified, summaries are exported
for all active plug-ins.",
            };
        }

        /// <summary>
        /// Takes either a printer name or the literal word default.
        /// </summary>
        public static readonly ICmdArg Print = new CmdArg("p", "print")
        {
            ParameterTitle = "<printer name>|default",
            Description =
@"Print the worksheet(s) using the specified printer.
Specify ""default"" to use system default printer.

Before printing, worksheet(s) are opened and recalculated
in order to update their regions.",
        };

        /// <summary>
        /// A flag checked by IsTestMode.
        /// </summary>
        public static readonly ICmdArg Test = new CmdArg("t", "test")
        {
            Description =
@"Test the worksheet(s) by performing calculation and comparing
the results against the values which are present in the worksheet(s).

Testing allows to verify that all calculations in the worksheet(s)
return the same results as before and no new errors occur.",
        };

        /// <summary>
        /// Has only a short name and no aliases, so help shows just "-w". WorksheetTimeLimit parses
        /// the value as an int of milliseconds. It falls back to 3,600,000 ms (one hour) when the
        /// argument is absent or not an integer, and caches the result.
        /// </summary>
        public static readonly ICmdArg MaxTime = new CmdArg("w")
        {
            ParameterTitle = "<calculation time limit, ms>",
            Description =
@"Provide maximum time in milliseconds (ms) to wait for calculation
of a single worksheet. Calculation will be aborted if this time
limit is exceeded. 1 hour is set by default.",
        };

        /// <summary>
        /// A flag checked by IsBriefOutput.
        /// </summary>
        public static readonly ICmdArg Brief = new CmdArg("b", "brief")
        {
            Description =
@"Reduce the size of output which is written to the command line.",
        };

        /// <summary>
        /// GetDataSource wraps this value, a file path, in a FileInitialData. The reading plug-in
        /// comes from the DataIn option. An empty or unparsable GUID there selects the first
        /// enabled plug-in of the right type.
        /// </summary>
        public static readonly ICmdArg DataIn = new CmdArg("di", "datain")
        {
            ParameterTitle = "<input data file>",
            Options = new[] { DataInOptions.PluginId },
            Description =
@"Receive initial values for calculation from the input data file
using the specified plug-in.",
        };

        public static class DataInOptions
        {
            /// <summary>
            /// The option name is the key used after -o. The same GUID lookup rules apply as for
            /// DataOut.
            /// </summary>
            public static readonly ICmdArgOption PluginId = new CmdArgOption("DataIn")
            {
                Title = "<plug-in GUID>",
                Description = "GUID of plug-in to use for reading from the input file.",
            };
        }

        /// <summary>
        /// GetDataTarget wraps this value, a file path, in a FileResultData, or returns null when
        /// the argument is absent.
        /// </summary>
        public static readonly ICmdArg DataOut = new CmdArg("do", "dataout")
        {
            ParameterTitle = "<output data file>",
            Options = new[] { DataOutOptions.PluginId },
            Description =
@"Save the results of calculation to the output data file
using the specified plug-in.",
        };

        public static class DataOutOptions
        {
            public static readonly ICmdArgOption PluginId = new CmdArgOption("DataOut")
            {
                Title = "<plug-in GUID>",
                Description = "GUID of plug-in to use for writing to the output file.",
            };
        }

        /// <summary>
        /// The executable name and related sets are passed through to CmdArgSet. The parameter
        /// title describes the free paths, which are the worksheets or directories to process.
        /// </summary>
        public static ICmdArgSet All(string executableName = null, params ICmdArgSet[] relatedArgSets)
        {
            // The collection initializer adds each listed argument, mixing silent-mode definitions
            // with the shared CLIArgs and ProgramArgs ones.
            return new CmdArgSet(executableName, "<paths to worksheets or directories>", relatedArgSets)
            {
                CLIArgs.Help, Silent, ProgramArgs.Options, Info,
                Export, ExportOptions, PluginSummaries, Print, Test, MaxTime, Brief, DataIn, DataOut,
                ProgramArgs.Account, ProgramArgs.Launch,
            };
        }
    }
}
