/*
 * Supplies drawing colors. Text, background and selection follow the system colors, while errors,
 * breakpoints, units and strings use fixed values that do not change with the system theme.
 */
using System.Drawing;
using TalviMex.Drawing;

namespace TalviMex.Manager {
public static class TalviMexColors {
	public static Color RegularText {
		get {
			return SystemSpecificColors.WindowText;
		}
	}
	public static Color HighlightedText {
		get {
			return SystemSpecificColors.HighlightText;
		}
	}
	public static Color Background {
		get {
			return SystemSpecificColors.Window;
		}
	}
	public static Color Selection {
		get {
			return SystemSpecificColors.Highlight;
		}
	}
	public static Color ErrorEntry {
		get {
			return Color.Red;
		}
	}
	public static Color ActiveBreakpoint {
		get {
			return Color.FromArgb(255, 241, 129);
		}
	}
	public static Color Breakpoint {
		get {
			return Color.FromArgb(171, 97, 107);
		}
	}
	public static Color UnitEntry {
		get {
			return Color.FromArgb(0, 0, 255);
		}
	}
	public static Color StringEntry {
		get {
			return Color.FromArgb(163, 21, 21);
		}
	}
}
}
