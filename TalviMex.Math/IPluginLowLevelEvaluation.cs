/*
 * Evaluation plugin contract taking a root term and argument arrays, with context and result
 * passed by reference.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Math
{
    public interface IPluginLowLevelEvaluation : IPluginHandleEvaluation, IPlugin, IDisposable {
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result);
    }
}
