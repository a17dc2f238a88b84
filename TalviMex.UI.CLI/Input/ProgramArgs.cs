/*
 * Defines the program's top-level command line arguments and their options as shared static
 * instances. The static constructor builds Options, Account and Launch, each with a short name, a
 * long name and help text. Account and Launch list the options they accept, which are declared in
 * the nested AccountOptions and LaunchOptions classes. Values written in the
 * "name=value;name=value" syntax described for Options are read per option by
 * CommandLine.GetOption.
 */
using TalviMex.Manager;
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.CLI.Input
{
    public static class ProgramArgs
    {
        public static readonly ICmdArg Options;
        public static readonly ICmdArg Account;
        public static readonly ICmdArg Launch;

        /// <summary>
        /// AccountOptions and LaunchOptions fields are static field initializers, which the
        /// language runs before those fields are first read, so the option objects exist when these
        /// arrays are built.
        /// </summary>
        static ProgramArgs()
        {
            Options = new CmdArg("o", "options")
            {
                Description = "Provide additional options for other commands.\n\n" +
                              "Syntax for a single option is <name>=<value>,\n" +
                              "multiple options are separated by semicolon.\n\n" +
                              "See descriptions of the other commands for more details.",
                ContainsOptions = true,
            };

            Account = new CmdArg("a", "account")
            {
                Description = "Perform login or show account information for the current session.",
                DescriptionAfterOptions = "If there are no options then login is done with parameters\n" +
                                          "saved in the latest session.",
                Options = new[]
                {
                    AccountOptions.Username,
                    AccountOptions.RetainPassword,
                    AccountOptions.Server,
                },
            };

            Launch = new CmdArg("l", "launch")
            {
                Description = "Specify how the program starts and loads the plug-ins.",
                ContainsOptions = true,
                Options = new[]
                {
                    LaunchOptions.PluginLoad,
                },
            };
        }

        /// <summary>
        /// Parameters to enable login during program startup.
        /// </summary>
        public static class AccountOptions
        {
            /// <summary>
            /// RndEnvId is internal and is left out of the Options array given to Account, though
            /// code in this assembly can still pass it to GetOption.
            /// </summary>
            internal static readonly ICmdArgOption RndEnvId = new CmdArgOption("RndEnvId");

            public static readonly ICmdArgOption Username = new CmdArgOption("Username")
            {
                Title = "<user name>",
                Description = "Initiates login with the specified user name.\n" +
                              "Login is anonymous when <user name> is empty.",
            };

            public static readonly ICmdArgOption RetainPassword = new CmdArgOption("RetainPassword")
            {
                Title = string.Join("|", bool.TrueString, bool.FalseString),
                Description = $"Retain current password if the specified user is already logged in.",
            };

            public static readonly ICmdArgOption Server = new CmdArgOption("Server")
            {
                Title = "<URL>",
                Description = $"Specifies the URL of target server.",
            };
        }

        public static class LaunchOptions
        {
            public static readonly ICmdArgOption PluginLoad = new CmdArgOption(nameof(PluginLoad))
            {
                Title = $"[{PluginLoadBehavior.Quick}][,{PluginLoadBehavior.Standard}]",
                Description = "Comma separated flags which control loading of plug-ins.\n" +
                              $"\n{PluginLoadBehavior.Quick} - load plug-ins one by one " +
                              "(may increase startup time).\n" +
                              $"\n{PluginLoadBehavior.Standard} - only standard plug-ins are loaded.",
            };
        }
    }
}
