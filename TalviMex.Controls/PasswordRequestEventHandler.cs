/*
 * Handler signature where a worksheet asks handlers to supply a password by reference.
 */
namespace TalviMex.Controls
{
    public delegate void PasswordRequestEventHandler(Worksheet sender, ref string password);
}
