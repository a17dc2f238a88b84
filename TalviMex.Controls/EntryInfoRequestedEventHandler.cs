/*
 * Handler signature receiving the evaluable region, a Term unit and a dimension id.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public delegate void EntryInfoRequestedEventHandler(RegionEvaluable sender, Term unit, int dimensionId);
}
