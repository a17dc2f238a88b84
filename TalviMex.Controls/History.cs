/*
 * Keeps the undo/redo history of one worksheet. Region events are collected into the innermost
 * open transaction. When the outermost transaction is disposed, its merged changes become one
 * WorksheetChange step, and the step's Backward states are filled in from earlier steps. Undo and
 * Redo move CurrentStep and replay a step's region removals, additions and edits inside an
 * ignoring transaction, so the replay is not recorded again. Transactions also track which region
 * an update started from and whether sorting or re-evaluation is needed. Evaluation runs only when
 * the last transaction closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Представляет контроллер истории изменений <see cref="RegionBase"/> в рамках одной рабочей области (Worksheet).
	/// </summary>
	public class HistoryManager
	{
		#region types

		/// <summary>
		/// Указывает тип доступности истории изменений в данный момент.
		/// </summary>
		#region[Public][Type][StepType]

		[Flags]
		public enum StepType : byte
		{
			/// <summary>
			/// Истории изменений нет, следовательно нет возможности уго или иного действия.
			/// </summary>
			Empty	 = 0x00,

			/// <summary>
			/// Есть история изменений, доступна отмена последнего изменения.
			/// </summary>
			Backward = 0x01,

			/// <summary>
			/// Есть будущие изменения, которые доступны после отмены текущего шага, доступен повтор ранее отмененного изменения.
			/// </summary>
			Forward = 0x02
		}
		#endregion [Public][Type][StepType]

		/// <summary>
		/// Представляет тип изменения для конкретного <see cref="RegionBase"/>
		/// </summary>
		#region[Public][Type][RegionChangeType]

		public enum RegionChangeType : byte
		{
			/// <summary>
			/// Сам регион не был добавлен или удален, сохранены изменения в составе.
			/// </summary>
			Edit,

			/// <summary>
			/// Был добавлен регион, точные внутренние изменения не записаны.
			/// </summary>
			Add,

			/// <summary>
			/// Был удален регион, точные внутренние изменения не записаны.
			/// </summary>
			Remove
		};
		#endregion [Public][Type][RegionChangeType]

		#endregion types


		#region[Public][Property][Status]
		/// <summary>
		/// Backward is available only above the initial mark, so Undo cannot go past MarkAsInitial.
		/// Forward is available while steps undone from the tail are still kept.
		/// </summary>
		public StepType Status
		{
			get
			{
				StepType status = StepType.Empty;
				if (CurrentStep > clearStep)
					status |= StepType.Backward;
				if (lastStep >= 0 && CurrentStep < lastStep)
					status |= StepType.Forward;

				return status;
			}
		}
		#endregion [Public][Property][Status]

		#region[Private][Property][CurrentStep]
		/// <summary>
		/// Every real change of the index asks the worksheet to refresh its page status.
		/// </summary>
		private int CurrentStep
		{
			get
			{
				return currentStep;
			}
			set
			{
				if (currentStep != value)
				{
					currentStep = value;
					worksheet.PageStatusManager(false);
				}
			}
		}
		#endregion [Private][Property][CurrentStep]

		#region[Public][Property][IsSaved]
		/// <summary>
		/// Состояние сохраненности <see cref="Worksheet"/>.
		/// </summary>
		public bool IsSaved
		{
			// For example, after the constructor every mark is -1, so the sheet counts as saved.
			// After one recorded step CurrentStep is 0 and the sheet is unsaved, until MarkAsSaved
			// sets zeroStep to 0.
			get
			{
				// The sheet also counts as saved at the initial mark when no save was made after
				// that mark, so returning to it with Undo clears the unsaved state.
				return zeroStep == CurrentStep
					|| clearStep == CurrentStep && zeroStep < clearStep;
			}
		}
		#endregion [Public][Property][IsSaved]

		/// <summary>
		/// Создает объект типа <see cref="HistoryManager"/>, который отслеживает состояние <see cref="Worksheet"/>.
		/// </summary>
		/// <param name="sheet">
		/// Объект для отслеживания.
		/// </param>
		#region[Public][Constructor]

		public HistoryManager(Worksheet sheet)
		{
			worksheet = sheet;
			// -1 means "before the first step". From here on, the step list holds lastStep + 1
			// entries.
			clearStep = -1;
			zeroStep = clearStep;
			currentStep = clearStep;
			lastStep = clearStep;
			steps = new List<WorksheetChange>();
			transactionManager = new TransactionsManager(this);
		}

		#endregion [Public][Constructor]


		#region[Private][Method][EvaluationRequestFunc]
		/// <summary>
		/// Serializes CreateStepOneThreadOnly, which reads and rewrites the step list and the step
		/// indices.
		/// </summary>
		private readonly object createStepLock = new object();
		private void EvaluationRequestFunc(RegionBase sender, bool immediate)
		{
			// The region's current location is passed as both the old and the new position, so
			// only the evaluation request counts, not a move.
			ScheduleUpdate(sender, sender.Location, immediate, false);
		}
		#endregion [Private][Method][EvaluationRequestFunc]


		#region[Public][Method][RegisterRegion]
		/// <summary>
		/// Регистрирует <see cref="RegionBase"/> для истории изменений.
		/// </summary>
		/// <param name="region">
		/// У определенного для наблюдения <see cref="RegionBase"/>.
		/// </param>
		/// <param name="makeCurrent">
		/// Указывает, является ли текущей этот регион в его списке регионов.
		/// </param>
		public void RegisterRegion(RegionBase region, bool makeCurrent)
		{
			region.Changed					+= OnHistoryChanged;
			region.FocusChanged				+= OnFocusChanged;
			region.BeforeLocationChanged	+= OnBeforeRegionLocationChanged;
			if (region is RegionEvaluable)
				((RegionEvaluable)region).EvaluationRequest	+= EvaluationRequestFunc;

			// A region that is empty when registered is recorded without data. A later edit can
			// fill that Add entry through HandleEmptyChanges.
			PrepareStep(region, RegionChangeType.Add, region.IsEmpty());

			// Evaluation is requested when the new region is not made current, and sorting is
			// always requested because the region set changed.
			ScheduleUpdate(region, region.Location, !makeCurrent, true);
		}
		#endregion [Public][Method][RegisterRegion]

		#region[Public][Method][UnregisterRegion]
		/// <summary>
		/// Отменяет регистрацию <see cref="RegionBase"/> для истории изменений.
		/// </summary>
		/// <param name="region">
		/// У подключенного для наблюдения <see cref="RegionBase"/>.
		/// </param>
		public void UnregisterRegion(RegionBase region)
		{
			region.Changed					-= OnHistoryChanged;
			region.FocusChanged				-= OnFocusChanged;
			region.BeforeLocationChanged	-= OnBeforeRegionLocationChanged;
			if (region is RegionEvaluable)
				((RegionEvaluable)region).EvaluationRequest -= EvaluationRequestFunc;

			// Removals carry no state. Undo restores the region object itself through RegionsAdd.
			PrepareStep(region, RegionChangeType.Remove, true);

			ScheduleUpdate(region, region.Location, true, true);
		}
		#endregion [Public][Method][UnregisterRegion]


		#region[Public][Method][MarkAsSaved]
		/// <summary>
		/// Регистрирует событие сохранения <see cref="Worksheet"/> и обновляет состояние истории <see cref="IsSaved"/> как сохраненного.
		/// </summary>
		public void MarkAsSaved()
		{
			// Only remembers the index. If later steps are discarded after an undo,
			// CreateStepOneThreadOnly makes this mark unreachable.
			zeroStep = CurrentStep;
		}
		#endregion [Public][Method][MarkAsSaved]

		#region[Public][Method][MarkAsInitial]
		/// <summary>
		/// Помещают условную точку в историю изменений, для быстрой отмены всех сделанных действий.
		/// </summary>
		public void MarkAsInitial()
		{
			// Status reports Backward only while CurrentStep is above this index.
			clearStep = CurrentStep;
		}
		#endregion [Public][Method][MarkAsInitial]

		#region[Public][Method][Undo]
		/// <summary>
		/// Отменяет последнее изменение в <see cref="Worksheet"/>.
		/// </summary>
		public void Undo()
		{
			// History is not moved while the sheet is calculating.
			if (worksheet.Status.Contains(DocumentStatusValue.Calculation))
				return;
			if ((Status & StepType.Backward) != StepType.Backward)
				return;

			// The step being undone is the one at the old index, hence the + 1 below. The index
			// moves even when that step turns out to be empty.
			CurrentStep--;

			WorksheetChange step = steps[CurrentStep + 1];
					
			if (step.Changes.Count == 0)
			{
				return;
			}

			// The ignoring transaction keeps the region events raised by the replay out of the
			// history. Its Dispose still sorts and evaluates if the replay asked for it.
			using (this.CreateTransaction(true))
			{
				try
				{
					worksheet.SuppressLayout();
					worksheet.SelectRegions(SelectionType.None);

					// Regions added by the step are removed first, removed ones are restored next,
					// and the Backward states of edited regions are applied last.
					RegionsRemove(true, step);
					RegionsAdd(true, step);
					RegionsChange(true, step);
				}
				finally
				{
					worksheet.ResumeLayout();
				}
			}
		}
		#endregion [Public][Method][Undo]

		#region[Public][Method][Redo]
		/// <summary>
		/// Повторяет отмененное <see cref="Undo"/> изменение в <see cref="Worksheet"/>.
		/// </summary>
		public void Redo()
		{
			if (worksheet.Status.Contains(DocumentStatusValue.Calculation))
				return;
			if ((Status & StepType.Forward) != StepType.Forward)
				return;

			// Redo replays steps[CurrentStep] after the increment, with the Add and Remove roles
			// the other way round and the Forward states applied.
			CurrentStep++;

			WorksheetChange step = steps[CurrentStep];

			if (step.Changes.Count == 0)
			{
				return;
			}

			using (this.CreateTransaction(true))
			{
				try
				{
					worksheet.SuppressLayout();
					worksheet.SelectRegions(SelectionType.None);

					RegionsRemove(false, step);
					RegionsAdd(false, step);
					RegionsChange(false, step);
				}
				finally
				{
					worksheet.ResumeLayout();
				}
			}
		}
		#endregion [Public][Method][Redo]


		#region[Public][Method][CreateTransaction]
		/// <summary>
		/// Создает транзакцию в рамках которой, допускается создание большого количества действий без отслеживания истории, чтобы консолидировать изменения в этой транзакции до одного действия истории.
		/// </summary>
		/// <param name="ignore">
		/// Игнорировать любые последующие события.
		/// </param>
		public Transaction CreateTransaction(bool ignore = false)
		{
			// Transactions nest. Each one is used with using, and disposing it ends it in the
			// order described at Transaction.Dispose.
			return transactionManager.Push(ignore);
		}
		#endregion [Public][Method][CreateTransaction]


		#region[Private][Method][ScheduleUpdate]
		private void ScheduleUpdate(RegionBase region, Point location, bool evaluationRequired, bool sortingRequired)
		{
			// Outside a transaction, update, sorting and evaluation requests are dropped.
			if (transactionManager.IsEmpty) return;
			transactionManager.Peek().Update(region, location, evaluationRequired, sortingRequired);
		}
		#endregion [Private][Method][ScheduleUpdate]

		#region[Private][Method][TryRegisterChanges]
		private bool TryRegisterChanges(List<RegionChange> changes)
		{
			// Returns true when the changes were absorbed: dropped by an ignoring top transaction,
			// or merged into the open one. Returns false only when no transaction is open.
			if (transactionManager.IsIgnore()) return true;

			if (!transactionManager.IsEmpty)
			{
				transactionManager.Handle(changes);
				return true;
			}

			return false;
		}
		#endregion [Private][Method][TryRegisterChanges]

		#region[Private][Method][CreateStep]
		private void CreateStep(List<RegionChange> changes)
		{
			lock (createStepLock)
			{
				CreateStepOneThreadOnly(changes);
			}
		}
		private void CreateStepOneThreadOnly(List<RegionChange> changes)
		{
			// At a nested transaction's Dispose, the parent is already on top, so its changes go
			// into the parent and no step is created yet.
			if (TryRegisterChanges(changes)) return;

			// After an undo, the undone tail is cut. For example, with 5 steps, lastStep 4 and
			// CurrentStep 2, steps 3 and 4 are removed and lastStep becomes 2.
			if (lastStep != CurrentStep)
			{
				steps.RemoveRange(CurrentStep + 1, steps.Count - CurrentStep - 1);
				lastStep = CurrentStep;
				// A saved state in the discarded branch can no longer be reached.
				if (zeroStep > CurrentStep)
					zeroStep = int.MaxValue;
			}

			WorksheetChange item = new WorksheetChange(changes);

			if (CurrentStep >= 0)
			{
				// If the current step already records every change of the new item with an equal
				// Forward state, no step is created.
				if (steps[CurrentStep].Contains(item))
					return;

				// Fills the current step's data-less Add entries with this item's state for the
				// same regions, and removes those entries from the item.
				HandleEmptyChanges(item, steps[CurrentStep]);
			}

			// Gives each change the state it had before. A change whose state is unchanged drops
			// out.
			FindBackwardChanges(item);

			// A step in which nothing is left to record would only be an empty Undo, so none is
			// added.
			if (item.Changes.Count == 0)
			{
				return;
			}

			CurrentStep++;
			lastStep = CurrentStep;
			steps.Add(item);
		}
		/// <summary>
		/// For each change, looks back from CurrentStep for the latest step touching the same
		/// region and uses that step's Forward as this change's Backward. If no such step exists,
		/// Backward stays null and Undo leaves that region's state as is. If Backward equals
		/// Forward, the change is a no-op and is removed. The outer loop runs backward so that
		/// RemoveAt does not shift entries still to be visited.
		/// </summary>
		private void FindBackwardChanges(WorksheetChange step)
		{
			for (int i = step.Changes.Count - 1; i >= 0; i--)
			{
				for (int j = CurrentStep; j >= 0; j--)
				{
					bool removed = false;
					foreach (RegionChange change in steps[j].Changes)
						if (change.Region == step.Changes[i].Region)
						{
							step.Changes[i].Backward = change.Forward;
							if (step.Changes[i].Backward != null
								&& step.Changes[i].Forward != null
								&& step.Changes[i].Backward.Equals(step.Changes[i].Forward))
							{
								step.Changes.RemoveAt(i);
							}
							removed = true;
							break;
						}
					if (removed) break;
				}
			}
		}
		/// <summary>
		/// For each source change, finds a target change on the same region with no Forward yet.
		/// That target change takes the source's state, and the source change is removed.
		/// </summary>
		private static void HandleEmptyChanges(WorksheetChange source, WorksheetChange target)
		{
			for (int i = source.Changes.Count - 1; i >= 0; i--)
			{
				for (int j = target.Changes.Count - 1; j >= 0; j--)
				{
					if (target.Changes[j].Forward == null && target.Changes[j].Region == source.Changes[i].Region)
					{
						target.Changes[j].Forward = source.Changes[i].Forward;
						source.Changes.RemoveAt(i);
						break;
					}
				}
			}
		}
		#endregion [Private][Method][CreateStep]


		#region[Private][Method][OnHistoryChanged]
		/// <summary>
		/// Stack of open transactions kept in a list, with the last element on top. Peek and Handle
		/// assume it is not empty, and their callers check IsEmpty first.
		/// </summary>
		private class TransactionsManager
		{
			private readonly List<Transaction> transactions;
			private readonly HistoryManager history;

			public bool IsEmpty => transactions.Count == 0;


			public TransactionsManager(HistoryManager history)
			{
				this.history = history;
				transactions = new List<Transaction>();
			}


			public Transaction Push(bool ignore)
			{
				Transaction transaction = new Transaction(history, ignore);
				transactions.Add(transaction);
				return transaction;
			}
			/// <summary>
			/// Removes the given transaction and passes its evaluation source and its approval to
			/// the new top. SortingRequested is not passed on, because each transaction sorts in
			/// its own Dispose.
			/// </summary>
			public Transaction Pop(Transaction transaction)
			{
				transactions.Remove(transaction);
				if (!IsEmpty)
				{
					var parent = transactions[transactions.Count - 1];
					parent.CopyStatus(transaction);
					if (!parent.EvaluationApproved)
						parent.EvaluationApproved = transaction.EvaluationApproved;
				}
				return transaction;
			}
			public Transaction Peek()
			{
				return transactions[transactions.Count - 1];
			}


			/// <summary>
			/// Merges changes into the transaction's list. A change with the same region and type
			/// only updates the stored Forward, so the latest state wins and each region keeps one
			/// entry per type. Other changes are appended. A null target, the list of an already
			/// flushed transaction, is left alone.
			/// </summary>
			private static void NormalizeChanges(List<RegionChange> source, List<RegionChange> target)
			{
				if (target == null) return;

				for (int i = source.Count - 1; i >= 0; i--)
				{
					int j = target.Count - 1;
					for (; j >= 0; j--)
						if (target[j].Region == source[i].Region && target[j].Type == source[i].Type)
						{
							target[j].Forward = source[i].Forward;
							break;
						}
					if (j == -1)
						target.Add(source[i]);
				}
			}
			public void Handle(List<RegionChange> changes)
			{
				var transaction = transactions[transactions.Count - 1];
				NormalizeChanges(changes, transaction.Changes);
			}

			/// <summary>
			/// Only the top transaction's flag counts. Changes of a non-ignoring transaction nested
			/// in an ignoring one are still dropped when merged upward.
			/// </summary>
			public bool IsIgnore()
			{
				if (IsEmpty) return false;

				return transactions[transactions.Count - 1].Ignore;
			}
		}
		/// <summary>
		/// Базовый тип транзакции.
		/// </summary>
		public class Transaction: ChangeRequestContext, IDisposable
		{
			/// <summary>
			/// Owning manager, used to reach the worksheet and the transaction stack.
			/// </summary>
			private readonly HistoryManager history;
			/// <summary>
			/// Snapshot of the evaluable regions' hash codes, taken before the first location
			/// change. Null means no snapshot was taken.
			/// </summary>
			private string hashEval;



			public bool Ignore { get; private set; }
			public bool EvaluationApproved { get; set; }

			public List<RegionChange> Changes { get; private set; }



			public Transaction(HistoryManager history, bool ignore)
			{
				hashEval = null;
				this.history = history;
				this.Ignore = ignore;

				StartCache();
			}



			private void StartCache()
			{
				if (Changes == null)
				{
					Changes = new List<RegionChange>();
				}
			}
			private void FlushCache()
			{
				if (this.Changes != null && this.Changes.Count > 0)
					history.CreateStep(this.Changes);
				Changes = null;
			}

			/// <summary>
			/// Concatenates the hash codes of the evaluable regions in enumeration order, so a
			/// reorder or a swapped region gives a different string.
			/// </summary>
			private void GetRegionsHash(out string hashEval)
			{
				StringBuilder builder = new StringBuilder();
				var regions = history.worksheet.RegionsManager.GetEnumerator();
				regions.FilterNonEvaluable = true;
				while (regions.MoveNext())
				{
					builder.Append(regions.Current.GetHashCode());
				}
				hashEval = builder.ToString();
			}

			/// <summary>
			/// An ignoring transaction still records evaluation and sorting requests, but skips
			/// plain edits.
			/// </summary>
			public void Update(RegionBase region, Point location, bool evaluationRequired, bool sortingRequired)
			{
				// when ignore - the only need - trigger the update if required
				if (Ignore && !(evaluationRequired || sortingRequired))
					return;

				MakeUpdate(region, location, history.worksheet.Params.AutoEvaluation, evaluationRequired, sortingRequired);
				if (evaluationRequired && EvaluationRequested)
					EvaluationApproved = true;
			}
			/// <summary>
			/// Only the first call in a transaction takes the snapshot, so Dispose compares against
			/// the state before any move.
			/// </summary>
			public void PrepareRegionsHash()
			{
				if (string.IsNullOrEmpty(hashEval))
					GetRegionsHash(out hashEval);
			}


			/// <summary>
			/// Chooses the first region index to evaluate from the source region, then starts
			/// evaluation from that index onward.
			/// </summary>
			private void PerformEvaluation()
			{
				int evaluationFirstIndex = 0;
				// If the source region moved, the index of the first evaluable region at or after
				// the old source location is used. If none qualifies, the loop leaves the last
				// region's index.
				if (SourceRegion != null && SourceRegion.Location != SourceLocation)
				{
					var regions = history.worksheet.RegionsManager.GetEnumerator();
					regions.FilterNonEvaluable = true;
					while (regions.MoveNext())
					{
						evaluationFirstIndex = regions.CurrentIndex;
						if (CompareLocations(SourceLocation, regions.Current.Location))
							break;
					}
				}
				else if (SourceRegion != null)
					evaluationFirstIndex = history.worksheet.GetRegionIndex(SourceRegion);

				// An unknown index falls back to evaluating from the start.
				if (evaluationFirstIndex == -1) evaluationFirstIndex = 0;

				if (GlobalProfile.IsWebApplication)
				{
					history.worksheet.StartEvaluationAndWait(
						evaluationFirstIndex, int.MaxValue, 
						forceRecalculation: true, 
						millisecondsTimeout: 3000, 
						checkInterval: 10,
						addHistoryPoint: false);
				}
				else
				{
					history.worksheet.StartEvaluation(evaluationFirstIndex, int.MaxValue, true, false);
				}

				ResetUpdates();
			}
			/// <summary>
			/// Sorts first, so the hash comparison sees the final order. A changed evaluable order
			/// forces re-evaluation from the source region.
			/// </summary>
			public void Dispose()
			{
				if (SortingRequested)
					history.worksheet.SortRegions();

				bool staticChanges = false;
				if (!string.IsNullOrEmpty(hashEval))
				{
					GetRegionsHash(out string hashEval2);
					staticChanges = hashEval != hashEval2;
				}

				if (staticChanges && !Ignore && SourceRegion != null)
					history.ScheduleUpdate(SourceRegion, SourceLocation, true, false);

				if (staticChanges)
					EvaluationApproved = true;

				// Must precede FlushCache. Otherwise CreateStep would find this transaction still
				// on top and merge the changes back into it, and the changes would be lost.
				history.transactionManager.Pop(this);
				FlushCache(); // финализация
				
				// Only the outermost transaction evaluates. Inner ones pass their request and
				// approval upward through Pop.
				if (history.transactionManager.IsEmpty && EvaluationRequested && EvaluationApproved) // если нет транзакций выше
					PerformEvaluation(); // запускается вычисление всех ел, начиная с измененного

				ResetUpdates();

				hashEval = null;
			}
		}

		/// <summary>
		/// Snapshots region order before the first move inside a transaction, for the comparison in
		/// Dispose.
		/// </summary>
		private void OnBeforeRegionLocationChanged(RegionBase sender)
		{
			if (transactionManager.IsEmpty)
				return;

			transactionManager.Peek().PrepareRegionsHash();
		}
		private void OnHistoryChanged(RegionBase sender)
		{
			// The region's referer value "location" marks the change as a move, which requests
			// sorting.
			ScheduleUpdate(sender, sender.Location, false, sender.referer == "location");

			if (transactionManager.IsIgnore())
				return;

			// Edits of empty regions are not recorded, although they still schedule updates.
			if (sender.IsEmpty()) return;
			PrepareStep(sender, RegionChangeType.Edit, false);
		}
		private void OnFocusChanged(RegionBase sender)
		{
			this.worksheet.PageStatusManager(true);
			// Evaluation on losing focus happens only while the body (no header or footer) is edited
			// and the sheet is exactly Editable.
			if (this.worksheet.CurrentContentPlacement != ContentPlacement.None || !this.worksheet.Status.IsIdenticalTo(DocumentStatusValue.Editable))
				return;
			// Schedules evaluation when an evaluable region loses focus, is not InDate and passes
			// CheckEvaluability. This takes effect only inside a transaction.
			if (!sender.Focused
				&& sender is RegionEvaluable
				&& !((RegionEvaluable)sender).InDate
				&& ((RegionEvaluable)sender).CheckEvaluability())
			{
				ScheduleUpdate((RegionEvaluable)sender, sender.Location, true, false);
			}
		}
		#endregion [Private][Method][OnHistoryChanged]


		/// <summary>
		/// Представляет изменение одного <see cref="RegionBase"/> в <see cref="Worksheet"/>. 
		/// </summary>
		#region[Public][Class][RegionChange]
		public class RegionChange
		{
			public RegionChangeType Type { get; private set; }
			public RegionBase Region { get; private set; }
			/// <summary>
			/// State of the region after the change. It is null for removals and for regions added
			/// while empty.
			/// </summary>
			public HistoryStepBase Forward { get; set; }
			/// <summary>
			/// State before the change, filled by FindBackwardChanges and applied by Undo.
			/// </summary>
			public HistoryStepBase Backward { get; set; }
			public RegionChange(RegionBase Region, HistoryStepBase Change, RegionChangeType Type)
			{
				this.Region = Region;
				this.Forward = Change;
				this.Type = Type;
			}
		}
		#endregion [Public][Class][RegionChange]


		#region[Private][Method][PrepareStep]
		/// <summary>
		/// Without an open transaction nothing is recorded. If the region has no history state to
		/// give, the edit is skipped.
		/// </summary>
		private void PrepareStep(RegionBase sender, RegionChangeType type, bool noData)
		{
			if (transactionManager.IsEmpty) return;

			HistoryStepBase step = null;
			if (!noData)
			{
				step = sender.GetHistoryStep();
				if (step == null) return;
			}

			List<RegionChange> changes = new List<RegionChange>
			{
				new RegionChange(sender, step, type),
			};

			TryRegisterChanges(changes);
		}
		#endregion [Private][Method][PrepareStep]

		#region[Private][Method][RegionsChange]
		/// <summary>
		/// Only Edit entries carry states to apply. Entries without a state for the chosen
		/// direction are skipped.
		/// </summary>
		private void RegionsChange(bool undo, WorksheetChange step)
		{
			foreach (RegionChange change in step.Changes)
			{
				if (change.Type != RegionChangeType.Edit) continue;
				HistoryStepBase cur = undo ? change.Backward : change.Forward;
				if (cur == null) continue;
				cur.Apply(change.Region);
			}
		}
		#endregion [Private][Method][RegionsChange]

		#region[Private][Method][RegionsAdd]
		/// <summary>
		/// When undoing, regions with a Remove entry are restored; when redoing, regions with an
		/// Add entry are. Regions without a container are recreated at their original locations.
		/// </summary>
		private void RegionsAdd(bool undo, WorksheetChange step)
		{
			List<RegionBase> regionsToAdd = new List<RegionBase>();
			List<RegionBase> regionsToAddIntoContainer = new List<RegionBase>();
			RegionChangeType typeNeeded = undo ? RegionChangeType.Remove : RegionChangeType.Add;
			foreach (RegionChange change in step.Changes)
			{
				if (change.Type != typeNeeded) continue;

				if (change.Region.Container == null)
					regionsToAdd.Add(change.Region);
				else
					regionsToAddIntoContainer.Add(change.Region);
			}
			if (regionsToAdd.Count > 0)
				worksheet.CreateRegions(regionsToAdd, false, LocationCorrectionMode.PreserveOriginal);
			if (regionsToAddIntoContainer.Count > 0)
				regionsToAddIntoContainer[0].Container.Children.AddRange(regionsToAddIntoContainer);
		}
		#endregion [Private][Method][RegionsAdd]

		#region[Private][Method][RegionsRemove]
		/// <summary>
		/// When undoing, regions with an Add entry are removed; when redoing, regions with a Remove
		/// entry are.
		/// </summary>
		private void RegionsRemove(bool undo, WorksheetChange step)
		{
			List<RegionBase> regionsToRemove = new List<RegionBase>();
			RegionChangeType typeNeeded = undo ? RegionChangeType.Add : RegionChangeType.Remove;
			foreach (RegionChange change in step.Changes)
			{
				if (change.Type != typeNeeded) continue;
				regionsToRemove.Add(change.Region);
			}
			if (regionsToRemove.Count > 0)
				worksheet.RemoveRegions(regionsToRemove);
		}
		#endregion [Private][Method][RegionsRemove]


		#region[Private][Class][WorksheetChange]
		/// <summary>
		/// One undo step: every region change committed by one outermost transaction.
		/// </summary>
		private class WorksheetChange
		{
			public List<RegionChange> Changes { get; set; }
			public WorksheetChange(List<RegionChange> changes)
			{
				Changes = changes;
			}


			/// <summary>
			/// True when each change in item has a change here on the same region with an equal,
			/// non-null Forward. Order and extra entries here do not matter.
			/// </summary>
			public bool Contains(WorksheetChange item)
			{
				if (item == null)
					return false;

				if (item.Changes.Count > Changes.Count)
					return false;

				for (int j = 0; j < item.Changes.Count; j++)
				{
					bool added = false;
					foreach (RegionChange change in Changes)
						if (change.Region == item.Changes[j].Region && change.Forward != null && item.Changes[j].Forward != null && change.Forward.Equals(item.Changes[j].Forward))
						{
							added = true;
							break;
						}
					if (!added)
						return false;
				}
				return true;
			}


			/// <summary>
			/// Stricter than Contains: it compares the changes position by position.
			/// </summary>
			public override bool Equals(object obj)
			{
				WorksheetChange wsc = obj as WorksheetChange;

				if (wsc == null)
					return false;

				if (wsc.Changes.Count != Changes.Count)
					return false;

				for (int i = 0; i < wsc.Changes.Count; i++)
					if (wsc.Changes[i].Region != Changes[i].Region || !wsc.Changes[i].Forward.Equals(Changes[i].Forward))
						return false;
				return true;
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
		#endregion [Private][Class][WorksheetChange]



		#region[Private][Data][fields]
		/// <summary>
		/// Initial mark from MarkAsInitial. Undo stops here.
		/// </summary>
		private int clearStep;
		/// <summary>
		/// Index at the last save, or int.MaxValue once that state was discarded.
		/// </summary>
		private int zeroStep;
		/// <summary>
		/// Index of the last applied step, -1 before the first.
		/// </summary>
		private int currentStep;
		/// <summary>
		/// Index of the last kept step, so redo is possible up to it.
		/// </summary>
		private int lastStep;
		private readonly List<WorksheetChange> steps;
		private readonly Worksheet worksheet;

		private readonly TransactionsManager transactionManager;
		#endregion [Private][Data][fields]
	}

	/// <summary>
	/// Records the earliest region an update started from, in reading order, and whether sorting or
	/// evaluation was requested.
	/// </summary>
	public abstract class ChangeRequestContext
	{
		protected RegionBase SourceRegion { get; private set; }
		protected bool EvaluationRequested { get; private set; }
		protected bool SortingRequested { get; private set; }
		protected Point SourceLocation { get; private set; }


		public ChangeRequestContext()
		{
			ResetUpdates();
		}


		/// <summary>
		/// Takes the child's evaluation source when this context has not requested evaluation yet,
		/// or when the child's source is at or before this one.
		/// </summary>
		public void CopyStatus(ChangeRequestContext ctx)
		{
			if (ctx.EvaluationRequested 
				&& (!EvaluationRequested || CompareLocations(ctx.SourceLocation, SourceLocation)))
			{
				EvaluationRequested = ctx.EvaluationRequested;
				SourceRegion = ctx.SourceRegion;
				SourceLocation = ctx.SourceLocation;
			}
		}
		/// <summary>
		/// True when maxLocation is at or after minLocation in row-then-column order. For example,
		/// with min (10,5), max (3,6) gives true and max (8,5) gives false.
		/// </summary>
		protected bool CompareLocations(Point minLocation, Point maxLocation)
		{
			return maxLocation.Y > minLocation.Y
				|| maxLocation.Y == minLocation.Y && maxLocation.X >= minLocation.X;
		}
		/// <summary>
		/// Any difference between the passed location and the region's current location counts as a
		/// move, which requests sorting.
		/// </summary>
		protected void MakeUpdate(RegionBase region, Point location, bool evaluationSupported, bool evaluationRequired, bool sortingRequired)
		{
			if (sortingRequired || region.Location != location)
				SortingRequested = true;

			// Keeps the earlier of the old and the current position, so evaluation starts early
			// enough to cover both.
			if (CompareLocations(region.Location, location))
				location = region.Location;

			if (SourceRegion == null || CompareLocations(location, SourceLocation))
			{
				SourceRegion = region;
				SourceLocation = location;
			}

			if (evaluationSupported && (evaluationRequired || region.Location != location) && !EvaluationRequested)
			{
				if (region is RegionEvaluable
					&& ((RegionEvaluable)region).CheckEvaluability())
						EvaluationRequested = true;
			}
		}

		/// <summary>
		/// Also called from the constructor, so a new context starts with no source and no
		/// requests.
		/// </summary>
		protected void ResetUpdates()
		{
			SourceRegion = null;
			SourceLocation = Point.Empty;
			EvaluationRequested = false;
			SortingRequested = false;
		}

	}
}
