/*
 * Tracks a document's status as two private flag sets, operations in progress and read-only
 * reasons, and exposes them merged as one DocumentStatusValue. Every change goes through Set,
 * which splits a DocumentStatusValue into the two sets by testing each private enum member, then
 * notifies the worksheet through PageStatusManager(false). Add, Remove and Refresh read Value,
 * alter it, and feed it back to Set.
 */
using System;

namespace TalviMex.Controls
{
	public class DocumentStatus
	{
		[Flags]
		private enum DocumentOperation
		{
			None = 0x0,
			Calculation = 0x10,
			OpenFile = 0x20,
			SaveFile = 0x40
		}

		[Flags]
		private enum ReadOnlyReason
		{
			None = 0x0,
			ReadOnlyProperty = 0x2,
			OperationInProgress = 0x8,
			MissingLicense = 0x4
		}

		private readonly Worksheet worksheet;

		private DocumentOperation operation;

		private ReadOnlyReason reason;

		public DocumentStatusValue Value
		{
			get
			{
				// Raw bits of both sets carry over unchanged; summary flags are then added for
				// whichever set is non-empty.
				DocumentStatusValue documentStatusValue = (DocumentStatusValue)((int)this.operation | (int)this.reason);
				if (this.operation != DocumentOperation.None)
				{
					documentStatusValue |= DocumentStatusValue.OperationInProgress;
				}
				if (this.reason != ReadOnlyReason.None)
				{
					documentStatusValue |= DocumentStatusValue.ReadOnly;
				}
				return documentStatusValue;
			}
		}

		public DocumentStatus(Worksheet worksheet)
		{
			this.worksheet = worksheet;
			this.Reset();
		}

		internal void Set(DocumentStatusValue flag)
		{
			DocumentOperation operation = DocumentOperation.None;
			Array values = Enum.GetValues(typeof(DocumentOperation));
			// The None member is also tested, but ORing zero adds nothing.
			foreach (DocumentOperation documentOperation in values)
			{
				if (FlagsHelper.Contains(flag, documentOperation))
				{
					operation |= documentOperation;
				}
			}
			this.operation = operation;
			ReadOnlyReason reason = ReadOnlyReason.None;
			Array values2 = Enum.GetValues(typeof(ReadOnlyReason));
			foreach (ReadOnlyReason readOnlyReason in values2)
			{
				if (FlagsHelper.Contains(flag, readOnlyReason))
				{
					reason |= readOnlyReason;
				}
			}
			this.reason = reason;
			this.worksheet.PageStatusManager(false);
		}

		internal void Reset()
		{
			this.Set(DocumentStatusValue.Editable);
		}

		public void Refresh()
		{
			this.Set(this.Value);
		}

		public void Add(DocumentStatusValue flag)
		{
			DocumentStatusValue documentStatusValue = this.Value;
			documentStatusValue |= flag;
			this.Set(documentStatusValue);
		}

		public void Remove(DocumentStatusValue flag)
		{
			DocumentStatusValue documentStatusValue = this.Value;
			// Value re-adds the summary flags while a set stays non-empty, so clearing only a
			// summary bit lasts only if Set finds no matching member.
			documentStatusValue = (DocumentStatusValue)((int)documentStatusValue & ~(int)flag);
			this.Set(documentStatusValue);
		}

		public bool Contains(DocumentStatusValue flag)
		{
			return FlagsHelper.Contains(this.Value, flag);
		}

		public bool IsIdenticalTo(DocumentStatusValue flag)
		{
			return FlagsHelper.IsIdenticalTo(this.Value, flag);
		}
	}
}
