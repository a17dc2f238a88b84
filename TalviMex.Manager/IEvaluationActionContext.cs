namespace TalviMex.Manager
{
	/// <summary>
	/// Definitions visible during an evaluation, and the state the primitive checks depend on.
	/// </summary>
	public interface IEvaluationActionContext
	{
		bool IsUnderVectorization { get; }

		bool IsDefProcessing { get; }

		bool Contains(IPrimitive value, out Definition def);

		bool Contains(params IPrimitive[] values);
	}
}
