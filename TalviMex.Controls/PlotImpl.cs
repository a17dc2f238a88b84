/*
 * Plug-in that ties the "plot" tag to the PlotRegion type; the menu item and CreateNew each build
 * a new PlotRegion for the given session profile, and Initialize and Dispose do no work.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Plug-in entry of the "plot" region, with one menu item that inserts an empty plot.
	/// </summary>
	public class PlotImpl : IPluginCustomRegion, IPlugin, IDisposable
	{
		string IPluginCustomRegion.TagName
		{ get { return "plot"; } }

		Type IPluginCustomRegion.RegionType
		{ get { return typeof(PlotRegion); } }

		MenuButton[] IPluginCustomRegion.GetMenuItems(SessionProfile sessionProfile)
		{
			MenuButton plot = new MenuButton("2D plot",
				delegate(MenuButtonArgs args) {
					args.CurrentRegion = new PlotRegion(args.SessionProfile);
				});
			return new MenuButton[] { plot };
		}

		string[] IPluginCustomRegion.SupportedClipboardFormats
		{
			// A new empty array on each read, so no clipboard format is offered for plot regions.
			get { return new string[0]; }
		}

		RegionBase IPluginCustomRegion.CreateNew(SessionProfile sessionProfile)
		{
			return new PlotRegion(sessionProfile);
		}

		void IPlugin.Initialize()
		{
		}

		void IDisposable.Dispose()
		{
		}
	}
}
