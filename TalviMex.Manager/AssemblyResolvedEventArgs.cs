using System;
using System.Reflection;

namespace TalviMex.Manager
{
    /// <summary>
    /// An assembly that a plug-in needed and the runtime did not find by itself.
    /// </summary>
    public class AssemblyResolvedEventArgs : EventArgs
    {
        public AssemblyName AssemblyName { get; }

        public AssemblyResolveResult Result { get; }

        public AssemblyResolvedEventArgs(AssemblyName assemblyName, AssemblyResolveResult result)
        {
            AssemblyName = assemblyName;
            Result = result;
        }
    }
}
