/*
 * Reports environment messages on the console flow. Error alerts go to an error section, other
 * alerts to a normal section, and navigation requests only print the URL.
 */
using System;

using TalviMex.Manager;

using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI
{
	public class SilentModeUserInformerImpl: IUserInformerImpl
	{
		private readonly ITextOutFlow outflow;


		public SilentModeUserInformerImpl(ITextOutFlow outflow)
		{
			this.outflow = outflow;
		}


		#region IUserInformerImpl Implementation

		public void DoShowAlert(IRuntimeSessionProfile sessionProfile, string message,
			AlertLevel level)
		{
			if (level == AlertLevel.Error) {
				outflow.AppendErrorSection(message);
				return;
			}

			outflow.AppendSection(TextOutFlags.Normal, TextOutFlags.None, 0, 0, "", message);
		}

		public void DoNavigateTo(IRuntimeSessionProfile sessionProfile, Uri url)
		{
			outflow.WriteLineFormat("External link: {0}", url);
		}

		#endregion
	}
}
