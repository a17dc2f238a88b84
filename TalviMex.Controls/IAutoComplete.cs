/*
 * Contract for an autocomplete helper: show it for a term or region, feed it input, hide it,
 * attach or detach regions.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IAutoComplete {
        void Hide();

        void ShowIfNeed(Term term);

        bool HandleInput(string value);

        void ShowIfNeed(RegionBase region, bool mainRegion);

        void AttachEvent(RegionBase region);

        void DetachEvent(RegionBase region);
    }
}
