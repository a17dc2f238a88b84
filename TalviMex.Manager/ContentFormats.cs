/*
 * Holds the string names of the bitmap, Unicode text and HTML content formats.
 */
namespace TalviMex.Manager
{
	public class ContentFormats
	{
		public static readonly string Bitmap = "Bitmap";
		public static readonly string UnicodeText = "UnicodeText";
		public static readonly string Html = "HTML Format";
	}
}
