/*
 * Contract for containers exposing their page breaks as a ParallelList of int.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IRegionsContainer {
        ParallelList<int> PageBreaks { get; }
    }
}
