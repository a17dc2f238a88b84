using System.Reflection;

namespace TalviMex.Manager
{
    /// <summary>
    /// The assembly found for a request, or null when none was found.
    /// </summary>
    public class AssemblyResolveResult
    {
        public Assembly Assembly { get; }

        public AssemblyResolveResult(Assembly assembly)
        {
            Assembly = assembly;
        }
    }
}
