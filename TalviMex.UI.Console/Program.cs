using System;
using TalviMex.UI.CLI;

namespace TalviMex.UI.Console
{
    /// <summary>
    /// The silent-mode start: computes, tests, exports and prints worksheet files.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return (int)ConsoleProgram.Run(args, null, "TalviMex", "TalviMex", typeof(Program), typeof(Program).Assembly);
        }
    }
}
