using TalviMex.Drawing;
using TalviMex.Manager;
using System.Drawing;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        // Guards the line data while it is laid out, painted and hit-tested.
        private object lockObj;

        // Plain text of the current markup: '\r' for a line break, '\n' for a paragraph end.
        private string text;
        // Rich-text markup of the current language, rooted at <content>.
        private string xml;

        // Formatting at the cursor, refreshed by CursorInfo.Set.
        private bool bold;
        private bool italic;
        private bool underline;
        private string href;
        private string fontName;
        private float fontHeight;
        private float lineHeight;
        private LineAlignment textAlignment;
        private float textIndent;
        private float paddingLeft;
        private float paddingRight;
        private float marginTop;
        private float marginBottom;
        private Color textColor;
        private Color backColor;
        private bool orderedList;
        private bool unorderedList;

        // Font of files older than the styled markup.
        private string legacyFontName;

        private bool isBreakable;
        private bool showAllCharacters;
        private bool autoLists;
        private bool autoEquations;
        private bool autoHorizontalRule;
        private bool autoPaste;
        // Links open on click instead of the text being edited.
        private bool readOnly;

        // Base font of the region, the "*" rule of the default stylesheet.
        private string initFontName;
        private float initFontHeight;
        private FontfaceStyle initFontStyle;

        // Stylesheet read from the file, and the cached default stylesheet.
        private string styles;
        private string initialStyles;

        private CursorInfo cursor;
        private int cursorPosition;
        // Anchor of a mouse or keyboard selection.
        private int tw;
        // Column kept for up and down arrow moves.
        private float previousX;
        private Rectangle currentCursorBounds;
        private bool isclicked;

        // Laid-out lines; null until the first layout.
        private LinesManager data;
        private float middleLine;

        private ColorBrush selectedRegionBrush;
        private ColorBrush fieldRegionBrush;

        // Width drag on the resizer grip: sizeStart is the pointer offset from the right edge.
        private bool sizeChanging;
        private int sizeStart;
        // Open for the double-click time after a press; it turns itself off when it elapses.
        private readonly System.Timers.Timer dblclick = new System.Timers.Timer(500) { AutoReset = false };

        /// <summary>
        /// Start and end of the selection in cursor positions; both are -1 when nothing is
        /// selected.
        /// </summary>
        private int[] SelectionRange { get; set; }

        // Point of the last mouse press, in region coordinates.
        private float X { get; set; }
        private float Y { get; set; }

        /// <summary>
        /// Width set by the user, or 0 when the width follows the text.
        /// </summary>
        internal int CustomWidth { get; set; }

        /// <summary>
        /// A region drawn inside another one, as an area title or a math note.
        /// </summary>
        private bool IsIntegratedRegion { get { return this.Container != null; } }

        private Color SelectedBackColor { get { return TalviMexColors.Selection; } }

        /// <summary>
        /// Set when the text holds fields whose shown value depends on where it is painted.
        /// </summary>
        internal bool ContainsFields { get; private set; }

        /// <summary>
        /// Handles "app:" links of a read-only region.
        /// </summary>
        public event CustomUriDelegate OnCustomUriCall;

        private partial class CursorInfo
        {
            private readonly TextRegion textRegion;
            private float middleLine;
            private float baseLine;
            private WordType type;

            // Caret top left and height, in region coordinates.
            public float X { get; private set; }
            public float Y { get; private set; }
            public float Height { get; private set; }
            public int LineIndex { get; private set; }
            // List marker of the caret's line, or null outside a list.
            public string ListItem { get; private set; }
            public bool IsParagraphStart { get; private set; }
        }

        private partial class HistoryStepTextRegion
        {
            /// <summary>
            /// The markup of the region.
            /// </summary>
            public string Xml;

            /// <summary>
            /// The selection start and end.
            /// </summary>
            public int[] SelectionRange;

            /// <summary>
            /// The cursor position.
            /// </summary>
            public int CursorPosition;

            /// <summary>
            /// The width set by the user.
            /// </summary>
            public int CustomWidth;
        }
    }
}
