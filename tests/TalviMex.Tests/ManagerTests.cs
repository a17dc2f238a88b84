/*
 * Checks the session profile's loaded language, built-in functions and units, the unit lookup, the
 * reloading of units with an extension file, the text-to-terms conversion and the error texts.
 * Every test reads the one shared TestSession.Profile. The extension test swaps the profile's
 * units through reflection and reloads them afterwards, so the other tests still see the built-in
 * set.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class ManagerTests
	{
		[Fact]
		public void DesktopProfileLoadsLanguageUnitsAndBuiltInFunctions()
		{
			var profile = TestSession.Profile;
			Assert.Equal("ENG", profile.CurrentLanguage.Abbr);
			// sqrt is registered with a fixed count of one argument. mat, called elsewhere with
			// eight or eleven arguments, is listed with a count of -1.
			Assert.Contains(profile.BuiltInFunctions, f => f.Text == Functions.Sqrt && f.ArgsCount == 1);
			Assert.Contains(profile.BuiltInFunctions, f => f.Text == Functions.Mat && f.ArgsCount == -1);
			Assert.True(UnitsManager.BuiltInUnitsLinear.ContainsKey("'m"));
		}

		[Fact]
		public void UnitDefinitionIsFoundUnderItsName()
		{
			UnitInfo unit;
			Assert.True(UnitsManager.TryGetUnit(TestSession.Profile, "'km", out unit, true));
			Assert.Equal("'km", unit.Text);
			Assert.False(UnitsManager.TryGetUnit(TestSession.Profile, "'nosuchunit", out unit, true));
		}

		[Fact]
		public void AnExtensionOverridingAPrefixedUnitKeepsItsBaseUnit()
		{
			var profile = TestSession.Profile;
			string extension = Path.Combine(Path.GetTempPath(), "PrefixedOverride.xml");
			// The extension overrides km under a unit property and gives it only a synonym of its
			// own name. The test then checks that km and the sibling cm both still resolve after
			// the built-in files and this one are loaded.
			File.WriteAllText(extension, "<entries xmlns=\"http://talvimex.info/schemas/entries/1.0\"><units><property dimension=\"730\">" +
				"<override name=\"km\"><synonym name=\"km\" /></override></property></units></entries>");
			var paths = SessionsManager.Current.GetFiles(FileTypes.Entries, FileOrigins.BuiltIn);
			paths.Add(extension);
			try
			{
				// As the profile loads its units, with the extension file after the built-in ones.
				typeof(SessionProfile).GetProperty("CurrentUnits").SetValue(profile, new UnitsSet());
				// The fresh UnitsSet set just above means Load fills the units from nothing, in
				// the order of the paths list.
				typeof(UnitsManager).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { SessionsManager.Current, profile, paths });
				UnitInfo unit;
				Assert.True(UnitsManager.TryGetUnit(profile, "'km", out unit, false));
				Assert.True(UnitsManager.TryGetUnit(profile, "'cm", out unit, false));
			}
			finally
			{
				// Reloading the units for the current units language restores the shared profile
				// for the other tests, whether or not the asserts passed.
				typeof(SessionProfile).GetMethod("LoadUnits", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(profile, new object[] { profile.CurrentUnitsLanguage });
			}
		}

		[Fact]
		public void TermsConverterTurnsTextIntoTermsAndBack()
		{
			var terms = TermsConverter.ToTerms("sqrt(x)*2*'m+\"a b\"");
			Assert.Contains(terms, t => t.Text == "sqrt" && t.Type == TermType.Function && t.ArgsCount == 1);
			Assert.Contains(terms, t => t.Text == "'m" && t.Type == TermType.Operand);
			Assert.Contains(terms, t => t.Text == "\"a b\"");
			// Terms come out in postfix order, so the final addition is the last term. Writing
			// them back to text and converting again must give the same term texts.
			Assert.Equal("+", terms.Last().Text);
			Assert.Equal(terms.Select(t => t.Text), TermsConverter.ToTerms(TermsConverter.ToString(terms)).Select(t => t.Text));
		}

		[Fact]
		public void GeneralExceptionGivesTheLanguageText()
		{
			Assert.Equal("Division by zero.", new GeneralException(Errors.DivisionByZero).GetErrorText(TestSession.Profile));
			// Errors.None has no text and yields an empty string.
			Assert.Equal(string.Empty, GeneralException.GetErrorText(TestSession.Profile, Errors.None));
		}
	}
}
