/*
 * Contract for regions with a breakable flag and a ParallelList of int line breaks.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IRegionWithLineBreaks {
        bool IsBreakable { get; set; }

        ParallelList<int> LineBreaks { get; }
    }
}
