using System;
using System.Collections.Generic;
using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.IO;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Command line for running without a window: printing, exporting and plugin I/O.
	/// </summary>
	public interface ISilentModeCommandLine : ICLICommandLine, IDocumentProcessorCommandLine, IProgramCommandLine
	{
		bool IsSilentMode { get; }
		/// <summary>Dictates whether detailed informative messages like startup banner or operation results should be omitted or not.</summary>
		bool IsBriefOutput { get; }
		/// <summary>Time-out after which an execution of a worksheet will be dropped.</summary>
		TimeSpan WorksheetTimeLimit { get; }
		bool IsTestMode { get; }


		/// <summary>
		/// Each Is method returns true only when its mode was requested, and only then are the
		/// settings meaningful.
		/// </summary>
		bool IsPrinting(out PrintingSettings settings);
		bool IsExporting(out ExportSettings settings);
		bool IsExportingPluginSummaries(out PluginSummariesSettings settings);

		IInitialDataSource GetDataSource();
		IPluginDataInputOutput GetDataSourcePlugin();
		IResultDataTarget GetDataTarget();
		IPluginDataInputOutput GetDataTargetPlugin();

		/// <summary>
		/// Gathers the input files; on false, exitCode gives the reason and the files should not be
		/// used.
		/// </summary>
		bool PrepareAndCheckFiles(ITextOutFlow outflow, out CmdExitCode exitCode, out SortedDictionary<string, ICmdPath> filePaths);
	}
}
