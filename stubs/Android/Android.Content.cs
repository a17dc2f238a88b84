// Stand-in for the Android API (see Android.csproj): Android.Content, .PM and .Res. The application's
// package (manifest, layouts, drawables) is read from the app assembly's embedded resources, its
// assets from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string InputMethodService = "input_method";

		internal Application application;

		public virtual AssetManager Assets => application.assets;
		public virtual Resources Resources => application.resources;
		public virtual Context ApplicationContext => application;
		public virtual PackageManager PackageManager => application.packageManager;
		public virtual string PackageName => application.packageManager.PackageName;
		public virtual ContentResolver ContentResolver => application.contentResolver;

		public virtual Java.Lang.Object GetSystemService(string name) => application.services.TryGetValue(name, out Java.Lang.Object s) ? s : null;

		/// <summary>The host sees every started activity (Instrumentation.StartedActivities).</summary>
		public virtual void StartActivity(Intent intent)
		{
			// Android would launch the activity; this stub only appends the intent to the current
			// Instrumentation's StartedActivities, and does nothing when there is none.
			Instrumentation.Current?.StartedActivities.Add(intent);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent() { }

		public Intent(string action) { Action = action; }

		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public ClipData ClipData { get; set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public List<string> Categories { get; } = new List<string>();

		public Intent SetType(string type) { Type = type; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

		public string GetStringExtra(string name) => extras.TryGetValue(name, out object v) ? v as string : null;

		public Intent GetIntentExtra(string name) => extras.TryGetValue(name, out object v) ? v as Intent : null;

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.extras[ExtraIntent] = target;
			chooser.extras[ExtraTitle] = title;
			return chooser;
		}
	}

	public class ClipDescription : Java.Lang.Object
	{
		readonly string[] mimeTypes;

		public ClipDescription(string label, string[] mimeTypes) { this.mimeTypes = mimeTypes; }

		public bool HasMimeType(string mimeType) => mimeTypes.Contains(mimeType);
	}

	public class ClipData : Java.Lang.Object
	{
		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public Item(Android.Net.Uri uri) { Uri = uri; }

			public string Text { get; }
			public Android.Net.Uri Uri { get; }
		}

		readonly List<Item> items = new List<Item>();

		public ClipData(ClipDescription description, Item item)
		{
			Description = description;
			items.Add(item);
		}

		public ClipDescription Description { get; }

		public Item GetItemAt(int index) => items[index];

		public static ClipData NewPlainText(string label, string text) => new ClipData(new ClipDescription(label, new[] { "text/plain" }), new Item(text));

		public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData(new ClipDescription(label, new[] { "text/uri-list" }), new Item(uri));
	}

	/// <summary>The system clipboard, one for the process.</summary>
	public class ClipboardManager : Android.Text.ClipboardManager
	{
		public bool HasPrimaryClip => PrimaryClip != null;
		public ClipDescription PrimaryClipDescription => PrimaryClip?.Description;
		public ClipData PrimaryClip { get; set; }

		public override string Text
		{
			get => PrimaryClip?.GetItemAt(0).Text;
			set => PrimaryClip = ClipData.NewPlainText(string.Empty, value);
		}
	}

	/// <summary>Content URIs of the stand-in are file URIs.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// Android resolves the URI through its content provider; this stub opens the URI's path as
		/// a local file, so only file URIs work here.
		/// </summary>
		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);

		public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(uri.Path, FileMode.Create, FileAccess.Write);

		/// <summary>
		/// Always null in this stub, whereas Android asks the content provider for the MIME type of
		/// a content URI.
		/// </summary>
		public string GetType(Android.Net.Uri uri) => null;
	}

	public interface IDialogInterface { }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }

		public int Which { get; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum Permission
	{
		Granted = 0,
		Denied = -1
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	/// <summary>Answers from the app's AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		static readonly XNamespace ns = "http://schemas.android.com/apk/res/android";
		readonly XElement manifest;

		internal PackageManager(XElement manifest) { this.manifest = manifest; }

		internal string PackageName => (string)manifest.Attribute("package");

		/// <summary>
		/// Both arguments are ignored, so any package name gets this app's version, where Android
		/// throws NameNotFoundException for an unknown package.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = (string)manifest.Attribute(ns + "versionName") };
	}
}

namespace Android.Content.Res
{
	/// <summary>The assets folder of the package: the files of one directory.</summary>
	public class AssetManager : Java.Lang.Object
	{
		readonly string directory;

		internal AssetManager(string directory) { this.directory = directory; }

		/// <summary>
		/// Android lists both files and subfolders and gives an empty array for a missing path;
		/// this stub lists only files, sorted ordinally, and a missing folder throws
		/// DirectoryNotFoundException.
		/// </summary>
		public string[] List(string path) => Directory.GetFiles(Path.Combine(directory, path)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();

		public Stream Open(string fileName) => File.OpenRead(Path.Combine(directory, fileName));
	}

	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}

		internal readonly ResourceTable table;

		internal Resources(ResourceTable table) { this.table = table; }

		/// <summary>A drawable exists when the package holds its file; the art itself is not read.</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			string name = table.Name("Drawable", id);
			if (name == null || table.Open("drawable", name) == null)
				throw new NotFoundException(string.Format("Resource ID #0x{0:x}", id));
			return new Android.Graphics.Drawables.Drawable();
		}
	}

	/// <summary>
	/// The package's resources: the ids of the app's Resource class (Resource.designer.cs) and the
	/// files embedded in the app assembly as "Resources/{type}/{name}.{ext}" and "AndroidManifest.xml".
	/// </summary>
	internal class ResourceTable
	{
		readonly Assembly assembly;
		readonly Type resource;

		public ResourceTable(Assembly assembly)
		{
			this.assembly = assembly;
			var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
			resource = assembly.GetType(designer.FullName, true);
		}

		public string Name(string type, int id)
		{
			var nested = resource.GetNestedType(type);
			return nested?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
		}

		public int Id(string type, string name)
		{
			var field = resource.GetNestedType(type)?.GetField(name);
			if (field == null)
				throw new Resources.NotFoundException(string.Format("No resource {0}/{1}", type, name));
			return (int)field.GetValue(null);
		}

		public Stream Open(string folder, string name)
		{
			string prefix = "Resources/" + folder + "/" + name + ".";
			string found = assembly.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(prefix, StringComparison.Ordinal));
			return found == null ? null : assembly.GetManifestResourceStream(found);
		}

		public XElement Manifest()
		{
			using (var stream = assembly.GetManifestResourceStream("AndroidManifest.xml"))
				return XElement.Load(stream);
		}
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }

		public IEnumerable<char> Text { get; }
	}

	/// <summary>The clipboard of API levels below 11 (text only).</summary>
	public class ClipboardManager : Java.Lang.Object
	{
		public virtual string Text { get; set; }
	}
}
