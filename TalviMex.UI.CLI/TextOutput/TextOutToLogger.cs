/*
 * Turns output into log entries, one per completed line. Text is buffered in a StringBuilder and
 * logged when the line completes, at a level chosen by section flags: Error gives levelError, Help
 * gives levelHelp, and anything else gives levelInfo. Rewrites are not supported and do nothing.
 */
using System;
using System.Text;
using TalviMex.Manager.Logging;

namespace TalviMex.UI.CLI.TextOutput
{
    public sealed class TextOutToLogger : TextOutDestination
    {
        private readonly StringBuilder sb = new StringBuilder();

        private readonly ILogger logger;

        private readonly LogLevel levelInfo;

        private readonly LogLevel levelError;

        private readonly LogLevel levelHelp;

        private LogLevel GetLogLevel(ITextOutSection section)
        {
            // Error is checked first, so a section with both Error and Help flags logs at the
            // error level.
            if(section.HasFlags(TextOutFlags.Error))
            {
                return this.levelError;
            }

            if(section.HasFlags(TextOutFlags.Help))
            {
                return this.levelHelp;
            }

            return this.levelInfo;
        }

        public override bool IsTextAcceptedFrom(ITextOutSection section)
        {
            // Text is accepted only if the logger is enabled for the section's level, so disabled
            // levels are filtered before any buffering.
            return this.logger.IsEnabledFor(this.GetLogLevel(section));
        }

        public override void Append(ITextOutSection section, string prefix, string text)
        {
            this.sb.Append(prefix).Append(text);
        }

        public override void AppendLine(ITextOutSection section, string prefix, string text)
        {
            this.sb.Append(prefix).Append(text);
            this.CompleteLine(section);
        }

        public override void CompleteLine(ITextOutSection section)
        {
            var level = this.GetLogLevel(section);
            if(this.logger.IsEnabledFor(level))
            {
                // Trailing whitespace is trimmed, and blank or indent-only lines produce no entry.
                var text = this.sb.ToString().TrimEnd();
                if(!string.IsNullOrEmpty(text))
                    this.logger.Log(level, text);
            }

            // The buffer is cleared even when the level is disabled, so skipped text never carries
            // over into the next entry.
            this.sb.Length = 0;
        }

        public override bool DoesRewrite => false;

        protected override void DoRewrite(ITextOutSection section, string prefix, string text)
        {
        }

        public TextOutToLogger(ILogger logger, LogLevel levelInfo = LogLevel.Debug, LogLevel levelError = LogLevel.Fatal, LogLevel levelHelp = LogLevel.Off)
        {
            this.logger = logger;
            this.levelInfo = levelInfo;
            this.levelError = levelError;
            this.levelHelp = levelHelp;
        }
    }
}
