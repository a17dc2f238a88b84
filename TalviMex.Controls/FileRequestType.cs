namespace TalviMex.Controls
{
    /// <summary>
    /// The values are bit sets: MetaData (and Other, the same bit) asks for the settings section,
    /// Objects for the regions. Document holds both, SandboxedObjects and Range only the regions,
    /// and Export, Preview and ParseDependencies add their own bit to what they read or write.
    /// </summary>
    public enum FileRequestType {
        Unknown,
        MetaData,
        Objects,
        Document,
        SandboxedObjects = 6,
        Other = 0x1,
        Range = 0xA,
        Export = 0x13,
        Preview = 0x23,
        ParseDependencies = 0x41
    }
}
