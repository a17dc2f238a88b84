using System;
using System.IO;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class LanguageTests
	{
		// CodeBase, not Location: the test runner may run a shadow copy of the assembly.
		private static readonly string EnglishFile = Path.Combine(
			Path.GetDirectoryName(new Uri(typeof(LanguageTests).Assembly.CodeBase).LocalPath), "data", "lang", "English.lang");

		private static LanguageInfo Load(Stream stream)
		{
			// The loader reads the flag image through the current manager's specifics.
			if (SessionsManager.Current == null)
				DesktopSessionsManager.Create();
			Guid namingType;
			return LanguageInfo.LoadLanguage(stream, EnglishFile, true, out namingType);
		}

		[Fact]
		public void EnglishFileLoadsEveryBlock()
		{
			LanguageInfo lang;
			using (var stream = File.OpenRead(EnglishFile))
				lang = Load(stream);

			Assert.Equal("ENG", lang.Abbr);
			Assert.Equal(746, lang.StringsGUI.Length);
			Assert.Equal(125, lang.StringsFunctionsDescription.Length);
			Assert.Equal(92, lang.StringsErrors.Length);
			Assert.Equal(1, lang.StringsMathBookContent.Length);
			Assert.Equal(153, lang.StringsToolTip.Length);
			// Every slot is filled, so no block declares more entries than it holds.
			Assert.DoesNotContain(null, lang.StringsGUI);
			Assert.DoesNotContain(null, lang.StringsErrors);
			Assert.DoesNotContain(null, lang.StringsToolTip);
			// GeneralException looks its text up by the error id.
			Assert.Equal("Division by zero.", lang.StringsErrors[(int)Errors.DivisionByZero]);
		}

		[Fact]
		public void FileWhoseLengthDoesNotMatchItsHeaderIsRefused()
		{
			var bytes = File.ReadAllBytes(EnglishFile);
			var longer = new byte[bytes.Length + 1];
			bytes.CopyTo(longer, 0);
			longer[bytes.Length] = (byte)'\n';
			Assert.Throws<Exception>(() => Load(new MemoryStream(longer)));
		}
	}
}
