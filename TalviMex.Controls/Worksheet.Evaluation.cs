using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
	public abstract partial class Worksheet
	{
		private EvaluationContext evaluationContext;
		private Thread evaluationThread;
		private bool evaluationAborted;

		/// <summary>
		/// Reports each region as evaluation reaches it.
		/// </summary>
		public event ProgressEventHandler OnProgressChanged;

		private void CreateEvaluationContext()
		{
			this.evaluationContext = new EvaluationContext(this.SessionProfile, this.Params);
			this.evaluationContext.OnProgressChanged += (region, message, current, count, watch) =>
			{
				if (this.OnProgressChanged != null)
					this.OnProgressChanged(region, message, current, count, watch);
			};
		}

		/// <summary>
		/// The worksheet's evaluation context (it keeps the breakpoints), brought up to date with
		/// the worksheet parameters.
		/// </summary>
		public EvaluationContext GetEvaluationContext()
		{
			this.evaluationContext.FileName = this.Params.FileName;
			this.evaluationContext.GeneratorVersion = this.Params.GeneratorVersion;
			this.evaluationContext.OutputUnitsSystem = this.Params.OutputUnitsSystem;
			this.evaluationContext.OnError = this.Params.OnError;
			this.evaluationContext.SuppressUI = this.Params.SuppressUI;
			return this.evaluationContext;
		}

		/// <summary>
		/// Sets or, with toggle, switches a breakpoint on a term.
		/// </summary>
		public void AddBreakpoint(Term term, bool toggle)
		{
			this.evaluationContext.AddBreakpoint(term, toggle);
		}

		/// <summary>
		/// Evaluates, on another thread, the evaluable regions with indexes from first to last of
		/// the list being edited, in order, with one store that starts with the definitions made
		/// before them. Without forceRecalculation the regions already up to date are passed over
		/// (their definitions still count). The status holds Calculation meanwhile; with
		/// addHistoryPoint the changes become one history step. A running evaluation is stopped
		/// first.
		/// </summary>
		public void StartEvaluation(int first, int last, bool forceRecalculation, bool addHistoryPoint)
		{
			if (Thread.CurrentThread == this.evaluationThread)
				return;
			this.StopEvaluation();
			this.evaluationAborted = false;
			this.Status.Add(DocumentStatusValue.Calculation);
			this.evaluationThread = new Thread(() => this.Evaluate(first, last, forceRecalculation, addHistoryPoint));
			this.evaluationThread.IsBackground = true;
			this.evaluationThread.Start();
		}

		/// <summary>
		/// Starts an evaluation and waits for it, looking every checkInterval milliseconds, at most
		/// millisecondsTimeout (a negative value waits without limit). True when it finished without
		/// being stopped.
		/// </summary>
		public bool StartEvaluationAndWait(int first, int last, bool forceRecalculation, int millisecondsTimeout, int checkInterval, bool addHistoryPoint)
		{
			this.StartEvaluation(first, last, forceRecalculation, addHistoryPoint);
			Stopwatch watch = Stopwatch.StartNew();
			while (this.Status.Contains(DocumentStatusValue.Calculation))
			{
				if (millisecondsTimeout >= 0 && watch.ElapsedMilliseconds >= millisecondsTimeout)
					return false;
				Thread.Sleep(checkInterval);
			}
			return !this.evaluationAborted;
		}

		/// <summary>
		/// Stops a running evaluation and waits until it has ended.
		/// </summary>
		private void StopEvaluation()
		{
			Thread thread = this.evaluationThread;
			if (thread == null || !thread.IsAlive || Thread.CurrentThread == thread)
				return;
			this.evaluationContext.TerminateNext = true;
			thread.Join();
		}

		private void Evaluate(int first, int last, bool forceRecalculation, bool addHistoryPoint)
		{
			EvaluationContext context = this.GetEvaluationContext();
			context.TerminateNext = false;
			try
			{
				if (addHistoryPoint)
				{
					using (this.History.CreateTransaction(false))
						this.EvaluateRegions(context, first, last, forceRecalculation);
				}
				else
					this.EvaluateRegions(context, first, last, forceRecalculation);
			}
			finally
			{
				context.TerminateNext = false;
				this.Status.Remove(DocumentStatusValue.Calculation);
				RegionEvaluable current = this.CurrentRegion as RegionEvaluable;
				if (current != null && current.Focused && !string.IsNullOrEmpty(current.ErrorText))
					this.ShowError(current, true);
				this.Invalidate();
			}
		}

		private void EvaluateRegions(EvaluationContext context, int first, int last, bool forceRecalculation)
		{
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterNonEvaluable = true;
			regions.AbsoluteDefinitions = this.AbsoluteDefinitions;
			regions.FilterAllBefore = first;
			if (last < int.MaxValue)
				regions.FilterAllAfter = last;

			List<RegionEvaluable> list = new List<RegionEvaluable>();
			Store store = null;
			while (regions.MoveNext())
			{
				if (store == null)
					store = regions.CreateStore(context);
				list.Add((RegionEvaluable)regions.Current);
			}

			Stopwatch watch = Stopwatch.StartNew();
			for (int i = 0; i < list.Count; i++)
			{
				RegionEvaluable region = list[i];
				if (!forceRecalculation && region.InDate)
				{
					RegionsEnumerator.AddDefinitions(store, region);
					continue;
				}
				context.ProgressChange(region, "Evaluating", i + 1, list.Count, watch);
				region.SetEvaluationState(true);
				region.InEvaluation = true;
				try
				{
					region.OnEvaluation(store);
					region.InDate = true;
					context.ChangeErrorState(region, false);
				}
				catch (InterruptCalculationException)
				{
					this.evaluationAborted = true;
				}
				catch (Exception e)
				{
					GeneralException error = e as GeneralException;
					region.ErrorText = error != null ? error.GetErrorText(this.SessionProfile) : e.Message;
					region.InDate = true;
					context.ChangeErrorState(region, true);
				}
				finally
				{
					region.InEvaluation = false;
					region.SetEvaluationState(false);
					region.Invalidate();
				}
				if (this.evaluationAborted || context.TerminateNext)
				{
					this.evaluationAborted = true;
					break;
				}
			}
		}
	}
}
