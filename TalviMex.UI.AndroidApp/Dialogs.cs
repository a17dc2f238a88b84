/*
 * Android UI pieces for a worksheet app: an about dialog, list adapters that show examples and
 * insertable items in two-line rows, a grid adapter for toolbox buttons, a drawer that lets
 * touches through beside its open panel, a button that paints a floating-button drawing, and
 * helpers that build the matrix-size dialog and the searchable insert list. Data flows from a
 * worksheet or a SelectDialogInfo into adapters, and a choice flows back through worksheet.Insert
 * or info.Perform. Visible labels are read by index from the session language's StringsGUI table.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Util;

using TalviMex.Drawing;
using TalviMex.Controls;
using TalviMex.Manager;

namespace TalviMex.UI.AndroidApp
{
	/// <summary>
	/// Only the worksheet constructor sets the field; the parameterless one leaves it null, which
	/// OnCreateDialog treats as the cue to close.
	/// </summary>
	public class AboutDialog : DialogFragment
	{
		private InteractiveWorksheet worksheet;
		
		public AboutDialog()
		{
		}

		public AboutDialog(InteractiveWorksheet worksheet)
		{
			this.worksheet = worksheet;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// A dialog recreated by the system has no worksheet, so it closes itself.
			if (worksheet == null)
			{
				Dismiss();
				// OnCreateDialog must still return a Dialog, so the base one is handed back after
				// Dismiss.
				return base.OnCreateDialog(savedInstanceState);
			}
			// The installed package's version name is read through the package manager with no
			// flags and then passed into the about text.
			String version = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
			string text = worksheet.GetAboutText(version.ToString());
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			builder.SetTitle(GlobalProfile.Info.PrettyTitle);
			builder.SetMessage(text);
			// The positive button sends a view intent for RootServerUrl, so whichever app handles
			// that address opens it; the negative button only lets the dialog close.
			builder.SetPositiveButton(worksheet.SessionProfile.CurrentLanguage.StringsGUI[3], delegate(object senderAlert, DialogClickEventArgs args)
			{
				Android.Net.Uri uri = Android.Net.Uri.Parse(GlobalProfile.TrustedSettings.RootServerUrl);
				Intent intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			});
			builder.SetNegativeButton(worksheet.SessionProfile.CurrentLanguage.StringsGUI[142], delegate(object senderAlert, DialogClickEventArgs args) {;
			});
			return builder.Create();
		}
	}

	/// <summary>
	/// Binds DataFile entries to the platform's two-line rows, with the title on top and the author
	/// below in italics, aligned right. GetItem yields null, so callers read entries from the
	/// public Items list by position.
	/// </summary>
	public class ExamplesAdapter : ArrayAdapter
	{
		Activity activity;
		public List<DataFile> Items;

		public ExamplesAdapter(Activity activity, List<DataFile> items) : base(activity, Android.Resource.Layout.SimpleListItem2)
		{
			this.activity = activity;
			this.Items = items;
		}

		public override int Count
		{
			get { return Items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View itemView = convertView;
			// A recycled row is reused as it is; only when none is supplied is a new row inflated,
			// so every style is set again on each bind.
			if (convertView == null)
			{
				itemView = activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
			}
			TextView mainView = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView infoView = itemView.FindViewById<TextView>(Android.Resource.Id.Text2);
			mainView.Text = this.Items[position].Text;
			infoView.Text = this.Items[position].MetaInfo.Author;
			infoView.SetTypeface(infoView.Typeface, TypefaceStyle.Italic);
			infoView.Gravity = GravityFlags.Right;
			
			return itemView;
		}
	}

	/// <summary>
	/// Same two-line row pattern for ListBoxItem entries; InsertDialogContent's click handler reads
	/// the chosen entry back out of Items.
	/// </summary>
	public class InsertAdapter : ArrayAdapter
	{
		Activity activity;
		public List<ListBoxItem> Items;

		public InsertAdapter(Activity activity, List<ListBoxItem> items) : base(activity, Android.Resource.Layout.SimpleListItem2)
		{
			this.activity = activity;
			this.Items = items;
		}

		public override int Count
		{
			get { return Items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View itemView = convertView;
			if (convertView == null)
			{
				itemView = activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
			}
			TextView mainView = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView infoView = itemView.FindViewById<TextView>(Android.Resource.Id.Text2);
			string text = Items[position].ToString();
			// Only one leading apostrophe is dropped for display, so "'abc" shows as "abc" and
			// "''abc" as "'abc".
			if (text.StartsWith("'"))
			{
				text = text.Substring(1);
			}
			mainView.SetText(text, TextView.BufferType.Normal);
			mainView.SetTypeface(mainView.Typeface, TypefaceStyle.Bold);
			infoView.Text = Items[position].Description;
			// The description may wrap to 100 lines but is capped at 100 pixels wide.
			infoView.SetMaxLines(100);
			infoView.SetMaxWidth(100);

			return itemView;
		}
	}

	/// <summary>
	/// Shows ToolboxItemInfo entries as text cells; GetAction maps a clicked position back to its
	/// action string, since GetItem and GetItemId carry no data.
	/// </summary>
	public class ItemAdapter : BaseAdapter
	{
		private Context context;
		private ToolboxItemInfo[] btns;

		public ItemAdapter(Context c, ToolboxItemInfo[] btns)
		{
			context = c;
			this.btns = btns;
		}

		public string GetAction(int position)
		{
			return btns[position].Action;
		}

		public override int Count
		{
			get
			{
				return btns.Length;
			}
		}
		
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		/// <summary>
		/// Only the four Right* types have a drawable; any other type throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private int GetDrawableId(ToolboxItemType type)
		{
			switch (type)
			{
				case ToolboxItemType.RightItem: return Resource.Drawable.button_normal;
				case ToolboxItemType.RightFunc: return Resource.Drawable.button_operator;
				case ToolboxItemType.RightMode: return Resource.Drawable.button_special;
				case ToolboxItemType.RightUnit: return Resource.Drawable.button_close;

				default: throw new ArgumentOutOfRangeException("type");
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			TextView view;
			if (convertView == null)
			{ 
				view = new TextView(context);
				view.SetPadding(4, 4, 4, 4);
				view.Gravity = GravityFlags.Center;
			}
			else
			{
				view = (TextView)convertView;
			}
			// Positions 0 to 4 get white text and the rest black; both branches set a color
			// because recycled views keep their old one.
			if (position <= 4)
				view.SetTextColor(Color.White);
			else
				view.SetTextColor(Color.Black);

			// Cells with empty text get no background, so GetDrawableId is never asked about their
			// type.
			if (!string.IsNullOrEmpty(this.btns[position].Text))
			{
				view.Background = context.Resources.GetDrawable(GetDrawableId(this.btns[position].Type));
			}
			else
			{ 
				view.Background = null;
			}
			view.SetText(this.btns[position].Text, TextView.BufferType.Normal);
			return view;
		}
	}

	public class ExtendedDrawer : DrawerLayout
	{
		public ExtendedDrawer(Context context) : base(context) { }
		public ExtendedDrawer(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ExtendedDrawer(Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) { }

		/// <summary>
		/// The child at index 2 is taken as the drawer panel; while it is open, a touch whose raw X
		/// lies left of the panel's X is not intercepted, so the touch goes on to the views under
		/// it.
		/// </summary>
		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			bool ret = base.OnInterceptTouchEvent(ev);
			var v = this.GetChildAt(2);
			if (this.IsDrawerOpen(v) && ev.RawX < v.GetX())
			{
				ret = false;
			}
			return ret;
		}
	}

	public class ButtonEx : Button
	{
		private FloatingButtonInfo info;

		public ButtonEx(Context context, FloatingButtonType type) : base(context)
		{
			this.info = new FloatingButtonInfo(type);
			this.SetBackgroundColor(Color.Transparent);
		}

		/// <summary>
		/// The base button draws first, then FloatingButtonInfo paints on top at the button's
		/// current width and height.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);
			var gr = new AndroidGraphics(canvas);
			this.info.Draw(gr, this.Width, this.Height);
		}

		/// <summary>
		/// Size and margins come from one bounds rectangle: with width 56, height 56, Right 16 and
		/// Bottom 16, the button is 56 by 56 and sits 16 from the parent's right and bottom edges.
		/// The int casts drop any fraction.
		/// </summary>
		public RelativeLayout.LayoutParams GenerateLayoutParams()
		{
			var rect = this.info.GetBottomRightBounds();
			RelativeLayout.LayoutParams ret = new RelativeLayout.LayoutParams((int)rect.Width, (int)rect.Height);
			ret.AddRule(LayoutRules.AlignParentRight);
			ret.AddRule(LayoutRules.AlignParentBottom);
			ret.SetMargins(0, 0, (int)rect.Right, (int)rect.Bottom);
			return ret;
		}
	}

	public class InsertDialogs
	{
		/// <summary>
		/// Both size fields start at "3". With rows "2" and cols "4", the positive button inserts
		/// Functions.Mat + "(2" + separator + "4)"; the raw text is used, so "02" stays "02". Text
		/// that does not parse, or a value of zero or less, inserts nothing, but the dialog still
		/// closes.
		/// </summary>
		public static void InsertMatrix(Context context, Worksheet worksheet)
		{
			var layout = new TableLayout(context) { StretchAllColumns = true };
			var l = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			layout.LayoutParameters = l;

			var rowparam1 = new TableRow(context);
			layout.AddView(rowparam1);
			rowparam1.AddView(new TextView(context) { Text = worksheet.SessionProfile.CurrentLanguage.StringsGUI[125] + ":", Gravity = GravityFlags.CenterHorizontal });
			EditText rows = new EditText(context) { Text = "3", InputType = InputTypes.ClassNumber };
			rowparam1.AddView(rows);

			var rowparam2 = new TableRow(context);
			layout.AddView(rowparam2);
			rowparam2.AddView(new TextView(context) { Text = worksheet.SessionProfile.CurrentLanguage.StringsGUI[126] + ":", Gravity = GravityFlags.CenterHorizontal });
			EditText cols = new EditText(context) { Text = "3", InputType = InputTypes.ClassNumber };
			rowparam2.AddView(cols);

			AlertDialog dialog;
			// The builder is disposed once the dialog is created; the dialog itself is shown after
			// the using block.
			using (var builder = new AlertDialog.Builder(context))
			{
				builder.SetTitle(worksheet.SessionProfile.CurrentLanguage.StringsGUI[127]);
				builder.SetView(layout);
				builder.SetNegativeButton(worksheet.SessionProfile.CurrentLanguage.StringsGUI[158], delegate(object s, DialogClickEventArgs a) { });
				builder.SetPositiveButton(worksheet.SessionProfile.CurrentLanguage.StringsGUI[128], delegate(object s, DialogClickEventArgs a)
				{
					int m, n;
					if (!int.TryParse(rows.Text, out m) || m <= 0 || !int.TryParse(cols.Text, out n) || n <= 0)
						return;
					string text = Functions.Mat + "(" + rows.Text + GlobalProfile.ArgumentsSeparatorStandard + cols.Text + ")";
					worksheet.Insert(text);
				});
				dialog = builder.Create();
			}
			dialog.Show();
		}

		/// <summary>
		/// SelectedCategory is a local shared by the spinner and search handlers, so typing filters
		/// inside the last chosen category. Each change rebuilds the list with a new InsertAdapter
		/// built from info.GetCurrentItems.
		/// </summary>
		public static View InsertDialogContent(MainActivity activity, Worksheet worksheet, SelectDialogInfo info)
		{
			int SelectedCategory = 0;
			EditText quickSearch = new EditText(activity) { Text = string.Empty };
			ListView listItems = new ListView(activity);

			TableLayout content = new TableLayout(activity) { StretchAllColumns = true };
			// The category spinner appears only when CategoriesTitle is non-empty. Its first entry
			// is the StringsGUI[91] label, followed by info.Categories, so the spinner position is
			// passed straight on as the category index.
			if (!string.IsNullOrEmpty(info.CategoriesTitle))
			{
				TextView lblSupport = new TextView(activity) { Text = info.CategoriesTitle + ":" };
				TableRow l1 = new TableRow(activity);
				content.AddView(l1);
				l1.AddView(lblSupport);
				Spinner categories = new Spinner(activity);
				categories.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
				{
					SelectedCategory = (int)e.Id;
					List<ListBoxItem> filteredItems = info.GetCurrentItems(SelectedCategory, quickSearch.Text);
					listItems.Adapter = new InsertAdapter(activity, filteredItems);
				};
				// GetItems(0) runs before info.Categories is enumerated to fill the spinner.
				info.GetItems(0);
				List<string> categs = new List<string>();
				categs.Add(worksheet.SessionProfile.CurrentLanguage.StringsGUI[91]);
				foreach (var s in info.Categories)
				{
					categs.Add(s);
				}
				categories.Adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, categs);
				TableRow l2 = new TableRow(activity);
				content.AddView(l2);
				l2.AddView(categories);
			}

			TextView lblSupport2 = new TextView(activity) { Text = worksheet.SessionProfile.CurrentLanguage.StringsGUI[460] + ":" };
			TableRow l3 = new TableRow(activity);
			content.AddView(l3);
			l3.AddView(lblSupport2);

			quickSearch.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
			{
				List<ListBoxItem> filteredItems = info.GetCurrentItems(SelectedCategory, quickSearch.Text);
				listItems.Adapter = new InsertAdapter(activity, filteredItems);
			};
			TableRow l4 = new TableRow(activity);
			content.AddView(l4);
			l4.AddView(quickSearch);

			TextView lblSupport3 = new TextView(activity) { Text = info.ItemsTitle + ":" };
			TableRow l5 = new TableRow(activity);
			content.AddView(l5);
			l5.AddView(lblSupport3);

			listItems.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
			{
				// For an ArrayAdapter the item id equals the position, so e.Id indexes the
				// filtered list currently held by the clicked adapter. After Perform, the activity
				// switches back to the drawer layout.
				var item = ((InsertAdapter)((AdapterView)sender).Adapter).Items[(int)e.Id];
				info.Perform(worksheet, item);
				activity.SetCurrentView(activity.FindViewById(Resource.Id.drawer_layout));
			};

			// The first list always uses category 0 and the empty search text, matching the
			// spinner's first entry.
			List<ListBoxItem> items = info.GetCurrentItems(0, quickSearch.Text);
			listItems.Adapter = new InsertAdapter(activity, items);
			TableRow l6 = new TableRow(activity);
			content.AddView(l6);
			l6.AddView(listItems);

			return content;
		}
	}
}
