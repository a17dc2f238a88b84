/*
 * Common base of the path steps; DrawPath picks its output by testing each step's concrete type.
 */
namespace TalviMex.Drawing
{
    public abstract class PathStep
    {
        protected PathStep()
        {
        }
    }
}
