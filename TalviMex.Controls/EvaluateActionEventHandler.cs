/*
 * Handler signature receiving an evaluable region and a flag named immediate.
 */
namespace TalviMex.Controls
{
    public delegate void EvaluateActionEventHandler(RegionEvaluable sender, bool immediate);
}
