/*
 * Console helpers for detecting redirected streams, clearing a line, and reading a masked
 * password. Each redirection flag is computed once and cached. It uses Console's own property when
 * reflection finds it, otherwise the Win32 file type of the standard handle. Under Mono without
 * that property, the stream is assumed redirected.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TalviMex.UI.CLI.TextOutput
{
	internal static class ConsoleUtility
	{
		#region Win32 API for handling specific input/output streams

		private enum STDHandle: uint
		{
			/// <summary>
			/// The Win32 standard-handle ids -10, -11 and -12, stored as unsigned values.
			/// </summary>
			STD_INPUT_HANDLE = unchecked((uint)-10),
			STD_OUTPUT_HANDLE = unchecked((uint)-11),
			STD_ERROR_HANDLE = unchecked((uint)-12),
		}

		private enum FileType: uint
		{
			FILE_TYPE_UNKNOWN = 0x0000,
			FILE_TYPE_DISK = 0x0001,
			FILE_TYPE_CHAR = 0x0002,
			FILE_TYPE_PIPE = 0x0003,
			FILE_TYPE_REMOTE = 0x8000
		}

		[DllImport("Kernel32.dll")]
		private static extern UIntPtr GetStdHandle(STDHandle stdHandle);

		[DllImport("Kernel32.dll")]
		private static extern FileType GetFileType(UIntPtr hFile);

		#endregion

		/// <summary>
		/// Null until first queried, then fixed for the life of the process.
		/// </summary>
		private static bool? isOutputRedirected;
		private static bool? isInputRedirected;

		internal static bool IsOutputRedirected
		{
			get {
				if (isOutputRedirected == null) {
					var prop = typeof(Console).GetProperty("IsOutputRedirected",
						BindingFlags.Static | BindingFlags.Public);
					if (prop == null) {
						if (Type.GetType("Mono.Runtime") == null) {
							var outputType = GetFileType(GetStdHandle(STDHandle.STD_OUTPUT_HANDLE));
							// Anything other than a character device, such as a disk file or pipe,
							// counts as redirected.
							isOutputRedirected = outputType != FileType.FILE_TYPE_CHAR;
						}
						else {
							isOutputRedirected = true;
						}
					}
					else {
						isOutputRedirected = (bool)prop.GetValue(null, null);
					}
				}
				return isOutputRedirected.Value;
			}
		}

		internal static bool IsInputRedirected
		{
			get {
				if (isInputRedirected == null) {
					var prop = typeof(Console).GetProperty("IsInputRedirected",
						BindingFlags.Static | BindingFlags.Public);
					if (prop == null) {
						if (Type.GetType("Mono.Runtime") == null) {
							var outputType = GetFileType(GetStdHandle(STDHandle.STD_INPUT_HANDLE));
							isInputRedirected = outputType != FileType.FILE_TYPE_CHAR;
						}
						else {
							isInputRedirected = true;
						}
					}
					else {
						isInputRedirected = (bool)prop.GetValue(null, null);
					}
				}
				return isInputRedirected.Value;
			}
		}

		internal static void ClearCurrentConsoleLine()
		{
			Console.CursorLeft = 0;
			// Writing one character less than the window width blanks the line without wrapping
			// the cursor onto the next row.
			Console.Write(new string(' ', Console.WindowWidth - 1));
			Console.CursorLeft = 0;
		}

		/// <summary>
		/// Echoes "*" per printable key and erases the last character on Backspace. Control keys,
		/// including Enter and Backspace on an empty buffer, are never stored. Typing a, b,
		/// Backspace, c, Enter returns "ac".
		/// </summary>
		internal static string ReadPassword()
		{
			var builder = new StringBuilder();

			ConsoleKey key;
			do {
				var keyInfo = Console.ReadKey(true);
				key = keyInfo.Key;

				// Backspace removes the last character
				if (key == ConsoleKey.Backspace && builder.Length > 0) {
					Console.Write("\b \b");
					builder.Length--;
				}

				// Ignore Any Unprintable Characters
				else if (!char.IsControl(keyInfo.KeyChar)) {
					Console.Write("*");
					builder.Append(keyInfo.KeyChar);
				}
			}
			while (key != ConsoleKey.Enter);

			Console.WriteLine();

			return builder.ToString();
		}
	}
}
