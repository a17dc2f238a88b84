namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// None is zero, so default(PlanId) names no plan.
    /// </summary>
    public enum PlanId
    {
        None = 0,
        Basic = 1,
        Personal = 2,
        Advanced = 3,
        Unlimited = 4,
    }
}
