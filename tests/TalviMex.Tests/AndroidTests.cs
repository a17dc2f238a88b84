using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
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
			var plugins = InApp(app => app.Start(null).Plugins());
			Assert.Contains("TextImpl", plugins);
			Assert.Contains("MathImpl", plugins);
			Assert.Contains("TalviMexFileType", plugins);
			Assert.Contains("SpecialFunctions", plugins);
			Assert.Contains("SpecialFunctionsFast", plugins);
		}

		[Fact]
		public void TypedExpressionEvaluates()
		{
			Assert.Equal(new[] { "2+3=5" }, InApp(app => app.Start(null).Type("2+3=").Content()));
		}

		[Fact]
		public void PluginFunctionsEvaluate()
		{
			Assert.Equal(new[] { "gamma(5)=24" }, InApp(app => app.Start(null).Type("gamma(5)=").Content()));
		}

		[Fact]
		public void SaveAsBytesReopenToSameContent()
		{
			string file = Path.Combine(Path.GetTempPath(), "AndroidTests.sm");
			var contents = InApp(app =>
			{
				app.Start(null).Type("2*4=").Drawer(MenuItems.SaveAs).Answer(file);
				var saved = app.Content();
				app.Drawer(MenuItems.New).Drawer(MenuItems.Open).Answer(file);
				return new[] { string.Join("|", saved), string.Join("|", app.Content()) };
			});
			Assert.Equal("2*4=8", contents[0]);
			Assert.Equal(contents[0], contents[1]);
		}

		[Fact]
		public void BundleStateRestoresWorksheet()
		{
			var state = InApp(app => app.Start(null).Type("7-2=").SavedWorksheet());
			Assert.Equal(new[] { "7-2=5" }, InApp(app => app.Start(state).Content()));
		}

		[Fact]
		public void SpecialFunctionsComputeTheirValues()
		{
			Assert.Equal(System.Math.Sqrt(System.Math.PI), SpecialFunctions.SpecialFunctions.GammaOf(0.5), 10);
			Assert.Equal(0.5204998778, SpecialFunctions.SpecialFunctionsFast.ErfOf(0.5), 9);
			Assert.Equal(-0.9999779095, SpecialFunctions.SpecialFunctionsFast.ErfOf(-3), 9);
		}

		static T InApp<T>(Func<AppRun, T> action)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(AndroidTests).Assembly.CodeBase).LocalPath);
			var domain = AppDomain.CreateDomain("app", null, new AppDomainSetup { ApplicationBase = dir });
			try
			{
				var app = (AppRun)domain.CreateInstanceAndUnwrap(typeof(AppRun).Assembly.FullName, typeof(AppRun).FullName);
				return action(app);
			}
			finally
			{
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

			/// <param name="savedWorksheet">bytes of a worksheet saved in the activity's state, or null</param>
			public AppRun Start(byte[] savedWorksheet)
			{
				string dir = Path.GetDirectoryName(new Uri(typeof(AppRun).Assembly.CodeBase).LocalPath);
				host = new Instrumentation(typeof(MainActivity).Assembly, Path.Combine(dir, "Assets"));
				Bundle state = null;
				if (savedWorksheet != null)
				{
					state = new Bundle();
					state.PutByteArray("worksheet", savedWorksheet);
				}
				activity = host.StartActivity<MainActivity>(new Intent(Intent.ActionMain), state);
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
				drawer.PerformItemClick(null, (int)item, (int)item);
				return Idle();
			}

			/// <summary>Answers the app's request for a file with the given one.</summary>
			public AppRun Answer(string file)
			{
				var request = host.Requests.Last();
				host.SendActivityResult(request.Key, Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(file)) });
				return Idle();
			}

			public string[] Content() => Worksheet().RegionsManager.GetList().Select(r => ((IRegionWithEditableText)r).SerializedValue).ToArray();

			public byte[] SavedWorksheet() => host.SaveInstanceState().GetByteArray("worksheet");

			InteractiveWorksheet Worksheet() => (InteractiveWorksheet)typeof(MainActivity).GetField("worksheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity);

			AppRun Idle()
			{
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
