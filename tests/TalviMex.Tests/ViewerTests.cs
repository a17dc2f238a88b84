using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalviMex.Controls;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class ViewerTests
	{
		private static bool started;

		/// <summary>
		/// The viewer as TalviMexViewer's Program makes it: started (once per process) on the
		/// viewer's assembly with its deflated "temp" resources, showing the embedded worksheet
		/// once it is evaluated.
		/// </summary>
		private static TalviMex.Viewer.Viewer NewViewer()
		{
			if (!started)
				TalviMex.Viewer.ViewerStarter.Init(Assembly.Load("TalviMexViewer"), true);
			started = true;
			var viewer = new TalviMex.Viewer.Viewer("", true, true, false, "", null);
			Assert.True(SpinWait.SpinUntil(() => !viewer.Worksheet.Status.Contains(DocumentStatusValue.Calculation), 10000));
			return viewer;
		}

		[Fact]
		public void ShowsTheEmbeddedWorksheetEvaluated()
		{
			using (var viewer = NewViewer())
			{
				var regions = viewer.Worksheet.RegionsManager.GetList();
				Assert.Equal(4, regions.Count);
				var values = regions.Select(r => ((IRegionWithEditableText)r).SerializedValue).ToArray();
				Assert.Contains("definition and two results", values[0]);
				Assert.Equal(new[] { "a:3", "a^2+1=10", "sqrt(16)=4" }, values.Skip(1));
				// The definition is made by evaluating, not read from the file.
				Assert.Equal("a", ((RegionEvaluable)regions[1]).Values.Single().Name);
			}
		}

		[Fact]
		public void KeyOnTheHostReachesTheEditor()
		{
			using (var viewer = NewViewer())
			{
				var text = viewer.Worksheet.RegionsManager.GetList()[0];
				text.Focused = true;
				var host = viewer.Controls[0];
				typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(host, new object[] { new KeyPressEventArgs('X') });
				Assert.Contains("X", ((IRegionWithEditableText)text).SerializedValue);
			}
		}
	}
}
