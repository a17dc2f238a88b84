/*
 * Reports an undefined name: function terms give UndefinedFunction and every other type gives
 * UndefinedVariable, with a stack holding just the element unless one is passed in.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Manager {
public class NotDefinedException : MathException {
	public NotDefinedException(IPrimitive element) : base(element.Type == TermType.Function ? Errors.UndefinedFunction : Errors.UndefinedVariable, element, new List<IPrimitive>() { element }) {
	}

	public NotDefinedException(IPrimitive element, List<IPrimitive> evaluationStack) : base(element.Type == TermType.Function ? Errors.UndefinedFunction : Errors.UndefinedVariable, element, evaluationStack) {
	}
}
}
