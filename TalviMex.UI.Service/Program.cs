using TalviMex.UI.Service.CLI;

namespace TalviMex.UI.Service
{
	/// <summary>
	/// The calculation service start: listens on a loopback TCP port or stops the service there.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			return (int)ServiceProgram.Run(args, "TalviMex", "TalviMex", typeof(Program), typeof(Program).Assembly);
		}
	}
}
