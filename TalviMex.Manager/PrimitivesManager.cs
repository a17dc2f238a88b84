/*
 * Resolves expression terms (operators, operands and functions) to the plug-in that handles them,
 * grouped by plug-in interface type. PrimitivesManager keeps one collection per handler type,
 * created on the first Load and shared afterwards. It also keeps a per-session cache of the terms
 * that enabled evaluation plug-ins report. A PluginPrimitives collection builds its lookup tables
 * from that cache on its first Contains call, keeping only plug-ins of its own type. Reset clears
 * both levels so the next lookup rebuilds them, and Dispose drops one session's cached list.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Manager
{
	/// <summary>
	/// The tables are built once and shared by all callers until Reset. The SessionProfile passed
	/// to the first Contains after creation or Reset decides their contents, and later profiles
	/// reuse them.
	/// </summary>
	internal class PluginPrimitives<TPlugin> : PrimitivesCollection
		where TPlugin : class, IPluginHandleEvaluation
	{
		private PrimitivesData currentData;

		private PluginPrimitives<TPlugin>.PrimitivesData PrepareData(SessionProfile sessionProfile)
		{
			PrimitivesData primitivesData = this.currentData;
			// The unlocked read skips the lock once data exists. The recheck inside the lock stops
			// two threads from both building the tables.
			if (primitivesData == null)
			{
				object obj = this.locker;
				lock (obj)
				{
					if (this.currentData == null)
					{
						this.currentData = new PrimitivesData(sessionProfile);
					}
					primitivesData = this.currentData;
				}
			}
			return primitivesData;
		}

		private readonly object locker = new object();

		internal PluginPrimitives()
		{
		}

		public override bool Contains(SessionProfile sessionProfile, IPrimitive value, out PluginInfo plugin, out TermInfo term, IEvaluationActionContext ctx, bool standard = true)
		{
			PrimitivesData primitivesData = this.PrepareData(sessionProfile);
			// A null context counts as not vectorized.
			bool isUnderVectorization = ctx != null && ctx.IsUnderVectorization;
			Dictionary<IPrimitive, PrimitiveInfo> source;
			switch (value.Type)
			{
				case TermType.Operator:
					source = (isUnderVectorization ? primitivesData.operatorsVectorization : primitivesData.operators);
					break;
				case TermType.Operand:
					source = (isUnderVectorization ? primitivesData.operandsVectorization : primitivesData.operands);
					break;
				case TermType.Function:
					source = (isUnderVectorization ? primitivesData.functionsVectorization : primitivesData.functions);
					break;
				// Other term types have no table, so they never match.
				default :
					source = null;
					break;
			}
			PrimitiveInfo primitiveInfo;
			// Keys are compared with TermsFuzzyComparer, so a match need not be the same object as
			// the stored key.
			if (source != null && source.TryGetValue(value, out primitiveInfo))
			{
				plugin = primitiveInfo.pInfo;
				term = primitiveInfo.tInfo;
				return true;
			}
			plugin = null;
			term = null;
			return false;
		}

		public override void Reset()
		{
			object obj = this.locker;
			lock (obj)
			{
				// Only the reference is dropped. A thread that already holds the old data keeps
				// using it.
				this.currentData = null;
			}
		}

		private class PrimitivesData
		{
			internal  Dictionary<IPrimitive, PrimitiveInfo> functions;
			internal  Dictionary<IPrimitive, PrimitiveInfo> operators;
			internal  Dictionary<IPrimitive, PrimitiveInfo> operands;
			internal  Dictionary<IPrimitive, PrimitiveInfo> functionsVectorization;
			internal  Dictionary<IPrimitive, PrimitiveInfo> operatorsVectorization;
			internal  Dictionary<IPrimitive, PrimitiveInfo> operandsVectorization;

			internal PrimitivesData(SessionProfile sessionProfile)
			{
				TermsFuzzyComparer termsFuzzyComparer = new TermsFuzzyComparer();
				this.functions = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				this.operators = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				this.operands = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				this.functionsVectorization = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				this.operatorsVectorization = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				this.operandsVectorization = new Dictionary<IPrimitive, PrimitiveInfo>(termsFuzzyComparer);
				foreach (PrimitiveInfo current in PrimitivesManager.GetPlugInPrimitives(sessionProfile))
				{
					// Only enabled plug-ins whose object is a TPlugin contribute; other plug-ins
					// belong to other collections.
					if (current.pInfo.Enabled && current.pInfo.Plugin is TPlugin)
					{
						sessionProfile.MakeGlobal();
						TermInfo tInfo = current.tInfo;
						PrimitiveInfo value = new PrimitiveInfo(current.pInfo, tInfo);
						TermType type = tInfo.Type;
						switch (type)
						{
							case TermType.Operator:
								// When several entries carry the same term, the first one met in
								// the list is kept.
								if (!this.operators.ContainsKey(tInfo))
								{
									this.operators.Add(tInfo, value);
								}
								// The vectorized tables hold only terms that declare
								// SupportedUnderVectorization, so under vectorization other
								// plug-in terms are not found.
								if (tInfo.SupportedUnderVectorization && !this.operatorsVectorization.ContainsKey(tInfo))
								{
									this.operatorsVectorization.Add(tInfo, value);
								}
								break;
							case TermType.Operand:
								if (!this.operands.ContainsKey(tInfo))
								{
									this.operands.Add(tInfo, value);
								}
								if (tInfo.SupportedUnderVectorization && !this.operandsVectorization.ContainsKey(tInfo))
								{
									this.operandsVectorization.Add(tInfo, value);
								}
								break;
							case TermType.Function:
								if (!this.functions.ContainsKey(tInfo))
								{
									this.functions.Add(tInfo, value);
								}
								if (tInfo.SupportedUnderVectorization && !this.functionsVectorization.ContainsKey(tInfo))
								{
									this.functionsVectorization.Add(tInfo, value);
								}
								break;
							default:
								// The exception aborts the whole build and leaves currentData
								// null, so the next Contains tries to build again.
								throw new Exception(string.Format("Term of type \"{0}\" cannot be overriden by plug-in.", tInfo.Type.ToString()));
						}
					}
				}
			}
		}
	}
	public static class PrimitivesManager
	{
		/// <summary>
		/// Keyed by handler type: BuiltInPrimitives and each TPlugin type get one shared instance.
		/// </summary>
		private static readonly Dictionary<Type, PrimitivesCollection> handlers = new Dictionary<Type, PrimitivesCollection>();

		/// <summary>
		/// Entries stay until Reset clears all of them or Dispose removes one session.
		/// </summary>
		private static readonly Dictionary<SessionProfile, List<PrimitiveInfo>> plugInPrimitives = new Dictionary<SessionProfile, List<PrimitiveInfo>>();

		public static PrimitivesCollection LoadBuiltIn()
		{
			// Load and Reset take the same lock, so collection creation and reset never
			// interleave.
			lock (PrimitivesManager.handlers)
			{
				if (PrimitivesManager.handlers.ContainsKey(typeof(BuiltInPrimitives)))
				{
					return PrimitivesManager.handlers[typeof(BuiltInPrimitives)];
				}
				BuiltInPrimitives builtInPrimitives = new BuiltInPrimitives();
				PrimitivesManager.handlers.Add(typeof(BuiltInPrimitives), builtInPrimitives);
				return builtInPrimitives;
			}
		}

		public static PrimitivesCollection Load<TPlugin>() where TPlugin : class, IPluginHandleEvaluation
		{
			lock (PrimitivesManager.handlers)
			{
				if (PrimitivesManager.handlers.ContainsKey(typeof(TPlugin)))
				{
					return PrimitivesManager.handlers[typeof(TPlugin)];
				}
				PluginPrimitives<TPlugin> pluginPrimitives = new PluginPrimitives<TPlugin>();
				PrimitivesManager.handlers.Add(typeof(TPlugin), pluginPrimitives);
				return pluginPrimitives;
			}
		}

		internal static List<PrimitiveInfo> GetPlugInPrimitives(SessionProfile sessionProfile)
		{
			lock (PrimitivesManager.plugInPrimitives)
			{
				List<PrimitiveInfo> list;
				// The list is built once per session while the lock is held, so concurrent callers
				// wait while plug-ins are queried.
				if (!PrimitivesManager.plugInPrimitives.TryGetValue(sessionProfile, out list))
				{
					ParallelList<PrimitiveInfo> parallelList = new ParallelList<PrimitiveInfo>();
					// Plug-ins are visited in parallel. Each enabled evaluation plug-in adds its
					// terms from inside the delegate.
					Parallels.ForEach<PluginInfo>(GlobalProfile.Plugins, delegate(PluginInfo pluginInfo)
					{
						IPluginHandleEvaluation pluginHandleEvaluation;
						if (pluginInfo.Enabled && (pluginHandleEvaluation = (pluginInfo.Plugin as IPluginHandleEvaluation)) != null)
						{
							// MakeGlobal runs before each plug-in reports its terms, inside the
							// delegate that queries it.
							sessionProfile.MakeGlobal();
							foreach (TermInfo current in pluginHandleEvaluation.GetTermsHandled(sessionProfile))
							{
								parallelList.Add(new PrimitiveInfo(pluginInfo, current));
							}
						}
					});
					// The copy is cached and returned as is, so every caller for a session gets
					// the same list instance.
					list = new List<PrimitiveInfo>(parallelList.ToArray());
					PrimitivesManager.plugInPrimitives.Add(sessionProfile, list);
				}
				return list;
			}
		}

		public static void Reset()
		{
			lock (PrimitivesManager.handlers)
			{
				foreach (KeyValuePair<Type, PrimitivesCollection> current in PrimitivesManager.handlers)
				{
					// Each collection only drops its data and stays registered, so objects
					// returned earlier by Load remain usable.
					current.Value.Reset();
				}
			}
			Dictionary<SessionProfile, List<PrimitiveInfo>> dictionary2;
			lock (PrimitivesManager.plugInPrimitives)
			{
				dictionary2 = PrimitivesManager.plugInPrimitives;
				// After clearing, plug-ins are queried again on the next lookup for any session.
				dictionary2.Clear();
			}
		}

		internal static void Dispose(SessionProfile sessionProfile)
		{
			lock (PrimitivesManager.plugInPrimitives)
			{
				// Removing a session that has no entry does nothing.
				PrimitivesManager.plugInPrimitives.Remove(sessionProfile);
			}
		}
	}
}
