// Stand-in for the Android API (see Android.csproj): the host side. Instrumentation does what the
// Android system does for an app: it loads the package, starts an activity, lays out and draws its
// window, delivers text, keys and touches to it, answers its requests for other activities, and
// keeps what the app shows (dialogs, context menu, toasts) for the host to see and use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Instrumentation
	{
		/// <summary>The instrumentation of the running app.</summary>
		public static Instrumentation Current { get; private set; }

		public int ScreenWidth { get; set; } = 720;
		public int ScreenHeight { get; set; } = 1280;

		public Activity Activity { get; private set; }
		public List<Dialog> Dialogs { get; } = new List<Dialog>();
		public List<string> Toasts { get; } = new List<string>();
		public List<Intent> StartedActivities { get; } = new List<Intent>();
		/// <summary>StartActivityForResult calls not answered yet: request code and intent.</summary>
		public List<KeyValuePair<int, Intent>> Requests { get; } = new List<KeyValuePair<int, Intent>>();
		/// <summary>The context menu last shown.</summary>
		public ContextMenu ContextMenu { get; set; }

		readonly Looper looper = new Looper();

		/// <summary>Also makes the calling thread the app's main thread.</summary>
		/// <param name="package">the app assembly: its Resource class and embedded resources</param>
		/// <param name="assetsDirectory">the folder of the app's assets</param>
		public Instrumentation(Assembly package, string assetsDirectory)
		{
			SynchronizationContext.SetSynchronizationContext(looper);
			Application.Context = new Application(package, assetsDirectory);
			Current = this;
		}

		/// <summary>Runs what was posted to the main thread until nothing more arrives for a while.</summary>
		public void WaitForIdleSync()
		{
			while (looper.RunPending(TimeSpan.FromMilliseconds(200)))
			{
			}
		}

		/// <summary>Runs the action later on the main thread, as a Handler bound to its Looper does.</summary>
		internal void Post(Action action) => looper.Post(_ => action(), null);

		/// <summary>The main thread's message queue.</summary>
		class Looper : SynchronizationContext
		{
			readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

			public override void Post(SendOrPostCallback d, object state) => queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));

			/// <summary>False when nothing came within the wait.</summary>
			public bool RunPending(TimeSpan wait)
			{
				if (!queue.TryTake(out var message, wait))
					return false;
				message.Key(message.Value);
				return true;
			}
		}

		/// <summary>Creates the activity with its intent, runs OnCreate (and OnRestoreInstanceState with a saved state), then attaches and lays out its window.</summary>
		public T StartActivity<T>(Intent intent, Bundle savedInstanceState) where T : Activity, new()
		{
			var activity = new T { Intent = intent };
			Activity = activity;
			activity.OnCreate(savedInstanceState);
			if (savedInstanceState != null)
				activity.OnRestoreInstanceState(savedInstanceState);
			activity.content?.DispatchAttached();
			Layout();
			return activity;
		}

		public Bundle SaveInstanceState()
		{
			var outState = new Bundle();
			Activity.OnSaveInstanceState(outState);
			return outState;
		}

		/// <summary>Answers the request with the given code.</summary>
		public void SendActivityResult(int requestCode, Result resultCode, Intent data)
		{
			Requests.RemoveAll(r => r.Key == requestCode);
			Activity.OnActivityResult(requestCode, resultCode, data);
			Layout();
		}

		/// <summary>Types the text into the focused view, one character at a time.</summary>
		public void SendStringSync(string text)
		{
			var view = Activity.CurrentFocus as TextView ?? throw new InvalidOperationException("No text field has the focus.");
			foreach (char c in text)
				view.Text += c;
			Layout();
		}

		/// <summary>A key down and up to the focused view; Back that no view takes goes to the activity.</summary>
		public void SendKeyDownUpSync(Keycode key)
		{
			var view = Activity.CurrentFocus;
			bool handled = view != null && view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, key));
			if (view != null)
				view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, key));
			if (!handled && key == Keycode.Back)
				Activity.OnBackPressed();
			Layout();
		}

		public void SendPointerSync(View view, MotionEvent e)
		{
			view.DispatchTouchEvent(e);
			Layout();
		}

		/// <summary>The window fills the screen.</summary>
		public void Layout() => Activity.content?.Layout(0, 0, ScreenWidth, ScreenHeight);

		/// <summary>Draws the window on a canvas of the screen's size.</summary>
		public void Draw() => Activity.content?.Draw(new Canvas(ScreenWidth, ScreenHeight));
	}
}
