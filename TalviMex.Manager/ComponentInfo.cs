using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// The errors met while loading one plug-in.
    /// </summary>
    public class ComponentInfo
    {
        private readonly List<string> errors;

        public ComponentInfo(IEnumerable<string> errors)
        {
            this.errors = new List<string>(errors);
        }

        /// <summary>
        /// The errors, one a line.
        /// </summary>
        public string GetErrors()
        {
            return string.Join("\n", errors);
        }
    }
}
