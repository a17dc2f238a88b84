namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The licence of an account as the program checks it.
    /// </summary>
    public interface ILicense
    {
        bool HasError { get; }

        /// <summary>
        /// True when the licence is valid and grants the feature with this value.
        /// </summary>
        bool HasFeature(string name, string value);
    }
}
