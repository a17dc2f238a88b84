/*
 * Looks up whether a primitive is a built-in function, variable or unit, using four dictionaries
 * built from the global profile, the session profile and the units manager. PrepareData builds
 * these dictionaries once, on first use, with double-checked locking. They are reused until Reset
 * discards them, so they reflect the session profile passed to the first call after a reset.
 * Contains picks a dictionary by the primitive's type and, for functions, by the standard flag.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Manager
{
	/// <summary>
	/// Built-in primitives dictionary.
	/// </summary>
	internal class BuiltInPrimitives : PrimitivesCollection
	{
		/// <summary>
		/// Holds the four lookup tables; each entry uses the same TermInfo as both key and value.
		/// </summary>
		class PrimitivesData
		{
			internal Dictionary<IPrimitive, TermInfo> functionsUser;
			internal Dictionary<IPrimitive, TermInfo> functionsStandard;
			internal Dictionary<IPrimitive, TermInfo> operands;
			internal Dictionary<IPrimitive, TermInfo> units;

			internal PrimitivesData(SessionProfile sessionProfile)
			{
				// All four dictionaries share one fuzzy comparer, so keys match by its equality
				// rule rather than by reference.
				TermsFuzzyComparer comparer = new TermsFuzzyComparer();
				functionsUser = new Dictionary<IPrimitive, TermInfo>(comparer);
				functionsStandard = new Dictionary<IPrimitive, TermInfo>(comparer);
				operands = new Dictionary<IPrimitive, TermInfo>(comparer);
				units = new Dictionary<IPrimitive, TermInfo>(comparer);

				foreach (TermInfo bltIn in GlobalProfile.BuiltInFunctions)
				{
					if (bltIn.Type == TermType.Function)
					{
						// The ContainsKey guard skips later duplicates under the comparer, so the
						// first entry wins and Add never throws.
						if (!functionsStandard.ContainsKey(bltIn))
							functionsStandard.Add(bltIn, bltIn);
					}
				}
				foreach (TermInfo func in sessionProfile.BuiltInFunctions)
				{
					if (func.Type == TermType.Function)
					{
						if (!functionsUser.ContainsKey(func))
							functionsUser.Add(func, func);
					}
				}
				foreach (SessionProfile.BuiltInVarInfo builtInVariable in sessionProfile.BuiltInVariables)
				{
					TermInfo varInfo = new TermInfo(builtInVariable.Name, TermType.Operand, builtInVariable.Description, FunctionSections.Unknown, true, new ArgumentInfo[0]);
					if (!operands.ContainsKey(varInfo))
						operands.Add(varInfo, varInfo);
				}
				// Linear and non-linear units both go into the one units table as operands.
				foreach (KeyValuePair<string, UnitInfo> kv in UnitsManager.BuiltInUnitsLinear) 
				{
					TermInfo unit = new TermInfo(kv.Value.Text, TermType.Operand, kv.Value.Description, FunctionSections.Unknown, true, new ArgumentInfo[0]);
					if (!units.ContainsKey(unit))
						units.Add(unit, unit);
				}
				foreach (KeyValuePair<string, UnitInfo> kv in UnitsManager.BuiltInUnitsNonLinear)
				{
					TermInfo unit = new TermInfo(kv.Value.Text, TermType.Operand, kv.Value.Description, FunctionSections.Unknown, true, new ArgumentInfo[0]);
					if (!units.ContainsKey(unit))
						units.Add(unit, unit);
				}
			}
		}

		BuiltInPrimitives.PrimitivesData currentData;
		readonly object locker = new object();

		BuiltInPrimitives.PrimitivesData PrepareData(SessionProfile sessionProfile)
		{
			// currentData is copied to a local so that a concurrent Reset between the check and
			// the return cannot make this method return null.
			PrimitivesData data = currentData;
			if (data == null)
			{
				lock (locker)
				{
					// Checked again under the lock because another thread may have built the data
					// while this one waited.
					if (currentData == null)
						currentData = new PrimitivesData(sessionProfile);
					data = currentData;
				}
			}
			return data;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		internal BuiltInPrimitives()
		{
		}

		/// <summary>
		/// Check  if collection contains term.
		/// </summary>
		/// <param name="sessionProfile">Session profile.</param>
		/// <param name="value">Primitive.</param>
		/// <param name="standard"><value>True</value> if check standard functions, <value>False</value> otherwise.</param>
		/// <param name="pluginInfo">Plugin.</param>
		/// <param name="termInfo">Term info.</param>
		/// <param name="ctx">Evaluation context.</param>
		/// <returns><value>True</value> if collection contains term, <value>False</value> otherwise.</returns>
		public override bool Contains(SessionProfile sessionProfile, IPrimitive value, out PluginInfo pluginInfo, out TermInfo termInfo, IEvaluationActionContext ctx, bool standard = true)
		{
			PrimitivesData data = PrepareData(sessionProfile);
			Dictionary<IPrimitive, TermInfo> dic;
			switch (value.Type)
			{
				case TermType.Operand:
					// Operand text starting with an apostrophe is looked up among units, so "'m"
					// goes to units while "x" goes to operands.
					dic = value.Text.StartsWith("'") ? data.units : data.operands;
					break;
				case TermType.Function:
					dic = standard ? data.functionsStandard : data.functionsUser;
					break;
				// Other term types have no table, so they always fall through to false.
				default:
					dic = null;
					break;
			}
			TermInfo func;
			if (dic != null && dic.TryGetValue(value, out func))
			{
				// pluginInfo is always null because these terms come from no plugin.
				pluginInfo = null;
				termInfo = func;
				return true;
			}
			else
			{
				pluginInfo = null;
				termInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Reset the collection state.
		/// </summary>
		public override void Reset()
		{
			lock (locker)
			{
				// The next Contains call rebuilds the tables from the session profile it is given.
				currentData = null;
			}
		}
	}
}
