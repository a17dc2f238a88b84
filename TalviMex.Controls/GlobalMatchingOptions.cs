/*
 * Adds flags for skipping disabled or invisible regions to the base matching options.
 */
namespace TalviMex.Controls
{
    public class GlobalMatchingOptions : MatchingOptions {
        public bool ExcludeDisabled { get; set; }

        public bool ExcludeInvisible { get; set; }
    }
}
