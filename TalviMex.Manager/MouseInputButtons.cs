/*
 * A flag set in which LeftKey | RightKey is 3, meaning both buttons.
 */
using System;

namespace TalviMex.Manager
{
	[Flags]
	public enum MouseInputButtons
	{
		None = 0,
		LeftKey = 1,
		RightKey = 2
	}
}
