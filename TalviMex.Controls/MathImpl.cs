using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Plug-in entry of the "math" region. It has no menu item: the worksheet editor makes a math
	/// region when typing starts outside any region.
	/// </summary>
	public class MathImpl : IPluginCustomRegion, IPlugin, IDisposable
	{
		string IPluginCustomRegion.TagName
		{ get { return "math"; } }

		Type IPluginCustomRegion.RegionType
		{ get { return typeof(MathRegion); } }

		MenuButton[] IPluginCustomRegion.GetMenuItems(SessionProfile sessionProfile)
		{
			return new MenuButton[0];
		}

		string[] IPluginCustomRegion.SupportedClipboardFormats
		{
			// This region offers no clipboard formats of its own.
			get { return new string[0]; }
		}

		RegionBase IPluginCustomRegion.CreateNew(SessionProfile sessionProfile)
		{
			return new MathRegion(sessionProfile);
		}

		void IPlugin.Initialize()
		{
		}

		void IDisposable.Dispose()
		{
		}
	}
}
