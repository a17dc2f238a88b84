/*
 * Parameterless callback signature with no return value, requesting invalidation.
 */
namespace TalviMex.Controls
{
    public delegate void InvalidateRequestedDelegate();
}
