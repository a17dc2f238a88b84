namespace TalviMex.Controls
{
    /// <summary>
    /// The value 5 is unused, because SandboxedObjects is set to 6 explicitly.
    /// </summary>
    public enum FileRequestType {
        Unknown,
        MetaData,
        Objects,
        Document,
        SandboxedObjects = 6
    }
}
