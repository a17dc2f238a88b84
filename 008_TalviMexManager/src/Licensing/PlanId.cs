namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// Values start at 1, so default(PlanId), which is zero, names no plan.
    /// </summary>
    public enum PlanId
    {
        Basic = 1,
        Personal = 2,
        Advanced = 3,
        Unlimited = 4,
    }
}
