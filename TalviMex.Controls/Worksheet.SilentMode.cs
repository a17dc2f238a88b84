using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// What silent mode does with a worksheet: initial definitions, a whole evaluation within the
	/// time limit, and a test of the results a file holds.
	/// </summary>
	public abstract partial class Worksheet : IDisposable
	{
		/// <summary>
		/// The definitions come before every region's, as if made above the first one.
		/// </summary>
		public void ApplyInitialDefinitions(List<Definition> definitions)
		{
			this.AbsoluteDefinitions.AddRange(definitions);
		}

		/// <summary>
		/// Evaluates the regions first to last and waits; with checkMaximize the evaluation must end
		/// within Params.EvaluationOptions.MaxTimeMs (zero or less: no limit). True when it ended
		/// without being stopped. Every region is recalculated; forSingleExpressionAndOptions has no
		/// effect on a whole worksheet.
		/// </summary>
		public bool StartEvaluationAndWait(int first, int last, bool checkMaximize, bool forSingleExpressionAndOptions)
		{
			int maxTimeMs = this.Params.EvaluationOptions.MaxTimeMs;
			int timeout = checkMaximize && maxTimeMs > 0 ? maxTimeMs : Timeout.Infinite;
			return this.StartEvaluationAndWait(first, last, true, timeout, 10, false);
		}

		/// <summary>
		/// Opens the file, evaluates it and compares each evaluable region with what the file holds.
		/// The text lists the regions whose content changed; true when none did.
		/// </summary>
		public bool Test(string path, out string text)
		{
			var context = new FileContext(this.SessionProfile, path) { SuppressUI = true };
			if (!DataFiles.OpenFileType(this, context))
			{
				text = "The file cannot be opened.";
				return false;
			}

			List<string> expected = this.GetEvaluableContents();
			if (!this.StartEvaluationAndWait(0, int.MaxValue, true, false))
			{
				text = "The calculation was aborted.";
				return false;
			}

			List<string> actual = this.GetEvaluableContents();
			var sb = new StringBuilder();
			for (int i = 0; i < expected.Count && i < actual.Count; i++)
			{
				if (expected[i] != actual[i])
					sb.AppendFormat("Region {0}: expected {1}, got {2}", i + 1, expected[i], actual[i]).AppendLine();
			}
			text = sb.ToString();
			return sb.Length == 0;
		}

		private List<string> GetEvaluableContents()
		{
			var contents = new List<string>();
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterNonEvaluable = true;
			while (regions.MoveNext())
				contents.Add(TermsConverter.ToString(((RegionEvaluable)regions.Current).Terms));
			return contents;
		}

		/// <summary>
		/// Stops a running evaluation.
		/// </summary>
		public virtual void Dispose()
		{
			this.StopEvaluation();
		}
	}
}
