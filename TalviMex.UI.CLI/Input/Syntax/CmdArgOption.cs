using System.Linq;
using System.Text;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
    /// <summary>
    /// Applies to options (sub-arguments) for <see cref="CmdArg"/>.
    /// </summary>
    public class CmdArgOption : CmdOption, ICmdArgOption
    {
        /// <summary>
        /// Gets or sets the title of parameter of this option.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        public CmdArgOption(string name) : base(name)
        {
        }

        public override void FormatHelpText(ITextOutFlow outflow, bool includeDescription)
        {
            var sb = new StringBuilder();
            if (!IsRequired)
            {
                sb.Append("[");
            }
            // DataIn prints "[DataIn=<plug-in GUID>];...". The trailing ";..." shows that further
            // options follow after semicolons. The default empty Title leaves just "Name=".
            sb.Append(Name).Append("=").Append(Title);
            if (!IsRequired)
            {
                sb.Append("]");
            }
            sb.Append(";...");

            outflow.WriteLine(sb.ToString());
            if (includeDescription)
            {
                outflow.WriteLine(Description);
            }
        }
    }
}
