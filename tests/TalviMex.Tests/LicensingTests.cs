/*
 * Starts a separate licence server process on a free loopback port and points a new program
 * session at it. It then checks that when the server refuses a sign-in, the refusal raises a
 * single status change, sets the silent-sign-in flag and a licence error, produces a readable
 * message and grants no "automation" feature. The server is killed in a finally block, so a
 * failing assertion does not leave it running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Manager.Licensing;
using Xunit;

namespace TalviMex.Tests
{
	[Collection("Session")]
	public class LicensingTests
	{
		/// <summary>
		/// The stand-in licence server (stubs/LicenseServer), built into the repository's bin folder.
		/// </summary>
		private static readonly string LicenseServerPath = Path.GetFullPath(Path.Combine(
			AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "LicenseServer.exe"));

		[Fact]
		public void RefusedSignInIsReportedAndGrantsNoAutomation()
		{
			int port = FreePort();
			using (Process server = StartLicenseServer(port))
			using (var appEnv = AppStartup.NewProgramApp("TalviMex", "TalviMex", typeof(SessionProfile),
				typeof(SessionProfile).Assembly, null, env => null, OSType.Windows, PlatformType.Desktop, false))
			{
				try
				{
					RuntimeSessionProfile profile = appEnv.Initialize(PluginLoadBehavior.Standard);
					// Set after Initialize and before SignIn, so the sign-in goes to the local
					// server rather than a configured address.
					profile.WorkingServerUrl = "http://127.0.0.1:" + port;
					IProgramAccountManager account = appEnv.Downcast(profile).AccountManager;
					int changes = 0;
					account.StatusChanged += sender => changes++;

					account.SignIn();

					Assert.Equal(1, changes);
					Assert.True(account.HasStatusFlag(AuthStatus.SilentSignInRequired));
					Assert.True(account.License.HasError);
					Assert.Equal("The server has refused the request (403 Forbidden)", account.Connection.FormatErrorMessage("ENG"));
					Assert.False(profile.Account.License.HasFeature("automation", "1"));
					profile.Dispose();
				}
				finally
				{
					// WaitForExit makes sure the process has ended before the using block disposes
					// its handle.
					server.Kill();
					server.WaitForExit();
				}
			}
		}

		internal static int FreePort()
		{
			// Port 0 lets the operating system choose a free port. It is read after Start and
			// released by Stop, so the server can then bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Returns once the server has printed that it listens.
		/// </summary>
		internal static Process StartLicenseServer(int port)
		{
			bool mono = Type.GetType("Mono.Runtime") != null;
			// Under Mono the executable runs through "mono" with its quoted path before the port.
			// Elsewhere the port is the only argument, for example "5000".
			var info = new ProcessStartInfo(mono ? "mono" : LicenseServerPath,
				(mono ? "\"" + LicenseServerPath + "\" " : "") + port)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			Process server = Process.Start(info);
			// Without this read, SignIn could reach the port before the server has bound it.
			server.StandardOutput.ReadLine();
			return server;
		}
	}
}
