using System.Linq;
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
			Assert.Contains(profile.BuiltInFunctions, f => f.Text == Functions.Sqrt && f.ArgsCount == 1);
			// mat, which takes a list of any length in EngineTests, is registered with -1
			// arguments.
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
		public void TermsConverterTurnsTextIntoTermsAndBack()
		{
			var terms = TermsConverter.ToTerms("sqrt(x)*2*'m+\"a b\"");
			Assert.Contains(terms, t => t.Text == "sqrt" && t.Type == TermType.Function && t.ArgsCount == 1);
			Assert.Contains(terms, t => t.Text == "'m" && t.Type == TermType.Operand);
			Assert.Contains(terms, t => t.Text == "\"a b\"");
			// The terms come in postfix order: the outermost +, applied last, ends the list.
			Assert.Equal("+", terms.Last().Text);
			// Only the texts are compared in the round trip.
			Assert.Equal(terms.Select(t => t.Text), TermsConverter.ToTerms(TermsConverter.ToString(terms)).Select(t => t.Text));
		}

		[Fact]
		public void GeneralExceptionGivesTheLanguageText()
		{
			Assert.Equal("Division by zero.", new GeneralException(Errors.DivisionByZero).GetErrorText(TestSession.Profile));
			// Errors.None gives an empty text.
			Assert.Equal(string.Empty, GeneralException.GetErrorText(TestSession.Profile, Errors.None));
		}
	}
}
