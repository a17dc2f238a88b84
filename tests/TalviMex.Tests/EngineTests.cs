/*
 * Runs expressions through the numeric and symbolic engines and checks values, units, errors and a
 * debugger pause. Each test builds a Store on a fresh EvaluationContext over the shared session
 * profile. TermsConverter turns the text into terms, which go to Decision, and a definition stays
 * in the Store for later calls on that same Store.
 */
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using Xunit;

namespace TalviMex.Tests
{
	/// <summary>
	/// The shared collection keeps these tests from running alongside other tests that use or
	/// change TestSession.Profile.
	/// </summary>
	[Collection("Session")]
	public class EngineTests
	{
		private static Store NewStore()
		{
			return new Store(new EvaluationContext(TestSession.Profile));
		}

		private static TNumber Numeric(Store store, string text)
		{
			return Decision.NumericCalculation(TermsConverter.ToTerms(text), ref store);
		}

		private static double Value(Store store, string text)
		{
			return Numeric(store, text).obj.ToDouble();
		}

		[Fact]
		public void OperatorsFollowTheirPriority()
		{
			Assert.Equal(14, Value(NewStore(), "2+3*4"));
		}

		[Fact]
		public void DefinitionsAndUserFunctionsAreUsed()
		{
			var store = NewStore();
			Numeric(store, "x:3");
			Assert.Equal(9, Value(store, "x^2"));
			// A function definition goes through Preprocessing rather than NumericCalculation;
			// with x still 3 from above, f(x) is 3*2+1 = 7.
			Decision.Preprocessing(TermsConverter.ToTerms("f(t):t*2+1"), ref store);
			Assert.Equal(7, Value(store, "f(x)"));
			Assert.Equal(0, Value(store, "sin(0)"), 12);
		}

		[Fact]
		public void MatrixDeterminantAndInverse()
		{
			var store = NewStore();
			// The last two arguments give rows and columns, so A is 3 by 3 filled from the first
			// nine values, and its determinant is 2*(6-2)+1*(1-3) = 6.
			Numeric(store, "A:mat(2,0,1,1,3,2,1,1,2,3,3)");
			Assert.Equal(6, Value(store, "det(A)"), 9);
			Assert.Equal(1, Value(store, "det(A*invert(A))"), 9);
		}

		[Fact]
		public void ElementRowPastTheLastRowIsRejected()
		{
			var store = NewStore();
			Numeric(store, "A:mat(1,2,3,4,5,6,2,3)");
			// A is 2 by 3, and the index matrix asks for row 3, one past its last row.
			Assert.ThrowsAny<MathException>(() => Numeric(store, "el(A,mat(1,3,2,1),1)"));
		}

		[Fact]
		public void UnitsAreConvertedToTheBaseUnit()
		{
			var result = Numeric(NewStore(), "1*'km");
			Assert.Equal(1000, result.obj.ToDouble(), 9);
			Assert.Equal("'m", result.obj.Units.ToString());
		}

		[Fact]
		public void SymbolicSimplificationAndDerivative()
		{
			var store = NewStore();
			Assert.Equal("2*x", TermsConverter.ToString(Decision.SymbolicCalculation(TermsConverter.ToTerms("x+x"), ref store)));
			Assert.Equal("2*x", TermsConverter.ToString(Decision.SymbolicCalculation(TermsConverter.ToTerms("diff(x^2,x)"), ref store)));
		}

		[Fact]
		public void EvaluationPausesAtABreakpointUntilResumed()
		{
			var terms = TermsConverter.ToTerms("1+2");
			var context = new EvaluationContext(TestSession.Profile);
			context.AddBreakpoint(terms[0], false);
			var reached = new System.Threading.ManualResetEventSlim();
			// The handler is attached before the thread starts, so the pause cannot pass unseen.
			// The thread must still be blocked half a second later and end only after Resume.
			context.OnDebugStart += (store, entry) => reached.Set();
			var thread = new System.Threading.Thread(() => Computation.NumericCalculation(Entry.CreateMeta(terms), new Store(context)));
			thread.Start();
			Assert.True(reached.Wait(5000));
			Assert.False(thread.Join(500));
			context.Resume();
			Assert.True(thread.Join(5000));
		}

		[Fact]
		public void ErrorsCarryTheirErrorValue()
		{
			Assert.Equal(Errors.DenominatorZero, Assert.ThrowsAny<MathException>(() => Numeric(NewStore(), "1/0")).ErrorId);
			Assert.Equal(Errors.UndefinedVariable, Assert.Throws<NotDefinedException>(() => Numeric(NewStore(), "y+1")).ErrorId);
		}
	}
}
