/*
 * Exercises an interactive worksheet built by RegionTests: painting to a bitmap, copy and paste
 * through an in-memory clipboard, undo and redo of an insert, text search, and evaluation with its
 * status and progress events. Commands and keystrokes go through worksheet.Insert as strings, and
 * the pointer location decides where regions are placed. Tests that need the file-type or math
 * plugin load it into GlobalProfile only when it is absent.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using TalviMex.Controls;
using TalviMex.Manager;
using Xunit;
using FileTypePlugin = TalviMexFileType.TalviMexFileType;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class WorksheetTests
	{
		/// <summary>
		/// A clipboard that keeps its data in memory.
		/// </summary>
		internal class MemoryClipboard : ClipboardManager
		{
			/// <summary>
			/// Holds one object per format name.
			/// </summary>
			private readonly Dictionary<string, object> data = new Dictionary<string, object>();

			public override bool Contains(params string[] formats)
			{
				// True when any one of the asked formats is held.
				return formats.Any(data.ContainsKey);
			}

			public override object GetData(string format)
			{
				object value;
				return data.TryGetValue(format, out value) ? value : null;
			}

			public override void SetData(object[] obj, string[] format)
			{
				// Clearing first means a new copy replaces every format of the previous one.
				// Objects and formats are paired by index.
				data.Clear();
				for (int i = 0; i < obj.Length; i++)
					data[format[i]] = obj[i];
			}
		}

		private static Bitmap Paint(InteractiveWorksheet worksheet)
		{
			// The gray fill is the same in both pictures, so any pixel that differs was drawn by
			// the worksheet.
			var bitmap = new Bitmap(300, 300);
			using (var g = System.Drawing.Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Gray);
				worksheet.drawer.Paint(new TalviMex.Drawing.Graphics(g), new RectangleF(0, 0, 300, 300));
			}
			return bitmap;
		}

		[Fact]
		public void PaintingDrawsTheRegionsWhereTheyStand()
		{
			var worksheet = RegionTests.NewWorksheet();
			// Sizes the layout to the 300 by 300 bitmap that Paint draws into.
			worksheet.LayoutChanged(300, 300);
			var background = Paint(worksheet);
			var text = RegionTests.AddRegion(worksheet, "text", 36, 36);
			worksheet.Insert("Hello");
			text.Focused = false;
			// Leaving the region moved the pointer under it; it goes back to where it was drawn.
			worksheet.Pointer.SetLocation(Point.Empty);
			var painted = Paint(worksheet);

			// The region's bounds on the screen.
			var offset = worksheet.CurrentPage.LogicalOffset;
			// The region's logical location plus the page offset is converted to screen
			// coordinates.
			var corner = worksheet.drawer.GetScreenPoint(offset.X + text.Location.X, offset.Y + text.Location.Y);
			var size = worksheet.drawer.GetScreenSize(text.Size.Width, text.Size.Height);
			var bounds = Rectangle.Round(new RectangleF(corner, size));
			// Widening the rounded bounds by 2 pixels on each side counts edge pixels just outside
			// them as inside.
			bounds.Inflate(2, 2);

			int inside = 0, outside = 0;
			for (int x = 0; x < 300; x++)
				for (int y = 0; y < 300; y++)
					if (painted.GetPixel(x, y) != background.GetPixel(x, y))
					{
						if (bounds.Contains(x, y))
							inside++;
						else
							outside++;
					}
			// Some drawing must fall within the region and none outside it.
			Assert.True(inside > 10);
			Assert.Equal(0, outside);
		}

		[Fact]
		public void ACopiedRegionPastesAsAnEqualRegion()
		{
			var worksheet = RegionTests.NewWorksheet();
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is FileTypePlugin))
				PluginsManager.LoadReferenced<FileTypePlugin>();
			worksheet.Clipboard = new MemoryClipboard();
			var text = RegionTests.AddRegion(worksheet, "text", 18, 18);
			worksheet.Insert("Hello");
			((TextRegion)text).OnCommandSend("SLEFT");
			((TextRegion)text).Bold = true;
			text.Focused = false;

			worksheet.SelectRegions(SelectionType.All);
			// Everything is copied, the selection is cleared, and PASTE then places the copy at
			// the pointer, so it lands at (18, 108).
			worksheet.Insert("COPY");
			worksheet.SelectRegions(SelectionType.None);
			worksheet.Pointer.SetLocation(new Point(18, 108));
			worksheet.Insert("PASTE");

			var regions = worksheet.RegionsManager.GetList();
			Assert.Equal(2, regions.Count);
			var pasted = regions[1];
			Assert.IsType<TextRegion>(pasted);
			Assert.Equal(new Point(18, 108), pasted.Location);
			Assert.Equal(text.ToString(), pasted.ToString());
			// The file writer indents the markup between paragraphs; that space is no text.
			Assert.Equal(RegionTests.WriteXml(text, "text"), Regex.Replace(RegionTests.WriteXml(pasted, "text"), @">\s+<", "><"));
		}

		[Fact]
		public void UndoAndRedoOfARegionInsert()
		{
			var worksheet = RegionTests.NewWorksheet();
			var text = (IPluginCustomRegion)GlobalProfile.Plugins.First(p => p.Plugin is TextImpl).Plugin;
			worksheet.Pointer.SetLocation(new Point(18, 18));
			// The text plugin's first menu action inserts a text region at the pointer.
			Assert.True(worksheet.Insert(text.GetMenuItems(worksheet.SessionProfile)[0].Action));
			worksheet.Insert("Hi");
			var region = Assert.Single(worksheet.RegionsManager.GetList());
			Assert.Equal("Hi", region.ToString());
			Assert.Equal(new Point(18, 18), region.Location);

			worksheet.Insert("UNDO");
			Assert.Empty(worksheet.RegionsManager.GetList());
			worksheet.Insert("REDO");
			// Redo brings back the same region instance, not a copy.
			Assert.Same(region, Assert.Single(worksheet.RegionsManager.GetList()));
			Assert.Equal("Hi", region.ToString());
		}

		[Fact]
		public void SearchFindsAWordInATextRegion()
		{
			var worksheet = RegionTests.NewWorksheet();
			var first = RegionTests.AddRegion(worksheet, "text", 18, 18);
			worksheet.Insert("Hello world");
			var second = RegionTests.AddRegion(worksheet, "text", 18, 72);
			worksheet.Insert("Goodbye");
			second.Focused = false;

			MatchingContext context;
			// "WORLD" finding "Hello world" shows the search ignores case. Count counts found
			// regions, and "Goodbye" has no match.
			worksheet.Search.Find("WORLD");
			Assert.Equal(1, worksheet.Search.Count);
			Assert.True(worksheet.Search.IsRegionFound(first, out context));
			Assert.False(worksheet.Search.IsRegionFound(second, out context));
			worksheet.Search.Find("nowhere");
			Assert.Equal(0, worksheet.Search.Count);
		}

		[Fact]
		public void StartEvaluationAndWaitEvaluatesInOrderAndSetsTheStatus()
		{
			var worksheet = RegionTests.NewWorksheet();
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is MathImpl))
				PluginsManager.LoadReferenced<MathImpl>();
			foreach (var line in new[] { "a:2", "a*3=" })
			{
				// Each line starts at x 0, 36 units below the pointer's previous height, so "a:2"
				// lies above "a*3=".
				worksheet.Pointer.SetLocation(new Point(0, worksheet.Pointer.Location.Y + 36));
				foreach (char key in line)
					worksheet.Insert(key.ToString());
				// Leaving the region before the next line keeps each line in a region of its own.
				worksheet.UnfocusRegions(null);
			}
			var statuses = new List<DocumentStatusValue>();
			int progress = 0;
			worksheet.WorksheetStatusChanged += (sender, status) => statuses.Add(status.PageStatus);
			worksheet.OnProgressChanged += (region, message, current, count, watch) => progress++;

			Assert.True(worksheet.StartEvaluationAndWait(0, int.MaxValue, true, 10000, 10, false));
			var result = (MathRegion)worksheet.RegionsManager.GetList()[1];
			Assert.Equal("a*3=6", result.SerializedValue);
			// One progress event per math region, two in all.
			Assert.Equal(2, progress);
			// Masking each status with the Calculation flag shows the flag was set at least once
			// during evaluation. The next line shows it is cleared afterwards.
			Assert.Contains(DocumentStatusValue.Calculation, statuses.Select(s => s & DocumentStatusValue.Calculation));
			Assert.False(worksheet.Status.Contains(DocumentStatusValue.Calculation));
		}
	}
}
