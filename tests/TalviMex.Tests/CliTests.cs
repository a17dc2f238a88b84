/*
 * Runs the console program as a separate process, through mono when the tests themselves run on
 * Mono, and checks its exit code and printed output: help, an unresolved path, a worksheet run
 * that stops at the licence check, and a sign-in refused by the local licence server from
 * LicensingTests. The Session collection keeps xUnit from running these tests in parallel with the
 * other tests of that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using TalviMex.UI.CLI;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class CliTests
	{
		private static string SheetPath([CallerFilePath] string source = "")
		{
			// CallerFilePath is filled in at compile time, so Data is found beside this source
			// file rather than beside the build output.
			return Path.Combine(Path.GetDirectoryName(source), "Data", "Sheet.sm");
		}

		/// <summary>
		/// Runs the silent-mode start, TalviMex.UI.Console.exe from the repository's bin folder, and
		/// returns its exit code and what it printed.
		/// </summary>
		private static CmdExitCode Run(out string output, params string[] args)
		{
			// The program is looked up three folders above the test's base directory, in bin.
			string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "TalviMex.UI.Console.exe"));
			bool mono = Type.GetType("Mono.Runtime") != null;
			// Each argument is wrapped in double quotes, so a path with spaces stays one argument.
			string arguments = string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\""));
			var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (Process process = Process.Start(info))
			{
				// Output is read to its end before waiting, so a full output pipe cannot block the
				// child while the test waits for it to exit.
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (CmdExitCode)process.ExitCode;
			}
		}

		[Fact]
		public void HelpListsTheOptions()
		{
			Assert.Equal(CmdExitCode.Success, Run(out string output, "-?"));
			Assert.Contains("Usage:", output);
			Assert.Contains("[-t|-test]", output);
		}

		[Fact]
		public void PathThatDoesNotExistIsUnresolved()
		{
			Assert.Equal(CmdExitCode.UnresolvedArguments, Run(out string output, "/no/such/sheet.sm"));
			Assert.Contains("/no/such/sheet.sm", output);
		}

		[Fact]
		public void WorksheetRunLoadsEachPluginOnceAndStopsAtTheLicence()
		{
			Assert.Equal(CmdExitCode.NotLicensed, Run(out string output, SheetPath()));
			foreach (string plugin in new[] { "TextImpl", "MathImpl", "AreaImpl", "PictureImpl", "PlotImpl", "TalviMexFileType" })
				Assert.Single(output.Split('\n'), line => line.StartsWith("- [AppDir] " + plugin + " "));
			Assert.Contains("6 plug-ins loaded", output);
			Assert.Contains("Please check your license.", output);
		}

		[Fact]
		public void SignInAgainstTheStandInServerIsRefused()
		{
			int port = LicensingTests.FreePort();
			// The server gets a free port, and finally kills it and waits for it, so a failed
			// assertion leaves no process listening.
			using (var server = LicensingTests.StartLicenseServer(port))
			{
				try
				{
					Assert.Equal(CmdExitCode.NotLicensed, Run(out string output, "-a", "-o", "Server=http://127.0.0.1:" + port));
					Assert.Contains("Connection status: Sign in required.", output);
					Assert.Contains("Please check your license.", output);
				}
				finally
				{
					server.Kill();
					server.WaitForExit();
				}
			}
		}
	}
}
