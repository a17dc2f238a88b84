/*
 * Handler signature receiving an evaluable region and a boolean state.
 */
namespace TalviMex.Controls
{
    public delegate void RegionEvaluationStateEventHandler(RegionEvaluable sender, bool state);
}
