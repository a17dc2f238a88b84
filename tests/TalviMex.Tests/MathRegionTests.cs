/*
 * Drives a non-interactive worksheet by passing keys such as "x", "=" or "COPY" to Insert, then
 * evaluates it and checks each region's serialized text, error text, XML round trip or plotted
 * pixels. NewWorksheet registers the math and plot plug-ins in the global profile only when
 * missing, and the Session collection keeps these tests from running in parallel with others in
 * that collection.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using TalviMex.Controls;
using TalviMex.Drawing;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class MathRegionTests
	{
		private static Worksheet NewWorksheet()
		{
			SessionProfile profile = TestSession.Profile;
			// Plug-ins are held in the global profile, so the Any checks stop repeated calls from
			// loading one twice.
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is MathImpl))
				PluginsManager.LoadReferenced<MathImpl>();
			if (!GlobalProfile.Plugins.Any(p => p.Plugin is PlotImpl))
				PluginsManager.LoadReferenced<PlotImpl>();
			return new NonInteractiveWorksheet(profile, PresentationMode.Worksheet);
		}

		/// <summary>
		/// Types text at (0, y) outside any region, as keystrokes, and leaves the new region.
		/// </summary>
		private static MathRegion Type(Worksheet worksheet, int y, params string[] keys)
		{
			// The pointer is placed first so the keys start a region at that point; tests use y of
			// 0 and 40 to stack regions top to bottom.
			worksheet.Pointer.SetLocation(new Point(0, y));
			foreach (string key in keys)
				worksheet.Insert(key);
			var region = (MathRegion)worksheet.CurrentRegion;
			// Leaving the region before returning it lets the next call start a new one at its own
			// location.
			worksheet.UnfocusRegions(null);
			return region;
		}

		private static void Evaluate(Worksheet worksheet)
		{
			// Evaluates the whole range, 0 to int.MaxValue, polling every 10 ms for up to 10
			// seconds; a false return fails the test.
			Assert.True(worksheet.StartEvaluationAndWait(0, int.MaxValue, forceRecalculation: true,
				millisecondsTimeout: 10000, checkInterval: 10, addHistoryPoint: false));
		}

		[Fact]
		public void TypedDefinitionIsUsedByTheResultBelow()
		{
			var worksheet = NewWorksheet();
			Type(worksheet, 0, "x", ":", "3");
			var region = Type(worksheet, 40, "x", "^", "2", "=");
			Evaluate(worksheet);
			Assert.Equal("", region.ErrorText);
			// The definition at y 0 is above the result at y 40, so x is 3 when x^2 is evaluated:
			// 3^2 = 9.
			Assert.Equal("x^2=9", region.SerializedValue);
		}

		[Fact]
		public void SelectedTextCopiesIntoAnotherRegion()
		{
			var worksheet = NewWorksheet();
			worksheet.Clipboard = new WorksheetTests.MemoryClipboard();
			// The whole first expression goes to the in-memory clipboard, so the second region
			// reads 2*12+5 = 24+5 = 29.
			Type(worksheet, 0, "1", "2", "+", "5", "=", "SELECTALL", "COPY");
			var region = Type(worksheet, 40, "2", "*", "PASTE");
			Evaluate(worksheet);
			Assert.Equal("2*12+5=29", region.SerializedValue);
		}

		[Fact]
		public void CutOfTheSelectionEmptiesTheRegionAndTypingReplacesIt()
		{
			var worksheet = NewWorksheet();
			worksheet.Clipboard = new WorksheetTests.MemoryClipboard();
			foreach (string key in new[] { "7", "*", "6", "SELECTALL" })
				worksheet.Insert(key);
			// The region is taken before CUT so it can be checked to be empty afterwards.
			var cut = (MathRegion)worksheet.CurrentRegion;
			worksheet.Insert("CUT");
			Assert.True(cut.IsEmpty());
			Assert.Equal("7*6", worksheet.Clipboard.GetData(ContentFormats.UnicodeText));

			// Typing 8 while 5 is selected replaces it, so the region evaluates to 8.
			var region = Type(worksheet, 40, "5", "SELECTALL", "8", "=");
			Evaluate(worksheet);
			Assert.Equal("8=8", region.SerializedValue);
		}

		[Fact]
		public void CursorOfANoteOnTheRightIsInTheNote()
		{
			// The note is a text region, so the text plug-in is registered first.
			RegionTests.NewWorksheet();
			var worksheet = NewWorksheet();
			foreach (string key in new[] { "1", "2", "3", "+", "4" })
				worksheet.Insert(key);
			var region = (MathRegion)worksheet.CurrentRegion;
			// With the note on the right, typing "n" is expected to put the cursor in the note
			// rather than in the expression.
			region.ShowDescription = true;
			region.DescriptionLocation = ElementPosition.Right;
			worksheet.Insert("n");
			// The note starts where the expression ends, 3 pixels left of its drawn bounds.
			Assert.True(region.CurrentCursorLocation.X >= region.DescriptionBounds.X - 3);
		}

		[Fact]
		public void SymbolicResultIsSimplified()
		{
			var worksheet = NewWorksheet();
			// The "==" key asks for a symbolic result, which must come back simplified to 2*y.
			var region = Type(worksheet, 0, "y", "+", "y", "==");
			Evaluate(worksheet);
			Assert.Equal("y+y=2*y", region.SerializedValue);
		}

		[Fact]
		public void SyntaxErrorShowsItsText()
		{
			var worksheet = NewWorksheet();
			var region = Type(worksheet, 0, "2", "+", ")", "=");
			Evaluate(worksheet);
			// Comparing with GetErrorText avoids depending on the message wording; the NotEqual
			// check stops the test passing when both are empty.
			Assert.Equal(GeneralException.GetErrorText(TestSession.Profile, Errors.Syntax), region.ErrorText);
			Assert.NotEqual("", region.ErrorText);
		}

		[Fact]
		public void XmlReadsBackTheTermsAndResult()
		{
			var worksheet = NewWorksheet();
			var region = Type(worksheet, 0, "2", "*", "2", "1", "=");
			Evaluate(worksheet);

			string xml = ToXml(region);
			Assert.Contains("<result action=\"numeric\">", xml);

			var copy = new MathRegion(TestSession.Profile);
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				// Two Read calls move the reader past the outer math start tag that ToXml writes.
				reader.Read();
				reader.Read();
				copy.ReadMath(reader, "math", false, FileRequestType.Document, new FileParsingContext(TestSession.Profile));
			}
			Assert.Equal(region.Terms.Select(t => t.ToString()), copy.Terms.Select(t => t.ToString()));
			Assert.Equal("2*21=42", copy.SerializedValue);
			// Writing the copy must give identical XML, so a read then write loses nothing.
			Assert.Equal(xml, ToXml(copy));
		}

		private static string ToXml(MathRegion region)
		{
			var xml = new StringWriter();
			// Omitting the declaration keeps the text a plain fragment that can be compared and
			// parsed back.
			using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("math");
				region.WriteMath(writer);
				writer.WriteEndElement();
			}
			return xml.ToString();
		}

		[Fact]
		public void PlotOfSineDrawsOnItsCanvas()
		{
			var worksheet = NewWorksheet();
			Assert.True(Worksheet.TryGetRegionByTagName(TestSession.Profile, "plot", out RegionBase region));
			var plot = (PlotRegion)region;
			plot.Terms = TermsConverter.ToTerms("sin(x)");
			// Creating the region adds it to the worksheet, so Evaluate computes the plot.
			worksheet.CreateRegions(new RegionBase[] { plot }, false, LocationCorrectionMode.PreserveOriginal);
			Evaluate(worksheet);
			Assert.Equal("", plot.ErrorText);

			IBitmap bitmap = TalviMex.Drawing.Graphics.Specifics.CreateBitmap(plot.Size.Width, plot.Size.Height);
			using (IGraphics g = TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(bitmap))
				plot.DrawToBitmap(g, Point.Empty);
			var pixels = bitmap.Unwrap<Bitmap>();
			int blue = 0;
			for (int x = 0; x < pixels.Width; x++)
				for (int y = 0; y < pixels.Height; y++)
				{
					Color color = pixels.GetPixel(x, y);
					// Blue must beat red and green by over 100, so greys, black and white are not
					// counted.
					if (color.B > color.R + 100 && color.B > color.G + 100)
						blue++;
				}
			// The blue curve crosses the 300 pixel wide canvas.
			Assert.True(blue > 300, blue.ToString());
		}
	}
}
