using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using TalviMex.Controls;
using TalviMex.UI.AndroidApp;

namespace AndroidHost
{
	/// <summary>
	/// Does the Android host's part for the app on the stand-in (stubs/Android): launches
	/// MainActivity as Android would (with ACTION_SEND and the file when --send FILE is given),
	/// delivers each input of the command line and prints the worksheet and what the app shows
	/// after each.
	/// </summary>
	public static class Program
	{
		const string Usage = @"Usage: AndroidHost [--send FILE] INPUT...
Inputs:
  drawer:ITEM      left-drawer item, by position or text (New, Open, Save As, Examples, Insert, About)
  key:LABEL        keypad button (right drawer), by its label, else by position
  type:TEXT        typed text, one character at a time
  press:KEY        key to the focused field: Del, Enter, DpadLeft, DpadRight, DpadUp, DpadDown
  tap:X,Y          tap on the screen; doubletap:X,Y and longpress:X,Y likewise
  drag:X1,Y1,X2,Y2 a finger down at the first point, moved to the second and up (a swipe)
  context:ITEM     context-menu item of the worksheet, by text (Cut, Copy, Paste, Delete, Select all, Undo, Redo, Calculate)
  choose:ITEM      item of the list dialog shown, else of the Insert panel shown, by position or text
  fields:A,B,...   text of the input fields of the dialog shown, else the Insert panel's search field
  button:ok|cancel button of the dialog shown
  open:FILE        the file chosen for Open
  saveas:FILE      the target chosen for Save As
  back             the Back button
  recreate         the activity's state saved and a new activity started with it, as on a rotation";

		// A touch is more than the double-tap time-out after the one of the input before.
		const long InputInterval = 1000;

		static Instrumentation host;
		static long clock = 1000;
		static string shownView;

		public static int Main(string[] args)
		{
			if (args.Length == 0 || args[0] == "-?" || args[0] == "--help")
			{
				Console.WriteLine(Usage);
				return args.Length == 0 ? 1 : 0;
			}

			string here = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			host = new Instrumentation(typeof(MainActivity).Assembly, Path.Combine(here, "Assets"));

			var intent = new Intent(Intent.ActionMain);
			int first = 0;
			if (args[0] == "--send" && args.Length > 1)
			{
				intent = new Intent(Intent.ActionSend) { ClipData = ClipData.NewRawUri(string.Empty, Android.Net.Uri.FromFile(new Java.IO.File(args[1]))) };
				first = 2;
			}

			host.StartActivity<MainActivity>(intent, null);
			WaitForIdle();
			Print("start");

			for (int i = first; i < args.Length && !host.Activity.IsFinishing; i++)
			{
				clock += InputInterval;
				try
				{
					Deliver(args[i]);
				}
				catch (ArgumentException ex)
				{
					Console.WriteLine("> " + args[i]);
					Console.WriteLine("  cannot: " + ex.Message);
					return 2;
				}
				catch (Exception ex)
				{
					Console.WriteLine("  fault: " + ex);
				}
				Print(args[i]);
			}
			if (host.Activity.IsFinishing)
				Console.WriteLine("The app has exited.");
			return 0;
		}

		static void Deliver(string input)
		{
			int colon = input.IndexOf(':');
			string verb = colon < 0 ? input : input.Substring(0, colon);
			string value = colon < 0 ? string.Empty : input.Substring(colon + 1);
			var activity = (MainActivity)host.Activity;
			switch (verb)
			{
				case "drawer":
					var drawer = activity.FindViewById<ListView>(Resource.Id.left_drawer);
					Click(drawer, Find(drawer, value));
					break;
				case "key":
					var keypad = activity.FindViewById<GridView>(Resource.Id.right_drawer);
					Click(keypad, Find(keypad, value, true));
					break;
				case "type":
					foreach (char c in value)
					{
						host.SendStringSync(c.ToString());
						WaitForIdle();
					}
					break;
				case "press":
					host.SendKeyDownUpSync((Keycode)Enum.Parse(typeof(Keycode), value, true));
					break;
				case "tap":
				case "doubletap":
				case "longpress":
					var p = value.Split(',').Select(float.Parse).ToArray();
					Touch(p[0], p[1], verb == "longpress" ? 600 : 50);
					if (verb == "doubletap")
						Touch(p[0], p[1], 50);
					break;
				case "drag":
					Drag(value.Split(',').Select(float.Parse).ToArray());
					break;
				case "context":
					if (!Sheet(activity).ShowContextMenu())
						throw new ArgumentException("No context menu.");
					var item = host.ContextMenu.Items.FirstOrDefault(m => Matches(m.Title, value)) ?? throw new ArgumentException("No context-menu item " + value + "; the menu: " + string.Join(", ", host.ContextMenu.Items.Select(m => m.Title)));
					host.ContextMenu = null;
					activity.OnContextItemSelected(item);
					break;
				case "choose":
					var list = (host.Dialogs.Count > 0 ? TopDialog().ListView : Descendants(Panel(activity)).OfType<ListView>().FirstOrDefault()) ?? throw new ArgumentException("The dialog has no list.");
					Click(list, Find(list, value));
					break;
				case "fields":
					var values = value.Split(',');
					var fields = Descendants(host.Dialogs.Count > 0 ? TopDialog().View : Panel(activity) ?? throw new ArgumentException("No dialog is shown.")).OfType<EditText>().ToList();
					for (int i = 0; i < values.Length && i < fields.Count; i++)
						fields[i].Text = values[i];
					break;
				case "button":
					var button = TopDialog().GetButton((int)(value == "ok" ? DialogButtonType.Positive : DialogButtonType.Negative)) ?? throw new ArgumentException("The dialog has no such button.");
					button.PerformClick();
					break;
				case "open":
				case "saveas":
					var request = host.Requests.LastOrDefault();
					if (request.Value == null)
						throw new ArgumentException("The app asks for no file.");
					host.SendActivityResult(request.Key, Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(value)) });
					break;
				case "back":
					activity.OnBackPressed();
					break;
				case "recreate":
					var state = host.SaveInstanceState();
					host.Dialogs.Clear();
					host.StartActivity<MainActivity>(activity.Intent, state);
					break;
				default:
					throw new ArgumentException("Unknown input " + input);
			}
			WaitForIdle();
			host.Layout();
			host.Draw();
		}

		/// <summary>Until the app's main thread is idle and the worksheet neither opens, saves nor calculates.</summary>
		internal static void WaitForIdle()
		{
			var status = WorksheetOf((MainActivity)host.Activity).Status;
			do
			{
				host.WaitForIdleSync();
			}
			while (status.Contains(DocumentStatusValue.Opening) || status.Contains(DocumentStatusValue.Saving) || status.Contains(DocumentStatusValue.Calculation));
		}

		static AlertDialog TopDialog() => host.Dialogs.OfType<AlertDialog>().LastOrDefault() ?? throw new ArgumentException("No dialog is shown.");

		static void Click(AdapterView view, int position) => view.PerformItemClick(null, position, view.Adapter.GetItemId(position));

		/// <summary>A position given as a number, or the item whose shown text matches; with labelFirst the shown text is tried first.</summary>
		static int Find(AdapterView view, string value, bool labelFirst = false)
		{
			bool isPosition = int.TryParse(value, out int position);
			if (isPosition && !labelFirst)
				return position;
			for (int i = 0; i < view.Adapter.Count; i++)
			{
				var item = view.Adapter.GetView(i, null, view);
				if (Descendants(item).OfType<TextView>().Any(t => Matches(t.Text, value)))
					return i;
			}
			if (isPosition)
				return position;
			throw new ArgumentException("No item " + value);
		}

		/// <summary>The Insert panel that replaces the drawer layout, or null when none is shown.</summary>
		static View Panel(MainActivity activity)
		{
			var main = activity.FindViewById<ViewGroup>(Resource.Id.main);
			for (int i = 0; i < main.ChildCount; i++)
				if (main.GetChildAt(i).Id != Resource.Id.drawer_layout && main.GetChildAt(i).Visibility == ViewStates.Visible)
					return main.GetChildAt(i);
			return null;
		}

		/// <summary>The list's items as "position: text - text", at most the given count.</summary>
		static void PrintList(ListView list, int count)
		{
			for (int i = 0; i < list.Adapter.Count && i < count; i++)
				Console.WriteLine("    {0}: {1}", i, string.Join(" - ", Descendants(list.Adapter.GetView(i, null, list)).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))));
		}

		static bool Matches(string text, string value) => string.Equals(text?.TrimEnd('.').Trim(), value, StringComparison.OrdinalIgnoreCase);

		static System.Collections.Generic.IEnumerable<View> Descendants(View view)
		{
			if (view == null)
				yield break;
			yield return view;
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					foreach (var v in Descendants(group.GetChildAt(i)))
						yield return v;
		}

		static AndroidSheet Sheet(MainActivity activity) => Descendants(activity.FindViewById(Resource.Id.mainLayout)).OfType<AndroidSheet>().First();

		/// <summary>A touch down and up at the screen point, the given milliseconds apart.</summary>
		static void Touch(float x, float y, long duration)
		{
			var sheet = Sheet((MainActivity)host.Activity);
			long down = clock;
			clock += duration;
			host.SendPointerSync(sheet, MotionEvent.Obtain(down, down, MotionEventActions.Down, x, y, 0));
			host.SendPointerSync(sheet, MotionEvent.Obtain(down, clock, MotionEventActions.Up, x, y, 0));
			clock += 100;
		}

		/// <summary>A finger down at (x1, y1), moved in a few steps to (x2, y2), then up.</summary>
		static void Drag(float[] p)
		{
			const int steps = 5;
			var sheet = Sheet((MainActivity)host.Activity);
			long down = clock;
			host.SendPointerSync(sheet, MotionEvent.Obtain(down, clock, MotionEventActions.Down, p[0], p[1], 0));
			for (int i = 1; i <= steps; i++)
			{
				clock += 20;
				host.SendPointerSync(sheet, MotionEvent.Obtain(down, clock, MotionEventActions.Move, p[0] + (p[2] - p[0]) * i / steps, p[1] + (p[3] - p[1]) * i / steps, 0));
			}
			clock += 20;
			host.SendPointerSync(sheet, MotionEvent.Obtain(down, clock, MotionEventActions.Up, p[2], p[3], 0));
			clock += 100;
		}

		/// <summary>The activity's worksheet, as the host cannot see it otherwise.</summary>
		internal static InteractiveWorksheet WorksheetOf(MainActivity activity)
		{
			return (InteractiveWorksheet)typeof(MainActivity).GetField("worksheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity);
		}

		static void Print(string input)
		{
			Console.WriteLine("> " + input);
			var worksheet = WorksheetOf((MainActivity)host.Activity);
			var regions = worksheet.RegionsManager.GetList();
			if (regions.Count == 0)
				Console.WriteLine("  (empty worksheet)");
			foreach (var region in regions)
			{
				string text = region is IRegionWithEditableText editable ? editable.SerializedValue : string.Empty;
				string error = region is RegionEvaluable evaluable ? evaluable.ErrorText : null;
				Console.WriteLine("  [{0}] {1}{2}{3}", region.GetType().Name, text, region.Focused ? "  (focused)" : string.Empty,
					string.IsNullOrEmpty(error) ? string.Empty : "  error: " + error);
			}
			var drawer = worksheet.drawer;
			var offset = (System.Drawing.PointF)drawer.GetType().GetProperty("OffsetFull", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drawer);
			string shown = string.Format("  zoom {0:0.###}, scroll {1:0.#},{2:0.#}", drawer.ScaleFactorFull, offset.X, offset.Y);
			if (shown != shownView)
				Console.WriteLine(shownView = shown);
			foreach (var dialog in host.Dialogs.OfType<AlertDialog>())
			{
				Console.WriteLine("  dialog: {0}{1}", dialog.Title, string.IsNullOrEmpty(dialog.Message) ? string.Empty : " - " + dialog.Message.Replace(System.Environment.NewLine, " "));
				if (dialog.ListView != null)
					PrintList(dialog.ListView, int.MaxValue);
				foreach (var field in Descendants(dialog.View).OfType<EditText>())
					Console.WriteLine("    field: {0}", field.Text);
			}
			var panel = Panel((MainActivity)host.Activity);
			var panelList = Descendants(panel).OfType<ListView>().FirstOrDefault();
			if (panelList != null)
			{
				Console.WriteLine("  panel: {0} items", panelList.Adapter.Count);
				PrintList(panelList, 10);
				foreach (var field in Descendants(panel).OfType<EditText>())
					Console.WriteLine("    field: {0}", field.Text);
			}
			if (host.ContextMenu != null)
				Console.WriteLine("  context menu: " + string.Join(", ", host.ContextMenu.Items.Select(m => m.Title)));
			host.ContextMenu = null;
			foreach (var request in host.Requests)
				Console.WriteLine("  asks for a file: {0}", request.Value.GetIntentExtra(Intent.ExtraIntent)?.Action ?? request.Value.Action);
			foreach (var toast in host.Toasts)
				Console.WriteLine("  toast: " + toast);
			host.Toasts.Clear();
		}
	}
}
