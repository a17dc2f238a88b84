/*
 * Holds the application environment and session profile for one command-line run, logs the account
 * in, and tears everything down on dispose. Offline accounts re-read their activation file, and
 * online accounts either refresh saved credentials or sign in anonymously or with a typed
 * password. Each login subscribes a one-shot StatusChanged handler, starts the operation, then
 * polls a flag the handler sets. Every path ends in CompleteLogin, which sets IsLoggedIn. Dismiss
 * later relies on IsLoggedIn to decide whether to dismiss the account.
 */
using System;
using System.Threading;
using System.Globalization;

using TalviMex.Controls;

using TalviMex.Manager;
using TalviMex.Manager.Licensing;
using TalviMex.Manager.Logging;

using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI
{
	public class SilentModeSession: IDisposable
	{
		/// <summary>
		/// DescribeAccount also checks this logger's debug level to decide whether to build the
		/// account summary at all.
		/// </summary>
		private static readonly ILogger log = new Logger("TalviMex.UI.CLI.SilentModeSession");


		private IProgramAppEnvironment appEnv;
		private RuntimeSessionProfile sessionProfile;
		/// <summary>
		/// When true, Dispose starts Dismiss on a new thread and returns before cleanup has
		/// finished.
		/// </summary>
		private readonly bool disposeInSeparateThread;


		public IProgramAppEnv AppEnv { get { return appEnv; } }
		public IRuntimeSessionProfile SessionProfile { get { return sessionProfile; } }
		/// <summary>
		/// Set only by CompleteLogin and cleared by Dismiss once the account manager has been
		/// dismissed.
		/// </summary>
		public bool IsLoggedIn { get; private set; }


		/// <summary>
		/// The session takes ownership of both objects and disposes the profile, then the
		/// environment, in Dismiss.
		/// </summary>
		internal SilentModeSession(IProgramAppEnvironment appEnv,
			RuntimeSessionProfile sessionProfile, bool disposeInSeparateThread)
		{
			this.appEnv = appEnv;
			this.sessionProfile = sessionProfile;
			this.disposeInSeparateThread = disposeInSeparateThread;
		}

		/// <summary>
		/// An offline account takes precedence over any account settings; then only their presence
		/// matters, and only to decide whether account info is printed. An account operation logs
		/// in online with the given server, user and retain flag and prints account info. Otherwise
		/// the saved credentials are used without printing it.
		/// </summary>
		public bool Login(ISilentModeCommandLine commandLine,
			ITextOutFlow outflow, out CmdExitCode exitCode)
		{
			AccountSettings accountSettings;
			var performActivation = commandLine.IsAccountOperation(out accountSettings);

			var isOffline = SessionProfile.Account.HasStatusFlag(AuthStatus.Offline);
			if (isOffline) {
				return LoginOffline(performActivation, outflow, out exitCode);
			}

			if (performActivation) {
				return LoginOnline(accountSettings.ServerUrl, accountSettings.Username,
					accountSettings.RetainPassword, true, outflow, out exitCode);
			}

			// Null server and user make LoginOnline keep the stored WorkingServerUrl and take the
			// saved-credentials refresh path.
			return LoginOnline(null, null, true, false, outflow, out exitCode);
		}

		/// <summary>
		/// Same as the other overload without an account operation, so account details appear only
		/// in the debug log.
		/// </summary>
		public bool Login(ITextOutFlow outflow, out CmdExitCode exitCode)
		{
			var isOffline = SessionProfile.Account.HasStatusFlag(AuthStatus.Offline);
			if (isOffline) {
				return LoginOffline(false, outflow, out exitCode);
			}

			return LoginOnline(null, null, true, false, outflow, out exitCode);
		}

		private static void DescribeSaveOfCredentials(ITextOutFlow outflow, bool isSucceeded)
		{
			if (isSucceeded) {
				outflow.WriteLine("Server URL and credentials are saved.");
				return;
			}

			outflow.WriteLine("Server URL and credentials are not saved.");
		}

		#region Login

		/// <summary>
		/// Blocks the calling thread until the account manager raises StatusChanged, checking every
		/// ThreadSleepTimeout. The result is Failure if the license reports an error and Success
		/// otherwise.
		/// </summary>
		private bool LoginOffline(bool writeAccountInfo, ITextOutFlow outflow, out CmdExitCode exitCode)
		{
			var ready = false;
			var code = CmdExitCode.Failure;

			outflow.WriteLine("Reading offline activation file");
			var accountManager = AppEnv.Downcast(SessionProfile).AccountManager;

			// The handler captures ready and code and unsubscribes itself, so only the first
			// status change decides the result.
			void OnAccountStatusChanged(IProgramAccountManager sender)
			{
				sender.StatusChanged -= OnAccountStatusChanged;
				code = sender.License.HasError
					? CmdExitCode.Failure
					: CmdExitCode.Success;
				ready = true;
			}

			// Subscribing before Refresh ensures a status change raised during Refresh itself is
			// not missed.
			accountManager.StatusChanged += OnAccountStatusChanged;
			accountManager.Refresh();

			while (!ready) {
				Thread.Sleep(ThreadSleepTimeout);
			}

			return CompleteLogin(writeAccountInfo, outflow, code, out exitCode);
		}

		private bool LoginOnline(string serverUrl, string username, bool retainPassword,
			bool writeAccountInfo, ITextOutFlow outflow, out CmdExitCode exitCode)
		{
			var ready = false;
			var code = CmdExitCode.Failure;

			// A non-empty URL overwrites the profile's WorkingServerUrl; otherwise the previously
			// stored one is used.
			if (!string.IsNullOrEmpty(serverUrl)) {
				SessionProfile.WorkingServerUrl = serverUrl;
			}

			// With no server URL nothing is started, so code stays Failure. CompleteLogin still
			// runs and may replace it with NotLicensed.
			if (string.IsNullOrEmpty(SessionProfile.WorkingServerUrl)) {
				outflow.WriteLine("Login is not performed because server URL is not specified");
			}
			else {
				var accountManager = AppEnv.Downcast(SessionProfile).AccountManager;

				// If the given user matches the stored AuthLogin and the password is retained, the
				// user is cleared to force the saved-credentials path. For example, AuthLogin "u1"
				// with user "u1" refreshes instead of prompting.
				if (retainPassword && !string.IsNullOrEmpty(username)
					&& SessionProfile.AuthLogin == username) {
					username = null;
				}

				void OnAccountStatusChanged(IProgramAccountManager sender)
				{
					sender.StatusChanged -= OnAccountStatusChanged;
					code = sender.License.HasError
						? CmdExitCode.Failure
						: CmdExitCode.Success;
					ready = true;
				}

				// Conditions are checked in order: sign-in required, disconnected, license error.
				// Only when none apply are the manager and session options saved, so the
				// credentials message follows the final code.
				void OnSignInStatusChanged(IProgramAccountManager sender)
				{
					sender.StatusChanged -= OnSignInStatusChanged;

					if (sender.HasStatusFlag(AuthStatus.SilentSignInRequired)) {
						outflow.WriteLine(sender.Connection.FormatErrorMessage("ENG") + ".");
						code = CmdExitCode.Failure;
					}
					else if (sender.HasStatusFlag(AuthStatus.Disconnected)) {
						outflow.WriteLine("There is no connection to the server. Please try again later.");
						code = CmdExitCode.Failure;
					}
					else if (sender.License.HasError) {
						outflow.WriteLine(SessionProfile.LicenseFormatter
							.FormatErrorMessage(sender.RuntimeLicense.Error, "ENG") + ".");
						code = CmdExitCode.Failure;
					}
					else {
						sender.Save();
						RuntimeSessionOptions.Save(SessionProfile);
						outflow.WriteLine("Activation completed successfully.");
						code = CmdExitCode.Success;
					}

					DescribeSaveOfCredentials(outflow, code == CmdExitCode.Success);
					outflow.WriteLine("");
					ready = true;
				}

				// Null means refresh with saved credentials. Empty or whitespace means anonymous
				// sign-in. Anything else prompts for a password.
				if (username == null) {
					outflow.WriteLine("Logging in with previously saved credentials to "
						+ SessionProfile.WorkingServerUrl);
					accountManager.StatusChanged += OnAccountStatusChanged;
					accountManager.Refresh();
				}
				else {
					string password = null;
					bool isAnonymous;

					if (string.IsNullOrWhiteSpace(username)) {
						isAnonymous = true;
						outflow.WriteLine("Logging in anonymously to "
							+ SessionProfile.WorkingServerUrl);
					}
					else {
						isAnonymous = false;
						outflow.WriteLine("Logging in with explicit credentials to "
							+ SessionProfile.WorkingServerUrl);

						// With redirected input the password is read as one plain line from stdin,
						// so a script can pipe it. Otherwise it is typed with masking.
						if (ConsoleUtility.IsInputRedirected) {
							password = Console.ReadLine();
						}
						else {
							Console.Write("Please enter password for " + username + ": ");
							password = ConsoleUtility.ReadPassword();
						}
					}

					accountManager.StatusChanged += OnSignInStatusChanged;

					if (isAnonymous) {
						accountManager.SignIn();
					}
					else {
						accountManager.SignIn(username, password);
					}
				}

				// Both handlers set ready, so this loop ends once whichever one was subscribed has
				// run.
				while (!ready) {
					Thread.Sleep(ThreadSleepTimeout);
				}
			}

			return CompleteLogin(writeAccountInfo, outflow, code, out exitCode);
		}

		/// <summary>
		/// Connection text is chosen in this order: exactly SignedOut, then the Offline flag (split
		/// by SignedIn), then SilentSignInRequired, then Disconnected, else signed in online.
		/// </summary>
		private void DescribeAccount(bool writeAccountInfo, ITextOutFlow outflow)
		{
			if (!writeAccountInfo && !log.IsDebugEnabled) {
				return;
			}

			string connection;
			var authStatus = SessionProfile.Account.Status;

			// This is an equality test, not a flag test, so SignedOut combined with other flags
			// falls through to the later branches.
			if (authStatus == AuthStatus.SignedOut) {
				connection = "Signed out";
			}
			else if ((authStatus & AuthStatus.Offline) == AuthStatus.Offline) {
				if ((authStatus & AuthStatus.SignedIn) == AuthStatus.SignedIn) {
					connection = "Signed in offline";
				}
				else {
					connection = "Offline";
				}
			}
			else if ((authStatus & AuthStatus.SilentSignInRequired)
				== AuthStatus.SilentSignInRequired) {
				connection = "Sign in required";
			}
			else if ((authStatus & AuthStatus.Disconnected)
				== AuthStatus.Disconnected) {
				connection = "Disconnected";
			}
			else {
				connection = "Signed in online";
			}

			var license = SessionProfile.RuntimeAccount.RuntimeLicense;

			string errorMessage, planTitle, expDate;
			bool isActive;

			// Without a plan the status reads "Not activated" whatever the error is, and isActive
			// stays false, so plan and expiry lines are omitted.
			if (license.PlanId == PlanId.None) {
				errorMessage = "Not activated";
				isActive = false;
			}
			else {
				errorMessage = SessionProfile.LicenseFormatter
					.FormatErrorMessage(license.Error, "ENG");
				isActive = !license.HasError;
			}

			planTitle = SessionProfile.LicenseFormatter
				.FormatPlanTitle(license.PlanId, "ENG");
			expDate = license.FormatEndDate(
				CultureInfo.GetCultureInfo("en-US"),
				"Not activated", "Lifetime"
			);

			var displayName = SessionProfile.Account.DisplayName;

			if (string.IsNullOrEmpty(displayName)) {
				displayName = "Anonymous";
			}

			if (log.IsDebugEnabled) {
				if (isActive) {
					log.DebugFormat("License status: {0}, User: {1}, Active plan: {2}, "
						+ "Expiration date: {3}, Connection status: {4}",
						errorMessage, displayName, planTitle, expDate, connection);
				}
				else {
					log.DebugFormat("License status: {0}, User: {1}, "
						+ "Connection status: {2}",
						errorMessage, displayName, connection);
				}
			}

			if (writeAccountInfo) {
				// The bullet lines are written inside a section that EndSection closes after the
				// blank line.
				outflow.WriteLine("Account information:")
					.BeginSection(TextOutFlags.None, TextOutFlags.None, 0, 0, "")
					.WriteLineFormat("- License status: {0}.", errorMessage)
					.WriteLineFormat("- User: {0}.", displayName);

				if (isActive) {
					outflow.WriteLineFormat("- Active plan: {0}.", planTitle)
						.WriteLineFormat("- Expiration date: {0}.", expDate);
				}

				outflow.WriteLineFormat("- Connection status: {0}.", connection)
					.WriteLine("")
					.EndSection();
			}
		}

		/// <summary>
		/// The login result survives only if the license has feature "automation" with value "1".
		/// Otherwise the exit code becomes NotLicensed even after a successful login. IsLoggedIn is
		/// true only for Success.
		/// </summary>
		private bool CompleteLogin(bool writeAccountInfo, ITextOutFlow outflow,
			CmdExitCode code, out CmdExitCode exitCode)
		{
			DescribeAccount(writeAccountInfo, outflow);

			if (SessionProfile.Account.License.HasFeature(
				"automation", "1"
			)) {
				exitCode = code;
			}
			else {
				outflow.AppendErrorSection(
					"Automation and integration features are not available. "
					+ "Please check your license."
				);
				exitCode = CmdExitCode.NotLicensed;
			}

			return IsLoggedIn = (exitCode == CmdExitCode.Success);
		}

		#endregion

		#region Dispose

		protected bool IsDisposed { get; private set; }

		// Dispose the current console application session
		private void Dismiss()
		{
			try {
				// Waits for other silent-mode threads to finish before tearing down the
				// environment. A failure here is logged and cleanup continues.
				while (SilentMode.NumThreadsRunning > 0) {
					Thread.Sleep(ThreadSleepTimeout);
				}
			}
			catch (Exception ex) {
				log.Error(ex);
			}

			if (sessionProfile != null) {
				// If dismissing throws, the error is logged, IsLoggedIn stays true and disposal
				// still proceeds.
				if (IsLoggedIn) {
					try {
						var trustedSettings = SessionProfile.RuntimeAppEnv.TrustedSettings;
						log.DebugFormat("Dismissing user session {0}",
							trustedSettings.InstanceId.ToString());
						AppEnv.Downcast(SessionProfile).AccountManager.Dismiss();
						IsLoggedIn = false;
					}
					catch (Exception ex) {
						log.Error(ex);
					}
				}
			}

			// The profile is disposed before the environment it came from, and both fields are
			// nulled.
			sessionProfile?.Dispose();
			sessionProfile = null;

			appEnv?.Dispose();
			appEnv = null;
		}

		// This code added to correctly implement the disposable pattern.
		protected virtual void Dispose(bool disposing)
		{
			// IsDisposed is set even while a background Dismiss is still running, so a second
			// Dispose does nothing.
			if (!IsDisposed) {
				if (disposing) {
					if (disposeInSeparateThread) {
						// A new Thread is a foreground thread by default, so the process does not
						// exit before Dismiss completes.
						var thread = new Thread(Dismiss);
						thread.Start();
					}
					else {
						Dismiss();
					}
				}

				IsDisposed = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// The polling interval shared by every wait loop in this class.
		/// </summary>
		private static readonly TimeSpan ThreadSleepTimeout = TimeSpan.FromMilliseconds(100);
	}
}
