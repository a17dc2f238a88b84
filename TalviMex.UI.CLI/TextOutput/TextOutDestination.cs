/*
 * Base for text output targets, where Rewrite replaces text in place when the destination supports
 * it and otherwise appends.
 */
namespace TalviMex.UI.CLI.TextOutput
{
    public abstract class TextOutDestination : ITextOutDestination
    {
        public bool Rewrite(TalviMex.UI.CLI.TextOutput.ITextOutSection section, bool isLineEmpty, string prefix, string text)
        {
            // Returns true only when the text was rewritten in place; false tells the caller the
            // text was appended instead.
            if (DoesRewrite)
            {
                DoRewrite(section, prefix, text);
                return true;
            }

            // A partly filled line is completed first, so the appended text starts on a fresh
            // line.
            if (!isLineEmpty) CompleteLine(section);
            Append(section, prefix, text);
            return false;
        }

        public abstract void Append(ITextOutSection section, string prefix, string text);
        public abstract void AppendLine(ITextOutSection section, string prefix, string text);
        public abstract void CompleteLine(ITextOutSection section);

        public abstract bool DoesRewrite { get; }

        protected abstract void DoRewrite(ITextOutSection section, string prefix, string text);

        /// <summary>
        /// Accepts text from every section unless a subclass overrides this.
        /// </summary>
        public virtual bool IsTextAcceptedFrom(ITextOutSection section) { return true; }
    }
}
