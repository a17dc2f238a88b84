/*
 * Registers the area region type with the plug-in host under the tag "area" and offers two
 * immediate menu commands. The first command hands the host a pair made of an opening marker and a
 * closing marker. The second command hands it one single marker, unless a worksheet in layout mode
 * already has a current region. CreateNew builds a default AreaRegion, and the clipboard format
 * list is empty.
 */
using System;
using System.Drawing;
using TalviMex.Manager;
using TalviMex.Controls;

namespace TalviMex.Controls
{
	public class AreaImpl: IPluginCustomRegion, IPlugin, IDisposable
	{
		string IPluginCustomRegion.TagName
		{ get { return "area"; } }
		
		Type IPluginCustomRegion.RegionType
		{ get { return typeof(AreaRegion); } }

		MenuButton[] IPluginCustomRegion.GetMenuItems(SessionProfile sessionProfile)
		{
			MenuButton configArea = new MenuButton(
				sessionProfile.CurrentLanguage.StringsGUI[117],
				delegate(MenuButtonArgs args) {
					var region1 = new AreaRegion(sessionProfile) { Top = true, Single = false };
					var region2 = new AreaRegion(sessionProfile) { Top = false, Single = false };
					// Only the closing marker gets an explicit location, at Y 54, so the pair is
					// inserted with a gap between its two markers.
					region2.Location = new Point(0, 54);
					args.CurrentRegions = new RegionBase[] { region1, region2 };
				}
			);
			
			MenuButton configSingleArea = new MenuButton(
				sessionProfile.CurrentLanguage.StringsGUI[104],
				delegate(MenuButtonArgs args) {
					// A worksheet in layout mode that already has a current region refuses the
					// single-area command, because Cancel is set and no region is supplied.
					if (args.Worksheet != null && args.Worksheet.HasCurrentRegion && args.Worksheet.Mode == PresentationMode.Layout) {
						args.Cancel = true;
						return;
					}
					var region = new AreaRegion(sessionProfile) { Single = true };
					args.CurrentRegion = region;
				}
			);
			configArea.Behavior = MenuButtonBehavior.Immediate;
			configArea.Index = 0;
			
			configSingleArea.Behavior = MenuButtonBehavior.Immediate;
			configSingleArea.ShortcutKey = InputKeys.Control | InputKeys.Enter;
			configSingleArea.Index = 1;
			
			return new MenuButton[] { configArea, configSingleArea };
		}

		string[] IPluginCustomRegion.SupportedClipboardFormats
		{
			get { return new string[0]; }
		}

		RegionBase IPluginCustomRegion.CreateNew(SessionProfile sessionProfile)
		{
			return new AreaRegion(sessionProfile);
		}

		void IPlugin.Initialize()
		{
		}
		
		void IDisposable.Dispose()
		{
		}
	}
}
