/*
 * Adds left padding, a write-only text alignment and a show-all-characters flag to basic
 * formatting.
 */
namespace TalviMex.Controls
{
    public interface IRegionFormatableExtended : IRegionFormatable {
        float PaddingLeft { get; set; }

        LineAlignment TextAlignment { set; }

        bool ShowAllCharacters { get; set; }
    }
}
