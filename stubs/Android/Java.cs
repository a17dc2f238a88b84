// Stand-in for the Android API (see Android.csproj): Java base object and file.
using System;

namespace Java.Lang
{
	/// <summary>Base of the Android objects; ints convert to it (view tags).</summary>
	public class Object : IDisposable
	{
		readonly object value;

		public Object() { }

		Object(object value) { this.value = value; }

		public static implicit operator Object(int value) => new Object(value);

		public override string ToString() => value != null ? value.ToString() : base.ToString();

		public void Dispose() { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string path;

		public File(string path) { this.path = path; }

		public override string ToString() => path;
	}
}

namespace System.IO
{
	public static class AndroidExtensions
	{
		/// <summary>True while a seekable stream has bytes left; other streams always say true.</summary>
		public static bool IsDataAvailable(this Stream stream) => !stream.CanSeek || stream.Position < stream.Length;
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public class GeneratedEnumAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	public static class ResourceIdManager
	{
		/// <summary>An application's own ids are final; there are no library ids to update.</summary>
		public static void UpdateIdValues() { }
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	/// <summary>The framework's own resources (android.R) that the app names.</summary>
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleListItem2 = 17367044;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}

		public static class Id
		{
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		string GetAttributeValue(string namespaceUri, string name);
	}
}

namespace Android.Systems
{
	/// <summary>Named by a using only.</summary>
	public static class Os { }
}

namespace Android.Text.Style
{
	/// <summary>Named by a using only.</summary>
	public class StyleSpan : Java.Lang.Object { }
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly System.Uri uri;

		Uri(System.Uri uri) { this.uri = uri; }

		public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString, UriKind.RelativeOrAbsolute));

		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(System.IO.Path.GetFullPath(file.ToString())));

		public string Path => uri.IsAbsoluteUri ? System.Uri.UnescapeDataString(uri.AbsolutePath) : uri.OriginalString;

		public string EncodedPath => uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;

		public override string ToString() => uri.OriginalString;
	}
}
