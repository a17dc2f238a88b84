/*
 * Drives the worksheet calls that silent mode makes: opening, evaluating, exporting, testing
 * sheets and applying initial definitions. Each test builds a non-interactive worksheet on the
 * shared session after making sure the text, area, math and file-type plugins are loaded. It
 * writes an edited copy of the Data/Sheet.sm sample to a temporary file. The sample's math region
 * holds 2+3, and the tests change its operands to force other results. Plugin documentation and
 * progress tracking are checked separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TalviMex.Controls;
using TalviMex.Controls.ProgressTracking;
using TalviMex.Extensibility.Documentation;
using TalviMex.Manager;
using Xunit;
using FileTypePlugin = TalviMexFileType.TalviMexFileType;

namespace TalviMex.Tests
{
	/// <summary>
	/// The file work of silent mode, which runs behind the licence check, called directly.
	/// </summary>
	[Collection("Session")]
	public class SilentFilesTests
	{
		private static string SheetText([CallerFilePath] string source = "")
		{
			// CallerFilePath is filled in at compile time with this source file's path, so the
			// sample is read from the Data folder beside the source, not from the build output.
			return File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "Data", "Sheet.sm"));
		}

		private static NonInteractiveWorksheet NewWorksheet()
		{
			var profile = TestSession.Profile;
			// Each loader is a generic method. Its type argument names the plugin to look for in
			// the process-wide GlobalProfile, so a plugin already loaded by another test is not
			// loaded twice.
			foreach (var load in new Action[] { PluginsManager.LoadReferenced<TextImpl>, PluginsManager.LoadReferenced<AreaImpl>,
				PluginsManager.LoadReferenced<MathImpl>, PluginsManager.LoadReferenced<FileTypePlugin> })
			{
				if (!GlobalProfile.Plugins.Any(p => p.Plugin.GetType() == load.Method.GetGenericArguments()[0]))
					load();
			}
			return new NonInteractiveWorksheet(profile, PresentationMode.Worksheet);
		}

		private static string TempSheet(string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sm");
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void OpenedSheetIsCalculatedAndExportedWithItsResults()
		{
			// Changing operand 3 to 4 turns 2+3 into 2+4, so the export must hold the result 6.
			string source = TempSheet(SheetText().Replace("<e type=\"operand\">3</e>", "<e type=\"operand\">4</e>"));
			string target = Path.ChangeExtension(source, ".out.sm");
			using (var worksheet = NewWorksheet())
			{
				var context = new FileContext(worksheet.SessionProfile, source) { SuppressUI = true };
				Assert.True(DataFiles.OpenFileType(worksheet, context));
				Assert.True(worksheet.StartEvaluationAndWait(0, int.MaxValue, checkMaximize: true, forSingleExpressionAndOptions: false));
				// The null start remains if the completion event never fires. NotEqual(false) then
				// passes for null or true, so the test fails only on a reported failure.
				bool? completed = null;
				using (var export = new FileContext(context, target))
				{
					export.OnActionCompleted += (sheet, success) => completed = success;
					DataFiles.SaveFileType(worksheet, export);
				}
				Assert.NotEqual(false, completed);
				Assert.Contains("<e type=\"operand\">6</e>", File.ReadAllText(target));
			}
		}

		[Fact]
		public void TestFailsWithItsTextWhenAStatedResultIsWrong()
		{
			using (var worksheet = NewWorksheet())
			{
				// When every stated result matches, Test returns true with empty text. Changing 5
				// to 7 makes the sheet claim 2+3=7, and the text names that expression.
				Assert.True(worksheet.Test(TempSheet(SheetText()), out string text));
				Assert.Equal("", text);
			}
			using (var worksheet = NewWorksheet())
			{
				Assert.False(worksheet.Test(TempSheet(SheetText().Replace("<e type=\"operand\">5</e>", "<e type=\"operand\">7</e>")), out string text));
				Assert.Contains("2+3=7", text);
			}
		}

		[Fact]
		public void InitialDefinitionsChangeAResult()
		{
			using (var worksheet = NewWorksheet())
			{
				Assert.True(DataFiles.OpenFileType(worksheet, new FileContext(worksheet.SessionProfile,
					TempSheet(SheetText().Replace("<e type=\"operand\">3</e>", "<e type=\"operand\">k</e>")))));
				// k has no parameters and the value 10, and it is applied before evaluation, so
				// 2+k evaluates to 12.
				worksheet.ApplyInitialDefinitions(new List<Definition> { new Definition("k", new Term[0], new Entry("10")) });
				Assert.True(worksheet.StartEvaluationAndWait(0, int.MaxValue, checkMaximize: true, forSingleExpressionAndOptions: false));
				var math = worksheet.RegionsManager.GetList().OfType<RegionEvaluable>().Single();
				Assert.Equal("2+k=12", ((IRegionWithEditableText)math).SerializedValue);
			}
		}

		[Fact]
		public void PluginSummaryListsTheFunctionsOfThePluginAskedFor()
		{
			// The worksheet is built only to load the standard plugins and is disposed at once.
			NewWorksheet().Dispose();
			var plugin = new SpecialFunctions.SpecialFunctions();
			var guid = Guid.NewGuid();
			// The fresh Guid makes GenerateSummaries select only this plugin. The finally block
			// removes it so later tests in the process do not see it.
			GlobalProfile.Plugins.Add(new PluginInfo(plugin, new AssemblyInfo("SpecialFunctions", new Version(1, 0), guid), "", new List<string>()));
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			try
			{
				var summaries = new PluginDocumentationGenerator(TestSession.Profile).GenerateSummaries(new[] { guid });
				new PluginDocumentationSerializer().WriteToFiles(summaries, new[] { file });
				string xml = File.ReadAllText(file);
				Assert.Contains("<Name>gamma</Name>", xml);
				Assert.DoesNotContain("TextImpl", xml);
			}
			finally
			{
				GlobalProfile.Plugins.RemoveAll(p => p.Plugin == plugin);
			}
		}

		[Fact]
		public void ProgressTrackerReportsPerItsFrequency()
		{
			// Always reports every call and keeps the latest progress, giving "1 of 2 files
			// handled." ByStopwatch reports the first call but refuses the second, which comes
			// straight after it, so the reported progress still has 0 handled.
			var always = new ProgressTracker<FileProgress>(ProgressTrackingFrequency.Always());
			Assert.True(always.TrackProgress(new FileProgress(0, 2)));
			Assert.True(always.TrackProgress(new FileProgress(1, 2)));
			Assert.Equal("1 of 2 files handled.", always.ProgressReported.ToString());
			var throttled = new ProgressTracker<FileProgress>(ProgressTrackingFrequency.ByStopwatch());
			Assert.True(throttled.TrackProgress(new FileProgress(0, 2)));
			Assert.False(throttled.TrackProgress(new FileProgress(1, 2)));
			Assert.Equal(0, throttled.ProgressReported.Handled);
		}
	}
}
