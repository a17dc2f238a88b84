/*
 * Resolves a path against a root unless it is already rooted. IsFile is true for an existing file,
 * false for a directory, null otherwise; if combining throws, FullPath is null and the path stays
 * unresolved.
 */
using System;
using System.IO;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public class CmdPath : ICmdPath
	{
		private readonly bool? isFile;


		public string Value { get; }
		public string FullPath { get; }
		public bool? IsFile => isFile;


		public CmdPath(string rootDirectory, string value)
		{
			Value = value;
			try
			{
				FullPath = Path.IsPathRooted(value) ? value : Path.Combine(rootDirectory, value);
			}
			catch (Exception) { FullPath = default(string); }
			if (File.Exists(FullPath))
			{
				isFile = true;
			}
			else if (Directory.Exists(FullPath))
			{
				isFile = false;
			}
			else
			{
				isFile = default(bool?);
			}
		}
	}
}
