/*
 * File type for the given extensions that always uses FileBehavior.Open, with an empty first base
 * argument, and that keeps the DragAndDropAction supplied at construction.
 */
namespace TalviMex.Controls
{
    public class DragAndDropFileType : FileType {
        private DragAndDropAction action;

        private DragAndDropAction Action { set => action = value; }

        public DragAndDropFileType(string[] extensions, DragAndDropAction action)
            : base(string.Empty, extensions, FileBehavior.Open) {
            Action = action;
        }
    }
}
