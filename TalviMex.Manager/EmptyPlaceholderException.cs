/*
 * Reports an empty operand or operator slot, built either from a term type with a placeholder "#"
 * term or from the element itself.
 */
using System;

namespace TalviMex.Manager {
public class EmptyPlaceholderException : MathException {
	public EmptyPlaceholderException(TermType type) : base(type == TermType.Operand ? Errors.EmptyOperand : Errors.EmptyOperator, type == TermType.Operand ? new Term("#", TermType.Variable, 0) : new Term("#", TermType.Operator, -1)) {
	}

	public EmptyPlaceholderException(IPrimitive element) : base(element.Type == TermType.Operator ? Errors.EmptyOperator : Errors.EmptyOperand, element) {
	}
}
}
