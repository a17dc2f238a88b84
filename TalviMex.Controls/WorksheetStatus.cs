/*
 * Snapshot of a worksheet's state, of the kind passed to WorksheetStatusChangedEventHandler. It
 * records page status, selection at worksheet and region level, clipboard and undo/redo state, the
 * current region, and page position and count. The constructor assigns every property from its
 * arguments.
 */
namespace TalviMex.Controls
{
    public class WorksheetStatus {
        private bool isEdited;

        private bool isLocked;

        /// <summary>
        /// A DocumentStatusValue flag set; with FlagsHelper.Contains, Saving 0x49 also contains
        /// OperationInProgress 0x9.
        /// </summary>
        public DocumentStatusValue PageStatus { get; set; }

        public WorksheetSelectionStatus PageSelection { get; set; }

        public RegionSelectionStatus InCtrlSelection { get; set; }

        public ClipboardStatus ClipboardStatus { get; set; }

        public HistoryManager.StepType UnReDoStatus { get; set; }

        public bool IsEdited { set => isEdited = value; }

        public bool IsLocked { set => isLocked = value; }

        public RegionBase Region { get; set; }

        /// <summary>
        /// CurrentPageIndex and PagesCount are stored as given, with no check that the index is
        /// below the count.
        /// </summary>
        public int CurrentPageIndex { get; set; }

        public int PagesCount { get; set; }

        public WorksheetStatus(DocumentStatusValue pageStatus, WorksheetSelectionStatus pageSelection, RegionSelectionStatus inCtrlSelection, ClipboardStatus clipboardStatus, HistoryManager.StepType unReDoStatus, bool edited, RegionBase regionBase, bool locked, int currentPageIndex, int pagesCount) {
            PageSelection = pageSelection;
            PageStatus = pageStatus;
            InCtrlSelection = inCtrlSelection;
            ClipboardStatus = clipboardStatus;
            UnReDoStatus = unReDoStatus;
            IsEdited = edited;
            IsLocked = locked;
            Region = regionBase;
            CurrentPageIndex = currentPageIndex;
            PagesCount = pagesCount;
        }
    }
}
