namespace TalviMex.Controls
{
    /// <summary>
    /// Limits of a worksheet's evaluation: MaxTimeMs is the longest it may take, zero for no
    /// limit.
    /// </summary>
    public class EvaluationOptions
    {
        public int MaxTimeMs { get; set; }
    }
}
