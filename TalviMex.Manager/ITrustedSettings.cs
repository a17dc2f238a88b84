/*
 * Read-only contract exposing a root server URL and an instance Guid.
 */
using System;

namespace TalviMex.Manager
{
    public interface ITrustedSettings
    {
        String RootServerUrl { get; }
        Guid InstanceId { get; }
    }
}
