namespace TalviMex.Manager
{
    /// <summary>
    /// How serious an alert shown to the user is.
    /// </summary>
    public enum AlertLevel
    {
        Information,
        Warning,
        Error,
    }
}
