/*
 * Resolves primitives to their plugin and term info, and decides whether an entry is handled.
 * IsHandled first asks the subclass's Contains; outside definition processing a match suffices.
 * Otherwise IsHandledHelper walks the entry's children recursively, checking each against the
 * context and the profile's built-in and external collections, with looser checks for terms that
 * support undefined variables.
 */
using System;

namespace TalviMex.Manager
{
	public abstract class PrimitivesCollection
	{
		protected PrimitivesCollection()
		{
		}

		public abstract bool Contains(SessionProfile sessionProfile, IPrimitive value, out PluginInfo pluginInfo, out TermInfo termInfo, IEvaluationActionContext ctx, bool standard = true);

		public bool Contains(SessionProfile sessionProfile, IPrimitive value, out PluginInfo pluginInfo, out TermInfo termInfo, bool standard = true)
		{
			return Contains(sessionProfile, value, out pluginInfo, out termInfo, null, standard);
		}

		public bool IsHandled(SessionProfile sessionProfile, Entry value, out PluginInfo pluginInfo, IEvaluationActionContext ctx, bool legacyCheck, bool standard = true)
		{
			TermInfo termInfo;
			if (Contains(sessionProfile, value, out pluginInfo, out termInfo, ctx, standard))
			{
				// ctx is dereferenced here, so IsHandled needs a non-null context.
				if (!ctx.IsDefProcessing)
				{
					return true;
				}

				HandlerHelperOutputType state = IsHandledHelper(value, termInfo, ctx, sessionProfile, standard);
				if (state == HandlerHelperOutputType.UnhandledButOk)
				{
					// UnhandledButOk is accepted when the legacy check finds default behavior, or
					// the non-legacy check finds SupportUndefinedVariables; otherwise pluginInfo
					// is cleared and false returned.
					if ((legacyCheck && termInfo.Behavior == default(TermInfoBehavior) || !legacyCheck && termInfo.Behavior == TermInfoBehavior.SupportUndefinedVariables))
					{
						return true;
					}

					pluginInfo = null;
				}

				return state == HandlerHelperOutputType.Handled;
			}
			return false;
		}

        private enum HandlerHelperOutputType
        {
            Unhandled,
            Handled,
            UnhandledButOk
        }

		private HandlerHelperOutputType IsHandledHelper(Entry value, TermInfo parentTermInfo, IEvaluationActionContext ctx, SessionProfile sessionProfile, bool standard)
		{
			// A variadic term (ArgsCount -1) that supports undefined variables fails only when a
			// child is unknown to ctx yet has an argument definition.
			if (parentTermInfo != null && parentTermInfo.Behavior == TermInfoBehavior.SupportUndefinedVariables && parentTermInfo.ArgsCount == -1)
			{
				foreach (Entry child in value.GetRevertedEnumerator())
				{
					Definition def;
					if (!ctx.Contains(child, out def) && def != null && def.IsArgument)
					{
						return HandlerHelperOutputType.Unhandled;
					}
				}

				return HandlerHelperOutputType.Handled;
			}

			int argIndex = -1;
			foreach (Entry child in value.Items)
			{
				// argIndex advances only when Arguments is non-empty; a child whose matching
				// argument allows undefined values is skipped.
				if (parentTermInfo == null || parentTermInfo.Arguments.Length == 0 || !parentTermInfo.Arguments[++argIndex].IsUndefinedArgumentSupported)
				{
					TermInfo childTermInfo = null;
					bool handled = child.Type == TermType.Operator || child.Type == TermType.Bracket || MathMethods.IsTextOrNumber(child) || ctx.Contains(child) || sessionProfile.PrimitivesBuiltIn.Contains(sessionProfile, child, out _, out childTermInfo, standard) || sessionProfile.PrimitivesExternal.Contains(sessionProfile, child, out _, out childTermInfo, standard);
					var undefinedArgumentsSupported = childTermInfo != null && childTermInfo.Behavior == TermInfoBehavior.SupportUndefinedVariables;
					// A child must be recognised and, unless it supports undefined variables, its
					// own children must recursively come back Handled.
					if (!handled || !undefinedArgumentsSupported && IsHandledHelper(child, childTermInfo, ctx, sessionProfile, standard) != HandlerHelperOutputType.Handled)
					{
						return HandlerHelperOutputType.UnhandledButOk;
					}
				}
			}

			return HandlerHelperOutputType.Handled;
		}

		public abstract void Reset();
	}
}
