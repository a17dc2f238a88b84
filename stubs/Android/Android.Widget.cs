// Stand-in for the Android API (see Android.csproj): Android.Widget and the support library's
// DrawerLayout, ContextCompat and ActivityCompat.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// Context and duration are ignored, so only the text is kept; Android's toast also keeps
		/// its duration.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

		/// <summary>The host sees every toast (Instrumentation.Toasts).</summary>
		public void Show() => Instrumentation.Current?.Toasts.Add(text);
	}

	public class TextView : View
	{
		public enum BufferType { Normal, Spannable, Editable }

		string text = string.Empty;

		public TextView(Context context) : base(context) { }

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>Every change raises TextChanged with the new text.</summary>
		public string Text
		{
			get => text;
			set
			{
				text = value ?? string.Empty;
				TextChanged?.Invoke(this, new TextChangedEventArgs(text));
			}
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public InputTypes InputType { get; set; }
		public Typeface Typeface { get; private set; } = Typeface.Default;
		public GravityFlags Gravity { get; set; }
		public Color TextColor { get; private set; } = Color.Black;
		public int MaxLines { get; private set; } = int.MaxValue;
		public int MaxWidth { get; private set; } = int.MaxValue;

		public void SetText(string text, BufferType type) => Text = text;
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
		public void SetTextColor(Color color) => TextColor = color;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetMaxWidth(int maxPixels) => MaxWidth = maxPixels;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; }

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }

		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public enum LayoutRules
	{
		AlignParentRight = 11,
		AlignParentBottom = 12
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public List<LayoutRules> Rules { get; } = new List<LayoutRules>();

			public void AddRule(LayoutRules verb) => Rules.Add(verb);
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) { }

		public bool StretchAllColumns { get; set; }

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context) { }
	}

	public class TwoLineListItem : RelativeLayout
	{
		public TwoLineListItem(Context context) : base(context) { }
	}

	public interface IListAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	/// <summary>Shows each item's text in the text1 view of the given item layout.</summary>
	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		internal readonly List<object> objects = new List<object>();

		public ArrayAdapter(Context context, int resource)
		{
			this.context = context;
			this.resource = resource;
		}

		public override int Count => objects.Count;

		public override Java.Lang.Object GetItem(int position) => objects[position] as Java.Lang.Object;

		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Casts the context to Activity, so any other context throws here, while Android's
			// ArrayAdapter inflates through whatever context it was given.
			var view = convertView ?? ((Activity)context).LayoutInflater.Inflate(resource, null);
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = objects[position].ToString();
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource)
		{
			foreach (var o in objects)
				this.objects.Add(o);
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter { get; set; }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		/// <summary>
		/// Raises ItemSelected at once, with a null view; Android reports a selection after layout,
		/// with the selected view.
		/// </summary>
		public void SetSelection(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, Adapter.GetItemId(position)));
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class GridView : AdapterView
	{
		public GridView(Context context) : base(context) { }

		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
	}
}

namespace Android.Support.V4.Widget
{
	/// <summary>Drawers are the children with a layout_gravity (start: left, end: right).</summary>
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<View> open = new HashSet<View>();

		public DrawerLayout(Context context) : base(context) { }

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public GravityFlags Gravity { get; set; }
		}

		public class DrawerSlideEventArgs : EventArgs
		{
			public DrawerSlideEventArgs(View drawerView, float slideOffset) { DrawerView = drawerView; SlideOffset = slideOffset; }

			public View DrawerView { get; }
			public float SlideOffset { get; }
		}

		public class DrawerOpenedEventArgs : EventArgs
		{
			public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }

			public View DrawerView { get; }
		}

		public event EventHandler<DrawerSlideEventArgs> DrawerSlide;
		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

		public int ScrimColor { get; private set; }

		public bool IsDrawerOpen(View drawer) => open.Contains(drawer);

		public bool IsDrawerOpen(int drawerGravity)
		{
			foreach (var v in open)
				if ((v.LayoutParameters as LayoutParams)?.Gravity == (GravityFlags)drawerGravity)
					return true;
			return false;
		}

		/// <summary>
		/// The slide jumps straight to 1 with no animation, and DrawerOpened follows at once, only
		/// when the drawer was not open yet; Android animates the drawer and reports it opened once
		/// it settles.
		/// </summary>
		public void OpenDrawer(View drawer)
		{
			DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, 1));
			if (open.Add(drawer))
				DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
		}

		/// <summary>
		/// No closed event is raised here, unlike Android's DrawerLayout, which reports a drawer
		/// closed once it settles.
		/// </summary>
		public void CloseDrawer(View drawer)
		{
			DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, 0));
			open.Remove(drawer);
		}

		public void SetScrimColor(int color) => ScrimColor = color;
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		/// <summary>The stand-in grants every permission.</summary>
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Android.Content.PM.Permission.Granted;
	}
}

namespace Android.Support.V4.App
{
	public static class ActivityCompat
	{
		/// <summary>
		/// Always false; Android returns true after the user has denied the permission once.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			// A new array's values default to Permission.Granted (0), so every permission comes
			// back granted at once, with no dialog; Android asks the user and answers later.
			var granted = new Android.Content.PM.Permission[permissions.Length];
			activity.OnRequestPermissionsResult(requestCode, permissions, granted);
		}
	}
}
