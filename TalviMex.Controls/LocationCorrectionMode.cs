/*
 * Three correction modes numbered from 1, so the default value 0 names none of them.
 */
namespace TalviMex.Controls
{
    public enum LocationCorrectionMode {
        PreserveOriginal = 1,
        CorrectOriginal,
        CorrectWithCursor
    }
}
