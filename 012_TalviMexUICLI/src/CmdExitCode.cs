namespace TalviMex.UI.CLI
{
	/// <summary>
	/// Process exit codes; existing numbers must stay stable, since scripts can test for them.
	/// </summary>
	public enum CmdExitCode
	{
		/// <summary>Program has exited successfully.</summary>
		Success = 0,
		/// <summary>Program has failed with an exception.</summary>
		ExceptionCaught = 1,
		/// <summary>One or more command-line arguments cannot be resolved.</summary>
		UnresolvedArguments = 2,
		/// <summary>Input data is not specified, e.g. in case of the document processing command.</summary>
		NoInput = 3,
		/// <summary>Program is unable to execute the used command, e.g. due to some invariance being violated while processing an input file.</summary>
		Failure = 4,
		/// <summary>Required license has not been found.</summary>
		NotLicensed = 5
	}
}
