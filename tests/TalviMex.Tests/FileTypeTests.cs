/*
 * Opens and saves .sm worksheets through DataFiles, which picks the handler by the file name's
 * extension. The region, math and file-type plug-ins go into the shared GlobalProfile at most once
 * across tests. Saved files are compared through Content, which flattens each region's XML to a
 * line, so formatting differences do not count. Errors reported by each FileContext collect in the
 * errors list, which the tests count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using TalviMex.Controls;
using TalviMex.Manager;
using Xunit;
using FileTypePlugin = TalviMexFileType.TalviMexFileType;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class FileTypeTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this list starts empty in every test.
		/// </summary>
		private readonly List<string> errors = new List<string>();

		/// <summary>
		/// A worksheet with the region plug-ins and the file-type plug-in registered; the math
		/// plug-in too, once the program has it.
		/// </summary>
		private static Worksheet NewWorksheet()
		{
			var profile = TestSession.Profile;
			// GlobalProfile is shared by all tests, so each plug-in is loaded only when it is not
			// yet registered.
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is TextImpl))
			{
				PluginsManager.LoadReferenced<TextImpl>();
				PluginsManager.LoadReferenced<AreaImpl>();
				PluginsManager.LoadReferenced<PictureImpl>();
			}
			// The math plug-in is found by name and loaded through reflection; when the type is
			// absent the step is skipped.
			var math = typeof(Worksheet).Assembly.GetType("TalviMex.Controls.MathImpl");
			if (math != null && !GlobalProfile.Plugins.Any(p => p.Plugin.GetType() == math))
				typeof(PluginsManager).GetMethod("LoadReferenced").MakeGenericMethod(math).Invoke(null, null);
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is FileTypePlugin))
				PluginsManager.LoadReferenced<FileTypePlugin>();
			var worksheet = new InteractiveWorksheet(profile, PresentationMode.Worksheet, 1, false, false);
			// The worksheet gets a 600 by 400 layout before any file is opened into it.
			worksheet.LayoutChanged(600, 400);
			return worksheet;
		}

		private FileContext NewContext(string fileName)
		{
			var context = new FileContext(TestSession.Profile, fileName);
			// Every error from opening or saving with this context is added to errors.
			context.ErrorOccured += (c, message) => errors.Add(message);
			return context;
		}

		private Worksheet Open(byte[] data, string fileName)
		{
			var worksheet = NewWorksheet();
			Assert.True(DataFiles.OpenFileType(new MemoryStream(data), worksheet, NewContext(fileName)));
			return worksheet;
		}

		private byte[] Save(Worksheet worksheet, string fileName)
		{
			var stream = new MemoryStream();
			Assert.True(DataFiles.SaveFileType(stream, worksheet, NewContext(fileName)));
			return stream.ToArray();
		}

		private static byte[] ReadData(string name, [CallerFilePath] string source = "")
		{
			return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(source), "Data", name));
		}

		/// <summary>
		/// What each region of an .sm file holds, in order: its position, its tag (with the
		/// attributes of an area) and its texts and terms, each term under its input or result.
		/// </summary>
		private static string[] Content(byte[] sm)
		{
			var regions = XDocument.Load(new MemoryStream(sm)).Descendants().Where(e => e.Name.LocalName == "region");
			return regions.Select(region =>
			{
				// The tag is the region's first child that is not itself a nested region.
				var tag = region.Elements().First(e => e.Name.LocalName != "region");
				var leaves = tag.Descendants().Where(e => !e.HasElements && e.Value.Trim() != "")
					.Select(e => (e.Name.LocalName == "e" ? e.Parent.Name.LocalName + "/" : "") + e.Name.LocalName + "=" + e.Value.Trim());
				var attributes = tag.Name.LocalName == "area" ? tag.Attributes().Select(a => a.ToString()) : Enumerable.Empty<string>();
				// A missing left or top attribute casts to null, which string.Join writes as an
				// empty string.
				return string.Join(" ", new[] { (string)region.Attribute("left"), (string)region.Attribute("top"), tag.Name.LocalName }
					.Concat(attributes).Concat(leaves));
			}).ToArray();
		}

		private static IEnumerable<RegionBase> Regions(Worksheet worksheet)
		{
			// Regions come from every enumerator, so text inside an area is found too.
			foreach (var enumerator in worksheet.RegionsManager.GetAllEnumerators())
				while (enumerator.MoveNext())
					yield return enumerator.Current;
		}

		[Fact]
		public void HandWrittenSheetOpensAndSavesBackTheSameContent()
		{
			byte[] original = ReadData("Sheet.sm");
			var worksheet = Open(original, "Sheet.sm");
			Assert.Equal(new[] { "Hello", "Inside" }, Regions(worksheet).OfType<TextRegion>().Select(t => t.ToString()));
			Assert.Equal("Part", Regions(worksheet).OfType<ISeparatorObject>().First().Label);

			byte[] saved = Save(worksheet, "Sheet.sm");
			Assert.Equal(Content(original), Content(saved));
			// The math region at left 18 and top 54 holds the input terms 2, 3 and + and the
			// result 5.
			Assert.Contains("18 54 math input/e=2 input/e=3 input/e=+ result/e=5", Content(saved));
			Assert.Empty(errors);
		}

		[Fact]
		public void CompressedSheetRoundTrips()
		{
			byte[] original = ReadData("Sheet.sm");
			byte[] compressed = Save(Open(original, "Sheet.sm"), "Sheet.smz");
			// A compressed save does not begin with '<', so it is not plain XML.
			Assert.NotEqual((byte)'<', compressed[0]);
			Assert.Equal(Content(original), Content(Save(Open(compressed, "Sheet.smz"), "Sheet.sm")));
		}

		[Fact]
		public void WriterFilesFollowTheEntryAssemblyName()
		{
			// The test host has no entry assembly: the plug-in offers the solver types only.
			var worksheet = Open(ReadData("Sheet.sm"), "Sheet.sm");
			Assert.Null(System.Reflection.Assembly.GetEntryAssembly());
			Assert.Contains(".smz", DataFiles.GetOpenFileTypesExtensions());
			Assert.DoesNotContain(".smw", DataFiles.GetOpenFileTypesExtensions());
			// Saving as .smw fails while no plug-in offers it, reporting exactly one error.
			Assert.False(DataFiles.SaveFileType(new MemoryStream(), worksheet, NewContext("Sheet.smw")));
			Assert.Single(errors);

			// A program of any other name gets all three, .smw among them.
			var all = new PluginInfo(new FileTypePlugin(), new AssemblyInfo(typeof(FileTypePlugin).Assembly), string.Empty, new List<string>());
			// Inserted first so this plug-in instance is found before the registered one, and
			// removed in finally so other tests never see it.
			GlobalProfile.Plugins.Insert(0, all);
			try
			{
				Assert.Contains(".smw", DataFiles.GetOpenFileTypesExtensions());
				byte[] writer = Save(worksheet, "Sheet.smw");
				Assert.Equal(Content(ReadData("Sheet.sm")), Content(Save(Open(writer, "Sheet.smw"), "Sheet.sm")));
			}
			finally
			{
				GlobalProfile.Plugins.Remove(all);
			}
		}

		[Fact]
		public void PasswordAreaSavesAndOpensOnlyWithItsPassword()
		{
			var worksheet = Open(ReadData("Sheet.sm"), "Sheet.sm");
			Regions(worksheet).OfType<ISeparatorObject>().First().Password = "secret";
			byte[] saved = Save(worksheet, "Sheet.sm");
			string xml = Encoding.UTF8.GetString(saved);
			Assert.Contains("protected=\"true\"", xml);
			// Text inside a protected area is not written as plain XML.
			Assert.DoesNotContain("Inside", xml);

			var opened = Open(saved, "Sheet.sm");
			var area = Regions(opened).OfType<ISeparatorObject>().First();
			Assert.Equal("secret", area.Password);
			Assert.True(area.Collapsed);
			// Without a handler giving the password, uncollapsing does nothing; the handler below
			// supplies "secret" and the area opens.
			area.Collapse(false);
			Assert.True(area.Collapsed);
			area.CollapsedChanged += (RegionBase sender, ref string password) => password = "secret";
			area.Collapse(false);
			Assert.False(area.Collapsed);
			Assert.Contains("Inside", Regions(opened).OfType<TextRegion>().Select(t => t.ToString()));
		}

		[Fact]
		public void BrokenFileAndUnknownExtensionGiveTheirErrors()
		{
			// A cut-off .sm keeps what was read and warns.
			string sheet = Encoding.UTF8.GetString(ReadData("Sheet.sm"));
			// The file is cut just before the region at top 90, so the regions before it still
			// load with one warning.
			var worksheet = Open(Encoding.UTF8.GetBytes(sheet.Substring(0, sheet.IndexOf("<region top=\"90\">"))), "Cut.sm");
			Assert.Single(errors);
			Assert.Contains("Hello", Regions(worksheet).OfType<TextRegion>().Select(t => t.ToString()));

			Assert.False(DataFiles.OpenFileType(new MemoryStream(Encoding.UTF8.GetBytes("not packed")), NewWorksheet(), NewContext("Broken.smz")));
			Assert.False(DataFiles.OpenFileType(new MemoryStream(ReadData("Sheet.sm")), NewWorksheet(), NewContext("Sheet.txt")));
			// Three errors in all: one for the cut file, one for the unpacked .smz and one for the
			// unknown .txt extension.
			Assert.Equal(3, errors.Count);
		}
	}
}
