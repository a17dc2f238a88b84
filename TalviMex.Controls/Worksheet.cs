using System;
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// The worksheet document: its regions with the page layout, the editor, history, search and
	/// clipboard, the pointer, the status and the evaluation. It has no view of its own; a subclass
	/// says whether it has focus and how repainting and error display reach the screen.
	/// </summary>
	/// <remarks>
	/// The class is split over Worksheet.cs (state, status and the region plug-ins),
	/// Worksheet.Regions.cs (regions, selection, mouse, layout, scrolling,
	/// documents and files) and Worksheet.Evaluation.cs.
	/// </remarks>
	public abstract partial class Worksheet : IDocument<RegionBase>
	{
		#region Fields

		/// <summary>
		/// The clipboard state set when a region copied itself.
		/// </summary>
		internal ClipboardStatus clipboardStatus;

		/// <summary>
		/// Runs from a press on a selected region; a release before it elapses, without moving,
		/// focuses that region instead of dragging it.
		/// </summary>
		internal System.Timers.Timer select2focusTimer;

		/// <summary>
		/// The grab point inside the region being dragged, relative to its top left corner (vid1),
		/// and its last position (vid2).
		/// </summary>
		internal Point vid1;
		internal Point vid2;

		internal Dictionary<string, WorksheetInfo> metaData;
		internal PagesOptions pagesOptions;

		#endregion

		#region Properties

		public PresentationMode Mode { get; private set; }

		/// <summary>
		/// The size of the view the worksheet is shown in, in document units.
		/// </summary>
		public Size Size { get; protected set; }

		public Size ContentSize { get; set; }

		public Size ScrollSize { get; set; }

		public SessionProfile SessionProfile { get; private set; }

		public WorksheetParams Params { get; private set; }

		public HistoryManager History { get; private set; }

		public WorksheetEditor Editor { get; private set; }

		public WorksheetSearch Search { get; private set; }

		public IClipboardManager Clipboard { get; set; }

		public DocumentPointer Pointer { get; private set; }

		public DocumentStatus Status { get; private set; }

		public PageModel PageModel { get; set; }

		public RegionsManager RegionsManager { get; private set; }

		public IObjectsManager<RegionBase> ObjectsManager
		{
			get { return this.RegionsManager; }
		}

		public MetaContext MetaContext
		{
			get { return FileContext.GenerateMetaContext(this.SessionProfile, this.Params, this.metaData); }
		}

		/// <summary>
		/// The region under the pointer or being edited; it stops being current when it loses
		/// focus.
		/// </summary>
		public RegionBase CurrentRegion { get; set; }

		public bool HasCurrentRegion
		{
			get { return this.CurrentRegion != null; }
		}

		/// <summary>
		/// Header or Footer while one of them is edited, None for the body.
		/// </summary>
		public ContentPlacement CurrentContentPlacement
		{
			get { return this.RegionsManager.CurrentContentPlacement; }
			set
			{
				this.RegionsManager.CurrentContentPlacement = value;
				this.Invalidate();
			}
		}

		public DocumentPage CurrentPage
		{
			get { return this.RegionsManager.CurrentPage; }
		}

		/// <summary>
		/// The step, in document units, that regions and the pointer snap to.
		/// </summary>
		public int GridSize { get; set; }

		public bool DrawGrid { get; set; }

		public bool MultiplePages { get; set; }

		public IAutoComplete IntelliSense { get; set; }

		public ITranslationNotification LanguageNotifier { get; set; }

		/// <summary>
		/// Definitions that every region sees, wherever it stands.
		/// </summary>
		public List<Definition> AbsoluteDefinitions { get; private set; }

		public abstract bool Focused { get; }

		#endregion

		#region Events

		public event WorksheetStatusChangedEventHandler WorksheetStatusChanged;

		#endregion

		protected Worksheet(SessionProfile sessionProfile, PresentationMode mode)
		{
			this.SessionProfile = sessionProfile;
			this.Mode = mode;
			this.Params = new WorksheetParams();
			this.PageModel = new PageModel(sessionProfile.PageModel);
			this.Size = this.PageModel.Size;
			this.GridSize = 9;
			this.metaData = new Dictionary<string, WorksheetInfo>();
			this.pagesOptions = new PagesOptions();
			this.AbsoluteDefinitions = new List<Definition>();
			this.RegionsManager = new RegionsManager();
			this.History = new HistoryManager(this);
			this.Pointer = new DocumentPointer(this);
			this.Editor = new WorksheetEditor(this);
			this.Search = new WorksheetSearch(this);
			this.select2focusTimer = new System.Timers.Timer(SessionsManager.Current.Specifics.DoubleClickTime) { AutoReset = false };
			this.CreateEvaluationContext();
			// DocumentStatus reports its first value at once, so it comes after everything the
			// status report reads.
			this.Status = new DocumentStatus(this);
			this.UpdateScrollBars();
		}

		#region Display

		public abstract void Invalidate();

		public abstract void Invalidate(Rectangle rect);

		public void Invalidate(int x, int y, int width, int height)
		{
			this.Invalidate(new Rectangle(x, y, width, height));
		}

		public abstract void HideError();

		/// <summary>
		/// Shows the error of an evaluated region.
		/// </summary>
		public abstract void ShowError(RegionEvaluable region, bool v);

		/// <summary>
		/// Lays the pages out again, unless layout is suspended, and repaints.
		/// </summary>
		public void RefreshUI()
		{
			if (this.layoutSuspended == 0)
				this.UpdateScrollBars();
			this.Invalidate();
		}

		/// <summary>
		/// The view got the input focus.
		/// </summary>
		public void GotFocus(EventArgs e)
		{
			this.PageStatusManager(true);
			this.Invalidate();
		}

		#endregion

		#region Status

		/// <summary>
		/// Raises WorksheetStatusChanged with the current state; regionChanged also asks the
		/// current region for its selection state again.
		/// </summary>
		public void PageStatusManager(bool regionChanged)
		{
			if (regionChanged)
				this.regionSelectionStatus = this.HasCurrentRegion && this.CurrentRegion.Focused ? this.CurrentRegion.GetSelectionStatus() : RegionSelectionStatus.None;
			if (this.WorksheetStatusChanged == null || this.Status == null)
				return;

			WorksheetSelectionStatus selection = WorksheetSelectionStatus.None;
			if (this.HasCurrentRegion && this.CurrentRegion.Focused)
				selection = WorksheetSelectionStatus.InEdit;
			else if (this.IsRegionsSelected())
				selection = WorksheetSelectionStatus.Selected;
			ClipboardStatus clipboard = this.clipboardStatus;
			if (this.Clipboard != null && this.Clipboard.ContainsAny)
				clipboard = ClipboardStatus.HasData;

			this.WorksheetStatusChanged(this, new WorksheetStatus(
				this.Status.Value,
				selection,
				this.regionSelectionStatus,
				clipboard,
				this.History.Status,
				!this.History.IsSaved,
				this.CurrentRegion,
				this.Status.Contains(DocumentStatusValue.ReadOnly),
				this.CurrentPage.Index,
				this.RegionsManager.PagesCount));
		}

		private RegionSelectionStatus regionSelectionStatus;

		#endregion

		#region Input

		/// <summary>
		/// Types text or runs a command (see WorksheetEditor.InsertManager) as one history step;
		/// an open auto-complete list may take the input first.
		/// </summary>
		public void Insert(string value)
		{
			if (this.IntelliSense != null && this.IntelliSense.HandleInput(value))
				return;
			using (this.History.CreateTransaction(false))
			{
				this.Editor.InsertManager(value);
			}
		}

		/// <summary>
		/// Runs a plug-in menu action on the current region as one history step; new regions that
		/// the action gives back come in at the pointer, the first one focused. False when the
		/// action cancelled itself.
		/// </summary>
		public bool Insert(ButtonAction action)
		{
			MenuButtonArgs args = new MenuButtonArgs(this) { CurrentRegion = this.CurrentRegion };
			using (this.History.CreateTransaction(false))
			{
				action(args);
				if (!args.Cancel && args.CurrentRegion != null && args.CurrentRegion.Parent == null)
				{
					args.CurrentRegion.Focused = true;
					this.CreateRegions(args.CurrentRegions, false, LocationCorrectionMode.CorrectWithCursor);
				}
			}
			this.Invalidate();
			return !args.Cancel;
		}

		/// <summary>
		/// Focuses the region that defines the name under the cursor of the given region: the last
		/// definition of that name before it.
		/// </summary>
		public void GoToDefinition(MenuButtonArgs e)
		{
			RegionEvaluable region = e.CurrentRegion as RegionEvaluable;
			if (region == null || region.Terms == null || region.CurrentTermIndexes == null)
				return;
			int index = region.CurrentTermIndexes[0];
			if (index < 0 || index >= region.Terms.Length)
				return;
			string name = region.Terms[index].Text;

			RegionBase found = null;
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterNonEvaluable = true;
			while (regions.MoveNext() && regions.Current != region)
			{
				foreach (Definition definition in ((RegionEvaluable)regions.Current).Values)
				{
					if (definition.Name == name)
						found = regions.Current;
				}
			}
			if (found == null)
				return;
			this.UnfocusRegions(null);
			found.Focused = true;
			this.ScrollToRegion(found, false);
		}

		#endregion

		#region Region plug-ins

		/// <summary>
		/// The registered plug-ins that add a region type.
		/// </summary>
		public static IEnumerable<PluginInfo> CustomRegionPlugins
		{
			get
			{
				foreach (PluginInfo info in GlobalProfile.Plugins.ToArray())
				{
					if (info.Plugin is IPluginCustomRegion)
						yield return info;
				}
			}
		}

		/// <summary>
		/// Creates a new region of the enabled plug-in with the given tag name.
		/// </summary>
		public static bool TryGetRegionByTagName(SessionProfile sessionProfile, string tagName, out RegionBase region)
		{
			foreach (PluginInfo info in CustomRegionPlugins)
			{
				IPluginCustomRegion plugin = (IPluginCustomRegion)info.Plugin;
				if (info.Enabled && plugin.TagName == tagName)
				{
					region = plugin.CreateNew(sessionProfile);
					return true;
				}
			}
			region = null;
			return false;
		}

		/// <summary>
		/// The tag a region is stored under: a missing region keeps the one it was read with,
		/// other regions take their plug-in's; a region of no plug-in gives its type name.
		/// </summary>
		public static string GetAssemblyTagName(RegionBase region)
		{
			MissingRegion missing = region as MissingRegion;
			if (missing != null)
				return missing.TagName;
			foreach (PluginInfo info in CustomRegionPlugins)
			{
				IPluginCustomRegion plugin = (IPluginCustomRegion)info.Plugin;
				if (plugin.RegionType == region.GetType())
					return plugin.TagName;
			}
			return region.GetType().Name.ToLower();
		}

		private const string LatinLetters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string GreekLetters = "αβχδεφγηιϕκλμνοπθρστυϖωξψζΑΒΧΔΕΦΓΗΙϑΚΛΜΝΟΠΘΡΣΤΥςΩΞΨΖ";

		/// <summary>
		/// Swaps a Latin letter and the Greek letter on the same key of the Symbol keyboard
		/// (a and α, p and π, w and ω); any other character is returned unchanged.
		/// </summary>
		public static char ToGreek(char value)
		{
			int index = LatinLetters.IndexOf(value);
			if (index != -1)
				return GreekLetters[index];
			index = GreekLetters.IndexOf(value);
			if (index != -1)
				return LatinLetters[index];
			return value;
		}

		#endregion
	}
}
