using System.Globalization;

namespace TalviMex.Manager
{
	/// <summary>
	/// Strings of the program assembly.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The build date of this assembly in UTC, in the invariant round-trip form.
		/// </summary>
		internal static string BuildDate => GlobalProfile.GetBuildDateUtc(typeof(Resources).Assembly).ToString("o", CultureInfo.InvariantCulture);
	}
}
