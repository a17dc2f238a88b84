/*
 * Error tied to the term that caused it and to an evaluation stack of terms, which by default
 * holds only that term.
 */
using System.Collections.Generic;

namespace TalviMex.Manager {
public class MathException : GeneralException {
	public IPrimitive Element {
		get;
		private set;
	}

	public List<IPrimitive> EvaluationStack {
		get;
		private set;
	}

	public MathException(Errors errorId) : base(errorId) {
		Element = Term.Empty;
		EvaluationStack = new List<IPrimitive>();
	}

	public MathException(Errors errorId, Term element) : base(errorId) {
		Element = element;
		EvaluationStack = new List<IPrimitive>() { Element };
	}

	/// <summary>
	/// An entry reports its tag, or itself as a term when it has no tag; other elements that are
	/// not terms are wrapped in a new term.
	/// </summary>
	public MathException(Errors errorId, IPrimitive element) : base(errorId) {
		Entry tagged = element as Entry;
		if (tagged != null)
			Element = tagged.Tag ?? (tagged.ToTerm());
		else if (element is Term)
			Element = (element as Term);
		else
			Element = new Term(element);
		EvaluationStack = new List<IPrimitive>() { Element };
	}

	public MathException(Errors errorId, IPrimitive element, List<IPrimitive> evaluationStack) : base(errorId) {
		Element = element;
		EvaluationStack = evaluationStack;
	}
}
}
