namespace TalviMex.Manager
{
	/// <summary>
	/// A program extension; initialized once when it is loaded.
	/// </summary>
	public interface IPlugin
	{
		void Initialize();
	}
}
