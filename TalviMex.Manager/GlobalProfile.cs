/*
 * Holds process-wide settings and lazily computed facts about the running program as static
 * members of one class. Info, TrustedSettings, InstanceIdentifier, ApplicationPath,
 * SettingsDirectory, OS and Platform cache their first result in a private static field, so later
 * changes to what they read are not seen. IsPortableVersion reads OS, Platform and
 * ApplicationPath. AppendProgramNameSuffix combines the session platform with that edition check
 * to build the title that Info caches. The culture, DPI and grid helpers are independent pure
 * functions.
 */
using TalviMex.Drawing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace TalviMex.Manager
{
	public class GlobalProfile
	{
		/// <summary>
		/// Entries containing {0} expect one formatting argument, and each message is picked by its
		/// position, so reordering entries changes which text an index yields.
		/// </summary>
		public static string[] FatalErrors = new string[]{
			"Can't find a proper language file. Try to reinstall the program.", 
			"Can't load representation settings. The following error occured: {0}", 
			"Error getting platform type. Do you use Smartphone?", 
			"Filters should be specified before enumeration started.", 
			"Impossible to finalize a file. Please check you anti-virus software. Output file saved to a temporary location: {0}", 
			"Operation failed. WARNING: You may lose you data! Please make sure you have a backup of the Worksheet before closing a program!", 
			"File cannot be overridden as it is marked as read-only: {0}."
		};
		public static LanguageInfo[] AvailableLanguages;
		public static List<PluginInfo> Plugins = new List<PluginInfo>();
		public static List<string> Representations = new List<string>();
		/// <summary>
		/// Parses the BuildDate resource with invariant culture on every read. Any parse failure
		/// yields a DateTime of zero ticks instead of throwing.
		/// </summary>
		public static DateTime ReleaseDate
		{
			get
			{
				DateTime result;
				try
				{
					result = System.DateTime.Parse(Resources.BuildDate, CultureInfo.InvariantCulture);
				}
				catch
				{
					result = new DateTime(0L);
				}
				return result;
			}
		}
		/// <summary>
		/// The time the assembly's file was written, in UTC.
		/// </summary>
		public static DateTime GetBuildDateUtc(Assembly assembly)
		{
			return File.GetLastWriteTimeUtc(assembly.Location);
		}
		/// <summary>
		/// AssemblyInfo.Empty marks "not built yet": Info keeps rebuilding while the stored value
		/// still equals it.
		/// </summary>
		private static AssemblyInfo info = AssemblyInfo.Empty;
		public static AssemblyInfo Info
		{
			get
			{
				if (!GlobalProfile.info.Equals(AssemblyInfo.Empty))
				{
					return GlobalProfile.info;
				}
				// Kept as 1.0 if reading the executing assembly's version throws.
				Version version = new Version(1, 0);
				try
				{
					version = Assembly.GetExecutingAssembly().GetName(false).Version;
				}
				catch
				{
				}
				string text = "TalviMex Studio";
				// The title gets the platform or edition suffix but no version. Because it is
				// cached, the session and platform present at the first read fix the title for the
				// rest of the process.
				string name = GlobalProfile.AppendProgramNameSuffix(text, SessionsManager.Current?.FetchProfile(), false, true);
				GlobalProfile.info = new AssemblyInfo(name, "Mathematical program", "TalviMex LLC", version, new Guid("a37cba83-b69c-4c71-9992-55ff666763bd"))
				{
					PrettyTitle = text
				};
				return GlobalProfile.info;
			}
		}

		/// <summary>
		/// Adds the platform or edition suffix first and the version last, and throws on a null or
		/// empty name. For example, on desktop, not web and not portable, with no profile, both
		/// flags on give "X Desktop 1.2.3". Info calls this with includeVersion false, so Info is
		/// never read while it is still being built.
		/// </summary>
		public static string AppendProgramNameSuffix(string name, SessionProfile sessionProfile = null, bool includeVersion = false, bool includePlatform = false)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (includePlatform)
			{
				PlatformType? platformType = SessionsManager.Current?.Specifics.Platform;
				bool appendEdition = true;
				// With no current session the platform is unknown and appendEdition stays true, so
				// an edition word is still added.
				if (platformType.HasValue)
				{
					switch (platformType.Value)
					{
						case PlatformType.Desktop:
							break;
						case PlatformType.Android:
							name += " Android";
							appendEdition = false;
							break;
						case PlatformType.iOS:
							name += " iOS";
							appendEdition = false;
							break;
						case PlatformType.UWP:
							name += " UWP";
							appendEdition = false;
							break;
						// Platforms not listed get no suffix at all.
						default:
							appendEdition = false;
							break;
					}
				}
				if (appendEdition)
				{
					// Web takes precedence over portable. The Russian word is used only when a
					// profile exists and its language abbreviation is RUS; a null profile gives
					// the English word.
					if (GlobalProfile.IsWebApplication)
					{
						name += sessionProfile?.CurrentLanguage.Abbr != "RUS" ? " Cloud" : " облачная";
					}
					else if (GlobalProfile.IsPortableVersion)
					{
						name += sessionProfile?.CurrentLanguage.Abbr != "RUS" ? " Portable" : " портативная";
					}
					else
					{
						name += sessionProfile?.CurrentLanguage.Abbr != "RUS" ? " Desktop" : " настольная";
					}
				}
			}
			if (includeVersion)
			{
				name = name + " " + GlobalProfile.Info.Version.ToString(3);
			}
			return name;
		}

		public static Guid namingWorld = new Guid("795b9275-56b5-45c8-bff0-74c4feaa4195");
		public static Guid namingEuro = new Guid("083f4c4e-1074-4a34-af85-a8f26e9bc00b");

		public static string SessionHost = "sessions.example";
		public static string SessionLogin = "user";
		public static string DefaultInteractiveTutorial = Path.Combine("book", "contents.sm");
		public static string InteractiveTutorial = GlobalProfile.DefaultInteractiveTutorial;
		/// <summary>
		/// The standard symbols come from invariant culture ('.' and ','). The System properties
		/// below reread the current culture on every call.
		/// </summary>
		public static char DecimalSymbolStandard = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator[0];
		public static char ArgumentsSeparatorStandard = CultureInfo.InvariantCulture.TextInfo.ListSeparator[0];
		public static char DecimalSymbolSystem
		{
			get
			{
				return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
			}
		}
		public static char ArgumentsSeparatorSystem
		{
			get
			{
				return CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
			}
		}
		public static FractionsType FractionsTypeNumeric = FractionsType.Decimal;
		public static SysSettings SystemItemsType = SysSettings.None;
		public static bool IsAltKeyPressed = false;
		public static bool IsCtrlKeyPressed = false;
		public static bool IsShiftKeyPressed = false;
		public static bool IsDynamicAssistance = true;
		public static bool IsWebApplication = false;
		public static bool IsPreloadEnabled = true;
		public static OptimizationType DefinitionOptimization = OptimizationType.Symbolic;
		public static TermInfo[] BuiltInFunctions = null;
		public static bool IsAutoReCalc = true;

		private static ITrustedSettings trustedSettings;
		internal static bool randomizeInstallationId = false;
		private static Guid? instanceIdentifier;

		public static ITrustedSettings TrustedSettings
		{
			get
			{
				// Created once, on the first read, from settings.lic in the program folder. If
				// randomizeInstallationId is set before that read, the per-process
				// InstanceIdentifier is passed; otherwise null is passed.
				if (GlobalProfile.trustedSettings == null)
				{
					GlobalProfile.trustedSettings = new TrustedSettings(Path.Combine(GlobalProfile.ApplicationPath, "settings.lic"), GlobalProfile.randomizeInstallationId ? GlobalProfile.InstanceIdentifier.ToString() : null);
				}
				return GlobalProfile.trustedSettings;
			}
		}

		public static int PaperId = 1;
		public static System.Drawing.Size PaperSize = new System.Drawing.Size(850, 1100);

		public static bool IsPortableVersion
		{
			get
			{
				// A marker file named portable.version beside the program enables portable mode,
				// and only on Windows desktop. I/O errors count as not portable. The result is not
				// cached, so each call touches the file system.
				if (GlobalProfile.OS == OSType.Windows && GlobalProfile.Platform == PlatformType.Desktop)
				{
					try
					{
						return File.Exists(Path.Combine(GlobalProfile.ApplicationPath, "portable.version"));
					}
					catch
					{
					}
				}
				return false;
			}
		}
		public static Guid InstanceIdentifier
		{
			get
			{
				if (!GlobalProfile.instanceIdentifier.HasValue)
				{
					// A new GUID is created once per process, on the first read.
					GlobalProfile.instanceIdentifier = new Guid?(Guid.NewGuid());
				}
				return GlobalProfile.instanceIdentifier.Value;
			}
		}
		private static string applicationPath = null;
		public static string ApplicationPath
		{
			get
			{
				if (GlobalProfile.applicationPath == null)
				{
					// Hosts that start no entry assembly (test runners, Android) use the domain's folder.
					Assembly entry = Assembly.GetEntryAssembly();
					// The directory is cut after the last separator, so /opt/app/prog.exe gives
					// /opt/app/. The base-directory branch adds a trailing separator so that the
					// cut keeps the whole folder.
					string fullyQualifiedName = entry == null ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar : entry.GetModules()[0].FullyQualifiedName;
					GlobalProfile.applicationPath = fullyQualifiedName.Substring(0, fullyQualifiedName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				}
				return GlobalProfile.applicationPath;
			}
		}
		private static string settingsDirectory = null;
		public static string SettingsDirectory
		{
			get
			{
				// Portable runs keep settings beside the program. Otherwise the TalviMex folder
				// under ApplicationData is used and created if missing, and any failure falls back
				// to the program folder.
				if (GlobalProfile.settingsDirectory == null)
				{
					if (GlobalProfile.IsPortableVersion)
					{
						GlobalProfile.settingsDirectory = GlobalProfile.ApplicationPath;
					}
					else
					{
						try
						{
							GlobalProfile.settingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalviMex") + Path.DirectorySeparatorChar.ToString();
							if (!Directory.Exists(GlobalProfile.settingsDirectory))
							{
								Directory.CreateDirectory(GlobalProfile.settingsDirectory);
							}
						}
						catch
						{
							GlobalProfile.settingsDirectory = GlobalProfile.ApplicationPath;
						}
					}
				}
				return GlobalProfile.settingsDirectory;
			}
		}
		public static float Scale(float value)
		{
			// Converts a value in 96-DPI units to screen pixels. For example, 10 at 144 DPI gives
			// 15.
			return value * TalviMex.Drawing.Graphics.Specifics.DpiScreen / 96f;
		}
		public static float ToScreenDpi(float value)
		{
			// Like Scale, but from a 120-DPI base: 12 at 144 DPI gives 14.4.
			return value * TalviMex.Drawing.Graphics.Specifics.DpiScreen / 120f;
		}
		private static OSType os = OSType.NotDefined;
		public static OSType OS
		{
			get
			{
				if (GlobalProfile.os != OSType.NotDefined)
				{
					return GlobalProfile.os;
				}
				// A host exposing the Mono.Runtime type is treated as Linux, and everything else
				// as Windows. The answer is cached after the first read.
				if (System.Type.GetType("Mono.Runtime") != null)
				{
					GlobalProfile.os = OSType.Linux;
				}
				else
				{
					GlobalProfile.os = OSType.Windows;
				}
				return GlobalProfile.os;
			}
		}
		private static PlatformType platform = PlatformType.None;
		public static PlatformType Platform
		{
			get
			{
				// Becomes Desktop on the first read unless the internal setter ran earlier.
				// Setting None makes the next read return Desktop again.
				if (GlobalProfile.platform == PlatformType.None)
				{
					GlobalProfile.platform = PlatformType.Desktop;
				}
				return GlobalProfile.platform;
			}
			internal set
			{
				GlobalProfile.platform = value;
			}
		}
		public static int SnapToGrid(double value, ContentPlacement placement)
		{
			// Rounds to the nearest multiple of 9 for TopBaseline and of 3 otherwise. Math.Round
			// rounds halves to even, so 22.5 gives 22.5/9 = 2.5, which rounds to 2, giving 18.
			if (placement == ContentPlacement.TopBaseline)
			{
				return (int)System.Math.Round(value / 9.0) * 9;
			}
			return (int)System.Math.Round(value / 3.0) * 3;
		}
		public static Assembly GetAssembly<T>() where T : class
		{
			return typeof(T).GetTypeInfo().Assembly;
		}
		public static bool IsBuiltInVariable(IPrimitive value)
		{
			// True only for operands whose text is exactly π, e or i.
			return value.Type == TermType.Operand && (value.Text == "π" || value.Text == "e" || value.Text == "i");
		}
		public static bool IsResizableFunction(string name)
		{
			return name == Functions.Line || name == Functions.Sys || name == Functions.Mat;
		}
	}
}
