/*
 * An account manager that adds no members of its own.
 */
namespace TalviMex.Drawing
{
    public class EmptyAccount : IAccountManager
    {
    }
}
