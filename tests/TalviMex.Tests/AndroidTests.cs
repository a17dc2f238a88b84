/*
 * Each test hands a lambda to InApp, which builds an AppRun inside a new application domain and
 * unloads that domain afterwards, so the app's session manager and plug-ins never reach the other
 * tests. AppRun drives MainActivity through the Instrumentation host: Start must come first, since
 * it sets the host and activity that every other step uses. Each step returns the AppRun and ends
 * in Idle, so calls chain and each one sees finished work. Only serializable values such as string
 * arrays and PointF are returned to the test's domain. The activity's private sheet and worksheet
 * fields are read by reflection, so renaming them breaks these tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.UI.AndroidApp;
using Xunit;

namespace TalviMex.Tests
{
	/// <summary>
	/// The Android app through MainActivity on the stand-in host. Each app runs in an application
	/// domain of its own, as in a process of its own: it installs its own session manager and
	/// drawing specifics, which the other tests must not see.
	/// </summary>
	public class AndroidTests
	{
		[Fact]
		public void OnCreateGivesWorksheetWithPluginsLoaded()
		{
			// The plug-in names are gathered inside the app's domain, where MainActivity loaded
			// them, and only the string array crosses back.
			var plugins = InApp(app => app.Start().Plugins());
			Assert.Contains("TextImpl", plugins);
			Assert.Contains("MathImpl", plugins);
			Assert.Contains("TalviMexFileType", plugins);
			Assert.Contains("SpecialFunctions", plugins);
			Assert.Contains("SpecialFunctionsFast", plugins);
		}

		[Fact]
		public void TypedExpressionEvaluates()
		{
			// Typing the equals sign makes the app fill in the result, so the single region
			// serializes as "2+3=5".
			Assert.Equal(new[] { "2+3=5" }, InApp(app => app.Start().Type("2+3=").Content()));
		}

		[Fact]
		public void PluginFunctionsEvaluate()
		{
			Assert.Equal(new[] { "gamma(5)=24" }, InApp(app => app.Start().Type("gamma(5)=").Content()));
		}

		[Fact]
		public void SaveAsBytesReopenToSameContent()
		{
			// The same temp path is used on every run, so an earlier file there is overwritten by
			// Save As.
			string file = Path.Combine(Path.GetTempPath(), "AndroidTests.sm");
			var contents = InApp(app =>
			{
				app.Start().Type("2*4=").Drawer(MenuItems.SaveAs).Answer(file);
				var saved = app.Content();
				// New clears the sheet before Open, so the second content can come only from the
				// file just written.
				app.Drawer(MenuItems.New).Drawer(MenuItems.Open).Answer(file);
				return new[] { string.Join("|", saved), string.Join("|", app.Content()) };
			});
			Assert.Equal("2*4=8", contents[0]);
			Assert.Equal(contents[0], contents[1]);
		}

		[Fact]
		public void RecreatedActivityRestoresWorksheet()
		{
			Assert.Equal(new[] { "7-2=5" }, InApp(app => app.Start().Type("7-2=").Recreate().Content()));
		}

		[Fact]
		public void DragOnEmptySheetScrollsTheZoomedView()
		{
			// The first offset is taken after the two double taps, the second after a drag from y
			// 900 up to y 600.
			var offsets = InApp(app => new[] { app.Start().DoubleTap(400, 900).DoubleTap(400, 900).Offset(), app.Drag(300, 900, 300, 600).Offset() });
			Assert.Equal(offsets[0].X, offsets[1].X);
			// A 300 pixel upward drag must move the offset by exactly 300 in Y and leave X
			// unchanged.
			Assert.Equal(offsets[0].Y - 300, offsets[1].Y);
		}

		[Fact]
		public void SpecialFunctionsComputeTheirValues()
		{
			// Gamma of one half equals the square root of pi, checked to 10 decimal places.
			Assert.Equal(System.Math.Sqrt(System.Math.PI), SpecialFunctions.SpecialFunctions.GammaOf(0.5), 10);
			Assert.Equal(0.5204998778, SpecialFunctions.SpecialFunctionsFast.ErfOf(0.5), 9);
			Assert.Equal(-0.9999779095, SpecialFunctions.SpecialFunctionsFast.ErfOf(-3), 9);
		}

		static T InApp<T>(Func<AppRun, T> action)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(AndroidTests).Assembly.CodeBase).LocalPath);
			// ApplicationBase is the test assembly's folder, so the new domain loads the app and
			// plug-in assemblies from there.
			var domain = AppDomain.CreateDomain("app", null, new AppDomainSetup { ApplicationBase = dir });
			try
			{
				// AppRun derives from MarshalByRefObject, so this is a proxy and every call on it
				// runs in the new domain.
				var app = (AppRun)domain.CreateInstanceAndUnwrap(typeof(AppRun).Assembly.FullName, typeof(AppRun).FullName);
				return action(app);
			}
			finally
			{
				// Unloading in finally drops the domain even when the action throws.
				AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// One app in its domain, driven as the host drives it.
		/// </summary>
		public class AppRun : MarshalByRefObject
		{
			Instrumentation host;
			MainActivity activity;

			public AppRun Start()
			{
				string dir = Path.GetDirectoryName(new Uri(typeof(AppRun).Assembly.CodeBase).LocalPath);
				host = new Instrumentation(typeof(MainActivity).Assembly, Path.Combine(dir, "Assets"));
				activity = host.StartActivity<MainActivity>(new Intent(Intent.ActionMain), null);
				return Idle();
			}

			/// <summary>The activity's state saved and a new activity started with it in the same process, as on a rotation.</summary>
			public AppRun Recreate()
			{
				// The old activity's intent and the host's saved state start the new activity, so
				// the worksheet must come back from that state alone.
				activity = host.StartActivity<MainActivity>(activity.Intent, host.SaveInstanceState());
				return Idle();
			}

			public string[] Plugins() => GlobalProfile.Plugins.Select(p => p.Plugin.GetType().Name).ToArray();

			public AppRun Type(string text)
			{
				host.SendStringSync(text);
				return Idle();
			}

			public AppRun Drawer(MenuItems item)
			{
				var drawer = activity.FindViewById<ListView>(Resource.Id.left_drawer);
				// The menu item's number serves as both the clicked position and the row id.
				drawer.PerformItemClick(null, (int)item, (int)item);
				return Idle();
			}

			/// <summary>Answers the app's request for a file with the given one.</summary>
			public AppRun Answer(string file)
			{
				// The latest request is answered, so Answer must come right after the step that
				// asked for a file.
				var request = host.Requests.Last();
				host.SendActivityResult(request.Key, Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(file)) });
				return Idle();
			}

			/// <summary>
			/// Every region is cast to IRegionWithEditableText; a region without it throws
			/// InvalidCastException.
			/// </summary>
			public string[] Content() => Worksheet().RegionsManager.GetList().Select(r => ((IRegionWithEditableText)r).SerializedValue).ToArray();

			/// <summary>Two taps at the point, as a double tap.</summary>
			public AppRun DoubleTap(float x, float y)
			{
				// Two taps, the first down at 0 ms and the second at 100 ms, each lifted 50 ms
				// after it goes down.
				for (long down = 0; down <= 100; down += 100)
				{
					host.SendPointerSync(Sheet(), MotionEvent.Obtain(down, down, MotionEventActions.Down, x, y, 0));
					host.SendPointerSync(Sheet(), MotionEvent.Obtain(down, down + 50, MotionEventActions.Up, x, y, 0));
				}
				return Idle();
			}

			/// <summary>A finger down at the first point, moved in steps to the second, then up.</summary>
			public AppRun Drag(float x1, float y1, float x2, float y2)
			{
				host.SendPointerSync(Sheet(), MotionEvent.Obtain(0, 0, MotionEventActions.Down, x1, y1, 0));
				// Five moves 20 ms apart, evenly spaced: from (300, 900) to (300, 600) they reach
				// y 840, 780, 720, 660 and 600, and the finger lifts at 120 ms.
				for (int i = 1; i <= 5; i++)
					host.SendPointerSync(Sheet(), MotionEvent.Obtain(0, 20 * i, MotionEventActions.Move, x1 + (x2 - x1) * i / 5, y1 + (y2 - y1) * i / 5, 0));
				host.SendPointerSync(Sheet(), MotionEvent.Obtain(0, 120, MotionEventActions.Up, x2, y2, 0));
				return Idle();
			}

			View Sheet() => (View)typeof(MainActivity).GetField("sheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity);

			/// <summary>
			/// OffsetFull is a non-public property of the worksheet's drawer, read by reflection.
			/// </summary>
			public PointF Offset() => (PointF)Worksheet().drawer.GetType().GetProperty("OffsetFull", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Worksheet().drawer);

			InteractiveWorksheet Worksheet() => (InteractiveWorksheet)typeof(MainActivity).GetField("worksheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity);

			AppRun Idle()
			{
				// The status collection is read once and checked after each wait; the loop always
				// waits at least once.
				var status = Worksheet().Status;
				do
				{
					host.WaitForIdleSync();
				}
				while (status.Contains(DocumentStatusValue.Opening) || status.Contains(DocumentStatusValue.Saving) || status.Contains(DocumentStatusValue.Calculation));
				return this;
			}
		}
	}
}
