/*
 * Evaluation plugin contract trying to evaluate one Entry within a Store, returning the result
 * through out.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Math
{
    public interface IPluginLowLevelEvaluationFast : IPluginHandleEvaluation, IPlugin, IDisposable {
        bool TryEvaluateExpression(Entry value, Store context, out Entry result);
    }
}
