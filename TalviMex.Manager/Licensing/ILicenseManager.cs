namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The licence manager that a session profile holds.
    /// </summary>
    public interface ILicenseManager
    {
    }
}
