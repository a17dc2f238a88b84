namespace TalviMex.Manager
{
	/// <summary>
	/// An item of the insert lists (units, operators) that can become a term.
	/// </summary>
	public interface IDetailedTerm
	{
		string Title { get; }

		string Description { get; }

		Term ToTerm(SessionProfile sessionProfile);

		string GetDetails(SessionProfile sessionProfile);
	}
}
