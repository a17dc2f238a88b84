using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Represents toolbox items for GUI.
	/// </summary>
	public class ToolboxItemInfo
	{
		/// <summary>
		/// Text representing toolbox item to user.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// Value of toolbox toolbox item. Actually value to insert.
		/// </summary>
		public string Action { get; private set; }

		/// <summary>
		/// Type of toolbox item.
		/// </summary>
		public ToolboxItemType Type { get; private set; }

		/// <summary>
		/// Creates new toolbox item.
		/// </summary>
		public ToolboxItemInfo()
		{
			Text = string.Empty;
			Action = string.Empty;
			Type = ToolboxItemType.RightMode;
		}

		/// <summary>
		/// Creates new toolbox item.
		/// </summary>
		/// <param name="text">Text representing toolbox item to user.</param>
		/// <param name="drawableId">Associated toolbox item icon.</param>
		public ToolboxItemInfo(string text, ToolboxItemType drawableId)
		{
			Text = text;
			Action = text;
			Type = drawableId;
		}

		/// <summary>
		/// Creates new toolbox item.
		/// </summary>
		/// <param name="text">Text representing toolbox item to user.</param>
		/// <param name="action">Value of toolbox toolbox item. Actually value to insert.</param>
		/// <param name="drawableId">Associated toolbox item icon.</param>
		public ToolboxItemInfo(string text, string action, ToolboxItemType drawableId)
		{
			Text = text;
			Action = action;
			Type = drawableId;
		}
	}
}
