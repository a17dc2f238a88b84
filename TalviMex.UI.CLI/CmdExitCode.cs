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
		NotLicensed = 5,
		/// <summary>One or more documents have been computed with errors.</summary>
		TalviMexErrors = 6,
		/// <summary>The command line is not valid; the same code as <see cref="UnresolvedArguments"/>.</summary>
		CommandLine = UnresolvedArguments,
		/// <summary>Program has failed; the same code as <see cref="ExceptionCaught"/>.</summary>
		Other = ExceptionCaught
	}
}
