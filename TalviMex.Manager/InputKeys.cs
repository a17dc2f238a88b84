using System;

namespace TalviMex.Manager
{
	/// <summary>
	/// Keyboard shortcut: a key combined with modifier flags.
	/// </summary>
	[Flags]
	public enum InputKeys
	{
		None = 0,
		Enter = 13,
		Control = 0x20000
	}
}
