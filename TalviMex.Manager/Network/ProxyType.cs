/*
 * Three proxy modes; NoProxy is implicitly zero and so the default.
 */
namespace TalviMex.Manager.Network
{
    public enum ProxyType
    {
        NoProxy,
        Manual,
        System
    }
}
