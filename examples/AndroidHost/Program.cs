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
  key:LABEL        keypad button (right drawer), by its label
  type:TEXT        typed text
  press:KEY        key to the focused field: Del, Enter, DpadLeft, DpadRight, DpadUp, DpadDown
  tap:X,Y          tap on the screen; doubletap:X,Y and longpress:X,Y likewise
  context:ITEM     context-menu item of the worksheet, by text (Cut, Copy, Paste, Delete, Select all, Undo, Redo, Evaluate)
  choose:ITEM      item of the list dialog shown, by position or text
  fields:A,B,...   text of the input fields of the dialog shown, in order
  button:ok|cancel button of the dialog shown
  open:FILE        the file chosen for Open
  saveas:FILE      the target chosen for Save As
  back             the Back button";

		static Instrumentation host;
		static long clock = 1000;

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
					Click(keypad, Find(keypad, value));
					break;
				case "type":
					host.SendStringSync(value);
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
				case "context":
					if (!Sheet(activity).ShowContextMenu())
						throw new ArgumentException("No context menu.");
					var item = host.ContextMenu.Items.FirstOrDefault(m => Matches(m.Title, value)) ?? throw new ArgumentException("No context-menu item " + value + "; the menu: " + string.Join(", ", host.ContextMenu.Items.Select(m => m.Title)));
					activity.OnContextItemSelected(item);
					break;
				case "choose":
					var list = TopDialog().ListView ?? throw new ArgumentException("The dialog has no list.");
					Click(list, Find(list, value));
					break;
				case "fields":
					var values = value.Split(',');
					var fields = Descendants(TopDialog().View).OfType<EditText>().ToList();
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

		/// <summary>A position given as a number, or the item whose shown text matches.</summary>
		static int Find(AdapterView view, string value)
		{
			if (int.TryParse(value, out int position))
				return position;
			for (int i = 0; i < view.Adapter.Count; i++)
			{
				var item = view.Adapter.GetView(i, null, view);
				if (Descendants(item).OfType<TextView>().Any(t => Matches(t.Text, value)))
					return i;
			}
			throw new ArgumentException("No item " + value);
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
			foreach (var dialog in host.Dialogs.OfType<AlertDialog>())
			{
				Console.WriteLine("  dialog: {0}{1}", dialog.Title, string.IsNullOrEmpty(dialog.Message) ? string.Empty : " - " + dialog.Message.Replace(System.Environment.NewLine, " "));
				if (dialog.ListView != null)
					for (int i = 0; i < dialog.ListView.Adapter.Count; i++)
						Console.WriteLine("    {0}: {1}", i, string.Join(" - ", Descendants(dialog.ListView.Adapter.GetView(i, null, dialog.ListView)).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))));
				foreach (var field in Descendants(dialog.View).OfType<EditText>())
					Console.WriteLine("    field: {0}", field.Text);
			}
			foreach (var request in host.Requests)
				Console.WriteLine("  asks for a file: {0}", request.Value.GetIntentExtra(Intent.ExtraIntent)?.Action ?? request.Value.Action);
			foreach (var toast in host.Toasts)
				Console.WriteLine("  toast: " + toast);
			host.Toasts.Clear();
		}
	}
}
