using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Name and version of a started program, and the program's assembly details.
    /// </summary>
    public class ProgramAppInfo
    {
        private readonly string nameInternational;
        private readonly Version version;

        /// <summary>
        /// Title, author, version and public GUID of the program.
        /// </summary>
        public AssemblyInfo FullInfo { get; }

        internal ProgramAppInfo(string nameInternational, Version version)
        {
            this.nameInternational = nameInternational;
            this.version = version;
            FullInfo = GlobalProfile.Info;
        }

        /// <summary>
        /// The international name and the version, e.g. "TalviMex Studio 1.0.0.0".
        /// </summary>
        public string FormatTitleInvariant()
        {
            return nameInternational + " " + version;
        }
    }
}
