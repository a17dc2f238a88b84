/*
 * Runs the program without a user interface. Run parses the arguments, sends every output line to
 * both the UTF-8 console and the logger, and lets an optional preliminary handler end the run
 * early. Otherwise it checks the arguments, opens a session, prepares the file list, logs in and
 * passes the files to SilentMode. SilentMode handles each file in turn: it either tests it, or
 * opens it, loads input data, evaluates it, saves result data, exports it and prints it, rewriting
 * one status line in place as it goes. Failed files are counted into the exit code, and any
 * exception that escapes Run becomes ExceptionCaught.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using TalviMex.Controls;
using TalviMex.Controls.ProgressTracking;
using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Manager.Logging;
using TalviMex.UI.CLI.IO;
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.Viewer;
using TalviMex.Extensibility.Documentation;

namespace TalviMex.UI.CLI
{
    public static class ConsoleProgram
    {
        /// <summary>
        /// Shared logger; Run also passes it to TextOutToLogger, so console output is mirrored into
        /// this log.
        /// </summary>
        private readonly static ILogger log = new Logger("TalviMex.UI.CLI.ConsoleProgram");

        /// <summary>
        /// The preliminary handler runs first when one is given; if it returns true, its out exit
        /// code is returned and mainHandler is never invoked. A null preliminary handler goes
        /// straight to mainHandler.
        /// </summary>
        public static CmdExitCode CallHandlers(ISilentModeCommandLine commandLine, ITextOutFlow outflow, ILogger log,
            PreliminaryConsoleHandler preliminaryHandler, MainConsoleHandler mainHandler)
        {
            CmdExitCode preliminaryExitCode;

            if (preliminaryHandler != null)
            {
                if (preliminaryHandler(commandLine, outflow, log, out preliminaryExitCode))
                {
                    return preliminaryExitCode;
                }
            }

            return mainHandler();
        }

        /// <summary>
        /// Same as the full overload, with SilentModeArgs.All() as the set of accepted arguments.
        /// </summary>
        public static CmdExitCode Run(string[] args, PreliminaryConsoleHandler preliminaryHandler,
            string appNameInternational, string appNameLocal,
            Type appVersionType, Assembly programAssembly)
        {
            return Run(args, SilentModeArgs.All(), preliminaryHandler,
                appNameInternational, appNameLocal,
                appVersionType, programAssembly);
        }

        public static CmdExitCode Run(string[] args, ICmdArgSet supportedArgs, PreliminaryConsoleHandler preliminaryHandler,
            string appNameInternational, string appNameLocal,
            Type appVersionType, Assembly programAssembly)
        {
            SilentModeCommandLine commandLine;
            // Both sinks receive everything written through the flow.
            var textOut = new TextOut(
                new TextOutToConsole(true, Encoding.UTF8),
                new TextOutToLogger(log, LogLevel.Debug, LogLevel.Error, LogLevel.Info)
            );
            var outflow = textOut.Flow;

            try
            {
                // A parse failure throws here and is turned into ExceptionCaught by the catch
                // below; IsBrief is applied only once parsing succeeds.
                commandLine = new SilentModeCommandLine(new CmdLine(args, supportedArgs));
                textOut.IsBrief = commandLine.IsBriefOutput;

                CmdExitCode result = CallHandlers(commandLine, outflow, log,
                    preliminaryHandler, () =>
                    {
                        log.DebugFormat("Starting in silent mode with arguments: {0}", commandLine);

                        CmdExitCode exitCode;

                        // When this returns false, the exit code it set is returned without
                        // opening a session.
                        if (commandLine.CheckNotResolvedArgs(outflow, out exitCode))
                        {
                            // The using block disposes the session after the files are processed,
                            // including when an exception is thrown.
                            using (var session = SilentModeStartup.Initialize(
                                    appNameInternational,
                                    appNameLocal,
                                    appVersionType,
                                    programAssembly,
                                    null,  // menuItemVisibilitySettings,
                                    commandLine,
                                    outflow, false))
                            {
                                SortedDictionary<string, ICmdPath> filePaths;
                                // Login is attempted only if file preparation succeeded; whichever
                                // step fails leaves its own exit code to be returned. The sorted
                                // dictionary makes SilentMode visit the files in key order.
                                if (commandLine.PrepareAndCheckFiles(outflow, out exitCode, out filePaths) &&
                                    session.Login(commandLine, outflow, out exitCode))
                                {
                                    // Passing null for both data arguments makes SilentMode take
                                    // the data source and target from the command line.
                                    var silentModeMain = new SilentMode(session, commandLine, outflow, filePaths, null, null);
                                    exitCode = silentModeMain.Run();
                                }
                            }
                        }

                        return exitCode;
                    });

                // Closes the output flow on the normal path; the catch closes it too before
                // appending the error.
                outflow.End();

                return result;
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, not the stack trace.
                outflow.End().AppendErrorSectionFormat("- Exception occurred: {0}", ex.Message);
                return CmdExitCode.ExceptionCaught;
            }
        }
    }

    /// <summary>
    /// Processes a set of files for one logged-in session. Run loops over the files, and each file
    /// gets its own worksheet and goes through the per-file pipeline.
    /// </summary>
    public class SilentMode
    {
        private readonly IRuntimeSessionProfile sessionProfile;
        private readonly ISilentModeCommandLine commandLine;
        private readonly IDictionary<string, ICmdPath> filePaths;
        private readonly ITextOutFlow outflow;
        /// <summary>
        /// Either may be null, in which case CalculateWorksheet skips the input or the output step.
        /// </summary>
        public readonly IInitialDataSource InitialDataSource;
        public readonly IResultDataTarget ResultDataTarget;

        private static readonly ILogger log = new Logger("TalviMex.UI.CLI.SilentMode");

        /// <summary>
        /// Larger units appear once any higher unit is nonzero, so zeros in between stay: 1 min 0
        /// sec 250 ms prints "1 min 0 sec 250 ms", and 2.5 s prints "2 sec 500 ms". Only the hours,
        /// minutes, seconds and milliseconds components are printed, so a days component is not
        /// shown.
        /// </summary>
        public static string ElapsedToString(TimeSpan ts)
        {
            var sb = new StringBuilder();
            if (ts.Hours > 0)
            {
                sb.AppendFormat("{0} hrs ", ts.Hours);
            }
            if (ts.Hours > 0 || ts.Minutes > 0)
            {
                sb.AppendFormat("{0} min ", ts.Minutes);
            }
            if (ts.Hours > 0 || ts.Minutes > 0 || ts.Seconds > 0)
            {
                sb.AppendFormat("{0} sec ", ts.Seconds);
            }
            sb.AppendFormat("{0} ms", ts.Milliseconds);
            return sb.ToString();
        }

        public SilentMode(
            SilentModeSession session,
            ISilentModeCommandLine commandLine,
            ITextOutFlow outflow,
            IDictionary<string, ICmdPath> filePaths,
            IInitialDataSource initialDataSource,
            IResultDataTarget resultDataTarget)
        {
            // Checked before any field is set, so an instance never exists for a session that is
            // not logged in.
            if (!session.IsLoggedIn)
                throw new InvalidOperationException("User is not logged in");

            this.sessionProfile = session.SessionProfile;
            this.commandLine = commandLine;
            this.outflow = outflow;
            this.filePaths = filePaths;

            // Explicit arguments take precedence over what the command line specifies.
            InitialDataSource = initialDataSource ?? commandLine.GetDataSource();
            ResultDataTarget = resultDataTarget ?? commandLine.GetDataTarget();
        }

        /// <summary>
        /// Shared by every instance: Run increments it on entry and decrements it in its finally
        /// block, so it counts the Run calls in progress on all threads.
        /// </summary>
        private static int numThreadsRunning = 0;

        internal static int NumThreadsRunning
        {
            get
            {
                return numThreadsRunning;
            }
        }

        public CmdExitCode Run()
        {
            Interlocked.Increment(ref numThreadsRunning);

            try
            {
                PluginSummariesSettings pluginSummariesSettings;

                // Exporting plugin summaries replaces file processing entirely; no file is opened,
                // and the counter is still decremented by the finally block.
                if (commandLine.IsExportingPluginSummaries(out pluginSummariesSettings))
                {
                    PluginSummaryArrayDto pluginSummaryArrayDto = new PluginDocumentationGenerator(sessionProfile as SessionProfile).GenerateSummaries(pluginSummariesSettings.PluginIds);
                    new PluginDocumentationSerializer().WriteToFiles(pluginSummaryArrayDto, pluginSummariesSettings.OutputFiles);

                    outflow.WriteLine("Plugins summary export completed.");

                    return CmdExitCode.Success;
                }

                Stopwatch watch = Stopwatch.StartNew();

                // Because fileIndex is post-incremented, each file reports its 0-based position
                // before it is handled: the first of 3 files reports 0 of 3.
                int fileIndex = 0, fileCount = filePaths.Count, failCount = 0;

                var progressTracker = new ProgressTracker<FileProgress>(ProgressTrackingFrequency.Always());

                outflow.BeginSection(TextOutFlags.None, TextOutFlags.Long);

                foreach (string file in filePaths.Keys)
                {
                    if (progressTracker.TrackProgress(new FileProgress(fileIndex++, fileCount)))
                    {
                        outflow.Rewrite(progressTracker.ProgressReported.ToString());
                    }

                    outflow.BeginSection(TextOutFlags.Long, TextOutFlags.Brief);

                    bool result = HandleWorksheet(file);

                    outflow.WriteLine("").EndSection();

                    // The failure line is written after the file's section has been closed.
                    if (!result)
                    {
                        failCount++;
                        outflow.RewriteFormat("- Failed: {0}.", file).WriteLine("");
                    }
                }

                // After the loop fileIndex equals fileCount, so this reports completion (3 of 3).
                // The fileCount check skips it when there were no files.
                if (fileCount > 0 && progressTracker.TrackProgress(new FileProgress(fileIndex, fileCount)))
                {
                    outflow.Rewrite(progressTracker.ProgressReported.ToString());
                }

                // Clears the progress line before the summary is written.
                outflow.Rewrite("");

                if (failCount == 0)
                {
                    outflow.WriteLineFormat("Done. {0} files handled ({1}).", fileCount, ElapsedToString(watch.Elapsed));
                }
                else
                {
                    outflow.WriteLine("").WriteLineFormat("Done. {0} of {1} files failed ({2}).", failCount, fileCount, ElapsedToString(watch.Elapsed));
                }

                outflow.EndSection();

                // A single failed file makes the whole run return TalviMexErrors.
                return failCount == 0 ? CmdExitCode.Success : CmdExitCode.TalviMexErrors;
            }
            finally
            {
                Interlocked.Decrement(ref numThreadsRunning);
            }
        }

        /// <summary>
        /// Creates a fresh worksheet for each file and disposes it afterwards. The time limit is
        /// truncated to whole milliseconds, so 1.5 s becomes 1500.
        /// </summary>
        private bool HandleWorksheet(string file)
        {
            using (var worksheet = new NonInteractiveWorksheet(sessionProfile))
            {
                worksheet.Params.EvaluationOptions.MaxTimeMs = (int)commandLine.WorksheetTimeLimit.TotalMilliseconds;

                var worksheetTracker = new ProgressTracker<WorksheetProgress>(ProgressTrackingFrequency.ByStopwatch());

                ProgressEventHandler progressHandler = (region, message, current, count, watch) =>
                {
                    // Adding 1 turns the worksheet's 0-based position into a 1-based count for
                    // display; the two-space indent nests it under the file progress line.
                    if (worksheetTracker.TrackProgress(new WorksheetProgress(
                            worksheet.Status.Value, message, current + 1, count)))
                    {
                        outflow.Rewrite("  " + worksheetTracker.ProgressReported.ToString());
                    }
                };

                worksheet.OnProgressChanged += progressHandler;

                try
                {
                    return HandleWorksheet(worksheet, file);
                }
                finally
                {
                    // The handler is detached before the using block disposes the worksheet.
                    worksheet.OnProgressChanged -= progressHandler;
                }
            }
        }

        /// <summary>
        /// Runs input loading, evaluation and output saving in that order, each timed separately,
        /// and returns false at the first failed step so later steps and the caller's export and
        /// printing are skipped. When a data source or target is set but no matching plug-in
        /// exists, that step also fails.
        /// </summary>
        protected bool CalculateWorksheet(Worksheet worksheet, FileContext context)
        {
            Stopwatch watch = Stopwatch.StartNew();   // Exclude worksheet loading

            if (InitialDataSource != null)
            {
                bool inputError = false;

                IPluginDataInputOutput inputPlugin = commandLine.GetDataSourcePlugin();
                if (inputPlugin != null)
                {
                    var newDefs = new List<Definition>();
                    // The plug-in fills newDefs and this store; the definitions reach the
                    // worksheet only if loading did not throw.
                    var store = new Math.Store(new Math.EvaluationContext(worksheet.SessionProfile));

                    try
                    {
                        // The input stream is closed before the definitions are applied.
                        using (var s = InitialDataSource.OpenInitialDataStream())
                        {
                            inputPlugin.OpenInitialData(s, newDefs, store);
                        }

                        worksheet.ApplyInitialDefinitions(newDefs);
                    }
                    catch (Exception ex)
                    {
                        // The exception details go to the log only; the console gets the generic
                        // message below.
                        log.Error(ex);
                        inputError = true;
                    }
                }

                watch.Stop();
                outflow.Rewrite("");

                if (inputError)
                {
                    outflow.AppendErrorSectionFormat("- Error occurred in the plug-in during loading input data. Operation failed ({0}).", ElapsedToString(watch.Elapsed));
                    return false;
                }

                if (inputPlugin != null)
                {
                    outflow.WriteLineFormat("- Input data loaded successfully ({0}).", ElapsedToString(watch.Elapsed));
                }
                else
                {
                    outflow.AppendErrorSectionFormat("- No plug-in found to load input data. Loading failed ({0}).", ElapsedToString(watch.Elapsed));
                    return false;
                }
            }

            // Restarted so the calculation time excludes input loading.
            watch = Stopwatch.StartNew();

            bool result = worksheet.StartEvaluationAndWait(0, Int32.MaxValue, checkMaximize: true, forSingleExpressionAndOptions: false);

            watch.Stop();
            outflow.Rewrite("");

            // A false result from evaluation means an abort, and output saving is not attempted.
            if (!result)
            {
                outflow.AppendErrorSectionFormat("- File calculation aborted ({0}).", ElapsedToString(watch.Elapsed));
                return false;
            }

            outflow.WriteLineFormat("- File calculation completed ({0}).", ElapsedToString(watch.Elapsed));

            watch = Stopwatch.StartNew();

            if (ResultDataTarget != null)
            {
                bool outputError = false;

                IPluginDataInputOutput outputPlugin = commandLine.GetDataTargetPlugin();
                if (outputPlugin != null)
                {
                    var regEnum = worksheet.GetRegionsEnumerator();
                    // Only evaluable regions are handed to the output plug-in.
                    regEnum.FilterNonEvaluable = true;

                    try
                    {
                        using (var s = ResultDataTarget.OpenResultDataStream())
                        {
                            outputPlugin.SaveResultData(s, regEnum, context);
                            // The target receives the stream after the plug-in has written to it
                            // and while it is still open.
                            ResultDataTarget.AcquireResultData(s);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        outputError = true;
                    }
                }

                watch.Stop();
                outflow.Rewrite("");

                if (outputError)
                {
                    outflow.AppendErrorSectionFormat("- Error occurred in the plug-in during extracting output data. Operation failed ({0}).", ElapsedToString(watch.Elapsed));
                    return false;
                }

                if (outputPlugin != null)
                {
                    outflow.WriteLineFormat("- Output data extracted successfully ({0}).", ElapsedToString(watch.Elapsed));
                }
                else
                {
                    outflow.AppendErrorSectionFormat("- No plug-in found to extract output data. Operation failed ({0}).", ElapsedToString(watch.Elapsed));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In test mode this replaces opening and calculating. Any exception becomes a failed
        /// result whose text comes from GeneralException.GetErrorText when available and from the
        /// exception message otherwise.
        /// </summary>
        private bool TestWorksheet(Worksheet worksheet, string file)
        {
            outflow.WriteLineFormat("- Testing file \"{0}\".", Path.GetFileName(file));
            string text;

            Stopwatch watch = Stopwatch.StartNew();
            bool result;
            try
            {
                result = worksheet.Test(file, out text);
            }
            catch (Exception ex)
            {
                log.Error(ex);

                result = false;
                var gex = ex as GeneralException;
                text = gex != null
                    ? gex.GetErrorText(worksheet.SessionProfile)
                    : ex.Message;
            }
            watch.Stop();

            outflow.Rewrite("");

            // Whitespace-only test output is not printed.
            text = text.Trim();
            if (!string.IsNullOrEmpty(text)) {
                outflow.WriteLine(text);
            }

            if (!result)
            {
                outflow.AppendErrorSectionFormat("- Testing failed ({0}).", ElapsedToString(watch.Elapsed));
            }
            else
            {
                outflow.WriteLineFormat("- File tested OK ({0}).", ElapsedToString(watch.Elapsed));
            }

            return result;
        }

        private bool ExportWorksheet(Worksheet worksheet, string file, FileContext loadContext,
            ExportSettings settings)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // Target file name
            var fileInfo= new FileInfo(file);
            // Keeps the source directory and replaces the extension: with FileExtension ".pdf",
            // "data/calc.sheet" becomes "data/calc.pdf".
            string outputFullFileName = Path.Combine(fileInfo.Directory.ToString(), Path.GetFileNameWithoutExtension(fileInfo.Name) + settings.FileExtension);

            // Starts true and is set to false only by the completion callback when it reports a
            // failure.
            bool exportResult = true;

            // Derived from the context the file was loaded with; it is disposed once saving
            // returns.
            using (var context = new FileContext(loadContext, outputFullFileName)
            {
                Action = settings.Options
            })
            {
                context.OnActionCompleted += (Worksheet sheet, bool success) =>
                {
                    watch.Stop();

                    outflow.Rewrite("");

                    if (!success)
                    {
                        outflow.AppendErrorSectionFormat("- File creation failed ({0}): \"{1}\".", ElapsedToString(watch.Elapsed), Path.GetFileName(outputFullFileName));
                        exportResult = false;
                    }
                    else
                    {
                        outflow.WriteLineFormat("- File created ({0}): \"{1}\".", ElapsedToString(watch.Elapsed), Path.GetFileName(outputFullFileName));
                    }
                };

                context.ErrorOccured += (ctx,message) =>
                {
                    outflow.AppendErrorSectionFormat("Error: {0}", message);
                };

                DataFiles.SaveFileType(worksheet, context);
            }

            return exportResult;
        }

        /// <summary>
        /// Returns nothing, so printing never changes a file's result; exceptions are reported
        /// through SilentModePrinting.HandleException.
        /// </summary>
        private void PrintWorksheet(Worksheet worksheet, string file, PrintingSettings settings)
        {
            Stopwatch watch = Stopwatch.StartNew();

            var doc = new PrintWorksheet();
            doc.doc.DocumentName = Path.GetFileNameWithoutExtension(file);

            // An empty name keeps the printer already set in the document's settings.
            if (!String.IsNullOrEmpty(settings.PrinterName))
            {
                doc.PrinterSettings.PrinterName = settings.PrinterName;
            }

            var printing = new SilentModePrinting(new Font(FontFamily.GenericSansSerif, 8.25f), doc, outflow);
            var context = new ExportContext(worksheet);

            printing.QuickExport(context);

            watch.Stop();

            outflow.Rewrite("").WriteLineFormat("- File sent to print out ({0}).", ElapsedToString(watch.Elapsed));
        }

        /// <summary>
        /// Unless in test mode, the steps run as open, calculate, export, print. A failed open or
        /// calculation stops there. A failed export makes the result false but printing still runs.
        /// </summary>
        private bool HandleWorksheet(Worksheet worksheet, string file)
        {
            if (commandLine.IsTestMode)
            {
                return TestWorksheet(worksheet, file);
            }

            Stopwatch watch = Stopwatch.StartNew();

            // SuppressUI keeps the file-loading code from trying to show any interface.
            var context = new FileContext(worksheet.SessionProfile, file)
            {
                SuppressUI = true
            };

            context.ErrorOccured += (ctx, message) =>
            {
                outflow.AppendErrorSectionFormat("Error: {0}", message);
            };

            bool openResult = DataFiles.OpenFileType(worksheet, context);

            watch.Stop();
            outflow.Rewrite("");

            if (!openResult)
            {
                outflow.AppendErrorSectionFormat("- Cannot open file ({0}): {1}.", ElapsedToString(watch.Elapsed), Path.GetFileName(file));
                return false;
            }

            outflow.WriteLineFormat("- File opened ({0}): {1}.", ElapsedToString(watch.Elapsed), Path.GetFileName(file));

            bool result = CalculateWorksheet(worksheet, context);

            if (!result)
            {
                return false;
            }

            ExportSettings exportSettings;
            if (commandLine.IsExporting(out exportSettings))
            {
                result &= ExportWorksheet(worksheet, file, context, exportSettings);
            }

            PrintingSettings printingSettings;
            if (commandLine.IsPrinting(out printingSettings))
            {
                PrintWorksheet(worksheet, file, printingSettings);
            }

            return result;
        }
    }

    /// <summary>
    /// Sends printing exceptions to the text output as error sections.
    /// </summary>
    public class SilentModePrinting : Printing
    {
        private readonly ITextOutFlow outflow;

        protected override void HandleException(Exception ex)
        {
            outflow.AppendErrorSectionFormat("- Exception occured on printing: {0}", ex.Message);
        }

        public SilentModePrinting(Font font, PrintWorksheet doc, ITextOutFlow outflow)
            : base(font, doc)
        {
            this.outflow = outflow;
        }
    }
}
