/*
 * Builds the program environment and prints a version banner, then loads plug-ins while a tracker
 * prints one line per load event. It then wraps the environment and profile in a
 * SilentModeSession. If any step throws, whatever was created so far is disposed before
 * rethrowing. On success, ownership of both objects passes to the session.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Diagnostics;

using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Manager.Network;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.UI.CLI.Input;

namespace TalviMex.UI.CLI
{
	public static class SilentModeStartup
	{
		/// <summary>
		/// Turns plug-in load events into lines on the output flow. Per-plug-in handlers lock the
		/// flow so lines from concurrent handler calls do not interleave.
		/// </summary>
		private class LoadEventsTracker: PluginLoadEventsTracker
		{
			private readonly IAppEnv appEnv;
			private readonly ITextOutFlow outflow;

			public LoadEventsTracker(IRuntimeAppEnv appEnv, ITextOutFlow outflow)
				: base(appEnv.PluginLoadEvents, true)
			{
				this.appEnv = appEnv;
				this.outflow = outflow;
			}

			protected override void OnPluginLoaded(object sender, PluginLoadedEventArgs e)
			{
				lock (outflow) {
					outflow.WriteLineFormat("- {0} {1} {2} ({3})",
						e.IsUser ? "[UserDir]" : "[AppDir]",
						e.Info.Title,
						e.Info.Version.ToString(),
						SilentMode.ElapsedToString(e.ElapsedTime));
				}
			}

			protected override void OnPluginVersionMismatch(object sender,
				PluginVersionMismatchEventArgs e)
			{
				lock (outflow) {
					outflow.WriteLineFormat(
						"- {0} {1} {2} is not supported, expected version is {3} or higher",
						e.IsUser ? "[UserDir]" : "[AppDir]",
						e.Meta.FileNameWithoutExtension,
						e.Meta.Version.ToString(),
						e.SupportedVersion.ToString());
				}
			}

			protected override void OnPluginLoadFailed(object sender, PluginLoadFailedEventArgs e)
			{
				lock (outflow) {
					var message = e.ComponentInfo.GetErrors();
					outflow.WriteLineFormat("- {0} {1} {2} failed to load\n{3}",
						e.IsUser ? "[UserDir]" : "[AppDir]",
						e.Meta.FileNameWithoutExtension,
						e.Meta.Version.ToString(),
						message);
				}
			}

			protected override void OnPluginSkipped(object sender, PluginEventArgs e)
			{
				lock (outflow) {
					outflow.WriteLineFormat("- {0} {1} {2} is skipped",
						e.IsUser ? "[UserDir]" : "[AppDir]",
						e.Meta.FileNameWithoutExtension,
						e.Meta.Version.ToString());
				}
			}

			protected override void OnAllPluginsLoaded(
				object sender, AllPluginsLoadedEventArgs e)
			{
				var sb = new StringBuilder();
				sb.AppendFormat("{0} plug-ins loaded", e.NumLoaded);
				if (e.NumFailed > 0) {
					sb.AppendFormat(", {0} failed to load", e.NumFailed);
				}
				if (e.NumSkipped > 0) {
					sb.AppendFormat(", {0} skipped", e.NumSkipped);
				}
				if (e.NumMisversioned > 0) {
					sb.AppendFormat(", {0} misversioned", e.NumMisversioned);
				}
				sb.AppendFormat(" ({0})", SilentMode.ElapsedToString(e.ElapsedTime));

				outflow.WriteLine(sb.ToString());
				outflow.WriteLine("");
				// Anything not loaded or skipped makes this throw. For example, 10 total with 8
				// loaded, 1 skipped and 1 failed throws.
				if (e.NumLoaded + e.NumSkipped != e.NumTotal) {
					throw new InvalidOperationException("Not all plug-ins are loaded");
				}
			}

			protected override void OnPluginAssemblyResolved(object sender,
				AssemblyResolvedEventArgs e)
			{
				lock (outflow) {
					if (e.Result.Assembly == null) {
						outflow.WriteLineFormat("- [Resolve] {0} is not found",
							e.AssemblyName.Name);
						return;
					}

					string location;
					var assemblyPath = e.Result.Assembly.Location;

					// Assemblies under the application path have that prefix cut off. Otherwise
					// the extensions directory is tested with a trailing separator, so a sibling
					// such as "D:\Ext2" does not match "D:\Ext", and Length + 1 also drops that
					// separator: "D:\Ext\p\a.dll" becomes "[UserDir]: p\a.dll".
					if (assemblyPath.StartsWith(appEnv.ApplicationPath)) {
						location = "[AppDir]: "
							+ assemblyPath.Substring(appEnv.ApplicationPath.Length);
					}
					else {
						var path = appEnv.ExtensionsDirectory
							+ Path.DirectorySeparatorChar;
						var isUser = assemblyPath.StartsWith(path);

						if (isUser) {
							location = "[UserDir]: "
								+ assemblyPath.Substring(appEnv.ExtensionsDirectory.Length + 1);
						}
						else {
							location = assemblyPath;
						}
					}

					outflow.WriteLineFormat("- [Resolve] {0} is found in {1}",
						e.AssemblyName.Name, location);
				}
			}
		}

		private static IProgramAppEnvironment SetupAppEnv(string appNameInternational,
			string appNameLocal, Type appVersionType, Assembly programAssembly,
			string applicationPath, ISilentModeCommandLine commandLine,
			ITextOutFlow outflow)
		{
			// Randomizing the installation id is requested only by an account operation; a null
			// command line leaves it false.
			var randomizeInstallationId = false;
			if (commandLine?.IsAccountOperation(
				out Input.Models.AccountSettings accountSettings) == true) {
				randomizeInstallationId = accountSettings.RandomizeInstallationId;
			}

			// Alerts and links raised by the environment go to the same output flow through
			// SilentModeUserInformerImpl.
			var appEnv = AppStartup.NewProgramApp(
				appNameInternational, appNameLocal, appVersionType,
				programAssembly, applicationPath,
				appEnv_ => new SilentModeUserInformerImpl(outflow),
				OSType.Windows, PlatformType.Desktop, randomizeInstallationId
			);

			try {
				var appInfo = appEnv.AppInfo;

				outflow.WriteLine("")
					.WriteLine("");
				// The CLR version is the product version of the core library file, and the date is
				// the program's build date in local time.
				outflow.WriteLineFormat(
					"{0} CLR {1} ({2})",
					appInfo.FormatTitleInvariant(),
					FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).ProductVersion,
					GlobalProfile.GetBuildDateUtc(appVersionType.Assembly).ToLocalTime().ToShortDateString()
				);

				outflow.WriteLine(
					string.Format("Created by {0} (all rights reserved).",
						appInfo.FullInfo.Author)
				);

				outflow.WriteLine(""); //Empty line is added on purpose
			}
			catch(Exception) {
				appEnv.Dispose();
				throw;
			}

			return appEnv;
		}

		public static SilentModeSession Initialize(string appNameInternational,
			string appNameLocal, Type appVersionType, Assembly programAssembly,
			string applicationPath, ISilentModeCommandLine commandLine, ITextOutFlow outflow,
			bool disposeInSeparateThread)
		{
			IProgramAppEnvironment appEnv = null;
			RuntimeSessionProfile sessionProfile = null;

			try {
				appEnv = SetupAppEnv(appNameInternational, appNameLocal,
					appVersionType, programAssembly, applicationPath,
					commandLine, outflow);

				// The tracker exists only during appEnv.Initialize, so plug-in events are reported
				// between "Loading plug-ins" and the summary.
				using (new LoadEventsTracker(appEnv, outflow)) {
					outflow.WriteLine("Loading plug-ins... ");
					// A null command line, or a null behavior from it, means
					// PluginLoadBehavior.None, which prints no mode line.
					var behavior = commandLine?.GetPluginLoadBehavior()
						?? Manager.PluginLoadBehavior.None;
					if (behavior != Manager.PluginLoadBehavior.None) {
						outflow.WriteLine("Plug-in load mode: " + behavior.ToString());
					}
					sessionProfile = appEnv.Initialize(behavior: behavior);
				}
			}
			catch {
				// sessionProfile is still null if appEnv.Initialize threw, and appEnv is null if
				// SetupAppEnv threw.
				sessionProfile?.Dispose();
				appEnv?.Dispose();
				throw;
			}

			return new SilentModeSession(appEnv, sessionProfile, disposeInSeparateThread);
		}
	}
}
