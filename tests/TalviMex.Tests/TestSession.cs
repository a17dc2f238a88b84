using System.Globalization;
using TalviMex.Manager;
using Xunit;

// WinForms under Mono and the process-wide session do not bear tests running side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalviMex.Tests
{
	/// <summary>
	/// The desktop session that tests share; SessionsManager.Current is process-wide, so tests
	/// that use it run one at a time in this collection.
	/// </summary>
	[CollectionDefinition("Session")]
	public class SessionCollection
	{
	}

	public static class TestSession
	{
		private static SessionProfile profile;

		public static SessionProfile Profile
		{
			get
			{
				if (profile == null)
				{
					if (SessionsManager.Current == null)
						DesktopSessionsManager.Create();
					profile = SessionsManager.Current.FetchProfile(new SessionOptions(CultureInfo.GetCultureInfo("en-US")));
				}
				return profile;
			}
		}
	}
}
