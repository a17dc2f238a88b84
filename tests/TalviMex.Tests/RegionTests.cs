/*
 * Drives worksheet regions the way the editor and the file format do. A worksheet is built with
 * the text, area and picture plug-ins, and regions are added and focused. They are then edited
 * through commands, Insert and selection drags, and written to and read back from their XML
 * element. WriteXml and ReadXml imitate the file writer and reader, so a region's XML can be
 * compared before and after edits, copies, undo and redo. Typed text goes through the worksheet to
 * the focused region, so a region must be focused before Insert.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TalviMex.Controls;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class RegionTests
	{
		private const string Ns = "http://talvimex.info/schemas/worksheet/1.0";

		/// <summary>
		/// A worksheet with the text, area and picture plug-ins registered.
		/// </summary>
		internal static InteractiveWorksheet NewWorksheet()
		{
			var profile = TestSession.Profile;
			// GlobalProfile is shared by every test, so the plug-ins are loaded only the first
			// time; the text plug-in's presence stands for all three.
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is TextImpl))
			{
				PluginsManager.LoadReferenced<TextImpl>();
				PluginsManager.LoadReferenced<AreaImpl>();
				PluginsManager.LoadReferenced<PictureImpl>();
			}
			var worksheet = new InteractiveWorksheet(profile, PresentationMode.Worksheet, 1, false, false);
			worksheet.LayoutChanged(600, 400);
			return worksheet;
		}

		/// <summary>
		/// Puts a new region of the tag into the worksheet at the pointer and focuses it.
		/// </summary>
		internal static RegionBase AddRegion(Worksheet worksheet, string tag, int x, int y)
		{
			RegionBase region;
			Assert.True(Worksheet.TryGetRegionByTagName(worksheet.SessionProfile, tag, out region));
			region.Location = new System.Drawing.Point(x, y);
			// PreserveOriginal keeps the location set above, which the area test's height
			// arithmetic depends on.
			worksheet.CreateRegions(new[] { region }, false, LocationCorrectionMode.PreserveOriginal);
			// Focus makes this the region that later worksheet.Insert calls type into.
			region.Focused = true;
			return region;
		}

		/// <summary>
		/// The region's element as the file writer writes it.
		/// </summary>
		internal static string WriteXml(RegionBase region, string tag)
		{
			var text = new StringBuilder();
			// Without the XML declaration the string is just the element, so two writes can be
			// compared for equality.
			using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement(tag, Ns);
				region.ToXml(new StorageWriter(new PropertiesWriter(writer), writer), new FileParsingContext(region.SessionProfile));
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads an element written by WriteXml into the region, as the file reader does: it hands
		/// the region the inner elements without their namespace, then shows the read translation.
		/// A version sets the file's format version, as the file's assembly entry does.
		/// </summary>
		internal static void ReadXml(RegionBase region, string xml, System.Version version = null)
		{
			using (var reader = XmlReader.Create(new StringReader(xml)))
			{
				reader.MoveToContent();
				var properties = new PropertiesReader(reader);
				// PropertiesReader reads the root's attributes, and the reader is put back on the
				// element before its content is read.
				reader.MoveToElement();
				string tag = reader.LocalName;
				// ReadInnerXml repeats the root's default namespace declaration on each child
				// element; stripping it gives the region plain inner markup.
				var inner = new StringBuilder(reader.ReadInnerXml().Replace(" xmlns=\"" + Ns + "\"", ""));
				var parsingContext = new FileParsingContext(region.SessionProfile);
				if (version != null)
					parsingContext.Version = version;
				region.FromXml(new StorageReader(properties, tag, inner), parsingContext);
				if (region is RegionTranslatable)
					((RegionTranslatable)region).SetCurrentValue();
			}
		}

		/// <summary>
		/// A focused text region in a new worksheet, read from the given content, inserted as one
		/// history step and laid out as the first paint does.
		/// </summary>
		private static TextRegion NewText(out InteractiveWorksheet worksheet, string content)
		{
			worksheet = NewWorksheet();
			var text = new TextRegion(TestSession.Profile);
			ReadXml(text, "<text xmlns='" + Ns + "'>" + content + "</text>");
			text.Location = new System.Drawing.Point(18, 18);
			// The transaction makes the insertion one history step, so a later Undo reverts only
			// the edit the test makes.
			using (worksheet.History.CreateTransaction())
				worksheet.CreateRegions(new RegionBase[] { text }, false, LocationCorrectionMode.PreserveOriginal);
			text.Focused = true;
			text.PrePainter();
			return text;
		}

		[Fact]
		public void TextWithABoldPartIsWrittenAndReadBack()
		{
			var worksheet = NewWorksheet();
			var text = (TextRegion)AddRegion(worksheet, "text", 18, 18);
			worksheet.Insert("Hello world");
			// SLEFT selects back over "world", so bold applies to that word alone and is written
			// as a span.
			text.OnCommandSend("SLEFT");
			text.Bold = true;
			string xml = WriteXml(text, "text");
			Assert.Contains("<content><p>Hello <span style=\"font-weight: bold;\">world</span></p></content>", xml);

			var copy = new TextRegion(TestSession.Profile);
			// Reading the written element into a fresh region and writing it again must give the
			// same XML.
			ReadXml(copy, xml);
			Assert.Equal(xml, WriteXml(copy, "text"));
			Assert.Equal("Hello world", copy.ToString());
		}

		[Fact]
		public void EnterInsideFormattedTextKeepsEveryNode()
		{
			InteractiveWorksheet worksheet;
			var text = NewText(out worksheet, "<content><p>ab<b>cd</b>ef<i>gh</i>ij<u>kl</u>mn</p></content>");
			text.OnCommandSend("HOME");
			// HOME and then three RIGHT moves pass a, b and c, leaving the caret between c and d
			// inside the bold run.
			for (int i = 0; i < 3; i++)
				text.OnCommandSend("RIGHT");
			// SENTER splits the paragraph there. The bold run is cut into two spans, one ending
			// the first paragraph and one starting the second, while the italic and underline runs
			// move over unchanged.
			worksheet.Insert("SENTER");
			string xml = WriteXml(text, "text");
			Assert.Equal("abc\ndefghijklmn", text.ToString());
			Assert.Contains("<p>ab<span style=\"font-weight: bold;\">c</span></p><p><span style=\"font-weight: bold;\">d</span>ef<span style=\"font-style: italic;\">gh</span>ij<span style=\"text-decoration: underline;\">kl</span>mn</p>", xml);

			// BACK joins the paragraphs again, but the two bold pieces stay separate spans.
			worksheet.Insert("BACK");
			Assert.Equal("abcdefghijklmn", text.ToString());
			Assert.Contains("<p>ab<span style=\"font-weight: bold;\">c</span><span style=\"font-weight: bold;\">d</span>ef<span style=\"font-style: italic;\">gh</span>ij<span style=\"text-decoration: underline;\">kl</span>mn</p>", WriteXml(text, "text"));
		}

		[Fact]
		public void UndoAndRedoOfATextEditRestoreTextAndXml()
		{
			InteractiveWorksheet worksheet;
			var text = NewText(out worksheet, "<content><p>one</p></content>");
			string before = WriteXml(text, "text");
			text.OnCommandSend("END");
			worksheet.Insert(" two");
			string after = WriteXml(text, "text");
			Assert.Equal("one two", text.ToString());

			worksheet.History.Undo();
			Assert.Equal("one", text.ToString());
			// Undo must restore not just the text but exactly the XML written before the edit, and
			// Redo exactly the XML after it.
			Assert.Equal(before, WriteXml(text, "text"));
			worksheet.History.Redo();
			Assert.Equal("one two", text.ToString());
			Assert.Equal(after, WriteXml(text, "text"));
		}

		/// <summary>
		/// Walks the worksheet's region enumerator to the given region and reports whether it is
		/// visible and its CollapsedHeight there. A region that is never reached gives false and
		/// -1.
		/// </summary>
		private static bool IsShown(Worksheet worksheet, RegionBase region, out int collapsedHeight)
		{
			var regions = worksheet.GetRegionsEnumerator();
			while (regions.MoveNext())
			{
				if (regions.Current == region)
				{
					collapsedHeight = regions.CollapsedHeight;
					return regions.Visible;
				}
			}
			collapsedHeight = -1;
			return false;
		}

		[Fact]
		public void AreaCollapsesAndExpandsItsContent()
		{
			var worksheet = NewWorksheet();
			// The top marker at y 36 and the plain one at y 108 bound an area. The "inside" text
			// at y 63 lies within it, and the "below" text at y 144 comes after it.
			var top = new AreaRegion(TestSession.Profile) { Top = true, Location = new System.Drawing.Point(0, 36) };
			var bottom = new AreaRegion(TestSession.Profile) { Location = new System.Drawing.Point(0, 108) };
			worksheet.CreateRegions(new RegionBase[] { top, bottom }, false, LocationCorrectionMode.PreserveOriginal);
			var inside = AddRegion(worksheet, "text", 18, 63);
			worksheet.Insert("inside");
			var below = AddRegion(worksheet, "text", 18, 144);
			worksheet.Insert("below");
			below.Focused = false;

			int height;
			top.Collapse(true);
			Assert.True(top.Collapsed);
			Assert.False(IsShown(worksheet, inside, out height));
			Assert.True(IsShown(worksheet, below, out height));
			// Collapsing hides the area's content, so the next region reports the height taken
			// out: 108 - 36 = 72.
			Assert.Equal(bottom.Location.Y - top.Location.Y, height);

			top.Collapse(false);
			Assert.False(top.Collapsed);
			Assert.True(IsShown(worksheet, inside, out height));
			Assert.True(IsShown(worksheet, below, out height));
			// Once the area is expanded again nothing is hidden, and the collapsed height is 0.
			Assert.Equal(0, height);
		}

		[Fact]
		public void PictureKeepsItsAspectThroughACopyAndUndoesAResize()
		{
			var worksheet = NewWorksheet();
			// The picture menu item inserts a PNG handed over as base64 content (the dialog
			// result, which only a host dialog sets).
			var plugin = (IPluginCustomRegion)GlobalProfile.Plugins.First(p => p.Plugin is PictureImpl).Plugin;
			var args = new MenuButtonArgs(worksheet);
			using (var png = new MemoryStream())
			{
				using (var bitmap = new System.Drawing.Bitmap(92, 42))
					bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				typeof(MenuButtonArgs).GetField("content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(args, System.Convert.ToBase64String(png.ToArray()));
			}
			// The first child of the plug-in's first menu item is the insert action, and it leaves
			// the new picture in args.CurrentRegion.
			plugin.GetMenuItems(worksheet.SessionProfile)[0].Children[0].Action(args);
			var picture = (PictureRegion)args.CurrentRegion;
			Assert.Equal(new System.Drawing.Size(100, 50), picture.Size);

			// The clone is inserted in its own transaction, so the resize below is a separate undo
			// step.
			var copy = (PictureRegion)picture.Clone();
			copy.Location = new System.Drawing.Point(18, 18);
			using (worksheet.History.CreateTransaction())
				worksheet.CreateRegions(new RegionBase[] { copy }, false, LocationCorrectionMode.PreserveOriginal);
			copy.Focused = true;

			// A drag of the corner handle 96 units to the right.
			using (worksheet.History.CreateTransaction())
				copy.OnSelectionUpdate(new MouseEventOptions(MouseInputButtons.LeftKey, 1, 95, 45), new MouseEventOptions(MouseInputButtons.LeftKey, 1, 191, 45));
			Assert.Equal(new System.Drawing.Size(200, 100), copy.Size);

			// Undo and Redo must move between exactly the two sizes, so the resize was recorded as
			// one step.
			worksheet.History.Undo();
			Assert.Equal(new System.Drawing.Size(100, 50), copy.Size);
			worksheet.History.Redo();
			Assert.Equal(new System.Drawing.Size(200, 100), copy.Size);
		}

		[Fact]
		public void TabInsideAParagraphIsTypedAsSpaces()
		{
			InteractiveWorksheet worksheet;
			var text = NewText(out worksheet, "<content><p>ab</p></content>");
			text.OnCommandSend("HOME");
			text.OnCommandSend("RIGHT");
			// With the caret after a, TAB inside the paragraph types four spaces, giving "a    b".
			text.OnCommandSend("TAB");
			Assert.Equal("a    b", text.ToString());
		}

		[Fact]
		public void BoldReachesEveryLineOfAStyledSpan()
		{
			InteractiveWorksheet worksheet;
			var text = NewText(out worksheet, "<content><p><span style=\"color: red;\">ab<br />cd</span></p></content>");
			// The red span holds a line break. After SELECTALL and bold, each line is written as
			// its own span whose style keeps the colour and adds the weight after it.
			text.OnCommandSend("SELECTALL");
			text.Bold = true;
			string xml = WriteXml(text, "text");
			Assert.Contains("<span style=\"color: red; font-weight: bold;\">ab</span>", xml);
			Assert.Contains("<span style=\"color: red; font-weight: bold;\">cd</span>", xml);
		}

		[Fact]
		public void ALinkInsideStyledTextKeepsItsTarget()
		{
			InteractiveWorksheet worksheet;
			var text = NewText(out worksheet, "<content><p>see <span style=\"color: red;\"><a href=\"doc.sm\">this</a></span></p></content>");
			text.OnCommandSend("HOME");
			// Typing at the start rewrites the paragraph's nodes, and the link nested in the
			// styled span must keep its href.
			worksheet.Insert("Please ");
			Assert.Contains("href=\"doc.sm\"", WriteXml(text, "text"));
		}

		[Fact]
		public void ALegacyParagraphIsLaidOutWithItsSpacingAlignmentAndLink()
		{
			var worksheet = NewWorksheet();
			var text = new TextRegion(TestSession.Profile);
			// Read as a file of format version 0.99, the paragraph's interval 3 and alignment 2
			// come out as line-height 1.5em and centred text. Its href becomes an a element with
			// the &amp; still escaped.
			ReadXml(text, "<text xmlns='" + Ns + "' interval='3' alignment='2'><p href=\"a.sm?x=1&amp;y=2\">see</p></text>", new System.Version(0, 99));
			worksheet.CreateRegions(new RegionBase[] { text }, false, LocationCorrectionMode.PreserveOriginal);
			text.PrePainter();
			string xml = WriteXml(text, "text");
			Assert.Contains("line-height: 1.5em; text-align: center;", xml);
			Assert.Contains("<a href=\"a.sm?x=1&amp;y=2\">see</a>", xml);
		}

		[Fact]
		public void AnUnknownRegionKeepsItsContentAndPlaceThroughACopy()
		{
			// MissingRegion holds an element no plug-in knows. Its data child must survive a clone
			// unchanged, and the copy must keep the location.
			var missing = new MissingRegion(TestSession.Profile) { Location = new System.Drawing.Point(18, 36) };
			ReadXml(missing, "<plot xmlns='" + Ns + "'><data>1</data></plot>");
			var copy = missing.Clone();
			Assert.Equal(WriteXml(missing, "plot"), WriteXml(copy, "plot"));
			Assert.Equal(missing.Location, copy.Location);
		}
	}
}
