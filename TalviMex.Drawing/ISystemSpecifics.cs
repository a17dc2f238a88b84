using System.Drawing;
using System.IO;
namespace TalviMex.Drawing
{
	/// <summary>Defines extended functions that may vary among different OSs.</summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public interface ISystemSpecifics
	{
		int ScrollbarWidth {get;}
		int PaperId {get;}
		Size PaperSize {get;}
		PlatformType Platform {get;}
		double DoubleClickTime { get; }
		IBitmap FileToBitmap (string fileName);
		IBitmap StreamToBitmap(Stream memstream);
		/// <summary>
		/// The meaning of arg is defined by each implementation.
		/// </summary>
		IBitmap StreamToBitmap(Stream memstream, bool arg);
		void BitmapToStream(IBitmap bmp, Stream ms, BitmapFormat format);
		IBitmap BitmapFromResources (System.Reflection.Assembly assembly, string resourceName);
		void ShowAlert(string message, string title);
		void OpenUrl(string url);
	}
}
