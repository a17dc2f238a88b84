// Stand-in for the Android API (see Android.csproj): Android.Views. Views keep their state and raise
// their events; layout gives match_parent children their parent's bounds and others their own size;
// drawing reaches OnDraw of every visible view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Start = 8388611,
		End = 8388613
	}

	public class View : Java.Lang.Object
	{
		internal ViewGroup parent;
		internal bool attached;
		internal Activity contextMenuActivity;
		ViewStates visibility;
		int left, top, right, bottom;
		bool laidOut;

		public View(Context context) { Context = context; }

		public View(Context context, IAttributeSet attrs) : this(context) { }

		public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }

		public Context Context { get; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public bool Clickable { get; set; }
		public virtual bool Focusable { get; set; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public int Left => left;
		public int Top => top;
		public int Width => right - left;
		public int Height => bottom - top;
		/// <summary>
		/// Each read makes a new Binder, so two tokens of one attached view are never the same
		/// object, unlike Android's single window token.
		/// </summary>
		public IBinder WindowToken => attached ? new Binder() : null;

		public ViewStates Visibility
		{
			get => visibility;
			set
			{
				if (visibility == value)
					return;
				visibility = value;
				if (attached)
					DispatchVisibilityChanged(this, value);
			}
		}

		public event EventHandler Click;
		public event EventHandler<KeyEventArgs> KeyPress;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }

			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
			}

			public int Left { get; }
			public int Top { get; }
			public int Right { get; }
			public int Bottom { get; }
			public int OldLeft { get; }
			public int OldTop { get; }
			public int OldRight { get; }
			public int OldBottom { get; }
		}

		/// <summary>
		/// Invalidate does nothing here, while Android schedules a redraw, so OnDraw runs only when
		/// Draw is called.
		/// </summary>
		public virtual void Invalidate() { }
		[Obsolete("Deprecated in Java")]
		public virtual void Invalidate(int l, int t, int r, int b) { }
		[Obsolete("Deprecated in Java")]
		public virtual void Invalidate(Rect dirty) { }

		protected virtual void OnDraw(Canvas canvas) { }

		public virtual void Draw(Canvas canvas) => OnDraw(canvas);

		public virtual bool OnTouchEvent(MotionEvent e) => false;

		/// <summary>The event's raw (screen) point becomes the view's own point.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			var location = new int[2];
			GetLocationOnScreen(location);
			e.SetLocation(e.RawX - location[0], e.RawY - location[1]);
			return OnTouchEvent(e);
		}

		/// <summary>Raises KeyPress; an event nobody handles is left to the caller.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress == null)
				return false;
			var args = new KeyEventArgs(true, e.KeyCode, e);
			KeyPress(this, args);
			return args.Handled;
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }

		internal virtual void DispatchVisibilityChanged(View changedView, ViewStates visibility) => OnVisibilityChanged(changedView, visibility);

		internal virtual void DispatchAttached()
		{
			attached = true;
			OnVisibilityChanged(this, visibility);
		}

		public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;

		/// <summary>Only a focusable view takes the focus of its activity.</summary>
		public bool RequestFocus()
		{
			if (!Focusable || visibility != ViewStates.Visible || !(Context is Activity activity))
				return false;
			activity.currentFocus = this;
			return true;
		}

		/// <summary>
		/// Only the left and top offsets up the parent chain are summed; Android also adds the
		/// window position and subtracts scrolling.
		/// </summary>
		public void GetLocationOnScreen(int[] location)
		{
			location[0] = location[1] = 0;
			for (View v = this; v != null; v = v.parent)
			{
				location[0] += v.left;
				location[1] += v.top;
			}
		}

		/// <summary>Builds the context menu through the activity that registered the view and shows it to the host.</summary>
		public bool ShowContextMenu()
		{
			if (contextMenuActivity == null)
				return false;
			var menu = new ContextMenu();
			contextMenuActivity.OnCreateContextMenu(menu, this, null);
			if (menu.Items.Count == 0)
				return false;
			if (Instrumentation.Current != null)
				Instrumentation.Current.ContextMenu = menu;
			return true;
		}

		public float GetX() => left;

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

		/// <summary>
		/// The padding is dropped, whereas Android stores it for layout and drawing.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }

		public bool PerformClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public View FindViewById(int id) => FindViewTraversal(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		/// <summary>Places the view; a new size reaches OnSizeChanged, every pass raises LayoutChange.</summary>
		public void Layout(int l, int t, int r, int b)
		{
			int ol = left, ot = top, or = right, ob = bottom;
			bool sizeChanged = r - l != or - ol || b - t != ob - ot;
			left = l; top = t; right = r; bottom = b;
			if (sizeChanged)
				OnSizeChanged(r - l, b - t, or - ol, ob - ot);
			OnLayout(!laidOut || sizeChanged || l != ol || t != ot, l, t, r, b);
			laidOut = true;
			LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }

			public int LeftMargin, TopMargin, RightMargin, BottomMargin;

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
			}
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public void RemoveViewAt(int index)
		{
			// The child is not told it left the window: its attached flag stays set, whereas
			// Android detaches it.
			children[index].parent = null;
			children.RemoveAt(index);
		}

		public void AddView(View child) => AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));

		public void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			child.parent = this;
			children.Add(child);
			if (attached)
				child.DispatchAttached();
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (var c in children)
			{
				var found = c.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal override void DispatchVisibilityChanged(View changedView, ViewStates visibility)
		{
			base.DispatchVisibilityChanged(changedView, visibility);
			foreach (var c in children.ToList())
				c.DispatchVisibilityChanged(changedView, visibility);
		}

		internal override void DispatchAttached()
		{
			base.DispatchAttached();
			foreach (var c in children.ToList())
				c.DispatchAttached();
		}

		/// <summary>Children that match the parent fill it; the others take their own size (wrap_content: 0) at the top left.</summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (var c in children.ToList())
			{
				var p = c.LayoutParameters;
				// Margins and gravity are not applied, unlike Android's layouts: in a 300 x 200
				// group a child with Width 50 and Height MatchParent is laid out at 0, 0, 50, 200.
				int w = p == null || p.Width == LayoutParams.MatchParent ? Width : System.Math.Max(p.Width, 0);
				int h = p == null || p.Height == LayoutParams.MatchParent ? Height : System.Math.Max(p.Height, 0);
				c.Layout(0, 0, w, h);
			}
		}

		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);
			foreach (var c in children.ToList())
			{
				if (c.Visibility != ViewStates.Visible)
					continue;
				canvas.Save();
				canvas.Translate(c.Left, c.Top);
				canvas.ClipRect(0, 0, c.Width, c.Height);
				c.Draw(canvas);
				canvas.Restore();
			}
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3
	}

	public class MotionEvent : Java.Lang.Object
	{
		float x, y;

		MotionEvent() { }

		/// <summary>x and y are screen points; a view that receives the event sees its own.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, RawX = x, RawY = y, x = x, y = y };
		}

		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		public MotionEventActions Action { get; private set; }
		public float RawX { get; private set; }
		public float RawY { get; private set; }

		public float GetX() => x;
		public float GetY() => y;

		public void SetLocation(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public enum Keycode
	{
		Back = 4,
		DpadUp = 19,
		DpadDown = 20,
		DpadLeft = 21,
		DpadRight = 22,
		Enter = 66,
		Del = 67
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		int Order { get; }
		string Title { get; }
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IContextMenu : IMenu { }

	public interface IContextMenuContextMenuInfo { }

	/// <summary>A context menu as built by the activity; the host picks from Items.</summary>
	public class ContextMenu : Java.Lang.Object, IContextMenu
	{
		class MenuItem : Java.Lang.Object, IMenuItem
		{
			public int ItemId { get; set; }
			public int Order { get; set; }
			public string Title { get; set; }
		}

		readonly List<IMenuItem> items = new List<IMenuItem>();

		public IList<IMenuItem> Items => items.OrderBy(i => i.Order).ToList();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Order = order, Title = title };
			items.Add(item);
			return item;
		}
	}

	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector) => false;
		}

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }

		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public float ScaleFactor { get; private set; } = 1;

		/// <summary>The stand-in has one pointer only, so there is never a pinch to report.</summary>
		public bool OnTouchEvent(MotionEvent e) => false;
	}

	/// <summary>
	/// Taps, double taps, long presses and scrolls from a one-pointer event stream: an up within
	/// LongPressTimeout of its down is a tap (a double tap when it follows a tap within
	/// DoubleTapTimeout), a longer one a long press, and moves are scrolls. A single tap is
	/// confirmed through the main thread's queue, and only when no second down came before.
	/// </summary>
	public class GestureDetector : Java.Lang.Object
	{
		const long LongPressTimeout = 500, DoubleTapTimeout = 300;

		public interface IOnGestureListener { }

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual bool OnDoubleTap(MotionEvent e) => false;
			public virtual void OnLongPress(MotionEvent e) { }
		}

		readonly SimpleOnGestureListener listener;
		MotionEvent down, last;
		long lastTapTime = long.MinValue / 2;
		bool moved;
		MotionEvent pendingTap;

		/// <summary>
		/// A listener that is no SimpleOnGestureListener is kept as null, and the first scroll, tap
		/// or long press then throws NullReferenceException; Android accepts any
		/// IOnGestureListener.
		/// </summary>
		public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener as SimpleOnGestureListener; }

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					down = last = e;
					moved = false;
					pendingTap = null;
					return true;
				case MotionEventActions.Move:
					if (down == null)
						return false;
					moved = true;
					bool handled = listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
					last = e;
					return handled;
				case MotionEventActions.Up:
					if (down == null || moved)
						return false;
					var first = down;
					down = null;
					// The long press is found only when the finger lifts, while Android reports it
					// during the press once the timeout passes: a down at 0 and an up at 600 gives
					// OnLongPress at the up.
					if (e.EventTime - first.DownTime >= LongPressTimeout)
					{
						listener.OnLongPress(first);
						return true;
					}
					if (first.DownTime - lastTapTime <= DoubleTapTimeout)
					{
						lastTapTime = long.MinValue / 2;
						return listener.OnDoubleTap(first);
					}
					lastTapTime = e.EventTime;
					pendingTap = e;
					// Android confirms a single tap with a timer; here the check is posted to
					// Instrumentation.Current instead, which must not be null at this point.
					Instrumentation.Current.Post(() =>
					{
						if (pendingTap == e)
						{
							pendingTap = null;
							listener.OnSingleTapConfirmed(e);
						}
					});
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Builds views from the app's layout files (Resources/layout/*.axml in the package) by element
	/// name and android:id, and the framework's list item layouts.
	/// </summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		public View Inflate(int resource, ViewGroup root)
		{
			View view;
			switch (resource)
			{
				case Android.Resource.Layout.SimpleListItem1:
				case Android.Resource.Layout.SimpleSpinnerDropDownItem:
					view = new Android.Widget.TextView(context) { Id = Android.Resource.Id.Text1 };
					break;
				case Android.Resource.Layout.SimpleListItem2:
					var item = new Android.Widget.TwoLineListItem(context);
					item.AddView(new Android.Widget.TextView(context) { Id = Android.Resource.Id.Text1 });
					item.AddView(new Android.Widget.TextView(context) { Id = Android.Resource.Id.Text2 });
					view = item;
					break;
				default:
					var table = context.Resources.table;
					string name = table.Name("Layout", resource);
					var stream = name == null ? null : table.Open("layout", name);
					if (stream == null)
						throw new Android.Content.Res.Resources.NotFoundException(string.Format("Resource ID #0x{0:x}", resource));
					using (stream)
						view = Create(XElement.Load(stream), table);
					break;
			}
			// Android's Inflate(resource, root) adds the view to root and returns root; this stub
			// adds it but returns the inflated view.
			root?.AddView(view);
			return view;
		}

		View Create(XElement element, Android.Content.Res.ResourceTable table)
		{
			string name = element.Name.LocalName;
			Type type = name.Contains(".") ? FindType(name) : Type.GetType("Android.Widget." + name) ?? Type.GetType("Android.Views." + name);
			if (type == null)
				throw new InvalidOperationException("Binary XML: error inflating class " + name);
			var attrs = new AttributeSet(element);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			var view = (View)(ctor != null ? ctor.Invoke(new object[] { context, attrs }) : Activator.CreateInstance(type, context));

			string id = (string)element.Attribute(android + "id");
			if (id != null)
				view.Id = table.Id("Id", id.Substring(id.IndexOf('/') + 1));
			// Every view gets DrawerLayout layout params whatever its parent, whereas Android asks
			// the parent for its own kind.
			view.LayoutParameters = new Android.Support.V4.Widget.DrawerLayout.LayoutParams(Size(element, "layout_width"), Size(element, "layout_height"))
			{
				Gravity = Gravity((string)element.Attribute(android + "layout_gravity"))
			};
			if (view is ViewGroup group)
			{
				foreach (var child in element.Elements())
				{
					var c = Create(child, table);
					group.AddView(c, c.LayoutParameters);
				}
			}
			return view;
		}

		static Type FindType(string name)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var t = assembly.GetType(name);
				if (t != null)
					return t;
			}
			return null;
		}

		static int Size(XElement element, string attribute)
		{
			string value = (string)element.Attribute(android + attribute);
			if (value == null || value == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			// Units are dropped with no density scaling, unlike Android: "48dp" and "48px" both
			// give 48, and a value that starts with no digit, such as a dimension reference,
			// throws FormatException.
			return int.Parse(new string(value.TakeWhile(char.IsDigit).ToArray()));
		}

		static GravityFlags Gravity(string value)
		{
			switch (value)
			{
				// Only start, left, end and right are read; center and any combination become
				// NoGravity, and start and end map to Left and Right, while Android parses every
				// gravity flag.
				case "start": case "left": return GravityFlags.Left;
				case "end": case "right": return GravityFlags.Right;
				default: return GravityFlags.NoGravity;
			}
		}

		class AttributeSet : IAttributeSet
		{
			readonly XElement element;

			public AttributeSet(XElement element) { this.element = element; }

			public string GetAttributeValue(string namespaceUri, string name) => (string)element.Attribute(XName.Get(name, namespaceUri ?? string.Empty));
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	public class EditorInfo : Java.Lang.Object
	{
		public Android.Text.InputTypes InputType { get; set; }
	}

	public interface IInputConnection { }

	/// <summary>Keeps whether the soft keyboard is shown.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShown { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			IsShown = true;
			return true;
		}

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
			IsShown = !IsShown;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			bool was = IsShown;
			IsShown = false;
			return was;
		}
	}
}
