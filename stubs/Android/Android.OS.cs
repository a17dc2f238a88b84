// Stand-in for the Android API (see Android.csproj): Android.OS.
using System.Collections.Generic;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutString(string key, string value) => values[key] = value;

		public string GetString(string key) => values.TryGetValue(key, out object v) ? v as string : null;

		public void PutByteArray(string key, byte[] value) => values[key] = value;

		public byte[] GetByteArray(string key) => values.TryGetValue(key, out object v) ? v as byte[] : null;

		public bool ContainsKey(string key) => values.ContainsKey(key);
	}

	public enum BuildVersionCodes
	{
		Kitkat = 19,
		M = 23,
		P = 28
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The stand-in device runs Android 9.</summary>
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
		}
	}

	public static class Environment
	{
		/// <summary>
		/// Android gives the device's shared storage; this stub gives an sdcard folder under the
		/// host's temp path.
		/// </summary>
		public static Java.IO.File ExternalStorageDirectory { get; } = new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard"));
	}

	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }
}
