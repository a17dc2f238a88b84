/*
 * Contract for regions with bold, italic and underline flags and a write-only font name.
 */
namespace TalviMex.Controls
{
    public interface IRegionFormatable {
        bool Bold { get; set; }

        bool Italic { get; set; }

        bool Underline { get; set; }

        string FontName { set; }
    }
}
