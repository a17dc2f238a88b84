namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The licence of an account: holder name and plan.
    /// </summary>
    public interface ILicenseInfo
    {
    }
}
