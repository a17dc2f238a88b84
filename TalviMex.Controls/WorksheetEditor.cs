/*
 * Turns a worksheet's key presses, named text commands and pointer positions into navigation,
 * formatting, clipboard, region editing and evaluation. KeyPress offers each character first to
 * custom-region plugin shortcuts, then to the current region, and then inserts it into the
 * worksheet. InsertManager tests commands in a fixed priority order and falls through to
 * InsertOutsideRegion or InsertInsideRegion depending on whether a region is current. Mouse input
 * goes through HandleMouseLocationChange, which hit-tests pages and regions and handles header and
 * footer switching. A timer set to the system double-click time pairs two clicks at the same point
 * into a double click.
 */
using System;
using System.Collections.Generic;
using Gdi = System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using TalviMex.Math.Symbolic;

namespace TalviMex.Controls
{
	/// <summary>
	/// Holds per-worksheet editing state: link targets, a one-shot key flag and the double-click
	/// timer with the point of the last click.
	/// </summary>
	public class WorksheetEditor
	{
		/// <summary>
		/// Callback that PerformFormatting runs on each chosen region; the region arrives as
		/// RegionBase, so each lambda casts it to the formatting interface it changes.
		/// </summary>
		private delegate void FormatAction(RegionBase region);
		/// <summary>
		/// Outcome of header and footer hit handling. HandledSwitch means the placement or page
		/// changed, and the caller re-runs HandleMouseLocationChange for the same point.
		/// HandledPoint means only the pointer moved. NotHandled leaves the caller's own logic in
		/// charge.
		/// </summary>
		private enum MouseActionResult
		{
			NotHandled,
			HandledPoint,
			HandledSwitch
		}
		/// <summary>
		/// Remembers the region found during hit testing together with the page it lies on, so that
		/// page can be made current once the search ends.
		/// </summary>
		private class AvailableRegion
		{
			public RegionBase Region { get; set; }
			public DocumentPage Page { get; set; }
		}

		private readonly Worksheet worksheet;
		#region Fields (4)
		/// <summary>
		/// Target opened by the "MBH" command. It is replaced from the file context after each
		/// successful LinkOpener load.
		/// </summary>
		private string homeFile;
		/// <summary>
		/// Target opened by BACK or backspace in read-only mode. An empty string means there is no
		/// back link and the command does nothing.
		/// </summary>
		private string backFile;
		/// <summary>
		/// On the OpenPDA platform, typing Enter raises a positive value to 2 in KeyPress.
		/// </summary>
		private int selStatus;
		/// <summary>
		/// Set when a plugin shortcut inserted an action. The next KeyPress clears it and skips the
		/// plugin check instead of matching plugins again.
		/// </summary>
		internal bool keyHandled;
		#endregion

		public WorksheetEditor(Worksheet worksheet)
		{
			this.worksheet = worksheet;

			this.homeFile = string.Empty;
			this.backFile = string.Empty;

			this.selStatus = 0;
			this.keyHandled = false;

			// The interval equals the system double-click time, so a second click on the same
			// point within it counts as a double click. The timer starts disabled and is armed by
			// HandleMouseDoubleClick.
			this.smartShiftTimer = new System.Timers.Timer
			{
				Interval = (int)SessionsManager.Current.Specifics.DoubleClickTime,
				Enabled = false
			};
			// The Elapsed handler only disables the timer, which closes the double-click window.
			// System.Timers.Timer raises Elapsed on a thread-pool thread.
			this.smartShiftTimer.Elapsed += new System.Timers.ElapsedEventHandler(SmartShiftTick);
		}

		#region Events (1)
		private readonly System.Timers.Timer smartShiftTimer;
		/// <summary>
		/// Page-relative point of the click that armed the timer. The second click must equal it
		/// exactly to count as a double click.
		/// </summary>
		private object smartShiftTimerTag;
		private void SmartShiftTick(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.smartShiftTimer.Enabled = false;
		}
		#endregion

		#region Keys (1)
		/// <summary>
		/// Handles one typed character inside a single history transaction, so everything it
		/// changes can be undone as one step. Order of handling: plugin shortcuts, then the current
		/// region, then the OpenPDA Escape mapping, then a plain insert when the modifier rules
		/// allow it.
		/// </summary>
		public void KeyPress(KeyPressEventOptions e)
		{
			using (worksheet.History.CreateTransaction(false))
			{
				// A local copy is kept because the field is cleared just below, but the Ctrl+'\n'
				// rule at the end still needs to know whether the previous stroke was taken by a
				// plugin.
				bool keyHandled = this.keyHandled;
				// If the previous stroke was consumed by a plugin, this stroke clears the flag and
				// skips plugin matching. If a plugin matches now, the key is marked handled and
				// nothing else runs.
				if (this.keyHandled)
					this.keyHandled = false;
				else if (CheckPluginKeyStrokes(
					InputKeys.None,
					e.KeyChar))
				{
					e.Handled = true;
					return;
				}

				// The focused region sees the key before the worksheet. If it sets Handled, the
				// character is not inserted.
				if (worksheet.HasCurrentRegion)
				{
					worksheet.CurrentRegion.OnKeyPress(e);
					if (e.Handled)
						return;
				}

				// On OpenPDA, Escape (27) is inserted as the backspace character 8.
				if (GlobalProfile.Platform == PlatformType.OpenPDA && e.KeyChar == 27)	// ESC
				{
					worksheet.Insert(((char)8).ToString());
					e.Handled = true;
					return;
				}

				// Inserts when Ctrl is up and the key is not 28, Tab, 16 or Shift+Enter; or when
				// Ctrl and Alt are both held; or on Ctrl+'\n' with a region current and no plugin
				// flag from the previous stroke. For example, plain 'a' is inserted, but
				// Shift+Enter ('\r' with Shift) is not.
				if ((!GlobalProfile.IsCtrlKeyPressed &&
					e.KeyChar != 28 && // fs
					e.KeyChar != '\t' && e.KeyChar != 16 &&
					(!GlobalProfile.IsShiftKeyPressed || e.KeyChar != '\r')) ||
					(GlobalProfile.IsCtrlKeyPressed && GlobalProfile.IsAltKeyPressed) ||
					(GlobalProfile.IsCtrlKeyPressed && !keyHandled && worksheet.HasCurrentRegion && e.KeyChar == '\n'))
				{
					if (GlobalProfile.Platform == PlatformType.OpenPDA && e.KeyChar == '\r' && this.selStatus > 0)
						this.selStatus = 2;

					worksheet.Insert(e.KeyChar.ToString());
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Returns true only when an enabled plugin's menu contains a button matching the stroke
		/// and worksheet.Insert accepts that button's action. It also sets keyHandled so the next
		/// KeyPress skips plugins.
		/// </summary>
		private bool CheckPluginKeyStrokes(InputKeys keys, char keyChar)
		{
			// With a region current, plugins are consulted only when that region is an
			// IRegionsContainer and one of the two modifier bits tested below is set in keys.
			if (worksheet.HasCurrentRegion)
			{
				if (!(worksheet.CurrentRegion is IRegionsContainer) ||
					((int)keys & 0x00020000) != 0x00020000 && ((int)keys & 0x00040000) != 0x00040000)
				{
					return false;
				}
			}

			// A read-only worksheet never takes plugin actions.
			if (worksheet.Status.Contains(DocumentStatusValue.ReadOnly))
				return false;

			// Plugins are tried in list order. A found action that Insert rejects does not stop
			// the search, so a later plugin can still take the stroke.
			foreach (PluginInfo plugin in Worksheet.CustomRegionPlugins)
			{
				if (!plugin.Enabled) continue;

				var action = CheckKeystroke(keys, keyChar,
					((IPluginCustomRegion)plugin.Plugin).GetMenuItems(worksheet.SessionProfile));

				if (action != null)
				{
					if (worksheet.Insert(action))
					{
						this.keyHandled = true;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Depth-first search of a menu tree. Each button is checked before its children, and the
		/// first match anywhere returns its Action; null means no button in the tree matches.
		/// </summary>
		private ButtonAction CheckKeystroke(
			InputKeys keys,
			char keyChar,
			System.Collections.Generic.IEnumerable<MenuButton> buttons)
		{
			foreach (MenuButton button in buttons)
			{
				// A button matches by a non-None ShortcutKey equal to keys, or by a one-character
				// display string equal to keyChar. For example, display "x" matches a typed 'x'.
				if ((button.ShortcutKey != InputKeys.None && button.ShortcutKey == keys) ||
					(button.ShortcutKeyDisplayString.Length == 1 && button.ShortcutKeyDisplayString[0] == keyChar))
				{
					return button.Action;
				}
				var action = CheckKeystroke(keys, keyChar, button.Children);
				if (action != null)
					return action;
			}
			return null;
		}
		#endregion

		#region Links (2)
		/// <summary>
		/// Moves the pointer by the deltas, snapped to the grid, and resolves the new point through
		/// HandleMouseLocationChange as a non-mouse move. If that leaves a region current, the
		/// region is focused and true is returned. Otherwise the pointer is placed on the point,
		/// and the result is true only when the location handler reported true.
		/// </summary>
		private bool MoveCursorAndTryFocusRegion(int xDelta, int yDelta)
		{
			if (!worksheet.Focused)
				return false;

			Gdi::Point pnt = new Gdi::Point(
				worksheet.SnapToGrid(worksheet.Pointer.Location.X + xDelta),
				worksheet.SnapToGrid(worksheet.Pointer.Location.Y + yDelta));
			// A move that would leave the sheet at the top or left edge is refused before any
			// state changes.
			if (pnt.X < 0 || pnt.Y < 0)
				return false;
			
			bool? change = HandleMouseLocationChange(pnt, false);
			if (worksheet.HasCurrentRegion)
			{
				worksheet.CurrentRegion.Focused = true;
				return true;
			}
			worksheet.Pointer.SetLocation(pnt);
			return (change != null) && (bool)change;
		}

		/// <summary>
		/// Absolute URIs that are not rooted file paths go to the browser and return false, since
		/// the worksheet stays open.
		/// Relative paths resolve against the current file's directory. Returns true only when the
		/// worksheet was cleared and the file was loaded, which also replaces the home and back
		/// links.
		/// </summary>
		public bool LinkOpener(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)) return false;
			Uri uri;
			// The rooted-path test comes first because a path such as C:\a.txt also parses as an
			// absolute file URI, and it must be loaded rather than sent to the browser.
			if (!System.IO.Path.IsPathRooted(fileName) && Uri.TryCreate(fileName, UriKind.Absolute, out uri))
			{
				SessionsManager.Current.OpenUrl(uri);
				return false;
			}
			// A relative link is joined to the directory of the worksheet's current file name.
			if (!System.IO.Path.IsPathRooted(fileName))
			{
				fileName = System.IO.Path.GetDirectoryName(worksheet.Params.FileName) +
					System.IO.Path.DirectorySeparatorChar + fileName;
			}
			if (!System.IO.File.Exists(fileName))
			{
				AlertBox.Show(
					GeneralException.GetErrorText(worksheet.SessionProfile, Errors.InvalidHomeFile) + fileName,
					GlobalProfile.Info.Title);
				return false;
			}
			else
			{
				// If Clear refuses, nothing is loaded and the home and back links keep their old
				// values.
				if (!worksheet.Clear()) return false;
				FileContext fc = worksheet.GetFileContext(fileName);
				DataFiles.OpenFileType(worksheet, fc);
				this.homeFile = fc.homeFile;
				this.backFile = fc.backFile;
				return true;
			}
		}
		#endregion

		#region Moving (1)
		/// <summary>
		/// Shifts down or up by n*worksheet.GridSize all components starting from known component.
		/// </summary>
		/// <param name="vertical">The amount of shift, which value is added to region's Y coordinates.</param>
		/// <param name="topStart">The offset value, from which to start comparing Y coordinates if region.
		/// E.g. is some region's current Y greater than the value.</param>
		private void ShiftY(int vertical, int topStart)
		{
			// The shift is snapped to the grid, and the start offset is moved past any collapsed
			// height at that position before the regions are compared with it.
			vertical = worksheet.SnapToGrid(vertical);
			topStart += worksheet.GetCollapsedHeight(topStart);
			using (worksheet.History.CreateTransaction(false))
			{
				vertical = worksheet.SnapToGrid(vertical);
				try
				{
					// Layout is suspended while locations change and resumed in finally, so a
					// failing assignment cannot leave layout suspended.
					worksheet.SuppressLayout();
					System.Collections.Generic.List<RegionBase> list = worksheet.RegionsManager.GetList();
					// Walks from the end of the region list and stops at the first region above
					// topStart. When the list is ordered by Y, this moves exactly the regions at
					// or below topStart.
					for (int i = list.Count - 1; i >= 0; i--)
					{
						RegionBase current = list[i];
						if (current.Location.Y < topStart)
							break;
						current.Location = new Gdi::Point(
							current.Location.X, current.Location.Y + vertical);
					}
				}
				finally
				{
					worksheet.ResumeLayout();
				}
			}
		}
		#endregion

		#region Regions Control (2)
		/// <summary>
		/// Finds the other half of a paired separator; Single separators have none. For a top
		/// separator, it records that separator's enumerator depth minus one and returns the first
		/// later non-top paired separator reported at exactly that depth.
		/// </summary>
		private bool TryFindAreaPair(ISeparatorObject known, out ISeparatorObject result)
		{
			if (known.Single)
			{
				result = null;
				return false;
			}
			if (known.Top)
			{
				int depth = -1;
				RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if ((enumerator.Current is ISeparatorObject) && !((ISeparatorObject)enumerator.Current).Single)
					{
						if (known == enumerator.Current)
							depth = enumerator.Depth - 1;
						else if (depth > -1 && depth == enumerator.Depth && !((ISeparatorObject)enumerator.Current).Top)
						{
							result = enumerator.Current as ISeparatorObject;
							return true;
						}
					}
				}
			}
			else
			{
				// For a bottom separator, it runs the top-separator search for every paired top
				// separator and returns the top whose partner is known. Each candidate starts a
				// full scan of its own.
				RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
				while (enumerator.MoveNext())
				{
					ISeparatorObject check;
					if ((enumerator.Current is ISeparatorObject) && !((ISeparatorObject)enumerator.Current).Single &&
						((ISeparatorObject)enumerator.Current).Top &&
						TryFindAreaPair(enumerator.Current as ISeparatorObject, out check) && known == check)
					{
						result = enumerator.Current as ISeparatorObject;
						return true;
					}
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// With a region current, only its focused part is formatted and any selection is ignored.
		/// Otherwise each selected region that is a T is formatted under suspended layout.
		/// PrePainter then Invalidate makes each changed region recompute its layout before
		/// repainting.
		/// </summary>
		private void PerformFormatting<T>(FormatAction action)
			where T : IRegionFormatable
		{
			List<RegionBase> selRegions = worksheet.GetSelectedRegions();

			if (worksheet.HasCurrentRegion)
			{
				RegionBase region = worksheet.CurrentRegion.GetFocusedPart();
				if (region is T)
				{
					action(region);
					region.PrePainter();
					region.Invalidate();
				}
			}
			else if (selRegions.Count > 0)
			{
				try {
					worksheet.SuppressLayout();
					foreach (RegionBase region in selRegions)
					{
						if (region is T)
						{
							action(region);
							region.PrePainter();
							region.Invalidate();
						}
					}
				}
				finally { worksheet.ResumeLayout(); }
			}
		}
		#endregion

		#region Text commands (3)
		/// <summary>
		/// Entry point into worksheet internal logics.
		/// </summary>
		/// <param name="value">
		/// Command to process.
		/// </param>
		public void InsertManager(string value)
		{
			// Both lists are read once at the start, so every branch below sees the regions and
			// selection as they were when the command arrived.
			System.Collections.Generic.List<RegionBase> list = worksheet.RegionsManager.GetList();
			System.Collections.Generic.List<RegionBase> selRegions = worksheet.GetSelectedRegions();

			#region Cursors moving
			// Outside Document mode, TAB or "\t" always moves to the next tab stop, and DOWN does
			// so only when read-only or a region is current; && binds tighter than ||. The search
			// skips invisible regions and, with a region current, starts after it.
			if (worksheet.Mode != PresentationMode.Document)
				if (((value == "TAB" || value == "\t")) ||
					(worksheet.Status.Contains(DocumentStatusValue.ReadOnly) ||
					worksheet.HasCurrentRegion) &&
					value == "DOWN")
				{
					if (list.Count > 0)
					{
						// If no tab stop is found, index 0 is used, so focus goes to the first
						// region in the list.
						int i = 0;
						RegionsEnumerator enumerator = worksheet.GetRegionsEnumerator();
						enumerator.FilterInvisible = true;
						if (worksheet.HasCurrentRegion)
							enumerator.FilterAllBefore = list.IndexOf(worksheet.CurrentRegion) + 1;
						while (enumerator.MoveNext())
						{
							// With no current region, the first tab stop whose top (Y minus
							// collapsed height) is at or below the pointer wins. For example, with
							// the pointer at Y 40 and tab stops at 20 and 60, the region at 60 is
							// focused.
							if (enumerator.Current.TabStop)
								if (worksheet.HasCurrentRegion || (worksheet.Pointer.Location.Y <=
									(enumerator.Current.Location.Y - enumerator.CollapsedHeight)))
								{
									i = enumerator.CurrentIndex;
									break;
								}
						}
						list[i].Focused = true;
					}
					return;
				}

			if (worksheet.Mode != PresentationMode.Document)
				if (((value == "BTAB" || value == "\t")) ||
					(worksheet.Status.Contains(DocumentStatusValue.ReadOnly) ||
					worksheet.HasCurrentRegion) &&
					value == "UP")
				{
					if (list.Count > 0)
					{
						// Starts at the last region, so with nothing found the focus goes to the
						// end of the list.
						int i = list.Count - 1;
						RegionsEnumerator enumerator = worksheet.GetRegionsEnumerator();
						enumerator.FilterInvisible = true;
						if (worksheet.HasCurrentRegion)
							enumerator.FilterAllAfter = list.IndexOf(worksheet.CurrentRegion) - 1;
						// The loop never breaks, so the last qualifying tab stop wins: the one
						// just before the current region, or the lowest one whose top is at or
						// above the pointer.
						while (enumerator.MoveNext())
						{
							if (enumerator.Current.TabStop)
								if (worksheet.HasCurrentRegion || (worksheet.Pointer.Location.Y >=
									(enumerator.Current.Location.Y - enumerator.CollapsedHeight)))
								{
									i = enumerator.CurrentIndex;
								}
						}
						list[i].Focused = true;
					}
					return;
				}

			if (value == "PAGEUP")
			{
				worksheet.Scroll(ScrollBehavior.PageUp, Gdi::Rectangle.Empty);
				return;
			}
			if (value == "PAGEDOWN")
			{
				worksheet.Scroll(ScrollBehavior.PageDown, Gdi::Rectangle.Empty);
				return;
			}
			// HOME and END scroll the sheet when no region is current; otherwise the region
			// handles them inside its own content.
			if (value == "HOME")
			{
				if (!worksheet.HasCurrentRegion)
					worksheet.Scroll(ScrollBehavior.Home, Gdi::Rectangle.Empty);
				else
					worksheet.CurrentRegion.OnCommandSend(value);
				return;
			}
			if (value == "END")
			{
				if (!worksheet.HasCurrentRegion)
					worksheet.Scroll(ScrollBehavior.End, Gdi::Rectangle.Empty);
				else
					worksheet.CurrentRegion.OnCommandSend(value);
				return;
			}
			// In read-only mode, Enter on a region with a link follows that link instead of
			// editing.
			if (worksheet.Status.Contains(DocumentStatusValue.ReadOnly) &&
				(value == "ENTER" || value == "\r") &&
				worksheet.HasCurrentRegion && !string.IsNullOrEmpty(worksheet.CurrentRegion.Link))
			{
				LinkOpener(worksheet.CurrentRegion.Link);
				return;
			}
			if (worksheet.Status.Contains(DocumentStatusValue.ReadOnly) &&
				(value == "BACK" || value == ((char)8).ToString()))
			{
				if (backFile != "")
					LinkOpener(backFile);
				return;
			}
			#endregion

			#region Formatting
			// After undo or redo, the search results are refreshed because the content they index
			// may have changed.
			if (value == "UNDO")
			{
				worksheet.History.Undo();
				worksheet.Search.Refresh();
				return;
			}
			if (value == "REDO")
			{
				worksheet.History.Redo();
				worksheet.Search.Refresh();
				return;
			}
			// Bold, italic and underline toggle each region's own value, so a mixed selection
			// flips each region separately rather than setting one state for all.
			if (value == "BOLD")
			{
				PerformFormatting<IRegionFormatable>(
					region => ((IRegionFormatable)region).Bold = !((IRegionFormatable)region).Bold);
				return;
			}
			if (value == "ITALIC")
			{
				PerformFormatting<IRegionFormatable>(
					region => ((IRegionFormatable)region).Italic = !((IRegionFormatable)region).Italic);
				return;
			}
			if (value == "UNDERLINE")
			{
				PerformFormatting<IRegionFormatable>(
					region => ((IRegionFormatable)region).Underline = !((IRegionFormatable)region).Underline);
				return;
			}
			if (value == "TEXTALIGNMENTLEFT")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).TextAlignment = LineAlignment.Left);
				return;
			}
			if (value == "TEXTALIGNMENTRIGHT")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).TextAlignment = LineAlignment.Right);
				return;
			}
			if (value == "TEXTALIGNMENTCENTER")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).TextAlignment = LineAlignment.Center);
				return;
			}
			if (value == "TEXTALIGNMENTJUSTIFY")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).TextAlignment = LineAlignment.Justify);
				return;
			}
			// Indents by 15 units per step. The decrease subtracts 15 only while the padding is
			// above zero.
			if (value == "PADDINGLEFTIN")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).PaddingLeft += 15);
				return;
			}
			if (value == "PADDINGLEFTDE")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).PaddingLeft -=
						(((IRegionFormatableExtended)region).PaddingLeft > 0 ? 15 : 0));
				return;
			}
			if (value == "INVISCHARS")
			{
				PerformFormatting<IRegionFormatableExtended>(
					region => ((IRegionFormatableExtended)region).ShowAllCharacters =
						!((IRegionFormatableExtended)region).ShowAllCharacters);
				return;
			}
			#endregion

			#region File/links manager
			// A blank home file makes LinkOpener return false at once, so nothing happens.
			if (value == "MBH")
			{
				LinkOpener(homeFile);
				return;
			}
			if (value == "GOTODEFINITION")
			{
				// Go-to-definition needs an evaluable current region; for anything else the
				// command is silently dropped.
				if (worksheet.HasCurrentRegion && worksheet.CurrentRegion is RegionEvaluable)
				{
					var e = new MenuButtonArgs(worksheet) { CurrentRegion = worksheet.CurrentRegion };
					worksheet.GoToDefinition(e);
				}
				return;
			}
			#endregion

			#region Exit
			// Escape undoes the innermost state first: an active drag, then the selection, rename
			// mode, special-character mode, and finally header or footer editing. Each step
			// returns after it runs.
			if (value == "\x1b")
			{
				if (worksheet.Pointer.CurrentAction == CursorAction.Dragging)
				{
					worksheet.Pointer.CurrentAction = CursorAction.None;
					worksheet.Pointer.IsMouseDown = false;
					// Only the rectangles drawn during the drag are repainted, which removes the
					// drag outlines.
					foreach (Gdi::Rectangle rec in worksheet.Pointer.selectedBounds)
					{
						worksheet.Invalidate(rec.Left, rec.Top, rec.Right - rec.Left, rec.Bottom - rec.Top);
					}
					return;
				}
				else if (selRegions.Count > 0)
				{
					worksheet.CurrentRegion = null;
					worksheet.SelectRegions(SelectionType.None);
					return;
				}
				else if (worksheet.HasCurrentRegion)
				{
					RegionBase current = worksheet.CurrentRegion.GetFocusedPart();
					if (current is IRegionWithMath)
					{
						if (((IRegionWithMath)current).Rename)
						{
							worksheet.Insert("RENAME");
							return;
						}
						else if (((IRegionWithMath)current).IsSpecCharsMode)
						{
							((IRegionWithMath)current).SetSpecCharsMode(false);
							return;
						}
					}
				}
				if (worksheet.CurrentContentPlacement != ContentPlacement.None)
				{
					worksheet.CurrentContentPlacement = ContentPlacement.None;
					return;
				}
				// Escape goes on into normal processing only in Document mode when the current
				// region's focused part is the region itself; in every other case it stops here.
				if (!((worksheet.Mode == PresentationMode.Document) &&
					(worksheet.HasCurrentRegion && worksheet.CurrentRegion.GetFocusedPart() == worksheet.CurrentRegion)))
				{
					return;
				}
			}
			#endregion

			// When the status is anything other than exactly Editable, only copying, cursor and
			// selection commands pass. TOGGLEBREAKPOINT also passes unless the sheet is read-only;
			// for example, a status that is not ReadOnly still allows breakpoints.
			if (!worksheet.Status.IsIdenticalTo(DocumentStatusValue.Editable) &&
				value != "COPY" && value != "UP" && value != "DOWN" && value != "RIGHT" && value != "LEFT" &&
				value != "CRIGHT" && value != "CLEFT" && value != "SRIGHT" && value != "SLEFT" && value != "SELECTALL")
			{
				if ((value != "TOGGLEBREAKPOINT") || worksheet.Status.Contains(DocumentStatusValue.ReadOnly))
				{
					return;
				}
			}

			// SELECTALL selects regions only when none is current; with a current region it falls
			// through to InsertInsideRegion, which sends it to the focused part.
			if (value == "SELECTALL" && !worksheet.HasCurrentRegion)
				worksheet.SelectRegions(SelectionType.All);
			#region Formatting
			else if (value.StartsWith("ALIGNV"))
			{
				// Vertical alignment puts every selected region on the grid-snapped middle of the
				// lowest and highest Y. For example, Y 20 and 60 give 40. With no selection the
				// loops do nothing. Moves are grouped into one undo step.
				int top = int.MaxValue, bottom = int.MinValue;
				for (int i = selRegions.Count - 1; i >= 0; i--)
				{
					if (selRegions[i].Location.Y < top) top = selRegions[i].Location.Y;
					if (selRegions[i].Location.Y > bottom) bottom = selRegions[i].Location.Y;
				}
				int center = worksheet.SnapToGrid((top + bottom) / 2);
				using (worksheet.History.CreateTransaction(false))
				{
					for (int i = selRegions.Count - 1; i >= 0; i--)
						selRegions[i].Location = new Gdi::Point(
							selRegions[i].Location.X,
							center);
				}
				return;
			}
			else if (value.StartsWith("ALIGNH"))
			{
				// Horizontal alignment works the same way on X. For example, X 10 and 50 give the
				// snapped value of 30.
				int left = int.MaxValue, right = int.MinValue;
				for (int i = selRegions.Count - 1; i >= 0; i--)
				{
					if (selRegions[i].Location.X < left) left = selRegions[i].Location.X;
					if (selRegions[i].Location.X > right) right = selRegions[i].Location.X;
				}
				int center = worksheet.SnapToGrid((left + right) / 2);
				using (worksheet.History.CreateTransaction(false))
				{
					for (int i = selRegions.Count - 1; i >= 0; i--)
						selRegions[i].Location = new Gdi::Point(
							center,
							selRegions[i].Location.Y);
				}
				return;
			}
			#endregion

			#region Constants
			else if (value.StartsWith("TOGREEK"))
			{
				// Converts the character before the caret to its Greek counterpart. When an
				// evaluable region's description is shown and focused, the description is edited
				// instead, and IntelliSense is told not to check (check is false).
				try
				{
					if (worksheet.HasCurrentRegion)
					{
						IRegionWithEditableText current = worksheet.CurrentRegion.GetFocusedPart() as IRegionWithEditableText;
						if (current != null)
						{
							bool check = true;
							if (current is RegionEvaluable &&
								((RegionEvaluable)current).ShowDescription &&
								((RegionEvaluable)current).Description.Focused)
							{
								current = (IRegionWithEditableText)((RegionEvaluable)current).Description;
								check = false;
							}
							char temp;
							if (current.TryGetPreviousChar(out temp) &&
								current.SetPreviousChar(Worksheet.ToGreek(temp)))
							{
								((RegionBase)current).Invalidate();
							}
							if (worksheet.IntelliSense != null)
							{
								worksheet.IntelliSense.ShowIfNeed(current as RegionBase, check);
							}
						}
					}
				}
				catch (GeneralException exc)
				{
					if (!GlobalProfile.IsWebApplication)
						AlertBox.Show(exc.GetErrorText(worksheet.SessionProfile));
				}
				catch (Exception exc)
				{
					if (!GlobalProfile.IsWebApplication)
						AlertBox.Show(exc.Message);
				}
				return;
			}
			#endregion

			#region Functions
			else if (value.StartsWith("RENAME"))
			{
				// RENAME toggles rename mode on the current region itself, not on its focused
				// part, and repaints the region.
				if (worksheet.HasCurrentRegion && worksheet.CurrentRegion is IRegionWithMath)
				{
					if (((IRegionWithMath)worksheet.CurrentRegion).Rename)
					{
						((IRegionWithMath)worksheet.CurrentRegion).StopRename();
					}
					else
					{
						((IRegionWithMath)worksheet.CurrentRegion).StartRename();
					}
					worksheet.CurrentRegion.Invalidate();
				}
				return;
			}
			else if (value.StartsWith("SPECIALCHARS"))
			{
				if (worksheet.HasCurrentRegion)
				{
					IRegionWithMath current = worksheet.CurrentRegion.GetFocusedPart() as IRegionWithMath;
					if (current != null)
						current.SetSpecCharsMode(!current.IsSpecCharsMode);
				}
				return;
			}
			#endregion

			#region Preproc.
			else if (value == "INVERT" || value == "EXPAND" || value == "DET" ||
				value == "DIFF" || value == "CALCULATE" || value == "SOLVE")
			{
				try
				{
					if (!worksheet.HasCurrentRegion)
						throw new GeneralException(Errors.NoValidRegionIsFocused + 1);
					HandlePreprocessingAction(worksheet.CurrentRegion, value);
				}
				catch (GeneralException xge)
				{
					if (!GlobalProfile.IsWebApplication)
						AlertBox.Show(xge.GetErrorText(worksheet.SessionProfile), GlobalProfile.Info.Title);
					return;
				}
				catch (Exception xe)
				{
					if (!GlobalProfile.IsWebApplication)
						AlertBox.Show(xe.Message, GlobalProfile.Info.Title);
					return;
				}
			}
			#endregion

			#region Regions Control
			else if (selRegions.Count > 0)
			{
				// With a selection, COPY and CUT place the selected regions on the clipboard, and
				// CUT then deletes them like DELETE.
				if (value == "COPY" || value == "CUT")
				{
					if (worksheet.Clipboard != null)
						worksheet.Clipboard.SetRegions(worksheet);
				}
				if (value == ((char)8).ToString() || value == "BACK" || value == "DELETE" || value == "CUT")
				{
					// Collects the selected regions in order and records the first and last index.
					// For each expanded paired separator it also adds the unselected other half,
					// so a separated area is never left with only one edge.
					List<RegionBase> regions = new List<RegionBase>();
					RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterNonSelected = true;
					int first = -1, last = -1;
					while (enumerator.MoveNext())
					{
						if (first == -1)
							first = enumerator.CurrentIndex;
						last = enumerator.CurrentIndex;
						regions.Add(enumerator.Current);
						ISeparatorObject separator = enumerator.Current as ISeparatorObject;
						if (separator != null && !separator.Collapsed)
						{
							ISeparatorObject half;
							if (TryFindAreaPair(separator, out half) && !half.Selected)
								regions.Add((RegionBase)half);
						}
					}

					// Gaps are closed only when Shift is held and every region between the first
					// and last selected one is selected. A single unselected region in between
					// keeps the coordinates unchanged.
					enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterAllBefore = first;
					enumerator.FilterAllAfter = last;
					bool updateCoord = GlobalProfile.IsShiftKeyPressed;
					if (updateCoord)
					{
						while (enumerator.MoveNext())
						{
							if (!enumerator.Selected)
							{
								updateCoord = false;
								break;
							}
						}
					}
					worksheet.RemoveRegions(regions, updateCoord);
					worksheet.Invalidate();
				}
				else if (value == "LEFT")
				{
					// Collapsed separators are deselected first so they stay put. The move is
					// refused if any non-separator would get a negative X. Separators are never
					// moved sideways.
					RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterNonSelected = true;
					while (enumerator.MoveNext())
						if ((enumerator.Current is ISeparatorObject) &&
							((ISeparatorObject)enumerator.Current).Collapsed)
						{
							enumerator.Current.Selected = false;
						}
					enumerator.Reset();
					while (enumerator.MoveNext())
						if (!(enumerator.Current is ISeparatorObject))
							if ((enumerator.Current.Location.X - worksheet.GridSize) < 0)
								return;
					try
					{
						worksheet.SuppressLayout();
						enumerator.Reset();
						while (enumerator.MoveNext())
							if (!(enumerator.Current is ISeparatorObject))
								enumerator.Current.Location = new Gdi::Point(
									enumerator.Current.Location.X - worksheet.GridSize,
									enumerator.Current.Location.Y);
					}
					finally { worksheet.ResumeLayout(); }
					// The list is re-sorted after the move so its order follows the new locations.
					list.Sort();
				}
				else if (value == "UP")
				{
					// Unlike LEFT, UP also moves separators, and it refuses the move when any
					// selected region would get a negative Y.
					RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterNonSelected = true;
					while (enumerator.MoveNext())
						if ((enumerator.Current is ISeparatorObject) &&
							((ISeparatorObject)enumerator.Current).Collapsed)
						{
							enumerator.Current.Selected = false;
						}
					enumerator.Reset();
					while (enumerator.MoveNext())
						if ((enumerator.Current.Location.Y - worksheet.GridSize) < 0)
							return;
					try
					{
						worksheet.SuppressLayout();
						enumerator.Reset();
						while (enumerator.MoveNext())
							enumerator.Current.Location = new Gdi::Point(
								enumerator.Current.Location.X,
								enumerator.Current.Location.Y - worksheet.GridSize);
					}
					finally { worksheet.ResumeLayout(); }
					list.Sort();
				}
				else if (value == "RIGHT")
				{
					// RIGHT and DOWN have no bounds check, because moving right or down cannot
					// produce negative coordinates.
					RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterNonSelected = true;
					while (enumerator.MoveNext())
						if ((enumerator.Current is ISeparatorObject) &&
							((ISeparatorObject)enumerator.Current).Collapsed)
						{
							enumerator.Current.Selected = false;
						}
					try
					{
						worksheet.SuppressLayout();
						enumerator.Reset();
						while (enumerator.MoveNext())
							if (!(enumerator.Current is ISeparatorObject))
								enumerator.Current.Location = new Gdi::Point(
									enumerator.Current.Location.X + worksheet.GridSize,
									enumerator.Current.Location.Y);
					}
					finally { worksheet.ResumeLayout(); }
					list.Sort();
				}
				else if (value == "DOWN")
				{
					RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
					enumerator.FilterNonSelected = true;
					while (enumerator.MoveNext())
						if ((enumerator.Current is ISeparatorObject) &&
							((ISeparatorObject)enumerator.Current).Collapsed)
						{
							enumerator.Current.Selected = false;
						}
					try
					{
						worksheet.SuppressLayout();
						enumerator.Reset();
						while (enumerator.MoveNext())
							enumerator.Current.Location = new Gdi::Point(
								enumerator.Current.Location.X,
								enumerator.Current.Location.Y + worksheet.GridSize);
					}
					finally { worksheet.ResumeLayout(); }
					list.Sort();
				}
				else
				{
					// Any other command, except COPY, drops the selection and the current region
					// and inserts the value as fresh input.
					if (value != "COPY")
					{
						worksheet.SelectRegions(SelectionType.None);
						worksheet.CurrentRegion = null;
						worksheet.Insert(value);
					}
				}
			}
			#endregion

			#region Components Insert
			else if (!worksheet.HasCurrentRegion)
			{
				InsertOutsideRegion(value);
			}
			else
			{
				InsertInsideRegion(worksheet.CurrentRegion, value);
			}
			#endregion

			// After a command, a top-level current region that became empty is removed.
			if (worksheet.HasCurrentRegion)
			{
				TryDeleteRegionIfEmpty(worksheet.CurrentRegion);
			}
		}

		/// <summary>
		/// Supplies regions for a paste. The worksheet's own clipboard formats take priority:
		/// GetRegions adds those regions directly, and an empty array is returned so callers create
		/// nothing more. Otherwise the first enabled plugin that supports a clipboard format and
		/// successfully pastes into a new region supplies that single focused region. Returns false
		/// when nothing applies.
		/// </summary>
		internal static bool PasteForContainer(IClipboardManager clipboard, Worksheet parent, out RegionBase[] regions)
		{
			if (clipboard == null)
			{
				regions = null;
				return false;
			}

			if (clipboard.Contains("ByteArray", "MemoryStream"))
			{
				parent.SelectRegions(SelectionType.None);
				clipboard.GetRegions(parent);
				regions = new RegionBase[0];
				return true;
			}

			foreach (PluginInfo plugin in Worksheet.CustomRegionPlugins)
			{
				if (!plugin.Enabled) continue;
				// A plugin that is not an IPluginCustomRegion gives null here.
				var custom = plugin.Plugin as IPluginCustomRegion;
				if (clipboard.Contains(custom.SupportedClipboardFormats))
				{
					RegionBase region = custom.CreateNew(parent.SessionProfile);
					region.Parent = parent;
					if (region.Paste(clipboard))
					{
						region.Focused = true;
						regions = new RegionBase[] { region };
						return true;
					}
				}
			}

			regions = null;
			return false;
		}

		/// <summary>
		/// Handles commands when no region is current: paste at the cursor, grid-step navigation,
		/// line shifting with backspace, DELETE and Enter, and starting a new math region for any
		/// other input.
		/// </summary>
		private void InsertOutsideRegion(string value)
		{
			RegionBase[] temp;
			RegionBase region;

			if (value == "PASTE")
			{
				if (PasteForContainer(worksheet.Clipboard, worksheet, out temp) &&
					temp.Length > 0)
				{
					worksheet.CreateRegions(temp, false, LocationCorrectionMode.CorrectWithCursor);
				}
			}
			else if (value == "CUT")
			{ }
			else
			{
				#region Navigation
				if (value == "LEFT")
				{
					MoveCursorAndTryFocusRegion(-worksheet.GridSize, 0);
				}
				else if (value == "RIGHT" || value == " ")
				{
					MoveCursorAndTryFocusRegion(worksheet.GridSize, 0);
				}
				else if (value == "UP")
				{
					MoveCursorAndTryFocusRegion(0, -worksheet.GridSize);
				}
				else if (value == "DOWN")
				{
					MoveCursorAndTryFocusRegion(0, worksheet.GridSize);
				}
				#endregion

				#region Inserts	
				else if (value == ((char)8).ToString() || value == "BACK")
				{
					// Backspace on the top row does nothing. Otherwise everything from the pointer
					// row down moves up one grid cell, and the pointer follows it.
					if (worksheet.Pointer.Location.Y - worksheet.GridSize < 0)
						return;
					ShiftY(-worksheet.GridSize, worksheet.Pointer.Location.Y);
					MoveCursorAndTryFocusRegion(0, -worksheet.GridSize);
				}
				else if (value == "DELETE")
				{
					// DELETE pulls up the regions below the pointer row by one cell, and the
					// pointer stays where it is.
					ShiftY(-worksheet.GridSize, worksheet.Pointer.Location.Y + worksheet.GridSize);
					MoveCursorAndTryFocusRegion(0, 0);
				}
				else if (value == "\r" || value == "ENTER")
				{
					// Enter pushes the pointer row and everything below it down one cell, and the
					// pointer moves down with it.
					ShiftY(worksheet.GridSize, worksheet.Pointer.Location.Y);
					MoveCursorAndTryFocusRegion(0, worksheet.GridSize);
				}
				else if (value != "=" && value != "=/" && value != "=_" && value != "COPY" &&
					Worksheet.TryGetRegionByTagName(worksheet.SessionProfile, "math", out region) &&
					region is RegionEvaluable)
				{
					region.Focused = true;
					worksheet.CreateRegions((new RegionBase[] { region }), false, LocationCorrectionMode.CorrectWithCursor);
					InsertInsideRegion(region, value);
				}
				#endregion
			}
		}

		/// <summary>
		/// Sends a command to a current region after handling clipboard, breakpoint and Enter
		/// special cases. It may replace a math region with a text region, and it scrolls to and
		/// notifies the region that finally receives the command.
		/// </summary>
		private void InsertInsideRegion(RegionBase region, string value)
		{
			RegionBase newRegion = null;
			if (value == "COPY" || value == "CUT")
			{
				if (worksheet.Clipboard != null)
					if (region.BeforeCopy(worksheet.Clipboard))
						worksheet.clipboardStatus = ClipboardStatus.HasData;
				if (value == "COPY")
					return;
				// CUT copies first, then continues as a backspace so the region deletes its own
				// selection.
				value = ((char)8).ToString();
			}
			else if (value == "PASTE")
			{
				try
				{
					// Errors from BeforePaste are swallowed. PASTE itself is never sent as a
					// command to the region.
					if (worksheet.Clipboard != null)
						region.BeforePaste(worksheet.Clipboard);
				}
				catch { }
			}
			else if (value == "SELECTALL")
			{
				region.GetFocusedPart().OnCommandSend(value);
				return;
			}
			else if (value == "TOGGLEBREAKPOINT")
			{
				// Toggles a breakpoint on the term at the first caret index; -1 means no term is
				// under the caret. AddBreakpoint is called both when adding and when removing.
				RegionEvaluable re = region.GetFocusedPart() as RegionEvaluable;
				if ((re != null) && (re.CurrentTermIndexes[0] > -1))
				{
					Term t = re.Terms[re.CurrentTermIndexes[0]];
					if (re.DebugTerms.ContainsKey(t))
					{
						re.DebugTerms.Remove(t);
					}
					else
					{
						re.DebugTerms.Add(t, Gdi::Point.Empty);
					}
					re.PrePainter();
					re.Invalidate();
					worksheet.AddBreakpoint(t, true);
				}
				return;
			}
			else
			{
				// Outside Document mode, or inside a nested part, plain Enter ends editing: an
				// empty part is deleted, otherwise it loses focus. Ctrl or Shift Enter reaches the
				// region as usual.
				if (worksheet.Mode != PresentationMode.Document ||
					region.GetFocusedPart() != region)
				{
					if (value == "\r" || value == "ENTER")
					{
						if (!GlobalProfile.IsCtrlKeyPressed && !GlobalProfile.IsShiftKeyPressed)
						{
							RegionBase current = region.GetFocusedPart();
							if (!TryDeleteRegionIfEmpty(current))
								current.Focused = false;
							return;
						}
					}
				}
				// A space in a math region may convert it to a text region. The old region is
				// removed and the new one is created at the cursor, focused, and receives the
				// command.
				if (value == " " && region is IRegionWithMath && ((IRegionWithMath)region).TryConvertToText(ref value, out newRegion))
				{
					newRegion.Focused = true;
					worksheet.RemoveRegions(region);
					worksheet.CreateRegions((new RegionBase[] { newRegion }), false, LocationCorrectionMode.CorrectWithCursor);
					region = newRegion;
				}
			}
			if (value != "PASTE")
			{
				// SENTER reaches the region as a carriage return. OnBeforeCommandSend returning
				// true means the region consumed the command itself.
				if (value == "SENTER")
					value = "\r";
				if (!region.OnBeforeCommandSend(value))
				{
					region.OnCommandSend(value);
				}
				worksheet.PageStatusManager(region is IRegionFormatable);
			}
			if (worksheet.HasCurrentRegion)
				worksheet.ScrollToRegion(region, false);
			if (newRegion != null && newRegion is RegionTranslatable &&
				worksheet.LanguageNotifier != null)
			{
				worksheet.LanguageNotifier.Restart((RegionTranslatable)newRegion, true);
			}
		}

		/// <summary>
		/// Removes a region only when it is top-level and the sheet is not in Document mode, and
		/// returns true only when it did. A non-empty region just drops an empty description or
		/// separator label.
		/// </summary>
		private bool TryDeleteRegionIfEmpty(RegionBase region)
		{
			if (region.Container != null || worksheet.Mode == PresentationMode.Document)
				return false;

			if (region.IsEmpty())
			{
				// A translatable region first drops its current value. When that call reports
				// true, the region itself is kept and false is returned.
				if (worksheet.LanguageNotifier != null && region is RegionTranslatable)
				{
					bool regionRemoved = ((RegionTranslatable)region).RemoveCurrentValue();
					worksheet.LanguageNotifier.Restart((RegionTranslatable)region, regionRemoved);
					if (regionRemoved)
						return false;
				}

				worksheet.RemoveRegions(region);
				// An evaluable region that still holds values asks for evaluation after removal.
				if (region is RegionEvaluable && ((RegionEvaluable)region).Values.Count > 0)
					((RegionEvaluable)region).RequestEvaluation(true);

				worksheet.VerifyLanguageNotifier();

				worksheet.HideError();

				return true;
			}
			else
			{
				if (region is RegionEvaluable &&
					((RegionEvaluable)region).ShowDescription &&
					((RegionEvaluable)region).Description.IsEmpty())
				{
					((RegionEvaluable)region).Description.RemoveCurrentValue();
					region.PrePainter();
				}
				else if (region is ISeparatorObject &&
					((ISeparatorObject)region).LabelRegion.IsEmpty())
				{
					((ISeparatorObject)region).LabelRegion.RemoveCurrentValue();
					region.PrePainter();
				}
			}
			return false;
		}
		#endregion

		#region Preproc. (1)
		/// <summary>
		/// Runs INVERT, EXPAND, DET, DIFF, CALCULATE or SOLVE on the selection of a math region and
		/// places the result in a new math region just below it. Regions underneath are pushed down
		/// by the new region's height.
		/// </summary>
		public void HandlePreprocessingAction(RegionBase initRegion, string value)
		{
			IRegionWithMath math;
			if (initRegion is IRegionWithMath)
				math = (IRegionWithMath)initRegion;
			else
				throw new GeneralException(Errors.NoValidRegionIsFocused + 1);

			Term[] terms = math.GetSelectedItems();
			Term[] sides = math.GetSideElements();

			Term[] res;
			if (terms == null)
				throw new GeneralException(Errors.NoValidRegionIsFocused + 1);
			else
			{
				string val = value.ToLower();
				Store store;
				// The evaluation store is built from evaluable regions up to the source region, so
				// only definitions above it are visible to the calculation.
				RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
				enumerator.FilterNonEvaluable = true;
				enumerator.AbsoluteDefinitions = worksheet.AbsoluteDefinitions;
				while (enumerator.MoveNext())
					if (enumerator.Current == math)
						break;
				store = enumerator.CreateStore(worksheet.GetEvaluationContext());

				// DIFF and SOLVE need exactly one selected term. The operand array holds the side
				// elements, then that term, then the function term with two arguments. For
				// example, 2 side elements give an array of 4 with the function term at index 3.
				if (value == "DIFF" || value == "SOLVE")
				{
					if (terms.Length != 1)
						throw new GeneralException(Errors.InvalidOperationStructure);
					res = new Term[sides.Length + 2];
					int l = 0;
					for (; l < sides.Length; l++)
						res[l] = new Term(sides[l]);
					res[l++] = new Term(terms[0]);
					res[l] = new Term(val, TermType.Function, 2);
					if (value == "SOLVE")
					{
						res = Computation.NumericCalculation(
							Entry.Create(res),
							store).obj.ToTerms();
					}
					// DIFF differentiates symbolically, then tries numeric simplification, and
					// falls back to preprocessing if that throws.
					if (value == "DIFF")
					{
						res = Computation.SymbolicCalculation(
							Entry.Create(res),
							store).ToTerms();
						try
						{
							res = TalviMex.Math.Numeric.Expression.Calculate(res, store).obj.ToTerms();
						}
						catch
						{
							res = Computation.Preprocessing(
								Entry.Create(res),
								store).ToTermsList().ToArray();
						}
					}
				}
				else if (value == "EXPAND")
				{
					res = Computation.SymbolicCalculation(
						Entry.Create(terms),
						store).ToTerms();
				}
				else if (value == "CALCULATE")
				{
					res = Computation.NumericCalculation(
						Entry.Create(terms),
						store).obj.ToTerms();
				}
				else
				{
					// INVERT and DET append a one-argument function term after the selected terms,
					// try numeric evaluation first, and fall back to symbolic evaluation.
					res = new Term[terms.Length + 1];
					int l = 0;
					for (; l < terms.Length; l++)
						res[l] = new Term(terms[l]);
					res[l] = new Term(val, TermType.Function, 1);
					try
					{
						res = Computation.NumericCalculation(
							Entry.Create(res),
							store).obj.ToTerms();
					}
					catch
					{
						res = Computation.SymbolicCalculation(
							Entry.Create(res),
							store).ToTerms();
					}
				}
			}

			RegionBase region;
			if (Worksheet.TryGetRegionByTagName(
				worksheet.SessionProfile,
				"math",
				out region) &&
				region is RegionEvaluable)
			{
				RegionEvaluable.CheckForMissingParenthesis(ref res);
				((RegionEvaluable)region).Terms = res;
				region.PrePainter();

				// Regions from the source's bottom down are shifted by the new region's height
				// before it is placed half a grid cell below the source, snapped to the grid.
				ShiftY(region.Size.Height, initRegion.Bottom - math.CurrentCollapsedHeight);
				region.Location = new Gdi::Point(
					worksheet.SnapToGrid(math.Location.X),
					worksheet.SnapToGrid(initRegion.Bottom + worksheet.GridSize / 2 - math.CurrentCollapsedHeight));
				worksheet.CreateRegions(
					new RegionBase[] { region },
					false,
					LocationCorrectionMode.CorrectOriginal);
			}
		}
		#endregion

		#region Mouse & Location (6)
		/// <summary>
		/// Returns false when the point hits no region, and true when the location handler took it
		/// or a region click was processed. A hit on a selected region starts a drag of the
		/// selection. A hit on the narrow border band starts dragging that region alone. Other hits
		/// go to the region as a mouse down.
		/// </summary>
		internal bool MouseDown(MouseEventOptions e)
		{
			Gdi::Point pnt = new Gdi::Point((int)e.X, (int)e.Y);
			bool? change = HandleMouseLocationChange(pnt, true);
			if (change == null)
				return false;
			else if (!((bool)change))
				return true;

			// Unfocusing and re-assigning the same region makes it repaint for Ctrl-click
			// selection.
			if (worksheet.Mode != PresentationMode.Document && GlobalProfile.IsCtrlKeyPressed &&
				worksheet.CurrentRegion.Focused)
			{
				RegionBase region = worksheet.CurrentRegion;
				worksheet.CurrentRegion.Focused = false; //Switch focusing for repaint
				worksheet.CurrentRegion = region;
			}

			// Converts the point to page-relative coordinates.
			var x = pnt.X - worksheet.CurrentPage.LogicalOffset.X;
			var y = pnt.Y - worksheet.CurrentPage.LogicalOffset.Y;

			if (worksheet.CurrentRegion.Selected)
			{
				if (worksheet.select2focusTimer != null) worksheet.select2focusTimer.Enabled = true;
				worksheet.Pointer.CurrentAction = CursorAction.Dragging;
				worksheet.PreSelect(
					worksheet.CurrentRegion,
					new Gdi::PointF(x, y));
			}
			else
			{
				// Collapsed height is added because region bounds are compared in uncollapsed
				// coordinates, as in the rectangle built below.
				Gdi::Point pnt1 = new Gdi::Point(x, y + worksheet.CurrentRegion.CurrentCollapsedHeight);
				Gdi::Rectangle rec = worksheet.CurrentRegion.InnerBounds;
				Gdi::Rectangle rec2 = worksheet.CurrentRegion.InnerBounds;
				rec.Inflate(-4, -4);
				rec2.Inflate(+1, +1);
				// Inner bounds are shrunk by 4 and grown by 1, so a point counts as on the border
				// when it lies from 4 pixels inside to 1 pixel outside. For example, with bounds
				// starting at X 100, X 102 starts a drag but X 110 goes to the region.
				if (!rec.Contains(pnt1) && rec2.Contains(pnt1))
				{
					worksheet.CurrentRegion.Focused = true;
					worksheet.Pointer.CurrentAction = CursorAction.Dragging;
					var rect = new Gdi::Rectangle(
						worksheet.CurrentRegion.Location.X,
						worksheet.CurrentRegion.Location.Y - worksheet.CurrentRegion.CurrentCollapsedHeight,
						worksheet.CurrentRegion.Size.Width,
						worksheet.CurrentRegion.Size.Height);
					// vid1 keeps the grab offset inside the dragged rectangle; vid2 starts equal
					// to it.
					worksheet.vid1 = new Gdi::Point(x - rect.Left, y - rect.Top);
					worksheet.vid2 = worksheet.vid1;
					worksheet.Pointer.selectedBounds = new List<Gdi::Rectangle>(new Gdi::Rectangle[] { rect });
					worksheet.Invalidate();
				}
				else
				{
					if (worksheet.Mode == PresentationMode.Document || !GlobalProfile.IsCtrlKeyPressed)
						MouseDownRegion(e);
				}
				worksheet.Pointer.Hide(true);
			}
			return true;
		}

		/// <summary>
		/// Converts the mouse point into the region's own coordinates (page offset, inner-bounds
		/// origin and margin removed, collapsed height added) and sends a single click. The
		/// region's pre-handler can consume the click.
		/// </summary>
		internal void MouseDownRegion(MouseEventOptions e)
		{
			if (!worksheet.HasCurrentRegion)
				return;
			RegionBase region = worksheet.CurrentRegion;
			MouseEventOptions me = new MouseEventOptions(
				e.Button,
				1,
				e.X - worksheet.CurrentPage.LogicalOffset.X - region.InnerBounds.Left - RegionConstants.HorizontalMargin,
				e.Y - worksheet.CurrentPage.LogicalOffset.Y - region.InnerBounds.Top + region.CurrentCollapsedHeight - RegionConstants.VerticalMargin,
				0);
			if (!region.OnBeforeMouseDown(me))
				region.OnMouseDown(me);
			worksheet.ScrollToRegion(region, false);
		}

		/// <summary>
		/// A left click with nothing selected follows the region's link when the sheet is read-only
		/// or Ctrl is held. An opened file stops further handling. Otherwise, Ctrl outside Document
		/// mode toggles the region's selection and clears the current region, and any other case
		/// sends the mouse up to the region.
		/// </summary>
		internal void MouseUpRegion(MouseEventOptions e, List<RegionBase> selectedRegions)
		{
			if (!worksheet.HasCurrentRegion)
				return;
			RegionBase region = worksheet.CurrentRegion;
			bool check = true;
			if (selectedRegions.Count == 0 && e.Button == MouseInputButtons.LeftKey)
			{
				if (worksheet.Status.Contains(DocumentStatusValue.ReadOnly) ||
					GlobalProfile.IsCtrlKeyPressed)
				{
					// A read-only or Ctrl left click follows the region's link; when a new file
					// was opened, the click goes no further.
					check = !LinkOpener(region.Link);
				}
			}
			if (check && worksheet.Mode != PresentationMode.Document && GlobalProfile.IsCtrlKeyPressed)
			{
				region.Selected = !region.Selected;
				if (region.Focused)
					region.Focused = false;
				worksheet.Pointer.CurrentAction = CursorAction.None;
				worksheet.CurrentRegion = null;
				worksheet.Pointer.Invalidate();
				return;
			}
			if (check)
			{
				MouseEventOptions me = new MouseEventOptions(
					e.Button,
					1,
					e.X - worksheet.CurrentPage.LogicalOffset.X - region.InnerBounds.Left - RegionConstants.HorizontalMargin,
					e.Y - worksheet.CurrentPage.LogicalOffset.Y - region.InnerBounds.Top + region.CurrentCollapsedHeight - RegionConstants.VerticalMargin,
					0);
				if (!region.OnBeforeMouseUp(me))
					region.OnMouseUp(me);
			}
		}

		/// <summary>
		/// Handles mouse movement. Possibly updates <see cref="Worksheet.CurrentRegion"/>, <see cref="Worksheet.CurrentContentPlacement"/>
		/// and other properties.
		/// </summary>
		/// <param name="pnt">Mouse position.</param>
		/// <param name="mouseEvent">Flag indicating if method is internal and mouse cursor has physically moved.</param>
		/// <returns> null - no changes; </returns>
		private bool? HandleMouseLocationChange(Gdi::Point pnt, bool mouseEvent)
		{
			// Half a grid cell is added to keyboard-driven points so the hit probe sits in the
			// middle of the cell.
			int med = worksheet.GridSize / 2;
			RegionBase excurrent = worksheet.CurrentRegion;
			bool excurrentfocused = excurrent == null ? false : excurrent.Focused;
			// The current region is cleared before the search and is set again only when a region
			// is hit.
			worksheet.CurrentRegion = null;
			AvailableRegion chregion = null;
			bool check = false;
			PagesEnumerator<RegionBase> pages = new PagesEnumerator<RegionBase>(worksheet);
			while (!check && pages.MoveNext())
			{
				// Mouse points test only the page under them and are made page-relative; keyboard
				// points are already page-relative and test every page.
				if (!mouseEvent || (worksheet.IsRegionInPage(pages.Current, pnt)))
				{
					Gdi::Point current = pnt;
					if (mouseEvent)
					{
						current.Offset(-pages.Current.LogicalOffset.X, -pages.Current.LogicalOffset.Y);
					}
					else
					{
						current.Offset(med, med);
					}
					ObjectsEnumerator<RegionBase> inEnumerator;
					if (pages.TryGetPageObjects(out inEnumerator))
					{
						while (inEnumerator.MoveNext())
						{
							if (inEnumerator.Visible && string.IsNullOrEmpty(inEnumerator.Current.RemoteOwner))
							{
								// Once a candidate exists, the search stops at the first later
								// region that starts below the point, because later regions lie
								// further down.
								if (chregion != null)
								{
									if (current.Y < inEnumerator.Current.Location.Y - inEnumerator.CollapsedHeight)
									{
										check = true;
										break;
									}
								}
								// In Document mode with main content, a point at or below a
								// region's bottom picks that region without containment. Clicks in
								// the gap after a region therefore attach to it, and a later
								// region above the point replaces it.
								if ((worksheet.CurrentContentPlacement != ContentPlacement.None) ||
									(worksheet.Mode != PresentationMode.Document) ||
									(current.Y < (inEnumerator.Current.InnerBounds.Bottom - inEnumerator.CollapsedHeight)))
								{
									if (!inEnumerator.Current.IsPointInRegion(current, inEnumerator.CollapsedHeight))
										continue;
								}
								chregion = new AvailableRegion();
								chregion.Region = inEnumerator.Current;
								chregion.Page = pages.Current;
								// A focused region under the point wins immediately.
								if (inEnumerator.Current.Focused)
								{
									check = true;
									break;
								}
							}
						}
					}
				}
				if (!check && chregion == null)
				{
					// wp is the point in sheet coordinates and rp the same point relative to the
					// page. In a single column, or left of the right margin, wp.X is moved into
					// the active area so the horizontal position cannot miss it.
					Gdi::Point wp, rp;
					if (mouseEvent)
					{
						wp = pnt;
						rp = new Gdi::Point(pnt.X - pages.Current.LogicalOffset.X, pnt.Y - pages.Current.LogicalOffset.Y);
					}
					else
					{
						wp = new Gdi::Point(pnt.X + pages.Current.LogicalOffset.X, pnt.Y + pages.Current.LogicalOffset.Y);
						rp = pnt;
					}
					if ((worksheet.ObjectsManager.ColumnsCount == 1) ||
						(rp.X <= (pages.Current.InnerBounds.Width + worksheet.PageModel.Margins.Right)))
					{
						wp.X = pages.Current.ActiveBounds.X;
					}
					if (mouseEvent || (worksheet.ObjectsManager.CurrentContentPlacement == ContentPlacement.None))
					{
						if (pages.Current.InnerBounds.Contains(wp))
						{
							// In header or footer mode, a double click in the body returns to main
							// content and re-runs the lookup; a single click there returns null.
							if (worksheet.CurrentContentPlacement != ContentPlacement.None)
							{
								bool? res = HandleMouseDoubleClick(
									pages, rp, excurrent, ContentPlacement.None, false);
								if (res != null && (bool)res)
									return HandleMouseLocationChange(pnt, true);
								return null;
							}
							// A click in the active area places the cursor there (not in Document
							// mode) and returns false.
							if (pages.Current.ActiveBounds.Contains(wp))
							{
								if (worksheet.Mode != PresentationMode.Document)
								{
									pages.SetCurrentContext(rp);
								}
								return false;
							}
							else if (mouseEvent)
							{
								// A click below the active area may be a double click that
								// enlarges the page. A single click puts the cursor just above the
								// active area's bottom.
								bool? res = HandleMouseDoubleClick(
									pages, rp, excurrent, ContentPlacement.None, true);
								if (res != null && (bool)res)
								{
									worksheet.Invalidate();
								}
								else if (res != null && !(bool)res)
								{
									pages.SetCurrentContext(new Gdi::Point(
										rp.X,
										pages.Current.ActiveBounds.Bottom - pages.Current.LogicalOffset.Y - 9));
								}
								return false;
							}
						}
					}
					bool? result;
					MouseActionResult act;
					// Header is tested before footer. A placement or page switch re-runs the whole
					// lookup for the same point.
					if (mouseEvent &&
						(HandleMouseLocationHeaderFooter(pages, rp, wp, excurrent, ContentPlacement.Header, out result, out act)
						|| HandleMouseLocationHeaderFooter(pages, rp, wp, excurrent, ContentPlacement.Footer, out result, out act)))
					{
						if (act == MouseActionResult.HandledSwitch)
							return HandleMouseLocationChange(pnt, true);

						return result;
					}
				}
			}
			if (chregion != null)
			{
				// Focus moves only when a different region was focused before. That region is
				// unfocused, repainted and its error hidden.
				if ((excurrent != null && excurrent != chregion.Region) &&
					excurrentfocused)
				{
					excurrent.Focused = false;
					excurrent.Invalidate();
					worksheet.HideError();
				}
				worksheet.CurrentRegion = chregion.Region;
				// A selected region keeps the page and pointer unchanged, and Ctrl leaves the
				// pointer where it is.
				if (!worksheet.CurrentRegion.Selected)
				{
					worksheet.ObjectsManager.CurrentPage = chregion.Page;
					if (!GlobalProfile.IsCtrlKeyPressed)
					{
						worksheet.Pointer.CurrentLocation = mouseEvent ? new Gdi::Point(
							pnt.X - chregion.Page.LogicalOffset.X, pnt.Y - chregion.Page.LogicalOffset.Y) : pnt;
					}
				}
			}
			else
			{
				if (mouseEvent)
				{
					// A mouse point beyond the content height places the cursor with raw
					// coordinates outside Document mode, then returns false.
					if (pnt.Y > worksheet.ContentSize.Height)
					{
						if (worksheet.Mode != PresentationMode.Document)
							pages.SetCurrentContextRaw(pnt);
						return false;
					}
				}
				if (!mouseEvent && (worksheet.ObjectsManager.CurrentContentPlacement == ContentPlacement.None))
				{
					pages.SetCurrentContext(worksheet.Pointer.PhysicalLocation);
				}
			}
			return chregion == null ? null : (bool?)true;
		}

		/// <summary>
		/// Handles a point in the header or footer band of a page in page view. From main content,
		/// a double click switches into that band and a single click puts the cursor on the nearest
		/// grid row inside the active area. Already in a band, clicking another band or page
		/// switches there. Returns false when the point is not in this band or the view is not page
		/// view.
		/// </summary>
		private bool HandleMouseLocationHeaderFooter(PagesEnumerator<RegionBase> pages, Gdi::Point relPoint, Gdi::PointF location, RegionBase excurrent,
			ContentPlacement placement, out bool? result, out MouseActionResult action)
		{
			if (worksheet.PageModel.Mode != PageModelViewMode.Page)
			{
				action = MouseActionResult.NotHandled;
				result = null;
				return false;
			}

			// The header band is the top margin directly above the inner bounds; the footer band
			// is the bottom margin directly below them.
			var r = Gdi::RectangleF.Empty;
			if (placement == ContentPlacement.Header)
			{
				r = new Gdi::RectangleF(
					pages.Current.InnerBounds.Left,
					pages.Current.InnerBounds.Top - worksheet.PageModel.Margins.Top,
					pages.Current.InnerBounds.Width,
					worksheet.PageModel.Margins.Top);
			}
			else if (placement == ContentPlacement.Footer)
			{
				r = new Gdi::RectangleF(
					pages.Current.InnerBounds.Left,
					pages.Current.InnerBounds.Bottom,
					pages.Current.InnerBounds.Width,
					worksheet.PageModel.Margins.Bottom);
			}
			if (!r.Contains(location))
			{
				action = MouseActionResult.NotHandled;
				result = null;
				return false;
			}

			if (worksheet.CurrentContentPlacement == ContentPlacement.None)
			{
				bool? res = HandleMouseDoubleClick(pages, relPoint, excurrent, placement, false);
				if (res != null && (bool)res)
				{
					action = MouseActionResult.HandledSwitch;
					result = null;
					return true;
				}
				else if (res != null && !(bool)res)
				{
					// The header row is snapped to the grid and moved down when snapping lands
					// above the active top; the footer row is moved up when snapping lands at or
					// below the active bottom.
					int medp = 0;
					if (placement == ContentPlacement.Header)
					{
						int temp = pages.Current.ActiveBounds.Top - pages.Current.LogicalOffset.Y;
						medp = worksheet.SnapToGrid(temp);
						if (medp < temp)
							medp += 9;
					}
					else
					{
						int temp = pages.Current.ActiveBounds.Bottom - pages.Current.LogicalOffset.Y;
						medp = worksheet.SnapToGrid(temp);
						if (medp >= temp)
							medp -= 9;
					}
					pages.SetCurrentContext(new Gdi::Point(relPoint.X, medp));
				}
				action = MouseActionResult.NotHandled;
			}
			else
			{
				// meh means a different band was clicked; map means a different page was clicked.
				bool meh = !(worksheet.CurrentContentPlacement == placement);
				bool map = !(worksheet.CurrentPage.Index == pages.CurrentIndex);
				if (meh)
				{
					worksheet.CurrentRegion = excurrent;
					worksheet.CurrentContentPlacement = placement;
				}
				else
				{
					RegionsList l1, l2;
					// Staying in the same band on another page clears focus and selection only
					// when the two pages use different region lists.
					if (map && worksheet.RegionsManager.TryGetList(placement, worksheet.CurrentPage.Index, out l1)
						&& worksheet.RegionsManager.TryGetList(placement, pages.CurrentIndex, out l2) && l1 != l2)
					{
						worksheet.UnfocusRegions(null);
						worksheet.SelectRegions(SelectionType.None);
					}
				}
				if (meh || map)
				{
					// Auto-scrolling is off while the cursor moves during the switch and is turned
					// back on in finally.
					worksheet.Pointer.AutoScrolling = false;
					action = MouseActionResult.HandledSwitch;
				}
				else
				{
					action = MouseActionResult.HandledPoint;
				}
				try
				{
					pages.SetCurrentContext(relPoint);
				}
				finally
				{ worksheet.Pointer.AutoScrolling = true; }
			}
			result = false;
			return true;
		}

		/// <summary>
		/// The first click arms the timer, records the point and returns false. A second click on
		/// the same point while the timer runs disarms it and returns true after switching to the
		/// placement, or false after a shift when doShift is set. A different point while armed
		/// returns null and keeps the first click's timer. For example, clicks at (30,50) and
		/// (30,50) pair, but (30,50) and (31,50) do not.
		/// </summary>
		private bool? HandleMouseDoubleClick(PagesEnumerator<RegionBase> pages, Gdi::Point relPoint, RegionBase excurrent,
			ContentPlacement placement, bool doShift)
		{
			if (this.smartShiftTimer != null && this.smartShiftTimer.Enabled)
			{
				if (this.smartShiftTimerTag is Gdi::Point && (Gdi::Point)this.smartShiftTimerTag == relPoint)
				{
					this.smartShiftTimer.Enabled = false;
					if (doShift)
					{
						// For main content, a page with a static size cannot grow, so null is
						// returned.
						if (placement == ContentPlacement.None && pages.Current.StaticSize)
							return null;
						// Grows the active area to the full inner height by pushing everything
						// below its bottom down by the difference, then places the cursor at the
						// clicked point.
						ShiftY(pages.Current.InnerBounds.Height - pages.Current.ActiveBounds.Height,
							pages.Current.ActiveBounds.Bottom - pages.Current.LogicalOffset.Y);
						pages.SetCurrentContext(relPoint);
						return false;
					}
					// Restores the region that was current before the search, because
					// HandleMouseLocationChange cleared it.
					worksheet.CurrentRegion = excurrent;
					worksheet.CurrentContentPlacement = placement;
					pages.SetCurrentContext(relPoint);
					return true;
				}
			}
			else
			{
				if (this.smartShiftTimer != null)
				{
					this.smartShiftTimer.Enabled = true;
					this.smartShiftTimerTag = relPoint;
				}
				return false;
			}
			return null;
		}

		#endregion

	}
}
