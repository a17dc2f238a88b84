/*
 * Defines a plugin contract for evaluating a term numerically from number arguments.
 */
using System;
using TalviMex.Manager;
namespace TalviMex.Math.Numeric
{
	public interface IPluginMathNumericEvaluation : IPluginHandleEvaluation, IPlugin, IDisposable
	{

		bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result);
	}
}
