/*
 * Callback signature receiving a trace message and the Store it concerns.
 */
namespace TalviMex.Math
{
    public delegate void TraceEvaluationData(string message, Store store);
}
