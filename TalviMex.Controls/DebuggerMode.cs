/*
 * Three debugger choices: break at a breakpoint, break at the next evaluation step, or terminate.
 */
namespace TalviMex.Controls
{
    public enum DebuggerMode {
        BreakOnNextBreakpoint,
        BreakOnNextEvaluationStep,
        TerminateExecution
    }
}
