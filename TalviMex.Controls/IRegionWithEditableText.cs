/*
 * Regions with serialized text, which WorksheetSearch matches, and previous-character access.
 */
namespace TalviMex.Controls
{
    public interface IRegionWithEditableText {
        string SerializedValue { get; }

        bool TryGetPreviousChar(out char letter);

        bool SetPreviousChar(char letter);
    }
}
