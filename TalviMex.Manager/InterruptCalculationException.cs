/*
 * Error raised when the user stops a running calculation.
 */
namespace TalviMex.Manager {
public class InterruptCalculationException : GeneralException {
	public InterruptCalculationException() : base(Errors.ProcessingInterruptedByUser) {
	}
}
}
