namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// An organization read from signed evidence: its id, branding and verification result.
    /// </summary>
    public interface IOrganizationInfo
    {
    }
}
