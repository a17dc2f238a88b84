// Stand-in for the Android API (see Android.csproj): Android.App.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	/// <summary>The application: its package, assets and system services.</summary>
	public class Application : Context
	{
		internal readonly AssetManager assets;
		internal readonly Resources resources;
		internal readonly PackageManager packageManager;
		internal readonly ContentResolver contentResolver = new ContentResolver();
		internal readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

		internal Application(Assembly package, string assetsDirectory)
		{
			application = this;
			var table = new ResourceTable(package);
			resources = new Resources(table);
			packageManager = new PackageManager(table.Manifest());
			assets = new AssetManager(assetsDirectory);
			services[ClipboardService] = new Android.Content.ClipboardManager();
			services[InputMethodService] = new Android.Views.InputMethods.InputMethodManager();
		}

		public static Context Context { get; internal set; }
	}

	public class Activity : Context
	{
		internal View content;
		internal View currentFocus;

		public Activity()
		{
			application = (Application)Application.Context;
			FragmentManager = new FragmentManager(this);
			LayoutInflater = new LayoutInflater(this);
		}

		public Intent Intent { get; set; }
		public FragmentManager FragmentManager { get; }
		public LayoutInflater LayoutInflater { get; }
		public View CurrentFocus => currentFocus;
		public bool IsFinishing { get; private set; }

		public void SetContentView(int layoutResID)
		{
			content = LayoutInflater.Inflate(layoutResID, null);
		}

		public View FindViewById(int id) => content?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public void RegisterForContextMenu(View view) => view.contextMenuActivity = this;

		/// <summary>The host sees the request (Instrumentation.Requests) and answers it with SendActivityResult.</summary>
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Instrumentation.Current?.Requests.Add(new KeyValuePair<int, Intent>(requestCode, intent));
		}

		/// <summary>
		/// Here Finish only sets IsFinishing. On Android it also closes the activity and runs its
		/// pause, stop and destroy callbacks.
		/// </summary>
		public void Finish() => IsFinishing = true;

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnSaveInstanceState(Bundle outState) { }
		protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		protected internal virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

		public virtual void OnBackPressed() => Finish();
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
		public virtual bool OnCreatePanelMenu(int featureId, IMenu menu) => true;
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog(Context context) { Context = context; }

		public Context Context { get; }
		public bool IsShowing { get; private set; }

		/// <summary>A shown dialog is on the host's screen (Instrumentation.Dialogs) until dismissed.</summary>
		public void Show()
		{
			IsShowing = true;
			Instrumentation.Current?.Dialogs.Add(this);
		}

		public void Dismiss()
		{
			IsShowing = false;
			Instrumentation.Current?.Dialogs.Remove(this);
		}
	}

	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

		AlertDialog(Context context) : base(context) { }

		/// <summary>What the dialog shows, for the host to print.</summary>
		public string Title { get; private set; }
		public string Message { get; private set; }
		public View View { get; private set; }
		public ListView ListView { get; private set; }

		/// <summary>A button by DialogButtonType value; null when the dialog has none.</summary>
		public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out Button b) ? b : null;

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title, message;
			View view;
			IListAdapter adapter;
			EventHandler<DialogClickEventArgs> itemsHandler;
			readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context) { this.context = context; }

			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetMessage(string message) { this.message = message; return this; }
			public Builder SetView(View view) { this.view = view; return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons[(int)DialogButtonType.Positive] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons[(int)DialogButtonType.Negative] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				return SetAdapter(new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1, items), handler);
			}

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				this.adapter = adapter;
				itemsHandler = handler;
				return this;
			}

			/// <summary>A click on a button or list item calls its handler, then dismisses the dialog.</summary>
			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context) { Title = title, Message = message, View = view };
				foreach (var b in buttons)
				{
					var which = b.Key;
					var handler = b.Value.Value;
					var button = new Button(context) { Text = b.Value.Key };
					button.Click += (s, e) =>
					{
						handler?.Invoke(dialog, new DialogClickEventArgs(which));
						dialog.Dismiss();
					};
					dialog.buttons[which] = button;
				}
				if (adapter != null)
				{
					var handler = itemsHandler;
					dialog.ListView = new ListView(context) { Adapter = adapter };
					dialog.ListView.ItemClick += (s, e) =>
					{
						handler?.Invoke(dialog, new DialogClickEventArgs(e.Position));
						dialog.Dismiss();
					};
				}
				return dialog;
			}

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public class Fragment : Java.Lang.Object
	{
		public Activity Activity { get; internal set; }
		public string Tag { get; internal set; }

		public void StartActivity(Intent intent) => Activity.StartActivity(intent);
	}

	public class DialogFragment : Fragment
	{
		public Dialog Dialog { get; private set; }

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		public int Show(FragmentTransaction transaction, string tag)
		{
			transaction.Add(this, tag);
			int id = transaction.Commit();
			Dialog = OnCreateDialog(null);
			Dialog.Show();
			return id;
		}

		public void Dismiss()
		{
			Dialog?.Dismiss();
			Activity.FragmentManager.BeginTransaction().Remove(this).Commit();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly Activity activity;
		internal readonly List<Fragment> fragments = new List<Fragment>();

		internal FragmentManager(Activity activity) { this.activity = activity; }

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentByTag(string tag) => fragments.Find(f => f.Tag == tag);
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> operations = new List<Action>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(Fragment fragment, string tag)
		{
			operations.Add(() =>
			{
				fragment.Activity = manager.activity;
				fragment.Tag = tag;
				manager.fragments.Add(fragment);
			});
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			operations.Add(() => manager.fragments.Remove(fragment));
			return this;
		}

		/// <summary>
		/// The name is ignored and nothing is put on a back stack here. On Android the transaction
		/// is added to the back stack, so the back button can reverse it.
		/// </summary>
		public FragmentTransaction AddToBackStack(string name) => this;

		/// <summary>
		/// Commit runs the operations at once and returns 0 here. On Android it schedules them to
		/// run later on the main thread and returns a negative number when the transaction is not
		/// on the back stack.
		/// </summary>
		public int Commit()
		{
			operations.ForEach(o => o());
			return 0;
		}
	}
}

namespace Android.Content
{
	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3
	}
}
