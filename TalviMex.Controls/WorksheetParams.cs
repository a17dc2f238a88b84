/*
 * Worksheet parameters extending DocumentParams: title, shortcut, auto-evaluation and UI switches,
 * output units system and generator version. Each instance also gets its own EvaluationOptions
 * object.
 */
using System;

using TalviMex.Manager;

namespace TalviMex.Controls
{
    public class WorksheetParams : DocumentParams {
        private OnErrorAction onError;

        public Version GeneratorVersion { get; set; }

        public string Title { get; set; }

        public string Shortcut { get; set; }

        public bool AutoEvaluation { get; set; }

        public string OutputUnitsSystem { get; set; }

        public bool SuppressUI { get; set; }

        public OnErrorAction OnError => onError;

        public EvaluationOptions EvaluationOptions { get; } = new EvaluationOptions();

        /// <summary>
        /// Defaults are an empty title, file name and shortcut, the units manager's default system
        /// and revision 1. The generator version comes from the global profile, and each new
        /// instance gets a fresh Guid as Id.
        /// </summary>
        public WorksheetParams() {
            Title = string.Empty;
            FileName = string.Empty;
            Shortcut = string.Empty;
            OutputUnitsSystem = UnitsManager.DefaultUnitsSystemName;
            Revision = 1;
            Id = Guid.NewGuid();
            GeneratorVersion = GlobalProfile.Info.Version;
        }
    }
}
